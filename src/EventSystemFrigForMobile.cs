// Kludge For Mobile
// -----------------
// The accelerometer on mobile devices, combined with the "touch" interface can lead to
// unwanted tap events as the player tilts the device during play.
// Adjust the EventSystem "Pixel Drag Threshold" based on screen resolution as suggested here:
// http://answers.unity3d.com/questions/856404/anyway-to-avoid-taps-when-using-accelerometer-to-c.html

using UnityEngine;
using UnityEngine.EventSystems;

public class EventSystemFrigForMobile : MonoBehaviour {
	void Awake () {
		EventSystem es = this.GetComponent<EventSystem>();
		if (es != null) {
			// Screen.dpi / 2.54 is pixels per centimetre, so a tap must move about 1 cm to count
			// as a drag. At 326 dpi that gives 128 px. Screen.dpi is 0 when unknown, which gives
			// 0.
			es.pixelDragThreshold = (int)(Screen.dpi / 2.54f);
		}
		// This logs even when no EventSystem is on this object.
		Debug.Log ("Event System drag threshold adjusted.");
	}

	// because awake will be called when scene starts rather than when the instance of monobehaviour is created..
	public void DoIt() {
		Awake ();
	}

	public static void ApplyFrig() {
		EventSystem es = FindObjectOfType<EventSystem> ();
		if (es != null) {
			EventSystemFrigForMobile eframig = es.gameObject.GetComponent<EventSystemFrigForMobile> ();
			// Only adds the component when it is absent, so repeated calls never stack copies.
			if (eframig == null) {
				eframig = es.gameObject.AddComponent<EventSystemFrigForMobile> ();	// will call awake
				eframig.DoIt();
			}
		}
	}
}
