/*
 * Moves the menu camera sideways between panels placed menuWidth apart, and vertically through the
 * credits. Each Update runs one mode: the credits phases while the menu shows credits; while the
 * menu is sliding, a pass-through in which shift moves the camera and x is read back into
 * previousPosition; otherwise an eased move from previousPosition to the menu's currentPosition.
 * The speed recorded by shift becomes the start speed of the move once sliding ends. Buttons are
 * disabled when a move starts and re-enabled when it lands.
 */
using UnityEngine;

public class MenuCameraScript : MonoBehaviour {

	public StartMenu menu;

	public float menuWidth = 22;
	public float menuHeight = 16;

	/// <summary>
	/// Panel index the camera last settled at, or a fractional index after a drag or clamp; panel i
	/// is centred at x = menuWidth * (i + 0.5), so 1 means x = 33 with a width of 22.
	/// </summary>
	public float previousPosition = 1;

	public bool moving;
	public float startMoveTime;
	public float moveDuration = 1;
	public float moveDurationSupplement = 0.08f;

	public GameObject menuOverlay;

	public enum CreditsPhase {Before, Credits, After};
	
	bool zeroInitialSpeed;
	
	public float verticalSpeed;
	private float creditsRollingSpeed = -3;
	private float afterCreditsRollingSpeed = -50;
	
	public Transform creditsTransform;
	public Transform creditsSplash;
	
	public CreditsPhase creditsPhase;
	
	public float speed;
	private float acceleration;
	private float x0;
	
	public void Initialize(StartMenu menu) {
		this.menu = menu;
	}
	
	public bool IsStabilized() {
		return previousPosition == menu.currentPosition;
	}
	
	public float getMoveDuration()
	{
		return moveDuration*(1+moveDurationSupplement);
	}

	public void StopShowingCredits()
	{
		creditsPhase = CreditsPhase.After;
	}

