// Stand-in for the Unity engine (UnityEngine): Random, one shared pseudo-random generator (System.Random) that can be reseeded.
namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed = System.Environment.TickCount;
        static System.Random s_Rng = new System.Random(s_Seed);

        /// <summary>The seed last given (or picked at start); setting it restarts the sequence.</summary>
        public static int seed
        {
            get => s_Seed;
            set => InitState(value);
        }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_Rng = new System.Random(seed);
        }

        /// <summary>A float from 0 to 1, both included.</summary>
        public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);

        /// <summary>An int from min (included) to max (excluded); min when max is not above it.</summary>
        public static int Range(int min, int max) => max > min ? s_Rng.Next(min, max) : min;

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
