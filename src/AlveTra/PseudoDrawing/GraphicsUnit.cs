/*
 * Font size units; Font converts every non-Pixel size from points.
 */
namespace AlveTra.PseudoDrawing
{
    public enum GraphicsUnit
    {
        Pixel = 2,
        Point = 3
    }
}
