// Stand-in for UnityEngine.Random: the engine's shared random number generator.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        /// <summary>A random number in [0, 1], both ends included.</summary>
        public static float value
        {
            get { return (float)(generator.Next() / (double)(int.MaxValue - 1)); }
        }

        /// <summary>A random float in [min, max], both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>A random int in [min, max): the maximum is excluded; min when max &lt;= min.</summary>
        public static int Range(int min, int max)
        {
            return max > min ? generator.Next(min, max) : min;
        }
    }
}
