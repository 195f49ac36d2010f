// Stand-in for UnityEngine.Time: frame and fixed-step clocks advanced by EngineHost.Step.
namespace UnityEngine
{
	public class Time
	{
		internal static double s_time;
		internal static double s_fixedTime;
		internal static double s_unscaledTime;
		internal static double s_fixedAccumulator;
		internal static float s_deltaTime;
		internal static float s_unscaledDeltaTime;
		internal static float s_smoothDeltaTime;
		internal static float s_fixedDeltaTime = 0.02f;
		internal static float s_timeScale = 1f;
		internal static bool s_inFixedStep;
		internal static int s_frameCount;

		public static float time
		{
			get { return (float)(s_inFixedStep ? s_fixedTime : s_time); }
		}

		// Inside FixedUpdate (and the physics step) deltaTime is the fixed step, as in Unity.
		public static float deltaTime
		{
			get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		public static float smoothDeltaTime
		{
			get { return s_smoothDeltaTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_unscaledDeltaTime; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		internal static void BeginFrame(float dt)
		{
			s_frameCount++;
			s_unscaledDeltaTime = dt;
			s_unscaledTime += dt;
			// Each frame's deltaTime is the raw step times timeScale with no upper cap, whereas
			// Unity limits deltaTime to Time.maximumDeltaTime.
			s_deltaTime = dt * s_timeScale;
			s_time += s_deltaTime;
			s_smoothDeltaTime = s_frameCount == 1 ? s_deltaTime : s_smoothDeltaTime * 0.8f + s_deltaTime * 0.2f;
		}

		internal static void ResetInternal()
		{
			s_time = 0.0;
			s_fixedTime = 0.0;
			s_unscaledTime = 0.0;
			s_fixedAccumulator = 0.0;
			s_deltaTime = 0f;
			s_unscaledDeltaTime = 0f;
			s_smoothDeltaTime = 0f;
			s_fixedDeltaTime = 0.02f;
			s_timeScale = 1f;
			s_inFixedStep = false;
			s_frameCount = 0;
		}
	}
}
