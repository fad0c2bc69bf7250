/*
 * Declares a ScrollBar subclass that adds no members, so it behaves exactly as ScrollBar.
 */
namespace AlveTra.PseudoInteractions
{
    public class VScrollBarAdv : ScrollBar
    {
    }
}
