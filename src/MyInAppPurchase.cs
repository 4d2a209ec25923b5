/*
 * Keeps one instance, which sets up the billing plugin and turns a successful purchase into an
 * upgrade. Failures and cancellations are shown on the HUD.
 */
using UnityEngine;

public class MyInAppPurchase : MonoBehaviour
{
	protected static MyInAppPurchase singleton;
	
	void Awake()
	{
		if (singleton != null)
		{
			Destroy(this);
		}
		else
		{
			singleton = this;
		}

		RRInappBillingPluginKit.InitInAppBillingSupport();
	}
	
	void Start ()
	{
		// When already upgraded, no callbacks are registered, so purchase results reach none of
		// the handlers here.
		if (MyTapjoy.isUpgraded)
		{
			return;
		}
		
		RRInappBillingCallback.purchaseSuccessful += AndroidPurchaseSuccessful;
		RRInappBillingCallback.purchaseFailed += AndroidPurchaseFailed;
		RRInappBillingCallback.purchaseCancelled += AndroidPurchaseCancelled;
	}
	
	protected void AndroidPurchaseSuccessful(string productIdentifier)
	{
		MyTapjoy.DoUpgrade();
	}
	
	protected void AndroidPurchaseFailed(string error)
	{
		Debug.Log("Purchase failed : " + error );
		Connection.GetConnection().DisplayHudMessage("Purchase failed, sorry!", Color.white);
	}
	
	protected void AndroidPurchaseCancelled(string error)
	{
		Debug.Log("Purchase cancelled : " + error );
		Connection.GetConnection().DisplayHudMessage("Purchase cancelled", Color.white);
	}

	public static void TryUpgrade()
	{
		// The result arrives later through the callbacks registered in Start.
		RRInappBillingPluginKit.BuyProduct("unlock");
	}
	
}
