using UnityEngine;

/*
 * This class takes care of the display of the informatons in-game.
 *
 * Some are persistants : there's always the same wherever the game mode is.
 * Some are ingame text : they appears on the screen at a specific moment and then disappears.
 */
public class GameHUD : MonoBehaviour {

	//AddIn : managers
	public ActualGame game;														// Information Manager
	
	//AddIns : Global informations	
	public CarrotBar 				mainPlayerCarrotBar;						// For gameModes with only one player (local or online), a carrotBar containing score of the main player
	public CarrotBar 				leftPlayerCarrotBar;						// For gameModes with 2 players (local), a carrotBar containing scores of the left player
	public CarrotBar 				rightPlayerCarrotBar;						// For gameModes with 2 players (local), a carrotBar containing scores of the right player
	public LifeBar					lifeBar;									// The element for Survival mode : displays #lives left

	public GameObject 				roundBar;									// For map grid-based games (i.e. Carrot hunt and Survival), displays two icons containing the current round number
	public SpriteText				roundDisplayer;								// For CHunt and Surv, display of the content of the roundBar 
	public DeathmatchScore			deathmatchScore;							// A new kind of CarrotList where every board (1 per player) is always displayed, together with the number of kills the player has.(max # of kills : Deathmatch.killLimit)

	public GameObject				ui_controls_1P_arrows;						// In-game GUI for PC, 1-player : arrows to move
	public PixelButton				button_1P_arrows_jump;
	public PixelButton				button_1P_arrows_goLeft;
	public PixelButton				button_1P_arrows_goRight;
	public PackedSprite				button_1P_arrows_move;

	public GameObject				ui_controls_1P_joystick;					// In-game GUI for Phone, 1-player : joystick
	public PixelButton				button_1P_joystick_jump;
	public PackedSprite				button_1P_joystick_move;

	public GameObject				ui_controls_2P_arrows;						// In-game GUI for PC, 2-players
	public PixelButton				button_2P_arrows_playerLeft_jump;
	public PixelButton				button_2P_arrows_playerLeft_goLeft;
	public PixelButton				button_2P_arrows_playerLeft_goRight;
	public PackedSprite				button_2P_arrows_playerLeft_move;
	public PixelButton				button_2P_arrows_playerRight_jump;
	public PixelButton				button_2P_arrows_playerRight_goLeft;
	public PixelButton				button_2P_arrows_playerRight_goRight;
	public PackedSprite				button_2P_arrows_playerRight_move;

	public OffscreenIndicator		indicator;									// bar on each side of the screen, with an arrow-icon of the player color at the left of it.
	public RemainingTimeDisplay 	timeRemaining;								// Time remaining (game mode or round).

	//Local references to optimize code.
	protected ActualGame.GamePhase	previousPhase;								// Value of game.phase in the previous frame
	protected bool					previousMenuShown;							// Value of game.isInPause in the previous frame
	protected bool					previousScoreboardShown;					// Value of game.scoreBoard.scoreBoardIsShown in the previous frame

	//Text
	public Animation			deathIcon;										// Icon displayed when a player dies
	public Transform			textGetReady;									// GFX for the ingame text.
	public Transform			textGo;
	public Transform			textP1Wins;
	public Transform			textP2Wins;
	public Transform			textYouWin;
	public Transform			textYouLose;
	public Transform			textGameOver;
	public SpriteText			textRound;
	public Transform			textPerfectRound;
	public Transform			textAddLife;
	public Transform			textMaxLives;
	public Transform			textWellDone;
	public Transform			textNewRecord;

	private	bool initialized = false;

