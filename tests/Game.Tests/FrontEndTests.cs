/*
 * Drives the front-end scene end to end: each test boots it with Boot, presses controls with
 * Program.Tap or by raising a control's own events, advances frames with Program.Step, then checks
 * the active page, PersistentData fields, saved player prefs and on-screen components. Every test
 * calls Boot first, because game statics live on across scene loads and earlier tests in the same
 * process. Booting again with fresh false keeps the save folder, which is how the tests check that
 * a value survives a restart. ButtonOn, DisplayShip and AssertOn find controls, the shown ship and
 * the highlight position for the assertions.
 */
using System;
using System.Globalization;
using System.IO;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ID = UnlockDB.UnlockableID;

namespace Game.Tests
{
	// The front end's jobs, each started as a player starts it (a button's onClick, a slider's value change, the name
	// field's end of edit) on the example's FrontEnd scene.
	public class FrontEndTests
	{
		// A start of the program: on a new save folder when fresh (else the one in use, as a restart), with the game's
		// statics as a new process has them.
		static FrontEndController Boot(bool fresh, bool welcome = false)
		{
			// A fresh boot gets a new data folder, so saved prefs start empty; a restart only
			// resets the engine host, so everything written to the folder before is read back.
			if (fresh)
				TestGame.NewDataDir();
			else
				EngineHost.Reset();
			// Each of these statics outlives a scene load, so all are set back to their start
			// values here, or a choice made in one test would show up in the next.
			PersistentData.m_firstRun = true;
			PersistentData.m_pageToEnter = FrontEndController.PageHop.None;
			PersistentData.m_lastSelectedVehicle = ID.None;
			PersistentData.m_lastSelectedWeapon = ID.None;
			PersistentData.m_lastSelectedTrack = ID.None;
			// These fields are set through TestGame.SetStatic by name rather than assigned
			// directly; clearing the two unlock tables makes UnlockDB build them again from the
			// current save folder.
			TestGame.SetStatic(typeof(PersistentData), "m_lastSelectedLivery", null);
			TestGame.SetStatic(typeof(UnlockDB), "m_unlockDB", null);
			TestGame.SetStatic(typeof(UnlockDB), "m_purchaseDB", null);
			UnlockDB.m_unlockAll = false;
			TournamentController.m_isInTournament = false;
			// The welcome page is turned off on fresh boots unless the caller asks for it, so most
			// tests start on the single-player page.
			if (fresh && !welcome)
				PersistentData.SetPlayerPrefs_ShowWelcomeScreen(false);
			Program.RegisterAll();
			SceneManager.LoadScene("FrontEnd");
			// Two frames are stepped before the lookup so the newly loaded scene's objects exist
			// when FindObjectOfType runs.
			Program.Step(2);
			return UnityEngine.Object.FindObjectOfType<FrontEndController>();
		}

		static Button ButtonOn(GameObject page, string name)
		{
			// Passing true includes inactive children, so a button on a hidden page is still
			// found; the first button with a matching name is returned, or null if none matches.
			return Array.Find(page.GetComponentsInChildren<Button>(true), b => b.name == name);
		}

		static GameObject DisplayShip(FrontEndController fe)
		{
			// The shown ship sits under the vehicle-select marker if that marker has a child, and
			// otherwise under the livery marker; GetChild(0) throws when the livery marker is
			// empty too.
			Transform m = fe.m_vehicleMarker_VehicleSelect.childCount > 0 ? fe.m_vehicleMarker_VehicleSelect : fe.m_vehicleMarker_LiverySelect;
			return m.GetChild(0).gameObject;
		}

		static void AssertOn(GameObject item, MenuHighlightDefinition highlight)
		{
			// The highlight counts as on the item when their world positions are less than 0.5
			// units apart; callers step 30 frames first so the highlight has time to settle.
			Assert.True(Vector3.Distance(item.transform.position, highlight.transform.position) < 0.5f, "highlight on " + item.name);
		}

		static void ToShipPage(FrontEndController fe)
		{
			// Quick race is the way into the ship page; the assertion stops the test early if the
			// tap led somewhere else.
			Program.Tap(fe.m_pageSinglePlayer, "QuickRaceButton");
			Assert.Same(fe.m_pageVehicle_Shell, Program.ActivePage());
		}

