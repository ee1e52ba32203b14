/*
 * Measures unscaled frame time: each Update adds the real time since the previous Update, rounds
 * the accumulated time to whole milliseconds and carries the rounding remainder into the next
 * frame. GetRealTimeDelta returns the latest value through the singleton.
 */
using UnityEngine;

public class RealDeltaTime : SingletonBase<RealDeltaTime>
{
    private float _timeStart;

    private bool _timeStarted;

    private float _actual = 0.0f;
    private float _timeDelta;

    private float delta;

    protected override void OnAwake()
    {
        base.OnAwake();
        _timeStarted = false;
        _timeStart = Time.realtimeSinceStartup;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        delta = UpdateRealTimeDelta();
    }

    public static float GetRealTimeDelta()
    {
        return SingletonBase<RealDeltaTime>.Instance.delta;
    }

    public float UpdateRealTimeDelta()
    {
        if (_timeStarted)
        {
            var now = Time.realtimeSinceStartup;
            var timePassed = now - _timeStart;
            _actual += Mathf.Max(0.0f, timePassed);

            // E.g. 0.01675 s accumulated gives 0.017 s and carries -0.00025 s over; a gap above 1
            // s is cut to 1 s and the excess is dropped.
            _timeDelta = 0.001f * Mathf.Round(_actual * 1000.0f);
            _actual -= _timeDelta;

            //pathological limits
            if (_timeDelta > 1f)
                _timeDelta = 1f;
            _timeStart = now;
        }
        else
        {
            _timeStarted = true;
            _timeStart = Time.realtimeSinceStartup;
            _timeDelta = 0f;
        }
        return _timeDelta;
    }
}
