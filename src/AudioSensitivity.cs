/*
 * Drives the sensitivity panel: a row of 15 lamps that shows the audio peak, and a rastered knob
 * that sets the sensitivity threshold. Awake scales the panel to the screen aspect, places the
 * lamps and creates the knob. Initialize then links the knob to State and AudioManager and applies
 * the saved knob position. AudioManager calls Display with each measured peak, and lamps light at
 * once as the level rises. Update switches them off one at a time as it falls, while CheckLamps
 * recolors lit lamps when the threshold changes.
 */
using UnityEngine;

public class AudioSensitivity : MonoBehaviour {

	#region Definitions

	public static int NUMBER_OF_SENSITIVITY_LAMPS = 15;
	/// <summary>
	/// Lamp spacing divisor: lamp i sits at -0.5 + (i+1)/16 across the background, so the 15 lamps
	/// fill the inner steps between its edges.
	/// </summary>
	private static float RASTER_STEPS = 16;
	/// <summary>
	/// Peak range covered by one lamp, 1/15.
	/// </summary>
	private static float LAMP_RESOLUTION = 1.0f/NUMBER_OF_SENSITIVITY_LAMPS;
	/// <summary>
	/// Seconds between switching off successive lamps as the level falls.
	/// </summary>
	private static float LAMP_FADE_OUT = 0.15f;
	private static int DEFAULT_SENSITIVITY = 1;

	public GameObject sensitivityLampPrefab;
	private AudioManager audioManager;

	private Lamp[] sensitivityLamps;
	private Transform sensitivityBackground;
	public GameObject knobPrefab;
	private RasteredLever knob;

	private Vector3 sensitivityLampStartPos;
	private State state;

	/// <summary>
	/// maxLamp is the lamp count the latest peak asks for; highestLampDisplayed is how many are
	/// lit, which stays above maxLamp while the meter fades.
	/// </summary>
	private int maxLamp;
	private int highestLampDisplayed;
	private float highestLampTimestamp;

	private static float BASE_SCREEN_RATIO = 0.6f;

	#endregion

	private void Awake() {

		// The y component reduces to 0.6 * 0.8 = 0.48 whatever the aspect, while x is aspect *
		// 0.8, for example 1.2 at aspect 1.5.
		Vector3 s = new Vector3((Camera.main.aspect)*0.8f, (Camera.main.aspect)*(BASE_SCREEN_RATIO / Camera.main.aspect)*0.8f, 1);

		sensitivityBackground = transform.Find("SensitivityBackground");
		// Scaled by s.x on both axes, so the background keeps its proportions.
		sensitivityBackground.transform.localScale = new Vector3(sensitivityBackground.transform.localScale.x*s.x, sensitivityBackground.transform.localScale.y*s.x, sensitivityBackground.transform.localScale.z);

		Vector3 screenPosOfLeverBackground = new Vector3(sensitivityBackground.transform.localPosition.x-sensitivityBackground.localScale.x/2.0f, sensitivityBackground.transform.localPosition.y-sensitivityBackground.localScale.y/2.0f, sensitivityBackground.transform.localPosition.z);

		Vector3 screenPosOfPowerLever = Camera.main.WorldToScreenPoint(transform.TransformPoint(screenPosOfLeverBackground));
		// Width between the background's lower-left corner on screen and the same point mirrored
		// from the right edge, given to the knob as its screen span.
		float screenLeverWidth = Screen.width-screenPosOfPowerLever.x*2;


		Transform lampsBackground = transform.Find("SensitivityLampsBackground");
		lampsBackground.localScale = new Vector3(lampsBackground.localScale.x*s.x, lampsBackground.localScale.y*s.y, lampsBackground.localScale.z);
		lampsBackground.parent = sensitivityBackground;
		lampsBackground.transform.localPosition = new Vector3(0.0f, 0.9f*(BASE_SCREEN_RATIO / Camera.main.aspect), 0.0f);

		sensitivityLamps = new Lamp[NUMBER_OF_SENSITIVITY_LAMPS];
		for(int i = 0; i < NUMBER_OF_SENSITIVITY_LAMPS; ++i) {
			sensitivityLamps[i] = ((GameObject)Instantiate(sensitivityLampPrefab, Vector3.zero, Quaternion.identity)).GetComponent<Lamp>();
			sensitivityLamps[i].transform.parent = sensitivityBackground;
			sensitivityLamps[i].transform.localPosition = new Vector3(-0.5f+(i+1)/RASTER_STEPS, 0.9f*(BASE_SCREEN_RATIO / Camera.main.aspect), -1.0f);
			sensitivityLamps[i].SetState(Lamp.State.Off);
		}


		GameObject knobGO = (GameObject)Instantiate(knobPrefab, new Vector3(sensitivityBackground.position.x, sensitivityBackground.position.y, -3), Quaternion.identity);
		knob = knobGO.AddComponent<RasteredLever>();
		knob.Initialize(RasteredLever.LeverType.Sensitivity, DEFAULT_SENSITIVITY, screenPosOfPowerLever, screenLeverWidth);
		knob.transform.parent = sensitivityBackground;

		maxLamp = 0;	
		highestLampDisplayed = 0;
	}

