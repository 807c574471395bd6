// Stand-in for UnityEngine.Time (Unity engine frame clock), driven by EngineHost.Step: every frame
// advances by a fixed step (EngineHost.FrameStep, 1/30 s) so that runs are repeatable.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time, s_Unscaled, s_LevelLoad;
		internal static int s_FrameCount;
		internal static float s_DeltaTime = 1f / 30f, s_UnscaledDelta = 1f / 30f;
		static float s_TimeScale = 1f;

		public static float time => (float)s_Time;
		public static float unscaledTime => (float)s_Unscaled;
		public static float realtimeSinceStartup => (float)s_Unscaled;
		public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoad);
		public static float deltaTime => s_DeltaTime;
		public static float unscaledDeltaTime => s_UnscaledDelta;
		public static float smoothDeltaTime => s_DeltaTime;
		public static float fixedTime => (float)s_Time;
		public static float fixedUnscaledTime => (float)s_Unscaled;
		public static float fixedUnscaledDeltaTime => fixedDeltaTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount => s_FrameCount;
		public static int renderedFrameCount => s_FrameCount;
		public static float timeScale
		{
			get => s_TimeScale;
			set => s_TimeScale = value < 0f ? 0f : value;
		}
		public static int captureFramerate { get; set; }

		internal static void Reset()
		{
			s_Time = s_Unscaled = s_LevelLoad = 0;
			s_FrameCount = 0;
			s_DeltaTime = s_UnscaledDelta = EngineHost.FrameStep;
			s_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
		}

		internal static void Advance(float step)
		{
			s_FrameCount++;
			s_UnscaledDelta = step;
			s_DeltaTime = step * s_TimeScale;
			s_Unscaled += step;
			s_Time += s_DeltaTime;
		}
	}
}
