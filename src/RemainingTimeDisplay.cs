/*
 * Shows the game's remaining time as an m:ss counter, plus a centred countdown in the last ten
 * seconds. Text, color and sound are refreshed only when the shown second changes. Each counter
 * change from 45 seconds down starts a short pulse that scales both texts up and back. Nothing
 * runs until Initialize supplies the rules.
 */
using UnityEngine;

/// <summary>
/// Display the remaining time of the game.
/// </summary>
public class RemainingTimeDisplay : MonoBehaviour
{
    protected const float animDuration = 0.3f;
    protected const float maxScale = 0.4f;

    public SpriteText display;
    public SpriteText displayCenter;
    protected GameRules rules;

    /// <summary>
    /// Starts at -1 so the first frame always writes the text.
    /// </summary>
    protected int lastTime = -1;

    protected float animStartTime = -1f;
    protected bool inAnimation;
    protected Vector3 initLocalScale;
    protected Vector3 initLocalScaleCenter;
    public AudioSource beepSound;
    public AudioSource timesUpSound;

    /// <summary>
    /// Initialization from rules.
    /// </summary>
    /// <param name="rules"></param>
    public void Initialize(GameRules rules)
    {
        this.rules = rules;
    }

    /// <summary>
    /// Start an 'scale-up' animation.
    /// </summary>
    protected void StartAnimation()
    {
        animStartTime = Time.time;
        // Restarting during a pulse keeps the scale captured before it, so pulses do not compound.
        if (!inAnimation)
        {
            initLocalScale = display.transform.localScale;
            initLocalScaleCenter = displayCenter.transform.localScale;
            inAnimation = true;
        }
    }

	/// <summary>
    /// Update this instance.
	/// </summary>
    void Update()
    {
        if (rules == null)
        {
            return;
        }

        float remaining = rules.GetRemainingTime();

        // If the game is finished, disable the display.
        if (remaining < 0 || rules.game.phase != ActualGame.GamePhase.Playing)
        {
            display.renderer.enabled = false;
            return;
        }
	    // Subtracting 0.8 makes the shown second tick early: remaining 10.5 shows 10, 0.9 shows 1,
	    // and anything at or below 0.8 shows 0.
	    int time = (int) Mathf.Ceil(remaining - 0.8f);
        if (lastTime != time)
        {
            lastTime = time;
            if (time >= 0)
            {
                // 75 seconds gives 1:15 and 65 gives 1:05.
                display.Text = "" + time / 60 + ":" + (time % 60 > 9 ? "" : "0") + time % 60;
                display.renderer.enabled = true;
                if (time <= 45)
                {
                    StartAnimation();
                }
                display.SetColor(time <= 15 ? Color.red : Color.white);
            }
            else
            {
                display.renderer.enabled = false;
            }
            // Reached once per value because of the lastTime check, so each sound plays once per
            // shown second.
            if (time == 0)
            {
                displayCenter.Text = "Time's up !";
                displayCenter.SetColor(Color.white);
                if (rules.game.FXSoundOn)
                    timesUpSound.Play();
            }
            else if (time > 0 && time <= 10)
            {
                displayCenter.Text = "" + time + " second" + (time > 1 ? "s" : "");
                displayCenter.renderer.enabled = true;
                displayCenter.SetColor(Color.red);
                if (rules.game.FXSoundOn)
                    beepSound.Play();
            }
            else
            {
                displayCenter.renderer.enabled = false;
            }
        }

        // If in animation, scale the display.
        if (Time.time - animStartTime < animDuration)
        {
            // Triangle pulse over 0.3 seconds: the scale grows linearly to 1.4 times (1.2 for the
            // centre text) at 0.15 seconds, then shrinks back.
            if (Time.time - animStartTime < animDuration / 2)
            {
                display.transform.localScale = initLocalScale * (1 + maxScale * 2 * (Time.time - animStartTime) / (animDuration));
                displayCenter.transform.localScale = initLocalScaleCenter * (1 + 0.2f * 2 * (Time.time - animStartTime) / (animDuration));
            }
            else
            {
                display.transform.localScale = initLocalScale * (1 + maxScale * (2 - 2 * (Time.time - animStartTime) / (animDuration)));
                displayCenter.transform.localScale = initLocalScaleCenter * (1 + 0.2f * (2 - 2 * (Time.time - animStartTime) / (animDuration)));
            }
      
        }
        else
        {
            // Restores the exact captured scale once the pulse ends.
            if (inAnimation)
            {
                display.transform.localScale = initLocalScale;
                displayCenter.transform.localScale = initLocalScaleCenter;
                inAnimation = false;
            }
        }
    }
}
