// The Player: loads the first scene (argument, default Menu), runs the frames on the wall clock and takes
// touches, typed text and commands from stdin.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program {
	private static float FRAME_TIME = 1f / 60f;

	public static void Main(string[] args) {
		Engine.sceneBuilder = Scenes.Build;
		Application.LoadLevel(args.Length > 0 ? args[0] : "Menu");
		ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
		Thread reader = new Thread(() => {
			string line;
			while((line = Console.ReadLine()) != null) {
				commands.Enqueue(line);
			}
		});
		reader.IsBackground = true;
		reader.Start();
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while(true) {
			string command;
			while(commands.TryDequeue(out command)) {
				if(!Handle(command.Trim())) {
					Environment.Exit(0);
				}
			}
			double now = clock.Elapsed.TotalSeconds;
			try {
				Engine.Step((float)(now - last));
			} catch(Exception e) {
				UnityEngine.Debug.LogError(e.ToString());
			}
			last = now;
			double wait = last + FRAME_TIME - clock.Elapsed.TotalSeconds;
			if(wait > 0) {
				Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
		}
	}

	/// <summary>One stdin line; false on quit.</summary>
	private static bool Handle(string line) {
		string[] p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if(p.Length == 0) {
			return true;
		}
		switch(p[0]) {
			case "down":
			case "move":
			case "up":
				TouchPhase phase = p[0] == "down" ? TouchPhase.Began : p[0] == "move" ? TouchPhase.Moved : TouchPhase.Ended;
				Input.Feed(int.Parse(p[1]), phase, new Vector2(float.Parse(p[2], CultureInfo.InvariantCulture), float.Parse(p[3], CultureInfo.InvariantCulture)));
				break;
			case "type":
				TouchScreenKeyboard.Type(line.Length > 5 ? line.Substring(5) : "");
				break;
			case "screen":
				foreach(string l in Engine.DescribeScreen()) {
					Console.WriteLine(l);
				}
				Console.WriteLine("end");
				break;
			case "quit":
				return false;
		}
		return true;
	}
}
