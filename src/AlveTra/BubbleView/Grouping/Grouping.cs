namespace AlveTra.BubbleView.Grouping
{
    /// <summary>A grouping of the bubble view by one task field.</summary>
    public class Grouping : AbstractGrouping
    {
        public Grouping(string uniqueId, int id, string name, int field) : base(uniqueId, id, name, field)
        {
        }
    }
}
