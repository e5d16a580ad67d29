// Stand-in for the Unity engine: Animator, playing a controller's base-layer states (timing only, no skinning).
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        private RuntimeAnimatorController mController;
        private RuntimeAnimatorController.State mState;
        private float mStateTime;
        private RuntimeAnimatorController.State mPendingState;
        private float mPendingNormalizedTime;

        /// <summary>Assigning a controller enters its default (first) state at time 0.</summary>
        [JsonProperty]
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return mController; }
            set
            {
                mController = value;
                List<RuntimeAnimatorController.State> states = value != null ? value.playedStates : null;
                mState = states != null && states.Count > 0 ? states[0] : null;
                mStateTime = 0f;
                mPendingState = null;
            }
        }

        public float speed { get; set; } = 1f;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        /// <summary>
        /// Goes to the state (short name or full path hash) at the next update. With the default
        /// normalizedTime a state already playing goes on; any other starts from 0.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (layer > 0)
            {
                Debug.LogWarning("Animator.GotoState: Invalid Layer Index '" + layer + "'");
                return;
            }
            RuntimeAnimatorController.State target = null;
            if (mController != null)
            {
                foreach (RuntimeAnimatorController.State state in mController.playedStates)
                {
                    if (state.fullPathHash == stateNameHash || state.shortNameHash == stateNameHash)
                    {
                        target = state;
                        break;
                    }
                }
            }
            if (target == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            mPendingState = target;
            mPendingNormalizedTime = normalizedTime;
        }

        /// <summary>Applies a pending Play, then advances the current state by deltaTime times speed.</summary>
        public void Update(float deltaTime)
        {
            if (mPendingState != null)
            {
                if (!float.IsNegativeInfinity(mPendingNormalizedTime))
                {
                    mState = mPendingState;
                    mStateTime = mPendingNormalizedTime * StateLength(mState);
                }
                else if (mPendingState != mState)
                {
                    mState = mPendingState;
                    mStateTime = 0f;
                }
                mPendingState = null;
            }
            if (mState != null)
            {
                mStateTime += deltaTime * speed;
            }
        }

        /// <summary>The current state of the base layer; normalizedTime keeps growing past 1 (its whole part counts loops).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex != 0)
            {
                Debug.LogError("Invalid Layer Index '" + layerIndex + "'");
                return new AnimatorStateInfo();
            }
            if (mState == null)
            {
                return new AnimatorStateInfo();
            }
            float length = StateLength(mState);
            return new AnimatorStateInfo(mState.shortNameHash, mState.fullPathHash,
                length > 0f ? mStateTime / length : 0f, length);
        }

        /// <summary>Unity's name hash: the CRC-32 of the UTF-8 string.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }

        /// <summary>Advances every live, active, enabled Animator of the scene by dt (after Update).</summary>
        internal static void StepAll(float dt)
        {
            List<Animator> animators = new List<Animator>();
            foreach (GameObject gameObject in GameObject.sceneObjects)
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                Animator animator = gameObject.GetComponent<Animator>();
                if (animator != null && animator.enabled)
                {
                    animators.Add(animator);
                }
            }
            foreach (Animator animator in animators)
            {
                animator.Update(dt);
            }
        }

        private float StateLength(RuntimeAnimatorController.State iState)
        {
            AnimationClip clip = mController.ClipOf(iState);
            return clip != null ? clip.length : 0f;
        }
    }
}
