/*
 * Holds game-wide static state that carries front-end choices into a race, along with per-race
 * counters and player preferences. Best time-trial times and weapon hit counts sit in two
 * dictionaries keyed by EncodeLevelName. They are loaded once from a file under
 * Application.persistentDataPath on first access, and the whole file is rewritten after each
 * change. The file holds space-separated tagged records passed through RNG's scramble calls. The
 * class also builds analytics payloads from the current race state and keeps an in-memory map of
 * the last livery chosen per vehicle.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class PersistentData
{
    public static string m_uiMode = "UI LEGACY MODE";

    public static UnlockDB.UnlockableID				m_vehicleShell = UnlockDB.UnlockableID.None;
    /// <summary>
    /// Null means no front-end preset; RaceConfigurer then falls back to per-competitor physics.
    /// </summary>
    public static string							m_vehiclePhysics = null;
	public static WeaponManager.WeaponType			m_vehicleWeapons = WeaponManager.WeaponType.None;
    public static WeaponManager.WeaponType			m_tournamentForcedWeapon = WeaponManager.WeaponType.None;
	public static bool								m_frontEndAllowWeaponSelect = false;
	public static Texture							m_vehicleLivery = null;
    public static UnlockDB.UnlockableID				m_vehicleLiveryIndex = UnlockDB.UnlockableID.None;
	public static UnlockDB.UnlockableID				m_frontEndTrackName = UnlockDB.UnlockableID.None;
    public static bool                              m_frontEndTrackForwardDirection = true;
	public static CompletionEvent.GameMode			m_frontEndGameMode = CompletionEvent.GameMode.RACE;
	public static string							m_frontEndSubGameMode = string.Empty;
	public static int								m_frontEndNumLaps = 3;
	/// <summary>
	/// Passed as the difficulty blend to RaceConfigurer's AI speed calculation.
	/// </summary>
	public static float								m_frontEndAIAggression = FrontEndController.m_aiAgressionOfficial;
	public static float                             m_frontEndAssistLevel = FrontEndController.m_assistLevelOfficial;
	public static FrontEndController.PageHop		m_pageToEnter = FrontEndController.PageHop.None;
	/// <summary>
	/// When non-null and non-empty, this replaces the scene's configured competitor list in
	/// RaceConfigurer.
	/// </summary>
	public static RaceConfigurer.ConfigCompetitor[] m_competitors = null;
	public static CompletionEvent.Difficulty[]      m_selectedEventTimeDifficulty = null;
	public static float[]							m_timeDifficulty = null;
    public static int                               m_numRestarts = 0;
    public static int                               m_numWallScrapes = 0;
    public static int                               m_numWallBangs = 0;
    public static bool                              m_raceComplete = false;

	public struct TimeTrialResult
	{
		public float lapTime;
		public float raceTime;

		public TimeTrialResult(float lap, float race)
		{
			lapTime = lap;
			raceTime = race;
		}
	};

	public struct HitAccuracy
	{
		public int numFired;
		public int numHit;

		public HitAccuracy(int f, int h)
		{
			numFired = f;
			numHit = h;
		}
	};
	
	/// <summary>
	/// Set only after a file was actually read. When no file exists it stays false, so later
	/// accesses check the disk again.
	/// </summary>
	private static bool																	m_dataLoaded = false;
	private static Dictionary<string, TimeTrialResult>									m_timeTrial = new Dictionary<string, TimeTrialResult>();
	private static Dictionary<string, HitAccuracy>										m_hitAccuracy = new Dictionary<string, HitAccuracy>();
    public static UnlockDB.UnlockableID                                 m_lastSelectedTrack = UnlockDB.UnlockableID.None;
    public static UnlockDB.UnlockableID                                 m_lastSelectedVehicle = UnlockDB.UnlockableID.None;
    public static UnlockDB.UnlockableID                                 m_lastSelectedWeapon = UnlockDB.UnlockableID.None;
	public static bool 																	m_firstRun = true;

    public static bool   FrontEndTrackForwardDirection { get { return m_frontEndTrackForwardDirection; } set { m_frontEndTrackForwardDirection = value; } }

	#region Static player preferences

	/// <summary>
	/// These two values are constants and are never stored in PlayerPrefs.
	/// </summary>
	public static float GetPlayerPrefs_FEMusicVolume() { return 0.5f; }
	public static float GetPlayerPrefs_GMMusicVolumePauseMultiplier() { return 0.2f; }

	public static float GetPlayerPrefs_GMMusicVolume() { return PlayerPrefs.GetFloat("GMMusicVolume", 0.4f); }
	public static void SetPlayerPrefs_GMMusicVolume(float v) { PlayerPrefs.SetFloat("GMMusicVolume", v); }
	
	public static float GetPlayerPrefs_GMSfxVolume() { return PlayerPrefs.GetFloat("GMSfxVolume", 1f); }
	public static void SetPlayerPrefs_GMSfxVolume(float v) { PlayerPrefs.SetFloat("GMSfxVolume", v); }

	public static float GetPlayerPrefs_GlobalDifficulty() { return PlayerPrefs.GetFloat("GlobalDifficulty", 0.5f); }
	public static void SetPlayerPrefs_GlobalDifficulty(float v) { PlayerPrefs.SetFloat("GlobalDifficulty", v); }


    public static int GetPlayerPrefs_RunCount() { return PlayerPrefs.GetInt("RunCount", 0); }
    public static void SetPlayerPrefs_RunCount(int v) { PlayerPrefs.SetInt("RunCount", v); }

    /// <summary>
    /// Stored as an int; any non-zero value reads as true.
    /// </summary>
    public static bool GetPlayerPrefs_ShowWelcomeScreen() { return (PlayerPrefs.GetInt("ShowWelcomeScreen", 1) == 0)?false:true; }
    public static void SetPlayerPrefs_ShowWelcomeScreen(bool v) { PlayerPrefs.SetInt("ShowWelcomeScreen", (v == false)?0:1); }

	public static string GetPlayerPrefs_PlayerName() { return PlayerPrefs.GetString("PlayerName", "Player 1"); }
	public static void SetPlayerPrefs_PlayerName(string v) { PlayerPrefs.SetString("PlayerName", v); }

	/// <summary>
	/// Defaults to null rather than an empty string when the key is missing.
	/// </summary>
	public static string GetPlayerPrefs_LastSelectedEventGUID() { return PlayerPrefs.GetString("LastSelectedEventGUID", null); }
	public static void SetPlayerPrefs_LastSelectedEventGUID(string v) { PlayerPrefs.SetString("LastSelectedEventGUID", v); }

    public static int GetPlayerPrefs_CameraMode() { return PlayerPrefs.GetInt("CameraMode", 2); }
    public static void SetPlayerPrefs_CameraMode(int v) { PlayerPrefs.SetInt("CameraMode", v); }


    #endregion

    #region Persistent data access

	public static TimeTrialResult TimeTrial_Get(UnlockDB.UnlockableID level, bool forward)
	{ 
		// Every accessor loads first, so the dictionaries are filled before they are read or
		// changed.
		PersistentData.Load_PersisentData();
		string quickname = EncodeLevelName(level, forward);
		if (m_timeTrial.ContainsKey(quickname))
			return m_timeTrial[quickname];
		// Positive infinity for a missing record means any real time compares as better.
		return new TimeTrialResult(float.PositiveInfinity, float.PositiveInfinity);
	}

	/// <summary>
	/// Lap and race times improve independently. A stored (60, 200) with new (58, 205) becomes (58,
	/// 200).
	/// </summary>
	public static void TimeTrial_SetIfBetter(UnlockDB.UnlockableID level, bool forward, float lapTime, float raceTime)
	{ 
		PersistentData.Load_PersisentData();
		string quicklevelname = EncodeLevelName(level, forward);
		if (m_timeTrial.ContainsKey(quicklevelname))
		{
			TimeTrialResult result = m_timeTrial[quicklevelname];
			if (result.lapTime > lapTime)
			{
				result.lapTime = lapTime;
            }
			if (result.raceTime > raceTime)
			{
				result.raceTime = raceTime;
            }
			m_timeTrial[quicklevelname] = result;
		}
		else
		{
			m_timeTrial.Add(quicklevelname, new TimeTrialResult(lapTime, raceTime));
		}

		// The whole file is rewritten on each call.
		PersistentData.Save_PersisentData();
	}


	public static HitAccuracy HitAccuracy_Get(UnlockDB.UnlockableID weaponType, UnlockDB.UnlockableID level, bool forward)
	{ 
		PersistentData.Load_PersisentData();
		// Keys include the weapon, e.g. level 5 forward with weapon 7 gives "5#F#7".
		string quicklevelname = EncodeLevelName(level, forward, weaponType);
		if (m_hitAccuracy.ContainsKey(quicklevelname))
			return m_hitAccuracy[quicklevelname];
		return new HitAccuracy(0, 0);
	}

	/// <summary>
	/// Replaces the stored counts outright, with no best-value comparison.
	/// </summary>
	public static void HitAccuracy_Set(UnlockDB.UnlockableID weaponType, UnlockDB.UnlockableID level, bool forward, int fired, int hit)
	{ 
		PersistentData.Load_PersisentData();
		string quicklevelname = EncodeLevelName(level, forward, weaponType);
		if (m_hitAccuracy.ContainsKey(quicklevelname))
		{
			m_hitAccuracy[quicklevelname] = new HitAccuracy(fired, hit);
		}
		else
		{
			m_hitAccuracy.Add(quicklevelname, new HitAccuracy(fired, hit));
		}
		
		PersistentData.Save_PersisentData();
	}

	#endregion

	#region Loading and saving persistent data

	private static string GetFilePath()
	{
		return Application.persistentDataPath + "/persistent.dat";
	}

	private static void Load_PersisentData()
	{	
		if (m_dataLoaded)
			return;
		
        // Keys contain '#' but no spaces, so splitting on spaces yields the tag, key and two
        // numbers.
        char[] spaceSeperator = new char[] { ' ' };

		string saveFileLocation = GetFilePath();
		if (File.Exists(saveFileLocation))
		{
			// The dictionaries are cleared only when a file exists, so entries added before a
			// first save survive when no file is present.
			m_timeTrial.Clear();
			m_hitAccuracy.Clear();

			RNG rng = new RNG();
			FileStream fs = File.OpenRead(saveFileLocation);					
			if (fs == null) { return; }
		
			BinaryReader br = new BinaryReader(fs);
			// A leading scrambled int is read and discarded; the save side writes 0 there.
			rng.UnScrambleInt(br);
		
			while (br.BaseStream.Position < br.BaseStream.Length) 
			{
				string[] data = rng.UnScrambleString(br).Split(spaceSeperator);

				// "TITR" records carry lap and race time, and "WEAC" records carry fired and hit
				// counts; unknown tags are logged and skipped.
				if (data[0] == "TITR")
				{
					float lapTime = float.Parse(data[2]);
					float raceTime = float.Parse(data[3]);
					m_timeTrial.Add(data[1], new TimeTrialResult(lapTime, raceTime));
				}
				else if (data[0] == "WEAC")
				{
					int numFired = int.Parse(data[2]);
					int numHit = int.Parse(data[3]);
					m_hitAccuracy.Add(data[1], new HitAccuracy(numFired, numHit));
				}
				else
				{
					Debug.Log("Unknown persistant data tag");
				}
			}

			br.Close();
			fs.Close();

			m_dataLoaded = true;
		}
	}

    private static void Save_PersisentData()
	{
		RNG rng = new RNG();
		string saveFileLocation = GetFilePath();

		// File.Create truncates any existing file, so the saved data is exactly the current
		// dictionary contents.
		FileStream fs = File.Create(saveFileLocation);
		if (fs != null)
		{
			BinaryWriter bw = new BinaryWriter(fs);
			rng.Scramble(0, bw);
			foreach (KeyValuePair<string,TimeTrialResult> kvp in m_timeTrial)
			{
				// e.g. "TITR 5#F 62.5 190.2", read back by Load_PersisentData.
				string str = "TITR " + kvp.Key + " " + kvp.Value.lapTime.ToString() + " " + kvp.Value.raceTime.ToString();
				rng.Scramble(str, bw);
			}
			foreach (KeyValuePair<string,HitAccuracy> kvp in m_hitAccuracy)
			{
				string str = "WEAC " + kvp.Key + " " + kvp.Value.numFired.ToString() + " " + kvp.Value.numHit.ToString();
				rng.Scramble(str, bw);
			}
			bw.Close();
			fs.Close();
		}
		else
		{
			Debug.LogError("Unable to save persistent db");
            return;
		}
	}

	private static string EncodeLevelName(UnlockDB.UnlockableID level, bool forward, UnlockDB.UnlockableID weaponType)
	{
		// Integer enum values are joined by '#', with "F" for forward and "R" for reverse.
		return ((int)level).ToString() + "#" + ((forward)?("F"):("R")) + "#" + ((int)weaponType).ToString();
	}

	private static string EncodeLevelName(UnlockDB.UnlockableID level, bool forward)
	{
		return ((int)level).ToString()  + "#" + ((forward)?("F"):("R"));
	}

	/// <summary>
	/// Reverses the three-part key. "5#R#7" gives level 5, reverse and weapon 7, while missing
	/// parts default to 0 and forward after the error is logged.
	/// </summary>
	private static void DecodeLevelName(string s, out UnlockDB.UnlockableID level, out bool forward, out UnlockDB.UnlockableID weaponType)
	{
		string[] split = s.Split(new char[] {'#'});
		if (split.Length != 3)
		{
			Debug.LogError("Not enough levelname components in " + s);
		}
		level = (UnlockDB.UnlockableID)((split.Length > 0)?(int.Parse(split[0])):(0));
		forward = (split.Length > 1)?(ToTrackForwardDir(split[1])):(true);
		weaponType = (UnlockDB.UnlockableID)((split.Length > 2)?(int.Parse(split[2])):(0));
	}

	/// <summary>
	/// Two-part form of the key decode; "3#F" gives level 3, forward.
	/// </summary>
	private static void DecodeLevelName(string s, out UnlockDB.UnlockableID level, out bool forward)
	{
		string[] split = s.Split(new char[] {'#'});
		if (split.Length != 2)
		{
			Debug.LogError("Not enough levelname components in " + s);
		}
		level = (UnlockDB.UnlockableID)((split.Length > 0)?(int.Parse(split[0])):(0));
        forward = (split.Length > 1) ? (ToTrackForwardDir(split[1])):(true);
	}

    /// <summary>
    /// Only "F" gives true; "R" and any other text give false.
    /// </summary>
    private static bool ToTrackForwardDir(string s)
    {
        if (s == "F")
            return true;
        
        if (s == "R")
            return false;

        // Something is wrong if we get here.
        return false;
    }


    #endregion

    #region Analytics
    
    public static Dictionary<string,object> GetAnalyticsDataForStart()
    {
        Dictionary<string, object> analyticsData = new Dictionary<string,object>();
        analyticsData.Add("level", m_frontEndTrackName );
        // Direction is sent as 1 for forward and 0 for reverse.
        analyticsData.Add("direction", (m_frontEndTrackForwardDirection == true) ? 1 : 0 );
        analyticsData.Add("tournamentid", TournamentController.GetTournamentGUIDForAnalytics() );
        analyticsData.Add("difficulty", GetPlayerPrefs_GlobalDifficulty() );
        analyticsData.Add("vehicle", m_vehicleShell );
        analyticsData.Add("livery", m_vehicleLiveryIndex );       
        return analyticsData;
    }

    /// <summary>
    /// Same fields as the start payload, plus the per-race restart and wall-contact counters.
    /// </summary>
    public static Dictionary<string,object> GetAnalyticsDataForEnd()
    {
        Dictionary<string, object> analyticsData = new Dictionary<string,object>();
        analyticsData.Add("level", m_frontEndTrackName );
        analyticsData.Add("direction", (m_frontEndTrackForwardDirection == true) ? 1 : 0 );
        analyticsData.Add("tournamentid", TournamentController.GetTournamentGUIDForAnalytics() );
        analyticsData.Add("difficulty", GetPlayerPrefs_GlobalDifficulty() );       
        analyticsData.Add("vehicle", m_vehicleShell );
        analyticsData.Add("livery", m_vehicleLiveryIndex );  
        analyticsData.Add("restarts", m_numRestarts );
        analyticsData.Add("trackscrapes", m_numWallScrapes );
        analyticsData.Add("trackbangs", m_numWallBangs );
        return analyticsData;
    }

    public static void SendLevelExitAnalytics()
    {
        // The event name depends on whether the race was marked complete before exit.
        if ( m_raceComplete == true )
        {
           UnityEngine.Analytics.Analytics.CustomEvent("ExitLevelComplete", GetAnalyticsDataForEnd());
        }
        else
        {
           UnityEngine.Analytics.Analytics.CustomEvent("ExitLevelAbort", GetAnalyticsDataForEnd());
        }
    }

    public static void SendLevelStartAnalytics()
    {
        UnityEngine.Analytics.Analytics.CustomEvent("StartLevel", GetAnalyticsDataForStart());
    }

    #endregion

    #region Last selected liveries

    /// <summary>
    /// Null until first use; built lazily and held only in memory by this class.
    /// </summary>
    private static Dictionary<UnlockDB.UnlockableID, UnlockDB.UnlockableID> m_lastSelectedLivery = null;

    private static void InitLastSelectedLiveryDB()
    {
        if (m_lastSelectedLivery != null)
            return;

        m_lastSelectedLivery = new Dictionary<UnlockDB.UnlockableID, UnlockDB.UnlockableID>();
        foreach (KeyValuePair<UnlockDB.UnlockableID, UnlockDB.UnlockableID[]> entry in UnlockDB.m_vehicleToLiveryMap)
        {
            // Each vehicle starts on the first livery listed for it in
            // UnlockDB.m_vehicleToLiveryMap.
            m_lastSelectedLivery[entry.Key] = entry.Value[0];
        }
    }

    public static UnlockDB.UnlockableID GetLastSelectedLiveryForVehicle(UnlockDB.UnlockableID s)
    {
        InitLastSelectedLiveryDB();
        if (m_lastSelectedLivery.ContainsKey(s))
            return m_lastSelectedLivery[s];
        
        // Vehicles missing from the map report None.
        return UnlockDB.UnlockableID.None;
    }

    public static void SetLastSelectedLiveryForVehicle(UnlockDB.UnlockableID s, UnlockDB.UnlockableID l)
    {
        InitLastSelectedLiveryDB();
        // Only vehicles already in the map can be updated; other keys are ignored.
        if (m_lastSelectedLivery.ContainsKey(s))
            m_lastSelectedLivery[s] = l;
    }

    #endregion
}