	/*
	 * InitializeArrows1P(mainInput)
	 * Creates the movement arrows of 1P on-screen, as buttons with ActualbuttonKind connected to the game.
	 * Args : the InputAbstraction using these arrows (for the 3-buttons case thisInputIsUsingThemNow == true)
	 */
	public void InitializeArrows1P(InputAbstraction mainInput, Color buttonColor)
	{
		// Each initializer hides the other control layouts. A wrong input type is logged and
		// leaves the buttons unbound.
		ui_controls_1P_joystick.gameObject.SetActiveRecursively(false);
		ui_controls_2P_arrows.gameObject.SetActiveRecursively(false);

		if (!(mainInput is InputTouch3Buttons))
		{
			Debug.LogError("Main input type : " + mainInput.GetType() + " ; " + mainInput);
			return;
		}

		((InputTouch3Buttons) mainInput).Initialize(button_1P_arrows_jump, button_1P_arrows_goLeft, button_1P_arrows_goRight, button_1P_arrows_move, buttonColor, this.game.hudCamera);
	}
	
	/*
	 * InitializeJoystick1P(mainInput)
	 * Creates the movement jostick of 1P on-screen, as buttons with ActualbuttonKind connected to the game.
	 * Args : the InputAbstraction using these arrows (for the 3-buttons case thisInputIsUsingThemNow == true)
	 */
	public void InitializeJoystick1P(InputAbstraction mainInput, Color buttonColor)
	{
		ui_controls_1P_arrows.gameObject.SetActiveRecursively(false);
		ui_controls_2P_arrows.gameObject.SetActiveRecursively(false);

		if (!(mainInput is InputJoystickJump))
		{
			Debug.LogError("Main input type : " + mainInput.GetType() + " ; " + mainInput);
			return;
		}

		((InputJoystickJump) mainInput).Initialize(button_1P_joystick_jump, button_1P_joystick_move, buttonColor);
	}
	
	/*
	 * InitializeArrows2P(leftInput, rightInput)
	 * Creates the movement arrows of 1P and 2P on-screen, as buttons with ActualbuttonKind connected to the game.
	 * Args : the InputAbstractions using these arrows
	 */
	public void InitializeArrows2P(InputAbstraction leftInput, InputAbstraction rightInput, Color leftButtonColor, Color rightButtonColor)
	{
		ui_controls_1P_arrows.gameObject.SetActiveRecursively(false);
		ui_controls_1P_joystick.gameObject.SetActiveRecursively(false);

		if (!(leftInput is InputTouch3Buttons) || !(rightInput is InputTouch3Buttons))
		{
			Debug.LogError("Wrong input type");
			return;
		}

		((InputTouch3Buttons) leftInput).Initialize(button_2P_arrows_playerLeft_jump, button_2P_arrows_playerLeft_goLeft, button_2P_arrows_playerLeft_goRight, button_2P_arrows_playerLeft_move, leftButtonColor, this.game.hudCamera);
		((InputTouch3Buttons) rightInput).Initialize(button_2P_arrows_playerRight_jump, button_2P_arrows_playerRight_goLeft, button_2P_arrows_playerRight_goRight, button_2P_arrows_playerRight_move, rightButtonColor, this.game.hudCamera);
	}
	
	/*
	 * DisplayCarrotBars(active)
	 * Displays all carrotBars in one move (alpha transition)
	 * Args : 1 to display, 0 to hide
	 */
	public void DisplayCarrotBars(bool active)
	{
		if (this.game.playerLocalCount == 1)
		{
			mainPlayerCarrotBar.DisplayCarrotBars(active);
		}
		else if (this.game.playerLocalCount == 2)
		{
			leftPlayerCarrotBar.DisplayCarrotBars(active);
			rightPlayerCarrotBar.DisplayCarrotBars(active);
		}
	}

	/*
	 * UpdateCarrotBars()
	 * Update carrotList from information in players.
	 */
	public void UpdateCarrotBars()
	{
		if (this.game.playerLocalCount == 1)
		{
			mainPlayerCarrotBar.SetScoreCarrotBar(this.game.playerMain.carrotIdList.Count);
		}
		else if (this.game.playerLocalCount == 2)
		{
			leftPlayerCarrotBar.SetScoreCarrotBar(this.game.playerLeft.carrotIdList.Count);
			rightPlayerCarrotBar.SetScoreCarrotBar(this.game.playerRight.carrotIdList.Count);
		}
		
	}
	
