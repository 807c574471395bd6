// Stand-in for UnityEngine.Time (Unity engine frame clock), driven by EngineHost.Step: every frame
// advances by a fixed step (EngineHost.FrameStep, 1/30 s) so that runs are repeatable.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time;
		internal static int s_FrameCount;
		internal static float s_DeltaTime = EngineHost.FrameStep;

		public static float time => (float)s_Time;
		public static float realtimeSinceStartup => (float)s_Time;
		public static float timeSinceLevelLoad => (float)s_Time;
		public static float deltaTime => s_DeltaTime;
		public static float unscaledDeltaTime => s_DeltaTime;
		public static float fixedDeltaTime => 0.02f;
		public static int frameCount => s_FrameCount;

		internal static void Reset()
		{
			s_Time = 0;
			s_FrameCount = 0;
			s_DeltaTime = EngineHost.FrameStep;
		}

		internal static void Advance(float step)
		{
			s_FrameCount++;
			s_DeltaTime = step;
			s_Time += step;
		}
	}
}
