// Stand-in for the Unity engine: AnimationCurve, keys evaluated with Unity's cubic Hermite, clamped outside.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationCurve
    {
        private readonly List<Keyframe> mKeys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>A copy of the keys, sorted by time; setting replaces them all.</summary>
        [JsonProperty]
        public Keyframe[] keys
        {
            get { return mKeys.ToArray(); }
            set
            {
                mKeys.Clear();
                if (value != null)
                {
                    mKeys.AddRange(value.OrderBy(_key => _key.time));
                }
            }
        }

        public int length { get { return mKeys.Count; } }

        public Keyframe this[int index] { get { return mKeys[index]; } }

        /// <summary>The curve's value at time: Hermite between the neighbouring keys, the end values outside.</summary>
        public float Evaluate(float time)
        {
            int lCount = mKeys.Count;
            if (lCount == 0)
            {
                return 0f;
            }
            if (time <= mKeys[0].time || lCount == 1)
            {
                return mKeys[0].value;
            }
            if (time >= mKeys[lCount - 1].time)
            {
                return mKeys[lCount - 1].value;
            }
            int lRight = 1;
            while (mKeys[lRight].time <= time)
            {
                lRight++;
            }
            Keyframe k0 = mKeys[lRight - 1];
            Keyframe k1 = mKeys[lRight];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                // Stepped (constant) tangent: hold the left key's value.
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
