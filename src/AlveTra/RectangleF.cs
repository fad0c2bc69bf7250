/*
 * A floating-point rectangle kept as its top-left corner and size, with its edges computed from
 * those four values. It supports half-open point tests, overlap tests, intersection and moving in
 * place.
 */
using System;
using AlveTra.PseudoDrawing;

namespace AlveTra
{
    public struct RectangleF
    {
        /// <summary>
        /// All four values are zero, so IsEmpty is true for it.
        /// </summary>
        public static readonly RectangleF Empty = new RectangleF();

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public RectangleF(PointF location, SizeF size) : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public float Left { get { return X; } }
        public float Top { get { return Y; } }
        public float Right { get { return X + Width; } }
        public float Bottom { get { return Y + Height; } }
        public PointF Location { get { return new PointF(X, Y); } }
        public SizeF Size { get { return new SizeF(Width, Height); } }
        /// <summary>
        /// A zero or negative width or height counts as empty, so a 5 by 0 rectangle is empty.
        /// </summary>
        public bool IsEmpty { get { return Width <= 0 || Height <= 0; } }

        public bool Contains(float x, float y)
        {
            // Half-open: the left and top edges are inside, the right and bottom edges are not.
            // For (0,0,10,10), the point (10,5) is outside.
            return X <= x && x < Right && Y <= y && y < Bottom;
        }

        public bool Contains(PointF p)
        {
            return Contains(p.X, p.Y);
        }

        public bool IntersectsWith(RectangleF r)
        {
            // Strict comparisons, so rectangles that only share an edge do not intersect.
            return r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;
        }

        public static RectangleF Intersect(RectangleF a, RectangleF b)
        {
            float x = Math.Max(a.X, b.X), y = Math.Max(a.Y, b.Y);
            float right = Math.Min(a.Right, b.Right), bottom = Math.Min(a.Bottom, b.Bottom);
            // Touching rectangles still give a zero-size result here. For (0,0,10,10) and
            // (10,0,5,5), x is 10 and right is min(10,15) = 10, so the result is (10,0,0,5), not
            // Empty.
            return right >= x && bottom >= y ? new RectangleF(x, y, right - x, bottom - y) : Empty;
        }

        /// <summary>
        /// The struct is changed in place, so the caller must hold it in a variable to see the
        /// move.
        /// </summary>
        public void Offset(float dx, float dy)
        {
            X += dx;
            Y += dy;
        }
    }
}
