namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// A control that other parts are placed on
    /// </summary>
    public class Panel : Control
    {
    }
}
