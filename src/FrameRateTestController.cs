/*
 * Shows one assigned camera at a time and switches to the next every five seconds. Pressing Escape
 * quits the application.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FrameRateTestController : MonoBehaviour {
	public Camera[] m_cameras;

	void Start() {
		StartCoroutine (SwitchCamera (5.0f));
	}

	void Update() {
		if (Input.GetKey (KeyCode.Escape)) {
			Application.Quit ();
		}
	}

	IEnumerator SwitchCamera( float duration) {
		int cam = 0;
		while (true) {
			for (int i = 0; i < m_cameras.Length; i++) {
				m_cameras [i].gameObject.SetActive (i == cam);
			}
			yield return new WaitForSeconds (duration);
			// This wraps back to the first camera after the last, so three cameras run 0, 1, 2, 0.
			// An empty array fails here.
			cam = (cam + 1) % m_cameras.Length;
		}


	}
}
