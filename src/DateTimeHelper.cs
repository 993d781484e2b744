/*
 * Turns a count of seconds into an H:mm:ss string, such as 3725 becoming 1:02:05.
 */
using UnityEngine;
using System;

public class DateTimeHelper : MonoBehaviour {
	public static String GetFormattedTime(int sec) {		
		// One tick is 100 nanoseconds, so seconds are multiplied by ten million; H is the hour of
		// the day, so 24 hours or more wrap back to zero.
		System.DateTime time = new System.DateTime((long)sec*1000*1000*10);	// from seconds to "ticks"

        return string.Format("{0:H:mm:ss}", time);
	}
}
