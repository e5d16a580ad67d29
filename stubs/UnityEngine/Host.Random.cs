// Stand-in for the Unity engine: the host's control of UnityEngine.Random (repeatable runs and tests).
namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Restarts UnityEngine.Random from the seed, so what follows repeats exactly.</summary>
        public static void SeedRandom(int seed)
        {
            Random.Seed(seed);
        }
    }
}
