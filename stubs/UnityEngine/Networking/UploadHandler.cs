// Stand-in for the Unity engine: UploadHandler and UploadHandlerRaw, the body a UnityWebRequest sends.
namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        private readonly byte[] mData;

        internal UploadHandler(byte[] iData)
        {
            mData = iData;
        }

        internal byte[] data
        {
            get { return mData; }
        }

        /// <summary>Content-Type sent with the body unless the request sets that header itself.</summary>
        public string contentType { get; set; }
    }

    /// <summary>Sends a byte array as it is.</summary>
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) : base(data)
        {
        }
    }
}
