// Stand-in for the Unity engine: the legacy Animation component (clips by name, play timing, no skinning).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        /// <summary>The clip list a prefab gives (Unity's m_Animations); states are made from it on first use.</summary>
        [JsonProperty("clips")] private AnimationClip[] mClips;

        private List<AnimationState> mStates;
        /// <summary>
        /// playAutomatically plays the default clip when the Animation is first stepped, unless
        /// the game has already played, cross-faded or stopped it by then.
        /// </summary>
        private bool mAutoPlayDone;

        /// <summary>The default clip, played by Play() and by playAutomatically.</summary>
        [JsonProperty] public AnimationClip clip { get; set; }

        [JsonProperty] public bool playAutomatically { get; set; } = true;

        /// <summary>The wrap mode of clips that leave theirs at Default (Unity's m_WrapMode).</summary>
        [JsonProperty] internal WrapMode wrapMode { get; set; }

        /// <summary>The state of the clip added under this name, or null.</summary>
        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState state in states)
                {
                    if (state.name == name)
                    {
                        return state;
                    }
                }
                return null;
            }
        }

        /// <summary>True while any state is enabled.</summary>
        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in states)
                {
                    if (state.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>Plays the default clip; see Play(string).</summary>
        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            return Play(clip.name);
        }

        /// <summary>Stops every other state and plays this one at full weight, from where it is (no rewind).</summary>
        public bool Play(string animation)
        {
            mAutoPlayDone = true;
            AnimationState target = FindPlayable(animation);
            if (target == null)
            {
                return false;
            }
            foreach (AnimationState state in states)
            {
                if (state != target)
                {
                    state.StopAndRewind();
                }
            }
            target.enabled = true;
            target.weight = 1f;
            target.mFadeRate = 0f;
            return true;
        }

        /// <summary>Fades this state in to weight 1 and the others out (then stops them) over fadeLength seconds.</summary>
        public void CrossFade(string animation, float fadeLength = 0.3f)
        {
            mAutoPlayDone = true;
            if (fadeLength <= 0f)
            {
                Play(animation);
                return;
            }
            AnimationState target = FindPlayable(animation);
            if (target == null)
            {
                return;
            }
            foreach (AnimationState state in states)
            {
                if (state == target)
                {
                    state.enabled = true;
                    state.mFadeTarget = 1f;
                    state.mFadeRate = 1f / fadeLength;
                }
                else if (state.enabled)
                {
                    state.mFadeTarget = 0f;
                    state.mFadeRate = 1f / fadeLength;
                }
            }
        }

        /// <summary>Stops and rewinds every state.</summary>
        public void Stop()
        {
            mAutoPlayDone = true;
            foreach (AnimationState state in states)
            {
                state.StopAndRewind();
            }
        }

        /// <summary>Sets every state's time back to 0, playing or not.</summary>
        public void Rewind()
        {
            foreach (AnimationState state in states)
            {
                state.time = 0f;
            }
        }

        /// <summary>
        /// Poses the object from the enabled states at their current times. The stand-in has no
        /// curves or skinning, so there is no pose to apply; state times are left as they are.
        /// </summary>
        public void Sample()
        {
        }

        /// <summary>Advances every live, active, enabled Animation of the scene by dt (after Update).</summary>
        internal static void StepAll(float dt)
        {
            List<Animation> animations = new List<Animation>();
            foreach (GameObject gameObject in GameObject.sceneObjects)
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                Animation animation = gameObject.GetComponent<Animation>();
                if (animation != null && animation.enabled)
                {
                    animations.Add(animation);
                }
            }
            foreach (Animation animation in animations)
            {
                animation.Step(dt);
            }
        }

        private void Step(float dt)
        {
            if (!mAutoPlayDone)
            {
                mAutoPlayDone = true;
                if (playAutomatically && clip != null)
                {
                    Play();
                }
            }
            foreach (AnimationState state in states)
            {
                if (state.enabled)
                {
                    state.Step(dt);
                }
            }
        }

        private AnimationState FindPlayable(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\n"
                    + "Please attach an animation clip with the name '" + animation + "' to this animation.");
            }
            return state;
        }

        /// <summary>One state per listed clip, named after it, plus the default clip if the list lacks it.</summary>
        private List<AnimationState> states
        {
            get
            {
                if (mStates == null)
                {
                    mStates = new List<AnimationState>();
                    if (mClips != null)
                    {
                        foreach (AnimationClip listed in mClips)
                        {
                            AddState(listed);
                        }
                    }
                    AddState(clip);
                }
                return mStates;
            }
        }

        private void AddState(AnimationClip iClip)
        {
            if (iClip == null || this[iClip.name] != null)
            {
                return;
            }
            mStates.Add(new AnimationState(this, iClip, iClip.name));
        }
    }
}
