using AlveTra.PseudoDrawing;

namespace AlveTra
{
    /// <summary>The colours of the app's theme.</summary>
    public static class XPTheme
    {
        /// <summary>The background of a highlighted row's cells.</summary>
        public static readonly Color SystemColors_CellBackground = Color.FromArgb(221, 235, 247);
    }
}
