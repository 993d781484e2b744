// Stand-in for the Android Java bridge (billing, ads, battery): purchases stay unpaid, ads only log.
using System;
using System.Globalization;
using UnityEngine;

public class JniBridge {
	/// <summary>Only a test sets this; nothing in the app buys.</summary>
	public bool isProduct0Acquired;

	public bool IsProductAcquired(int id) {
		return id == 0 && isProduct0Acquired;
	}

	public void BuyProduct(int id) {
		Debug.Log("JniBridge: purchase of product " + id + " answered unpaid");
	}

	public void ShowAd() {
		Debug.Log("JniBridge: ad shown");
	}

	/// <summary>Battery fraction 0..1 from MONITOR_BATTERY_LEVEL, default 1.</summary>
	public float GetBatteryLevel() {
		string level = Environment.GetEnvironmentVariable("MONITOR_BATTERY_LEVEL");
		return string.IsNullOrEmpty(level) ? 1f : float.Parse(level, CultureInfo.InvariantCulture);
	}
}
