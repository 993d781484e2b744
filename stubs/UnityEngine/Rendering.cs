// Stand-in for Unity's rendering and physics types: Camera, Physics, colliders, renderers, meshes, textures, Animation.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	/// <summary>Orthographic camera looking along +z; screen y up, pixel (0,0) bottom-left.</summary>
	public partial class Camera : Behaviour {
		/// <summary>
		/// New cameras start orthographic in this stub, unlike Unity, where they start in
		/// perspective.
		/// </summary>
		public bool orthographic = true;
		public float orthographicSize = 0.5f;
		public float nearClipPlane = 0.3f;

		/// <summary>The first camera of the scene; one at z = -100 is made if there is none.</summary>
		public static Camera main {
			get {
				// Any enabled camera of an active scene object counts, and one is made when there
				// is none. Unity's Camera.main looks only for cameras tagged MainCamera and gives
				// null when it finds none.
				foreach(GameObject go in Engine.objects) {
					Camera c = go.InScene && go.activeInHierarchy ? go.GetComponent<Camera>() : null;
					if(c != null && c.enabled) return c;
				}
				GameObject cam = new GameObject("Main Camera");
				cam.transform.position = new Vector3(0, 0, -100);
				return cam.AddComponent<Camera>();
			}
		}

		public float aspect => (float)Screen.width / Screen.height;

		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			float h = 2 * orthographicSize;
			// Always an orthographic projection that ignores the camera's rotation and its
			// orthographic flag. Unity projects by the camera's full transform, and in perspective
			// when the camera is set to perspective.
			return new Vector3(((p.x - c.x) / (h * aspect) + 0.5f) * Screen.width, ((p.y - c.y) / h + 0.5f) * Screen.height, p.z - c.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s) {
			Vector3 c = transform.position;
			float h = 2 * orthographicSize;
			return new Vector3(c.x + (s.x / Screen.width - 0.5f) * h * aspect, c.y + (s.y / Screen.height - 0.5f) * h, c.z + s.z);
		}

		public Ray ScreenPointToRay(Vector3 s) {
			// The ray always points along +z whatever the camera's rotation, unlike Unity.
			return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), new Vector3(0, 0, 1));
		}
	}

	public static partial class Physics {
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);

		/// <summary>Nearest hit among enabled BoxColliders of active scene objects.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			float best = distance;
			bool found = false;
			foreach(GameObject go in Engine.objects) {
				if(!go.InScene || !go.activeInHierarchy) continue;
				foreach(Component c in go.components) {
					// Only BoxColliders are tested, unlike Unity, which hits every collider type.
					if(!(c is BoxCollider bc) || !bc.enabled || c.destroyed) continue;
					float t = bc.Intersect(ray);
					if(t >= 0 && t <= best) {
						best = t;
						found = true;
						hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t, collider = bc };
					}
				}
			}
			return found;
		}
	}

	public partial class Collider : Component {
		public bool enabled = true;
	}

	/// <summary>The object's unit cube, or a thin unit quad when its mesh is flat in z.</summary>
	public partial class BoxCollider : Collider {
		/// <summary>Ray distance to the box's front face, or -1.</summary>
		internal float Intersect(Ray ray) {
			MeshFilter mf = GetComponent<MeshFilter>();
			float hz = 0.5f;
			// The box is the local unit cube, or a box of zero depth in z for a flat mesh. Unity's
			// BoxCollider has its own center and size instead.
			if(mf != null && mf.sharedMesh != null && Array.TrueForAll(mf.sharedMesh.verts, v => v.z == 0)) hz = 0;
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			if(!Slab(o.x, d.x, 0.5f, ref tMin, ref tMax) || !Slab(o.y, d.y, 0.5f, ref tMin, ref tMax) || !Slab(o.z, d.z, hz, ref tMin, ref tMax)) return -1;
			if(tMax < 0) return -1;
			// A ray that starts inside the box hits it at distance 0. In Unity, a ray does not
			// detect a collider it starts inside.
			return tMin < 0 ? 0 : tMin;
		}

		private static bool Slab(float o, float d, float h, ref float tMin, ref float tMax) {
			if(Math.Abs(d) < 1e-12f) return o >= -h && o <= h;
			float a = (-h - o) / d, b = (h - o) / d;
			if(a > b) { float t = a; a = b; b = t; }
			tMin = Math.Max(tMin, a);
			tMax = Math.Min(tMax, b);
			return tMin <= tMax;
		}
	}

	public partial class Renderer : Component {
		public bool enabled = true;
		private Material shared;

		/// <summary>This renderer's own instance, copied from the shared one on first access.</summary>
		public Material material {
			get {
				if(shared == null || shared.owner != this) {
					shared = shared == null ? new Material() : new Material(shared);
					shared.owner = this;
				}
				return shared;
			}
			set { shared = value; }
		}

		/// <summary>World bounds of the mesh (or the unit quad, or the text block).</summary>
		public Bounds bounds {
			get {
				Vector3[] pts;
				TextMesh tm = GetComponent<TextMesh>();
				MeshFilter mf = GetComponent<MeshFilter>();
				if(tm != null) pts = tm.Corners();
				else if(mf != null && mf.sharedMesh != null && mf.sharedMesh.verts.Length > 0) pts = mf.sharedMesh.verts;
				else pts = new Vector3[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, -.5f, 0) };
				Vector3 min = transform.TransformPoint(pts[0]), max = min;
				foreach(Vector3 p in pts) {
					Vector3 w = transform.TransformPoint(p);
					min = Vector3.Min(min, w);
					max = Vector3.Max(max, w);
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public partial class MeshRenderer : Renderer {
	}

	public partial class Material : Object {
		internal Renderer owner;
		public Texture mainTexture;
		public Vector2 mainTextureScale = Vector2.one;
		public Vector2 mainTextureOffset = Vector2.zero;
		public Color color = Color.white;

		public Material() { }
		public Material(Material source) {
			name = source.name;
			mainTexture = source.mainTexture;
			mainTextureScale = source.mainTextureScale;
			mainTextureOffset = source.mainTextureOffset;
			color = source.color;
		}
	}

	public partial class Mesh : Object {
		internal Vector3[] verts = new Vector3[0];
		private Vector2[] uvs = new Vector2[0];
		private int[] tris = new int[0];
		internal MeshFilter owner;

		public Mesh() { }
		internal Mesh(Mesh m) { name = m.name; verts = m.verts; uvs = m.uvs; tris = m.tris; }

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); } }
	}

	public partial class MeshFilter : Component {
		private Mesh shared;

		public Mesh sharedMesh { get { return shared; } set { shared = value; } }

		/// <summary>This filter's own instance, copied from sharedMesh on first access.</summary>
		public Mesh mesh {
			get {
				if(shared == null || shared.owner != this) {
					shared = shared == null ? new Mesh() : new Mesh(shared);
					shared.owner = this;
				}
				return shared;
			}
			set { shared = value; }
		}
	}

	public partial class TextMesh : Component {
		public string text = "";
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public TextAlignment alignment = TextAlignment.Left;
		public float characterSize = 1;
		public int fontSize;
		public Color color = Color.white;

		/// <summary>Local corners of the text block: a line is 0.1 * characterSize * fontSize/10 high, a glyph half as wide.</summary>
		internal Vector3[] Corners() {
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach(string l in lines) longest = Math.Max(longest, l.Length);
			float lineHeight = characterSize * (fontSize > 0 ? fontSize : 10) * 0.1f;
			float w = longest * lineHeight * 0.5f, h = lines.Length * lineHeight;
			int a = (int)anchor;
			float x0 = -w * (a % 3) / 2f, y0 = h * (a / 3) / 2f - h;
			return new Vector3[] { new Vector3(x0, y0, 0), new Vector3(x0 + w, y0 + h, 0) };
		}
	}

	public partial class Texture : Object {
		internal int texWidth, texHeight;
		public virtual int width { get { return texWidth; } set { texWidth = value; } }
		public virtual int height { get { return texHeight; } set { texHeight = value; } }
	}

	public partial class Texture2D : Texture {
		internal Color32[] pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			texWidth = width;
			texHeight = height;
			this.format = format;
			pixels = new Color32[width * height];
		}

		public Color32[] GetPixels32() => (Color32[])pixels.Clone();
		public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		public Color GetPixel(int x, int y) {
			x = Mathf.Clamp(x, 0, texWidth - 1);
			y = Mathf.Clamp(y, 0, texHeight - 1);
			return pixels[y * texWidth + x];
		}
		/// <summary>
		/// Empty in this stub, since reads go straight to the pixel array; in Unity, Apply uploads
		/// the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public partial class TextAsset : Object {
		private byte[] data;
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
		public TextAsset(byte[] bytes) { data = bytes; }
		public string text => Encoding.UTF8.GetString(data);
		public byte[] bytes => data;
	}

	public partial class GUITexture : Behaviour {
		public Texture texture;
	}

	/// <summary>Clips are a name, a length in seconds and the message sent to the object when they end.</summary>
	public partial class Animation : Behaviour {
		private Dictionary<string, KeyValuePair<float, string>> clips = new Dictionary<string, KeyValuePair<float, string>>();
		internal string playing;
		internal float endTime;

		public void AddClip(string name, float length, string endMessage) {
			clips = new Dictionary<string, KeyValuePair<float, string>>(clips);
			clips[name] = new KeyValuePair<float, string>(length, endMessage);
		}

		public bool Play(string name) {
			if(!clips.ContainsKey(name)) {
				Debug.LogWarning("The animation state " + name + " could not be played");
				return false;
			}
			playing = name;
			endTime = Time.time + clips[name].Key;
			return true;
		}


		/// <summary>Sends the end message of a clip whose time is over.</summary>
		internal void Tick() {
			if(playing == null || Time.time < endTime || destroyed) return;
			string message = clips[playing].Value;
			playing = null;
			if(!string.IsNullOrEmpty(message)) gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
}
