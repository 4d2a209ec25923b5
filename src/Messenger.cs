/*
 * Carries the multiplayer protocol over one NetworkView, with server-side Send methods and RPC
 * handlers for both sides. Joining works as a handshake. The server accepts a client, and the
 * client launches its game and asks for parameters. The server assigns an id and color, sends the
 * parameters in three parts and replays the existing players, and the client replies MsgReady with
 * its input Streamer's view id. The server then creates the player, rebuilds the shared
 * MultiStreamer and announces it. Client-side handlers drop every game event until the local game
 * reports it is initialized.
 */
using UnityEngine;
using System.Collections.Generic;
using Phase = ActualGame.GamePhase;

public class Messenger : MonoBehaviour
{
	/// <summary>
	/// Cached in Awake; every RPC in this class goes through it, so handlers must live on the same
	/// object on both sides.
	/// </summary>
	private NetworkView nv;
	public ActualGame game;
	public Streamer streamerPrefab;
	public MultiStreamer multiStreamerPrefab;
	/// <summary>
	/// The one live position streamer. The server destroys and re-instantiates it whenever the
	/// player set changes, because its player array is fixed at Initialize. Clients repoint this
	/// field on MsgRabbitStream.
	/// </summary>
	public MultiStreamer multiStreamer;
	/// <summary>
	/// Clients that have been given a player id by SendGameParams; iterated in MsgReady to tell
	/// them about newcomers.
	/// </summary>
	public List<NetworkPlayer> clientList = new List<NetworkPlayer>();
	/// <summary>
	/// Clients accepted by SendAcceptConnection but not yet through MsgReady.
	/// </summary>
	public List<NetworkPlayer> pendingClients = new List<NetworkPlayer>();
	/// <summary>
	/// Connection to player id, filled in SendGameParams and consumed in SendRemovePlayer.
	/// </summary>
	public Dictionary<NetworkPlayer, int> playerMap = new Dictionary<NetworkPlayer, int>();
	/// <summary>
	/// Player id to the view id of the client's input Streamer, recorded in MsgReady.
	/// </summary>
	public Dictionary<int, NetworkViewID> playerInputMap = new Dictionary<int, NetworkViewID>();
	/// <summary>
	/// Player id to color index, chosen in SendGameParams and read back in MsgReady when the player
	/// object is built.
	/// </summary>
	public Dictionary<int, int> colorMap = new Dictionary<int, int>();
	
	/// <summary>
	/// Reason code passed to MsgRefuse; it is the only one MsgRefuse acts on.
	/// </summary>
	public const int REFUSE_SERVER_FULL = 1;
	
	public void Awake()
	{
		// Kept alive across scene loads, so the view and the maps below outlive a scene change.
		DontDestroyOnLoad(gameObject);
		nv = gameObject.networkView;
		name = "Messenger";
	}
	
	public static Messenger GetMessenger()
	{
		return Connection.GetConnection().GetMessenger();
	}
	
	/// <summary>
	/// Linear scan over objects tagged "Streamer". When no view id matches, it logs and returns
	/// null.
	/// </summary>
	public Streamer GetStreamerWithID(NetworkViewID viewID)
	{
		foreach (GameObject g in GameObject.FindGameObjectsWithTag("Streamer"))
		{
			if (g.GetComponent<Streamer>().networkView.viewID == viewID)
			{
				return g.GetComponent<Streamer>();
			}
		}
		Debug.LogError("No streamer found with id " + viewID);
		return null;
	}
	
	public MultiStreamer GetMultiStreamerWithID(NetworkViewID viewID)
	{
		foreach (GameObject g in GameObject.FindGameObjectsWithTag("MultiStreamer"))
		{
			if (g.GetComponent<MultiStreamer>().networkView.viewID == viewID)
			{
				return g.GetComponent<MultiStreamer>();
			}
		}
		Debug.LogError("No multi-streamer found with id " + viewID);
		return null;
	}
	
