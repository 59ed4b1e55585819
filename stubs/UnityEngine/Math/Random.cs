// Stand-in of the Unity engine's Random: real math, written from the game's calls.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        // Uniform in [0, 1], both ends included.
        public static float value => (float)(rng.NextInt64(0, (1L << 24) + 1) / (double)(1 << 24));

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max is excluded; when max < min the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + rng.NextInt64((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return (int)(minInclusive - rng.NextInt64((long)minInclusive - maxExclusive));
            return minInclusive;
        }

        // Uniform inside the unit sphere, by rejection.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    double x = rng.NextDouble() * 2 - 1, y = rng.NextDouble() * 2 - 1, z = rng.NextDouble() * 2 - 1;
                    if (x * x + y * y + z * z <= 1.0) return new Vector3((float)x, (float)y, (float)z);
                }
            }
        }
    }
}
