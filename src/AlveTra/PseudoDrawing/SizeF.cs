/*
 * Holds a float width and height, which Size converts to implicitly; it defines no equality
 * operators of its own.
 */
namespace AlveTra.PseudoDrawing
{
    public struct SizeF
    {
        public float Width { get; set; }
        public float Height { get; set; }

        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }
}
