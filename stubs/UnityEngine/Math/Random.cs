// Stand-in for Unity's UnityEngine.Random: plain managed version for running the game's scripts without the engine.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();
        const int kSteps = 1 << 24;

        // A float in [0, 1], both ends included, like Unity's.
        public static float value => s_Rng.Next(kSteps + 1) / (float)kSteps;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return s_Rng.Next(minInclusive, maxExclusive);
            if (minInclusive == maxExclusive) return minInclusive;
            // Reversed bounds: a value in (maxExclusive, minInclusive], as Unity gives.
            return (int)((long)maxExclusive + 1 + s_Rng.NextInt64((long)minInclusive - maxExclusive));
        }
    }
}
