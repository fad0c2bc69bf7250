/*
 * Adds nothing to the base ScrollBar's clamping and events.
 */
namespace AlveTra.PseudoInteractions
{
    public class HScrollBarAdv : ScrollBar
    {
    }
}