		[Fact]
		public void FirstStartShowsTheWelcomePageUntilTheOptionsPageIsLeft()
		{
			FrontEndController fe = Boot(true, true);
			Assert.Same(fe.m_pageFirstRun, Program.ActivePage());
			// RunCount is 1 after the first start and 2 after the restart below, which shows it is
			// saved and incremented on each boot.
			Assert.Equal(1, PlayerPrefs.GetInt("RunCount", 0));
			Program.Tap(fe.m_pageFirstRun, "OptionsButton");
			Assert.Same(fe.m_pageOptions, Program.ActivePage());
			Program.Tap(fe.m_pageOptions, "BackButton");
			Assert.Same(fe.m_pageSinglePlayer, Program.ActivePage());

			// The restart goes straight to the single-player page, so leaving Options once is
			// enough to stop the welcome page from coming back.
			fe = Boot(false);
			Assert.Same(fe.m_pageSinglePlayer, Program.ActivePage());
			Assert.Equal(2, PlayerPrefs.GetInt("RunCount", 0));
		}

		[Fact]
		public void OptionsKeepTheirValuesAcrossARestartAndNameTheRacer()
		{
			FrontEndController fe = Boot(true);
			Program.Tap(fe.m_pageSinglePlayer, "OptionsButton");
			Assert.Same(fe.m_pageOptions, Program.ActivePage());
			// Setting a slider's value raises onValueChanged, so the options page reacts just as
			// it would to a drag.
			fe.m_difficultySlider.value = 0.66f;
			fe.m_musicVolumeSlider.value = 0.25f;
			fe.m_sfxVolumeSlider.value = 0f;
			fe.m_playerNameInputField.text = "Zed";
			// Setting the field's text does not raise end of edit, so the event is invoked by
			// hand, as when the player confirms the name.
			fe.m_playerNameInputField.onEndEdit.Invoke("Zed");
			Program.Step(2);
			// A value of 0.66 snaps up to the 0.75 step, which is labelled Hard-ish.
			Assert.Equal(0.75f, fe.m_difficultySlider.value);
			Assert.Equal("Hard-ish", fe.m_difficultyValue.text);
			Assert.Equal("25%", fe.m_musicVolumeValue.text);
			Assert.Equal("0%", fe.m_sfxVolumeValue.text);
			// Music at 0.25 is written to the mixer as 20·log10(0.25), about -12.04 dB, checked to
			// three decimals; a value of zero is written as -144 dB.
			Assert.Equal(20f * (float)Math.Log10(0.25), TestGame.Mixer("MusicVolume"), 3);
			Assert.Equal(-144f, TestGame.Mixer("SfxVolume"));

			// After the restart the sliders, labels, mixer levels and name are all restored from
			// the saved values.
			fe = Boot(false);
			Assert.Equal(0.75f, fe.m_difficultySlider.value);
			Assert.Equal("Hard-ish", fe.m_difficultyValue.text);
			Assert.Equal(0.25f, fe.m_musicVolumeSlider.value);
			Assert.Equal("25%", fe.m_musicVolumeValue.text);
			Assert.Equal(0f, fe.m_sfxVolumeSlider.value);
			Assert.Equal(20f * (float)Math.Log10(0.25), TestGame.Mixer("MusicVolume"), 3);
			Assert.Equal(-144f, TestGame.Mixer("SfxVolume"));
			Assert.Equal("Zed", fe.m_playerNameInputField.text);

			fe.SetUIMode("quickrace");
			Program.Step(2);
			fe.SetTrack(ID.Level_DownTown_A_);
			fe.PlayGame();
			// The wait allows up to five seconds for both the race controller and the level scene
			// to appear, and names the level in the failure message.
			Program.WaitUntil(() => RaceController.m_globalController != null && SceneManager.GetActiveScene().name == "Level_Downtown_A_", 5f, "the level");
			Program.Step();
			// The saved name reaches the first player's racer in the race.
			Assert.Equal("Zed", RaceController.m_globalController.GetPlayer1().m_racerName);
		}

