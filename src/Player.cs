/*
 * Holds one participant's state: identity, colours, team, input device, current and dead rabbit,
 * and per-game and lifetime stats. Initialize wires in the game, world and an instantiated input,
 * then refreshes the scoreboard. Update respawns the rabbit after a short delay (server or menu
 * only), records up to 50 position snapshots, and on network clients pulls the rabbit toward the
 * newest packet stored by ReceiveDataFromServer. Die, Kill and CaptureCarrot update the counters
 * and apply rules for each mode, such as carrot respawns or Survival lives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Player : MonoBehaviour {
	public enum ScreenPosition {
		None,
		Left,
		Right
	};

	public GameIF game;
	public CellWorld world;
	
	public int playerID;
	public bool local;
	public bool survivalEnemy;

	public int colorIndex;
	public Color rabbitColor;
	public Color UIColor;
	public Rabbit.Decoration rabbitDecoration;
	public int team;

	public Rabbit rabbit;
	public Rabbit deadRabbit;
	public Rabbit rabbitPrefab;

	public GameObject phantomRabbitPrefab;
	public GameObject phantomRabbit;

	public InputAbstraction input;

	//Game specific parameters
	public bool winner;
	public int aiLevel = 3;

	public bool isAI;
	public List<int> carrotIdList = new List<int>();

	public float timeOfDeath;
	/// <summary>
	/// Update respawns once timeOfDeath plus this delay has passed, for example a death at 5.0
	/// gives a respawn after 5.4.
	/// </summary>
	protected float respawnDelay = 0.4f;
	public bool isInGame = true;

	public Vector2 deathPosition;

	protected string playerName;
	//general stats
	public float lastTimeCarrotTaken;
	public float lastTimeKill;
	public float airDistance;

	public GameObject hudIndicator;
	public ScreenPosition screenPosition;

	//stats per game
	public int kills;
	public int survivalKills;
	public int airKills;
	public int deaths;
	public int carrotsTaken;

	//stats for all game played
	public int totalNumberOfKills;
	public int totalNumberOfDeaths;
	public int totalCarrotsTaken;
	public int totalGamesWon;
	public int deathmatchPoints;

	/// <summary>
	/// Newest server state. It stays null until the first packet, and Update skips NetworkLerp
	/// while it is null.
	/// </summary>
	protected ServerData lastPacket = null;

	/// <summary>
	/// One snapshot of the rabbit, recorded each Update while the rabbit exists and searched by
	/// GetPos(float).
	/// </summary>
	public class PositionArchive {
		public Vector3 pos;
		public Vector3 speed;
		public float time;
		public CellWorld.Env env;
		
		public PositionArchive(Vector3 pos, Vector3 speed, float time, CellWorld.Env env) {
			this.pos = pos;
			this.speed = speed;
			this.time = time;
			this.env = env;
		}
	}
	
	
	/// <summary>
	/// Update caps this at 50 entries and drops the oldest first.
	/// </summary>
	private Queue<PositionArchive> positionArchives = new Queue<PositionArchive>();
	
	/// <summary>
	/// time is the sender's timestamp, compared with Network.time. localTime is the arrival time in
	/// local Time.time, which NetworkLerp uses to discard stale packets.
	/// </summary>
	protected class ServerData {
		public Vector3 pos;
		public Vector3 speed;
		public float time;
		public float localTime;
		
		public ServerData(Vector3 pos, Vector3 speed, float time) {
			this.pos = pos;
			this.speed = speed;
			this.time = time;
			this.localTime = Time.time;
		}
	}
	
	/// <summary>
	/// The msg prefix names the caller, so a failed assertion shows which step left a reference
	/// unset.
	/// </summary>
	public void CheckFields(string msg) {
		Dbg.NotNull(game, msg + "Player(" + name + ")->game");
		
		Dbg.NotNull(world, msg + "Player->world");
		
		Dbg.NotNull(rabbitPrefab, msg + "Player->rabbitPrefab");
		Dbg.NotNull(input, msg + "Player->input");
	}
		

	public void Initialize(bool _local, GameIF _game, InputAbstraction _input, Rabbit _rabbitPrefab, Color rabbitColor, Color UIColor, int _team, string name) {
		// Passes colorIndex -1 because these colours do not come from a palette.
		Initialize(_local, _game, _input, _rabbitPrefab, rabbitColor, UIColor, -1, _team, name);
	}
	
	/// <summary>
	/// Reads both colours from the ActualGame palettes at colorIndex. For any other game type it
	/// only logs an error and leaves the player uninitialized.
	/// </summary>
	public void Initialize(bool _local, GameIF _game, InputAbstraction _input, Rabbit _rabbitPrefab, int colorIndex, int _team, string name) {
		if(_game is ActualGame) {
			Initialize(_local, _game, _input, _rabbitPrefab, (_game as ActualGame).colorMultiplayer[colorIndex], (_game as ActualGame).colorUI[colorIndex], colorIndex, _team, name);
		} else {
			Debug.LogError("Network player constructor called from menu");
		}
	}
	
	private void Initialize(bool _local, GameIF _game, InputAbstraction _input, Rabbit _rabbitPrefab, Color rabbitColor, Color UIColor, int colorIndex, int _team, string name) {
		local = _local;
		game = _game;
		world = game.world;
		team = _team;

		this.colorIndex = colorIndex;
		this.rabbitColor = rabbitColor;
		this.UIColor = UIColor;
		playerName = name;
		
		// A null input falls back to the game's playerInputNone.
		if(!_input) {
			_input = _game.playerInputNone;
		}

		// The chosen input is cloned and parented under this player. In StartMenu the clone is
		// always playerInputNone, whatever input was passed.
		if(_game is ActualGame) {
			input = Instantiate(_input, ((ActualGame) _game).playerCamera.transform.position, Quaternion.identity) as InputAbstraction;
			input.transform.parent = transform;
		} else if (_game is StartMenu) {
			input = Instantiate(_game.playerInputNone, Vector3.zero, Quaternion.identity) as InputAbstraction;
			input.transform.parent = transform;
		}
			
		// A null prefab keeps whatever rabbitPrefab already holds. CheckFields then asserts that
		// one is set.
		if(_rabbitPrefab != null) {
			rabbitPrefab = _rabbitPrefab;
		}
		
		CheckFields("Initialize");

		if(game is ActualGame) {
			((ActualGame) game).scoreBoard.RefreshScoreBoard();
		}
	}

	public string GetName() {
		return playerName;
	}

	/// <summary>
	/// Clears only kills and airKills. Deaths, points and carrots are left as they are.
	/// </summary>
	public void ResetKills() {
		kills = 0;
		airKills = 0;
	}

	public void ResetAirDistance() {
		airDistance = 0;
	}

	/// <summary>
	/// Clears per-game stats but not the lifetime totals. A live rabbit is removed from the world
	/// and kept as deadRabbit.
	/// </summary>
	public virtual void Reset() {
		kills = 0;
		survivalKills = 0;
		deathmatchPoints = 0;
		deaths = 0;
		airKills = 0;
		carrotsTaken = 0;
		winner = false;

		isInGame = true;
		airDistance = 0;
		
		if(rabbit) {
			deadRabbit = rabbit;
			world.RemoveEntity(rabbit);
			rabbit = null;
		}

		carrotIdList = new List<int>();
		CheckFields("Reset");
	}
	
	/// <summary>
	/// Counts the death and sends held carrots back to the HUD indicator. If no rabbit exists it
	/// logs an error and continues, and deathPosition keeps its previous value.
	/// </summary>
	public virtual void Die() {
		deaths++;
		totalNumberOfDeaths++;
		airKills = 0;
		timeOfDeath = Time.time;
		airDistance = 0;

		if(game is ActualGame){
			((ActualGame) game).hud.indicator.SendBackCarrots(carrotIdList);
		}

		if(rabbit != null) {
			deathPosition = rabbit.pos;
			world.RemoveEntity(rabbit);
			deadRabbit = rabbit;
			rabbit = null;
		} else {
			Debug.LogError("Rabbit is null");
		}

		rabbit = null;
		
		// loose carrots
		if(game is ActualGame) {
			ActualGame actualGame = game as ActualGame;
			// In CarrotHunt each held carrot is respawned and the list is emptied. In Survival a
			// non-enemy death also spoils the perfect round.
			if(actualGame.gameMode == ActualGame.GameMode.CarrotHunt) {
				foreach(int idCarrot in carrotIdList) {
					((CarrotHunt)actualGame.rules).RespawnCarrot(idCarrot);
				}
				carrotIdList = new List<int>();
			} else if(actualGame.gameMode == ActualGame.GameMode.Survival && !survivalEnemy) {
				Achievements.SurvivalDie();
				((Survival) actualGame.rules).perfectRound = false;
			}
		}
		
		CheckFields("Die");

		if(game is ActualGame) {
			((ActualGame) game).scoreBoard.RefreshScoreBoard();
		}
		
		// The death icon is shown only when exactly one local player exists.
		if(local && game is ActualGame && ((ActualGame) game).playerLocalCount == 1) { //Don't show in multiplayer splitscreen
			((ActualGame) game).hud.ShowDeathIcon(this);
		}
	}
	
	/// <summary>
	/// No respawn happens during ScoreBoard or Waiting. In Survival each respawn of a non-enemy
	/// uses one shared life. At zero lives, or for a survival enemy, no rabbit spawns and the
	/// player is marked out of the game.
	/// </summary>
	public void RespawnRabbit() {
		
		if(game is ActualGame) {
			ActualGame actualGame = game as ActualGame;
			if(actualGame.phase == ActualGame.GamePhase.ScoreBoard)
				return;			
			if(actualGame.phase == ActualGame.GamePhase.Waiting)
				return;
			
			if(actualGame.gameMode == ActualGame.GameMode.DeathMatch) {
				world.SpawnRabbit(this, false);
			} else if(actualGame.gameMode == ActualGame.GameMode.CarrotHunt) {
				world.SpawnRabbit(this, false);
			} else if(actualGame.gameMode == ActualGame.GameMode.Survival) {
				if(!survivalEnemy && ((Survival) actualGame.rules).currentSurvivalLives > 0) {
					world.SpawnRabbit(this, false);
					((Survival) actualGame.rules).currentSurvivalLives--;
					isInGame = true;
				} else {
					isInGame = false;
				}
			}
		} else if(game is StartMenu) {
			world.SpawnRabbit(this, false);
		}
		CheckFields("Die");
	}
	
	/// <summary>
	/// Spawns only when no rabbit exists, then overrides the spawn point with the server's
	/// coordinates.
	/// </summary>
	public void RespawnRabbitOnClient(float x, float y) {
		if(!rabbit) {
			world.SpawnRabbit(this, false);
			rabbit.posx = x;
			rabbit.posy = y;
		}
	}
	
	public void Kill(Player victim) {
		kills++;
		survivalKills++;
		deathmatchPoints++;
		totalNumberOfKills++;
		// An air kill counts only if this player's own rabbit is in the Air environment at that
		// moment.
		if(rabbit != null && rabbit.env == CellWorld.Env.Air) {
			airKills ++;
		}
		lastTimeKill = Time.time;
		
		
		if(game is ActualGame && Achievements.KillAchievements((ActualGame)world.game, this, victim)) {
			Achievements.DisplayAchievements();
		}
		airDistance = 0;
	}

	public void WinGame() {
		totalGamesWon++;
	}

	/// <summary>
	/// A paused local game, or missing input, reads as no control.
	/// </summary>
	public virtual float GetLateralControl() {
		if(local && game is ActualGame && ((ActualGame) game).isPaused()) {
			return 0;
		}
		if(input) {
			return input.GetLateralControl();
		} else {
			return 0;
		}
	}
	
	public virtual bool GetJump() {
		if(local && game is ActualGame &&((ActualGame) game).isPaused()) {
			return false;
		}
		if(input) {
			return input.GetJump();
		} else {
			return false;
		}
	}

	public virtual bool GetTeleport() {
		return GetJump();
	}

	/// <summary>
	/// Exit and pause are not suppressed while paused, unlike jump and lateral control.
	/// </summary>
	public virtual bool GetExit() {
		if(input) {
			return input.GetExit();
		} else {
			return false;
		}
	}
	
	public virtual bool GetPause() {
		if(input) {
			return input.GetPause();
		} else {
			return false;
		}
	}

	public virtual void CaptureCarrot(Carrot c) {
		Dbg.NotNull(c, "Player->CaptureCarrot(Carrot)");
		carrotIdList.Add(c.carrotId);
		if(rabbit) {
			rabbit.captureTime = Time.time;
		}
		totalCarrotsTaken++;
		carrotsTaken++;
		lastTimeCarrotTaken = Time.time;

		if(game is ActualGame) {
			((ActualGame) game).scoreBoard.RefreshScoreBoard();
		}
	}

	public virtual void ResetCarrots() {
		carrotIdList = new List<int>();
	}
	
	public virtual void OnTeleport() {
	}
	
	public virtual void OnJumpPad() {
	}

	public virtual void OnRabbitCollision() {
	}
	
	/// <summary>
	/// While dead this returns where the rabbit died.
	/// </summary>
	public Vector2 GetPos() {
		if(rabbit != null) {
			return rabbit.pos;
		} else {
			return deathPosition;
		}
	}
	
	/// <summary>
	/// Picks the snapshot nearest in time. A tie keeps the earlier one, because only a strictly
	/// smaller gap replaces it. For example, snapshots at 1, 2 and 3 with a query of 2.5 give 2. An
	/// empty queue gives a zeroed Ground snapshot.
	/// </summary>
	public PositionArchive GetPos(float time) {
		PositionArchive ret = null;
		float minTimeGap = 0;
		foreach(PositionArchive p in positionArchives) {
			if(ret == null || Mathf.Abs(time - p.time) < minTimeGap) {
				ret = p;
				minTimeGap = Mathf.Abs(time - p.time);
			}
		}
		if(ret != null) {
			return ret;
		}
		return new PositionArchive(new Vector3(0,0,0), new Vector3(0,0,0), 0, CellWorld.Env.Ground);
	}

	public void Update() {
		if(rabbit == null && timeOfDeath + respawnDelay < Time.time) {
			if(game is StartMenu || (((ActualGame)game).isServer)) {
				if(game is ActualGame && ((ActualGame)game).isPaused()) {
					//pause respawns
					timeOfDeath += Time.deltaTime;
				} else {
					RespawnRabbit();
				}
			}
			
		}

		if(rabbit) {
			positionArchives.Enqueue(new PositionArchive(rabbit.pos, rabbit.speed, Time.time, rabbit.env));
			if(positionArchives.Count >50) {
				positionArchives.Dequeue();
			}
		}

		// Only clients interpolate. The server's rabbits are left to their own simulation.
		if(game is ActualGame && !((ActualGame)game).isServer) { //RPC client methods go here
			if(lastPacket != null) {
				NetworkLerp(); //For clients, update position
			}
		}
	}

	public void ReceiveDataFromServer(Vector3 position, Vector3 speed, float timestamp) {
		ServerData newData = new ServerData(position, speed, timestamp);
		if(lastPacket != null) {
			// Out-of-order packets are dropped. An equal timestamp is still accepted.
			if(timestamp < lastPacket.time) {
				Debug.LogError("Last packet is older");
				return;
			}
		}
		lastPacket = newData;
	}

	/// <summary>
	/// Skips packets that arrived more than Parameters.TOO_OLD_PACKAGE ago or are 0.2 s or more
	/// behind Network.time. Lag extrapolation is capped at 0.05 s.
	/// </summary>
	protected void NetworkLerp() {
		if(Time.time - lastPacket.localTime > Parameters.TOO_OLD_PACKAGE) {
			return;
		}
		
		Vector3 position = lastPacket.pos;
		Vector3 speed = lastPacket.speed;
		float time = lastPacket.time;

		float lag = (float) (Network.time - time);
		lag = Mathf.Min(lag, 0.05f);

		if(lastPacket.time + 0.2f > Network.time) {
			if(rabbit) {
				// The coefficients scale with frame time. A 30 ms frame gives 0.5 for position and
				// 0.8 for speed, and a 15 ms frame gives 0.25 and 0.4. Those first values are also
				// the caps.
				float interpolationPositionCoef = Time.deltaTime / 0.03f * 0.5f;
				interpolationPositionCoef = Mathf.Min(interpolationPositionCoef, 0.5f);
				float interpolationSpeedCoef = Time.deltaTime / 0.03f * 0.8f;
				interpolationSpeedCoef = Mathf.Min(interpolationSpeedCoef, 0.8f);
				// In the first second of a jump the blend is scaled by the time since the jump
				// began. For example, 0.5 s in at 30 ms frames gives a position blend of 0.25.
				if(rabbit.isJumping && Time.time-rabbit.jumpStartTime < 1) {
					float currentJumpIntP = Mathf.Min(Time.time-rabbit.jumpStartTime, 1) * interpolationPositionCoef;
					float currentJumpIntS = Mathf.Min(Time.time-rabbit.jumpStartTime, 1) * interpolationSpeedCoef;
					Vector3 nextPosition;
					Vector3 nextSpeed;
					// A gap of more than 2 units on either axis is treated as a respawn, so the
					// rabbit snaps to the extrapolated server position instead of blending.
					if(Mathf.Abs(rabbit.posx - position.x) > 2 || Mathf.Abs(rabbit.posy - position.y) > 2) { //respawn
						nextPosition = position + speed * lag;
						nextSpeed = speed;
					} else {
						nextPosition = Vector3.Lerp(rabbit.pos, position + speed * lag, currentJumpIntP);
						nextSpeed = Vector3.Lerp(rabbit.speed, speed, currentJumpIntS);
					}
					// Air distance grows only along this jumping path, by the length of each
					// interpolation step.
					airDistance += ((Vector2) nextPosition - rabbit.pos).magnitude;
					
					rabbit.pos = nextPosition;
					rabbit.speed = nextSpeed;
				} else {
					Vector3 nextPosition;
					Vector3 nextSpeed;
					// Off a jump the snap threshold is looser, at 3 units.
					if(Mathf.Abs(rabbit.posx - position.x) > 3 || Mathf.Abs(rabbit.posy - position.y) > 3) { //respawn
						nextPosition = position + speed * lag;
						nextSpeed = speed;
					} else {
						nextPosition = Vector3.Lerp(rabbit.pos, position + speed * lag, interpolationPositionCoef);
						nextSpeed = Vector3.Lerp(rabbit.speed, speed, interpolationSpeedCoef);
					}
					
					rabbit.pos = nextPosition;
					rabbit.speed = nextSpeed;
				}
			}
		}
	}
}
