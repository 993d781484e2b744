// The app's root object (prefab "Game"): survives scene loads, starts each scene, builds the menu and holds the State.
using UnityEngine;

/// <summary>
/// Lives on one object kept across scene loads: Awake makes the State, each scene calls Initialize
/// with its mode, and SetGameMode shows the Loading dialog and loads the next scene, whose
/// Initialize then removes that dialog.
/// </summary>
public class Game : MonoBehaviour {
	/// <summary>
	/// SetGameMode loads the scene named by the value's ToString, so each value passed there must
	/// match a scene name exactly.
	/// </summary>
	public enum Mode {
		Menu,
		Preferences,
		Server,
		Client,
		Dialog
	}

	// the GUI atlas, an 8 x 8 grid of cells in UV space
	public static Rect GUI_UV_BLANK = Cell(0);
	public static Rect GUI_CUT = Cell(1);
	public static Rect GUI_UV_HEADLINE = Cell(2);
	public static Rect GUI_UV_BOTTOMLINE = Cell(3);
	public static Rect GUI_UV_LABEL = Cell(4);
	public static Rect GUI_UV_FIELD = Cell(5);
	public static Rect GUI_UV_SCROLL_BLEND_TOP = Cell(6);
	public static Rect GUI_UV_SCROLL_BLEND_BOTTOM = Cell(7);
	public static Rect GUI_UV_HELP_BUTTON = Cell(8);
	public static Rect GUI_UV_HOME_BUTTON = Cell(9);
	public static Rect GUI_UV_PREFERENCES_BUTTON = Cell(10);
	public static Rect GUI_UV_UPGRADE = Cell(11);
	public static Rect GUI_UV_BABY_UNIT = Cell(12);
	public static Rect GUI_UV_PARENT_UNIT = Cell(13);
	public static Rect GUI_UV_CREDITS = Cell(14);
	public static Rect GUI_UV_ACTIVITY_ZZZSLEEP = Cell(15);
	public static Rect GUI_UV_MICROPHONE = Cell(16);
	public static Rect GUI_UV_BATTERY = Cell(17);
	public static Rect GUI_UV_CONNECTION = Cell(18);
	public static Rect GUI_UV_VOLUME = Cell(19);
	public static Rect GUI_UV_WARNING_SIGN = Cell(20);
	public static Rect GUI_UV_RADIO_BOX_HEADER = Cell(21);
	public static Rect GUI_UV_RADIO_BOX_VALUE = Cell(22);
	public static Rect GUI_UV_RADIO_BOX_FOOTER = Cell(23);
	public static Rect GUI_UV_RADIO_BUTTON_ON = Cell(24);
	public static Rect GUI_UV_RADIO_BUTTON_OFF = Cell(25);
	public static Rect GUI_UV_DROPDOWN_OPEN = Cell(26);
	public static Rect GUI_UV_TEXT_INPUT = Cell(27);
	public static Rect GUI_UV_TEXT_INPUT_CURSOR = Cell(28);
	public static Rect GUI_UV_TEXT_OPEN = Cell(29);

	public GameObject dialogPrefab;
	public GameObject guiPrefab;
	public State state;
	public GameInput gameInput;
	/// <summary>
	/// Consumed by ToMenu, which clears it and opens the trial-ended dialog on the next menu build.
	/// </summary>
	public bool showTrialDialog;

	private Net net;
	private Monitor monitor;
	private MyGUI gui;
	private int menuContainer;
	/// <summary>
	/// Index of the trial-ended dialog in gui.containers, or -1 when none is open; CloseDialog acts
	/// only on a value other than -1.
	/// </summary>
	private int dialogContainer;
	/// <summary>
	/// Set by Initialize for a monitor scene so that Update starts the server or client one frame
	/// later, then clears it.
	/// </summary>
	private bool isNetWaiting;
	private bool isCreditsUp;

	/// <summary>
	/// Cell i is column i % 8 and row i / 8, rows counted from v = 0 at the bottom of the texture;
	/// for example Cell(12) is column 4, row 1, giving Rect(0.5, 0.125, 0.125, 0.125).
	/// </summary>
	private static Rect Cell(int i) {
		return new Rect(i % 8 / 8f, i / 8 / 8f, 0.125f, 0.125f);
	}

