// Stand-in for UnityEngine's Time (Unity is not available here): a fixed 1/60 s frame clock advanced by EngineLoop.
namespace UnityEngine
{
	/// <summary>
	/// Time here is a fixed clock that advances 1/60 s of unscaled time on each Advance call. Unity
	/// measures real elapsed time instead.
	/// </summary>
	public static class Time
	{
		internal const float FrameSeconds = 1f / 60f;

		private static double scaledTime;
		private static double unscaledTimeValue;
		private static float currentDelta;
		private static float currentUnscaledDelta;
		private static float timeScaleValue = 1f;
		internal static bool inFixedStep;

		public static float time
		{
			get { return (float)scaledTime; }
		}

		public static float deltaTime
		{
			get { return inFixedStep ? fixedDeltaTime : currentDelta; }
		}

		public static float unscaledTime
		{
			get { return (float)unscaledTimeValue; }
		}

		public static float unscaledDeltaTime
		{
			get { return currentUnscaledDelta; }
		}

		public static float fixedDeltaTime { get; set; } = FrameSeconds;

		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static float timeScale
		{
			get { return timeScaleValue; }
			set { timeScaleValue = value < 0f ? 0f : value; }
		}

		public static int frameCount { get; private set; }

		internal static void Advance()
		{
			frameCount++;
			currentUnscaledDelta = FrameSeconds;
			currentDelta = FrameSeconds * timeScaleValue;
			unscaledTimeValue += FrameSeconds;
			scaledTime += currentDelta;
		}

		internal static void Reset()
		{
			scaledTime = 0;
			unscaledTimeValue = 0;
			currentDelta = 0f;
			currentUnscaledDelta = 0f;
			timeScaleValue = 1f;
			fixedDeltaTime = FrameSeconds;
			maximumDeltaTime = 1f / 3f;
			frameCount = 0;
			inFixedStep = false;
		}
	}
}
