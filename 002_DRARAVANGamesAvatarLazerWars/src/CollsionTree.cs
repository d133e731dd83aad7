/*
 * Sorts collision polygons into a quadtree by their bounding boxes so that area queries can skip
 * distant quadrants. Add pushes each polygon down into the deepest quadrant that fully contains it
 * and creates child nodes only when they are first needed. GetPolys walks only the nodes whose
 * bounds overlap the query rectangle and appends the matching polygons to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARAVAN.Drawing.Drawing2D;
using DRARAVAN.Drawing;

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class CollsionTree
    {
        private enum ChildLocs
        {
            UpperLeft = 0,
            UpperRight,
            LowerLeft,
            LowerRight,
        }
        private RectangleF Bounds;
        private int MaxDepth;
        
        private RectangleF[] ChildBounds = new RectangleF[4];
        private List<Polygon2D> Nodes = new List<Polygon2D>();
        private CollsionTree[] Children = new CollsionTree[4];

        public CollsionTree(RectangleF bounds, int maxDepth)
        {
            this.MaxDepth = maxDepth;
            this.Bounds = bounds;
            this.ChildBounds[(int)ChildLocs.UpperLeft] = new RectangleF(Bounds.Left, Bounds.Top, Bounds.Width / 2, Bounds.Height / 2);
            this.ChildBounds[(int)ChildLocs.UpperRight] = new RectangleF(Bounds.Left + (Bounds.Width / 2), Bounds.Top, Bounds.Width / 2, Bounds.Height / 2);
            this.ChildBounds[(int)ChildLocs.LowerLeft] = new RectangleF(Bounds.Left, Bounds.Top + (Bounds.Height / 2), Bounds.Width / 2, Bounds.Height / 2);
            this.ChildBounds[(int)ChildLocs.LowerRight] = new RectangleF(Bounds.Left + (Bounds.Width / 2), Bounds.Top + (Bounds.Height / 2), Bounds.Width / 2, Bounds.Height / 2);
        }

        /// <summary>
        /// A polygon descends while a quadrant fully contains its box and depth remains. Example:
        /// with root bounds (0,0,100,100) and depth 2, a box at (10,10,5,5) goes into quadrant
        /// (0,0,50,50) and then into (0,0,25,25), where depth 0 stores it. A box spanning x 45–55
        /// straddles the midline and stays at the root.
        /// </summary>
        public void Add(Polygon2D poly)
        {
            if (MaxDepth > 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    RectangleF childBounds = ChildBounds[i];
                    // The quadrants are tried in fixed order and the first that contains the box
                    // wins, so each polygon is stored in exactly one node.
                    if (childBounds.Contains(poly.BoundingBox))
                    {
                        if (Children[i] == null)
                        {
                            Children[i] = new CollsionTree(ChildBounds[i], MaxDepth - 1);
                        }
                        Children[i].Add(poly);
                        return;
                    }
                }
            }
            // This is reached when depth is used up or no single quadrant holds the whole box;
            // with a max depth of 0, every polygon lands here.
            Nodes.Add(poly);
        }
        /// <summary>
        /// The list is appended to and never cleared, so the caller must pass an empty list to get
        /// only this query's hits. A polygon appears once per call because it is stored in only one
        /// node.
        /// </summary>
        public void GetPolys(RectangleF rect, List<Polygon2D> polys)
        {
            
            // Whole subtrees outside the query are pruned here, and children are also tested
            // against their quadrant bounds before recursing.
            if (rect.IntersectsWith(Bounds))
            {
                for (int i = 0; i < Nodes.Count; i++)
                {
                    if (Nodes[i].BoundingBox.IntersectsWith(rect))
                    {
                        polys.Add(Nodes[i]);
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    if (Children[i] != null)
                    {
                        RectangleF childBounds = ChildBounds[i];
                        if (childBounds.IntersectsWith(rect))
                        {
                            Children[i].GetPolys(rect, polys);
                        }
                    }
                }
            }
        }
    }
}
