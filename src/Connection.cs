/*
 * Keeps one persistent networking controller alive across scene loads and drives the flow between
 * the StartMenu and Level01 scenes with Unity's legacy Network and MasterServer APIs. Menu code
 * calls CreateGameAsServer, ConnectToIP or ConnectToHost. For a launch, Update counts down
 * launchingFrame and loads Level01. MonitorSceneChange then sees loadedLevelName differ from
 * currentScene and calls StartGame; on the server this leads to OnServerInitialized spawning the
 * Messenger and flagging host registration for Update. During play Update watches packet times for
 * lost connections, and timeBeforeCancelGame drives a delayed QuitGame back to the menu. It also
 * scrolls HUD messages and shows mode help pages behind black overlays.
 */
using UnityEngine;
using System.Collections.Generic;
using Param = Parameters;

public class Connection : MonoBehaviour
{
	public bool disablePCinput = false;
	/// <summary>
	/// Set by the first Awake; later instances destroy themselves, so GetConnection returns this
	/// one instance across scene loads.
	/// </summary>
	public static Connection connection; 
	
	 // Display menu
	public GameObject helpPage_CarrotHunt; 
	public GameObject helpPage_Deathmatch;
	public GameObject helpPage_Survival;
	public GameObject helpPage_Teleport;
	/// <summary>
	/// Unlike the mode pages, the back page is shown only from the pause menu, and hideHelp hides
	/// it only while a game exists.
	/// </summary>
	public GameObject helpPage_Back; 
	
	protected bool isServer;
	protected bool onlineGame;
	protected bool isPublic;
  	protected string serverIP;
  	protected HostData hostData;
	
	/// <summary>
	/// loadedLevelName is the scene last requested through LoadLevel or LoadLevelAdditive, and
	/// currentScene is the one MonitorSceneChange last handled; any difference between them
	/// triggers its per-scene setup.
	/// </summary>
	public string loadedLevelName = "StartMenu";
	protected string currentScene = "StartMenu";
	
	public ActualGame game;
	public StartMenu menu;
	
	public Messenger messengerPrefab;
	private Messenger messenger;
	
	public MasterServerManager masterServerManager;
	/// <summary>
	/// Countdown in seconds, where 0 means no pending quit. While it is positive and a game exists,
	/// Update decrements it each frame and calls QuitGame when it reaches zero.
	/// </summary>
	public float timeBeforeCancelGame = 0;
	public bool gameCleanlyLeft = false;
	/// <summary>
	/// Set once the server Messenger is spawned in OnServerInitialized. Update registers the host
	/// and clears the flag, so registration happens once per game.
	/// </summary>
	protected bool readyForGameRegistration = false;
	
	/// <summary>
	/// -1 means no connection attempt is pending; otherwise it holds the Time.time a connect
	/// started, for the 10 second timeout in Update.
	/// </summary>
	protected float connectingStartTime = -1;
	
	public GameObject connectingMessage;
	public GameObject loadingMessage;
	
	public bool menuOverlayIsBlack = false;
	public bool menuOverlayIsGray = false;
	/// <summary>
	/// Update counts this down from 2 while launchingGame is set. While menu is set, each Update
	/// with menuOverlayIsBlack false resets it to 2 before the countdown, so Level01 loads only on
	/// the second consecutive Update with a black overlay.
	/// </summary>
	protected int launchingFrame = 2;
	
	/// <summary>
	/// HUD message slots with index 0 the newest, parallel to joinLeaveMessageStartTime; that array
	/// has six entries, so this list must hold no more than six.
	/// </summary>
	public List<SpriteText> joinLeaveMessages;
	protected bool showedConnectionBugMessage = false;
	private int joinLeaveMessageIndex = 0;
	public ActualGame.GameMode nextGameMode;
	public bool nextMapHasTeleports = false;
	public bool launchingGame = false;

