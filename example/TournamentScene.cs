// The tournament map scene, built in code as the Unity editor's "Tournament" scene would hold it: TournamentController
// with its UI, a camera looking down on the map, the box the camera is kept in, ProgressionGlobalData with its
// highlight and materials, groups of hex events (CompletionGroup / CompletionEvent with unique GUIDs, a collider each
// for taps, icon and star renderers, compiled award programs, next events and unlocks), the modal dialog and the
// IAP dialog. Award programs are written in the compiled form the editor saves (AwardProgram below).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Build;
using ID = UnlockDB.UnlockableID;
using Op = CompletionEvent.ByteCodes;

namespace Example
{
	// The star-award programs as the editor compiles them: one byte per opcode, PushInteger followed by 4 big-endian bytes.
	public static class AwardProgram
	{
		/// <summary>
		/// These six constants alias the ByteCodes opcodes that push one recorded result onto the
		/// program's stack. The star programs below pass them as the value operand of Compile and
		/// CompileAnd.
		/// </summary>
		public const Op BestLapTime = Op.PushBestLapTime;
		public const Op BestRaceTime = Op.PushBestRaceTime;
		public const Op BestPosition = Op.PushBestRacePosition;
		public const Op WeaponPads = Op.PushMaxWeaponPadsHit;
		public const Op SpeedUpPads = Op.PushMaxSpeedupPadsHit;
		public const Op TargetsDamaged = Op.PushMaxTargetsDamaged;

		// "value <cmp> constant", e.g. Compile(BestPosition, Op.Pop2_Cmp_LTE_Push1, 3) for "best position <= 3".
		public static byte[] Compile(Op value, Op cmp, int constant)
		{
			// Emits postfix order: the result opcode, then the constant, then the comparison,
			// which pops both and pushes one. For example, Compile(BestPosition,
			// Op.Pop2_Cmp_LTE_Push1, 3) yields seven bytes: PushBestRacePosition, PushInteger, 0,
			// 0, 0, 3, Pop2_Cmp_LTE_Push1.
			List<byte> code = new List<byte>();
			code.Add((byte)value);
			PushInteger(code, constant);
			code.Add((byte)cmp);
			return code.ToArray();
		}

		// "(a <cmpA> x) AND (b <cmpB> y)".
		public static byte[] CompileAnd(Op a, Op cmpA, int x, Op b, Op cmpB, int y)
		{
			// Each comparison is complete on its own and leaves one result on the stack, so the
			// trailing AND pops exactly those two. The program is therefore always 7 + 7 + 1 = 15
			// bytes.
			List<byte> code = new List<byte>(Compile(a, cmpA, x));
			code.AddRange(Compile(b, cmpB, y));
			code.Add((byte)Op.Pop2_AND_Push1);
			return code.ToArray();
		}

		/// <summary>
		/// Writes the opcode and then the value, most significant byte first. For 300 (0x0000012C)
		/// the four bytes are 0, 0, 1, 44. For -1 the arithmetic shifts and masks give 255 four
		/// times, so negative constants are stored as two's complement.
		/// </summary>
		public static void PushInteger(List<byte> code, int v)
		{
			code.Add((byte)Op.PushInteger);
			code.Add((byte)((v >> 24) & 0xff));
			code.Add((byte)((v >> 16) & 0xff));
			code.Add((byte)((v >> 8) & 0xff));
			code.Add((byte)(v & 0xff));
		}

		/// <summary>
		/// The same text goes into both m_editor and m_description, so the editor field and the
		/// player-facing description never differ. m_compiled takes the byte program as built by
		/// Compile or CompileAnd.
		/// </summary>
		public static CompletionEvent.AwardCondition Condition(string description, byte[] compiled)
		{
			CompletionEvent.AwardCondition c = new CompletionEvent.AwardCondition();
			c.m_editor = description;
			c.m_description = description;
			c.m_compiled = compiled;
			return c;
		}
	}

	public static class TournamentScene
	{
		const float W = FrontEndScene.W;
		const float H = FrontEndScene.H;

