/*
 * Abstract base for game-mode rules, with four hooks for each game phase (Waiting, Warmup, Play,
 * LastAction, ScoreBoard): on start, on each update, a check for whether the phase is over, and on
 * over. The defaults keep Waiting, Play and ScoreBoard open forever. Warmup and LastAction end on
 * a timer taken from the game's phase fields. Leaving ScoreBoard starts Waiting again, which
 * closes the loop. Subclasses also answer the queries about winner, time and movement.
 */
using UnityEngine;

public abstract class GameRules {
	public ActualGame game;

	public abstract float getWarmupDuration();
	public abstract float getLastActionDuration();
	
	public GameRules(ActualGame game) {
		this.game = game;
	}

	public virtual void LoadGame(){}
	public virtual void SetupAIPlayers() {}
	public virtual void StartGame() {}
	public virtual void QuitGame() {}

	public virtual void OnWaitingStart(){}
	public virtual void OnWaitingUpdate(){}
	/// <summary>
	/// Returning false keeps the Waiting phase open until a subclass overrides this.
	/// </summary>
	public virtual bool IsWaitingOver() {
		return false;
	}
	/// <summary>
	/// Only non-server instances run StartGame here, so a server has to start the game by some
	/// other path.
	/// </summary>
	public virtual void OnWaitingOver() {
		if(!game.isServer) {
			StartGame();
		}
	}

	public virtual void OnWarmupStart(){}
	public virtual void OnWarmupUpdate(){}
	/// <summary>
	/// A locked phase never ends. Otherwise warmup ends once its duration has passed and the game
	/// is not paused. For example, with start 10 and duration 3, it ends at the first check after
	/// 13.
	/// </summary>
	public virtual bool IsWarmupOver() {
		if(game.phaseLocked) {
			return false;
		}
		return !game.isPaused() && Time.time > game.phaseStartTime + game.phaseDuration;
	}
	public virtual void OnWarmupOver(){}

	public virtual void OnPlayStart(){}
	public virtual void OnPlayUpdate(){}
	public virtual bool IsPlayOver() {
		return false;
	}
	public virtual void OnPlayOver(){}

	public virtual void OnLastActionStart(){}
	public virtual void OnLastActionUpdate(){}
	public virtual bool IsLastActionOver() {
		if(game.phaseLocked) {
			return false;
		}
		// Unlike warmup, this check ignores pause, so last-action time keeps running while the
		// game is paused.
		return Time.time > game.phaseStartTime + game.phaseDuration;
	}
	public virtual void OnLastActionOver(){}

	
	public virtual void OnScoreBoardStart(){}
	public virtual void OnScoreBoardUpdate(){}
	public virtual bool IsScoreBoardOver() {
		return false;
	}
	public virtual void OnScoreBoardOver(){
		// Goes back to Waiting, so rounds repeat until the game is quit.
		game.StartPhase(ActualGame.GamePhase.Waiting, 0, true);
	}
	
	public virtual bool PlayerCanMove(Player p) {
		return true;
	}

	public virtual Player GetWinner() {
		return null;
	}

	/// <summary>
	/// -1 stands for no time limit in these defaults.
	/// </summary>
	public virtual float GetRemainingTime() {
		return - 1;
	}

	public virtual int GetTimeLimitInMinutes() {
		return 0;
	}

	public virtual void SetTimeParameters(int timeLimit, float remainingTime) {}

	public virtual void PauseGame(float pauseTime) {}
}
