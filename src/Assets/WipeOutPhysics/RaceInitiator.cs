/*
 * Configures a race scene in Awake. It records the scene mode globally, switches on only the
 * initialisation items whose names contain the current mode string, and loads binary AI spline
 * data for the selected track and direction from Resources. It then initialises that data, and in
 * AITEST mode sets every ship's thrust to its base value, otherwise applying the saved camera mode
 * to player 1 through RaceController.m_globalController.
 */
using UnityEngine;

using System.IO;

public class RaceInitiator : MonoBehaviour
{
	public enum SceneMode {
		GAME,
		AITEST,
		PHYSICSTEST
	}

	public static SceneMode m_globalGameMode = SceneMode.GAME;
	
	[SerializeField]
	public GameObject [] m_initialisationItems;

	public SceneMode m_mode = SceneMode.GAME;

	void Awake () {
		m_globalGameMode = m_mode;

		Debug.Log("Race Initiator: initialising level.", this);

		GameObject solverObject = GameObject.Find("TrackFollowerHelper");
		AISplineData racerPathData = solverObject.GetComponent<AISplineData>();

		string splineDataName = string.Empty;

		if(PersistentData.m_frontEndTrackName != UnlockDB.UnlockableID.None) {
			splineDataName = "AI/" + PersistentData.m_frontEndTrackName +
				"_" + (PersistentData.FrontEndTrackForwardDirection ? "forward" : "reverse");
		}

		// enable any "levelspecific_mode_submode" as per the level name
		string level_platform_string = ("levelspecific_" + PersistentData.m_frontEndGameMode.ToString()).ToLower();
		// Matching is case-insensitive and by substring, so an item is kept only if its name
		// contains the full string; a mode x with submode y requires "levelspecific_x_y".
		if(PersistentData.m_frontEndSubGameMode != string.Empty) {
			level_platform_string += "_" + PersistentData.m_frontEndSubGameMode.ToLower();
		}
		
		Debug.Log("Enabling level specific items " + level_platform_string, this);
		
		foreach(GameObject g in m_initialisationItems) {
			g.SetActive(g.name.ToLower().Contains(level_platform_string));
		}

		if(m_mode != SceneMode.PHYSICSTEST) {
			Debug.Log("Race Initiator: loading AI" + splineDataName, this);
			TextAsset textAsset = Resources.Load(splineDataName) as TextAsset;
			BinaryReader reader = new BinaryReader(new MemoryStream(textAsset.bytes));
			
			racerPathData.ReadFromFile(reader);
			reader.Close();

			// For a reverse track the helper object is turned 180 degrees about its own up axis.
			if(!PersistentData.FrontEndTrackForwardDirection) {
				solverObject.transform.Rotate(Vector3.up, 180.0f, Space.Self);
			}
		}
		
		// This runs in every mode, including PHYSICSTEST, where no spline file is loaded.
		racerPathData.InitialiseAISplineData();

		// enable follow cameras on appropriate ships
		if(m_mode == SceneMode.AITEST) {
			SmoothFollow sf = FindObjectOfType<SmoothFollow>();
			WipeoutPhysics [] ships = FindObjectsOfType<WipeoutPhysics>();
			
			if(sf.m_smoothFollowTarget == null) {
				// arbitrarily the first one gets the follow camera
				ships[0].GetFollowCameraGameObject();
			}
			
			foreach(WipeoutPhysics ship in ships) {
				ship.m_maxForwardThrust = ship.m_maxForwardThrustBaseValue;
			}
		}

		// otherwise, set the player camera on front end select!
		else {
			int cameraMode = PersistentData.GetPlayerPrefs_CameraMode();
			RaceController.m_globalController.GetPlayer1().SetCamera(cameraMode);
		}

		Debug.Log("Race Initiator: level initialised.", this);
	}
}
