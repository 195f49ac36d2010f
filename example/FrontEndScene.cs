// The front-end scene, built in code as the Unity editor's "FrontEnd" scene would hold it: FrontEndController with
// its pages (GameObjects named as the pages, so SetMode(string) and FrontEndHistory find them), the 3D scene with the
// display-ship markers, the options sliders and name field, the highlights over the ship, weapon, livery and track
// buttons, the quick-race events (one per level), the level description panel, the IAP and its dialog, the modal
// dialog with its item templates, the background music with its mixer, and an EventSystem.
// Buttons are wired to the FrontEndController methods a player's tap calls, as the editor wires them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Build;
using ID = UnlockDB.UnlockableID;

namespace Example
{
	public static class FrontEndScene
	{
		// Page names (the GameObject names SetMode(string) and FrontEndController.Next(tag) look for).
		public const string PageStart = "Page_Start";
		public const string PageSinglePlayer = "Page_SinglePlayer";
		public const string PageMultiPlayer = "Page_MultiPlayer";
		public const string PageVehicleShell = "Page_Vehicle_Shell";
		public const string PageVehicleLivery = "Page_Vehicle_Livery";
		public const string PageTrackSelect = "Page_Track_Select";
		public const string PageOptions = "Page_Options";
		public const string PageLoading = "Page_Loading";
		public const string PageFirstRun = "Page_FirstRun";

		/// <summary>
		/// The layout size in pixels. Every page builder places its elements by centre x and y
		/// against it, so W * 0.5f = 640 and H * 0.5f = 360 is the middle of the screen.
		/// </summary>
		public const float W = 1280f;
		public const float H = 720f;

		/// <summary>
		/// The order is meaningful. Index i names the ship's stats panel m_shipStats[i], is the
		/// value passed to SetVehicleStatsPage, and is the number of seconds taken off that shell's
		/// targets in QuickRaceTimes.
		/// </summary>
		public static readonly ID[] Ships = { ID.HoverCar_A_, ID.HoverCar_B_, ID.HoverCar_Speed_ };
		public static readonly ID[] Weapons = { ID.Weapon_MachineGun, ID.Weapon_Missile, ID.Weapon_Mine, ID.Weapon_HeavyMachineGun };
		/// <summary>
		/// One quick-race button and CompletionEvent per entry. An entry's index here also picks
		/// its rivals in QuickRaceCompetitors, so reordering the list changes each level's grid.
		/// </summary>
		public static readonly ID[] Levels = {
			ID.Level_Tutorial_A_, ID.Level_Docklands_A_, ID.Level_Docklands_B_,
			ID.Level_DownTown_A_, ID.Level_DownTown_B_, ID.Level_DownTown_C_,
			ID.Level_DownTown_D_, ID.Level_DownTown_E_, ID.Level_DownTown_F_
		};