	/// <summary>
	/// Client side. It caches the game first, because the parameter handlers that follow write into
	/// it. The server answers through MsgRequestGameParams.
	/// </summary>
	public void RequestGameParams()
	{
		game = (ActualGame)GameIF.GetGame();
		nv.RPC("MsgRequestGameParams", RPCMode.Server);
	}
	
	/// <summary>
	/// Server side. Dictionary.Add throws if the same connection or player id is added twice, so
	/// this must run once per client.
	/// </summary>
	public void SendGameParams(NetworkPlayer newPlayer)
	{
		int newPlayerId = game.GetNewPlayerID();
		playerMap.Add(newPlayer, newPlayerId);
		clientList.Add(newPlayer);
		
		Vector2 spawnPosition = game.world.GetRabbitSpawnPosition(Player.ScreenPosition.None);
		
		int colorIndex = game.GetNewPlayerColor(-1);
		colorMap.Add(newPlayerId, colorIndex);
		
		// Parameters are split across three RPCs; MsgGameParamsPart3 refuses to start until the
		// first two have filled their fields.
		nv.RPC("MsgGameParamsPart1", newPlayer, game.GetMapID(), game.GetModeID(), game.GetPhaseID(), game.phaseStartTime);
		// Kill limit goes as 0 when the rules are not Deathmatch.
		nv.RPC("MsgGameParamsPart2", newPlayer, game.rules.GetTimeLimitInMinutes(), game.rules.GetRemainingTime(), game.rules is Deathmatch ? ((Deathmatch) game.rules).killLimit : 0);
		// The spawn point travels as a Vector3 with z set to 0.
		nv.RPC("MsgGameParamsPart3", newPlayer, new Vector3(spawnPosition.x, spawnPosition.y, 0), newPlayerId, colorIndex);
		
		// Created lazily for the first client; MsgReady and SendRemovePlayer rebuild it
		// afterwards.
		if (multiStreamer == null)
		{
			multiStreamer = (MultiStreamer) Network.Instantiate(multiStreamerPrefab, Vector3.zero, Quaternion.identity, 0);
			multiStreamer.Initialize(game.playerList.ToArray(), true);
		}
		
		// Replays every existing player to the new client only, each followed by one
		// MsgCaptureCarrot per carrot it holds; the client's handlers drop these until its game is
		// initialized.
		foreach (Player p in game.playerList)
		{
			
			nv.RPC(	"MsgAddPlayer", newPlayer, p.playerID, 
					new Vector3(p.GetPos().x, p.GetPos().y, 0), p.colorIndex,
					p.GetName(), p.totalNumberOfKills, p.totalNumberOfDeaths,
					p.totalGamesWon, p.totalCarrotsTaken, p.kills, p.deaths,
					p.carrotsTaken, p.deathmatchPoints, p.isInGame, p.team);
			
			foreach (int id in p.carrotIdList)
			{
				nv.RPC(	"MsgCaptureCarrot", newPlayer, p.playerID, id);
			}
		}
	}
	
	public void SendRefuseConnection(NetworkPlayer client, int reason)
	{
		nv.RPC("MsgRefuse", client, reason);
	}
	
	/// <summary>
	/// The client moves out of pendingClients in MsgReady.
	/// </summary>
	public void SendAcceptConnection(NetworkPlayer client)
	{
		pendingClients.Add(client);
		nv.RPC("MsgAccept", client, game.GetModeID(), game.GetMapID());
	}
	
	public void SendKill (Player killer, Player victim)
	{
		nv.RPC("MsgKill", RPCMode.Others, killer.playerID, victim.playerID);
	}
	
	public void SendPhaseChange(int phaseID)
	{
		// Sends the server's Time.time as the phase start.
		nv.RPC("MsgChangePhase", RPCMode.Others, phaseID, Time.time);
	}
	
	public void SendCaptureCarrot (int playerID, int carrotID)
	{
		nv.RPC("MsgCaptureCarrot", RPCMode.Others, playerID, carrotID);
	}
	
