// Stand-in for the engine's maths types (only the members the game's scripts call): Random.
using System;

namespace UnityEngine
{
    // A xorshift128 generator as the engine's; seeded from the clock until InitState seeds it.
    public static class Random
    {
        static uint x, y, z, w;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            x = (uint)seed;
            y = x * 1812433253u + 1u;
            z = y * 1812433253u + 1u;
            w = z * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            return w = (w ^ (w >> 19)) ^ (t ^ (t >> 8));
        }

        // 0..1, both ends included.
        static float NextFloat() => (Next() & 0x007FFFFFu) * (1f / 8388607f);

        // min included, max excluded (min is returned when they are equal).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return minInclusive - (int)(Next() % (uint)(minInclusive - maxExclusive));
            return minInclusive;
        }

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat();
            return minInclusive * t + (1f - t) * maxInclusive;
        }
    }
}
