// Stand-in for the Unity engine: Random, the engine's random number source (seedable through Host.SeedRandom).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random sGenerator = new System.Random();
        private static readonly object sLock = new object();

        internal static void Seed(int seed)
        {
            lock (sLock)
            {
                sGenerator = new System.Random(seed);
            }
        }

        /// <summary>A number in [0, 1], both ends included.</summary>
        public static float value
        {
            get
            {
                const int lSteps = 1 << 24;
                lock (sLock)
                {
                    return sGenerator.Next(lSteps + 1) / (float)lSteps;
                }
            }
        }

        /// <summary>A number in [min, max], both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>An integer in [min, max), max excluded; min when they are equal; in (max, min] when max &lt; min.</summary>
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            lock (sLock)
            {
                if (min < max)
                {
                    return (int)sGenerator.NextInt64(min, max);
                }
                return (int)(max + 1 + sGenerator.NextInt64((long)min - max));
            }
        }
    }
}
