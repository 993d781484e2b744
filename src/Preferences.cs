/*
 * Builds and runs a preferences screen. Awake collects the microphone and camera names. Initialize
 * takes the Game and its state and fills the localized option lists. Restart then lays out a
 * headline, a bottom bar with home and help buttons, and a scrollable list of labelled dropdowns
 * and two port fields. Each control's index in the shared MyGUI is kept so that callbacks can
 * reach it later. Dropdown choices are saved in state as the option's array position, port edits
 * are parsed and checked against each other before saving, and the help and warning pop-ups share
 * one dialog slot that CloseDialog removes.
 */
using UnityEngine;
using System;

public class Preferences : MonoBehaviour {
	public GameObject guiPrefab;
	private Game game;
	private State state;
	private MyGUI gui;
	/// <summary>
	/// Index into gui.containers of the root container that Restart creates; ToHelp and
	/// ToWarningDialog nest their pop-ups inside it.
	/// </summary>
	private int container;
	/// <summary>
	/// Index of the open pop-up container, or -1 after CloseDialog has removed it; CloseDialog does
	/// nothing while it is -1.
	/// </summary>
	private int dialogContainer;
	/// <summary>
	/// Indices into gui.textInputs, used to write a rejected port value back into its field.
	/// </summary>
	private int textInputServerPort;
	private int textInputBroadcastPort;
	/// <summary>
	/// Option labels shown by the dropdowns; a stored preference is a position in one of these
	/// arrays.
	/// </summary>
	private string[] microphoneDevices;
	private string[] cameraDevices;
	private string[] imagesPerSecond;
	private string[] transmitTimes;
	private string[] startStopSound;

	/// <summary>
	/// Copies the device names into plain arrays once, in the order Unity reports them, so a stored
	/// index keeps picking the same entry in the camera and microphone dropdowns.
	/// </summary>
	private void Awake() {
		WebCamDevice[] availableCameraDevices = WebCamTexture.devices;
		cameraDevices = new string[availableCameraDevices.Length];
		for(int i = 0; i < availableCameraDevices.Length; i++) {
			cameraDevices[i] = availableCameraDevices[i].name;
		}
		microphoneDevices = new string[Microphone.devices.Length];
		for(int i = 0; i < Microphone.devices.Length; i++) {
			microphoneDevices[i] = Microphone.devices[i];
		}
	}