		[Fact]
		public void CreditsShowInTheModalDialogLineUnderLineCentredAndClose()
		{
			FrontEndController fe = Boot(true);
			Program.Tap(fe.m_pageSinglePlayer, "CreditsButton");
			ModalDialogController d = fe.m_modalDialog;
			Assert.True(d.gameObject.activeInHierarchy);
			Assert.Equal("Credits", d.m_title.text);
			Text[] lines = d.m_content.GetComponentsInChildren<Text>();
			// The empty strings are blank spacer lines, so the credits form two groups separated
			// by a gap, followed by a closing line.
			Assert.Equal(new[] { "Sam Rivers", "Art, Design, Sound and Music.", "", "Jordan Hale", "Code, Design, Sound and Music.", "",
				"A big thank you to all our supporters and helpers." }, Array.ConvertAll(lines, t => t.text));
			Vector3 centre = d.transform.position;
			for (int i = 0; i < lines.Length; i++)
			{
				// Each line is checked to be centred on the dialog horizontally and exactly 40
				// units below the line above.
				Assert.Equal(centre.x, lines[i].transform.position.x, 2);
				if (i > 0)
					Assert.Equal(40f, lines[i - 1].transform.position.y - lines[i].transform.position.y, 2);
			}
			// The block is centred vertically: with 7 lines it spans 6 × 40 = 240 units, so the
			// first line sits 120 above the dialog centre and the last 120 below.
			Assert.Equal(centre.y, (lines[0].transform.position.y + lines[lines.Length - 1].transform.position.y) * 0.5f, 2);

			// The dialog's single button closes it.
			Program.Tap(d.m_button);
			Assert.False(d.gameObject.activeInHierarchy);
		}

		[Fact]
		public void NavigationGoesToThePagesBackAndOut()
		{
			FrontEndController fe = Boot(true);
			// Starting in RACE with weapon choice off shows that quick race itself switches the
			// mode to COMBAT_RACE and shows the weapon panel.
			PersistentData.m_frontEndGameMode = CompletionEvent.GameMode.RACE;
			PersistentData.m_frontEndAllowWeaponSelect = false;
			Program.Tap(fe.m_pageSinglePlayer, "QuickRaceButton");
			Assert.Same(fe.m_pageVehicle_Shell, Program.ActivePage());
			Assert.Equal(CompletionEvent.GameMode.COMBAT_RACE, PersistentData.m_frontEndGameMode);
			Assert.True(fe.m_weaponSelectPanel.activeInHierarchy);
			Program.Tap(fe.m_pageVehicle_Shell, "NextButton");
			Assert.Same(fe.m_pageVehicle_Livery, Program.ActivePage());
			Program.Tap(fe.m_pageVehicle_Livery, "BackButton");
			Assert.Same(fe.m_pageVehicle_Shell, Program.ActivePage());
			Program.Tap(fe.m_pageVehicle_Shell, "BackButton");
			Assert.Same(fe.m_pageSinglePlayer, Program.ActivePage());

			Program.Tap(fe.m_pageSinglePlayer, "OptionsButton");
			Assert.Same(fe.m_pageOptions, Program.ActivePage());
			Program.Tap(fe.m_pageOptions, "BackButton");
			Assert.Same(fe.m_pageSinglePlayer, Program.ActivePage());

			// A leftover tournament id is set so the test can check that entering the tournament
			// map clears it to an empty string.
			TournamentController.m_tournamentRaceGUID = "some event";
			Program.Tap(fe.m_pageSinglePlayer, "TournamentButton");
			Program.WaitUntil(() => SceneManager.GetActiveScene().name == "Tournament", 2f, "the tournament map");
			Assert.Equal(string.Empty, TournamentController.m_tournamentRaceGUID);
			Program.Step(2);

			// The tournament scene replaced the front end, so a fresh boot is needed before
			// quitting.
			fe = Boot(true);
			ButtonOn(fe.m_pageSinglePlayer, "QuitButton").onClick.Invoke();
			// The quit request is delayed: it has not happened after 0.3 s but has happened after
			// 0.6 s in total; the host is reset afterwards so the flag does not carry into other
			// tests.
			EngineHost.Step(0.3f);
			Assert.False(EngineHost.QuitRequested);
			EngineHost.Step(0.3f);
			Assert.True(EngineHost.QuitRequested);
			EngineHost.Reset();
		}

