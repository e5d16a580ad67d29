// Stand-in for the Unity engine: AudioClip, a sound's format and length read from its WAV header (no samples kept).
using System;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        /// <summary>Length in seconds.</summary>
        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        /// <summary>Sample frames (one sample per channel each).</summary>
        internal int samples { get; private set; }

        internal int frequency { get; private set; }

        internal int channels { get; private set; }

        /// <summary>A clip from a .wav file: format from the "fmt " chunk, sample count from the "data" chunk size.</summary>
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            if (bytes == null || bytes.Length < 12 || Tag(bytes, 0) != "RIFF" || Tag(bytes, 8) != "WAVE")
            {
                Debug.LogWarning("AudioClip " + name + ": not a RIFF/WAVE file.");
                return clip;
            }

            int blockAlign = 0;
            long dataSize = -1;
            int offset = 12;
            while (offset + 8 <= bytes.Length)
            {
                string id = Tag(bytes, offset);
                long size = BitConverter.ToUInt32(bytes, offset + 4);
                int body = offset + 8;
                if (id == "fmt " && body + 16 <= bytes.Length)
                {
                    clip.channels = BitConverter.ToUInt16(bytes, body + 2);
                    clip.frequency = (int)BitConverter.ToUInt32(bytes, body + 4);
                    blockAlign = BitConverter.ToUInt16(bytes, body + 12);
                    int bitsPerSample = BitConverter.ToUInt16(bytes, body + 14);
                    if (blockAlign == 0)
                    {
                        blockAlign = clip.channels * ((bitsPerSample + 7) / 8);
                    }
                }
                else if (id == "data")
                {
                    // A streamed file may leave the size unset; then the data runs to the end.
                    dataSize = Math.Min(size, bytes.Length - body);
                }
                offset = (int)Math.Min((long)body + size + (size & 1), int.MaxValue);
            }

            if (blockAlign > 0 && dataSize > 0)
            {
                clip.samples = (int)(dataSize / blockAlign);
            }
            return clip;
        }

        private static string Tag(byte[] iBytes, int iOffset)
        {
            return Encoding.ASCII.GetString(iBytes, iOffset, 4);
        }
    }
}
