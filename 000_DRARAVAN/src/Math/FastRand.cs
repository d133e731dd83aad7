using System;

namespace DRARAVAN
{
    /// <summary>
    /// A small deterministic random generator (xorshift32). The same seed gives the
    /// same draws on every machine.
    /// </summary>
    public class FastRand
    {
        private const int DefaultSeed = 12345;
        private const uint SeedMix = 0x9E3779B9;

        private uint _state;

        /// <summary>
        /// Creates a generator with a fixed seed.
        /// </summary>
        public FastRand()
        {
            Seed = DefaultSeed;
        }

        /// <summary>
        /// Setting the seed restarts the sequence.
        /// </summary>
        public int Seed
        {
            set
            {
                // scramble the seed so that near seeds give unrelated sequences
                uint h = unchecked((uint)value + SeedMix);
                h ^= h >> 16;
                h = unchecked(h * 0x85EBCA6B);
                h ^= h >> 13;
                h = unchecked(h * 0xC2B2AE35);
                h ^= h >> 16;
                if (h == 0)
                {
                    // xorshift never leaves zero
                    h = SeedMix;
                }
                _state = h;
            }
        }

        private uint NextUInt()
        {
            uint x = _state;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            _state = x;
            return x;
        }

        /// <summary>
        /// A uniform value in [min, max).
        /// </summary>
        public float GetNextValue(float min, float max)
        {
            // 24 bits fill a float's mantissa exactly, giving [0, 1)
            float unit = (NextUInt() >> 8) * (1.0f / 16777216.0f);
            float value = min + (max - min) * unit;
            if (value >= max && max > min)
            {
                value = MathF.BitDecrement(max);
            }
            return value;
        }
    }
}
