// Stand-in for the Unity engine: reading .asset and .prefab files (JSON) into ScriptableObjects and prefab templates.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// .asset: {"class": "SetData", field: value, ...}; the asset's name is the file's.
    /// .prefab: {"name", "layer", "active", "position", "rotation" (local Euler degrees), "scale",
    /// "components": [{"class": "BoxCollider", member: value, ...}], "children": [same shape]}.
    /// Missing keys keep Unity's defaults (the root's name is the file's, a child's
    /// "GameObject"). Components are filled by Unity's serialization rules after the whole
    /// hierarchy exists, so members can name nodes ("./Child/Path"); components that a listed
    /// one requires ([RequireComponent]) are added when not listed.
    /// </summary>
    internal static class AssetFiles
    {
        internal static Object LoadAsset(string iPath, string iName, string iJson)
        {
            try
            {
                // Parses the text as JSON, unlike Unity, whose text-serialized .asset files are
                // YAML.
                JObject lJson = JObject.Parse(iJson);
                string lClass = (string)lJson["class"];
                Type lType = Serialization.FindType(lClass);
                if (lType == null || !typeof(Object).IsAssignableFrom(lType) || lType.IsAbstract
                    || typeof(Component).IsAssignableFrom(lType) || lType == typeof(GameObject))
                {
                    Debug.LogError("Asset " + iPath + ": \"class\" " + (lClass ?? "(missing)") + " is no asset class.");
                    return null;
                }
                Object lAsset = (Object)Serialization.CreateInstance(lType);
                lAsset.name = iName;
                Serialization.Populate(Serialization.CreateSerializer(new Serialization.AssetContext(null, iPath)), lJson, lAsset);
                return lAsset;
            }
            catch (JsonException lException)
            {
                Debug.LogError("Asset " + iPath + ": " + lException.Message);
                return null;
            }
        }

        /// <summary>Builds the prefab's template; iOnBuilt gets it before its components are filled.</summary>
        internal static GameObject LoadPrefab(string iPath, string iName, string iJson, Action<GameObject> iOnBuilt)
        {
            JObject lJson;
            try
            {
                lJson = JObject.Parse(iJson);
            }
            catch (JsonException lException)
            {
                Debug.LogError("Prefab " + iPath + ": " + lException.Message);
                return null;
            }
            GameObject.sAssetDepth++;
            try
            {
                List<KeyValuePair<Component, JObject>> lFills = new List<KeyValuePair<Component, JObject>>();
                GameObject lRoot = BuildNode(lJson, iName, iPath, lFills);
                iOnBuilt(lRoot);
                JsonSerializer lSerializer = Serialization.CreateSerializer(new Serialization.AssetContext(lRoot, iPath));
                foreach (KeyValuePair<Component, JObject> lFill in lFills)
                {
                    try
                    {
                        Serialization.Populate(lSerializer, lFill.Value, lFill.Key);
                    }
                    catch (JsonException lException)
                    {
                        Debug.LogError("Prefab " + iPath + ", " + lFill.Key.GetType().Name + " on " + lFill.Key.name + ": " + lException.Message);
                    }
                }
                return lRoot;
            }
            finally
            {
                GameObject.sAssetDepth--;
            }
        }

        private static GameObject BuildNode(JObject iNode, string iDefaultName, string iPath, List<KeyValuePair<Component, JObject>> oFills)
        {
            GameObject lObject = new GameObject((string)iNode["name"] ?? iDefaultName);
            lObject.layer = (int?)iNode["layer"] ?? 0;
            lObject.mActiveSelf = (bool?)iNode["active"] ?? true;
            lObject.transform.SetLocal(
                ReadVector3(iNode["position"], Vector3.zero),
                Quaternion.Euler(ReadVector3(iNode["rotation"], Vector3.zero)),
                ReadVector3(iNode["scale"], Vector3.one));
            JArray lComponents = iNode["components"] as JArray;
            if (lComponents != null)
            {
                List<Type> lAdded = new List<Type>();
                foreach (JToken lToken in lComponents)
                {
                    JObject lComponentJson = lToken as JObject;
                    string lClass = lComponentJson == null ? null : (string)lComponentJson["class"];
                    Type lType = Serialization.FindType(lClass);
                    if (lType == null || !typeof(Component).IsAssignableFrom(lType) || lType.IsAbstract)
                    {
                        Debug.LogError("Prefab " + iPath + ", object " + lObject.name + ": no component class \"" + (lClass ?? "(missing)") + "\".");
                        continue;
                    }
                    if (lType == typeof(Transform))
                    {
                        continue;
                    }
                    oFills.Add(new KeyValuePair<Component, JObject>(lObject.CreateComponent(lType), lComponentJson));
                    lAdded.Add(lType);
                }
                foreach (Type lType in lAdded)
                {
                    lObject.AddRequiredComponents(lType);
                }
            }
            JArray lChildren = iNode["children"] as JArray;
            if (lChildren != null)
            {
                foreach (JToken lToken in lChildren)
                {
                    JObject lChildJson = lToken as JObject;
                    if (lChildJson == null)
                    {
                        continue;
                    }
                    GameObject lChild = BuildNode(lChildJson, "GameObject", iPath, oFills);
                    lObject.transform.AttachChild(lChild.transform);
                }
            }
            return lObject;
        }

        private static Vector3 ReadVector3(JToken iToken, Vector3 iDefault)
        {
            JObject lObject = iToken as JObject;
            if (lObject == null)
            {
                return iDefault;
            }
            return new Vector3(
                (float?)lObject["x"] ?? iDefault.x,
                (float?)lObject["y"] ?? iDefault.y,
                (float?)lObject["z"] ?? iDefault.z);
        }
    }
}
