using UnityEngine;

/// <summary>
/// Input abstraction, for all controls.
/// </summary>
public class InputAbstraction : MonoBehaviour
{

    /// <summary>
    /// Gets the lateral control.
    /// </summary>
    /// <returns>The lateral control between -1 and 1.</returns>
    public virtual float GetLateralControl()
    {
        return 0.0f;
    }

    /// <summary>
    /// Gets the jump.
    /// </summary>
    /// <returns><c>true</c> if the player wants to jump, <c>false</c> otherwise.</returns>
    public virtual bool GetJump()
    {
        return false;
    }

	/// <summary>
	/// Gets the pause.
	/// </summary>
	/// <returns><c>true</c> if the player wants to pause, <c>false</c> otherwise.</returns>
	public virtual bool GetPause()
	{
		return false;
	}

    /// <summary>
    /// Gets the quit.
    /// </summary>
    /// <returns><c>true</c> if the player wants to quit, <c>false</c> otherwise.</returns>
    public virtual bool GetExit()
    {
        return false;
    }
}