	/// <summary>
	/// Server side, after a client drops. If the connection has no player id, it logs, but it still
	/// rebuilds the streamer from game.playerList and broadcasts it.
	/// </summary>
	public void SendRemovePlayer (NetworkPlayer nPlayer)
	{
		clientList.Remove(nPlayer);
		
		int playerID = 0;
		bool success = playerMap.TryGetValue(nPlayer, out playerID);
		if (success)
		{
			Player player = game.GetPlayer(playerID);
			Connection.GetConnection().DisplayHudMessage(player.GetName() + " leaves the game", player.UIColor);
			game.RemoveNetworkPlayer(playerID);
			nv.RPC("MsgRemovePlayer", RPCMode.Others, playerID);
			playerMap.Remove(nPlayer);
		}
		else
		{
			Debug.LogError("Error while removing player : network player "  + nPlayer + " has no associated player");
		}
		
		// Re-instantiating MultiStreamer
		Network.Destroy(multiStreamer.gameObject);
		multiStreamer = (MultiStreamer) Network.Instantiate(multiStreamerPrefab, Vector3.zero, Quaternion.identity, 0);
		multiStreamer.Initialize(game.playerList.ToArray(), true);
		
		// Sends six slots. GetPlayerId returns -1 past the end, so with 2 players the last four
		// are -1, and only the first six players are ever announced.
		nv.RPC("MsgRabbitStream", RPCMode.Others, multiStreamer.networkView.viewID,
			   multiStreamer.GetPlayerId(0), multiStreamer.GetPlayerId(1),
			   multiStreamer.GetPlayerId(2), multiStreamer.GetPlayerId(3),
			   multiStreamer.GetPlayerId(4), multiStreamer.GetPlayerId(5));
	}
	
	public void SendWinner(Player winner)
	{
		nv.RPC("MsgWinner", RPCMode.Others, winner.playerID);
	}
	
	public void SendRespawnRabbit (Player player, Vector3 position)
	{
		nv.RPC("MsgSpawnRabbit", RPCMode.Others, player.playerID, position);
	}
	
	public void SendTeleport(Player player, int x, int y)
	{
		// Includes the sender's Network.time, cast to float, for the client's TeleportNetwork.
		nv.RPC("MsgTeleport", RPCMode.Others, player.playerID, x, y, (float)Network.time);
	}
	
	public void SendJumpPad (Player player, int dir)
	{
		nv.RPC("MsgActivateJumper", RPCMode.Others, player.playerID, dir);
	}
	
	public void SendRestart()
	{
		nv.RPC("MsgRestart", RPCMode.Others);
	}
	
	public void SendDMScoreOrder (Player[] order)
	{
		// Pads to six ids with -1. For example, an order of length 2 sends (a, b, -1, -1, -1, -1),
		// and MsgDeathmatchScoreOrder rebuilds a 2-element array from it.
		nv.RPC("MsgDeathmatchScoreOrder", RPCMode.Others, order.Length >= 1 ? order[0].playerID : -1, order.Length >= 2 ? order[1].playerID : -1, order.Length >= 3 ? order[2].playerID : -1, order.Length >= 4 ? order[3].playerID : -1, order.Length >= 5 ? order[4].playerID : -1, order.Length >= 6 ? order[5].playerID : -1);
	}
	
	public void SendQuitGame()
	{
		// Skips sending when nv was never set.
		if (nv != null)
		{
			nv.RPC("MsgQuitGame", RPCMode.Others);
		}
	}
		
	[RPC]
	public void MsgRequestGameParams (NetworkMessageInfo info)
	{
		SendGameParams(info.sender);
	}
	
