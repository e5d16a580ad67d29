// Stand-in for the Unity engine: AnimatorStateInfo, a snapshot of an Animator layer's current state.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int mShortNameHash;
        private readonly int mFullPathHash;
        private readonly float mNormalizedTime;
        private readonly float mLength;

        internal AnimatorStateInfo(int iShortNameHash, int iFullPathHash, float iNormalizedTime, float iLength)
        {
            mShortNameHash = iShortNameHash;
            mFullPathHash = iFullPathHash;
            mNormalizedTime = iNormalizedTime;
            mLength = iLength;
        }

        public int shortNameHash
        {
            get { return mShortNameHash; }
        }

        public int fullPathHash
        {
            get { return mFullPathHash; }
        }

        public float normalizedTime
        {
            get { return mNormalizedTime; }
        }

        public float length
        {
            get { return mLength; }
        }

        /// <summary>True for the state's short name or its full path ("Base Layer.Run").</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == mFullPathHash || hash == mShortNameHash;
        }
    }
}