		[Fact]
		public void ShipChoiceShowsTheShipItsPhysicsLiveriesAndStats()
		{
			FrontEndController fe = Boot(true);
			// Unlocking the second livery without buying it gives the icon row a mix of states for
			// the loop below to check.
			UnlockDB.Unlock(ID.HoverCar_A_Diffuse_Liv02, false);
			ToShipPage(fe);
			// A saved livery for the ship is what the tap restores as the current livery.
			PersistentData.SetLastSelectedLiveryForVehicle(ID.HoverCar_A_, ID.HoverCar_A_Diffuse_Liv01);
			Program.Tap(fe.m_pageVehicle_Shell, "Ship_" + ID.HoverCar_A_);

			Assert.Equal(ID.HoverCar_A_, PersistentData.m_vehicleShell);
			Assert.StartsWith("HoverCar_A_PREFAB", DisplayShip(fe).name);
			// The physics preset chosen for the ship lists that ship as its preferred shell.
			Assert.Equal(ID.HoverCar_A_, WipeoutPhysics.m_presetNameToData[PersistentData.m_vehiclePhysics].m_preferedVehicleShell);
			// The icons show the ship's liveries in the same order as the unlock table's livery
			// list for that ship.
			Assert.Equal(UnlockDB.m_vehicleToLiveryMap[ID.HoverCar_A_], Array.ConvertAll(fe.m_liveryIcons, i => i.m_liveryId));
			for (int i = 0; i < 6; i++)
			{
				LiveryImageLoader icon = fe.m_liveryIcons[i];
				// Each icon's sprite comes from the thumbnail path held for its livery under
				// VEHICLES/.
				Assert.StartsWith(UnlockDB.GetItem(icon.m_liveryId).GetThumbnailPath(), "VEHICLES/" + icon.GetComponent<Image>().sprite.name);
				// Expected overlays: the first two icons have none, the third shows the purchase
				// icon, the last three show purchased-but-locked, and no icon shows the padlock.
				Assert.Equal(i >= 3, icon.m_purchaseButLockedIcon.activeSelf);
				Assert.Equal(i == 2, icon.m_purchaseIcon.activeSelf);
				Assert.False(icon.m_padlock.activeSelf);
			}
			Assert.Equal(ID.HoverCar_A_Diffuse_Liv01, PersistentData.m_vehicleLiveryIndex);
			Program.Step(30);
			AssertOn(ButtonOn(fe.m_pageVehicle_Shell, "Ship_" + ID.HoverCar_A_).gameObject, fe.m_vehicleSelectionHighlight);
			// Each ship shows its own stats panel: the first ship the first panel, the speed ship
			// the third.
			Assert.Equal(new[] { true, false, false }, Array.ConvertAll(fe.m_shipStats, s => s.activeSelf));

			Program.Tap(fe.m_pageVehicle_Shell, "Ship_" + ID.HoverCar_Speed_);
			Assert.Equal(new[] { false, false, true }, Array.ConvertAll(fe.m_shipStats, s => s.activeSelf));

			// A device with a comma decimal separator reads the same presets.
			CultureInfo culture = CultureInfo.CurrentCulture;
			// A comma-decimal culture is set only around the preset load; the finally block
			// restores the culture even if loading throws, so other tests keep their culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				WipeoutPhysics.LoadPresets();
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			WipeoutPhysics.Data a = WipeoutPhysics.m_presetNameToData["HoverCar_A_"];
			// The values read as 0.25 and 8.45 and not as numbers a hundred or a thousand times
			// larger, so the preset parsing does not depend on the current culture.
			Assert.Equal(new[] { 0.25f, 8.45f }, new[] { a.m_steerSpinUp, a.m_groundEffectFadeOff.keys[0].value });
		}

