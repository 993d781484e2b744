// Builds the scenes and their prefabs in code, with blank placeholder art (no Unity scene or prefab files).
using UnityEngine;

public static class Scenes {
	/// <summary>Menu, Preferences, Server or Client; the Seed comes last so its Awake runs after the others.</summary>
	public static void Build(string name) {
		GameObject camera = new GameObject("Main Camera");
		Camera c = camera.AddComponent<Camera>();
		c.orthographic = true;
		c.orthographicSize = 0.5f;
		// far enough back for the GUI's dialogs (z down to about -20)
		camera.transform.position = new Vector3(0, 0, -100);
		BuildBackground();
		Game.Mode mode = (Game.Mode)System.Enum.Parse(typeof(Game.Mode), name);
		if(mode == Game.Mode.Preferences) {
			GameObject preferences = new GameObject("Preferences");
			preferences.AddComponent<Preferences>().guiPrefab = GuiPrefab();
		} else if(mode != Game.Mode.Menu) {
			BuildNet();
			BuildMonitor();
		}
		Seed seed = new GameObject("Seed").AddComponent<Seed>();
		seed.gamePrefab = GamePrefab();
		seed.mode = mode;
	}

	private static void BuildBackground() {
		GameObject background = new GameObject("Background");
		Quad("Up", background.transform, new Vector3(0, 0, 20), new Vector3(Camera.main.aspect, 1, 1), false);
		background.AddComponent<Background>().textures = new Texture2D[] { new Texture2D(64, 64), new Texture2D(64, 64) };
	}

	private static void BuildNet() {
		GameObject net = new GameObject("Net");
		Net n = net.AddComponent<Net>();
		net.AddComponent<LANBroadcastService>();
		GameObject netSync = Engine.FindPrefab("NetSync");
		if(netSync == null) {
			netSync = Engine.CreatePrefab("NetSync");
			netSync.AddComponent<NetSync>();
			netSync.AddComponent<NetworkView>();
		}
		n.netSyncPrefab = netSync;
	}

	/// <summary>
	/// The world screen is 1.5 wide and 1 high: lamps top left, preview in the middle, the sensitivity
	/// lever and the volume lever (clients only) below it; the levers are centred, as RasteredLever needs.
	/// </summary>
	private static void BuildMonitor() {
		GameObject monitorObject = new GameObject("Monitor");
		Transform monitor = monitorObject.transform;
		monitorObject.AddComponent<Monitor>().guiPrefab = GuiPrefab();
		Lamp("Lamp Connection", monitor, new Vector3(-0.67f, 0.41f, 0), new Vector3(0.08f, 0.08f, 1));
		Lamp("Lamp Battery Recording", monitor, new Vector3(0.57f, 0.41f, 0), new Vector3(0.08f, 0.08f, 1));
		Lamp("Lamp Battery Self", monitor, new Vector3(0.67f, 0.41f, 0), new Vector3(0.08f, 0.08f, 1));
		Quad("Waiting Circle", monitor, new Vector3(0, 0, -4), new Vector3(0.15f, 0.15f, 1), false).AddComponent<Mesh3D>();
		GameObject audioManager = new GameObject("AudioManager");
		audioManager.transform.parent = monitor;
		audioManager.AddComponent<AudioSource>();
		audioManager.AddComponent<AudioManager>();
		GameObject videoManager = new GameObject("VideoManager");
		videoManager.transform.parent = monitor;
		videoManager.AddComponent<VideoManager>();
		GameObject anchor = new GameObject("VideoPreviewAnchor");
		anchor.transform.parent = monitor;
		anchor.transform.position = new Vector3(0, 0.14f, 0);
		Quad("VideoPreview", anchor.transform, new Vector3(0, 0.14f, 0), Vector3.one, true).AddComponent<VideoPreview>();

		GameObject lampPrefab = Engine.FindPrefab("Lamp");
		if(lampPrefab == null) {
			lampPrefab = Lamp(null, null, Vector3.zero, new Vector3(0.03f, 0.03f, 1));
		}
		GameObject knobPrefab = Engine.FindPrefab("Knob");
		if(knobPrefab == null) {
			knobPrefab = Engine.CreatePrefab("Knob");
			knobPrefab.transform.localScale = new Vector3(0.05f, 0.1f, 1);
			Quad("Mesh", knobPrefab.transform, Vector3.zero, knobPrefab.transform.localScale, false);
			knobPrefab.AddComponent<BoxCollider>();
		}

		GameObject sensitivity = new GameObject("AudioSensitivity");
		sensitivity.transform.parent = monitor;
		Quad("SensitivityBackground", sensitivity.transform, new Vector3(0, -0.1f, 0), new Vector3(0.5f, 0.1f, 1), false);
		Quad("SensitivityLampsBackground", sensitivity.transform, new Vector3(0, -0.1f, -0.5f), new Vector3(0.5f, 0.1f, 1), false);
		AudioSensitivity s = sensitivity.AddComponent<AudioSensitivity>();
		s.sensitivityLampPrefab = lampPrefab;
		s.knobPrefab = knobPrefab;

		GameObject volume = new GameObject("AudioVolume");
		volume.transform.parent = monitor;
		Quad("VolumeBackground", volume.transform, new Vector3(0, -0.26f, 0), new Vector3(0.5f, 0.05f, 1), false);
		volume.AddComponent<AudioVolume>().knobPrefab = knobPrefab;
	}

