/*
 * Cell entity whose animation and base per-frame update both wait until AutoInitialize returns
 * true.
 */
using UnityEngine;

public class JumpPadEntity : CellEntity
{
	public void PlayAnim()
	{
		if (AutoInitialize() && gameObject.animation)
		{
			gameObject.animation.Play();
		}
	}

	public new void Update()
	{
		if (AutoInitialize())
			base.Update();
	}
}
