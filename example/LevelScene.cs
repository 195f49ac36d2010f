// The race level scene, built in code as the Unity editor's level scene would hold it: the plain circular track
// (floor, walls, start grid, pads), the objects the race scripts find (TrackFollowerHelper, RaceInitiator,
// RaceConfigurer, UIController and the InGameUI canvas, GameCamera, WeaponManager, StartCamera, a ReplayCamera zone, a trackside billboard). Every level
// scene name is built by this one builder on the same track.
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
	public static class LevelScene
	{
		// UnlockDB's pathToActualResource of every level.
		public static readonly string[] SceneNames = {
			"Level_Tutorial_A_", "Level_Docklands_A_", "Level_Docklands_B_",
			"Level_Downtown_A_", "Level_Downtown_B_", "Level_Downtown_C_",
			"Level_Downtown_D_", "Level_Downtown_E_", "Level_Downtown_F_"
		};

		// Track geometry shared with the AI data (see the team spec).
		public const float Radius = 120f;
		public const float HalfWidth = 12f;
		public const int WallSegments = 64;

		public static Vector3 PointAt(float a, float y = 0f)
		{
			return new Vector3(Radius * Mathf.Cos(a), y, Radius * Mathf.Sin(a));
		}

		// Driving direction at angle a (forward = increasing a).
		public static Vector3 DrivingForward(float a, bool forward)
		{
			Vector3 f = new Vector3(-Mathf.Sin(a), 0f, Mathf.Cos(a));
			return forward ? f : -f;
		}

		// Objects at the root are made inactive and activated together at the end, in this order, as a loaded
		// scene's objects all exist before any Awake; RaceInitiator (which builds the race in its Awake) comes last.
		static System.Collections.Generic.List<GameObject> s_roots;

		static GameObject Root(string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			s_roots.Add(go);
			return go;
		}

		public static void Build()
		{
			s_roots = new System.Collections.Generic.List<GameObject>();

			BuildTrack();
			BuildPads();
			BuildTrackFollowerHelper();
			BuildStartGrid();
			GameObject[] levelSpecific = BuildLevelSpecificItems();
			BuildInGameUI();
			BuildGameCamera();
			BuildWeaponManager();
			BuildStartCamera();
			BuildReplayCamera();
			BuildTrackside();
			BuildRaceConfigurer();
			if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Level_Tutorial_A_")
				BuildTutorialTexts();

			GameObject initiatorGo = Root("RaceInitiator");
			RaceInitiator initiator = initiatorGo.AddComponent<RaceInitiator>();
			initiator.m_mode = RaceInitiator.SceneMode.GAME;
			initiator.m_initialisationItems = levelSpecific;

			foreach (GameObject go in s_roots)
				go.SetActive(true);
			s_roots = null;
		}

		// ---------------- Track ----------------

		static void BuildTrack()
		{
			// The track surface: the level's MeshCollider (WeaponManager finds it by name, so bullets and mines pass
			// over it), a flat slab 300 m square and 1 m thick with its top at y = 0, on the hover raycasts' layer.
			GameObject floor = Root("TrackCollider");
			floor.layer = LayerMask.NameToLayer("Track_Layer");
			Mesh slab = BoxMesh("TrackSlab", new Vector3(0f, -0.5f, 0f), new Vector3(300f, 1f, 300f));
			floor.AddComponent<MeshFilter>().sharedMesh = slab;
			MeshCollider floorCollider = floor.AddComponent<MeshCollider>();
			floorCollider.sharedMesh = slab;
			floorCollider.material = PhysMat("Track");

			GameObject walls = Root("Walls");
			PhysicMaterial wallMat = PhysMat("Wall");
			Wall(walls.transform, "WallInner", Radius - HalfWidth - 0.5f, wallMat);
			Wall(walls.transform, "WallOuter", Radius + HalfWidth + 0.5f, wallMat);

			// The level's ambient sound: a looped clip (AmbientAudio brings its AudioSource).
			Root("AmbientAudio").AddComponent<AmbientAudio>().m_clip = Clip("Ambience", 2f, 55f, 0.05f);
		}

		static void Wall(Transform parent, string name, float r, PhysicMaterial mat)
		{
			float length = 2f * Mathf.PI * r / WallSegments + 0.5f;
			for (int i = 0; i < WallSegments; i++)
			{
				float a = 2f * Mathf.PI * (i + 0.5f) / WallSegments;
				GameObject seg = Go(name + "_" + i, parent);
				At(seg, new Vector3(r * Mathf.Cos(a), 1.5f, r * Mathf.Sin(a)), Quaternion.LookRotation(DrivingForward(a, true), Vector3.up));
				Box(seg, Vector3.zero, new Vector3(1f, 3f, length), mat);
			}
		}

		// A speed-up pad and a weapon pad on the circle after the start (forward direction): a group holding the
		// pad's mesh and the trigger, facing the forward driving direction.
		static void BuildPads()
		{
			GameObject pads = Root("Pads");

			float a = 60f / Radius;
			GameObject speedGroup = At(Go("SpeedUpPad_Group", pads.transform), PointAt(a), Quaternion.LookRotation(DrivingForward(a, true), Vector3.up));
			MeshRenderer speedMesh = MeshChild("SpeedUpPad_Mesh", speedGroup.transform, "SpeedUpPad");
			speedMesh.sharedMaterial.SetColor("_ColorEmit", new Color(0.2f, 0.6f, 1f, 1f));
			GameObject speed = Go("SpeedUpPad", speedGroup.transform);
			Box(speed, new Vector3(0f, 1.5f, 0f), new Vector3(2f * HalfWidth - 4f, 3f, 4f), null, true);
			speed.AddComponent<SpeedUpPad>().m_padHitClip = Clip("SpeedUpPadHit", 0.3f, 660f);

			// Side by side across the track: the offensive pad on the left half, the defensive pad on the right.
			WeaponPadAt(pads.transform, "WeaponPad", 160f, -PadSide, WeaponPad.Mode.Offensive, new Color(1f, 0.3f, 0.1f, 1f));
			WeaponPadAt(pads.transform, "DefensiveWeaponPad", 160f, PadSide, WeaponPad.Mode.Defensive, new Color(0.3f, 1f, 0.3f, 1f));

			// A turret beside the track, past the outer wall, firing its autocannon over the track every half second.
			float c = 100f / Radius;
			GameObject turret = At(Root("Turret"), PointAt(c, 4f) * ((Radius + HalfWidth + 4f) / Radius),
				Quaternion.LookRotation(-PointAt(c) / Radius + Vector3.up * 0.6f, Vector3.up));
			WeaponTurret wt = turret.AddComponent<WeaponTurret>();
			wt.m_bulletType = WeaponManager.WeaponType.HeavyMachineGun;
			wt.m_timeBetweenShots = 0.5f;
		}

		// The two weapon pads are this far right (+) or left (-) of the centre line and HalfWidth - 1 wide.
		public const float PadSide = (HalfWidth - 1f) / 2f;

		static void WeaponPadAt(Transform pads, string name, float arc, float side, WeaponPad.Mode mode, Color emit)
		{
			float b = arc / Radius;
			Vector3 fwd = DrivingForward(b, true);
			GameObject weaponGroup = At(Go(name + "_Group", pads), PointAt(b) + Vector3.Cross(Vector3.up, fwd) * side, Quaternion.LookRotation(fwd, Vector3.up));
			MeshRenderer weaponMesh = MeshChild(name + "_Mesh", weaponGroup.transform, "WeaponPad");
			weaponMesh.sharedMaterial.SetColor("_ColorEmit", emit);
			GameObject weapon = Go(name, weaponGroup.transform);
			Box(weapon, new Vector3(0f, 1.5f, 0f), new Vector3(HalfWidth - 1f, 3f, 4f), null, true);
			WeaponPad wp = weapon.AddComponent<WeaponPad>();
			wp.m_mode = mode;
			wp.m_activated = true;
			wp.m_activeMaterial = weaponMesh.sharedMaterial;
			wp.m_inactiveMaterial = Mat("WeaponPadInactive");
			wp.m_meshRenderer = weaponMesh;
			wp.m_padHitClip = Clip("WeaponPadHit", 0.3f, 440f);
		}

		// The Tutorial level's texts: one at the start (it puts up the thrust sign), one at GO (it gives the player
		// missiles), and one at a gate across the track 140 m on (it takes the sign down), once. The one text box shows
		// each for its whole time: the start text ends before GO, 3 s after it, and a player holding thrust from GO
		// reaches the gate after the GO text has ended.
		static void BuildTutorialTexts()
		{
			Transform tutorial = Root("Tutorial").transform;
			GameObject sign = At(Go("ThrustSign", tutorial), PointAt(0.1f, 3f) * ((Radius - HalfWidth - 2f) / Radius));
			MeshChild("ThrustSignBoard", sign.transform, "TutorialSign");
			sign.SetActive(false);
			Tutorial(tutorial, "Tutorial_Start", TutorialText.WHEN_TO_DISPLAY.AT_START, TutorialText.WHAT_TO_DO.ENABLE_OBJECT,
				"Hold the right side of the screen to thrust.", sign).m_textTimeout = 2.5f;
			Tutorial(tutorial, "Tutorial_Go", TutorialText.WHEN_TO_DISPLAY.AFTER_GO, TutorialText.WHAT_TO_DO.GIVE_PLAYER_WEAPON,
				"Missiles armed: tap fire when the reticle locks on a rival.").m_weaponType = WeaponManager.WeaponType.Missile;
			TutorialText gate = Tutorial(tutorial, "Tutorial_Gate", TutorialText.WHEN_TO_DISPLAY.ON_TRIGGER_ENTER, TutorialText.WHAT_TO_DO.DISABLE_OBJECT,
				"Steer with the left side of the screen; brake with the buttons.", sign);
			gate.m_displayTextOnce = gate.m_performActionOnce = true;
			float a = 140f / Radius;
			At(gate.gameObject, PointAt(a, 1.5f), Quaternion.LookRotation(DrivingForward(a, true), Vector3.up));
			Box(gate.gameObject, Vector3.zero, new Vector3(2f * HalfWidth, 4f, 2f), null, true);
		}

		static TutorialText Tutorial(Transform parent, string name, TutorialText.WHEN_TO_DISPLAY when, TutorialText.WHAT_TO_DO what, string text, params GameObject[] objects)
		{
			TutorialText t = Go<TutorialText>(name, parent);
			t.m_when = when;
			t.m_what = what;
			t.m_text = text;
			t.m_textTimeout = 3f;
			t.m_gameObjects = objects;
			return t;
		}

		static void BuildTrackFollowerHelper()
		{
			AISplineData data = Root("TrackFollowerHelper").AddComponent<AISplineData>();
			data.m_logicalSpline = new AISpline("Logical", true);
		}

		// Cells n = 1..8 sit 12 + 6 (n - 1) m of arc before the finish line, 3 m right (odd) or left (even) of the centre line.
		static void BuildStartGrid()
		{
			GameObject grid = Root("StartGridAI_Prefab");
			for (int dir = 0; dir < 2; dir++)
			{
				bool forward = dir == 0;
				for (int n = 1; n <= 8; n++)
				{
					float d = 12f + 6f * (n - 1);
					float a = forward ? -d / Radius : d / Radius;
					Vector3 fwd = DrivingForward(a, forward);
					Vector3 right = Vector3.Cross(Vector3.up, fwd);
					Vector3 pos = PointAt(a, 1f) + right * ((n % 2 == 1) ? 3f : -3f);
					At(Go(n.ToString() + (forward ? "" : "_reverse_"), grid.transform), pos, Quaternion.LookRotation(fwd, Vector3.up));
				}
			}
		}

		// Items RaceInitiator switches on for their game mode only.
		static GameObject[] BuildLevelSpecificItems()
		{
			GameObject parent = Root("LevelSpecific");
			string[] modes = { "race", "time_trial", "combat_race", "target_practice" };
			GameObject[] items = new GameObject[modes.Length];
			for (int i = 0; i < modes.Length; i++)
				items[i] = Go("levelspecific_" + modes[i], parent.transform);
			// Target practice: floating targets a little outside the racing line, where a gun fired along the line reaches.
			for (int i = 0; i < 8; i++)
			{
				float a = 0.6f + 0.7f * i;
				GameObject target = At(Go("Target_" + i, items[3].transform), new Vector3(124f * Mathf.Cos(a), 1f, 124f * Mathf.Sin(a)));
				target.AddComponent<Rigidbody>().useGravity = false;
				target.AddComponent<SphereCollider>().radius = 2f;
				target.AddComponent<TargetPractice>();
			}
			return items;
		}

		// ---------------- UI ----------------

		public const float ScreenWidth = 1280f;
		public const float ScreenHeight = 720f;

		static T Ui<T>(string name, Transform parent, float x, float y, float w, float h) where T : Component
		{
			return UiRect(name, parent, x, y, w, h).gameObject.AddComponent<T>();
		}

		static Text Label(string name, Transform parent, float x, float y, float w = 300f, float h = 40f)
		{
			return Ui<Text>(name, parent, x, y, w, h);
		}

		// A button: RectTransform, Image (its target graphic) and Button.
		static Button UiButton(string name, Transform parent, float x, float y, float w, float h, string label = null)
		{
			RectTransform rt = UiRect(name, parent, x, y, w, h);
			Image img = rt.gameObject.AddComponent<Image>();
			Button b = rt.gameObject.AddComponent<Button>();
			b.image = img;
			if (label != null)
				Label("Text", rt, x, y, w, h).text = label;
			return b;
		}

		// A toggle: its Image, the Toggle and a label.
		static Toggle UiToggle(string name, Transform parent, float x, float y, string label)
		{
			RectTransform rt = UiRect(name, parent, x, y, 240f, 50f);
			Toggle t = rt.gameObject.AddComponent<Toggle>();
			t.image = rt.gameObject.AddComponent<Image>();
			Label("Text", rt, x, y, 240f, 50f).text = label;
			return t;
		}

		static GameObject Panel(string name, Transform parent)
		{
			return UiRect(name, parent, ScreenWidth * 0.5f, ScreenHeight * 0.5f, ScreenWidth, ScreenHeight).gameObject;
		}

		static GameObject ButtonPrefab()
		{
			RectTransform rt = UiRect("ButtonPrefab", null, 0f, 0f, 240f, 40f);
			rt.gameObject.AddComponent<Image>();
			rt.gameObject.AddComponent<Button>().image = rt.GetComponent<Image>();
			Label("Text", rt, 0f, 0f, 240f, 40f);
			return rt.gameObject;
		}

		static UIController BuildInGameUI()
		{
			// The canvas: screen-space overlay (no camera), 1280 x 720, so RectTransform positions are screen pixels.
			GameObject canvasGo = Root("InGameUI");
			canvasGo.AddComponent<RectTransform>();
			RectTransform canvasRt = canvasGo.GetComponent<RectTransform>();
			canvasRt.sizeDelta = new Vector2(ScreenWidth, ScreenHeight);
			canvasRt.pivot = Vector2.zero;
			canvasRt.position = Vector3.zero;
			canvasGo.AddComponent<Canvas>().worldCamera = null;
			Transform canvas = canvasGo.transform;

			// HUD.
			GameObject hud = Panel("Panel_HUD", canvas);
			Transform h = hud.transform;
			Text raceTimer = Label("RaceTimer", h, 640f, 690f);
			Text racePosition = Label("RacePosition", h, 1180f, 690f, 160f);
			Text lapTimes = Label("LapTimes", h, 160f, 650f, 300f, 120f);
			GameObject wrongWay = Label("WrongWay", h, 640f, 560f).gameObject;
			wrongWay.GetComponent<Text>().text = "Wrong Way!";
			Button resetToTrack = UiButton("ResetToTrackButton", h, 640f, 500f, 240f, 60f, "Reset to track");
			Image weaponIcon = Ui<Image>("WeaponIcon", h, 1180f, 400f, 80f, 80f);
			GameObject counter1 = Ui<Image>("WeaponCounter1Shot", h, 1180f, 340f, 20f, 20f).gameObject;
			GameObject[] counter2 = {
				Ui<Image>("WeaponCounter2Shot_0", h, 1160f, 340f, 20f, 20f).gameObject,
				Ui<Image>("WeaponCounter2Shot_1", h, 1200f, 340f, 20f, 20f).gameObject };
			GameObject[] counter3 = {
				Ui<Image>("WeaponCounter3Shot_0", h, 1150f, 340f, 20f, 20f).gameObject,
				Ui<Image>("WeaponCounter3Shot_1", h, 1180f, 340f, 20f, 20f).gameObject,
				Ui<Image>("WeaponCounter3Shot_2", h, 1210f, 340f, 20f, 20f).gameObject };
			// The missile reticle: it fades in over the target while its side marks close in.
			Image reticleImage = Ui<Image>("Reticle", h, 640f, 360f, 80f, 80f);
			Reticle reticle = reticleImage.gameObject.AddComponent<Reticle>();
			reticle.m_leftImage = Ui<Image>("ReticleLeft", reticleImage.transform, 600f, 360f, 20f, 80f);
			reticle.m_rightImage = Ui<Image>("ReticleRight", reticleImage.transform, 680f, 360f, 20f, 80f);
			reticle.m_alpha = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
			reticle.m_xPos = new AnimationCurve(new Keyframe(0f, 80f), new Keyframe(1f, 40f));

			// Position markers: the first (top) is the template cloned for every racer, the last (bottom) ends the bar.
			Transform markers = UiRect("PositionMarkers", h, 40f, 450f, 40f, 300f);
			Image firstMarker = Ui<Image>("FirstPositionMarker", markers, 40f, 590f, 32f, 32f);
			Label("Text", firstMarker.transform, 40f, 590f, 32f, 32f);
			Image lastMarker = Ui<Image>("LastPositionMarker", markers, 40f, 310f, 32f, 32f);
			Label("Text", lastMarker.transform, 40f, 310f, 32f, 32f);

			// Thrust and speed bars.
			Bar("ThrustBar", h, 1230f, 260f);
			Bar("SpeedBar", h, 900f, 40f);

			// Touch controls: left steer halves, thrust stick on the right, fire and brakes.
			UiButton("LeftJoystickPanel_L", h, 120f, 200f, 200f, 300f);
			UiButton("LeftJoystickPanel_R", h, 340f, 200f, 200f, 300f);
			UiButton("RightJoystickPanel", h, 1060f, 260f, 300f, 400f);
			UiButton("FireButton", h, 1180f, 600f, 150f, 150f);
			UiButton("BrakeButton", h, 640f, 80f, 240f, 100f);
			UiButton("LeftBrakeButton", h, 120f, 450f, 160f, 100f);
			UiButton("RightBrakeButton", h, 340f, 450f, 160f, 100f);

			// Debug readouts, hidden until the debug menu's toggles show them.
			Text fps = Label("DebugFPS", h, 640f, 640f);
			Text linearSpeed = Label("DebugLinearSpeed", h, 640f, 610f);
			Text angularSpeed = Label("DebugAngularSpeed", h, 640f, 580f);
			UILineRenderer[] graphs = new UILineRenderer[4];
			for (int i = 0; i < graphs.Length; i++)
				graphs[i] = Ui<UILineRenderer>("DebugGraph" + (i + 1), h, 640f, 520f - 60f * i, 400f, 50f);
			foreach (Component c in new Component[] { fps, linearSpeed, angularSpeed, graphs[0], graphs[1], graphs[2], graphs[3] })
				c.gameObject.SetActive(false);

			// Texts outside the HUD (shown while the HUD is hidden at the end of the race).
			Text go321 = Label("321Go", canvas, 640f, 400f, 300f, 120f);
			Text playerMessage = Label("PlayerMessage", canvas, 640f, 300f, 600f, 80f);
			GameObject endOfRace = Panel("Panel_EndOfRace", canvas);
			Button inGameMenu = UiButton("InGameMenuButton", canvas, 1240f, 690f, 60f, 40f, "II");
			Button advance = UiButton("AdvanceButton", canvas, 1100f, 80f, 240f, 60f, "Advance");
			Button exit = UiButton("ExitButton", canvas, 1100f, 80f, 240f, 60f, "Exit");

			// Menus.
			GameObject menu = Panel("Panel_Menu", canvas);
			Slider music = Ui<Slider>("MusicSlider", menu.transform, 640f, 400f, 400f, 40f);
			Slider sfx = Ui<Slider>("SfxSlider", menu.transform, 640f, 340f, 400f, 40f);
			GameObject debug = Panel("Panel_Debug", canvas);
			GameObject physicsButtons = Panel("Panel_Physics", debug.transform);
			GameObject levels = Panel("Panel_Levels", canvas);
			Panel("Panel", Panel("Panel_VerticalScroll", levels.transform).transform);
			GameObject tournament = Panel("Panel_Tournament", canvas);
			GameObject tutorial = Panel("Panel_Tutorial", canvas);
			Text tutorialText = Label("TutorialText", tutorial.transform, 640f, 200f, 800f, 100f);

			// Result panels, built inactive (their OnEnable reads the finished race).
			RaceResultsPanel raceResults = ResultsPanel(canvas);
			TimeTrialResultsPanel timeTrial = Panel("Panel_TimeTrialResults", canvas).AddComponent<TimeTrialResultsPanel>();
			timeTrial.m_bestLapTimeEver = Label("BestLapTimeEver", timeTrial.transform, 800f, 500f);
			timeTrial.m_bestLapTimeThisSession = Label("BestLapTimeThisSession", timeTrial.transform, 800f, 440f);
			timeTrial.m_bestRaceTimeEver = Label("BestRaceTimeEver", timeTrial.transform, 800f, 380f);
			timeTrial.m_raceTimeThisSession = Label("RaceTimeThisSession", timeTrial.transform, 800f, 320f);
			timeTrial.gameObject.SetActive(false);
			TargetPracticeResultsPanel targetPractice = Panel("Panel_TargetPracticeResults", canvas).AddComponent<TargetPracticeResultsPanel>();
			targetPractice.m_targetsHitText = Label("TargetsHit", targetPractice.transform, 800f, 500f);
			targetPractice.m_weaponsFiredText = Label("WeaponsFired", targetPractice.transform, 800f, 440f);
			targetPractice.m_hitRatioText = Label("HitRatio", targetPractice.transform, 800f, 380f);
			targetPractice.gameObject.SetActive(false);

			// The controller, on its own object with the scene list and the voice-over source.
			GameObject uiGo = Root("UIController");
			uiGo.AddComponent<ReadSceneNames>().scenes = (string[])SceneNames.Clone();
			UIController ui = uiGo.AddComponent<UIController>();
			ui.m_audioSource = uiGo.AddComponent<AudioSource>();
			ui.m_menuPanel = menu;
			ui.m_debugMenuPanel = debug;
			ui.m_levelsMenuPanel = levels;
			ui.m_buttonPrefab = EngineHost.BuildPrefab(ButtonPrefab);
			ui.m_physicsButtonPanel = physicsButtons;
			ui.m_hudPanel = hud;
			ui.m_endOfRacePanel = endOfRace;
			ui.m_raceResultsPanel = raceResults.gameObject;
			ui.m_tournamentPanel = tournament;
			ui.m_timeTrialResultsPanel = timeTrial;
			ui.m_targetPracticeResultsPanel = targetPractice;
			ui.m_inGameMenuButton = inGameMenu;
			ui.m_musicSlider = music;
			ui.m_sfxSlider = sfx;
			ui.m_raceTimer = raceTimer.gameObject;
			ui.m_racePosition = racePosition.gameObject;
			ui.m_321Go = go321.gameObject;
			ui.m_playerMessage = playerMessage.gameObject;
			ui.m_lapTimes = lapTimes.gameObject;
			ui.m_wrongWayIndicator = wrongWay;
			ui.m_resetToTrackButton = resetToTrack.gameObject;
			ui.m_advanceButton = advance.gameObject;
			ui.m_exitButton = exit.gameObject;
			ui.m_firstPositionMarker = firstMarker.gameObject;
			ui.m_lastPositionMarker = lastMarker.gameObject;
			ui.m_weaponIcon = weaponIcon;
			ui.m_weaponIconMine = Resources.Load<Sprite>("WEAPONS/Weapon_D");
			ui.m_weaponIconMissile = Resources.Load<Sprite>("WEAPONS/Weapon_B");
			ui.m_weaponIconMachineGun = Resources.Load<Sprite>("WEAPONS/Weapon_C");
			ui.m_weaponIconAutoCannon = Resources.Load<Sprite>("WEAPONS/Weapon_E");
			ui.m_weaponCounter1Shot = counter1;
			ui.m_weaponCounter2Shot = counter2;
			ui.m_weaponCounter3Shot = counter3;
			ui.m_audioOffensiveEnable = Clip("OffensiveWeapon", 0.5f, 523f);
			ui.m_audioDefensiveEnable = Clip("DefensiveWeapon", 0.5f, 392f);
			ui.m_audioFinalLap = Clip("FinalLap", 0.6f, 587f);
			ui.m_321Claxon = Clip("Claxon321", 0.2f, 440f);
			ui.m_GOClaxon = Clip("ClaxonGO", 0.4f, 880f);
			ui.m_tutorialTextPanel = tutorial;
			ui.m_tutorialText = tutorialText;
			ui.m_tutorialTextAppear = Clip("TutorialAppear", 0.2f, 700f);
			ui.m_tutorialTextDisappear = Clip("TutorialDisappear", 0.2f, 500f);
			ui.m_debugFPSText = fps;
			ui.m_debugLinearSpeedText = linearSpeed;
			ui.m_debugAngularSpeedText = angularSpeed;
			ui.m_debugGraph1 = graphs[0];
			ui.m_debugGraph2 = graphs[1];
			ui.m_debugGraph3 = graphs[2];
			ui.m_debugGraph4 = graphs[3];

			// The buttons a player taps, wired as the editor wires them.
			advance.onClick.AddListener(ui.OnButtonClick_Advance);
			exit.onClick.AddListener(ui.OnButtonClick_Exit);
			resetToTrack.onClick.AddListener(ui.OnButtonClick_ResetToTrack);
			// The in-race menu (the editor's listeners may name the controller's private handlers).
			inGameMenu.onClick.AddListener(Handler(ui, "OnButtonClick_MainMenu"));
			UiButton("ResumeButton", menu.transform, 640f, 580f, 240f, 50f, "Resume").onClick.AddListener(Handler(ui, "OnButtonClick_BackToGame"));
			UiButton("RestartButton", menu.transform, 640f, 520f, 240f, 50f, "Restart").onClick.AddListener(Handler(ui, "OnButtonClick_RestartRace"));
			UiButton("CameraButton", menu.transform, 640f, 460f, 240f, 50f, "Change camera").onClick.AddListener(ui.OnButtonClick_ChangeCamera);
			UiButton("DebugButton", menu.transform, 640f, 280f, 240f, 50f, "Debug").onClick.AddListener(Handler(ui, "OnButtonClick_DebugOptions"));
			UiButton("MenuExitButton", menu.transform, 640f, 220f, 240f, 50f, "Exit").onClick.AddListener(ui.OnButtonClick_Exit);
			UiButton("LevelsButton", debug.transform, 640f, 160f, 240f, 50f, "Levels").onClick.AddListener(Handler(ui, "OnButtonClick_Levels"));
			UiButton("BackButton", debug.transform, 640f, 100f, 240f, 50f, "Back").onClick.AddListener(Handler(ui, "OnButtonClick_BackToGame"));
			UiToggle("FPSToggle", debug.transform, 640f, 520f, "FPS").onValueChanged.AddListener(ui.Debug_ToggleFPS);
			UiToggle("SpeedToggle", debug.transform, 640f, 460f, "Speed").onValueChanged.AddListener(ui.Debug_ToggleSpeed);
			UiToggle("GraphsToggle", debug.transform, 640f, 400f, "Graphs").onValueChanged.AddListener(ui.Debug_ToggleGraphs);
			UiToggle("RaycasterShadowsToggle", debug.transform, 640f, 340f, "Raycast shadows").onValueChanged.AddListener(ui.Debug_ToggleRaycasterShadows);
			music.onValueChanged.AddListener(ui.OnMusicVolumeChanged);
			sfx.onValueChanged.AddListener(ui.OnSfxVolumeChanged);
			return ui;
		}

		static UnityEngine.Events.UnityAction Handler(object target, string method)
		{
			return (UnityEngine.Events.UnityAction)System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), target, method);
		}

		static ThrustBar Bar(string name, Transform parent, float x, float y)
		{
			RectTransform rt = UiRect(name, parent, x, y, 40f, 300f);
			Image img = rt.gameObject.AddComponent<Image>();
			img.material = Mat(name + "Material");
			ThrustBar bar = rt.gameObject.AddComponent<ThrustBar>();
			bar.m_image = img;
			return bar;
		}

		// The race results: one row (position, name, time) per racer, eight rows.
		static RaceResultsPanel ResultsPanel(Transform canvas)
		{
			GameObject panel = Panel("Panel_RaceResults", canvas);
			RaceResultsItem[] items = new RaceResultsItem[8];
			for (int i = 0; i < items.Length; i++)
			{
				float y = 600f - 60f * i;
				RaceResultsItem item = Ui<RaceResultsItem>("RaceResultsItem_" + i, panel.transform, 640f, y, 800f, 50f);
				item.m_position = Label("Position", item.transform, 300f, y, 80f, 50f);
				item.m_name = Label("Name", item.transform, 600f, y, 400f, 50f);
				item.m_time = Label("Time", item.transform, 950f, y, 200f, 50f);
				items[i] = item;
			}
			RaceResultsPanel results = panel.AddComponent<RaceResultsPanel>();
			results.m_items = items;
			panel.SetActive(false);
			return results;
		}

		// ---------------- Cameras, weapons, racers ----------------

		static void BuildGameCamera()
		{
			GameObject go = Root("GameCamera");
			At(go, new Vector3(Radius, 5f, -30f));
			Camera cam = go.AddComponent<Camera>();
			SmoothFollow follow = go.AddComponent<SmoothFollow>();
			follow.m_camera = cam;
			// Bloom on a system fast enough for it.
			go.AddComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
			go.AddComponent<EnablePostEffects>();
		}

		// The start camera sweeps along its "Pos" spline past the grid while looking at the player.
		static void BuildStartCamera()
		{
			GameObject go = Root("StartCamera");
			StartCamera sc = go.AddComponent<StartCamera>();
			sc.m_positionMode = StartCamera.PositionMode.StartCam_Spline_Time;
			sc.m_targetMode = StartCamera.TargetMode.StartCam_Player;
			sc.m_positionSplineTotalTimeSec = 3f;
			sc.m_targetSplineTotalTimeSec = 3f;

			At(Go("StartCameraView", go.transform), PointAt(0.15f, 8f), Quaternion.LookRotation(DrivingForward(0f, false), Vector3.up)).AddComponent<Camera>();

			CurvySpline pos = Go<CurvySpline>("Spline_Pos", go.transform);
			float[] posAngles = { 0.2f, 0.1f, 0f, -0.1f, -0.2f };
			for (int i = 0; i < posAngles.Length; i++)
				At(Go("CP" + i, pos.transform), PointAt(posAngles[i], 6f + i));

			CurvySpline look = Go<CurvySpline>("Spline_Look", go.transform);
			float[] lookAngles = { 0f, -0.2f, -0.4f };
			for (int i = 0; i < lookAngles.Length; i++)
				At(Go("CP" + i, look.transform), PointAt(lookAngles[i], 1f));
		}

		// A replay camera zone a quarter lap after the finish line (driving along -x there): a trigger box 40 m long,
		// the camera dollying along its "Pos" spline beside the track by the player's progress through the zone,
		// looking at the player.
		static void BuildReplayCamera()
		{
			float a = 0.5f * Mathf.PI;
			GameObject go = Root("ReplayCamera_0");
			At(go, PointAt(a, 5f), Quaternion.LookRotation(DrivingForward(a, true), Vector3.up));
			Box(go, Vector3.zero, new Vector3(2f * HalfWidth, 10f, 40f), null, true);
			ReplayCamera rc = go.AddComponent<ReplayCamera>();
			rc.m_positionMode = ReplayCamera.PositionMode.Spline_Player;
			rc.m_targetMode = ReplayCamera.TargetMode.Player;
			Go<Camera>("ReplayCameraView", go.transform);

			CurvySpline pos = Go<CurvySpline>("Spline_Pos", go.transform);
			pos.Interpolation = CurvyInterpolation.Linear;
			Local(Go("CP0", pos.transform), new Vector3(HalfWidth + 4f, 3f, -20f));
			Local(Go("CP1", pos.transform), new Vector3(HalfWidth + 4f, 3f, 20f));
		}

		// A trackside billboard beside the finish straight: lit by the track's lights, its picture changed at every lap.
		static void BuildTrackside()
		{
			float a = 0.1f;
			GameObject go = Root("Billboard");
			float r = Radius + HalfWidth + 3f;
			At(go, new Vector3(r * Mathf.Cos(a), 4f, r * Mathf.Sin(a)));
			MeshRenderer screen = MeshChild("BillboardScreen", go.transform, "Billboard");
			go.AddComponent<TrackLightable>();
			RendererHolder holder = go.AddComponent<RendererHolder>();
			holder.m_tag = RendererHolder.Tag.MaterialSwap;
			holder.m_renderers = new MeshRenderer[] { screen };
			MaterialSwapper swapper = go.AddComponent<MaterialSwapper>();
			swapper.m_renderers = holder;
			swapper.m_textures = new Texture2D[3];
			for (int i = 0; i < swapper.m_textures.Length; i++)
			{
				swapper.m_textures[i] = new Texture2D(64, 32);
				swapper.m_textures[i].name = "BillboardPicture" + i;
			}
		}

		static void BuildWeaponManager()
		{
			WeaponManager wm = Root("WeaponManager").AddComponent<WeaponManager>();
			wm.m_bulletPrefab = EngineHost.BuildPrefab(Prefabs.Bullet);
			wm.m_heavyBulletPrefab = EngineHost.BuildPrefab(Prefabs.HeavyBullet);
			wm.m_missilePrefab = EngineHost.BuildPrefab(Prefabs.Missile);
			wm.m_minePrefab = EngineHost.BuildPrefab(Prefabs.Mine);
			wm.m_bulletTrailPrefab = EngineHost.BuildPrefab(() => Prefabs.Trail("BulletTrail"));
			wm.m_heavyBulletTrailPrefab = EngineHost.BuildPrefab(() => Prefabs.Trail("HeavyBulletTrail"));
			wm.m_missileTrailPrefab = EngineHost.BuildPrefab(() => Prefabs.Trail("MissileTrail"));
			wm.m_mineTrailPrefab = EngineHost.BuildPrefab(() => Prefabs.Trail("MineTrail"));
			wm.m_bulletHitPrefab = EngineHost.BuildPrefab(() => Prefabs.Hit("BulletHit"));
			wm.m_heavyBulletHitPrefab = EngineHost.BuildPrefab(() => Prefabs.Hit("HeavyBulletHit"));
			wm.m_missileHitPrefab = EngineHost.BuildPrefab(() => Prefabs.Hit("MissileHit"));
			wm.m_mineHitPrefab = EngineHost.BuildPrefab(() => Prefabs.Hit("MineHit"));
			wm.m_wallSparksPrefab = EngineHost.BuildPrefab(() => Prefabs.Hit("WallSparks"));
		}

		// The racers used when the front end gives none: three rivals ahead on the grid, the player last.
		static void BuildRaceConfigurer()
		{
			RaceConfigurer rc = Root("RaceConfigurer").AddComponent<RaceConfigurer>();
			rc.m_competitors = new RaceConfigurer.ConfigCompetitor[] {
				FrontEndScene.Competitor(RaceConfigurer.CompetitorName.Devastator, false),
				FrontEndScene.Competitor(RaceConfigurer.CompetitorName.Buffy, false),
				FrontEndScene.Competitor(RaceConfigurer.CompetitorName.Spike, false),
				FrontEndScene.Competitor(RaceConfigurer.CompetitorName.RANDOM, true)
			};
		}
	}
}
