// Stand-in for UnityEngine.Debug: log lines written to standard output; DrawLine draws nothing.
using System;

namespace UnityEngine
{
	public class Debug
	{
		static readonly object s_lock = new object();

		// A release player.
		public static bool isDebugBuild
		{
			// Always false in this stub; Unity returns true in the Editor and in development
			// builds.
			get { return false; }
		}

		static void Write(string kind, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_lock)
				Console.WriteLine(kind + ": " + text);
		}

		public static void Log(object message)
		{
			Write("Log", message);
		}

		public static void Log(object message, Object context)
		{
			Write("Log", message);
		}

		public static void LogWarning(object message)
		{
			Write("Warning", message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write("Warning", message);
		}

		public static void LogError(object message)
		{
			Write("Error", message);
		}

		public static void LogError(object message, Object context)
		{
			Write("Error", message);
		}

		internal static void LogException(Exception exception)
		{
			LogException(exception, null);
		}

		internal static void LogException(Exception exception, Object context)
		{
			EngineHost.s_exceptionCount++;
			Write("Exception", exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}
	}
}
