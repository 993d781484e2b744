// Stand-in for Unity's touch input, on-screen keyboard and PlayerPrefs (fed by the Player and tests).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public partial struct Touch {
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static partial class Input {
		private static readonly List<Touch> current = new List<Touch>();
		private static readonly List<KeyValuePair<int, Touch>> queued = new List<KeyValuePair<int, Touch>>();

		public static Touch[] touches => current.ToArray();

		/// <summary>Queues a touch event; each frame applies at most one queued event per finger.</summary>
		public static void Feed(int fingerId, TouchPhase phase, Vector2 pixelPosition) {
			lock(queued) queued.Add(new KeyValuePair<int, Touch>(fingerId, new Touch { fingerId = fingerId, phase = phase, position = pixelPosition }));
		}

		internal static void Apply() {
			current.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for(int i = 0; i < current.Count; i++) {
				Touch t = current[i];
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				current[i] = t;
			}
			HashSet<int> done = new HashSet<int>();
			lock(queued) {
				for(int q = 0; q < queued.Count; q++) {
					Touch e = queued[q].Value;
					if(!done.Add(e.fingerId)) continue;
					queued.RemoveAt(q--);
					int i = current.FindIndex(t => t.fingerId == e.fingerId);
					if(i < 0) current.Add(e);
					else {
						e.deltaPosition = e.position - current[i].position;
						current[i] = e;
					}
				}
			}
		}

		internal static void Clear() {
			current.Clear();
			lock(queued) queued.Clear();
		}
	}

	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	public partial class TouchScreenKeyboard {
		internal static TouchScreenKeyboard current;
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; private set; }

		private TouchScreenKeyboard(string text) { this.text = text; active = true; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "") {
			current = new TouchScreenKeyboard(text);
			return current;
		}

		/// <summary>Stand-in only: the open keyboard gets this text and is done.</summary>
		public static void Type(string text) {
			if(current == null) return;
			current.text = text;
			current.done = true;
			current.active = false;
		}
	}

	/// <summary>Kept in "playerprefs.txt" in the folder MONITOR_PREFS_DIR (default: current folder), written on every Set.</summary>
	public static partial class PlayerPrefs {
		private static Dictionary<string, string> values;
		private static string loadedFrom;

		private static string FilePath {
			get { return Path.Combine(Environment.GetEnvironmentVariable("MONITOR_PREFS_DIR") ?? ".", "playerprefs.txt"); }
		}

		private static Dictionary<string, string> Values {
			get {
				string path = FilePath;
				if(values == null || loadedFrom != path) {
					values = new Dictionary<string, string>();
					loadedFrom = path;
					if(File.Exists(path)) {
						foreach(string line in File.ReadAllLines(path)) {
							int tab = line.IndexOf('\t');
							if(tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
						}
					}
				}
				return values;
			}
		}

		internal static void Unload() { values = null; }

		private static string Get(string key, char type) {
			string v;
			return Values.TryGetValue(key, out v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;
		}

		private static void Set(string key, char type, string value) {
			Values[key] = type + value.Replace("\n", " ");
			Save();
		}

		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }

		public static void Save() {
			List<string> lines = new List<string>();
			foreach(KeyValuePair<string, string> kv in Values) lines.Add(kv.Key + "\t" + kv.Value);
			File.WriteAllLines(FilePath, lines);
		}
	}
}
