/*
 * Provides angle wrapping, NaN checks for vectors, and a small evaluator for sums and differences
 * written as text. Inside namespace SybeVel, the name Math refers to this class and not to
 * System.Math.
 */
using UnityEngine;

namespace SybeVel
{
    public static class Math
    {
        public static bool IsNanVector2(Vector2 vector2)
        {
            return float.IsNaN(vector2.x) || float.IsNaN(vector2.y);
        }

        public static bool IsNanVector3(Vector3 vector3)
        {
            return float.IsNaN(vector3.x) || float.IsNaN(vector3.y) || float.IsNaN(vector3.z);
        }

        /// <summary>
        /// Maps any angle into (-180, 180]. C# % keeps the sign of the dividend, so one correction
        /// is enough: 540 gives 180 and stays 180, while -190 stays -190 after % and becomes 170.
        /// </summary>
        public static float ConvertAngle180(float angle)
        {
            float limit = angle % 360;

            if (limit <= -180)
                limit += 360;

            else if (limit > 180)
                limit -= 360;

            return limit;
        }

        /// <summary>
        /// Maps any angle into [0, 360); for example, -30 becomes 330 and 725 becomes 5.
        /// </summary>
        public static float ConvertAngle360(float angle)
        {
            float limit = angle % 360;

            if (limit < 0)
                limit += 360;

            else if (limit >= 360)
                limit -= 360;

            return limit;
        }

        /// <summary>
        /// Evaluates chains like "10-3+2". The first split gives the operands {"10","3","2"}.
        /// Splitting the input on those operands leaves the sign runs {"", "-", "+", ""}. Each run
        /// sets a sign by counting its minus signs, and the while loop then takes the next
        /// non-empty operand, so the terms are 10, -3 and +2, giving 9. An operand that fails to
        /// parse is retried with "|" removed; if it fails again it is skipped with a warning.
        /// </summary>
        public static double Calculator(string input)
        {
            var operandStrArray = input.Split(new char[] { '-', '+' });
            var operandStrSplitArray = input.Split(operandStrArray, System.StringSplitOptions.None);
            double result = 0;

            int loopCounter = -1;

            for (int i = 0; i < operandStrSplitArray.Length; ++i)
            {
                int sign = 1;

                if (operandStrSplitArray[i] != null)
                {
                    for (int j = 0; j < operandStrSplitArray[i].Length; ++j)
                    {
                        if(operandStrSplitArray[i][j] == Keyword.Char.Plus)
                            continue;
                        
                        if(operandStrSplitArray[i][j] == Keyword.Char.Minus)
                            sign *= -1;
                    }
                }

                while (operandStrArray.Length - 1 > loopCounter)
                {
                    loopCounter++;
                    if (operandStrArray[loopCounter] != string.Empty)
                    {
                        try
                        {
                            result += (double.Parse(operandStrArray[loopCounter]) * sign);
                        }
                        catch (System.FormatException e1)
                        {
                            try
                            {
                                string temp = operandStrArray[loopCounter].Replace("|", string.Empty);
                                result += (double.Parse(temp) * sign);
                                Debug.LogWarning(e1);
                            }
                            catch (System.FormatException e2)
                            {
                                Debug.LogWarning(e2);
                            }
                        }
                        break;
                    }
                }
            }

            return result;
        }
    }
}
