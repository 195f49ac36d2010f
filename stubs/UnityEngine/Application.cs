// Stand-in for UnityEngine.Application and RuntimePlatform: a Linux player whose data folder is GAME_DATA_DIR.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	public class Application
	{
		// The folder named by GAME_DATA_DIR, else a folder under the temp folder; created when missing.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Path.GetTempPath(), "WipeoutGameData");
				if (!Directory.Exists(dir))
					Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static string bundleIdentifier
		{
			get { return "com.example.hoverracer"; }
		}

		public static void Quit()
		{
			EngineHost.RequestQuit();
		}
	}
}
