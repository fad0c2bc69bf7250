/*
 * Names a single 3D border style, RaisedInner, fixed at value 4.
 */
namespace AlveTra.PseudoDrawing
{
    public enum Border3DStyle
    {
        RaisedInner = 4
    }
}
