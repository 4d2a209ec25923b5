/*
 * Fades two full-screen black overlays by changing their material alpha. The first goes fully
 * black while the connection counts down to cancelling the game or while help is open. The second
 * dims to 0.6 behind the score board, the pause menu and the waiting phase. Update polls game
 * state every frame and calls the matching fade methods, each guarded by a flag so only a change
 * of state starts a transition. Transitions run from the current alpha, so an interrupted fade
 * continues from where it stood.
 */
using UnityEngine;

/// <summary>
/// Full screen overlay.
/// Transition to black OR transition to scoreboard.
/// </summary>
public class ScreenOverlay : MonoBehaviour
{
    /// <summary>
    /// Internal class : one overlay.
    /// </summary>
    public class Overlay
    {
        /// <summary>
        /// True while a transition runs; Update does nothing for this overlay otherwise.
        /// </summary>
        bool activated = false;
        float targetAlpha;
        float startTime;
        Material currentMaterial;
        GameObject overlayObject;
        float defaultAlpha = 1.0f;
        float transitionDuration = 3;
        ActualGame game;
        bool scoreBoardActivated;
        bool helpActive;
        /// <summary>
        /// Whether the overlay was last faded towards black; starts true to match the black
        /// overlay's initial alpha of 1.
        /// </summary>
        bool on = true;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenOverlay+Overlay"/> class.
        /// </summary>
        /// <param name="overlayObject">Overlay object (background image).</param>
        /// <param name="initialAlpha">Initial alpha (= transparency).</param>
        public Overlay(GameObject overlayObject, float initialAlpha, ActualGame game)
        {
            this.overlayObject = overlayObject;
            this.game = game;
            currentMaterial = overlayObject.renderer.material;
            startTime = Time.time;
            SetAlpha(initialAlpha);
        }

        /// <summary>
        /// Sets the alpha of the background image.
        /// </summary>
        /// <param name="alpha">Alpha.</param>
        public void SetAlpha(float alpha)
        {
            if (currentMaterial)
            {
                // The color is black, so alpha alone sets how dark the screen is.
                currentMaterial.SetColor("_Color", new Color(0,0,0,alpha));
            }
        }

        public void fadeToScoreBoard()
        {
            if (!scoreBoardActivated)
            {
                scoreBoardActivated = true;

                activated = true;
                overlayObject.active = true;
                // Starts from the current alpha rather than a fixed value.
                defaultAlpha = currentMaterial.GetColor("_Color").a;
                targetAlpha = 0.6f;
                startTime = Time.time;
                transitionDuration = 0.5f;
            }
        }

        public void fadeFromScoreBoard()
        {
            if (scoreBoardActivated)
            {
                scoreBoardActivated = false;
                

                activated = true;
                overlayObject.active = true;
                defaultAlpha = currentMaterial.GetColor("_Color").a;
                targetAlpha = 0.0f;
                startTime = Time.time;
                transitionDuration = 0.5f;
            }
        }

        public void fadeOff()
        {
            if (on)
            {
                on = false;

                activated = true;
                overlayObject.active = true;
                defaultAlpha = currentMaterial.GetColor("_Color").a;
                targetAlpha = 0.0f;
                startTime = Time.time;
                transitionDuration = 1.5f;
            }
        }

        /// <summary>
        /// The duration is read only when the fade starts, since later calls while on is set change
        /// nothing.
        /// </summary>
        public void fadeOn(float duration)
        {
            if (!on)
            {
                on = true;

                activated = true;
                overlayObject.active = true;
                defaultAlpha = currentMaterial.GetColor("_Color").a;
                targetAlpha = 1.0f;
                startTime = Time.time;
                transitionDuration = duration;
            }
        }

        public void fadeToHelp()
        {
            if (!helpActive)
            {

                helpActive = true;

                activated = true;
                overlayObject.active = true;
                defaultAlpha = currentMaterial.GetColor("_Color").a;
                targetAlpha = 1.0f;
                startTime = Time.time;
                transitionDuration = 0.2f;
            }
        }

