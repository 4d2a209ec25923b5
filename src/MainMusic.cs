/*
 * Drives the theme music from the game's state. Each Update takes musicTheme as the source and
 * starts playback when the game's music setting is on during the Playing phase. It stops playback
 * on pause, outside play, or in a lost survival round's last action, then steps any fade.
 * SetMusicOn sets musicOn and plays or stops, while Fade and DoFade interpolate the volume over
 * time.
 */
using UnityEngine;

public class MainMusic : MonoBehaviour
{
	protected AudioSource mainMusic;
	public AudioSource musicTheme;

	public ActualGame game;

	public bool musicOn = true;
	public float defaultVolume = 1.0f;
	private float currentVolume = 1.0f;
	private float fadeStartTime;
	private float fadeDuration;
	private float fadeEndVolume = 1.0f;
	private float fadeStartVolume;

	public void SetMusicOn(bool on)
	{
		// With no clip and no streamed main theme it returns before touching musicOn, so the flag
		// keeps its previous value.
		if (musicTheme.clip == null)
		{
			if (MusicStreamer.mainTheme == null)
				return;
			musicTheme.clip = MusicStreamer.mainTheme;
		}

		musicOn = on;

		if (on)
			Play();
		else
			Stop();
	}

	public void Play()
	{
		// Restarting resets the volume and both fade endpoints to defaultVolume, which cancels any
		// fade in progress.
		if (mainMusic != null && musicOn)
		{
			mainMusic.Play();
			mainMusic.volume = defaultVolume;
			currentVolume = defaultVolume;
			fadeStartVolume = defaultVolume;
			fadeEndVolume = defaultVolume;
		}
	}

	public void Stop()
	{
		if (mainMusic && mainMusic.isPlaying)
		{
			mainMusic.Stop();
		}
	}

	public void Fade(float duration, float targetVolume)
	{
		fadeStartVolume = currentVolume;
		fadeEndVolume = targetVolume;
		fadeDuration = duration;
		fadeStartTime = Time.time;
	}

	private void DoFade()
	{
		// The volume follows the fade after it starts and ends at the target once the window has
		// passed; a zero duration sets the target on the next frame.
		if (mainMusic && Time.time > fadeStartTime && currentVolume != fadeEndVolume)
		{
			// Fading from 1 to 0 over 2 s, at 0.5 s in: ratio 0.25, volume 0.75.
			float ratio = Mathf.Min((Time.time - fadeStartTime) / fadeDuration, 1f);
			currentVolume = fadeStartVolume * (1.0f - ratio) + fadeEndVolume * ratio;
			mainMusic.volume = currentVolume;
		}
	}

	void Start()
	{
		SetMusicOn(false);
	}

	void Update()
	{
		// Assigned here, so before the first Update mainMusic is null and the SetMusicOn(false) in
		// Start stops nothing.
		mainMusic = musicTheme;
		if (game.musicOn && !musicOn && game.phase == ActualGame.GamePhase.Playing)
		{
			SetMusicOn(true);
		}

		if (musicOn)
		{
			if (game.isInPause || (game.gameMode != ActualGame.GameMode.Survival && game.phase != ActualGame.GamePhase.Playing) || (game.gameMode == ActualGame.GameMode.Survival && (game.phase == ActualGame.GamePhase.LastPlayerAction && !((Survival)game.rules).IsSurvivalRoundWon())))
			{
				SetMusicOn(false);
			}
		}

		if (!game.musicOn && musicOn)
		{
			SetMusicOn(false);
		}

		DoFade();
	}
}
