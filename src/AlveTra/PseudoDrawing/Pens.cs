/*
 * Supplies one-pixel-wide pens of named colours. Each getter builds a new Pen, so a caller may
 * change its width or dash style without affecting other callers.
 */
namespace AlveTra.PseudoDrawing
{
    public static class Pens
    {
        public static Pen Black { get { return new Pen(Color.Black); } }
        public static Pen Blue { get { return new Pen(Color.Blue); } }
        public static Pen Gray { get { return new Pen(Color.Gray); } }
        public static Pen LightGray { get { return new Pen(Color.LightGray); } }
        public static Pen Red { get { return new Pen(Color.Red); } }
        public static Pen Silver { get { return new Pen(Color.Silver); } }
        public static Pen White { get { return new Pen(Color.White); } }
    }
}
