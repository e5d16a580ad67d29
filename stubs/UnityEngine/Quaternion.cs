// Stand-in for the Unity engine: Quaternion, rotations (Euler order Z, then X, then Y; angles in degrees).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Quaternion also has Angle, FromToRotation, RotateTowards, ToAngleAxis, normalized
    /// and the unclamped interpolations. This stub has none of them.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public const float kEpsilon = 1e-6f;

        [JsonProperty] public float x;
        [JsonProperty] public float y;
        [JsonProperty] public float z;
        [JsonProperty] public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>The rotation as Euler angles in degrees, each in [0, 360); setting it rebuilds the rotation.</summary>
        public Vector3 eulerAngles
        {
            get { return ToEulerDegrees(this); }
            set { this = Euler(value); }
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            float lHalf = Mathf.Deg2Rad * 0.5f;
            float sx = (float)Math.Sin(x * lHalf), cx = (float)Math.Cos(x * lHalf);
            float sy = (float)Math.Sin(y * lHalf), cy = (float)Math.Cos(y * lHalf);
            float sz = (float)Math.Sin(z * lHalf), cz = (float)Math.Cos(z * lHalf);
            // qY * qX * qZ
            return new Quaternion(
                cy * sx * cz + sy * cx * sz,
                sy * cx * cz - cy * sx * sz,
                cy * cx * sz - sy * sx * cz,
                cy * cx * cz + sy * sx * sz);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        /// <summary>Rotation of angle degrees around axis.</summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 lAxis = axis.normalized;
            if (lAxis.sqrMagnitude == 0f)
            {
                return identity;
            }
            float lHalf = angle * Mathf.Deg2Rad * 0.5f;
            float s = (float)Math.Sin(lHalf);
            return new Quaternion(lAxis.x * s, lAxis.y * s, lAxis.z * s, (float)Math.Cos(lHalf));
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        /// <summary>Rotation whose +Z looks along forward and whose +Y is as close to upwards as possible.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 lForward = forward.normalized;
            // For a zero forward vector, Unity logs a "Look rotation viewing vector is zero"
            // message and returns identity. This stub returns identity without logging anything.
            if (lForward.sqrMagnitude == 0f)
            {
                return identity;
            }
            Vector3 lRight = Vector3.Cross(upwards, lForward);
            if (lRight.sqrMagnitude < 1e-12f)
            {
                // up is parallel to forward: keep world right (or forward) as the right axis.
                Vector3 lHelper = Math.Abs(lForward.x) < 0.9f ? Vector3.right : Vector3.forward;
                lRight = lHelper - lForward * Vector3.Dot(lForward, lHelper);
            }
            lRight = lRight.normalized;
            Vector3 lUp = Vector3.Cross(lForward, lRight);
            return FromBasis(lRight, lUp, lForward);
        }

        /// <summary>Quaternion of the rotation matrix whose columns are the given orthonormal axes.</summary>
        internal static Quaternion FromBasis(Vector3 right, Vector3 up, Vector3 forward)
        {
            float m00 = right.x, m01 = up.x, m02 = forward.x;
            float m10 = right.y, m11 = up.y, m12 = forward.y;
            float m20 = right.z, m21 = up.z, m22 = forward.z;
            float lTrace = m00 + m11 + m22;
            Quaternion q;
            if (lTrace > 0f)
            {
                float s = (float)Math.Sqrt(lTrace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float lDot = Dot(rotation, rotation);
            if (lDot == 0f)
            {
                return rotation;
            }
            return new Quaternion(-rotation.x / lDot, -rotation.y / lDot, -rotation.z / lDot, rotation.w / lDot);
        }

        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float lMagnitude = (float)Math.Sqrt(Dot(q, q));
            if (lMagnitude < Mathf.Epsilon)
            {
                return identity;
            }
            return new Quaternion(q.x / lMagnitude, q.y / lMagnitude, q.z / lMagnitude, q.w / lMagnitude);
        }

        /// <summary>Normalized linear interpolation along the shorter way, t clamped to [0, 1].</summary>
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float lSign = Dot(a, b) < 0f ? -1f : 1f;
            float s = 1f - t;
            return Normalize(new Quaternion(
                a.x * s + b.x * t * lSign,
                a.y * s + b.y * t * lSign,
                a.z * s + b.z * t * lSign,
                a.w * s + b.w * t * lSign));
        }

        /// <summary>Spherical interpolation along the shorter way, t clamped to [0, 1].</summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float lDot = Dot(a, b);
            if (lDot < 0f)
            {
                lDot = -lDot;
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            if (lDot > 0.9995f)
            {
                return Lerp(a, b, t);
            }
            double lTheta = Math.Acos(Math.Min(lDot, 1f));
            double lSin = Math.Sin(lTheta);
            float wa = (float)(Math.Sin((1 - t) * lTheta) / lSin);
            float wb = (float)(Math.Sin(t * lTheta) / lSin);
            return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        /// <summary>Rotates the point by the rotation.</summary>
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x2 = rotation.x * 2f, y2 = rotation.y * 2f, z2 = rotation.z * 2f;
            float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
            float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
            float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
            return new Vector3(
                (1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
                (xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
                (xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
        }

        /// <summary>Same rotation, as in Unity: |dot| close to 1.</summary>
        public static bool operator ==(Quaternion lhs, Quaternion rhs)
        {
            return Dot(lhs, rhs) > 1f - kEpsilon;
        }

        public static bool operator !=(Quaternion lhs, Quaternion rhs)
        {
            return !(lhs == rhs);
        }

        private static Vector3 ToEulerDegrees(Quaternion q)
        {
            double n = Math.Sqrt(Dot(q, q));
            if (n < Mathf.Epsilon)
            {
                return Vector3.zero;
            }
            double qx = q.x / n, qy = q.y / n, qz = q.z / n, qw = q.w / n;
            // Elements of the rotation matrix R = Ry * Rx * Rz that give the angles.
            double m00 = 1 - 2 * (qy * qy + qz * qz);
            double m01 = 2 * (qx * qy - qw * qz);
            double m02 = 2 * (qx * qz + qw * qy);
            double m10 = 2 * (qx * qy + qw * qz);
            double m11 = 1 - 2 * (qx * qx + qz * qz);
            double m12 = 2 * (qy * qz - qw * qx);
            double m22 = 1 - 2 * (qx * qx + qy * qy);
            double lCosX = Math.Sqrt(m10 * m10 + m11 * m11);
            double x = Math.Atan2(-m12, lCosX);
            double y, z;
            if (lCosX > 1e-6)
            {
                y = Math.Atan2(m02, m22);
                z = Math.Atan2(m10, m11);
            }
            else
            {
                // Gimbal lock: X is +-90 degrees and Y, Z turn about the same axis; put it all in Y.
                y = m12 < 0 ? Math.Atan2(m01, m00) : Math.Atan2(-m01, m00);
                z = 0;
            }
            return new Vector3(MakePositive((float)(x * Mathf.Rad2Deg)), MakePositive((float)(y * Mathf.Rad2Deg)), MakePositive((float)(z * Mathf.Rad2Deg)));
        }

        private static float MakePositive(float degrees)
        {
            const float lNegativeFlip = -0.0001f * Mathf.Rad2Deg;
            const float lPositiveFlip = 360f + lNegativeFlip;
            if (degrees < lNegativeFlip)
            {
                return degrees + 360f;
            }
            if (degrees > lPositiveFlip)
            {
                return degrees - 360f;
            }
            return degrees;
        }

        public bool Equals(Quaternion other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        }

        public override bool Equals(object other)
        {
            return other is Quaternion && Equals((Quaternion)other);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
        }
    }
}