	[RPC]
	public void MsgReady(int playerId, NetworkViewID viewID, string name, NetworkMessageInfo info)
	{
		// Creating player (shared with client)
		Player newPlayer = (Player) Instantiate(game.playerPrefab);
		
		int colorIndex = 0;
		// TryGetValue leaves colorIndex at 0 when the id has no entry.
		colorMap.TryGetValue(playerId, out colorIndex);
		
		newPlayer.Initialize(false, game, game.input_network, game.rabbitPrefab, colorIndex, playerId, name);
		newPlayer.playerID = playerId;
		game.playerList.Add(newPlayer);
		game.scoreBoard.RefreshScoreBoard();
		pendingClients.Remove(info.sender);
		Connection.GetConnection().DisplayHudMessage(name + " joins the game", newPlayer.UIColor);
		
		// Assigning input
		Streamer s = GetStreamerWithID(viewID);
		s.Initialize(newPlayer, newPlayer.input, true);
		// Add throws if this player id was already bound.
		playerInputMap.Add(newPlayer.playerID, viewID);
		
		Network.Destroy(multiStreamer.gameObject);
		multiStreamer = (MultiStreamer) Network.Instantiate(multiStreamerPrefab, Vector3.zero, Quaternion.identity, 0);
		multiStreamer.Initialize(game.playerList.ToArray(), true);
		foreach (NetworkPlayer np in clientList)
		{
			// The joining client is skipped because it already owns itself as playerMain.
			if (np != info.sender)
			{
			    nv.RPC(	"MsgAddPlayer", np, playerId,
						new Vector3(newPlayer.GetPos().x, newPlayer.GetPos().y, 0),
						newPlayer.colorIndex, newPlayer.GetName(), 0, 0, 0, 0, 0, 0, 0, 0, true, newPlayer.team);
			}
		}
		
		
		// RPCMode.Others includes the joining client, which needs the new stream id as well.
		nv.RPC("MsgRabbitStream", RPCMode.Others, multiStreamer.networkView.viewID,
			   multiStreamer.GetPlayerId(0), multiStreamer.GetPlayerId(1),
			   multiStreamer.GetPlayerId(2), multiStreamer.GetPlayerId(3),
			   multiStreamer.GetPlayerId(4), multiStreamer.GetPlayerId(5));
	}
	
	[RPC]
	public void MsgRefuse (int reason)
	{
		// Codes other than REFUSE_SERVER_FULL are ignored.
		switch (reason)
		{
		case REFUSE_SERVER_FULL:
			Connection.GetConnection().DisplayHudMessage("Game is full", Color.red);
			Connection.GetConnection().CancelConnecting();
			break;
		}
	}
	
	[RPC]
	public void MsgAccept (int modeId, int mapId)
	{
		// Stores the mode and teleport flag before LaunchGame; teleports are off only for map id
		// 3.
		Connection.GetConnection().nextGameMode = ActualGame.ConvertIDtoMode(modeId);
		Connection.GetConnection().nextMapHasTeleports = mapId != 3;
		Connection.GetConnection().LaunchGame();
	}
	
	/// <summary>
	/// The next fields buffer the three parameter parts. paramMapId and paramTimeLimit start at -1
	/// as markers that parts 1 and 2 have not arrived.
	/// </summary>
	private int paramGameMode;
	private int paramMapId = -1;
	private int paramPhaseType;
	private int paramTimeLimit = -1;
	private int paramKillLimit;
	private float paramPhaseStartTime;
	private float paramGameRemainingTime;
	[RPC]
	public void MsgGameParamsPart1(int mapId, int gameMode, int phaseType, float phaseStartTime, NetworkMessageInfo info)
	{
		paramMapId = mapId;
		paramGameMode = gameMode;
		paramPhaseType = phaseType;
		paramPhaseStartTime = phaseStartTime;
	}
	
	[RPC]
	public void MsgGameParamsPart2(int timeLimit, float gameRemainingTime, int killLimit, NetworkMessageInfo info)
	{
		paramGameRemainingTime = gameRemainingTime;
		paramTimeLimit = timeLimit;
		paramKillLimit = killLimit;
	}
	
