/*
 * Tests the tournament map scene and the rules behind it. Each test reaches the map either
 * directly (OpenMap) or through the front end's Tournament button (MapFromFrontEnd), after
 * FreshStatics resets the unlock and purchase databases and the static hand-over fields. These
 * statics carry an event's settings out of the map into the race and carry the results back.
 * ComeBack stands in for a finished race by calling ReturnResults and reloading the scene. Award
 * programs are built as byte code by Code and run through TournamentController's private
 * RunProgram by reflection. Records reads progress.dat in the same layout the game writes it.
 * Dispose resets the statics again after every test, because xUnit disposes each test's class
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ID = UnlockDB.UnlockableID;
using Op = CompletionEvent.ByteCodes;
using Object = UnityEngine.Object;
using static Example.TournamentScene;

namespace Game.Tests
{
	// The tournament map (example's Tournament scene): opening, choosing, dragging, racing an event, coming back,
	// purchases refresh; and the rules under them: award programs, stars and unlocks, progress.dat.
	public class TournamentTests : IDisposable
	{
		// Leave the game out of the tournament, as Back does, for the tests after these.
		public void Dispose()
		{
			FreshStatics();
		}

		// What a new process would hold: no unlocks or purchases loaded, no tournament race pending.
		static void FreshStatics()
		{
			// The two database fields are set to null by reflection; there is no public reset for
			// them.
			TestGame.SetStatic(typeof(UnlockDB), "m_unlockDB", null);
			TestGame.SetStatic(typeof(UnlockDB), "m_purchaseDB", null);
			TournamentController.ClearTournament();
			PersistentData.m_raceComplete = false;
			PersistentData.m_pageToEnter = FrontEndController.PageHop.None;
			PersistentData.m_frontEndSubGameMode = string.Empty;
			PersistentData.m_tournamentForcedWeapon = WeaponManager.WeaponType.None;
			TournamentController.m_isInTournament = false;
			// Turns off the test purchase switch so a later test's purchases do not succeed on
			// their own.
			UnityEngine.Purchasing.UnityPurchasing.TestPurchasesGoThrough = false;
		}

		static TournamentController OpenMap()
		{
			// Statics are reset before the scene loads, because the map reads them while it
			// starts.
			FreshStatics();
			TestGame.Start("Tournament");
			// Two frames beyond those in Start let the map finish setting up its hexes and
			// highlight before the tests read them.
			Program.Step(2);
			return TournamentController.m_instance;
		}

		// A player's way in: the front end's Tournament button (new data folder unless keepData).
		static TournamentController MapFromFrontEnd(bool keepData = false)
		{
			FreshStatics();
			// With keepData, the engine restarts without a new folder, so GAME_DATA_DIR still
			// names the earlier folder and its progress.dat is read back. This is how a second
			// start is tested.
			if (keepData)
				EngineHost.Reset();
			else
				TestGame.NewDataDir();
			FrontEndController fe = Program.StartToSinglePlayer();
			Program.Tap(fe.m_pageSinglePlayer, "TournamentButton");
			Program.WaitUntil(() => SceneManager.GetActiveScene().name == "Tournament" && TournamentController.m_instance != null, 3f, "the map");
			Program.Step(2);
			return TournamentController.m_instance;
		}

		/// <summary>
		/// Finds a hex by its event GUID; First throws if the scene has none with that GUID.
		/// </summary>
		static CompletionEvent Hex(string guid) => Object.FindObjectsOfType<CompletionEvent>().First(e => e.m_guid == guid);
		/// <summary>
		/// The horizontal texture offset of the hex's icon material. The tests compare it to known
		/// offsets to tell which icon is showing.
		/// </summary>
		static float IconX(CompletionEvent e) => e.m_icon.material.mainTextureOffset.x;
		static ModalDialogController Modal() => Object.FindObjectOfType<ModalDialogController>();
		static string[] Lines(ModalDialogController m) => m.m_content.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
		/// <summary>
		/// Images with no sprite are reported as "none", so the list keeps one entry per image.
		/// </summary>
		static string[] Icons(ModalDialogController m) => m.m_content.GetComponentsInChildren<Image>().Select(i => i.sprite != null ? i.sprite.name : "none").ToArray();
		/// <summary>
		/// Invokes a non-public static method of TournamentController by name, with the given
		/// arguments, and returns what it returns.
		/// </summary>
		static object Call(string method, params object[] args) => typeof(TournamentController).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);

		static string ActiveIapText(TournamentController tc)
		{
			IAPDialogController d = tc.m_iapDialogController;
			// Null while the IAP dialog is hidden; otherwise the name of its first active display
			// text, which tells which purchase message is up.
			return d.gameObject.activeSelf ? d.m_displayText.First(t => t.gameObject.activeSelf).name : null;
		}

		[Fact]
		public void MapOpensOnLastChosenEventAndShowsEachHexState()
		{
			TournamentController tc = OpenMap();
			CompletionEvent root = Hex(RootGuid), tutorial = Hex(TutorialGuid);
			CompletionEvent north = Hex(NorthSquareGuid), docks = Hex(DocklandsGuid), grove = Hex(GroveGuid);
			Assert.Equal("Midtown", tc.m_trackTitle.text);
			// On a first open with no saved choice, the highlight sits on the root event.
			Assert.Equal(root.transform.position, ProgressionGlobalData.GetInstance().m_highlight.transform.position);

			// open: its mode's icon and stars; locked: padlock; unpaid: money; locked and unpaid; hidden.
			Assert.StartsWith("HexUnlocked", root.m_icon.sharedMaterial.name);
			Assert.Equal(0.125f, IconX(root));
			Assert.True(root.m_star1.gameObject.activeSelf && root.m_star3.gameObject.activeSelf);
			Assert.StartsWith("HexLocked", tutorial.m_icon.sharedMaterial.name);
			Assert.Equal(0f, IconX(tutorial));
			Assert.False(tutorial.m_star1.gameObject.activeSelf);
			Assert.Equal(0.375f, IconX(docks));
			Assert.False(docks.m_star2.gameObject.activeSelf);
			Assert.Equal(0.875f, IconX(north));
			Assert.StartsWith("HexHidden", grove.m_icon.sharedMaterial.name);
			Assert.False(grove.m_star1.gameObject.activeSelf);

			// each mode's icon on an open hex
			foreach (var m in new[] { (CompletionEvent.GameMode.TIME_TRIAL, false, 0.25f), (CompletionEvent.GameMode.COMBAT_RACE, false, 0.5f),
				(CompletionEvent.GameMode.TARGET_PRACTICE, false, 0.75f), (CompletionEvent.GameMode.RACE, true, 0.625f) })
			{
				// The same open hex gets a different icon per mode, and the tutorial flag changes
				// the race icon: RACE with isTutorial gives 0.625.
				root.m_gameMode = m.Item1;
				root.m_isTutorial = m.Item2;
				root.UpdateAppearance();
				Assert.Equal(m.Item3, IconX(root));
			}

			// groups: hidden, locked, open materials on their tagged renderers
			CompletionGroup pro = north.GetCompletionGroup();
			MeshRenderer plate = pro.transform.Find("GroupPlate").GetComponent<MeshRenderer>();
			// Hidden wins over locked. Unhiding a locked group shows the locked plate, and
			// unlocking it then shows the unlocked plate.
			pro.SetLockedAndHidden(true, true);
			Assert.Equal("GroupHidden", plate.sharedMaterial.name);
			pro.IsHidden = false;
			Assert.Equal("GroupLocked", plate.sharedMaterial.name);
			pro.IsLocked = false;
			Assert.Equal("GroupUnlocked", plate.sharedMaterial.name);

			// the last chosen event (an open one) is where the map opens next time; an unknown one gives the root
			Program.TapMap(tc, docks);
			// Docklands is open but unpaid, and tapping it still stores it as the last choice. The
			// locked tutorial is not stored, as the next test shows.
			Assert.Equal(DocklandsGuid, PlayerPrefs.GetString("LastSelectedEventGUID", null));
			// A simulated restart: fresh engine and statics, types registered again, map loaded;
			// PlayerPrefs keep the stored GUID.
			EngineHost.Reset();
			FreshStatics();
			Program.RegisterAll();
			SceneManager.LoadScene("Tournament");
			Program.Step(3);
			Assert.Equal("Docklands", TournamentController.m_instance.m_trackTitle.text);
			Assert.Equal(Hex(DocklandsGuid).transform.position, ProgressionGlobalData.GetInstance().m_highlight.transform.position);
			PlayerPrefs.SetString("LastSelectedEventGUID", "no-such-event");
			TournamentController.ClearTournament();
			SceneManager.LoadScene("Tournament");
			Program.Step(3);
			Assert.Equal("Midtown", TournamentController.m_instance.m_trackTitle.text);
			// A pending race GUID that matches no hex also falls back to the root event.
			TournamentController.m_tournamentRaceGUID = "no-such-event";	// back from a race of an event not on the map
			SceneManager.LoadScene("Tournament");
			Program.Step(3);
			Assert.Equal("Midtown", TournamentController.m_instance.m_trackTitle.text);
		}

		[Fact]
		public void TappingAHexSelectsItShowsItsDetailsAndGlidesThere()
		{
			TournamentController tc = OpenMap();
			Camera cam = Object.FindObjectOfType<Camera>();
			CompletionEvent root = Hex(RootGuid), tutorial = Hex(TutorialGuid);
			// The camera's offset from the root at open; after a tap it should keep the same
			// offset from the tapped hex, within 0.1.
			Vector3 offset = cam.transform.position - root.transform.position;
			Transform highlight = ProgressionGlobalData.GetInstance().m_highlight.transform;

			Program.TapMap(tc, tutorial);
			Assert.Equal("Tutorial", tc.m_trackTitle.text);
			Assert.Equal("Learn to thrust, steer and brake.", tc.m_descriptionFirstParagraph.text);
			// A locked event still shows its details, and its best fields show "..." because it
			// has never been played.
			Assert.Equal(new[] { "RACE", "2", "Forward", "...", "...", "..." },
				new[] { tc.m_gameModeDescription.text, tc.m_numLapsText.text, tc.m_trackDirection.text, tc.m_bestTimeText.text, tc.m_bestLapTimeText.text, tc.m_bestPositionText.text });
			Assert.Equal(new[] { "Finish the tutorial", "Finish in the top two", "Best lap under 0:16" }, tc.m_uiStarDescriptions.Select(t => t.text));
			Assert.Same(tc.m_starOff, tc.m_awardStar1.sprite);
			Assert.Equal(tutorial.transform.position, highlight.position);
			Assert.True((cam.transform.position - (tutorial.transform.position + offset)).magnitude < 0.1f);
			Assert.Same(tc.m_buttonError, tc.m_audioSource.lastOneShotClip);	// locked
			// The locked tap left the last chosen event at the root.
			Assert.Equal(RootGuid, PlayerPrefs.GetString("LastSelectedEventGUID", null));

			Program.TapMap(tc, root);
			Assert.Same(tc.m_buttonSelect, tc.m_audioSource.lastOneShotClip);
			// The paid, open root raises no IAP dialog.
			Assert.Null(ActiveIapText(tc));

			// unpaid: the IAP dialog, unpaid or locked and unpaid
			Program.TapMap(tc, Hex(DocklandsGuid));
			Assert.Equal("DisplayText_UnPurchased", ActiveIapText(tc));
			// The dialog is cancelled so the next tap reaches the map.
			Program.Tap(tc.m_iapDialogController.m_cancelButton);
			Program.TapMap(tc, Hex(NorthSquareGuid));
			Assert.Equal("DisplayText_LockedAndUnPurchased", ActiveIapText(tc));
			Assert.Equal("North Square", tc.m_trackTitle.text);
			Assert.Equal("Reverse", tc.m_trackDirection.text);
		}

		[Fact]
		public void DraggingPansWithInertiaInsideTheBoxAndSelectsNothing()
		{
			TournamentController tc = OpenMap();
			Camera cam = Object.FindObjectOfType<Camera>();
			CompletionEvent tutorial = Hex(TutorialGuid);
			Vector3 offset = cam.transform.position - Hex(RootGuid).transform.position;
			Vector3 p = cam.WorldToScreenPoint(tutorial.transform.position);
			Vector2 from = new Vector2(p.x, p.y);

			// a drag that starts on a hex, as Unity's input module delivers it: the click comes before the end of the drag
			PointerEventData e = new PointerEventData(EventSystem.current);
			// Press and release happen at the same spot at first; only the later positions move.
			e.position = e.pressPosition = from;
			tc.OnInitializePotentialDrag(e);
			tc.OnPointerDown(e);
			Program.Step();
			Vector3 start = cam.transform.position;
			// The first step begins the drag and the rest continue it. Each step moves 40 by 30
			// pixels further, ending 240 by 180 pixels from the press.
			for (int i = 1; i <= 6; i++)
			{
				e.position = from + new Vector2(40f * i, 30f * i);
				if (i == 1)
					tc.OnBeginDrag(e);
				else
					tc.OnDrag(e);
				Program.Step();
			}
			tc.OnPointerUp(e);
			tc.OnPointerClick(e);
			// The click arrives while the drag is still active. The title staying Midtown and the
			// highlight not moving to the tutorial show that it selected nothing.
			tc.OnEndDrag(e);
			Vector3 released = cam.transform.position;
			// The camera moved by more than 0.1 toward lower x and lower z while the finger moved
			// right and up.
			Assert.True(released.x < start.x - 0.1f && released.z < start.z - 0.1f);
			// it glides on, slower and slower
			List<Vector3> at = new List<Vector3> { released };
			foreach (int frames in new[] { 15, 15, 90, 30 })
			{
				Program.Step(frames);
				at.Add(cam.transform.position);
			}
			float first = (at[1] - at[0]).magnitude, second = (at[2] - at[1]).magnitude, last = (at[4] - at[3]).magnitude;
			// Inertia: the first 15 frames cover more than 0.05, the next 15 cover less, x keeps
			// falling, and the last 30 frames, after a 90-frame wait, cover under a fifth of the
			// second span.
			Assert.True(first > 0.05f && second < first && at[2].x < at[1].x && at[1].x < at[0].x && last < second * 0.2f);
			Assert.Equal("Midtown", tc.m_trackTitle.text);
			Assert.NotEqual(tutorial.transform.position, ProgressionGlobalData.GetInstance().m_highlight.transform.position);

			// a long fling ends on the box's edge
			for (int n = 0; n < 3; n++)
				Program.DragMap(tc, new Vector2(200f, 100f), new Vector2(1200f, 700f));
			Bounds box = tc.m_cameraConstraint.bounds;
			Vector3 look = cam.transform.position - offset;
			Assert.True((box.ClosestPoint(look) - look).magnitude < 0.001f);
			// The point the camera looks at (camera minus the starting offset) lies on the box, at
			// its min x and min z corner.
			Assert.True(Mathf.Abs(look.x - box.min.x) < 0.001f && Mathf.Abs(look.z - box.min.z) < 0.001f);
		}

		[Fact]
		public void RaceSetsUpTheEventAndGoesThroughShipChoiceIntoTheLevel()
		{
			TournamentController tc = MapFromFrontEnd();
			// Back leaves the tournament
			Program.Tap(Object.FindObjectsOfType<Button>().First(b => b.name == "BackButton" && b.transform.parent.name == "TournamentUI"));
			Program.WaitUntil(() => SceneManager.GetActiveScene().name == "FrontEnd" && Program.ActivePage() != null, 3f, "the front end");
			Assert.False(TournamentController.m_isInTournament);
			FrontEndController fe = Object.FindObjectOfType<FrontEndController>();
			Assert.Same(fe.m_pageSinglePlayer, Program.ActivePage());
			Program.Tap(fe.m_pageSinglePlayer, "TournamentButton");
			Program.WaitUntil(() => SceneManager.GetActiveScene().name == "Tournament" && TournamentController.m_instance != null, 3f, "the map");
			Program.Step(2);
			tc = TournamentController.m_instance;

			// a locked event refuses, and so does an open one while it is unpaid
			foreach (string refused in new[] { TutorialGuid, DocklandsGuid })
			{
				// Both taps refuse the race with the error sound, and five frames later the scene
				// is still the map.
				Program.TapMap(tc, Hex(refused));
				Program.Tap(tc.m_raceButton);
				Assert.Same(tc.m_buttonError, tc.m_audioSource.lastOneShotClip);
				Program.Step(5);
				Assert.Equal("Tournament", SceneManager.GetActiveScene().name);
			}
			// The Docklands tap left the IAP dialog up; it is closed before the root is chosen.
			Program.Tap(tc.m_iapDialogController.m_cancelButton);

			CompletionEvent root = Hex(RootGuid);
			// With difficulty 0.75, the aggression checked below is 0.8 × 0.75 = 0.6, to four
			// decimal places.
			PlayerPrefs.SetFloat("GlobalDifficulty", 0.75f);
			root.m_gameSubName = "Sub";
			Program.TapMap(tc, root);
			tc.m_raceButton.onClick.Invoke();	// what it sets, before the front end starts
			// Track, direction, mode, sub-mode, two laps, Missile both forced and as the vehicle
			// weapon, and weapon choice turned off.
			Assert.Equal(new object[] { ID.Level_DownTown_A_, true, CompletionEvent.GameMode.RACE, "Sub", 2, WeaponManager.WeaponType.Missile, WeaponManager.WeaponType.Missile, false },
				new object[] { PersistentData.m_frontEndTrackName, PersistentData.FrontEndTrackForwardDirection, PersistentData.m_frontEndGameMode, PersistentData.m_frontEndSubGameMode,
				PersistentData.m_frontEndNumLaps, PersistentData.m_tournamentForcedWeapon, PersistentData.m_vehicleWeapons, PersistentData.m_frontEndAllowWeaponSelect });
			Assert.Equal(0.8f * 0.75f, PersistentData.m_frontEndAIAggression, 4);
			// The event's competitor and time-difficulty objects are handed over by reference, not
			// copied.
			Assert.Same(root.m_competitors, PersistentData.m_competitors);
			Assert.Same(root.m_timeDifficulty, PersistentData.m_selectedEventTimeDifficulty);

			Program.WaitUntil(() => SceneManager.GetActiveScene().name == "FrontEnd" && Program.ActivePage() != null, 3f, "ship choice");
			fe = Object.FindObjectOfType<FrontEndController>();
			Assert.Same(fe.m_pageVehicle_Shell, Program.ActivePage());
			List<string> pages = new List<string>();
			// From the ship page, Next shows only the livery page; the livery's Next starts the
			// level, so just one page is recorded.
			Program.Tap(fe.m_pageVehicle_Shell, "NextButton");
			pages.Add(Program.ActivePage().name);
			Program.Tap(fe.m_pageVehicle_Livery, "NextButton");
			Program.WaitUntil(() => RaceController.m_globalController != null && SceneManager.GetActiveScene().name == "Level_Downtown_A_", 5f, "the level");
			Assert.Equal(new[] { fe.m_pageVehicle_Livery.name }, pages);
			Assert.Equal(2, RaceController.m_globalController.GetNumLaps());
			// The flag stays set during the race, so its results go back to the map.
			Assert.True(TournamentController.m_isInTournament);
			// the front end restored the player's last weapon choice; the event's forced weapon is raced
			Assert.Equal(WeaponManager.WeaponType.Missile, RaceController.m_globalController.GetPlayer1().Physics.GetPlayersPreferedWeapon());
		}

		[Fact]
		public void ComingBackFromTheRaceAwardsStarsUnlocksAndKeepsProgress()
		{
			TournamentController tc = MapFromFrontEnd();
			Program.TapMap(tc, Hex(RootGuid));
			Program.Tap(tc.m_raceButton);
			Program.WaitUntil(() => Program.ActivePage() != null, 3f, "ship choice");
			FrontEndController fe = Object.FindObjectOfType<FrontEndController>();
			Program.Tap(fe.m_pageVehicle_Shell, "NextButton");
			Program.Tap(fe.m_pageVehicle_Livery, "NextButton");
			Program.WaitUntil(() => RaceController.m_globalController != null && SceneManager.GetActiveScene().name == "Level_Downtown_A_", 5f, "the level");
			Assert.True(Program.Race());
			int pos = TournamentController.m_racePosition;
			float time = TournamentController.m_totalRaceTime, lap = TournamentController.m_bestLapTime;
			Assert.InRange(pos, 1, 3);
			// Bit 0 is always set because position 1 to 3 was asserted, bit 1 means a win, and bit
			// 2 means a race under 30 seconds. For example, second place in 28 s gives 1 | 0 | 4 =
			// 5.
			int stars = 1 | (pos == 1 ? 2 : 0) | (time < 30f ? 4 : 0);

			UIController ui = Object.FindObjectOfType<UIController>();
			Program.Tap(ui.m_exitButton.GetComponent<Button>());
			Program.WaitUntil(() => SceneManager.GetActiveScene().name == "Tournament" && TournamentController.m_instance != null, 5f, "the map");
			tc = TournamentController.m_instance;
			CompletionEvent root = Hex(RootGuid);
			Assert.Equal("Midtown", tc.m_trackTitle.text);
			Assert.Equal(1, root.m_userNumPlayed);
			Assert.Equal(pos, root.m_userBestPosition);
			Assert.Equal(time, root.m_userBestRaceTime);
			Assert.Equal(lap, root.m_userBestLapTime);
			Assert.Equal(new[] { RaceController.TimeToString(time), RaceController.TimeToString(lap), pos.ToString() },
				new[] { tc.m_bestTimeText.text, tc.m_bestLapTimeText.text, tc.m_bestPositionText.text });
			Assert.Equal(new[] { tc.m_starOn, (stars & 2) != 0 ? tc.m_starOn : tc.m_starOff }, new[] { tc.m_awardStar1.sprite, tc.m_awardStar2.sprite });
			Assert.False(Hex(TutorialGuid).IsLocked);
			Assert.False(Hex(ParkRowGuid).IsLocked);
			// The hex's own star stays off until its effect has played.
			Assert.Equal("StarOff", root.m_star1.sharedMaterial.name);	// until the fanfare

			// stars dialog: the three conditions with new / off icons
			ModalDialogController m = Modal();
			Assert.Equal("You got some star awards!", m.m_title.text);
			Assert.Equal(new[] { "Finish in the top three", "Win the race", "Finish the race in under 0:30" }, Lines(m));
			// One icon per condition in bit order: StarNew where the bit is set, StarOff
			// otherwise.
			Assert.Equal(Enumerable.Range(0, 3).Select(i => (stars & (1 << i)) != 0 ? "StarNew" : "StarOff"), Icons(m));

			// unlocks dialog: the new items with thumbnails and kinds
			Program.Tap(m.m_button);
			m = Modal();
			Assert.Equal("You unlocked new items!", m.m_title.text);
			// Number of stars won, for example 5 gives 2. One star unlocks the livery, two add the
			// Downtown B level, and three add the missile; each item is listed as its name and
			// then its kind.
			int count = (stars & 1) + ((stars >> 1) & 1) + ((stars >> 2) & 1);
			List<string> expected = new List<string> { "HovTech-X2 Custom Paint", "Livery" };
			if (count >= 2) expected.AddRange(new[] { UnlockDB.GetItem(ID.Level_DownTown_B_).displayName, "Level" });
			if (count >= 3) expected.AddRange(new[] { UnlockDB.GetItem(ID.Weapon_Missile).displayName, "Weapon" });
			Assert.Equal(expected, Lines(m));
			Assert.All(m.m_content.GetComponentsInChildren<Image>(), i => Assert.NotNull(i.sprite));
			Assert.True(UnlockDB.IsUnlocked(ID.HoverCar_A_Diffuse_Liv02));
			// The display list is empty once the dialog has shown it.
			Assert.Empty(UnlockDB.m_displayToUser);

			// then each new star gets its effect, one after another
			Program.Tap(m.m_button);
			Assert.Null(Modal());
			List<int> effects = new List<int>();
			// Counts star effects after 0.6 s and then every second. The expected counts are 1, 2,
			// 3, 4 capped at the number of stars, so with two stars they are 1, 2, 2, 2.
			for (int i = 0; i < 4; i++)
			{
				TestGame.Seconds(i == 0 ? 0.6f : 1f);
				effects.Add(Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("StarWonEffect")));
			}
			Assert.Equal(Enumerable.Range(1, 4).Select(n => Math.Min(n, count)), effects);
			Assert.Equal((stars & 1) != 0 ? "StarOn" : "StarOff", root.m_star1.sharedMaterial.name);
			Assert.Equal((stars & 4) != 0 ? "StarOn" : "StarOff", root.m_star3.sharedMaterial.name);

			// the next start shows it all from progress.dat
			Assert.True(File.Exists(TournamentController.GetFilePath()));
			// A second start on the same folder reads progress.dat and shows no dialogs again.
			tc = MapFromFrontEnd(true);
			root = Hex(RootGuid);
			Assert.Equal(1, root.m_userNumPlayed);
			Assert.Equal(time, root.m_userBestRaceTime);
			Assert.Equal("StarOn", root.m_star1.sharedMaterial.name);
			Assert.False(Hex(ParkRowGuid).IsLocked);
			// Park Row shows the same offset the mode loop gave TIME_TRIAL, now that it is open.
			Assert.Equal(0.25f, IconX(Hex(ParkRowGuid)));
			Assert.Null(Modal());
		}

		[Fact]
		public void PurchaseChangeRefreshesEveryHexAndGroup()
		{
			TournamentController tc = OpenMap();
			IAP iap = Object.FindObjectOfType<IAP>();
			CompletionEvent root = Hex(RootGuid);
			MeshRenderer[] plates = Object.FindObjectsOfType<CompletionGroup>().Select(g => g.transform.Find("GroupPlate").GetComponent<MeshRenderer>()).ToArray();
			// Plate materials are cleared first, so the check below proves the refresh set them
			// again.
			foreach (MeshRenderer r in plates)
				r.sharedMaterial = null;
			Assert.Equal(0.125f, IconX(root));

			// the purchase of None goes (as a refund would): the IAP asks for a UI update
			UnlockDB.RemovePurchase(UnlockDB.InAppPurchaseID.None);
			// Sets the IAP's private update flag by reflection, and one frame lets the map act on
			// it and clear it.
			typeof(IAP).GetField("m_uiMustUpdate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(iap, true);
			Program.Step();
			Assert.False(iap.MustUpdateUI());
			// The root now shows the unpaid offset (as Docklands did) with its stars hidden, and
			// the tutorial shows the locked-and-unpaid offset.
			Assert.Equal(0.375f, IconX(root));
			Assert.False(root.m_star1.gameObject.activeSelf);
			Assert.Equal(0.875f, IconX(Hex(TutorialGuid)));
			Assert.Equal(new[] { "GroupLocked", "GroupUnlocked" }, plates.Select(r => r.sharedMaterial.name).OrderBy(s => s));
		}

		/// <summary>
		/// Builds a program from mixed parts. An opcode goes in as one byte, an int goes through
		/// PushInteger, and anything else must be a boxed byte, because the unboxing cast fails for
		/// other types.
		/// </summary>
		static byte[] Code(params object[] parts)
		{
			List<byte> code = new List<byte>();
			foreach (object p in parts)
			{
				if (p is Op o)
					code.Add((byte)o);
				else if (p is int v)
					AwardProgram.PushInteger(code, v);
				else
					code.Add((byte)p);
			}
			return code.ToArray();
		}

		// Each opcode (ints are pushed with PushInteger, bytes as they are); the event's values: lap 29.9 (truncated),
		// race +inf (clamped), position 2, weapon pads 0x01020304 (big-endian 01 02 03 04), speed-up pads 7, targets 9.
		[Theory]
		[InlineData(true, 12, 10, Op.Pop2_OR_Push1, 14, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(true, 12, 10, Op.Pop2_XOR_Push1, 6, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(true, 12, 10, Op.Pop2_AND_Push1, 8, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(true, 3, 2, Op.Pop2_Cmp_GT_Push1)]
		[InlineData(false, 2, 3, Op.Pop2_Cmp_GT_Push1)]
		[InlineData(true, 2, 2, Op.Pop2_Cmp_GTE_Push1)]
		[InlineData(false, 1, 2, Op.Pop2_Cmp_GTE_Push1)]
		[InlineData(true, 2, 3, Op.Pop2_Cmp_LT_Push1)]
		[InlineData(false, 3, 3, Op.Pop2_Cmp_LT_Push1)]
		[InlineData(true, 3, 3, Op.Pop2_Cmp_LTE_Push1)]
		[InlineData(false, 4, 3, Op.Pop2_Cmp_LTE_Push1)]
		[InlineData(true, -5, -5, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(false, 0)]
		[InlineData(true, Op.PushMaxWeaponPadsHit, Op.PushInteger, (byte)1, (byte)2, (byte)3, (byte)4, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(false, Op.PushMaxWeaponPadsHit, Op.PushInteger, (byte)4, (byte)3, (byte)2, (byte)1, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(true, Op.PushBestLapTime, 29, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(true, Op.PushBestRaceTime, int.MaxValue - 7, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(true, Op.PushBestRacePosition, 2, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(true, Op.PushMaxSpeedupPadsHit, 7, Op.Pop2_Cmp_EQ_Push1)]
		[InlineData(true, Op.PushMaxTargetsDamaged, 9, Op.Pop2_Cmp_EQ_Push1)]
		public void AwardProgramsRunOnTheStack(bool result, params object[] parts)
		{
			TestGame.NewDataDir();
			// A bare event object holds the stored bests that the Push opcodes read.
			CompletionEvent evt = new GameObject("Event").AddComponent<CompletionEvent>();
			evt.m_userBestLapTime = 29.9f;
			evt.m_userBestRaceTime = float.PositiveInfinity;
			evt.m_userBestPosition = 2;
			evt.m_userBestWeaponPadsHit = 0x01020304;
			evt.m_userBestSpeedUpPadsHit = 7;
			evt.m_userBestTargetsDamaged = 9;
			Assert.Equal(result, (bool)Call("RunProgram", Code(parts), evt));
		}

		[Fact]
		public void AwardProgramErrorsAndClampingGiveFalseOrLimits()
		{
			TestGame.NewDataDir();
			CompletionEvent evt = new GameObject("Event").AddComponent<CompletionEvent>();
			evt.m_guid = "evt-guid";
			string log = TestGame.Logged(() => {
				// An empty program and a null one both return false and log the not-compiled
				// message.
				Assert.False((bool)Call("RunProgram", new byte[0], evt));
				Assert.False((bool)Call("RunProgram", null, evt));
			});
			// The message appears exactly twice: splitting on it gives one piece more than the
			// number of matches.
			Assert.Equal(2, log.Split("Programs have not been commpiled for event evt-guid").Length - 1);
			// A one-byte program that leaves nothing on the stack returns false and logs the
			// empty-stack message.
			log = TestGame.Logged(() => Assert.False((bool)Call("RunProgram", new byte[] { 99 }, evt)));
			Assert.Contains("Stack is empty running program for event evt-guid", log);
			// RangeCheck truncates toward zero and clamps to ±(int.MaxValue − 7): negative
			// infinity gives the negative limit, 3e9 the positive one, and −12.7 gives −12.
			Assert.Equal(-(int.MaxValue - 7), (int)Call("RangeCheck", float.NegativeInfinity));
			Assert.Equal(int.MaxValue - 7, (int)Call("RangeCheck", 3e9f));
			Assert.Equal(-12, (int)Call("RangeCheck", -12.7f));
		}

		static Dictionary<string, object[]> Records(string path)
		{
			Dictionary<string, object[]> recs = new Dictionary<string, object[]>();
			using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
			{
				// Layout: an int32 version (2), a string, then records to the end of the file.
				// Each record is a GUID string, an int32 play count, a byte best position, the
				// race and lap times as floats, two flags, and three int32s.
				Assert.Equal(2, r.ReadInt32());
				r.ReadString();
				while (r.BaseStream.Position < r.BaseStream.Length)
					recs[r.ReadString()] = new object[] { r.ReadInt32(), r.ReadByte(), r.ReadSingle(), r.ReadSingle(), r.ReadBoolean(), r.ReadBoolean(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32() };
			}
			return recs;
		}

		// Results handed back as the race does, then the map comes back.
		static TournamentController ComeBack(string guid, int pos, float time, float lap, bool complete)
		{
			TournamentController.m_tournamentRaceGUID = guid;
			// Weapon pads, speed-up pads and targets are all passed as zero, and the race GUID set
			// above tells the map which event the results belong to.
			TournamentController.ReturnResults(pos, time, lap, 0, 0, 0);
			PersistentData.m_raceComplete = complete;
			// Reloading the scene makes the map take in the returned results, as it would after a
			// real race.
			SceneManager.LoadScene("Tournament");
			Program.Step(2);
			return TournamentController.m_instance;
		}

		[Fact]
		public void StarsOpenNextEventsAndUnlockItemsByCount()
		{
			OpenMap();
			// no star: played, nothing opens
			ComeBack(RootGuid, 5, 50f, 24f, true);
			Assert.Equal(1, Hex(RootGuid).m_userNumPlayed);
			Assert.True(Hex(TutorialGuid).IsLocked);
			Assert.Null(Modal());

			// one star: next events open, the one-star unlock only
			ComeBack(RootGuid, 2, 40f, 20f, true);
			Assert.False(Hex(TutorialGuid).IsLocked);
			Assert.False(Hex(ParkRowGuid).IsLocked);
			Assert.Equal(new[] { "StarNew", "StarOff", "StarOff" }, Icons(Modal()));
			Assert.Equal(new[] { ID.HoverCar_A_Diffuse_Liv02 }, UnlockDB.m_displayToUser);
			Assert.False(UnlockDB.IsUnlocked(ID.Level_DownTown_B_));

			// all three: bests are the best of both, already won stars show on
			ComeBack(RootGuid, 1, 29f, 21f, true);
			CompletionEvent root = Hex(RootGuid);
			// Bests merge across races: position 1 and time 29 from this run, lap min(20, 21) = 20
			// from the earlier one, and three plays.
			Assert.Equal(new object[] { 3, 1, 29f, 20f }, new object[] { root.m_userNumPlayed, root.m_userBestPosition, root.m_userBestRaceTime, root.m_userBestLapTime });
			Assert.Equal(new[] { "StarOn", "StarNew", "StarNew" }, Icons(Modal()));
			Assert.True(UnlockDB.IsUnlocked(ID.Level_DownTown_B_) && UnlockDB.IsUnlocked(ID.Weapon_Missile));
			Program.Tap(Modal().m_button);
			// Six lines, an item name and its kind for each unlock listed.
			Assert.Equal(6, Lines(Modal()).Length);	// the unlocks not yet shown, with these
			Program.Tap(Modal().m_button);

			// a race not completed changes nothing; a hidden next event stays hidden and locked
			ComeBack(RootGuid, 8, 10f, 5f, false);
			Assert.Equal(new[] { 3, 1 }, new[] { Hex(RootGuid).m_userNumPlayed, Hex(RootGuid).m_userBestPosition });
			Assert.Null(Modal());
			ComeBack(NorthSquareGuid, 3, 60f, 30f, true);
			// North Square's star opens the events after it, but Grove stays hidden and locked.
			Assert.True(Hex(GroveGuid).IsLocked && Hex(GroveGuid).IsHidden);
			Assert.Equal(1, (int)Call("GetStarsAwarded", Hex(NorthSquareGuid)));
			Assert.Equal(3, (int)Call("CountBits", 7));
		}

		[Fact]
		public void ProgressFileRoundTripUnlockAllAndClearProgress()
		{
			OpenMap();
			ComeBack(RootGuid, 2, 40f, 20f, true);
			string path = TournamentController.GetFilePath();
			Dictionary<string, object[]> recs = Records(path);
			Assert.Equal(6, recs.Count);
			// The record after one race: played 1, position 2, race 40, lap 20, both flags off,
			// and the three counts zero.
			Assert.Equal(new object[] { 1, (byte)2, 40f, 20f, false, false, 0, 0, 0 }, recs[RootGuid]);
			// An event never played stores position 255 and infinite times.
			Assert.Equal(new object[] { 0, (byte)255, float.PositiveInfinity, float.PositiveInfinity, false, false, 0, 0, 0 }, recs[ParkRowGuid]);
			Assert.Equal(new object[] { 0, (byte)255, float.PositiveInfinity, float.PositiveInfinity, true, true, 0, 0, 0 }, recs[GroveGuid]);

			// UnlockAll opens every record in the file, also one of another scene; the next start shows it
			using (FileStream f = new FileStream(path, FileMode.Append))
			using (BinaryWriter w = new BinaryWriter(f))
			{
				// Appends a locked and hidden record for a GUID not on the map. UnlockAll clears
				// both flags and leaves every other field as it was.
				w.Write("other-scene-event"); w.Write(4); w.Write((byte)1); w.Write(9f); w.Write(3f); w.Write(true); w.Write(true); w.Write(1); w.Write(2); w.Write(3);
			}
			TournamentController.UnlockAll();
			Assert.Equal(new object[] { 4, (byte)1, 9f, 3f, false, false, 1, 2, 3 }, Records(path)["other-scene-event"]);
			// Cleared and reloaded, so the map builds its state again from the rewritten file.
			TournamentController.ClearTournament();
			SceneManager.LoadScene("Tournament");
			Program.Step(2);
			Assert.All(Object.FindObjectsOfType<CompletionEvent>(), e => Assert.False(e.IsLocked || e.IsHidden));
			Assert.Equal(1, Hex(RootGuid).m_userNumPlayed);
			// Unlocking keeps the stats already earned, such as the lap time of 20.
			Assert.Equal(20f, Hex(RootGuid).m_userBestLapTime);

			TournamentController.ClearProgress();
			// ClearProgress deletes the file; after a reload, the first locks and the zero play
			// counts are back.
			Assert.False(File.Exists(path));
			TournamentController.ClearTournament();
			SceneManager.LoadScene("Tournament");
			Program.Step(2);
			Assert.True(Hex(TutorialGuid).IsLocked);
			Assert.Equal(0, Hex(RootGuid).m_userNumPlayed);
		}
	}
}
