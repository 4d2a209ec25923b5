/*
 * Static logging helpers. Assert, NotNull, InRange and NotContainsNull log an error whenever their
 * check fails, even with debug off, and return whether the check passed so callers can branch on
 * it. Log, LogError and LogWarning print only while debug is true.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Dbg {
	public static bool debug = true;
	public static bool Assert(bool cond, string message) {
		if (!cond) {
			Debug.LogError("ERROR: ASSERT: " + message);
			return false;
		}
		return true;
	}
	public static void Log(string message) {
		if (debug) Debug.Log(message);
	}
	public static void LogError(string message) {
		if (debug) Debug.LogError(message);
	}
	
	public static void LogWarning(string message) {
		if (debug) Debug.LogWarning(message);
	}

	public static bool NotNull(System.Object o, string message) {
		if (o == null) {
			Debug.LogError ("ERROR: Null : " + message);
			return false;
		}
		return true;		
	}
	/// <summary>
	/// This range is half-open: with min 0 and max 5, the value 5 fails while 4 passes; the float
	/// overload below also accepts max.
	/// </summary>
	public static bool InRange(int i, int min, int max, string message) {
		if (i < min || i >= max) {
			Debug.LogError ("ERROR: InRange : " + i + "not in [" + min+","+max+"[ : " + message);
			return false;
		}
		return true;		
	}
	public static bool InRange(float v, float min, float max, string message) {
		if (v < min || v > max) {
			Debug.LogError ("ERROR: InRange : " + v + "not in [" + min+","+max+"] : " + message);
			return false;
		}
		return true;		
	}

	/// <summary>
	/// Stops at the first null element and reports its position; an empty list passes.
	/// </summary>
	public static bool NotContainsNull<T>(List<T> l, string message) {
		int i = 0;
		foreach (T e in l) {
			if (e == null) {
				Debug.LogError ("ERROR: List element " + i + "is Null : " + message);
				return false;
			}
			i++;
		}
		return true;
	}
}
