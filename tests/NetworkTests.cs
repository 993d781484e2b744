// Two units on 127.0.0.1 (this process and a Player process): discovery, connection, RPCs both ways, wrong password, reconnect after a drop.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetworkTests {
	// ports of their own, set through the preferences, so other units on this machine stay apart
	private const int SERVER_PORT = 26100, BROADCAST_PORT = 26101;
	private const string PORTS = "ServerPort\ti26100\nBroadcastPort\ti26101\n";

	private class Refusal : MonoBehaviour {
		public NetworkConnectionError? error;
		void OnFailedToConnect(NetworkConnectionError e) { error = e; }
	}

	private static string serverDir;

	private static PlayerProcess StartServer() {
		serverDir = Harness.NewFolder();
		File.WriteAllText(Path.Combine(serverDir, "playerprefs.txt"), PORTS);
		return Harness.StartPlayer("Server", serverDir);
	}

	// this process as a unit of the given scene, on the test ports
	private static void StartUnit(string scene) {
		Harness.Start("Menu");
		PlayerPrefs.SetInt("ServerPort", SERVER_PORT);
		PlayerPrefs.SetInt("BroadcastPort", BROADCAST_PORT);
		Application.LoadLevel(scene);
		Harness.Run(0.2f);
	}

	// steps this unit on the wall clock until the condition holds, at most 20 s
	private static bool Until(Func<bool> condition) {
		Stopwatch watch = Stopwatch.StartNew();
		while(watch.ElapsedMilliseconds < 20000) {
			if(condition()) return true;
			Engine.Step(0.02f);
			Thread.Sleep(20);
		}
		return false;
	}

	private static Lamp.State ConnectionLamp() {
		return Harness.Get<Lamp>("/Monitor/Lamp Connection").GetState();
	}

	private const string KNOB = "SensitivityBackground/Knob(Clone)";

	[Fact]
	public void ClientFindsServerSyncsKnobBothWaysAndReconnectsAfterDrop() {
		using(PlayerProcess server = StartServer()) {
			StartUnit("Client");
			Assert.True(Until(() => Net.connectedClients == 1 && ConnectionLamp() == Lamp.State.Green), "no connection");

			// client -> server: this unit's knob to the right end reaches the server's preferences
			Vector2 knob = Harness.Center(Harness.Find(KNOB));
			Harness.Touch(0, TouchPhase.Began, knob);
			Harness.Touch(0, TouchPhase.Moved, new Vector2(330, knob.y));
			Harness.Touch(0, TouchPhase.Ended, new Vector2(330, knob.y));
			string prefs = Path.Combine(serverDir, "playerprefs.txt");
			Assert.True(Until(() => File.ReadAllText(prefs).Contains("SensitivityKnobPos\ti15")), "knob not on the server");

			// server -> client: a touch on the trial dialog's dim closes it, then the server's knob goes to the left end
			server.Send("down 0 400 100");
			server.Send("up 0 400 100");
			Thread.Sleep(300);
			Vector2 k = Harness.Center(Array.Find(server.Screen(), l => l.Contains(KNOB)));
			foreach(string touch in new[] { "down 0 " + (int)k.x, "move 0 150", "up 0 150" }) {
				server.Send(touch + " " + (int)k.y);
				Thread.Sleep(150);
			}
			Assert.True(Until(() => PlayerPrefs.GetInt("SensitivityKnobPos") == 1), "knob not on the client");
		}
		// the server quit without a word: the client searches again and joins the next server
		Assert.True(Until(() => Net.connectedClients == 0 && ConnectionLamp() == Lamp.State.Yellow), "drop not seen");
		Assert.True(Until(() => Harness.Find("Searching") != null), "no search again");
		using(PlayerProcess server = StartServer()) {
			Assert.True(Until(() => Net.connectedClients == 1 && ConnectionLamp() == Lamp.State.Green), "no reconnection");
		}
	}

	[Fact]
	public void WrongPasswordIsRefused() {
		using(PlayerProcess server = StartServer()) {
			Harness.Start("Menu");
			Refusal refusal = new GameObject("Refusal").AddComponent<Refusal>();
			Assert.True(server.WaitFor("Server initialized and ready"));
			Network.Connect("127.0.0.1", SERVER_PORT, "wrong");
			Assert.True(Until(() => refusal.error != null), "no answer");
			Assert.Equal(NetworkConnectionError.InvalidPassword, refusal.error);
			Assert.False(Network.isClient);
			Assert.DoesNotContain("player connected", server.Output);
		}
	}
}