		/// <summary>
		/// Builds the root objects first, then the controller and its sounds, the 3D markers, the
		/// canvas and its pages, the unlockable lists, and last the two dialogs.
		/// </summary>
		public static void Build()
		{
			Go<EventSystem>("EventSystem");
			BuildMusic();
			Go<IAP>("IAP");
			// A world-placed camera at (0, 1.5, -6), kept outside the 3D scene root.
			At(Go<Camera>("FrontEndCamera").gameObject, new Vector3(0f, 1.5f, -6f));

			// Made before any page because the page builders add listeners that call fe's methods
			// and assign fe's fields.
			GameObject feGo = Go("FrontEndController");
			FrontEndController fe = feGo.AddComponent<FrontEndController>();
			fe.m_audioSource = feGo.AddComponent<AudioSource>();
			// Short sine tones, one pitch per button sound. For example, 0.1 s at 44100 Hz is 4410
			// samples at 880 Hz.
			fe.m_buttonSelect = Clip("ButtonSelect", 0.1f, 880f);
			fe.m_buttonNext = Clip("ButtonNext", 0.1f, 990f);
			fe.m_buttonBack = Clip("ButtonBack", 0.1f, 660f);
			fe.m_buttonError = Clip("ButtonError", 0.3f, 110f);

			// The 3D scene the display ship stands in.
			GameObject scene3D = Go("3DSceneRoot");
			fe.m_3DSceneRoot = scene3D;
			// The markers are children of the 3D scene root, each 1 m from the origin of that root
			// in a different direction. Local returns the GameObject, hence the .transform.
			fe.m_vehicleMarker_VehicleSelect = Local(Go("VehicleMarker_VehicleSelect", scene3D.transform), new Vector3(0f, 0f, 0f)).transform;
			fe.m_vehicleMarker_LiverySelect = Local(Go("VehicleMarker_LiverySelect", scene3D.transform), new Vector3(1f, 0f, 0f)).transform;
			fe.m_vehicleMarker_WeaponSelect = Local(Go("VehicleMarker_WeaponSelect", scene3D.transform), new Vector3(-1f, 0f, 0f)).transform;
			fe.m_vehicleMarker_HandlingSelect = Local(Go("VehicleMarker_HandlingSelect", scene3D.transform), new Vector3(0f, 0f, 1f)).transform;

			Transform canvas = Ui.Canvas("FrontEndUI").transform;

			fe.m_pageStart = BuildStartPage(canvas, fe);
			fe.m_pageSinglePlayer = BuildSinglePlayerPage(canvas, fe);
			fe.m_pageMultiPlayer = BuildMultiPlayerPage(canvas, fe);
			fe.m_pageVehicle_Shell = BuildVehicleShellPage(canvas, fe);
			fe.m_pageVehicle_Livery = BuildLiveryPage(canvas, fe);
			fe.m_pageTrack_Select = BuildTrackPage(canvas, fe);
			fe.m_pageOptions = BuildOptionsPage(canvas, fe);
			// The loading page has no builder of its own: one centred text at (640, 360).
			fe.m_pageLoading = Page(canvas, PageLoading);
			Ui.Text("LoadingText", fe.m_pageLoading.transform, W * 0.5f, H * 0.5f, 400f, 60f, "Loading...");
			fe.m_pageFirstRun = BuildFirstRunPage(canvas, fe);

			// Collects from the ship and track pages only. The true argument includes inactive
			// children.
			List<Unlockable> unlockables = new List<Unlockable>();
			foreach (Transform page in new Transform[] { fe.m_pageVehicle_Shell.transform, fe.m_pageTrack_Select.transform })
			{
				// With the shown builders this yields 3 ships and 4 weapons from the shell page,
				// then the 9 level buttons from the track page: 16 in all.
				foreach (Unlockable u in page.GetComponentsInChildren<Unlockable>(true))
				{
					if (!(u is LiveryImageLoader))
						unlockables.Add(u);
				}
			}
			fe.m_unlockables = unlockables.ToArray();
			// m_unlockables2 is given the same array object as m_liveryIcons, so the livery
			// loaders are reached through it rather than through m_unlockables.
			fe.m_unlockables2 = fe.m_liveryIcons;

			// The dialogs are built after the pages under the same canvas and leave their builders
			// inactive.
			fe.m_iapDialogController = BuildIAPDialog(canvas);
			fe.m_modalDialog = BuildModalDialog(canvas);

			// The pages are left active, as saved in the editor: FrontEndController.Start titles the track buttons
			// (GetComponentInChildren sees active objects only), then shows the one page to enter.
		}

		// ---------------- music ----------------

		static void BuildMusic()
		{
			GameObject go = Go("BackgroundMusic");
			// BackgroundMusic gets its own AudioSource and a quiet 4 s loop at 196 Hz, amplitude
			// 0.1.
			BackgroundMusic music = go.AddComponent<BackgroundMusic>();
			music.m_audSrc = go.AddComponent<AudioSource>();
			music.m_clip = Clip("FrontEndLoop", 4f, 196f, 0.1f);
			music.m_mixer = new AudioMixer("MainMixer");
			// Intro and main clips in pairs: track 1 intro, track 1 main, then track 2 intro,
			// track 2 main.
			music.m_gameTracks = new AudioClip[] {
				Clip("GameTrack1_Intro", 2f, 262f, 0.1f), Clip("GameTrack1_Main", 4f, 330f, 0.1f),
				Clip("GameTrack2_Intro", 2f, 294f, 0.1f), Clip("GameTrack2_Main", 4f, 392f, 0.1f)
			};
		}

		// ---------------- pages ----------------

		static GameObject Page(Transform canvas, string name)
		{
			// A full-screen panel, 1280 x 720, centred at (640, 360). It carries the page's name
			// so lookups by name find it.
			return Ui.Panel(name, canvas, W * 0.5f, H * 0.5f, W, H);
		}

