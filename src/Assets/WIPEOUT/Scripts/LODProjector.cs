/*
 * Each frame, turns this object's Projector on only while it is within m_dist of player one's
 * camera and in front of it; Awake squares the distance once so Update can compare squared
 * lengths.
 */
using UnityEngine;

public class LODProjector : MonoBehaviour {

	public float m_dist = 10.0f;
	public WipeoutPhysics m_parentController = null;

	Projector m_projector = null;
	float m_distSqr = 0;

	// Use this for initialization
	public void Awake () {
		m_projector = GetComponent<Projector> ();
		m_distSqr = m_dist * m_dist;
	}
	
	// Update is called once per frame
	public void Update () {
		RacerData player1 = RaceController.m_globalController.GetPlayer1 ();
		if (player1 == null) {
			return;
		}

		Camera cam = player1.GetCamera ();
		if (cam == null) {
			return;
		}

		Vector3 delta = transform.position - cam.transform.position;
		float dSqr = delta.sqrMagnitude;
		// A negative dot product with the camera's forward axis means the object is behind the
		// camera.
		if (dSqr > m_distSqr || Vector3.Dot (delta, cam.transform.forward) < 0.0f) {
			m_projector.enabled = false;
		} else {
			m_projector.enabled = true;
		}
	}

	public void Disable()
	{
		m_projector.enabled = true;
		m_dist = 1000000.0f; // setup for infinate
		enabled = false;
	}
}
