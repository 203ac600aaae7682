// Stands in for Unity: UnityEngine.Random.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// System.Random.Shared cannot be seeded, so unlike Unity's Random with InitState and
        /// state, a sequence cannot be repeated.
        /// </summary>
        static System.Random Rng { get { return System.Random.Shared; } }

        // 0..1, both ends included.
        public static float value { get { return (float)(Rng.Next(int.MaxValue) / (double)(int.MaxValue - 1)); } }

        // The float overload includes max; the int overload excludes it.
        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

        public static int Range(int minInclusive, int maxExclusive) { return maxExclusive <= minInclusive ? minInclusive : Rng.Next(minInclusive, maxExclusive); }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = Rng.NextDouble() * 2.0 - 1.0, a = Rng.NextDouble() * 2.0 * System.Math.PI, r = System.Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)), (float)z);
            }
        }
    }
}
