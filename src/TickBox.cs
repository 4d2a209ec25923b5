/*
 * A Button whose Action flips its on/off state, sets _r to 1 for on or 2 for off plus
 * shiftInValue, then runs the callback. Initialize only sets the starting state.
 */
using Param = Parameters;
using UnityEngine;

public class TickBox : Button
{
	private bool isOn = false;
	public int shiftInValue = 0;
	
	public override void Action()
	{
		isOn = !isOn;
		_r = (isOn?1:2) + shiftInValue;
		if(myAction != null)
			myAction();
	}
	
	public void Initialize(StartMenu menu, bool initiallyOn, StartMenu.Action action)
	{
		Initialize(menu, action);
		isOn = initiallyOn;
		_r = (initiallyOn?1:2) + shiftInValue;
	}
	public void Initialize(Transform cam, bool initiallyOn, StartMenu.Action action)
	{
		Initialize(cam, action);
		isOn = initiallyOn;
		_r = (initiallyOn?1:2) + shiftInValue;
	}
	
	public bool IsOn()
	{
		return isOn;
	}
	
	public override void OnDestroy()
	{
		if(menu)
			menu.buttonList.Remove(this);
	}
}
