// Helpers for the scene builders: they create what the Unity editor would have saved in a scene or prefab.
using UnityEngine;

static class Make
{
	public static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, z);
		go.active = active;
		return go;
	}

	public static T Add<T>(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f, bool active = true) where T : Component, new()
	{
		return Obj(name, parent, x, y, z, active).AddComponent<T>();
	}

	/// <summary>A sprite with named animation states (blank art).</summary>
	public static PackedSprite Sprite(GameObject go, params string[] states)
	{
		PackedSprite s = go.AddComponent<PackedSprite>();
		s.states.AddRange(states);
		return s;
	}

	public static SpriteText Text(string name, Transform parent, float x = 0f, float y = 0f, bool active = true)
	{
		return Add<SpriteText>(name, parent, x, y, 0f, active);
	}

	public static T Prefab<T>(T obj) where T : Object { return Engine.MakePrefab(obj); }

	/// <summary>An orthographic camera such as the HUD's: PixelButtons measure against it.</summary>
	public static Camera OrthoCamera(string name, float size = 5f)
	{
		Camera c = Add<Camera>(name, null, 0f, 0f, -10f);
		c.orthographicSize = size;
		return c;
	}

	/// <summary>A self-polled pixel button (or tick box) with its sprite states, seen by an orthographic camera.</summary>
	public static T Pixel<T>(string name, Transform parent, Camera cam, float x, float y, float w, float h, params string[] states) where T : PixelButton, new()
	{
		GameObject go = Obj(name, parent, x, y);
		T b = go.AddComponent<T>();
		b.packedSprite = Sprite(go, states);
		b.packedSprite.width = w;
		b.packedSprite.height = h;
		b.cam = cam.transform;
		return b;
	}
}
