/*
 * Adds press-and-hold repeat to RNguiBase controls. Pressing a button steps the value once right
 * away. While the button stays held, Update steps it again each frame once the held time passes
 * _pressSpeed. Subclasses supply Increase and Decrease.
 */
using UnityEngine;

public abstract class RNguiIncreaseDecrease : RNguiBase
{
    public static DontOverlapStack<RNguiIncreaseDecrease> keyFocusedStack = new DontOverlapStack<RNguiIncreaseDecrease>();

    /// <summary>
    /// Shared by both buttons and reset only on release, so once 0.15 s have passed the step
    /// repeats every frame, not every 0.15 s.
    /// </summary>
    protected float _accumulcatedTime = 0;
    protected float _pressSpeed = 0.15f;

    protected bool _increaseButtonPressed;
    protected bool _decreaseButtonPressed;

    protected override void Update()
    {
        base.Update();

        if (_increaseButtonPressed)
        {
            _accumulcatedTime += Time.deltaTime;
            if (_accumulcatedTime > _pressSpeed)
            {
                Increase();
            }
        }
        if (_decreaseButtonPressed)
        {
            _accumulcatedTime += Time.deltaTime;
            if (_accumulcatedTime > _pressSpeed)
            {
                Decrease();
            }
        }
    }

    public abstract void Increase();

    public abstract void Decrease();

    public void PressIncreaseButton()
    {
        Increase();
        _increaseButtonPressed = true;
    }

    public void ReleaseIncreaseButton()
    {
        _increaseButtonPressed = false;
        _accumulcatedTime = 0;
    }


    public void PressDecreaseButton()
    {
        Decrease();
        _decreaseButtonPressed = true;
    }

    public void ReleaseDecreaseButton()
    {
        _decreaseButtonPressed = false;
        _accumulcatedTime = 0;
    }
}
