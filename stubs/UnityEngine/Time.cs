// Stand-in for the Unity engine (UnityEngine): Time, the frame clock advanced by EngineLoop.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Game time in seconds at the start of this frame (scaled by timeScale).</summary>
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        /// <summary>Time in seconds at the start of this frame, ignoring timeScale.</summary>
        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        // Simulated: the unscaled clock of the frame loop, not the wall clock.
        public static float realtimeSinceStartup => unscaledTime;

        public static float timeScale { get; set; } = 1f;

        /// <summary>Number of frames started so far (1 during the first EngineLoop.Step).</summary>
        public static int frameCount { get; private set; }

        internal static void Advance(float unscaledSeconds)
        {
            frameCount++;
            unscaledDeltaTime = unscaledSeconds;
            unscaledTime += unscaledSeconds;
            deltaTime = unscaledSeconds * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
