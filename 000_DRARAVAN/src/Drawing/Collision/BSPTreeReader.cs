/*
 * Content pipeline reader that rebuilds a collision tree from a flat triangle list: a triangle
 * count, then three Vector3 corners per triangle, all passed to the BSPTree constructor at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DRARAVAN.Drawing.Collision
{
    /// <summary>
    /// Reads a BSPTree: int32 triangle count, then per triangle A, B, C as 9 float32.
    /// </summary>
    public class BSPTreeReader : ContentTypeReader<BSPTree>
    {
        protected override BSPTree Read(ContentReader input, BSPTree existingInstance)
        {
            int count = input.ReadInt32();
            // Sized from the stored count; a count of zero gives an empty list and so an empty
            // tree.
            List<Triangle3D> triangles = new List<Triangle3D>(count);
            for (int i = 0; i < count; i++)
            {
                Vector3 a = input.ReadVector3();
                Vector3 b = input.ReadVector3();
                Vector3 c = input.ReadVector3();
                triangles.Add(new Triangle3D(a, b, c));
            }
            return new BSPTree(triangles);
        }
    }
}
