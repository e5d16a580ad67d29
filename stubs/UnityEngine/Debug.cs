// Stand-in for the Unity engine: Debug (log lines on standard output, reaching Application's log callback) and LogType.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>
    /// Each message is one line on Console.Out: "[Log] ", "[Warning] ", "[Error] " or
    /// "[Exception] " then the text (line breaks shown as " | ").
    /// </summary>
    public class Debug
    {
        private static readonly object sLock = new object();
        [ThreadStatic] private static bool tInCallback;

        /// <summary>The host's development-build flag (Host.developmentBuild).</summary>
        public static bool isDebugBuild
        {
            get { return Host.developmentBuild; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, Format(message), CallerStack());
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Format(message), CallerStack());
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Format(message), CallerStack());
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty);
        }

        /// <summary>Pauses the editor in Unity; a player goes on.</summary>
        public static void Break()
        {
        }

        private static string Format(object iMessage)
        {
            return iMessage == null ? "Null" : iMessage.ToString();
        }

        private static string CallerStack()
        {
            return new StackTrace(2, true).ToString();
        }

        private static void Write(LogType iType, string iCondition, string iStackTrace)
        {
            string lPrefix = iType == LogType.Log ? "[Log] " : iType == LogType.Warning ? "[Warning] " : iType == LogType.Exception ? "[Exception] " : "[Error] ";
            string lLine = lPrefix + iCondition.Replace("\r\n", "\n").Replace("\n", " | ");
            if (iType == LogType.Exception)
            {
                string lFirstFrame = iStackTrace.Split('\n')[0].Trim();
                if (lFirstFrame.Length > 0)
                {
                    lLine += " (" + lFirstFrame + ")";
                }
            }
            lock (sLock)
            {
                Console.Out.WriteLine(lLine);
                Console.Out.Flush();
            }
            // A handler that logs does not reach itself again.
            if (tInCallback)
            {
                return;
            }
            tInCallback = true;
            try
            {
                Application.CallLogCallback(iCondition, iStackTrace, iType);
            }
            finally
            {
                tInCallback = false;
            }
        }
    }
}
