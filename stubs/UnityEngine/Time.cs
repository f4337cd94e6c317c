// Stand-in for Unity's engine (UnityEngine): Time, advanced by Engine.Frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        internal static double s_time;
        internal static double s_levelTime;
        static float s_delta;

        // Scaled by timeScale, like the clocks below.
        public static float deltaTime { get { return s_delta; } }
        public static float time { get { return (float)s_time; } }
        public static float timeSinceLevelLoad { get { return (float)s_levelTime; } }
        // Real wall time since the process started, never scaled.
        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance(float realDelta)
        {
            s_delta = realDelta * timeScale;
            s_time += s_delta;
            s_levelTime += s_delta;
        }

        internal static void Reset()
        {
            s_time = 0;
            s_levelTime = 0;
            s_delta = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