		[Fact]
		public void LiveryAndWeaponChoiceAreKeptForTheRace()
		{
			FrontEndController fe = Boot(true);
			ToShipPage(fe);
			Program.Tap(fe.m_pageVehicle_Shell, "Weapon_" + ID.Weapon_MachineGun);
			Assert.Equal(WeaponManager.WeaponType.MachineGun, PersistentData.m_vehicleWeapons);
			Assert.Equal(ID.Weapon_MachineGun, PersistentData.m_lastSelectedWeapon);
			// With the weapon cleared, SetVehicleWeapons brings back the last chosen weapon,
			// whether it is given ID.None or a ship id.
			PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.None;
			fe.SetVehicleWeapons(ID.None);
			Assert.Equal(WeaponManager.WeaponType.MachineGun, PersistentData.m_vehicleWeapons);
			PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.None;
			fe.SetVehicleWeapons(ID.HoverCar_A_);
			Assert.Equal(WeaponManager.WeaponType.MachineGun, PersistentData.m_vehicleWeapons);
			Assert.Equal(ID.Weapon_MachineGun, PersistentData.m_lastSelectedWeapon);

			Program.Tap(fe.m_pageVehicle_Shell, "NextButton");
			Assert.Same(fe.m_pageVehicle_Livery, Program.ActivePage());
			// The icons are named from Livery_1, so this picks the first livery.
			Program.Tap(fe.m_pageVehicle_Livery, "Livery_1");
			Assert.Equal(ID.HoverCar_A_Diffuse_Liv01, PersistentData.m_vehicleLiveryIndex);
			Assert.Equal(ID.HoverCar_A_Diffuse_Liv01, PersistentData.GetLastSelectedLiveryForVehicle(ID.HoverCar_A_));
			// Every mesh of the shown ship uses the chosen livery texture as its main texture.
			foreach (MeshRenderer r in DisplayShip(fe).GetComponentsInChildren<MeshRenderer>())
				Assert.Same(PersistentData.m_vehicleLivery, r.material.GetTexture("_MainTex"));
			Assert.StartsWith("HoverCar_A_Diffuse_Liv01", PersistentData.m_vehicleLivery.name);
			Program.Step(30);
			AssertOn(ButtonOn(fe.m_pageVehicle_Livery, "Livery_1").gameObject, fe.m_liverySelectionHighlight);
		}

		// The lock and purchase decision: locked only, unpaid only, both; none changes the choice or moves the highlight.
		[Fact]
		public void LockedAndUnpaidItemsPlayTheErrorAndOfferThePack()
		{
			FrontEndController fe = Boot(true);
			// The second ship is unlocked but not bought, which makes the first tap below an
			// unpaid-only case.
			UnlockDB.Unlock(ID.HoverCar_B_, false);
			ToShipPage(fe);
			AudioSource audio = fe.m_audioSource;
			Button shipA = ButtonOn(fe.m_pageVehicle_Shell, "Ship_" + ID.HoverCar_A_);
			Button machineGun = ButtonOn(fe.m_pageVehicle_Shell, "Weapon_" + ID.Weapon_MachineGun);
			IAPDialogController iap = fe.m_iapDialogController;
			// A message counts as shown only when the purchase dialog is active and that message's
			// text object is also active.
			Func<IAPDialogController.DisplayText, bool> shows = t => iap.gameObject.activeSelf && iap.m_displayText[(int)t].gameObject.activeSelf;

			// Unpaid, unlocked: the pack is offered; Buy fails as the billing answers unpaid.
			Program.Tap(fe.m_pageVehicle_Shell, "Ship_" + ID.HoverCar_B_);
			Assert.Same(fe.m_buttonError, audio.lastOneShotClip);
			Assert.True(shows(IAPDialogController.DisplayText.UnPurchased));
			// The refused ship leaves the chosen shell on the first ship.
			Assert.Equal(ID.HoverCar_A_, PersistentData.m_vehicleShell);
			Program.Tap(iap.m_buyButton);
			// Two frames give the purchase attempt time to come back with its failure.
			Program.Step(2);
			Assert.True(shows(IAPDialogController.DisplayText.PurchaseFailed));
			Assert.False(UnlockDB.IsPurchased(UnlockDB.InAppPurchaseID.GamePack1));
			Program.Tap(iap.m_okButton);
			Assert.False(iap.gameObject.activeSelf);

			// Locked and unpaid.
			Program.Tap(fe.m_pageVehicle_Shell, "Weapon_" + ID.Weapon_Missile);
			Assert.Same(fe.m_buttonError, audio.lastOneShotClip);
			Assert.True(shows(IAPDialogController.DisplayText.LockedAndUnPurchased));
			Assert.Equal(WeaponManager.WeaponType.MachineGun, PersistentData.m_vehicleWeapons);
			Program.Tap(iap.m_cancelButton);
			// After cancelling, the ship and weapon highlights are still on the earlier choices.
			Program.Step(30);
			AssertOn(shipA.gameObject, fe.m_vehicleSelectionHighlight);
			AssertOn(machineGun.gameObject, fe.m_weaponSelectionHighlight);

			// A locked livery leaves the chosen one.
			Program.Tap(fe.m_pageVehicle_Shell, "NextButton");
			ID livery = PersistentData.m_vehicleLiveryIndex;
			Program.Tap(fe.m_pageVehicle_Livery, "Livery_4");
			Assert.Same(fe.m_buttonError, audio.lastOneShotClip);
			Assert.Equal(livery, PersistentData.m_vehicleLiveryIndex);
			Program.Tap(iap.m_cancelButton);

			// Locked only (paid for: no pack): the error sound and nothing else.
			Program.Tap(fe.m_pageVehicle_Livery, "NextButton");
			Assert.Same(fe.m_pageTrack_Select, Program.ActivePage());
			ID track = PersistentData.m_frontEndTrackName;
			// The one-shot count shows that the locked track plays exactly one sound, the error,
			// and opens no dialog.
			int shots = audio.oneShotCount;
			Program.Tap(Array.Find(fe.m_quickRaceEvents, e => e.m_trackName == ID.Level_DownTown_B_).GetComponent<Button>());
			Assert.Equal(shots + 1, audio.oneShotCount);
			Assert.Same(fe.m_buttonError, audio.lastOneShotClip);
			Assert.False(iap.gameObject.activeSelf);
			Assert.Equal(track, PersistentData.m_frontEndTrackName);
			Program.Step(30);
			AssertOn(Array.Find(fe.m_quickRaceEvents, e => e.m_trackName == track).gameObject, fe.m_trackSelectionHighlight);
			// Nor does choosing it to load start the race.
			fe.SetTrackAndLoad(ID.Level_DownTown_B_);
			Assert.Same(fe.m_pageTrack_Select, Program.ActivePage());
		}

