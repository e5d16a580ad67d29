// Stand-in for the Unity engine: the copying behind Object.Instantiate of a GameObject hierarchy.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Copies the hierarchy first (objects, active flags, layers, transforms, components of the
    /// same types, Behaviour.enabled), then each component's serialized fields, with references
    /// to anything inside the original hierarchy turned into references to its copy, then the
    /// engine components' own state (Component.CopyFrom). Only then do the copy's scripts get
    /// Awake and OnEnable (when it is active).
    /// </summary>
    internal static class Cloner
    {
        internal static GameObject CloneGameObject(GameObject iOriginal)
        {
            Dictionary<Object, Object> lMap;
            return CloneGameObject(iOriginal, out lMap);
        }

        internal static GameObject CloneGameObject(GameObject iOriginal, out Dictionary<Object, Object> oMap)
        {
            oMap = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject lRoot;
            MonoBehaviour.sSuspended++;
            try
            {
                lRoot = CloneNode(iOriginal, oMap);
                Transform lOriginalTransform = iOriginal.transform;
                lRoot.transform.SetLocal(lOriginalTransform.position, lOriginalTransform.rotation, lOriginalTransform.localScale);
                lRoot.name = iOriginal.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> lPair in oMap)
                {
                    Component lSource = lPair.Key as Component;
                    if (lSource == null || lSource is Transform)
                    {
                        continue;
                    }
                    Component lCopy = (Component)lPair.Value;
                    Serialization.CopyFields(lSource, lCopy, oMap, 0);
                    Serialization.FillNulls(lCopy, 0);
                    lCopy.CopyFrom(lSource);
                }
            }
            finally
            {
                MonoBehaviour.sSuspended--;
            }
            lRoot.RefreshSubtree();
            return lRoot;
        }

        private static GameObject CloneNode(GameObject iOriginal, Dictionary<Object, Object> iMap)
        {
            GameObject lCopy = new GameObject(iOriginal.name, false);
            lCopy.layer = iOriginal.layer;
            lCopy.mActiveSelf = iOriginal.mActiveSelf;
            iMap[iOriginal] = lCopy;
            iMap[iOriginal.transform] = lCopy.transform;
            Transform lTransform = iOriginal.transform;
            lCopy.transform.SetLocal(lTransform.localPosition, lTransform.localRotation, lTransform.localScale);
            foreach (Component lComponent in iOriginal.mComponents)
            {
                if (lComponent is Transform)
                {
                    continue;
                }
                Component lComponentCopy = lCopy.CreateComponent(lComponent.GetType());
                iMap[lComponent] = lComponentCopy;
            }
            foreach (Transform lChild in lTransform.mChildren)
            {
                GameObject lChildCopy = CloneNode(lChild.gameObject, iMap);
                lCopy.transform.AttachChild(lChildCopy.transform);
            }
            return lCopy;
        }
    }
}
