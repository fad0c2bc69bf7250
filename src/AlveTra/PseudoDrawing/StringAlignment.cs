/*
 * Places text at the start, middle or end of an axis.
 */
namespace AlveTra.PseudoDrawing
{
    public enum StringAlignment
    {
        Near = 0,
        Center = 1,
        Far = 2
    }
}