		// GUIDs of the events (unique in the scene, as the editor generates them).
		public const string RootGuid = "6f1c2a0e-0001-4d3b-9a51-midtown-race";
		public const string TutorialGuid = "6f1c2a0e-0002-4d3b-9a51-tutorial";
		public const string ParkRowGuid = "6f1c2a0e-0003-4d3b-9a51-parkrow-trial";
		public const string NorthSquareGuid = "6f1c2a0e-0004-4d3b-9a51-northsq-combat";
		public const string DocklandsGuid = "6f1c2a0e-0005-4d3b-9a51-docklands-combat";
		public const string GroveGuid = "6f1c2a0e-0006-4d3b-9a51-grove-hidden";

		static Texture2D s_atlas;
		static Sprite[] s_icons;

		public static void Build()
		{
			// The UI buttons wired up in BuildController receive clicks only through an
			// EventSystem in the scene, so it is created before any UI.
			Go<EventSystem>("EventSystem");
			Go<IAP>("IAP");

			// ProgressionGlobalData first: the events' Awake draws them with its materials.
			GameObject global = Go("ProgressionGlobalData");
			ProgressionGlobalData pgd = global.AddComponent<ProgressionGlobalData>();
			// Nine materials cover three kinds of map element (event, group, link) in three states
			// (hidden, locked, unlocked). Group below picks from the group trio by the same
			// states.
			pgd.m_completionEventHidden = Mat("HexHidden");
			pgd.m_completionEventLocked = Mat("HexLocked");
			pgd.m_completionEventUnlocked = Mat("HexUnlocked");
			pgd.m_completionGroupHidden = Mat("GroupHidden");
			pgd.m_completionGroupLocked = Mat("GroupLocked");
			pgd.m_completionGroupUnlocked = Mat("GroupUnlocked");
			pgd.m_linkHidden = Mat("LinkHidden");
			pgd.m_linkLocked = Mat("LinkLocked");
			pgd.m_linkUnlocked = Mat("LinkUnlocked");
			pgd.m_highlight = MeshChild("Highlight", global.transform, "HexHighlight").gameObject;
			At(pgd.m_highlight, new Vector3(0f, 0.25f, 0f));

			// The camera looks down on the map; its Start ray finds the ground under the camera.
			GameObject camGo = Go("MapCamera");
			// With a 60 degree downward pitch from height 12, the forward ray meets the plane y =
			// 0 after 12 / tan 60 ≈ 6.93 units of ground distance, at z ≈ 0.93. That point is
			// close to the root hex at the rookie group's origin.
			At(camGo, new Vector3(0f, 12f, -6f), Quaternion.Euler(60f, 0f, 0f));
			Camera cam = camGo.AddComponent<Camera>();
			cam.fieldOfView = 50f;

			GameObject ground = Go("MapGround");
			Box(ground, new Vector3(0f, -1f, 0f), new Vector3(200f, 1f, 200f));
			MeshChild("MapGroundMesh", ground.transform, "MapGround");

			// The box the camera's look-at point is kept in (not hit by taps: a trigger on Ignore Raycast).
			GameObject constraint = Go("CameraConstraint");
			constraint.layer = LayerMask.NameToLayer("Ignore Raycast");
			// As these arguments read, a centre of (2, 0, 3) and a size of 16 by 12 span x −6 to
			// 10 and z −3 to 9. That covers the rookie hexes near the origin and the pro hexes at
			// world x 2 to 6, z 6 to 7.2. The collider is later handed to the controller as
			// m_cameraConstraint.
			BoxCollider constraintBox = Box(constraint, new Vector3(2f, 0f, 3f), new Vector3(16f, 0.2f, 12f), null, true);

			// Must run before any Hex call, because Hex reads s_atlas and s_icons by index into
			// every event.
			MakeIcons();

			// The map: two groups of hexes.
			CompletionGroup rookie = Group("Group_Rookie", new Vector3(0f, 0f, 0f), false, false, pgd);
			// Group_Pro starts locked, so its plate gets the locked group material. Neither group
			// starts hidden.
			CompletionGroup pro = Group("Group_Pro", new Vector3(4f, 0f, 6f), true, false, pgd);

			// Hex positions are local to their group, so the root sits exactly at the rookie
			// group's origin.
			CompletionEvent root = Hex(rookie, RootGuid, ID.Level_DownTown_A_, new Vector3(0f, 0f, 0f), CompletionEvent.GameMode.RACE, false,
				"Your first race. Finish in the top three to open the tournament.", false, false);
			root.m_starAwardConditions = new CompletionEvent.AwardCondition[] {
				AwardProgram.Condition("Finish in the top three", AwardProgram.Compile(AwardProgram.BestPosition, Op.Pop2_Cmp_LTE_Push1, 3)),
				AwardProgram.Condition("Win the race", AwardProgram.Compile(AwardProgram.BestPosition, Op.Pop2_Cmp_EQ_Push1, 1)),
				AwardProgram.Condition("Finish the race in under 0:30", AwardProgram.Compile(AwardProgram.BestRaceTime, Op.Pop2_Cmp_LT_Push1, 30))
			};
			// A free event that races a forced weapon: no weapon choice, the player races missiles.
			root.m_forcedWeapon = WeaponManager.WeaponType.Missile;
			root.m_weaponSelectAvailable = false;
			// Each entry pairs an unlockable with the star count in m_numStarsNeeded. The
			// thresholds rise 1, 2, 3, so every extra star reaches one more entry.
			root.m_unlocks = new CompletionEvent.UnlockData[] {
				Unlock(ID.HoverCar_A_Diffuse_Liv02, 1),
				Unlock(ID.Level_DownTown_B_, 2),
				Unlock(ID.Weapon_Missile, 3)
			};

			CompletionEvent tutorial = Hex(rookie, TutorialGuid, ID.Level_Tutorial_A_, new Vector3(-2f, 0f, 1.2f), CompletionEvent.GameMode.RACE, true,
				"Learn to thrust, steer and brake.", true, false);
			tutorial.m_starAwardConditions = new CompletionEvent.AwardCondition[] {
				AwardProgram.Condition("Finish the tutorial", AwardProgram.Compile(AwardProgram.BestPosition, Op.Pop2_Cmp_LT_Push1, 255)),
				AwardProgram.Condition("Finish in the top two", AwardProgram.Compile(AwardProgram.BestPosition, Op.Pop2_Cmp_LTE_Push1, 2)),
				AwardProgram.Condition("Best lap under 0:16", AwardProgram.Compile(AwardProgram.BestLapTime, Op.Pop2_Cmp_LT_Push1, 16))
			};

			CompletionEvent parkRow = Hex(rookie, ParkRowGuid, ID.Level_DownTown_B_, new Vector3(2f, 0f, 1.2f), CompletionEvent.GameMode.TIME_TRIAL, false,
				"Against the clock: no rivals, just you and the track.", true, false);
			// Replaces the competitor list Hex chose with a single RANDOM entry, and raises the
			// lap count from Hex's default of 2 to 3.
			parkRow.m_competitors = new RaceConfigurer.ConfigCompetitor[] { FrontEndScene.Competitor(RaceConfigurer.CompetitorName.RANDOM, true) };
			parkRow.m_numLaps = 3;
			// In the third condition both parts must hold: race time below 45 and at least one
			// speed-up pad hit (GTE 1).
			parkRow.m_starAwardConditions = new CompletionEvent.AwardCondition[] {
				AwardProgram.Condition("Best lap under 0:16", AwardProgram.Compile(AwardProgram.BestLapTime, Op.Pop2_Cmp_LT_Push1, 16)),
				AwardProgram.Condition("Best lap under 0:14", AwardProgram.Compile(AwardProgram.BestLapTime, Op.Pop2_Cmp_LT_Push1, 14)),
				AwardProgram.Condition("Race under 0:45 and hit a speed-up pad",
					AwardProgram.CompileAnd(AwardProgram.BestRaceTime, Op.Pop2_Cmp_LT_Push1, 45, AwardProgram.SpeedUpPads, Op.Pop2_Cmp_GTE_Push1, 1))
			};

			CompletionEvent northSquare = Hex(pro, NorthSquareGuid, ID.Level_DownTown_C_, new Vector3(0f, 0f, 0f), CompletionEvent.GameMode.COMBAT_RACE, false,
				"Weapons hot. Hit the weapon pads and use what they give you.", true, false);
			// m_inAppPurchaseID is set through SetPrivate like the other private serialized
			// fields. Docklands uses the same GamePack1 value below.
			SetPrivate(northSquare, "m_inAppPurchaseID", UnlockDB.InAppPurchaseID.GamePack1);
			northSquare.m_forcedWeapon = WeaponManager.WeaponType.Missile;
			northSquare.m_weaponSelectAvailable = false;
			// This overrides the m_trackForwardDirection = true default that Hex gives every
			// event.
			northSquare.m_trackForwardDirection = false;
			northSquare.m_starAwardConditions = new CompletionEvent.AwardCondition[] {
				AwardProgram.Condition("Finish in the top three", AwardProgram.Compile(AwardProgram.BestPosition, Op.Pop2_Cmp_LTE_Push1, 3)),
				AwardProgram.Condition("Hit two weapon pads", AwardProgram.Compile(AwardProgram.WeaponPads, Op.Pop2_Cmp_GTE_Push1, 2)),
				AwardProgram.Condition("Win the race", AwardProgram.Compile(AwardProgram.BestPosition, Op.Pop2_Cmp_EQ_Push1, 1))
			};

			CompletionEvent docklands = Hex(pro, DocklandsGuid, ID.Level_Docklands_B_, new Vector3(2f, 0f, 1.2f), CompletionEvent.GameMode.TARGET_PRACTICE, false,
				"Shoot the targets along the docks.", false, false);
			SetPrivate(docklands, "m_inAppPurchaseID", UnlockDB.InAppPurchaseID.GamePack1);
			// Docklands uses the same single RANDOM competitor as parkRow but keeps Hex's default
			// of two laps.
			docklands.m_competitors = new RaceConfigurer.ConfigCompetitor[] { FrontEndScene.Competitor(RaceConfigurer.CompetitorName.RANDOM, true) };
			// The three thresholds rise on the same counter, so meeting 15 also meets 10 and 5.
			docklands.m_starAwardConditions = new CompletionEvent.AwardCondition[] {
				AwardProgram.Condition("Damage 5 targets", AwardProgram.Compile(AwardProgram.TargetsDamaged, Op.Pop2_Cmp_GTE_Push1, 5)),
				AwardProgram.Condition("Damage 10 targets", AwardProgram.Compile(AwardProgram.TargetsDamaged, Op.Pop2_Cmp_GTE_Push1, 10)),
				AwardProgram.Condition("Damage 15 targets", AwardProgram.Compile(AwardProgram.TargetsDamaged, Op.Pop2_Cmp_GTE_Push1, 15))
			};

			// Grove is the only hex created hidden, and it is locked too. Its group, Group_Pro, is
			// locked as well.
			CompletionEvent grove = Hex(pro, GroveGuid, ID.Level_DownTown_F_, new Vector3(-2f, 0f, 1.2f), CompletionEvent.GameMode.RACE, false,
				"Where the rich play.", true, true);
			grove.m_starAwardConditions = new CompletionEvent.AwardCondition[] {
				AwardProgram.Condition("Finish in the top three", AwardProgram.Compile(AwardProgram.BestPosition, Op.Pop2_Cmp_LTE_Push1, 3)),
				AwardProgram.Condition("Finish in the top two", AwardProgram.Compile(AwardProgram.BestPosition, Op.Pop2_Cmp_LTE_Push1, 2)),
				AwardProgram.Condition("Win the race", AwardProgram.Compile(AwardProgram.BestPosition, Op.Pop2_Cmp_EQ_Push1, 1))
			};

			// Links are added only after every hex exists, since each Add needs its target. Hex
			// gave each event an empty list, so these Add calls never meet null. The chains are
			// root to tutorial and parkRow, parkRow to northSquare and docklands, and northSquare
			// to grove. Tutorial, docklands and grove end their chains.
			root.m_nextEvent.Add(tutorial);
			root.m_nextEvent.Add(parkRow);
			parkRow.m_nextEvent.Add(northSquare);
			parkRow.m_nextEvent.Add(docklands);
			northSquare.m_nextEvent.Add(grove);

			// Runs last because it looks the camera up by type, so MapCamera must already exist.
			BuildController(root, constraintBox);
		}

