using UnityEngine;

/// <summary>
/// Input abstraction : Input with keyboard.
/// </summary>
public class InputKeyboard : InputAbstraction
{
    /// <summary>
    /// When both keys are held, left wins.
    /// </summary>
    public KeyCode keyLeft = KeyCode.LeftArrow;
    public KeyCode keyRight = KeyCode.RightArrow;
    public KeyCode keyJump = KeyCode.UpArrow;

    /// <summary>
    /// Gets the lateral control.
    /// </summary>
    /// <returns>The lateral control between -1 and 1.</returns>
    public override float GetLateralControl()
    {
        // Returns only -1, 0 or 1; no analog values.
        if (Input.GetKey(keyLeft))
        {
            return -1;
        }
        else if (Input.GetKey(keyRight))
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Gets the jump.
    /// </summary>
    /// <returns><c>true</c> if the player wants to jump, <c>false</c> otherwise.</returns>
    public override bool GetJump()
    {
        return Input.GetKey(keyJump);
    }


}
