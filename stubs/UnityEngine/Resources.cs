// Stand-in for the Unity engine: Resources, loading the game's assets from the host's resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Paths are relative to Host.resourcesPath, without extension, case-insensitive; the
    /// extension gives the type: .png Texture2D (or a Sprite when asked for one), .mat Material,
    /// .ttf Font, .wav AudioClip, .anim AnimationClip, .controller RuntimeAnimatorController,
    /// .txt .csv .xml .json .bytes .html .htm .yaml .fnt TextAsset, .asset ScriptableObject
    /// (JSON), .prefab GameObject (JSON, a template that Instantiate copies). Asking a prefab for
    /// a component type gives its root's component; for a Mesh, its MeshFilter's shared mesh.
    /// Each file is read once.
    /// </summary>
    public class Resources
    {
        private static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Sprite> sSprites = new Dictionary<string, Sprite>();
        private static string sIndexedRoot;
        private static Dictionary<string, List<string>> sIndex;
        private static List<string> sSortedKeys;

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>The first file at path whose asset is (or gives) a systemTypeInstance; null when none.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            List<string> lFiles;
            if (!GetIndex().TryGetValue(NormalizePath(path), out lFiles))
            {
                return null;
            }
            foreach (string lFile in lFiles)
            {
                Object lObject = LoadFile(lFile, systemTypeInstance);
                if (lObject != null)
                {
                    return lObject;
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        /// <summary>Every asset of the type in the folder at path and its subfolders (or in the file at path), by path order.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            Dictionary<string, List<string>> lIndex = GetIndex();
            string lKey = NormalizePath(path);
            string lPrefix = lKey.Length == 0 ? string.Empty : lKey + "/";
            List<Object> lResult = new List<Object>();
            foreach (string lCandidate in sSortedKeys)
            {
                if (lCandidate != lKey && !lCandidate.StartsWith(lPrefix, StringComparison.Ordinal))
                {
                    continue;
                }
                foreach (string lFile in lIndex[lCandidate])
                {
                    Object lObject = LoadFile(lFile, systemTypeInstance);
                    if (lObject != null)
                    {
                        lResult.Add(lObject);
                    }
                }
            }
            return lResult.ToArray();
        }

        /// <summary>Forgets the loaded assets nothing refers to any more (a later Load reads them again).</summary>
        public static void UnloadUnusedAssets()
        {
            // Unlike Unity, whose UnloadUnusedAssets returns an AsyncOperation, this method
            // returns nothing and has finished when it returns. It only takes back the cache
            // entries that something outside the caches still holds after a full garbage
            // collection, so an unreferenced asset is read from disk again on its next Load.
            List<KeyValuePair<string, WeakReference<Object>>> lAssets = Weaken(sCache);
            List<KeyValuePair<string, WeakReference<Object>>> lSprites = Weaken(sSprites);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            foreach (KeyValuePair<string, WeakReference<Object>> lPair in lAssets)
            {
                Object lObject;
                if (lPair.Value.TryGetTarget(out lObject))
                {
                    sCache[lPair.Key] = lObject;
                }
            }
            foreach (KeyValuePair<string, WeakReference<Object>> lPair in lSprites)
            {
                Object lObject;
                if (lPair.Value.TryGetTarget(out lObject))
                {
                    sSprites[lPair.Key] = (Sprite)lObject;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<KeyValuePair<string, WeakReference<Object>>> Weaken<T>(Dictionary<string, T> iCache) where T : Object
        {
            List<KeyValuePair<string, WeakReference<Object>>> lWeak = new List<KeyValuePair<string, WeakReference<Object>>>();
            foreach (KeyValuePair<string, T> lPair in iCache)
            {
                lWeak.Add(new KeyValuePair<string, WeakReference<Object>>(lPair.Key, new WeakReference<Object>(lPair.Value)));
            }
            iCache.Clear();
            return lWeak;
        }

        private static string NormalizePath(string iPath)
        {
            return (iPath ?? string.Empty).Replace('\\', '/').Trim('/').ToLowerInvariant();
        }

        /// <summary>The resources folder's files by lower-case path without extension; rebuilt when Host.resourcesPath changes.</summary>
        private static Dictionary<string, List<string>> GetIndex()
        {
            string lRoot = Host.resourcesPath;
            if (sIndex != null && sIndexedRoot == lRoot)
            {
                return sIndex;
            }
            sCache.Clear();
            sSprites.Clear();
            sIndex = new Dictionary<string, List<string>>();
            sIndexedRoot = lRoot;
            if (lRoot != null && Directory.Exists(lRoot))
            {
                List<string> lFiles = new List<string>(Directory.EnumerateFiles(lRoot, "*", SearchOption.AllDirectories));
                lFiles.Sort(StringComparer.OrdinalIgnoreCase);
                foreach (string lFile in lFiles)
                {
                    if (GetKind(lFile) == null)
                    {
                        continue;
                    }
                    string lRelative = Path.GetRelativePath(lRoot, lFile).Replace('\\', '/');
                    string lKey = lRelative.Substring(0, lRelative.Length - Path.GetExtension(lRelative).Length).ToLowerInvariant();
                    List<string> lList;
                    if (!sIndex.TryGetValue(lKey, out lList))
                    {
                        lList = new List<string>();
                        sIndex[lKey] = lList;
                    }
                    lList.Add(lFile);
                }
            }
            sSortedKeys = new List<string>(sIndex.Keys);
            sSortedKeys.Sort(StringComparer.Ordinal);
            return sIndex;
        }

        private static string GetKind(string iFile)
        {
            switch (Path.GetExtension(iFile).ToLowerInvariant())
            {
                case ".png":
                    return "texture";
                case ".mat":
                    return "material";
                case ".ttf":
                case ".otf":
                    return "font";
                case ".wav":
                    return "audio";
                case ".anim":
                    return "animation";
                case ".controller":
                    return "controller";
                case ".txt":
                case ".csv":
                case ".xml":
                case ".json":
                case ".bytes":
                case ".html":
                case ".htm":
                case ".yaml":
                case ".fnt":
                    return "text";
                case ".asset":
                    return "asset";
                case ".prefab":
                    return "prefab";
                // Other extensions are never indexed, so Load finds nothing for a .jpg, .tga, .ogg
                // or .mp3, where Unity imports those formats as textures and audio clips too.
                default:
                    return null;
            }
        }

        /// <summary>The file's asset as iType, or null when it is not one and gives none.</summary>
        private static Object LoadFile(string iFile, Type iType)
        {
            Object lMain = LoadMainAsset(iFile);
            if (lMain == null)
            {
                return null;
            }
            if (iType.IsInstanceOfType(lMain))
            {
                return lMain;
            }
            Texture2D lTexture = lMain as Texture2D;
            // Any .png gives a Sprite when one is asked for, made once per file, where Unity
            // returns a Sprite only from a texture imported as a sprite.
            if (lTexture != null && iType.IsAssignableFrom(typeof(Sprite)))
            {
                Sprite lSprite;
                if (!sSprites.TryGetValue(iFile, out lSprite))
                {
                    lSprite = new Sprite(lTexture);
                    sSprites[iFile] = lSprite;
                }
                return lSprite;
            }
            GameObject lPrefab = lMain as GameObject;
            if (lPrefab != null)
            {
                if (typeof(Component).IsAssignableFrom(iType))
                {
                    return lPrefab.GetComponent(iType);
                }
                if (iType == typeof(Mesh))
                {
                    MeshFilter lFilter = lPrefab.GetComponent<MeshFilter>();
                    return lFilter == null ? null : lFilter.sharedMesh;
                }
            }
            return null;
        }

        private static Object LoadMainAsset(string iFile)
        {
            Object lObject;
            if (sCache.TryGetValue(iFile, out lObject))
            {
                return lObject;
            }
            string lName = Path.GetFileNameWithoutExtension(iFile);
            switch (GetKind(iFile))
            {
                case "texture":
                    lObject = Texture2D.FromPng(lName, File.ReadAllBytes(iFile));
                    break;
                case "material":
                    // The .mat file is never read: the material has only the file's name, where
                    // Unity loads the shader and property values saved with it.
                    lObject = new Material(lName);
                    break;
                case "font":
                    // The font file's bytes are not read either, so the Font carries only the
                    // file's name, unlike Unity, which loads the font data.
                    lObject = new Font(lName);
                    break;
                case "audio":
                    lObject = AudioClip.FromWav(lName, File.ReadAllBytes(iFile));
                    break;
                case "animation":
                    lObject = AnimationClip.FromJson(lName, File.ReadAllText(iFile, Encoding.UTF8));
                    break;
                case "controller":
                    lObject = RuntimeAnimatorController.FromJson(lName, File.ReadAllText(iFile, Encoding.UTF8));
                    break;
                case "text":
                    lObject = new TextAsset(lName, File.ReadAllBytes(iFile));
                    break;
                case "asset":
                    lObject = AssetFiles.LoadAsset(iFile, lName, File.ReadAllText(iFile, Encoding.UTF8));
                    break;
                case "prefab":
                    // Cached as soon as its objects exist, so references back to it resolve.
                    return AssetFiles.LoadPrefab(iFile, lName, File.ReadAllText(iFile, Encoding.UTF8), lRoot => sCache[iFile] = lRoot);
            }
            if (lObject != null)
            {
                lObject.name = lName;
                sCache[iFile] = lObject;
            }
            return lObject;
        }
    }
}
