using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Drawing2D
{
    /// <summary>
    /// A line segment in 2D.
    /// </summary>
    public struct LineF2D
    {
        public Vector2 Start;
        public Vector2 End;
    }
}
