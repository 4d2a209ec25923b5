// Stand-in for Unity's services as the scripts in src/ use them: Time, Input, Screen, Application, Debug,
// PlayerPrefs, Resources, WWW, GUI, and their enums. The host program sets input and the platform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public static class Time
	{
		/// <summary>The fixed length of a frame, in seconds.</summary>
		public const float Step = 1f / 30f;
		public static float time { get; private set; }
		public static float deltaTime { get { return Step; } }
		public static int frameCount { get; private set; }
		internal static void Advance() { frameCount++; time = frameCount * Step; }
		internal static void Reset() { frameCount = 0; time = 0f; }
	}

	public enum KeyCode
	{
		None, Return, KeypadEnter, Escape, Space, Tab, Menu, Hash,
		UpArrow, DownArrow, LeftArrow, RightArrow, LeftControl,
		Alpha1, Alpha2, Alpha3, Alpha4, A, D, E, P, S, W,
		JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		static readonly List<Touch> touchList = new List<Touch>();
		static readonly bool[] mouse = new bool[3];

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetMouseButton(int button) { return mouse[button]; }
		public static Vector3 mousePosition { get; private set; }
		public static Touch[] touches { get { return touchList.ToArray(); } }
		public static int touchCount { get { return touchList.Count; } }
		public static DeviceOrientation deviceOrientation = DeviceOrientation.LandscapeLeft;

		// ---- set by the host ----
		public static void PressKey(KeyCode key) { if (held.Add(key)) down.Add(key); }
		public static void ReleaseKey(KeyCode key) { held.Remove(key); }
		/// <summary>Puts a finger (or the left mouse button) down, or moves it, at a screen point.</summary>
		public static void Press(Vector2 position, bool touch)
		{
			if (!touch)
			{
				mousePosition = new Vector3(position.x, position.y, 0f);
				mouse[0] = true;
				return;
			}
			Touch t = new Touch { position = position, phase = touchList.Count == 0 ? TouchPhase.Began : TouchPhase.Moved };
			touchList.Clear();
			touchList.Add(t);
		}
		/// <summary>Lifts the finger (it reports Ended for one frame) or the mouse button.</summary>
		public static void Release()
		{
			mouse[0] = false;
			for (int i = 0; i < touchList.Count; i++)
			{
				Touch t = touchList[i];
				t.phase = TouchPhase.Ended;
				touchList[i] = t;
			}
		}

		internal static void NextFrame()
		{
			down.Clear();
			touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < touchList.Count; i++)
			{
				Touch t = touchList[i];
				t.phase = TouchPhase.Stationary;
				touchList[i] = t;
			}
		}
	}

	public static class Screen
	{
		public static int width = 800;
		public static int height = 480;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout;
	}

	public enum RuntimePlatform
	{
		OSXEditor, OSXWebPlayer, WindowsWebPlayer, WindowsEditor,
		IPhonePlayer, Android, LinuxPlayer
	}

	public static class Application
	{
		/// <summary>Set by the host from its platform setting; never an editor.</summary>
		public static RuntimePlatform platform = RuntimePlatform.Android;
		/// <summary>The player's data folder; like a player's, it exists.</summary>
		public static string dataPath = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Data")).FullName;
		public static string loadedLevelName { get; internal set; }
		public static void LoadLevel(string name) { Engine.RequestLoad(name, false); }
		public static void LoadLevelAdditive(string name) { Engine.RequestLoad(name, true); }
		public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
		public static void Quit()
		{
			Console.WriteLine("[Application.Quit]");
			Engine.QuitRequested = true;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	/// <summary>Kept in a file, like a device's preferences, in the folder that GAME_PREFS_DIR names: one file per
	/// platform, as each device has its own.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_PREFS_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-prefs");
				return Path.Combine(dir, "playerprefs-" + Application.platform + ".txt");
			}
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						string value = Uri.UnescapeDataString(p[2]);
						string key = Uri.UnescapeDataString(p[1]);
						if (p[0] == "i") values[key] = int.Parse(value);
						else if (p[0] == "f") values[key] = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
						else values[key] = value;
					}
				return values;
			}
		}

		/// <summary>Forgets what is in memory; the next read loads the file again (a new run of the program).</summary>
		public static void Reload() { values = null; }

		static T Get<T>(string key, T defaultValue)
		{
			return Values.TryGetValue(key, out object v) && v is T ? (T)v : defaultValue;
		}
		static void Set(string key, object value) { Values[key] = value; Save(); }

		public static int GetInt(string key) { return Get(key, 0); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static string GetString(string key) { return Get(key, ""); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

		static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, Values.Select(kv =>
				(kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t" +
				Uri.EscapeDataString(kv.Value is float ? ((float)kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString())));
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}
	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class Mesh : Object { }
	public class AudioClip : Object { }

	public static class Resources
	{
		/// <summary>Reads Resources/&lt;path&gt;.txt beside the program; null when it is missing.</summary>
		public static Object Load(string path, Type type)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path.TrimStart('/') + ".txt");
			if (type != typeof(TextAsset) || !File.Exists(file)) return null;
			return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
		}
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> all = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				all.Add(go);
				all.AddRange(go.components);
			}
			return all.Where(type.IsInstanceOfType).ToArray();
		}
	}

	/// <summary>A real HTTP GET in the background. GAME_WEB_HOST (http://127.0.0.1:8765 when unset) names the server
	/// on this machine that stands in for the game's web hosts: the request goes there with the same path.</summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		readonly Task<string> task;
		/// <summary>Requests not answered yet: the host gives them real time.</summary>
		internal static int inFlight;
		public WWW(string url)
		{
			string host = Environment.GetEnvironmentVariable("GAME_WEB_HOST");
			if (string.IsNullOrEmpty(host)) host = "http://127.0.0.1:8765";
			url = host.TrimEnd('/') + new Uri(url).PathAndQuery;
			Interlocked.Increment(ref inFlight);
			task = Task.Run(async () =>
			{
				try { return await client.GetStringAsync(url); }
				finally { Interlocked.Decrement(ref inFlight); }
			});
		}
		public bool isDone { get { return task.IsCompleted; } }
		public string error
		{
			get { return task.IsCompleted && !task.IsCompletedSuccessfully ? task.Exception.GetBaseException().Message : null; }
		}
		public string text { get { return task.IsCompletedSuccessfully ? task.Result : ""; } }
	}

	public static class GUI
	{
		public static string TextField(Rect position, string text, int maxLength) { return text; }
	}
}
