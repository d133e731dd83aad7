/*
 * Holds a list of 2D collision polygons together with a depth-limited spatial tree built over the
 * given bounds. Every polygon, whether passed to the constructor or added later, goes into both,
 * so rectangle queries through the tree and full scans of the list see the same set. The
 * constructor keeps the caller's list object rather than making its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARAVAN.Drawing.Drawing2D;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class CollsionMap
    {
        List<Polygon2D> _polys;
        CollsionTree _collsionTree;

        public CollsionMap(RectangleF bounds, int maxDepth, List<Polygon2D> polys)
        {
            _polys = polys;

            _collsionTree = new CollsionTree(bounds, maxDepth);

            foreach (Polygon2D poly in _polys)
            {
                _collsionTree.Add(poly);
            }
        }

        public IList<Polygon2D> CollsionPolygons
        {
            get { return _polys; }
        }

        public void GetIntersectingPolys(RectangleF rect, List<Polygon2D> polys)
        {
            _collsionTree.GetPolys(rect, polys);
        }

        public void AddPolygon(Polygon2D poly)
        {
            _polys.Add(poly);
            _collsionTree.Add(poly);
        }

        public bool Contains(Vector3 point)
        {
            // Returns true only when the point is at or above Y = 0 and its X,Z projection lies
            // outside every polygon. For example, (1, -0.1, 1) fails the first check, and a point
            // whose (X, Z) falls inside any polygon returns false at that polygon.
            if (point.Y < 0)
                return false;

            Vector2 point2d = new Vector2(point.X, point.Z);

            for (int i = 0; i < this._polys.Count; i++)
            {
                if (_polys[i].Contains(point2d))
                    return false;
            }

            return true;
        }
    }
}
