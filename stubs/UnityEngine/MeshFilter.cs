// Stand-in for the Unity engine: MeshFilter, the component holding an object's mesh.
using Newtonsoft.Json;

namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh mSharedMesh;

        /// <summary>The copy this filter made of a shared mesh; reading mesh returns it while assigned.</summary>
        private Mesh mInstance;

        [JsonProperty]
        public Mesh sharedMesh
        {
            get { return mSharedMesh; }
            set { mSharedMesh = value; }
        }

        /// <summary>
        /// This filter's own mesh: the first read copies the shared mesh (Unity's instancing), later
        /// reads give that copy. Assigning sets the mesh used from then on.
        /// </summary>
        [JsonProperty]
        public Mesh mesh
        {
            get
            {
                if (mSharedMesh == null)
                {
                    return null;
                }
                if (!ReferenceEquals(mSharedMesh, mInstance))
                {
                    mInstance = mSharedMesh.CreateInstance();
                    mSharedMesh = mInstance;
                }
                return mSharedMesh;
            }
            set { mSharedMesh = value; }
        }

        internal override void CopyFrom(Component iSource)
        {
            base.CopyFrom(iSource);
            mSharedMesh = ((MeshFilter)iSource).mSharedMesh;
        }
    }
}