		static GameObject BuildStartPage(Transform canvas, FrontEndController fe)
		{
			GameObject page = Page(canvas, PageStart);
			Ui.Text("Title", page.transform, W * 0.5f, 600f, 600f, 80f, "Reaction Drive");
			// Next takes the page's GameObject name, which is why the constants are passed here.
			Ui.Button("SinglePlayerButton", page.transform, W * 0.5f, 360f, 300f, 60f, "Single Player", () => fe.Next(PageSinglePlayer));
			Ui.Button("MultiPlayerButton", page.transform, W * 0.5f, 280f, 300f, 60f, "Multi Player", () => fe.Next(PageMultiPlayer));
			return page;
		}

		static GameObject BuildSinglePlayerPage(Transform canvas, FrontEndController fe)
		{
			GameObject page = Page(canvas, PageSinglePlayer);
			Transform t = page.transform;
			Ui.Text("Title", t, W * 0.5f, 620f, 600f, 60f, "Single Player");
			// SetUIMode is given plain mode strings. The options button on the first-run page uses
			// the same "options" string.
			Ui.Button("QuickRaceButton", t, W * 0.5f, 480f, 320f, 60f, "Quick Race", () => fe.SetUIMode("quickrace"));
			Ui.Button("TournamentButton", t, W * 0.5f, 400f, 320f, 60f, "Tournament", () => fe.SetUIMode("tournament"));
			Ui.Button("OptionsButton", t, W * 0.5f, 320f, 320f, 60f, "Options", () => fe.SetUIMode("options"));
			Ui.Button("CreditsButton", t, W * 0.5f, 240f, 320f, 60f, "Credits", fe.OnShowCredits);
			Ui.Button("QuitButton", t, W * 0.5f, 160f, 320f, 60f, "Quit", fe.QuitApplication);
			return page;
		}

		static GameObject BuildMultiPlayerPage(Transform canvas, FrontEndController fe)
		{
			GameObject page = Page(canvas, PageMultiPlayer);
			Ui.Text("Title", page.transform, W * 0.5f, 500f, 600f, 60f, "Multi Player: coming soon");
			// The multiplayer page has only a title and Back.
			Ui.Button("BackButton", page.transform, 120f, 60f, 180f, 60f, "Back", fe.Back);
			return page;
		}

		static GameObject BuildFirstRunPage(Transform canvas, FrontEndController fe)
		{
			GameObject page = Page(canvas, PageFirstRun);
			Transform t = page.transform;
			Ui.Text("Title", t, W * 0.5f, 600f, 800f, 60f, "Welcome to Reaction Drive!");
			Ui.Text("Message", t, W * 0.5f, 480f, 800f, 120f, "Set your name, the difficulty and the volumes before your first race.");
			Ui.Button("OptionsButton", t, W * 0.5f, 320f, 320f, 60f, "Set Options", () => fe.SetUIMode("options"));
			// Skip jumps straight to the single-player page without going through options.
			Ui.Button("SkipButton", t, W * 0.5f, 240f, 320f, 60f, "Skip", () => fe.Next(PageSinglePlayer));
			return page;
		}

