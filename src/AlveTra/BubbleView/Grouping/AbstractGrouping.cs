using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Task = Velvario.MPPPCL.Mpp.Task;

namespace AlveTra.BubbleView.Grouping
{
    /// <summary>
    /// A way of grouping the bubble view: every group becomes a group bubble (a task made for the view)
    /// and the tasks of the group hang under it.
    /// </summary>
    public abstract class AbstractGrouping
    {
        public readonly string UniqueId, Name;
        public readonly int Id, Field;
        public bool IsRiskGrouping;
        protected readonly List<Group> m_Groups = new List<Group>();

        protected AbstractGrouping(string uniqueId, int id, string name, int field)
        {
            UniqueId = uniqueId;
            Id = id;
            Name = name;
            Field = field;
        }

        public void AddGroup(Group group)
        {
            m_Groups.Add(group);
        }

        /// <summary>
        /// The group bubbles, each followed by its tasks. A task goes to the first group that accepts it;
        /// tasks no group accepts, and the project summary, are left out.
        /// </summary>
        public List<Task> PerformGrouping(MPPFile file, List<Task> tasks)
        {
            List<Task> result = new List<Task>();
            HashSet<Task> placed = new HashSet<Task>();
            for (int i = 0; i < m_Groups.Count; i++) {
                Group group = m_Groups[i];
                List<Task> members = tasks.Where(t => t != file.ProjectTask && !placed.Contains(t) && group.Predicate(t)).ToList();
                Task groupTask = new Task(file) {
                    UniqueID = -(i + 1), Name = group.Name, IsGroup = true,
                    Summary = new MPPBool(file, true), GroupBySummary = new MPPBool(file, true),
                    Start = file.ProjectTask.Start, Finish = file.ProjectTask.Start
                };
                groupTask.ParentItem["Bubble View"] = null;
                group.OnCreateGroupTask?.Invoke(groupTask);
                if (members.Count > 0) {
                    RollUp(groupTask, members);
                } else {
                    group.OnInitEmptyGroupTask?.Invoke(groupTask);
                }
                groupTask.ChildTasks.AddRange(members);
                groupTask.Duration = new MPXDuration(groupTask.GetCalendar().GetWork(groupTask.Start, groupTask.Finish) / 480, (int)UnitsTypes.Day);
                result.Add(groupTask);
                foreach (Task t in members) {
                    t.ParentItem["Bubble View"] = groupTask;
                    placed.Add(t);
                    result.Add(t);
                }
            }
            return result;
        }

        /// <summary>The group bubble spans its tasks, with their cost and their duration-weighted progress.</summary>
        protected virtual void RollUp(Task groupTask, List<Task> members)
        {
            groupTask.Start = members.Min(t => t.Start);
            groupTask.Finish = members.Max(t => t.Finish);
            double minutes = members.Sum(t => t.Duration.TotalMinutes);
            decimal percent = minutes > 0 ? (decimal)(members.Sum(t => t.Duration.TotalMinutes * (double)t.PercentComplete.Percent) / minutes) : members.Average(t => t.PercentComplete.Percent);
            groupTask.PercentComplete = new MPPPercent(groupTask.ParentFile, Math.Round(percent));
            groupTask.Cost = new MPPCost(groupTask.ParentFile, members.Sum(t => t.Cost.Cost));
        }
    }
}
