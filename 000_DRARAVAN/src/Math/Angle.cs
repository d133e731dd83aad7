using System;

namespace DRARAVAN
{
    /// <summary>
    /// An angle kept in radians.
    /// </summary>
    public struct Angle
    {
        private const float TwoPi = (float)(Math.PI * 2.0);

        private float _radians;

        private Angle(float radians)
        {
            _radians = radians;
        }

        /// <summary>
        /// Creates an angle from degrees.
        /// </summary>
        public static Angle FromDegrees(float degrees)
        {
            return new Angle((float)(degrees * (Math.PI / 180.0)));
        }

        /// <summary>
        /// Creates an angle from radians.
        /// </summary>
        public static Angle FromRadians(float radians)
        {
            return new Angle(radians);
        }

        /// <summary>
        /// The angle in radians.
        /// </summary>
        public float Radians
        {
            get { return _radians; }
        }

        /// <summary>
        /// Wraps the angle into [0, 2π).
        /// </summary>
        public void Normalize()
        {
            float r = _radians % TwoPi;
            if (r < 0)
            {
                r += TwoPi;
            }
            if (r >= TwoPi)
            {
                r = 0;
            }
            _radians = r;
        }

        /// <summary>
        /// Linear interpolation between two angles (no wrapping).
        /// </summary>
        public static Angle Lerp(Angle a, Angle b, float amount)
        {
            return new Angle(a._radians + (b._radians - a._radians) * amount);
        }

        public static Angle operator +(Angle a, Angle b)
        {
            return new Angle(a._radians + b._radians);
        }

        public static Angle operator -(Angle a, Angle b)
        {
            return new Angle(a._radians - b._radians);
        }
    }
}
