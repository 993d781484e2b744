// Two units on 127.0.0.1 (this process and a Player process): discovery, connection, RPCs both ways, wrong password, reconnect after a drop.
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetworkTests {
	// ports of their own, set through the preferences, so other units on this machine stay apart
	private const int SERVER_PORT = 26100;

	private class Refusal : MonoBehaviour {
		public NetworkConnectionError? error;
		void OnFailedToConnect(NetworkConnectionError e) { error = e; }
	}

	private static string serverDir;

	private static PlayerProcess StartServer() {
		serverDir = Harness.PortsFolder(SERVER_PORT);
		return Harness.StartPlayer("Server", serverDir);
	}

	private static Lamp.State ConnectionLamp() {
		return Harness.Get<Lamp>("/Monitor/Lamp Connection").GetState();
	}

	private const string KNOB = "SensitivityBackground/Knob(Clone)";

	[Fact]
	public void ClientFindsServerSyncsKnobBothWaysAndReconnectsAfterDrop() {
		using(PlayerProcess server = StartServer()) {
			Harness.StartUnit("Client", SERVER_PORT);
			Assert.True(Harness.Until(() => Net.connectedClients == 1 && Harness.Get<Net>("/Net").netSync != null && ConnectionLamp() == Lamp.State.Green), "no connection");

			// client -> server: this unit's knob to the right end reaches the server's preferences
			Vector2 knob = Harness.Center(Harness.Find(KNOB));
			Harness.Touch(0, TouchPhase.Began, knob);
			Harness.Touch(0, TouchPhase.Moved, new Vector2(330, knob.y));
			Harness.Touch(0, TouchPhase.Ended, new Vector2(330, knob.y));
			string prefs = Path.Combine(serverDir, "playerprefs.txt");
			Assert.True(Harness.Until(() => File.ReadAllText(prefs).Contains("SensitivityKnobPos\ti15")), "knob not on the server");

			// server -> client: a touch on the trial dialog's dim closes it, then the server's knob goes to the left end
			server.Send("down 0 400 100");
			server.Send("up 0 400 100");
			Thread.Sleep(300);
			Vector2 k = Harness.Center(Array.Find(server.Screen(), l => l.Contains(KNOB)));
			foreach(string touch in new[] { "down 0 " + (int)k.x, "move 0 150", "up 0 150" }) {
				server.Send(touch + " " + (int)k.y);
				Thread.Sleep(150);
			}
			Assert.True(Harness.Until(() => PlayerPrefs.GetInt("SensitivityKnobPos") == 1), "knob not on the client");
		}
		// the server quit without a word: the client searches again and joins the next server
		Assert.True(Harness.Until(() => Net.connectedClients == 0 && ConnectionLamp() == Lamp.State.Yellow), "drop not seen");
		Assert.True(Harness.Until(() => Harness.Find("Searching") != null), "no search again");
		using(PlayerProcess server = StartServer()) {
			Assert.True(Harness.Until(() => Net.connectedClients == 1 && ConnectionLamp() == Lamp.State.Green), "no reconnection");
		}
	}

	[Fact]
	public void WrongPasswordIsRefused() {
		using(PlayerProcess server = StartServer()) {
			Harness.Start("Menu");
			Refusal refusal = new GameObject("Refusal").AddComponent<Refusal>();
			Assert.True(server.WaitFor("Server initialized and ready"));
			Network.Connect("127.0.0.1", SERVER_PORT, "wrong");
			Assert.True(Harness.Until(() => refusal.error != null), "no answer");
			Assert.Equal(NetworkConnectionError.InvalidPassword, refusal.error);
			Assert.False(Network.isClient);
			Assert.DoesNotContain("player connected", server.Output);
		}
	}
}
