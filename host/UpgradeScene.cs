using UnityEngine;

static class UpgradeScene
{
	public static void Build() { }
}