	void Update () {
		
		if (menu.showingCredits)
		{
			if (creditsPhase == CreditsPhase.Before)
			{
				// Climbs faster by 100 units per second each second while below a threshold
				// between the home view and the splash, or while verticalSpeed is under
				// 40*deltaTime, so the climb cannot stall; past that it brakes.
				if (transform.position.y < ((creditsSplash.position.y - menuHeight/2 + creditsSplash.lossyScale.y/2)/2 + menuHeight*0.55f) || verticalSpeed < 40*Time.deltaTime)
				{
					verticalSpeed += 100*Time.deltaTime;
				}
				else
				{
					verticalSpeed -= 100*Time.deltaTime;
				}
				transform.Translate(0,verticalSpeed*Time.deltaTime,0);
				
				// Reaching the splash's top edge (its centre plus half its world height) shows the
				// credits and starts the roll.
				if (transform.position.y >= creditsSplash.position.y + creditsSplash.lossyScale.y/2)
				{
					creditsPhase = CreditsPhase.Credits;
					creditsTransform.gameObject.active = true;
				}
			}
			else if (creditsPhase == CreditsPhase.Credits)
			{
				if (menu.sliding)
				{
					return;
				}
				
				// Steers verticalSpeed toward -3 by at most 60 per second without overshooting: at
				// 10 with deltaTime 0.02 the step is Max(-1.2, -13) = -1.2, giving 8.8.
				if (verticalSpeed < creditsRollingSpeed)
				{
					verticalSpeed += Mathf.Min(60*Time.deltaTime, creditsRollingSpeed - verticalSpeed);
				}
				else
				{
					verticalSpeed += Mathf.Max(-60*Time.deltaTime, creditsRollingSpeed - verticalSpeed);
				}
				
				transform.Translate(0,verticalSpeed*Time.deltaTime,0);
				
				// Back at home height (7.5 for a height of 16), x snaps to 1.5 * menuWidth, which
				// is panel index 1, and the phase resets so the next showing climbs again.
				if (transform.position.y <= menuHeight/2 - 0.5f)
				{
					menu.enableAllButtons();
					menu.showingCredits = false;
					verticalSpeed = 0;
					transform.Translate(1.5f*menuWidth - transform.position.x, menuHeight/2 - 0.5f - transform.position.y, 0);
					creditsTransform.gameObject.active = false;
					
					creditsPhase = CreditsPhase.Before;
				}
			}
			else if (creditsPhase == CreditsPhase.After)
			{
				if (verticalSpeed < afterCreditsRollingSpeed)
				{
					verticalSpeed += Mathf.Min(40, afterCreditsRollingSpeed - verticalSpeed);
				}
				else
				{
					verticalSpeed += Mathf.Max(-40, afterCreditsRollingSpeed - verticalSpeed);
				}
				
				transform.Translate(0,verticalSpeed*Time.deltaTime,0);
				
				if (transform.position.y <= menuHeight/2)
				{
					menu.enableAllButtons();
					menu.showingCredits = false;
					verticalSpeed = 0;
					transform.Translate(1.5f*menuWidth - transform.position.x, menuHeight/2 - transform.position.y, 0);
					creditsTransform.gameObject.active = false;
					
					creditsPhase = CreditsPhase.Before;
				}
			}
			
			return;
		}
		
		
		if (menu.sliding) {
			// Inverts the panel formula, so x = 44 with width 22 gives 1.5 and the following move
			// starts where the drag left off.
			previousPosition = transform.position.x / menuWidth - 0.5f;
			return;
		}

		float newXPosition = menuWidth * (menu.currentPosition + 0.5f);
		
		if(previousPosition != menu.currentPosition) {

			if (!moving) {
				// With no drag speed the move uses cosine easing; with leftover speed it uses
				// constant acceleration so the drag's speed carries into it.
				if (speed == 0) {

					zeroInitialSpeed = true;

					menu.disableAllButtons();
					startMoveTime = Time.time;
					moving = true;
					
					if (menu.currentPosition == 1 && previousPosition == 2)
					{
						menu.attachBannerToWorld();
					}
				}
				else {

					zeroInitialSpeed = false;

					menu.disableAllButtons();
					startMoveTime = Time.time;
					x0 = transform.position.x;
					// max acceleration
					acceleration = ((newXPosition - transform.position.x) - speed*moveDuration)*2 / (moveDuration*moveDuration);

					moving = true;
					
					if (menu.currentPosition == 1 && previousPosition == 2)
					{
						menu.attachBannerToWorld();
					}
				}
			}


			if (zeroInitialSpeed) {
				
				if (Time.time - startMoveTime >= moveDuration*(1 + moveDurationSupplement)) {
					moving = false;
					previousPosition = menu.currentPosition;
					
					newXPosition = menuWidth * (previousPosition + 0.5f);
					if (menu.currentPosition > 1)	{
						menu.attachBannerToCamera();
					}
					
					menu.enableAllButtons();
					
				}
				else {
					// The cosine progress is scaled by 2/(1 - cos(pi(1+s))) so it reaches exactly
					// 1 at T(1+s); with s = 0.08 the factor is about 1.016, so the camera passes
					// the target slightly at T and eases back.
					newXPosition = (previousPosition + 0.5f + (1-Mathf.Cos((Time.time - startMoveTime)/moveDuration * Mathf.PI))/2 * (menu.currentPosition - previousPosition) * (1+(2/(1-Mathf.Cos(Mathf.PI*(1+moveDurationSupplement))) - 1))) * menuWidth;
					
					if (menu.currentPosition == 1 && newXPosition <= 55)
					{
						menu.attachBannerToWorld();
					}
				}
			}
			else {
				newXPosition = x0 + speed*(Time.time - startMoveTime) + acceleration/2 * (Time.time - startMoveTime) * (Time.time - startMoveTime);
				
				// A clamped momentum path leaves a fractional previousPosition with speed 0, so
				// unless time is already up, the next frame starts a cosine move from there.
				if (newXPosition < 1.25f*menuWidth) {
					newXPosition = 1.25f*menuWidth;
					speed = 0;
					moving = false;
					previousPosition = newXPosition/menuWidth - 0.5f;
				}
				else if (newXPosition > (menu.getLastPanelIndex() + 0.75f)*menuWidth) {
					newXPosition = (menu.getLastPanelIndex() + 0.75f)*menuWidth;
					speed = 0;
					moving = false;
					previousPosition = newXPosition/menuWidth - 0.5f;
				}
				
				if (Time.time - startMoveTime >= moveDuration) {
					moving = false;
					previousPosition = menu.currentPosition;
					
					newXPosition = menuWidth * (menu.currentPosition + 0.5f);
					if (menu.currentPosition > 1) {
						menu.attachBannerToCamera();
					}
					
					menu.enableAllButtons();
					speed = 0;
				}
			}
		}
		// Translating by the difference sets the absolute position, and it runs every non-sliding
		// frame, holding the camera on its panel when idle.
		transform.Translate(new Vector3(newXPosition, menuHeight/2 - 0.5f, -27) - transform.position);
	}
	
	/// <summary>
	/// Records deltaX/deltaTime as the speed Update uses after sliding, ties the banner to the
	/// world left of 2.5 * menuWidth, and clamps x to the same range as the momentum move.
	/// </summary>
	public void shift(float deltaX) {
		
		speed = deltaX / Time.deltaTime;
		
		transform.Translate(deltaX,0,0);
		
		if (transform.position.x < menuWidth * 2.5f) {
			menu.attachBannerToWorld();
		}
		else {
			menu.attachBannerToCamera();
		}
		
		if (transform.position.x < 1.25f*menuWidth) {
			transform.Translate(1.25f*menuWidth - transform.position.x,0,0);
		}
		
		if (transform.position.x > (menu.getLastPanelIndex() + 0.75f)*menuWidth) {
			transform.Translate((menu.getLastPanelIndex() + 0.75f)*menuWidth - transform.position.x,0,0);
		}
	}
	
	/// <summary>
	/// Upward scrolling stops once y is a full menuHeight above the splash centre; the stored speed
	/// is clamped to ±50 so the roll resumes from a bounded speed.
	/// </summary>
	public void shiftVertically(float deltaY)
	{
		if (deltaY > 0) {
			// Scroll up
			if (transform.position.y >= creditsSplash.position.y + menuHeight)
			{
				return;
			}
		}
		
		verticalSpeed = Mathf.Max(-50, Mathf.Min(50, deltaY/Time.deltaTime));
		transform.Translate(0,deltaY,0);
		
		if (transform.position.y < menuHeight/2 - 0.5f)
		{
			transform.Translate(0, menuHeight/2 - 0.5f - transform.position.y, 0);
		}
	}
	
	public bool IsMovingHorizontally()
	{
		return previousPosition != menu.currentPosition;
	}
}