	void Awake() {
		DontDestroyOnLoad(gameObject);
		gameInput = GetComponent<GameInput>();
		state = new State(gameObject.AddComponent<AudioSource>());
	}

	/// <summary>
	/// Called by the Seed of each scene after the scene's other Awakes.
	/// </summary>
	public void Initialize(Mode m) {
		// A Loading dialog left by SetGameMode, if one is found at the root, is removed before the
		// scene's own GUI is built.
		GameObject loading = GameObject.Find("/Dialog(Clone)");
		if(loading != null) {
			loading.GetComponent<Dialog>().Remove();
		}
		state.gameMode = m;
		switch(m) {
			case Mode.Menu:
				ToMenu();
				break;
			case Mode.Preferences:
				// Each branch needs root objects of these exact names in the scene; a missing one
				// leaves Find null and the GetComponent call throws.
				Preferences preferences = GameObject.Find("/Preferences").GetComponent<Preferences>();
				preferences.Initialize(this, gameInput);
				preferences.Restart();
				break;
			default:
				// Any mode other than Menu and Preferences lands here; only Server gives the
				// monitor Server mode, every other value gives Client.
				net = GameObject.Find("/Net").GetComponent<Net>();
				monitor = GameObject.Find("/Monitor").GetComponent<Monitor>();
				net.Initialize(this);
				monitor.Initialize(this, net);
				monitor.SetMode(m == Mode.Server ? Monitor.Modes.Server : Monitor.Modes.Client);
				monitor.Restart();
				// Net.Start hands the Game to LANBroadcastService before the first Update.
				isNetWaiting = true;
				break;
		}
	}

	void Update() {
		if(isCreditsUp && state.gameMode != Mode.Dialog) {
			isCreditsUp = false;
			gameInput.ResetZLevel();
		}
		// One-shot: on the first frame after Initialize, the server or client is started according
		// to the monitor mode that Initialize set.
		if(isNetWaiting) {
			isNetWaiting = false;
			if(monitor.mode == Monitor.Modes.Server) {
				net.StartServer();
			} else {
				net.StartClient();
			}
		}
	}

	/// <summary>
	/// Shows the Loading dialog and loads the mode's scene.
	/// </summary>
	public void SetGameMode(Mode m) {
		Dialog dialog = (Instantiate(dialogPrefab) as GameObject).GetComponent<Dialog>();
		dialog.Initialize(Dialog.DialogType.Loading, this, gameInput);
		Application.LoadLevel(m.ToString());
	}

	public void SetConnectionStatus(int connections) {
		monitor.SetConnectionLamp(connections > 0 ? Lamp.State.Green : Lamp.State.Yellow);
	}

	public void BuyProduct(int id) {
		state.jniBridge.BuyProduct(id);
	}

	public void ResetAudioActivityTimer() {
		monitor.ResetAudioActivityTimer();
	}

	/// <summary>
	/// The menu: a headline and a list of entries (text with an icon), each a radio of its own box.
	/// </summary>
	private void ToMenu() {
		gui = (Instantiate(guiPrefab) as GameObject).GetComponent<MyGUI>();
		gui.Initialize(this, gameInput);
		MyGUI.CenterOnScreen(gui.transform);
		MyGUI.ResizeToScreenSize(gui.transform);
		menuContainer = gui.AddContainer();
		Vector3 size = gui.containers[menuContainer].GetSize();
		Vector3 center = gui.containers[menuContainer].GetCenter();
		// The headline is top-anchored at the root's top edge, center.y + size.y / 2, at a fixed z
		// of -5.
		int headline = gui.AddContainer(menuContainer, size, new Vector3(center.x, center.y + size.y / 2, -5), false);
		gui.AddLabel(state.GetDialog(5), headline, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 0, GUI_UV_HEADLINE);
		int list = gui.AddContainer(menuContainer, new Vector3(size.x * 0.6f, size.y, 1), new Vector3(center.x, center.y + 0.3f, center.z), false);
		// Entry i uses icon i, dialog text 6 + i and radio id i, which SelectMenu maps to server,
		// client, preferences and credits. Each entry has its own RadioBox with the same icon for
		// on and off, so a touch never changes an icon.
		Rect[] icons = {GUI_UV_BABY_UNIT, GUI_UV_PARENT_UNIT, GUI_UV_PREFERENCES_BUTTON, GUI_UV_CREDITS};
		for(int i = 0; i < icons.Length; i++) {
			gui.AddRadio(state.GetDialog(6 + i), list, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 1, GUI_UV_RADIO_BOX_VALUE, SelectMenu, i, icons[i], icons[i], new RadioBox());
		}
		dialogContainer = -1;
		if(showTrialDialog) {
			showTrialDialog = false;
			ToTrialEnded();
		}
	}

