// Stand-in for the Unity engine: Texture and Texture2D (an image's size, read from the PNG header).
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int mWidth;
        internal int mHeight;

        public virtual int width
        {
            get { return mWidth; }
        }

        public virtual int height
        {
            get { return mHeight; }
        }
    }

    public sealed class Texture2D : Texture
    {
        private Texture2D()
        {
        }

        /// <summary>A texture of the PNG's size (its IHDR chunk); a file that is no PNG gives 0 x 0 and a warning.</summary>
        internal static Texture2D FromPng(string iName, byte[] iBytes)
        {
            Texture2D lTexture = new Texture2D();
            lTexture.name = iName;
            byte[] lSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            bool lIsPng = iBytes.Length >= 24 && iBytes[12] == 'I' && iBytes[13] == 'H' && iBytes[14] == 'D' && iBytes[15] == 'R';
            for (int i = 0; lIsPng && i < lSignature.Length; i++)
            {
                lIsPng = iBytes[i] == lSignature[i];
            }
            if (!lIsPng)
            {
                Debug.LogWarning("Texture " + iName + ": not a PNG file.");
                return lTexture;
            }
            lTexture.mWidth = ReadBigEndian(iBytes, 16);
            lTexture.mHeight = ReadBigEndian(iBytes, 20);
            return lTexture;
        }

        private static int ReadBigEndian(byte[] iBytes, int iOffset)
        {
            return (iBytes[iOffset] << 24) | (iBytes[iOffset + 1] << 16) | (iBytes[iOffset + 2] << 8) | iBytes[iOffset + 3];
        }
    }
}
