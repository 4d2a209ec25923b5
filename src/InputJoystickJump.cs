using UnityEngine;

/// <summary>
/// Input abstraction : Input with touch screen.
/// Only one touch to move the rabbit (with a joystick like behavior), instead of two.
/// Jumping is performed on the other side (any touch except in the joystick region).
/// </summary>
public class InputJoystickJump : InputAbstraction
{
    public enum Axis
    {
        Vertical,
        Horizontal
    }

    public PackedSprite joystickHud;
    public InputRegion validRegion;
    public InputRegion jumpRegion;
    public PixelButton jumpButton;
    public ActualGame game;
    

    public Camera hudCamera;

    public bool calibrated = false;
    /// <summary>
    /// Touch origin in the valid region's normalized coordinates, set on the first frame of each
    /// touch.
    /// </summary>
    public Vector2 center = new Vector2(0,0);
    public Vector2 controlTouch = new Vector2(0, 0);
    /// <summary>
    /// Dead zone per axis; smaller offsets return 0.
    /// </summary>
    public Vector2 neutralDistance = new Vector2(0.015f, 0.02f);
    public Vector2 maxDistance = new Vector2(0.03f, 0.05f);

    /// <summary>
    /// Initializes the specified move.
    /// </summary>
    /// <param name="move">Prefab.</param>
    /// <param name="buttonColor">Color.</param>
    public void Initialize(PixelButton jump, PackedSprite move, Color buttonColor)
    {
        jumpButton = jump;
        joystickHud = move;
        if (jumpButton)
        {
            jumpButton.packedSprite.SetColor(buttonColor);
        }
        joystickHud = move;
        joystickHud.SetColor(buttonColor);
    }

    /// <summary>
    /// Awaked this instance.
    /// </summary>
    public void Awake()
    {
        game = GameIF.GetGame() as ActualGame;
        hudCamera = game.hudCamera;
        transform.parent = hudCamera.transform;
    }

    /// <summary>
    /// Called at the beginning, after the Awake() method.
    /// </summary>
    public void Start()
    {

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
        // Follows the touch nearest last frame's, so a second finger does not steal the joystick.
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
            // Maps the range between dead zone and max onto 0..1. E.g. x offset 0.0225 gives
            // (0.0225-0.015)/0.015 = 0.5.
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
        // Keyboard and gamepad button also count as jump.
        bool value = jumpRegion.IsTouched() || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.JoystickButton0);
        if (jumpButton)
        {
            if (value)
            {
                jumpButton.AnimatePress();
            }
            else
            {
                jumpButton.AnimateRelease();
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
        // Read first so the touch tracking updates even when arrow keys override.
        float axis = GetAxis(Axis.Horizontal);

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            return -1;
        }
		else if (Input.GetKey(KeyCode.RightArrow)) 
		{
			return 1;
		}
        else
        {
            return axis;
        }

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

                // Displacement of the joystick.
                joystickHud.transform.Translate(-joystickHud.transform.position);
                joystickHud.transform.Translate((center.x * validRegion.sizex + validRegion.posx - 0.5f) * 2 * hudCamera.camera.aspect * hudCamera.orthographicSize,
                                                (center.y * validRegion.sizey + validRegion.posy - 0.5f) * 2 * hudCamera.orthographicSize,
                                                0);
            }
        }
        else
        {
            // Release of the touch.
            calibrated = false;
        }
	}
}
