using System.Collections.Generic;
using Task = Velvario.MPPPCL.Mpp.Task;

namespace AlveTra.BubbleView.Grouping
{
    /// <summary>
    /// The grouping by resource: a resource's bubble carries the resource's own dates, progress and cost
    /// (set when the bubble is made), not a roll-up of the tasks under it.
    /// </summary>
    public class ResourcesGrouping : AbstractGrouping
    {
        public ResourcesGrouping(string uniqueId, int id, string name, int field) : base(uniqueId, id, name, field)
        {
        }

        protected override void RollUp(Task groupTask, List<Task> members)
        {
        }
    }
}
