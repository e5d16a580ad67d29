// Stand-in for the Unity engine: AnimatorOverrideController, a controller whose clips are replaced by name.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Maps clips of the wrapped controller, found by name among its played states, to replacement
    /// clips, so ClipOf and the name indexer give the replacement when one is set and otherwise the
    /// original; with no wrapped controller, lookups give null and setting does nothing.
    /// </summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        /// <summary>Original clip (of the wrapped controller) to the clip that replaces it.</summary>
        private readonly Dictionary<AnimationClip, AnimationClip> mOverrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        /// <summary>The controller whose states play with this one's clips.</summary>
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>The clip replacing the original clip of this name, else the original; null if no such clip.</summary>
        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip original = FindOriginal(name);
                if (original == null)
                {
                    return null;
                }
                AnimationClip replacement;
                return mOverrides.TryGetValue(original, out replacement) ? replacement : original;
            }
            set
            {
                AnimationClip original = FindOriginal(name);
                if (original == null)
                {
                    return;
                }
                if (value == null)
                {
                    mOverrides.Remove(original);
                }
                else
                {
                    mOverrides[original] = value;
                }
            }
        }

        internal override List<State> playedStates
        {
            get { return runtimeAnimatorController != null ? runtimeAnimatorController.playedStates : mStates; }
        }

        internal override AnimationClip ClipOf(State iState)
        {
            if (runtimeAnimatorController == null)
            {
                return null;
            }
            AnimationClip original = runtimeAnimatorController.ClipOf(iState);
            AnimationClip replacement;
            if (original != null && mOverrides.TryGetValue(original, out replacement) && replacement != null)
            {
                return replacement;
            }
            return original;
        }

        private AnimationClip FindOriginal(string iName)
        {
            if (runtimeAnimatorController == null)
            {
                return null;
            }
            foreach (State state in runtimeAnimatorController.playedStates)
            {
                AnimationClip original = runtimeAnimatorController.ClipOf(state);
                if (original != null && original.name == iName)
                {
                    return original;
                }
            }
            return null;
        }
    }
}
