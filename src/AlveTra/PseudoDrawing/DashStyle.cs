/*
 * Pen dash styles: solid or dotted, with Dot given value 2.
 */
namespace AlveTra.PseudoDrawing
{
    public enum DashStyle
    {
        Solid = 0,
        Dot = 2
    }
}
