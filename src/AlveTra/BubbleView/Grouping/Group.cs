using System;
using Task = Velvario.MPPPCL.Mpp.Task;

namespace AlveTra.BubbleView.Grouping
{
    /// <summary>
    /// One group of a bubble view grouping: the tasks the predicate accepts gather under a group bubble.
    /// </summary>
    public class Group
    {
        public string Name;
        public Func<Task, bool> Predicate;
        /// <summary>Gives the group's bubble the group's field value.</summary>
        public Action<Task> OnCreateGroupTask;
        /// <summary>Sets up the bubble of a group no task is in.</summary>
        public Action<Task> OnInitEmptyGroupTask;
    }
}
