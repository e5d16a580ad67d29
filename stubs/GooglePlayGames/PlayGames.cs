// Stand-in for Google Play Games sign-in and saved games: a local player signs in; saved games are files in a folder from a setting.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GooglePlayGames
{
    /// <summary>
    /// One saved game as the service lists it.
    /// </summary>
    public class SavedGameInfo
    {
        public string name;
        public DateTime lastModifiedUtc;
        public long length;
    }

    /// <summary>
    /// Signs in the local player and keeps saved games as files "NAME.sav" in the folder
    /// ZR_SAVED_GAMES_DIR (default: "Saved Games" under Application.persistentDataPath). Saved
    /// games can be read and written only while signed in.
    /// </summary>
    public static class PlayGames
    {
        private const string FolderVariable = "ZR_SAVED_GAMES_DIR";

        /// <summary>
        /// The sign-in answers this many seconds after it was asked for, as a device's does not
        /// answer at once.
        /// </summary>
        internal const float SignInSeconds = 1f;

        private const string FileExtension = ".sav";

        public static bool isSignedIn { get; private set; }

        private static string sPlayerName;

        private static string folder
        {
            get { return Environment.GetEnvironmentVariable(FolderVariable) ?? Path.Combine(Application.persistentDataPath, "Saved Games"); }
        }

        /// <summary>
        /// Starts signing in; iOnSignedIn gets the outcome on the main thread, from an Update
        /// SignInSeconds later.
        /// </summary>
        public static void SignIn(Action<bool> iOnSignedIn)
        {
            GameObject runnerObject = new GameObject("Play Games Sign-In");
            runnerObject.AddComponent<SignInRunner>().Begin(iOnSignedIn);
        }

        /// <summary>
        /// Returns the saved game's text, or null when there is none.
        /// </summary>
        public static string ReadSavedGame(string iName)
        {
            string path = GetPath(iName);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void WriteSavedGame(string iName, string iText)
        {
            string path = GetPath(iName);
            // Written beside and then moved over, so a reader never sees half a file.
            File.WriteAllText(path + ".tmp", iText);
            File.Move(path + ".tmp", path, true);
        }

        /// <summary>
        /// The saved games, newest first.
        /// </summary>
        public static SavedGameInfo[] ListSavedGames()
        {
            CheckSignedIn();
            return new DirectoryInfo(folder).GetFiles("*" + FileExtension)
                .OrderByDescending(_file => _file.LastWriteTimeUtc)
                .Select(_file => new SavedGameInfo { name = Path.GetFileNameWithoutExtension(_file.Name), lastModifiedUtc = _file.LastWriteTimeUtc, length = _file.Length })
                .ToArray();
        }

        /// <summary>
        /// The local player signs in when the saved-games folder can be made.
        /// </summary>
        internal static bool CompleteSignIn()
        {
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception exception)
            {
                Debug.LogWarning("Play Games: sign-in failed, saved-games folder " + folder + ": " + exception.Message);
                return false;
            }

            sPlayerName = Environment.UserName;
            isSignedIn = true;
            Debug.Log("Play Games: " + sPlayerName + " signed in, saved games in " + folder);
            return true;
        }

        private static string GetPath(string iName)
        {
            CheckSignedIn();
            if (string.IsNullOrEmpty(iName) || iName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid saved game name: " + iName);
            }
            return Path.Combine(folder, iName + FileExtension);
        }

        private static void CheckSignedIn()
        {
            if (!isSignedIn)
            {
                throw new InvalidOperationException("Play Games: not signed in");
            }
        }
    }

    /// <summary>
    /// Finishes one sign-in from its Update once SignInSeconds have passed, then removes itself.
    /// </summary>
    internal class SignInRunner : MonoBehaviour
    {
        private Action<bool> mOnSignedIn;
        private float mAnswerTime;

        public void Begin(Action<bool> iOnSignedIn)
        {
            mOnSignedIn = iOnSignedIn;
            mAnswerTime = Time.realtimeSinceStartup + PlayGames.SignInSeconds;
        }

        private void Update()
        {
            if (Time.realtimeSinceStartup < mAnswerTime)
            {
                return;
            }

            Destroy(gameObject);
            bool signedIn = PlayGames.CompleteSignIn();
            if (mOnSignedIn != null)
            {
                mOnSignedIn(signedIn);
            }
        }
    }
}