	/*
	 * DisplayRound(active)
	 * Displays the round display (only for CHunt and Surv).
	 * Args : true to display, false to hide
	 */
	public void DisplayRound(bool active)
	{
		roundBar.SetActiveRecursively(active);
	}

	/*
	 * UpdateRound()
	 * Update round from information in gameRules.
	 */
	public void UpdateRound()
	{
		// Rounds are stored from zero and shown from one; rules must be Survival here.
		roundDisplayer.Text = "Round " + (((Survival) this.game.rules).currentSurvivalRound + 1);
	}
	
	/*
	 * DisplayKills(display)
	 * Shows the bar for deathmatch scores of each player.
	 */
	public void DisplayKills(bool display)
	{
		if (deathmatchScore)
			deathmatchScore.gameObject.SetActiveRecursively(display);
	}
	
	/*
	 * DisplayTimeRemaining(display)
	 * Shows or hides the in-game display of the time remaining.
	 */
	public void DisplayTimeRemaining(bool display)
	{
		timeRemaining.gameObject.SetActiveRecursively(display);
	}
	
	public void DisplayControls(bool active)
	{
		if (this.game.playerLocalCount == 1)
		{
			switch (this.game.inputMethod)
			{
			case ActualGame.InputMethod.ArrowsLeft :
				if(ui_controls_1P_arrows)
					ui_controls_1P_arrows.SetActiveRecursively(active);
				break;
			case ActualGame.InputMethod.Joystick :
				if(ui_controls_1P_joystick)
					ui_controls_1P_joystick.SetActiveRecursively(active);
				break;
			}
			
		}
		else if (this.game.playerLocalCount == 2 && this.game.inputMethod == ActualGame.InputMethod.ArrowsLeft)
		{
			if(ui_controls_2P_arrows)
				ui_controls_2P_arrows.SetActiveRecursively(active);
		}
	}

