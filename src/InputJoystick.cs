using UnityEngine;

/// <summary>
/// Input abstraction : Input with touch screen.
/// Only one touch to move the rabbit (with a joystick like behavior), instead of two.
/// Jumping is performed with a second touch in the joystick region.
/// </summary>
public class InputJoystick : InputAbstraction
{
    public enum Axis
    {
        Vertical,
        Horizontal
    }

    public OnScreenJoystick onScreenJoystick;
    public InputRegion validRegion;
    public ActualGame game;

    public bool calibrated = false;
    public Vector2 center = new Vector2(0, 0);
    public Vector2 controlTouch = new Vector2(0, 0);
    public Vector2 neutralDistance = new Vector2(0.015f, 0.02f);
    public Vector2 maxDistance = new Vector2(0.03f, 0.05f);

    /// <summary>
    /// Awake this instance.
    /// </summary>
    public void Awake()
    {
        game = GameIF.GetGame() as ActualGame;
    }

    /// <summary>
    /// Called at the beginning, after the Awake() method.
    /// </summary>
    public void Start()
    {
        if (onScreenJoystick)
        {
            onScreenJoystick.Initialize(game.playerCamera.transform);
            onScreenJoystick.gameObject.active = true;
        }
        else
        {
            Debug.LogError("Could not find joystick");
        }
    }

    /// <summary>
    /// Gets the axis.
    /// </summary>
    /// <returns>The axis.</returns>
    /// <param name="a">The axis to get the button.</param>
    public float GetAxis(Axis a)
    {
        if (!calibrated)
        {
            return 0.0f;
        }
        // Follows the touch nearest last frame's, so the second (jump) finger does not move the
        // joystick.
        Vector2 closestTouch = validRegion.GetClosestTouchPosition(controlTouch);
        controlTouch = closestTouch;
        Vector2 diffTouch = closestTouch - center;

        float valueMove;
        float max;
        float neutral;

        if (a == Axis.Horizontal)
        {
            valueMove = diffTouch.x;
            max = maxDistance.x;
            neutral = neutralDistance.x;
        }
        else // a == Axis.Vertical
        {
            valueMove = diffTouch.y;
            max = maxDistance.y;
            neutral = neutralDistance.y;
        }

        if (Mathf.Abs(valueMove) <= neutral)
        {
            return 0;
        }
        if (valueMove >= max)
        {
            return 1;
        }
        if (valueMove <= -max)
        {
            return -1;
        }
        if (valueMove > neutral)
        {
            // Maps the range between dead zone and max onto 0..1. E.g. x offset 0.0225 gives 0.5.
            return ((valueMove - neutral) / (max - neutral));
        }
        else // valueMove < -neutral
        {
            return ((valueMove - -neutral) / (max - neutral));
        }
    }

    /// <summary>
    /// Gets the jump.
    /// </summary>
    /// <returns><c>true</c> if the player wants to jump, <c>false</c> otherwise.</returns>
    public override bool GetJump()
    {
        // Exactly two touches in the region is a jump; three or more is not.
        bool value = validRegion.GetTouchCount() == 2;
        if (onScreenJoystick)
        {
            if (value)
            {
                onScreenJoystick.Jump();
            }
            else
            {
                onScreenJoystick.DontJump();
            }
        }
        return value;
    }

    /// <summary>
    /// Gets the lateral control.
    /// </summary>
    /// <returns>The lateral control between -1 and 1.</returns>
    public override float GetLateralControl()
    {
        float axis = GetAxis(Axis.Horizontal);
        if (onScreenJoystick)
        {
            // The on-screen animation only shows a direction past half deflection, though the full
            // analog value is returned.
            if (axis < -0.5f)
            {
                onScreenJoystick.GoLeft();
            }
            else if (axis > 0.5f)
            {
                onScreenJoystick.GoRight();
            }
            else
            {
                onScreenJoystick.StayInPlace();
            }
            
        }
        return axis;
    }

	/// <summary>
    /// Update this instance.
	/// </summary>
    public void Update () 
    {
        if (validRegion.IsTouched() && !game.isInPause && !game.scoreBoard.scoreBoardIsShown)
        {
            if (!calibrated)
            {
                // Calibration of the joystick (first frame of the touch).
                center = validRegion.GetTouchPosition();
                controlTouch = center;
                calibrated = true;
                if (onScreenJoystick)
                {
                    // Converts the centre from region-normalized to screen-normalized coordinates.
                    Vector2 screenCenter = center;
                    screenCenter.x *= validRegion.sizex;
                    screenCenter.y *= validRegion.sizey;
                    screenCenter.x += validRegion.posx;
                    screenCenter.y += validRegion.posy;
                    onScreenJoystick.ActivateCenter();
                    onScreenJoystick.SetCenterPosition(screenCenter);
                }
            }
        }
        else
        {
            // Release of the touch.
            calibrated = false;
            if (onScreenJoystick)
            {
                onScreenJoystick.DeactivateCenter();
            }
        }
	}
}