        public void fadeFromHelp()
        {
            if (helpActive)
            {
                // Cleared at once when leaving help, before the fade finishes.
                game.pauseMenu.helpOverlayIsBlack = false;

                helpActive = false;

                activated = true;
                overlayObject.active = true;
                defaultAlpha = currentMaterial.GetColor("_Color").a;
                targetAlpha = 0.0f;
                startTime = Time.time;
                transitionDuration = 0.2f;
            }
        }


        public void Update()
        {
            if (currentMaterial && activated)
            {
                // startTime is only ever set to Time.time, so this branch is never reached.
                if (Time.time < startTime)
                {
                    SetAlpha(defaultAlpha);
                }
                else if (Time.time < startTime + transitionDuration)
                {
                    // Linear blend: fading from 1 to 0 over 1.5 seconds gives 0.5 after 0.75
                    // seconds.
                    float interpolation = (Time.time - startTime) / transitionDuration;
                    SetAlpha(interpolation * targetAlpha + (1-interpolation) * defaultAlpha);
                }
                else
                {
                    SetAlpha(targetAlpha);
                    activated = false;
                    // Tells the pause menu the help background is fully black.
                    if (helpActive && targetAlpha == 1.0f)
                    {
                        game.pauseMenu.helpOverlayIsBlack = true;
                    }
                    if (targetAlpha == 0.0f)
                    {
                        // A fully transparent overlay is deactivated.
                        overlayObject.active = false;
                    }
                }
            }
        }
    }

    public ActualGame game;

    /// <summary>
    /// The black overlay game object.
    /// </summary>
    public GameObject blackOverlayObject;
    /// <summary>
    /// The score board overlay game object.
    /// </summary>
    public GameObject scoreBoardOverlayObject;

    // Overlays.
    protected Overlay blackOverlay;
    protected Overlay scoreBoardOverlay;

    private int skipFrames = 3;

    /// <summary>
    /// Awaked this instance.
    /// Initialization.
    /// </summary>
    public void Awake()
    {
        if (!game)
        {
            Debug.LogError("No game associated to the screen overlay");
            game = GameIF.GetGame() as ActualGame;
        }
        // The black overlay starts opaque and the score board overlay transparent.
        blackOverlay = new Overlay(blackOverlayObject, 1, game);
        scoreBoardOverlay = new Overlay(scoreBoardOverlayObject, 0, game);
    }

    /// <summary>
    /// Enables the black overlay.
    /// </summary>
    public void EnableBlackOverlay()
    {
        blackOverlay.SetAlpha(1);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    public void Update()
    {
        // For the first three frames no fade starts, so the screen stays black.
        if (skipFrames != 0)
        {
            skipFrames --;
            return;
        }
        if (Connection.GetConnection().timeBeforeCancelGame > 0)
        {
            // fadeOn takes the duration only when it starts, so the fade lasts the countdown
            // remaining at that moment.
            blackOverlay.fadeOn(Connection.GetConnection().timeBeforeCancelGame);
        }
        else
        {
            blackOverlay.fadeOff();
        }
        //Si dans le tableau des scores ou bien attente de fin d'anim
        if (game.phase == ActualGame.GamePhase.ScoreBoard || game.phase == ActualGame.GamePhase.Waiting || game.isInPause || game.scoreBoard.scoreBoardIsShown)
        {
            scoreBoardOverlay.fadeToScoreBoard();
        }
        else
        {
            scoreBoardOverlay.fadeFromScoreBoard();
        }

        // Help fades use the same overlay as the connection fade and run after it, so a help
        // transition started in the same frame replaces its target and timing.
        if (game.isInPause && game.pauseMenu.helpDisplayed)
        {
            blackOverlay.fadeToHelp();
        }
        else
        {
            blackOverlay.fadeFromHelp();
        }
        // Both overlays advance here after their targets are set for this frame.
        blackOverlay.Update();
        scoreBoardOverlay.Update();
    }


}
