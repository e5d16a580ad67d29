// Stand-in for the Unity engine: Time, the frame clock the host advances (Host.Frame).
namespace UnityEngine
{
    /// <summary>
    /// The host's frames are the clock: realtimeSinceStartup is the sum of the frames' real
    /// (unscaled) durations, so a simulated second of frames is a second here.
    /// </summary>
    public class Time
    {
        private static float sTime;
        private static float sDeltaTime;
        private static float sUnscaledTime;
        private static float sUnscaledDeltaTime;
        private static float sTimeScale = 1f;
        private static int sFrameCount;

        /// <summary>Scaled seconds since the start, at the beginning of this frame.</summary>
        public static float time
        {
            get { return sTime; }
        }

        /// <summary>This frame's duration times timeScale.</summary>
        public static float deltaTime
        {
            get { return sDeltaTime; }
        }

        public static float unscaledTime
        {
            get { return sUnscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return sUnscaledDeltaTime; }
        }

        public static float realtimeSinceStartup
        {
            get { return sUnscaledTime; }
        }

        /// <summary>The game never loads a second level, so this is time.</summary>
        public static float timeSinceLevelLoad
        {
            get { return sTime; }
        }

        public static int frameCount
        {
            get { return sFrameCount; }
        }

        public static float timeScale
        {
            get { return sTimeScale; }
            set
            {
                if (value < 0f || value > 100f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                sTimeScale = value;
            }
        }

        /// <summary>The longest step deltaTime takes, whatever the frame's real length (Unity's default, 1/3 s).</summary>
        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        /// <summary>Starts a frame of iDeltaTime real seconds; deltaTime is kept to maximumDeltaTime, the unscaled one is not.</summary>
        internal static void Advance(float iDeltaTime)
        {
            sFrameCount++;
            sUnscaledDeltaTime = iDeltaTime;
            sDeltaTime = System.Math.Min(iDeltaTime, maximumDeltaTime) * sTimeScale;
            sUnscaledTime += iDeltaTime;
            sTime += sDeltaTime;
        }
    }
}