		static GameObject BuildOptionsPage(Transform canvas, FrontEndController fe)
		{
			GameObject page = Page(canvas, PageOptions);
			Transform t = page.transform;
			Ui.Text("Title", t, W * 0.5f, 640f, 600f, 60f, "Options");

			Ui.Text("DifficultyLabel", t, 300f, 520f, 240f, 40f, "Difficulty");
			// Each slider calls its handler when its value changes. The value text to its right at
			// x = 960 starts with no text.
			fe.m_difficultySlider = Ui.Slider("DifficultySlider", t, 640f, 520f, 400f, 40f, fe.OnDifficultySliderChanged);
			fe.m_difficultyValue = Ui.Text("DifficultyValue", t, 960f, 520f, 200f, 40f);

			Ui.Text("MusicLabel", t, 300f, 440f, 240f, 40f, "Music");
			fe.m_musicVolumeSlider = Ui.Slider("MusicVolumeSlider", t, 640f, 440f, 400f, 40f, fe.OnMusicSliderChanged);
			fe.m_musicVolumeValue = Ui.Text("MusicVolumeValue", t, 960f, 440f, 200f, 40f);

			Ui.Text("SfxLabel", t, 300f, 360f, 240f, 40f, "Sound Effects");
			fe.m_sfxVolumeSlider = Ui.Slider("SfxVolumeSlider", t, 640f, 360f, 400f, 40f, fe.OnSfxSliderChanged);
			fe.m_sfxVolumeValue = Ui.Text("SfxVolumeValue", t, 960f, 360f, 200f, 40f);

			Ui.Text("PlayerNameLabel", t, 300f, 280f, 240f, 40f, "Your Name");
			// The player-name field reports edits through OnPlayerNameChanged.
			fe.m_playerNameInputField = Ui.InputField("PlayerNameInputField", t, 640f, 280f, 400f, 40f, fe.OnPlayerNameChanged);

			Ui.Button("CreditsButton", t, W * 0.5f, 180f, 240f, 60f, "Credits", fe.OnShowCredits);

			// The back button: "Continue" while the welcome screen is still in use, "Back" afterwards.
			Button back = Ui.Button("BackButton", t, 120f, 60f, 180f, 60f, "Back");
			// Listeners run in the order they were added, so OnOptionsBackButton runs before Back
			// leaves the page.
			back.onClick.AddListener(fe.OnOptionsBackButton);
			back.onClick.AddListener(fe.Back);
			UISetTextInWelcomeMode welcomeText = back.gameObject.AddComponent<UISetTextInWelcomeMode>();
			welcomeText.m_inWelcomeMode = "Continue";
			welcomeText.m_inNormalMode = "Back";
			// The label text made with the button is the one UISetTextInWelcomeMode rewrites.
			welcomeText.m_textItem = back.GetComponentInChildren<Text>();
			return page;
		}

		// A selection button carrying an Unlockable (or a LiveryImageLoader), with its padlock and purchase icons.
		static T UnlockableButton<T>(string name, Transform parent, float x, float y, float w, float h, string label, out Button button) where T : Unlockable
		{
			// Each icon is 32 x 32 and inset 16 px, so its edges meet the button's top corners.
			// For a ship button at (200, 520) sized 240 x 80: padlock at (96, 544), purchase icon
			// at (304, 544), locked-purchase icon at (200, 544).
			button = Ui.Button(name, parent, x, y, w, h, label);
			T u = button.gameObject.AddComponent<T>();
			u.m_padlock = Icon("Padlock", button.transform, x - w * 0.5f + 16f, y + h * 0.5f - 16f);
			u.m_purchaseIcon = Icon("PurchaseIcon", button.transform, x + w * 0.5f - 16f, y + h * 0.5f - 16f);
			u.m_purchaseButLockedIcon = Icon("PurchaseButLockedIcon", button.transform, x, y + h * 0.5f - 16f);
			return u;
		}

		static GameObject Icon(string name, Transform parent, float x, float y)
		{
			GameObject go = Ui.Image(name, parent, x, y, 32f, 32f).gameObject;
			// Every icon starts hidden.
			go.SetActive(false);
			return go;
		}

		static MenuHighlightDefinition Highlight(string name, Transform parent, float x, float y, float w, float h)
		{
			// An Image carrying MenuHighlightDefinition. The selection buttons move it by calling
			// AssignTo with their own GameObject.
			return Ui.Image(name, parent, x, y, w, h).gameObject.AddComponent<MenuHighlightDefinition>();
		}

