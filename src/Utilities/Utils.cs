/*
 * Provides asserts that throw an exception when the condition is false, active only in debug,
 * model-editor or Unity editor builds.
 */
using System.Diagnostics;

namespace Utilities
{
    public class Utils
    {
        /// <summary>
        /// Without any of these symbols, calls and their argument evaluation are removed entirely.
        /// </summary>
        [Conditional("DEBUG"), Conditional("MODEL_EDITOR_MODE"), Conditional("UNITY_EDITOR")]
        public static void Assert(bool iCondition)
        {
            if (!iCondition)
            {
                throw new System.Exception();
            }
        }

        [Conditional("DEBUG"), Conditional("MODEL_EDITOR_MODE"), Conditional("UNITY_EDITOR")]
        public static void Assert(bool iCondition, string iMessage)
        {
            if (!iCondition)
            {
                throw new System.Exception(iMessage);
            }
        }
    }
}
