using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// All points within Radius of the Axis segment.
    /// </summary>
    public struct Capsule
    {
        public LineF3D Axis;
        public float Radius;

        public Capsule(LineF3D axis, float radius)
        {
            Axis = axis;
            Radius = radius;
        }

        /// <summary>
        /// True if the point is inside the capsule or on its surface.
        /// </summary>
        public bool Contains(Vector3 point)
        {
            Vector3 axis = Axis.End - Axis.Start;
            float lengthSquared = axis.LengthSquared();
            float t = 0;
            if (lengthSquared > 0)
            {
                t = MathHelper.Clamp(Vector3.Dot(point - Axis.Start, axis) / lengthSquared, 0, 1);
            }
            Vector3 closest = Axis.Start + axis * t;
            return Vector3.DistanceSquared(point, closest) <= Radius * Radius;
        }
    }
}
