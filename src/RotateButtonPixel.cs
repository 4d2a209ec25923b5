/*
 * A selector that cycles through a list of animation state names on a packed sprite. The left
 * arrow steps back, while the right arrow and the display itself step forward, and the callback
 * runs after each change. getChoice returns the selected state name.
 */
using System;
using UnityEngine;

public class RotateButtonPixel : MonoBehaviour
{
	private string[] states = null;
    private int currentIndex = 0;
    public PixelButton leftButton;
    public PixelButton rightButton;
    public PixelButton display;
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
		// Setting defaultAnim from the state index makes the sprite start on the chosen state when
		// it plays on start, and PlayAnim shows it immediately.
		packedSprite.defaultAnim = packedSprite.GetStateIndex(states[defaultPosition]);
		packedSprite.playAnimOnStart = true;
		packedSprite.PlayAnim(states[currentIndex]);
	}
	
	/// <summary>
	/// This matches the menu overload, except the buttons are initialized without a menu.
	/// </summary>
	public void Initialize(string[] states, int defaultPosition, StartMenu.Action action)
	{
		this.states = states;
        currentIndex = defaultPosition;
		leftButton.Initialize(new StartMenu.Action(Left));
		rightButton.Initialize(new StartMenu.Action(Right));
		display.Initialize(new StartMenu.Action(Right));
		myAction = action;
		packedSprite.defaultAnim = packedSprite.GetStateIndex(states[defaultPosition]);
		packedSprite.playAnimOnStart = true;
		packedSprite.PlayAnim(states[currentIndex]);
	}

    public void Left()
    {
        // The index is 0-based; with loopAround, stepping left from 0 wraps to the last state, for
        // example index 2 of three.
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
        // Without loopAround the last state is a stop, and the callback does not run there.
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
    
    /// <summary>
    /// This affects all three buttons, the display included.
    /// </summary>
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

    public string getChoice()
    {
        return states[currentIndex];
    }
}
