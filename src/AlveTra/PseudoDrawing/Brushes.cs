/*
 * Named solid brushes: each property get builds a new SolidBrush from the Color of the same name,
 * so two reads never return the same object and no brush is shared between callers.
 */
namespace AlveTra.PseudoDrawing
{
    public static class Brushes
    {
        public static Brush Black { get { return new SolidBrush(Color.Black); } }
        public static Brush Blue { get { return new SolidBrush(Color.Blue); } }
        public static Brush DimGray { get { return new SolidBrush(Color.DimGray); } }
        public static Brush Gainsboro { get { return new SolidBrush(Color.Gainsboro); } }
        public static Brush Pink { get { return new SolidBrush(Color.Pink); } }
        public static Brush Red { get { return new SolidBrush(Color.Red); } }
        public static Brush White { get { return new SolidBrush(Color.White); } }
        public static Brush WhiteSmoke { get { return new SolidBrush(Color.WhiteSmoke); } }
    }
}
