// Test helpers: build scenes through the Player, step the engine clock, touch what is on screen, and run
// Player processes for two-unit tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Harness {
	public static string prefsDir;

	public static void Start(string scene) {
		Engine.Reset();
		prefsDir = NewFolder();
		Environment.SetEnvironmentVariable("MONITOR_PREFS_DIR", prefsDir);
		Environment.SetEnvironmentVariable("MONITOR_BROADCAST_ADDRESS", "127.0.0.1");
		Engine.sceneBuilder = Scenes.Build;
		Application.LoadLevel(scene);
		Run(0.5f);
	}

	public static string NewFolder() {
		string dir = Path.Combine(Path.GetTempPath(), "monitor-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static void Run(float seconds) {
		for(float t = 0; t < seconds; t += 0.05f) {
			Engine.Step(0.05f);
		}
	}

	/// <summary>The first screen line that holds the text (a path or a shown text), or null.</summary>
	public static string Find(string text) {
		return Engine.DescribeScreen().FirstOrDefault(l => l.Contains(text));
	}

	/// <summary>Centre of a screen line's rect "[x y w h]" in pixels.</summary>
	public static Vector2 Center(string line) {
		int open = line.IndexOf('['), close = line.IndexOf(']', open);
		float[] r = line.Substring(open + 1, close - open - 1).Split(new[] {' ', ','}, StringSplitOptions.RemoveEmptyEntries)
			.Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		return new Vector2(r[0] + r[2] / 2, r[1] + r[3] / 2);
	}

	public static void Touch(int finger, TouchPhase phase, Vector2 position) {
		Input.Feed(finger, phase, position);
		Run(0.1f);
	}

	public static void Tap(Vector2 position) {
		Touch(0, TouchPhase.Began, position);
		Touch(0, TouchPhase.Ended, position);
		Run(0.2f);
	}

	public static void Tap(string text) {
		string line = Find(text);
		Assert.True(line != null, "not on screen: " + text);
		Tap(Center(line));
	}

	public static T Get<T>(string path) where T : Component {
		return GameObject.Find(path).GetComponent<T>();
	}

	/// <summary>This process as a unit of the scene, on its own ports (server port, broadcast port one above).</summary>
	public static void StartUnit(string scene, int serverPort) {
		Start("Menu");
		PlayerPrefs.SetInt("ServerPort", serverPort);
		PlayerPrefs.SetInt("BroadcastPort", serverPort + 1);
		Application.LoadLevel(scene);
		Run(0.2f);
	}

	/// <summary>A new PlayerPrefs folder for a Player process on its own ports, as StartUnit sets them.</summary>
	public static string PortsFolder(int serverPort) {
		string dir = NewFolder();
		File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), "ServerPort\ti" + serverPort + "\nBroadcastPort\ti" + (serverPort + 1) + "\n");
		return dir;
	}

	/// <summary>Steps this unit on the wall clock until the condition holds or the time is up.</summary>
	public static bool Until(Func<bool> condition, double seconds = 20) {
		Stopwatch watch = Stopwatch.StartNew();
		double last = 0;
		while(watch.Elapsed.TotalSeconds < seconds) {
			if(condition()) return true;
			Thread.Sleep(15);
			double now = watch.Elapsed.TotalSeconds;
			Engine.Step((float)(now - last));
			last = now;
		}
		return false;
	}

	/// <summary>A Player process (one unit) with its own PlayerPrefs folder; env entries are "NAME=value".</summary>
	public static PlayerProcess StartPlayer(string scene, string prefs, params string[] env) {
		return new PlayerProcess(scene, prefs, env);
	}
}

sealed class PlayerProcess : IDisposable {
	private readonly Process process;
	private readonly List<string> lines = new List<string>();

	public PlayerProcess(string scene, string prefs, string[] env) {
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" " + scene);
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.UseShellExecute = false;
		info.Environment["MONITOR_PREFS_DIR"] = prefs;
		info.Environment["MONITOR_BROADCAST_ADDRESS"] = "127.0.0.1";
		foreach(string e in env) {
			info.Environment[e.Substring(0, e.IndexOf('='))] = e.Substring(e.IndexOf('=') + 1);
		}
		process = Process.Start(info);
		process.OutputDataReceived += (s, a) => { if(a.Data != null) lock(lines) lines.Add(a.Data); };
		process.BeginOutputReadLine();
	}

	public string Output {
		get { lock(lines) return string.Join("\n", lines); }
	}

	public void Send(string command) {
		process.StandardInput.WriteLine(command);
		process.StandardInput.Flush();
	}

	/// <summary>Waits up to the timeout for an output line holding the text; true when seen.</summary>
	public bool WaitFor(string text, int timeoutMs = 20000) {
		Stopwatch watch = Stopwatch.StartNew();
		while(watch.ElapsedMilliseconds < timeoutMs) {
			lock(lines) {
				if(lines.Any(l => l.Contains(text))) return true;
			}
			Thread.Sleep(50);
		}
		return false;
	}

	/// <summary>The screen listing, taken through the `screen` command.</summary>
	public string[] Screen() {
		int start;
		lock(lines) start = lines.Count;
		Send("screen");
		Stopwatch watch = Stopwatch.StartNew();
		while(watch.ElapsedMilliseconds < 10000) {
			lock(lines) {
				int end = lines.FindIndex(start, l => l == "end");
				if(end >= 0) return lines.GetRange(start, end - start).ToArray();
			}
			Thread.Sleep(50);
		}
		return new string[0];
	}

	public void Tap(string text) {
		string line = Screen().FirstOrDefault(l => l.Contains(text));
		Assert.True(line != null, "not on screen: " + text);
		Vector2 c = Harness.Center(line);
		string at = " " + c.x.ToString(CultureInfo.InvariantCulture) + " " + c.y.ToString(CultureInfo.InvariantCulture);
		Send("down 0" + at);
		Thread.Sleep(150);
		Send("up 0" + at);
		Thread.Sleep(150);
	}

	public void Dispose() {
		if(!process.HasExited) {
			try { Send("quit"); } catch(IOException) { }
			if(!process.WaitForExit(3000)) process.Kill(true);
		}
		process.Dispose();
	}
}
