// Stand-in for the Unity engine: Object, the base of everything the engine owns (name, identity, Instantiate, Destroy).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// A destroyed object compares equal to null (==, !=, Equals, implicit bool), as in Unity.
    /// Destroy takes effect at the end of the frame; DestroyImmediate at once.
    /// </summary>
    public class Object
    {
        private static int sNextInstanceId;
        private static readonly List<Object> sPendingDestroys = new List<Object>();

        private int mInstanceId;
        private string mName = string.Empty;
        internal bool mDestroyed;

        public Object()
        {
            mInstanceId = Interlocked.Increment(ref sNextInstanceId);
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return mName;
        }

        internal virtual void SetName(string iName)
        {
            mName = iName;
        }

        public int GetInstanceID()
        {
            return mInstanceId;
        }

        public override int GetHashCode()
        {
            return mInstanceId;
        }

        public override bool Equals(object other)
        {
            Object lOther = other as Object;
            if (lOther == null && other != null && !(other is Object))
            {
                return false;
            }
            return CompareObjects(this, lOther);
        }

        /// <summary>"name (Type)", or "null" once destroyed.</summary>
        public override string ToString()
        {
            return mDestroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !CompareObjects(exists, null);
        }

        private static bool CompareObjects(Object x, Object y)
        {
            bool lXNull = (object)x == null || x.mDestroyed;
            bool lYNull = (object)y == null || y.mDestroyed;
            if (lXNull || lYNull)
            {
                return lXNull && lYNull;
            }
            return ReferenceEquals(x, y);
        }

        /// <summary>
        /// A copy of a GameObject (or of a component's whole GameObject) with its hierarchy,
        /// components and serialized fields; references inside the copied hierarchy point to the
        /// copy. Other objects (ScriptableObject, Material, ...) are copied alone.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject lGameObject = original as GameObject;
            if (lGameObject != null)
            {
                return Cloner.CloneGameObject(lGameObject);
            }
            Component lComponent = original as Component;
            if (lComponent != null)
            {
                Dictionary<Object, Object> lMap;
                Cloner.CloneGameObject(lComponent.gameObject, out lMap);
                return lMap[lComponent];
            }
            Object lCopy = original.CloneAsset();
            lCopy.name = original.name + "(Clone)";
            return lCopy;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        /// <summary>The copy Instantiate makes of an object that is neither GameObject nor component.</summary>
        internal virtual Object CloneAsset()
        {
            Object lCopy = (Object)MemberwiseClone();
            lCopy.mInstanceId = Interlocked.Increment(ref sNextInstanceId);
            return lCopy;
        }

        /// <summary>Destroys the object at the end of the current frame (a GameObject with its children and components).</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null || !CanDestroy(obj))
            {
                return;
            }
            if (!sPendingDestroys.Contains(obj))
            {
                sPendingDestroys.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null || !CanDestroy(obj))
            {
                return;
            }
            DestroyNow(obj);
        }

        private static bool CanDestroy(Object iObject)
        {
            if (iObject is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return false;
            }
            GameObject lGameObject = iObject is Component ? ((Component)iObject).gameObject : iObject as GameObject;
            if (lGameObject != null && lGameObject.mIsAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return false;
            }
            return true;
        }

        /// <summary>Runs the destroys requested during the frame (and those their OnDestroy requests).</summary>
        internal static void ProcessPendingDestroys()
        {
            while (sPendingDestroys.Count > 0)
            {
                Object lObject = sPendingDestroys[0];
                sPendingDestroys.RemoveAt(0);
                if (!lObject.mDestroyed)
                {
                    DestroyNow(lObject);
                }
            }
        }

        private static void DestroyNow(Object iObject)
        {
            GameObject lGameObject = iObject as GameObject;
            if (lGameObject != null)
            {
                lGameObject.DestroyHierarchy();
                return;
            }
            Component lComponent = iObject as Component;
            if (lComponent != null)
            {
                lComponent.gameObject.DestroyComponent(lComponent);
                return;
            }
            iObject.mDestroyed = true;
        }
    }
}
