// Builder helpers for the menu's widgets, as the scripts in src/ take them apart: sprite buttons, box buttons,
// digit displays, numerical, rotate and tick-box buttons. Positions are local to the parent (a panel spans
// x 0..22, y 0..16); art is blank, a label is a SpriteText on the object itself.
using UnityEngine;

static class MenuWidgets
{
	/// <summary>A SpriteText that labels an object (what `show` prints for it).</summary>
	public static GameObject Label(GameObject go, string text)
	{
		if (text != null) go.AddComponent<SpriteText>().Text = text;
		return go;
	}

	/// <summary>A text on its own object.</summary>
	public static SpriteText Text(string name, Transform parent, float x, float y, string text, bool active = true)
	{
		SpriteText t = Make.Text(name, parent, x, y, active);
		t.Text = text;
		return t;
	}

	/// <summary>A sprite button (ButtonSprite): centred on its place, packedSprite.width x height.</summary>
	public static T Sprite<T>(string name, Transform parent, float x, float y, float w, float h, string label, params string[] states) where T : ButtonSprite, new()
	{
		GameObject go = Make.Obj(name, parent, x, y);
		Label(go, label);
		T b = go.AddComponent<T>();
		b.packedSprite = Make.Sprite(go, states);
		b.packedSprite.width = w;
		b.packedSprite.height = h;
		return b;
	}

	public static ButtonSprite Sprite(string name, Transform parent, float x, float y, float w, float h, string label, params string[] states)
	{
		return Sprite<ButtonSprite>(name, parent, x, y, w, h, label, states);
	}

	/// <summary>A box button (Button): its pivot is the bottom-left corner and its scale is its size; the
	/// shader's colours live on its renderer's material.</summary>
	public static Button Box(string name, Transform parent, float x, float y, float w, float h, string label = null, bool active = true)
	{
		GameObject go = Make.Obj(name, parent, x, y, 0f, active);
		go.transform.localScale = new Vector3(w, h, 0.1f);
		Label(go, label);
		go.AddComponent<Renderer>();
		return go.AddComponent<Button>();
	}

	/// <summary>A digit display: children "Text01".."Text0N", each a box button that draws one character (its _r).</summary>
	public static T Digits<T>(string name, Transform parent, float x, float y, int slots) where T : TextDisplayer, new()
	{
		T d = Make.Add<T>(name, parent, x, y);
		d.nbSlots = slots;
		for (int i = 1; i <= slots; i++) Box("Text0" + i, d.transform, 0.75f * (i - 1), 0f, 0.7f, 1f);
		return d;
	}

	public static TextDisplayer Digits(string name, Transform parent, float x, float y, int slots)
	{
		return Digits<TextDisplayer>(name, parent, x, y, slots);
	}

	/// <summary>A value chooser: "-" and "+" sprite buttons around a digit display "TextDisplayer&lt;slots&gt;".</summary>
	public static NumericalButton Numerical(string name, Transform parent, float x, float y, string label, int slots)
	{
		GameObject go = Make.Obj(name, parent, x, y);
		Label(go, label);
		NumericalButton n = go.AddComponent<NumericalButton>();
		n.nbSlots = slots;
		n.leftButtonSprite = Sprite(name + "_Less", go.transform, -2.2f, 0f, 1.2f, 1.2f, "-");
		n.rightButtonSprite = Sprite(name + "_More", go.transform, 2.2f, 0f, 1.2f, 1.2f, "+");
		Digits("TextDisplayer" + slots, go.transform, -0.75f * slots / 2f, -0.5f, slots);
		return n;
	}

	/// <summary>A rotating choice: "&lt;" and "&gt;" sprite buttons around a display whose sprite states are the choices.</summary>
	public static RotateButtonSprite Rotate(string name, Transform parent, float x, float y, string label, params string[] states)
	{
		GameObject go = Make.Obj(name, parent, x, y);
		Label(go, label);
		RotateButtonSprite r = go.AddComponent<RotateButtonSprite>();
		r.leftButton = Sprite(name + "_Left", go.transform, -2.4f, 0f, 1.2f, 1.2f, "<");
		r.rightButton = Sprite(name + "_Right", go.transform, 2.4f, 0f, 1.2f, 1.2f, ">");
		r.display = Sprite(name + "_Display", go.transform, 0f, 0f, 3f, 1.4f, null, states);
		r.packedSprite = r.display.packedSprite;
		return r;
	}

	/// <summary>A tick box: sprite state 0 is "Off", 1 is "On".</summary>
	public static TickBoxSprite TickBox(string name, Transform parent, float x, float y, string label)
	{
		return Sprite<TickBoxSprite>(name, parent, x, y, 1.4f, 1.4f, label, "Off", "On");
	}

	/// <summary>Deactivates an object and everything below it (Unity 3: each object has its own flag).</summary>
	public static GameObject Hidden(GameObject go)
	{
		go.SetActiveRecursively(false);
		return go;
	}
}
