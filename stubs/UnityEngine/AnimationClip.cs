// Stand-in for the Unity engine: AnimationClip, a clip's name, length and wrap mode (no curves).
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        /// <summary>Length in seconds; read-only in Unity, filled from .anim/.prefab JSON.</summary>
        [JsonProperty] public float length { get; internal set; }

        [JsonProperty] public WrapMode wrapMode { get; set; }

        public AnimationClip()
        {
        }

        /// <summary>A clip from a .anim file: JSON like {"length": 1.0, "wrapMode": "Loop"}.</summary>
        internal static AnimationClip FromJson(string name, string json)
        {
            JObject data = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
            AnimationClip clip = new AnimationClip();
            clip.name = name;
            clip.length = data.Value<float?>("length") ?? 0f;
            JToken wrap = data["wrapMode"];
            if (wrap != null && wrap.Type != JTokenType.Null)
            {
                clip.wrapMode = wrap.Type == JTokenType.Integer
                    ? (WrapMode)wrap.Value<int>()
                    : (WrapMode)Enum.Parse(typeof(WrapMode), wrap.Value<string>(), true);
            }
            return clip;
        }
    }
}
