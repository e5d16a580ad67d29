// Stand-in for the Unity engine: Application (platform, paths, log callback) with RuntimePlatform and SystemLanguage.
using System.Threading;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    /// <summary>The platform, language and data path are the host's settings (Host.platform, ...).</summary>
    public class Application
    {
        /// <summary>Receives each log message (Debug.Log*, and exceptions the engine caught).</summary>
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static LogCallback sLogCallback;
        private static int sTargetFrameRate = -1;

        /// <summary>Always true: the game runs as a player, never as edit-mode scripts.</summary>
        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get
            {
                RuntimePlatform lPlatform = Host.platform;
                return lPlatform == RuntimePlatform.WindowsEditor || lPlatform == RuntimePlatform.OSXEditor || lPlatform == RuntimePlatform.LinuxEditor;
            }
        }

        public static bool isMobilePlatform
        {
            get { return Host.platform == RuntimePlatform.Android || Host.platform == RuntimePlatform.IPhonePlayer; }
        }

        public static RuntimePlatform platform
        {
            get { return Host.platform; }
        }

        public static string persistentDataPath
        {
            get { return Host.persistentDataPath; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return Host.systemLanguage; }
        }

        /// <summary>Kept for the game to read; the host's frames set the real pace.</summary>
        public static int targetFrameRate
        {
            get { return sTargetFrameRate; }
            set { sTargetFrameRate = value; }
        }

        /// <summary>Sets the one handler for log messages of the main thread (replacing an earlier one; null removes it).</summary>
        public static void RegisterLogCallback(LogCallback handler)
        {
            sLogCallback = handler;
        }

        internal static void CallLogCallback(string iCondition, string iStackTrace, LogType iType)
        {
            LogCallback lCallback = sLogCallback;
            if (lCallback == null || !Host.IsMainThread(Thread.CurrentThread))
            {
                return;
            }
            lCallback(iCondition, iStackTrace, iType);
        }
    }
}