	/// <summary>A lamp with its "Mesh" quad; a prefab when parent is null.</summary>
	private static GameObject Lamp(string name, Transform parent, Vector3 position, Vector3 scale) {
		GameObject lamp = name == null ? Engine.CreatePrefab("Lamp") : new GameObject(name);
		lamp.transform.parent = parent;
		lamp.transform.position = position;
		Quad("Mesh", lamp.transform, position, scale, false);
		lamp.AddComponent<Lamp>();
		return lamp;
	}

	/// <summary>A blank quad at a world position and scale, with its collider only where a touch must land.</summary>
	private static GameObject Quad(string name, Transform parent, Vector3 position, Vector3 scale, bool touchable) {
		GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		quad.name = name;
		quad.transform.position = position;
		quad.transform.localScale = scale;
		quad.transform.parent = parent;
		quad.renderer.material.mainTexture = new Texture2D(8, 8);
		quad.collider.enabled = touchable;
		return quad;
	}

	private static GameObject GuiPrefab() {
		GameObject gui = Engine.FindPrefab("GUI");
		if(gui == null) {
			gui = Engine.CreatePrefab("GUI");
			gui.AddComponent<MyGUI>();
		}
		return gui;
	}

	/// <summary>The Game with its GameInput and the Dialog prefab (Loading and Credits sections).</summary>
	private static GameObject GamePrefab() {
		GameObject game = Engine.FindPrefab("Game");
		if(game != null) {
			return game;
		}
		game = Engine.CreatePrefab("Game");
		Game g = game.AddComponent<Game>();
		game.AddComponent<GameInput>();
		g.guiPrefab = GuiPrefab();
		GameObject dialog = Engine.CreatePrefab("Dialog");
		dialog.transform.position = new Vector3(0, 0, -20);
		Animation animation = dialog.AddComponent<Animation>();
		// This AddClip, taking a name, a float and a string, is not Unity's: Unity's
		// Animation.AddClip takes an AnimationClip and a new name, optionally with a frame range.
		animation.AddClip("FallDownDialog", 0.3f, "FallenDown");
		animation.AddClip("MoveUpDialog", 0.3f, "MovedUp");
		Quad("Frame", dialog.transform, new Vector3(0, 0, -20), new Vector3(1.2f, 0.8f, 1), false);
		Dialog d = dialog.AddComponent<Dialog>();
		d.dialogLoading = Engine.CreatePrefab("DialogLoading");
		Text(d.dialogLoading, "Loading...", 0.05f);
		d.dialogCredits = Engine.CreatePrefab("DialogCredits");
		GameObject text = new GameObject("Text");
		text.transform.parent = d.dialogCredits.transform;
		Text(text, "", 0.04f);
		g.dialogPrefab = dialog;
		return game;
	}

	private static void Text(GameObject o, string text, float size) {
		o.transform.position = new Vector3(0, 0, -21);
		TextMesh mesh = o.AddComponent<TextMesh>();
		mesh.text = text;
		mesh.anchor = TextAnchor.MiddleCenter;
		mesh.characterSize = size;
		o.AddComponent<MeshRenderer>();
	}
}
