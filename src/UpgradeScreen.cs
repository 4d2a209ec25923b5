/*
 * Shows the points balance and wires the three buttons only once every touch and the mouse button
 * are released, so a press still held when the screen opens cannot reach them. Each button only
 * starts a timer of its animation length plus 0.1 seconds. Update counts the timers down and at
 * zero opens the offers screen, starts the purchase, or loads StartMenu. Going back also disables
 * all three buttons, and resuming the app checks for an upgrade.
 */
using UnityEngine;

public class UpgradeScreen : MonoBehaviour {

	public PixelButton tapjoyButton;
	public PixelButton buyButton;
	public PixelButton backButton;
	
	public SpriteText tapjoyPoints;
	
	protected float backTimeRemaining = 0;
	protected float tapjoyTimeRemaining = 0;
	protected float buyTimeRemaining = 0;
	
	protected bool touching = true;

	// Use this for initialization
	void Start () {
		tapjoyPoints.Text = "Current balance: " + MyTapjoy.GetTapjoyPoints();
		
	}
	protected void InitializeButtons()
	{
		tapjoyButton.Initialize(LoadTapJoy);
		buyButton.Initialize(Buy);
		backButton.Initialize(GoBackToMainMenu);
	}
	
	// Update is called once per frame
	void Update () {
		if(touching)
		{
			if(Input.touches.Length == 0 && !Input.GetMouseButton(0))
			{
				touching = false;
				InitializeButtons();
			}
		}
		
		// A timer of exactly 0 is idle, and each one is reset to 0 after firing so its action runs
		// once.
		if(backTimeRemaining != 0)
		{
			backTimeRemaining -= Time.deltaTime;
			if(backTimeRemaining <= 0)
			{
				backTimeRemaining = 0;
				Connection.GetConnection().LoadLevel("StartMenu");
			}
		}
		if(tapjoyTimeRemaining != 0)
		{
			tapjoyTimeRemaining -= Time.deltaTime;
			if(tapjoyTimeRemaining <= 0)
			{
				tapjoyTimeRemaining = 0;
				MyTapjoy.ShowOffersScreen();
			}
		}
		if(buyTimeRemaining != 0)
		{
			buyTimeRemaining -= Time.deltaTime;
			if(buyTimeRemaining <= 0)
			{
				buyTimeRemaining = 0;
				LoadStore();
			}
		}
	}
	
	public void OnApplicationPause(bool pause)
    {
	    if(pause)
	    {
	    }
	    else
	    {
	        MyTapjoy.CheckForUpgrade();
	    }
    }
	
	public void LoadTapJoy()
	{
		tapjoyTimeRemaining = (tapjoyButton.GetAnimationDuration() + .1f);
	}
	public void Buy()
	{
		buyTimeRemaining = (buyButton.GetAnimationDuration() + .1f);
	}
	
	public void LoadStore()
	{
		MyInAppPurchase.TryUpgrade();
	}
	
	public void GoBackToMainMenu()
	{
		backTimeRemaining = (backButton.GetAnimationDuration() + .1f);
		buyButton.Enable(false);
		tapjoyButton.Enable(false);
		backButton.Enable(false);
	}
	public void SetTapPoints(int tapPoints)
	{
		tapjoyPoints.Text = "Current balance: " + tapPoints;
	}
}
