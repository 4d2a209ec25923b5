/*
 * Implements a kill-count match mode on top of GameRules, following the same Warmup, Playing,
 * LastPlayerAction and ScoreBoard sequence as the other modes. LoadGame picks bot settings, kill
 * limit and time limit; SetupAIPlayers adds bots and sets a personality from the bot level. The
 * match ends when the clock runs out or a player's deathmatchPoints reach killLimit, and the
 * highest scorer wins. The clock is startTime plus timeLimit in seconds, shifted by PauseGame and
 * SetTimeParameters.
 */
using UnityEngine;

public class Deathmatch : GameRules
{
	public int timeLimit;

	protected float startTime;
	/// <summary>
	/// Both branches of LoadGame overwrite this value, so this default and the one passed to the
	/// constructor only last until LoadGame runs.
	/// </summary>
	public int killLimit=20;

	public Deathmatch(ActualGame game):base(game)
	{
	}

	public Deathmatch(ActualGame game,int killLimit):base(game)
	{
		this.killLimit = killLimit;
	}
	
	public override float getWarmupDuration()
	{
		return 3.0f;
	}
	
	public override float getLastActionDuration()
	{
		return 3.0f;
	}

	//
	// WAITING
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
	// OTHER
	//
	
	public override void LoadGame()
	{
		// Custom games read kill limit, time limit (stored in minutes), bot count and bot level
		// from PlayerPrefs; presets use 10 kills, 180 seconds and 2 bots at level 1.
		game.gameMode = ActualGame.GameMode.DeathMatch;
		//preset or custom game
		if(PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_CUSTOM")
		{
			killLimit = PlayerPrefs.GetInt("CUSTOM_DM_KILL_COUNT");
			timeLimit = PlayerPrefs.GetInt("CUSTOM_DM_TIME_LIMIT")*60;//convert to seconds
			game.playerAICount = PlayerPrefs.GetInt("CUSTOM_DM_BOT_COUNT");
			game.playerAILevel = PlayerPrefs.GetInt("CUSTOM_DM_BOT_LEVEL");
		}
		else
		{
			game.playerAICount = 2;
			game.playerAILevel = 1;
			killLimit = 10;
			timeLimit = 180;
		}
	}
	
	public override void SetupAIPlayers()
	{
		if(game.playerAICount > 0 && game.playerAIPrefab != null)
		{
			for(int i = 1; i <= game.playerAICount; ++i)
			{
				PlayerAI newP=(PlayerAI)Object.Instantiate(game.playerAIPrefab,Vector3.zero,Quaternion.identity);
				newP.name = "AI Player "+i;
				int id = game.GetNewPlayerID();
				newP.aiLevel = game.playerAILevel;
				int color = game.GetNewPlayerColor (-1);
				newP.Initialize(false,game, game.playerInputNone,game.rabbitPrefab,color,id,"Bot "+i);
				newP.playerID=id;
				// Maps bot level to a personality value: level 1 gives 0, level 2 gives 0.5, and
				// any other level gives 1; the bot index is passed along too.
				newP.SetPersonality(newP.aiLevel == 1 ? 0.0f : newP.aiLevel == 2 ? 0.5f : 1.0f, i);
				game.playerList.Add(newP);
			}
		}
	}
	
	/// <summary>
	/// The clock starts here, so the warmup counts against the time limit.
	/// </summary>
	public override void StartGame()
	{
		game.StartPhase(ActualGame.GamePhase.Warmup, getWarmupDuration(), false);
		game.SpawnAllPlayersRabbits();
		startTime = Time.time;
	}
	
	public override void QuitGame()
	{
		//nothing to do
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
		game.StartPhase(ActualGame.GamePhase.Playing, 0, true);
	}

	//
	// PLAYING
	//
	
	public override void OnPlayStart()
	{
		//focus on game if camera in tracking mode
		if(game.playerCamera)
		{
			game.playerCamera.SetTrackingModePlayers();
		}
		Achievements.NewGame();
		if(game.audioStartGame && game.FXSoundOn && !game.musicOn)
			game.audioStartGame.Play();
	}
	
	public override void OnPlayUpdate()
	{
		//nothing to do
	}
	
	/// <summary>
	/// Ends the match on timeout or as soon as any player reaches killLimit, e.g. 10 points with
	/// the preset limit of 10.
	/// </summary>
	public override bool IsPlayOver()
	{
		if(GetRemainingTime()<=0)
		{
			return true;
		}
		foreach (Player player in game.playerList) 
		{
			if(player.deathmatchPoints >= killLimit)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Only the server starts the LastPlayerAction phase, and only an online server also sends the
	/// winner.
	/// </summary>
	public override void OnPlayOver()
	{
		Player p = GetWinner();
		p.winner=true;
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
	/// Same rule as the carrot mode: only the winner moves during LastPlayerAction, and nobody
	/// moves on the scoreboard.
	/// </summary>
	public override bool PlayerCanMove (Player p)
	{
		//last action
		if(game.phase == ActualGame.GamePhase.LastPlayerAction && !p.winner)
			return false;
		//scoreboard
		if(game.phase == ActualGame.GamePhase.ScoreBoard)
			return false;
		//else can
		return true;
	}

	/// <summary>
	/// On the server the most deathmatchPoints wins, and a tie goes to the earlier lastTimeKill;
	/// playerList[0] seeds the search, so the list needs at least one player. Clients use
	/// game.winner.
	/// </summary>
	public override Player GetWinner()
	{
		if(game.isServer)
		{
			Player p = game.playerList[0];
			foreach(Player candidate in game.playerList)
			{
				if(candidate.deathmatchPoints > p.deathmatchPoints || 
				   (candidate.deathmatchPoints == p.deathmatchPoints && candidate.lastTimeKill < p.lastTimeKill))
				{
					p=candidate;
				}
			}
			return p;
		}
		return game.winner;
	}

	public override float GetRemainingTime()
	{
		return timeLimit - (Time.time - startTime);
	}

	public override int GetTimeLimitInMinutes()
	{
		return timeLimit / 60;
	}

	/// <summary>
	/// Converts minutes to seconds and sets startTime back so the clock reports remainingTime right
	/// away.
	/// </summary>
	public override void SetTimeParameters(int timeLimit, float remainingTime)
	{
		this.timeLimit = timeLimit*60;
		//set startTime with remainingTime
		startTime = Time.time - (this.timeLimit-remainingTime);
	}

	/// <summary>
	/// Moving startTime forward by the pause length leaves the paused interval out of the elapsed
	/// time.
	/// </summary>
	public override void PauseGame(float pauseTime)
	{
		startTime += pauseTime;
	}
}
