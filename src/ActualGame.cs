/*
 * Runs one round-based rabbit match, either as the server that owns the phase timers and players
 * or as a client that mirrors the server. InitializeServer or InitializeClient must run first:
 * each reads options, picks the map and a GameRules object, builds the world, then creates the
 * players. Only then is initialized set, which lets Update start driving the rules. Update moves
 * through phases by calling the rules' Start, Update and Over callbacks for the current GamePhase.
 * The newPhase flag is shared state that makes the next frame fire the Start callback once.
 * Clients never end a phase themselves; they switch only when NewPhaseReceivedFromServer is
 * called.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActualGame : GameIF {

	//GAME REFERENCE ------------------------------------
	public bool isServer = false;
	/// <summary>
	/// Set only at the end of InitializeServer or InitializeClient; until then Update returns at
	/// once, so nothing touches rules or world while they may still be null.
	/// </summary>
	private bool initialized = false;

	//PHASE ---------------------------------------------
	public GamePhase phase;
	public float phaseStartTime;
	/// <summary>
	/// When true, IsPhaseOver stays false whatever the timer says, so only rules code or a server
	/// message can end the phase.
	/// </summary>
	public bool phaseLocked = false;		//does the phase ends when timer has elapsed?
	public float phaseDuration;

	//PAUSE ---------------------------------------------
	public bool isInPause = false;
	public bool onlineGame = true;

	public int maxPlayers = Parameters.MAX_PLAYER_COUNT;

	//WORLD ---------------------------------------------
	public GameCameraScript playerCamera;
	public Camera hudCamera;
	public PauseMenu pauseMenu;
	public ScoreBoard scoreBoard;
	public GameHUD hud;

	public GameMode gameMode = GameMode.CarrotHunt;
	public GameRules rules;

	//PLAYER --------------------------------------------
	public Player winner;
	public Player playerMain;
	public Player playerLeft; //first rabbit (blue)
	public Player playerRight; //second rabbit (red)
	public int playerLocalCount = 1;
	public int playerAICount = 3;
	public int playerAILevel = 2;
	public Player playerPrefab;
	public Player playerAIPrefab;
	public Rabbit rabbitPrefab;

	//WORLD ---------------------------------------------
	public CellWorld springWorldPrefab;
	public CellWorld summerWorldPrefab;
	public CellWorld fallWorldPrefab;
	public CellWorld winterWorldPrefab;
	protected CellWorld worldPrefab;

	// Inputs
	public InputMethod inputMethod;
	public InputAbstraction input_1P_arrowsLeft;
	public InputAbstraction input_1P_arrowsRight;
	public InputAbstraction input_1P_joystick;
	public InputAbstraction input_2P_joystick_playerLeft;
	public InputAbstraction input_2P_joystick_playerRight;
	public InputAbstraction input_2P_arrowsLeft_playerLeft;
	public InputAbstraction input_2P_arrowsLeft_playerRight;
	public InputAbstraction input_2P_arrowsRight_playerLeft;
	public InputAbstraction input_2P_arrowsRight_playerRight;
	public InputAbstraction input_1P_keyboard;
	public InputAbstraction input_2P_keyboard_playerLeft;
	public InputAbstraction input_2P_keyboard_playerRight;
	public InputAbstraction input_network;

	//SOUND EFFECTS -------------------------------------
	public AudioSource audioStartGame;
	public AudioSource audioWinGame;
	public AudioSource audioLoseGame;
	public GameObject audioAchievementPrefab;

	public AudioSource audioPerfectRound;

	/// <summary>
	/// Pre-incremented by GetNewPlayerID, so the first ID handed out is 1 and IDs only grow during
	/// a session.
	/// </summary>
	private int playerIDCounter = 0;

	public ScreenOverlay screenOverlay;

	public List<GameObject> ambientSoundGameObject;

	/// <summary>
	/// Holds whether a touch or left mouse press was seen on the previous frame, so Update can tell
	/// a new press (touch &amp;&amp; !touching) from one held down.
	/// </summary>
	private bool touching = false;
	/// <summary>
	/// Makes the next Update call the Start callback of the current phase, then clears itself; set
	/// by initialization, server phase messages, PlayAgain and each server-side phase end.
	/// </summary>
	private bool newPhase = false;

	public enum InputMethod {
		ArrowsLeft=0,
		Joystick=1,
		Keyboard=2
	}

	/// <summary>
	/// The numeric values here are not the network IDs; ConvertPhaseToID uses its own numbering,
	/// for example Warmup is 0 here but 2 on the wire.
	/// </summary>
	public enum GamePhase {
		Warmup=0,
		Playing=1,
		LastPlayerAction=2,
		ScoreBoard=3,
		Waiting=4,
		Initial=5
	}

	public enum GameMode {
		DeathMatch=0,
		CarrotHunt=1,
		Survival=2
	}

	public List<GameObject> preloadList = new List<GameObject>();
	/// <summary>
	/// Off-screen spot where Preload instantiates its prefabs, so the short-lived copies are placed
	/// away from the playfield.
	/// </summary>
	Vector3 loadPos = new Vector3(-15f, -15f, 0);

	//COLORS --------------------------------------------
	public Color colorSinglePlayer = Color.white;
	public Color colorUISinglePlayer = Color.white;
	public Color colorPlayerLeft = Color.blue;
	public Color colorUIPlayerLeft = Color.blue;
	public Color colorPlayerRight = Color.red;
	public Color colorUIPlayerRight = Color.red;
	/// <summary>
	/// colorIndex values given to players index this list, and colorUI is indexed by the same value
	/// in SetupPlayersClient, so the two lists need matching lengths.
	/// </summary>
	public List<Color> colorMultiplayer = new List<Color>();
	public List<Color> colorUI = new List<Color>();
	public List<Color> colorSurvival = new List<Color>();

	//SERVER POST ---------------------
	private string masterServerID;

	
	/// <summary>
	/// Maps a network map ID (1 spring, 2 summer, 3 fall, 4 winter) to a prefab; any other value,
	/// including 0 or -1, falls back to the spring prefab.
	/// </summary>
	public CellWorld ConvertIDtoMap(int id) {
		CellWorld map;
		switch (id) {
		case 1:
			map = springWorldPrefab;
			break;
		case 2:
			map = summerWorldPrefab;
			break;
		case 3:
			map = fallWorldPrefab;
			break;
		case 4:
			map = winterWorldPrefab;
			break;
		default:
			map = springWorldPrefab;
			break;
		}
		return map;
	}

	/// <summary>
	/// Inverse of ConvertIDtoMap, but a prefab that matches none of the four fields returns -1
	/// instead of a default, so ConvertIDtoMap(ConvertMapToID(x)) turns an unknown map into spring.
	/// </summary>
	public int ConvertMapToID(CellWorld map) {
		int id;
		if (map == springWorldPrefab) {
			id = 1;
		} else if (map == summerWorldPrefab) {
			id = 2;
		} else if (map == fallWorldPrefab) {
			id = 3;
		} else if (map == winterWorldPrefab) {
			id = 4;
		} else {
			id = -1;
		}
		return id;
	}

	public int GetMapID() {
		return ConvertMapToID(worldPrefab);
	}

	/// <summary>
	/// Decodes the wire numbering used by ConvertPhaseToID; 0 and any unknown value become Initial,
	/// which has no case in Update's phase switch.
	/// </summary>
	public static GamePhase ConvertIDtoPhase(int id) {
		GamePhase phase;
		switch (id) {
		case 1:
			phase = GamePhase.Waiting;
			break;
		case 2:
			phase = GamePhase.Warmup;
			break;
		case 3:
			phase = GamePhase.Playing;
			break;
		case 4:
			phase = GamePhase.LastPlayerAction;
			break;
		case 5:
			phase = GamePhase.ScoreBoard;
			break;
		default:
			phase = GamePhase.Initial;
			break;
		}
		return phase;
	}

	/// <summary>
	/// Wire IDs are 1 Waiting, 2 Warmup, 3 Playing, 4 LastPlayerAction, 5 ScoreBoard; Initial has
	/// no ID of its own and is sent as 0.
	/// </summary>
	public static int ConvertPhaseToID(GamePhase phase) {
		int id;
		switch (phase) {
		case GamePhase.Waiting:
			id = 1;
			break;
		case GamePhase.Warmup:
			id = 2;
			break;
		case GamePhase.Playing:
			id = 3;
			break;
		case GamePhase.LastPlayerAction:
			id = 4;
			break;
		case GamePhase.ScoreBoard:
			id = 5;
			break;
		default:
			id = 0;
			break;
		}
		return id;
	}

	public int GetPhaseID() {
		return ConvertPhaseToID(phase);
	}


	/// <summary>
	/// Unknown IDs, including the 0 that ConvertModeToID gives for an unknown mode, decode as
	/// DeathMatch.
	/// </summary>
	public static GameMode ConvertIDtoMode(int id) {
		GameMode mode;
		switch (id) {
		case 1:
			mode = GameMode.DeathMatch;
			break;
		case 2:
			mode = GameMode.CarrotHunt;
			break;
		case 3:
			mode = GameMode.Survival;
			break;
		default:
			mode = GameMode.DeathMatch;
			break;
		}
		return mode;
	}

	public static int ConvertModeToID(GameMode mode) {
		int id;
		switch (mode) {
		case GameMode.DeathMatch:
			id = 1;
			break;
		case GameMode.CarrotHunt:
			id = 2;
			break;
		case GameMode.Survival:
			id = 3;
			break;
		default:
			id = 0;
			break;
		}
		return id;
	}

	public int GetModeID() {
		return ConvertModeToID(gameMode);
	}

	public bool IsInitialized() {
		return initialized;
	}

	/// <summary>
	/// Logs through Dbg.NotNull for each reference the rest of setup depends on; msg prefixes each
	/// message so the caller that ran the check can be told apart.
	/// </summary>
	public void CheckFields(string msg) {
		Dbg.NotNull(playerCamera, msg + " :Game->playerCamera");
		Dbg.NotNull(world, msg + " :Game->world");
		Dbg.NotNull(springWorldPrefab, msg + " :Game->worldPrefab");
		Dbg.NotNull(playerList, msg + " :Game->playerList");
		Dbg.NotNull(rabbitPrefab, msg + " :Game->rabbitPrefab");
		Dbg.NotNull(input_1P_arrowsRight, msg + " :Game->input_1P_arrowsRight");
		Dbg.NotNull(input_1P_arrowsLeft, msg + " :Game->input_1P_arrowsLeft");
		Dbg.NotNull(input_1P_joystick, msg + " :Game->singlePlayerInputJoystick");
		Dbg.NotNull(playerInputNone, msg + " :Game->playerInputNone");
		Dbg.NotNull(input_2P_joystick_playerLeft, msg + " :Game->twoPlayerInputLeft");
		Dbg.NotNull(input_2P_joystick_playerRight, msg + " :Game->twoPlayerInputRight");
		Dbg.NotNull(input_2P_keyboard_playerLeft, msg + " :Game->twoPlayerInputLeftPC");
		Dbg.NotNull(input_2P_keyboard_playerRight, msg + " :Game->twoPlayerInputRightPC");
	}

	public void ApplyOptions() {
		// PlayerPrefs.GetInt returns 0 for a missing key, so music and effects start off until the
		// option has been saved as 1.
		musicOn = PlayerPrefs.GetInt("MUSIC") == 1;
		FXSoundOn = PlayerPrefs.GetInt("FX_SOUND") == 1;

		//server side game mode/map
		if (isServer) {
			string mapStr = PlayerPrefs.GetString("MAP");
			// Each branch also checks that the prefab is assigned; a missing prefab or an unknown
			// string falls through to spring.
			if (mapStr == "MAP_SPRING" && springWorldPrefab) {
				worldPrefab = springWorldPrefab;
			} else if (mapStr == "MAP_SUMMER" && summerWorldPrefab) {
				worldPrefab = summerWorldPrefab;
			} else if (mapStr == "MAP_FALL" && fallWorldPrefab) {
				worldPrefab = fallWorldPrefab;
			} else if (mapStr == "MAP_WINTER" && winterWorldPrefab) {
				worldPrefab = winterWorldPrefab;
			} else {
				worldPrefab = springWorldPrefab;
			}

			
			if (PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_CUSTOM")
			{
				// Only a custom game can have two local players; a stored value such as 0 or 3 is
				// logged and replaced by 1.
				playerLocalCount = PlayerPrefs.GetInt("CUSTOM_LOCAL_COUNT");
				
				if (playerLocalCount != 1 && playerLocalCount != 2)
				{
					Debug.LogError("Unauthorized number of local players : " + playerLocalCount);
					playerLocalCount = 1;
				}
			}
			else
			{
				playerLocalCount = 1;
			}
			
			string modeStr = PlayerPrefs.GetString("GAME_MODE");
			string customModeStr = PlayerPrefs.GetString("CUSTOM_GAME_MODE");
			
			// A preset mode string wins; CUSTOM_GAME_MODE is read only when GAME_MODE is
			// GAME_MODE_CUSTOM.
			if (modeStr == "GAME_MODE_CARROTHUNT" || (modeStr == "GAME_MODE_CUSTOM" && customModeStr == "GAME_MODE_CARROTHUNT")) {
				rules = new CarrotHunt(this);
			} else if (modeStr == "GAME_MODE_DEATHMATCH" || (modeStr == "GAME_MODE_CUSTOM" && customModeStr == "GAME_MODE_DEATHMATCH")) {
				rules = new Deathmatch(this);
			} else if (modeStr == "GAME_MODE_SURVIVAL" || (modeStr == "GAME_MODE_CUSTOM" && customModeStr == "GAME_MODE_SURVIVAL")) {
				rules = new Survival(this);
			} else {
				Debug.LogError("ERROR: Game->ApplyOptions() : unknown game mode '" + modeStr + "'");
				Debug.LogError("ERROR: Game->ApplyOptions() : unknown custom game mode '" + customModeStr + "'");
				// Returning here leaves rules unchanged and also skips the controls block below,
				// so inputMethod keeps its earlier value.
				return;
			}
			rules.LoadGame();
		} else {
			playerLocalCount = 1;
		}

		//controls
		if (PlayerPrefs.HasKey("CONTROLS")
			&& (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Connection.GetConnection().disablePCinput))
		{
			string controlStr = PlayerPrefs.GetString("CONTROLS");
			switch (controlStr) {
			case "CONTROLS_JOYSTICK":
				// The joystick layout is single-player only; with two local players it is replaced
				// by the split arrows layout.
				if (playerLocalCount == 1) {
					inputMethod = InputMethod.Joystick;
				} else {
					inputMethod = InputMethod.ArrowsLeft;
				}
				break;
			case "CONTROLS_ARROWS_LEFT":
				inputMethod = InputMethod.ArrowsLeft;
				break;
			default:
				Debug.LogError("ERROR: Game->ApplyOptions() : Unknown Control type:" + controlStr);
				inputMethod = InputMethod.Keyboard;
				break;
			}
		} else {
			inputMethod = InputMethod.Keyboard;
		}


	}

	/// <summary>
	/// Instantiates each prefab once and destroys it straight away, so each prefab is loaded and
	/// instantiated once before play; Destroy is deferred to the end of the frame.
	/// </summary>
	public void Preload() {
		foreach (GameObject pre in preloadList) {
			GameObject objectIn = (GameObject)Instantiate(pre, loadPos, Quaternion.identity);
			Destroy(objectIn);
		}
	}

	public void StartPhase(GamePhase _phase, float _phaseDuration, bool _locked) {

		// The server broadcasts the phase's wire ID before changing its own state; clients apply
		// it through NewPhaseReceivedFromServer.
		if (isServer && onlineGame) {
			Messenger.GetMessenger().SendPhaseChange(ConvertPhaseToID(_phase));
		}

		phase = _phase;
		phaseLocked = _locked;
		phaseDuration = _phaseDuration;
		// Phase time is measured from here; Update pushes this value forward while the game is
		// paused so paused time does not count.
		phaseStartTime = Time.time;
	}

	public void NewPhaseReceivedFromServer(int phaseID) {

		GamePhase serverPhase = ConvertIDtoPhase(phaseID);

		// Drops a repeated message for the current phase so its Over and Start callbacks do not
		// run twice.
		if (serverPhase == phase) {
			return;
		}

		// Runs the Over callback of the phase being left on this client, the one the server
		// already ran when it ended that phase; Initial has no callback.
		switch (phase) {
		case GamePhase.Waiting:
			rules.OnWaitingOver();
			break;
		case GamePhase.Warmup:
			rules.OnWarmupOver();
			break;
		case GamePhase.Playing:
			rules.OnPlayOver();
			break;
		case GamePhase.LastPlayerAction:
			rules.OnLastActionOver();
			break;
		case GamePhase.ScoreBoard:
			rules.OnScoreBoardOver();
			break;
		}

		// Locked with duration 0, so IsPhaseOver never ends the phase locally and the client waits
		// for the next server message.
		StartPhase(serverPhase, 0f, true);

		this.newPhase = true;
	}

	/// <summary>
	/// Example: start 10 s, duration 5 s; at 15.1 s this returns true on an unlocked server phase.
	/// Clients always get false.
	/// </summary>
	public bool IsPhaseOver() {
		if (isServer) {
			return !phaseLocked && (Time.time > phaseStartTime + phaseDuration);
		}
		return false;
	}

	public virtual void SpawnAllPlayersRabbits() {
		// The server resets and spawns all local players before any remote one; clients only reset
		// their players and do not spawn rabbits here.
		if (isServer) {
			List<Player> localPlayers = new List<Player>();
			List<Player> remotePlayers = new List<Player>();
			foreach (Player player in playerList) {
				if (player.local) {
					localPlayers.Add(player);
				} else {
					remotePlayers.Add(player);
				}
			}
			foreach (Player player in localPlayers) {
				player.Reset();
				world.SpawnRabbit(player, true);
			}
			foreach (Player player in remotePlayers) {
				player.Reset();
				world.SpawnRabbit(player, true);
			}
		} else {
			foreach (Player player in playerList) {
				player.Reset();
			}
		}
	}

	/// <summary>
	/// Rounds up, so 2.3 s left reads 3; after the deadline it goes to 0 and then negative, for
	/// example -1.2 s becomes -1.
	/// </summary>
	public int PhaseSecondsLeft() {
		float secondsLeft = phaseStartTime + phaseDuration - Time.time;
		return (int) Mathf.Ceil(secondsLeft);
	}

	public virtual bool IsSetupOver() {
		return true;
	}

	public virtual Player GetWinner() {
		// Only the server works out the winner, and only once play is over; clients return the
		// last stored value, which Restart clears to null.
		if (isServer) {
			if (phase == GamePhase.Warmup || phase == GamePhase.Waiting || (phase == GamePhase.Playing && !rules.IsPlayOver())) {
				winner = null;
			} else {
				winner = rules.GetWinner();
			}
		}

		return winner;
	}



	public virtual void RemoveAllRabbits() {
		// Iterates over a copy so RemoveFromScene can change world.rabbitList without breaking the
		// loop's enumerator.
		List<Rabbit> rabbits = new List<Rabbit>();

		foreach (Rabbit rabbit in world.rabbitList) {
			rabbits.Add(rabbit);
		}

		foreach (Rabbit rabbit in rabbits) {
			rabbit.RemoveFromScene();
		}
	}

	public int GetNewPlayerID() {
		return ++playerIDCounter;
	}

	
	//used only by server
	public int GetNewPlayerColor(int avoidedColor) {
		List<int> availableColors = new List<int>();
		// Example: four colors, players holding 0 and 2, avoidedColor 1; only index 3 stays valid
		// and is returned.
		for (int i = 0; i < colorMultiplayer.Count; i++) {
			bool isValid = i != avoidedColor;
			foreach (Player player in playerList) {
				if (player.colorIndex == i) {
					isValid = false;
					break;
				}
			}
			
			if (isValid) {
				availableColors.Add(i);
			}
		}
		
		// When all colors are taken, any index is returned, so two players can then share a color.
		if (availableColors.Count == 0) {
			Debug.LogError("The color list is been fully used");
			return world.rng.Next(colorMultiplayer.Count);
		}

		return availableColors[world.rng.Next(availableColors.Count)];
	}

	public virtual void SetupPlayersServer() {

		// The list is rebuilt empty, so the first GetNewPlayerColor call here can return any
		// color.
		playerList = new List<Player>();

		if (playerLocalCount == 1) {
			int color = GetNewPlayerColor(-1);
			Player playerScriptMain = (Player)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
			playerScriptMain.playerID = GetNewPlayerID();
			playerScriptMain.name = "Single player"; //this is the name in the scene only, not the username

			// On desktop without the PC-input switch, keyboard control is forced whatever
			// ApplyOptions chose.
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer && !Connection.GetConnection().disablePCinput) {
				inputMethod = InputMethod.Keyboard;
			}

			switch (inputMethod) {
			case InputMethod.ArrowsLeft:
				playerScriptMain.Initialize(true, this, input_1P_arrowsLeft, rabbitPrefab, color, 0, PlayerPrefs.GetString("USER_PROFILE_NAME"));
				hud.InitializeArrows1P(playerScriptMain.input, playerScriptMain.UIColor);
				break;
			case InputMethod.Joystick:
				playerScriptMain.Initialize(true, this, input_1P_joystick, rabbitPrefab, color, 0, PlayerPrefs.GetString("USER_PROFILE_NAME"));
				hud.InitializeJoystick1P(playerScriptMain.input, playerScriptMain.UIColor);
				break;
			// The keyboard layout sets up no on-screen HUD controls, unlike the arrows and
			// joystick cases.
			case InputMethod.Keyboard:
				playerScriptMain.Initialize(true, this, input_1P_keyboard, rabbitPrefab, color, 0, PlayerPrefs.GetString("USER_PROFILE_NAME"));
				break;
			}

			playerList.Add(playerScriptMain);
			playerMain = playerScriptMain;
		} else {

			int color1 = GetNewPlayerColor(-1);
			// color1 is passed as the avoided color because the left player is not yet in
			// playerList, so the scan alone would not exclude it.
			int color2 = GetNewPlayerColor(color1);
			
			playerLeft = (Player)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
			playerRight = (Player)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);

			playerLeft.playerID = GetNewPlayerID();
			playerRight.playerID = GetNewPlayerID();
			playerLeft.name = "Left player"; //this is the name in the scene only, not the username
			playerRight.name = "Right player"; //this is the name in the scene only, not the username

			playerLeft.screenPosition = Player.ScreenPosition.Left;
			playerRight.screenPosition = Player.ScreenPosition.Right;
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer && !Connection.GetConnection().disablePCinput) {
				inputMethod = InputMethod.Keyboard;
			}
			switch (inputMethod) {
			// The two-player joystick choice uses the same split arrows inputs and HUD as
			// ArrowsLeft.
			case InputMethod.Joystick:
				// The left player is always a guest on team 0; the profile name goes to the right
				// player on team 1.
				playerLeft.Initialize(true, this, input_2P_arrowsLeft_playerLeft, rabbitPrefab, color1, 0, "Guest");
				playerRight.Initialize(true, this, input_2P_arrowsLeft_playerRight, rabbitPrefab, color2, 1, PlayerPrefs.GetString("USER_PROFILE_NAME"));
				hud.InitializeArrows2P(playerLeft.input, playerRight.input, playerLeft.UIColor, playerRight.UIColor);
				break;
			case InputMethod.ArrowsLeft:
				playerLeft.Initialize(true, this, input_2P_arrowsLeft_playerLeft, rabbitPrefab, color1, 0, "Guest");
				playerRight.Initialize(true, this, input_2P_arrowsLeft_playerRight, rabbitPrefab, color2, 1, PlayerPrefs.GetString("USER_PROFILE_NAME"));
				hud.InitializeArrows2P(playerLeft.input, playerRight.input, playerLeft.UIColor, playerRight.UIColor);
				break;
			case InputMethod.Keyboard:
				playerLeft.Initialize(true, this, input_2P_keyboard_playerLeft, rabbitPrefab, color1, 0, "Guest");
				playerRight.Initialize(true, this, input_2P_keyboard_playerRight, rabbitPrefab, color2, 1, PlayerPrefs.GetString("USER_PROFILE_NAME"));
				break;
			}
			playerList.Add(playerLeft);
			playerList.Add(playerRight);
		}

		// AI players are added by the rules after the human players, so their colors and IDs come
		// after the humans'.
		rules.SetupAIPlayers();
	}

	/// <summary>
	/// Builds the one local player a client owns, using the ID and color index the server assigned;
	/// colorIndex must be a valid colorUI index.
	/// </summary>
	public void SetupPlayersClient(Vector3 position, int playerId, int colorIndex) {
		playerList = new List<Player>();
		
		playerMain = (Player)Instantiate(playerPrefab, position, Quaternion.identity);
		playerMain.playerID = playerId;	//setuped by the world who sent the configuration
		playerMain.name = "First Player";	//this is the name in the scene only, not the username

		InputAbstraction controls = null;
		// The same platform check as ApplyOptions: touch layouts only on mobile or with PC input
		// disabled, keyboard otherwise.
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Connection.GetConnection().disablePCinput) {
			switch (inputMethod) {

			case InputMethod.ArrowsLeft:
				if (input_1P_arrowsLeft) {
					controls = input_1P_arrowsLeft;
					hud.InitializeArrows1P(controls, colorUI[colorIndex]);
				}
				break;
			case InputMethod.Joystick:
				if (input_1P_joystick) {
					controls = input_1P_joystick;
					hud.InitializeJoystick1P(controls, colorUI[colorIndex]);
				}
				break;
			case InputMethod.Keyboard:
				if (input_1P_keyboard) {
					controls = input_1P_keyboard;
				}
				break;

			}
		} else {
			if (input_1P_keyboard) {
				controls = input_1P_keyboard;
			}			
		}
		
		// Without a configured input the local player is left uninitialized and is not added to
		// playerList.
		if (controls == null) {
			Debug.LogError("ERROR: Game->SetupPlayers() : single player input missing");
			return;
		}

		playerMain.Initialize(true, this, controls, rabbitPrefab, colorIndex, 0, PlayerPrefs.GetString("USER_PROFILE_NAME"));
		playerList.Add(playerMain);
	}

	public Player AddNetworkPlayer(int playerId, Vector3 position, int colorIndex, string name, 
	                               int totalNumberOfKills, int totalNumberOfDeaths, int totalGamesWon,
	                               int totalCarrotsTaken, int kills, int deaths, int carrotsTaken,
	                               int deathmatchPoints, bool isInGame, int team
	                               ) {

		Player player = (Player)Instantiate(playerPrefab, position, Quaternion.identity);
		// Remote players are created with local set to false and playerInputNone, so no input on
		// this machine drives them.
		player.Initialize(false, this, playerInputNone, rabbitPrefab, colorIndex, team, name);
		player.totalNumberOfKills = totalNumberOfKills;
		player.totalNumberOfDeaths = totalNumberOfDeaths;
		player.totalGamesWon = totalGamesWon;
		player.totalCarrotsTaken = totalCarrotsTaken;
		player.kills = kills;
		player.deaths = deaths;
		player.carrotsTaken = carrotsTaken;
		player.deathmatchPoints = deathmatchPoints;
		player.isInGame = isInGame;

		player.playerID = playerId; //update of the player id in case the player was already added via RabbitSpawn message or Game configuration
		playerList.Add(player);

		scoreBoard.RefreshScoreBoard();

		return player;
	}

	public void RemoveNetworkPlayer(int playerId) {
		// Stops at the first player with a matching ID; if none matches nothing is removed, but
		// the score board is still refreshed.
		for (int i = 0; i < playerList.Count; i++) {
			Player player = playerList[i];
			if (player.playerID == playerId) {

				// Kills a live rabbit first, then removes the player from the HUD lists, the
				// player list and the scene.
				if (player.rabbit != null) {
					player.Die();
				}
				
				//remove the player from the Game indicator list
				hud.indicator.RemovePlayer(player);
				
				// Only Deathmatch shows per-player score displayers, so only that rule set has one
				// to remove.
				if (rules is Deathmatch) {
					hud.deathmatchScore.RemoveDisplayer(player.playerID);
				}

				playerList.RemoveAt(i);
				if (player.deadRabbit != null) {
					player.deadRabbit.RemoveFromScene();
				}

				Destroy(player.gameObject);
				break;
			}
		}

		scoreBoard.RefreshScoreBoard();

	}

	/// <summary>
	/// Linear scan by playerID; a null entry is logged and skipped, and an unknown ID is logged and
	/// returns null.
	/// </summary>
	public Player GetPlayer(int id) {
		foreach (Player player in playerList) {
			if (player != null && player.playerID == id) {
				return player;
			} else if (player == null) {
				Debug.LogError("Player is null");
			}
		}
		Debug.LogError("Player is null : " + id);
		return null;
	}

	//GAME METHODS _________________________________

	public override bool isPaused() {
		// Waiting, ScoreBoard and a connection problem always pause. The pause menu or score board
		// pauses only a server with no remote players, as when 1 local + 3 AI = 4 players leaves 0
		// remote.
		return phase == GamePhase.Waiting || Connection.GetConnection().IsConnectionBug() || phase == GamePhase.ScoreBoard || 
			(isServer && playerList.Count - playerLocalCount - playerAICount == 0 && (isInPause || scoreBoard.scoreBoardIsShown));
	}

	public void ToggleMusic() {
		// The new state is read from the pause-menu button and saved as 1 or 0, the format
		// ApplyOptions reads back.
		musicOn = pauseMenu.toggleMusicButton.IsOn();
		PlayerPrefs.SetInt("MUSIC", musicOn?1:0);
	}

	public void ToggleFXSound() {
		FXSoundOn = pauseMenu.toggleFxButton.IsOn();
		PlayerPrefs.SetInt("FX_SOUND", FXSoundOn?1:0);
	}

	/// <summary>
	/// Clears the winner, has the server tell clients to restart, restarts the rules and closes the
	/// pause menu; only the server shows the restart message.
	/// </summary>
	public void Restart() {
		winner = null;

		if (isServer && onlineGame) {
			Messenger.GetMessenger().SendRestart();
		}

		rules.StartGame();

		pauseMenu.desactivate();

		if (isServer) {
			Connection.GetConnection().DisplayHudMessage("Game restarted", Color.white);
		}
	}

	//CLIENT SERVER METHODS _______________________________
	public void InitializeServer()
	{
		ApplyOptions();

		//init score board
		scoreBoard.Initialize();

		// Set directly instead of through StartPhase, so nothing is broadcast and phaseStartTime
		// is not reset here.
		phase = ActualGame.GamePhase.Waiting;

		// ApplyOptions must run first because it chooses worldPrefab and rules; the world must
		// exist before players are set up because color choice uses world.rng.
		SetupWorld(worldPrefab);
		CheckFields("WorldSetup");
		Preload();
		// Called before SetupPlayersServer, which creates AI players through rules.SetupAIPlayers.
		PlayerAI.ResetGrids();

		//after world init
		SetupPlayersServer();

		if (playerCamera) {
			playerCamera.Initialize(this);
		}

		// Makes the first Update call the Waiting phase's Start callback.
		newPhase = true;

		hud.Initialize();
		pauseMenu.Initialize();

		initialized = true;
	}

	public void InitializeClient(	int mapID, int modeID,
	                                int phaseID, float phaseStartTime, int timeLimit, float gameRemainingTime, int killLimit,
	                                int playerId, Vector3 spawnPosition, int color
	                             	) {
		// On a client this sets sound, the local count of 1 and the control method; map and mode
		// come from the IDs below.
		ApplyOptions();

		worldPrefab = ConvertIDtoMap(mapID);
		gameMode = ConvertIDtoMode(modeID);
		// An unknown mode ID decodes as DeathMatch, so one of these three branches always sets
		// rules.
		if (gameMode == GameMode.CarrotHunt) {
			rules = new CarrotHunt(this);
		} else if (gameMode == GameMode.DeathMatch) {
			rules = new Deathmatch(this, killLimit);
		} else if (gameMode == GameMode.Survival) {
			rules = new Survival(this);
		}

		this.phaseStartTime = phaseStartTime;


		//init score board
		scoreBoard.Initialize();

		SetupWorld(worldPrefab);
		CheckFields("WorldSetup");
		Preload();

		//after world init
		SetupPlayersClient(spawnPosition, playerId, color);
		
		if (playerCamera) {
			playerCamera.Initialize(this);
		}

		GamePhase serverPhase = ConvertIDtoPhase(phaseID);

		// A client joining during warmup or play starts the rules at once; in waiting or score
		// board it leaves that to the later phase callbacks.
		if (serverPhase != GamePhase.Waiting && serverPhase != GamePhase.ScoreBoard) {
			rules.StartGame();
		}

		rules.SetTimeParameters(timeLimit, gameRemainingTime);

		// A client joining on the score board starts in Waiting until the server sends its next
		// phase.
		if (serverPhase == GamePhase.ScoreBoard) {
			serverPhase = GamePhase.Waiting;
		}

		StartPhase(serverPhase, 0, true);

		newPhase = true;

		hud.Initialize();
		pauseMenu.Initialize();

		initialized = true;
	}


	/// <summary>
	/// After the base world is built, enables the season's ambient sound objects (water for spring,
	/// wind for winter, three for summer, two for fall) if sound effects are on, and keeps them in
	/// ambientSoundGameObject.
	/// </summary>
	public override void SetupWorld(CellWorld worldPrefab) {
		base.SetupWorld(worldPrefab);

		if (worldPrefab == springWorldPrefab && world.beautifulWorld) {
			Transform trans = world.beautifulWorld.transform.FindChild("SoundLocator_water");
			if (trans != null && trans.gameObject != null) {
				ambientSoundGameObject.Add(trans.gameObject);
				trans.gameObject.active = FXSoundOn;
			} else {
				Debug.LogError("Water ambient sound not found");
			}
		} else if (worldPrefab == winterWorldPrefab && world.beautifulWorld) {
			Transform trans = world.beautifulWorld.transform.FindChild("SoundLocator_wind");
			if (trans != null && trans.gameObject != null) {
				ambientSoundGameObject.Add(trans.gameObject);
				trans.gameObject.active = FXSoundOn;
			} else {
				Debug.LogError("Wind ambient sound not found");
			}
		} else if (worldPrefab == summerWorldPrefab && world.beautifulWorld) {
			Transform trans = world.beautifulWorld.transform.FindChild("SoundLocator_water_bottom");
			if (trans != null && trans.gameObject != null) {
				ambientSoundGameObject.Add(trans.gameObject);
				trans.gameObject.active = FXSoundOn;
			} else {
				Debug.LogError("Water bottom ambient sound not found");
			}
			trans = world.beautifulWorld.transform.FindChild("SoundLocator_water_top");
			if (trans != null && trans.gameObject != null) {
				ambientSoundGameObject.Add(trans.gameObject);
				trans.gameObject.active = FXSoundOn;
			} else {
				Debug.LogError("Water top ambient sound not found");
			}
			trans = world.beautifulWorld.transform.FindChild("SoundLocator_bugs");
			if (trans != null && trans.gameObject != null) {
				ambientSoundGameObject.Add(trans.gameObject);
				trans.gameObject.active = FXSoundOn;
			} else {
				Debug.LogError("Bugs ambient sound not found");
			}
		} else if (worldPrefab == fallWorldPrefab && world.beautifulWorld) {
			Transform trans = world.beautifulWorld.transform.FindChild("SoundLocator_leaves");
			if (trans != null && trans.gameObject != null) {
				ambientSoundGameObject.Add(trans.gameObject);
				trans.gameObject.active = FXSoundOn;
			} else {
				Debug.LogError("Leaves ambient sound not found");
			}
			trans = world.beautifulWorld.transform.FindChild("SoundLocator_rocks");
			if (trans != null && trans.gameObject != null) {
				ambientSoundGameObject.Add(trans.gameObject);
				trans.gameObject.active = FXSoundOn;
			} else {
				Debug.LogError("Rocks ambient sound not found");
			}
		}
	}

	//GAME LOOP ------------
	public void Update() {

		// Nothing runs before initialization, so rules and pauseMenu are set by the time the code
		// below uses them.
		if (!initialized) {
			return;
		}

		bool touch = false;

		// A touch or a held left mouse button counts as one press; touching is cleared at once on
		// release and set to this frame's value at the end.
		if (Input.touches.Length != 0 || Input.GetMouseButton(0)) {
			touch = true;
		} else {
			touching = false;
		}
		
		// While paused, the phase start is moved forward by each frame's delta, so phaseStartTime
		// + phaseDuration slides and the timer stops counting down.
		if (isPaused() || pauseMenu.showingScoreOnPause) {
			rules.PauseGame(Time.deltaTime);
			phaseStartTime += Time.deltaTime;
		}

		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (isInPause) {
				pauseMenu.Resume();
			} else {
				pauseMenu.Pause();
			}
		}

		// Time-based achievements count only unpaused warmup and play time.
		if (!isPaused()) {
			if (phase == GamePhase.Warmup || phase == GamePhase.Playing) {
				Achievements.TimeAchievements(Time.deltaTime);
			}
		}
		// Each phase runs its Start callback once after newPhase, its Update every frame, and on
		// the server only its end check; after an Over callback, newPhase makes the next frame
		// start whatever phase is current then.
		switch (phase) {
		case GamePhase.Waiting:
			if (newPhase) {
				newPhase = false;
				rules.OnWaitingStart();
			}
			rules.OnWaitingUpdate();
			if (isServer && rules.IsWaitingOver()) {
				rules.OnWaitingOver();
				newPhase = true;
			}
			break;
		case GamePhase.Warmup:
			if (newPhase) {
				newPhase = false;
				rules.OnWarmupStart();
			}
			rules.OnWarmupUpdate();
			if (isServer && rules.IsWarmupOver()) {
				rules.OnWarmupOver();
				newPhase = true;
			}
			break;
		case GamePhase.Playing:
			if (newPhase) {
				newPhase = false;
				rules.OnPlayStart();
			}
			rules.OnPlayUpdate();
			if (isServer && rules.IsPlayOver()) {
				rules.OnPlayOver();
				newPhase = true;
			}
			break;
		case GamePhase.LastPlayerAction:
			if (newPhase) {
				newPhase = false;
				rules.OnLastActionStart();
			}
			rules.OnLastActionUpdate();
			if (isServer && rules.IsLastActionOver()) {
				rules.OnLastActionOver();
				newPhase = true;
			}
			break;
		case GamePhase.ScoreBoard:
			// A new press on the score board is detected here but does nothing; PlayAgain is the
			// path that ends this phase.
			if (isServer && touch && !touching) {
			}
			break;
			
		}

		// Remembers this frame's press so the next frame can tell a new press from a held one.
		touching = touch;
	}

	/// <summary>
	/// Ignored outside the score board phase; otherwise ends it through the rules and makes the
	/// next frame start the new current phase.
	/// </summary>
	public void PlayAgain() {
		if (phase == GamePhase.ScoreBoard) {

			rules.OnScoreBoardOver();
			newPhase = true;
		}
	}

	public string GetMasterServerID() {
		
		// Built once from mode, map ID, time limit, kill limit in deathmatch, AI count, local
		// count and a random number; later calls return the same string.
		if (masterServerID == null)
		{
			masterServerID = GamePublicName.GetGameName(
				gameMode,
				ConvertMapToID(worldPrefab),
				rules.GetTimeLimitInMinutes(),
				gameMode == GameMode.DeathMatch ? ((Deathmatch)rules).killLimit : 0,
				playerAICount,
				playerLocalCount,
				world.rng.Next()
				);
		}
		
		
		return masterServerID;
	}

}