	/*
	 *	DisplayIngameText()
	 *	Hides every text, then select which ones will be displayed, according to for how long the current phase is on and to the winner.
	 */
	public void DisplayIngameText()
	{
		//Erase all
		if (this.textGetReady != null) this.textGetReady.gameObject.active = false;
		if (this.textGo != null) this.textGo.gameObject.active = false;
		if (this.textP1Wins != null) this.textP1Wins.gameObject.active = false;
		if (this.textP2Wins != null) this.textP2Wins.gameObject.active = false;
		if (this.textYouWin != null) this.textYouWin.gameObject.active = false;
		if (this.textYouLose != null) this.textYouLose.gameObject.active = false;
		if (this.textGameOver != null) this.textGameOver.gameObject.active = false;
		if (this.textPerfectRound != null) this.textPerfectRound.gameObject.active = false;
		if (this.textAddLife != null) this.textAddLife.gameObject.active = false;
		if (this.textMaxLives != null) this.textMaxLives.gameObject.active = false;
		if (this.textWellDone != null) this.textWellDone.gameObject.active = false;
		if (this.textNewRecord != null) this.textNewRecord.gameObject.active = false;

		if (this.game.isInPause)
		{
			if (this.textRound != null) this.textRound.gameObject.SetActiveRecursively(false);
		}
		else
		{
			switch (this.game.phase) {
			case ActualGame.GamePhase.Warmup :
				// "Get ready" only appears after the phase has lasted 1 second, and never in
				// Survival, which shows the round number instead.
				if (this.textGetReady != null) this.textGetReady.gameObject.active = (Time.time - this.game.phaseStartTime) > 1f && this.game.gameMode != ActualGame.GameMode.Survival;
				if (this.textRound)
				{
					if (this.game.gameMode == ActualGame.GameMode.Survival)
					{
						this.textRound.gameObject.SetActiveRecursively(true);
						this.textRound.Text = "Round " + (((Survival) this.game.rules).currentSurvivalRound + 1);
					}
					else
					{
						this.textRound.gameObject.SetActiveRecursively(false);
					}
				}
				break ;
			case ActualGame.GamePhase.Playing :
				if (this.textRound != null) this.textRound.gameObject.SetActiveRecursively(false);
				// "Go" shows only during the first 1.5 seconds of play.
				if (this.textGo != null && this.game.gameMode != ActualGame.GameMode.Survival) this.textGo.gameObject.active = (Time.time - this.game.phaseStartTime) < 1.5f;
				break ;
			case ActualGame.GamePhase.LastPlayerAction :
				if (this.textRound != null) this.textRound.gameObject.SetActiveRecursively(false);
				if (this.game.gameMode != ActualGame.GameMode.Survival)
				{
					// The local-player checks come in this order; if the winner is none of
					// playerLeft, playerRight or playerMain, "You lose" is shown.
					if (this.game.GetWinner() == this.game.playerLeft)
					{
						if (this.textP1Wins != null) this.textP1Wins.gameObject.active = true;
					}
					else if (this.game.GetWinner() == this.game.playerRight)
					{
						if (this.textP2Wins != null) this.textP2Wins.gameObject.active = true;
					}
					else if (this.game.GetWinner() == this.game.playerMain)
					{
						if (this.textYouWin != null) this.textYouWin.gameObject.active = true;
					}
					else
					{
						if (this.textYouLose != null) this.textYouLose.gameObject.active = true;
					}
				}
				else // Survival
				{
					Survival rules = (Survival) this.game.rules;
					if (rules.IsSurvivalRoundWon())
					{
						if (rules.perfectRound)
						{
							if (this.textPerfectRound != null) this.textPerfectRound.gameObject.active = true;
							if (this.textAddLife != null) this.textAddLife.gameObject.active = rules.survivalAddLife;
							if (this.textMaxLives != null) this.textMaxLives.gameObject.active = !rules.survivalAddLife;
						}
						else
						{
							 if (this.textWellDone != null) this.textWellDone.gameObject.active = true;
						}
					}
					else
					{
						if (this.textGameOver != null) this.textGameOver.gameObject.active = true;
					}
					
					//New record !!
					if (rules.currentSurvivalRound > rules.lastRecord)
					{
						// In a won round the record text shows once per record; on a lost round it
						// shows whenever the round beats the previous record.
						if (!rules.newRecordAlreadyDisplayed || !rules.IsSurvivalRoundWon())
						{
							if (this.textNewRecord != null) this.textNewRecord.gameObject.active = true;
						}
					}
				}
				break ;
			case ActualGame.GamePhase.ScoreBoard :
				if (this.textRound != null) this.textRound.gameObject.SetActiveRecursively(false);
				break ;
			}
		}
	}
	
	void Awake()
	{
		// Starting from Initial makes the first Update refresh controls and bars whenever the game
		// is already past that phase.
		this.previousPhase = ActualGame.GamePhase.Initial;
	}

	public void Initialize()
	{
		if (this.game.gameMode != ActualGame.GameMode.Survival)
			this.roundDisplayer.gameObject.SetActiveRecursively(false);

		if (this.game.gameMode == ActualGame.GameMode.DeathMatch && this.game.playerLocalCount == 2)
			DisplayKills(true);
		// In Deathmatch the score list is shown whatever the local player count, so this also
		// covers the two-player call above.
		if (this.game.gameMode == ActualGame.GameMode.DeathMatch && deathmatchScore)
			deathmatchScore.gameObject.SetActiveRecursively(true);

		indicator.Initialize();

		this.initialized = true;
		if (this.game.gameMode == ActualGame.GameMode.Survival)
		{
			lifeBar.gameObject.active = true;
		}
		if (this.game.gameMode == ActualGame.GameMode.CarrotHunt)
		{
			if (this.game.playerLocalCount == 1)
			{
				mainPlayerCarrotBar.gameObject.active = true;
			}
			else if (this.game.playerLocalCount == 2)
			{
				leftPlayerCarrotBar.gameObject.active = true;
				rightPlayerCarrotBar.gameObject.active = true;
			}
		}
		
		if (this.game.gameMode != ActualGame.GameMode.Survival)
		{
			// Survival has no timer, so only the other modes give it the rules to read.
			this.timeRemaining.Initialize(this.game.rules);
		}
	}

