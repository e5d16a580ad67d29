// Stand-in for the Unity engine: AudioSource, what a source plays and for how long (no audio device).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Playback runs on the audio clock, Time.unscaledTime (audio ignores timeScale), at pitch
    /// times real speed; positions are brought up to date whenever the source is asked or changed.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private AudioClip mClip;
        private bool mLoop;
        private float mVolume = 1f;
        private float mPitch = 1f;
        private bool mPlaying;
        private float mPosition;
        private float mClock;
        /// <summary>Clip seconds left for each PlayOneShot still sounding.</summary>
        private readonly List<float> mOneShots = new List<float>();

        [JsonProperty]
        public AudioClip clip
        {
            get { return mClip; }
            set
            {
                Advance();
                mClip = value;
            }
        }

        [JsonProperty]
        public bool loop
        {
            get { return mLoop; }
            set
            {
                Advance();
                mLoop = value;
            }
        }

        [JsonProperty]
        public float volume
        {
            get { return mVolume; }
            set { mVolume = Mathf.Clamp01(value); }
        }

        /// <summary>Playback rate; Unity keeps it within -3..3.</summary>
        [JsonProperty]
        public float pitch
        {
            get { return mPitch; }
            set
            {
                Advance();
                mPitch = Mathf.Clamp(value, -3f, 3f);
            }
        }

        /// <summary>True while the clip or a one-shot is still sounding.</summary>
        public bool isPlaying
        {
            get
            {
                Advance();
                return mPlaying || mOneShots.Count > 0;
            }
        }

        /// <summary>Plays clip from its start (restarting it if it was playing).</summary>
        public void Play()
        {
            Advance();
            mPlaying = clip != null && clip.length > 0f;
            mPosition = mPitch < 0f && mPlaying ? clip.length : 0f;
        }

        /// <summary>Plays the clip once over whatever the source plays; volumeScale scales volume.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            Advance();
            if (clip.length > 0f)
            {
                mOneShots.Add(clip.length);
            }
        }

        /// <summary>Stops the clip (back to its start) and every one-shot.</summary>
        public void Stop()
        {
            Advance();
            mPlaying = false;
            mPosition = 0f;
            mOneShots.Clear();
        }

        private void Advance()
        {
            float now = Time.unscaledTime;
            float played = (now - mClock) * mPitch;
            mClock = now;
            if (played == 0f)
            {
                return;
            }

            for (int i = mOneShots.Count - 1; i >= 0; i--)
            {
                mOneShots[i] -= Mathf.Abs(played);
                if (mOneShots[i] <= 0f)
                {
                    mOneShots.RemoveAt(i);
                }
            }

            if (!mPlaying)
            {
                return;
            }
            if (mClip == null)
            {
                mPlaying = false;
                return;
            }
            float length = mClip.length;
            mPosition += played;
            if (mLoop)
            {
                mPosition = Mathf.Repeat(mPosition, length);
            }
            else if (mPosition >= length || mPosition < 0f)
            {
                mPlaying = false;
                mPosition = 0f;
            }
        }
    }
}
