// Stand-in for UnityEngine.Random: a process-wide pseudo-random source, seeded anew by each start of the engine so that
// a run of the same inputs plays the same.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // [0, 1] inclusive.
        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

        // min inclusive, max exclusive (swapped ends when max < min); min when they are equal.
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : max < min ? rng.Next(max + 1, min + 1) : min;

        // Both ends inclusive.
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
