/*
 * Reads and writes the profile file as plain text in a per-platform folder, keeping the previous
 * save as a single backup copy. Save rotates the current file into the backup before writing, and
 * Load reads either the current file or that backup; both create the folder first.
 */
using UnityEngine;
using System;
using System.IO;

namespace ProfilePersistence {

	public class LocalLoader {
        
        private const string ProfileFileName = "PlayerProfile.zrs";

        private const string FileBackUpSuffix = ".backup";
	
		public enum LoadingType {
			
			Normal,
			Backup
		}

		public LocalLoader() { }
		
		public string Load(LoadingType iLoadingType) {

            string localProfileFolder = GetLocalProfileFolder();
            
            if (Directory.Exists(localProfileFolder) == false) {

                try {
                    
                    Directory.CreateDirectory(localProfileFolder);
                }
                catch (Exception) {
                    
                    throw;
                }
            }

            string profileFilePath;

            if (iLoadingType == LoadingType.Normal) {

                profileFilePath = localProfileFolder + ProfileFileName;
            }
            else {
                
                profileFilePath = localProfileFolder + ProfileFileName + FileBackUpSuffix;
            }

            if (File.Exists(profileFilePath) == false) {

                // A missing file gives null rather than an exception; the caller treats null or
                // empty text as FileMissing.
                return null;
            }

            return File.ReadAllText(profileFilePath);
		}

		public void Save(string iFileString) {

			string localProfileFolder = GetLocalProfileFolder();

			if (Directory.Exists (localProfileFolder) == false) {

				try {
					
					Directory.CreateDirectory (localProfileFolder);
				}
				catch (Exception) {
					
					throw;
				}
			}

			string profileFilePath = localProfileFolder + ProfileFileName;

			// Rotation: an old backup is deleted, the current file becomes the backup, then the
			// new text is written, so a failed write still leaves the last save in the backup.
			if (File.Exists(profileFilePath)) {
                
				string backupFilePath = profileFilePath + FileBackUpSuffix;

				if (File.Exists(backupFilePath)) {
					
					File.Delete(backupFilePath);
				}

				File.Move(profileFilePath, backupFilePath);
			}

			File.WriteAllText(profileFilePath, iFileString);
		}

		private static string GetLocalProfileFolder()
        {
            string profileFolder = null;
            
            // Windows builds store under the user's Documents folder; other platforms use Unity's
            // persistent data path. Backslashes become forward slashes, and the trailing slash
            // lets callers append the file name directly.
            if ((Application.platform == RuntimePlatform.WindowsEditor) || 
                (Application.platform == RuntimePlatform.WindowsPlayer))
            {
                profileFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/");
                profileFolder += "/My Games/ZombieRun2/Profile/";
            }
            else 
            {
                profileFolder = Application.persistentDataPath.Replace("\\", "/");
                profileFolder += "/Profile/";
            }
            
            return profileFolder;
        }
    }	
}
