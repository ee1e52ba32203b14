/*
 * Turns one key's Unity input state into calls of onProcess, with key repeat: pressing the key
 * fires once right away, and holding it past a threshold fires again at a steady step.
 * CheckPressKey has to run every frame to track how long the key is held.
 */
using System;
using UnityEngine;

/// <summary>
/// 키보드 입력 동작 관리 및 처리 클래스입니다.
/// </summary>
public class KeyInputProcessor
{
    protected const float PressingThreshold = 0.5f;
    protected const float PressingThresholdStep = 0.05f;
    protected KeyCode keyCode;
    public Action onProcess;

    public KeyInputProcessor(KeyCode keyCode)
    {
        this.keyCode = keyCode;
    }

    public KeyInputProcessor(KeyCode keyCode, Action onProcess)
    {
        this.keyCode = keyCode;
        this.onProcess = onProcess;
    }

    /// <summary>
    /// This hold timer is static, so every instance, whatever its key, adds to and resets the same
    /// counter.
    /// </summary>
    protected static float pressingTime = 0;

    public void CheckPressKey()
    {
        // The down and up flags are true only on the frame the key changes state, while the held
        // flag stays true for every held frame, including the down frame.
        var d = Input.GetKeyDown(keyCode);
        var u = Input.GetKeyUp(keyCode);
        var p = Input.GetKey(keyCode);

        if (d == false && u == false && p == false)
        {
            return;
        }

        if (p)
        {
            pressingTime += Time.deltaTime;
        }

        if (d)
        {
            pressingTime = 0f;

            if (onProcess != null)
            {
                onProcess();
            }
        }

        // At about 60 fps (0.0167 s a frame), the time passes 0.5 after about 30 held frames and
        // fires. It then drops by 0.05 to just under 0.5 and crosses again about every three
        // frames, so repeats come roughly every 0.05 s.
        if (pressingTime > PressingThreshold &&
            pressingTime - PressingThresholdStep > 0f)
        {
            pressingTime -= PressingThresholdStep;

            if (onProcess != null)
            {
                onProcess();
            }
        }

        if (u)
        {
            pressingTime = 0f;
        }
    }
}
