/*
 * A 3D segment that finds where it crosses a capsule's surface. Intersects treats the segment as
 * the line Start + t·(End − Start). It takes the union of the parameter intervals that LineSphere
 * gives for each end sphere and that LineCylinder gives for the body. Then it keeps only the
 * bounds that fall within [0, 1].
 */
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// A line segment in 3D space.
    /// </summary>
    public struct LineF3D
    {
        public Vector3 Start;
        public Vector3 End;

        public LineF3D(Vector3 start, Vector3 end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// The point at parameter t (0 = Start, 1 = End).
        /// </summary>
        public Vector3 GetValue(float t)
        {
            return Start + (End - Start) * t;
        }

        /// <summary>
        /// Counts how often the segment crosses the capsule's surface (0, 1 or 2).
        /// enter/exit are the segment parameters of the crossings, null when absent.
        /// </summary>
        public int Intersects(Capsule capsule, out float? enter, out float? exit)
        {
            enter = null;
            exit = null;

            Vector3 d = End - Start;
            float dd = Vector3.Dot(d, d);
            // With no direction there is no line to test, so a zero-length segment reports 0 even
            // when it lies inside the capsule.
            if (dd == 0)
            {
                return 0;
            }

            // The capsule is convex, so the line meets it in one interval: the union of
            // the intervals through the two end spheres and the cylinder between them.
            float t0 = float.PositiveInfinity;
            float t1 = float.NegativeInfinity;
            float r = capsule.Radius;

            float s0, s1;
            if (LineSphere(Start, d, capsule.Axis.Start, r, out s0, out s1))
            {
                t0 = Math.Min(t0, s0);
                t1 = Math.Max(t1, s1);
            }
            if (LineSphere(Start, d, capsule.Axis.End, r, out s0, out s1))
            {
                t0 = Math.Min(t0, s0);
                t1 = Math.Max(t1, s1);
            }
            if (LineCylinder(Start, d, capsule.Axis.Start, capsule.Axis.End, r, out s0, out s1))
            {
                t0 = Math.Min(t0, s0);
                t1 = Math.Max(t1, s1);
            }

            if (t0 > t1)
            {
                return 0;
            }

            int count = 0;
            // A bound outside [0, 1] means that end of the segment is inside the capsule; e.g. t0
            // = -0.4, t1 = 0.6 returns 1 with only exit set.
            if (t0 >= 0 && t0 <= 1)
            {
                enter = t0;
                count++;
            }
            if (t1 >= 0 && t1 <= 1)
            {
                exit = t1;
                count++;
            }
            return count;
        }

        private static bool LineSphere(Vector3 p, Vector3 d, Vector3 center, float radius, out float t0, out float t1)
        {
            t0 = 0;
            t1 = 0;

            Vector3 m = p - center;
            float a = Vector3.Dot(d, d);
            float b = Vector3.Dot(m, d);
            float c = Vector3.Dot(m, m) - radius * radius;
            // Solves |m + t·d|² = r² as a·t² + 2b·t + c = 0, so with the halved b the discriminant
            // is b² − ac; a is nonzero because Intersects rejects zero-length segments.
            float disc = b * b - a * c;
            if (disc < 0)
            {
                return false;
            }
            float root = (float)Math.Sqrt(disc);
            t0 = (-b - root) / a;
            t1 = (-b + root) / a;
            return true;
        }

        private static bool LineCylinder(Vector3 p, Vector3 d, Vector3 axisStart, Vector3 axisEnd, float radius, out float t0, out float t1)
        {
            t0 = float.NegativeInfinity;
            t1 = float.PositiveInfinity;

            Vector3 axis = axisEnd - axisStart;
            float axisLength = axis.Length();
            if (axisLength == 0)
            {
                return false;
            }
            Vector3 u = axis / axisLength;

            // the part of the line between the two end planes
            Vector3 m = p - axisStart;
            float h0 = Vector3.Dot(m, u);
            float hd = Vector3.Dot(d, u);
            // A line parallel to the end planes is either always between them or never.
            if (hd == 0)
            {
                if (h0 < 0 || h0 > axisLength)
                {
                    return false;
                }
            }
            else
            {
                // Parameters where the height along the axis reaches 0 and axisLength; e.g. h0 =
                // -1, hd = 2, axisLength = 4 gives 0.5 and 2.5.
                float a0 = -h0 / hd;
                float a1 = (axisLength - h0) / hd;
                t0 = Math.Min(a0, a1);
                t1 = Math.Max(a0, a1);
            }

            // the part of the line inside the infinite cylinder
            Vector3 mp = m - u * h0;
            // Removing the axial parts leaves distances in the plane across the axis, where the
            // cylinder is a circle.
            Vector3 dp = d - u * hd;
            float a = Vector3.Dot(dp, dp);
            float b = Vector3.Dot(mp, dp);
            float c = Vector3.Dot(mp, mp) - radius * radius;
            // Moving along the axis never changes the distance from it, so the line is inside for
            // all t only when it already is.
            if (a == 0)
            {
                if (c > 0)
                {
                    return false;
                }
            }
            else
            {
                float disc = b * b - a * c;
                if (disc < 0)
                {
                    return false;
                }
                float root = (float)Math.Sqrt(disc);
                // The cylinder's interval is the overlap of the end-plane slab and the infinite
                // cylinder.
                t0 = Math.Max(t0, (-b - root) / a);
                t1 = Math.Min(t1, (-b + root) / a);
            }

            return t0 <= t1;
        }
    }
}
