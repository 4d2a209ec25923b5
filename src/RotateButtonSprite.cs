/*
 * A selector that cycles through animation state names on a packed sprite, driven by sprite
 * buttons. The left arrow steps back, while the right arrow and the display step forward, and the
 * callback runs after each step. SetIndex jumps straight to a position without running the
 * callback, and EnableAndSetStyle changes input and look together.
 */
using System;
using UnityEngine;

public class RotateButtonSprite : UnityEngine.MonoBehaviour
{
    private string[] states = null;
    private int currentIndex = 0;
    public ButtonSprite leftButton;
    public ButtonSprite rightButton;
    public ButtonSprite display;
    public PackedSprite packedSprite;
    public bool loopAround = false;
    protected StartMenu.Action myAction = null;

	public void Initialize(StartMenu menu, string[] states, int defaultPosition, StartMenu.Action action)
	{
		this.states = states;
        currentIndex = defaultPosition;
		leftButton.Initialize(menu, new StartMenu.Action(Left));
		rightButton.Initialize(menu, new StartMenu.Action(Right));
		display.Initialize(menu, new StartMenu.Action(Right));
		myAction = action;
		// States must be non-empty and defaultPosition a valid index, since both index the states
		// array directly.
		packedSprite.defaultAnim = packedSprite.GetStateIndex(states[defaultPosition]);
		packedSprite.playAnimOnStart = true;
		packedSprite.PlayAnim(states[currentIndex]);
	}
	
	/// <summary>
	/// The same setup, except the buttons are initialized from a camera transform instead of a
	/// menu.
	/// </summary>
	public void Initialize(Transform cam, string[] states, int defaultPosition, StartMenu.Action action)
	{
		this.states = states;
        currentIndex = defaultPosition;
		leftButton.Initialize(cam, new StartMenu.Action(Left));
		rightButton.Initialize(cam, new StartMenu.Action(Right));
		display.Initialize(cam, new StartMenu.Action(Right));
		myAction = action;
		packedSprite.defaultAnim = packedSprite.GetStateIndex(states[defaultPosition]);
		packedSprite.playAnimOnStart = true;
		packedSprite.PlayAnim(states[currentIndex]);
	}

    public void Left()
    {
        // With loopAround, stepping left from 0 wraps to states.Length - 1.
        if ((currentIndex > 0) || loopAround)
        {
            currentIndex--;
            if (currentIndex < 0)
                currentIndex = states.Length - 1;
            packedSprite.PlayAnim(states[currentIndex]);
            if (myAction != null)
                myAction();
        }
    }

    public void Right()
    {
        // At the last state without loopAround nothing happens and the callback does not run.
        if ((currentIndex < states.Length - 1) || loopAround)
        {
            currentIndex++;
            if (currentIndex >= states.Length)
                currentIndex = 0;
            packedSprite.PlayAnim(states[currentIndex]);
            if (myAction != null)
                myAction();
        }
    }
    public void SetIndex(int index)
    {
        // The index wraps by modulo; for example, index 5 with three states selects 2. The
        // callback is not invoked.
        currentIndex = index % states.Length;
        packedSprite.PlayAnim(states[currentIndex]);
    }

    public void Enable(bool enable)
    {
        leftButton.Enable(enable);
        rightButton.Enable(enable);
        display.Enable(enable);
    }

    public void SetStyle(StartMenu.ButtonStyle style)
    {
        leftButton.SetStyle(style);
        rightButton.SetStyle(style);
        display.SetStyle(style);
    }

    public void EnableAndSetStyle(bool enable)
    {
        Enable(enable);
        // Enabled selectors get the Active style and disabled ones the Inactive style.
        SetStyle(enable ? StartMenu.ButtonStyle.Active : StartMenu.ButtonStyle.Inactive);
    }

    /// <summary>
    /// Returns the state name, not its index.
    /// </summary>
    public string getChoice()
    {
        return states[currentIndex];
    }
}