		static GameObject BuildVehicleShellPage(Transform canvas, FrontEndController fe)
		{
			GameObject page = Page(canvas, PageVehicleShell);
			Transform t = page.transform;
			Ui.Text("Title", t, W * 0.5f, 680f, 600f, 50f, "Choose your ship");

			// Ships: the highlight beside the ship buttons.
			Transform ships = Ui.Panel("ShipSelect", t, 200f, 400f, 300f, 400f).transform;
			// Starts over the first ship button, whose centre y is also 520.
			MenuHighlightDefinition shipHighlight = Highlight("VehicleSelectionHighlight", ships, 200f, 520f, 260f, 90f);
			fe.m_vehicleSelectionHighlight = shipHighlight;
			Transform stats = Ui.Panel("ShipStats", t, 1080f, 400f, 300f, 400f).transform;
			fe.m_shipStats = new GameObject[Ships.Length];
			for (int i = 0; i < Ships.Length; i++)
			{
				ID id = Ships[i];
				// A copy of i for the lambda. A for-loop variable is one variable for the whole
				// loop, so a closure over i would see Ships.Length after the loop. id and go are
				// declared inside the body, so each iteration has its own.
				int index = i;
				// Ship buttons sit at y = 520, 400 and 280.
				float y = 520f - 120f * i;
				Button b;
				Unlockable u = UnlockableButton<Unlockable>("Ship_" + id, ships, 200f, y, 240f, 80f, UnlockDB.GetItem(id).displayName, out b);
				u.m_unlockId = id;
				GameObject go = b.gameObject;
				// Three listeners, run in this order: set the shell, show its stats panel, move
				// the highlight.
				b.onClick.AddListener(() => fe.SetVehicleShell(id));
				b.onClick.AddListener(() => fe.SetVehicleStatsPage(index));
				b.onClick.AddListener(() => shipHighlight.AssignTo(go));

				GameObject s = Ui.Panel("ShipStats_" + id, stats, 1080f, 400f, 300f, 400f);
				Ui.Text("Name", s.transform, 1080f, 560f, 280f, 40f, UnlockDB.GetItem(id).displayName);
				Ui.Text("Description", s.transform, 1080f, 440f, 280f, 160f, UnlockDB.GetItem(id).displayDescription);
				// Only the first ship's stats panel starts visible, matching the highlight's start
				// position.
				s.SetActive(i == 0);
				fe.m_shipStats[i] = s;
			}

			// Weapons.
			GameObject weaponPanel = Ui.Panel("WeaponSelectPanel", t, W * 0.5f, 120f, 900f, 120f);
			fe.m_weaponSelectPanel = weaponPanel;
			MenuHighlightDefinition weaponHighlight = Highlight("WeaponSelectionHighlight", weaponPanel.transform, 340f, 120f, 200f, 100f);
			fe.m_weaponSelectionHighlight = weaponHighlight;
			for (int i = 0; i < Weapons.Length; i++)
			{
				ID id = Weapons[i];
				// Weapon buttons sit at x = 340, 540, 740 and 940. The highlight starts over the
				// first.
				float x = 340f + 200f * i;
				Button b;
				Unlockable u = UnlockableButton<Unlockable>("Weapon_" + id, weaponPanel.transform, x, 120f, 180f, 90f, UnlockDB.GetItem(id).displayName, out b);
				u.m_unlockId = id;
				// Resources.Load returns null when nothing is at the path.
				b.image.sprite = Resources.Load<Sprite>(UnlockDB.GetItem(id).GetThumbnailPath());
				GameObject go = b.gameObject;
				b.onClick.AddListener(() => fe.SetVehicleWeapons(id));
				b.onClick.AddListener(() => weaponHighlight.AssignTo(go));
			}

			Ui.Button("BackButton", t, 120f, 40f, 180f, 50f, "Back", fe.Back);
			Ui.Button("NextButton", t, W - 120f, 40f, 180f, 50f, "Next", () => fe.Next(PageVehicleLivery));
			return page;
		}

		static GameObject BuildLiveryPage(Transform canvas, FrontEndController fe)
		{
			GameObject page = Page(canvas, PageVehicleLivery);
			Transform t = page.transform;
			Ui.Text("Title", t, W * 0.5f, 680f, 600f, 50f, "Choose your livery");

			Transform liveries = Ui.Panel("LiverySelect", t, W * 0.5f, 160f, 1100f, 160f).transform;
			MenuHighlightDefinition highlight = Highlight("LiverySelectionHighlight", liveries, 190f, 160f, 170f, 150f);
			fe.m_liverySelectionHighlight = highlight;
			// The number of icons is the number of liveries listed for HoverCar_A_.
			ID[] first = UnlockDB.m_vehicleToLiveryMap[ID.HoverCar_A_];
			fe.m_liveryIcons = new LiveryImageLoader[first.Length];
			for (int i = 0; i < first.Length; i++)
			{
				Button b;
				// Icons sit at x = 190 + 180 i, so 190, 370, 550 and so on. Labels read "Paint 1",
				// "Paint 2" and so on.
				LiveryImageLoader icon = UnlockableButton<LiveryImageLoader>("Livery_" + i, liveries, 190f + 180f * i, 160f, 160f, 140f, "Paint " + (i + 1), out b);
				icon.m_liveryId = first[i];
				icon.m_unlockId = first[i];
				GameObject go = b.gameObject;
				// Reads icon.m_liveryId when tapped rather than when built, so a later change to
				// that field changes what the button selects.
				b.onClick.AddListener(() => fe.SetVehicleLivery(icon.m_liveryId));
				b.onClick.AddListener(() => highlight.AssignTo(go));
				fe.m_liveryIcons[i] = icon;
			}

			Ui.Button("BackButton", t, 120f, 40f, 180f, 50f, "Back", fe.Back);
			Ui.Button("NextButton", t, W - 120f, 40f, 180f, 50f, "Next", () => fe.Next(PageTrackSelect));
			return page;
		}

