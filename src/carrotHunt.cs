/*
 * Implements a carrot-collecting match mode on top of GameRules: LoadGame picks bot settings and a
 * time limit, SetupAIPlayers adds bots, and StartGame spawns rabbits and one carrot per world
 * spawner. The phase callbacks then run Warmup, Playing, LastPlayerAction and ScoreBoard in that
 * order. While playing, respawns queued through RespawnCarrot count down in OnPlayUpdate, and the
 * match ends when time runs out or one player holds as many carrots as there are spawners.
 * startTime and timeLimit drive the clock, and PauseGame and SetTimeParameters shift startTime so
 * the remaining time stays right.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CarrotHunt : GameRules
{
	/// <summary>
	/// Live carrots in the scene; SpawnCarrot adds to it and GetCarrot searches it by carrotId.
	/// </summary>
	public ArrayList carrotList = new ArrayList();

	protected float startTime;
	protected int timeLimit;

	/// <summary>
	/// Pending respawns kept as two parallel lists: waitingCarrots[i] is a spawner id and
	/// waitingCarrotTimes[i] its seconds left, so every add or remove must touch both lists at the
	/// same index.
	/// </summary>
	protected List<int> waitingCarrots = new List<int>();
	protected List<float> waitingCarrotTimes = new List<float>();
	
	public CarrotHunt(ActualGame game):base(game)
	{
	}

	public override float getWarmupDuration()
	{
		return 3.0f;
	}

	public override float getLastActionDuration()
	{
		return 3.0f;
	}

	/// <summary>
	/// Custom games read bot count, bot level and time limit from PlayerPrefs, with the stored
	/// limit in minutes; preset games use 2 bots at level 1 and 180 seconds.
	/// </summary>
	public override void LoadGame()
	{
		game.gameMode = ActualGame.GameMode.CarrotHunt;
		//custom or preset
		if(PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_CUSTOM")
		{
			game.playerAICount = PlayerPrefs.GetInt("CUSTOM_CH_BOT_COUNT");
			game.playerAILevel = PlayerPrefs.GetInt("CUSTOM_CH_BOT_LEVEL");
			timeLimit = PlayerPrefs.GetInt("CUSTOM_CH_TIME_LIMIT")*60;//convert to seconds
		}
		else
		{
			game.playerAICount = 2;
			game.playerAILevel = 1;
			timeLimit = 180;
		}
	}

	public override void SetupAIPlayers()
	{
		if(game.playerAICount > 0 && game.playerAIPrefab != null)
		{
			for(int i = 1; i <= game.playerAICount; ++i)
			{
				Player newP=(Player)Object.Instantiate(game.playerAIPrefab,Vector3.zero,Quaternion.identity);
				newP.name = "AI Player "+i;
				int id = game.GetNewPlayerID();
				newP.aiLevel = game.playerAILevel;
				int color = game.GetNewPlayerColor (-1);
				newP.Initialize(false, game, game.playerInputNone, game.rabbitPrefab, color, id,"Bot "+i);
				newP.playerID = id;
				game.playerList.Add(newP);
			}
		}
	}

	/// <summary>
	/// startTime is set here, not when Playing begins, so the 3-second warmup already counts
	/// against the time limit.
	/// </summary>
	public override void StartGame()
	{
		game.StartPhase(ActualGame.GamePhase.Warmup, getWarmupDuration(), false);
		game.SpawnAllPlayersRabbits();
		RespawnAllCarrots();
		startTime = Time.time;
	}
	
	public override void QuitGame()
	{
		//nothing to do
	}

	//
	// WAINING
	//
	
	public override void OnWaitingStart()
	{
		//nothing to do
	}
	
	public override void OnWaitingUpdate()
	{
		//nothing to do
	}
	
	public override bool IsWaitingOver()
	{
		return false;
	}	
	
	public override void OnWaitingOver()
	{
		base.OnWaitingOver();
	}
	
	//
	// WARMUP
	//
	
	public override void OnWarmupStart()
	{
		//nothing to do
	}
	
	public override void OnWarmupUpdate()
	{
		//nothing to do
	}
	
	public override bool IsWarmupOver()
	{
		return base.IsWarmupOver();
	}
	
	public override void OnWarmupOver()
	{
		game.StartPhase(ActualGame.GamePhase.Playing, 0,true);
	}
	
	//
	// PLAYING
	//
	
	public override void OnPlayStart()
	{
		if(game.playerCamera)
		{
			game.playerCamera.SetTrackingModePlayers();
		}
		Achievements.NewGame();
		if(game.audioStartGame && game.FXSoundOn && !game.musicOn)
			game.audioStartGame.Play();
	}
	
	/// <summary>
	/// Counts down every pending respawn by the frame time; SpawnCarrot removes the due entry from
	/// both lists, so --i makes the loop look again at the same index, which now holds the next
	/// entry.
	/// </summary>
	public override void OnPlayUpdate()
	{
		for(int i = 0; i < waitingCarrots.Count; ++i)
		{
			waitingCarrotTimes[i] -= Time.deltaTime;
			if(waitingCarrotTimes[i] <= 0)
			{
				SpawnCarrot(waitingCarrots[i]);
				--i;
			}
		}
	}
	
	/// <summary>
	/// Two end conditions: the clock reaches zero, or a player's carrot count reaches the spawner
	/// count, e.g. 5 spawners and a player holding 5 carrots.
	/// </summary>
	public override bool IsPlayOver()
	{
		if(GetRemainingTime() <= 0)
		{
			return true;
		}
		foreach (Player player in game.playerList) 
		{
			if(player.carrotIdList.Count >= game.world.carrotSpawnerList.Count)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Only the server starts the LastPlayerAction phase, and only an online server sends the
	/// winner to other clients.
	/// </summary>
	public override void OnPlayOver()
	{
		Player p = GetWinner();
		p.winner = true;
		if(game.isServer && game.onlineGame)
		{
			Messenger.GetMessenger().SendWinner(p);
		}
		if(Achievements.WinAchievements(game, p))
		{
			//display achievement message
			Achievements.DisplayAchievements();
		}
		
		if(p.local && game.audioWinGame && game.FXSoundOn)
			game.audioWinGame.Play();
		else if(game.audioLoseGame && game.FXSoundOn)
			game.audioLoseGame.Play();
		
		//put the camera in overview mode
		if(game.playerCamera)
		{
			game.playerCamera.SetTrackingModeOverview();
		}
		
		if(game.isServer)
		{
			//display winning player in the scoreboard
			game.StartPhase(ActualGame.GamePhase.LastPlayerAction,getLastActionDuration(),false);
		}

		p.WinGame();
	}
	
	//
	// LASTACTION
	//
	
	public override void OnLastActionStart()
	{
		//nothing to do
	}
	
	public override void OnLastActionUpdate()
	{
		//nothing to do
	}
	
	public override bool IsLastActionOver()
	{
		return base.IsLastActionOver();
	}
	
	public override void OnLastActionOver()
	{
		game.RemoveAllRabbits(); //disable rabbits
		game.StartPhase(ActualGame.GamePhase.ScoreBoard, 0, true);
	}
	
	//
	// SCOREBOARD
	//
	
	public override void OnScoreBoardStart()
	{
		//nothing to do
	}
	
	public override void OnScoreBoardUpdate()
	{
		//nothing to do
	}
	
	public override bool IsScoreBoardOver()
	{
		return false;
	}
	
	public override void OnScoreBoardOver()
	{
		base.OnScoreBoardOver();
	}

	/// <summary>
	/// During LastPlayerAction only the winner can still move; on the scoreboard nobody can.
	/// </summary>
	public override bool PlayerCanMove (Player p)
	{
		//last action and winner can still move
		if(game.phase == ActualGame.GamePhase.LastPlayerAction && !p.winner)
			return false;
		//scoreboard
		if(game.phase == ActualGame.GamePhase.ScoreBoard)
			return false;
		//else can
		return true;
	}

	/// <summary>
	/// On the server the winner is the player with the most carrots, and on a tie the one whose
	/// lastTimeCarrotTaken is earlier; index 0 seeds the search, so the player list must not be
	/// empty. Clients return game.winner instead.
	/// </summary>
	public override Player GetWinner()
	{
		if(game.isServer)
		{
			Player p = game.playerList[0];
			foreach(Player candidate in game.playerList)
			{
				if(candidate.carrotIdList.Count > p.carrotIdList.Count || 
				   (candidate.carrotIdList.Count == p.carrotIdList.Count && candidate.lastTimeCarrotTaken < p.lastTimeCarrotTaken))
				{
					p=candidate;
				}
			}
			return p;
		}
		return game.winner;
	}

	/// <summary>
	/// Example: timeLimit 180, startTime 10, Time.time 70 gives 180 - 60 = 120 seconds left; the
	/// result goes negative once time is up.
	/// </summary>
	public override float GetRemainingTime()
	{
		return timeLimit - (Time.time-startTime);
	}

	public override int GetTimeLimitInMinutes()
	{
		return timeLimit / 60;
	}

	/// <summary>
	/// The limit arrives in minutes; startTime is set back so GetRemainingTime returns
	/// remainingTime right away, e.g. 3 minutes and 120 left gives startTime = now - 60.
	/// </summary>
	public override void SetTimeParameters(int timeLimit, float remainingTime)
	{
		this.timeLimit = timeLimit*60;
		//set startTime with remainingTime
		startTime = Time.time - (this.timeLimit-remainingTime);
	}

	/// <summary>
	/// Moving startTime forward by the pause length leaves the paused time out of the elapsed time.
	/// </summary>
	public override void PauseGame(float pauseTime)
	{
		startTime += pauseTime;
	}

	/// <summary>
	/// Clears every player's carrots, removes all live carrots, then spawns one carrot per spawner.
	/// </summary>
	public void RespawnAllCarrots()
	{
		foreach(Player p in game.playerList)
		{
			p.ResetCarrots();
		}

		// The loop runs over a copy, so RemoveFromScene can change carrotList while the carrots
		// are removed.
		List<Carrot> carrots = new List<Carrot>();
		foreach(Carrot c in carrotList)
		{
			carrots.Add (c);
		}
		foreach(Carrot c in carrots)
		{
			c.RemoveFromScene();
		}
		SpawnAllCarrots();
	}

	public void SpawnAllCarrots()
	{
		foreach(CellWorld.CarrotSpawner cs in game.world.carrotSpawnerList)
		{
			SpawnCarrot (cs.id);
		}
	}

	public void RespawnCarrot(int carrotId)
	{
		SpawnCarrotWithDelay(carrotId, Parameters.CARROT_RESPAWN_DELAY);
	}

	/// <summary>
	/// Cancels every pending respawn for this id first, so a queued timer cannot spawn a second
	/// carrot later; an id with no matching spawner spawns nothing.
	/// </summary>
	public void SpawnCarrot(int carrotId)
	{
		for(int i = 0; i < waitingCarrots.Count; ++i)
		{
			if(waitingCarrots[i] == carrotId)
			{
				waitingCarrots.RemoveAt(i);
				waitingCarrotTimes.RemoveAt(i);
				--i;
			}
		}
		foreach(CellWorld.CarrotSpawner cs in game.world.carrotSpawnerList)
		{
			if(cs.id == carrotId)
			{
				// Puts the carrot at the centre of the spawner's cell, e.g. cell (3,2) with
				// cellSize 2 gives (7,5).
				Vector2 pos = new Vector2((cs.x+0.5f)*game.world.cellSize,(cs.y+0.5f)*game.world.cellSize);
				Carrot c = (Carrot)Object.Instantiate(game.world.carrotPrefab,Vector3.zero,Quaternion.identity);
				c.Initalize(this, game.world, pos);
				c.carrotId = carrotId;
				game.world.AddEntity(c);
				carrotList.Add (c);
				break;
			}
		}
	}

	/// <summary>
	/// OnPlayUpdate counts the delay down; SpawnCarrot then clears the entry.
	/// </summary>
	protected void SpawnCarrotWithDelay(int carrotId, float delay)
	{
		waitingCarrots.Add (carrotId);
		waitingCarrotTimes.Add(delay);
	}

	/// <summary>
	/// Returns the first live carrot with this id, or null if none is in carrotList.
	/// </summary>
	public Carrot GetCarrot(int id)
	{
		foreach(Carrot c in carrotList)
		{
			if(c.carrotId == id)
				return c;
		}
		return null;
	}

	/// <summary>
	/// Counts spawners rather than live carrots, so collected carrots still count.
	/// </summary>
	public int GetCarrotCount()
	{
		return game.world.carrotSpawnerList.Count;
	}
}
