// What the Game keeps across scenes: the mode, the Android bridge, the dialog texts, the preferences and the sounds.
using System;
using System.IO;
using UnityEngine;

public class State {
	private static string[] dialogs;

	public Game.Mode gameMode;
	public JniBridge jniBridge;
	private AudioSource audio;
	private AudioClip[] sounds;

	public State(AudioSource a) {
		jniBridge = new JniBridge();
		audio = a;
		// blank placeholders
		string[] names = {"start", "stop", "warning"};
		sounds = new AudioClip[names.Length];
		for(int i = 0; i < names.Length; i++) {
			sounds[i] = AudioClip.Create(names[i], 4410, 1, 44100, false, false);
		}
	}

	/// <summary>Line i of Dialogs.txt beside the binaries; "\n" in a line is a line break.</summary>
	public string GetDialog(int i) {
		if(dialogs == null) {
			dialogs = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Dialogs.txt"));
		}
		return dialogs[i].Replace("\\n", "\n");
	}

	/// <summary>0 start, 1 stop, 2 warning.</summary>
	public void PlaySound(int id) {
		audio.PlayOneShot(sounds[id]);
	}

	public void ShowAd() {
		jniBridge.ShowAd();
	}

	public int GetPreferenceMicrophoneDevice() { return PlayerPrefs.GetInt("MicrophoneDevice", 0); }
	public void SetPreferenceMicrophoneDevice(int v) { PlayerPrefs.SetInt("MicrophoneDevice", v); }
	public int GetPreferenceCameraDevice() { return PlayerPrefs.GetInt("CameraDevice", 0); }
	public void SetPreferenceCameraDevice(int v) { PlayerPrefs.SetInt("CameraDevice", v); }
	public int GetPreferenceServerPort() { return PlayerPrefs.GetInt("ServerPort", 25000); }
	public void SetPreferenceServerPort(int v) { PlayerPrefs.SetInt("ServerPort", v); }
	public int GetPreferenceBroadcastPort() { return PlayerPrefs.GetInt("BroadcastPort", 25001); }
	public void SetPreferenceBroadcastPort(int v) { PlayerPrefs.SetInt("BroadcastPort", v); }
	/// <summary>0..3 = 5, 15, 30, 60 s of sending after the last loud sound.</summary>
	public int GetPreferenceTransmitTime() { return PlayerPrefs.GetInt("TransmitTime", 0); }
	public void SetPreferenceTransmitTime(int v) { PlayerPrefs.SetInt("TransmitTime", v); }
	/// <summary>0..2 = 1, 2, 4 images a second.</summary>
	public int GetPreferenceImagesPerSecond() { return PlayerPrefs.GetInt("ImagesPerSecond", 0); }
	public void SetPreferenceImagesPerSecond(int v) { PlayerPrefs.SetInt("ImagesPerSecond", v); }
	/// <summary>0 = on, 1 = off.</summary>
	public int GetPreferenceStartStopSound() { return PlayerPrefs.GetInt("StartStopSound", 0); }
	public void SetPreferenceStartStopSound(int v) { PlayerPrefs.SetInt("StartStopSound", v); }
	public int GetPreferenceSensitivityKnobPos() { return PlayerPrefs.GetInt("SensitivityKnobPos", 1); }
	public void SetPreferenceSensitivityKnobPos(int v) { PlayerPrefs.SetInt("SensitivityKnobPos", v); }
	public int GetPreferenceVolumeKnobPos() { return PlayerPrefs.GetInt("VolumeKnobPos", 15); }
	public void SetPreferenceVolumeKnobPos(int v) { PlayerPrefs.SetInt("VolumeKnobPos", v); }
	/// <summary>-1 = none stored yet, else a VideoPreview.Corners value.</summary>
	public int GetPreferenceVideoPreviewRotation() { return PlayerPrefs.GetInt("VideoPreviewRotation", -1); }
	public void SetPreferenceVideoPreviewRotation(int v) { PlayerPrefs.SetInt("VideoPreviewRotation", v); }
}