		static GameObject BuildTrackPage(Transform canvas, FrontEndController fe)
		{
			GameObject page = Page(canvas, PageTrackSelect);
			Transform t = page.transform;
			Ui.Text("Title", t, W * 0.5f, 680f, 600f, 50f, "Choose a track");

			// The quick-race events are the track buttons; FrontEndController titles them, orders them and adds their SetTrack.
			Transform tracks = Ui.Panel("TrackSelect", t, 220f, 360f, 360f, 600f).transform;
			MenuHighlightDefinition highlight = Highlight("TrackSelectionHighlight", tracks, 220f, 620f, 340f, 60f);
			fe.m_trackSelectionHighlight = highlight;
			fe.m_quickRaceEvents = new CompletionEvent[Levels.Length];
			for (int i = 0; i < Levels.Length; i++)
			{
				// Nine rows 64 px apart, from y = 620 down to y = 108. Labels start empty.
				float y = 620f - 64f * i;
				Button b;
				Unlockable u = UnlockableButton<Unlockable>("QuickRace_" + Levels[i], tracks, 220f, y, 320f, 56f, string.Empty, out b);
				u.m_unlockId = Levels[i];
				GameObject go = b.gameObject;
				b.onClick.AddListener(() => highlight.AssignTo(go));
				// Each button's GameObject carries its own CompletionEvent.
				fe.m_quickRaceEvents[i] = QuickRaceEvent(go, Levels[i]);
			}

			GameObject panel = Ui.Panel("LevelDescriptionPanel", t, 840f, 380f, 700f, 520f);
			// The type name is used as it stands.
			LevelDesriptionPanel description = panel.AddComponent<LevelDesriptionPanel>();
			description.m_title = Ui.Text("LevelTitle", panel.transform, 840f, 600f, 600f, 50f);
			description.m_description = Ui.Text("LevelDescription", panel.transform, 840f, 520f, 600f, 100f);
			description.m_thumbnail = Ui.Image("LevelThumbnail", panel.transform, 700f, 320f, 260f, 260f);
			description.m_map = Ui.Image("LevelMap", panel.transform, 980f, 320f, 260f, 260f);
			fe.m_levelDescriptionPanel = description;

			Ui.Button("BackButton", t, 120f, 40f, 180f, 50f, "Back", fe.Back);
			// The play button starts the race with PlayGame.
			Ui.Button("PlayButton", t, W - 120f, 40f, 180f, 50f, "Race!", fe.PlayGame);
			return page;
		}

		// ---------------- quick-race events ----------------

		// Race times (the laps after the grid lap) for the host's track in each shell: 2 laps of 754 m at about 55 m/s
		// take 28 s; the faster shells a second less each. Easy and hard targets for 1st, 2nd and 3rd place.
		public static CompletionEvent.Difficulty[] QuickRaceTimes()
		{
			// One entry per ship, in Ships order.
			CompletionEvent.Difficulty[] times = new CompletionEvent.Difficulty[Ships.Length];
			for (int i = 0; i < Ships.Length; i++)
			{
				// For example, ship index 2 gets easy targets of 32, 33.5 and 35 s and hard
				// targets of 26, 27 and 28 s.
				float faster = 1f * i;
				CompletionEvent.Difficulty d = new CompletionEvent.Difficulty();
				d.m_shellId = Ships[i];
				d.m_raceTimeEasy1stPlace = 34f - faster;
				d.m_raceTimeEasy2ndPlace = 35.5f - faster;
				d.m_raceTimeEasy3rdPlace = 37f - faster;
				d.m_raceTimeHard1stPlace = 28f - faster;
				d.m_raceTimeHard2ndPlace = 29f - faster;
				d.m_raceTimeHard3rdPlace = 30f - faster;
				times[i] = d;
			}
			return times;
		}

