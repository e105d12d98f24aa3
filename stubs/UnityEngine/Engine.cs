// Stand-in for the Unity engine's Time, Input, KeyCode, Screen, Debug, LayerMask, AsyncOperation,
// Application and RenderSettings (UnityEngine), and the host's handle on the engine stand-in
// (Engine). Nothing of the project calls Engine; a host (the example, the tests) registers
// scenes, prefabs, layers and the resources folder, sets the input and steps frames, as the
// engine itself would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static List<GameObject> objects = new List<GameObject>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<float, Action>> timers = new List<KeyValuePair<float, Action>>();
		static List<Object> doomed = new List<Object>();
		static List<KeyValuePair<string, AsyncOperation>> pendingScenes = new List<KeyValuePair<string, AsyncOperation>>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static Dictionary<string, int> layers = new Dictionary<string, int>();
		internal static string resourcesFolder;
		internal static bool BuildingAsset;
		/// <summary>What the code logged (Debug.Log and friends), for the host to show.</summary>
		public static readonly List<string> Log = new List<string>();

		/// <summary>Forgets every object, scene, prefab and setting: a fresh engine.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear(); coroutines.Clear(); timers.Clear(); doomed.Clear(); pendingScenes.Clear(); scenes.Clear();
			resources.Clear(); layers.Clear(); Log.Clear(); Graphics.Drawn.Clear();
			layers["Default"] = 0;
			resourcesFolder = null;
			Time.Reset(); Input.Reset();
			Application.loadedLevelName = "";
			// Unity gives each application its own persistent folder; here a reset points it at
			// the system temp folder, until the host calls SetPersistentDataPath.
			Application.persistentDataPath = System.IO.Path.GetTempPath();
			RenderSettings.ambientLight = Color.white;
			Everyplay.Reset();
			IMobileSdkAdsUnityPlugin.IMobile.HideIcons();
		}

		static Engine() { Reset(); }

		public static void AddLayer(string name, int number) { layers[name] = number; }
		public static void SetResourcesFolder(string folder) { resourcesFolder = folder; }
		public static void SetPersistentDataPath(string folder) { Application.persistentDataPath = folder; }
		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		public static void RegisterResource(string path, Object asset) { resources[path] = asset; }

		/// <summary>Builds an asset (a prefab): its objects are outside the scene and get no messages.</summary>
		public static T Asset<T>(Func<T> build)
		{
			bool was = BuildingAsset;
			BuildingAsset = true;
			try { return build(); } finally { BuildingAsset = was; }
		}
		public static GameObject Prefab(string resourcePath, Func<GameObject> build)
		{
			GameObject go = Asset(build);
			resources[resourcePath] = go;
			return go;
		}

		/// <summary>Opens a scene alone, as the first scene of the program.</summary>
		public static void LoadLevel(string name)
		{
			Application.loadedLevelName = name;
			scenes[name]();
		}

		/// <summary>Sets a field of a component (public or not), as the editor's inspector does.</summary>
		public static void Set(object target, string field, object value) { FieldOf(target.GetType(), field).SetValue(target, value); }
		static FieldInfo FieldOf(Type type, string field)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			throw new MissingFieldException(type.Name, field);
		}

		/// <summary>A button: calls the public method on the components of the active object at the path.</summary>
		public static bool Click(string path, string method)
		{
			GameObject go = GameObject.Find(path);
			if (go == null) return false;
			bool found = false;
			foreach (Component c in go.components.ToList())
			{
				MethodInfo m = c.GetType().GetMethod(method, Type.EmptyTypes);
				if (m != null && c is MonoBehaviour) { m.Invoke(c, null); found = true; }
			}
			return found;
		}

		// ---- input -------------------------------------------------------------------------
		public static void SetTouch(bool down, float x, float y)
		{
			if (down && !Input.mouseHeld) Input.mouseDown = true;
			Input.mouseHeld = down;
			Input.mousePosition = new Vector3(x, y, 0);
		}
		public static void PressKey(KeyCode key) { Input.keysDown.Add(key); }

		// ---- the frame ---------------------------------------------------------------------
		/// <summary>Runs one frame of dt seconds: what the host destroyed between frames, scene
		/// loads, Start, FixedUpdate (not while time stands still), Update, invokes and coroutines,
		/// LateUpdate, then the destructions that are due.</summary>
		public static void Step(float dt)
		{
			DestroyDoomed();
			Time.Advance(dt);
			foreach (var load in pendingScenes.ToList())
			{
				pendingScenes.Remove(load);
				scenes[load.Key]();
				load.Value.isDone = true;
			}
			foreach (Behaviour b in Behaviours()) if (!b.started && IsLive(b)) { b.started = true; Call(b, "Start", null); }
			if (Time.timeScale > 0) Broadcast("FixedUpdate");
			Broadcast("Update");
			foreach (var timer in timers.ToList())
				if (timer.Key <= Time.time) { timers.Remove(timer); timer.Value(); }
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done || !co.owner || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); co.done = true; continue; }
				if ((co.waitFor != null && !co.waitFor.done) || co.resumeAt > Time.time) continue;
				co.waitFor = null;
				Advance(co);
			}
			Broadcast("LateUpdate");
			DestroyDoomed();
			Input.EndFrame();
		}

		/// <summary>Runs frames of dt until the given real time has passed.</summary>
		public static void Run(float seconds, float dt = 1f / 30f)
		{
			float end = Time.realtimeSinceStartup + seconds - dt * 0.01f;
			while (Time.realtimeSinceStartup < end) Step(dt);
		}

		/// <summary>Sends a message to every live behaviour, as the engine does each frame.</summary>
		public static void Broadcast(string message, object arg = null)
		{
			foreach (Behaviour b in Behaviours()) if (IsLive(b) && b.started) Call(b, message, arg);
		}

		static List<Behaviour> Behaviours()
		{
			return Live().SelectMany(go => go.components.OfType<Behaviour>()).ToList();
		}
		static bool IsLive(Behaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		internal static IEnumerable<GameObject> Live() { return objects.Where(o => !o.destroyed && !o.asset).ToList(); }
		internal static void Register(GameObject go) { objects.Add(go); }

		// ---- messages ----------------------------------------------------------------------
		static Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		/// <summary>Calls a method by name, private or not, the most derived first, as the engine does.</summary>
		internal static object Call(Component c, string name, object arg)
		{
			string key = c.GetType().FullName + ":" + name;
			MethodInfo m;
			if (!methodCache.TryGetValue(key, out m))
			{
				for (Type t = c.GetType(); t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name);
				methodCache[key] = m;
			}
			if (m == null) return null;
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
			try { return m.Invoke(c, args); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
		}

		internal static void Wake(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null) return;
			if (!b.awoken) { b.awoken = true; Call(b, "Awake", null); }
			if (b.enabled && !b.live && !b.destroyed && b.gameObject.activeInHierarchy) Enable(b);
		}
		internal static void Enable(Behaviour b) { b.live = true; Call(b, "OnEnable", null); }
		internal static void Disable(Behaviour b)
		{
			if (!b.live) return;
			b.live = false;
			Call(b, "OnDisable", null);
		}

		internal static void Activate(GameObject go)
		{
			if (go.asset) return;
			foreach (Component c in go.components.ToList()) if (go.activeInHierarchy) Wake(c);
			foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Activate(child.gameObject);
		}
		internal static void Deactivate(GameObject go)
		{
			if (go.asset) return;
			foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Deactivate(child.gameObject);
			foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
			{
				Disable(b);
				if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b);
			}
		}

		// ---- coroutines and invokes --------------------------------------------------------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}
		static void Advance(Coroutine co)
		{
			while (co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				if (!top.MoveNext()) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				Coroutine inner = y as Coroutine;
				if (inner != null) { if (inner.done) continue; co.waitFor = inner; return; }
				WaitForSeconds wait = y as WaitForSeconds;
				if (wait != null) co.resumeAt = Time.time + wait.seconds;
				return;
			}
			co.done = true;
			coroutines.Remove(co);
		}
		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner).ToList()) { co.done = true; coroutines.Remove(co); }
		}
		internal static void Invoke(MonoBehaviour owner, string name, float time)
		{
			After(time, () => { if (owner) Call(owner, name, null); });
		}
		/// <summary>Runs an action once the given seconds of game time have passed.</summary>
		static void After(float seconds, Action action)
		{
			timers.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
		}

		// ---- scenes ------------------------------------------------------------------------
		internal static AsyncOperation LoadAdditive(string name)
		{
			var op = new AsyncOperation();
			pendingScenes.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		// ---- destruction -------------------------------------------------------------------
		/// <summary>Destroy: the object goes at the end of the frame in which it is due.</summary>
		internal static void DestroyLater(Object obj, float t)
		{
			if (!obj) return;
			if (t <= 0) doomed.Add(obj); else After(t, () => doomed.Add(obj));
		}
		static void DestroyDoomed()
		{
			List<Object> due = doomed.ToList();
			doomed.Clear();
			foreach (Object obj in due) DestroyNow(obj);
		}
		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			GameObject go = obj as GameObject;
			if (go == null)
			{
				Component c = (Component)obj;
				EndComponent(c);
				c.gameObject.components.Remove(c);
				return;
			}
			foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
			foreach (Component c in go.components.ToList()) EndComponent(c);
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			go.destroyed = true;
			objects.Remove(go);
		}
		static void EndComponent(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null && !c.gameObject.asset)
			{
				Disable(b);
				if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b);
				if (b.awoken) Call(b, "OnDestroy", null);
			}
			c.destroyed = true;
		}

		// ---- instantiation -----------------------------------------------------------------
		internal static Object Clone(Object original)
		{
			Component asComponent = original as Component;
			GameObject source = asComponent != null ? asComponent.gameObject : (GameObject)original;
			var map = new Dictionary<object, object>();
			bool was = BuildingAsset;
			BuildingAsset = true;
			GameObject copy;
			try { copy = CloneTree(source, map); } finally { BuildingAsset = was; }
			copy.name = source.name + "(Clone)";
			copy.transform.localPosition = source.transform.position;
			copy.transform.localRotation = source.transform.rotation;
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
			foreach (GameObject go in map.Values.OfType<GameObject>()) go.asset = BuildingAsset;
			if (copy.activeInHierarchy) Activate(copy);
			return asComponent != null ? (Object)map[asComponent] : copy;
		}
		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag, isStatic = source.isStatic };
			if (!source.activeSelf) copy.SetActive(false);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = copy.AddRaw(c.GetType());
				map[c] = cc;
				if (c is Behaviour && !((Behaviour)c).enabled) Set(cc, "enabledSelf", false);
			}
			foreach (Transform child in source.transform)
			{
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.parent = copy.transform;
				cc.transform.localPosition = child.localPosition;
				cc.transform.localRotation = child.localRotation;
				cc.transform.localScale = child.localScale;
			}
			return copy;
		}

		/// <summary>Copies what the engine would serialize: public and [SerializeField] fields of
		/// plain, engine-object and list types; references into the cloned hierarchy follow it.</summary>
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (f.IsNotSerialized || !Serializable(f.FieldType)) continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
		}
		static bool Serializable(Type t)
		{
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			// Unity also copies fields of [Serializable] class types. Here only value types,
			// strings, engine objects and arrays or lists of these are copied, so any other field
			// of a clone keeps the value its new component's initializer gave it.
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
		}
		static object Remap(object value, Dictionary<object, object> map)
		{
			object mapped;
			if (value is Object && map.TryGetValue(value, out mapped)) return mapped;
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			IList list = value as IList;
			if (list != null)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object o in list) copy.Add(Remap(o, map));
				return copy;
			}
			return value;
		}
	}

	/// <summary>Game time follows timeScale; real time does not.</summary>
	public static class Time
	{
		public static float timeScale = 1f;
		public static float deltaTime { get; private set; }
		public static float fixedDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		internal static void Reset() { deltaTime = fixedDeltaTime = time = realtimeSinceStartup = 0; timeScale = 1f; }
		internal static void Advance(float dt)
		{
			// In Unity fixedDeltaTime is a separate fixed-step setting, and FixedUpdate may run
			// several times or not at all in a frame. Here it equals the frame's scaled dt, and
			// Step runs FixedUpdate once per frame. So AddForce changes velocity by F / m times
			// this frame's dt; for example, F = 2, m = 1, dt = 0.1 gives 0.2.
			deltaTime = fixedDeltaTime = dt * timeScale;
			time += deltaTime;
			// Unity reads the wall clock. Here real time counts only the unscaled dt passed to
			// Step, so no real time passes between frames.
			realtimeSinceStartup += dt;
		}
	}

	/// <summary>
	/// Unity defines many keys; only these three exist here.
	/// </summary>
	public enum KeyCode { Escape, Home, Menu }

	public static class Input
	{
		internal static bool mouseHeld, mouseDown;
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; internal set; }
		internal static void Reset() { mouseHeld = mouseDown = false; keysDown.Clear(); mousePosition = Vector3.zero; }
		internal static void EndFrame() { mouseDown = false; keysDown.Clear(); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		/// <summary>
		/// Only the left button (0) is reported, unlike Unity, which also reports buttons 1 and 2.
		/// Presses come from Engine.SetTouch, and the "down" state lasts only for the frame in
		/// which the touch began, because EndFrame clears it.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 1136 by 640 and is writable, unlike Unity, where these are
		/// read-only and follow the actual screen or window.
		/// </summary>
		public static int width = 1136;
		public static int height = 640;
	}

	public static class Debug
	{
		/// <summary>
		/// Unity writes to its console; here each message goes to Engine.Log for the host. A null
		/// message is logged as "Null", and an error gets an "error: " prefix.
		/// </summary>
		public static void Log(object message) { Engine.Log.Add(message == null ? "Null" : message.ToString()); }
		public static void LogError(object message) { Engine.Log.Add("error: " + message); }
		public static void Break() { Engine.Log.Add("break"); }
	}

	public struct LayerMask
	{
		public static int NameToLayer(string layerName)
		{
			int layer;
			return layerName != null && Engine.layers.TryGetValue(layerName, out layer) ? layer : -1;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public static class Application
	{
		public static string loadedLevelName { get; internal set; }
		public static string persistentDataPath { get; internal set; }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return Engine.LoadAdditive(levelName); }
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
	}
}
