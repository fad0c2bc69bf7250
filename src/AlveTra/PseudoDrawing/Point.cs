/*
 * Holds an integer point with value equality and an implicit conversion to PointF.
 */
namespace AlveTra.PseudoDrawing
{
    public struct Point
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Offset changes the copy it is called on, so calling it on a point read from a property
        /// leaves the stored point unchanged.
        /// </summary>
        public void Offset(int dx, int dy)
        {
            X += dx;
            Y += dy;
        }

        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public static implicit operator PointF(Point p) { return new PointF(p.X, p.Y); }
        public override bool Equals(object obj) { return obj is Point && (Point)obj == this; }
        /// <summary>
        /// X is mixed with Y shifted 16 bits; for example, (1, 2) gives 1 ^ 131072 = 131073.
        /// </summary>
        public override int GetHashCode() { return X ^ (Y << 16); }
    }
}
