/*
 * Runs the monitoring screen, either as the server that records or as a client that receives.
 * Awake finds the child lamps, the waiting circle and the audio and video managers. Initialize and
 * Restart must run before any dialog method, since those use game, net and gui. Restart builds a
 * new GUI and starts battery polling. The first Update after that starts video and audio and, on
 * an unlicensed server, a trial countdown. All dialogs share dialogContainer, and ToMenu or
 * ToPreferences tear everything down through StopMonitor.
 */
using System.Threading;
using UnityEngine;

public class Monitor : MonoBehaviour
{
	public enum Modes
	{
		None,
		Client,
		Server
	}
	
	private enum Status
	{
		Stopped,
		Running
	};
	
	// values of the 3 conditions the batteries are in
	private static float BATTERY_FULL = 0.8f;
	/// <summary>
	/// A battery level at or below this shows red; at or above BATTERY_FULL it shows green.
	/// </summary>
	private static float BATTERY_EMPTY = 0.2f;
	/// <summary>
	/// Seconds between the UpdateBatteryLamps calls scheduled in Restart.
	/// </summary>
	private static float BATTERY_CHECK_INTERVAL = 60f;
	/// <summary>
	/// Scale of the waiting circle while it sits centred in the waiting dialog; the shrunk scale is
	/// used once that dialog is gone but the connection is still yellow.
	/// </summary>
	private static Vector3 WAITING_CIRCLE_SIZE_FULL = new Vector3(0.15f, 0.15f, 1f);
	private static Vector3 WAITING_CIRCLE_SIZE_SHRINKED = new Vector3(0.07f, 0.07f, 1f);
	/// <summary>
	/// Trial length in seconds of Time.time, compared in Update against trialTimer.
	/// </summary>
	private static float TRIAL_TIME = 600f;

	public GameObject guiPrefab;
	/// <summary>
	/// Set through SetMode, which also passes it to the audio and video managers; Awake resets it
	/// to None.
	/// </summary>
	public Modes mode;
	
	private Game game;
	private State state;
	private AudioManager audioManager;
	private VideoManager videoManager;
	private VideoPreview videoPreview;
	private MyGUI gui;
	private Net net;
	/// <summary>
	/// Stopped tells the next Update to start video and audio; Restart sets it back to Stopped.
	/// </summary>
	private Status status;
	
	private int mainContainer;
	/// <summary>
	/// Index into gui.containers of the open dialog, or -1 when none is open; ToWaiting and
	/// ToWarningDialog build nothing unless it is -1.
	/// </summary>
	private int dialogContainer;
	/// <summary>
	/// Placed over the video preview; its background holds the sleep icon whose tap calls
	/// ActivateTransmission.
	/// </summary>
	private int activateContainer;
	private int activateContainerBackground;
	
	private Lamp lampConnection;
	private Lamp lampBatteryRecording;
	private Lamp lampBatterySelf;
	private Mesh3D waitingCircle;
	
	/// <summary>
	/// Limits the low-battery warning in SetBatteryRecordingLamp to once per Restart.
	/// </summary>
	private bool hasBatteryWarningBeenShown;
	/// <summary>
	/// Time.time when the trial began, or -1 when no trial countdown is running.
	/// </summary>
	private float trialTimer;

	/// <summary>
	/// Each lookup expects the named child to exist; a missing one makes transform.Find return null
	/// and GetComponent throw.
	/// </summary>
	void Awake()
	{
		lampConnection = transform.Find("Lamp Connection").GetComponent<Lamp>();
		lampBatteryRecording = transform.Find("Lamp Battery Recording").GetComponent<Lamp>();
		lampBatterySelf = transform.Find("Lamp Battery Self").GetComponent<Lamp>();
		waitingCircle = transform.Find("Waiting Circle").GetComponent<Mesh3D>();
		audioManager = transform.Find("AudioManager").GetComponent<AudioManager>();
		videoManager = transform.Find("VideoManager").GetComponent<VideoManager>();
		videoPreview = transform.Find("VideoPreviewAnchor/VideoPreview").GetComponent<VideoPreview>();
		mode = Modes.None;
		dialogContainer = -1;
		waitingCircle.gameObject.SetActiveRecursively(false);
	}

	public void Initialize(Game g, Net n)
	{
		game = g;
		state = game.state;
		net = n;
	}
	
