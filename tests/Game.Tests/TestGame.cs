using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// Test setup: a fresh engine, its own save folder, and the way a test says "the program starts again".
	public static class TestGame
	{
		public static string NewDataDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
			EngineHost.Reset();
			return dir;
		}

		// A restart forgets what the game had loaded from its files (a new process would).
		public static void SetStatic(Type type, string field, object value)
		{
			type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
		}
	}
}
