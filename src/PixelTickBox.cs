/*
 * A toggle button that flips its on/off state on each press, shows that state through its sprite's
 * animation, then runs the callback.
 */
using System;
using UnityEngine;

public class PixelTickBox : PixelButton
{
	protected bool isOn;
	
	public override void Action()
	{
		isOn = !isOn;
		// Animation index 1 shows on and 0 shows off, matching the defaultAnim values set in
		// Initialize.
		packedSprite.PlayAnim(isOn ? 1 : 0);
			
		if (myAction != null)
		{
			myAction();
		}
	}
	
	public void Initialize(StartMenu menu, bool initiallyOn, StartMenu.Action action)
	{
        base.Initialize(menu, action);
		isOn = initiallyOn;
		menu.buttonList.Add(this);
		packedSprite.PlayAnim(initiallyOn ? "On" : "Off");
		packedSprite.playAnimOnStart = true;
		packedSprite.defaultAnim = initiallyOn ? 1 : 0;
	}
	
	public void Initialize(bool initiallyOn, StartMenu.Action action)
	{
		Initialize(action);
		myAction = action;
		isOn = initiallyOn;
		packedSprite.PlayAnim(initiallyOn ? "On" : "Off");
		packedSprite.playAnimOnStart = true;
		packedSprite.defaultAnim = initiallyOn ? 1 : 0;	
	}
	
	public void OnEnable()
	{
		// Reapplies the current state's animation each time the object is enabled again.
		packedSprite.PlayAnim(isOn ? "On" : "Off");
	}
	
	public bool IsOn()
	{
		return isOn;
	}
}
