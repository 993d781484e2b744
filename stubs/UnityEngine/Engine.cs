// Stand-in for Unity's player loop (not a Unity API): scene building, frames, Awake/Start/Update, timers, destruction.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine {
	public static partial class Engine {
		internal class Timer {
			public MonoBehaviour target;
			public string method;
			public float due, rate;
		}

		/// <summary>Builds the named scene; set by the Player.</summary>
		public static Action<string> sceneBuilder;
		/// <summary>Raised at the start of every frame.</summary>
		public static event Action frameStart;
		/// <summary>Raised by Reset so other stand-ins clear their static state.</summary>
		public static event Action reset;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<Timer> timers = new List<Timer>();
		private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		private static readonly Dictionary<string, MethodInfo[]> methods = new Dictionary<string, MethodInfo[]>();
		private static bool building;
		internal static string pendingLevel;

		/// <summary>A GameObject outside the scene: never found, updated or awoken; Instantiate clones it into the scene.</summary>
		public static GameObject CreatePrefab(string name) {
			GameObject go = new GameObject(name);
			go.prefabRoot = true;
			prefabs[name] = go;
			return go;
		}

		public static GameObject FindPrefab(string name) {
			GameObject go;
			return prefabs.TryGetValue(name, out go) ? go : null;
		}

		/// <summary>One frame of the player loop.</summary>
		public static void Step(float deltaTime) {
			Time.time += deltaTime;
			Time.deltaTime = deltaTime;
			try {
				frameStart?.Invoke();
			} catch(Exception e) {
				Debug.LogException(e);
			}
			Input.Apply();
			StartNew();
			foreach(MonoBehaviour mb in behaviours.ToArray()) if(mb.started && Live(mb)) Call(mb, "Update");
			// as Unity, behaviours added during Update start in the same frame
			StartNew();
			foreach(MonoBehaviour mb in behaviours.ToArray()) if(mb.started && Live(mb)) Call(mb, "LateUpdate");
			foreach(Timer t in timers.ToArray()) {
				if(t.due > Time.time || !timers.Contains(t)) continue;
				if(t.target.destroyed) {
					timers.Remove(t);
					continue;
				}
				if(t.rate < 0) timers.Remove(t);
				else t.due += t.rate > 0 ? t.rate : deltaTime;
				Call(t.target, t.method);
			}
			foreach(GameObject go in objects.ToArray()) {
				if(!go.InScene) continue;
				Animation a = go.GetComponent<Animation>();
				if(a != null) a.Tick();
			}
			while(pendingDestroy.Count > 0) {
				Object o = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				DestroyNow(o);
			}
			if(pendingLevel != null) LoadLevelNow();
		}

		private static void StartNew() {
			for(int i = 0; i < behaviours.Count; i++) {
				MonoBehaviour mb = behaviours[i];
				if(!mb.started && mb.awoken && Live(mb)) {
					mb.started = true;
					Call(mb, "Start");
				}
			}
		}

		/// <summary>For tests: destroys everything, clears the clock, input and level, raises reset.</summary>
		public static void Reset() {
			foreach(GameObject go in objects.ToArray()) if(go.transform.parent == null) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			pendingDestroy.Clear();
			timers.Clear();
			prefabs.Clear();
			pendingLevel = null;
			building = false;
			Application.loadedLevelName = "";
			Time.time = 0;
			Time.deltaTime = 0;
			Screen.width = 480;
			Screen.height = 320;
			Input.Clear();
			TouchScreenKeyboard.current = null;
			PlayerPrefs.Unload();
			reset?.Invoke();
		}

		/// <summary>One line per visible renderer: path [x y w h] (pixels, lower-left origin) and the TextMesh text.</summary>
		public static string[] DescribeScreen() {
			List<string> lines = new List<string>();
			Camera cam = Camera.main;
			foreach(GameObject go in objects.ToArray()) {
				if(!go.InScene || !go.activeInHierarchy) continue;
				Renderer r = go.GetComponent<Renderer>();
				if(r == null || !r.enabled) continue;
				Bounds b = r.bounds;
				Vector3 min = cam.WorldToScreenPoint(b.min), max = cam.WorldToScreenPoint(b.max);
				TextMesh tm = go.GetComponent<TextMesh>();
				lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} [{1:F0} {2:F0} {3:F0} {4:F0}] {5}", PathOf(go.transform),
					min.x, min.y, max.x - min.x, max.y - min.y, tm == null ? "" : tm.text.Replace("\n", "\\n")));
			}
			return lines.ToArray();
		}

		private static string PathOf(Transform t) => (t.parent == null ? "" : PathOf(t.parent)) + "/" + t.name;

		private static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.InScene && mb.gameObject.activeInHierarchy;

		/// <summary>Awake at once unless a scene is being built or the object is inactive or in a prefab.</summary>
		internal static void AwakeIfReady(MonoBehaviour mb) {
			if(building || mb.awoken || mb.destroyed || !mb.gameObject.InScene || !mb.gameObject.activeInHierarchy) return;
			mb.awoken = true;
			Call(mb, "Awake");
		}

		internal static void ChangeActive(GameObject root, Action change) {
			List<GameObject> all = new List<GameObject>();
			Gather(root.transform, all);
			bool[] before = all.ConvertAll(g => g.activeInHierarchy).ToArray();
			change();
			for(int i = 0; i < all.Count; i++) {
				bool now = all[i].activeInHierarchy;
				if(now == before[i] || !all[i].InScene) continue;
				foreach(Component c in all[i].components.ToArray()) {
					if(!(c is MonoBehaviour mb)) continue;
					// Activation here leads only to Awake, and only the first time. Unity also
					// calls OnEnable each time an enabled behaviour becomes active.
					if(now) AwakeIfReady(mb);
					else if(mb.awoken && mb.enabled) Call(mb, "OnDisable");
				}
			}
		}

		private static void Gather(Transform t, List<GameObject> all) {
			all.Add(t.gameObject);
			foreach(Transform c in t.children) Gather(c, all);
		}

		internal static void DestroyNow(Object o) {
			if(o.destroyed) return;
			if(o is GameObject go) {
				foreach(Transform c in go.transform.children.ToArray()) DestroyNow(c.gameObject);
				foreach(Component c in go.components.ToArray()) DestroyComponent(c);
				if(go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				go.destroyed = true;
				objects.Remove(go);
			} else if(o is Component c) {
				// A Transform is skipped without any message; Unity logs an error when asked to
				// destroy a Transform.
				if(c is Transform) return;
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			} else {
				o.destroyed = true;
			}
		}

		private static void DestroyComponent(Component c) {
			if(c is MonoBehaviour mb) {
				if(mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
				if(mb.awoken) Call(mb, "OnDestroy");
				behaviours.Remove(mb);
				timers.RemoveAll(t => t.target == mb);
			}
			c.destroyed = true;
		}

		internal static void LoadLevel(string name) { pendingLevel = name; }

		private static void LoadLevelNow() {
			string name = pendingLevel;
			pendingLevel = null;
			foreach(GameObject go in objects.ToArray()) {
				if(go.transform.parent == null && go.InScene && !go.keepOnLoad) DestroyNow(go);
			}
			Application.loadedLevelName = name;
			building = true;
			try {
				sceneBuilder?.Invoke(name);
			} catch(Exception e) {
				Debug.LogException(e);
			} finally {
				building = false;
			}
			// Awake runs in the order of the behaviours list, after the whole scene is built.
			// Unity promises no Awake order between the objects of a scene.
			for(int i = 0; i < behaviours.Count; i++) AwakeIfReady(behaviours[i]);
		}

		internal static void AddTimer(MonoBehaviour target, string method, float time, float rate) {
			timers.Add(new Timer { target = target, method = method, due = Time.time + time, rate = rate });
		}

		/// <summary>Clones a hierarchy as "Name(Clone)", copying public fields and remapping references into the clone.</summary>
		internal static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(original.transform, null, map);
			root.name = original.name + "(Clone)";
			root.transform.position = position ?? original.transform.position;
			root.transform.rotation = rotation ?? original.transform.rotation;
			foreach(KeyValuePair<Object, Object> kv in map) {
				if(kv.Key is Component src && !(src is Transform)) CopyFields(src, (Component)kv.Value, map);
			}
			foreach(KeyValuePair<Object, Object> kv in map) {
				if(kv.Value is MonoBehaviour mb) {
					behaviours.Add(mb);
					AwakeIfReady(mb);
				}
			}
			return root;
		}

		private static GameObject CloneTree(Transform src, Transform parent, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(src.name);
			go.activeFlag = src.gameObject.activeFlag;
			map[src.gameObject] = go;
			map[src] = go.transform;
			if(parent != null) {
				go.transform.parent = parent;
				go.transform.localPosition = src.localPosition;
				go.transform.localRotation = src.localRotation;
				go.transform.localScale = src.localScale;
			} else {
				go.transform.localScale = src.localScale;
			}
			foreach(Component c in src.gameObject.components) {
				if(c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach(Transform child in src.children) CloneTree(child, go.transform, map);
			return go;
		}

		/// <summary>Scripts: public fields; engine components: all their fields.</summary>
		private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map) {
			if(src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
			for(Type t = src.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType) {
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Init-only fields are skipped, and scripts get only their public fields
					// copied. Unity's Instantiate copies serialized fields instead, including
					// private ones marked SerializeField, and leaves out public fields of types it
					// cannot serialize.
					if(f.IsInitOnly || !(engineType || f.IsPublic)) continue;
					f.SetValue(dst, Remap(f.GetValue(src), map));
				}
			}
		}

		private static object Remap(object value, Dictionary<Object, Object> map) {
			if(value is Object o) return map.TryGetValue(o, out Object n) ? n : o;
			if(value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType())) {
				Array copy = (Array)a.Clone();
				for(int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if(value is System.Collections.IList l && value.GetType().IsGenericType) {
				System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
				foreach(object e in l) copy.Add(Remap(e, map));
				return copy;
			}
			return value;
		}

		/// <summary>Calls a method of any access by name; false if there is none.</summary>
		internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool withArg = false) {
			MethodInfo m = FindMethod(mb.GetType(), name, withArg);
			if(m == null) return false;
			Invoke(mb, m, arg);
			return true;
		}

		internal static void Invoke(object target, MethodInfo m, object arg) {
			ParameterInfo[] ps = m.GetParameters();
			try {
				m.Invoke(target, ps.Length == 0 ? null : new object[] { arg });
			} catch(Exception e) {
				Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
			}
		}

		internal static MethodInfo FindMethod(Type type, string name, bool withArg) {
			string key = type.FullName + ":" + name;
			MethodInfo[] found;
			if(!methods.TryGetValue(key, out found)) {
				List<MethodInfo> list = new List<MethodInfo>();
				for(Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) {
					foreach(MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if(m.Name == name && m.GetParameters().Length <= 1) list.Add(m);
					}
				}
				found = list.ToArray();
				methods[key] = found;
			}
			foreach(MethodInfo m in found) if(withArg || m.GetParameters().Length == 0) return m;
			return null;
		}
	}

	public static partial class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static partial class Screen {
		/// <summary>
		/// These are settable in this stub; in Unity, Screen.width and Screen.height are read-only.
		/// </summary>
		public static int width { get; set; } = 480;
		public static int height { get; set; } = 320;
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public static partial class Application {
		/// <summary>
		/// This stub always reports LinuxPlayer; Unity reports the platform it actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static string loadedLevelName { get; internal set; } = "";
		/// <summary>Deferred to the end of the current (or next) frame.</summary>
		public static void LoadLevel(string name) { Engine.LoadLevel(name); }
	}

	public static partial class Debug {
		/// <summary>
		/// Every level, with or without a context object, ends up as a plain line on stdout. Unity
		/// keeps logs, warnings, errors and exceptions apart by type.
		/// </summary>
		public static void Log(object message) { Write(message); }
		public static void Log(object message, Object context) { Write(message); }
		public static void LogWarning(object message) { Write(message); }
		public static void LogError(object message) { Write(message); }
		public static void LogException(Exception exception) { Write(exception); }

		private static void Write(object message) {
			Console.Out.WriteLine(message == null ? "Null" : message.ToString());
			Console.Out.Flush();
		}
	}
}
