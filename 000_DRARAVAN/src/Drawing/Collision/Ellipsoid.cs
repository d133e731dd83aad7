using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Collision
{
    /// <summary>
    /// An ellipsoid: a unit sphere scaled by Radii, rotated by Rotation and moved to Center.
    /// </summary>
    public struct Ellipsoid
    {
        public Vector3 Center;
        public Vector3 Radii;
        public Quaternion Rotation;

        public Ellipsoid(Vector3 center, Vector3 radii, Quaternion rotation)
        {
            Center = center;
            Radii = radii;
            Rotation = rotation;
        }
    }
}
