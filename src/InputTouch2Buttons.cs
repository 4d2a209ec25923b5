/*
 * Turns two touch regions into lateral input: left gives -1, right gives 1 and neither gives 0.
 * Touching both signals a jump and returns the last single direction, so movement continues during
 * the jump.
 */
using UnityEngine;

public class InputTouch2Buttons : InputAbstraction {
	
	public InputRegion regionLeft;
	public InputRegion regionRight;    
	private int previousDir;
	
	
	public void CheckFields() {
		Dbg.NotNull(regionLeft, "InputTouch2Buttons->regionLeft");
		Dbg.NotNull(regionRight, "InputTouch2Buttons->regionRight");		
	}
	
	
	public void Awake() {
		CheckFields();
	}
	
	
	public override float GetLateralControl() {
		
		if (regionLeft.IsTouched() && regionRight.IsTouched())
			return previousDir;
		else if (regionLeft.IsTouched()) {
			previousDir = -1;
			return previousDir;
		}
		else if (regionRight.IsTouched()) {
			previousDir = 1;
			return previousDir;
		}
		previousDir = 0;
		return previousDir;
	}
	
	
	public override bool GetJump() {
		return (regionLeft.IsTouched() && regionRight.IsTouched());
	}
		
}