	/// <summary>
	/// Needs Initialize to have run first, because it reads game, state and the option arrays, and
	/// it also needs Awake's device lists. Each call instantiates a fresh GUI from the prefab and
	/// rebuilds the whole layout; ToMenu destroys it again.
	/// </summary>
	public void Restart() {
		gui = (Instantiate(guiPrefab) as GameObject).GetComponent<MyGUI>();
		gui.Initialize(game, game.gameInput);
		MyGUI.CenterOnScreen(gui.transform);
		MyGUI.ResizeToScreenSize(gui.transform);
		container = gui.AddContainer();
		Vector3 containerSize = gui.containers[container].GetSize();
		Vector3 containerCenter = gui.containers[container].GetCenter();
		// The headline is centred on the container's top edge at z -5, and the bottom bar (height
		// 0.2) is centred 0.1 above the bottom edge at z -6, so it sits flush with that edge.
		int headlineContainer = gui.AddContainer(container, containerSize, new Vector3(containerCenter.x, containerCenter.y + containerSize.y / 2, -5), false);
		gui.AddLabel(state.GetDialog(16), headlineContainer, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 0, Game.GUI_UV_HEADLINE);
		int bottomLineContainer = gui.AddContainer(container, new Vector3(containerSize.x, 0.2f, containerSize.z), new Vector3(containerCenter.x, containerCenter.y - containerSize.y / 2 + 0.1f, -6), null, MyGUI.GUIBackground.Quad, 0, Game.GUI_UV_BOTTOMLINE, true);
		gui.AddButton(bottomLineContainer, new Vector3(0.12f, 0.12f, 1), ToMenu, MyGUI.GUIAlignment.Left, 0.025f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_HOME_BUTTON, 1);
		gui.AddButton(bottomLineContainer, new Vector3(0.12f, 0.12f, 1), ToHelp, MyGUI.GUIAlignment.Center, 0, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_HELP_BUTTON, 1);
		// The scroll area takes the height left over after the measured headline and the bottom
		// bar; for example, a container 2.0 high with a 0.3 headline and the 0.2 bar leaves 1.5.
		// Its y is the container's top edge minus the headline height.
		int scrollableContainer = gui.AddContainerScrollable(container, new Vector3(containerSize.x, containerSize.y - gui.containers[headlineContainer].GetSize().y - gui.containers[bottomLineContainer].GetSize().y, containerSize.z), new Vector2(containerCenter.x, containerCenter.y + containerSize.y / 2 - gui.containers[headlineContainer].GetSize().y), MyGUI.GUIBackground.QuadWithCollider, 1,  Game.GUI_UV_BLANK, 0, Game.GUI_UV_SCROLL_BLEND_TOP, 0, Game.GUI_UV_SCROLL_BLEND_BOTTOM);
		gui.AddLabel(state.GetDialog(17), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 0, Game.GUI_UV_LABEL);
		// Each dropdown gets its current stored index through its GetDefault method, which may
		// reset an out-of-range value before it is shown.
		gui.AddDropdown(microphoneDevices, GetDefaultMicrophoneDevice(), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 0, Game.GUI_UV_FIELD, SelectDropdown1, OpenDropdown1, Game.GUI_UV_DROPDOWN_OPEN, 1);
		gui.AddLabel(state.GetDialog(18), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 0, Game.GUI_UV_LABEL);
		gui.AddDropdown(cameraDevices, GetDefaultCameraDevice(), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 0, Game.GUI_UV_FIELD, SelectDropdown2, OpenDropdown2, Game.GUI_UV_DROPDOWN_OPEN, 1);
		gui.AddLabel(state.GetDialog(19), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 0, Game.GUI_UV_LABEL);
		// The port fields start from the stored values converted to text, and edits come back
		// through UpdateServerPort and UpdateBroadcastPort.
		textInputServerPort = gui.AddTextInput(""+state.GetPreferenceServerPort(), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 0, Game.GUI_UV_FIELD, 1, Game.GUI_UV_TEXT_INPUT, 1, Game.GUI_UV_TEXT_INPUT_CURSOR, 1, Game.GUI_UV_TEXT_OPEN, 5, UpdateServerPort);
		gui.AddLabel(state.GetDialog(20), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 0, Game.GUI_UV_LABEL);
		textInputBroadcastPort = gui.AddTextInput(""+state.GetPreferenceBroadcastPort(), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 0, Game.GUI_UV_FIELD, 1, Game.GUI_UV_TEXT_INPUT, 1, Game.GUI_UV_TEXT_INPUT_CURSOR, 1, Game.GUI_UV_TEXT_OPEN, 5, UpdateBroadcastPort);
		gui.AddLabel(state.GetDialog(21), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 0, Game.GUI_UV_LABEL);
		gui.AddDropdown(transmitTimes, GetDefaultTransmitTime(), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 0, Game.GUI_UV_FIELD, SelectDropdown3, OpenDropdown3, Game.GUI_UV_DROPDOWN_OPEN, 1);
		gui.AddLabel(state.GetDialog(22), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 0, Game.GUI_UV_LABEL);
		gui.AddDropdown(imagesPerSecond, GetDefaultImagesPerSecond(), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 0, Game.GUI_UV_FIELD, SelectDropdown4, OpenDropdown4, Game.GUI_UV_DROPDOWN_OPEN, 1);
		gui.AddLabel(state.GetDialog(43), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.3f, 0, Game.GUI_UV_LABEL);
		gui.AddDropdown(startStopSound, GetDefaultStartStopSound(), scrollableContainer, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.Quad, 0, 0.0125f, 0.5f, 0, Game.GUI_UV_FIELD, SelectDropdown5, OpenDropdown5, Game.GUI_UV_DROPDOWN_OPEN, 1);
	}

	/// <summary>
	/// Must run before Restart or any OpenDropdown call. The option arrays have fixed lengths of 3,
	/// 4 and 2 entries, and these lengths are what the GetDefault checks clamp against.
	/// </summary>
	public void Initialize(Game g, GameInput input) {
		game = g;
		state = game.state;
		imagesPerSecond = new string[3] {state.GetDialog(23), state.GetDialog(24), state.GetDialog(25)};
		transmitTimes = new string[4] {state.GetDialog(26), state.GetDialog(27), state.GetDialog(28), state.GetDialog(29)};
		startStopSound = new string[2] {state.GetDialog(44), state.GetDialog(45)};
	}

	/// <summary>
	/// Each SelectDropdown stores the index that its matching OpenDropdown gave the chosen radio,
	/// so the value is a position in that dropdown's array.
	/// </summary>
	public void SelectDropdown1(int id) {
		state.SetPreferenceMicrophoneDevice(id);
	}

	public void SelectDropdown2(int id) {
		state.SetPreferenceCameraDevice(id);
	}

	public void SelectDropdown3(int id) {
		state.SetPreferenceTransmitTime(id);
	}

	public void SelectDropdown4(int id) {
		state.SetPreferenceImagesPerSecond(id);
	}

	public void SelectDropdown5(int id) {
		state.SetPreferenceStartStopSound(id);
	}

