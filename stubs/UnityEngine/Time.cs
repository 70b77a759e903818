// Part of the headless stand-in for the Unity engine: Time, advanced by EngineLoop.Step.
namespace UnityEngine
{
	public static class Time
	{
		internal static double now, fixedNow, realNow;
		internal static float frameDelta, unscaledDelta;

		public static float fixedTime
		{
			get { return (float)fixedNow; }
		}

		public static float fixedDeltaTime
		{
			get { return 0.02f; }
		}

		public static float timeScale { get; set; } = 1f;

		public static float unscaledDeltaTime
		{
			get { return unscaledDelta; }
		}

		// The frames' unscaled time added up: the stand-in's clock, not the wall clock.
		public static float realtimeSinceStartup
		{
			get { return (float)realNow; }
		}

		public static int frameCount { get; private set; }

		internal static void BeginFrame (float frameTime)
		{
			frameCount++;
			unscaledDelta = frameTime;
			realNow += frameTime;
			frameDelta = frameTime * timeScale;
			now += frameDelta;
		}

		internal static void Reset ()
		{
			now = fixedNow = realNow = 0;
			frameDelta = unscaledDelta = 0f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
