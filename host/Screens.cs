// Where things are on the screen, for the host's tap command, and what is on it, for show.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static class Screens
{
	/// <summary>The screen point at the middle of a button, measured the way its own hit test measures it.</summary>
	public static Vector2? PointOf(GameObject go)
	{
		PixelButton pb = go.GetComponent<PixelButton>();
		if (pb && pb.cam && pb.packedSprite) return Ortho(pb.cam.GetComponent<Camera>(), go);
		// A menu rabbit's touch test fills in its InputRegion around the rabbit, through the menu camera.
		Rabbit rabbit = go.GetComponent<Rabbit>();
		StartMenu menu = rabbit && rabbit.world ? rabbit.world.game as StartMenu : null;
		if (menu) rabbit.isTouched(menu.cam);
		InputRegion region = go.GetComponent<InputRegion>();
		if (region)
		{
			// Button and ButtonSprite work out their region when they are tested.
			bool wasEnabled = true;
			if (region is Button) { wasEnabled = ((Button)region).buttonEnabled; ((Button)region).buttonEnabled = true; }
			if (region is ButtonSprite) { wasEnabled = ((ButtonSprite)region).buttonEnabled; ((ButtonSprite)region).buttonEnabled = true; }
			region.IsTouched();
			if (region is Button) ((Button)region).buttonEnabled = wasEnabled;
			if (region is ButtonSprite) ((ButtonSprite)region).buttonEnabled = wasEnabled;
			return new Vector2((region.posx + region.sizex / 2) * Screen.width, (region.posy + region.sizey / 2) * Screen.height);
		}
		SpriteRoot sprite = go.GetComponent<SpriteRoot>();
		if (sprite && sprite.renderCamera) return Ortho(sprite.renderCamera, go);
		return null;
	}

	/// <summary>Where an orthographic camera shows the object.</summary>
	static Vector2 Ortho(Camera c, GameObject go)
	{
		float aspect = (float)Screen.width / Screen.height;
		Vector3 p = go.transform.position - c.transform.position;
		return new Vector2((p.x + c.orthographicSize * aspect) / (2 * c.orthographicSize * aspect) * Screen.width,
			(p.y + c.orthographicSize) / (2 * c.orthographicSize) * Screen.height);
	}

	/// <summary>The active object of that name (a clone's "(Clone)" may be left off): the first one on screen, else
	/// the first one.</summary>
	public static GameObject Find(string name)
	{
		GameObject first = null;
		foreach (GameObject go in Engine.SceneObjects())
		{
			if (!go.active || go.name != name && go.name != name + "(Clone)") continue;
			first = first ?? go;
			Vector2? p = PointOf(go);
			if (p != null && p.Value.x > 0 && p.Value.x < Screen.width && p.Value.y > 0 && p.Value.y < Screen.height) return go;
		}
		return first;
	}

	static string Path(GameObject go)
	{
		return go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
	}

	/// <summary>One line per active object that shows text, digits or a sprite state.</summary>
	public static IEnumerable<string> Describe()
	{
		foreach (GameObject go in Engine.SceneObjects())
		{
			if (!go.active) continue;
			List<string> parts = new List<string>();
			SpriteText text = go.GetComponent<SpriteText>();
			if (text && !string.IsNullOrEmpty(text.Text)) parts.Add("text \"" + text.Text + "\"");
			UITextField field = go.GetComponent<UITextField>();
			if (field) parts.Add("field \"" + field.Text + "\"");
			TextDisplayer digits = go.GetComponent<TextDisplayer>();
			if (digits && !string.IsNullOrEmpty(digits.currentValue)) parts.Add("value \"" + digits.currentValue + "\"");
			PixelTextDisplayer pdigits = go.GetComponent<PixelTextDisplayer>();
			if (pdigits && !string.IsNullOrEmpty(pdigits.currentValue)) parts.Add("value \"" + pdigits.currentValue + "\"");
			PackedSprite sprite = go.GetComponent<PackedSprite>();
			if (sprite && sprite.playingAnim != "") parts.Add("sprite " + sprite.playingAnim);
			// Icons whose picture the game picks by a number set on the button (_r), not by text.
			Button icon = go.GetComponent<Button>();
			HostEntry row = go.transform.parent ? go.transform.parent.GetComponent<HostEntry>() : null;
			if (icon && (go.name == "Summary_Mode" || row && (icon == row.mode || icon == row.map))) parts.Add("picture " + icon._r);
			if (parts.Count > 0) yield return Path(go) + ": " + string.Join(", ", parts);
		}
	}
}