	/// <summary>
	/// An empty field or text that is not a number keeps the old value and rewrites the field with
	/// it.
	/// </summary>
	public void UpdateServerPort(string t) {
		int shortPort;
		if(!int.TryParse(t, out shortPort)) {
			gui.textInputs[textInputServerPort].UpdateTextInput(state.GetPreferenceServerPort().ToString());
			return;
		}
		// The server and broadcast ports may not be equal: a match restores the field to the saved
		// server port and opens a warning dialog instead of saving.
		if(shortPort != state.GetPreferenceBroadcastPort()) {
			state.SetPreferenceServerPort(shortPort);
		} else {
			gui.textInputs[textInputServerPort].UpdateTextInput(state.GetPreferenceServerPort().ToString());			
			ToWarningDialog(state.GetDialog(31));
		}
	}

	/// <summary>
	/// Mirrors UpdateServerPort. Text that is not a number, or a value equal to the stored server
	/// port, is not saved, and the field is rewritten with the saved broadcast port; a clash also
	/// shows a warning.
	/// </summary>
	public void UpdateBroadcastPort(string t) {
		int shortPort;
		if(!int.TryParse(t, out shortPort)) {
			gui.textInputs[textInputBroadcastPort].UpdateTextInput(state.GetPreferenceBroadcastPort().ToString());
			return;
		}
		if(shortPort != state.GetPreferenceServerPort()) {
			state.SetPreferenceBroadcastPort(shortPort);
		} else {
			gui.textInputs[textInputBroadcastPort].UpdateTextInput(state.GetPreferenceBroadcastPort().ToString());			
			ToWarningDialog(state.GetDialog(30));
		}
	}

