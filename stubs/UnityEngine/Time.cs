// Stand-in for UnityEngine.Time: the frame clock, advanced by EngineHost in fixed steps.
namespace UnityEngine
{
    public static class Time
    {
        private static double scaledTime;
        private static double unscaled;

        public static float time
        {
            get { return (float)scaledTime; }
        }

        public static float deltaTime { get; private set; }

        public static float unscaledTime
        {
            get { return (float)unscaled; }
        }

        public static float unscaledDeltaTime { get; private set; }

        /// <summary>
        /// Unity reports wall-clock time here. In this stub it is the same sum of steps as
        /// unscaledTime, so it stands still between calls to Advance.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)unscaled; }
        }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        /// <summary>The engine runs one fixed step per frame, so this is the frame's step.</summary>
        public static float fixedDeltaTime { get; set; } = EngineHost.FrameStep;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            unscaled += step;
            scaledTime += deltaTime;
        }

        internal static void Restart()
        {
            scaledTime = 0;
            unscaled = 0;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
