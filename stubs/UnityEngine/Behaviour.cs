// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        [JsonProperty("enabled")] internal bool mEnabled = true;

        /// <summary>For a script on an active object, switching runs OnEnable / OnDisable.</summary>
        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value)
                {
                    return;
                }
                mEnabled = value;
                MonoBehaviour lBehaviour = this as MonoBehaviour;
                if (lBehaviour != null)
                {
                    lBehaviour.RefreshState();
                }
            }
        }
    }
}
