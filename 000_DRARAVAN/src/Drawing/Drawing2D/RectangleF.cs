using System;

namespace DRARAVAN.Drawing.Drawing2D
{
    /// <summary>
    /// An axis-aligned rectangle with float coordinates (Top is the smaller Y).
    /// </summary>
    public struct RectangleF
    {
        private float _left;
        private float _top;
        private float _width;
        private float _height;

        public RectangleF(float x, float y, float width, float height)
        {
            _left = x;
            _top = y;
            _width = width;
            _height = height;
        }

        public float Left
        {
            get { return _left; }
        }

        public float Top
        {
            get { return _top; }
        }

        public float Width
        {
            get { return _width; }
        }

        public float Height
        {
            get { return _height; }
        }

        public float Right
        {
            get { return _left + _width; }
        }

        public float Bottom
        {
            get { return _top + _height; }
        }

        /// <summary>
        /// True if other lies entirely inside this rectangle (edges may touch).
        /// </summary>
        public bool Contains(RectangleF other)
        {
            return other.Left >= Left && other.Right <= Right &&
                other.Top >= Top && other.Bottom <= Bottom;
        }

        /// <summary>
        /// True if the rectangles overlap or touch.
        /// </summary>
        public bool IntersectsWith(RectangleF other)
        {
            return other.Left <= Right && Left <= other.Right &&
                other.Top <= Bottom && Top <= other.Bottom;
        }
    }
}
