using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Drawing2D
{
    /// <summary>
    /// A closed polygon; the last point joins back to the first.
    /// </summary>
    public class Polygon2D
    {
        /// <summary>
        /// Where a segment crosses one of the polygon's edges.
        /// </summary>
        public struct IntersectionData
        {
        }

        private Vector2[] _points;
        private RectangleF _boundingBox;

        /// <summary>
        /// The smallest rectangle holding every point.
        /// </summary>
        public RectangleF BoundingBox
        {
            get { return _boundingBox; }
        }

        /// <summary>
        /// True if the point is inside the polygon (even-odd rule).
        /// </summary>
        public bool Contains(Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = _points.Length - 1; i < _points.Length; j = i++)
            {
                Vector2 a = _points[i];
                Vector2 b = _points[j];
                if ((a.Y > point.Y) != (b.Y > point.Y))
                {
                    float x = a.X + (point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                    if (point.X < x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        /// <summary>
        /// The shortest vector from the polygon's boundary to the point.
        /// </summary>
        public Vector2 ShortestVectorTo(Vector2 point)
        {
            Vector2 best = Vector2.Zero;
            float bestLength = float.MaxValue;
            for (int i = 0, j = _points.Length - 1; i < _points.Length; j = i++)
            {
                Vector2 a = _points[j];
                Vector2 edge = _points[i] - a;
                float lengthSquared = edge.LengthSquared();
                float t = 0;
                if (lengthSquared > 0)
                {
                    t = MathHelper.Clamp(Vector2.Dot(point - a, edge) / lengthSquared, 0, 1);
                }
                Vector2 v = point - (a + edge * t);
                float length = v.LengthSquared();
                if (length < bestLength)
                {
                    bestLength = length;
                    best = v;
                }
            }
            return best;
        }
    }
}
