/*
 * Layout options combined as bits; TextRenderer sets NoWrap unless word breaking is requested.
 */
namespace AlveTra.PseudoDrawing
{
    [System.Flags]
    public enum StringFormatFlags
    {
        NoWrap = 0x1000,
        LineLimit = 0x2000,
        NoClip = 0x4000
    }
}
