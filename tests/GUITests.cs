// Tests of the GUI (MyGUI, GameInput) through the Preferences and Server scenes, acting by touches.
using UnityEngine;
using Xunit;

public class GUITests {
	private static void Drag(int finger, Vector2 from, Vector2 to) {
		Harness.Touch(finger, TouchPhase.Began, from);
		Harness.Touch(finger, TouchPhase.Moved, to);
		Harness.Touch(finger, TouchPhase.Ended, to);
	}

	[Fact]
	public void DropdownChoiceIsKept() {
		Harness.Start("Preferences");
		// The transmit time dropdown lies below the window until the list is scrolled up.
		Assert.Null(Harness.Find("] 5 s"));
		Drag(0, new Vector2(240, 80), new Vector2(240, 240));
		Harness.Tap("] 5 s");
		Harness.Tap("] 30 s");
		Assert.Equal(2, PlayerPrefs.GetInt("TransmitTime", -1));
		// The dialog is gone, and the dropdown shows the choice.
		Assert.Null(Harness.Find("/Dim"));
		Assert.Contains("Dropdown/Text", Harness.Find("] 30 s"));
	}

	[Fact]
	public void PortIsKeptAndAClashIsRefused() {
		Harness.Start("Preferences");
		State state = Harness.Get<Game>("/Game(Clone)").state;
		Harness.Tap("] 25000");
		// Cut to the field's 5 characters.
		TouchScreenKeyboard.Type("250109");
		Harness.Run(0.2f);
		Assert.Equal(25010, PlayerPrefs.GetInt("ServerPort", 0));
		// A cleared field keeps the port and shows it again.
		Harness.Tap("] 25010");
		TouchScreenKeyboard.Type("");
		Harness.Run(0.2f);
		Assert.Equal(25010, PlayerPrefs.GetInt("ServerPort", 0));
		Harness.Tap("] 25010");
		TouchScreenKeyboard.Type("" + state.GetPreferenceBroadcastPort());
		Harness.Run(0.2f);
		Assert.Equal(25010, PlayerPrefs.GetInt("ServerPort", 0));
		Assert.NotNull(Harness.Find("] 25010"));
		Assert.NotNull(Harness.Find(state.GetDialog(31)));
		// The home button lies behind the dim: the touch closes the warning and nothing else.
		Harness.Tap(Harness.Center(Harness.Find("/Button")));
		Harness.Run(1);
		Assert.Null(Harness.Find(state.GetDialog(31)));
		Assert.Null(Harness.Find("/Dim"));
		Assert.Equal("Preferences", Application.loadedLevelName);
	}

	[Fact]
	public void LeverIsDraggedToAStep() {
		Harness.Start("Server");
		// The trial dialog's dim, beside the dialog, closes it.
		Harness.Tap(new Vector2(4, 160));
		Assert.Null(Harness.Find("/Dim"));
		Vector2 center = Harness.Center(Harness.Find("SensitivityBackground ["));
		Vector2 knob = Harness.Center(Harness.Find("Knob(Clone)/Mesh"));
		// The knob starts at step 1 of 16, so the lever is 16/7 of that distance wide; three
		// quarters of the width is step 12.
		float width = (center.x - knob.x) * 16 / 7;
		Drag(1, knob, new Vector2(center.x + width / 4, knob.y));
		Assert.Equal(12, PlayerPrefs.GetInt("SensitivityKnobPos", 0));
	}
}
