using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// A triangle in 3D space.
    /// </summary>
    public struct Triangle3D
    {
        public Vector3 A;
        public Vector3 B;
        public Vector3 C;

        public Triangle3D(Vector3 a, Vector3 b, Vector3 c)
        {
            A = a;
            B = b;
            C = c;
        }

        /// <summary>
        /// The triangle's plane; the normal is normalize(cross(B - A, C - A)).
        /// </summary>
        public Plane GetPlane()
        {
            return new Plane(A, B, C);
        }
    }
}
