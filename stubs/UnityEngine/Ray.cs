// Stand-in for the Unity engine: Ray, an origin and a unit direction.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// A ray whose direction is normalized on construction and on set, so GetPoint's distance is in
    /// world units.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct Ray
    {
        private Vector3 mOrigin;
        private Vector3 mDirection;

        /// <summary>A ray from origin along direction (normalized).</summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            mOrigin = origin;
            mDirection = direction.normalized;
        }

        [JsonProperty]
        public Vector3 origin
        {
            get { return mOrigin; }
            set { mOrigin = value; }
        }

        [JsonProperty]
        public Vector3 direction
        {
            get { return mDirection; }
            set { mDirection = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return mOrigin + mDirection * distance;
        }

        public override string ToString()
        {
            return string.Format("Origin: {0}, Dir: {1}", mOrigin, mDirection);
        }
    }
}