	/// <summary>
	/// Ids 0 to 2 load another scene; any other id, including 3, opens the credits over the menu.
	/// </summary>
	public void SelectMenu(int id) {
		switch(id) {
			case 0:
				SetGameMode(Mode.Server);
				break;
			case 1:
				SetGameMode(Mode.Client);
				break;
			case 2:
				SetGameMode(Mode.Preferences);
				break;
			default:
				ToCredits();
				break;
		}
	}

	/// <summary>
	/// The trial-over dialog a server leaves behind; its upgrade button goes to billing, a touch on the dim closes it.
	/// </summary>
	private void ToTrialEnded() {
		// Full-screen fixed container 10 units nearer the camera than the menu, so the dim and box
		// cover it.
		dialogContainer = gui.AddContainer(menuContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[menuContainer].transform.position.z - 10f), true);
		int dim = gui.AddDim(dialogContainer, CloseDialog);
		// From now on raycast hits beyond the dim's z are ignored, so the menu entries behind stop
		// taking touches until CloseDialog resets the limit.
		gui.SetGameInputZLevel(gui.dims[dim].transform.position.z);
		// 95% of the screen wide and top-anchored 0.3 above centre; as a stacked container its
		// height follows the header, text and footer rather than the 75% given.
		int container = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.95f, gui.GetSize().y * 0.75f, 1f), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.3f, gui.containers[dialogContainer].GetCenter().z - 2f), false);
		gui.AddLabel(state.GetDialog(38), container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.25f, 1, GUI_UV_RADIO_BOX_HEADER);
		gui.AddImageLabel(state.GetDialog(40), container, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0f, new Vector4(0.125f, 0f, 0.0125f, 0.0125f), 0.25f, 0, GUI_UV_FIELD, 0, GUI_UV_WARNING_SIGN, 0.1f);
		gui.AddLabel(" ", container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.125f, 1, GUI_UV_RADIO_BOX_FOOTER);
		// below the dialog box, clear of the footer
		gui.AddButton(container, new Vector3(0.15f, 0.15f, 1f), ToUpgrade, MyGUI.GUIAlignment.Center, 0f, MyGUI.GUIAlignment.Center, -0.2f, GUI_UV_UPGRADE, 0);
	}

	/// <summary>
	/// Destroying the dialog container takes its dim, box and button with it; the -1 guard makes a
	/// second call do nothing.
	/// </summary>
	public void CloseDialog() {
		if(dialogContainer != -1) {
			Destroy(gui.containers[dialogContainer].gameObject);
			gui.ResetGameInputZLevel();
			gui.DeleteGUIInFocus();
			dialogContainer = -1;
		}
	}

	public void ToCredits() {
		Dialog dialog = (Instantiate(dialogPrefab) as GameObject).GetComponent<Dialog>();
		dialog.Initialize(Dialog.DialogType.Credits, this, gameInput);
		dialog.InitializeCredits();
		// Modal: touches on the menu behind go to Dialog.NonGUIClick, which closes the credits.
		gameInput.SetZLevel(dialog.transform.position.z);
		isCreditsUp = true;
	}

	public void ToUpgrade() {
		BuyProduct(0);
	}
}
