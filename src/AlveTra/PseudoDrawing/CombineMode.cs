/*
 * Ways to combine a clip region with the current one; Replace only.
 */
namespace AlveTra.PseudoDrawing
{
    public enum CombineMode
    {
        Replace = 0
    }
}
