// Stands in for Unity: UnityEngine.Time, advanced by Host's frame loop.
using System.Diagnostics;

namespace UnityEngine
{
    public class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static float s_Time, s_DeltaTime, s_FixedTime;
        internal static bool s_InFixed;
        internal static int s_FrameCount;

        // Inside FixedUpdate, time and deltaTime are the fixed step's, as in Unity.
        public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        // Scales time and deltaTime (and so how many fixed steps a frame runs); real time is not scaled.
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
    }
}