		[Fact]
		public void TrackChoiceFillsThePanelAndPlayGameSetsTheTargetsAndLoads()
		{
			FrontEndController fe = Boot(true);
			// The saved difficulty of 0.75 is what PlayGame uses to set the three target times
			// checked below.
			PersistentData.SetPlayerPrefs_GlobalDifficulty(0.75f);
			ToShipPage(fe);
			Program.Tap(fe.m_pageVehicle_Shell, "NextButton");
			Program.Tap(fe.m_pageVehicle_Livery, "NextButton");
			Assert.Same(fe.m_pageTrack_Select, Program.ActivePage());

			Transform buttons = fe.m_quickRaceEvents[0].transform.parent;
			// Titles are read in hierarchy order, so the first two buttons are the tutorial and
			// Midtown, and there is one button for each level.
			string[] titles = Array.ConvertAll(buttons.GetComponentsInChildren<CompletionEvent>(), e => e.GetComponentInChildren<Text>().text);
			Assert.Equal(new[] { "Tutorial", "Midtown" }, new[] { titles[0], titles[1] });
			Assert.Equal(FrontEndScene.Levels.Length, titles.Length);
			Assert.Contains("Park Row West", titles);

			CompletionEvent midtown = Array.Find(fe.m_quickRaceEvents, e => e.m_trackName == ID.Level_DownTown_A_);
			Program.Tap(midtown.GetComponent<Button>());
			LevelDesriptionPanel panel = fe.m_levelDescriptionPanel;
			UnlockDB.UnlockableItem item = UnlockDB.GetItem(ID.Level_DownTown_A_);
			Assert.Equal("Midtown", panel.m_title.text);
			Assert.Equal(item.displayDescription, panel.m_description.text);
			Assert.StartsWith("Level_DownTown_A_Thumbnail", panel.m_thumbnail.sprite.name);
			Assert.StartsWith("Level_DownTown_A_Map_Thumbnail", panel.m_map.sprite.name);
			Assert.Equal(ID.Level_DownTown_A_, PersistentData.m_frontEndTrackName);
			Assert.Equal(2, PersistentData.m_frontEndNumLaps);
			Assert.True(PersistentData.FrontEndTrackForwardDirection);
			Assert.Equal(CompletionEvent.GameMode.COMBAT_RACE, PersistentData.m_frontEndGameMode);
			// Assert.Same checks that PersistentData holds the event's own competitor and time
			// arrays, so any later change to the event's arrays shows up there too.
			Assert.Same(midtown.m_competitors, PersistentData.m_competitors);
			Assert.Same(midtown.m_timeDifficulty, PersistentData.m_selectedEventTimeDifficulty);
			Program.Step(30);
			AssertOn(midtown.gameObject, fe.m_trackSelectionHighlight);

			string log = TestGame.Logged(() => Program.Tap(fe.m_pageTrack_Select, "PlayButton"));
			// The targets are 29.5, 30.625 and 31.75 s, 1.125 s apart; the log shows each as whole
			// seconds in mm:ss, so 31.75 is shown as 00:31.
			Assert.Equal(new[] { 29.5f, 30.625f, 31.75f }, PersistentData.m_timeDifficulty);
			Assert.Contains("1st place = 29.5 (00:29)", log);
			Assert.Contains("3rd place = 31.75 (00:31)", log);
			// The background music's private mode field is read by reflection to check that the
			// music has switched to the in-game mode.
			Assert.Equal("InGame", typeof(BackgroundMusic).GetField("m_mode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(BackgroundMusic.m_instance).ToString());
			Assert.Same(fe.m_pageLoading, Program.ActivePage());
			// Loading ends when the active scene has the name kept in the item's resource path.
			Program.WaitUntil(() => SceneManager.GetActiveScene().name == item.pathToActualResource, 2f, "the level");
			Program.Step();
		}

		// PlayGame for a ship whose times the event lacks: the error lists the shells the event defines, the first one's times are raced.
		[Fact]
		public void PlayGameWithoutTimesForTheShipLogsTheDefinedShells()
		{
			FrontEndController fe = Boot(true);
			ToShipPage(fe);
			CompletionEvent midtown = Array.Find(fe.m_quickRaceEvents, e => e.m_trackName == ID.Level_DownTown_A_);
			// The event keeps only one time set, which the expected log shows is defined for the
			// second shell, while the player's ship is the first.
			midtown.m_timeDifficulty = new[] { FrontEndScene.QuickRaceTimes()[1] };
			fe.SetTrack(ID.Level_DownTown_A_);
			// Stepping inside Logged records the error and gives the level time to load.
			string log = TestGame.Logged(() => { fe.PlayGame(); Program.Step(30); });
			Assert.Contains("Error: Difficulty times for vehicle shell HoverCar_A_ could not be found for this event\nShells defined are\n    HoverCar_B_\n", log);
			// The race uses the first place time of the event's first set at the saved difficulty.
			Assert.Equal(midtown.m_timeDifficulty[0].Get1stPlaceTime(PersistentData.GetPlayerPrefs_GlobalDifficulty()), PersistentData.m_timeDifficulty[0]);
			Assert.Equal("Level_Downtown_A_", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void DifficultySliderSnapsToFiveSteps()
		{
			FrontEndController fe = Boot(true);
			Program.Tap(fe.m_pageSinglePlayer, "OptionsButton");
			float[] drag = { 0.05f, 0.2f, 0.4f, 0.6f, 0.8f };
			float[] snap = { 0f, 0.25f, 0.5f, 0.75f, 1f };
			string[] label = { "Easy", "Easy-ish", "Normal", "Hard-ish", "Hard" };
			for (int i = 0; i < drag.Length; i++)
			{
				fe.m_difficultySlider.value = drag[i];
				Assert.Equal(snap[i], fe.m_difficultySlider.value);
				Assert.Equal(label[i], fe.m_difficultyValue.text);
				Assert.Equal(snap[i], PersistentData.GetPlayerPrefs_GlobalDifficulty());
			}
		}

		// The page history: Back from the root stays there, JumpTo forgets what came after the place (or keeps Root then it).
		[Fact]
		public void PageHistoryGoesBackAndJumps()
		{
			FrontEndController fe = Boot(true);
			// Back with nothing before the root page leaves the single-player page showing.
			fe.Back();
			Program.Step();
			Assert.Same(fe.m_pageSinglePlayer, Program.ActivePage());
			fe.Next(FrontEndScene.PageVehicleShell);
			fe.Next(FrontEndScene.PageVehicleLivery);
			fe.Next(FrontEndScene.PageTrackSelect);
			// Jumping back to the ship page drops the livery and track pages, so the next Back
			// lands on the root page.
			FrontEndHistory.m_instance.JumpTo(FrontEndScene.PageVehicleShell);
			Assert.Same(fe.m_pageVehicle_Shell, Program.ActivePage());
			fe.Back();
			Assert.Same(fe.m_pageSinglePlayer, Program.ActivePage());
			fe.Next(FrontEndScene.PageVehicleShell);
			// JumpTo with "O" opens the options page, and the Back after it returns to the root
			// page, not to the ship page opened just before.
			FrontEndHistory.m_instance.JumpTo("O");
			Assert.Same(fe.m_pageOptions, Program.ActivePage());
			fe.Back();
			Assert.Same(fe.m_pageSinglePlayer, Program.ActivePage());
		}
	}
}