	/// <summary>
	/// Time.time each slot was filled; 0 marks an empty slot that UpdateHudMessages skips.
	/// </summary>
	private float[] joinLeaveMessageStartTime = new float[6];
	
	/// <summary>
	/// Finds the object named "Connection" instead of using the static field, and returns its game,
	/// which MonitorSceneChange sets to null in StartMenu.
	/// </summary>
	public static ActualGame GetGame()
	{
		return GameObject.Find("Connection").GetComponent<Connection>().game;
	}
	
	public static Connection GetConnection()
	{
		return connection;
	}

	/// <summary>
	/// Caches the Messenger found by object name; while none exists it returns null and searches
	/// again on the next call.
	/// </summary>
	public Messenger GetMessenger()
	{
		if(messenger == null)
		{
			GameObject go = GameObject.Find("Messenger");
			if(go != null)
			{
				messenger = go.GetComponent<Messenger>();
			}
		}
	
		return messenger;
	}
	
	/// <summary>
	/// True on a client that is playing when no valid packet has arrived for over 2 seconds,
	/// ignoring the first 2 seconds of the Playing phase. Example: last packet at 10.0, now 12.5,
	/// phase began at 5.0 gives true.
	/// </summary>
	public bool IsConnectionBug()
	{
		if(!isServer && GetMessenger() != null && messenger.multiStreamer != null && Time.time - messenger.multiStreamer.lastValidPacketTime > 2 &&
			game != null && game.phase == ActualGame.GamePhase.Playing && Time.time - game.phaseStartTime > 2)
		{
			return true;
		}
		return false;
  	}
	
	/// <summary>
	/// Client-side hard timeout after 10 seconds without a valid packet. The timeBeforeCancelGame
	/// &lt;= 0 check keeps it from restarting the back-to-menu countdown on every frame.
	/// </summary>
	public void CheckForConnectionLost()
	{
		if(!isServer && game != null && GetMessenger() != null && messenger.multiStreamer != null &&
			Time.time - messenger.multiStreamer.lastValidPacketTime > 10 && timeBeforeCancelGame <= 0 && game.phase == ActualGame.GamePhase.Playing)
		{
			if(game.rules != null)
			{
				game.rules.QuitGame();
			}
			
			FadeOffToQuitGame();
			// Marks the exit as not clean, so OnDisconnectedFromServer still shows "Connection
			// lost".
			gameCleanlyLeft = false;
		}
	}
	
	public void Awake( )
	{
		if(connection != null)
		{
			// A Connection already survives from an earlier scene, so this duplicate removes
			// itself.
			Destroy(gameObject);
		}
		else
		{
			connection = this;
			DontDestroyOnLoad (gameObject);
			InitalizeGraphics();
		}
	}
	
	public static void InitalizeGraphics()
	{
		Screen.orientation = ScreenOrientation.LandscapeLeft; //INT This is our chosen starting orientation. We can change this if need be.
	}
	
