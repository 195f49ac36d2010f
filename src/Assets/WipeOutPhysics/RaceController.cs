/*
 * Runs one race from the starting grid to the finish. InitialiseRaceController connects the UI
 * text, ship colliders, competitors, position markers and cameras, then ResetRace and
 * PlayStartCamera place everything on the grid. Update moves a mode machine from StartCamera
 * through Idle and the 3-2-1 countdown into Racing, while FixedUpdate runs the shared m_raceTimer
 * down before GO and up after it. During racing each frame feeds a PackManager, re-sorts positions
 * and moves markers, and RethinkPack retunes one AI ship's thrust at a time. Other scripts reach
 * the live instance through the static m_globalController and its static event add/remove methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RaceController : MonoBehaviour {
	
	public delegate void NewLapHandler();
	/// <summary>
	/// Raised from NewLap for every racer that completes a lap, including racers already in
	/// procession.
	/// </summary>
	private event NewLapHandler OnNewLapEvent;

	public delegate void RaceEventHandler();
	/// <summary>
	/// Raised once per countdown, on the first CountDown321 frame, guarded by
	/// m_startFunctionsCalled.
	/// </summary>
	private event RaceEventHandler OnLevelStart;
	/// <summary>
	/// Raised from SetProcessionMode after the mode has switched to Procession.
	/// </summary>
	private event RaceEventHandler OnRaceEnd;

	// AfterGO is basicaly race start (race clock starting)
	private event RaceEventHandler OnAfterGO;

	/// <summary>
	/// Set in Awake, OnEnable and Start, and cleared on disable or destroy, so while the controller
	/// is inactive the static accessors see null and handler registration silently does nothing.
	/// </summary>
	public static RaceController m_globalController = null;

	public UIController m_uiCtrl;

	Text m_lapTimesText;
	
	Text m_raceTimerText;
	
	Text m_racePositionText;
	
	Text m_321GoText;
	
	Text m_playerMessage;

	/// <summary>
	/// One clock with several roles: seconds remaining in Idle (from 2) and CountDown321 (from 4),
	/// then elapsed race seconds counted up from 0 at GO; lap times and PackManager predictions
	/// read it in that last role.
	/// </summary>
	float m_raceTimer;

	RacerData [] m_competitors;
	
	RacerData m_player1;

	RacerData [] m_aiCompetitors;

	ReplayCamera [] m_replayCameras;
	StartCamera [] m_startCameras;
	
	Image m_firstPositionMarker;
	Image m_lastPositionMarker;
	
	/// <summary>
	/// True only when a RaceConfigurer was found during initialisation.
	/// </summary>
	bool m_lightingAndAILoaded;
	
	bool m_startFunctionsCalled;
	
	bool m_paused;

	/// <summary>
	/// Filled by RaceConfigurer.InitialiseRace; it stays empty when no configurer exists, and
	/// GetShipByCollider then returns null for every collider.
	/// </summary>
	Dictionary<Collider, WipeoutPhysics> m_colliderToShip;

	private PackManager m_packMan;
	/// <summary>
	/// Counts down by frame time while Racing: 7 s after GO before the first rethink, then 0.25 s
	/// between rethinks.
	/// </summary>
	private float m_packManRethinkDelay;
	private readonly float m_packManRethinkDelayConst = 0.25f;
	private readonly float m_packManRethinkStartDelayConst = 7.0f;
	
	/// <summary>
	/// Normal flow is StartCamera (only if a start camera exists), Idle, CountDown321, Racing, then
	/// Procession once SetProcessionMode is called.
	/// </summary>
	enum Mode
	{
		StartCamera,
		Idle,
		CountDown321,
		Racing,
		Procession
	};
	
	private Mode m_mode;
	
	// counts down from 4
	private int m_lastSecondCount;

	private AISplineData m_splineData;

	/// <summary>
	/// Player predictions cached by RethinkPack and refreshed only when its round-robin index is
	/// back at 0.
	/// </summary>
	private float m_playerPredictedLapTime;
	private float m_playerRaceTime;
	/// <summary>
	/// Index into m_aiCompetitors of the next AI that RethinkPack will retune.
	/// </summary>
	private int m_rethinkCompetitorIndex;

	void Awake() {
		m_globalController = this;
	}
	
	void OnEnable() {
		m_globalController = this;
	}
	
	void OnDisable() {
		m_globalController = null;
	}
	
	void OnDestroy() {
		m_globalController = null;
	}
	
	// Use this for initialization
	void Start () {
		m_globalController = this;
	}

	public static bool IsInRecordingPlaybackMode() {
		return false;
	}

	public static bool LightingIsAvailable() {
		if(m_globalController != null) {
			return m_globalController.m_lightingAndAILoaded;
		}
		return false;
	}
	
	/// <summary>
	/// Counts racers whose m_isAIControlled flag is set; the result sizes m_aiCompetitors.
	/// </summary>
	private int GetAICount() {
		int n = 0;
		for(int i = 0; i < m_competitors.Length; i++) {
			if(m_competitors[i].m_isAIControlled) {
				n++;
			}
		}
		return n;
	}

	public int GetNumCompetitors() {
		return m_competitors.Length;
	}

	public RacerData GetCompetitor(int i) {
		return m_competitors[i];
	}

	/// <summary>
	/// Shortest distance around the looped track in logical segments. With 100 segments, segments
	/// 98 and 3 give a raw delta of 95, so the result is min(95, 5) = 5.
	/// </summary>
	public int GetLogicalWrappedDelta(int segA, int segB) {
		int n = m_splineData.LogicalSpline_GetNumSegments();
		int delta = Mathf.Abs(segA - segB);
		return Mathf.Min(delta, n - delta);
	}

	public int GetLogicalWrappedDeltaAbs(int segA, int segB) {
		return Mathf.Abs(GetLogicalWrappedDelta(segA, segB));
	}
	
	/// <summary>
	/// Requires a UIController in the scene with all its referenced objects. numLogicalSegments
	/// sizes the PackManager, and splineData is used for wrapped segment distances.
	/// </summary>
	public void InitialiseRaceController(int numLogicalSegments, AISplineData splineData) {

		m_splineData = splineData;

		Debug.Log("Race Controller: Initialising", this);
		
		// map essential UI elements to their GameObjects
		m_uiCtrl = FindObjectOfType<UIController>();
		m_raceTimerText = m_uiCtrl.m_raceTimer.GetComponent<Text>();
		m_lapTimesText = m_uiCtrl.m_lapTimes.GetComponent<Text>();
		m_racePositionText = m_uiCtrl.m_racePosition.GetComponent<Text>();
		m_321GoText = m_uiCtrl.m_321Go.GetComponent<Text>();
		m_playerMessage = m_uiCtrl.m_playerMessage.GetComponent<Text>();
		m_firstPositionMarker = m_uiCtrl.m_firstPositionMarker.GetComponent<Image>();
		m_lastPositionMarker = m_uiCtrl.m_lastPositionMarker.GetComponent<Image>();
		
		m_firstPositionMarker.gameObject.SetActive(true);
		m_lastPositionMarker.gameObject.SetActive(true);
		
		// update the canvases now rather than later.
		// failure to do so means subsequent updates look wobbly.
		Canvas.ForceUpdateCanvases();
		
		m_lapTimesText.text = string.Empty;
		
		m_racePositionText.text = "1st";
		
		m_colliderToShip = new Dictionary<Collider, WipeoutPhysics>();

		List<Collider> shipColliders = new List<Collider>();

		RaceConfigurer raceConfigurerToRemove = FindObjectOfType<RaceConfigurer>();
		if(raceConfigurerToRemove != null) {
			// The configurer fills both the collider-to-ship map and the list of ship colliders
			// through the ref arguments.
			raceConfigurerToRemove.InitialiseRace(ref m_colliderToShip, ref shipColliders);
			m_lightingAndAILoaded = true;
			
			// Every ship collider is paired with every other, so the physics engine never resolves
			// contacts between ships.
			foreach(Collider c1 in shipColliders)
			{
				foreach(Collider c2 in shipColliders)
				{
                    Physics.IgnoreCollision(c1, c2);
				}
			}
		}

		// Every RacerData in the scene competes; this order is later replaced by the sort in
		// UpdateRacePositions.
		m_competitors = FindObjectsOfType<RacerData>();
		m_aiCompetitors = new RacerData[GetAICount()];
		int ind = 0;
		
		// PackManager slots are indexed by grid position minus one, so m_startPosition is treated
		// as 1-based.
		m_packMan = new PackManager(numLogicalSegments, m_competitors.Length);
		
		for(int i = 0; i < m_competitors.Length; i++) {

			Text txt = null;
			
			// create a position marker for all competitors
			if(m_competitors.Length > 1) {
				
				// use the first as a template for the others
				GameObject marker = Instantiate(m_firstPositionMarker.gameObject);
				
				// keep the same scale (not clear why this doesn't happen if you don't do this explicitly)
				RectTransform markerRectTransform = m_firstPositionMarker.gameObject.GetComponent<RectTransform>();
				RectTransform newMarkerRectTransform = marker.gameObject.GetComponent<RectTransform>();
				marker.transform.SetParent(m_firstPositionMarker.transform.parent);
				newMarkerRectTransform.localScale = markerRectTransform.localScale;
				newMarkerRectTransform.sizeDelta = markerRectTransform.sizeDelta;
				
				// put it in the right place
				marker.transform.position = Vector3.Lerp(m_firstPositionMarker.transform.position,
				                                         m_lastPositionMarker.transform.position,
				                                         (float) i / (float) (m_competitors.Length - 1));
				
				m_competitors[i].RacePositionMarker = marker.GetComponent<Image>();
				 
				txt = marker.GetComponentInChildren<Text>();
			}

			// The first racer flagged m_isPlayer becomes player 1; every other racer is labelled
			// AI and appended to m_aiCompetitors.
			if(m_competitors[i].m_isPlayer && m_player1 == null) {
				m_player1 = m_competitors[i];

				// player1 denoted by "P1"
				if(txt != null) {
					txt.text = "P1";
				}

				m_packMan.AddHuman(m_competitors[i].m_startPosition - 1);
			} else {

				// AI is denoted by "AI"
				if(txt != null) {
					txt.text = "AI";
				}

				m_packMan.AddHuman(m_competitors[i].m_startPosition - 1);

				m_aiCompetitors[ind++] = m_competitors[i];
			}
			
			// disable replay cameras
			m_competitors[i].Physics.SetActiveReplayCameras(false);
		}
		
		// disable the first and last position markers - 
		m_firstPositionMarker.enabled = false;
		m_lastPositionMarker.enabled = false;
		
		// respectively disable any position markers
		// which aren't needed for first and last markers
		DisableChildren(m_firstPositionMarker);
		DisableChildren(m_lastPositionMarker);
		
		// initialise replay cameras
		m_replayCameras = FindObjectsOfType<ReplayCamera>();
		foreach(ReplayCamera rc in m_replayCameras) {
			rc.gameObject.SetActive(true);
			rc.Init();
		}
		
		// initialise start cameras
		m_startCameras = FindObjectsOfType<StartCamera>();
		foreach(StartCamera sc in m_startCameras) {
			sc.gameObject.SetActive(true);
			sc.Init ();
		}

		// ResetRace must run before PlayStartCamera, because it sets Idle and PlayStartCamera may
		// then override that with StartCamera.
		ResetRace();
		PlayStartCamera();

		Color c = new Color(58.0f / 255.0f, 58.0f / 255.0f, 58.0f / 255.0f);
		RenderSettings.ambientSkyColor = c;
		RenderSettings.ambientGroundColor = c;
		RenderSettings.ambientEquatorColor = c;
		
		Debug.Log("Race Controller: Initialised", this);
		
		MaterialSwapper [] material_switchers = FindObjectsOfType<MaterialSwapper>();
		foreach(MaterialSwapper ms in material_switchers) {
			ms.AttachToNewLapHandler();
		}
	}
	
	/// <summary>
	/// Only the marker's direct children are deactivated.
	/// </summary>
	private void DisableChildren(Image i) {
		foreach(Transform t in i.transform) {
			t.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Puts the race back on the grid: Idle with a 2 s wait, every racer idle, cameras off, the
	/// pause cleared and time scale restored, PackManager reset and the first rethink pushed back
	/// to the 7 s start delay.
	/// </summary>
	private void ResetRace() {

		m_mode = Mode.Idle;

		m_raceTimer = 2.0f;

		foreach(RacerData r in m_competitors) {
			r.SetIdleMode();
		}

		// disable replay cameras and start cameras
		foreach(ReplayCamera rc in m_replayCameras) {
			rc.gameObject.SetActive(false);
		}
		foreach(StartCamera sc in m_startCameras) {
			sc.gameObject.SetActive(false);
		}

		m_startFunctionsCalled = false;

		m_paused = false;
		
		Time.timeScale = 1;

		m_321GoText.text = string.Empty;

		m_packMan.ResetRacers();
		m_packManRethinkDelay = m_packManRethinkStartDelayConst;
	}
	
	/// <summary>
	/// Only the first start camera is played, and player 1 must already be set; with no start
	/// camera the mode stays Idle.
	/// </summary>
	private void PlayStartCamera() {
		if(m_startCameras != null && m_startCameras.Length > 0) {
			RacerData player = GetPlayer1();
			
			m_startCameras[0].SetPlayer(player.gameObject);
			m_startCameras[0].SetGameCamera(player.Physics.GetSmoothFollowCamera());
			m_startCameras[0].Play();
			
			m_mode = Mode.StartCamera;
		}
	}

	public int GetNumLaps() {
		return PersistentData.m_frontEndNumLaps;
	}
	
	public RacerData GetPlayer1() {
		return m_player1;
	}

	public bool IsRacing() {
		return m_mode == Mode.Racing;
	}
	
	/// <summary>
	/// True for every mode before GO.
	/// </summary>
	public bool IsOnStartGrid() {
		return m_mode == Mode.Idle ||
			   m_mode == Mode.CountDown321 ||
			   m_mode == Mode.StartCamera;
	}
	
	public bool IsInProcession() {
		return m_mode == Mode.Procession;
	}

	/// <summary>
	/// Sends player 1's position, times and pad and target counts to TournamentController; needs
	/// m_player1 set.
	/// </summary>
	public void ReturnResults_Player1() {
		TournamentController.ReturnResults(m_player1.CurrentRacePosition,
		                                   m_player1.RaceTime,
		                                   m_player1.BestLapTime,
		                                   m_player1.m_speedUpPadsHit,
		                                   m_player1.m_weaponPadsHit,
		                                   m_player1.m_targetsDamaged);
	}

	public void SetProcessionMode(string finalPositionAsString) {

		// Results are reported before the mode, cameras or UI change.
		ReturnResults_Player1();

		// enable replay cameras
		foreach(ReplayCamera rc in m_replayCameras) {
			rc.gameObject.SetActive(true);
		}
		
		if(m_competitors.Length > 1) {
			// show where you finished
			SetPlayerMessage("You came " + finalPositionAsString);
		} else {
			// show where you finished
			SetPlayerMessage("Race Complete.");
		}
		
		m_mode = Mode.Procession;
		
		if (OnRaceEnd != null) {
			OnRaceEnd();
		} 
		
		m_uiCtrl.EndOfRace();

		// in procession mode you don't hit anything so you might as well have
		// the AI max turn speed
		m_player1.Physics.m_maxTurnSpeed = m_player1.Physics.m_aiMaxTurnSpeed;
	}
	
	// Update is called once per frame
	void Update () {      
		// While paused, neither the modes nor the HUD text advance.
		if(IsPaused()) {
			return;
		}
		
		switch(m_mode) {
		case Mode.StartCamera:
			if(m_startCameras != null && m_startCameras.Length > 0
			   &&
			   !m_startCameras[0].IsPlaying()) {
				
				m_mode = Mode.Idle;
				
				// FixedUpdate counts the timer up in StartCamera mode, so it is reset to give Idle
				// a full 2 s wait.
				m_raceTimer = 2.0f;
			}
			break;
		case Mode.Idle:
			if(m_raceTimer <= 0.0f) {
				// The countdown starts at 4 with m_lastSecondCount at 4, so nothing shows until
				// the timer drops below 4.
				m_raceTimer = 4.0f;
				
				m_lastSecondCount = 4;
				
				m_mode = Mode.CountDown321;
			}
			break;
		case Mode.CountDown321:
			
			if(!m_startFunctionsCalled) {
				m_startFunctionsCalled = true;
				
				if(OnLevelStart != null) {
					OnLevelStart();
				}
			}
			
			m_321GoText.gameObject.SetActive(true);
			
			// (int) truncates the timer toward zero: from 4.0, the values 3.9 to 3.0 show "3",
			// then "2" and "1", and once below 1.0 the value 0 triggers GO, including slightly
			// negative values such as -0.02.
			if(m_lastSecondCount != (int) m_raceTimer)
			{
				m_lastSecondCount = (int) m_raceTimer;
				
				if(m_lastSecondCount == 0)
				{
					m_321GoText.text = "GO";
					m_uiCtrl.PlayAudioClip(m_uiCtrl.m_GOClaxon);
					m_mode = Mode.Racing;
					// The clock restarts at 0 here and FixedUpdate counts it up from now on.
					m_raceTimer = 0.0f;
					
					StartCoroutine(DisableAfterDelay(1.0f, m_321GoText));
					
					foreach(RacerData rd in m_competitors) {
						rd.SetRaceMode();
					}
					
					if(OnAfterGO != null) {
						OnAfterGO();
					}

					m_packManRethinkDelay = m_packManRethinkStartDelayConst;

					// Index 0 makes the first rethink also refresh the player's prediction.
					m_rethinkCompetitorIndex = 0;
					
					SampleManager.Update();

				} else {
					m_321GoText.text = m_lastSecondCount.ToString();
					
					// 3, 2 or 1
					m_uiCtrl.PlayAudioClip(m_uiCtrl.m_321Claxon);
				}
			}
			break;
        case Mode.Racing:
            float dt = Time.deltaTime;

			// Frames with zero delta time do not advance the PackManager.
			if(dt != 0.0f) {
				for(int i = 0; i < m_competitors.Length; i++) {
					m_packMan.UpdateRacer(m_competitors[i].m_startPosition - 1, m_competitors[i].LogicalSplineCurrentSegment, dt);
				}
			}
			
			m_packManRethinkDelay -= dt;
			if(m_packManRethinkDelay <= 0.0f) {
				RethinkPack();
				m_packManRethinkDelay = m_packManRethinkDelayConst;
			}
			break;
		case Mode.Procession:
			break;
		}

		// only update text boxes if the race controller is initialised
		if(m_player1 != null) {
			
			// procession mode, stop the clock!
			if(m_mode == Mode.Racing) {
				// The clock text is shown only while Racing; in every other mode it is blank.
				m_raceTimerText.text = TimeToString(m_raceTimer - m_player1.LapStartTime);
			} else {
				m_raceTimerText.text = string.Empty;
			}
			
			m_lapTimesText.text = m_player1.LapTimeString();
			
			// Sorting must come before the markers, which read the first and last entries of
			// m_competitors.
			UpdateRacePositions();
			m_racePositionText.text = m_player1.CurrentRacePositionString;
			
			UpdateRacePositionMarkers();
		}
	}

    /// <summary>
    /// Nudges one AI ship's base thrust per call toward a target total race time. It needs player
    /// 1, a difficulty table and at least one AI, and it otherwise returns at once. Calls come
    /// every 0.25 s once racing, so with 4 AI each ship is revisited about once per second.
    /// </summary>
    private void RethinkPack() {
		if(m_player1 == null || PersistentData.m_timeDifficulty == null || m_aiCompetitors == null || m_aiCompetitors.Length == 0) {
			return;
		}
		
		// The index is captured before the increment and wrapped below, so nextToRethink always
		// addresses an existing AI.
		int nextToRethink = m_rethinkCompetitorIndex++;

		// always calculate the player per round (but only once)
		if(nextToRethink == 0) {
		    m_playerRaceTime = m_packMan.PredictTotalRaceTimeForRacer(
		        m_player1.m_startPosition - 1,
		        m_raceTimer,
		        m_player1.LogicalSplineCurrentSegment,
                PersistentData.m_frontEndNumLaps - m_player1.LapCount,
                out m_playerPredictedLapTime);

            m_playerRaceTime += 0.5f;
		}

		if(m_rethinkCompetitorIndex >= m_aiCompetitors.Length) {
			m_rethinkCompetitorIndex = 0;
		}

	    // The clamp bounds come from player 1's base thrust; a base of 100 allows AI values from
	    // 50 to 120.
	    float minThrust = m_player1.Physics.m_maxForwardThrustBaseValue * 0.5f;
	    float maxThrust = m_player1.Physics.m_maxForwardThrustBaseValue * 6.0f / 5.0f;
		
		// compare to the other 
		RacerData rm = m_aiCompetitors[nextToRethink];
		
		float baseThrust = rm.Physics.m_maxForwardThrustBaseValue;

		float otherLapTime;
		float otherRaceTime = m_packMan.PredictTotalRaceTimeForRacer(
			rm.m_startPosition - 1, m_raceTimer,
			rm.LogicalSplineCurrentSegment, PersistentData.m_frontEndNumLaps - rm.LapCount,
			out otherLapTime);
		
		float winThreshold = m_playerRaceTime;

		// for the first 3 AI - use their time threshold
		if(nextToRethink < 3) {
			winThreshold = PersistentData.m_timeDifficulty[nextToRethink];
		}
		// for all others, try to beat the 3rd of the first 3 AI racers.
		else {
			// The target is the player's predicted time, but never at or below the third
			// difficulty time; with a player prediction of 95 and m_timeDifficulty[2] of 100, the
			// target becomes 101.
			if(winThreshold <= PersistentData.m_timeDifficulty[2]) {
				winThreshold = PersistentData.m_timeDifficulty[2] + 1.0f;
			}
		}

		// An AI predicted to finish faster than the target loses 2.5 thrust, a slower one gains
		// 2.5, and an exact tie keeps its value.
		if(otherRaceTime < winThreshold) {
			baseThrust = baseThrust - 2.5f;
		} else if(otherRaceTime > winThreshold) {
			baseThrust = baseThrust + 2.5f;
		}
			
		rm.Physics.m_maxForwardThrustBaseValue = Mathf.Clamp(baseThrust, minThrust, maxThrust);
	}
	
	/// <summary>
	/// Formats seconds as mm:ss.hh; 125.37 gives 2 minutes, 5 seconds and a fraction of .37, so
	/// "02:05.37". Capping the fraction at 0.99 stops a value such as .997 from rounding up to
	/// "1.00".
	/// </summary>
	public static string TimeToString(float sec) {
		int minutes = (int) (sec / 60.0f);
		int seconds = (int) (sec % 60.0f);
		float frame = sec - Mathf.Floor(sec);
		return minutes.ToString("00:") + seconds.ToString("00") + Mathf.Min(frame, 0.99f).ToString(".00");
	}
	
	/// <summary>
	/// Same layout with three decimals, capped at .999 for the same rounding reason.
	/// </summary>
	public static string TimeToString_Thousandths(float sec) {
		int minutes = (int) (sec / 60.0f);
		int seconds = (int) (sec % 60.0f);
		float frame = sec - Mathf.Floor(sec);
		return minutes.ToString("00:") + seconds.ToString("00") + Mathf.Min(frame, 0.999f).ToString(".000");
	}
	
	/// <summary>
	/// Sorts with RacerData's own comparison, then numbers positions from 1 in the sorted order.
	/// m_aiCompetitors is sorted too, which reorders RethinkPack's targets.
	/// </summary>
	private void UpdateRacePositions() {
		System.Array.Sort(m_competitors);
		System.Array.Sort(m_aiCompetitors);
		for(int i = 0; i < m_competitors.Length; i++) {
			m_competitors[i].CurrentRacePosition = i + 1;
		}
	}

	/// <summary>
	/// Places each marker by its share of the spread between first and last. With first at 10, last
	/// at 4 and a racer at 7, t = (7 - 10) / (4 - 10) = 0.5. When div is zero, as with a single
	/// racer who has no marker, nothing moves.
	/// </summary>
	private void UpdateRacePositionMarkers() {
		
		float firstLogicalRacePos = m_competitors[0].LogicalRacePosition;
		float lastLogicalRacePos = m_competitors[m_competitors.Length - 1].LogicalRacePosition;
		
		float div = lastLogicalRacePos - firstLogicalRacePos;
		
		if(div != 0.0f) {
			for(int i = 0; i < m_competitors.Length; i++) {
				float pos = m_competitors[i].LogicalRacePosition;
				m_competitors[i].RacePositionMarker.transform.position = Vector3.Lerp(m_firstPositionMarker.transform.position,
			                                                           m_lastPositionMarker.transform.position,
			                                                           (pos - firstLogicalRacePos) / div);
			}
		}
	}
	
	public void SetPlayerMessage(string s) {
		m_playerMessage.text = s;
		m_playerMessage.gameObject.SetActive(true);
	}
	
	public RacerData[] GetRacers() {
		return m_competitors;
	}
	
	/// <summary>
	/// pos is 1-based and wraps once at either end: with 8 racers, pos 0 gives index 7, the last
	/// racer, and pos 9 gives index 0.
	/// </summary>
	public RacerData GetRacerAtPosition(int pos) {
		pos--;
		
		return m_competitors[(pos + m_competitors.Length) % m_competitors.Length];
	}

	/// <summary>
	/// "Ahead" is geometric: any racer in the half-space in front of t's facing, whatever its race
	/// position. When none qualifies it returns null with an infinite distance.
	/// </summary>
	public RacerData GetRacerAheadAndClosestTo(RacerData t, out float distanceSqr) {
		RacerData ret = null;
		float distSqr = float.PositiveInfinity;
		foreach(RacerData rd in m_competitors) {
			if(rd.GetInstanceID() == t.GetInstanceID()) {
				continue;
			}
			
			Vector3 diff = rd.transform.position - t.transform.position;
			if(Vector3.Dot(diff, t.transform.forward) > 0.0f) {
				float newDist = diff.sqrMagnitude;
				if(newDist < distSqr) {
					distSqr = newDist;
					ret = rd;
				}
			}
		}
		
		distanceSqr = distSqr;
		
		return ret;
	}
	
	/*********** EVENTS AND COROUTINES ***********/
	
	private IEnumerator DisableAfterDelay(float seconds, GameObject obj) {
		// WaitForSeconds runs on scaled time, so a pause with timeScale 0 holds the delay.
		yield return new WaitForSeconds(seconds);
		
		obj.SetActive(false);
	}
	
	private IEnumerator DisableAfterDelay(float seconds, Text txt) {
		yield return new WaitForSeconds(seconds);
		
		// The text is cleared before the object is hidden.
		txt.text = string.Empty;
		
		txt.gameObject.SetActive(false);
	}
	
	void FixedUpdate() {
		// Counts down in Idle and CountDown321 and up in every other mode, including StartCamera
		// and Procession.
		if(m_mode == Mode.CountDown321 || m_mode == Mode.Idle) {
			m_raceTimer -= Time.deltaTime;
		} else {
			m_raceTimer += Time.deltaTime;
		}
	}
	
	void LateUpdate() {
	}
	
	/// <summary>
	/// The lap event fires even for racers in procession; only lap-time recording is skipped for
	/// them.
	/// </summary>
	public void NewLap(RacerData rd, float dtFragment) {
		if(rd != null) {
			if(!rd.IsInProcession()) {
				// dtFragment is added to the race clock before the lap time is recorded.
				rd.AddLapTime(m_raceTimer + dtFragment);
			}
			if(OnNewLapEvent != null) {
				OnNewLapEvent();
			}
			
			// The final-lap cue plays when player 1's lap count equals the selected lap count.
			if(rd.m_isPlayer && rd.LapCount == PersistentData.m_frontEndNumLaps) {
				m_uiCtrl.PlayFinalLap();
			}
		}
	}

	public float GetCurrentRaceTime() {
		return m_raceTimer;
	}

	/// <summary>
	/// Player 1 is snapped to the nearest race spline, while an AI uses its current AI spline.
	/// Without a spline, an error is logged and the racer is left in place.
	/// </summary>
	public void ResetToTrack(RacerData racer) {
		
		WipeoutPhysics racerPhysics = racer.Physics;
		
		AISplineData splineData = racerPhysics.GetSplineData();

		AISplineCursor racerNearestSplineCursor = null;

		if(racer.m_isPlayer) {
			racerNearestSplineCursor = splineData.GetClosestRaceSpline(racerPhysics.transform.position);
		} else {
			racerNearestSplineCursor = racer.m_currentAISpline;
		}

		if(racerNearestSplineCursor == null)
		{
			Debug.LogError("Unable to find closest racing spline for " + (racer.m_isPlayer ? "Player1" : racer.m_racerName));
			return;
		}
		
		Vector3 forward;
		Vector3 splinePos = racerNearestSplineCursor.GetPositionAndForward(out forward);
		
		racerPhysics.ResetTo(splinePos, forward);
	}
	
	public void ResetPlayer1ToTrack() {
		ResetToTrack(GetPlayer1());
	}

	public void SetTutorialTextBox(string text, float timeout) {
		m_uiCtrl.SetTutorialTextBox(text, timeout);
	}

	/******* EVENT HANDLERS *******/

	public static void AddNewLapHandler(NewLapHandler h) {
		// Each static add/remove here works only while a controller is live, so subscribing before
		// Awake or after disable is lost.
		if(m_globalController != null) {
			m_globalController.OnNewLapEvent += h;
		}
	}

	public static void RemoveNewLapHandler(NewLapHandler h) {
		if(m_globalController != null) {
			m_globalController.OnNewLapEvent -= h;
		}
	}

	public static void AddOnLevelStart(RaceEventHandler h) {
		if(m_globalController != null) {
			m_globalController.OnLevelStart += h;
		}
	}

	public static void RemoveOnLevelStart(RaceEventHandler h) {
		if(m_globalController != null) {
			m_globalController.OnLevelStart -= h;
		}
	}

	public static void AddOnRaceEnd(RaceEventHandler h) {
		if(m_globalController != null) {
			m_globalController.OnRaceEnd += h;
		}
	}

	public static void RemoveOnRaceEnd(RaceEventHandler h) {
		if(m_globalController != null) {
			m_globalController.OnRaceEnd -= h;
		}
	}

	public static void AddOnAfterGO(RaceEventHandler h) {
		if(m_globalController != null) {
			m_globalController.OnAfterGO += h;
		}
	}
	
	public static void RemoveOnAfterGO(RaceEventHandler h) {
		if(m_globalController != null) {
			m_globalController.OnAfterGO -= h;
		}
	}


	
	/******* PAUSE *******/

	public void Pause() {
		// Time scale 0 halts FixedUpdate and with it the race clock, while Update returns early on
		// m_paused.
		m_paused = true;

		Time.timeScale = 0.0f;

		if(BackgroundMusic.m_instance != null) {
			BackgroundMusic.m_instance.Pause();
		}
	}
	
	public void UnPause() {
		m_paused = false;

		Time.timeScale = 1.0f;

		if(BackgroundMusic.m_instance != null) {
			BackgroundMusic.m_instance.UnPause();
		}
	}
	
	public bool IsPaused() {
		return m_paused;
	}

	public WipeoutPhysics GetShipByCollider(Collider c) {
		WipeoutPhysics p = null;
		// Unknown colliders give null.
		if(m_colliderToShip.TryGetValue(c, out p)) {
			return p;
		}
		return null;
	}
}
