using UnityEngine;

/// <summary>
/// First input test with touch screen, simple controls.
/// </summary>
public class InputTouch25Buttons : InputAbstraction
{
    public InputRegion leftRightRegion;

    public float speed;

    public KeyCode keyRight = KeyCode.RightArrow;
    public KeyCode keyLeft = KeyCode.LeftArrow;
    public KeyCode keyJump = KeyCode.UpArrow;

    public float leftPos = 0.33f;
    public float rightPos = 0.66f;

    /// <summary>
    /// Checks game object fields.
    /// </summary>
    public void CheckFields()
    {
        Dbg.NotNull(leftRightRegion, "InputTouch25Buttons->leftRightRegion");
    }

    /// <summary>
    /// Checks fields on load.
    /// </summary>
    public void Awake()
    {
        CheckFields();
    }

    /// <summary>
    /// Gets the lateral control.
    /// </summary>
    /// <returns>The lateral control between -1 and 1.</returns>
    public override float GetLateralControl()
    {
        if (leftRightRegion.IsTouched())
        {
            Vector2 touchPos = leftRightRegion.GetTouchPosition();
            // Outer bands give full speed; between leftPos and rightPos speed runs linearly from
            // -1 to 1. E.g. x = 0.495 gives 0.
            if (touchPos.x < leftPos)
            {
                speed = -1;
                return speed;
            }
            if (touchPos.x > rightPos)
            {
                speed = 1;
                return speed;
            }
            float interp = (touchPos.x - leftPos) / (rightPos - leftPos);
            speed = 1 * interp - 1 * (1 - interp);
            return speed;
        }
        else
        {
            if (Input.GetKey(keyLeft))
            {
                return -1;
            }
            else if (Input.GetKey(keyRight))
            {
                return 1;
            }
            // With no touch or key, the last touch speed is kept.
            return speed;
        }
    }

    /// <summary>
    /// Gets the jump.
    /// </summary>
    /// <returns><c>true</c> if the player wants to jump, <c>false</c> otherwise.</returns>
    public override bool GetJump()
    {
        // Jumps whenever the movement region is not touched.
        return !leftRightRegion.IsTouched();
    }


}