	/// <summary>
	/// Example: if the trial starts at Time.time 30, the check below fires on the first frame after
	/// Time.time passes 630.
	/// </summary>
	void Update()
	{
		if(status == Status.Stopped)
		{
			videoManager.StartVideo();
			audioManager.StartAudio();
			status = Status.Running;
			// Only a server without product 0 starts the countdown and shows the trial dialog;
			// every other case disables it with -1.
			if(mode == Modes.Server && !game.state.jniBridge.isProduct0Acquired)
			{
				trialTimer = Time.time;
				ToTrial(state.GetDialog(39));
			}
			else
			{
				trialTimer = -1f;
			}
		}
		// If the server is not using the apps with a license bought, after
		// TRIAL_TIME seconds the monitor needs to stop, as the trial
		// expired. We need also to send a message to the client to stop
		// in this case.
		if(mode == Modes.Server && trialTimer != -1f && Time.time > trialTimer + TRIAL_TIME)
		{
			// The purchase is checked again, so buying during the trial just turns the timer off
			// instead of ending the session.
			if(!game.state.jniBridge.isProduct0Acquired)
			{
				game.showTrialDialog = true;
				// Tells clients before StopMonitor disconnects the network.
				net.SendTrialTimerEnded();
				ToMenu();
			}
			else
			{
				trialTimer = -1f;
			}
		}
	}
	
	/// <summary>
	/// Each call instantiates a fresh GUI from guiPrefab, so any container index held from an
	/// earlier GUI no longer applies.
	/// </summary>
	public void Restart()
	{
		gui = (Instantiate(guiPrefab) as GameObject).GetComponent<MyGUI>();
		gui.Initialize(game, game.gameInput);
		MyGUI.CenterOnScreen(gui.transform);
		MyGUI.ResizeToScreenSize(gui.transform);
		
		mainContainer = gui.AddContainer();
		
		Vector3 containerWindowSize = gui.containers[mainContainer].GetSize();
		Vector3 containerWindowCenter = gui.containers[mainContainer].GetCenter();
		// An inner container with the same size and centre as the main one holds the help, home
		// and preferences buttons and the top label.
		int container = gui.AddContainer(mainContainer, containerWindowSize, new Vector2(containerWindowCenter.x, containerWindowCenter.y), true);
		
		TouchDelegate touchHelp = new TouchDelegate(ToHelp);
		gui.AddButton(container, new Vector3(0.12f, 0.12f, 1f), touchHelp, MyGUI.GUIAlignment.Center, 0f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_HELP_BUTTON, 1);
		
		TouchDelegate touchMenu = new TouchDelegate(ToMenu);
		gui.AddButton(container, new Vector3(0.12f, 0.12f, 1f), touchMenu, MyGUI.GUIAlignment.Left, 0.025f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_HOME_BUTTON, 1);
		
		TouchDelegate touchPreferences = new TouchDelegate(ToPreferences);
		gui.AddButton(container, new Vector3(0.12f, 0.12f, 1f), touchPreferences, MyGUI.GUIAlignment.Right, 0.025f, MyGUI.GUIAlignment.Bottom, 0.025f, Game.GUI_UV_PREFERENCES_BUTTON, 1);
		
		gui.AddLabel(" ", container, new Vector3(0.15f, 0.15f, 1f), MyGUI.GUIAlignment.Center, 0f, MyGUI.GUIAlignment.Top, 0.015f, 0.0125f, 0.25f, MyGUI.GUIBackground.Quad, Game.GUI_CUT, 3);
		
		TouchDelegate touchActivate = new TouchDelegate(ActivateTransmission);
		// Sized and placed over the video preview at z -7; the background square is 70% of that
		// height, e.g. a preview 1.0 high gives a 0.7 square, at z -12.
		activateContainer = gui.AddContainer(mainContainer, new Vector3(videoPreview.transform.lossyScale.x, videoPreview.transform.lossyScale.y, containerWindowSize.z), new Vector3(videoPreview.transform.position.x, videoPreview.transform.position.y, -7f), true);
		activateContainerBackground = gui.AddContainer(activateContainer, new Vector3(gui.containers[activateContainer].GetSize().y*0.7f, gui.containers[activateContainer].GetSize().y*0.7f, containerWindowSize.z), new Vector3(videoPreview.transform.position.x, videoPreview.transform.position.y, -12f), touchActivate, MyGUI.GUIBackground.QuadWithCollider, 2, Game.GUI_UV_ACTIVITY_ZZZSLEEP, true);
		
		// A zero delay sets the battery lamps at once; StopMonitor cancels this by the same method
		// name.
		InvokeRepeating("UpdateBatteryLamps", 0f, BATTERY_CHECK_INTERVAL);
		
		status = Status.Stopped;
		videoPreview.Initialize(this, game);
		audioManager.Initialize(this, net, game.state);
		// The video manager gets both activate containers so it can show or hide the sleep overlay
		// itself.
		videoManager.Initialize(this, net, game.state, videoPreview, gui.containers[activateContainer], gui.containers[activateContainerBackground]);
		hasBatteryWarningBeenShown = false;
	}
	
