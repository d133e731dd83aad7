/*
 * Indexes fixed, non-degenerate triangles in a tree of padded boxes, with each inner node split on
 * one axis, and answers casts and ellipsoid contact queries. Casts visit the nearer child first
 * and skip boxes entered past the best hit so far. Contact queries move each nearby triangle into
 * the space where the ellipsoid is a unit sphere. Triangles crossing a split sit in several
 * leaves, so contact queries stamp them in _marks, state kept between calls, to test each once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Collision
{
    /// <summary>
    /// A level's collision triangles sorted into an axis-aligned BSP (kd) tree.
    /// Queries are meant for one thread at a time.
    /// </summary>
    public class BSPTree
    {
        /// <summary>
        /// A triangle touching an ellipsoid.
        /// </summary>
        public struct ContactPoint
        {
            /// <summary>
            /// Unit vector from the contact toward the ellipsoid's centre: the way to push it out.
            /// </summary>
            public Vector3 PenetrationDirection;
        }

        /// <summary>
        /// Inner nodes have Low and High set and Triangles null; leaves have Triangles and no
        /// children. Bounds covers, padded, every triangle below the node.
        /// </summary>
        private class Node
        {
            public BoundingBox Bounds;
            public Node Low;
            public Node High;
            public int[] Triangles;
        }

        /// <summary>
        /// A node with this many triangles or fewer becomes a leaf without trying a split.
        /// </summary>
        private const int LeafSize = 4;
        /// <summary>
        /// A node at depth 24 becomes a leaf whatever its triangle count.
        /// </summary>
        private const int MaxDepth = 24;
        // A body is in contact a little before it touches, so one that falls a frame's worth
        // (about 0.2 units at 60 frames a second) is caught before it sinks into the floor.
        private const float ContactSkin = 0.1f;
        /// <summary>
        /// Widens the barycentric limits in RayTriangle so a ray through an edge shared by two
        /// triangles is not lost to rounding.
        /// </summary>
        private const float EdgeEpsilon = 1e-5f;

        /// <summary>
        /// Only the kept triangles; every index stored in the tree or used with _marks points into
        /// this array.
        /// </summary>
        private Triangle3D[] _triangles;
        private BoundingBox[] _triangleBounds;
        private Node _root;
        private int[] _marks;
        /// <summary>
        /// Stamp of the current contact query; it starts at 0 like the zeroed _marks and is raised
        /// before each use.
        /// </summary>
        private int _mark;

        /// <summary>
        /// An empty tree; every query misses.
        /// </summary>
        public BSPTree()
        {
            _triangles = new Triangle3D[0];
            _triangleBounds = new BoundingBox[0];
            _marks = new int[0];
        }

        /// <summary>
        /// Builds the tree from the triangles (degenerate ones are dropped).
        /// </summary>
        public BSPTree(IList<Triangle3D> triangles)
        {
            List<Triangle3D> kept = new List<Triangle3D>(triangles.Count);
            for (int i = 0; i < triangles.Count; i++)
            {
                Triangle3D t = triangles[i];
                // A zero cross product means collinear or repeated corners: such a triangle has no
                // plane, so RayTriangle would find det 0 for every ray.
                if (Vector3.Cross(t.B - t.A, t.C - t.A).LengthSquared() > 0)
                {
                    kept.Add(t);
                }
            }

            // Indices now follow the kept list, not the caller's; queries hand back a Triangle3D
            // value, never an index.
            _triangles = kept.ToArray();
            _triangleBounds = new BoundingBox[_triangles.Length];
            _marks = new int[_triangles.Length];

            List<int> all = new List<int>(_triangles.Length);
            for (int i = 0; i < _triangles.Length; i++)
            {
                Triangle3D t = _triangles[i];
                _triangleBounds[i] = new BoundingBox(
                    Vector3.Min(t.A, Vector3.Min(t.B, t.C)),
                    Vector3.Max(t.A, Vector3.Max(t.B, t.C)));
                all.Add(i);
            }

            if (all.Count > 0)
            {
                _root = Build(all, 0);
            }
        }

        #region Building

        /// <summary>
        /// On each axis, longest extent first, tries three planes: the median triangle's box centre
        /// and both faces of that box. A plane counts only if each side gets fewer triangles than
        /// the node; of those, the smallest low plus high total wins, meaning the fewest triangles
        /// copied to both sides. The first axis with any such plane is used.
        /// </summary>
        private Node Build(List<int> indices, int depth)
        {
            Node node = new Node();
            node.Bounds = BoundsOf(indices);

            if (indices.Count > LeafSize && depth < MaxDepth)
            {
                Vector3 size = node.Bounds.Max - node.Bounds.Min;
                int[] axes = new int[] { 0, 1, 2 };
                // Sorting the negated sizes carries the axis numbers into descending extent; size
                // (2, 5, 1) gives keys (-2, -5, -1) and axes 1, 0, 2.
                Array.Sort(new float[] { -size.X, -size.Y, -size.Z }, axes);

                for (int a = 0; a < 3; a++)
                {
                    int axis = axes[a];

                    // split at the median centre, or at that triangle's own edges if
                    // fewer triangles straddle there
                    int median = MedianTriangle(indices, axis);
                    BoundingBox mb = _triangleBounds[median];
                    float[] splits = new float[]
                    {
                        (Component(mb.Min, axis) + Component(mb.Max, axis)) * 0.5f,
                        Component(mb.Min, axis),
                        Component(mb.Max, axis)
                    };

                    List<int> bestLow = null;
                    List<int> bestHigh = null;
                    for (int s = 0; s < splits.Length; s++)
                    {
                        List<int> low, high;
                        Partition(indices, axis, splits[s], out low, out high);
                        // Each triangle lands on at least one side, so an empty side means the
                        // other holds everything; this test thus keeps both children non-empty and
                        // smaller. Example: 6 triangles split 4 and 4 lose to a split of 4 and 3.
                        if (low.Count < indices.Count && high.Count < indices.Count &&
                            (bestLow == null || low.Count + high.Count < bestLow.Count + bestHigh.Count))
                        {
                            bestLow = low;
                            bestHigh = high;
                        }
                    }

                    if (bestLow != null)
                    {
                        node.Low = Build(bestLow, depth + 1);
                        node.High = Build(bestHigh, depth + 1);
                        return node;
                    }
                }
            }

            // Reached when the node is small enough, at the depth limit, or when no plane on any
            // axis shrank both sides.
            node.Triangles = indices.ToArray();
            return node;
        }

        /// <summary>
        /// Build passes only non-empty lists, so min and max always leave their float extremes.
        /// </summary>
        private BoundingBox BoundsOf(List<int> indices)
        {
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);
            for (int i = 0; i < indices.Count; i++)
            {
                BoundingBox b = _triangleBounds[indices[i]];
                min = Vector3.Min(min, b.Min);
                max = Vector3.Max(max, b.Max);
            }

            // a little padding so that flat boxes are not missed by rounding
            Vector3 size = max - min;
            // The pad is 1e-4 of the largest extent, never below 1e-4; a largest extent of 50 pads
            // each face by 0.005.
            float pad = 1e-4f * Math.Max(1, Math.Max(size.X, Math.Max(size.Y, size.Z)));
            return new BoundingBox(min - new Vector3(pad), max + new Vector3(pad));
        }

        /// <summary>
        /// Returns the index at position Count / 2 after sorting by box centre on the axis; with 5
        /// triangles that is the third in order.
        /// </summary>
        private int MedianTriangle(List<int> indices, int axis)
        {
            float[] centres = new float[indices.Count];
            int[] sorted = indices.ToArray();
            for (int i = 0; i < sorted.Length; i++)
            {
                BoundingBox b = _triangleBounds[sorted[i]];
                // min + max is twice the centre; only the order matters, so the halving is
                // skipped.
                centres[i] = Component(b.Min, axis) + Component(b.Max, axis);
            }
            Array.Sort(centres, sorted);
            return sorted[sorted.Length / 2];
        }

        /// <summary>
        /// Sides follow each triangle's box on the axis: a box starting exactly on the plane and
        /// reaching above it goes to the high side only.
        /// </summary>
        private void Partition(List<int> indices, int axis, float split, out List<int> low, out List<int> high)
        {
            low = new List<int>();
            high = new List<int>();
            for (int i = 0; i < indices.Count; i++)
            {
                BoundingBox b = _triangleBounds[indices[i]];
                float min = Component(b.Min, axis);
                float max = Component(b.Max, axis);
                // a triangle straddling the plane goes to both sides,
                // one lying in it goes to the low side
                if (min < split || max <= split)
                {
                    low.Add(indices[i]);
                }
                if (max > split)
                {
                    high.Add(indices[i]);
                }
            }
        }

        private static float Component(Vector3 v, int axis)
        {
            switch (axis)
            {
                case 0:
                    return v.X;
                case 1:
                    return v.Y;
                default:
                    return v.Z;
            }
        }

        #endregion

        #region Ray and segment casts

        /// <summary>
        /// The nearest triangle hit by the ray (either face). Returns t with
        /// hit point = ray.Position + ray.Direction * t, and sets hit; null if none.
        /// </summary>
        public float? CollidesWith(Ray ray, ref Triangle3D hit)
        {
            // No far limit here; t is in multiples of the direction's length, which need not be 1.
            return Cast(ray.Position, ray.Direction, float.MaxValue, ref hit);
        }

        /// <summary>
        /// The nearest triangle hit by the segment (either face). Returns the segment
        /// parameter in [0, 1] and sets hit; null if none.
        /// </summary>
        public float? CollidesWith(LineF3D segment, ref Triangle3D hit)
        {
            // With End - Start as the direction, t = 1 is the segment's end, and a maxT of 1
            // rejects hits past it.
            return Cast(segment.Start, segment.End - segment.Start, 1, ref hit);
        }

        private float? Cast(Vector3 origin, Vector3 direction, float maxT, ref Triangle3D hit)
        {
            if (_root == null)
            {
                return null;
            }

            float enter;
            // A ray missing the root box cannot hit any triangle, so the descent is skipped.
            if (!RayBox(ref _root.Bounds, origin, direction, maxT, out enter))
            {
                return null;
            }

            // bestIndex -1 marks that no hit has been found yet.
            float best = maxT;
            int bestIndex = -1;
            CastNode(_root, origin, direction, ref best, ref bestIndex);

            if (bestIndex < 0)
            {
                return null;
            }
            hit = _triangles[bestIndex];
            return best;
        }

        private void CastNode(Node node, Vector3 origin, Vector3 direction, ref float best, ref int bestIndex)
        {
            if (node.Triangles != null)
            {
                for (int i = 0; i < node.Triangles.Length; i++)
                {
                    int index = node.Triangles[i];
                    float t;
                    // An equal t is taken only while nothing was found, so a hit exactly at maxT
                    // (t = 1 at a segment's end) still counts; otherwise ties keep the first
                    // triangle found.
                    if (RayTriangle(origin, direction, ref _triangles[index], out t) && (t < best || (t == best && bestIndex < 0)))
                    {
                        best = t;
                        bestIndex = index;
                    }
                }
                return;
            }

            float lowEnter, highEnter;
            // Child boxes are clipped to the current best, so boxes entered only past the nearest
            // hit so far are dropped.
            bool lowHit = RayBox(ref node.Low.Bounds, origin, direction, best, out lowEnter);
            bool highHit = RayBox(ref node.High.Bounds, origin, direction, best, out highEnter);

            if (lowHit && highHit)
            {
                // Nearer box first: a hit there lowers best and may let the farther box be
                // skipped.
                Node first = (lowEnter <= highEnter) ? node.Low : node.High;
                Node second = (lowEnter <= highEnter) ? node.High : node.Low;
                float secondEnter = Math.Max(lowEnter, highEnter);

                CastNode(first, origin, direction, ref best, ref bestIndex);
                // Re-checked after the first descent, since best may now lie before this box's
                // entry.
                if (secondEnter <= best)
                {
                    CastNode(second, origin, direction, ref best, ref bestIndex);
                }
            }
            else if (lowHit)
            {
                CastNode(node.Low, origin, direction, ref best, ref bestIndex);
            }
            else if (highHit)
            {
                CastNode(node.High, origin, direction, ref best, ref bestIndex);
            }
        }

        /// <summary>
        /// Intersects the t ranges in which the ray lies between each axis's two faces, starting
        /// from [0, maxT]; enter is the start of the overlap. Origin x 0, direction x 2 and a box
        /// from x 1 to 3 give 0.5 to 1.5.
        /// </summary>
        private static bool RayBox(ref BoundingBox box, Vector3 origin, Vector3 direction, float maxT, out float enter)
        {
            float t0 = 0;
            float t1 = maxT;
            enter = 0;

            for (int axis = 0; axis < 3; axis++)
            {
                float o = Component(origin, axis);
                float d = Component(direction, axis);
                float min = Component(box.Min, axis);
                float max = Component(box.Max, axis);

                // A ray parallel to this axis is inside the slab everywhere or nowhere.
                if (d == 0)
                {
                    if (o < min || o > max)
                    {
                        return false;
                    }
                }
                else
                {
                    float inv = 1.0f / d;
                    float ta = (min - o) * inv;
                    float tb = (max - o) * inv;
                    if (ta > tb)
                    {
                        float swap = ta;
                        ta = tb;
                        tb = swap;
                    }
                    t0 = Math.Max(t0, ta);
                    t1 = Math.Min(t1, tb);
                    if (t0 > t1)
                    {
                        return false;
                    }
                }
            }

            enter = t0;
            return true;
        }

        /// <summary>
        /// Solves origin + direction * t = A + u(B - A) + v(C - A) with cross and dot products;
        /// det's sign is not tested, so both faces count.
        /// </summary>
        private static bool RayTriangle(Vector3 origin, Vector3 direction, ref Triangle3D tri, out float t)
        {
            t = 0;

            Vector3 e1 = tri.B - tri.A;
            Vector3 e2 = tri.C - tri.A;
            Vector3 p = Vector3.Cross(direction, e2);
            float det = Vector3.Dot(e1, p);
            // det is zero when the direction is parallel to the triangle's plane.
            if (det == 0)
            {
                return false;
            }
            float inv = 1.0f / det;

            Vector3 s = origin - tri.A;
            float u = Vector3.Dot(s, p) * inv;
            if (u < -EdgeEpsilon || u > 1 + EdgeEpsilon)
            {
                return false;
            }

            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(direction, q) * inv;
            if (v < -EdgeEpsilon || u + v > 1 + EdgeEpsilon)
            {
                return false;
            }

            t = Vector3.Dot(e2, q) * inv;
            // Rejects hits behind the origin; the upper limit on t is applied by the callers.
            return t >= 0;
        }

        #endregion

        #region Ellipsoid contacts

        /// <summary>
        /// Clears contacts and adds one contact per triangle touching or penetrating
        /// the ellipsoid (within a skin of 0.1 units).
        /// </summary>
        public void FindCollisions(Ellipsoid e, List<ContactPoint> contacts)
        {
            contacts.Clear();
            if (_root == null)
            {
                return;
            }

            // Normalising makes the conjugate an exact inverse rotation.
            Quaternion rotation = Quaternion.Normalize(e.Rotation);
            Quaternion inverse = Quaternion.Conjugate(rotation);
            Vector3 radii = e.Radii;
            Vector3 invRadii = new Vector3(1.0f / radii.X, 1.0f / radii.Y, 1.0f / radii.Z);

            // world-space box around the rotated ellipsoid
            Matrix m = Matrix.CreateFromQuaternion(rotation);
            // Half-width of the rotated ellipsoid's box on each world axis, from the radius-scaled
            // axis vectors' components on it; unrotated radii (1, 2, 3) give 1.1, 2.1, 3.1 once
            // the skin is added.
            Vector3 extent = new Vector3(
                Length(radii.X * m.M11, radii.Y * m.M21, radii.Z * m.M31),
                Length(radii.X * m.M12, radii.Y * m.M22, radii.Z * m.M32),
                Length(radii.X * m.M13, radii.Y * m.M23, radii.Z * m.M33));
            extent += new Vector3(ContactSkin);
            BoundingBox box = new BoundingBox(e.Center - extent, e.Center + extent);

            // A fresh stamp per query makes old marks stale without clearing; at int.MaxValue the
            // marks are zeroed and counting restarts at 1.
            _mark++;
            if (_mark == int.MaxValue)
            {
                Array.Clear(_marks, 0, _marks.Length);
                _mark = 1;
            }

            ContactNode(_root, ref box, ref e, rotation, inverse, invRadii, contacts);
        }

        private void ContactNode(Node node, ref BoundingBox box, ref Ellipsoid e, Quaternion rotation, Quaternion inverse, Vector3 invRadii, List<ContactPoint> contacts)
        {
            if (!node.Bounds.Intersects(box))
            {
                return;
            }

            if (node.Triangles == null)
            {
                ContactNode(node.Low, ref box, ref e, rotation, inverse, invRadii, contacts);
                ContactNode(node.High, ref box, ref e, rotation, inverse, invRadii, contacts);
                return;
            }

            for (int i = 0; i < node.Triangles.Length; i++)
            {
                int index = node.Triangles[i];
                // A triangle stored in several leaves is met once per leaf; the stamp skips it
                // after the first.
                if (_marks[index] == _mark || !_triangleBounds[index].Intersects(box))
                {
                    continue;
                }
                // Stamped before the exact test, so a triangle that fails is not retried in
                // another leaf.
                _marks[index] = _mark;

                ContactPoint contact;
                if (TriangleContact(ref _triangles[index], ref e, rotation, inverse, invRadii, out contact))
                {
                    contacts.Add(contact);
                }
            }
        }

        private static bool TriangleContact(ref Triangle3D tri, ref Ellipsoid e, Quaternion rotation, Quaternion inverse, Vector3 invRadii, out ContactPoint contact)
        {
            contact = new ContactPoint();

            // work where the ellipsoid is a unit sphere at the origin
            Vector3 a = Vector3.Transform(tri.A - e.Center, inverse) * invRadii;
            Vector3 b = Vector3.Transform(tri.B - e.Center, inverse) * invRadii;
            Vector3 c = Vector3.Transform(tri.C - e.Center, inverse) * invRadii;

            // In this space the triangle touches the ellipsoid when its closest point to the
            // origin is at distance 1 or less.
            Vector3 closest = ClosestPointOnTriangle(Vector3.Zero, a, b, c);
            float distance = closest.Length();

            Vector3 normal;
            if (distance > 1e-6f)
            {
                // From the closest point back toward the centre: the push-out direction.
                normal = -closest / distance;
                if (distance > 1)
                {
                    // the gap back in world units, measured along this direction
                    float gap = (distance - 1) * (e.Radii * normal).Length();
                    if (gap > ContactSkin)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // the centre lies on the triangle: push along its normal, upward side
                normal = Vector3.Cross(b - a, c - a);
                // Tested in world space, so the kept face is the one whose world normal has a
                // non-negative Y.
                if (Vector3.Transform(normal * invRadii, rotation).Y < 0)
                {
                    normal = -normal;
                }
            }

            // a normal goes back through the inverse transpose of (scale, rotate)
            Vector3 worldNormal = Vector3.Transform(normal * invRadii, rotation);
            worldNormal.Normalize();

            contact.PenetrationDirection = worldNormal;
            return true;
        }

        /// <summary>
        /// Tests in turn the regions around a, b, edge ab, c, edge ac and edge bc with dot
        /// products, and otherwise projects p onto the face.
        /// </summary>
        private static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0)
            {
                return a;
            }

            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3)
            {
                return b;
            }

            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
            {
                return a + ab * (d1 / (d1 - d3));
            }

            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6)
            {
                return c;
            }

            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
            {
                return a + ac * (d2 / (d2 - d6));
            }

            float va = d3 * d6 - d5 * d4;
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }

            // va, vb and vc are proportional to the barycentric weights, so dividing by their sum
            // normalises them.
            float denom = 1.0f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        private static float Length(float x, float y, float z)
        {
            // Euclidean length of the vector (x, y, z).
            return (float)Math.Sqrt(x * x + y * y + z * z);
        }

        #endregion
    }
}
