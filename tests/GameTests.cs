// Tests of the Game: start, scene switch with the Loading dialog, credits, the trial and the battery lamps.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests {
	[Fact]
	public void StartShowsTheMenu() {
		Harness.Start("Menu");
		foreach(string entry in new[] {"Baby unit", "Parent unit", "Preferences", "Credits"}) {
			Assert.NotNull(Harness.Find(entry));
		}
	}

	[Fact]
	public void SceneSwitchShowsAndRemovesLoading() {
		Harness.Start("Menu");
		Vector2 at = Harness.Center(Harness.Find("Preferences"));
		// The tap is fed by hand, not through Harness.Tap: the check below comes 0.1 s after the
		// touch ends, before the extra 0.2 s that Harness.Tap would run, while Loading is still
		// shown.
		Input.Feed(0, TouchPhase.Began, at);
		Harness.Run(0.1f);
		Input.Feed(0, TouchPhase.Ended, at);
		Harness.Run(0.1f);
		Assert.NotNull(Harness.Find("Loading..."));
		Assert.Equal("Preferences", Application.loadedLevelName);
		// One more second of steps lets the load finish, so Loading must be gone and the
		// Preferences scene's content shown.
		Harness.Run(1);
		Assert.Null(Harness.Find("Loading..."));
		Assert.NotNull(Harness.Find("Server port"));
	}

	[Fact]
	public void CreditsAreModalAndCloseOnATouch() {
		Harness.Start("Menu");
		Harness.Tap("Credits");
		Assert.NotNull(Harness.Find("/DialogCredits(Clone)/Text"));
		// a touch on a menu entry behind the credits only closes them
		Harness.Tap("Baby unit");
		Harness.Run(0.5f);
		Assert.Null(Harness.Find("/DialogCredits(Clone)/Text"));
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	[Fact]
	public void UnpaidTrialEndsAfterTenMinutesInTheMenu() {
		Harness.Start("Server");
		Assert.NotNull(Harness.Find("This trial stops"));
		// the upgrade button (the last button) goes to billing, which answers unpaid
		Vector2 upgrade = Harness.Center(Engine.DescribeScreen().Last(l => l.Contains("/Button ")));
		// The touch point is the upgrade button's centre moved 15 pixels down the y axis.
		Harness.Tap(upgrade - new Vector2(0, 15));
		Assert.False(Harness.Get<Game>("/Game(Clone)").state.jniBridge.isProduct0Acquired);
		// Start already ran 0.5 s, so this reaches 590.5 s, still under ten minutes (600 s), and
		// the scene stays Server.
		Harness.Run(590);
		Assert.Equal("Server", Application.loadedLevelName);
		// 15 more seconds bring the total to 605.5 s, past 600 s, so the menu and its trial-ended
		// dialog must be showing.
		Harness.Run(15);
		Assert.Equal("Menu", Application.loadedLevelName);
		Assert.NotNull(Harness.Find("The trial has ended"));
		// A tap in the corner at (5, 5), away from the dialog, closes it.
		Harness.Tap(new Vector2(5, 5));
		Assert.Null(Harness.Find("The trial has ended"));
	}

	[Fact]
	public void BatteryLampFollowsTheLevel() {
		try {
			Environment.SetEnvironmentVariable("MONITOR_BATTERY_LEVEL", "0.8");
			Harness.Start("Server");
			Lamp lamp = Harness.Get<Lamp>("/Monitor/Lamp Battery Self");
			Assert.Equal(Lamp.State.Green, lamp.GetState());
			Environment.SetEnvironmentVariable("MONITOR_BATTERY_LEVEL", "0.5");
			// Each level change is followed by 60 s of steps before the lamp is checked: 0.8 gives
			// green, 0.5 yellow, 0.2 red.
			Harness.Run(60);
			Assert.Equal(Lamp.State.Yellow, lamp.GetState());
			Environment.SetEnvironmentVariable("MONITOR_BATTERY_LEVEL", "0.2");
			Harness.Run(60);
			Assert.Equal(Lamp.State.Red, lamp.GetState());
		} finally {
			// The variable is cleared even when an assert fails, so later tests, which run one at
			// a time, do not start with a set battery level.
			Environment.SetEnvironmentVariable("MONITOR_BATTERY_LEVEL", null);
		}
	}
}
