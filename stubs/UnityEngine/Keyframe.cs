// Stand-in for the Unity engine: Keyframe, one key of an AnimationCurve (time, value, tangents).
using Newtonsoft.Json;

namespace UnityEngine
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct Keyframe
    {
        /// <summary>
        /// Unity's Keyframe also has inWeight, outWeight and weightedMode; this stub keeps only
        /// time, value and the two tangents.
        /// </summary>
        private float mTime;
        private float mValue;
        private float mInTangent;
        private float mOutTangent;

        public Keyframe(float time, float value)
        {
            mTime = time;
            mValue = value;
            mInTangent = 0f;
            mOutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            mTime = time;
            mValue = value;
            mInTangent = inTangent;
            mOutTangent = outTangent;
        }

        [JsonProperty] public float time { get { return mTime; } set { mTime = value; } }
        [JsonProperty] public float value { get { return mValue; } set { mValue = value; } }
        [JsonProperty] public float inTangent { get { return mInTangent; } set { mInTangent = value; } }
        [JsonProperty] public float outTangent { get { return mOutTangent; } set { mOutTangent = value; } }
    }
}
