// Stand-in for the Unity player loop: the list of scene objects, script messages called by name in Unity's
// order (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDestroy, ...), Instantiate, Destroy and scenes.
// The host program (host/) registers a builder per scene and calls Frame() once per frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static readonly List<KeyValuePair<float, Object>> pendingDestroy = new List<KeyValuePair<float, Object>>();
		static readonly List<KeyValuePair<string, bool>> pendingLoads = new List<KeyValuePair<string, bool>>();
		static int loading;
		static readonly List<GameObject> loadedDuringBuild = new List<GameObject>();

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;
		/// <summary>Called on the main thread at the start of each frame (the network stand-in delivers here).</summary>
		public static event Action BeforeFrame;

		/// <summary>Every live object of the scene (not prefabs), for the host's display and tests.</summary>
		public static List<GameObject> SceneObjects()
		{
			return objects.FindAll(go => !go.destroyed && !go.isPrefab);
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			if (loading > 0) loadedDuringBuild.Add(go);
		}

		/// <summary>Marks an object tree as a prefab: kept out of the scene, it gets no messages.</summary>
		public static T MakePrefab<T>(T obj) where T : Object
		{
			GameObject go = obj as GameObject ?? (obj as Component).gameObject;
			foreach (Transform t in go.transform.Tree())
			{
				t.gameObject.isPrefab = true;
				t.gameObject.dontDestroy = true;
				loadedDuringBuild.Remove(t.gameObject);
			}
			return obj;
		}

		public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }

		internal static void RequestLoad(string name, bool additive)
		{
			pendingLoads.Add(new KeyValuePair<string, bool>(name, additive));
		}

		/// <summary>Loads a scene now (the host's first scene, or a queued load at the end of a frame).</summary>
		public static void LoadScene(string name, bool additive)
		{
			if (!sceneBuilders.TryGetValue(name, out Action build))
			{
				Debug.LogError("Scene '" + name + "' is not registered");
				return;
			}
			if (!additive)
				foreach (GameObject go in SceneObjects())
					if (go.transform._parent == null && !go.transform.root.gameObject.dontDestroy) DestroyNow(go);
			Console.WriteLine("[scene] " + (additive ? "LoadLevelAdditive " : "LoadLevel ") + name);
			Application.loadedLevelName = name;
			loading++;
			try { build(); }
			finally { loading--; }
			List<GameObject> built = new List<GameObject>(loadedDuringBuild);
			loadedDuringBuild.Clear();
			Wake(built);
		}

		static void Wake(List<GameObject> list)
		{
			foreach (GameObject go in list)
				if (go.activeSelf && !go.destroyed && !go.isPrefab) AwakeObject(go);
			foreach (GameObject go in list)
				if (go.activeSelf && !go.destroyed && !go.isPrefab) EnableObject(go);
		}

		static void AwakeObject(GameObject go)
		{
			go.awoken = true;
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
				if (!mb.awoken && !mb.destroyed) { mb.awoken = true; Call(mb, "Awake"); }
		}

		static void EnableObject(GameObject go)
		{
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
				if (mb.enabled && !mb.enabledCalled && !mb.destroyed && go.activeSelf)
				{
					mb.enabledCalled = true;
					Call(mb, "OnEnable");
				}
		}

		internal static void ActiveChanged(GameObject go)
		{
			if (go.isPrefab || loading > 0 && loadedDuringBuild.Contains(go)) return;
			if (go.activeSelf)
			{
				AwakeObject(go);
				EnableObject(go);
			}
			else
				foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
					if (mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.gameObject.activeSelf || mb.gameObject.isPrefab || !mb.awoken) return;
			if (mb.enabled) EnableObject(mb.gameObject);
			else if (mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
		}

		internal static void ComponentAdded(Component c)
		{
			GameObject go = c.gameObject;
			if (go.isPrefab || loading > 0 && loadedDuringBuild.Contains(go) || !go.activeSelf) return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) { mb.awoken = true; Call(mb, "Awake"); EnableObject(go); }
		}

		// ---- messages ----
		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

		static MethodInfo Method(Type type, string name)
		{
			if (methodCache.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name);
			methodCache[(type, name)] = m;
			return m;
		}

		/// <summary>Calls a script message by name; an exception is printed, as Unity logs it, and the frame goes on.</summary>
		public static bool Call(Component target, string message, params object[] args)
		{
			MethodInfo m = Method(target.GetType(), message);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] a = ps.Length == 0 ? null : args.Take(ps.Length).ToArray();
			if (a != null && a.Length < ps.Length) return false;
			try { m.Invoke(target, a); }
			catch (TargetInvocationException e) { Debug.LogError("Exception in " + target.GetType().Name + "." + message + ": " + e.InnerException); }
			return true;
		}

		/// <summary>Sends a message to every enabled script of every active scene object.</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (!mb.destroyed && mb.gameObject.activeSelf && mb.enabled) Call(mb, message, args);
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in SceneObjects())
				if (go.activeSelf)
					foreach (Component c in go.components)
						if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list;
		}

		/// <summary>Runs one frame: Start, Update, LateUpdate, OnGUI, then destroys and scene loads; advances Time.</summary>
		public static void Frame()
		{
			BeforeFrame?.Invoke();
			List<MonoBehaviour> list = Behaviours();
			foreach (MonoBehaviour mb in list)
				if (Live(mb) && !mb.started) { mb.started = true; Call(mb, "Start"); }
			foreach (MonoBehaviour mb in list)
				if (Live(mb) && mb.started) Call(mb, "Update");
			foreach (MonoBehaviour mb in Behaviours())
				if (Live(mb) && mb.started) Call(mb, "LateUpdate");
			// OnGUI runs once per frame here, unlike Unity, which calls it at least twice a frame,
			// for layout and for repaint.
			foreach (MonoBehaviour mb in Behaviours())
				if (Live(mb) && mb.started) Call(mb, "OnGUI");
			EndOfFrame();
			Input.NextFrame();
			Time.Advance();
		}

		static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeSelf && !mb.gameObject.destroyed; }

		static void EndOfFrame()
		{
			foreach (var p in pendingDestroy.ToArray())
				if (p.Key <= Time.time)
				{
					pendingDestroy.Remove(p);
					DestroyNow(p.Value);
				}
			while (pendingLoads.Count > 0)
			{
				var load = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				LoadScene(load.Key, load.Value);
			}
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (ReferenceEquals(obj, null)) return;
			pendingDestroy.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go == null)
			{
				Component c = (Component)obj;
				// Destroying a Transform destroys its whole object here, unlike Unity, which
				// refuses and logs an error.
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				if (c is MonoBehaviour && c.gameObject.activeSelf && ((MonoBehaviour)c).awoken) Call(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			foreach (Transform t in go.transform.Tree().Reverse())
			{
				GameObject g = t.gameObject;
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) Call(c, "OnDestroy");
				foreach (Component c in g.components) c.destroyed = true;
				g.destroyed = true;
				objects.Remove(g);
			}
			if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform);
		}

		/// <summary>Destroys everything, prefabs included (the host's reset between runs).</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) if (go.transform._parent == null) DestroyNow(go);
			objects.Clear(); pendingDestroy.Clear(); pendingLoads.Clear(); loadedDuringBuild.Clear();
			QuitRequested = false;
			Time.Reset();
		}

		// ---- Instantiate ----
		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(src, null, map);
			clone.name = src.name + "(Clone)";
			if (position.HasValue) clone.transform.localPosition = position.Value;
			if (rotation.HasValue) clone.transform.localRotation = rotation.Value;
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			List<GameObject> made = clone.transform.Tree().Select(t => t.gameObject).ToList();
			// During a scene build the clone is not woken here; it wakes with the rest of the
			// scene after the builder returns. Unity's Instantiate calls Awake before it returns.
			if (loading == 0) Wake(made);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.activeSelf = src.activeSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform._parent = parent;
			if (parent != null) parent.children.Add(go.transform);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.children)
				CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		static readonly HashSet<Type> baseTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			// Engine and plug-in components keep all their state; a script copies what Unity serializes: public fields.
			bool stub = from.GetType().Assembly.GetName().Name != "Game";
			if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
			for (Type t = from.GetType(); t != null && !baseTypes.Contains(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					// A script's private field marked SerializeField is not copied here, unlike
					// Unity, which serializes it as it does public fields.
					if (!(stub || f.IsPublic) || !Serializable(f.FieldType)) continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType) return t.Namespace == "UnityEngine";
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			// Unity serializes a [Serializable] class of the scripts' own, never a library's (no dictionary, set or queue).
			return t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			// A null field of a serializable class of the scripts stays null in the clone here,
			// whereas Unity's serializer fills it with a new instance.
			if (value == null) return null;
			if (value is Object)
				return map.TryGetValue((Object)value, out Object mapped) ? mapped : value;
			if (value is Array)
			{
				Array a = (Array)value;
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
				return copy;
			}
			if (value is System.Collections.IList && value.GetType().IsGenericType)
			{
				System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(value.GetType());
				foreach (object o in (System.Collections.IList)value) list.Add(Remap(o, map));
				return list;
			}
			if (value.GetType().IsClass && !(value is string))
			{
				// A serializable class is copied by value, its public fields as a script's.
				object copy = Activator.CreateInstance(value.GetType(), true);
				foreach (FieldInfo f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
					if (!f.IsInitOnly && !f.IsNotSerialized && Serializable(f.FieldType)) f.SetValue(copy, Remap(f.GetValue(value), map));
				return copy;
			}
			return value;
		}
	}
}
