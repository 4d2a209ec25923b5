/*
 * Cell entity that initializes itself every frame and plays its animation on request.
 */
using UnityEngine;

public class TeleportEntity : CellEntity
{
	public TeleportEntity()
	{
	}

	public void PlayAnim()
	{
		if( AutoInitialize() && gameObject.animation ) {
			gameObject.animation.Play();
		}
	}

	public void Update()
	{
		AutoInitialize();
	}
}
