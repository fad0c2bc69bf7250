/*
 * Holds a float point whose Offset shifts X and Y in place; as with any struct, offsetting a copy
 * leaves the original unchanged.
 */
namespace AlveTra.PseudoDrawing
{
    public struct PointF
    {
        public float X { get; set; }
        public float Y { get; set; }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void Offset(float dx, float dy)
        {
            X += dx;
            Y += dy;
        }
    }
}
