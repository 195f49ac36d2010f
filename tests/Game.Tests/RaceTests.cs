/*
 * Runs the race level in-process and checks its behaviour through xunit tests. Most tests seed the
 * static PersistentData fields the way a quick race from the front end would, load the track
 * scene, and wait for the global RaceController. They then step frames and hold HUD touches
 * through EngineHost while asserting on racers, UI objects and static results. Statics persist
 * between tests in one process, so StartLevel resets them before each load, and the UI is fetched
 * again after every scene change. Shared helpers treat the track as a ring of radius Radius around
 * the origin, using LevelScene's DrivingForward and PointAt, and reach some private members by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Example.LevelScene;
using Mode = CompletionEvent.GameMode;
using Name = RaceConfigurer.CompetitorName;
using Resp = WipeoutPhysics.OvertakeResponse;
using When = TutorialText.WHEN_TO_DISPLAY;
using What = TutorialText.WHAT_TO_DO;

namespace Game.Tests
{
	// The race level's jobs on the example's level scene, started as the front end (or the tournament) starts it.
	public class RaceTests
	{
		/// <summary>
		/// Used for the private instance fields and methods reached by reflection; the static
		/// avoidance table needs its own Static|NonPublic flags.
		/// </summary>
		const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
		const UnlockDB.UnlockableID Midtown = UnlockDB.UnlockableID.Level_DownTown_A_;

		static RaceConfigurer.ConfigCompetitor Racer(Name name, bool player = false)
		{
			// The physics string is left empty here; the setup test still expects every racer on
			// the HoverCar_A_ preset that StartLevel puts in PersistentData.
			RaceConfigurer.ConfigCompetitor c = new RaceConfigurer.ConfigCompetitor();
			c.m_name = name;
			c.m_physics = string.Empty;
			c.m_isPlayer = player;
			return c;
		}

		static RaceConfigurer.ConfigCompetitor[] FourRacers()
		{
			// The setup test sorts racers by m_startPosition and finds them in this array's order,
			// so Devastator takes slot 0 and the player the last slot.
			return new[] { Racer(Name.Devastator), Racer(Name.RANDOM), Racer(Name.RANDOM), Racer(Name.RANDOM, true) };
		}

		static RaceConfigurer.ConfigCompetitor[] PlayerAlone()
		{
			return new[] { Racer(Name.RANDOM, true) };
		}

		// The level loaded with PersistentData as the front end sets it for a quick race.
		static RaceController StartLevel(Mode mode, bool forward, int laps, RaceConfigurer.ConfigCompetitor[] racers, Action before = null)
		{
			// Runs before the statics are written, so every level starts from a new data directory
			// and freshly registered program state.
			TestGame.NewDataDir();
			Program.RegisterAll();
			// Kept false so the level reads the m_frontEnd* quick-race fields set below.
			TournamentController.m_isInTournament = false;
			PersistentData.m_frontEndTrackName = Midtown;
			PersistentData.FrontEndTrackForwardDirection = forward;
			PersistentData.m_frontEndGameMode = mode;
			PersistentData.m_frontEndSubGameMode = "";
			PersistentData.m_frontEndNumLaps = laps;
			PersistentData.m_competitors = racers;
			PersistentData.m_vehicleShell = UnlockDB.UnlockableID.HoverCar_A_;
			PersistentData.m_vehiclePhysics = "HoverCar_A_";
			PersistentData.m_vehicleLivery = null;
			PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.MachineGun;
			// Read at load time; the AI test overwrites it after the level has loaded.
			PersistentData.m_timeDifficulty = new float[] { 31f, 32.25f, 33.5f };
			// Runs after the defaults and before the load, so a test can override any field (such
			// as the track) or seed prefs and records the level will read.
			if (before != null)
				before();
			// The scene path comes from the chosen track's UnlockDB entry; the load completes on
			// later frames, hence the wait below.
			SceneManager.LoadScene(UnlockDB.GetItem(PersistentData.m_frontEndTrackName).pathToActualResource);
			// Waits up to 5 seconds for the level to set the static controller, then runs two more
			// frames before handing it back.
			Program.WaitUntil(() => RaceController.m_globalController != null, 5f, "the level");
			Program.Step(2);
			return RaceController.m_globalController;
		}

		static UIController Ui()
		{
			// Looked up again after every scene load, since the previous UIController goes with
			// its scene.
			return UnityEngine.Object.FindObjectOfType<UIController>();
		}

		// A touch on a HUD panel at a place given as the game normalises it (-1..1 across and up); the HUD's
		// canvas is a screen-space overlay, so a panel's position is its centre's screen point.
		static Touch Thrust()
		{
			// The last argument differs for each touch held at the same time: 1 for thrust, 2 to 4
			// for the steering, fire and brake touches used with it.
			return Program.PanelTouch("RightJoystickPanel", 0f, 0.8f, 1);
		}

		static void WaitForGo(RaceController rc)
		{
			// Thirty seconds leaves room for the start camera flight and the countdown before
			// racing begins.
			Program.WaitUntil(() => rc.IsRacing(), 30f, "GO");
		}

		static float Speed(RacerData r)
		{
			return r.GetComponent<Rigidbody>().velocity.magnitude;
		}

		static float Yaw(RacerData r)
		{
			// Projects the angular velocity onto the ship's own up axis; with Unity's left-handed
			// axes a positive value is a turn to the right.
			return Vector3.Dot(r.GetComponent<Rigidbody>().angularVelocity, r.transform.up);
		}

		static float Angle(Vector3 p)
		{
			// Polar angle of the XZ position from +X toward +Z, folded into 0..2π: a point at (0,
			// 0, -5) gives atan2(-5, 0) = -π/2, returned as 3π/2.
			float a = Mathf.Atan2(p.z, p.x);
			return a < 0f ? a + 2f * Mathf.PI : a;
		}

		static bool FacesForward(RacerData r, bool forward)
		{
			// True when the ship's forward lies within about 25.8 degrees (acos 0.9) of the
			// driving direction at its own angle round the ring, for the given direction of
			// travel.
			return Vector3.Dot(r.transform.forward, DrivingForward(Angle(r.transform.position), forward)) > 0.9f;
		}

		static void AssertOnTrack(RacerData r)
		{
			// Height is ignored; the horizontal distance from the origin must fall inside the band
			// Radius ± HalfWidth.
			Assert.InRange(new Vector2(r.transform.position.x, r.transform.position.z).magnitude, Radius - HalfWidth, Radius + HalfWidth);
		}

		static string Lod(RacerData r)
		{
			// Takes the first MeshRenderer whose name contains "_lod" in any case and returns its
			// texture's name; First throws if the ship has no such renderer.
			return r.GetComponentsInChildren<MeshRenderer>().First(m => m.name.ToLower().Contains("_lod")).material.mainTexture.name;
		}

		// ---------------------------------------------------------------- 1. setup

		[Fact]
		public void LevelSetsUpDirectionGridRacersAndModeItems()
		{
			// A two-lap time trial in reverse; the before action sets the player's name and livery
			// so both can be checked on the player's ship.
			RaceController rc = StartLevel(Mode.TIME_TRIAL, false, 2, FourRacers(), () =>
			{
				PlayerPrefs.SetString("PlayerName", "Ace");
				PersistentData.m_vehicleLivery = FrontEndController.LoadTextureResource("VEHICLES/HoverCar_A_Diffuse_Liv03");
			});
			// Reversing the track turns the helper round; the 179..181 band allows for float error
			// around 180.
			Assert.InRange(GameObject.Find("TrackFollowerHelper").transform.eulerAngles.y, 179f, 181f);
			Transform grid = GameObject.Find("StartGridAI_Prefab").transform;
			// Sorting by start position makes the array index equal to the grid slot.
			RacerData[] racers = rc.GetRacers().OrderBy(r => r.m_startPosition).ToArray();
			Assert.Equal(4, racers.Length);
			foreach (RacerData r in racers)
			{
				// In reverse each racer must sit within 1 m, horizontally, of its slot's
				// "<n>_reverse_" child under the grid.
				Vector3 d = r.transform.position - grid.Find(r.m_startPosition + "_reverse_").position;
				Assert.True(new Vector2(d.x, d.z).magnitude < 1f, r.m_racerName + " off its grid cell by " + d);
				Assert.True(FacesForward(r, false));
				Assert.Equal("HoverCar_A_", r.Physics.m_currentPresetName);
			}
			Assert.Same(rc.GetPlayer1(), racers[3]);
			Assert.Equal("Ace", racers[3].m_racerName);
			// The livery chosen in the before action reaches the player's LOD mesh.
			Assert.StartsWith("HoverCar_A_Diffuse_Liv03", Lod(racers[3]));
			// The last start spline is the last grid slot's own.
			AISplineData splines = UnityEngine.Object.FindObjectOfType<AISplineData>();
			// Asked with the player's grid position and the full count of start splines, the
			// lookup returns the last start spline.
			Assert.True(splines.GetStartSpline(racers[3].transform.position, splines.m_startSplines.Length).IsSpline(splines.m_startSplines.Last()));
			Assert.Equal("Devastator", racers[0].m_racerName);
			Assert.StartsWith("HoverCar_B_", racers[0].name);
			Assert.StartsWith("HoverCar_B_Diffuse_Liv00", Lod(racers[0]));
			// RANDOM rivals take rows one after another, cycling past the last and skipping row 0.
			List<FrontEndController.CompetitorData> rows = FrontEndController.m_competitorDefaults;
			// Finds which defaults row the first RANDOM rival came from; the range check rules out
			// row 0.
			int row2 = rows.FindIndex(c => c.m_name == racers[1].m_racerName);
			Assert.InRange(row2, 1, rows.Count - 1);
			// With six rows, a first pick at row 3 puts the second at row 4, while a first pick at
			// row 5 (the last) wraps round to row 1.
			Assert.Equal(rows[row2 + 1 == rows.Count ? 1 : row2 + 1].m_name, racers[2].m_racerName);

			GameObject[] items = GameObject.Find("RaceInitiator").GetComponent<RaceInitiator>().m_initialisationItems;
			// Of the mode's initialisation items only the time-trial one may be active after the
			// setup.
			Assert.Equal(new[] { "levelspecific_time_trial" }, items.Where(g => g.activeSelf).Select(g => g.name).ToArray());
		}

		// ---------------------------------------------------------------- 2. start camera and countdown

		[Fact]
		public void StartCameraThenCountdownThenGo()
		{
			RaceController rc = StartLevel(Mode.RACE, true, 2, FourRacers());
			UIController ui = Ui();
			RacerData player = rc.GetPlayer1();
			StartCamera sc = UnityEngine.Object.FindObjectOfType<StartCamera>();
			// The start camera's flight is already playing when the level hands back control.
			Assert.True(sc.IsPlaying());
			Text go321 = ui.m_321Go.GetComponent<Text>();
			Transform gameCamera = GameObject.Find("GameCamera").transform;
			Transform posSpline = sc.transform.Find("Spline_Pos");
			// flightEnd follows the game camera only while the start camera plays, so after the
			// loop it holds the last position of the flight.
			Vector3 grid = player.transform.position, flightStart = gameCamera.position, flightEnd = flightStart;
			List<string> shown = new List<string>(), heard = new List<string>();
			AudioClip lastClip = null;
			// Thrust is held through the countdown so the loop can show that the ship does not
			// move before GO.
			EngineHost.SetTouches(Thrust());
			while (!rc.IsRacing())
			{
				if (sc.IsPlaying())
					flightEnd = gameCamera.position;
				Program.Step();
				// Each distinct non-empty countdown text is recorded once, and none may appear
				// while the start camera is still playing.
				if (go321.text != "" && (shown.Count == 0 || shown.Last() != go321.text))
				{
					shown.Add(go321.text);
					Assert.False(sc.IsPlaying());
				}
				// lastClip is cleared whenever nothing plays, so the same clip played again after
				// a gap counts again; this is how "Claxon321" is heard three times.
				AudioClip clip = ui.m_audioSource.isPlaying ? ui.m_audioSource.clip : null;
				if (clip != null && clip != lastClip)
					heard.Add(clip.name);
				lastClip = clip;
				// Checked again after the step, since the race may have started during it and the
				// player may then move.
				if (!rc.IsRacing())
				{
					Assert.Equal("", ui.m_raceTimer.GetComponent<Text>().text);
					Assert.True(new Vector2(player.transform.position.x - grid.x, player.transform.position.z - grid.z).magnitude < 0.5f, "moved before GO");
				}
			}
			// Six frames after GO the current clip is added, catching the GO sound if it started
			// after the loop ended.
			Program.Step(6);
			heard.Add(ui.m_audioSource.clip.name);
			Assert.Equal(new[] { "3", "2", "1", "GO" }, shown);
			Assert.Equal(new[] { "Claxon321", "Claxon321", "Claxon321", "ClaxonGO" }, heard.Take(4).ToArray());
			// The game camera flew the "Pos" spline to its end; the follow camera has it back.
			Assert.True((flightEnd - posSpline.GetChild(posSpline.childCount - 1).position).magnitude < 2f);
			Assert.True((flightEnd - flightStart).magnitude > 20f);
			Assert.True(gameCamera.GetComponent<SmoothFollow>().enabled);

			// Two seconds of thrust after GO: the race clock runs, the timer text appears and the
			// ship has left the grid by more than 10 m.
			TestGame.Seconds(2f);
			Assert.True(rc.GetCurrentRaceTime() > 1.5f);
			Assert.NotEqual("", ui.m_raceTimer.GetComponent<Text>().text);
			Assert.True((player.transform.position - grid).magnitude > 10f);
		}

		// ---------------------------------------------------------------- 3. player driving

		[Fact]
		public void PlayerDrivesByHudTouchesAndIsResetToTheTrack()
		{
			RaceController rc = StartLevel(Mode.RACE, true, 3, PlayerAlone());
			RacerData p = rc.GetPlayer1();
			UIController ui = Ui();
			WaitForGo(rc);
			EngineHost.SetTouches(Thrust());
			TestGame.Seconds(3f);
			Assert.True(Speed(p) > 20f);
			// The HUD bars' material _ColorMask values are expected to rise with speed and thrust
			// after three seconds at full thrust.
			Assert.True(GameObject.Find("SpeedBar").GetComponent<ThrustBar>().m_image.material.GetFloat("_ColorMask") > 0.2f);
			Assert.True(GameObject.Find("ThrustBar").GetComponent<ThrustBar>().m_image.material.GetFloat("_ColorMask") > 0.5f);

			// Steering: the yaw rate (positive to the right) against the rate without steering.
			foreach (string side in new[] { "LeftJoystickPanel_L", "LeftJoystickPanel_R" })
			{
				// The baseline is taken before each steering touch; after 0.3 s the left panel
				// must lower the yaw rate by more than 0.2 and the right raise it, then 0.7 s
				// without steering lets the ship straighten.
				float straight = Yaw(p);
				EngineHost.SetTouches(Thrust(), Program.PanelTouch(side, 0f, 0f, 2));
				TestGame.Seconds(0.3f);
				Assert.True(side.EndsWith("L") ? Yaw(p) < straight - 0.2f : Yaw(p) > straight + 0.2f, side + ": yaw " + straight + " -> " + Yaw(p));
				EngineHost.SetTouches(Thrust());
				TestGame.Seconds(0.7f);
			}

			// Fire with a weapon picked up.
			p.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			int ammo = p.GetAmmoCount();
			EngineHost.SetTouches(Thrust(), Program.PanelTouch("FireButton", 0f, 0f, 3));
			TestGame.Seconds(0.5f);
			Assert.True(p.GetAmmoCount() < ammo);

			foreach (string brake in new[] { "LeftBrakeButton", "RightBrakeButton", "BrakeButton" })
			{
				// Each brake test starts from the track and builds speed for 2.5 s; the brake
				// touch then replaces thrust, and the ship must lose more than 2 units of speed in
				// 0.3 s.
				rc.ResetPlayer1ToTrack();
				EngineHost.SetTouches(Thrust());
				TestGame.Seconds(2.5f);
				float before = Speed(p);
				EngineHost.SetTouches(Program.PanelTouch(brake, 0f, 0f, 4));
				TestGame.Seconds(0.3f);
				Assert.True(Speed(p) < before - 2f, brake + ": " + before + " -> " + Speed(p));
			}
			EngineHost.SetTouches();
			TestGame.Seconds(3f);

			// Spun round: the wrong-way sign, a second later the reset button; reset puts it on the line facing forward.
			p.transform.rotation = Quaternion.LookRotation(-DrivingForward(Angle(p.transform.position), true), Vector3.up);
			p.GetComponent<Rigidbody>().velocity = Vector3.zero;
			TestGame.Seconds(0.3f);
			// After 0.3 s only the wrong-way sign is up; after 1.5 s in all the reset button is
			// tapped.
			Assert.True(ui.m_wrongWayIndicator.activeInHierarchy);
			Assert.False(ui.m_resetToTrackButton.activeInHierarchy);
			TestGame.Seconds(1.2f);
			Program.Tap(ui.m_resetToTrackButton.GetComponent<Button>());
			AssertOnTrack(p);
			Assert.True(FacesForward(p, true));
			Assert.False(ui.m_wrongWayIndicator.activeInHierarchy);
			Assert.False(ui.m_resetToTrackButton.activeInHierarchy);
		}

		// ---------------------------------------------------------------- 4. AI rivals

		[Fact]
		public void RivalsRaceRoundOnBothLinesAvoidAndThePackRethinkSetsTheirSpeeds()
		{
			RaceController rc = StartLevel(Mode.RACE, true, 3, FourRacers());
			// The leading rival's target time is easy, the others' impossible: it is held back, they are pushed on.
			PersistentData.m_timeDifficulty = new float[] { 1000f, 1f, 1f };
			RacerData[] rivals = rc.GetRacers().Where(r => !r.m_isPlayer).ToArray();
			// They start slower the further back on the grid, and faster in a harder race.
			float[] start = rivals.OrderBy(r => r.m_startPosition).Select(r => r.Physics.m_maxForwardThrustBaseValue).ToArray();
			Assert.True(start[0] > start[1] && start[1] > start[2], string.Join(", ", start));
			MethodInfo speed = typeof(RaceConfigurer).GetMethod("GetInitialSpeedForCompetitor", Private);
			// The private start-speed method is called with the same leading arguments and only
			// the difficulty changed; difficulty 1 must give more than difficulty 0.
			Func<float, float> firstAt = difficulty => (float)speed.Invoke(UnityEngine.Object.FindObjectOfType<RaceConfigurer>(), new object[] { 1, 4, 36f, difficulty });
			Assert.True(firstAt(1f) > firstAt(0f));
			WaitForGo(rc);
			// Rival thrust is checked against the player's base thrust times 6/5.
			float fastest = rc.GetPlayer1().Physics.m_maxForwardThrustBaseValue * 6f / 5f;
			Dictionary<RacerData, HashSet<bool>> onRight = rivals.ToDictionary(r => r, r => new HashSet<bool>());
			// 270 frames of racing: each rival must stay on the track band, and the set records
			// whether it was ever on the right race line and ever off it.
			for (int f = 0; f < 30 * 9; f++)
			{
				Program.Step();
				foreach (RacerData r in rivals)
				{
					AssertOnTrack(r);
					onRight[r].Add(r.m_currentAISpline.IsSpline(AISpline.SplineID.Race_Right));
				}
			}
			foreach (RacerData r in rivals)
			{
				// Each rival must have completed a lap, its logical position passing a lap's
				// segment count by more than 100.
				Assert.True(r.LapCount >= 1 && r.LogicalRacePosition > r.m_numPositionSplineSegments + 100, r.m_racerName + " did not go round");
				Assert.InRange(r.Physics.m_maxForwardThrustBaseValue, 0f, fastest);
			}
			// At least one rival used both lines, at least one was held more than 1 below the cap,
			// and at least one sits exactly at the cap.
			Assert.Contains(rivals, r => onRight[r].Count == 2);
			Assert.Contains(rivals, r => r.Physics.m_maxForwardThrustBaseValue < fastest - 1f);
			Assert.Contains(rivals, r => r.Physics.m_maxForwardThrustBaseValue == fastest);

			// Closing fast on a slower ship: the avoidance table's answer for their lines, the track and the overtaking
			// allowed; far behind, too close, or slower, not the table. Half a lap from the third rival. The slow ship
			// is the earlier on the grid, so it is stepped first and the chaser reads its line as it is after the step.
			RacerData chaser = rivals[1], slow = rivals[0];
			// Half a lap (π radians) from the third rival, so that rival is not nearby during the
			// avoidance checks.
			float a = Angle(rivals[2].transform.position) + Mathf.PI;
			FieldInfo avoid = typeof(WipeoutPhysics).GetField("m_avoid", Private);
			Resp[] table = (Resp[])typeof(WipeoutPhysics).GetField("m_avoidanceTable", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			// 2·2·2·3·3·3 = 216 entries, one for each combination of the inputs that index it
			// below.
			Assert.Equal(2 * 2 * 2 * 3 * 3 * 3, table.Length);
			// Puts the slow ship gap metres of arc ahead (gap / Radius radians), then the chaser,
			// runs one step and reads the chaser's private avoidance response.
			Func<float, float, float, Resp> closeIn = (gap, chaserSpeed, slowSpeed) =>
			{
				Place(slow, a + gap / Radius, slowSpeed);
				Place(chaser, a, chaserSpeed);
				Program.Step();
				return (Resp)avoid.GetValue(chaser.Physics);
			};
			Resp answer = closeIn(14f, 45f, 15f);
			// Mixed-radix index: with right allowed = 1, left = 0, curve = 2, slow line = 0 and
			// chaser line = 1, it is 1 + 2 + 0 + 16 + 0 + 72 = 91.
			Assert.Equal(table[1 + (int)chaser.CanOvertakeRight * 2 + (int)chaser.CanOvertakeLeft * 4 + (int)chaser.TrackCurve * 8
				+ (int)slow.RacingLinePos * 24 + (int)chaser.RacingLinePos * 72], answer);
			// The same speeds 7 m apart must give AvoidCollision, 30 m apart the plain race, and a
			// chaser slower than the ship ahead also the plain race.
			Assert.Equal(Resp.AvoidCollision, closeIn(7f, 45f, 15f));
			Assert.Equal(Resp.Race, closeIn(30f, 45f, 15f));
			Assert.Equal(Resp.Race, closeIn(14f, 15f, 45f));
		}

		static void Place(RacerData r, float angle, float speed)
		{
			// Faces the ship along the forward driving direction at that angle, moving at the
			// given speed, with any spin cleared so earlier motion does not carry over.
			Vector3 fwd = DrivingForward(angle, true);
			r.transform.position = PointAt(angle, 1f);
			r.transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);
			r.GetComponent<Rigidbody>().velocity = fwd * speed;
			r.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}

		// ---------------------------------------------------------------- 5, 6. laps, positions, finish, race results

		[Fact]
		public void LapsAndPositionsRunToTheFinishAndTheRaceResults()
		{
			// A two-lap combat race against three rivals, with thrust held from GO until the
			// player is handed to the procession.
			RaceController rc = StartLevel(Mode.COMBAT_RACE, true, 2, FourRacers());
			UIController ui = Ui();
			RacerData player = rc.GetPlayer1();
			Text position = ui.m_racePosition.GetComponent<Text>();
			// Set to -1 so that the later equality shows the finish wrote the player's position.
			TournamentController.m_racePosition = -1;
			WaitForGo(rc);
			EngineHost.SetTouches(Thrust());
			HashSet<string> positions = new HashSet<string>(), heard = new HashSet<string>();
			string lap1Text = null;
			bool markersSeen = false;
			while (!player.IsInProcession())
			{
				Program.Step();
				positions.Add(position.text);
				// Each frame the HUD position text must equal the player's ordinal string; the
				// final-lap clip may not be heard before LapCount reaches 2.
				Assert.Equal(player.CurrentRacePositionString, position.text);
				if (ui.m_audioSource.isPlaying && heard.Add(ui.m_audioSource.clip.name))
					Assert.False(ui.m_audioSource.clip.name == "FinalLap" && player.LapCount < 2, "the final lap announced early");
				// The lap text is captured on the first frame of lap 2, when it holds lap 1's
				// time.
				if (player.LapCount == 2 && lap1Text == null)
					lap1Text = ui.m_lapTimes.GetComponent<Text>().text;
				RacerData[] order = rc.GetRacers();
				// Checked once, after 3 s, on a frame when the leader's logical position is
				// strictly ahead of the last racer's.
				if (!markersSeen && rc.GetCurrentRaceTime() > 3f && order[0].LogicalRacePosition > order[3].LogicalRacePosition)
				{
					// The markers spread from the first (leader) to the last (last racer), in race order.
					float[] y = order.Select(r => r.RacePositionMarker.transform.position.y).ToArray();
					// The end markers must match the UI's first and last positions to 2 decimal
					// places, with heights not increasing down the order.
					Assert.Equal(ui.m_firstPositionMarker.transform.position.y, y[0], 2);
					Assert.Equal(ui.m_lastPositionMarker.transform.position.y, y[3], 2);
					Assert.True(y[0] >= y[1] && y[1] >= y[2] && y[2] >= y[3]);
					markersSeen = true;
				}
				// A 120 s guard so a stuck race fails instead of looping forever.
				Assert.True(rc.GetCurrentRaceTime() < 120f, "the race did not end");
			}
			EngineHost.SetTouches();
			Program.Step(30);
			Assert.True(markersSeen);
			// The player starts at the back, so "4th" must have been shown, along with at least
			// one other position.
			Assert.Contains("4th", positions);
			Assert.True(positions.Count > 1);
			Assert.StartsWith("\nLap 1: ", lap1Text);
			Assert.Contains("FinalLap", heard);

			// The finish: the AI drives the player's ship, the message, the results handed to the tournament.
			Assert.True(player.m_isAIControlled);
			Assert.True(ui.m_playerMessage.activeInHierarchy);
			Assert.Equal("You came " + player.CurrentRacePositionString, ui.m_playerMessage.GetComponent<Text>().text);
			// The results reach the TournamentController statics even though the race is not part
			// of a tournament.
			Assert.Equal(player.CurrentRacePosition, TournamentController.m_racePosition);
			Assert.Equal(player.RaceTime, TournamentController.m_totalRaceTime);
			Assert.Equal(player.BestLapTime, TournamentController.m_bestLapTime);

			// Advance: racers by finishing time, those still racing below, filled in as they finish.
			Program.Tap(ui.m_advanceButton.GetComponent<Button>());
			Assert.True(ui.m_raceResultsPanel.activeInHierarchy && ui.m_exitButton.activeInHierarchy);
			RaceResultsItem[] items = ui.m_raceResultsPanel.GetComponent<RaceResultsPanel>().m_items;
			// An infinite RaceEndTime marks a racer still racing; each such racer has one "Still
			// to Finish" row.
			Assert.Equal(rc.GetRacers().Count(r => float.IsPositiveInfinity(r.RaceEndTime)), items.Count(i => i.m_name.text == "Still to Finish"));
			// Waits up to 60 s for every racer to finish, then the rows are compared against the
			// racers sorted by finishing time.
			Program.WaitUntil(() => rc.GetRacers().All(r => !float.IsPositiveInfinity(r.RaceEndTime)), 60f, "every racer to finish");
			RacerData[] byTime = rc.GetRacers().OrderBy(r => r.RaceEndTime).ToArray();
			// Each row must read a two-digit position ("01" first), the name, then the time in
			// thousandths.
			for (int i = 0; i < byTime.Length; i++)
				Assert.Equal((i + 1).ToString("00") + byTime[i].m_racerName + RaceController.TimeToString_Thousandths(byTime[i].RaceEndTime),
					items[i].m_position.text + items[i].m_name.text + items[i].m_time.text);
		}

		// ---------------------------------------------------------------- 6. the single-player modes' panels

		[Theory]
		[InlineData(Mode.TIME_TRIAL)]
		[InlineData(Mode.TARGET_PRACTICE)]
		public void SinglePlayerModesShowTheirResultsPanelAtTheFinish(Mode mode)
		{
			bool forward = mode != Mode.TIME_TRIAL;	// the time trial in reverse
			// A single lap alone; the before action clears m_dataLoaded and seeds this track's
			// record with 99 and 2.5.
			RaceController rc = StartLevel(mode, forward, 1, PlayerAlone(), () =>
			{
				TestGame.SetStatic(typeof(PersistentData), "m_dataLoaded", false);
				PersistentData.TimeTrial_SetIfBetter(Midtown, forward, 99f, 2.5f);
			});
			UIController ui = Ui();
			RacerData p = rc.GetPlayer1();
			WaitForGo(rc);
			// A weapon and fire held for the whole lap give target practice some shots and hits.
			p.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			EngineHost.SetTouches(Thrust(), Program.PanelTouch("FireButton", 0f, 0f, 2));
			// Forty seconds for the single lap; thrust and fire are then released.
			Program.WaitUntil(() => p.IsInProcession(), 40f, "the finish");
			EngineHost.SetTouches();
			Program.Step(2);
			if (mode == Mode.TIME_TRIAL)
			{
				// Straight to the panel: this session's times and the best ever (kept in the file).
				TimeTrialResultsPanel tt = ui.m_timeTrialResultsPanel;
				Assert.True(tt.gameObject.activeInHierarchy);
				// Ten to thirty seconds is well above the seeded 2.5, so the best lap ever becomes
				// this session's while the best race ever stays 2.5.
				Assert.InRange(p.RaceTime, 10f, 30f);
				Assert.Equal(RaceController.TimeToString(p.RaceTime), tt.m_raceTimeThisSession.text);
				Assert.Equal(RaceController.TimeToString(p.BestLapTime), tt.m_bestLapTimeThisSession.text);
				Assert.Equal(RaceController.TimeToString(p.BestLapTime), tt.m_bestLapTimeEver.text);
				Assert.Equal(RaceController.TimeToString(2.5f), tt.m_bestRaceTimeEver.text);
			}
			else
			{
				// Target practice shows a message first, and its panel only appears after the
				// advance tap.
				Assert.Equal("Race Complete.", ui.m_playerMessage.GetComponent<Text>().text);
				Program.Tap(ui.m_advanceButton.GetComponent<Button>());
				TargetPracticeResultsPanel tp = ui.m_targetPracticeResultsPanel;
				Assert.True(tp.gameObject.activeInHierarchy);
				Assert.True(p.m_weaponsFired > 0 && p.m_targetsDamaged > 0);
				Assert.Equal(p.m_targetsDamaged.ToString(), tp.m_targetsHitText.text);
				Assert.Equal(p.m_weaponsFired.ToString(), tp.m_weaponsFiredText.text);
				// For example, 3 targets damaged from 4 shots give "75.00%".
				Assert.Equal((100f * p.m_targetsDamaged / p.m_weaponsFired).ToString("0.00") + "%", tp.m_hitRatioText.text);
			}
			Assert.True(ui.m_exitButton.activeInHierarchy);
		}

		// ---------------------------------------------------------------- 7. tutorial texts

		static TutorialText Tutorial(When when, What what, string text, float time, params GameObject[] objects)
		{
			// Adds a TutorialText on a new object in the loaded scene, named after its text, with
			// its timing, action and target objects set.
			TutorialText t = new GameObject("Tutorial_" + text).AddComponent<TutorialText>();
			t.m_when = when;
			t.m_what = what;
			t.m_text = text;
			t.m_textTimeout = time;
			t.m_gameObjects = objects;
			return t;
		}

		static void Gate(TutorialText t, float a)
		{
			// Sets the gate at the given angle with PointAt(a, 1.5f), facing the forward driving
			// direction; its trigger box spans the full track width, 4 high and 2 deep.
			t.transform.position = PointAt(a, 1.5f);
			t.transform.rotation = Quaternion.LookRotation(DrivingForward(a, true), Vector3.up);
			BoxCollider box = t.gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(2f * HalfWidth, 4f, 2f);
			box.isTrigger = true;
		}

		[Fact]
		public void TutorialTextsShowAndActAtStartAfterGoAndAtTheirTriggers()
		{
			// The host's Tutorial level, thrust held from GO: its three texts come in turn, each up for its whole time.
			RaceController rc = StartLevel(Mode.RACE, true, 3, PlayerAlone(), () => PersistentData.m_frontEndTrackName = UnlockDB.UnlockableID.Level_Tutorial_A_);
			UIController ui = Ui();
			Text text = ui.m_tutorialText;
			// The level's own three texts, found by their paths under "Tutorial".
			TutorialText[] level = Array.ConvertAll(new[] { "Start", "Go", "Gate" }, n => GameObject.Find("Tutorial/Tutorial_" + n).GetComponent<TutorialText>());
			List<string> seen = new List<string>();
			string up = "";
			float since = 0f;
			// Polled each frame: thrust is held once racing; when the shown text changes, the text
			// it replaces must have stayed up for at least its timeout, and each new non-empty
			// text is recorded.
			Program.WaitUntil(() =>
			{
				if (rc.IsRacing())
					EngineHost.SetTouches(Thrust());
				string now = ui.m_tutorialTextPanel.activeInHierarchy ? text.text : "";
				if (now != up)
				{
					if (up != "")
						Assert.True(Time.time - since >= level.First(l => l.m_text == up).m_textTimeout, up + " up for " + (Time.time - since) + " s");
					if (now != "")
						seen.Add(now);
					up = now;
					since = Time.time;
				}
				// Done once three texts have been seen and the panel is down again.
				return seen.Count == 3 && up == "";
			}, 20f, "the tutorial texts");
			Assert.Equal(level.Select(l => l.m_text), seen);

			// The test's own texts on Midtown: the give-mine, trigger-leave and once-only cases the Tutorial level lacks.
			rc = StartLevel(Mode.RACE, true, 3, PlayerAlone());
			ui = Ui();
			RacerData p = rc.GetPlayer1();
			text = ui.m_tutorialText;
			// Both signs start inactive, so only the tutorial actions can show them.
			GameObject sign = new GameObject("Sign"), sign2 = new GameObject("Sign2");
			sign.SetActive(false);
			sign2.SetActive(false);
			Tutorial(When.AT_START, What.ENABLE_OBJECT, "Welcome", 1f, sign);
			Tutorial(When.AFTER_GO, What.GIVE_PLAYER_WEAPON, "Mines!", 1f).m_weaponType = WeaponManager.WeaponType.Mine;
			// Gates across the track: entering the first (50 m on) hides the sign, once; leaving the second shows another.
			TutorialText gate = Tutorial(When.ON_TRIGGER_ENTER, What.DISABLE_OBJECT, "Gate", 0.5f, sign);
			// The first gate shows its text and acts only once.
			gate.m_displayTextOnce = gate.m_performActionOnce = true;
			// 50 m of arc along the ring, in radians; the second gate is at 100 m.
			float a = 50f / Radius;
			Gate(gate, a);
			Gate(Tutorial(When.ON_TRIGGER_LEAVE, What.ENABLE_OBJECT, "Leave", 0.5f, sign2), 100f / Radius);

			// The AT_START text appears before GO and has already enabled the sign.
			Program.WaitUntil(() => ui.m_tutorialTextPanel.activeInHierarchy, 15f, "the start text");
			Assert.False(rc.IsRacing());
			Assert.Equal("Welcome", text.text);
			Assert.True(sign.activeSelf);
			Program.WaitUntil(() => !ui.m_tutorialTextPanel.activeInHierarchy, 2f, "the start text to go");
			WaitForGo(rc);
			Program.Step(2);
			Assert.Equal("Mines!", text.text);
			// The AFTER_GO text gives a mine, which counts as a defensive weapon.
			Assert.True(p.IsDefensiveWeapon());

			EngineHost.SetTouches(Thrust());
			Program.WaitUntil(() => text.text == "Gate", 8f, "the gate's text");
			// Entering the first gate hid the sign; the second sign stays hidden until the ship
			// leaves the second gate.
			Assert.False(sign.activeSelf || sign2.activeSelf);
			Program.WaitUntil(() => text.text == "Leave", 4f, "the text on leaving the second gate");
			Assert.True(sign2.activeSelf);
			// Through the first gate again: nothing, once only.
			sign.SetActive(true);
			// Puts the ship 30 m of arc before the first gate facing forward; for 60 frames the
			// gate's text must not return, and afterwards the ship is past the gate with the sign
			// still on.
			p.Physics.ResetTo(PointAt(a - 30f / Radius, 1f), DrivingForward(a - 30f / Radius, true));
			for (int f = 0; f < 60; f++)
			{
				Program.Step();
				Assert.NotEqual("Gate", text.text);
			}
			Assert.True(Angle(p.transform.position) > a && sign.activeSelf);
		}

		// ---------------------------------------------------------------- 8. in-race menu

		static float MusicVolume()
		{
			// Reads the music singleton's private channel and calls its GetVolume by reflection,
			// since the channel's type is not used by name here.
			object channel = typeof(BackgroundMusic).GetField("m_channel", Private).GetValue(BackgroundMusic.m_instance);
			return (float)channel.GetType().GetMethod("GetVolume").Invoke(channel, null);
		}

		static Button Labelled(GameObject panel, string label)
		{
			// The first button whose child Text equals the label; First throws if there is none.
			return panel.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == label);
		}

		[Fact]
		public void InRaceMenuPausesRestartsChangesCameraLoadsLevelsAndExits()
		{
			RaceController rc = TestGame.StartQuickRace();
			UIController ui = Ui();
			WaitForGo(rc);
			float music = PersistentData.GetPlayerPrefs_GMMusicVolume();
			Program.Tap(ui.m_inGameMenuButton);
			// Pausing shows the menu and sets the time scale to 0.
			Assert.True(ui.m_menuPanel.activeInHierarchy && rc.IsPaused());
			Assert.Equal(0f, Time.timeScale);
			float t = rc.GetCurrentRaceTime();
			Program.Step(60);	// the fade goes a fixed step a frame
			Assert.Equal(t, rc.GetCurrentRaceTime());
			// After the fade the music plays at its normal volume times the pause multiplier,
			// compared to 3 decimal places.
			Assert.Equal(music * PersistentData.GetPlayerPrefs_GMMusicVolumePauseMultiplier(), MusicVolume(), 3);
			Program.Tap(ui.m_menuPanel, "ResumeButton");
			Assert.False(rc.IsPaused() || ui.m_menuPanel.activeInHierarchy);
			Program.Step(60);
			Assert.True(rc.GetCurrentRaceTime() > t);
			Assert.Equal(music, MusicVolume(), 3);

			RacerData p = rc.GetPlayer1();
			int cam = p.m_cameraIndex;
			Program.Tap(ui.m_inGameMenuButton);
			Program.Tap(ui.m_menuPanel, "CameraButton");
			// The camera button steps the index modulo the number of cameras and saves it to
			// "CameraMode".
			Assert.Equal((cam + 1) % p.m_cameras.Count, p.m_cameraIndex);
			Assert.Equal(p.m_cameraIndex, PlayerPrefs.GetInt("CameraMode", -1));
			// Moving the sliders writes the music and sfx volumes straight into PlayerPrefs.
			ui.m_musicSlider.value = 0.25f;
			ui.m_sfxSlider.value = 0.75f;
			Assert.Equal(0.25f, PlayerPrefs.GetFloat("GMMusicVolume", 0f));
			Assert.Equal(0.75f, PlayerPrefs.GetFloat("GMSfxVolume", 0f));

			// Debug menu: the speed readout and raycast engine glows switched on, then a physics preset on every ship.
			Program.Tap(ui.m_menuPanel, "DebugButton");
			foreach (string toggle in new[] { "SpeedToggle", "RaycasterShadowsToggle" })
				ui.m_debugMenuPanel.GetComponentsInChildren<Toggle>().First(t => t.name == toggle).isOn = true;
			// Each racer's first raycast shadow is on and its first projector shadow off.
			Assert.All(rc.GetRacers(), r => Assert.True(r.Physics.m_raycastBasedShadows[0].gameObject.activeSelf && !r.Physics.m_projectorBasedShadows[0].gameObject.activeSelf));
			// The preset button applies to every racer and leaves the game unpaused.
			Program.Tap(Labelled(ui.m_physicsButtonPanel, "SampleDrifty"));
			Assert.All(rc.GetRacers(), r => Assert.Equal("SampleDrifty", r.Physics.m_currentPresetName));
			Assert.False(rc.IsPaused());
			Program.Step(2);
			Assert.EndsWith("mph", ui.m_debugLinearSpeedText.text);
			// bloom on the game camera of this capable system
			Assert.True(UnityEngine.Object.FindObjectOfType<UnityStandardAssets.ImageEffects.BloomOptimized>().enabled);

			// Restart: the level again, counted, with the camera chosen.
			int restarts = PersistentData.m_numRestarts;
			Program.Tap(ui.m_inGameMenuButton);
			Program.Tap(ui.m_menuPanel, "RestartButton");
			// Waits for a new controller, distinct from the old one, as proof the level reloaded.
			Program.WaitUntil(() => RaceController.m_globalController != null && RaceController.m_globalController != rc, 5f, "the restart");
			Assert.Equal(restarts + 1, PersistentData.m_numRestarts);
			Assert.Equal("Level_Downtown_A_", SceneManager.GetActiveScene().name);
			Assert.Equal(1f, Time.timeScale);
			// The restarted player keeps the camera chosen in the menu.
			Assert.Equal(p.m_cameraIndex, RaceController.m_globalController.GetPlayer1().m_cameraIndex);

			// Debug level buttons load a level.
			Program.Step(2);
			// Fetched again because the restart replaced the scene and its UI.
			ui = Ui();
			Program.Tap(ui.m_inGameMenuButton);
			Program.Tap(ui.m_menuPanel, "DebugButton");
			Program.Tap(ui.m_debugMenuPanel, "LevelsButton");
			Program.Tap(Labelled(ui.m_levelsMenuPanel, "Level_Docklands_A_"));
			Program.WaitUntil(() => SceneManager.GetActiveScene().name == "Level_Docklands_A_" && RaceController.m_globalController != null, 5f, "the level");

			// Exit: the front end, with its music.
			Program.Step(2);
			ui = Ui();
			Program.Tap(ui.m_inGameMenuButton);
			Program.Tap(ui.m_menuPanel, "MenuExitButton");
			Program.WaitUntil(() => SceneManager.GetActiveScene().name == "FrontEnd" && Program.ActivePage() != null, 5f, "the front end");
			Assert.Equal(1f, Time.timeScale);
			// Leaving for the front end switches the music singleton's private mode to "FrontEnd".
			Assert.Equal("FrontEnd", typeof(BackgroundMusic).GetField("m_mode", Private).GetValue(BackgroundMusic.m_instance).ToString());
		}

		// ---------------------------------------------------------------- 9. pilot helpers

		[Theory]
		[InlineData(0f, 0f, 0f)]
		[InlineData(-20f, -20f, 10f)]
		[InlineData(20f, -20f, -2f)]
		[InlineData(50f, 50f, -10f)]
		[InlineData(0.5f, 0f, -2f)]
		[InlineData(0f, -5.5f, 6f)]
		[InlineData(10f, -10f, -2f)]
		public void LookupTesterInterpolatesItsLateralResponseTable(float vx, float pz, float expected)
		{
			// The table lookup for each pair of inputs must match the expected value to 3 decimal
			// places.
			Assert.Equal(expected, LookupTester.GetXZ(vx, pz), 3);
		}

		[Fact]
		public void FuzzyPilotKeepsAResponsePerBucketAndShipRecorderKeepsRecords()
		{
			TestGame.NewDataDir();
			GameObject ship = new GameObject("Ship");
			Rigidbody body = ship.AddComponent<Rigidbody>();
			FuzzyPilot.m_instance = null;
			Vector3 ahead = new Vector3(0f, 0f, 20f);
			// Stores a response for the bucket of a target 20 m straight ahead; a target at (1, 0,
			// 50) is expected to fall in the same bucket and return steer -0.5, thrust 1 and 0.2
			// on each brake.
			FuzzyPilot.SetResponse(body, ahead, Vector3.zero, -0.5f, 1f, 0.4f);
			FuzzyPilot.Response r = FuzzyPilot.GetResponse(body, new Vector3(1f, 0f, 50f), new Vector3(0.5f, 0f, 0f));
			// Rounded to one decimal so float error in the stored values does not matter.
			Assert.Equal(new[] { -0.5f, 1f, 0.2f, 0.2f }, new[] { r.Steer, r.Thrust, r.LBrake, r.RBrake }.Select(v => (float)Math.Round(v, 1)));
			// Other buckets: target to the left; ship sliding; ship yawing; ship turned round (the target behind).
			Assert.Equal(0f, FuzzyPilot.GetResponse(body, new Vector3(-5f, 0f, 20f), Vector3.zero).Thrust);
			body.velocity = new Vector3(2f, 0f, 0f);
			Assert.Equal(0f, FuzzyPilot.GetResponse(body, ahead, Vector3.zero).Thrust);
			body.velocity = Vector3.zero;
			body.angularVelocity = new Vector3(0f, 3f, 0f);
			Assert.Equal(0f, FuzzyPilot.GetResponse(body, ahead, Vector3.zero).Thrust);
			body.angularVelocity = Vector3.zero;
			ship.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			Assert.Equal(0f, FuzzyPilot.GetResponse(body, ahead, Vector3.zero).Thrust);

			ShipRecorder rec = new ShipRecorder();
			rec.Add(new ShipRecorder.Record(Vector3.one, Quaternion.identity, Vector3.forward, Vector3.zero, 1f, 0f, 0f, 0f));
			rec.Add(new ShipRecorder.Record(Vector3.zero, Quaternion.identity, Vector3.forward, Vector3.zero, 0.5f, -1f, 0f, 1f));
			// The private record list is read as a non-generic ICollection so its element type
			// need not be named; Clear must empty that same object.
			System.Collections.ICollection data = (System.Collections.ICollection)typeof(ShipRecorder).GetField("m_data", Private).GetValue(rec);
			Assert.Equal(2, data.Count);
			rec.Clear();
			Assert.Empty(data);
		}

		// ---------------------------------------------------------------- rules the jobs rest on

		[Fact]
		public void LapTimesBestLapPositionOrderAndOrdinals()
		{
			// Ten laps so no racer finishes while the lap times and positions are set by hand.
			RaceController rc = StartLevel(Mode.RACE, true, 10, FourRacers());
			// A copy, because UpdateRacePositions reorders the array that GetRacers returns.
			RacerData[] r = (RacerData[])rc.GetRacers().Clone();
			RacerData a = r[0];
			a.AddLapTime(2f);		// from the grid to the line: not a lap
			Assert.Equal("", a.LapTimeString());
			a.AddLapTime(15f);
			a.AddLapTime(26.5f);
			a.AddLapTime(39f);
			// Laps are differences between crossings: 15 - 2 = 13, 26.5 - 15 = 11.5, 39 - 26.5 =
			// 12.5.
			Assert.Equal("\nLap 1: 00:13.000\nLap 2: 00:11.500\nLap 3: 00:12.500", a.LapTimeString());
			a.AddLapTime(50f);
			a.AddLapTime(62.25f);
			// Laps 4 and 5 are 11 and 12.25; the text then starts with the best lap and lists only
			// the last three laps. The race time of 60.25 runs from the first crossing (62.25 -
			// 2).
			Assert.Equal("Best 4: 00:11.000\n\nLap 3: 00:12.500\nLap 4: 00:11.000\nLap 5: 00:12.250", a.LapTimeString());
			Assert.Equal(11f, a.BestLapTime);
			Assert.Equal(60.25f, a.RaceTime);
			Assert.False(a.IsInProcession());

			// Order: laps first, then the furthest point reached on the lap.
			r[1].SetLogicalSplineHighTideSegment(120, 0f, 0.2f);
			r[2].SetLogicalSplineHighTideSegment(120, 0f, 0.7f);
			r[3].SetLogicalSplineHighTideSegment(190, 0f, 0f);
			a.SetLogicalSplineHighTideSegment(5, 0f, 0f);
			// Calls the private ordering step directly instead of waiting a frame; it reorders
			// GetRacers and numbers positions from 1.
			typeof(RaceController).GetMethod("UpdateRacePositions", Private).Invoke(rc, null);
			// a leads on laps despite being at segment 5; r[3] at 190 beats r[2] at 120 plus 0.7,
			// which beats r[1] at 120 plus 0.2.
			Assert.Equal(new[] { a, r[3], r[2], r[1] }, rc.GetRacers());
			Assert.Equal(new[] { 1, 2, 3, 4 }, rc.GetRacers().Select(x => x.CurrentRacePosition));
			Assert.Same(r[2], rc.GetRacerAtPosition(3));

			// A fraction of a second is never rounded up into the seconds.
			r[1].AddLapTime(2f);
			r[1].AddLapTime(14.9996f);
			Assert.Equal("\nLap 1: 00:12.999", r[1].LapTimeString());
			// 11.996 becomes 00:11.99 in hundredths, and 60.9996 becomes 01:00.999 in thousandths.
			Assert.Equal("00:11.99", RaceController.TimeToString(11.996f));
			Assert.Equal("01:00.999", RaceController.TimeToString_Thousandths(60.9996f));

			// 11 to 13 and 111 to 112 take "th", while 21 and 101 take "st".
			int[] n = { 1, 2, 3, 4, 11, 12, 13, 21, 22, 23, 101, 111, 112 };
			string[] ordinal = { "1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "21st", "22nd", "23rd", "101st", "111th", "112th" };
			for (int i = 0; i < n.Length; i++)
			{
				a.CurrentRacePosition = n[i];
				Assert.Equal(ordinal[i], a.CurrentRacePositionString);
			}
		}

		[Fact]
		public void PackManagerPredictsFromProgressRoundTheLap()
		{
			PackManager pack = new PackManager(200, 2);
			pack.AddHuman(0);
			float lap;
			// The expected values match 15 segments covered in 1 s of updates: 5 segments, then 10
			// across the line. At 15 segments per second the lap is 200/15 ≈ 13.33 s, and the
			// prediction from segment 5 at time 20 is 20 + 13 + 26.67 ≈ 59.67.
			pack.UpdateRacer(0, 190, 0f);
			pack.UpdateRacer(0, 195, 0.5f);
			pack.UpdateRacer(0, 5, 0.5f);		// over the line: +10, not -190
			Assert.Equal(20f + 195f / 15f + 2f * 200f / 15f, pack.PredictTotalRaceTimeForRacer(0, 20f, 5, 2, out lap), 3);
			Assert.Equal(200f / 15f, lap, 3);
			// Not registered, or not moved since the reset: no prediction.
			pack.UpdateRacer(1, 50, 1f);
			Assert.True(float.IsPositiveInfinity(pack.PredictTotalRaceTimeForRacer(1, 20f, 50, 2, out lap)));
			pack.ResetRacers();
			Assert.True(float.IsPositiveInfinity(pack.PredictTotalRaceTimeForRacer(0, 20f, 5, 2, out lap)));
		}

		[Fact]
		public void SplineSegmentSearchFindsTheSegmentAheadAndWraps()
		{
			AISpline closed = new AISpline("Logical", true);
			// A closed ring of 200 points facing the forward driving direction; at(seg) gives the
			// point at a fractional segment position.
			closed.m_segPos = Enumerable.Range(0, 200).Select(i => PointAt(2f * Mathf.PI * i / 200f)).ToArray();
			closed.m_segFwd = Enumerable.Range(0, 200).Select(i => DrivingForward(2f * Mathf.PI * i / 200f, true)).ToArray();
			Func<float, Vector3> at = seg => PointAt(2f * Mathf.PI * seg / 200f, 1f);
			// A point halfway along a segment maps to that segment's start: 37.5 gives 37, and
			// 199.5, between the last and first points, gives 199.
			Assert.Equal(37, closed.SegmentFromPoint(at(37.5f)));
			Assert.Equal(199, closed.SegmentFromPoint(at(199.5f)));
			bool ok;
			// Searching forward from a hint of 5 finds 10, and from 195 the search wraps past the
			// end to 3. With a limit of 10 segments from 195, the point at 30.5 is out of reach
			// and 195 is returned.
			Assert.Equal(10, closed.SegmentForwardFromPoint(at(10.5f), 5, 1, out ok));
			Assert.Equal(3, closed.SegmentForwardFromPoint(at(3.5f), 195, 1, out ok));
			Assert.Equal(195, closed.SegmentForwardFromPointWithLimit(at(30.5f), 195, 10));
			// An open spline (a straight, 5 m apart) stops at its ends.
			AISpline open = new AISpline("Start_0", false);
			// Points 5 m apart along z, from 0 to 995.
			open.m_segPos = Enumerable.Range(0, 200).Select(i => new Vector3(0f, 0f, 5f * i)).ToArray();
			open.m_segFwd = Enumerable.Repeat(Vector3.forward, 200).ToArray();
			// Beyond the end, at 1200, gives 199 with ok false; before the start, at -2, gives 0
			// with ok true; 802.5 / 5 = 160.5 gives 160.
			Assert.Equal(199, open.SegmentForwardFromPoint(new Vector3(1f, 0f, 1200f), 150, 1, out ok));
			Assert.False(ok);
			Assert.Equal(0, open.SegmentForwardFromPoint(new Vector3(1f, 0f, -2f), 150, 1, out ok));
			Assert.True(ok);
			Assert.Equal(160, open.SegmentForwardFromPoint(new Vector3(1f, 0f, 802.5f), 150, 1, out ok));
			// One behind the first segment: the last on a closed spline, the first on an open one.
			Vector3 p, f;
			// Index -1 wraps to the last point on the closed spline but stays at the first point
			// on the open one.
			closed.GetPosAndFwd(-1, out p, out f);
			Assert.Equal(closed.m_segPos[199], p);
			Assert.Equal(open.m_segPos[0], open.GetPos(-1));
		}
	}
}
