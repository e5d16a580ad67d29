// Stand-in for the Unity engine: Rigidbody (velocity integrated with gravity by Physics.Step), RigidbodyConstraints, ForceMode.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    /// <summary>
    /// A body moved by Physics.Step: gravity and pending forces change its velocity, the velocity
    /// moves its transform and the angular velocity turns it. Kinematic and sleeping bodies are
    /// not moved; changing the velocity or adding a force wakes a body. No contact response.
    /// </summary>
    public sealed class Rigidbody : Component
    {
        /// <summary>PhysX's default cap on angular speed (radians per second).</summary>
        private const float MaxAngularVelocity = 7f;

        [JsonProperty("mass")] private float mMass = 1f;
        [JsonProperty("drag")] private float mDrag;
        [JsonProperty("angularDrag")] private float mAngularDrag = 0.05f;
        [JsonProperty("useGravity")] private bool mUseGravity = true;
        [JsonProperty("isKinematic")] private bool mIsKinematic;
        [JsonProperty("constraints")] private RigidbodyConstraints mConstraints;

        private Vector3 mVelocity;
        private Vector3 mAngularVelocity;
        /// <summary>Forces (Force and Acceleration modes) waiting for the next step, as acceleration.</summary>
        private Vector3 mPendingAcceleration;
        private bool mSleeping;

        public float mass
        {
            get { return mMass; }
            set { mMass = value; }
        }

        public bool useGravity
        {
            get { return mUseGravity; }
            set { mUseGravity = value; }
        }

        public bool isKinematic
        {
            get { return mIsKinematic; }
            set { mIsKinematic = value; }
        }

        /// <summary>Whether this body's colliders raise collision messages.</summary>
        public bool detectCollisions { get; set; } = true;

        public RigidbodyConstraints constraints
        {
            get { return mConstraints; }
            set
            {
                mConstraints = value;
                mVelocity = Constrain(mVelocity, 2);
                mAngularVelocity = Constrain(mAngularVelocity, 16);
            }
        }

        public Vector3 velocity
        {
            get { return mVelocity; }
            set
            {
                mVelocity = value;
                mSleeping = false;
            }
        }

        /// <summary>Radians per second about each world axis.</summary>
        public Vector3 angularVelocity
        {
            get { return mAngularVelocity; }
            set
            {
                mAngularVelocity = value;
                mSleeping = false;
            }
        }

        /// <summary>The body's world position (its transform's).</summary>
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void Sleep()
        {
            mSleeping = true;
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (mIsKinematic)
            {
                return;
            }
            mSleeping = false;
            switch (mode)
            {
                case ForceMode.Force:
                    mPendingAcceleration += force / mMass;
                    break;
                case ForceMode.Acceleration:
                    mPendingAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    mVelocity = Constrain(mVelocity + force / mMass, 2);
                    break;
                case ForceMode.VelocityChange:
                    mVelocity = Constrain(mVelocity + force, 2);
                    break;
            }
        }

        /// <summary>
        /// Unity's explosion: a push along the line from the explosion (moved down by
        /// upwardsModifier) to the body, falling linearly to nothing at explosionRadius (full
        /// strength everywhere when the radius is 0); beyond the radius nothing happens.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 lBody = position;
            float lDistance = Vector3.Distance(lBody, explosionPosition);
            if (explosionRadius > 0f && lDistance > explosionRadius)
            {
                return;
            }
            Vector3 lDirection = (lBody - (explosionPosition - new Vector3(0f, upwardsModifier, 0f))).normalized;
            float lFalloff = explosionRadius > 0f ? 1f - lDistance / explosionRadius : 1f;
            AddForce(lDirection * (explosionForce * lFalloff), mode);
        }

        /// <summary>One step of motion: pending forces and gravity into velocity, velocity into the transform.</summary>
        internal void Integrate(float dt, Vector3 iGravity)
        {
            if (mIsKinematic || mSleeping)
            {
                mPendingAcceleration = Vector3.zero;
                return;
            }
            Vector3 lAcceleration = mPendingAcceleration + (mUseGravity ? iGravity : Vector3.zero);
            mPendingAcceleration = Vector3.zero;
            mVelocity = Constrain((mVelocity + lAcceleration * dt) * (1f / (1f + dt * mDrag)), 2);
            mAngularVelocity = Constrain(mAngularVelocity * (1f / (1f + dt * mAngularDrag)), 16);
            if (mAngularVelocity.magnitude > MaxAngularVelocity)
            {
                mAngularVelocity = mAngularVelocity.normalized * MaxAngularVelocity;
            }

            transform.position = transform.position + mVelocity * dt;
            float lAngle = mAngularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (lAngle > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(lAngle, mAngularVelocity.normalized) * transform.rotation;
            }
        }

        /// <summary>Zeroes the frozen axes: iFirstFlag is FreezePositionX (2) or FreezeRotationX (16).</summary>
        private Vector3 Constrain(Vector3 iVector, int iFirstFlag)
        {
            int lFlags = (int)mConstraints;
            return new Vector3(
                (lFlags & iFirstFlag) != 0 ? 0f : iVector.x,
                (lFlags & (iFirstFlag << 1)) != 0 ? 0f : iVector.y,
                (lFlags & (iFirstFlag << 2)) != 0 ? 0f : iVector.z);
        }

        internal override void CopyFrom(Component iSource)
        {
            base.CopyFrom(iSource);
            Rigidbody lSource = (Rigidbody)iSource;
            mMass = lSource.mMass;
            mDrag = lSource.mDrag;
            mAngularDrag = lSource.mAngularDrag;
            mUseGravity = lSource.mUseGravity;
            mIsKinematic = lSource.mIsKinematic;
            mConstraints = lSource.mConstraints;
            detectCollisions = lSource.detectCollisions;
        }
    }
}
