/*
 * Checks ActualGame's ID conversions for phases, modes and maps, and the phase timing of a server
 * game. TestStage.Idle builds components on inactive objects, so each test drives them by hand.
 * The timing tests build one carrot hunt server with a single local player and set the private
 * initialized flag. Run then advances frames until the phase changes or a time budget is spent, so
 * the seconds it returns measure how long a phase lasted.
 */
using System.Reflection;
using UnityEngine;
using Xunit;
using Phase = ActualGame.GamePhase;
using Mode = ActualGame.GameMode;

static class TestStage
{
	/// <summary>A component on an inactive object: the engine sends it no message, only the test drives it.</summary>
	public static T Idle<T>(string name) where T : Component, new()
	{
		GameObject go = new GameObject(name);
		// Must come before AddComponent, so the component is never added to an active object.
		go.active = false;
		return go.AddComponent<T>();
	}
}

public class ActualGameIdTests
{
	[Fact]
	public void NetworkedPhasesRoundTripAndTheRestIsInitial()
	{
		// Only these five phases are given IDs that must survive a round trip.
		foreach (Phase p in new[] { Phase.Waiting, Phase.Warmup, Phase.Playing, Phase.LastPlayerAction, Phase.ScoreBoard })
			Assert.Equal(p, ActualGame.ConvertIDtoPhase(ActualGame.ConvertPhaseToID(p)));
		Assert.Equal(0, ActualGame.ConvertPhaseToID(Phase.Initial));
		Assert.Equal(Phase.Initial, ActualGame.ConvertIDtoPhase(0));
		// An ID past the known ones, here 6, decodes to Initial, the same phase that ID 0 stands
		// for.
		Assert.Equal(Phase.Initial, ActualGame.ConvertIDtoPhase(6));
	}

	[Fact]
	public void ModesRoundTripAndUnknownIdsAreDeathmatch()
	{
		foreach (Mode m in new[] { Mode.DeathMatch, Mode.CarrotHunt, Mode.Survival })
			Assert.Equal(m, ActualGame.ConvertIDtoMode(ActualGame.ConvertModeToID(m)));
		Assert.Equal(Mode.DeathMatch, ActualGame.ConvertIDtoMode(0));
		// 0 and 4 are both treated as unknown and come back as DeathMatch.
		Assert.Equal(Mode.DeathMatch, ActualGame.ConvertIDtoMode(4));
	}

	[Fact]
	public void MapsRoundTripAndUnknownOnesAreSpring()
	{
		Engine.Reset();
		ActualGame game = TestStage.Idle<ActualGame>("Game");
		// The prefabs are listed in the order spring, summer, fall, winter, so maps[id - 1] is the
		// prefab for that ID; for example, ID 3 is the fall prefab.
		CellWorld[] maps = {
			game.springWorldPrefab = TestStage.Idle<CellWorld>("Spring"),
			game.summerWorldPrefab = TestStage.Idle<CellWorld>("Summer"),
			game.fallWorldPrefab = TestStage.Idle<CellWorld>("Fall"),
			game.winterWorldPrefab = TestStage.Idle<CellWorld>("Winter"),
		};
		for (int id = 1; id <= 4; id++)
		{
			Assert.Same(maps[id - 1], game.ConvertIDtoMap(id));
			Assert.Equal(id, game.ConvertMapToID(maps[id - 1]));
		}
		// A world that is none of the four prefabs encodes to -1, and decoding -1 or 5 gives the
		// spring prefab.
		Assert.Equal(-1, game.ConvertMapToID(TestStage.Idle<CellWorld>("Other")));
		Assert.Same(game.springWorldPrefab, game.ConvertIDtoMap(-1));
		Assert.Same(game.springWorldPrefab, game.ConvertIDtoMap(5));
	}
}

/// <summary>Phase timing of a carrot hunt server with one local player, driven frame by frame by ActualGame.Update.</summary>
public class GameRulesTimingTests
{
	readonly ActualGame game;

