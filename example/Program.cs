// The host's entry point: registers the scenes and prefabs the Unity editor would hold, loads "FrontEnd" and plays
// a quick race as a player would (button taps through onClick, a touch held on the thrust panel), printing what the
// game shows: the pages, the HUD and panel texts (the game's own Debug.Log lines are printed by the engine).
// With the argument "tournament" it plays the tournament's first event from the map instead and comes back to the map;
// with "tutorial" it plays the quick race on the Tutorial level.
// Exit code 0 when the race results were shown and the front end (or map) came back, 1 otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Everything the host remembers lives in static fields: the frame count and game clock, and
	/// the last texts Watch printed. The game only moves forward through Step, which advances the
	/// engine by Dt and then runs Watch.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// StartToSinglePlayer calls this before its first LoadScene, so the builders are in place
		/// when the scene is asked for. It also zeroes the frame count and clock, so the MaxFrames
		/// budget and the printed times start from zero. Every name in LevelScene.SceneNames shares
		/// the one LevelScene.Build builder.
		/// </summary>
		public static void RegisterAll()
		{
			s_frames = 0;
			s_time = 0f;
			EngineHost.RegisterScene("FrontEnd", FrontEndScene.Build);
			EngineHost.RegisterScene("Tournament", TournamentScene.Build);
			foreach (string name in LevelScene.SceneNames)
				EngineHost.RegisterScene(name, LevelScene.Build);
			Prefabs.RegisterAll();
		}

		/// <summary>
		/// The clock is fixed at 30 frames per game second, whatever the wall clock does, so every
		/// WaitUntil limit and every printed time is in game seconds.
		/// </summary>
		const float Dt = 1f / 30f;
		/// <summary>
		/// 30 * 60 * 12 = 21600 frames; Step throws HostTimeout on the frame after that.
		/// </summary>
		const int MaxFrames = 30 * 60 * 12;	// twelve minutes of game time at most

		/// <summary>
		/// Step counts each frame it advances in s_frames, and adds each Dt to s_time; Say stamps
		/// lines with s_time, and WaitUntil sets its deadlines from it.
		/// </summary>
		static int s_frames;
		static float s_time;

		/// <summary>
		/// Main tells a wait that ran out apart from other failures: it prints only this message,
		/// while any other exception is printed whole, with its type and stack trace.
		/// </summary>
		class HostTimeout : Exception
		{
			public HostTimeout(string what) : base("gave up waiting for " + what) { }
		}

		/// <summary>
		/// A failure arrives here as an exception, which is printed and turned into exit code 1.
		/// </summary>
		public static int Main(string[] args)
		{
			try
			{
				// No argument, or any argument other than "tournament" or "tutorial", falls
				// through to the quick race on DownTown.
				string mode = args.Length > 0 ? args[0] : "";
				if (mode == "tournament")
					return PlayTournamentEvent() ? 0 : 1;
				return PlayQuickRace(mode == "tutorial" ? UnlockDB.UnlockableID.Level_Tutorial_A_ : UnlockDB.UnlockableID.Level_DownTown_A_) ? 0 : 1;
			}
			catch (HostTimeout e)
			{
				Say("FAILED: " + e.Message);
			}
			catch (Exception e)
			{
				Say("FAILED: " + e);
			}
			return 1;
		}

		// ---------------------------------------------------------------- the quick race

		// Loads the front end and goes from the first page it shows (the welcome page on a first start) to the single player page.
		public static FrontEndController StartToSinglePlayer()
		{
			// RegisterAll must run before LoadScene, because LoadScene looks up the registered
			// scene builders by name.
			RegisterAll();
			Say("Loading scene FrontEnd (player data in " + Application.persistentDataPath + ")");
			SceneManager.LoadScene("FrontEnd");
			// ActivePage stays null until a FrontEndController exists and one of its pages is
			// active, so this also covers the frames the load takes.
			WaitUntil(() => ActivePage() != null, 5f, "the front end's first page");

			// The controller is looked up only after the wait, when the scene has been built.
			FrontEndController fe = UnityEngine.Object.FindObjectOfType<FrontEndController>();
			// Only a first start shows the welcome page. Otherwise the front end must open on the
			// single player page, or the wait below throws HostTimeout.
			if (ActivePage() == fe.m_pageFirstRun)
			{
				Say("First start: the welcome page shows, RunCount = " + PlayerPrefs.GetInt("RunCount", 0));
				Tap(fe.m_pageFirstRun, "OptionsButton");
				WaitUntil(() => ActivePage() == fe.m_pageOptions, 2f, "the options page");
				Say("Options: difficulty " + fe.m_difficultyValue.text + ", music " + fe.m_musicVolumeValue.text
					+ ", sfx " + fe.m_sfxVolumeValue.text + ", name \"" + fe.m_playerNameInputField.text + "\"");
				// Back from the options page is expected to lead to the single player page.
				Tap(fe.m_pageOptions, "BackButton");
			}
			WaitUntil(() => ActivePage() == fe.m_pageSinglePlayer, 2f, "the single player page");
			return fe;
		}

		public static bool PlayQuickRace(UnlockDB.UnlockableID level)
		{
			FrontEndController fe = StartToSinglePlayer();

			// The credits, then close them; a look at the tournament map and back.
			Tap(fe.m_pageSinglePlayer, "CreditsButton");
			// The credits are expected to open in the front end's own modal dialog, whose single
			// button closes it.
			Tap(fe.m_modalDialog.m_button);
			Tap(fe.m_pageSinglePlayer, "TournamentButton");
			// The scene name alone is not enough; the map's static controller must also be set
			// before anything reads it.
			WaitUntil(() => SceneManager.GetActiveScene().name == "Tournament" && TournamentController.m_instance != null, 3f, "the tournament map");
			Step(2);
			// Buttons named BackButton can exist in several places, so the parent name picks the
			// map's. First throws if no button matches.
			Tap(UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.name == "BackButton" && b.transform.parent.name == "TournamentUI"));
			WaitUntil(() => SceneManager.GetActiveScene().name == "FrontEnd" && ActivePage() != null, 5f, "the front end");
			// The reference taken earlier belongs to the FrontEnd scene that was left for the map;
			// the reloaded scene has its own controller.
			fe = UnityEngine.Object.FindObjectOfType<FrontEndController>();

			// Quick race: ship, weapon, livery, track.
			Tap(fe.m_pageSinglePlayer, "QuickRaceButton");
			WaitUntil(() => ActivePage() == fe.m_pageVehicle_Shell, 2f, "the ship page");
			// A ship of the unpaid Game Pack: the IAP dialog; the billing answers unpaid.
			Tap(fe.m_pageVehicle_Shell, "Ship_" + UnlockDB.UnlockableID.HoverCar_B_);
			// The IAP dialog is open only if the tap on the Game Pack ship opened it. Buy, then
			// OK, closes it again.
			if (fe.m_iapDialogController.gameObject.activeSelf)
			{
				Say("Purchase info: " + fe.m_iapDialogController.m_purchaseInfo.text.Replace("\n", " / "));
				Tap(fe.m_iapDialogController.m_buyButton);
				Tap(fe.m_iapDialogController.m_okButton);
			}
			// Ship A is then chosen. The tap writes the choice into PersistentData, which is read
			// back below.
			Tap(fe.m_pageVehicle_Shell, "Ship_" + UnlockDB.UnlockableID.HoverCar_A_);
			Say("Ship: " + PersistentData.m_vehicleShell + " (" + UnlockDB.GetItem(PersistentData.m_vehicleShell).displayName
				+ "), physics preset " + PersistentData.m_vehiclePhysics);
			Tap(fe.m_pageVehicle_Shell, "Weapon_" + UnlockDB.UnlockableID.Weapon_MachineGun);
			Say("Weapon: " + PersistentData.m_vehicleWeapons);
			Tap(fe.m_pageVehicle_Shell, "NextButton");
			WaitUntil(() => ActivePage() == fe.m_pageVehicle_Livery, 2f, "the livery page");
			Say("Livery icons: " + string.Join(", ", Array.ConvertAll(fe.m_liveryIcons, i => i.m_liveryId.ToString())));
			Tap(fe.m_pageVehicle_Livery, "Livery_0");
			// A locked livery is refused and leaves the choice as it was.
			Tap(fe.m_pageVehicle_Livery, "Livery_4");
			// After the refused tap on Livery_4, this still prints the index chosen with Livery_0.
			Say("Livery: " + PersistentData.m_vehicleLiveryIndex);
			Tap(fe.m_pageVehicle_Livery, "NextButton");
			WaitUntil(() => ActivePage() == fe.m_pageTrack_Select, 2f, "the track page");

			// The track list is the first quick-race event's siblings under their shared parent.
			// Children without a CompletionEvent are skipped; each one that has it must also carry
			// an Unlockable.
			List<string> titles = new List<string>();
			foreach (Transform t in fe.m_quickRaceEvents[0].transform.parent)
			{
				CompletionEvent e = t.GetComponent<CompletionEvent>();
				if (e != null)
				{
					Unlockable u = t.GetComponent<Unlockable>();
					// The three flags are read one by one, so one track can list more than one.
					string icons = (u.m_padlock.activeSelf ? " (padlock)" : "") + (u.m_purchaseIcon.activeSelf ? " (Game Pack)" : "")
						+ (u.m_purchaseButLockedIcon.activeSelf ? " (locked, Game Pack)" : "");
					titles.Add(t.GetComponentInChildren<Text>().text + icons);
				}
			}
			Say("Tracks: " + string.Join(", ", titles));
			// Array.Find gives null when no quick-race event has this level as its track, and the
			// GetComponent call then throws. So the level must be one of the quick-race tracks.
			CompletionEvent track = Array.Find(fe.m_quickRaceEvents, e => e.m_trackName == level);
			Tap(track.GetComponent<Button>());
			// The track tap itself fills in the race settings in PersistentData (track, laps,
			// mode, competitors).
			Say("Track: " + PersistentData.m_frontEndTrackName + ", " + PersistentData.m_frontEndNumLaps + " laps, "
				+ PersistentData.m_frontEndGameMode + ", " + PersistentData.m_competitors.Length + " racers");
			Say("Level panel: \"" + fe.m_levelDescriptionPanel.m_title.text + "\": " + fe.m_levelDescriptionPanel.m_description.text);

			Tap(fe.m_pageTrack_Select, "PlayButton");
			// The level scene's name comes from the unlock item, and it must be one of the names
			// registered from LevelScene.SceneNames.
			string sceneName = UnlockDB.GetItem(level).pathToActualResource;
			WaitUntil(() => SceneManager.GetActiveScene().name == sceneName && RaceController.m_globalController != null, 5f, "the level " + sceneName);

			// The in-race menu's debug panel: the speed readout and the raycast engine glows switched on.
			Step(30);
			UIController ui = UnityEngine.Object.FindObjectOfType<UIController>();
			Tap(ui.m_inGameMenuButton);
			Tap(ui.m_menuPanel, "DebugButton");
			// Setting isOn raises each toggle's onValueChanged as a tap would; other toggles are
			// left as they are.
			foreach (Toggle t in ui.m_debugMenuPanel.GetComponentsInChildren<Toggle>())
			{
				if (t.name == "SpeedToggle" || t.name == "RaycasterShadowsToggle")
					t.isOn = true;
			}
			Tap(ui.m_debugMenuPanel, "BackButton");
			Say("Debug: speed readout " + (ui.m_debugLinearSpeedText.gameObject.activeInHierarchy ? "shown" : "hidden") + ", raycast engine glows on "
				+ Array.FindAll(UnityEngine.Object.FindObjectsOfType<EngineGlowRaycaster>(), g => g.gameObject.activeSelf).Length + " ships; bloom "
				+ (UnityEngine.Object.FindObjectOfType<UnityStandardAssets.ImageEffects.BloomOptimized>().enabled ? "on" : "off"));

			// && stops early, so BackToFrontEnd runs only if Race returned true.
			return Race() && BackToFrontEnd();
		}

		// The tournament: the map opens on the root event; taps on a locked hex, an unpaid hex and the root event;
		// Race, ship and livery pages, the race, then back on the map with the stars and unlocks dialogs.
		public static bool PlayTournamentEvent()
		{
			FrontEndController fe = StartToSinglePlayer();
			Tap(fe.m_pageSinglePlayer, "TournamentButton");
			WaitUntil(() => SceneManager.GetActiveScene().name == "Tournament" && TournamentController.m_instance != null, 3f, "the tournament map");
			Step(2);
			// The map's controller is read only after the wait has seen it set.
			TournamentController tc = TournamentController.m_instance;
			SayEvent(tc);

			CompletionEvent[] events = UnityEngine.Object.FindObjectsOfType<CompletionEvent>();
			// Hexes are found by guid. Array.Find gives null for a guid not on the map, and the
			// calls below then throw.
			CompletionEvent tutorial = Array.Find(events, e => e.m_guid == TournamentScene.TutorialGuid);
			CompletionEvent docklands = Array.Find(events, e => e.m_guid == TournamentScene.DocklandsGuid);
			CompletionEvent root = Array.Find(events, e => e.m_guid == TournamentScene.RootGuid);
			foreach (CompletionEvent e in events)
				Say("  Hex " + e.name + ": " + (e.IsHidden ? "hidden" : e.IsLocked ? "locked" : "open") + (e.IsPurchased ? "" : ", unpaid")
					+ ", icon " + (e.m_icon.gameObject.activeSelf ? e.m_icon.material.mainTextureOffset.ToString() : "off")
					+ ", stars " + (e.m_star1.gameObject.activeSelf ? "shown" : "hidden"));

			TapMap(tc, tutorial);
			SayEvent(tc);
			TapMap(tc, docklands);
			SayEvent(tc);
			// Tapping the unpaid hex can open the IAP dialog; it is cancelled only if it is
			// present.
			IAPDialogController iap = UnityEngine.Object.FindObjectOfType<IAPDialogController>();
			if (iap != null)
				Tap(iap.m_cancelButton);
			// Race on the unpaid event: the error sound, and the map stays.
			Tap(tc.m_raceButton);
			Step(10);
			// lastOneShotClip names the last sound the map's audio source played, here the refused
			// race.
			Say("Race on " + tc.m_trackTitle.text + ": " + (tc.m_audioSource.lastOneShotClip != null ? tc.m_audioSource.lastOneShotClip.name : "no") + " sound, scene " + SceneManager.GetActiveScene().name);
			// Drag the map back towards the first hex, twice, then tap it.
			DragMap(tc, new Vector2(500f, 200f), new Vector2(800f, 550f));
			// Each drag moves the finger 300 px right and 350 px up; the second drag repeats the
			// first.
			DragMap(tc, new Vector2(500f, 200f), new Vector2(800f, 550f));
			TapMap(tc, root);
			SayEvent(tc);

			Tap(tc.m_raceButton);
			// From the map, Race leads to the front end's ship page rather than straight into a
			// level.
			WaitUntil(() => SceneManager.GetActiveScene().name == "FrontEnd" && ActivePage() != null, 3f, "the ship page");
			// This is the controller of the reloaded FrontEnd scene, not the one from the start.
			fe = UnityEngine.Object.FindObjectOfType<FrontEndController>();
			Say("Race set: " + PersistentData.m_frontEndTrackName + ", " + PersistentData.m_frontEndGameMode + ", " + PersistentData.m_frontEndNumLaps
				+ " laps, aggression " + PersistentData.m_frontEndAIAggression + ", forced weapon " + PersistentData.m_tournamentForcedWeapon);
			Tap(fe.m_pageVehicle_Shell, "NextButton");
			WaitUntil(() => ActivePage() == fe.m_pageVehicle_Livery, 2f, "the livery page");
			Tap(fe.m_pageVehicle_Livery, "NextButton");
			// The level follows the track name the map stored in PersistentData, not a chosen
			// level.
			string sceneName = UnlockDB.GetItem(PersistentData.m_frontEndTrackName).pathToActualResource;
			WaitUntil(() => SceneManager.GetActiveScene().name == sceneName && RaceController.m_globalController != null, 5f, "the level " + sceneName);
			if (!Race())
				return false;

			UIController ui = UnityEngine.Object.FindObjectOfType<UIController>();
			// The race was started from the map, so Exit is expected to lead back to the
			// Tournament scene.
			Tap(ui.m_exitButton.GetComponent<Button>());
			WaitUntil(() => SceneManager.GetActiveScene().name == "Tournament" && TournamentController.m_instance != null, 5f, "the tournament map");
			Step(2);
			tc = TournamentController.m_instance;
			SayEvent(tc);
			// The dialogs after a race: stars, then unlocks; each Next leads on.
			for (int i = 0; i < 3; i++)
			{
				ModalDialogController modal = UnityEngine.Object.FindObjectOfType<ModalDialogController>();
				if (modal == null)
					break;
				Tap(modal.m_button);
			}
			// Three game seconds pass for the map to show the new stars and unlocks before they
			// are read.
			Step(90);
			// The root hex is looked up again, because the earlier reference belonged to the map
			// scene left for the race.
			root = Array.Find(UnityEngine.Object.FindObjectsOfType<CompletionEvent>(), e => e.m_guid == TournamentScene.RootGuid);
			Say("Root hex stars: " + root.m_star1.sharedMaterial.name + ", " + root.m_star2.sharedMaterial.name + ", " + root.m_star3.sharedMaterial.name);
			foreach (CompletionEvent e in root.m_nextEvent)
				Say("  Next event " + e.name + ": " + (e.IsLocked ? "locked" : "open"));
			Say("Progress file: " + TournamentController.GetFilePath() + (System.IO.File.Exists(TournamentController.GetFilePath()) ? " written" : " missing"));
			Tap(UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.name == "BackButton" && b.transform.parent.name == "TournamentUI"));
			WaitUntil(() => SceneManager.GetActiveScene().name == "FrontEnd" && ActivePage() != null, 5f, "the front end");
			Step(10);
			Say("Done after " + s_frames + " frames (" + s_time.ToString("0.0") + " s)");
			return true;
		}

		/// <summary>
		/// Prints the map's event panel. The three star images and m_uiStarDescriptions are paired
		/// by index 0 to 2, so the descriptions need at least three entries.
		/// </summary>
		static void SayEvent(TournamentController tc)
		{
			Say("Event: " + tc.m_trackTitle.text + " | " + tc.m_gameModeDescription.text + " | laps " + tc.m_numLapsText.text + " | " + tc.m_trackDirection.text
				+ " | best " + tc.m_bestTimeText.text + ", lap " + tc.m_bestLapTimeText.text + ", position " + tc.m_bestPositionText.text);
			Say("  " + tc.m_descriptionFirstParagraph.text);
			Image[] stars = { tc.m_awardStar1, tc.m_awardStar2, tc.m_awardStar3 };
			for (int i = 0; i < 3; i++)
				Say("  star " + (i + 1) + " [" + (stars[i].sprite != null ? stars[i].sprite.name : "none") + "] " + tc.m_uiStarDescriptions[i].text);
		}

		// A drag on the map as Unity's input module delivers it: press, begin drag, a move each frame, end drag, release
		// (no click after a drag). The camera glides on and slows down after the finger lifts.
		public static void DragMap(TournamentController tc, Vector2 from, Vector2 to)
		{
			Camera cam = UnityEngine.Object.FindObjectOfType<Camera>();
			Vector3 before = cam.transform.position;
			UnityEngine.EventSystems.PointerEventData e = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
			e.position = from;
			e.pressPosition = from;
			tc.OnInitializePotentialDrag(e);
			tc.OnPointerDown(e);
			// One frame passes between the press and the first move, so the press and the drag
			// start land on different frames.
			Step();
			const int moves = 8;
			// The finger moves i/8 of the way per frame, so the last move ends exactly on the
			// drag's end point. From (500, 200) to (800, 550), the first point is (537.5, 243.75).
			// That first move is sent as OnBeginDrag and the other seven as OnDrag.
			for (int i = 1; i <= moves; i++)
			{
				e.position = Vector2.Lerp(from, to, (float)i / moves);
				if (i == 1)
					tc.OnBeginDrag(e);
				else
					tc.OnDrag(e);
				Step();
			}
			tc.OnEndDrag(e);
			tc.OnPointerUp(e);
			// Two game seconds pass so the camera's glide after the release settles before its
			// position is read.
			Step(60);
			Vector3 after = cam.transform.position;
			// x and z are printed as the map plane; the camera's height is left out.
			Say("Drag on the map from (" + from.x + ", " + from.y + ") to (" + to.x + ", " + to.y + "): camera from ("
				+ before.x.ToString("0.0") + ", " + before.z.ToString("0.0") + ") to (" + after.x.ToString("0.0") + ", " + after.z.ToString("0.0") + ")");
		}

		// A tap on the map as Unity's input module delivers it to the TournamentController (an EventTrigger):
		// press, release and click at the hex's place on the screen.
		public static void TapMap(TournamentController tc, CompletionEvent hex)
		{
			Camera cam = UnityEngine.Object.FindObjectOfType<Camera>();
			// WorldToScreenPoint gives pixels, with depth in z; only x and y are used.
			Vector3 p = cam.WorldToScreenPoint(hex.transform.position);
			Vector2 screen = new Vector2(p.x, p.y);
			Say("Tap on the map at (" + screen.x.ToString("0") + ", " + screen.y.ToString("0") + "): " + hex.name);
			UnityEngine.EventSystems.PointerEventData e = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
			e.position = screen;
			e.pressPosition = screen;
			// No drag calls fall between press and release, so the controller receives this as a
			// click.
			tc.OnInitializePotentialDrag(e);
			tc.OnPointerDown(e);
			tc.OnPointerUp(e);
			tc.OnPointerClick(e);
			Step(12);
		}

		public static bool Race()
		{
			RaceController rc = RaceController.m_globalController;
			UIController ui = UnityEngine.Object.FindObjectOfType<UIController>();
			// The player's racer is read once; its ammo, target and hit count are then read live
			// inside the loop.
			RacerData player = rc.GetPlayer1();
			Say("Race: " + rc.GetNumCompetitors() + " racers, " + rc.GetNumLaps() + " laps; player " + player.m_racerName
				+ " starts " + player.m_startPosition + " with " + player.Physics.GetPlayersPreferedWeapon() + ", rivals " + string.Join(", ", Array.ConvertAll(Array.FindAll(rc.GetRacers(), r => !r.m_isPlayer),
				r => r.m_racerName + " (" + r.name.Replace("(Clone)", "") + ", grid " + r.m_startPosition + ")")));

			// Hold thrust once the race is on.
			WaitUntil(() => rc.IsRacing(), 30f, "GO");
			Touch thrust = ThrustTouch();
			Say("Player holds thrust: touch at (" + thrust.position.x.ToString("0") + ", " + thrust.position.y.ToString("0") + ") on RightJoystickPanel");
			// Each SetTouches call gives the whole set of held fingers. So the thrust touch is
			// passed again together with the fire touch, and an empty call lets go of everything.
			EngineHost.SetTouches(thrust);

			// The HUD is printed every 5 game seconds, counted from the moment thrust is held.
			float nextStatus = s_time + 5f;
			// TryGetValue leaves 0 for a racer not seen yet, so its first lap count above 0 counts
			// as a change.
			Dictionary<RacerData, int> laps = new Dictionary<RacerData, int>();
			// Mines are kept by instance id, so each mine is printed at most once.
			HashSet<int> mines = new HashSet<int>();
			// The race runs until the player's message shows text beginning "You came".
			while (!(ui.m_playerMessage.activeInHierarchy && ui.m_playerMessage.GetComponent<Text>().text.StartsWith("You came")))
			{
				// With a weapon and a racing target (the reticle's, or the rival behind for a mine), the player taps fire; then what became of the shot.
				if (player.GetAmmoCount() > 0 && player.m_targetedObjectForWeapon != null && player.m_targetedObjectForWeapon.GetComponent<Rigidbody>().velocity.magnitude > 30f)
				{
					RacerData target = player.m_targetedObjectForWeapon.GetComponent<RacerData>();
					float thrustBefore = target.Physics.m_maxForwardThrust;
					int damaged = player.m_targetsDamaged;
					Say("  Fire " + player.Physics.CurrentActiveWeapon() + " at " + target.m_racerName + ", " + (target.transform.position - player.transform.position).magnitude.ToString("0.0")
						+ " m away at " + target.GetComponent<Rigidbody>().velocity.magnitude.ToString("0") + " m/s");
					// Finger 2 presses the centre of FireButton for exactly one frame while finger
					// 1 keeps thrust held.
					EngineHost.SetTouches(thrust, PanelTouch("FireButton", 0f, 0f, 2));
					Step();
					EngineHost.SetTouches(thrust);
					// For up to 90 frames (3 game seconds) the loop waits for the player's
					// damaged-target count to rise.
					for (int i = 0; i < 90 && player.m_targetsDamaged == damaged; i++)
						Step();
					Say("  " + (player.m_targetsDamaged > damaged ? "Hit " + target.m_racerName + ": hit glow " + target.Physics.m_hitWeapon.ToString("0.0")
						+ ", top thrust " + thrustBefore.ToString("0.0") + " -> " + target.Physics.m_maxForwardThrust.ToString("0.0") : "No hit on " + target.m_racerName)
						+ "; targets damaged " + player.m_targetsDamaged);
				}
				Step();
				foreach (Mine m in UnityEngine.Object.FindObjectsOfType<Mine>())
				{
					// HashSet.Add returns false for an id already seen, so only new mines with an
					// aggressor print.
					if (mines.Add(m.GetInstanceID()) && m.GetAggressor() != null)
						Say("  " + m.GetAggressor().m_racerName + " drops a mine");
				}
				foreach (RacerData r in rc.GetRacers())
				{
					int before;
					laps.TryGetValue(r, out before);
					if (r.LapCount != before)
					{
						laps[r] = r.LapCount;
						// LapCount N means lap N−1 is complete: a change to 2 prints "completes
						// lap 1". A change to 1 is recorded without a print.
						if (r.LapCount > 1)
							Say("  " + r.m_racerName + " completes lap " + (r.LapCount - 1) + " (race time " + RaceController.TimeToString(rc.GetCurrentRaceTime()) + ", position " + r.CurrentRacePositionString + ")");
					}
				}
				if (s_time >= nextStatus)
				{
					// Adding 5 keeps the prints on a fixed 5-second grid even when a frame passes
					// the mark late.
					nextStatus += 5f;
					Say("  HUD: timer " + TextOf(ui.m_raceTimer) + ", position " + TextOf(ui.m_racePosition) + ", laps [" + TextOf(ui.m_lapTimes).Replace("\n", " ").Trim()
						+ "], speed " + player.GetComponent<Rigidbody>().velocity.magnitude.ToString("0") + " m/s" + (ui.m_debugLinearSpeedText.gameObject.activeInHierarchy ? " (readout " + ui.m_debugLinearSpeedText.text + ")" : "") + ", height " + player.transform.position.y.ToString("0.00") + " m; turret shells in the air "
						+ Array.FindAll(UnityEngine.Object.FindObjectsOfType<Bullet>(), b => b.GetAggressor() == null).Length);
				}
				// s_time counts from RegisterAll, not from the start of the race, so the
				// 600-second limit includes the menus before it.
				if (s_time > 600f)
					throw new HostTimeout("the player to finish");
			}
			// The empty call releases every touch, thrust included.
			EngineHost.SetTouches();
			Say("The player lets go of thrust");

			// Let the rivals finish (the procession goes on), then Advance.
			WaitUntil(() => Array.TrueForAll(rc.GetRacers(), r => !float.IsPositiveInfinity(r.RaceEndTime)), 90f, "every racer to finish", false);
			Tap(ui.m_advanceButton.GetComponent<Button>());
			WaitUntil(() => ui.m_raceResultsPanel.activeInHierarchy, 2f, "the race results panel");
			Say("Race results:");
			// Results are printed in the order the panel holds its items.
			foreach (RaceResultsItem item in ui.m_raceResultsPanel.GetComponentsInChildren<RaceResultsItem>())
				Say("  " + item.m_position.text + "  " + item.m_name.text.PadRight(16) + " " + item.m_time.text);
			return true;
		}

		public static bool BackToFrontEnd()
		{
			UIController ui = UnityEngine.Object.FindObjectOfType<UIController>();
			// After a quick race, Exit is expected to lead back to the FrontEnd scene.
			Tap(ui.m_exitButton.GetComponent<Button>());
			WaitUntil(() => SceneManager.GetActiveScene().name == "FrontEnd" && ActivePage() != null, 5f, "the front end");
			Step(30);
			Say("Back in the front end on " + ActivePage().name + "; done after " + s_frames + " frames (" + s_time.ToString("0.0") + " s)");
			return true;
		}

		// ---------------------------------------------------------------- input

		// A touch on an HUD panel at (nx, ny) of its half size from its centre; the InGameUI canvas is screen-space,
		// so the panel's position is in screen pixels.
		public static Touch PanelTouch(string panelName, float nx, float ny, int finger)
		{
			// GameObject.Find only finds active objects, so the panel must be active. The
			// RectTransform's position is its pivot. Example: nx 0, ny 0.8 on a 300 px high panel
			// at (1000, 250) gives (1000, 370).
			RectTransform panel = GameObject.Find(panelName).GetComponent<RectTransform>();
			Touch t = new Touch();
			t.fingerId = finger;
			t.position = (Vector2)panel.position + new Vector2(nx * panel.rect.width, ny * panel.rect.height) * 0.5f;
			return t;
		}

		// The thrust: a touch at the top middle of the right joystick panel.
		public static Touch ThrustTouch()
		{
			return PanelTouch("RightJoystickPanel", 0f, 0.8f, 1);
		}

		public static void Tap(GameObject page, string buttonName)
		{
			// Passing true includes inactive children, so a button under a hidden object can still
			// be found. If none is found, the exception names both the button and the page.
			Button b = Array.Find(page.GetComponentsInChildren<Button>(true), x => x.name == buttonName);
			if (b == null)
				throw new Exception("no button " + buttonName + " on " + page.name);
			Tap(b);
		}

		public static void Tap(Button b)
		{
			Say("Tap: " + b.name + " \"" + Ui.Label(b) + "\"");
			// Invoking onClick calls the listeners directly, without the button's interactable
			// check or any raycast.
			b.onClick.Invoke();
			Step(2);
		}

		// ---------------------------------------------------------------- frames and prints

		public static void Step(int n = 1)
		{
			for (int i = 0; i < n; i++)
			{
				if (EngineHost.QuitRequested)
					throw new Exception("the game quit");
				if (++s_frames > MaxFrames)
					throw new HostTimeout("the run to end within " + MaxFrames + " frames");
				EngineHost.Step(Dt);
				s_time += Dt;
				Watch();
			}
		}

		/// <summary>
		/// The condition is checked before each step, so a condition already true costs no frames.
		/// A 2-second wait runs about 60 frames before it throws or, when not required, gives up.
		/// </summary>
		public static void WaitUntil(Func<bool> done, float seconds, string what, bool required = true)
		{
			float end = s_time + seconds;
			while (!done())
			{
				if (s_time > end)
				{
					if (required)
						throw new HostTimeout(what);
					Say("(still waiting for " + what + " after " + seconds + " s; going on)");
					return;
				}
				Step();
			}
		}

		static void Say(string s)
		{
			// The time is padded to seven characters, so 12.5 s prints as "[  12.50s]".
			Console.WriteLine("[" + s_time.ToString("0.00").PadLeft(7) + "s] " + s);
		}

		/// <summary>
		/// Gives an empty string for a null object or one without a Text component.
		/// </summary>
		public static string TextOf(GameObject go)
		{
			Text t = go != null ? go.GetComponent<Text>() : null;
			return t != null ? t.text : "";
		}

		/// <summary>
		/// Returns the first page, in m_pages order, whose own active flag is set; a parent's state
		/// is not checked. Null when no front end exists or no page is active.
		/// </summary>
		public static GameObject ActivePage()
		{
			FrontEndController fe = UnityEngine.Object.FindObjectOfType<FrontEndController>();
			if (fe == null)
				return null;
			foreach (GameObject p in fe.m_pages)
			{
				if (p != null && p.activeSelf)
					return p;
			}
			return null;
		}

		// What the player sees change: scene, page, dialogs, the count-down and the player's messages.
		static string s_scene, s_page, s_dialog, s_321, s_message, s_position, s_tutorial;

		/// <summary>
		/// Each section prints only when its value differs from the last one kept. Because the
		/// fields start null, the first frame prints the current scene.
		/// </summary>
		static void Watch()
		{
			string scene = SceneManager.GetActiveScene().name;
			if (scene != s_scene)
			{
				s_scene = scene;
				Say("Scene: " + scene);
			}

			GameObject page = ActivePage();
			string pageName = page != null ? page.name : null;
			if (pageName != s_page)
			{
				s_page = pageName;
				if (pageName != null)
					Say("Page: " + pageName);
			}

			ModalDialogController modal = UnityEngine.Object.FindObjectOfType<ModalDialogController>();
			IAPDialogController iap = UnityEngine.Object.FindObjectOfType<IAPDialogController>();
			// The modal dialog takes precedence; the IAP dialog is read only when no modal dialog
			// exists.
			string dialog = null;
			if (modal != null)
			{
				List<string> lines = new List<string>();
				foreach (Text t in modal.m_content.GetComponentsInChildren<Text>())
					lines.Add(t.text);
				dialog = "Dialog \"" + modal.m_title.text + "\" [" + modal.m_buttonText.text + "]: " + string.Join(" | ", lines);
			}
			else if (iap != null)
			{
				// When several IAP texts are active, the last one in the array is the one printed.
				foreach (Text t in iap.m_displayText)
				{
					if (t.gameObject.activeSelf)
						dialog = "IAP dialog: " + t.text;
				}
			}
			if (dialog != s_dialog)
			{
				s_dialog = dialog;
				if (dialog != null)
					Say(dialog);
			}

			UIController ui = UnityEngine.Object.FindObjectOfType<UIController>();
			if (ui != null)
			{
				string c = ui.m_321Go.activeInHierarchy ? TextOf(ui.m_321Go) : "";
				if (c != s_321)
				{
					s_321 = c;
					if (c != "")
						Say("Count-down: " + c);
				}
				string m = ui.m_playerMessage.activeInHierarchy ? TextOf(ui.m_playerMessage) : "";
				if (m != s_message)
				{
					s_message = m;
					if (m != "")
						Say("Message: " + m);
				}
				string tt = ui.m_tutorialTextPanel.activeInHierarchy ? ui.m_tutorialText.text : "";
				if (tt != s_tutorial)
				{
					// s_tutorial starts null, so a panel that is hidden at the start prints no
					// "gone" line.
					if (tt == "" && s_tutorial != null)
						Say("Tutorial text gone");
					s_tutorial = tt;
					if (tt != "")
						Say("Tutorial text: " + tt + (GameObject.Find("Tutorial/ThrustSign") != null ? " (thrust sign up)" : " (thrust sign down)"));
				}
				// The position is tracked only while the race is on, so the grid order before GO
				// is not printed.
				string p = RaceController.m_globalController != null && RaceController.m_globalController.IsRacing() ? TextOf(ui.m_racePosition) : "";
				if (p != s_position)
				{
					s_position = p;
					if (p != "")
						Say("Position: " + p);
				}
			}
		}
	}
}
