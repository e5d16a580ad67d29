// Stand-in for the Unity engine: PlayerPrefs, small saved settings (a JSON file in the persistent data folder).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Kept in "PlayerPrefs.json" under Application.persistentDataPath ({"ints": {...}}), read at
    /// first use (again when the folder changes) and written at every change, which stands for
    /// Unity's save when the application quits.
    /// </summary>
    public class PlayerPrefs
    {
        private sealed class Data
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
        }

        private static Data sData;
        private static string sLoadedFrom;

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            int lValue;
            return GetData().ints.TryGetValue(key, out lValue) ? lValue : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            GetData().ints[key] = value;
            Write();
        }

        private static void Write()
        {
            Data lData = GetData();
            Directory.CreateDirectory(Path.GetDirectoryName(sLoadedFrom));
            File.WriteAllText(sLoadedFrom, JsonConvert.SerializeObject(lData, Formatting.Indented));
        }

        private static Data GetData()
        {
            string lFile = Path.Combine(Host.persistentDataPath, "PlayerPrefs.json");
            if (sData != null && sLoadedFrom == lFile)
            {
                return sData;
            }
            sLoadedFrom = lFile;
            sData = File.Exists(lFile) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(lFile)) ?? new Data() : new Data();
            return sData;
        }
    }
}