	public GameRulesTimingTests()
	{
		Engine.Reset();
		Connection.connection = TestStage.Idle<Connection>("Connection");
		// Unlike the other parts, the game object is left active, so Engine.Frame calls its
		// Update.
		game = new GameObject("Game").AddComponent<ActualGame>();
		game.isServer = true;
		// Offline, with no AI and one player in the list: the pause tests below rely on the local
		// player being alone.
		game.onlineGame = false;
		game.playerAICount = 0;
		game.playerList.Add(TestStage.Idle<Player>("Local player"));
		game.pauseMenu = TestStage.Idle<PauseMenu>("PauseMenu");
		game.scoreBoard = TestStage.Idle<ScoreBoard>("ScoreBoard");
		game.world = TestStage.Idle<CellWorld>("World");
		game.rules = new CarrotHunt(game);
		// Only InitializeServer sets this, and it needs a whole level.
		typeof(ActualGame).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, true);
	}

	/// <summary>Runs frames until the phase changes or the time runs out; returns the seconds run.</summary>
	float Run(float seconds)
	{
		float start = Time.time;
		// The phase is captured once, so the loop stops on the first frame at which it differs.
		Phase phase = game.phase;
		while (game.phase == phase && Time.time - start < seconds)
			Engine.Frame();
		// The span is measured in whole frames, so it can overshoot the phase length by up to one
		// frame; the callers allow 0.1 s for this.
		return Time.time - start;
	}

	[Theory]
	[InlineData(Phase.Warmup, Phase.Playing)]
	[InlineData(Phase.LastPlayerAction, Phase.ScoreBoard)]
	public void TimedPhaseEndsWhenItsDurationHasPassed(Phase phase, Phase next)
	{
		// The duration is taken from the rules, so the test follows whatever CarrotHunt returns.
		float duration = phase == Phase.Warmup ? game.rules.getWarmupDuration() : game.rules.getLastActionDuration();
		// false leaves the phase unlocked; LockedPhaseNeverTimesOut passes true.
		game.StartPhase(phase, duration, false);

		// The phase must end no earlier than its duration and within 0.1 s after it.
		Assert.InRange(Run(10f), duration, duration + 0.1f);
		Assert.Equal(next, game.phase);
	}

	[Theory]
	[InlineData(Phase.Warmup)]
	[InlineData(Phase.LastPlayerAction)]
	public void LockedPhaseNeverTimesOut(Phase phase)
	{
		// Locked with a zero duration, the phase must still hold for a full second, even though
		// its timer has already run out.
		game.StartPhase(phase, 0f, true);

		Run(1f);
		Assert.Equal(phase, game.phase);
	}

	[Fact]
	public void PausedWarmupResumesWithAllItsTimeLeft()
	{
		game.StartPhase(Phase.Warmup, game.rules.getWarmupDuration(), false);
		game.isInPause = true;
		// Five paused seconds must leave the warmup in place.
		Run(5f);
		Assert.Equal(Phase.Warmup, game.phase);

		game.isInPause = false;
		// The 3 to 3.1 s range assumes a 3 s warmup: the whole warmup is still left, so the pause
		// cost it no time.
		Assert.InRange(Run(10f), 3f, 3.1f);
		Assert.Equal(Phase.Playing, game.phase);
	}

	[Fact]
	public void PauseMenuDoesNotHoldWarmupWhileARemotePlayerIsIn()
	{
		// With a second player in the list, the pause flag alone must not hold the warmup, which
		// runs its normal 3 s.
		game.playerList.Add(TestStage.Idle<Player>("Remote player"));
		game.StartPhase(Phase.Warmup, game.rules.getWarmupDuration(), false);
		game.isInPause = true;

		Assert.InRange(Run(10f), 3f, 3.1f);
		Assert.Equal(Phase.Playing, game.phase);
	}

	[Fact]
	public void PauseHoldsWarmupButNotLastActionInTheRules()
	{
		game.enabled = false; // the rules alone: Update would shift the phase start while paused
		game.isInPause = true;
		// Zero duration: after one frame, only the pause keeps the warmup from being over.
		game.StartPhase(Phase.Warmup, 0f, false);
		Engine.Frame();
		Assert.False(game.rules.IsWarmupOver());

		// Last action ignores the pause, so a zero-length one is over after a single frame.
		game.StartPhase(Phase.LastPlayerAction, 0f, false);
		Engine.Frame();
		Assert.True(game.rules.IsLastActionOver());
	}
}
