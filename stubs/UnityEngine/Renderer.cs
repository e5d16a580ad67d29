// Stand-in for the Unity engine: Renderer, MeshRenderer and SkinnedMeshRenderer (materials and world bounds).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [JsonProperty("enabled")] private bool mEnabled = true;
        [JsonProperty("sharedMaterials")] private Material[] mMaterials = new Material[0];
        [JsonProperty("lightmapScaleOffset")] private Vector4 mLightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);

        /// <summary>The material this renderer copied for itself (see material).</summary>
        private Material mInstance;

        public bool enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        /// <summary>The first material, shared with whoever else uses it.</summary>
        [JsonProperty]
        public Material sharedMaterial
        {
            get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
            set
            {
                if (mMaterials.Length == 0)
                {
                    mMaterials = new Material[1];
                }
                mMaterials[0] = value;
            }
        }

        /// <summary>
        /// This renderer's own first material: the first read copies the shared one (named
        /// "... (Instance)"); later reads give that copy until another material is assigned.
        /// </summary>
        public Material material
        {
            get
            {
                Material lShared = sharedMaterial;
                if (lShared == null)
                {
                    return null;
                }
                if (!ReferenceEquals(lShared, mInstance))
                {
                    mInstance = new Material(lShared);
                    mInstance.name = lShared.name + " (Instance)";
                    mMaterials[0] = mInstance;
                }
                return mInstance;
            }
            set { sharedMaterial = value; }
        }

        public Vector4 lightmapScaleOffset
        {
            get { return mLightmapScaleOffset; }
            set { mLightmapScaleOffset = value; }
        }

        /// <summary>The world-space box around what this renderer draws.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds lLocal;
                if (!TryGetLocalBounds(out lLocal))
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return TransformBounds(transform.localToWorldMatrix, lLocal);
            }
        }

        /// <summary>The box of what is drawn, in the object's own space; false when nothing is.</summary>
        internal virtual bool TryGetLocalBounds(out Bounds oBounds)
        {
            oBounds = new Bounds();
            return false;
        }

        internal override void CopyFrom(Component iSource)
        {
            base.CopyFrom(iSource);
            Renderer lSource = (Renderer)iSource;
            mEnabled = lSource.mEnabled;
            mMaterials = (Material[])lSource.mMaterials.Clone();
            mLightmapScaleOffset = lSource.mLightmapScaleOffset;
        }

        /// <summary>The axis-aligned box around a local box carried through a matrix.</summary>
        internal static Bounds TransformBounds(Matrix4x4 iMatrix, Bounds iLocal)
        {
            Vector3 lCenter = iMatrix.MultiplyPoint3x4(iLocal.center);
            Vector3 e = iLocal.extents;
            Vector3 lExtents = new Vector3(
                Math.Abs(iMatrix.m00) * e.x + Math.Abs(iMatrix.m01) * e.y + Math.Abs(iMatrix.m02) * e.z,
                Math.Abs(iMatrix.m10) * e.x + Math.Abs(iMatrix.m11) * e.y + Math.Abs(iMatrix.m12) * e.z,
                Math.Abs(iMatrix.m20) * e.x + Math.Abs(iMatrix.m21) * e.y + Math.Abs(iMatrix.m22) * e.z);
            return new Bounds(lCenter, lExtents * 2f);
        }
    }

    /// <summary>Draws the MeshFilter's mesh, or the text of a TextMesh on the same object.</summary>
    public sealed class MeshRenderer : Renderer
    {
        internal override bool TryGetLocalBounds(out Bounds oBounds)
        {
            TextMesh lText = GetComponent<TextMesh>();
            if (lText != null)
            {
                oBounds = lText.LocalBounds();
                return true;
            }
            MeshFilter lFilter = GetComponent<MeshFilter>();
            if (lFilter != null && lFilter.sharedMesh != null)
            {
                oBounds = lFilter.sharedMesh.bounds;
                return true;
            }
            oBounds = new Bounds();
            return false;
        }
    }

    /// <summary>Holds its own mesh; no skinning, so its bounds are the mesh's through the transform.</summary>
    public sealed class SkinnedMeshRenderer : Renderer
    {
        [JsonProperty]
        public Mesh sharedMesh { get; set; }

        internal override bool TryGetLocalBounds(out Bounds oBounds)
        {
            if (sharedMesh != null)
            {
                oBounds = sharedMesh.bounds;
                return true;
            }
            oBounds = new Bounds();
            return false;
        }

        internal override void CopyFrom(Component iSource)
        {
            base.CopyFrom(iSource);
            sharedMesh = ((SkinnedMeshRenderer)iSource).sharedMesh;
        }
    }
}
