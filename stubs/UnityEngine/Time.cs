// Stand-in for UnityEngine.Time: every frame of EngineLoop advances a fixed step; timeScale scales game time only.
namespace UnityEngine
{
    /// <summary>
    /// Advance adds one step to game, unscaled and real time alike, so realtimeSinceStartup follows
    /// frames, not the wall clock, and maximumDeltaTime is never applied.
    /// </summary>
    public static class Time
    {
        internal static double timeValue, unscaledValue, realtime, levelLoadTime;
        static float delta, unscaledDelta;

        public static float time { get { return (float)timeValue; } }
        public static float timeSinceLevelLoad { get { return (float)(timeValue - levelLoadTime); } }
        public static float unscaledTime { get { return (float)unscaledValue; } }
        public static float realtimeSinceStartup { get { return (float)realtime; } }
        public static float deltaTime { get { return delta; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float smoothDeltaTime { get { return delta; } }
        public static float fixedTime { get { return (float)timeValue; } }
        public static float fixedUnscaledTime { get { return (float)unscaledValue; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDelta = step;
            delta = step * timeScale;
            timeValue += delta;
            unscaledValue += step;
            realtime += step;
        }

        internal static void Reset()
        {
            timeValue = unscaledValue = realtime = levelLoadTime = 0;
            delta = unscaledDelta = 0;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
