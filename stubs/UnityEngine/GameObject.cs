// Stand-in for the Unity engine: GameObject, a node of the scene with its components, layer and active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every GameObject is either in the live scene or an asset (a prefab loaded by Resources, a
    /// template: no messages, not found by Find, not in sceneObjects).
    /// </summary>
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> sScene = new List<GameObject>();

        /// <summary>Above zero while Resources builds a prefab: GameObjects made then are assets.</summary>
        internal static int sAssetDepth;

        internal readonly List<Component> mComponents = new List<Component>();
        internal readonly bool mIsAsset;
        internal bool mActiveSelf = true;
        private readonly Transform mTransform;
        private int mLayer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, GameObject.sAssetDepth > 0)
        {
        }

        internal GameObject(string iName, bool iIsAsset)
        {
            name = iName;
            mIsAsset = iIsAsset;
            mTransform = new Transform();
            Attach(mTransform);
            if (!mIsAsset)
            {
                sScene.Add(this);
            }
        }

        /// <summary>The live scene's GameObjects (roots and children, active or not), as a snapshot.</summary>
        internal static IEnumerable<GameObject> sceneObjects
        {
            get
            {
                sScene.RemoveAll(lGameObject => lGameObject.mDestroyed);
                return sScene.ToArray();
            }
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        /// <summary>This object itself.</summary>
        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return mLayer; }
            // Stores any int; Unity accepts only layers 0 to 31 and logs an error otherwise, which
            // this stub does not.
            set { mLayer = value; }
        }

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!mActiveSelf)
                {
                    return false;
                }
                Transform lParent = mTransform.mParent;
                return lParent == null || lParent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Activating runs Awake (first time) and OnEnable below; deactivating runs OnDisable.</summary>
        public void SetActive(bool value)
        {
            if (mActiveSelf == value)
            {
                return;
            }
            mActiveSelf = value;
            RefreshSubtree();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds first the components its [RequireComponent] asks for, then runs Awake and OnEnable if active.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + (componentType == null ? "null" : componentType.Name));
                return null;
            }
            if (componentType == typeof(Transform))
            {
                Debug.LogError("Can't add component 'Transform' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            AddRequiredComponents(componentType);
            Component lComponent = CreateComponent(componentType);
            MonoBehaviour lBehaviour = lComponent as MonoBehaviour;
            if (lBehaviour != null)
            {
                lBehaviour.RefreshState();
            }
            return lComponent;
        }

        /// <summary>Adds what [RequireComponent] on iType asks for and this object lacks (no messages when it is an asset).</summary>
        internal void AddRequiredComponents(Type iType)
        {
            foreach (RequireComponent lRequire in iType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type lRequired in new[] { lRequire.m_Type0, lRequire.m_Type1, lRequire.m_Type2 })
                {
                    if (lRequired != null && !lRequired.IsAbstract && lRequired != typeof(Transform) && GetComponent(lRequired) == null)
                    {
                        AddComponent(lRequired);
                    }
                }
            }
        }

        /// <summary>A new component on this object, without requirements or messages.</summary>
        internal Component CreateComponent(Type iType)
        {
            Component lComponent = (Component)Activator.CreateInstance(iType, true);
            Attach(lComponent);
            return lComponent;
        }

        private void Attach(Component iComponent)
        {
            iComponent.mGameObject = this;
            mComponents.Add(iComponent);
            MonoBehaviour lBehaviour = iComponent as MonoBehaviour;
            if (lBehaviour != null && !mIsAsset)
            {
                MonoBehaviour.Register(lBehaviour);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component lComponent in mComponents)
            {
                if (lComponent is T)
                {
                    return (T)(object)lComponent;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component lComponent in mComponents)
            {
                if (type.IsInstanceOfType(lComponent))
                {
                    return lComponent;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> lResult = new List<T>();
            foreach (Component lComponent in mComponents)
            {
                if (lComponent is T)
                {
                    lResult.Add((T)(object)lComponent);
                }
            }
            return lResult.ToArray();
        }

        /// <summary>Depth first through this object and its children, skipping inactive objects unless asked.</summary>
        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                T lOwn = GetComponent<T>();
                if (lOwn != null)
                {
                    return lOwn;
                }
            }
            foreach (Transform lChild in mTransform.mChildren)
            {
                T lFound = lChild.gameObject.GetComponentInChildren<T>(includeInactive);
                if (lFound != null)
                {
                    return lFound;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> lResult = new List<T>();
            List<GameObject> lNodes = new List<GameObject>();
            CollectSubtree(lNodes);
            foreach (GameObject lNode in lNodes)
            {
                if (includeInactive || lNode.activeInHierarchy)
                {
                    lResult.AddRange(lNode.GetComponents<T>());
                }
            }
            return lResult.ToArray();
        }

        /// <summary>
        /// An active scene object by name; a name with '/' is a path ("/Root/Child" from a root,
        /// "A/B" from any object).
        /// </summary>
        public static GameObject Find(string name)
        {
            bool lFromRoot = name.StartsWith("/", StringComparison.Ordinal);
            string lPath = lFromRoot ? name.Substring(1) : name;
            int lSlash = lPath.IndexOf('/');
            string lFirst = lSlash >= 0 ? lPath.Substring(0, lSlash) : lPath;
            string lRest = lSlash >= 0 ? lPath.Substring(lSlash + 1) : null;
            foreach (GameObject lCandidate in sceneObjects)
            {
                if (lCandidate.name != lFirst || (lFromRoot && lCandidate.transform.mParent != null))
                {
                    continue;
                }
                GameObject lResult = lCandidate;
                if (lRest != null)
                {
                    Transform lNode = lCandidate.transform.Find(lRest);
                    lResult = lNode == null ? null : lNode.gameObject;
                }
                if (lResult != null && lResult.activeInHierarchy)
                {
                    return lResult;
                }
            }
            return null;
        }

        /// <summary>This object and its descendants, parents before children.</summary>
        internal void CollectSubtree(List<GameObject> oNodes)
        {
            oNodes.Add(this);
            foreach (Transform lChild in mTransform.mChildren)
            {
                lChild.gameObject.CollectSubtree(oNodes);
            }
        }

        /// <summary>Sends the activation messages due below this object after its active state (or parent) changed.</summary>
        internal void RefreshSubtree()
        {
            if (mIsAsset || mDestroyed)
            {
                return;
            }
            List<GameObject> lNodes = new List<GameObject>();
            CollectSubtree(lNodes);
            foreach (GameObject lNode in lNodes)
            {
                foreach (Component lComponent in lNode.mComponents.ToArray())
                {
                    MonoBehaviour lBehaviour = lComponent as MonoBehaviour;
                    if (lBehaviour != null)
                    {
                        lBehaviour.RefreshState();
                    }
                }
            }
        }

        /// <summary>OnCollisionEnter(collision) (or OnCollisionEnter()) to every script of this active object, enabled or not (Unity's rule).</summary>
        internal void SendCollisionEnter(Collision iCollision)
        {
            if (mDestroyed || !activeInHierarchy)
            {
                return;
            }
            foreach (Component lComponent in mComponents.ToArray())
            {
                MonoBehaviour lBehaviour = lComponent as MonoBehaviour;
                if (lBehaviour != null && !lBehaviour.mDestroyed && lBehaviour.mAwoken)
                {
                    lBehaviour.SendMessageWithArgument("OnCollisionEnter", iCollision);
                }
            }
        }

        /// <summary>Destroys this object, its children and all their components (OnDisable, then OnDestroy).</summary>
        internal void DestroyHierarchy()
        {
            if (mDestroyed)
            {
                return;
            }
            List<GameObject> lNodes = new List<GameObject>();
            CollectSubtree(lNodes);
            foreach (GameObject lNode in lNodes)
            {
                foreach (Component lComponent in lNode.mComponents.ToArray())
                {
                    MonoBehaviour lBehaviour = lComponent as MonoBehaviour;
                    if (lBehaviour != null)
                    {
                        lBehaviour.SendDisableForDestroy();
                    }
                }
            }
            foreach (GameObject lNode in lNodes)
            {
                foreach (Component lComponent in lNode.mComponents.ToArray())
                {
                    MonoBehaviour lBehaviour = lComponent as MonoBehaviour;
                    if (lBehaviour != null)
                    {
                        lBehaviour.SendDestroy();
                    }
                }
            }
            Transform lParent = mTransform.mParent;
            if (lParent != null)
            {
                lParent.mChildren.Remove(mTransform);
            }
            foreach (GameObject lNode in lNodes)
            {
                lNode.mDestroyed = true;
                foreach (Component lComponent in lNode.mComponents)
                {
                    lComponent.mDestroyed = true;
                }
                sScene.Remove(lNode);
            }
        }

        internal void DestroyComponent(Component iComponent)
        {
            if (iComponent.mDestroyed)
            {
                return;
            }
            MonoBehaviour lBehaviour = iComponent as MonoBehaviour;
            if (lBehaviour != null)
            {
                lBehaviour.SendDisableForDestroy();
                lBehaviour.SendDestroy();
            }
            mComponents.Remove(iComponent);
            iComponent.mDestroyed = true;
        }
    }
}
