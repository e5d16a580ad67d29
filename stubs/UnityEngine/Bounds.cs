// Stand-in for the Unity engine: Bounds, an axis-aligned box by center and extents (half size).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 mCenter;
        private Vector3 mExtents;

        public Bounds(Vector3 center, Vector3 size)
        {
            mCenter = center;
            mExtents = size * 0.5f;
        }

        [JsonProperty]
        public Vector3 center
        {
            get { return mCenter; }
            set { mCenter = value; }
        }

        /// <summary>Half the size.</summary>
        [JsonProperty]
        public Vector3 extents
        {
            get { return mExtents; }
            set { mExtents = value; }
        }

        [JsonProperty]
        public Vector3 size
        {
            get { return mExtents * 2f; }
            set { mExtents = value * 0.5f; }
        }

        /// <summary>
        /// Read-only here, unlike Unity, where min and max also have setters that move one corner
        /// and keep the other through SetMinMax.
        /// </summary>
        public Vector3 min { get { return mCenter - mExtents; } }

        public Vector3 max { get { return mCenter + mExtents; } }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            mExtents = (max - min) * 0.5f;
            mCenter = min + mExtents;
        }

        /// <summary>Grows the box to include the point.</summary>
        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        /// <summary>Grows the box to include the other box.</summary>
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        /// <summary>Whether the point is inside the box (faces included).</summary>
        public bool Contains(Vector3 point)
        {
            Vector3 lMin = min;
            Vector3 lMax = max;
            return point.x >= lMin.x && point.x <= lMax.x
                && point.y >= lMin.y && point.y <= lMax.y
                && point.z >= lMin.z && point.z <= lMax.z;
        }

        /// <summary>Whether the two boxes overlap (touching counts).</summary>
        public bool Intersects(Bounds bounds)
        {
            Vector3 lMin = min;
            Vector3 lMax = max;
            Vector3 lOtherMin = bounds.min;
            Vector3 lOtherMax = bounds.max;
            return lMin.x <= lOtherMax.x && lMax.x >= lOtherMin.x
                && lMin.y <= lOtherMax.y && lMax.y >= lOtherMin.y
                && lMin.z <= lOtherMax.z && lMax.z >= lOtherMin.z;
        }

        public bool IntersectRay(Ray ray)
        {
            float lDistance;
            return IntersectRay(ray, out lDistance);
        }

        /// <summary>Slab test. distance is where the ray enters the box (negative when it starts inside).</summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 lMin = min;
            Vector3 lMax = max;
            Vector3 lOrigin = ray.origin;
            Vector3 lDirection = ray.direction;
            double lNear = double.NegativeInfinity;
            double lFar = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (lDirection[i] == 0f)
                {
                    if (lOrigin[i] < lMin[i] || lOrigin[i] > lMax[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                double t1 = (lMin[i] - lOrigin[i]) / (double)lDirection[i];
                double t2 = (lMax[i] - lOrigin[i]) / (double)lDirection[i];
                lNear = Math.Max(lNear, Math.Min(t1, t2));
                lFar = Math.Min(lFar, Math.Max(t1, t2));
            }
            if (lNear > lFar || lFar < 0.0)
            {
                distance = 0f;
                return false;
            }
            distance = (float)lNear;
            return true;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs)
        {
            return lhs.center == rhs.center && lhs.extents == rhs.extents;
        }

        public static bool operator !=(Bounds lhs, Bounds rhs)
        {
            return !(lhs == rhs);
        }

        public bool Equals(Bounds other)
        {
            return mCenter.Equals(other.mCenter) && mExtents.Equals(other.mExtents);
        }

        public override bool Equals(object other)
        {
            return other is Bounds && Equals((Bounds)other);
        }

        public override int GetHashCode()
        {
            return mCenter.GetHashCode() ^ (mExtents.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return string.Format("Center: {0}, Extents: {1}", mCenter, mExtents);
        }
    }
}
