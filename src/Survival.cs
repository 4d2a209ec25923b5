/*
 * Runs the survival mode as a chain of phase callbacks. StartGame rebuilds a fixed table of
 * rounds, each a list of AI difficulty levels, and enters Warmup, which leads to Playing.
 * OnPlayStart then spawns the AI enemies of the current round. Play ends once every AI or every
 * local player is out of the game. OnPlayOver and OnLastActionOver either advance the round
 * counter and loop back to Warmup, or clear the rabbits and go to the ScoreBoard with a formatted
 * total play time. Lives, the perfect-round flag and the stored record are shared fields that
 * these callbacks read and update across the run.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Game rules in which playerSurvivalList holds the AI enemies of the current round and
/// game.playerList holds the local players.
/// </summary>
public class Survival : GameRules
{
    /// <summary>
    /// The setup for one round: one AI per aiLevels entry, decorated from decorationList by index
    /// or, when that list is null, with the single decoration.
    /// </summary>
    public class SurvivalRound
    {
        public List<float> aiLevels;    //taille de la liste = nombre d'ennemis, valeur = difficulté de l'ia
        public Rabbit.Decoration decoration;    //la décoration par défaut de tous les joueurs
        public List<Rabbit.Decoration> decorationList;  //liste de décorations, une par joueur

        public SurvivalRound(List<float> _aiLevels)
        {
            aiLevels = _aiLevels;
        }
        public SurvivalRound(List<float> _aiLevels, Rabbit.Decoration _decoration)
        {
            aiLevels = _aiLevels;
            decoration = _decoration;
        }
        /// <summary>
        /// il faut que les deux listes aient la même taille et que qu'elles soient dans le même ordre
        /// </summary>
        /// <param name="_aiLevels"></param>
        /// <param name="_decorations"></param>
        public SurvivalRound(List<float> _aiLevels, List<Rabbit.Decoration> _decorations)
        {
            aiLevels = _aiLevels;
            // A size mismatch is only logged. decorationList then stays null, so SetupRound falls
            // back to decoration, which this constructor leaves at its default value.
            if (_decorations.Count == aiLevels.Count)
            {
                decorationList = _decorations;
            }
            else
            {
                Debug.LogError("ERROR: SurvivalRound() : count of decorations does not match the count of players");
            }
        }

        public SurvivalRound(float[] _aiLevels)
        {
            // The array is copied into a new list, so later edits to the array do not reach the
            // round.
            aiLevels = new List<float>(_aiLevels);
        }
        public SurvivalRound(float[] _aiLevels, Rabbit.Decoration _decoration)
        {
            aiLevels = new List<float>(_aiLevels);
            decoration = _decoration;
        }
        public SurvivalRound(float[] _aiLevels, Rabbit.Decoration[] _decorations)
        {
            aiLevels = new List<float>(_aiLevels);
            // The same length check as the list constructor, with the same fallback on a mismatch.
            if (_aiLevels.Length == _decorations.Length)
            {
                decorationList = new List<Rabbit.Decoration>(_decorations);
            }
            else
            {
                Debug.LogError("ERROR: SurvivalRound() : count of decorations does not match the count of players");
            }
        }

        /// <summary>
        /// Destroys the previous AI players with their HUD indicator and input objects, then builds
        /// one PlayerAI per difficulty value. Rabbits are spawned only once the whole list is
        /// filled.
        /// </summary>
        public void SetupRound(Survival rules)
        {
            int iIndex = 0;

            //kill previous players
            foreach (Player p in rules.playerSurvivalList)
            {
                if (p.hudIndicator != null)
                {
                    Object.Destroy(p.hudIndicator.gameObject);
                }
                if (p.input != null)
                {
                    Object.Destroy(p.input.gameObject);
                }
                Object.Destroy(p.gameObject);
            }

            // The old list is replaced rather than cleared, because its players were just
            // destroyed.
            rules.playerSurvivalList = new List<Player>();

            //create players
            foreach (float fAIDifficulty in aiLevels)
            {
                PlayerAI pAI = (PlayerAI)Object.Instantiate(rules.game.playerAIPrefab, Vector3.zero, Quaternion.identity);
                pAI.name = "AI Survival Player " + iIndex;
				pAI.survivalEnemy = true;

                if (decorationList != null)
                {
                    // iIndex follows the position in aiLevels, which the constructors keep equal
                    // in length to decorationList.
                    pAI.rabbitDecoration = decorationList[iIndex];
                }
                else
                {
                    pAI.rabbitDecoration = decoration;
                }
                // The second argument differs per enemy and per round. In round 3, three enemies
                // get 3, 4 and 5.
                pAI.SetPersonality(fAIDifficulty, rules.currentSurvivalRound + iIndex);

                Color col;
                // Maps a difficulty in [0,1) to a colour bucket. With 4 colours, 0.3 gives
                // (int)1.2 = 1 and 0.9 gives (int)3.6 = 3. A value of 1 or more, a negative value
                // or an empty colour list gives black, and the upper bound keeps the index below
                // Count.
                if (fAIDifficulty >= 0 && fAIDifficulty < 1 && rules.game.colorSurvival.Count > 0)
                {
                    col = rules.game.colorSurvival[(int)(fAIDifficulty * rules.game.colorSurvival.Count)];
                }
                else
                {
                    col = Color.black;
                }

                pAI.Initialize(false, rules.game, rules.game.playerInputNone, rules.game.rabbitPrefab, col, col, 42, "SurvBot");

                rules.playerSurvivalList.Add(pAI);
                iIndex++;
            }

            // Called only after the loop, so every enemy of the round appears together.
            rules.SpawnAllSurvivalPlayersRabbits();
        }
    }


    // Survival Data
    public int currentSurvivalRound = 0;
    /// <summary>
    /// Seconds of unpaused play over the whole run. OnPlayUpdate adds to it and OnLastActionOver
    /// turns it into lastTotalPlayTime.
    /// </summary>
    public float totalPlayTime = 0.0f;
	

    /// <summary>
    /// Filled by SetupSurvival. Round numbers past its end reuse the last entry, as OnPlayStart
    /// shows.
    /// </summary>
    public List<SurvivalRound> survivalRounds = new List<SurvivalRound>();
    public int maxSurvivalLives = 5;
    public int startSurvivalLives = 3;
    /// <summary>
    /// SetupSurvival resets this to startSurvivalLives, and OnPlayOver raises it by one after a
    /// perfect won round, up to maxSurvivalLives.
    /// </summary>
    public int currentSurvivalLives = 3;
	
    /// <summary>
    /// Set to true at the start of each play phase. A won round with the flag still true plays a
    /// sound and may grant a life.
    /// </summary>
    public bool perfectRound = true;
    /// <summary>
    /// The best round stored for the current map, loaded in SetupSurvival.
    /// </summary>
    public int lastRecord = 0;
    /// <summary>
    /// Set in OnLastActionOver after a won round. With a record of 5 it becomes true once
    /// currentSurvivalRound reaches 6.
    /// </summary>
    public bool newRecordAlreadyDisplayed;
    /// <summary>
    /// True only after an OnPlayOver that granted a life, because each OnPlayOver first clears it.
    /// </summary>
    public bool survivalAddLife;

    public List<Player> playerSurvivalList = new List<Player>();
    /// <summary>
    /// Total play time as minutes'seconds, written when the run is lost.
    /// </summary>
    public string lastTotalPlayTime = string.Empty;

    public Survival(ActualGame game)
        : base(game)
    {
    }

    /// <summary>
    /// The first round gets a 3 second warmup and every later round 1 second.
    /// </summary>
    public override float getWarmupDuration()
    {
        if (currentSurvivalRound==0)
        {
            return 3.0f;
        }
        return 1.0f;
    }

    public override float getLastActionDuration()
    {
        return 1.0f;
    }
    
    public override void LoadGame()
    {
        game.gameMode = ActualGame.GameMode.Survival;
    }

    public override void SetupAIPlayers()
    {
    }

    
    public override void StartGame()
    {
        // SetupSurvival rebuilds survivalRounds from an empty list, so each run gets the table once.
        SetupSurvival();
        // The local players' rabbits are spawned here, while the enemies wait until OnPlayStart.
        game.SpawnAllPlayersRabbits();
        // Removes any enemy rabbits left from an earlier run, with their players and HUD
        // indicators, before the list is reset.
        foreach(Player p in playerSurvivalList)
        {
            if (p.rabbit)
                p.rabbit.RemoveFromScene();
            Object.Destroy(p.hudIndicator);
            Object.Destroy(p.gameObject);
        }
        playerSurvivalList = new List<Player>();
        totalPlayTime = 0.0f;
        // The warmup lasts 3 seconds because SetupSurvival has just set currentSurvivalRound to 0.
        game.StartPhase(ActualGame.GamePhase.Warmup, getWarmupDuration(), false);
    }

    public override void QuitGame()
    {
    }      
    
    public override void OnWaitingStart()
    {     
    }

    public override void OnWaitingUpdate()
    {
    }

    public override bool IsWaitingOver()
    {        
        // Always false, so this class never ends the Waiting phase by itself.
        return false;
    }

    public override void OnWaitingOver()
    {        
		base.OnWaitingOver();
    }

    public override void OnWarmupStart()
    {
    }

    public override void OnWarmupUpdate()
    {
    }

    public override bool IsWarmupOver()
    {        
		return base.IsWarmupOver();
    }

    public override void OnWarmupOver()
    {
        // Warmup goes straight into Playing, where OnPlayStart sets up the round's enemies.
        game.StartPhase(ActualGame.GamePhase.Playing, 0.0f,true);
    }

    public override void OnPlayStart()
    {
        if (game.playerCamera)
        {
            game.playerCamera.SetTrackingModePlayers();
        }

        perfectRound = true;

        // Clamps the index, so play continues past the end of the table. There are 100 entries, so
        // round 150 replays entry 99.
        survivalRounds[Mathf.Min(currentSurvivalRound, survivalRounds.Count - 1)].SetupRound(this);

        // Only the first round of a run starts a new achievement game.
        if (currentSurvivalRound == 0)
        {
            Achievements.NewGame();
        }

        // The start sound plays only at round 0, and only with sound effects on and music off.
        if (game.audioStartGame != null && game.FXSoundOn && !game.musicOn && currentSurvivalRound == 0)
        {
            game.audioStartGame.Play();
        }
    }
    public override void OnPlayUpdate()
    {
        // Time spent in pause is left out of the total.
        if (!game.isInPause)
        {
            totalPlayTime += Time.deltaTime;
        }
    }
    /// <summary>
    /// Play is over when no AI of the round is still in the game, or when no local player is. The
    /// AI are checked first, so an empty playerSurvivalList ends play at once.
    /// </summary>
    public override bool IsPlayOver()
    {
        bool survivalLeft = false;

        //check if all survival ai's are dead
        foreach (Player p in playerSurvivalList)
        {
            if (p.isInGame)
            {
                survivalLeft = true;
                break;
            }
        }

        //if all survival players are dead, play is over
        if (!survivalLeft)
        {
            return true;
        }

        //check if all local players are dead
        bool localLeft = false;

        foreach (Player p in game.playerList)
        {
            if (p.isInGame)
            {
                localLeft = true;
                break;
            }
        }

        //play is over if all local players are dead
        return !localLeft;

    }

    /// <summary>
    /// The outcome comes from IsSurvivalRoundWon, which looks at rabbits rather than isInGame. Both
    /// branches then enter LastPlayerAction for one second.
    /// </summary>
    public override void OnPlayOver()
    {
        survivalAddLife = false;
        if (IsSurvivalRoundWon())
        {

            // Advanced here, before OnLastActionOver and the next OnPlayStart, so both of those
            // see the next round's index.
            currentSurvivalRound++;

            // With one local player only playerMain is reset, and otherwise both the left and the
            // right player are.
            if (game.playerLocalCount == 1)
                game.playerMain.ResetKills();
            else
            {
                game.playerLeft.ResetKills();
                game.playerRight.ResetKills();
            }

            if (perfectRound)
            {
                if (game.FXSoundOn && game.audioPerfectRound != null)
                {
                    game.audioPerfectRound.Play();
                }

                // The cap means that at 5 of 5 lives no life is added and survivalAddLife stays
                // false.
                if (currentSurvivalLives < maxSurvivalLives)
                {
                    currentSurvivalLives++;
                    survivalAddLife = true;
                }
            }

            if (Achievements.SurvivalRoundAchievement(currentSurvivalRound))
            {
                Achievements.DisplayAchievements();
            }

            game.StartPhase(ActualGame.GamePhase.LastPlayerAction, getLastActionDuration(), false);
        }
        else
        {
            // After a loss every enemy of the round is marked as a winner.
            foreach (Player p in playerSurvivalList)
            {
                p.winner = true;
            }

            if (game.audioLoseGame != null)
            {
                // The lose sound plays if either music or sound effects are on.
                if (game.musicOn || game.FXSoundOn)
                {
                    game.audioLoseGame.Play();
                }
            }

            if (game.playerCamera)
            {
                game.playerCamera.SetTrackingModeOverview();
            }

            game.StartPhase(ActualGame.GamePhase.LastPlayerAction, getLastActionDuration(), false);
        }
    }

    public override void OnLastActionStart()
    {
    }
    public override void OnLastActionUpdate()
    {
    }
    public override bool IsLastActionOver()
    {        
		return base.IsLastActionOver();
    }
    public override void OnLastActionOver()
    {
        // After a win this returns to Warmup for the next round, which lasts 1 second since the
        // counter is now above 0. After a loss it clears the rabbits and shows the scoreboard.
        if (IsSurvivalRoundWon())
        {
            game.StartPhase(ActualGame.GamePhase.Warmup, getWarmupDuration(), false);

            // Example: with lastRecord 5, reaching round 6 sets the flag to true.
            newRecordAlreadyDisplayed = lastRecord < currentSurvivalRound;

        }
        else
        {
            game.RemoveAllRabbits();
            game.StartPhase(ActualGame.GamePhase.ScoreBoard, 0.0f, true);

            // Formats seconds as minutes'seconds, padding the seconds to two digits. 7.5 gives
            // "0'07", 45 gives "0'45", 125 gives "2'05" and 3605 gives "60'05", since minutes are
            // never carried into hours.
            lastTotalPlayTime = totalPlayTime < 60 ?
                ("0'" + (totalPlayTime < 10 ? "0" : string.Empty) + (int)totalPlayTime) :
                ((int)totalPlayTime / 60) + "'" + ((int)totalPlayTime % 60 < 10 ? "0" : string.Empty) + (int)totalPlayTime % 60;
        }
    }

    public override void OnScoreBoardStart()
    {      
    }

    public override void OnScoreBoardUpdate()
    {      
    }

    public override bool IsScoreBoardOver()
    {      
        // Always false, so this class never closes the scoreboard by itself.
        return false;
    }

    public override void OnScoreBoardOver()
    {
		base.OnScoreBoardOver();
    }

    /// <summary>
    /// Players are frozen on the scoreboard, and during LastPlayerAction only after a lost round.
    /// After a won round they may keep moving.
    /// </summary>
    public override bool PlayerCanMove(Player p)
    {
        if (game.phase == ActualGame.GamePhase.LastPlayerAction && !IsSurvivalRoundWon())
        {
            return false;
        }
        else if (game.phase == ActualGame.GamePhase.ScoreBoard)
        {
            return false;
        }
        return true;
    }

    public override Player GetWinner()
    {
        // Survival has no single winning player, so this returns null.
        return null;
    }

    #region SURVIVAL
	
    /// <summary>
    /// Resets the run state, loads the record stored under "ACH_SURVIVAL_RECORD" plus the current
    /// "MAP" preference, then rebuilds the round table.
    /// </summary>
    public void SetupSurvival()
    {
        currentSurvivalRound = 0;
        currentSurvivalLives = startSurvivalLives;
        perfectRound = true;
        lastRecord = Achievements.RetrieveInteger("ACH_SURVIVAL_RECORD" + PlayerPrefs.GetString("MAP"));
        newRecordAlreadyDisplayed = false;

        survivalRounds.Clear();
        // Each entry is one round in order. The array length is the number of enemies and each
        // value is that enemy's difficulty. Every value lies in [0,1), so SetupRound always picks
        // a colour from colorSurvival when that list is not empty.
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.1f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.1f, 0.1f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.1f, 0.1f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.1f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.4f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.1f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.4f, 0.4f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.1f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.0f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.1f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.5f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.6f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.3f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.3f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.1f, 0.1f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.7f, 0.5f, 0.6f, 0.6f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.1f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.1f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.1f, 0.1f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.1f, 0.1f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.7f, 0.7f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.3f, 0.0f, 0.0f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.2f, 0.1f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.7f, 0.7f, 0.7f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.1f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.7f, 0.7f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.4f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.2f, 0.2f, 0.1f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.7f, 0.7f, 0.7f, 0.6f, 0.6f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.8f, 0.7f, 0.7f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.4f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.2f, 0.2f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.8f, 0.8f, 0.7f, 0.7f, 0.7f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.9f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.3f, 0.2f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.9f, 0.8f, 0.8f, 0.7f, 0.7f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.3f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.9f, 0.9f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.3f, 0.3f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.4f, 0.3f, 0.2f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 0.8f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.3f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.5f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.9f, 0.9f, 0.9f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.5f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.3f, 0.3f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.2f, 0.1f }));
        survivalRounds.Add(new SurvivalRound(new float[] { 0.9f, 0.9f, 0.9f, 0.9f, 0.9f }));
    }

    /// <summary>
    /// Spawns one rabbit per AI player of the current round through the world.
    /// </summary>
    public virtual void SpawnAllSurvivalPlayersRabbits()
    {
        foreach (Player player in playerSurvivalList)
        {
            game.world.SpawnRabbit(player, false);
        }
    }

    /// <summary>
    /// The round is won when no AI player has a rabbit left and at least one local player still has
    /// one. If nobody has a rabbit, the round counts as lost.
    /// </summary>
    public virtual bool IsSurvivalRoundWon()
    {
        foreach (Player player in playerSurvivalList)
        {
            if (player.rabbit != null)
            {
                return false;
            }
        }
        foreach (Player player in game.playerList)
        {
            if (player.rabbit != null)
            {
                return true;
            }
        }
        return false;
    }
    #endregion
}
