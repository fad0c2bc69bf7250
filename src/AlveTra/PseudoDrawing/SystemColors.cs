/*
 * Gives fixed colours: the control face is light grey, 240, 240, 240, and windows are white.
 */
namespace AlveTra.PseudoDrawing
{
    public static class SystemColors
    {
        public static Color Control { get { return Color.FromArgb(240, 240, 240); } }
        public static Color Window { get { return Color.White; } }
    }
}
