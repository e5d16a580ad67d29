// Stand-in for the Unity engine: Color32, an RGBA colour with byte components.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps an RGBA colour as four serialized bytes and converts to Color by dividing by 255; from
    /// Color, 0.5 gives 127.5, which rounds to 128.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Color32
    {
        [JsonProperty] public byte r;
        [JsonProperty] public byte g;
        [JsonProperty] public byte b;
        [JsonProperty] public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>Each component clamped to [0, 1], times 255, rounded.</summary>
        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        private static byte ToByte(float f)
        {
            return (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        }

        public override string ToString()
        {
            return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }
}