	public void Initialize(State s, AudioManager aM) {
		state = s;
		audioManager = aM;
		knob.Initialize(state, audioManager);

		// Relies on Awake having created the knob.
		knob.SetPositionRemotely(state.GetPreferenceSensitivityKnobPos());
	}

	private void Update() {

		// Lowers the meter by one lamp every 0.15 seconds until it reaches the level requested by
		// the last Display.
		if(highestLampDisplayed > maxLamp && Time.time > highestLampTimestamp+LAMP_FADE_OUT) {
			sensitivityLamps[highestLampDisplayed-1].SetState(Lamp.State.Off);
			highestLampDisplayed--;
			highestLampTimestamp = Time.time;
		}

	}

	public void Display(float max) {

		// Peaks below the knob's raster step ask for no lamps, and the lit ones then fade out
		// through Update.
		if(max < RasteredLever.RASTER) {
			maxLamp = 0;	
		} else {
			// The lamp count is the peak in 1/15 steps rounded up and clamped to 1..15: 0.25 * 15
			// = 3.75 gives 4 lamps. Only newly needed lamps are switched on here.
			maxLamp = (int)Mathf.Clamp(Mathf.Ceil(max/LAMP_RESOLUTION), 1, NUMBER_OF_SENSITIVITY_LAMPS);
			if(maxLamp > highestLampDisplayed) {

				for(int i = highestLampDisplayed; i < maxLamp; ++i) {	
					// Lamps below the knob position show yellow; from the knob position upward
					// they show red.
					if(i+1 < knob.pos) {
						sensitivityLamps[i].SetState(Lamp.State.Yellow);
					} else {
						sensitivityLamps[i].SetState(Lamp.State.Red);
					}
				}
				highestLampDisplayed = maxLamp;
				highestLampTimestamp = Time.time;

			}
		}

	}

	public void CheckLamps(float max) {
		// Same mapping as Display, applied to the threshold: lit lamps below that index turn
		// yellow and lit ones at or above it turn red, while lamps that are off stay off.
		int lampIndex = (int)Mathf.Clamp(Mathf.Ceil(max/LAMP_RESOLUTION), 1, NUMBER_OF_SENSITIVITY_LAMPS);
		for(int i = 0; i < lampIndex; ++i) {
			if(sensitivityLamps[i].GetState() == Lamp.State.Red) {
				sensitivityLamps[i].SetState(Lamp.State.Yellow);
			}
		}
		for(int i = lampIndex; i < highestLampDisplayed; ++i) {
			if(sensitivityLamps[i].GetState() == Lamp.State.Yellow) {
				sensitivityLamps[i].SetState(Lamp.State.Red);
			}
		}
	}

	public void ReceiveSensitivityKnobPos(int pos) {
		knob.SetPositionRemotely(pos);
	}

}
