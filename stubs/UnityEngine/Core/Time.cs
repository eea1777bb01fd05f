// Stand-in for the Unity engine: UnityEngine.Time, advanced by Host.Frame with a fixed simulated step.
namespace UnityEngine
{
	public static class Time
	{
		static float sm_timeScale = 1f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - LevelLoadTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; internal set; }
		internal static float LevelLoadTime { get; set; }

		public static float timeScale
		{
			get { return sm_timeScale; }
			set { sm_timeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float a_step)
		{
			frameCount++;
			unscaledDeltaTime = a_step;
			unscaledTime += a_step;
			// This grows by the simulated step here, whereas Unity reports real wall-clock time
			// since startup.
			realtimeSinceStartup += a_step;
			deltaTime = a_step * sm_timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = LevelLoadTime = 0f;
			frameCount = 0;
			sm_timeScale = 1f;
		}
	}
}
