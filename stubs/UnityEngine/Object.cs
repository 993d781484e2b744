// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum PrimitiveType { Cube = 3, Quad = 5 }

	public partial class Object {
		private string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static implicit operator bool(Object o) => !IsNull(o);
		private static bool IsNull(Object o) => (object)o == null || o.destroyed;
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if(an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		/// <summary>Clones a GameObject hierarchy into the scene as "Name(Clone)".</summary>
		public static Object Instantiate(Object original) => Engine.Clone((GameObject)original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone((GameObject)original, position, rotation);

		/// <summary>Destroyed at the end of the frame.</summary>
		public static void Destroy(Object obj) {
			if(obj) Engine.pendingDestroy.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if(go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			foreach(GameObject go in Engine.objects) {
				if(!go.InScene || !go.activeInHierarchy) continue;
				if(type.IsInstanceOfType(go)) found.Add(go);
				foreach(Component c in go.components) if(type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	public partial class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool keepOnLoad;
		internal bool prefabRoot;
		private Transform trans;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			trans = new Transform();
			trans.gameObject = this;
			components.Add(trans);
			Engine.objects.Add(this);
		}
		public GameObject(string name, params Type[] types) : this(name) {
			foreach(Type t in types) AddComponent(t);
		}

		public Transform transform => trans;
		public GameObject gameObject => this;
		public Renderer renderer => GetComponent<Renderer>();
		public Collider collider => GetComponent<Collider>();
		public Animation animation => GetComponent<Animation>();

		/// <summary>Part of the scene (not of a prefab) and not destroyed.</summary>
		internal bool InScene => !destroyed && !trans.root.gameObject.prefabRoot;

		public bool activeInHierarchy => activeFlag && (trans.parent == null || trans.parent.gameObject.activeInHierarchy);
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value) {
			Engine.ChangeActive(this, () => activeFlag = value);
		}

		public void SetActiveRecursively(bool state) {
			Engine.ChangeActive(this, () => SetFlagRecursively(trans, state));
		}

		private static void SetFlagRecursively(Transform t, bool state) {
			t.gameObject.activeFlag = state;
			foreach(Transform c in t.children) SetFlagRecursively(c, state);
		}

		public static GameObject CreatePrimitive(PrimitiveType type) {
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh();
			if(type == PrimitiveType.Quad) {
				mesh.vertices = new Vector3[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0) };
				mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
				mesh.triangles = new int[] { 0, 3, 1, 3, 0, 2 };
			} else {
				Vector3[] v = new Vector3[8];
				for(int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - .5f, ((i >> 1) & 1) - .5f, ((i >> 2) & 1) - .5f);
				mesh.vertices = v;
			}
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if(c is MonoBehaviour mb) {
				Engine.behaviours.Add(mb);
				Engine.AwakeIfReady(mb);
			}
			return c;
		}

		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

		public Component GetComponent(Type type) {
			foreach(Component c in components) if(type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public Component GetComponent(string type) {
			foreach(Component c in components) if(c.GetType().Name == type && !c.destroyed) return c;
			return null;
		}

		public Component[] GetComponents(Type type) {
			return components.FindAll(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
		}

		public T[] GetComponents<T>() where T : Component => Array.ConvertAll(GetComponents(typeof(T)), c => (T)c);

		/// <summary>This object's or an active descendant's component, depth first.</summary>
		public T GetComponentInChildren<T>() where T : Component {
			if(!activeInHierarchy) return null;
			T found = GetComponent<T>();
			foreach(Transform c in trans.children) found = found ?? c.gameObject.GetComponentInChildren<T>();
			return found;
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		/// <summary>Calls the method (any access) on every MonoBehaviour of this active object.</summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool received = false;
			if(!activeInHierarchy) return;
			foreach(Component c in components.ToArray()) {
				if(c is MonoBehaviour mb && !c.destroyed) received |= Engine.Call(mb, methodName, value, true);
			}
			if(!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		/// <summary>Finds an active scene object by name, or by path "A/B" or "/Root/Child".</summary>
		public static GameObject Find(string name) {
			bool rooted = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/');
			foreach(GameObject go in Engine.objects) {
				if(go.name != parts[parts.Length - 1] || !go.InScene || !go.activeInHierarchy) continue;
				Transform t = go.trans;
				int i = parts.Length - 1;
				while(i > 0 && t.parent != null && t.parent.name == parts[i - 1]) {
					t = t.parent;
					i--;
				}
				if(i == 0 && (!rooted || t.parent == null)) return go;
			}
			return null;
		}
	}

	public partial class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Renderer renderer => gameObject.renderer;
		public Collider collider => gameObject.collider;
		public Animation animation => gameObject.animation;
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public Component GetComponent(string type) => gameObject.GetComponent(type);
		public T[] GetComponents<T>() where T : Component => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();

		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }
	}

	public partial class Behaviour : Component {
		private bool enabledFlag = true;

		public bool enabled {
			get { return enabledFlag; }
			set {
				if(enabledFlag && !value && this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy) {
					enabledFlag = false;
					Engine.Call(mb, "OnDisable");
				}
				enabledFlag = value;
			}
		}
	}

	public partial class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		public void Invoke(string methodName, float time) { Engine.AddTimer(this, methodName, time, -1); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddTimer(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.timers.RemoveAll(t => t.target == this); }
		public void CancelInvoke(string methodName) { Engine.timers.RemoveAll(t => t.target == this && t.method == methodName); }
	}

	public partial class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type) {
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			MethodInfo m = Engine.FindMethod(type, "Awake", false);
			if(m != null) Engine.Invoke(so, m, null);
			return so;
		}
	}
}
