// Stand-in for the sprite and text GUI plug-in kit the scripts use (SpriteText, PackedSprite/AutoSpriteBase,
// UITextField, UIManager). Each keeps its state (text, colour, playing animation) and draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
	public float width = 1f;
	public float height = 1f;
	public Camera renderCamera;
	public Color color = Color.white;
	public void SetColor(Color c) { color = c; }
}

public class SpriteText : SpriteRoot
{
	public string Text = "";
}

public class AutoSpriteBase : SpriteRoot
{
	/// <summary>The animation (state) names, in index order.</summary>
	public List<string> states = new List<string>();
	public int defaultAnim;
	public bool playAnimOnStart;
	public string playingAnim = "";

	public int GetStateIndex(string stateName) { return states.IndexOf(stateName); }
	public void PlayAnim(string anim) { playingAnim = anim; }
	public void PlayAnim(int index) { playingAnim = index >= 0 && index < states.Count ? states[index] : index.ToString(); }

	void Start()
	{
		if (playAnimOnStart) PlayAnim(defaultAnim);
	}
}

public class PackedSprite : AutoSpriteBase { }

public class UITextField : SpriteRoot
{
	public string Text = "";
}

public class UIManager : MonoBehaviour
{
	/// <summary>The control that keyboard input goes to; the host's "type" command writes into it.</summary>
	public UITextField FocusObject;
}
