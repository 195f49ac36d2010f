/*
 * Checks the saved records that PersistentData keeps: time-trial lap and race times per level and
 * direction, and hit accuracy per weapon, level and direction. Each test starts from FreshStart,
 * which gives an empty save folder and clears the static records. It then writes through the
 * public setters and checks that persistent.dat does not hold the record tag as readable text.
 * Next it marks the data as not loaded, so that the getters read the file again, and it clears the
 * records at the end. The last test drives a whole time-trial race to its results panel and
 * compares the panel with the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class SavedDataTests
	{
		// A first start in a new save folder: nothing loaded yet, no records held from an earlier test.
		internal static string FreshStart()
		{
			string dir = TestGame.NewDataDir();
			// The new folder alone is not enough: records already held in the static dictionaries
			// would otherwise carry over into this test.
			ForgetRecords();
			return dir;
		}

		// The records are statics: a test that made some leaves none behind for the next one.
		internal static void ForgetRecords()
		{
			// Dictionaries replaced by new empty ones, rather than emptied in place, so nothing
			// holds on to the earlier test's instances.
			TestGame.SetStatic(typeof(PersistentData), "m_dataLoaded", false);
			TestGame.SetStatic(typeof(PersistentData), "m_timeTrial", new Dictionary<string, PersistentData.TimeTrialResult>());
			TestGame.SetStatic(typeof(PersistentData), "m_hitAccuracy", new Dictionary<string, PersistentData.HitAccuracy>());
		}

		[Fact]
		public void TimeTrialRecordIsKeptScrambledAndOnlyImproves()
		{
			string dir = FreshStart();
			PersistentData.TimeTrial_SetIfBetter(UnlockDB.UnlockableID.Level_DownTown_A_, true, 31.5f, 70.25f);
			// The two writes show that lap and race times are kept separately, each at its lower
			// value. After 31.5/70.25 and then 33/65, the stored result is lap 31.5 and race 65.
			PersistentData.TimeTrial_SetIfBetter(UnlockDB.UnlockableID.Level_DownTown_A_, true, 33f, 65f);
			byte[] file = File.ReadAllBytes(Path.Combine(dir, "persistent.dat"));
			// The file's bytes, read as ASCII, must not contain the tag text.
			Assert.DoesNotContain("TITR", System.Text.Encoding.ASCII.GetString(file));

			// Dropping the loaded flag makes the next read come from persistent.dat, so the
			// asserts below test what was written and not the in-memory copy.
			TestGame.SetStatic(typeof(PersistentData), "m_dataLoaded", false);
			PersistentData.TimeTrialResult r = PersistentData.TimeTrial_Get(UnlockDB.UnlockableID.Level_DownTown_A_, true);
			Assert.Equal(31.5f, r.lapTime);
			Assert.Equal(65f, r.raceTime);
			// Nothing was written for the other direction, so its lap time reads as positive
			// infinity.
			Assert.True(float.IsPositiveInfinity(PersistentData.TimeTrial_Get(UnlockDB.UnlockableID.Level_DownTown_A_, false).lapTime));
			ForgetRecords();
		}

		[Fact]
		public void HitAccuracyIsKeptPerWeaponLevelAndDirection()
		{
			string dir = FreshStart();
			PersistentData.HitAccuracy_Set(UnlockDB.UnlockableID.Weapon_Missile, UnlockDB.UnlockableID.Level_DownTown_A_, true, 12, 5);
			PersistentData.HitAccuracy_Set(UnlockDB.UnlockableID.Weapon_Missile, UnlockDB.UnlockableID.Level_DownTown_A_, false, 7, 7);
			PersistentData.HitAccuracy_Set(UnlockDB.UnlockableID.Weapon_Mine, UnlockDB.UnlockableID.Level_DownTown_A_, true, 3, 1);
			// A second write for the same weapon, level and direction replaces the first rather
			// than adding to it: mine forward on DownTown A reads back as (4, 0), not (7, 1).
			PersistentData.HitAccuracy_Set(UnlockDB.UnlockableID.Weapon_Mine, UnlockDB.UnlockableID.Level_DownTown_A_, true, 4, 0);
			// A time-trial record written after the accuracy records shows that both kinds go into
			// one file and survive the same reload.
			PersistentData.TimeTrial_SetIfBetter(UnlockDB.UnlockableID.Level_Tutorial_A_, false, 14f, 44f);
			Assert.DoesNotContain("WEAC", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(dir, "persistent.dat"))));

			TestGame.SetStatic(typeof(PersistentData), "m_dataLoaded", false);
			PersistentData.HitAccuracy a = PersistentData.HitAccuracy_Get(UnlockDB.UnlockableID.Weapon_Missile, UnlockDB.UnlockableID.Level_DownTown_A_, true);
			Assert.Equal((12, 5), (a.numFired, a.numHit));
			a = PersistentData.HitAccuracy_Get(UnlockDB.UnlockableID.Weapon_Missile, UnlockDB.UnlockableID.Level_DownTown_A_, false);
			Assert.Equal((7, 7), (a.numFired, a.numHit));
			a = PersistentData.HitAccuracy_Get(UnlockDB.UnlockableID.Weapon_Mine, UnlockDB.UnlockableID.Level_DownTown_A_, true);
			Assert.Equal((4, 0), (a.numFired, a.numHit));
			// A weapon, level and direction that was never set reads as zero fired and zero hit.
			a = PersistentData.HitAccuracy_Get(UnlockDB.UnlockableID.Weapon_Mine, UnlockDB.UnlockableID.Level_DownTown_B_, true);
			Assert.Equal((0, 0), (a.numFired, a.numHit));
			Assert.Equal(44f, PersistentData.TimeTrial_Get(UnlockDB.UnlockableID.Level_Tutorial_A_, false).raceTime);
			ForgetRecords();
		}

		// A time trial on Midtown (the quick-race event set to time trial, as a scene could hold it), thrust held to the finish;
		// returns once the time-trial results panel shows.
		internal static UIController RaceTimeTrialOnMidtown()
		{
			FrontEndController fe = Program.StartToSinglePlayer();
			// The Midtown quick-race event is switched to time trial before the quick-race page
			// opens, so the race that starts is a time trial.
			fe.m_quickRaceEvents.First(e => e.m_trackName == UnlockDB.UnlockableID.Level_DownTown_A_).m_gameMode = CompletionEvent.GameMode.TIME_TRIAL;
			fe.SetUIMode("quickrace");
			Program.Step(2);
			fe.SetVehicleShell(UnlockDB.UnlockableID.HoverCar_A_);
			fe.SetTrack(UnlockDB.UnlockableID.Level_DownTown_A_);
			fe.PlayGame();
			// Waits up to 30 seconds of frames for the race controller to exist and report racing,
			// so the thrust below is not applied during the countdown.
			Program.WaitUntil(() => RaceController.m_globalController != null && RaceController.m_globalController.IsRacing(), 30f, "GO");
			UIController ui = UnityEngine.Object.FindObjectOfType<UIController>();
			EngineHost.SetTouches(Program.ThrustTouch());
			Program.WaitUntil(() => ui.m_timeTrialResultsPanel.gameObject.activeInHierarchy, 120f, "the time trial results");
			// Touches are released once the panel is up, so later code starts with no input held.
			EngineHost.SetTouches();
			return ui;
		}

		// At the finish the time-trial panel saves the player's best lap and race time and shows the records from the file.
		[Fact]
		public void TimeTrialRaceSavesItsTimesAtTheFinish()
		{
			FreshStart();
			// Seeds a record with a lap that any run beats (99) and a race time that none can
			// (1.5), so the panel must merge the new run with the stored record field by field.
			PersistentData.TimeTrial_SetIfBetter(UnlockDB.UnlockableID.Level_DownTown_A_, true, 99f, 1.5f);
			TestGame.SetStatic(typeof(PersistentData), "m_dataLoaded", false);
			UIController ui = RaceTimeTrialOnMidtown();

			RacerData player = RaceController.m_globalController.GetPlayer1();
			// The player's lap beat the seeded 99, so the best lap ever shown is this session's
			// best lap.
			Assert.Equal(RaceController.TimeToString(player.BestLapTime), ui.m_timeTrialResultsPanel.m_bestLapTimeEver.text);
			// The seeded 1.5 stays as the best race time, because the run was slower.
			Assert.Equal(RaceController.TimeToString(1.5f), ui.m_timeTrialResultsPanel.m_bestRaceTimeEver.text);
			Assert.Equal(RaceController.TimeToString(player.RaceTime), ui.m_timeTrialResultsPanel.m_raceTimeThisSession.text);
			TestGame.SetStatic(typeof(PersistentData), "m_dataLoaded", false);
			// After another reload, the file matches the panel: the new lap time with the old race
			// time.
			PersistentData.TimeTrialResult r = PersistentData.TimeTrial_Get(UnlockDB.UnlockableID.Level_DownTown_A_, true);
			Assert.Equal(player.BestLapTime, r.lapTime);
			Assert.Equal(1.5f, r.raceTime);
			ForgetRecords();
		}
	}
}
