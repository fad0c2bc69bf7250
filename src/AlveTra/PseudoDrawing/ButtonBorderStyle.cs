/*
 * A border style enumeration whose single member, Solid, has value 4.
 */
namespace AlveTra.PseudoDrawing
{
    public enum ButtonBorderStyle
    {
        Solid = 4
    }
}
