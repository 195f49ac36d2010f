/*
 * Keeps one racer's race state: lap times, progress along the logical track spline, weapon mode
 * and ammo, camera choice and input mode. Other code feeds it through AddLapTime, the
 * SetLogicalSpline setters, EnableWeaponSlot and DoUpdate each frame, then reads ranking values
 * back. CompareTo orders racers so that the furthest along comes first in the race controller's
 * sort. Input, weapon and camera calls go to the WipeoutPhysics assigned through Physics, and the
 * player's UI updates go through RaceController.m_globalController. Physics must therefore be
 * assigned before Reset and before the weapon, input and camera methods run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UI = UnityEngine.UI;

public class RacerData : MonoBehaviour, IComparable {
	public bool m_isPlayer = false;
	public bool m_isAIControlled = false;
	public string m_racerName = "Alfred";
	public int m_startPosition = 0;
	
	/// <summary>
	/// Holds the time of the last crossing passed to AddLapTime. Reset sets it back to 0.
	/// </summary>
	float m_lapStartTime;
	/// <summary>
	/// Holds one entry per AddLapTime call. Entry 0 runs from the reset to the first crossing, and
	/// RaceTime, BestLapTime and LapTimeString all skip it.
	/// </summary>
	List<float> m_lapTimes = new List<float>();
	/// <summary>
	/// Stays PositiveInfinity until SetProcessionMode stores the finish time.
	/// </summary>
	float m_raceEndTime = float.PositiveInfinity;
	
	// Track Position
	[SerializeField]int m_logicalSplineHighTideSegment;
	/// <summary>
	/// The high-tide fields are written by SetLogicalSplineHighTideSegment and feed
	/// LogicalRacePosition.
	/// </summary>
	[SerializeField]float m_logicalSplineHighTideSegmentDistance;
	[SerializeField]float m_logicalSplineHighTideSubSegment;
	/// <summary>
	/// The current-segment fields are written by SetLogicalSplineCurrentSegment, and the two weapon
	/// target searches compare them between racers.
	/// </summary>
	[SerializeField]int m_logicalSplineCurrentSegment;
	[SerializeField]float m_logicalSplineCurrentSegmentDistance;	
	[SerializeField]float m_logicalSplineCurrentSubSegment;

	public int m_numPositionSplineSegments;		// Worked out after track spline is analysed
	/// <summary>
	/// The target searches use this as the modulus when wrapping segment gaps, so it must be
	/// nonzero.
	/// </summary>
	public int m_numLogicalSplineSegments;		// Worked out after track spline is analysed

	WipeoutPhysics m_physics = null; // Set by Controller at Oncollide/On Trigger time
	/// <summary>
	/// For the player, the setter also registers the vehicle's follow camera. It appends the camera
	/// to m_cameras only once, caches its SmoothFollow on that first add, and points m_cameraIndex
	/// at the last entry. A null camera leaves m_cameras unchanged but still sets
	/// m_followCameraObject to null.
	/// </summary>
	public WipeoutPhysics Physics {
		get { return m_physics;}
		set { 
			m_physics = value;
			if (m_isPlayer) {
				GameObject camera = m_physics.GetFollowCameraGameObject ();
				if (camera != null) {
					if (!m_cameras.Contains (camera)) {
						m_cameras.Add (camera);
						m_followCameraComponent = camera.GetComponent<SmoothFollow>();
					}
				}
				m_followCameraObject = camera;
	
				m_cameraIndex = m_cameras.Count - 1;
			}
		}
	}

	/// <summary>
	/// Holds the camera mounts that ChangeCamera cycles through; the Physics setter appends the
	/// follow camera at the end.
	/// </summary>
	public List<GameObject> m_cameras = new List<GameObject>();
	/// <summary>
	/// One camera object serves every view; SetCamera either lets it follow freely or parents it
	/// under a mount.
	/// </summary>
	GameObject m_followCameraObject = null;
	SmoothFollow m_followCameraComponent = null;
	public int m_cameraIndex;

	public AISplineCursor m_currentAISpline = null;		// Racing Line
	public AISplineCursor m_currentLightingSpline = null;

	public GameObject m_targetedObjectForWeapon = null;		// Chosen By the AI

	WipeoutPhysics.eRacingLinePos m_racingLinePos = WipeoutPhysics.eRacingLinePos.On;		// Which lane the player/AI is in
	WipeoutPhysics.eTrackCurve m_trackCurve = WipeoutPhysics.eTrackCurve.Straight;				// Whether track is straight/left curve ahead/right curve ahead
	WipeoutPhysics.eOvertakeAllowed m_overtakeLeftAllowed = WipeoutPhysics.eOvertakeAllowed.Yes;// Whether AI should try overtaking to left/right
	WipeoutPhysics.eOvertakeAllowed m_overtakeRightAllowed = WipeoutPhysics.eOvertakeAllowed.Yes;// Whether AI should try overtaking to left/right

	public enum WeaponMode { Disabled, Defensive, Offensive, };

	/// <summary>
	/// Changes only through SetWeaponMode, except in Reset, which writes Disabled directly and
	/// leaves the ammo values as they are.
	/// </summary>
	private WeaponMode m_weapMode = WeaponMode.Disabled;
	/// <summary>
	/// SetAmmoCount sets the count and the max together, while ReduceAmmoCount lowers only the
	/// count.
	/// </summary>
	private int m_weaponAmmoCount = 0;
	private int m_weaponAmmoMax = 0;

	public WipeoutPhysics.eRacingLinePos RacingLinePos{ get { return m_racingLinePos;}}
	public WipeoutPhysics.eTrackCurve TrackCurve{ get { return m_trackCurve;}}
	public WipeoutPhysics.eOvertakeAllowed CanOvertakeLeft{ get { return m_overtakeLeftAllowed;}}
	public WipeoutPhysics.eOvertakeAllowed CanOvertakeRight{ get { return m_overtakeRightAllowed;}}

	public UI.Image RacePositionMarker {
		get { return m_racePosMarker;}
		set { m_racePosMarker = value;}
	}

	private UI.Image m_racePosMarker;

	/// <summary>
	/// Is true from SetProcessionMode until Reset, SetIdleMode or SetRaceMode clears it.
	/// </summary>
	bool m_processionMode =  false;

	// Race stats
	public int m_weaponPadsHit;
	public int m_speedUpPadsHit;
	public int m_targetsDamaged;
	public int m_weaponsFired;

	//--------------------------------------------------------------------------------------------

	// Track Camera stuff
	public Camera GetCamera() {
		// Returns the Camera held by the cached SmoothFollow, whichever mount is active.
		return m_followCameraComponent.m_camera;
	}

	//--------------------------------------------------------------------------------------------

	// Race ranking logic
	public int CurrentRacePosition {
		get { return m_currentRacePosition;}
		set { m_currentRacePosition = value;}
	}

	public float RaceTime {  
		get { 
			// Sums entries from index 1 onward, so entries [4.2, 61.0, 59.5] give 120.5.
			float result = 0.0f;		// Skip first lap
			for ( int i = 1 ; i < m_lapTimes.Count ; ++i)
				result += m_lapTimes[i];
			return result;
		}
	}

	public float BestLapTime {
		get { 
			// Reads index 1 directly, so at least two entries must exist. Entries [4.2, 61.0,
			// 59.5] give 59.5.
			float result = m_lapTimes[1];		// Skip first (outlier) lap
			for ( int i = 2 ; i < m_lapTimes.Count ; ++i )
				result = Mathf.Min(result, m_lapTimes[i] );
			return result;
		}
	}

	int m_currentRacePosition;

	public string CurrentRacePositionString {
		get {
			string result = string.Empty;
			
			// Positions 11, 12, 13, 111 and the like are caught here before the last-digit switch,
			// so they get th. Otherwise the last digit decides: 1 gives 1st, 22 gives 22nd and 0
			// gives 0th.
			if (m_currentRacePosition % 100 >= 10 && m_currentRacePosition % 100 <= 20) {
				result = "th";
			} else {
				switch (m_currentRacePosition % 10) {
					case 1: result = "st"; break;
					case 2: result = "nd"; break;
					case 3: result = "rd"; break;
					default:  result = "th"; break;
				}
			}
			
			return m_currentRacePosition.ToString () + result;
		}
	}

	//--------------------------------------------------------------------------------------------

	public float LogicalRacePosition {
		// Multiplies the entry count by m_numPositionSplineSegments, then adds the high-tide
		// segment and its fraction. With 2 entries, 300 segments and segment 45 at 0.25 the result
		// is 645.25; a higher value means further along.
		get { return (float)(m_lapTimes.Count * m_numPositionSplineSegments) + (float)m_logicalSplineHighTideSegment + m_logicalSplineHighTideSubSegment;}
	}

	public float LapStartTime {
		get { return m_lapStartTime;}
	}

	public float RaceEndTime {
		get { return m_raceEndTime;}
	}

	public int LapCount {
		get { return m_lapTimes.Count;}
	}

	//--------------------------------------------------------------------------------------------

	public int LogicalSplineHighTideSegment {
		get { return m_logicalSplineHighTideSegment;}
	}

	public float LogicalSplineHighTideSegmentDistance {
		get { return m_logicalSplineHighTideSegmentDistance;}
	}

	public float LogicalSplineHighTideSubSegment {
		get { return m_logicalSplineHighTideSubSegment;}
	}

	public void SetLogicalSplineHighTideSegment(int seg, float segDist, float subSeg) {
		m_logicalSplineHighTideSegment = seg;
		m_logicalSplineHighTideSegmentDistance = segDist;
		m_logicalSplineHighTideSubSegment = subSeg;
	}
	
	//--------------------------------------------------------------------------------------------

	public int LogicalSplineCurrentSegment {
		get { return m_logicalSplineCurrentSegment;}
	}

	public float LogicalSplineCurrentSegmentDistance {
		get { return m_logicalSplineCurrentSegmentDistance;}
	}

	public float LogicalSplineCurrentSubSegment {
		get { return m_logicalSplineCurrentSubSegment;}
	}

	public void SetLogicalSplineCurrentSegment(int seg, float segDist, float subSeg) {
		m_logicalSplineCurrentSegment = seg;
		m_logicalSplineCurrentSegmentDistance = segDist;
		m_logicalSplineCurrentSubSegment = subSeg;
	}

	/// <summary>
	/// Asks the current racing-line spline for the lane, the curve ahead and both overtake
	/// permissions at pos, and stores all four. m_currentAISpline must be set first.
	/// </summary>
	public void ComputeCurrentRacingLinePos( Vector3 pos) {
		m_racingLinePos = m_currentAISpline.ComputeCurrentRacingLinePos( pos, out m_trackCurve, out m_overtakeLeftAllowed, out m_overtakeRightAllowed);
	}

	//--------------------------------------------------------------------------------------------

	// For sorting the list of RacerData - in the RaceController
	public int CompareTo (object obj) {
		if ( obj is RacerData) {
			RacerData rd = (RacerData)obj;

			// Compares the other racer against this one, the reverse of the usual order. A plain
			// ascending sort therefore puts the largest LogicalRacePosition, the leader, first.
			// Any other object type throws.
			return rd.LogicalRacePosition.CompareTo(LogicalRacePosition);
		}

		throw new ArgumentException ("object is not a RacerData");
	}

	//--------------------------------------------------------------------------------------------

	public bool ShouldUsePlayerInput() {
		// Only a player who is not under AI control takes input. SetProcessionMode turns AI
		// control on at the finish.
		if (m_isPlayer && !m_isAIControlled) {
			return true;
		}
		return false;
	}



	//--------------------------------------------------------------------------------------------
	
	// Lifetime stuff

	public void Start() {
		Reset();// Will be reset again in controller.
	}

	/// <summary>
	/// Clears the laps and the race stats and ends any procession. It calls m_physics.Reset without
	/// a check, so Physics must already be assigned.
	/// </summary>
	public void Reset() {
		m_lapTimes.Clear();
		m_lapStartTime = 0;
		m_raceEndTime = float.PositiveInfinity;

		m_weapMode = WeaponMode.Disabled;
		if( m_isPlayer && RaceController.m_globalController != null)
			RaceController.m_globalController.m_uiCtrl.SetWeaponIcon_Disabled();

		m_physics.Reset();

		m_speedUpPadsHit = 0;
		m_weaponPadsHit = 0;
		m_targetsDamaged = 0;
		m_weaponsFired = 0;

		m_processionMode = false;
	}

	public bool IsInProcession () {
		return m_processionMode;
	}

	public void AddLapTime(float t) {
		// Stores the time since the previous crossing, then makes t the new lap start. Crossings
		// at 5, 66 and 125.5 after a reset store 5, 61 and 59.5.
		m_lapTimes.Add(t - m_lapStartTime);
		m_lapStartTime = t;

		// Entry 0 is the run up to the line, so the race ends at numLaps + 1 entries. With 3 laps,
		// the 4th crossing starts the procession.
		if( m_lapTimes.Count == (RaceController.m_globalController.GetNumLaps() + 1)) {
			SetProcessionMode (t);
		}
	}

	public string LapTimeString() {
		string result = string.Empty;

		// The best-lap line appears only with more than four entries. The scan starts at index 1
		// and uses >=, so a tie picks the later lap.
		if (m_lapTimes.Count > 4) {
			// find best lap
			float bestTime = float.PositiveInfinity;
			int bestLap = -1;
			for( int i = 1 ; i < m_lapTimes.Count ; ++i) {
				float lt = m_lapTimes[i];
				if ( bestTime >= lt ) {
					bestTime = lt;
					bestLap = i;
				}
			}
			// The first printed field is the time / 60 and the second the time % 60. So 125.4
			// prints as 02:05.400, and the 00: format supplies the colon.
			int bestSecs = (int)(bestTime / 60);
			int bestMins = (int) (bestTime % 60);
			// Caps the fraction at 0.999 so that the .000 format cannot round it up to 1.000.
			float bestFrac = bestTime - Mathf.Floor(bestTime);
			result += "Best " + bestLap.ToString() + ": " + bestSecs.ToString("00:") + bestMins.ToString("00") + Mathf.Min(bestFrac, 0.999f).ToString(".000") + "\n";
		}
		// Lists at most the last three laps. With 6 entries it lists laps 3, 4 and 5; with a
		// single entry it lists none.
		int start = m_lapTimes.Count - 3;
		if( start < 1)
			start = 1;//race hasnt registered a final checkpoint yet

		for( int i = start ; i < m_lapTimes.Count ; ++i) {
			float t = m_lapTimes[i];
			int secs = (int)(t / 60);
			int mins = (int) (t % 60);
			float frac = t - Mathf.Floor(t);
			result += (i==0 ? "" : "\n") + "Lap " + i.ToString() + ": " + secs.ToString("00:") + mins.ToString("00") + Mathf.Min(frac, 0.999f).ToString(".000");
		}
		return result;
	}

	public void SetIdleMode() {
		// A racer in RecordingPlayback keeps its input source; any other racer is switched to idle
		// input.
		if (m_physics.GetCurrentInputMode() != "RecordingPlayback") {
			m_physics.SetIdleInput ();
		}
		if (m_isPlayer) {
			// The player also drops AI control and gets the base turn speed back.
			m_isAIControlled = false;
			Physics.m_maxTurnSpeed = Physics.m_baseMaxTurnSpeed;
		}
		else {
			Physics.m_maxTurnSpeed = Physics.m_aiMaxTurnSpeed; // slower handling due to AI picking up slipstream benefit
		}

		m_processionMode = false;
	}
	
	public void SetRaceMode() {
		if (m_physics.GetCurrentInputMode() != "RecordingPlayback") {
			m_physics.SetUserInput ();
		}
		if (m_isPlayer) {
			m_isAIControlled = false;
		} else {
			// In race mode non-players are AI driven, and players go back to their own input
			// through ShouldUsePlayerInput.
			m_isAIControlled = true;
		}

		m_processionMode = false;
	}

	/// <summary>
	/// Counts the seconds left before another weapon pad may be consumed; DoUpdate runs it down.
	/// </summary>
	float m_weaponPadTimeout;

	public bool CanConsumeWeaponPad() {
		return m_weaponPadTimeout <= 0.0f;
	}

	public void EnableWeaponSlot( WeaponPad.Mode m ) {
		switch( m ) {
			case WeaponPad.Mode.Defensive:
			   	SetWeaponMode( WeaponMode.Defensive );
				break;
				
			case WeaponPad.Mode.Offensive:
				SetWeaponMode( WeaponMode.Offensive );
				break;
				
			case WeaponPad.Mode.Disabled:
				SetWeaponMode( WeaponMode.Disabled );
				break;
		}

		// Each pickup blocks further pickups for 0.25 s. With dt 0.1, three DoUpdate calls bring
		// it to -0.05 and CanConsumeWeaponPad returns true again.
		m_weaponPadTimeout = 0.25f;
	}

	public void SetProcessionMode(float finalRaceTime) {
		m_processionMode = true;

		// AI input drives the racer after the finish. For the player, the controller also receives
		// the finishing position text.
		m_physics.SetAIInput ();
		m_isAIControlled = true;

		if (m_isPlayer) {
			RaceController.m_globalController.SetProcessionMode(CurrentRacePositionString);
		}

		m_raceEndTime = finalRaceTime;
	}

	public void DoUpdate(float dt) {
		// Must be called every frame, or the pad timeout never runs down.
		if (m_weaponPadTimeout > 0.0f)
			m_weaponPadTimeout -= dt;
	}

	public void SetPlayersPreferedWeapon(WeaponManager.WeaponType type) {
		m_physics.SetPlayersPreferedWeapon(type);
	}
	
	/// <summary>
	/// Allows any mode when coming from Disabled and always allows Disabled. A switch between
	/// Defensive and Offensive is refused, so an armed racer keeps its weapon until it is emptied
	/// or disabled.
	/// </summary>
	static bool WeaponChangeIsAllowed( WeaponMode newMode, WeaponMode prevMode) {
		if (prevMode == WeaponMode.Disabled)
			return true;
		if (newMode == WeaponMode.Disabled)
			return true;	// always allow to go disabled - ie not via explicit disable pickup, but forced.

		return false;	// dont allow changing from defensive to offensive for example
	}

	void SetWeaponMode( WeaponMode mode) {
		// An equal mode counts as a repeat pickup and is handled by the refill branch below.
		if (mode != m_weapMode) {
			if (WeaponChangeIsAllowed (mode, m_weapMode)) {
				m_weapMode = mode;
				// Resets the firing state on each real mode change. The ammo then follows the
				// weapon: mine 2, either machine gun 3, missile 1, disabled 0.
				m_physics.ResetWeaponFire ();
				switch (mode) {
				case WeaponMode.Defensive:
					if (m_isPlayer)
						RaceController.m_globalController.m_uiCtrl.SetWeaponIcon_Mine ();
					SetAmmoCount (2);
					Debug.Log ("Weapon Mode Set to Defensive : Mine");
					break;
				
				case WeaponMode.Offensive:
					// Offensive mode arms the physics' preferred weapon. A type not listed here
					// leaves the ammo count unchanged.
					switch (m_physics.GetPlayersPreferedWeapon()) {
					case WeaponManager.WeaponType.HeavyMachineGun:
						if (m_isPlayer)
							RaceController.m_globalController.m_uiCtrl.SetWeaponIcon_AutoCannon ();
						SetAmmoCount (3);
						Debug.Log ("Weapon Mode Set to Offsensive : AutoCannon");
						break;
				
					case WeaponManager.WeaponType.MachineGun:
						if (m_isPlayer)
							RaceController.m_globalController.m_uiCtrl.SetWeaponIcon_MachineGun ();
						SetAmmoCount (3);
						Debug.Log ("Weapon Mode Set to Offsensive : MachineGun");
						break;

					case WeaponManager.WeaponType.Mine:
						if (m_isPlayer)
							RaceController.m_globalController.m_uiCtrl.SetWeaponIcon_Mine ();
						SetAmmoCount (2);
						Debug.Log ("Weapon Mode Set to Offsensive : Mine");
						break;

					case WeaponManager.WeaponType.Missile:
						if (m_isPlayer)
							RaceController.m_globalController.m_uiCtrl.SetWeaponIcon_Missile ();
						SetAmmoCount (1);
						Debug.Log ("Weapon Mode Set to Offsensive : Missile");
						break;
					}
					break;
				
				case WeaponMode.Disabled:
					if (m_isPlayer)
						RaceController.m_globalController.m_uiCtrl.SetWeaponIcon_Disabled ();
					SetAmmoCount (0);
					Debug.Log ("Weapon Mode Set to Disabled");
					break;
				}
			} else {
				Debug.Log ("Weapon Mode Ignored");
			}

		} else {
			// same weapon - refresh ammo count.

			switch( m_physics.CurrentActiveWeapon() ) {
				// A repeat pickup refills the active weapon to its full count without changing the
				// mode; unlisted types keep their count.
				case WeaponManager.WeaponType.MachineGun:
				case WeaponManager.WeaponType.HeavyMachineGun:
					SetAmmoCount(3);
					Debug.Log ("Weapon Mode Refreshed to Offsensive : MachineGun/AutoCannon");
					break;
				
				case WeaponManager.WeaponType.Mine:
					SetAmmoCount(2);
					Debug.Log ("Weapon Mode Refreshed to Deffensive : Mine");
					break;
				
				case WeaponManager.WeaponType.Missile:
					SetAmmoCount(1);
					Debug.Log ("Weapon Mode Refreshed to Offsensive : Missile");
					break;
			}
		}
	}

	//------------------------------------------------------

	public int GetAmmoCount() {
		return m_weaponAmmoCount; 
	}

	public void SetAmmoCount( int i ) {
		// A new count also becomes the new max, and the player's UI shows both values.
		m_weaponAmmoCount = m_weaponAmmoMax = i; 
		if (m_isPlayer) {
			RaceController.m_globalController.m_uiCtrl.SetUIAmmoCount (m_weaponAmmoMax, m_weaponAmmoCount);
		}
	}
	
	public void ReduceAmmoCount() {
		// Does nothing at zero. The shot that empties the weapon switches to Disabled, which is
		// always allowed, so a missile at 1 drops to 0 and the weapon is disabled.
		if (m_weaponAmmoCount > 0) {
			m_weaponAmmoCount--; 
			if (m_isPlayer) {
				RaceController.m_globalController.m_uiCtrl.SetUIAmmoCount (m_weaponAmmoMax, m_weaponAmmoCount);
			}
			if( m_weaponAmmoCount <= 0)
				SetWeaponMode( WeaponMode.Disabled);
		}
	}

	public bool IsWeaponActive() {
		return (m_weapMode != WeaponMode.Disabled);
	}
	
	public bool IsDefensiveWeapon() {
		return m_weapMode == WeaponMode.Defensive;
	}
	
	public bool IsOffsensiveActive() {
		return m_weapMode == WeaponMode.Offensive;
	}

	public bool WeaponRequiresReticle() {
		// Only offensive weapons can need a reticle, and then the physics' active weapon decides.
		switch (m_weapMode) {
			case WeaponMode.Disabled:
			case WeaponMode.Defensive:
				return false;

			case WeaponMode.Offensive:
				return m_physics.WeaponRequiresReticle();

			default:
				return false;
		}
	}

	public void UpdateWeaponTarget() {
		// Defensive weapons look for the nearest racer behind. Any other mode, Disabled included,
		// runs the offensive search.
		if( IsDefensiveWeapon() ) {
			UpdateDefensiveWeaponTarget();
		} else {
			UpdateOffensiveWeaponTarget();
		}
	}

	private void UpdateDefensiveWeaponTarget() {
		// Find nearest racer to this one.

		RacerData[] racers = RaceController.m_globalController.GetRacers();

		float nearest = float.PositiveInfinity;
		RacerData target = null;
		
		foreach (RacerData rd in racers) {
			if (rd.GetInstanceID() == this.GetInstanceID())
				continue;

			// Gives the wrapped gap from the other racer forward to this one, in the range [0, N).
			// With N 200 and this racer at 5, a racer at 3 gives 2 (two segments behind); a racer
			// at 10 gives 195 and is skipped.
			int d = m_logicalSplineCurrentSegment - rd.m_logicalSplineCurrentSegment;
			d = (d + m_numLogicalSplineSegments) % m_numLogicalSplineSegments;

			if (d > 100)	// if d > 100 we are in front - ignore racer as we dont want to drop a mine for someone thats already dropped out the back end of it..
				continue;

			if( d < nearest) {
				nearest = d;
				target = rd;
			}
		}

		// Ends as null when no other racer is within 100 segments behind.
		m_targetedObjectForWeapon = (target == null) ? null : target.gameObject;
		
	}

	private void UpdateOffensiveWeaponTarget() {
		RacerData[] racers = RaceController.m_globalController.GetRacers();

		float nearest = float.PositiveInfinity;
		RacerData target = null;

		foreach (RacerData rd in racers) {
			if (rd.GetInstanceID() == this.GetInstanceID())
				continue;

			// Gives the wrapped gap from this racer forward to the other one. With N 200 and this
			// racer at 5, a racer at 10 gives 5, while one at 3 gives 198 and is skipped.
			int d = rd.m_logicalSplineCurrentSegment - m_logicalSplineCurrentSegment;
			d = (d + m_numLogicalSplineSegments) % m_numLogicalSplineSegments;

			if (d > 100)	// if d > 100 they are behind us - ignore racer as we dont want to shoot someone going the wrong way..
				continue;

			m_currentAISpline.CanFireAt(rd.m_currentAISpline);

			Vector3 delta = rd.transform.position - this.transform.position;

			float dotForward = Vector3.Dot (delta, this.transform.forward);
			if (dotForward > 0) {
				// our target is infront of us

				float dist = delta.magnitude;
				if (dist > 2.0f && dist < 100) {
					// and is at a valid distance.

					float x1 = Mathf.SmoothStep (0.0f, 1.0f, dist / 100.0f);	// Stuff further away is less imporant
					float x2 = Mathf.SmoothStep (0.0f, 1.0f, Mathf.Abs (Vector3.Dot (delta, this.transform.right)) / 10.0f);	// Stuff lined up with us is more important
					
					// The lower score wins. Distance counts once and sideways offset, which
					// saturates at 10 units, counts twice. A racer 50 ahead and 5 to the side
					// scores 0.5 + 2 × 0.5 = 1.5, which beats one 20 ahead and 10 to the side at
					// about 0.104 + 2 = 2.104.
					float p = x1 + (x2 * 2.0f);		// rebalance the funcs -ie multiply all by 0-10 or something i guess
					
					if (p < nearest) {
						nearest = p;
						target = rd;
					}
				
				}
			}
		}
		
		m_targetedObjectForWeapon = (target == null) ? null : target.gameObject;
	}

	//--------------------------------------------------------------------------------------------

	public void ChangeCamera() {
		++m_cameraIndex;
		// Wraps to the first mount after the last, then applies the index and saves it, so with 3
		// entries index 2 becomes 0.
		m_cameraIndex %= m_cameras.Count;
		SetCamera();
		PersistentData.SetPlayerPrefs_CameraMode(m_cameraIndex);
	}

	/// <summary>
	/// c must be a valid index into m_cameras.
	/// </summary>
	public void SetCamera(int c) {
		m_cameraIndex = c;
		SetCamera ();
	}

	void SetCamera() {
		Debug.Log( "Camera set to " + m_cameraIndex );
		// When the follow camera's own entry is chosen, the camera is unparented and SmoothFollow
		// drives it again.
		if (m_cameras[m_cameraIndex].GetInstanceID() == m_followCameraObject.GetInstanceID () ) {
			// Its the follow camera - attach it where it was originally
			m_followCameraObject.transform.parent = null;
			m_followCameraComponent.enabled = true;
			m_physics.ActivateCameraRenderMeshes(true);
			return;
		}
		// Any other entry parents the camera under that mount with zeroed local position and
		// rotation, so it sits exactly on the mount. That mount needs a VehicleCameraParams, whose
		// DrawRenderMeshes decides whether the vehicle meshes show.
		m_followCameraObject.transform.parent = m_cameras[m_cameraIndex].transform;
		m_followCameraComponent.enabled = false;
		m_followCameraObject.transform.localPosition = Vector3.zero;
		m_followCameraObject.transform.localRotation = Quaternion.identity;

		VehicleCameraParams cameraParams = m_cameras[m_cameraIndex].GetComponent<VehicleCameraParams>();
		m_physics.ActivateCameraRenderMeshes( cameraParams.DrawRenderMeshes);
	}
	
}
