/*
 * Holds an integer rectangle as its top-left corner and size. Right and Bottom lie just outside
 * it: Contains and IntersectsWith count the left and top edges as inside and the right and bottom
 * edges as outside. It converts implicitly to RectangleF, and equality compares all four values.
 */
using AlveTra.PseudoDrawing;

namespace AlveTra
{
    public struct Rectangle
    {
        public static readonly Rectangle Empty = new Rectangle();

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>From float values, truncated (callers pass float sizes).</summary>
        public Rectangle(float x, float y, float width, float height) : this((int)x, (int)y, (int)width, (int)height)
        {
        }

        /// <summary>
        /// Copies the point's X and Y and the size's Width and Height into the four fields.
        /// </summary>
        public Rectangle(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public int Left { get { return X; } }
        public int Top { get { return Y; } }
        public int Right { get { return X + Width; } }
        public int Bottom { get { return Y + Height; } }
        public Point Location { get { return new Point(X, Y); } }
        public Size Size { get { return new Size(Width, Height); } }
        /// <summary>
        /// All four values must be zero, so a zero-size rectangle at (5, 5) is not empty.
        /// </summary>
        public bool IsEmpty { get { return X == 0 && Y == 0 && Width == 0 && Height == 0; } }

        public bool Contains(int x, int y)
        {
            // For example, with X 10 and Width 5, Right is 15, so x 14 is inside and x 15 is not.
            return X <= x && x < Right && Y <= y && y < Bottom;
        }

        public bool Contains(Point p)
        {
            return Contains(p.X, p.Y);
        }

        public bool IntersectsWith(Rectangle r)
        {
            // Rectangles that only share an edge do not intersect: for (0, 0, 10, 10) and (10, 0,
            // 5, 5), the test 10 < 10 fails.
            return r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;
        }

        public static bool operator ==(Rectangle a, Rectangle b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
        public static implicit operator RectangleF(Rectangle r) { return new RectangleF(r.X, r.Y, r.Width, r.Height); }
        public override bool Equals(object obj) { return obj is Rectangle && (Rectangle)obj == this; }
        /// <summary>
        /// The four values are shifted by 0, 8, 16 and 24 bits and XORed, so their bits overlap and
        /// different rectangles can share a hash; equal rectangles always hash alike.
        /// </summary>
        public override int GetHashCode() { return X ^ (Y << 8) ^ (Width << 16) ^ (Height << 24); }
    }
}
