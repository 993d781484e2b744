/*
 * Builds the volume panel: Awake scales the background by the screen aspect and creates a rastered
 * knob that starts at position 15 across the background's screen span. Initialize links the knob
 * to State and AudioManager and moves it to the saved volume position.
 */
using UnityEngine;

public class AudioVolume : MonoBehaviour {

	#region Definitions

	private static int DEFAULT_VOLUME = 15;

	public GameObject knobPrefab;
	private Transform volumeBackground;
	private RasteredLever knob;
	private State state;
	private AudioManager audioManager;

	#endregion

	private void Awake() {

		float s = (Camera.main.aspect)*0.8f;

		volumeBackground = transform.Find("VolumeBackground");
		// Scales all three axes by aspect * 0.8, for example 1.2 at aspect 1.5.
		volumeBackground.localScale *= s;

		Vector3 screenPosOfVolumeBackground = new Vector3(volumeBackground.localPosition.x-volumeBackground.localScale.x/2.0f, volumeBackground.localPosition.y-volumeBackground.localScale.y/2.0f, volumeBackground.localPosition.z);

		Vector3 screenPosOfPowerLever = Camera.main.WorldToScreenPoint(transform.TransformPoint(screenPosOfVolumeBackground));
		// Screen span between the lower-left corner and its mirror from the right edge.
		float screenLeverWidth = Screen.width-screenPosOfPowerLever.x*2;

		GameObject knobGO = (GameObject)Instantiate(knobPrefab, new Vector3(volumeBackground.position.x, volumeBackground.position.y, -3), Quaternion.identity);
		knob = knobGO.AddComponent<RasteredLever>();
		knob.Initialize(RasteredLever.LeverType.Volume, DEFAULT_VOLUME, screenPosOfPowerLever, screenLeverWidth);
		knob.transform.parent = volumeBackground;
	}

	public void Initialize(State s, AudioManager aM) {
		state = s;
		audioManager = aM;
		knob.Initialize(state, audioManager);

		knob.SetPositionRemotely(state.GetPreferenceVolumeKnobPos());
	}

}
