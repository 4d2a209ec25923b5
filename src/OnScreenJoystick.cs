using UnityEngine;

/// <summary>
/// Example of a visual element that could help users to know
/// in which direction to go in an on-screen environment.
/// In this case, a joystick with up, left and right arrows, and a center.
/// </summary>
public class OnScreenJoystick : MonoBehaviour {
	
	public GameObject leftArrow;
	public GameObject rightArrow;
	public GameObject upArrow;
	public GameObject center;
	
	public Transform cam;


	public void Initialize(Transform cam) {
		this.cam = cam;
	}
	
	
	public void GoLeft() {
		if (leftArrow!=null)
			leftArrow.active = true;
		if (rightArrow!=null)
			rightArrow.active = false;		
	}
	
	
	public void GoRight() {
		if (rightArrow!=null)
			rightArrow.active = true;
		if (leftArrow!=null)
			leftArrow.active = false;
	}
	
	
	public void StayInPlace() {
		if (rightArrow!=null)
			rightArrow.active = false;
		if (leftArrow!=null)			
			leftArrow.active = false;
	}
	
	
	public void Jump() {
		if (upArrow != null)
			upArrow.active = true;
	}
	
	
	public void DontJump() {
		if (upArrow != null)
			upArrow.active = false;
	}
	
	
	public void ActivateCenter() {
		if (center != null) {
			center.active = true;
		}
	}
	
	
	/// <summary>
	/// Hiding the centre also hides every arrow, leaving no stale direction shown.
	/// </summary>
	public void DeactivateCenter() {
		if (center != null) {
			center.active = false;
		}
		
		if (leftArrow != null)
			leftArrow.active = false;
		if (rightArrow != null)
			rightArrow.active = false;		
		if (upArrow != null)
			upArrow.active = false;
	}
	
	
	public void SetCenterPosition(Vector2 pos) {
		Vector3 localPos = cam.InverseTransformPoint(transform.position);
		// Camera fov is vertical and in degrees, so it is converted to radians.
		float angleV = cam.camera.fov*Mathf.PI/180;
        float viewHeight = 2f * Mathf.Tan(angleV/2) * localPos.z;
        float viewWidth = viewHeight * cam.camera.aspect;
        
        // pos is normalized to 0..1 with 0.5 at screen centre; the difference from the current
        // local position is translated so only x and y change.
        float localX = (-0.5f + pos.x)*viewWidth;
        float localY = (-0.5f + pos.y)*viewHeight;

		transform.Translate(localX - transform.localPosition.x,
                            localY - transform.localPosition.y,
                            0);
	}
	
	
	
}
