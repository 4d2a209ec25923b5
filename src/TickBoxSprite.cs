/*
 * A sprite toggle: each Action flips isOn, plays animation 1 for on or 0 for off, then runs the
 * callback. Initialize makes that animation the default, and OnEnable replays it so a re-enabled
 * box shows its state. OnDestroy removes it from the menu's button list.
 */
using UnityEngine;
using Param = Parameters;

public class TickBoxSprite : ButtonSprite
{
	protected bool isOn = false;
	
	public override void Action()
	{
		isOn = !isOn;
		packedSprite.PlayAnim((isOn?1:0));
		if(myAction != null)
			myAction();
	}
	
	public void Initialize(StartMenu menu, bool initiallyOn, StartMenu.Action action)
	{
		Initialize(menu, action);
		isOn = initiallyOn;
		
		packedSprite.defaultAnim = initiallyOn?1:0;
		packedSprite.playAnimOnStart = true;
		packedSprite.PlayAnim((initiallyOn?1:0));
	}
	public void Initialize(Transform cam, bool initiallyOn, StartMenu.Action action)
	{
		Initialize(cam, action);
		myAction = action;
		isOn = initiallyOn;
		
		packedSprite.defaultAnim = initiallyOn?1:0;
		packedSprite.playAnimOnStart = true;
		packedSprite.PlayAnim((initiallyOn?1:0));
	}
	
	public void OnEnable()
	{
		packedSprite.PlayAnim((isOn?1:0));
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
