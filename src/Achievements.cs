/*
 * Turns game events (kills, carrot captures, survival rounds, wins and play time) into achievement
 * unlocks and counters, announced through two HUD slots. Game code calls the static event methods,
 * and each returns true when the count of unlocked achievements grew during that call. Unlock
 * checks and stores flags in PlayerPrefs, records first unlocks in unlockedAchievements and passes
 * the achievement to DisplayAchievement. DisplayAchievement fills a free slot or queues the
 * achievement, and Update clears expired slots and drains the queue. One instance, kept across
 * scene loads, supplies the HUD references, and NewGame clears the per-match state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The game-facing state is static, so callers need no reference to the component; the single
/// surviving instance exists to own the HUD text, particle and audio references that
/// DisplayAchievement and Update touch.
/// </summary>
public class Achievements : MonoBehaviour
{
	public const bool ALLGAMES = true;
	public const bool THISGAME = false;
	
	// Achievements
	public const string ACH_2AIRKILLS = "ACH_2AIRKILLS";
	/// <summary>
	/// These identifiers are used directly as PlayerPrefs keys: Unlock stores the unlock flag under
	/// the bare id, and the counter helpers append _INT or _FLT, so one id can own a flag and two
	/// counters without collisions.
	/// </summary>
	public const string ACH_3AIRKILLS = "ACH_3AIRKILLS";
	public const string ACH_4AIRKILLS = "ACH_4AIRKILLS";
	public const string ACH_5AIRKILLS = "ACH_5AIRKILLS";
	
	public const string ACH_PERFECT_CARROTS = "ACH_PERFECT_CARROTS";
	public const string ACH_HOLY_SHIT = "ACH_HOLY_SHIT";
	public const string ACH_DEFENSE = "ACH_DEFENSE";
	public const string ACH_TELEPORTKILL = "ACH_TELEPORTKILL";
	public const string ACH_JUMPPADKILL = "ACH_JUMPPADKILL";
	
	public const string ACH_WINNOKILLS = "ACH_WINNOKILLS";
	public const string ACH_DOMINATEKILLS = "ACH_DOMINATEKILLS";
	public const string ACH_FASTSTARTKILLS = "ACH_FASTSTARTKILLS";
	
	public const string ACH_4FASTKILLS = "ACH_4FASTKILLS";
	public const string ACH_7FASTKILLS = "ACH_7FASTKILLS";
	public const string ACH_10FASTKILLS = "ACH_10FASTKILLS";
	
	public const string ACH_SURVIVAL_RECORD = "ACH_SURVIVAL_RECORD";
	public const string ACH_SURVIVAL_10 = "ACH_SURVIVAL_10";
	public const string ACH_SURVIVAL_50 = "ACH_SURVIVAL_50";
	public const string ACH_SURVIVAL_100 = "ACH_SURVIVAL_100";
	public const string ACH_PERFECT_SURVIVAL_5 = "ACH_PERFECT_SURVIVAL_5";
	public const string ACH_PERFECT_SURVIVAL_10 = "ACH_PERFECT_SURVIVAL_10";
	public const string ACH_PERFECT_SURVIVAL_20 = "ACH_PERFECT_SURVIVAL_20";
	
	/// <summary>
	/// LONG_SHOT has no ACH_ prefix but is handled like the other achievements in every switch and
	/// in ResetAllAchievements.
	/// </summary>
	public const string LONG_SHOT = "LONG_SHOT";
	/// <summary>
	/// Each kill tier keeps its own counter key, and KillAchievements increments all four on every
	/// local kill, so after ResetAllAchievements the four counters rise in step.
	/// </summary>
	public const string ACH_20KILLS = "ACH_20KILLS";
	public const string ACH_100KILLS = "ACH_100KILLS";
	public const string ACH_1000KILLS = "ACH_1000KILLS";
	public const string ACH_10000KILLS = "ACH_10000KILLS";
	public const string ACH_20WATERKILLS = "ACH_20WATERKILLS";
	public const string ACH_100WATERKILLS = "ACH_100WATERKILLS";
	public const string ACH_1000WATERKILLS = "ACH_1000WATERKILLS";
	public const string ACH_100MENUKILLS = "ACH_100MENUKILLS";
	
	/// <summary>
	/// Both time achievements are fed seconds through IncrementFloat, so their counters live under
	/// the _FLT suffix.
	/// </summary>
	public const string ACH_60MINUTES = "ACH_60MINUTES";
	public const string ACH_24H = "ACH_24H";


	// Leaderboards
	public const string LDB_KILLS = "LDB_KILLS";
	/// <summary>
	/// Leaderboard keys go through the same integer helpers, so their counters are stored as, for
	/// example, LDB_KILLS_INT; several are also pushed to OpenFeintIF.SetHighScore.
	/// </summary>
	public const string LDB_SURVIVAL_RECORD = "LDB_SURVIVAL_RECORD";
	public const string LDB_CH_WON = "LDB_CH_WON";
	public const string LDB_DM_WON = "LDB_DM_WON";
	public const string LDB_CARROTS = "LDB_CARROTS";
	
	/// <summary>
	/// Two display slots, each with a text and a particle emitter; DisplayAchievement picks
	/// whichever slot is free.
	/// </summary>
	public SpriteText hudDisplayer1;
	public SpriteText hudDisplayer2;
	public ParticleEmitter hudFX1;
	public ParticleEmitter hudFX2;
	public AudioSource achievementSound;
		
	/// <summary>
	/// DisplayAchievement sets a flag, and Update checks it and then clears it. Emission therefore
	/// survives the first Update after a display and is switched off on the one after that, so the
	/// emitter runs for about one frame.
	/// </summary>
	static bool hudFX1on = false;
	static bool hudFX2on = false;
	
	// defined Achievement values
	public const int ACH_UNLOCKED = 1;
	private const string ACH_KEY_INT = "_INT";
	private const string ACH_KEY_FLT = "_FLT";
	/// <summary>
	/// Set by the first Awake; DisplayAchievement dereferences it, so achievements can only be
	/// displayed after an instance has woken.
	/// </summary>
	private static Achievements achievementsInstance;
	
	/// <summary>
	/// Non-permanent counters, keyed with the suffix already appended; NewGame replaces both
	/// dictionaries, and RetrieveInteger and RetrieveFloat look here before PlayerPrefs.
	/// </summary>
	public static Dictionary<string, int> integerStore = new Dictionary<string, int>();
	public static Dictionary<string, float> floatStore = new Dictionary<string, float>();
	
	
	/// <summary>
	/// Ids unlocked for the first time since the last NewGame. Event methods compare its Count
	/// before and after their checks, so repeat unlocks, which are not added, never make them
	/// return true.
	/// </summary>
	public static List<string> unlockedAchievements = new List<string>();
	
	/// <summary>
	/// Time.time of each kill per killer and each death per victim, appended in order so each list
	/// is nondecreasing; killTimes feeds the fast-kill windows, and both lists tell WinAchievements
	/// whether the winner ever killed or died.
	/// </summary>
	public static Dictionary<Player, List<float> > killTimes = new Dictionary<Player, List<float> >();
	public static Dictionary<Player, List<float> > dieTimes = new Dictionary<Player, List<float> >();
	/// <summary>
	/// Players that a killer has outscored at some kill; only whether a key is present is ever
	/// read.
	/// </summary>
	public static Dictionary<Player, bool> dominated = new Dictionary<Player, bool>();
		
	/// <summary>
	/// Set by SurvivalDie and read by SurvivalRoundAchievement to block the perfect-survival tiers;
	/// NewGame leaves it as it is.
	/// </summary>
	public static bool survivalDied = false;
	
	/// <summary>
	/// Time.time at which each slot's text is cleared; a slot counts as free once its time has
	/// passed.
	/// </summary>
	protected static float hideAchievementTime1 = 0f;
	protected static float hideAchievementTime2 = 0f;
	/// <summary>
	/// Achievement ids waiting for a free slot, dequeued by Update.
	/// </summary>
	protected static Queue<string> achievementsToDisplay = new Queue<string>();
	
	/// <summary>
	/// Holds the first capturer of the match and is set to null as soon as anyone else captures;
	/// because carrotsCaptured is then true, it never gets a player back before NewGame.
	/// </summary>
	protected static Player onlyCarrotCapturer = null;
	protected static bool carrotsCaptured = false;
	
	/// <summary>
	/// Player with the highest kill count seen at any kill event, and that count.
	/// </summary>
	protected static Player bestKiller = null;
	protected static int bestKillerKills = 0;
	
	/// <summary>
	/// Play time buffered by TimeAchievements until it reaches 5 seconds, so the PlayerPrefs
	/// counters are written once per batch rather than on every call.
	/// </summary>
	protected static float accumulatedTime = 0f;
	
	/// <summary>
	/// The first instance registers itself and survives scene loads; any later instance destroys
	/// its own GameObject, so static code keeps pointing at the first one's HUD references.
	/// </summary>
	void Awake() {
		if (achievementsInstance != null) {
			Destroy (gameObject);
		} else {
			achievementsInstance = this;
			DontDestroyOnLoad(gameObject);
		}
	}
	
	/// <summary>
	/// Title shown in a HUD slot; an unknown id logs an error and returns string.Empty.
	/// </summary>
	public static string GetAchievementName(string achievement)
	{
		switch (achievement) {
			case ACH_2AIRKILLS:
				return "Double !";
			case ACH_3AIRKILLS:
				return "Triple !";
			case ACH_4AIRKILLS:
				return "Flying bunny !";
			case ACH_5AIRKILLS:
				return "Death from above !";
			case ACH_20KILLS:
				return "Famous !";
			case ACH_100KILLS:
				return "Hero !";
			case ACH_1000KILLS:
				return "Legendary !";
			case ACH_10000KILLS:
				return "Mythical !";
			case ACH_PERFECT_CARROTS:
				return "Greedy bunny";
			case ACH_HOLY_SHIT:
				return "You won't eat this one !";
			case ACH_DEFENSE:
				return "Last resort";
			case ACH_20WATERKILLS:
				return "Wet fur !";
			case ACH_100WATERKILLS:
				return "You're growing scales !";
			case ACH_1000WATERKILLS:
				return "Jaws !";
			case ACH_TELEPORTKILL:
				return "Teleport attack";
			case ACH_JUMPPADKILL:
				return "Jumper attack";
			case ACH_100MENUKILLS:
				return "Get off my lawn !";
			case ACH_WINNOKILLS:
				return "Peaceful carrot eater";
			case ACH_DOMINATEKILLS:
				return "Master bunny";
			case ACH_FASTSTARTKILLS:
				return "Blitzkrieg !";
			case ACH_4FASTKILLS:
				return "Rampage !";
			case ACH_7FASTKILLS:
				return "Fast fury !";
			case ACH_10FASTKILLS:
				return "Furious anger !";
			case ACH_60MINUTES:
				return "Training is over !";
			case ACH_24H:
				return "Addicted !";
			case ACH_SURVIVAL_RECORD:
				return "New record !";
			case ACH_SURVIVAL_10:
				return "It's only the beginning !";
			case ACH_SURVIVAL_50:
				return "Halfway through !";
			case ACH_SURVIVAL_100:
				return "True survivor !";
			case ACH_PERFECT_SURVIVAL_5:
				return "Untouchable !";
			case ACH_PERFECT_SURVIVAL_10:
				return "Unconquerable !";
			case ACH_PERFECT_SURVIVAL_20:
				return "Invincible survivor !";
			case LONG_SHOT:
				return "Long shot";
			default:
				Debug.LogError("Unknown achievement : " + achievement);
				return string.Empty;
		}
	}
	
	/// <summary>
	/// Short text used for the HUD message that Unlock sends on a first unlock; an unknown id logs
	/// an error and returns string.Empty.
	/// </summary>
	public static string GetAchievementMessage(string achievement)
	{
		switch (achievement) {
			case ACH_2AIRKILLS:
				return "double hit";
			case ACH_3AIRKILLS:
				return "triple hit";
			case ACH_4AIRKILLS:
				return "4 hits combo";
			case ACH_5AIRKILLS:
				return "5 hits combo";
			case ACH_20KILLS:
				return "you hit 20 bunnies";
			case ACH_100KILLS:
				return "you hit 100 bunnies";
			case ACH_1000KILLS:
				return "you hit 1000 bunnies";
			case ACH_10000KILLS:
				return "you hit 10,000 bunnies";
			case ACH_PERFECT_CARROTS:
				return "only you took carrots";
			case ACH_HOLY_SHIT:
				return "took last carrot just in time";
			case ACH_DEFENSE:
				return "leader hit just in time";
			case ACH_20WATERKILLS:
				return "20 hits in water";
			case ACH_100WATERKILLS:
				return "100 hits in water";
			case ACH_1000WATERKILLS:
				return "1000 hits in water";
			case ACH_TELEPORTKILL:
				return "hit out of a teleport";
			case ACH_JUMPPADKILL:
				return "hit on a jumppad";
			case ACH_100MENUKILLS:
				return "you hit 100 menu bunnies";
			case ACH_WINNOKILLS:
				return "you won without hit";
			case ACH_DOMINATEKILLS:
				return "you've leaded from start";
			case ACH_FASTSTARTKILLS:
				return "3 hits in first seconds";
			case ACH_4FASTKILLS:
				return "4 hits in 5 seconds";
			case ACH_7FASTKILLS:
				return "7 hits in 8 seconds";
			case ACH_10FASTKILLS:
				return "10 hits in 12 seconds";
			case ACH_60MINUTES:
				return "you've played for one hour";
			case ACH_24H:
				return "you've played for 24 hours";
			case ACH_SURVIVAL_RECORD:
				return "new survival record";
			case ACH_SURVIVAL_10:
				return "you finished level 10";
			case ACH_SURVIVAL_50:
				return "you finished level 50";
			case ACH_SURVIVAL_100:
				return "you finished the survival";
			case ACH_PERFECT_SURVIVAL_5:
				return "levels 1-5 without dying";
			case ACH_PERFECT_SURVIVAL_10:
				return "levels 1-10 without dying";
			case ACH_PERFECT_SURVIVAL_20:
				return "levels 1-20 without dying";
			case LONG_SHOT:
				return "hit from a long distance";
			default:
				Debug.LogError("Unknown achievement : " + achievement);
				return string.Empty;
		}
	}
	
	/// <summary>
	/// Maps each achievement to the integer id passed to OpenFeintIF.UnlockAchievement;
	/// ACH_SURVIVAL_RECORD returns -1, the same as the unknown-id default.
	/// </summary>
	public static int GetAchievementOpenFeintId(string achievement)
	{
		switch (achievement) {
			case ACH_2AIRKILLS:
				return 822462;
			case ACH_3AIRKILLS:
				return 822472;
			case ACH_4AIRKILLS:
				return 822482;
			case ACH_5AIRKILLS:
				return 822492;
			case ACH_20KILLS:
				return 822522;
			case ACH_100KILLS:
				return 822532;
			case ACH_1000KILLS:
				return 822542;
			case ACH_10000KILLS:
				return 966372;
			case ACH_PERFECT_CARROTS:
				return 822552;
			case ACH_HOLY_SHIT:
				return 822562;
			case ACH_DEFENSE:
				return 822572;
			case ACH_20WATERKILLS:
				return 822582;
			case ACH_100WATERKILLS:
				return 822592;
			case ACH_1000WATERKILLS:
				return 822602;
			case ACH_TELEPORTKILL:
				return 822612;
			case ACH_JUMPPADKILL:
				return 822622;
			case ACH_100MENUKILLS:
				return 822642;
			case ACH_WINNOKILLS:
				return 822662;
			case ACH_DOMINATEKILLS:
				return 822672;
			case ACH_FASTSTARTKILLS:
				return 822692;
			case ACH_4FASTKILLS:
				return 822702;
			case ACH_7FASTKILLS:
				return 822682;
			case ACH_10FASTKILLS:
				return 822712;
			case ACH_60MINUTES:
				return 822722;
			case ACH_24H:
				return 822732;
			case ACH_SURVIVAL_RECORD:
				return -1;
			case ACH_SURVIVAL_10:
				return 964142;
			case ACH_SURVIVAL_50:
				return 964162;
			case ACH_SURVIVAL_100:
				return 964182;
			case ACH_PERFECT_SURVIVAL_5:
				return 964202;
			case ACH_PERFECT_SURVIVAL_10:
				return 964212;
			case ACH_PERFECT_SURVIVAL_20:
				return 964232;
			case LONG_SHOT:
				return 1002902;
			default:
				Debug.LogError("Unknown achievement : " + achievement);
				return -1;
		}
	}
	
	
	// methods to handle achievements in the game
	public static void SurvivalDie()
	{
		survivalDied = true;
	}
	
	
	/// <summary>
	/// roundLevel selects fixed tiers: at 10 with no recorded death, it unlocks ACH_SURVIVAL_10
	/// once and ACH_PERFECT_SURVIVAL_10 with repeat display. The per-map record key appends the
	/// string stored under PlayerPrefs "MAP". Example: stored records are 12 for spring and 30 for
	/// winter, and the leaderboard holds 30. Reaching 15 on spring raises that record to 15, the
	/// best is still 30, and MaxInteger returns false, so no high score is sent.
	/// </summary>
	public static bool SurvivalRoundAchievement(int roundLevel)
	{
		int unlockedBefore = unlockedAchievements.Count;
		if (roundLevel == 5) {
			if (!survivalDied) Unlock(ACH_PERFECT_SURVIVAL_5, true);
		} else if (roundLevel == 10) {
			Unlock(ACH_SURVIVAL_10, false);
			if (!survivalDied) Unlock(ACH_PERFECT_SURVIVAL_10, true);
		} else if (roundLevel == 20) {
			if (!survivalDied) Unlock(ACH_PERFECT_SURVIVAL_20, true);
		} else if (roundLevel == 50) {
			Unlock(ACH_SURVIVAL_50, false);
		} else if (roundLevel == 100) {
			Unlock(ACH_SURVIVAL_100, false);
		}
		if (MaxInteger(ACH_SURVIVAL_RECORD + PlayerPrefs.GetString("MAP"), true, roundLevel)) {
			int record = RetrieveInteger(ACH_SURVIVAL_RECORD + "MAP_SPRING");
			record = Mathf.Max(record, RetrieveInteger(ACH_SURVIVAL_RECORD + "MAP_SUMMER"));
			record = Mathf.Max(record, RetrieveInteger(ACH_SURVIVAL_RECORD + "MAP_FALL"));
			record = Mathf.Max(record, RetrieveInteger(ACH_SURVIVAL_RECORD + "MAP_WINTER"));
			if (MaxInteger(LDB_SURVIVAL_RECORD, true, record)) {
				OpenFeintIF.SetHighScore(LDB_SURVIVAL_RECORD, record);
			}
		}
		// True only when a first-time unlock happened; repeat unlocks display but do not add to
		// the list.
		return unlockedAchievements.Count > unlockedBefore;
	}
	
	public static bool MenuKillAchievement()
	{
		// The permanent counter is compared with ==, so the unlock fires only on the kill that
		// makes the count exactly 100.
		if (IncrementInteger(ACH_100MENUKILLS, true) == 100) {
			Unlock(ACH_100MENUKILLS, false);
			return true;
		}
		return false;
	}
		
	/// <summary>
	/// The bookkeeping (kill and death times, best killer and dominated players) runs for every
	/// kill, while achievement checks only run when the killer is local.
	/// </summary>
	public static bool KillAchievements(ActualGame game, Player killer, Player killed)
	{
		int unlockedBefore = unlockedAchievements.Count;
		
		if (killer.local) {
			// Only the local player's kills feed the kill leaderboard counter, and this method
			// does not send it anywhere.
			Achievements.IncrementInteger(Achievements.LDB_KILLS, true);
		}
		
		// The strict comparison keeps the first player who reached a given count.
		if (killer.kills > bestKillerKills) {
			bestKiller = killer;
			bestKillerKills = killer.kills;
		}
		
		// keep track of each player's kills
		if (!killTimes.ContainsKey(killer)) {
			killTimes[killer] = new List<float>();
		}
    	killTimes[killer].Add(Time.time);
		
		// keep track of each player's deaths
		if (!dieTimes.ContainsKey(killed)) {
			dieTimes[killed] = new List<float>();
		}
    	dieTimes[killed].Add(Time.time);
		
    	// keep track of player's "dominated" status
    	foreach (Player p in game.playerList) {
        	// Every other player whose deathmatchPoints are below the killer's at this moment is
        	// marked. Example: the killer has 5 points, so a player with 4 is marked and a player
        	// with 5 is not.
        	if (p != killer && killer.deathmatchPoints > p.deathmatchPoints) {
            	dominated[p] = true;
        	}
    	}
		
		if (killer.local) {
			
			// Multiple airKills
	    	if (killer.airKills == 2) {
	        	// airKills is matched exactly, so each value reaches a single tier, and
	        	// repeat=true shows that tier again every time it is reached.
	        	Achievements.Unlock(Achievements.ACH_2AIRKILLS, true);
	    	} else if (killer.airKills == 3) {
	        	Achievements.Unlock(Achievements.ACH_3AIRKILLS, true);
	    	} else if (killer.airKills == 4) {
	        	Achievements.Unlock(Achievements.ACH_4AIRKILLS, true);
	    	} else if (killer.airKills == 5) {
	        	Achievements.Unlock(Achievements.ACH_5AIRKILLS, true);
	    	}
			
			// Total kills
	    	if (Achievements.IncrementInteger(Achievements.ACH_20KILLS, true) == 20) {
	        	// Each counter is incremented on every local kill, and == makes each tier fire on
	        	// the kill that makes the count exactly 20, 100, 1000 or 10000.
	        	Achievements.Unlock(Achievements.ACH_20KILLS, true);
	    	}
	    	if (Achievements.IncrementInteger(Achievements.ACH_100KILLS, true) == 100) {
	        	Achievements.Unlock(Achievements.ACH_100KILLS, true);
	    	}
	    	if (Achievements.IncrementInteger(Achievements.ACH_1000KILLS, true) == 1000) {
	        	Achievements.Unlock(Achievements.ACH_1000KILLS, true);
	    	}
	    	if (Achievements.IncrementInteger(Achievements.ACH_10000KILLS, true) == 10000) {
	        	Achievements.Unlock(Achievements.ACH_10000KILLS, true);
	    	}
	
			// Water kills
	    	if (killed.rabbit.inWater) {
	        	// These counters only advance when the victim's rabbit is in water, separately
	        	// from the total kill counters above.
	        	if (Achievements.IncrementInteger(Achievements.ACH_20WATERKILLS, true) == 20) {
	            	Achievements.Unlock(Achievements.ACH_20WATERKILLS, true);
	        	}
				if (Achievements.IncrementInteger(Achievements.ACH_100WATERKILLS, true) == 100) {
	            	Achievements.Unlock(Achievements.ACH_100WATERKILLS, true);
	        	}
	        	if (Achievements.IncrementInteger(Achievements.ACH_1000WATERKILLS, true) == 1000) {
	            	Achievements.Unlock(Achievements.ACH_1000WATERKILLS, true);
	        	}
	    	}
			
			// Special kills (teleport & jumppad)
	    	if (killer.rabbit.teleportJumping) {
	        	// Unlocked when the killer is mid teleport jump at the moment of the kill.
	        	Achievements.Unlock(Achievements.ACH_TELEPORTKILL, true);
	    	}
    		// The victim must have started a jump pad launch less than 0.25 seconds ago. Example:
    		// a launch at 10.0 and a kill at 10.2 gives 0.2, so the achievement unlocks.
    		if (Time.time - killed.rabbit.jumpPadStartTime < 0.25f) {
	        	Achievements.Unlock(Achievements.ACH_JUMPPADKILL, true);
    		}
			
			// Early kills
    		if (game.phase == ActualGame.GamePhase.Playing && Time.time - game.phaseStartTime < 3f && killer.kills == 3) {
	        	// kills == 3 means only the killer's third kill can qualify, and it must land less
	        	// than 3 seconds into the Playing phase.
	        	Achievements.Unlock(Achievements.ACH_FASTSTARTKILLS, true);
    		}
			
   			// The current window runs from this kill back to the fourth latest kill and must span
   			// at most 5 seconds. Up to three earlier windows, each shifted back by one kill, are
   			// then checked, and only while enough history exists. If any of them spanned under 5
   			// seconds, the streak had already been running and nothing unlocks. Example: kills at
   			// 1, 2, 3 and 4 give a span of 3, so it unlocks. A kill at 4.5 then gives a span of
   			// 2.5, but the window 1 to 4 spans 3, so it does not unlock again.
   			if (killTimes[killer].Count >= 4 &&
		        killTimes[killer][killTimes[killer].Count - 1] - killTimes[killer][killTimes[killer].Count - 4] <= 5f) {
		        bool earlierStreak = false;
		        for (int i = 1; i < 4; i++) {
		            if (killTimes[killer].Count < i + 4) break;
		            if (killTimes[killer][killTimes[killer].Count - 1 - i] - killTimes[killer][killTimes[killer].Count - 4 - i] < 5f) {
		                earlierStreak = true;
		                break;
		            }
		        }
		        if (!earlierStreak) {
		            Achievements.Unlock(Achievements.ACH_4FASTKILLS, true);
		        }
		    }
		    // The same streak test with 7 kills in at most 8 seconds, checking up to six earlier
		    // shifted windows.
		    if (killTimes[killer].Count >= 7 &&
		        killTimes[killer][killTimes[killer].Count - 1] - killTimes[killer][killTimes[killer].Count - 7] <= 8f) {
		        bool earlierStreak = false;
		        for (int i = 1; i < 7; i++) {
		            if (killTimes[killer].Count < i + 7) break;
		            if (killTimes[killer][killTimes[killer].Count - 1 - i] - killTimes[killer][killTimes[killer].Count - 7 - i] < 8f) {
		                earlierStreak = true;
		                break;
		            }
		        }
		        if (!earlierStreak) {
		            Achievements.Unlock(Achievements.ACH_7FASTKILLS, true);
		        }
		    }
		    // The same streak test with 10 kills in at most 12 seconds, checking up to nine
		    // earlier shifted windows.
		    if (killTimes[killer].Count >= 10 &&
		        killTimes[killer][killTimes[killer].Count - 1] - killTimes[killer][killTimes[killer].Count - 10] <= 12f) {
		        bool earlierStreak = false;
		        for (int i = 1; i < 10; i++) {
		            if (killTimes[killer].Count < i + 10) break;
		            if (killTimes[killer][killTimes[killer].Count - 1 - i] - killTimes[killer][killTimes[killer].Count - 10 - i] < 12f) {
		                earlierStreak = true;
		                break;
		            }
		        }
		        if (!earlierStreak) {
		            Achievements.Unlock(Achievements.ACH_10FASTKILLS, true);
		        }
		    }
			
			// Defense: killing a player with 4 carrots close to a carrot
			if (game.gameMode == ActualGame.GameMode.CarrotHunt && killed.carrotIdList.Count == 4) {
				
				Vector2 middlePoint = killed.rabbit.pos;
				foreach (CellEntity entity in game.world.entityList) {
					if (entity is Carrot) {
						Carrot carrot = (Carrot)entity;
						// Distance is measured from the victim's position, and each carrot within
						// 2 units calls Unlock, so two nearby carrots display the achievement
						// twice.
						if ((carrot.pos - middlePoint).magnitude < 2f) {
							Achievements.Unlock(Achievements.ACH_DEFENSE, true);
						}
					}
				}
				
			}
			
			// Long shot: more than 18 units
			if (killer.airDistance > 18f) {
	        	// Strictly more than 18 units of airDistance; exactly 18 does not count.
	        	Achievements.Unlock(Achievements.LONG_SHOT, true);
	    	}
		
		}
		
		return unlockedAchievements.Count > unlockedBefore;
	}
	
	/// <summary>
	/// Capture tracking runs for every capturer, but the proximity achievement and the return value
	/// only apply when the capturer is local; remote captures return false.
	/// </summary>
	public static bool CaptureAchievements(ActualGame game, Player capturer)
	{
		int unlockedBefore = unlockedAchievements.Count;
		
		if (capturer.local) {
			Achievements.IncrementInteger(Achievements.LDB_CARROTS, true);
		}
		
		// Prefect capture
		if (carrotsCaptured) {
			// Example: A captures first and becomes the only capturer. Further captures by A keep
			// A. A capture by B sets it to null, and a later capture by A leaves it null.
			if (capturer != onlyCarrotCapturer) {
				onlyCarrotCapturer = null;
			}
		} else {
			onlyCarrotCapturer = capturer;
		}
		carrotsCaptured = true;
		
		if (capturer.local) {
			
			// "Holy shit !"
			foreach (Player player in game.playerList) {
				if (player == capturer) continue;
				// Unlocked when another player holds 4 carrots and stands less than 3 units from
				// the capturer at the moment of capture.
				if (player.carrotIdList.Count == 4) {
					if ((capturer.rabbit.pos - player.rabbit.pos).magnitude < 3f) {
						Achievements.Unlock(Achievements.ACH_HOLY_SHIT, true);
					}
				}
			}
			
			return unlockedAchievements.Count > unlockedBefore;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// playTime is added to the buffer, and the long-lived counters are only updated once the
	/// buffer holds 5 seconds. Example: about 0.016 seconds per frame reaches 5.008 after about 313
	/// calls; both counters then grow by 5.008 and the buffer resets. After a threshold is passed,
	/// Unlock is called again on every flush with repeat=false, so it is not displayed again.
	/// </summary>
	public static bool TimeAchievements(float playTime)
	{
		int unlockedBefore = unlockedAchievements.Count;
		
		accumulatedTime += playTime;
		if (accumulatedTime >= 5f) {
			if (IncrementFloat(ACH_60MINUTES, true, accumulatedTime) > 3600f) {
				Unlock(ACH_60MINUTES, false);
			}
			if (IncrementFloat(ACH_24H, true, accumulatedTime) > 86400f) {
				Unlock(ACH_24H, false);
			}
			accumulatedTime = 0f;
		}
		
		return unlockedAchievements.Count > unlockedBefore;
	}
	
	/// <summary>
	/// Win counters are only raised when the winner is local and is the only local player; carrot
	/// hunt wins also need more than one player in the game.
	/// </summary>
	public static bool WinAchievements(ActualGame game, Player winner)
	{
		int unlockedBefore = unlockedAchievements.Count;
		if (winner.local && game.playerLocalCount == 1) {
			if (game.gameMode == ActualGame.GameMode.DeathMatch) {
				int dm_won = Achievements.IncrementInteger(LDB_DM_WON, true);
				OpenFeintIF.SetHighScore(LDB_DM_WON, dm_won);
			} else if (game.gameMode == ActualGame.GameMode.CarrotHunt && game.playerList.Count > 1) {
				int ch_won = Achievements.IncrementInteger(LDB_CH_WON, true);
				OpenFeintIF.SetHighScore(LDB_CH_WON, ch_won);
			}
		}
		
		// Deathmatch: "Master bunny": won without ever being dominated
		if (game.gameMode == ActualGame.GameMode.DeathMatch && ((Deathmatch)game.rules).killLimit >= 10) {
			// Requires a kill limit of at least 10, read by casting game.rules to Deathmatch, and
			// a winner who was never outscored at any kill since NewGame.
			if (winner.local && !dominated.ContainsKey(winner)) {
				Unlock(ACH_DOMINATEKILLS, true);
			}
		}
		
		if (game.gameMode == ActualGame.GameMode.CarrotHunt && game.playerList.Count > 1) {
			// "Peaceful carrot eater": Won in a carrot hunt with more than 1 player, without killing or being killed
			if (winner.local) {
				// No kill or death time recorded for the winner means they neither killed nor died in this game.
				if (!killTimes.ContainsKey(winner) && !dieTimes.ContainsKey(winner)) {
					Unlock(ACH_WINNOKILLS, true);
				}
			
			// "Greedy bunny": bring all carrots in a carrot hunt game
			if (onlyCarrotCapturer == winner && winner.local) {
				// The winner can only match when they made every capture since NewGame; with no
				// captures, or with several capturers, the field is null and never equals the
				// winner.
				Unlock(ACH_PERFECT_CARROTS, true);
			}
			}
		}

		return unlockedAchievements.Count > unlockedBefore;
	}
	
	/// <summary>
	/// Fresh containers are assigned rather than cleared, so any reference held to an old
	/// dictionary keeps its old contents. Non-permanent counters are reset too. survivalDied,
	/// accumulatedTime, the display queue and the slot hide times are not touched here.
	/// </summary>
	public static void NewGame()
	{
		integerStore = new Dictionary<string, int>();
		floatStore = new Dictionary<string, float>();
		killTimes = new Dictionary<Player, List<float> >();
		dieTimes = new Dictionary<Player, List<float> >();
		dominated = new Dictionary<Player, bool>();
		onlyCarrotCapturer = null;
    	carrotsCaptured = false;
		bestKiller = null;
		bestKillerKills = 0;
		unlockedAchievements = new List<string>();
	}
	
	public static void DisplayAchievements()
	{
	}
	
	// Unlock an achievement for this platform
	public static void Unlock(string achievement, bool repeat) {
		
		// already_unlocked is read from PlayerPrefs, so it holds across sessions. A first unlock
		// shows the HUD message and the slot display, then stores the flag and adds the id to the
		// list. An already unlocked achievement is only displayed again when repeat is true.
		// OpenFeintIF.UnlockAchievement is called in every case.
		bool already_unlocked = AchievementIsUnlocked(achievement);
		
		if (!already_unlocked || repeat) {
			if (!already_unlocked) {
				Connection.GetConnection().DisplayHudMessage("Achievement: " + GetAchievementMessage(achievement), Color.white);
			}
			DisplayAchievement(achievement, Parameters.ACHIEVEMENT_DISPLAY_DELAY);
			if (!already_unlocked) {
				// Only first unlocks reach the list, which is what the event methods' Count
				// comparisons detect.
				PlayerPrefs.SetInt(achievement, ACH_UNLOCKED);
				unlockedAchievements.Add(achievement);
			}
		}
		
		// OpenFeint
		OpenFeintIF.UnlockAchievement(GetAchievementOpenFeintId(achievement));
	}
	
	/// <summary>
	/// A slot is used only when its own hide time has passed and the other slot has less than 1
	/// second left, which staggers announcements. Example: with a delay of 3, slot 1 shows from 10
	/// to 13. An achievement at 11 finds slot 2 free, but 13 - 11 = 2 is not under 1, so it is
	/// queued. Update places it once Time.time passes 12.
	/// </summary>
	public static void DisplayAchievement(string achievement, float delay) {
		if (hideAchievementTime1 < Time.time && hideAchievementTime2 - Time.time < 1f) {
			achievementsInstance.hudDisplayer1.Text = GetAchievementName(achievement);
			hideAchievementTime1 = Time.time + delay;
			Animation anim = achievementsInstance.hudDisplayer1.GetComponent<Animation>();
			if (anim) {
				anim.Play();
				// Play followed by Rewind restarts the clip from its beginning even if it was
				// already playing.
				anim.Rewind();
			}
			hudFX1on = true;
			achievementsInstance.hudFX1.emit = true;
			// The sound is played only when the game's FXSoundOn setting is on.
			if (GameIF.GetGame().FXSoundOn) {
				achievementsInstance.achievementSound.Play();
			}
		} else if (hideAchievementTime2 < Time.time && hideAchievementTime1 - Time.time < 1f) {
			achievementsInstance.hudDisplayer2.Text = GetAchievementName(achievement);
			hideAchievementTime2 = Time.time + delay;
			Animation anim = achievementsInstance.hudDisplayer2.GetComponent<Animation>();
			if (anim) {
				anim.Play();
				anim.Rewind();
			}
			hudFX2on = true;
			achievementsInstance.hudFX2.emit = true;
			if (GameIF.GetGame().FXSoundOn) {
				achievementsInstance.achievementSound.Play();
			}
		} else {
			// Both slots are busy or would overlap, so Update shows this achievement later.
			achievementsToDisplay.Enqueue(achievement);
		}
	}
	
	/// <summary>
	/// A missing key means locked; an existing key counts only if it holds ACH_UNLOCKED.
	/// </summary>
	public static bool AchievementIsUnlocked(string achievement)
	{
		if (PlayerPrefs.HasKey(achievement)) {
			return (PlayerPrefs.GetInt(achievement) == ACH_UNLOCKED);
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Overwrites the value; a permanent write goes to PlayerPrefs only and leaves integerStore
	/// untouched.
	/// </summary>
	public static int RegisterInteger(string achievement, bool permanent, int integer) {
		string key = achievement + ACH_KEY_INT;
		if (permanent) {
			PlayerPrefs.SetInt(key, integer);
		} else {
			integerStore[key] = integer;
		}
		return integer;
	}
	
	/// <summary>
	/// A missing key starts at increment, so the first call with 1 returns 1; the returned value is
	/// the stored total after the addition.
	/// </summary>
	public static int IncrementInteger(string achievement, bool permanent, int increment) {
		string key = achievement + ACH_KEY_INT;
		if (permanent) {
			if (PlayerPrefs.HasKey(key)) {
				int orig = PlayerPrefs.GetInt(key);
				PlayerPrefs.SetInt(key, orig + increment);
				return orig + increment;
			} else {
				PlayerPrefs.SetInt(key, increment);
				return increment;
			}
		} else {
			if (integerStore.ContainsKey(key)) {
				integerStore[key] += increment;
				return integerStore[key];
			} else {
				integerStore[key] = increment;
				return increment;
			}
		}
	}

	/// <summary>
	/// Returns true when the key was created or raised, and false for an equal or lower value.
	/// Example: stored 12, so 15 returns true and stores 15, while 12 returns false.
	/// </summary>
	public static bool MaxInteger(string achievement, bool permanent, int newvalue) {
		string key = achievement + ACH_KEY_INT;
		if (permanent) {
			if (PlayerPrefs.HasKey(key)) {
				int orig = PlayerPrefs.GetInt(key);
				if (orig < newvalue) {
					PlayerPrefs.SetInt(key, newvalue);
					return true;
				} else {
					return false;
				}
			} else {
				PlayerPrefs.SetInt(key, newvalue);
				return true;
			}
		} else {
			if (integerStore.ContainsKey(key)) {
				if (integerStore[key] < newvalue) {
					integerStore[key] = newvalue;
					return true;
				} else {
					return false;
				}
			} else {
				integerStore[key] = newvalue;
				return true;
			}
		}
	}
	
	public static int IncrementInteger(string achievement, bool permanent) {
		return IncrementInteger(achievement, permanent, 1);
	}
	
	/// <summary>
	/// integerStore wins over PlayerPrefs, so a key present in both reads the in-memory value; a
	/// key found in neither reads as 0.
	/// </summary>
	public static int RetrieveInteger(string achievement) {
		string key = achievement + ACH_KEY_INT;
		if (integerStore.ContainsKey(key)) {
			return integerStore[key];
		} else {
			if (PlayerPrefs.HasKey(key)) {
				return PlayerPrefs.GetInt(key);
			} else {
				return 0;
			}
		}
	}
	
	/// <summary>
	/// Overwrites the value, in PlayerPrefs when permanent and in floatStore otherwise.
	/// </summary>
	public static float RegisterFloat(string achievement, bool permanent, float val) {
		string key = achievement + ACH_KEY_FLT;
		if (permanent) {
			PlayerPrefs.SetFloat(key, val);
		} else {
			floatStore[key] = val;
		}
		return val;	
	}
	
	/// <summary>
	/// Same scheme as IncrementInteger under the _FLT suffix; a missing key starts at increment.
	/// </summary>
	public static float IncrementFloat(string achievement, bool permanent, float increment) {
		string key = achievement + ACH_KEY_FLT;
		if (permanent) {
			if (PlayerPrefs.HasKey(key)) {
				float orig = PlayerPrefs.GetFloat(key);
				PlayerPrefs.SetFloat(key, orig + increment);
				return orig + increment;
			} else {
				PlayerPrefs.SetFloat(key, increment);
				return increment;
			}
		} else {
			if (floatStore.ContainsKey(key)) {
				floatStore[key] += increment;
				return floatStore[key];
			} else {
				floatStore[key] = increment;
				return increment;
			}
		}
	}
	
	/// <summary>
	/// A missing key logs an error and returns NaN, unlike the integer version's 0; NaN compares
	/// false with every number, so callers need float.IsNaN to detect it.
	/// </summary>
	public static float RetrieveFloat(string achievement) {
		string key = achievement + ACH_KEY_FLT;
		if (floatStore.ContainsKey(key)) {
			return floatStore[key];
		} else {
			if (PlayerPrefs.HasKey(key)) {
				return PlayerPrefs.GetFloat(key);
			} else {
				Debug.LogError("ERROR: Achievement->RetrieveFloat(): no float associated to achievement:" + achievement);
				return float.NaN;
			}
		}
	}
	
	/// <summary>
	/// Removes the unlock flag and both counters from PlayerPrefs and memory; the id stays in
	/// unlockedAchievements if it is already there.
	/// </summary>
	public static void ResetAchievement(string achievement) {
		
		string float_achievement_key = achievement + ACH_KEY_FLT;
		string int_achievement_key = achievement + ACH_KEY_INT;
		
		// Playerprefs
		if (PlayerPrefs.HasKey(float_achievement_key)) {
			PlayerPrefs.DeleteKey(float_achievement_key);
		}
		if (PlayerPrefs.HasKey(int_achievement_key)) {
			PlayerPrefs.DeleteKey(int_achievement_key);
		}
		if (PlayerPrefs.HasKey(achievement)) {
			PlayerPrefs.DeleteKey(achievement);
		}
		
		// Memory
		Achievements.integerStore.Remove(int_achievement_key);
		Achievements.floatStore.Remove(float_achievement_key);
	}
	
	/// <summary>
	/// Resets each achievement constant declared above. Leaderboard keys, and per-map survival
	/// records whose keys append the map name, are separate keys and are not reset.
	/// </summary>
	public static void ResetAllAchievements() {
		ResetAchievement(Achievements.ACH_2AIRKILLS);
		ResetAchievement(Achievements.ACH_3AIRKILLS);
		ResetAchievement(Achievements.ACH_4AIRKILLS);
		ResetAchievement(Achievements.ACH_5AIRKILLS);
		ResetAchievement(Achievements.ACH_20KILLS);
		ResetAchievement(Achievements.ACH_100KILLS);
		ResetAchievement(Achievements.ACH_1000KILLS);
		ResetAchievement(Achievements.ACH_10000KILLS);
		ResetAchievement(Achievements.ACH_PERFECT_CARROTS);
		ResetAchievement(Achievements.ACH_HOLY_SHIT);
		ResetAchievement(Achievements.ACH_DEFENSE);
		ResetAchievement(Achievements.ACH_20WATERKILLS);
		ResetAchievement(Achievements.ACH_100WATERKILLS);
		ResetAchievement(Achievements.ACH_1000WATERKILLS);
		ResetAchievement(Achievements.ACH_TELEPORTKILL);
		ResetAchievement(Achievements.ACH_JUMPPADKILL);
		ResetAchievement(Achievements.ACH_100MENUKILLS);
		ResetAchievement(Achievements.ACH_WINNOKILLS);
		ResetAchievement(Achievements.ACH_DOMINATEKILLS);
		ResetAchievement(Achievements.ACH_FASTSTARTKILLS);
		ResetAchievement(Achievements.ACH_4FASTKILLS);
		ResetAchievement(Achievements.ACH_7FASTKILLS);
		ResetAchievement(Achievements.ACH_10FASTKILLS);
		ResetAchievement(Achievements.ACH_60MINUTES);
		ResetAchievement(Achievements.ACH_24H);
		ResetAchievement(Achievements.ACH_SURVIVAL_RECORD);
		ResetAchievement(Achievements.ACH_SURVIVAL_10);
		ResetAchievement(Achievements.ACH_SURVIVAL_50);
		ResetAchievement(Achievements.ACH_SURVIVAL_100);
		ResetAchievement(Achievements.ACH_PERFECT_SURVIVAL_5);
		ResetAchievement(Achievements.ACH_PERFECT_SURVIVAL_10);
		ResetAchievement(Achievements.ACH_PERFECT_SURVIVAL_20);
		ResetAchievement(Achievements.LONG_SHOT);
	}
	
	/// <summary>
	/// For each slot whose hide time has passed, the text is cleared only if it is non-empty. A
	/// queued achievement is then dequeued when the other slot has under 1 second left, and
	/// DisplayAchievement itself chooses the slot it lands in.
	/// </summary>
	protected void Update()
	{
		if (Time.time >= hideAchievementTime1) {
			if (hudDisplayer1.Text.Length > 0) {
				hudDisplayer1.Text = string.Empty;
			}
			if (achievementsToDisplay.Count > 0 && hideAchievementTime2 - Time.time < 1f) {
				DisplayAchievement(achievementsToDisplay.Dequeue(), Parameters.ACHIEVEMENT_DISPLAY_DELAY);
			}
		}
		if (Time.time >= hideAchievementTime2) {
			if (hudDisplayer2.Text.Length > 0) {
				hudDisplayer2.Text = string.Empty;
			}
			if (achievementsToDisplay.Count > 0 && hideAchievementTime1 - Time.time < 1f) {
				DisplayAchievement(achievementsToDisplay.Dequeue(), Parameters.ACHIEVEMENT_DISPLAY_DELAY);
			}
		}
		// An emitter is switched off on the first frame its flag was not set again since the last
		// Update.
		if (!hudFX1on) {
			achievementsInstance.hudFX1.emit = false;
		}
		hudFX1on = false;
		if (!hudFX2on) {
			achievementsInstance.hudFX2.emit = false;
		}
		hudFX2on = false;
	}
}
