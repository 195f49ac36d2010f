/*
 * Runs the front-end menu scene. On Start it restores saved options into the widgets, builds
 * static track, shell and competitor tables, loads physics presets and orders the quick-race
 * buttons, then opens the page named by PersistentData.m_pageToEnter. SetMode shows one page at a
 * time, places the preview vehicle and restores the highlighted choice. Selection handlers first
 * check lock and purchase state and write accepted choices into PersistentData, which PlayGame
 * turns into place times before loading the level. m_selectionAudioEnabled is switched off around
 * selections made by code, so those make no click sound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Events;

public class FrontEndController : MonoBehaviour {
	public GameObject				m_pageStart;
	public GameObject				m_pageSinglePlayer;
	public GameObject				m_pageMultiPlayer;
	public GameObject				m_pageVehicle_Shell;
	public GameObject				m_pageVehicle_Livery;
	public GameObject				m_pageTrack_Select;
	public GameObject				m_pageOptions;
	GameObject						m_currentActivePage;
	/// <summary>
	/// Filled in Start and used only by SetMode(string), which finds a page by its GameObject name.
	/// </summary>
	public List<GameObject>			m_pages = new List<GameObject>();

	public class TrackData {
		public UnlockDB.UnlockableID	m_filename;
		public string		m_title;
		public string		m_description;
		public Sprite		m_trackImageThumbnail;
		public Sprite		m_trackMapThumbnail;
	}
	/// <summary>
	/// Static, so it outlives this scene; built once by ReadTrackData and keyed by the level's
	/// unlock id.
	/// </summary>
	public static Dictionary<UnlockDB.UnlockableID,TrackData>		m_trackData;
	public static HashSet<UnlockDB.UnlockableID> m_validVehicleShells;

	public class CompetitorData {
		public string		m_name;
		public string		m_vehicleShell;
		public int			m_vehicleLivery;
	}
	/// <summary>
	/// One entry for each line of the Competitors text resource that does not start with '#'.
	/// </summary>
	public static List<CompetitorData>		m_competitorDefaults;
	public static float				m_aiAgressionOfficial = 0.5f;
	/// <summary>
	/// Copied into PersistentData.m_frontEndAssistLevel when quick race mode is chosen.
	/// </summary>
	public static float				m_assistLevelOfficial = 0.5f;

	public CompletionEvent[]		m_quickRaceEvents;
	public Unlockable[]				m_unlockables;
	public LiveryImageLoader[]		m_unlockables2;
	public GameObject				m_buttonPhysicsSelection;
	public GameObject				m_3DSceneRoot;
	public MenuHighlightDefinition	m_weaponSelectionHighlight;
	public MenuHighlightDefinition	m_vehicleSelectionHighlight;
	public MenuHighlightDefinition	m_liverySelectionHighlight;
	public MenuHighlightDefinition	m_trackSelectionHighlight;
	public GameObject				m_weaponSelectPanel;
	public LevelDesriptionPanel		m_levelDescriptionPanel;
	public GameObject				m_pageLoading;
	public GameObject				m_pageFirstRun;
	BackgroundMusic					m_musicManager;
	public Transform				m_vehicleMarker_VehicleSelect;
	public Transform				m_vehicleMarker_LiverySelect;
	public Transform				m_vehicleMarker_WeaponSelect;
	public Transform				m_vehicleMarker_HandlingSelect;
	GameObject						m_playersVehicle;
	public GameObject[]				m_shipStats;
	/// <summary>
	/// SetVehicleShell points these icons, in array order, at the liveries of the chosen shell.
	/// </summary>
	public LiveryImageLoader[]		m_liveryIcons;

	[Header("Audio")]
	public AudioSource m_audioSource;
	public AudioClip m_buttonSelect;
	public AudioClip m_buttonNext;
	public AudioClip m_buttonBack;
	public AudioClip m_buttonError;
	public Text	m_difficultyValue;
	public Slider	m_difficultySlider;
	/// <summary>
	/// Gates PlayAudio; turned off while code restores or applies a selection so that only user
	/// clicks make a sound.
	/// </summary>
	bool			m_selectionAudioEnabled = true;
	/// <summary>
	/// Indexed 0 to 4 by the five bands in OnDifficultySliderChanged, so at least five labels are
	/// needed.
	/// </summary>
	public string[] m_difficultyLabels = { "Easy", "Easy-ish", "Normal", "Hard-ish", "Hard" };
	public InputField m_playerNameInputField;
	public Text		m_musicVolumeValue;
	public Slider	m_musicVolumeSlider;
	public Text	m_sfxVolumeValue;
	public Slider	m_sfxVolumeSlider;

	[Header("IAP")]
	public IAPDialogController	m_iapDialogController;
	IAP						m_iap;
	public ModalDialogController m_modalDialog;

	void Start () {
		// Q: Is this the first run and do we want to go directly to a specific screen?
		if (PersistentData.m_firstRun) {
			// Cleared at once, so later entries into this scene in the same session skip this
			// block; the run count goes up on every first run whether or not the welcome screen is
			// shown.
			PersistentData.m_firstRun = false;
			int runCount = PersistentData.GetPlayerPrefs_RunCount();
			if (PersistentData.GetPlayerPrefs_ShowWelcomeScreen()) {
				PersistentData.m_pageToEnter = PageHop.Welcome;
			}
			PersistentData.SetPlayerPrefs_RunCount(runCount + 1);
		}


		// Silences the handler calls below and the selections made further down; switched back on
		// at the end of Start.
		m_selectionAudioEnabled = false;
		// The handler snaps the stored value to one of five steps and writes it back to both the
		// prefs and the slider.
		OnDifficultySliderChanged(PersistentData.GetPlayerPrefs_GlobalDifficulty());

		m_musicVolumeSlider.value = PersistentData.GetPlayerPrefs_GMMusicVolume();
		// Called directly so the label and volume match the saved value even if setting the slider
		// raises no event.
		OnMusicSliderChanged(m_musicVolumeSlider.value);

		m_sfxVolumeSlider.value = PersistentData.GetPlayerPrefs_GMSfxVolume();
		OnSfxSliderChanged(m_sfxVolumeSlider.value);

		m_playerNameInputField.text = PersistentData.GetPlayerPrefs_PlayerName();

		// Each of these static loaders returns early once its table exists, so re-entering the
		// scene reuses the tables.
		ReadTrackData();
		InitPhysics();
		InitLevels();

		ReadVehicleShells();
		ReadCompetitors();

		// Must be found before any page change, because PlayGame, reachable through SetMode,
		// switches the music mode.
		m_musicManager = GameObject.FindObjectOfType<BackgroundMusic>();
		m_musicManager.SetMode(BackgroundMusic.Mode.FrontEnd);

		// Must be filled before the first SetMode(string) call, which searches this list.
		m_pages.Add(m_pageStart);
		m_pages.Add(m_pageSinglePlayer);
		m_pages.Add(m_pageMultiPlayer);
		m_pages.Add(m_pageVehicle_Shell);
		m_pages.Add(m_pageVehicle_Livery);
		m_pages.Add(m_pageTrack_Select);
		m_pages.Add(m_pageOptions);
		m_pages.Add(m_pageLoading);
		m_pages.Add(m_pageFirstRun);

		m_iapDialogController.gameObject.SetActive(false);
		m_iap = GameObject.FindObjectOfType<IAP>();

		// Created before navigation, since Next, Back, SetUIMode and LoadTournament all go through
		// FrontEndHistory.m_instance.
		FrontEndHistory.CreateFrontEndHistory();

		switch(PersistentData.m_pageToEnter) {
			// Plain entry: opens the single-player page with the vehicle hidden, and resets the UI
			// mode, the lap count to 3 and the game mode to RACE.
			case PageHop.None:
				PersistentData.m_uiMode = string.Empty;
				SetVehicleShell(PersistentData.m_lastSelectedVehicle);
				VehicleSetLocation(m_vehicleMarker_VehicleSelect);
				VehicleEnable(false);
				SetMode(m_pageSinglePlayer);
				PersistentData.m_frontEndNumLaps = 3;
				PersistentData.m_frontEndGameMode = CompletionEvent.GameMode.RACE;
				break;
			case PageHop.VehicleSelect:
				SetVehicleShell(PersistentData.m_lastSelectedVehicle);
				SetMode(m_pageVehicle_Shell);
				break;
			case PageHop.Welcome:
				// The welcome path always previews HoverCar_A_, whatever vehicle was chosen last.
				SetVehicleShell(UnlockDB.UnlockableID.HoverCar_A_);
				SetMode(m_pageFirstRun);
				break;
		}

		// Comes after the shell is set, so the livery texture lands on the freshly loaded preview
		// model.
		SetVehicleLivery(PersistentData.GetLastSelectedLiveryForVehicle(PersistentData.m_lastSelectedVehicle));
		SetVehicleWeapons(PersistentData.m_lastSelectedWeapon);
		
		UpdateUnlocks ();


		m_selectionAudioEnabled = true;
	}

	/// <summary>
	/// Treats every item whose id, masked with PrefixedTypeMask, equals Level_Tutorial_A_ as a
	/// track, and loads its thumbnail and overview sprites.
	/// </summary>
	static void ReadTrackData() {
		if (m_trackData != null) {
			return;
		}

		m_trackData = new Dictionary<UnlockDB.UnlockableID,TrackData>();

		foreach (var unlockItem in UnlockDB.m_unlockableItems) {
			if ((unlockItem.id & UnlockDB.UnlockableID.PrefixedTypeMask) == UnlockDB.UnlockableID.Level_Tutorial_A_) {
				TrackData data = new TrackData();
				data.m_filename = unlockItem.id;
				data.m_title = unlockItem.displayName;
				data.m_trackImageThumbnail = LoadSpriteResource(unlockItem.GetThumbnailPath());
				data.m_trackMapThumbnail = LoadSpriteResource(unlockItem.GetOverviewPath());
				data.m_description = unlockItem.displayDescription;
				// Assigning through the indexer means a duplicate id replaces the earlier entry
				// instead of throwing.
				m_trackData[data.m_filename] = data;
			}
		}
	}

	public static void ReadVehicleShells() {
		if (m_validVehicleShells != null) {
			return;
		}
		m_validVehicleShells = new HashSet<UnlockDB.UnlockableID>();
		foreach (var unlockItem in UnlockDB.m_unlockableItems) {
			// Same prefix test as ReadTrackData, using HoverCar_A_ as the shell type value.
			if ((unlockItem.id & UnlockDB.UnlockableID.PrefixedTypeMask) == UnlockDB.UnlockableID.HoverCar_A_) {
				m_validVehicleShells.Add(unlockItem.id);
			}
		}
	}

	public static void ReadCompetitors() {
		if (m_competitorDefaults != null) {
			return;
		}
		m_competitorDefaults = new List<CompetitorData>();
		// Each kept line is parsed as CSV: name, shell and an integer livery. A line with fewer
		// than three fields, or a livery that is not an integer, throws.
		TextAsset d = Resources.Load<TextAsset>("Competitors");
		StreamReader f = new StreamReader(new MemoryStream(d.bytes));
		string s;
		while ((s = f.ReadLine()) != null) {
			if (!s.StartsWith("#")) {
				CompetitorData cd = new CompetitorData();
				
				string[] sa = FileHelpers.ParseCSVRow(s);
				cd.m_name = sa[0].Trim();
				cd.m_vehicleShell = sa[1].Trim();
				cd.m_vehicleLivery = int.Parse(sa[2].Trim());
				m_competitorDefaults.Add(cd);
			}
		}
		f.Close();
	}


	/// <summary>
	/// Builds the track table on demand; an unknown id yields a readable message rather than null.
	/// </summary>
	public static string LevelNameToTitle(UnlockDB.UnlockableID levelName) {
		if (m_trackData == null) {
			ReadTrackData();
		}
		TrackData fd = null;
		if (m_trackData.TryGetValue(levelName,out fd)) {
			return fd.m_title;
		}

		return "Level " + levelName.ToString() + " not found in Levels.txt";
	}

	void UpdateUnlocks () {
		foreach (var u in m_unlockables) {
			u.UpdateAppearance();
		}
		foreach (var u in m_unlockables2) {
			u.UpdateAppearance();
		}
	}

	/// <summary>
	/// Needs ReadVehicleShells to have run, or m_validVehicleShells is null.
	/// </summary>
	bool IsValidShell(UnlockDB.UnlockableID name) {
		if (name == UnlockDB.UnlockableID.INVALID_MAX_ID) {
			return false;
		}
		return m_validVehicleShells.Contains(name);
	}

	/// <summary>
	/// Destroys the previous preview first, so at most one exists; the field becomes null if the
	/// resource is missing.
	/// </summary>
	void VehicleLoad(string path) {
		if (m_playersVehicle != null) {
			Destroy(m_playersVehicle);
		}

		m_playersVehicle = LoadGameObjectResource(path);
	}

	/// <summary>
	/// Parents the preview to the marker and resets its local transform, so it sits exactly on the
	/// marker; does nothing when no preview exists.
	/// </summary>
	void VehicleSetLocation(Transform t) {
		if (m_playersVehicle == null) {
			return;
		}
		m_playersVehicle.transform.parent = t;
		m_playersVehicle.transform.localPosition = Vector3.zero;
		m_playersVehicle.transform.localScale = Vector3.one;
		m_playersVehicle.transform.localRotation = Quaternion.identity;
	}

	void VehicleEnable(bool en) {
		if (m_playersVehicle != null) {
			m_playersVehicle.SetActive(en);
		}
	}


	/// <summary>
	/// For UI events that pass a page name; each page in m_pages with that name is opened, and an
	/// unknown name does nothing.
	/// </summary>
	public void SetMode(string pageName) {

		foreach (var p in m_pages) {
			if (p.name == pageName) {
				SetMode(p);
			}
		}
	}

	public void QuitApplication() {
		// Invoke finds QuitApp by its name string, so renaming that method silently breaks
		// quitting.
		Invoke("QuitApp",0.5f);
	}

	void QuitApp() {
		Application.Quit();
	}

	/// <summary>
	/// Hides every page and the 3D scene root, then shows only the requested page. Opening track
	/// select during a tournament starts the game instead of showing the page.
	/// </summary>
	public void SetMode(GameObject page) {
		m_currentActivePage = page;
		m_pageStart.SetActive(false);
		m_pageSinglePlayer.SetActive(false);
		m_pageMultiPlayer.SetActive(false);
		m_pageVehicle_Shell.SetActive(false);
		m_pageVehicle_Livery.SetActive(false);
		m_pageTrack_Select.SetActive(false);
		m_pageOptions.SetActive(false);
		m_pageLoading.SetActive(false);
		m_pageFirstRun.SetActive(false);
		m_3DSceneRoot.SetActive(false);


		// Works out to: show the page unless it is track select and a tournament is running.
		if (page != m_pageTrack_Select || (page == m_pageTrack_Select && !TournamentController.m_isInTournament)) {
			page.SetActive(true);

			if (page == m_pageVehicle_Shell) {
				VehicleSetLocation(m_vehicleMarker_VehicleSelect);
				VehicleEnable(true);
				m_3DSceneRoot.SetActive(true);
				m_vehicleSelectionHighlight.InitialiseMenuHighlightDefinition();

				EnableLastSelectedVehicle(); 

				// Weapon choice is offered only when the tournament forces no weapon and the front
				// end allows it; otherwise the panel is hidden.
				if (PersistentData.m_tournamentForcedWeapon == WeaponManager.WeaponType.None && PersistentData.m_frontEndAllowWeaponSelect == true) {
					m_weaponSelectionHighlight.InitialiseMenuHighlightDefinition();
					EnableLastSelectedWeapon();
				} else {
					m_weaponSelectPanel.SetActive(false);
				}
			} else if (page == m_pageVehicle_Livery) {
				VehicleSetLocation(m_vehicleMarker_LiverySelect);
				VehicleEnable(true);
				m_3DSceneRoot.SetActive(true);
				m_liverySelectionHighlight.InitialiseMenuHighlightDefinition();

				EnableLastSelectedLivery(); 
			} else if (page == m_pageTrack_Select) {
				VehicleEnable(false);
				EnabledLastSelectedTrack();

			} else {
				VehicleEnable(false);
			}

			// With everything unlocked, every Unlockable in the scene is redrawn, not just the
			// ones listed in this component.
			if (UnlockDB.m_unlockAll) {
				// draw them all
				Unlockable[] un = GameObject.FindObjectsOfType<Unlockable>();
				foreach (var u in un) {
					u.UpdateAppearance();
				}
			}

			m_musicManager = GameObject.FindObjectOfType<BackgroundMusic>();

		} else {
			PlayGame();
		}
	}

	void EnableLastSelectedVehicle() {
		EnableLastSelectedViaUnlockables(m_vehicleSelectionHighlight,PersistentData.m_lastSelectedVehicle);
	}
	
	void EnableLastSelectedWeapon() {
		UnlockDB.UnlockableID id = PersistentData.m_lastSelectedWeapon;

		// Valid weapon selected?
		if (id == UnlockDB.UnlockableID.INVALID_MAX_ID || UnlockDB.GetUnlockTypeById(id) != UnlockDB.m_unlockableType_Weapon) {
			id = UnlockDB.UnlockableID.Weapon_MachineGun;
		}

		EnableLastSelectedViaUnlockables(m_weaponSelectionHighlight,id);
		PersistentData.m_lastSelectedWeapon = id;
	}


	/// <summary>
	/// Looks among the LiveryImageLoader siblings of the highlight for the vehicle's saved livery,
	/// then highlights and applies it with sound off. With no saved livery it takes the first icon
	/// and the shell's first mapped livery, so at least one icon must exist.
	/// </summary>
	void EnableLastSelectedLivery() {
		m_selectionAudioEnabled = false;
		LiveryImageLoader[] liveries = m_liverySelectionHighlight.transform.parent.GetComponentsInChildren<LiveryImageLoader>();

		UnlockDB.UnlockableID vehicleLastLiveryId = PersistentData.GetLastSelectedLiveryForVehicle(PersistentData.m_lastSelectedVehicle);

		if (vehicleLastLiveryId != UnlockDB.UnlockableID.INVALID_MAX_ID) {

			foreach (var u in liveries) {
				if (u.m_liveryId == vehicleLastLiveryId) {
					m_liverySelectionHighlight.AssignTo(u.gameObject,true);
					SetVehicleLivery(vehicleLastLiveryId);

					m_selectionAudioEnabled = true;
					return;
				}
			}

		} else  {
			// Default - Assign first in the list
			m_liverySelectionHighlight.AssignTo(liveries[0].gameObject,true);
			SetVehicleLivery(UnlockDB.m_vehicleToLiveryMap[PersistentData.m_vehicleShell][0]);
		}

		m_selectionAudioEnabled = true;
	}

	void EnabledLastSelectedTrack() {
		EnableLastSelectedViaUnlockables(m_trackSelectionHighlight,PersistentData.m_lastSelectedTrack);
	}

	/// <summary>
	/// Highlights the Unlockable under the highlight's parent whose id matches. With no match, or
	/// an invalid id, it falls back to the first one and fires that button's onClick silently, so
	/// the button's own handler applies the selection. The first child must have a Button.
	/// </summary>
	void EnableLastSelectedViaUnlockables(MenuHighlightDefinition highlight,UnlockDB.UnlockableID match) {
		Unlockable[] unlockables = highlight.transform.parent.GetComponentsInChildren<Unlockable>();

		if (match != UnlockDB.UnlockableID.INVALID_MAX_ID) {
			foreach (var u in unlockables) {
				if (u.m_unlockId == match) {
					highlight.AssignTo(u.gameObject,true);
					return;
				}
			}
			// Logged only for a valid id that has no button; an invalid id falls straight to the
			// default.
			Debug.LogError("Unlockable " + match + " was not found in the unlockable database either as a whole name or substring.");
		}
		// Default - Assign first in the list
		highlight.AssignTo(unlockables[0].gameObject,true);
		
		// Ugly. Fire off unity event
		m_selectionAudioEnabled = false;
		unlockables[0].gameObject.GetComponent<Button>().onClick.Invoke();
		m_selectionAudioEnabled = true;

	}

	void PlayAudio(AudioClip c) {
		if (m_selectionAudioEnabled) {
			m_audioSource.PlayOneShot(c);
		}
	}

	public void Next(string tag) {
		FrontEndHistory.m_instance.FEHNext(tag);
	}

	/// <summary>
	/// The mode is lower-cased before the compare, so "QuickRace" also works. Any other string is
	/// only stored and does not navigate.
	/// </summary>
	public void SetUIMode(string gm) {
		PersistentData.m_uiMode = gm.ToLower();
		if (PersistentData.m_uiMode == "tournament") {
			// Invoke finds LoadTournament by its name string after 0.5 seconds.
			Invoke("LoadTournament",0.5f);
		} else if (PersistentData.m_uiMode == "quickrace") {
			// Clears tournament state and sets quick-race defaults (combat race, free weapon
			// choice, saved difficulty, fixed assist level) before moving to "Q".
			TournamentController.ClearTournament();
			PersistentData.m_tournamentForcedWeapon = WeaponManager.WeaponType.None;
			PersistentData.m_frontEndGameMode = CompletionEvent.GameMode.COMBAT_RACE;
			PersistentData.m_frontEndAllowWeaponSelect = true;
			PersistentData.m_frontEndAIAggression = PersistentData.GetPlayerPrefs_GlobalDifficulty();
			PersistentData.m_frontEndAssistLevel = m_assistLevelOfficial;
			FrontEndHistory.m_instance.FEHNext ("Q");
		} else if (PersistentData.m_uiMode == "options") {
			FrontEndHistory.m_instance.FEHNext("O");
		}
	}

	void LoadTournament() {
		TournamentController.ClearTournament();
		FrontEndHistory.m_instance.FEHNext("T");
	}
	
	// Utility func.
	string SecondsToString(float sec) {
		// Truncates to whole minutes and seconds, for example 125.7 gives "02:05"; 100 minutes or
		// more print with three digits.
		return ((int)(sec / 60)).ToString("00") + ":" + ((int)(sec % 60)).ToString("00");
	}

	public void PlayGame() {
		// Resets the per-race counters, then picks the difficulty entry for the current shell; the
		// loop does not break, so the last matching entry wins.
		PersistentData.SendLevelStartAnalytics();

		PersistentData.m_raceComplete = false;
		PersistentData.m_numRestarts = 0;
		PersistentData.m_numWallScrapes = 0;
		PersistentData.m_numWallBangs = 0;

		int shellIndex = -1;
		for (int ii = 0; ii < PersistentData.m_selectedEventTimeDifficulty.Length; ++ii) {
			if (PersistentData.m_vehicleShell == PersistentData.m_selectedEventTimeDifficulty[ii].m_shellId) {
				shellIndex = ii;
			}
		}

		// With no match it logs the defined shells and the valid shells, then falls back to entry
		// 0.
		if (shellIndex == -1) {
			string shells = "Difficulty times for vehicle shell " + PersistentData.m_vehicleShell + " could not be found for this event\n";
			if (PersistentData.m_selectedEventTimeDifficulty.Length == 0) {
				shells += "But there are no difficulty times defined in the CompletionEvent\n";
			} else {
				shells += "Shells defined are\n";
				for (int ii = 0; ii < PersistentData.m_selectedEventTimeDifficulty.Length; ++ii) {
					shells += "    " + PersistentData.m_selectedEventTimeDifficulty[ii].m_shellId + "\n";
				}
			}
			shells += "Valid Values are\n";
			foreach (var v in m_validVehicleShells) {
				shells += "    " + v + "\n";
			}
			Debug.LogError(shells);
			shellIndex = 0;
		}
		// With no difficulty entries nothing loads: analytics and counter resets have happened,
		// but the page and music stay as they are.
		if (PersistentData.m_selectedEventTimeDifficulty.Length > 0) {
			// Index 0 to 2 hold the target times for 1st to 3rd place, worked out at the saved
			// global difficulty.
			PersistentData.m_timeDifficulty = new float[3];
			PersistentData.m_timeDifficulty[0] = PersistentData.m_selectedEventTimeDifficulty[shellIndex].Get1stPlaceTime(PersistentData.GetPlayerPrefs_GlobalDifficulty());
			PersistentData.m_timeDifficulty[1] = PersistentData.m_selectedEventTimeDifficulty[shellIndex].Get2ndPlaceTime(PersistentData.GetPlayerPrefs_GlobalDifficulty());
			PersistentData.m_timeDifficulty[2] = PersistentData.m_selectedEventTimeDifficulty[shellIndex].Get3rdPlaceTime(PersistentData.GetPlayerPrefs_GlobalDifficulty());
			string deb =		"Difficulty slider set to " + PersistentData.GetPlayerPrefs_GlobalDifficulty() + " calculated time settings are...\n";
			deb +=				"1st place = " + PersistentData.m_timeDifficulty[0] + " (" + SecondsToString(PersistentData.m_timeDifficulty[0]) + ")\n";
			deb +=				"2nd place = " + PersistentData.m_timeDifficulty[1] + " (" + SecondsToString(PersistentData.m_timeDifficulty[1]) + ")\n";
			deb +=				"3rd place = " + PersistentData.m_timeDifficulty[2] + " (" + SecondsToString(PersistentData.m_timeDifficulty[2]) + ")\n";
			Debug.Log(deb);
			m_musicManager.SetMode(BackgroundMusic.Mode.InGame);
			SetMode(m_pageLoading);
			// Invoke finds LoadSelectedLevel by its name string, 0.5 seconds after the loading
			// page is shown.
			Invoke("LoadSelectedLevel",0.5f);
		}
	}

	void LoadSelectedLevel() {
		FrontEndHistory.LoadLevel_InGame(UnlockDB.GetItem(PersistentData.m_frontEndTrackName).pathToActualResource);
	}

	/// <summary>
	/// Hands the IAP component and this controller's audio source and clips to the dialog; without
	/// an IAP component only an error is logged.
	/// </summary>
	void NeedsToBeBought(IAPDialogController.DisplayText d) {
		if (m_iap != null) {
			IAPDialogController.Params p = new IAPDialogController.Params();
			p.m_mode = d;
			p.m_iap = m_iap;
			p.m_audioSource = m_audioSource;
			p.m_buttonSelect = m_buttonSelect;
			p.m_buttonNext = m_buttonNext;
			p.m_buttonBack = m_buttonBack;
			p.m_buttonError = m_buttonError;
			m_iapDialogController.Enable(p);
		} else {
			Debug.LogError("IAP component not found");
		}
	}

	/// <summary>
	/// Builds a two-bit code: 1 means locked, 2 means not purchased. For example, locked and
	/// unpurchased gives 3, which plays the error sound and opens the dialog in
	/// LockedAndUnPurchased mode; locked alone only plays the sound.
	/// </summary>
	bool CheckUnlockableIsSelectable(UnlockDB.UnlockableID s) {
		int unlockableIsInvalid =   (UnlockDB.IsLocked(s) ? 1 : 0) 
			| (UnlockDB.IsNotPurchased(s) ? 2 : 0);
		switch (unlockableIsInvalid) {
		case 0:
			return true;
		case 1:
			PlayAudio(m_buttonError);
			return false;
		case 2:
			PlayAudio(m_buttonError);
			NeedsToBeBought(IAPDialogController.DisplayText.UnPurchased);
			return false;
		case 3:
			PlayAudio(m_buttonError);
			NeedsToBeBought(IAPDialogController.DisplayText.LockedAndUnPurchased);
			return false;
		default:
			return true;
		}
	}

	/// <summary>
	/// Copies the matching quick-race event's laps, direction, times, modes and competitors into
	/// PersistentData. Needs both a CompletionEvent and a track data entry for the id; returns true
	/// only when the selection is applied.
	/// </summary>
	public bool SetTrack(UnlockDB.UnlockableID s) {
		if (!CheckUnlockableIsSelectable(s)) {
			return false;
		}

		CompletionEvent evt = GetQuickRaceCompletionEvent(s);

		Log("SetTrack " + s);
		PersistentData.m_frontEndTrackName = s;
		PersistentData.m_lastSelectedTrack = s;
		PersistentData.FrontEndTrackForwardDirection = evt.m_trackForwardDirection;
		PersistentData.m_frontEndNumLaps = evt.m_numLaps;
		PersistentData.m_selectedEventTimeDifficulty = evt.m_timeDifficulty;
		PersistentData.m_frontEndSubGameMode = evt.m_gameSubName;
		PersistentData.m_frontEndGameMode = evt.m_gameMode;
		PersistentData.m_competitors = evt.m_competitors;

		m_levelDescriptionPanel.SetPanelForLevel(m_trackData[s]);
		

		PlayAudio(m_buttonSelect);
		return true;
	}

	/// <summary>
	/// Returns the first event with this track id, or null when none matches.
	/// </summary>
	CompletionEvent GetQuickRaceCompletionEvent(UnlockDB.UnlockableID trackName) {
		foreach (var c in m_quickRaceEvents) {
			if (c.m_trackName == trackName) {
				return c;
			}
		}
		return null;
	}

	/// <summary>
	/// Starts the race only when SetTrack accepted the track.
	/// </summary>
	public void SetTrackAndLoad(UnlockDB.UnlockableID s) {
		if (SetTrack(s)) {
			PlayGame();
		}
	}

	public void SetVehicleShell_HoverCar_A_() {}
	public void SetVehicleShell_HoverCar_B_() {}
	public void SetVehicleShell_HoverCar_Speed_() {}

	/// <summary>
	/// Ids that are invalid or not shells become HoverCar_A_; a locked or unbought shell leaves
	/// every setting unchanged. The prefab path is built from the id, for example HoverCar_A_ gives
	/// "VEHICLES/HoverCar_A_PREFAB".
	/// </summary>
	public void SetVehicleShell(UnlockDB.UnlockableID s) {
		if (s == UnlockDB.UnlockableID.INVALID_MAX_ID || UnlockDB.GetUnlockTypeById(s) != UnlockDB.m_unlockableType_VehicleShell) {
			s = UnlockDB.UnlockableID.HoverCar_A_;
		}

		if (!CheckUnlockableIsSelectable(s)) {
			return;
		}

		PlayAudio(m_buttonSelect);
		Log("SetVehicleShell " + s);
		PersistentData.m_vehicleShell = s;
		PersistentData.m_lastSelectedVehicle = s;
		VehicleLoad("VEHICLES/" + s + "PREFAB");
		VehicleSetLocation(m_vehicleMarker_VehicleSelect);

		// Ugly. Constructs lookup map
		PersistentData.m_vehiclePhysics = null;
		if (!WipeoutPhysics.IsInitialised()) {
			WipeoutPhysics.LoadPresets();
		}
		// Takes the first preset whose preferred shell matches; dictionary order decides between
		// several matches.
		foreach (var preset in WipeoutPhysics.m_presetNameToData) {
			if (preset.Value.m_preferedVehicleShell == s) {
				PersistentData.m_vehiclePhysics = preset.Key;
				break;
			}
		}
		if (PersistentData.m_vehiclePhysics == null) {
			Debug.LogError("Unable to find physics data by vehicle shell name " + s);
		} else {
			Log("SetVehiclePhysics " + PersistentData.m_vehiclePhysics);

		}
		
		// Icon i gets the shell's i-th livery, so the shell's livery list needs at least as many
		// entries as there are icons.
		int index = 0;
		foreach (var u in m_liveryIcons) {
			u.m_liveryId = UnlockDB.m_vehicleToLiveryMap[PersistentData.m_vehicleShell][index];
			u.LoadImage();
			u.UpdateAppearance();
			index++;
		}


		// Hack, don't play audio, which causes a new livery to 
		// apply to the default unlockable, and all references to it.
		bool audioWasEnabled = m_selectionAudioEnabled;
		m_selectionAudioEnabled = false;
		SetVehicleLivery(PersistentData.GetLastSelectedLiveryForVehicle(s));
		m_selectionAudioEnabled = audioWasEnabled;
	}

	/// <summary>
	/// Shows only the stats panel at the index; an index out of range throws after all panels are
	/// hidden.
	/// </summary>
	public void SetVehicleStatsPage(int index) {
		foreach (var c in m_shipStats) {
			c.SetActive(false);
		}
		m_shipStats[index].SetActive(true);
	}

	/// <summary>
	/// Maps the four weapon ids to WeaponType. Any other id that passes the check becomes
	/// MachineGun, and the saved id is corrected to match.
	/// </summary>
	public void SetVehicleWeapons(UnlockDB.UnlockableID s) {
		// If weapons are invalid, set a default weapon
		if (s == UnlockDB.UnlockableID.INVALID_MAX_ID) {
			s = UnlockDB.UnlockableID.Weapon_MachineGun;
		}
		if (!CheckUnlockableIsSelectable(s)) {
			return;
		}
		PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.None;
		switch (s) {
		case UnlockDB.UnlockableID.Weapon_MachineGun:
			PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.MachineGun; break;
		case UnlockDB.UnlockableID.Weapon_Missile: 
			PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.Missile; break;
		case UnlockDB.UnlockableID.Weapon_Mine:
			PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.Mine; 
			break;
		case UnlockDB.UnlockableID.Weapon_HeavyMachineGun:
			PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.HeavyMachineGun; 
			break;
		default:
			PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.MachineGun; 
			s = UnlockDB.UnlockableID.Weapon_MachineGun;
			break;
		}

		Log("SetVehicleWeapons " + PersistentData.m_vehicleWeapons);
		PersistentData.m_lastSelectedWeapon = s;
		PlayAudio(m_buttonSelect);

	}
	

	/// <summary>
	/// Stores the id, applies a texture copy to the preview and saves it as the last livery of
	/// m_lastSelectedVehicle, so the shell must be set before this is called.
	/// </summary>
	public void SetVehicleLivery(UnlockDB.UnlockableID s) {


		if (!CheckUnlockableIsSelectable(s)) {
			return;
		}
		PersistentData.m_vehicleLiveryIndex = s;
		
		Log("SetVehicleLivery " + s);
		PersistentData.m_vehicleLivery = LoadTextureResource(UnlockDB.GetItem(s).pathToActualResource);
		ApplyLivery(m_playersVehicle);
		PersistentData.SetLastSelectedLiveryForVehicle(PersistentData.m_lastSelectedVehicle,s);
		PlayAudio(m_buttonSelect);

	}
	public void Back() {
		FrontEndHistory.m_instance.FEHPrev();
	}



	/// <summary>
	/// Polls the IAP component each frame; when it flags a change, the unlock visuals are refreshed
	/// once and the flag is cleared.
	/// </summary>
	void Update() {


		// We can check to see if the screen has been refreshed after double check IAP returns.
		if (m_iap != null && m_iap.MustUpdateUI()) {
			UpdateUnlocks();
			m_iap.ClearUpdateUI();
		}
	}


	/// <summary>
	/// Reorders the quick-race buttons so unlocked tracks come first, keeping the array order
	/// within each group. Each button is detached and then re-parented, which appends it as the
	/// last child. The parent is read from element 0 first, so the array must not be empty.
	/// </summary>
	void InitLevels() {
		Transform buttonParent = m_quickRaceEvents[0].transform.parent;
		List <CompletionEvent> OpenEvts = new List<CompletionEvent>();
		List <CompletionEvent> ClosedEvts = new List<CompletionEvent>();
		for (int ii = 0; ii < m_quickRaceEvents.Length; ++ii) {
			if (UnlockDB.IsUnlocked(m_quickRaceEvents[ii].m_trackName)) {
				// Put open events on top so they're easier to find.
				OpenEvts.Add(m_quickRaceEvents[ii]);
			} else {
				ClosedEvts.Add(m_quickRaceEvents[ii]);
			}
			// worldPositionStays is true, so detaching does not move the button on screen before
			// layout.
			m_quickRaceEvents[ii].transform.SetParent(null,true);
		}
		foreach (var e in OpenEvts) {
			InitLevelButton(e,buttonParent);
		}
		foreach (var e in ClosedEvts) {
			InitLevelButton(e,buttonParent);
		}
	}

	void InitLevelButton(CompletionEvent evt,Transform parent) {
		evt.transform.SetParent(parent,true);

		// Set button text
		evt.gameObject.GetComponentInChildren<Text>().text = UnlockDB.GetItem(evt.m_trackName).displayName;
		
		// Construct button event callback.
		UnlockDB.UnlockableID tempItem = evt.m_trackName;
		Button b = evt.gameObject.GetComponent<Button>();
		b.onClick.AddListener(() => { 
			SetTrack (tempItem);
		});
		
		// Assign unlockable component
		Unlockable un = evt.gameObject.GetComponent<Unlockable>();
		un.m_unlockId = evt.m_trackName;
		un.UpdateAppearance();
		
		// Set image
		evt.gameObject.GetComponent<Image>().sprite = evt.m_trackThumbnail;


	}

	void InitPhysics() {
		WipeoutPhysics.LoadPresets();
	}

	// Utility func.
	void Log(string s) {
	}


	/// <summary>
	/// These three loaders return an instantiated copy of the resource, or log an error and return
	/// null when it is missing.
	/// </summary>
	public static GameObject LoadGameObjectResource(string name) {
		UnityEngine.Object o = Resources.Load(name,typeof(GameObject));
		if (o == null) {
			Debug.LogError("Unable to find resource " + name);
			return null;
		}
		return UnityEngine.Object.Instantiate(o) as GameObject;
	}

	public static Texture LoadTextureResource(string name) {
		UnityEngine.Object o = Resources.Load(name,typeof(Texture));
		if (o == null) {
			Debug.LogError("Unable to find resource " + name);
			return null;
		}
		return UnityEngine.Object.Instantiate(o) as Texture;
	}


	public static Sprite LoadSpriteResource(string name) {
		UnityEngine.Object o = Resources.Load(name,typeof(Sprite));
		if (o == null) {
			Debug.LogError("Unable to find resource " + name);
			return null;
		}
		return UnityEngine.Object.Instantiate(o) as Sprite;
	}

	/// <summary>
	/// Sets _MainTex on every MeshRenderer under the ship; reading .material gives each renderer
	/// its own material instance, so shared materials stay untouched.
	/// </summary>
	public static void ApplyLivery(GameObject ship) {
		if (PersistentData.m_vehicleLivery != null) {
			MeshRenderer[] renderers = ship.GetComponentsInChildren<MeshRenderer>();
			foreach (var r in renderers) {
				r.material.SetTexture("_MainTex",PersistentData.m_vehicleLivery);
			}
		}
	}
	public void UnlockAll() {
	}

	public void BuyAll() {
	}

	public void UnBuyAll() {
	}

	public void ClearProgress() {
	}

	/// <summary>
	/// Snaps to five steps, for example 0.55 shows "Normal" and stores 0.5, and 0.2 shows
	/// "Easy-ish" and stores 0.25. Every snapped value lies in its own band, so feeding it back in
	/// gives the same result.
	/// </summary>
	public void OnDifficultySliderChanged(float val) {
		// Calc which lablel in the list
		if (val < 0.2f) {
			m_difficultyValue.text = m_difficultyLabels[0];
			val = 0.0f;
		} else if (val < 0.4f) {
			m_difficultyValue.text = m_difficultyLabels[1];
			val = 0.25f;
		} else if (val < 0.6f) {
			m_difficultyValue.text = m_difficultyLabels[2];
			val = 0.5f;
		} else if (val < 0.8f) {
			m_difficultyValue.text = m_difficultyLabels[3];
			val = 0.75f;
		} else {
			m_difficultyValue.text = m_difficultyLabels[4];
			val = 1.0f;
		}

		PersistentData.SetPlayerPrefs_GlobalDifficulty(val);

		// Snap the slider thing to it
		m_difficultySlider.value = val;
	}

	public void OnMusicSliderChanged(float val) {
		PersistentData.SetPlayerPrefs_GMMusicVolume(val);
		BackgroundMusic.m_instance.SetMusicVolume();
		// The percentage is truncated, for example 0.456 shows "45%"; SFX below does the same.
		m_musicVolumeValue.text = ((int)(val*100)).ToString() + "%";
	}
	
	public void OnSfxSliderChanged(float val) {
		PersistentData.SetPlayerPrefs_GMSfxVolume(val);
		BackgroundMusic.m_instance.SetSfxVolume();
		m_sfxVolumeValue.text = ((int)(val*100)).ToString() + "%";
	}

	public void OnPlayerNameChanged(string s) {
		PersistentData.SetPlayerPrefs_PlayerName(s);
	}

	public void OnOptionsBackButton() {
		// Never show the welcome screen ever again if they go back from the options menu.
		PersistentData.SetPlayerPrefs_ShowWelcomeScreen(false);
	}

	/// <summary>
	/// Each line is placed one item height below the previous one, with empty items as spacers; the
	/// content rect is then resized to fit and the dialog is centred.
	/// </summary>
	public void OnShowCredits() {
		m_modalDialog.Enable("Credits","Ok",null,m_buttonBack,m_audioSource);

		Vector2 elementSize = m_modalDialog.GetDimensionsOfTextItemInPixels();

		float height = 0.0f;
		m_modalDialog.AddTextItem("Sam Rivers",0,height);
		height -= elementSize.y;
		m_modalDialog.AddTextItem("Art, Design, Sound and Music.",0,height);
		height -= elementSize.y;
		m_modalDialog.AddTextItem(string.Empty,0,height);
		height -= elementSize.y;

		m_modalDialog.AddTextItem("Jordan Hale",0,height);
		height -= elementSize.y;
		m_modalDialog.AddTextItem("Code, Design, Sound and Music.",0,height);
		height -= elementSize.y;
		m_modalDialog.AddTextItem(string.Empty,0,height);
		height -= elementSize.y;

		m_modalDialog.AddTextItem("A big thank you to all our supporters and helpers.",0,height);
		height -= elementSize.y;

		m_modalDialog.UpdateContentRect();
		m_modalDialog.CentreOn(0.5f,0.5f);
	}

	/// <summary>
	/// Stored in PersistentData.m_pageToEnter and read by Start to pick the first page shown.
	/// </summary>
	public enum PageHop {
		None,
		VehicleSelect,
		Welcome,
	}
}
