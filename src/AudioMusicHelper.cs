/*
 * Moves this object toward the average position of the local players who are in the game.
 * AudioRandom separately plays one randomly picked sound on Start, unless a game exists with
 * effects sound off.
 */
using UnityEngine;

public class AudioListenerLocator : MonoBehaviour
{
	public GameIF game;
	public bool initialized;
	public Vector3 moveSpeed = new Vector3(5, 5, 5);
	
	public void Start()
	{
		game = GameIF.GetGame();
	}
	
	/// <summary>
	/// Uses the same filter as GetLocalRabbitCenter: the player is non-null, local and in game.
	/// </summary>
	public int GetLocalRabbitCount()
	{
		int nb = 0;
		foreach (Player p in game.playerList)
		{
			if (p != null && p.local && p.isInGame)
			{
				nb++;
				continue;
			}
		}
		return nb;
	}
	
	/// <summary>
	/// Averages only x and y, since the sum is a Vector2, so z is always 0. Example: players at (2,
	/// 4) and (6, 8) give (4, 6, 0). With no match it returns (10, 10, 0).
	/// </summary>
	public Vector3 GetLocalRabbitCenter()
	{
		Vector2 barycenter = new Vector3(0, 0);
		int nb = 0;
		foreach (Player p in game.playerList)
		{
			if (p != null && p.local && p.isInGame)
			{
				nb++;
				barycenter += p.GetPos();
				continue;
			}
		}
			
		
		if (nb == 0) // non devrait jamais arriver !!!
			return new Vector3(10, 10, 0);
		
		barycenter /= nb;
		return new Vector3(barycenter.x, barycenter.y, 0);
	}
	
	/// <summary>
	/// On the first frame with a game it snaps to the center. After that it follows a single player
	/// exactly, closes part of the gap when there are several, and stays still when there are none.
	/// </summary>
	private void Update ()
	{
		if (game == null)
			return;
		
		if (!initialized)
		{
			transform.position = GetLocalRabbitCenter();
			initialized = true;
			return;
		}
		
		int nbRabbits = GetLocalRabbitCount();
		
		if (nbRabbits == 1)
		{
			transform.position = GetLocalRabbitCenter();
		}
		else if (nbRabbits > 1)
		{
			Vector3 barycenter = GetLocalRabbitCenter();
			
			Vector3 dif = barycenter - transform.position;
			// The gap on each axis is scaled by speed times frame time. Example: gap 2, speed 5
			// and a 0.02 s frame move 0.2 this frame.
			dif.x *= moveSpeed.x * Time.deltaTime;
			dif.y *= moveSpeed.y * Time.deltaTime;
			dif.z *= moveSpeed.z * Time.deltaTime;
			
			transform.position += dif;
		}
	}
}

public class AudioRandom : MonoBehaviour
{
	public System.Collections.Generic.List<AudioSource> audioSources = new System.Collections.Generic.List<AudioSource>();
	
	private void Start()
	{
		if (audioSources.Count == 0)
			return;
		
		System.Random random = new System.Random();
		int soundNb = random.Next(audioSources.Count);
		
		GameIF game = GameIF.GetGame();
		
		if (game && !game.FXSoundOn)
			return;
		
		// With no game the chosen sound plays, since effects sound is only checked when a game
		// exists.
		if (audioSources[soundNb] != null && (!game || game.FXSoundOn))
			audioSources[soundNb].Play();
	}
}
