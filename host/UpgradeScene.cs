// The "Upgrade" scene, loaded over the start menu (shared/game-map.md §2.5): "UpgradeScreen" with its balance
// text and its three pixel buttons (offers, buy, back) on a HUD camera of its own. The buttons keep to the
// bottom of the screen, where the menu's panels have none.
using UnityEngine;
using W = MenuWidgets;

static class UpgradeScene
{
	public static void Build()
	{
		Camera hud = Make.OrthoCamera("Upgrade Hud Camera");
		UpgradeScreen screen = Make.Add<UpgradeScreen>("UpgradeScreen");
		Transform t = screen.transform;
		W.Text("Upgrade_Title", t, 0f, 3f, "Upgrade to the full version: custom games, all options");
		screen.tapjoyPoints = Make.Text("Upgrade_Balance", t, 0f, 1.5f);
		screen.tapjoyButton = Button("Button_Upgrade_Tapjoy", t, hud, -5f, "Free offers");
		screen.buyButton = Button("Button_Upgrade_Buy", t, hud, 0f, "Buy");
		screen.backButton = Button("Button_Upgrade_Back", t, hud, 5f, "Back");
	}

	static PixelButton Button(string name, Transform parent, Camera hud, float x, string label)
	{
		PixelButton b = Make.Pixel<PixelButton>(name, parent, hud, x, -4f, 3.5f, 1.2f);
		W.Label(b.gameObject, label);
		return b;
	}
}
