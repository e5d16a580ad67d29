// Stand-in for the Unity engine: Component, anything attached to a GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject
        {
            get { return mGameObject; }
        }

        public Transform transform
        {
            get { return mGameObject == null ? null : mGameObject.transform; }
        }

        /// <summary>Unity's old shorthand for the GameObject's active state (in the hierarchy).</summary>
        [Obsolete("the active property is deprecated on components. Please use gameObject.active instead. If you meant to enable / disable a single component use enabled instead.")]
        public bool active
        {
            get { return mGameObject.activeInHierarchy; }
            set { mGameObject.SetActive(value); }
        }

        internal override string GetName()
        {
            return mGameObject == null ? base.GetName() : mGameObject.name;
        }

        internal override void SetName(string iName)
        {
            if (mGameObject == null)
            {
                base.SetName(iName);
                return;
            }
            mGameObject.name = iName;
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return mGameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return mGameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return mGameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return mGameObject.GetComponentsInChildren<T>();
        }

        /// <summary>
        /// Instantiate's hook: after the serialized fields are copied, an engine component copies
        /// the rest of its state from the original here (overridden by the engine's components).
        /// </summary>
        internal virtual void CopyFrom(Component iSource)
        {
        }
    }
}