	//Makes sure that the screen is in landscape mode only.
	public static void AutoRotateScreen()
	{
		if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeLeft)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
		if(Input.deviceOrientation == DeviceOrientation.LandscapeRight && Screen.orientation != ScreenOrientation.LandscapeRight)
		{
			Screen.orientation = ScreenOrientation.LandscapeRight;
		}
	}
	
	/// <summary>
	/// Called from MonitorSceneChange when Level01 becomes current. The server may open a network
	/// server limited to CUSTOM_GUEST_COUNT connections, using NAT punchthrough unless it has a
	/// public address and the game is public, then initializes and activates the game. A client
	/// instead asks the Messenger for the game parameters.
	/// </summary>
	public void StartGame()
	{
		if(isServer)
		{
			if(onlineGame)
			{
				try
				{
					bool directlyReachable = Network.HavePublicAddress() && isPublic;
					NetworkConnectionError error = Network.InitializeServer(PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT"), Param.SERVER_PORT, !directlyReachable);
					if(error != NetworkConnectionError.NoError)
					{
						DisplayHudMessage("Could not create server, game is not public", Param.ERROR_MESSAGE_COLOR);
						// Falls back to a local game; game.onlineGame below is set from this flag.
						onlineGame = false;
					}
				}
				catch(UnityException e)
				{
					Debug.LogError("Could not initialize server : " + e);
					DisplayHudMessage("Server could not be initialized", Color.red);
					QuitGame();
				}
			}
			game.isServer = isServer;
			game.onlineGame = onlineGame;
			game.InitializeServer();
			game.gameObject.SetActiveRecursively(true);
		}
		else
		{
			GetMessenger().RequestGameParams();
		}
	}
	
	public void CreateGameAsServer()
	{
		isServer = true;
		// Survival, whether chosen directly or as the custom mode, is offline and any other mode
		// is online. A game is public only when online and, for a custom game, only when
		// CUSTOM_PUBLIC_GAME is 1.
		onlineGame = !(PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_SURVIVAL" || (PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_CUSTOM" && PlayerPrefs.GetString("CUSTOM_GAME_MODE") == "GAME_MODE_SURVIVAL"));
		isPublic = !(PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_SURVIVAL" || (PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_CUSTOM" && (PlayerPrefs.GetString("CUSTOM_GAME_MODE") == "GAME_MODE_SURVIVAL" || PlayerPrefs.GetInt("CUSTOM_PUBLIC_GAME") != 1)));
		loadingMessage.active = true;
		// Used for the launch help page. If GAME_MODE is none of the three named modes,
		// CUSTOM_GAME_MODE decides, and DeathMatch is the fallback.
		nextGameMode = (PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_CARROTHUNT"? ActualGame.GameMode.CarrotHunt : 
                        PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_DEATHMATCH"? ActualGame.GameMode.DeathMatch : 
                        PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_SURVIVAL"? ActualGame.GameMode.Survival : 
                        PlayerPrefs.GetString("CUSTOM_GAME_MODE") == "GAME_MODE_CARROTHUNT"? ActualGame.GameMode.CarrotHunt : 
                        PlayerPrefs.GetString("CUSTOM_GAME_MODE") == "GAME_MODE_DEATHMATCH"? ActualGame.GameMode.DeathMatch : 
                        PlayerPrefs.GetString("CUSTOM_GAME_MODE") == "GAME_MODE_SURVIVAL"? ActualGame.GameMode.Survival : 
                        ActualGame.GameMode.DeathMatch
                       );
		// Every map except MAP_FALL counts as having teleports, which decides the teleport help
		// page during the launch.
		nextMapHasTeleports = (PlayerPrefs.GetString("MAP") != "MAP_FALL");
		
		launchingGame = true;
	}
	
	/// <summary>
	/// Joins a host from the master server list and sets onlineGame false on this path. A NoError
	/// result starts the 10 second timeout checked in Update.
	/// </summary>
	public void ConnectToHost(HostData host)
	{
		isServer = false;
		onlineGame = false;
		NetworkConnectionError error = Network.Connect(host);
		if(error == NetworkConnectionError.NoError)
		{
			connectingMessage.active = true;
			connectingStartTime = Time.time;
		}
		else
		{
			DisplayHudMessage("Game could not be joined", Param.ERROR_MESSAGE_COLOR);
		}
	}
	
	/// <summary>
	/// Connects to the fixed SERVER_PORT. NoError only means the attempt began; failure arrives
	/// later through OnFailedToConnect or the timeout in Update.
	/// </summary>
	public void ConnectToIP(string serverIP)
	{
		isServer = false;
		onlineGame = true;
		NetworkConnectionError error = Network.Connect(serverIP, Param.SERVER_PORT);
		if(error == NetworkConnectionError.NoError)
		{
			connectingMessage.active = true;
			connectingStartTime = Time.time;
		}
		else
		{
			DisplayHudMessage("Game could not be joined", Param.ERROR_MESSAGE_COLOR);
		}
	}
	
	/// <summary>
	/// Schedules the delayed quit that Update carries out instead of quitting at once.
	/// </summary>
	public void FadeOffToQuitGame()
	{
		timeBeforeCancelGame = Param.BACK_TO_MENU_DELAY;
	}
	
	/// <summary>
	/// An online server tells clients the game is quitting, unregisters if public and destroys the
	/// networked Messenger objects; other cases destroy them locally. Both paths disconnect and
	/// reload StartMenu, whose setup in MonitorSceneChange resets the remaining state.
	/// </summary>
	public void QuitGame()
	{
		if(isServer && onlineGame)
		{
			messenger.SendQuitGame();
			if(isPublic && masterServerManager.ready)
			{
				MasterServer.UnregisterHost();
				
			}
			if(messenger.multiStreamer != null)
			{
				Network.Destroy(messenger.multiStreamer.gameObject);
			}
			Network.Destroy (messenger.gameObject);
			Network.Disconnect();
		}
		else
		{
			if(messenger != null)
			{
				if(messenger.multiStreamer != null)
				{
					Destroy(messenger.multiStreamer.gameObject);
				}
				Destroy (messenger.gameObject);
			}
			
			Network.Disconnect();
		}
		LoadLevel("StartMenu");
	}
	
	/// <summary>
	/// Runs every Update. In a game with the pause menu's black help overlay up, it hides the
	/// buttons and shows the current mode's page, the teleport page if the world has teleports, and
	/// the back page. While launching from the menu under a black overlay, it shows the next mode's
	/// page. Otherwise it hides the pages, and during a launch it also restarts the launchingFrame
	/// countdown.
	/// </summary>
	protected void DisplayHidePauseMenuHelp() //INT Use this function to determine whether or not to display help pages.
	{
		if(game != null)
		{
			if(game.pauseMenu.helpDisplayed && game.pauseMenu.helpOverlayIsBlack)
			{
				game.pauseMenu.HideButtons();
				if (game.gameMode == ActualGame.GameMode.DeathMatch)
				{
					helpPage_Deathmatch.active = true;
				}
				else if (game.gameMode == ActualGame.GameMode.CarrotHunt)
				{
					helpPage_CarrotHunt.active = true;
				}
				else if (game.gameMode == ActualGame.GameMode.Survival)
				{
					helpPage_Survival.active = true;
				}
				
				if(game.world.teleportList.Count != 0)
				{
					helpPage_Teleport.active = true;
				}
				
				helpPage_Back.active = true;
			}
			else
			{
				hideHelp();
			}
		}
		else if(menu != null && launchingGame)
		{
			if(menuOverlayIsBlack)
			{
				if (nextGameMode == ActualGame.GameMode.DeathMatch)
				{
					helpPage_Deathmatch.active = true;
				}
				else if (nextGameMode == ActualGame.GameMode.CarrotHunt)
				{
					helpPage_CarrotHunt.active = true;
				}
				else if (nextGameMode == ActualGame.GameMode.Survival)
				{
					helpPage_Survival.active = true;
				}
				// Assigned rather than only set to true, so the page follows nextMapHasTeleports
				// on each frame.
				helpPage_Teleport.active = nextMapHasTeleports;
			}
			else
			{
				launchingFrame = 2;
				hideHelp ();
			}
		}
	}
	
	/// <summary>
	/// Also restores the pause menu buttons that DisplayHidePauseMenuHelp hid.
	/// </summary>
	public void hideHelp() //Hide help pages when screen lightens up.
	{
		if(game != null)
		{
			game.pauseMenu.ShowButtons();
		}
			
		helpPage_Deathmatch.active = false;
		helpPage_CarrotHunt.active = false;
		helpPage_Survival.active = false;
		helpPage_Teleport.active = false;
		
		if(game != null)
		{	
			helpPage_Back.active = false;
		}
	}
	
	/// <summary>
	/// MonitorSceneChange runs first so that game and menu refer to the current scene, and
	/// DisplayHidePauseMenuHelp may reset launchingFrame before the countdown below reads it.
	/// </summary>
	public void Update()
	{
		AutoRotateScreen();
		MonitorSceneChange( );
		
		DisplayHidePauseMenuHelp();
		
		// Registers once per game, after the server Messenger exists and both the master server
		// manager and ConnectionTester are ready. Without a public address, PortRestricted or
		// Symmetric NAT adds a two-line orange warning.
		if(isServer && game is ActualGame && isPublic && readyForGameRegistration && masterServerManager.ready && ConnectionTester.ready)
		{
			MasterServer.RegisterHost(Param.MASTER_SERVER_GAME_NAME, game.GetMasterServerID());
			readyForGameRegistration = false;
			if (ConnectionTester.publicAddress == false)
			{
				if (ConnectionTester.natStatus == ConnectionTester.NATStatus.PortRestricted || (ConnectionTester.natStatus == ConnectionTester.NATStatus.Symmetric))
				{
					DisplayHudMessage("Limited connectivity, not all", new Color(1.0f, 0.5f, 0.0f));
					DisplayHudMessage("  players will be able to connect", new Color(1.0f, 0.5f, 0.0f));
				}
			}
		}
		
		// MonitorSceneChange resets this delay to 0 on entering StartMenu, so it only ticks during
		// a game.
		if(game is ActualGame && timeBeforeCancelGame > 0)
		{
			timeBeforeCancelGame -= Time.deltaTime;
			if(timeBeforeCancelGame <= 0)
			{
				QuitGame();
			}
		}
		
		// In the menu, Update either advances a launch or, while a connect is pending, cancels it
		// after 10 seconds. Example: connect at 3.0; at 13.1 the difference is 10.1, so
		// CancelConnecting runs.
		if(loadedLevelName == "StartMenu")
		{
			if(launchingGame)
			{
				if(launchingFrame == 0)
				{
					menu = null;
					LoadLevelAdditive("Level01");
					launchingGame = false;
				}
				else
				{
					launchingFrame--;
				}
			}
			else if (connectingStartTime != -1 && Time.time- connectingStartTime >  10)
			{
				DisplayHudMessage("Connection could not be established",Color.red);
				CancelConnecting();
			}
		}
		// showedConnectionBugMessage makes the lost and retrieved messages appear once per change
		// instead of on every frame.
		if(loadedLevelName == "Level01")
		{
			if(IsConnectionBug ())
			{
				if(!showedConnectionBugMessage)
				{
					showedConnectionBugMessage = true;
					DisplayHudMessage("Connection to the host is lost", Color.red);
				}
			}
			else
			{
				if(showedConnectionBugMessage)
				{
					showedConnectionBugMessage = false;
					DisplayHudMessage("Connection to the host is retrieved", Color.white);
				}
			}
			
			CheckForConnectionLost();
		}
		
		UpdateHudMessages();
	}
	
	/// <summary>
	/// Setting connectingStartTime to -1 stops the menu timeout check.
	/// </summary>
	public void CancelConnecting()
	{
		Network.Disconnect ();
		connectingMessage.active = false;
		connectingStartTime = -1;
	}
	
	/// <summary>
	/// A full game is reported whichever side this runs on. Other errors show a message on a client
	/// and are only logged on the server, and in the menu any failure also aborts the launch.
	/// </summary>
	public void OnFailedToConnect(NetworkConnectionError error)
	{
		if(error == NetworkConnectionError.TooManyConnectedPlayers)
		{
			DisplayHudMessage("Game is full", Param.ERROR_MESSAGE_COLOR);
			connectingStartTime = -1;
		}
		else if(!isServer)
		{
			DisplayHudMessage("Failed to connect", Param.ERROR_MESSAGE_COLOR);
			connectingMessage.active = false;
			connectingStartTime = -1;
		}
		else
		{
			Debug.LogError("Failed to connect : " + error);
		}
		if (loadedLevelName == "StartMenu")
		{
			launchingGame = false;
			connectingMessage.active = false;
		}
	}
	
	public void OnMasterServerEvent(MasterServerEvent ev)
	{
	}
	
	/// <summary>
	/// On exit, an online server warns clients, blackens its overlay and unregisters if public
	/// before the disconnect.
	/// </summary>
	public void OnApplicationQuit()
	{
		if(game is ActualGame && isServer && onlineGame)
		{
			messenger.SendQuitGame();
			
			game.screenOverlay.EnableBlackOverlay();
			if(isPublic && masterServerManager.ready)
			{
				MasterServer.UnregisterHost();
			}
		}
		
		Network.Disconnect();
	}
	
	/// <summary>
	/// Only in Level01 do a paused public online server's entries change: it unregisters from the
	/// master server on pause and registers again on resume, under the same readiness checks as
	/// Update.
	/// </summary>
	public void OnApplicationPause(bool pause)
	{
		if(loadedLevelName != "Level01")
			return;
		
		if(pause)
		{
			if(isServer && onlineGame && isPublic && game is ActualGame && masterServerManager.ready && ConnectionTester.ready)
			{
				MasterServer.UnregisterHost();
			}
		}
		else
		{
			if(isServer && onlineGame && isPublic && game is ActualGame && masterServerManager.ready && ConnectionTester.ready)
			{
				MasterServer.RegisterHost(Param.MASTER_SERVER_GAME_NAME, game.GetMasterServerID());
			}
		}
	}

	/// <summary>
	/// Network.Instantiate creates the Messenger on connecting clients as well.
	/// readyForGameRegistration lets Update register the host; if the current game is no
	/// ActualGame, the server is shut down.
	/// </summary>
	public void OnServerInitialized()
	{
		GameIF curGame = GameIF.GetGame();
		
		if(curGame is ActualGame)
		{
			messenger = (Messenger)Network.Instantiate(messengerPrefab, Vector3.zero, Quaternion.identity, 0);
			messenger.game = (ActualGame)GameIF.GetGame();
			readyForGameRegistration = true;
		}
		else
		{
			Debug.LogError("Server initialized, but we are in the menu");
			Network.Disconnect();
		}
	}
	
	/// <summary>
	/// Counts both accepted players and clients still pending in the Messenger. Example: 3 players
	/// plus 1 pending with maxPlayers 4 gives 4 &gt;= 4, so the newcomer is refused.
	/// </summary>
	public void OnPlayerConnected(NetworkPlayer newPlayer)
	{
		if(game.playerList.Count + messenger.pendingClients.Count >= game.maxPlayers)
		{
			messenger.SendRefuseConnection(newPlayer, Messenger.REFUSE_SERVER_FULL);
		}
		else
		{
			messenger.SendAcceptConnection(newPlayer);
		}
	}
	
	/// <summary>
	/// A pending client is simply dropped, and a known player gets a removal message sent. An
	/// unknown player returns early, which skips the RPC and object cleanup below.
	/// </summary>
	public void OnPlayerDisconnected(NetworkPlayer player)
	{
		if(messenger.pendingClients.Contains(player))
		{
			messenger.pendingClients.Remove(player);
		}
		else
		{
			int id;
			bool found = messenger.playerMap.TryGetValue(player, out id);
			if(!found)
			{
				Debug.LogError("The network player " + player + " has no player associated");
				return;
			}
			
			messenger.SendRemovePlayer(player);
		}
  		Network.RemoveRPCs(player);
  		Network.DestroyPlayerObjects(player);
	}
	
	public void OnConnectedToServer()
	{
	}
	
	/// <summary>
	/// On a client, any disconnect during a game starts the back-to-menu delay; "Connection lost"
	/// is skipped when gameCleanlyLeft is set.
	/// </summary>
	public void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		if(!isServer && game != null && game is ActualGame)
		{
			timeBeforeCancelGame = Param.BACK_TO_MENU_DELAY;
			if(!gameCleanlyLeft)
			{
				DisplayHudMessage("Connection lost", Param.ERROR_MESSAGE_COLOR);
			}
		}
	}
	
	public void OnNetworkInstantiate(NetworkMessageInfo info)
	{
	}
	
	/// <summary>
	/// Restarts the launch countdown read by Update.
	/// </summary>
	public void LaunchGame()
	{
		launchingGame = true;
		launchingFrame = 2;
	}
	
	/// <summary>
	/// Entering StartMenu clears the game references, destroys the Messenger components and resets
	/// the launch, quit and registration state. Entering Level01 takes the game, hides the loading
	/// and help objects, resets per-game flags and calls StartGame. currentScene is updated for any
	/// name, so other scenes are recorded without setup.
	/// </summary>
	private void MonitorSceneChange()
	{
		if(currentScene != loadedLevelName)
		{
			switch(loadedLevelName)
			{
				case "StartMenu":
					game = null;
					menu = (StartMenu)GameIF.GetGame();
					

					hostData = null;
					currentScene = "StartMenu";
					
					if(messenger != null)
					{
						if(messenger.multiStreamer != null)
						{
							Destroy (messenger.multiStreamer);
						}
						Destroy (messenger);
					}
					
					timeBeforeCancelGame = 0;
					readyForGameRegistration = false;
					launchingGame = false;
					break;
				case "Level01":
					game = (ActualGame)GameIF.GetGame();
					menu = null;
					
					connectingMessage.active = false;
					loadingMessage.active = false;
					helpPage_Back.active = false;
					helpPage_CarrotHunt.active = false;
					helpPage_Survival.active = false;
					helpPage_Teleport.active = false;
					helpPage_Deathmatch.active = false;
					showedConnectionBugMessage = false;
					gameCleanlyLeft = false;
					
					launchingGame = false;
					connectingStartTime = -1;
					
					StartGame( );
					break;
			}
      		
			currentScene = loadedLevelName;
		}
	}
	
	/// <summary>
	/// Moves each slot's text, color and start time one place toward the end, dropping the last
	/// one, and writes the new message to slot 0. Example with slots A, B, C: adding D gives D, A,
	/// B.
	/// </summary>
	public void DisplayHudMessage(string message, Color color)
	{
		for(int i = joinLeaveMessages.Count - 1; i > 0; i--)
		{
			joinLeaveMessages[i].Text = joinLeaveMessages[i-1].Text;
			joinLeaveMessages[i].SetColor(joinLeaveMessages[i-1].color);
			joinLeaveMessageStartTime[i] = joinLeaveMessageStartTime[i-1];
		}
		
		joinLeaveMessages[0].Text = message;
		joinLeaveMessages[0].SetColor(color);
		joinLeaveMessageStartTime[0] = Time.time;
		
		joinLeaveMessageIndex++;
	}
	
	/// <summary>
	/// Clears each slot older than LOG_MESSAGE_DURATION and marks it empty with a start time of 0.
	/// </summary>
	public void UpdateHudMessages()
	{
		for(int i = 0; i < joinLeaveMessages.Count; i++)
		{
			if(joinLeaveMessageStartTime[i] != 0 && joinLeaveMessageStartTime[i] + Param.LOG_MESSAGE_DURATION < Time.time)
			{
				joinLeaveMessages[i].Text = string.Empty;
				joinLeaveMessageStartTime[i] = 0;
			}
		}
	}
	
	/// <summary>
	/// Scene changes must go through these two methods so that loadedLevelName changes, which
	/// MonitorSceneChange depends on.
	/// </summary>
	public void LoadLevel(string name)
	{
		loadedLevelName = name;
		Application.LoadLevel(name);
	}

	/// <summary>
	/// The additive load keeps the current scene's objects while Level01 is added.
	/// </summary>
	public void LoadLevelAdditive(string name)
	{
		loadedLevelName = name;
		Application.LoadLevelAdditive(name);
	}
}
