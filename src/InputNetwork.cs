using UnityEngine;

/// <summary>
/// Input abstraction : Input received from the network.
/// </summary>
public class InputNetwork : InputAbstraction
{
    /// <summary>
    /// Latest state received from a client; read back as this player's input.
    /// </summary>
    public bool jump;
    public float lateral;
    public float dataTime;

    /// <summary>
    /// Gets the lateral control.
    /// </summary>
    /// <returns>The lateral control between -1 and 1.</returns>
    public override float GetLateralControl()
    {
        return lateral;
    }

    /// <summary>
    /// Gets the jump.
    /// </summary>
    /// <returns><c>true</c> if the player wants to jump, <c>false</c> otherwise.</returns>
    public override bool GetJump()
    {
        return jump;
    }

    public void ReceiveDataFromClient(bool jump, float lateral, float timestamp)
    {
        // Older or equal timestamps are ignored, so packets arriving out of order cannot roll back
        // input.
        if (dataTime < timestamp)
        {
            this.jump = jump;
            this.lateral = lateral;
            dataTime = timestamp;
        }
    }


}