	public bool isVideoPreviewNotSelected()
	{
		return videoPreview.mode != VideoPreview.VideoPreviewModes.Selected;
	}
	
	public void ResetAudioActivityTimer()
	{
		audioManager.ResetAudioActivityTimer();
	}
	
	/// <summary>
	/// On a client, green hides the waiting circle and closes any dialog, and yellow shows the
	/// waiting dialog. Any other client state only sets the lamp. On the server the circle is
	/// hidden for every state.
	/// </summary>
	public void SetConnectionLamp(Lamp.State s)
	{
		lampConnection.SetState(s);
		if(s == Lamp.State.Green && mode == Modes.Client)
		{
			waitingCircle.gameObject.SetActiveRecursively(false);
			CloseDialog();
		}
		else if(s == Lamp.State.Yellow && mode == Modes.Client)
		{
			waitingCircle.gameObject.SetActiveRecursively(true);
			ToWaiting();
		}
		else if(mode == Modes.Server)
		{
			waitingCircle.gameObject.SetActiveRecursively(false);
		}
	}
	
	public void SetBatteryRecordingLamp(Lamp.State s)
	{
		lampBatteryRecording.SetState(s);
		// Warns only on a client, on red, once, and only if no other dialog is open; otherwise the
		// warning is skipped, not queued.
		if(mode == Modes.Client && s == Lamp.State.Red && !hasBatteryWarningBeenShown && dialogContainer == -1)
		{
			ToWarningDialog(state.GetDialog(35));
			state.PlaySound(2);
			hasBatteryWarningBeenShown = true;
		}
	}
	
	/// <summary>
	/// On the server its own battery is the recording battery, so the state is sent to clients and
	/// mirrored on the local recording lamp.
	/// </summary>
	public void SetBatterySelfLamp(Lamp.State s)
	{
		lampBatterySelf.SetState(s);
		if(mode == Modes.Server)
		{
			net.SendBatteryRecordingState(s);
			SetBatteryRecordingLamp(s);
		}
	}
	
	public void ReceiveTrialTimerEnded()
	{
		if(mode == Modes.Client)
		{
			// Clears any open dialog first, since ToTrial overwrites dialogContainer without
			// checking it.
			CloseDialog();
			ToTrial(state.GetDialog(41));
			state.PlaySound(2);
		}
	}
	
	public void SetMode(Modes m)
	{
		mode = m;
		audioManager.SetMode(m);
		videoManager.SetMode(m);
	}
	
	public void PauseVideo()
	{
		videoManager.PauseVideo();
	}
	
	public void ContinueVideo()
	{
		videoManager.ContinueVideo();
	}
	
