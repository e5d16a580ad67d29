// Stand-in for the Unity engine: Rect, a 2D rectangle by position (x, y) and size.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// A rectangle stored as its minimum corner plus width and height; equality compares all four
    /// floats exactly, and Contains counts the min edges but not the max ones, so a negative width
    /// or height contains no point.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Rect : IEquatable<Rect>
    {
        private float mXMin;
        private float mYMin;
        private float mWidth;
        private float mHeight;

        public Rect(float x, float y, float width, float height)
        {
            mXMin = x;
            mYMin = y;
            mWidth = width;
            mHeight = height;
        }

        public Rect(Vector2 position, Vector2 size)
        {
            mXMin = position.x;
            mYMin = position.y;
            mWidth = size.x;
            mHeight = size.y;
        }

        [JsonProperty] public float x { get { return mXMin; } set { mXMin = value; } }
        [JsonProperty] public float y { get { return mYMin; } set { mYMin = value; } }
        [JsonProperty] public float width { get { return mWidth; } set { mWidth = value; } }
        [JsonProperty] public float height { get { return mHeight; } set { mHeight = value; } }

        public Vector2 position
        {
            get { return new Vector2(mXMin, mYMin); }
            set { mXMin = value.x; mYMin = value.y; }
        }

        public Vector2 size
        {
            get { return new Vector2(mWidth, mHeight); }
            set { mWidth = value.x; mHeight = value.y; }
        }

        /// <summary>Whether the point is inside: min edges included, max edges excluded.</summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= mXMin && point.x < mXMin + mWidth && point.y >= mYMin && point.y < mYMin + mHeight;
        }

        public static bool operator ==(Rect lhs, Rect rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Rect lhs, Rect rhs)
        {
            return !lhs.Equals(rhs);
        }

        public bool Equals(Rect other)
        {
            return mXMin.Equals(other.mXMin) && mYMin.Equals(other.mYMin) && mWidth.Equals(other.mWidth) && mHeight.Equals(other.mHeight);
        }

        public override bool Equals(object other)
        {
            return other is Rect && Equals((Rect)other);
        }

        public override int GetHashCode()
        {
            return mXMin.GetHashCode() ^ (mWidth.GetHashCode() << 2) ^ (mYMin.GetHashCode() >> 2) ^ (mHeight.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", mXMin, mYMin, mWidth, mHeight);
        }
    }
}
