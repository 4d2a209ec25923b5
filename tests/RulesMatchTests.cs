// The rules that the matches rest on (carrotHunt.cs, deathmatch.cs, Survival.cs): when a match is over, who wins a
// tie, where the limits come from, and what a survival round gives or takes. The game is a bare server on inactive
// objects: only the test drives it.
using UnityEngine;
using Xunit;
using Phase = ActualGame.GamePhase;

public class RulesMatchTests
{
	/// <summary>
	/// Fresh engine and prefs, then an offline server game on inactive objects with an empty world
	/// and the given number of players, so nothing runs unless the test calls it.
	/// </summary>
	static ActualGame Server(int players)
	{
		Engine.Reset();
		HostHarness.FreshDevice();
		ActualGame game = TestStage.Idle<ActualGame>("Game");
		game.isServer = true;
		game.onlineGame = false;
		game.world = TestStage.Idle<CellWorld>("World");
		for (int i = 0; i < players; i++) game.playerList.Add(TestStage.Idle<Player>("Player" + i));
		return game;
	}

	[Fact]
	public void HuntEndsOnTimeOrWithEveryCarrotInOneBagAndATieGoesToTheEarlierCapture()
	{
		ActualGame game = Server(2);
		// Two spawners, so the hunt has two carrots in total.
		game.world.carrotSpawnerList.Add(new CellWorld.CarrotSpawner(1, 1, 0));
		game.world.carrotSpawnerList.Add(new CellWorld.CarrotSpawner(2, 1, 1));
		Player a = game.playerList[0], b = game.playerList[1];
		CarrotHunt rules = new CarrotHunt(game);
		// With 60 on the clock, only the carrots can end the hunt.
		rules.SetTimeParameters(3, 60f);
		a.carrotIdList.Add(0);
		a.lastTimeCarrotTaken = 5f;
		b.carrotIdList.Add(1);
		b.lastTimeCarrotTaken = 4f;
		Assert.False(rules.IsPlayOver());
		// One carrot each: b took theirs at 4, before a at 5, so b leads the tie.
		Assert.Same(b, rules.GetWinner());

		b.carrotIdList.Clear();
		a.carrotIdList.Add(1);
		// Both carrots in a's bag end the hunt before time runs out.
		Assert.True(rules.IsPlayOver());
		Assert.Same(a, rules.GetWinner());

		a.carrotIdList.RemoveAt(1);
		rules.SetTimeParameters(3, 0f);
		// With the clock at 0 the hunt is over; a 2-second pause makes it not over again.
		Assert.True(rules.IsPlayOver());
		rules.PauseGame(2f);
		Assert.False(rules.IsPlayOver());
	}

	[Fact]
	public void DeathmatchEndsAtItsKillOrTimeLimitAndATieGoesToTheEarlierKill()
	{
		ActualGame game = Server(2);
		Player a = game.playerList[0], b = game.playerList[1];
		Deathmatch rules = new Deathmatch(game);
		rules.LoadGame();
		// Preset limits on fresh prefs: 10 kills and 3 minutes.
		Assert.Equal(10, rules.killLimit);
		Assert.Equal(3, rules.GetTimeLimitInMinutes());
		PlayerPrefs.SetString("GAME_MODE", "GAME_MODE_CUSTOM");
		PlayerPrefs.SetInt("CUSTOM_DM_KILL_COUNT", 5);
		PlayerPrefs.SetInt("CUSTOM_DM_TIME_LIMIT", 1);
		// LoadGame reads the prefs again; a custom game takes its limits from them.
		rules.LoadGame();
		Assert.Equal(5, rules.killLimit);
		Assert.Equal(1, rules.GetTimeLimitInMinutes());

		rules.SetTimeParameters(1, 30f);
		a.deathmatchPoints = b.deathmatchPoints = 4;
		a.lastTimeKill = 9f;
		b.lastTimeKill = 7f;
		Assert.False(rules.IsPlayOver());
		// Four kills each: b's last kill at 7 beats a's at 9.
		Assert.Same(b, rules.GetWinner());
		a.deathmatchPoints = 5;
		Assert.True(rules.IsPlayOver());
		Assert.Same(a, rules.GetWinner());

		a.deathmatchPoints = 4;
		// Back below the kill limit, the clock running out alone ends the match.
		rules.SetTimeParameters(1, 0f);
		Assert.True(rules.IsPlayOver());
	}

	[Fact]
	public void SurvivalRoundIsWonWithEveryEnemyDownAndAPerfectOneAddsALifeUpToFive()
	{
		ActualGame game = Server(1);
		Player me = game.playerMain = game.playerList[0];
		Survival rules = new Survival(game);
		game.rules = rules;
		Player enemy = TestStage.Idle<Player>("Enemy");
		rules.playerSurvivalList.Add(enemy);
		enemy.rabbit = TestStage.Idle<Rabbit>("Theirs");
		// An enemy with a rabbit keeps the round going. With none left, the round is won only
		// while the main player still has a rabbit.
		Assert.False(rules.IsSurvivalRoundWon());
		enemy.rabbit = null;
		Assert.False(rules.IsSurvivalRoundWon());
		me.rabbit = TestStage.Idle<Rabbit>("Mine");
		Assert.True(rules.IsSurvivalRoundWon());

		PlayerPrefs.SetString("MAP", "MAP_WINTER");
		rules.currentSurvivalLives = 4;
		// A perfect round: round 1, lives 4 to 5, and the bonus is flagged.
		rules.OnPlayOver();
		Assert.Equal(Phase.LastPlayerAction, game.phase);
		Assert.Equal(1, rules.currentSurvivalRound);
		Assert.Equal(5, rules.currentSurvivalLives);
		Assert.True(rules.survivalAddLife);
		// At 5 lives no bonus is given. Two won rounds make the winter record 2.
		rules.OnPlayOver();
		Assert.Equal(5, rules.currentSurvivalLives);
		Assert.False(rules.survivalAddLife);
		Assert.Equal(2, Achievements.RetrieveInteger("ACH_SURVIVAL_RECORDMAP_WINTER"));
		rules.perfectRound = false;
		rules.currentSurvivalLives = 3;
		// An imperfect round is won without a life being added.
		rules.OnPlayOver();
		Assert.Equal(3, rules.currentSurvivalLives);
		rules.OnLastActionOver();
		Assert.Equal(Phase.Warmup, game.phase);

		enemy.rabbit = TestStage.Idle<Rabbit>("Theirs");
		rules.totalPlayTime = 65.4f;
		// With an enemy alive the round is lost: the enemy wins, the round count stays at 3 and
		// play moves to the scoreboard. 65.4 s is shown as 1 minute and 05 seconds, "1'05".
		rules.OnPlayOver();
		Assert.True(enemy.winner);
		Assert.Equal(3, rules.currentSurvivalRound);
		rules.OnLastActionOver();
		Assert.Equal(Phase.ScoreBoard, game.phase);
		Assert.Equal("1'05", rules.lastTotalPlayTime);
	}
}