	/// <summary>
	/// Dialog pattern shared with the methods below: a full-screen container 10 units nearer the
	/// camera than the main one, a dim that closes the dialog when touched, and game input moved to
	/// the dim's z. A content container then sits 2 units in front, holding header, rows and footer
	/// labels.
	/// </summary>
	public void ToHelp()
	{
		dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 10f), true);
		
		TouchDelegate touchDim = new TouchDelegate(CloseDialog);
		int dim = gui.AddDim(dialogContainer, touchDim);
		gui.SetGameInputZLevel(gui.dims[dim].transform.position.z);
		
		int container = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x*0.95f, gui.GetSize().y*0.75f, 1f), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.45f, gui.containers[dialogContainer].GetCenter().z - 2f), false);
		gui.AddLabel(state.GetDialog(0), container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
		
		gui.AddImageLabel(state.GetDialog(1), container, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0f, new Vector4(0.125f, 0f, 0.0125f, 0.0125f), 0.25f, 0, Game.GUI_UV_FIELD, 1, Game.GUI_UV_MICROPHONE, 0.1f);
		gui.AddImageLabel(state.GetDialog(2), container, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0f, new Vector4(0.125f, 0f, 0.0125f, 0.0125f), 0.25f, 0, Game.GUI_UV_FIELD, 1, Game.GUI_UV_BATTERY, 0.1f);
		gui.AddImageLabel(state.GetDialog(3), container, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0f, new Vector4(0.125f, 0f, 0.0125f, 0.0125f), 0.25f, 0, Game.GUI_UV_FIELD, 1, Game.GUI_UV_CONNECTION, 0.1f);
		gui.AddImageLabel(state.GetDialog(4), container, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0f, new Vector4(0.125f, 0f, 0.0125f, 0.075f), 0.25f, 0, Game.GUI_UV_FIELD, 1, Game.GUI_UV_VOLUME, 0.1f);
		
		gui.AddLabel(" ", container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
	}
	
	/// <summary>
	/// With no dialog open, this builds the waiting dialog and centres the large circle on it. If
	/// another dialog is open it leaves that dialog and shrinks the circle instead.
	/// </summary>
	public void ToWaiting()
	{
		if(dialogContainer == -1)
		{
			dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 10f), true);
			
			TouchDelegate touchDim = new TouchDelegate(CloseDialog);
			int dim = gui.AddDim(dialogContainer, touchDim);
			gui.SetGameInputZLevel(gui.dims[dim].transform.position.z);
			
			int container = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x*0.85f, gui.GetSize().y*0.75f, 1f), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.3f, gui.containers[dialogContainer].GetCenter().z - 2f), false);
			gui.AddLabel(state.GetDialog(33), container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
			gui.AddImageLabel(state.GetDialog(34), container, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0f, new Vector4(0.125f, 0f, 0.0125f, 0.0125f), 0.25f, 0, Game.GUI_UV_FIELD, 0, Game.GUI_UV_WARNING_SIGN, 0.1f);
			gui.AddLabel(" ", container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
			EnlargeWaitingCircle();
		}
		else
		{
			ShrinkWaitingCircle();
		}
	}
	
	/// <summary>
	/// If a dialog is already open the message is dropped.
	/// </summary>
	public void ToWarningDialog(string message)
	{
		if(dialogContainer == -1)
		{
			dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 10f), true);
			
			TouchDelegate touchDim = new TouchDelegate(CloseDialog);
			int dim = gui.AddDim(dialogContainer, touchDim);
			gui.SetGameInputZLevel(gui.dims[dim].transform.position.z);
			
			int container = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x*0.85f, gui.GetSize().y*0.75f, 1f), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.3f, gui.containers[dialogContainer].GetCenter().z - 2f), false);
			gui.AddLabel(state.GetDialog(32), container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
			gui.AddImageLabel(message, container, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0f, new Vector4(0.125f, 0f, 0.0125f, 0.0125f), 0.25f, 0, Game.GUI_UV_FIELD, 0, Game.GUI_UV_WARNING_SIGN, 0.1f);
			gui.AddLabel(" ", container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
		}
	}
	
	/// <summary>
	/// Builds a new dialog without checking dialogContainer. Its upgrade button calls ToUpgrade,
	/// and touching the dim closes it like any other dialog.
	/// </summary>
	public void ToTrial(string message)
	{
		dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 10f), true);
		
		TouchDelegate touchDim = new TouchDelegate(CloseDialog);
		int dim = gui.AddDim(dialogContainer, touchDim);
		gui.SetGameInputZLevel(gui.dims[dim].transform.position.z);

		int container = gui.AddContainer(dialogContainer, new Vector3(gui.GetSize().x*0.95f, gui.GetSize().y*0.75f, 1f), new Vector3(gui.GetCenter().x, gui.GetCenter().y + 0.3f, gui.containers[dialogContainer].GetCenter().z - 2f), false);
		gui.AddLabel(state.GetDialog(38), container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.25f, 1, Game.GUI_UV_RADIO_BOX_HEADER);
		gui.AddImageLabel(message, container, MyGUI.GUIAlignment.Left, MyGUI.GUIBackground.NinePatch, 0f, new Vector4(0.125f, 0f, 0.0125f, 0.0125f), 0.25f, 0, Game.GUI_UV_FIELD, 0, Game.GUI_UV_WARNING_SIGN, 0.1f);
		
		TouchDelegate touchUpgrade = new TouchDelegate(ToUpgrade);
		gui.AddButton(container, new Vector3(0.15f, 0.15f, 1f), touchUpgrade, MyGUI.GUIAlignment.Center, 0f, MyGUI.GUIAlignment.Center, -0.15f, Game.GUI_UV_UPGRADE, 0);
		gui.AddLabel(" ", container, MyGUI.GUIAlignment.Center, MyGUI.GUIBackground.NinePatch, 0f, 0.0125f, 0.125f, 1, Game.GUI_UV_RADIO_BOX_FOOTER);
	}

	/// <summary>
	/// Destroying the dialog container also removes its dim and labels. A client still on yellow
	/// keeps the waiting circle, shrunk to its corner spot.
	/// </summary>
	public void CloseDialog()
	{
		if(dialogContainer != -1)
		{
			Destroy(gui.containers[dialogContainer].gameObject);
			gui.ResetGameInputZLevel();
			gui.DeleteGUIInFocus();
			dialogContainer = -1;
			if(lampConnection.GetState() == Lamp.State.Yellow && mode == Modes.Client)
			{
				ShrinkWaitingCircle();
			}
		}
	}
	
	private void ShrinkWaitingCircle()
	{
		// Borders are set before SetPosition, which places the circle from them.
		waitingCircle.borderTop = 0.06f;
		waitingCircle.borderLeft = 0.15f;
		waitingCircle.SetPosition();
		waitingCircle.transform.localScale = WAITING_CIRCLE_SIZE_SHRINKED;
	}
	
	private void EnlargeWaitingCircle()
	{
		// 4 units in front of the dialog container so the circle draws over the dialog.
		waitingCircle.transform.position = gui.containers[dialogContainer].transform.position + new Vector3(0f, 0f, -4f);
		waitingCircle.transform.localScale = WAITING_CIRCLE_SIZE_FULL;
	}
	
	/// <summary>
	/// Uses dialogContainer so CloseDialog can remove it, but sits only 5 units in front of the
	/// main container and uses the caller's touch handler.
	/// </summary>
	public void AddVideoDimBackground(TouchDelegate onTouch)
	{
		dialogContainer = gui.AddContainer(mainContainer, gui.GetSize(), new Vector3(gui.GetCenter().x, gui.GetCenter().y, gui.containers[mainContainer].transform.position.z - 5f), true);
		int dim = gui.AddDim(dialogContainer, onTouch);
		gui.SetGameInputZLevel(gui.dims[dim].transform.position.z);
	}
	
	/// <summary>
	/// Reached from the sleep-icon tap and, on the server, from ReceiveContinueVideoOnServer.
	/// </summary>
	public void ActivateTransmission()
	{
		videoManager.ContinueVideo();
		audioManager.ContinueRecording();
	}
	
	public void ToUpgrade()
	{
		game.BuyProduct(0);
	}
	
	public void ToPreferences()
	{
		StopMonitor();
		game.SetGameMode(Game.Mode.Preferences);
	}
	
	public void ToMenu()
	{
		StopMonitor();
		game.SetGameMode(Game.Mode.Menu);
	}
	
	/// <summary>
	/// Destroying the GUI removes every container, so the battery polling and streams are stopped
	/// here too. Any mode other than Client, None included, stops the server.
	/// </summary>
	private void StopMonitor()
	{
		Destroy(gui.gameObject);
		// An open dialog goes with the GUI.
		dialogContainer = -1;
		CancelInvoke("UpdateBatteryLamps");
		videoManager.StopVideo();
		audioManager.StopAudio();
		if(mode == Modes.Client)
		{
			net.StopClient();
		}
		else
		{
			net.StopServer();
		}
	}
	
	public void AddOpusBytesToAudioBuffer(byte[] opusBytes)
	{
		audioManager.OpusDecode(opusBytes);
	}
	
	public void SetVideoFrame(byte[] pixels)
	{
		videoManager.SetVideoFrame(pixels);
	}
	
	public void ReceiveSensitivityKnobPos(int pos)
	{
		audioManager.ReceiveSensitivityKnobPos(pos);
	}
	
	public Vector3 GetVideoDimension()
	{
		return videoManager.dimension;
	}
	
	public void SetVideoDimension(Vector3 dimension)
	{
		videoManager.SetDimension(dimension);		
	}
	
	public void ReceiveContinueVideoOnClients()
	{
		// A continue from the server disables the client's activate button, and a pause enables it
		// again.
		videoManager.DisableActiveButton();
	}
	
	public void ReceiveContinueVideoOnServer()
	{
		ActivateTransmission();
	}
	
	public void ReceivePauseVideoOnClients()
	{
		videoManager.EnableActiveButton();
	}
	
	/// <summary>
	/// Example: 0.5 is between 0.2 and 0.8, so yellow; 0.8 gives green and 0.2 gives red.
	/// </summary>
	public void UpdateBatteryLamps()
	{
		float level = game.state.jniBridge.GetBatteryLevel();
		if(level >= BATTERY_FULL)
		{
			SetBatterySelfLamp(Lamp.State.Green);
		}
		else if(level <= BATTERY_EMPTY)
		{
			SetBatterySelfLamp(Lamp.State.Red);
		}
		else
		{
			SetBatterySelfLamp(Lamp.State.Yellow);
		}
	}
}
