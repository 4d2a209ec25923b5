using UnityEngine;

static class StartMenuScene
{
	public static void Build() { }
}
