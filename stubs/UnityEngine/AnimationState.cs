// Stand-in for the Unity engine: AnimationState, one clip's playback state inside a legacy Animation.
namespace UnityEngine
{
    public sealed class AnimationState
    {
        private readonly Animation mOwner;

        /// <summary>Weight a CrossFade moves toward, and its rate per second; no fade when mFadeRate is 0.</summary>
        internal float mFadeTarget;
        internal float mFadeRate;

        internal AnimationState(Animation iOwner, AnimationClip iClip, string iName)
        {
            mOwner = iOwner;
            clip = iClip;
            name = iName;
        }

        internal AnimationClip clip { get; private set; }

        internal string name { get; private set; }

        /// <summary>An enabled state plays: the frame loop advances its time.</summary>
        public bool enabled { get; set; }

        public float weight { get; set; }

        /// <summary>Seconds since the start; keeps growing past length for Loop, PingPong and ClampForever.</summary>
        public float time { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        /// <summary>The clip's wrap mode, else the Animation's; Default acts as Once.</summary>
        internal WrapMode wrapMode
        {
            get { return clip.wrapMode != WrapMode.Default ? clip.wrapMode : mOwner.wrapMode; }
        }

        /// <summary>Disables the state and rewinds it, as Unity does when a clip is stopped.</summary>
        internal void StopAndRewind()
        {
            enabled = false;
            time = 0f;
            mFadeRate = 0f;
        }

        /// <summary>Advances an enabled state by dt: CrossFade weight, time, and the stop at the end of a Once clip.</summary>
        internal void Step(float dt)
        {
            if (mFadeRate > 0f)
            {
                weight = Mathf.MoveTowards(weight, mFadeTarget, mFadeRate * dt);
                if (weight == mFadeTarget)
                {
                    mFadeRate = 0f;
                    if (mFadeTarget <= 0f)
                    {
                        StopAndRewind();
                        return;
                    }
                }
            }

            time += dt;

            WrapMode mode = wrapMode;
            if ((mode == WrapMode.Default || mode == WrapMode.Once) && time >= length)
            {
                StopAndRewind();
            }
        }
    }
}