	/// <summary>
	/// Fills the pop-up container that the dropdown supplies with a header, one radio per
	/// microphone and a blank footer. Each radio's value is its array position, and its select
	/// callback is the dropdownSelect passed in. Returns the index to show as selected, after
	/// clamping.
	/// </summary>
	public int OpenDropdown1(int containerID, DropdownDelegate dropdownSelect, RadioBox rB) {
		gui.AddLabel(state.GetDialog(17), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < microphoneDevices.Length; i++) {
			gui.AddRadio(microphoneDevices[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 1, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultMicrophoneDevice();
	}

	/// <summary>
	/// A stored index past the last device is reset to 0 and saved; for example, a stored 2 with
	/// two devices (last index 1) becomes 0. With no devices, Length - 1 is -1, so 0 is returned as
	/// well.
	/// </summary>
	private int GetDefaultMicrophoneDevice() {
		int selectedDevice = state.GetPreferenceMicrophoneDevice();
		if(selectedDevice > microphoneDevices.Length - 1) {
			selectedDevice = 0;
			state.SetPreferenceMicrophoneDevice(selectedDevice);
		}
		return selectedDevice;
	}

	/// <summary>
	/// Same layout as OpenDropdown1, built over the camera names.
	/// </summary>
	public int OpenDropdown2(int containerID, DropdownDelegate dropdownSelect, RadioBox rB) {
		gui.AddLabel(state.GetDialog(18), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < cameraDevices.Length; i++) {
			gui.AddRadio(cameraDevices[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 1, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultCameraDevice();
	}

	/// <summary>
	/// Same clamping as GetDefaultMicrophoneDevice, checked against the camera list.
	/// </summary>
	private int GetDefaultCameraDevice() {
		int selectedDevice = state.GetPreferenceCameraDevice();
		if(selectedDevice > cameraDevices.Length - 1) {
			selectedDevice = 0;
			state.SetPreferenceCameraDevice(selectedDevice);
		}
		return selectedDevice;
	}

	/// <summary>
	/// Same layout as OpenDropdown1, built over the four transmit-time labels.
	/// </summary>
	public int OpenDropdown3(int containerID, DropdownDelegate dropdownSelect, RadioBox rB) {
		gui.AddLabel(state.GetDialog(21), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < transmitTimes.Length; i++) {
			gui.AddRadio(transmitTimes[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 1, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultTransmitTime();
	}

	/// <summary>
	/// A stored value above 2, the last of the three entries, is reset to 0 and saved.
	/// </summary>
	private int GetDefaultImagesPerSecond() {
		int selectedImagesPerSecond = state.GetPreferenceImagesPerSecond();
		if(selectedImagesPerSecond > imagesPerSecond.Length - 1) {
			selectedImagesPerSecond = 0;
			state.SetPreferenceImagesPerSecond(selectedImagesPerSecond);
		}
		return selectedImagesPerSecond;
	}

	/// <summary>
	/// Same layout as OpenDropdown1, built over the three images-per-second labels.
	/// </summary>
	public int OpenDropdown4(int containerID, DropdownDelegate dropdownSelect, RadioBox rB) {
		gui.AddLabel(state.GetDialog(22), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < imagesPerSecond.Length; i++) {
			gui.AddRadio(imagesPerSecond[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 1, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultImagesPerSecond();
	}

	/// <summary>
	/// Clamps against the four entries, so a stored value of 4 or more becomes 0 and is saved.
	/// </summary>
	private int GetDefaultTransmitTime() {
		int selectedTransmitTime = state.GetPreferenceTransmitTime();
		if(selectedTransmitTime > transmitTimes.Length - 1) {
			selectedTransmitTime = 0;
			state.SetPreferenceTransmitTime(selectedTransmitTime);
		}
		return selectedTransmitTime;
	}

	/// <summary>
	/// Same layout as OpenDropdown1, built over the two start/stop sound labels.
	/// </summary>
	public int OpenDropdown5(int containerID, DropdownDelegate dropdownSelect, RadioBox rB) {
		gui.AddLabel(state.GetDialog(43), containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
		for(int i = 0; i < startStopSound.Length; i++) {
			gui.AddRadio(startStopSound[i], containerID, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.5f, 1, Game.GUI_UV_RADIO_BOX_VALUE, dropdownSelect, i, Game.GUI_UV_RADIO_BUTTON_ON, Game.GUI_UV_RADIO_BUTTON_OFF, rB);
		}
		gui.AddLabel(" ", containerID, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
		return GetDefaultStartStopSound();
	}

	/// <summary>
	/// There are two entries, so any stored value above 1 is reset to 0 and saved.
	/// </summary>
	private int GetDefaultStartStopSound() {
		int selectedStartStopSound = state.GetPreferenceStartStopSound();
		if(selectedStartStopSound > startStopSound.Length - 1) {
			selectedStartStopSound = 0;
			state.SetPreferenceStartStopSound(selectedStartStopSound);
		}
		return selectedStartStopSound;
	}

	/// <summary>
	/// Destroying the GUI root removes every control that Restart built before the game switches to
	/// menu mode.
	/// </summary>
	public void ToMenu() {
		Destroy(gui.gameObject);
		game.SetGameMode(Game.Mode.Menu);
	}

	public void ToHelp() {
		// The pop-up container spans the whole GUI and sits 10 lower on z than the root container.
		dialogContainer = gui.AddContainer(container, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[container].transform.position.z-10), true);	
		// The dim registers CloseDialog as its callback. Its z is handed to SetGameInputZLevel,
		// which CloseDialog later undoes with ResetGameInputZLevel.
		int dim = gui.AddDim(dialogContainer, CloseDialog);
		gui.SetGameInputZLevel(gui.dims[dim].transform.position.z);	
		// The help box is 95% of the GUI's width and 75% of its height, centred 0.45 above the GUI
		// centre and 2 lower on z than the dialog container.
		int headline = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.95f, gui.GetSize().y*0.75f, 1), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.45f, gui.containers[dialogContainer].GetCenter().z-2), false);
		gui.AddLabel(state.GetDialog(0), headline, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
		gui.AddImageLabel(state.GetDialog(15), headline, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.25f, 0, Game.GUI_UV_FIELD, 1, Game.GUI_UV_HELP_BUTTON, 0.1f);
		gui.AddLabel(" ", headline, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
	}

	/// <summary>
	/// Builds the same dim-backed pop-up as ToHelp but narrower (85% width, centred 0.3 above the
	/// centre), showing the given message beside a warning sign under a fixed title. It overwrites
	/// dialogContainer, so CloseDialog removes this pop-up.
	/// </summary>
	public void ToWarningDialog(string message) {
		dialogContainer = gui.AddContainer(container, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[container].transform.position.z-10), true);	
		int dim = gui.AddDim(dialogContainer, CloseDialog);
		gui.SetGameInputZLevel(gui.dims[dim].transform.position.z);	
		int warningDialog = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x * 0.85f, gui.GetSize().y*0.75f, 1), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.3f, gui.containers[dialogContainer].GetCenter().z-2), false);
		gui.AddLabel(state.GetDialog(32), warningDialog, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
		gui.AddImageLabel(message, warningDialog, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0, new Vector4(0.125f, 0, 0.0125f, 0.0125f), 0.25f, 0, Game.GUI_UV_FIELD, 0, Game.GUI_UV_WARNING_SIGN, 0.1f);
		gui.AddLabel(" ", warningDialog, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
	}

	public void CloseDialog() {
		// The -1 check makes later calls do nothing once the first call has destroyed the dialog
		// and reset the slot.
		if(dialogContainer != -1) {
			Destroy(gui.containers[dialogContainer].gameObject);
			gui.ResetGameInputZLevel();
			gui.DeleteGUIInFocus();
			dialogContainer = -1;
		}
	}

}
