using AlveTra.PseudoInteractions;

namespace AlveTra.Screens
{
    /// <summary>
    /// Base of the views and of their composite parts (grid, chart, calendar, planners)
    /// </summary>
    public class UserControl : Control
    {
    }
}
