/*
 * Selects how shape edges are drawn; the triangle glyphs use AntiAlias.
 */
namespace AlveTra.PseudoDrawing
{
    public enum SmoothingMode
    {
        Default = 0,
        HighSpeed = 1,
        AntiAlias = 4
    }
}
