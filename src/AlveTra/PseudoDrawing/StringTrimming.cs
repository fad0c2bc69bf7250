/*
 * Sets how text that overflows its rectangle is cut; new formats use Character.
 */
namespace AlveTra.PseudoDrawing
{
    public enum StringTrimming
    {
        Character = 1,
        Word = 2,
        EllipsisCharacter = 3
    }
}
