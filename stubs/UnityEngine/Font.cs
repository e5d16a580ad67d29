// Stand-in for the Unity engine: Font, a font resource with the material its text is drawn with.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        private Material mMaterial;

        internal Font(string iName)
        {
            name = iName;
            mMaterial = new Material("Font Material");
        }

        public Material material
        {
            get { return mMaterial; }
            set { mMaterial = value; }
        }
    }
}
