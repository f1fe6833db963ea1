// Stand-in for Dungeon Architect's PMRandom: a seeded Park-Miller generator, and a System.Random
// seeded from the same seed for code that takes one.
namespace DungeonArchitect.Utils
{
    public class PMRandom
    {
        private const long Modulus = 2147483647;
        private const long Multiplier = 16807;

        private long state;

        public PMRandom(uint seed)
        {
            state = seed % (Modulus - 1) + 1;
            UniformRandom = new System.Random((int)(seed % Modulus));
        }

        public System.Random UniformRandom { get; }

        /// <summary>The next number of the sequence, from 1 to 2^31 - 2.</summary>
        public int GetNextUniformInt()
        {
            state = state * Multiplier % Modulus;
            return (int)state;
        }
    }
}
