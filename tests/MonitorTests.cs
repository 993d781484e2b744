// Monitor jobs: help, home and preferences buttons; pinch zoom of the preview; the client's activate button.
using UnityEngine;
using Xunit;

public class MonitorTests {
	private const string ACTIVATE_BUTTON = "Container 2/Container 3/Background";
	// the bottom row of buttons: help in the middle, home left, preferences right
	private static readonly Vector2 HELP = new Vector2(240, 27), HOME = new Vector2(27, 27), PREFERENCES = new Vector2(453, 27);
	// on a full-screen dim, beside any dialog
	private static readonly Vector2 DIM = new Vector2(4, 160);

	[Fact]
	public void HelpOpensAndClosesHomeAndPreferencesLeave() {
		Harness.Start("Server");
		Harness.Tap(DIM);
		string help = "] " + Harness.Get<Game>("/Game(Clone)").state.GetDialog(0);
		Harness.Tap(HELP);
		Assert.NotNull(Harness.Find(help));
		Harness.Tap(DIM);
		Assert.Null(Harness.Find(help));
		Assert.Null(Harness.Find("/Dim"));
		Harness.Tap(PREFERENCES);
		Harness.Run(1);
		Assert.Equal("Preferences", Application.loadedLevelName);
		Assert.NotNull(Harness.Find("Server port"));

		// the client's waiting dialog closes on its dim too
		Harness.Start("Client");
		Harness.Tap(DIM);
		Harness.Tap(HOME);
		Harness.Run(1);
		Assert.Equal("Menu", Application.loadedLevelName);
		Assert.NotNull(Harness.Find("Baby unit"));
	}

	[Fact]
	public void PinchEnlargesThePreviewWithADimThatRestoresIt() {
		Harness.Start("Server");
		Harness.Tap(DIM);
		Transform preview = GameObject.Find("/Monitor/VideoPreviewAnchor/VideoPreview").transform;
		Vector3 baseScale = preview.localScale;
		// both fingers on the preview beside the activate button, then apart
		Harness.Touch(0, TouchPhase.Began, new Vector2(185, 205));
		Harness.Touch(1, TouchPhase.Began, new Vector2(295, 205));
		for(int i = 1; i <= 2; i++) {
			Harness.Touch(0, TouchPhase.Moved, new Vector2(185 - 25 * i, 205));
			Harness.Touch(1, TouchPhase.Moved, new Vector2(295 + 25 * i, 205));
		}
		Harness.Touch(0, TouchPhase.Ended, new Vector2(135, 205));
		Harness.Touch(1, TouchPhase.Ended, new Vector2(345, 205));
		Harness.Run(0.5f);
		Assert.True(preview.localScale.x > baseScale.x + 0.1f, "scale " + preview.localScale.x);
		Assert.NotNull(Harness.Find("/Dim"));
		Harness.Tap(DIM);
		Assert.True(preview.localScale == baseScale);
		Assert.Null(Harness.Find("/Dim"));
	}

	/// <summary>A server Player with a silent microphone; this unit is its client.</summary>
	[Fact]
	public void ActivateOnTheClientContinuesVideoOnTheServer() {
		using(PlayerProcess server = Harness.StartPlayer("Server", Harness.PortsFolder(26400))) {
			Harness.StartUnit("Client", 26400);
			Assert.True(Harness.Until(() => Net.connectedClients == 1 && Harness.Get<Net>("/Net").netSync != null && Harness.Find("/Dim") == null), "no connection");
			Harness.Tap(ACTIVATE_BUTTON);
			Assert.Null(Harness.Find(ACTIVATE_BUTTON));
			Assert.True(server.WaitFor("Video CONTINUED on server", 5000), "not continued on the server");
			// quiet past the 5 s transmit time, the server pauses and the button is back
			Assert.True(Harness.Until(() => Harness.Find(ACTIVATE_BUTTON) != null), "no pause");
		}
	}
}
