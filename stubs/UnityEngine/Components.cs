// Stand-in for Unity's built-in components that the scripts in src/ drive: Camera, Renderer and Material,
// Animation, AudioSource and the particle components. They keep their state (colour, clip, playing
// animation, camera settings) and draw or play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fov = 60f;
		public float orthographicSize = 5f;
		public Color backgroundColor = Color.black;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
	}

	public class Material : Object
	{
		public readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Color GetColor(string property)
		{
			return properties.TryGetValue(property, out object c) && c is Color ? (Color)c : Color.white;
		}
		public void SetColor(string property, Color color) { properties[property] = color; }
		public void SetFloat(string property, float value) { properties[property] = value; }
		public void SetMatrix(string property, Matrix4x4 value) { properties[property] = value; }
		public void SetTexture(string property, Texture value) { properties[property] = value; }
		public void SetVector(string property, Vector4 value) { properties[property] = value; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		[System.NonSerialized] Material own;
		/// <summary>Each renderer gets its own material on first use, as in Unity.</summary>
		public Material material
		{
			get { return own ?? (own = new Material { name = name }); }
			set { own = value; }
		}
		public Matrix4x4 localToWorldMatrix { get { return new Matrix4x4(); } }
	}

	public class ParticleRenderer : Renderer { }

	public class ParticleEmitter : Component
	{
		public bool emit;
	}

	public enum WrapMode { Once = 1, Loop = 2, ClampForever = 8 }

	public class AnimationState
	{
		public string name;
		public float speed = 1f;
		public WrapMode wrapMode;
	}

	public class Animation : Behaviour
	{
		public string clip = "";
		public WrapMode wrapMode;
		public bool isPlaying;
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				// Any name gives a state here, made on first use, unlike Unity, which returns null
				// for a clip the Animation does not have.
				if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState { name = name };
				return s;
			}
		}
		public void Play() { isPlaying = true; }
		/// <summary>
		/// Empty here, unlike Unity, which rewinds the animations.
		/// </summary>
		public void Rewind() { }
		public void Stop() { isPlaying = false; }
		public void CrossFade(string animation) { clip = animation; isPlaying = true; }
		public void CrossFade(string animation, float fadeLength) { CrossFade(animation); }
		/// <summary>
		/// Plays at once here, unlike Unity, which starts it after the current animation ends.
		/// </summary>
		public void CrossFadeQueued(string animation) { CrossFade(animation); }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
}
