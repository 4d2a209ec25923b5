/*
 * A pause panel that slides along the camera's y axis between a hidden height of -35 and a shown
 * height of -14. It accelerates as it moves. activate marks the game paused and starts the slide
 * in. desactivate only restores the pause button; the panel then slides out on its own. When the
 * panel reaches the hidden height, Update calls Unpause, which clears the pause flag, brings back
 * the ambient sounds and deactivates the object, and it shows the score board if one was
 * requested. The buttons are enabled only after the panel is in place and every touch has been
 * released. ToggleControls swaps the main player's input object and the matching HUD.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    public ActualGame game;

    public float appearTime = 0.5f;
    /// <summary>
    /// Units per second squared, used in both directions.
    /// </summary>
    private float acceleration = 200;
    private float activeVerticalPosition = -14;
    private float inactiveVerticalPosition = -35;
    protected bool activated;
    /// <summary>
    /// Starts true so that Update's one-time enabling can fire after the first slide in.
    /// </summary>
    protected bool buttonsDisabled = true;

    /// <summary>
    /// Requested by the score button; consumed by Update once the panel is fully hidden.
    /// </summary>
    protected bool showScoreBoard;

    public bool helpDisplayed = false;

    public PixelButton restartButton;
    public PixelButton backToMenuButton;
    public PixelButton helpButton;
    public PixelTickBox toggleFxButton;
    public PixelTickBox toggleMusicButton;
    public PixelButton showScoreButton;
    public PixelButton resumeButton;
    
    public SpriteText ipText;

    public RotateButtonPixel controlsButton;

    public PixelButton pauseButton;

    /// <summary>
    /// While true, an activated panel slides out instead of staying up.
    /// </summary>
    public bool showingScoreOnPause = false;
    public bool helpOverlayIsBlack = false;

    public void Initialize()
    {
        this.gameObject.SetActiveRecursively(false);

        if (restartButton)
        {
            // Only the host can restart; clients get a greyed button with no action.
            if (game.isServer)
            {
                restartButton.Initialize(new StartMenu.Action(game.Restart));
            }
            else
            {
                restartButton.Initialize(null);
                restartButton.SetStyle(StartMenu.ButtonStyle.Disabled);
                restartButton.Enable(false);
            }
        }
        if (backToMenuButton)
        {
            backToMenuButton.Initialize(new StartMenu.Action(GoBackToMenu));
        }
        if (helpButton)
        {
            helpButton.Initialize(new StartMenu.Action(displayHelp));
        }
        if (toggleFxButton)
        {
            // Each tick box starts checked only when its pref equals 1.
            toggleFxButton.Initialize(PlayerPrefs.GetInt("FX_SOUND") == 1, new StartMenu.Action(game.ToggleFXSound));
        }
        if (toggleMusicButton)
        {
            toggleMusicButton.Initialize(PlayerPrefs.GetInt("MUSIC") == 1, new StartMenu.Action(game.ToggleMusic));
        }
        if (showScoreButton)
        {
            showScoreButton.Initialize(new StartMenu.Action(showScoreOnPause));
        }
        if (resumeButton)
        {
            resumeButton.Initialize(new StartMenu.Action(Resume));
        }

        if (pauseButton)
        {
            pauseButton.Initialize(new StartMenu.Action(Pause));
        }

        if(controlsButton)
        {
            // Index 1 when arrows are stored; anything else, including no pref, selects joystick.
            this.controlsButton.Initialize(new string[] { "Joystick", "Arrows" }, PlayerPrefs.GetString("CONTROLS") == "CONTROLS_ARROWS_LEFT" ? 1 : 0, new StartMenu.Action(ToggleControls));
        }

        // Switching controls is offered only to a single local player who is not on keyboard;
        // EnableButtons applies the same rule.
        if (game.playerLocalCount != 1 || game.inputMethod == ActualGame.InputMethod.Keyboard)
        {
            this.controlsButton.SetStyle(StartMenu.ButtonStyle.Disabled);
        }

        // Buttons start off; Update enables them once the panel has slid in.
        this.EnableButtons(false);

        if(game.isServer && game.onlineGame)
        {
            this.ipText.Text = "IP (" + (Network.HavePublicAddress() ? "public" : "local") + "): " + Network.player.ipAddress;
        }
    }

    public void ToggleControls()
    {
        // "Joystick" stores the joystick pref; any other choice stores the arrows pref.
        PlayerPrefs.SetString("CONTROLS", this.controlsButton.getChoice() == "Joystick" ? "CONTROLS_JOYSTICK" : (this.controlsButton.getChoice() == "Arrows") ? "CONTROLS_ARROWS_LEFT" : "CONTROLS_ARROWS_LEFT");

        // The old input object is destroyed before the new one is made, so the main player never
        // holds two. The HUD is then rebound to the new object.
        Destroy(game.playerMain.input.gameObject);

        if (PlayerPrefs.GetString("CONTROLS") == "CONTROLS_JOYSTICK")
        {
            game.playerMain.input = (InputAbstraction)Instantiate(game.input_1P_joystick);
            game.playerMain.input.name = "Input joystick";

            this.game.hud.InitializeJoystick1P(game.playerMain.input, game.playerMain.UIColor);
            game.inputMethod = ActualGame.InputMethod.Joystick;
        }
        else
        {
            game.playerMain.input = (InputAbstraction)Instantiate(game.input_1P_arrowsLeft);
            this.game.hud.InitializeArrows1P(game.playerMain.input, game.playerMain.UIColor);
            game.playerMain.input.name = "Input arrows";

            game.inputMethod = ActualGame.InputMethod.ArrowsLeft;
        }

    }

    public void Resume()
    {
        // Only starts the slide out; the pause flag is cleared later, when Update finds the panel
        // hidden and calls Unpause.
        if (this.game.isInPause)
        {
            this.desactivate();
        }
    }

    public void Pause()
    {
        this.activate();

        // Ambient sounds stop at once; Unpause restores them only when FX sound is on.
        foreach (GameObject go in game.ambientSoundGameObject)
        {
            if (go != null)
            {
                go.active = false;
            }
        }
    }

    public void Unpause()
    {
        // Update calls this every frame while the panel is hidden; the guard makes only the first
        // call act.
        if (!this.game.isInPause)
        {
            return;
        }
        this.game.isInPause = false;
        if (game.FXSoundOn)
        {
            foreach (GameObject go in this.game.ambientSoundGameObject)
            {
                go.active = true;
            }
        }
        // Deactivating the object stops this Update until the next activate.
        this.gameObject.SetActiveRecursively(false);
    }


    public void showScoreOnPause()
    {
        this.desactivate();
        this.showScoreBoard = true;
    }

    public void ResumeGame()
    {
        // Unpause deactivates the object right away, so this path skips the slide-out animation.
        this.desactivate();
        this.Unpause();
    }

    public void GoBackToMenu()
    {
        if (this.game.rules != null)
        {
            this.game.rules.QuitGame();
        }
        // The leave is flagged as clean before the fade starts.
        Connection.GetConnection().gameCleanlyLeft = true;
        Connection.GetConnection().FadeOffToQuitGame();
    }


    public void activate()
    {
        // Clears any score request left over from an earlier pause.
        this.showScoreBoard = false;

        this.game.isInPause = true;
        this.gameObject.SetActiveRecursively(true);

        if (!game.isServer || !game.onlineGame)
        {
            ipText.gameObject.SetActiveRecursively(false);
        }
        this.activated = true;
        // The pause button is hidden and disabled while the panel is up; desactivate brings it
        // back once.
        this.pauseButton.Enable(false);
        this.pauseButton.gameObject.active = false;

        this.game.scoreBoard.SetScoreBoard(ScoreBoard.State.Hidden,true);

        // Shows the frame for the stored control scheme: 1 for arrows, 0 otherwise.
        this.controlsButton.packedSprite.PlayAnim(PlayerPrefs.GetString("CONTROLS") == "CONTROLS_ARROWS_LEFT" ? 1 : 0);
    }


    public void desactivate()
    {
        if (this.activated)
        {
            this.activated = false;
            this.pauseButton.Enable(true);
            this.pauseButton.gameObject.active = true;
            this.pauseButton.packedSprite.PlayAnim("Pause");
        }
    }

    public void EnableButtons(bool enable)
    {
        if (game.isServer)
        {
            this.restartButton.Enable(enable);
        }
        this.backToMenuButton.Enable(enable);
        this.helpButton.Enable(enable);
        this.toggleMusicButton.Enable(enable);
        this.toggleFxButton.Enable(enable);
        this.showScoreButton.Enable(enable);
        this.resumeButton.Enable(enable);

        // Tracked so that Update re-enables the buttons only once after each disable.
        this.buttonsDisabled = !enable;

        this.controlsButton.Enable((game.playerLocalCount == 1 && game.inputMethod != ActualGame.InputMethod.Keyboard) ? enable : false);
    }

    public void HideButtons()
    {
        this.restartButton.gameObject.active = false;
        this.backToMenuButton.gameObject.active = false;
        this.helpButton.gameObject.active = false;
        this.toggleMusicButton.gameObject.active = false;
        this.toggleFxButton.gameObject.active = false;
        this.showScoreButton.gameObject.active = false;
        this.resumeButton.gameObject.active = false;

    }

    public void ShowButtons()
    {
        this.restartButton.gameObject.active = true;
        this.backToMenuButton.gameObject.active = true;
        this.helpButton.gameObject.active = true;
        this.toggleMusicButton.gameObject.active = true;
        this.toggleFxButton.gameObject.active = true;
        this.showScoreButton.gameObject.active = true;
        this.resumeButton.gameObject.active = true;
    }


    public void displayHelp()
    {
        this.helpDisplayed = true;
        // Marks the input as held so the tap that opened help does not close it; the next fresh
        // press hides help.
        this.touched = true;
        EnableButtons(false);
    }

    private bool touched;

    void Update()
    {
        // touched follows whether any touch or the left mouse button is down. A press that starts
        // while help is shown hides help.
        if (Input.touchCount == 0 && !Input.GetMouseButton(0))
        {
            touched = false;
        }
        else
        {
            if (!touched)
            {
                if (this.helpDisplayed)
                {
                    this.helpDisplayed = false;
                }
            }

            touched = true;

        }

        // Enabling needs help hidden, no input held, buttons still off, the panel active and at
        // its shown height, and the connection's cancel countdown at or below zero.
        if (!this.helpDisplayed 
            && !touched && this.buttonsDisabled && this.activated)
        {
            if (this.transform.localPosition.y >= activeVerticalPosition 
                && Connection.GetConnection().timeBeforeCancelGame <= 0)
            {
                this.EnableButtons(true);
            }
        }

        if (this.activated && !this.showingScoreOnPause)
        {
            if (this.transform.localPosition.y < activeVerticalPosition)
            {
                // Speed grows by 200 per second; with a 0.02 s frame the first step is 4 × 0.02 =
                // 0.08. The step is capped at the remaining distance, so the panel stops exactly
                // at the shown height.
                this.verticalSpeed += acceleration * Time.deltaTime;
                this.transform.Translate(0, Mathf.Min(this.verticalSpeed * Time.deltaTime, activeVerticalPosition - this.transform.localPosition.y), 0, game.playerCamera.transform);
            }
            else
            {
                this.verticalSpeed = 0;
            }
        }
        else
        {
            if (this.transform.localPosition.y > inactiveVerticalPosition)
            {
                // Upward speed left over from sliding in is dropped, so the panel starts falling
                // straight away.
                if (this.transform.localPosition.y > activeVerticalPosition && this.verticalSpeed > 0)
                {
                    this.verticalSpeed = 0;
                }
                this.verticalSpeed -= acceleration * Time.deltaTime;
                // The step is limited to the remaining distance, so the panel does not pass the
                // hidden height.
                this.transform.Translate(0, Mathf.Max(this.verticalSpeed * Time.deltaTime, inactiveVerticalPosition - this.transform.localPosition.y), 0, game.playerCamera.transform);
            }
            else
            {
                // Once hidden: unpause, then show any score board that was requested.
                this.Unpause();
                if (this.showScoreBoard)
                {
                    this.game.scoreBoard.ShowOnPause();
                    this.showScoreBoard = false;
                }
                this.verticalSpeed = 0;
            }
        }

    }

    float verticalSpeed;
}
