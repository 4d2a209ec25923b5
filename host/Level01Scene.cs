using UnityEngine;

static class Level01Scene
{
	public static void Build() { }
}
