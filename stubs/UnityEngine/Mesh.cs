// Stand-in for the Unity engine: Mesh, vertex data (positions, triangles, uvs, colours) and its bounds.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Array members hand out copies and take copies, as Unity's do. Assigning triangles
    /// recalculates the bounds (Unity's rule; done on the next read, so JSON may give the keys in
    /// any order); a mesh whose bounds were never computed or given computes them then too.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] mVertices = new Vector3[0];
        private int[] mTriangles = new int[0];
        private Vector2[] mUv = new Vector2[0];
        private Vector2[] mUv2 = new Vector2[0];
        private Vector2[] mUv3 = new Vector2[0];
        private Color[] mColors = new Color[0];
        private Bounds mBounds;
        private bool mBoundsValid;

        [JsonProperty]
        public Vector3[] vertices
        {
            get { return Copy(mVertices); }
            set { mVertices = Copy(value); }
        }

        /// <summary>Vertex indices, three per triangle. Assigning recalculates the bounds.</summary>
        [JsonProperty]
        public int[] triangles
        {
            get { return Copy(mTriangles); }
            set
            {
                mTriangles = Copy(value);
                mBoundsValid = false;
            }
        }

        [JsonProperty]
        public Vector2[] uv
        {
            get { return Copy(mUv); }
            set { mUv = Copy(value); }
        }

        [JsonProperty]
        public Vector2[] uv2
        {
            get { return Copy(mUv2); }
            set { mUv2 = Copy(value); }
        }

        [JsonProperty]
        public Vector2[] uv3
        {
            get { return Copy(mUv3); }
            set { mUv3 = Copy(value); }
        }

        [JsonProperty]
        public Color[] colors
        {
            get { return Copy(mColors); }
            set { mColors = Copy(value); }
        }

        public int vertexCount
        {
            get { return mVertices.Length; }
        }

        /// <summary>The box around the vertices, in the mesh's own space.</summary>
        [JsonProperty]
        public Bounds bounds
        {
            get
            {
                if (!mBoundsValid)
                {
                    RecalculateBounds();
                }
                return mBounds;
            }
            set
            {
                mBounds = value;
                mBoundsValid = true;
            }
        }

        private void RecalculateBounds()
        {
            Bounds lBounds = new Bounds(Vector3.zero, Vector3.zero);
            if (mVertices.Length > 0)
            {
                lBounds = new Bounds(mVertices[0], Vector3.zero);
                for (int i = 1; i < mVertices.Length; i++)
                {
                    lBounds.Encapsulate(mVertices[i]);
                }
            }
            mBounds = lBounds;
            mBoundsValid = true;
        }

        /// <summary>A separate copy of all the data, named like Unity's instance copies.</summary>
        internal Mesh CreateInstance()
        {
            Mesh lCopy = (Mesh)CloneAsset();
            lCopy.name = name + " Instance";
            return lCopy;
        }

        /// <summary>Instantiate's copy: the data arrays are copied, not shared.</summary>
        internal override Object CloneAsset()
        {
            Mesh lCopy = new Mesh();
            lCopy.name = name;
            lCopy.mVertices = Copy(mVertices);
            lCopy.mTriangles = Copy(mTriangles);
            lCopy.mUv = Copy(mUv);
            lCopy.mUv2 = Copy(mUv2);
            lCopy.mUv3 = Copy(mUv3);
            lCopy.mColors = Copy(mColors);
            lCopy.mBounds = mBounds;
            lCopy.mBoundsValid = mBoundsValid;
            return lCopy;
        }

        private static T[] Copy<T>(T[] iArray)
        {
            return iArray == null ? new T[0] : (T[])iArray.Clone();
        }
    }
}