		public static RaceConfigurer.ConfigCompetitor Competitor(RaceConfigurer.CompetitorName name, bool player)
		{
			RaceConfigurer.ConfigCompetitor c = new RaceConfigurer.ConfigCompetitor();
			c.m_name = name;
			// No ship, the default livery and an empty physics string are set for every
			// competitor.
			c.m_ship = null;
			c.m_livery = RaceConfigurer.CompetitorLivery.Default;
			c.m_physics = string.Empty;
			c.m_isPlayer = player;
			return c;
		}

		// Three rivals ahead on the grid, the player last.
		public static RaceConfigurer.ConfigCompetitor[] QuickRaceCompetitors(int level)
		{
			// Enum.GetValues returns the values sorted by value. Indices 1 + (x % 14) fall in
			// 1..14, so index 0 is never picked for a rival. For example, level 0 gets names 1, 2
			// and 3, and level 4 gets names 13, 14 and 1.
			RaceConfigurer.CompetitorName[] names = (RaceConfigurer.CompetitorName[])System.Enum.GetValues(typeof(RaceConfigurer.CompetitorName));
			return new RaceConfigurer.ConfigCompetitor[] {
				Competitor(names[1 + (level * 3) % 14], false),
				Competitor(names[1 + (level * 3 + 1) % 14], false),
				Competitor(names[1 + (level * 3 + 2) % 14], false),
				Competitor(RaceConfigurer.CompetitorName.RANDOM, true)
			};
		}

		public static CompletionEvent.AwardCondition[] NoAwards()
		{
			// Three conditions, one per star. All three are the same test: best position no worse
			// than 3rd.
			CompletionEvent.AwardCondition[] awards = new CompletionEvent.AwardCondition[3];
			for (int i = 0; i < awards.Length; i++)
			{
				awards[i] = new CompletionEvent.AwardCondition();
				// m_editor holds the readable form of the same test that m_compiled holds.
				awards[i].m_editor = "position <= 3";
				awards[i].m_description = "Finish in the top three";
				awards[i].m_compiled = AwardProgram.Compile(AwardProgram.BestPosition, CompletionEvent.ByteCodes.Pop2_Cmp_LTE_Push1, 3);
			}
			return awards;
		}

		static CompletionEvent QuickRaceEvent(GameObject go, ID level)
		{
			UnlockDB.UnlockableItem item = UnlockDB.GetItem(level);
			CompletionEvent evt = go.AddComponent<CompletionEvent>();
			// Concatenating an enum gives its name, so the guid is unique as long as Levels holds
			// no duplicates.
			evt.m_guid = "QuickRace_" + level;
			evt.m_trackName = level;
			evt.m_gameMode = CompletionEvent.GameMode.COMBAT_RACE;
			evt.m_gameSubName = string.Empty;
			evt.m_vehicleClass = ID.HoverCar_A_;
			evt.m_aiDifficulty = 1f;
			// Two laps, forward direction, weapon choice allowed and no forced weapon.
			evt.m_numLaps = 2;
			evt.m_trackForwardDirection = true;
			evt.m_weaponSelectAvailable = true;
			evt.m_forcedWeapon = WeaponManager.WeaponType.None;
			evt.m_timeDifficulty = QuickRaceTimes();
			// level always comes from Levels here, so IndexOf gives 0 to 8.
			evt.m_competitors = QuickRaceCompetitors(System.Array.IndexOf(Levels, level));
			evt.m_descriptionParagraph1 = item.displayDescription;
			// Both sprites come from paths derived from the level's UnlockDB item. Either one is
			// null when nothing is at its path.
			evt.m_trackThumbnail = Resources.Load<Sprite>(item.GetThumbnailPath());
			evt.m_trackOutline = Resources.Load<Sprite>(item.GetOverviewPath());
			// An empty list of next events and no unlocks, so finishing a quick race leads nowhere
			// else.
			evt.m_nextEvent = new List<CompletionEvent>();
			evt.m_unlocks = new CompletionEvent.UnlockData[0];
			evt.m_starAwardConditions = NoAwards();
			return evt;
		}

		// ---------------- dialogs ----------------

