// Stand-in for the Unity engine: DownloadHandler and DownloadHandlerBuffer, where a UnityWebRequest puts the response body.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        private byte[] mData;
        private Encoding mEncoding = Encoding.UTF8;

        internal DownloadHandler()
        {
        }

        /// <summary>The body decoded with the response's charset (UTF-8 when it names none).</summary>
        public string text
        {
            get { return mData != null ? mEncoding.GetString(mData) : null; }
        }

        /// <summary>Takes the body, on the request's worker task, before the request shows isDone.</summary>
        internal void Receive(byte[] iData, string iCharset)
        {
            mEncoding = Encoding.UTF8;
            if (!string.IsNullOrEmpty(iCharset))
            {
                try
                {
                    mEncoding = Encoding.GetEncoding(iCharset.Trim('"'));
                }
                catch (System.ArgumentException)
                {
                }
            }
            mData = iData;
        }
    }

    /// <summary>Keeps the whole body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer()
        {
        }
    }
}
