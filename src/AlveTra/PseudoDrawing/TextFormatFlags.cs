/*
 * Bit flags for DrawText; Left and Top are zero, so they apply whenever no alignment bit is set.
 */
namespace AlveTra.PseudoDrawing
{
    [System.Flags]
    public enum TextFormatFlags
    {
        Left = 0,
        Top = 0,
        HorizontalCenter = 1,
        Right = 2,
        WordBreak = 0x10,
        NoPrefix = 0x800,
        NoPadding = 0x10000000
    }
}
