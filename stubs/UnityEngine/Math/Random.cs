// Stand-in for the Unity engine: Random, a seedable xorshift128 generator shared by the game.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        static Random() => InitState(Environment.TickCount);

        public static void InitState(int seed)
        {
            // A seed is spread over the state with splitmix64, not Unity's own seeding, so the
            // same seed gives a different sequence of numbers here than in Unity.
            ulong z = (ulong)(uint)seed;
            s0 = Mix(ref z); s1 = Mix(ref z); s2 = Mix(ref z); s3 = Mix(ref z);
            if ((s0 | s1 | s2 | s3) == 0) s0 = 1;
        }

        // splitmix64 step, used only to spread the seed over the state.
        static uint Mix(ref ulong z)
        {
            ulong r = z += 0x9E3779B97F4A7C15UL;
            r = (r ^ (r >> 30)) * 0xBF58476D1CE4E5B9UL;
            r = (r ^ (r >> 27)) * 0x94D049BB133111EBUL;
            return (uint)(r ^ (r >> 31));
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x7FFFFFu) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive > maxExclusive) (minInclusive, maxExclusive) = (maxExclusive, minInclusive);
            return (int)(minInclusive + (long)(Next() % (ulong)((long)maxExclusive - minInclusive)));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2f * MathF.PI), r = MathF.Sqrt(1f - z * z);
                return new Vector3(r * MathF.Cos(a), r * MathF.Sin(a), z);
            }
        }
    }
}