		// ---------------- map ----------------

		static void MakeIcons()
		{
			// One atlas for the hex icons: padlock, race, time trial, money, race with weapons, manoeuvre, target, locked and unpaid.
			s_atlas = new Texture2D(512, 64);
			s_atlas.name = "HexIconAtlas";
			// Eight cells, each 64 pixels wide, fill the 512-pixel width. Sprite i starts at x =
			// 64·i, so index 7 covers 448 to 512. Each pivot is centred, and Hex maps indices 0 to
			// 7 to its icon fields in order.
			s_icons = new Sprite[8];
			for (int i = 0; i < s_icons.Length; i++)
			{
				s_icons[i] = Sprite.Create(s_atlas, new Rect(64f * i, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
				s_icons[i].name = "HexIcon_" + i;
			}
		}

		static CompletionGroup Group(string name, Vector3 position, bool locked, bool hidden, ProgressionGlobalData pgd)
		{
			GameObject go = At(Go(name), position);
			// The group's base plate, drawn with the group material of its state (as saved in the editor).
			MeshRenderer plate = MeshChild("GroupPlate", go.transform, "GroupPlate");
			// Unity throws when assigning a tag that is not defined, so "CompletionGroupTag" must
			// exist in the project's tag list.
			plate.gameObject.tag = "CompletionGroupTag";
			// Hidden is checked first, so a group that is both hidden and locked gets GroupHidden.
			// For example, Group_Pro (locked, not hidden) gets GroupLocked.
			plate.sharedMaterial = hidden ? pgd.m_completionGroupHidden : locked ? pgd.m_completionGroupLocked : pgd.m_completionGroupUnlocked;
			Local(plate.gameObject, new Vector3(0f, -0.3f, 0.6f));
			CompletionGroup group = go.AddComponent<CompletionGroup>();
			// The field gets an empty array rather than null, so the group starts with no unlocks.
			group.m_unlocks = new string[0];
			// Locked and hidden are written through reflection after AddComponent, in the same way
			// Hex sets them on events.
			SetPrivate(group, "m_isLocked", locked);
			SetPrivate(group, "m_isHidden", hidden);
			return group;
		}

		static CompletionEvent.UnlockData Unlock(ID id, int stars)
		{
			CompletionEvent.UnlockData u = new CompletionEvent.UnlockData();
			u.m_unlocks = id;
			u.m_numStarsNeeded = stars;
			return u;
		}

		// Private serialized fields are set as the editor sets them.
		static void SetPrivate(object target, string field, object value)
		{
			// These flags search the runtime type's own instance fields and inherited public ones,
			// but not private fields declared in a base class. A name that matches nothing leaves
			// f null, so SetValue throws NullReferenceException. A value of the wrong type makes
			// SetValue throw ArgumentException.
			System.Reflection.FieldInfo f = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
			f.SetValue(target, value);
		}

		static CompletionEvent Hex(CompletionGroup group, string guid, ID level, Vector3 localPos, CompletionEvent.GameMode mode, bool tutorial,
			string description, bool locked, bool hidden)
		{
			UnlockDB.UnlockableItem item = UnlockDB.GetItem(level);
			// Spaces in the display name become underscores: a name "A B" gives "Event_A_B".
			// Parenting under the group makes localPos relative to the group's position.
			GameObject go = Local(Go("Event_" + item.displayName.Replace(' ', '_'), group.transform), localPos);
			// The hex the player taps.
			Box(go, Vector3.zero, new Vector3(1.8f, 0.4f, 1.6f));

			// These assignments are defaults shared by every hex. Build overwrites some of them
			// per event after Hex returns, such as laps, competitors, forced weapon and award
			// conditions.
			CompletionEvent evt = go.AddComponent<CompletionEvent>();
			evt.m_guid = guid;
			evt.m_trackName = level;
			evt.m_isTutorial = tutorial;
			evt.m_gameMode = mode;
			evt.m_gameSubName = string.Empty;
			evt.m_vehicleClass = ID.HoverCar_A_;
			evt.m_aiDifficulty = 0.8f;
			evt.m_timeDifficulty = FrontEndScene.QuickRaceTimes();
			// The competitors are chosen by the level's index in FrontEndScene.Levels.
			// Array.IndexOf returns −1 for a level that is not in that array.
			evt.m_competitors = FrontEndScene.QuickRaceCompetitors(System.Array.IndexOf(FrontEndScene.Levels, level));
			evt.m_numLaps = 2;
			evt.m_descriptionParagraph1 = description;
			evt.m_trackThumbnail = Resources.Load<Sprite>(item.GetThumbnailPath());
			evt.m_trackOutline = Resources.Load<Sprite>(item.GetOverviewPath());
			evt.m_forcedWeapon = WeaponManager.WeaponType.None;
			evt.m_trackForwardDirection = true;
			evt.m_weaponSelectAvailable = true;
			evt.m_unlocks = new CompletionEvent.UnlockData[0];
			// A fresh list for each event means the Add calls in Build never share or hit a null
			// list.
			evt.m_nextEvent = new List<CompletionEvent>();
			evt.m_starAwardConditions = FrontEndScene.NoAwards();

			evt.m_icon = MeshChild("Icon", go.transform, "HexIcon");
			Local(evt.m_icon.gameObject, new Vector3(0f, 0.21f, 0f));
			// The stars sit in an arc at x −0.4, 0 and 0.4, with the middle one slightly further
			// forward (−0.65 against −0.6). All three start with the StarOff material.
			evt.m_star1 = MeshChild("Star1", go.transform, "StarOff");
			Local(evt.m_star1.gameObject, new Vector3(-0.4f, 0.21f, -0.6f));
			evt.m_star2 = MeshChild("Star2", go.transform, "StarOff");
			Local(evt.m_star2.gameObject, new Vector3(0f, 0.21f, -0.65f));
			evt.m_star3 = MeshChild("Star3", go.transform, "StarOff");
			Local(evt.m_star3.gameObject, new Vector3(0.4f, 0.21f, -0.6f));

			evt.m_icon_textureAtlas = s_atlas;
			evt.m_icon_padlock = s_icons[0];
			evt.m_icon_race = s_icons[1];
			evt.m_icon_timetrial = s_icons[2];
			evt.m_icon_money = s_icons[3];
			evt.m_icon_raceweapons = s_icons[4];
			evt.m_icon_manouver = s_icons[5];
			evt.m_icon_target = s_icons[6];
			evt.m_icon_lockedNeedsPurchase = s_icons[7];

			// Locked and hidden are set last, through reflection, after all public fields are
			// filled.
			SetPrivate(evt, "m_isLocked", locked);
			SetPrivate(evt, "m_isHidden", hidden);
			return evt;
		}

		// ---------------- controller and UI ----------------

		static void BuildController(CompletionEvent root, BoxCollider constraint)
		{
			// The canvas is created first so the panel, the back button and both dialogs can all
			// be parented to it.
			Transform canvas = Ui.Canvas("TournamentUI").transform;

			GameObject go = Go("TournamentController");
			TournamentController tc = go.AddComponent<TournamentController>();
			tc.m_audioSource = go.AddComponent<AudioSource>();
			tc.m_buttonSelect = Clip("ButtonSelect", 0.1f, 880f);
			tc.m_buttonNext = Clip("ButtonNext", 0.1f, 990f);
			tc.m_buttonBack = Clip("ButtonBack", 0.1f, 660f);
			tc.m_buttonError = Clip("ButtonError", 0.3f, 110f);
			tc.m_starWonAudioClip = Clip("StarWon", 0.5f, 1320f);
			tc.m_rootEvent = root;
			tc.m_cameraConstraint = constraint;
			// FindObjectOfType returns one active Camera. With MapCamera as the scene's only
			// camera it gets that one; a second camera would make the pick unpredictable.
			tc.m_camera = Object.FindObjectOfType<Camera>();
			tc.m_starOnMaterial = Mat("StarOn");
			tc.m_starOffMaterial = Mat("StarOff");
			tc.m_starWonEffect = EngineHost.BuildPrefab(() => {
				GameObject fx = Go("StarWonEffect");
				fx.AddComponent<ParticleSystem>();
				return fx;
			});

			// The 192 by 64 texture is split into three 64-pixel cells: off at x 0, on at x 64 and
			// new at x 128.
			Texture2D stars = new Texture2D(192, 64);
			stars.name = "StarIcons";
			tc.m_starOff = Sprite.Create(stars, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
			tc.m_starOff.name = "StarOff";
			tc.m_starOn = Sprite.Create(stars, new Rect(64f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
			tc.m_starOn.name = "StarOn";
			tc.m_starNew = Sprite.Create(stars, new Rect(128f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
			tc.m_starNew.name = "StarNew";

			// The event panel on the right of the map.
			Transform panel = Ui.Panel("EventPanel", canvas, 1040f, 360f, 460f, 700f).transform;
			tc.m_trackTitle = Ui.Text("TrackTitle", panel, 1040f, 680f, 420f, 40f);
			tc.m_trackIcon = Ui.Image("TrackIcon", panel, 940f, 590f, 120f, 120f);
			tc.m_trackOutline = Ui.Image("TrackOutline", panel, 1120f, 590f, 120f, 120f);
			tc.m_descriptionFirstParagraph = Ui.Text("Description", panel, 1040f, 490f, 420f, 80f);
			tc.m_gameModeDescription = Ui.Text("GameMode", panel, 1040f, 440f, 420f, 30f);
			tc.m_numLapsText = Ui.Text("NumLaps", panel, 1040f, 410f, 420f, 30f);
			tc.m_trackDirection = Ui.Text("Direction", panel, 1040f, 380f, 420f, 30f);
			tc.m_bestTimeText = Ui.Text("BestTime", panel, 1040f, 350f, 420f, 30f);
			tc.m_bestLapTimeText = Ui.Text("BestLapTime", panel, 1040f, 320f, 420f, 30f);
			tc.m_bestPositionText = Ui.Text("BestPosition", panel, 1040f, 290f, 420f, 30f);
			// The star images and their descriptions share the rows at y 240, 190 and 140. Each
			// image therefore sits beside the description with the same index in
			// m_uiStarDescriptions.
			tc.m_awardStar1 = Ui.Image("AwardStar1", panel, 860f, 240f, 40f, 40f);
			tc.m_awardStar2 = Ui.Image("AwardStar2", panel, 860f, 190f, 40f, 40f);
			tc.m_awardStar3 = Ui.Image("AwardStar3", panel, 860f, 140f, 40f, 40f);
			tc.m_uiStarDescriptions = new Text[] {
				Ui.Text("StarDescription1", panel, 1070f, 240f, 360f, 40f),
				Ui.Text("StarDescription2", panel, 1070f, 190f, 360f, 40f),
				Ui.Text("StarDescription3", panel, 1070f, 140f, 360f, 40f)
			};
			// OnRace and OnBack are bound as delegates on this tc instance, so clicks reach this
			// controller.
			tc.m_raceButton = Ui.Button("RaceButton", panel, 1140f, 60f, 200f, 60f, "Race!", tc.OnRace);
			Ui.Button("BackButton", canvas, 120f, 60f, 180f, 60f, "Back", tc.OnBack);

			// The dialogs are added to the canvas after the panel and buttons. Unity UI draws
			// later siblings on top, so the dialogs overlay the map UI.
			tc.m_iapDialogController = FrontEndScene.BuildIAPDialog(canvas);
			tc.m_modelDialog = FrontEndScene.BuildModalDialog(canvas);
		}
	}
}