		public static IAPDialogController BuildIAPDialog(Transform canvas)
		{
			GameObject go = Ui.Panel("IAPDialog", canvas, W * 0.5f, H * 0.5f, 800f, 500f);
			Ui.Image("Background", go.transform, W * 0.5f, H * 0.5f, 800f, 500f);
			IAPDialogController dialog = go.AddComponent<IAPDialogController>();
			// Indexed in parallel with DisplayText's names. Entry i is named after name i, so the
			// enum needs at least these eight names, with meanings in the same order.
			string[] texts = {
				"This item is available.",
				"This item is locked. Win stars in the tournament to unlock it.",
				"This item is part of the Game Pack. Buy it to use it.",
				"This item is locked and part of the Game Pack.",
				"Please wait...",
				"Thank you! The Game Pack is yours.",
				"The purchase did not go through.",
				"Something went wrong. Please try again later."
			};
			string[] names = System.Enum.GetNames(typeof(IAPDialogController.DisplayText));
			dialog.m_displayText = new Text[texts.Length];
			for (int i = 0; i < texts.Length; i++)
				dialog.m_displayText[i] = Ui.Text("DisplayText_" + names[i], go.transform, W * 0.5f, 520f, 700f, 60f, texts[i]);
			dialog.m_purchaseInfo = Ui.Text("PurchaseInfo", go.transform, W * 0.5f, 400f, 700f, 100f);
			dialog.m_debugText = Ui.Text("DebugText", go.transform, W * 0.5f, 320f, 700f, 40f);
			// Four buttons in a row at x = 340, 540, 740 and 940. Each calls the dialog's own
			// handler.
			dialog.m_restoreButton = Ui.Button("RestoreButton", go.transform, 340f, 200f, 160f, 60f, "Restore", dialog.OnButton_Restore);
			dialog.m_buyButton = Ui.Button("BuyButton", go.transform, 540f, 200f, 160f, 60f, "Buy", dialog.OnButton_Buy);
			dialog.m_cancelButton = Ui.Button("CancelButton", go.transform, 740f, 200f, 160f, 60f, "Cancel", dialog.OnButton_Cancel);
			dialog.m_okButton = Ui.Button("OkButton", go.transform, 940f, 200f, 160f, 60f, "Ok", dialog.OnButton_Ok);
			// Hidden after all its fields are set.
			go.SetActive(false);
			return dialog;
		}

		// The modal dialog, hidden until Enable, with its three item templates (assets, copied into the content).
		public static ModalDialogController BuildModalDialog(Transform canvas)
		{
			GameObject go = Ui.Panel("ModalDialog", canvas, W * 0.5f, H * 0.5f, 900f, 600f);
			Ui.Image("Background", go.transform, W * 0.5f, H * 0.5f, 900f, 600f);
			ModalDialogController dialog = go.AddComponent<ModalDialogController>();
			dialog.m_title = Ui.Text("Title", go.transform, W * 0.5f, 620f, 800f, 60f);
			dialog.m_button = Ui.Button("Button", go.transform, W * 0.5f, 100f, 240f, 60f, "Ok");
			// The text created with the button is the one the controller can relabel.
			dialog.m_buttonText = dialog.m_button.GetComponentInChildren<Text>();
			dialog.m_content = Ui.Panel("Content", go.transform, W * 0.5f, H * 0.5f, 800f, 400f).GetComponent<RectTransform>();
			// Each template is made by a factory passed to BuildPrefab. It is created with no
			// parent, so it is kept off the canvas, and its positions are relative to its own
			// centre.
			dialog.m_textItemTemplate = EngineHost.BuildPrefab(() => {
				GameObject item = Ui.Panel("TextItem", null, 0f, 0f, 700f, 40f);
				Ui.Text("Text", item.transform, 0f, 0f, 700f, 40f);
				return item;
			});
			dialog.m_bulletPointItemTemplate = EngineHost.BuildPrefab(() => {
				GameObject item = Ui.Panel("BulletPointItem", null, 0f, 0f, 700f, 56f);
				Ui.Image("Icon", item.transform, -320f, 0f, 48f, 48f);
				Ui.Text("Text", item.transform, 30f, 0f, 620f, 56f);
				return item;
			});
			dialog.m_unlockItemTemplate = EngineHost.BuildPrefab(() => {
				GameObject item = Ui.Panel("UnlockItem", null, 0f, 0f, 240f, 220f);
				Ui.Text("Name", item.transform, 0f, -70f, 230f, 30f);
				Ui.Text("Type", item.transform, 0f, -100f, 230f, 30f);
				Ui.Image("Icon", item.transform, 0f, 20f, 150f, 150f);
				return item;
			});
			// Hidden after its fields and templates are set.
			go.SetActive(false);
			return dialog;
		}
	}
}
