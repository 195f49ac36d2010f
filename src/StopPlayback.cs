/*
 * Exposes a static Now method that takes a message and an object and does nothing.
 */
using System;
using UnityEngine;

public class StopPlayback : MonoBehaviour {
	public static void Now(string m, UnityEngine.Object o) {
		// Do Nothing
	}
}
