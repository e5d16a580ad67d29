// Stand-in for the Unity engine: Collider, BoxCollider (an oriented box for ray tests and overlaps) and RaycastHit.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        [JsonProperty("enabled")] private bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        /// <summary>True when the collider takes part in physics: enabled, on an active object, not destroyed.</summary>
        internal bool isLive
        {
            get { return !mDestroyed && mEnabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        /// <summary>The world axis-aligned box around the collider; empty (zero at the origin) when it is not live.</summary>
        public Bounds bounds
        {
            get { return isLive ? WorldBounds() : new Bounds(Vector3.zero, Vector3.zero); }
        }

        /// <summary>The point of the world bounds nearest to iPosition (iPosition itself when inside).</summary>
        public Vector3 ClosestPointOnBounds(Vector3 iPosition)
        {
            Bounds lBounds = bounds;
            Vector3 lMin = lBounds.min;
            Vector3 lMax = lBounds.max;
            return new Vector3(
                Mathf.Clamp(iPosition.x, lMin.x, lMax.x),
                Mathf.Clamp(iPosition.y, lMin.y, lMax.y),
                Mathf.Clamp(iPosition.z, lMin.z, lMax.z));
        }

        /// <summary>
        /// Casts the ray against this collider alone. Misses when the collider is not live, the hit
        /// is further than maxDistance, or the ray starts inside the collider (as Unity's raycasts).
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float lDistance;
            Vector3 lNormal;
            if (!isLive || !RaycastShape(ray, out lDistance, out lNormal) || lDistance > maxDistance)
            {
                return false;
            }
            hitInfo = new RaycastHit { point = ray.GetPoint(lDistance), normal = lNormal, distance = lDistance, collider = this };
            return true;
        }

        /// <summary>The world box of the shape, whether live or not.</summary>
        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>Where the ray enters the shape from outside (distance along the ray, world normal).</summary>
        internal virtual bool RaycastShape(Ray iRay, out float oDistance, out Vector3 oNormal)
        {
            oDistance = 0f;
            oNormal = Vector3.zero;
            return false;
        }

        /// <summary>The nearest Rigidbody on this object or up its parents (Unity's attachedRigidbody).</summary>
        internal Rigidbody AttachedRigidbody()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Rigidbody lBody = t.GetComponent<Rigidbody>();
                if (lBody != null)
                {
                    return lBody;
                }
            }
            return null;
        }

        internal override void CopyFrom(Component iSource)
        {
            base.CopyFrom(iSource);
            mEnabled = ((Collider)iSource).mEnabled;
        }
    }

    /// <summary>
    /// A box of size around center in the object's own space, so it turns and scales with the
    /// transform. As in Unity, a box added to an object with a mesh takes the mesh's bounds (here
    /// on its first use, unless given a center or size first); one from a prefab or a copy keeps
    /// its values.
    /// </summary>
    public sealed class BoxCollider : Collider
    {
        private Vector3 mCenter = Vector3.zero;
        private Vector3 mSize = Vector3.one;
        private bool mSized = GameObject.sAssetDepth > 0;

        [JsonProperty]
        public Vector3 center
        {
            get
            {
                FitToMesh();
                return mCenter;
            }
            set
            {
                mSized = true;
                mCenter = value;
            }
        }

        [JsonProperty]
        public Vector3 size
        {
            get
            {
                FitToMesh();
                return mSize;
            }
            set
            {
                mSized = true;
                mSize = value;
            }
        }

        /// <summary>Takes the bounds of the object's mesh, once, if not sized yet.</summary>
        private void FitToMesh()
        {
            if (mSized)
            {
                return;
            }
            mSized = true;
            MeshFilter lFilter = GetComponent<MeshFilter>();
            if (lFilter != null && lFilter.sharedMesh != null)
            {
                Bounds lBounds = lFilter.sharedMesh.bounds;
                mCenter = lBounds.center;
                mSize = lBounds.size;
            }
        }

        internal override Bounds WorldBounds()
        {
            return Renderer.TransformBounds(transform.localToWorldMatrix, LocalBox());
        }

        /// <summary>Slab test in the box's own space; the ray parameter is the same there as in the world.</summary>
        internal override bool RaycastShape(Ray iRay, out float oDistance, out Vector3 oNormal)
        {
            oDistance = 0f;
            oNormal = Vector3.zero;
            Matrix4x4 lWorldToLocal = transform.worldToLocalMatrix;
            Vector3 lOrigin = lWorldToLocal.MultiplyPoint3x4(iRay.origin);
            Vector3 lDirection = lWorldToLocal.MultiplyVector(iRay.direction);
            Bounds lBox = LocalBox();
            Vector3 lMin = lBox.min;
            Vector3 lMax = lBox.max;

            double lNear = double.NegativeInfinity;
            double lFar = double.PositiveInfinity;
            int lAxis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(lDirection[i]) < 1e-12f)
                {
                    if (lOrigin[i] < lMin[i] || lOrigin[i] > lMax[i])
                    {
                        return false;
                    }
                    continue;
                }
                double t1 = (lMin[i] - lOrigin[i]) / (double)lDirection[i];
                double t2 = (lMax[i] - lOrigin[i]) / (double)lDirection[i];
                double lEnter = Math.Min(t1, t2);
                if (lEnter > lNear)
                {
                    lNear = lEnter;
                    lAxis = i;
                }
                lFar = Math.Min(lFar, Math.Max(t1, t2));
            }
            if (lAxis < 0 || lNear > lFar || lNear < 0.0)
            {
                return false;
            }

            // The entered face's normal is -sign(direction) on that axis; normals go to the world
            // through the inverse transpose, i.e. the matching row of worldToLocal.
            float lSign = lDirection[lAxis] > 0f ? -1f : 1f;
            Vector4 lRow = lWorldToLocal.GetRow(lAxis);
            oNormal = (new Vector3(lRow.x, lRow.y, lRow.z) * lSign).normalized;
            oDistance = (float)lNear;
            return true;
        }

        private Bounds LocalBox()
        {
            Vector3 lSize = size;
            return new Bounds(center, new Vector3(Math.Abs(lSize.x), Math.Abs(lSize.y), Math.Abs(lSize.z)));
        }

        internal override void CopyFrom(Component iSource)
        {
            base.CopyFrom(iSource);
            BoxCollider lSource = (BoxCollider)iSource;
            center = lSource.center;
            size = lSource.size;
        }
    }
}
