// Stand-in for the Unity engine: TextAsset, a text or binary resource file.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] mBytes;

        internal TextAsset(string iName, byte[] iBytes)
        {
            name = iName;
            mBytes = iBytes;
        }

        /// <summary>The file as UTF-8 text (without a byte order mark).</summary>
        public string text
        {
            get { return new UTF8Encoding(false).GetString(mBytes).TrimStart('\uFEFF'); }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
