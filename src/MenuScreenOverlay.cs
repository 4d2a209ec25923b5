/*
 * Fades a full-screen black overlay to match the state of the connection and the menu. Each frame
 * the outer Update picks one fade by priority and then steps the nested Overlay. The Overlay fades
 * linearly from its current alpha toward a target. When a fade ends it sets the black or gray flag
 * on the shared Connection, and fadeOff clears both flags.
 */
using UnityEngine;

public class MenuScreenOverlay : MonoBehaviour {

	public StartMenu menu;

	public GameObject blackOverlayObject;
	protected Overlay blackOverlay;
	
	int skipFrames;
	
	public void Awake () {

		// Overlays
		blackOverlay = new Overlay(blackOverlayObject, 1);
		
		// The first three frames leave the overlay at its initial full black.
		skipFrames = 3;
		
	}
	
	public void Update () {
		
		if (skipFrames > 0)
		{
			skipFrames--;
			return;
		}
		
		// The first matching state wins; if none matches, the current fade carries on.
		if (Connection.GetConnection().connectingMessage.active)
		{
			blackOverlay.fadeOn(1);
		}
		else if (Connection.GetConnection().launchingGame)
		{
			blackOverlay.fadeOn(menu.launchingDuration);
		}
		else if (menu.showingHelpPage != null)
		{
			blackOverlay.fadeToHelp();
		}
		else if (menu.firstChoiceMade)
		{
			blackOverlay.fadeOff();
		}
		
		blackOverlay.Update ();
	}
	
	public class Overlay {
		
		float defaultAlpha = 1;
		bool activated;
		float targetAlpha;
		float transitionDuration = 3;
		float startTime;
		
		Material currentMaterial;
		
		GameObject overlayObject;
		
		private const float HELP_ALPHA = 0.9f;
		
		private bool on = true;
		
		public Overlay(GameObject overlayObject, float initialAlpha) {
			this.overlayObject = overlayObject;
			currentMaterial = overlayObject.renderer.material;
			startTime = Time.time;
			SetAlpha(initialAlpha);
		}
		
		public void SetAlpha(float alpha) {
			if (currentMaterial) {
				currentMaterial.SetColor("_Color", new Color(0,0,0,alpha));
			}
		}
		
		
		public void fadeOff() {
			if (on == true) {
				overlayObject.renderer.enabled = true;
				Connection.GetConnection().menuOverlayIsBlack = false;
				Connection.GetConnection().menuOverlayIsGray = false;
				
				on = false;
				activated = true;
				overlayObject.active = true;
				// Each fade starts from the alpha shown now, so a fade reversed midway does not
				// jump.
				defaultAlpha = currentMaterial.GetColor("_Color").a;
				targetAlpha = 0;
				startTime = Time.time;
				transitionDuration = 1.5f;
			}
		}
		
		public void fadeOn(float duration) {
			// Also starts over a help fade, so connecting and launching go fully black.
			if (on == false || targetAlpha == HELP_ALPHA) {
				overlayObject.renderer.enabled = true;
				
				on = true;
				activated = true;
				overlayObject.active = true;
				defaultAlpha = currentMaterial.GetColor("_Color").a;
				targetAlpha = 1;	
				startTime = Time.time;
				transitionDuration = duration;
			}
		}
		
		public void fadeToHelp() {
			// Shares the on flag with fadeOn, so a fade to black is not turned to help.
			if (on == false) {
				overlayObject.renderer.enabled = true;
				
				on = true;
				activated = true;
				overlayObject.active = true;
				defaultAlpha = currentMaterial.GetColor("_Color").a;
				targetAlpha = HELP_ALPHA;	
				startTime = Time.time;
				transitionDuration = 0.3f;
			}
		}
		
		public bool IsBlack() {
			return currentMaterial.GetColor("_Color").a == 1;
		}
		
		public void Update () {
			
			if (currentMaterial && activated) {
				
				if (Time.time < startTime) {
					SetAlpha(defaultAlpha);
				}
				else if (Time.time < startTime + transitionDuration) {
					// Linear blend: from 1 to 0 over 1.5 s gives alpha 0.5 at 0.75 s.
					float interpolation = (Time.time - startTime)/transitionDuration;
					SetAlpha(interpolation*targetAlpha + (1-interpolation)*defaultAlpha);
				}
				else {
					SetAlpha(targetAlpha);
					
					activated = false;

					if (targetAlpha == 1)
						Connection.GetConnection().menuOverlayIsBlack = true;
					else if (targetAlpha == HELP_ALPHA)
						Connection.GetConnection().menuOverlayIsGray = true;
					else if (targetAlpha == 0)
						overlayObject.renderer.enabled = false;
				}	
			}
		}
	}
}