	public void ShowDeathIcon(Player p)
	{
		deathIcon.gameObject.SetActiveRecursively(true);
		deathIcon.GetComponent<PackedSprite>().SetColor(p.UIColor);
		deathIcon.Play();
	}


	/*
	 * Update
	 * checks game.phase to determine which in-game text to display.
	 */
	void Update()
	{
		// Nothing runs until Initialize has been called, since mode-specific elements are not set
		// up before then.
		if (!this.initialized) return;
		
		DisplayIngameText();

		if (this.game.gameMode == ActualGame.GameMode.CarrotHunt)
		{
			UpdateCarrotBars();
		}
		else if (this.game.gameMode == ActualGame.GameMode.Survival)
		{
			UpdateRound();
		}

		// Controls, timer and per-mode bars are only switched when phase, pause or scoreboard
		// visibility change, not every frame.
		if (this.previousPhase != this.game.phase || this.previousMenuShown != this.game.isInPause || this.previousScoreboardShown != this.game.scoreBoard.scoreBoardIsShown)
		{
			this.previousPhase = this.game.phase;
			this.previousMenuShown = this.game.isInPause;
			this.previousScoreboardShown = this.game.scoreBoard.scoreBoardIsShown;
			
			// Controls stay usable during the end-of-round phase as well, and are hidden while
			// paused or while the scoreboard is open.
			if ((this.game.phase == ActualGame.GamePhase.Initial	||
			     this.game.phase == ActualGame.GamePhase.Playing	||
			     this.game.phase == ActualGame.GamePhase.LastPlayerAction)
			    && !this.game.isInPause && !this.previousScoreboardShown)
			{
				DisplayControls(true);
			}
			else
			{
				DisplayControls(false);
			}
			
			if (this.game.phase == ActualGame.GamePhase.Playing && !this.game.isInPause && this.game.gameMode != ActualGame.GameMode.Survival && !this.previousScoreboardShown)
			{
				DisplayTimeRemaining(true);
			}
			else
			{
				DisplayTimeRemaining(false);
			}

			//Displays the correct information after a phase changed.
			
			switch (this.game.gameMode)
			{
			case ActualGame.GameMode.DeathMatch :
				
				if (this.game.phase == ActualGame.GamePhase.Initial	||
				    this.game.phase == ActualGame.GamePhase.Playing	||
				    this.game.phase == ActualGame.GamePhase.LastPlayerAction)
				{
					if (!this.previousScoreboardShown)
					{
						DisplayKills(true);
					}
					else
					{
						DisplayKills(false);
					}
				}
				else
				{
					DisplayKills(false);
				}
				break;
				
			case ActualGame.GameMode.CarrotHunt :
				
				if (this.game.phase == ActualGame.GamePhase.Initial
				    || this.game.phase == ActualGame.GamePhase.Playing
				    || this.game.phase == ActualGame.GamePhase.LastPlayerAction)
				{
					if (!this.previousScoreboardShown)
					{
						DisplayCarrotBars(true);
					}
					else
					{
						DisplayCarrotBars(false);
					}
				}
				else
				{
					DisplayCarrotBars(false);
				}
				break;
				
			case ActualGame.GameMode.Survival :
				
				if (this.game.phase == ActualGame.GamePhase.Initial
				    || this.game.phase == ActualGame.GamePhase.Playing
				    || (this.game.phase == ActualGame.GamePhase.LastPlayerAction && ((Survival) this.game.rules).IsSurvivalRoundWon()))
				{
					if (!this.previousScoreboardShown)
					{
						lifeBar.DisplayLives(true);
						DisplayRound(true);
					}
					else
					{
						lifeBar.DisplayLives(false);
						DisplayRound(false);
					}
				}
				else
				{
					lifeBar.DisplayLives(false);
					DisplayRound(false);
				}
				break;
			}
		}
	}
}
