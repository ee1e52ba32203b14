/*
 * Utilities for scenes, the editor and strings: finding components including inactive ones,
 * reading the editor Game view size, projecting world positions through the current NGUI camera,
 * parsing "ID:"-style labels and filtering numeric text.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SybeVel
{
    public static class Helper
    {
        public static List<T> FindObjectsInScene<T>() where T : UnityEngine.Component
        {
            var toReturn = new List<T>();

            // FindObjectsOfTypeAll also returns inactive objects and loaded assets. Only objects
            // whose hideFlags equal HideInHierarchy exactly are dropped, so objects with combined
            // flags still pass.
            var objects = (UnityEngine.Component[])Resources.FindObjectsOfTypeAll(typeof(T));

            foreach (var obj in objects)
            {
                if (obj.hideFlags == HideFlags.HideInHierarchy)
                    continue;

                toReturn.Add((T)obj);
            }

            return toReturn;
        }

        public static Vector2 GetMainGameViewSize()
        {
            // Calls an internal editor method through reflection, so it works only inside the
            // Unity editor, where the UnityEditor assembly is loaded.
            System.Type T = System.Type.GetType("UnityEditor.GameView,UnityEditor");
            System.Reflection.MethodInfo GetSizeOfMainGameView = T.GetMethod("GetSizeOfMainGameView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            System.Object Res = GetSizeOfMainGameView.Invoke(null, null);
            return (Vector2)Res;
        }

        public static Vector2 ConvertScreenPosition(Vector3 position)
        {
            return (Vector2)UICamera.currentCamera.WorldToScreenPoint(position);
        }

        public static int StrIdToIntId(string IdStr, string subStr)
        {
            if(IdStr == null)
                return -1;

            if(subStr == null)
                Debug.Log("null");

            // Removes every occurrence of subStr and parses what is left: ("ID:12", "ID:") gives
            // 12, and any leftover non-digit makes int.Parse throw.
            return int.Parse(IdStr.Replace(subStr, string.Empty));
        }

        public static string FilterNumeric(string valueStr)
        {
            StringBuilder result = new StringBuilder();

            // Keeps digits, backspace, \n, \r, '+', '-' and '.', and drops everything else,
            // including spaces; "12.5 deg" becomes "12.5".
            for(int i=0; i<valueStr.Length; ++i)
            {
                if(char.IsDigit(valueStr[i]) || valueStr[i]==Keyword.Char.Back || valueStr[i] == Keyword.Char.Newline
                 || valueStr[i] == Keyword.Char.Return_r || valueStr[i] == Keyword.Char.Plus
                 || valueStr[i] == Keyword.Char.Minus || valueStr[i] == Keyword.Char.Dot)
                {
                    result.Append(valueStr[i]);
                }
            }
            return result.ToString();
        }
    }
}