	[RPC]
	public void MsgGameParamsPart3(Vector3 spawnPosition, int playerId, int colorIndex, NetworkMessageInfo info)
	{
		if (paramMapId == -1 || paramTimeLimit == -1)
		{
			Debug.LogError("Game params (part 1 or 2) was not received");
			return;
		}
		
		game.InitializeClient(paramMapId, paramGameMode, paramPhaseType, paramPhaseStartTime, paramTimeLimit, paramGameRemainingTime, paramKillLimit, playerId, spawnPosition, colorIndex);
		
		GameIF.GetGame().gameObject.SetActiveRecursively(true);
		Player player = game.playerMain;
		
		// Creating player's rabbit, player's input
		player.RespawnRabbitOnClient(spawnPosition.x, spawnPosition.y);
		// Network.Instantiate uses playerId as the group number.
		Streamer s = (Streamer) Network.Instantiate(streamerPrefab, Vector3.zero, Quaternion.identity, playerId);
		s.Initialize(player, player.input, false);
		nv.RPC("MsgReady", RPCMode.Server, playerId, s.networkView.viewID, player.GetName());
		
		// Sets the object informations for the PingDisplayer
		GameObject pingDisplayer = GameObject.Find("PingDisplayer");
		if (pingDisplayer)
		{
			// Points the PingDisplayer, if the scene has one, at the server that sent these
			// parameters.
			pingDisplayer.GetComponent<PingDisplayer>().server = info.sender;
		}
		
		if (pingDisplayer)
		{
			pingDisplayer.GetComponent<PingDisplayer>().serverExists = true;
		}
		
		
	}
	
	
	[RPC]
	public void MsgRabbitStream (NetworkViewID viewID, int p1, int p2, int p3, int p4, int p5, int p6)
	{
		multiStreamer = GetMultiStreamerWithID(viewID);
		List<int> playerIds = new List<int>();
		if (p1 != -1) playerIds.Add(p1);
		if (p2 != -1) playerIds.Add(p2);
		if (p3 != -1) playerIds.Add(p3);
		if (p4 != -1) playerIds.Add(p4);
		if (p5 != -1) playerIds.Add(p5);
		if (p6 != -1) playerIds.Add(p6);
		multiStreamer.Initialize(playerIds.ToArray(), false, game);
		
		// Destroys every other MultiStreamer copy locally, so only the one just bound keeps
		// reading.
		foreach (GameObject o in GameObject.FindGameObjectsWithTag("MultiStreamer"))
		{
			if (o.GetComponent<MultiStreamer>().networkView.viewID != viewID)
			{
				Destroy(o);
			}
		}
	}
	
	[RPC]
	public void MsgAddPlayer (	int playerId, Vector3 position, int colorIndex, string name,
								int totalNumberOfKills, int totalNumberOfDeaths, int totalGamesWon,
								int totalCarrotsTaken, int kills, int deaths, int carrotsTaken,
								int deathmatchPoints, bool isInGame, int team)
	{
		// This guard appears in every client handler below: events that arrive before
		// InitializeClient are dropped, not queued.
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		// Adds the player with the sent stats and spawns its rabbit at the sent position.
		Player newPlayer = game.AddNetworkPlayer(playerId, position, colorIndex, name,
		                            totalNumberOfKills, totalNumberOfDeaths, totalGamesWon, totalCarrotsTaken,
		                            kills, deaths, carrotsTaken, deathmatchPoints, isInGame, team);
		newPlayer.RespawnRabbitOnClient(position.x, position.y);
		Connection.GetConnection().DisplayHudMessage(name + " joins the game", newPlayer.UIColor);
	}
	
	[RPC]
	public void MsgCaptureCarrot (int playerId, int carrotId)
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		// Captures are ignored in the Waiting phase and when the rules are not CarrotHunt.
		if (game.phase == Phase.Waiting)
		{
			return;
		}
		
