// Stand-in for the Unity engine: RuntimeAnimatorController, an animator controller's states and their clips.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        /// <summary>One state of the base layer: its names' hashes and the clip it plays.</summary>
        internal sealed class State
        {
            public string name;
            public int shortNameHash;
            public int fullPathHash;
            public AnimationClip clip;
        }

        internal const string BaseLayerName = "Base Layer";

        /// <summary>The states in file order; the first is the default state.</summary>
        internal readonly List<State> mStates = new List<State>();

        protected RuntimeAnimatorController()
        {
        }

        /// <summary>The states an Animator plays: the controller's own, or those of the one an override wraps.</summary>
        internal virtual List<State> playedStates
        {
            get { return mStates; }
        }

        /// <summary>The clip a state plays through this controller (an override's clip if it sets one).</summary>
        internal virtual AnimationClip ClipOf(State iState)
        {
            return iState.clip;
        }

        /// <summary>
        /// A controller from a .controller file: {"states":[{"name":"Run","length":0.8,"loop":true}]}.
        /// Each state plays a clip of its own name; a name "A.B" is state B in sub-state machine A.
        /// </summary>
        internal static RuntimeAnimatorController FromJson(string name, string json)
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.name = name;
            JObject data = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
            JArray states = data["states"] as JArray;
            if (states == null)
            {
                return controller;
            }
            foreach (JToken entry in states)
            {
                string path = entry.Value<string>("name") ?? string.Empty;
                int dot = path.LastIndexOf('.');
                string shortName = dot >= 0 ? path.Substring(dot + 1) : path;

                AnimationClip clip = new AnimationClip();
                clip.name = shortName;
                clip.length = entry.Value<float?>("length") ?? 1f;
                clip.wrapMode = (entry.Value<bool?>("loop") ?? false) ? WrapMode.Loop : WrapMode.Default;

                State state = new State();
                state.name = shortName;
                state.shortNameHash = Animator.StringToHash(shortName);
                state.fullPathHash = Animator.StringToHash(BaseLayerName + "." + path);
                state.clip = clip;
                controller.mStates.Add(state);
            }
            return controller;
        }
    }
}
