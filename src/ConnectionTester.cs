/*
 * Periodically runs the engine's network connection test and publishes the outcome through static
 * fields that other code reads, such as the game-name builder. Update skips Android and any moment
 * when a game is running unpaused. CheckConnection then polls at most every half second: it first
 * forces a fresh test, then polls until the result is determined. Finally it maps that result to
 * isConnected, publicAddress and natStatus and schedules the next run thirty seconds later.
 */
using UnityEngine;

// This script handles the connection test
public class ConnectionTester : MonoBehaviour {
	// Time between checks, in seconds
	protected const float CHECK_RATE = 30;
	protected const float MIN_REPEAT_TIME = 0.5f;

	// Connection state
	public static bool isConnected = false;
	public static bool publicAddress = false; // false if the client is behind a NAT
	public static NATStatus natStatus = NATStatus.Undetermined; // NAT type if behind one
	/// <summary>
	/// Set once the first determined result has been processed; nothing shown here clears it.
	/// </summary>
	public static bool ready = false;//the connection test is finished to run

	// Management of the tests
	protected float nextCheckTime; // Next time the check will run
	protected bool portIsBlocked; // The port seems to be blocked
	private ConnectionTesterStatus connectionTestResult;
	/// <summary>
	/// Starts true so the very first check forces a fresh test instead of reading an earlier
	/// result.
	/// </summary>
	protected bool forceTestNextTime = true; // The next test will be with TestConnection(true)
	private float lastCheck;

	public enum NetworkAccessibility
	{
		NotReachable = 0,
		PublicAddress, // Client has a public address (but it is not necessary its listening port)
		FullAccessNAT, // NAT or similar requiring a UDP tunnel but allowing full external address to enter
		SymmetricNAT,
		PortRestrictedNAT
	}
	
	public enum NATStatus
	{
		Full = 0,
		Symmetric,
		PortRestricted,
		Irrelevant, // either a public address or no NAT
		Undetermined
	}

	// Run the check and validate the result
	public void Update()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			return;
		}

		//don't do it if the player is playing !
		if (Connection.GetConnection().game != null && !Connection.GetConnection().game.isPaused())
		{
			return;
		}

		CheckConnection();
	}

	private void CheckConnection()
	{
		//check connection every x seconds
		if (lastCheck + MIN_REPEAT_TIME > Time.time) {
			return;
		}
		lastCheck = Time.time;

		if (nextCheckTime >= Time.time) {
			return;
		}

		// The forced call only restarts the test; its return value is ignored, and the following
		// polls read the result.
		if ( forceTestNextTime ) {
			Network.TestConnection(true);
			forceTestNextTime = false;
			return;
		}

		// Start test
		connectionTestResult = portIsBlocked ? Network.TestConnectionNAT() : Network.TestConnection();

		// The test has not finished, so the schedule is left alone and the next half-second poll
		// asks again without forcing a restart.
		if(connectionTestResult == ConnectionTesterStatus.Undetermined) {
			forceTestNextTime = false;
			return;
		}	

		// Set next check
		nextCheckTime = Time.time + CHECK_RATE;
		forceTestNextTime = true;
		
		// Process result
		isConnected = false;
		publicAddress = false;
		natStatus = NATStatus.Undetermined;
		portIsBlocked = false;
		
		switch(connectionTestResult) {
			
		case ConnectionTesterStatus.Error:
			isConnected 	= false;
			publicAddress 	= true;
			natStatus = NATStatus.Undetermined;
			break;

		// PublicIPIsConnectable = port unblocked & has public address & no NAT
		case ConnectionTesterStatus.PublicIPIsConnectable:
			isConnected 	= true;
			publicAddress 	= true;
			natStatus = NATStatus.Irrelevant;
			break;

		case ConnectionTesterStatus.PublicIPPortBlocked:
			isConnected 	= true;
			publicAddress 	= false;
			natStatus = NATStatus.Undetermined;
		
			//try again soon, maybe he is using the master server and not tried it already
			portIsBlocked = true;
			// Because forceTestNextTime is now true, a forced test starts about half a second
			// later, and the polls after it use TestConnectionNAT.
			nextCheckTime = Time.time; //try it instantly
			break;

		case ConnectionTesterStatus.PublicIPNoServerStarted:
			isConnected 	= true;
			publicAddress 	= true;
			natStatus = NATStatus.Irrelevant;
			break;
		
		case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
			isConnected 	= true;
			publicAddress 	= false;
			natStatus = NATStatus.PortRestricted;
			break;
			
		case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
			isConnected 	= true;
			publicAddress 	= false;
			natStatus = NATStatus.Symmetric;
			break;
			
		case ConnectionTesterStatus.NATpunchthroughFullCone:
			isConnected 	= true;
			publicAddress 	= false;
			natStatus = NATStatus.Full;
			break;
			
		// Address-restricted cone is reported with the same Full status as full cone.
		case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
			isConnected 	= true;
			publicAddress 	= false;
			natStatus = NATStatus.Full;
			break;
		
		}
		
		// We are now ready to check things
		ready = true;
	}
}