		if (game.rules is CarrotHunt)
		{
			Player player = game.GetPlayer(playerId);
			Carrot carrot = ((CarrotHunt) game.rules).GetCarrot(carrotId);
			if (player && carrot)
			{
				carrot.CaptureCarrot(game.GetPlayer(playerId));
			}
			else
			{
				if (!player)
				{
					Debug.LogError("Player " + playerId + " does not exist");
				}
				if (!carrot)
				{
					Debug.LogError("Carrot " + carrotId + " does not exist");
				}
			}
		}
	}
	
	[RPC]
	public void MsgKill (int killerId, int victimId)
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		// Killer and victim are checked separately, so a missing killer still lets the victim's
		// rabbit die.
		Player player = game.GetPlayer(killerId);
		if (player)
		{
			player.Kill(game.GetPlayer(victimId));
		}
		else
		{
			Debug.LogError("Player " + killerId + " does not exist");
		}
		
		Player victim = game.GetPlayer(victimId);
		if (victim && victim.rabbit)
		{
			victim.rabbit.Die();
		}
		else
		{
			Debug.LogError("Player " + victimId + " does not exist or has no rabbit");
		}
	}
	
	[RPC]
	public void MsgWinner (int playerId)
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		game.winner = game.GetPlayer(playerId);
	}
	
	[RPC]
	public void MsgSpawnRabbit (int playerId, Vector3 position)
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		Player player = game.GetPlayer(playerId);
		if (player != null)
		{
			player.RespawnRabbitOnClient(position.x, position.y);
		}
		else
		{
			Debug.LogError("No player with ID " + playerId);
		}
	}
	
	[RPC]
	public void MsgTeleport (int playerId, int x, int y, float time)
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		// Uses the time carried in the message.
		game.GetPlayer(playerId).rabbit.TeleportNetwork(x, y, time);
	}
	
	[RPC]
	public void MsgRemovePlayer (int playerId)
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		Player player = game.GetPlayer(playerId);
		Connection.GetConnection().DisplayHudMessage(player.GetName() + " leaves the game", player.UIColor);
		game.RemoveNetworkPlayer(playerId);
	}
	
	[RPC]
	public void MsgChangePhase (int phaseId, float phaseStartTime)
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		game.NewPhaseReceivedFromServer(phaseId);
	}
	
	[RPC]
	public void MsgRestart()
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		game.Restart();
		Connection.GetConnection().DisplayHudMessage("The host restarted the game", Color.white);
	}
	
	[RPC]
	public void MsgActivateJumper(int playerId, int dir, NetworkMessageInfo info)
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		// Uses the message's own timestamp rather than a sent time.
		game.GetPlayer(playerId).rabbit.JumpPadNetwork(dir, (float)info.timestamp);
	}
	
	[RPC]
	public void MsgDeathmatchScoreOrder (int p1, int p2, int p3, int p4, int p5, int p6)
	{
		if (game == null || !game.IsInitialized())
		{
			return;
		}
		
		// The length is the count of leading ids before the first -1. For example, (4, 9, -1, 7,
		// ...) gives length 2, and the 7 is ignored.
		Player[] order = new Player[p1 == -1 ? 0 : (p2 == -1 ? 1 : (p3 == -1 ? 2 : (p4 == -1 ? 3 : (p5 == -1 ? 4 : (p6 == -1 ? 5 : 6) ))))];
		
		if (order.Length >= 1) order[0] = game.GetPlayer(p1);
		if (order.Length >= 2) order[1] = game.GetPlayer(p2);
		if (order.Length >= 3) order[2] = game.GetPlayer(p3);
		if (order.Length >= 4) order[3] = game.GetPlayer(p4);
		if (order.Length >= 5) order[4] = game.GetPlayer(p5);
		if (order.Length >= 6) order[5] = game.GetPlayer(p6);
		
		game.hud.deathmatchScore.SetOrder(order);
	}
	
	[RPC]
	public void MsgQuitGame(NetworkMessageInfo info)
	{
		// Marks the leave as clean before disconnecting.
		Connection.GetConnection().gameCleanlyLeft = true;
		Connection.GetConnection().DisplayHudMessage("The creator left the game", Parameters.ERROR_MESSAGE_COLOR);
		Network.Disconnect();
	}
}
