using System;
using System.IO;
using System.Reflection;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// Test setup: a fresh engine with its own save folder, the example's scenes and prefabs, and frames.
	public static class TestGame
	{
		public static string NewDataDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// SavedDataTests reads persistent.dat from this folder, so the game's files go
			// wherever this variable points.
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
			// The engine is reset only after the variable points at the new folder.
			EngineHost.Reset();
			return dir;
		}

		// A fresh engine and save folder, everything registered, and the scene loaded and started.
		public static void Start(string scene)
		{
			NewDataDir();
			Program.RegisterAll();
			SceneManager.LoadScene(scene);
			Program.Step(2);
		}

		// The front end's quick race on Midtown with ship A and machine guns, as a player picks it; returns once the level runs.
		public static RaceController StartQuickRace()
		{
			NewDataDir();
			FrontEndController fe = Program.StartToSinglePlayer();
			fe.SetUIMode("quickrace");
			Program.Step(2);
			fe.SetVehicleShell(UnlockDB.UnlockableID.HoverCar_A_);
			fe.SetVehicleWeapons(UnlockDB.UnlockableID.Weapon_MachineGun);
			fe.SetTrack(UnlockDB.UnlockableID.Level_DownTown_A_);
			fe.PlayGame();
			Program.WaitUntil(() => RaceController.m_globalController != null && SceneManager.GetActiveScene().name == "Level_Downtown_A_", 5f, "the level");
			return RaceController.m_globalController;
		}

		public static void Seconds(float s)
		{
			// Seconds become 30 frames each, rounded up: 2 s is 60 frames and 0.5 s is 15.
			Program.Step((int)Math.Ceiling(s * 30f));
		}

		// What the game logs while a runs.
		public static string Logged(Action a)
		{
			TextWriter was = Console.Out;
			StringWriter w = new StringWriter();
			Console.SetOut(w);
			try { a(); }
			finally { Console.SetOut(was); }
			return w.ToString();
		}

		// The value the game put in the music mixer under that name.
		public static float Mixer(string name)
		{
			float v;
			// GetFloat returns false for a name the mixer does not expose. The assert then fails
			// with that name rather than returning 0.
			Assert.True(BackgroundMusic.m_instance.m_mixer.GetFloat(name, out v), name);
			return v;
		}

		// A restart forgets what the game had loaded from its files (a new process would).
		public static void SetStatic(Type type, string field, object value)
		{
			// Both public and non-public statics are searched. A misspelt field gives null from
			// GetField and throws on SetValue.
			type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
		}
	}
}
