// Stand-in for the Unity engine: the host's side of the engine (the frame loop and the player's settings).
using System;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// What the program playing the engine's part sets and calls. Settings take effect at once;
    /// Frame runs one frame of the game.
    /// </summary>
    public static partial class Host
    {
        private static Thread sMainThread;

        /// <summary>The folder Resources.Load reads (default: "Resources" beside the program).</summary>
        public static string resourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Application.persistentDataPath, where PlayerPrefs and the game's saves go (default: "PersistentData" beside the program).</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        /// <summary>Screen.width in pixels (default 720).</summary>
        public static int screenWidth { get; set; } = 720;

        /// <summary>Screen.height in pixels (default 1280).</summary>
        public static int screenHeight { get; set; } = 1280;

        /// <summary>Application.platform (default LinuxPlayer); isMobilePlatform (Android, IPhonePlayer) and isEditor (the *Editor ones) follow from it.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>Debug.isDebugBuild (default false).</summary>
        public static bool developmentBuild { get; set; }

        /// <summary>Application.systemLanguage (default English).</summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>
        /// One frame of iDeltaTime real seconds, in Unity's order: Time advances; this frame's
        /// input is taken; physics steps; Start for scripts not yet started; Update; animations
        /// step; LateUpdate; OnGUI; then the destroys asked for during the frame (OnDisable,
        /// OnDestroy). The calling thread is the main thread from then on.
        /// </summary>
        public static void Frame(float iDeltaTime)
        {
            sMainThread = Thread.CurrentThread;
            Time.Advance(iDeltaTime);
            BeginInputFrame();
            Physics.Step(Time.deltaTime);
            MonoBehaviour.RunStart();
            MonoBehaviour.RunUpdate();
            Animation.StepAll(Time.deltaTime);
            Animator.StepAll(Time.deltaTime);
            MonoBehaviour.RunLateUpdate();
            GUI.BeginFrame();
            MonoBehaviour.RunOnGUI();
            Object.ProcessPendingDestroys();
            MonoBehaviour.Compact();
        }

        /// <summary>True on the thread that runs the frames (any thread before the first frame).</summary>
        internal static bool IsMainThread(Thread iThread)
        {
            Thread lMain = sMainThread;
            return lMain == null || lMain == iThread;
        }
    }
}
