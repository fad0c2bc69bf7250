// Stand-in for the maker's project-file library Velvario.MPPPCL: the rows a view inserts, deletes, copies, cuts, pastes, indents, outdents and moves.
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// Row edits of a view. A task index counts the view's visible tasks (GetVisibleTasks), a resource index its resources;
    /// an index past the last means the end. Each edit is one undo step, after which the project is scheduled again and the
    /// view's lists take the new rows where the outline puts them.
    /// </summary>
    public partial class ViewData
    {
        #region Items of the grid
        /// <summary>The item of a grid row (null for the empty rows below the last).</summary>
        internal object ItemAt(int row)
        {
            ArrayList items = ItemsType == ClassType.Resource ? AllResources : GetAllTasks();
            return row >= 0 && row < items.Count ? items[row] : null;
        }

        /// <summary>The field of a column of the view's table.</summary>
        internal int FieldAt(int column)
        {
            return ((Column)Table.Columns[column]).FieldType;
        }

        internal string ItemText(object item, int field)
        {
            return item is Task ? ((Task)item).GetTaskFieldText(field, 255, mFile.Lang) : item is Resource ? ((Resource)item).GetResourceFieldText(field, 255, mFile.Lang) : "";
        }

        /// <summary>Sets an item's field from its text, if the field may be edited; an empty row gets a new item first.</summary>
        internal bool SetItemField(object item, int field, string text, object guid)
        {
            if (!MPPFile.IsFieldEditable(ItemsType, field, item, ScreenType, true))
                return false;
            if (item is Task)
                return ((Task)item).SetField(field, text, false, true, guid, false, false);
            return ((Resource)item).SetField(field, text, guid);
        }

        Task VisibleTask(int index)
        {
            List<Task> tasks = GetVisibleTasks();
            return index >= 0 && index < tasks.Count ? tasks[index] : null;
        }

        int PositionOf(Task before)
        {
            int at = before == null ? -1 : mFile.AllTasks.IndexOf(before);
            return at < 0 ? mFile.AllTasks.Count : Math.Max(1, at);
        }

        /// <summary>Takes the view's lists in step with the file: gone items leave them, the given new (or moved) items go before
        /// the next item of the file the list shows; the tasks' parents in this view follow the outline.</summary>
        void Sync(IEnumerable<object> added)
        {
            bool resources = ItemsType == ClassType.Resource;
            ArrayList all = resources ? mFile.AllResources : mFile.AllTasks;
            List<object> add = added.ToList();
            ArrayList[] lists = resources ? new[] { AllResources, m_allResourcesViewsSortFilter, AllItems } : new[] { AllTasks, m_allTasksViewsSortFilter, m_allTasksViewsSortFilterAutoFilter };
            foreach (ArrayList list in lists.Distinct())
            {
                list.RemoveAll(o => add.Contains(o) || !all.Contains(o) && !(o is Task && (((Task)o).UniqueID < 0 || ((Task)o).IsGroup)) && !(o is Resource && ((Resource)o).IsGroup));
                for (int i = add.Count - 1; i >= 0; i--)
                {
                    int at = all.IndexOf(add[i]), k = list.Count;
                    for (int j = at + 1; at >= 0 && j < all.Count && k == list.Count; j++)
                        k = list.IndexOf(all[j]) >= 0 ? list.IndexOf(all[j]) : k;
                    if (at >= 0)
                        list.Insert(k, add[i]);
                }
            }
            if (!resources)
                foreach (Task t in mFile.AllTasks)
                    t.ParentItem[Name] = t.ParentTask == mFile.ProjectTask && !AllTasks.Contains(mFile.ProjectTask) ? null : t.ParentTask;
        }

        T Edit<T>(object guid, Func<T> change, Func<T, IEnumerable<object>> added)
        {
            T result = mFile.Change(guid, change);
            Sync(added(result));
            return result;
        }
        #endregion

        #region Tasks
        public Task InsertTask(int index)
        {
            return InsertTask(index, null);
        }

        /// <summary>A new task above the visible task at the index, at its outline level.</summary>
        public Task InsertTask(int index, object guid)
        {
            int at = PositionOf(VisibleTask(index));
            return Edit(guid, () => mFile.InsertTaskAt(at, mFile.LevelAt(at), false), t => new[] { t });
        }

        /// <summary>A new task below a task and its subtasks, at its outline level.</summary>
        public Task InsertTask(Task after)
        {
            int at = mFile.AllTasks.IndexOf(after) + MPPFile.Branch(after).Count();
            return Edit(null, () => mFile.InsertTaskAt(at, after.OutlineLevel, false), t => new[] { t });
        }

        /// <summary>New tasks (blank rows, if asked) above the visible task at the index.</summary>
        public void InsertTasks(int index, int count, bool blank)
        {
            int at = PositionOf(VisibleTask(index));
            Edit(null, () => Enumerable.Range(0, count).Select(i => mFile.InsertTaskAt(at + i, mFile.LevelAt(at + i), blank)).ToList(), l => l);
        }

        /// <summary>A new task of a subproject: the first subtask of an inserted subproject, else the next task after a subproject's task.</summary>
        public Task InsertSubTask(Task above, bool blank)
        {
            int at = mFile.AllTasks.IndexOf(above) + (above.IsSubproject ? 1 : MPPFile.Branch(above).Count());
            return Edit(null, () =>
            {
                Task t = mFile.InsertTaskAt(at, above.OutlineLevel + (above.IsSubproject ? 1 : 0), blank);
                t.IsSubprojectTask = true;
                return t;
            }, t => new[] { t });
        }

        /// <summary>The summary of a recurring task above the visible task at the index, named as the task it replaces.</summary>
        public Task InsertRecurringSummaryTask(int index, RecurringTask recurringInfo, Task activeTask)
        {
            int at = PositionOf(VisibleTask(index));
            return Edit(null, () =>
            {
                Task t = mFile.InsertTaskAt(at, mFile.LevelAt(at), false);
                t.Name = activeTask == null ? "" : activeTask.Name;
                t.Notes = activeTask == null ? "" : activeTask.Notes;
                t.Recurring = new MPPBool(mFile, true);
                t.RecurringTask = recurringInfo;
                return t;
            }, t => new[] { t });
        }

        /// <summary>The occurrences of a recurring task under its summary, from the visible row at the index: one per date, each
        /// starting no earlier than its date, named as the summary with its number.</summary>
        public void InsertRecurringSubTasks(Task summaryTask, int index, ArrayList taskDates, RecurringTask recurringInfo, string duration, int nameOffset)
        {
            int at = PositionOf(VisibleTask(index));
            Edit(null, () =>
            {
                List<Task> added = new List<Task>();
                for (int i = 0; i < taskDates.Count; i++)
                {
                    Task t = mFile.InsertTaskAt(at + i, summaryTask.OutlineLevel + 1, false);
                    t.Name = summaryTask.Name + " " + (i + 1 + nameOffset);
                    t.Duration = MPXDuration.Parse(duration);
                    t.ConstraintType = new MPPConstraintType(mFile, ConstraintTypeEnum.StartNoEarlierThan);
                    t.ConstraintDate = Convert.ToDateTime(taskDates[i]);
                    added.Add(t);
                }
                return added;
            }, l => l);
        }

        public void DeleteTask(int index)
        {
            DeleteTasks(new ArrayList { VisibleTask(index) });
        }

        public void DeleteTask(Task task)
        {
            DeleteTasks(new ArrayList { task });
        }

        /// <summary>Deletes a task of a subproject.</summary>
        public void DeleteSubTask(Task task)
        {
            DeleteTasks(new ArrayList { task });
        }

        /// <summary>Deletes tasks with their subtasks, their links and their assignments.</summary>
        public void DeleteTasks(ArrayList tasks)
        {
            Edit(null, () => { mFile.RemoveTasks(tasks.OfType<Task>()); return 0; }, n => new object[0]);
        }

        public void CopyTask(int index)
        {
            CopyTasks(new ArrayList { VisibleTask(index) });
        }

        /// <summary>Keeps copies of the tasks (their typed fields, levels, resource names and the links among them) for pasting.</summary>
        public void CopyTasks(ArrayList tasks)
        {
            List<Task> from = tasks.OfType<Task>().Where(t => t != mFile.ProjectTask).OrderBy(t => mFile.AllTasks.IndexOf(t)).ToList();
            List<Task> copies = from.Select(t => CopyTask(t, new Task(mFile))).ToList();
            for (int i = 0; i < from.Count; i++)
                foreach (MPPRelation r in from[i].Predecessors.Where(r => from.Contains(r.RelTask)))
                    copies[i].Predecessors.Add(new MPPRelation { RelTask = copies[from.IndexOf(r.RelTask)], Type = r.Type, Lag = r.Lag });
            mFile.ClipboardTasks = copies;
        }

        public void CutTask(int index)
        {
            CutTasks(new ArrayList { VisibleTask(index) });
        }

        public void CutTasks(ArrayList tasks)
        {
            CopyTasks(tasks);
            DeleteTasks(tasks);
        }

        /// <summary>Inserts the copied tasks above the visible task at the index, their outline kept relative to that row's level.</summary>
        public void PasteTask(int index)
        {
            int at = PositionOf(VisibleTask(index));
            List<Task> copies = mFile.ClipboardTasks;
            Edit(null, () =>
            {
                int level = mFile.LevelAt(at);
                List<Task> added = copies.Select((c, i) => CopyTask(c, mFile.InsertTaskAt(at + i, level + c.OutlineLevel - copies[0].OutlineLevel, false))).ToList();
                for (int i = 0; i < copies.Count; i++)
                {
                    MPPRelationList links = new MPPRelationList();
                    links.AddRange(copies[i].Predecessors.Select(r => new MPPRelation { RelTask = added[copies.IndexOf(r.RelTask)], Type = r.Type, Lag = r.Lag }));
                    mFile.SetPredecessors(added[i], links);
                    mFile.SetResourceNames(added[i], copies[i].ResourceNames);
                }
                return added;
            }, l => l);
        }

        /// <summary>Moves a visible task (with its subtasks) below another visible task (to the top for -1).</summary>
        public void MoveTask(int index, int afterIndex)
        {
            Task task = VisibleTask(index), after = afterIndex < 0 ? null : VisibleTask(afterIndex);
            if (task != null)
                Edit(null, () => { mFile.MoveTaskAfter(task, after); return task; }, t => MPPFile.Branch(t));
        }

        /// <summary>Moves tasks (each with its subtasks) in by levels, at most one level below the task above.</summary>
        public bool IndentTasks(List<Task> tasks, int levels)
        {
            return Edit(null, () => mFile.ShiftLevels(tasks, levels), b => new object[0]);
        }

        /// <summary>Moves tasks (each with its subtasks) out by levels; the tasks that followed at the old level become their subtasks.</summary>
        public bool OutdentTasks(List<Task> tasks, int levels)
        {
            return Edit(null, () => mFile.ShiftLevels(tasks, -levels), b => new object[0]);
        }

        static Task CopyTask(Task from, Task to)
        {
            to.Name = from.Name;
            to.Notes = from.Notes;
            to.Hyperlink = from.Hyperlink;
            to.HyperlinkHref = from.HyperlinkHref;
            to.OutlineLevel = from.OutlineLevel;
            to.Duration = new MPXDuration(from.Duration.Duration, from.Duration.Type);
            to.Start = from.Start;
            to.Finish = from.Finish;
            to.Milestone = new MPPBool(to.ParentFile, from.Milestone.Bool);
            to.Active = new MPPBool(to.ParentFile, from.Active.Bool);
            to.PercentComplete = new MPPPercent(to.ParentFile, from.PercentComplete.Percent);
            to.ConstraintType = new MPPConstraintType(to.ParentFile, from.ConstraintType.Type);
            to.ConstraintDate = from.ConstraintDate;
            to.TaskMode = new MPPTaskMode { TaskMode = from.TaskMode.TaskMode };
            to.Deadline = from.Deadline;
            to.BaselineDuration = from.BaselineDuration;
            to.ResourceNames = from.ResourceNames;
            to.BoardStatus = from.BoardStatus;
            to.Sprint = from.Sprint;
            return to;
        }
        #endregion

        #region Resources
        /// <summary>A new resource above the resource at the index.</summary>
        public Resource InsertResource(int index)
        {
            return Edit(null, () => mFile.InsertResourceAt(ResourcePosition(index)), r => new[] { r });
        }

        public ArrayList InsertResources(int index, int count)
        {
            int at = ResourcePosition(index);
            return Edit(null, () => new ArrayList(Enumerable.Range(0, count).Select(i => mFile.InsertResourceAt(at + i))), l => l.Cast<object>());
        }

        int ResourcePosition(int index)
        {
            int at = index >= 0 && index < AllResources.Count ? mFile.AllResources.IndexOf(AllResources[index]) : -1;
            return at < 0 ? mFile.AllResources.Count : at;
        }

        public void DeleteResource(int index)
        {
            DeleteResources(new ArrayList { index >= 0 && index < AllResources.Count ? AllResources[index] : null });
        }

        /// <summary>Deletes resources and their assignments.</summary>
        public void DeleteResources(ArrayList resources)
        {
            Edit(null, () => { mFile.RemoveResources(resources.OfType<Resource>()); return 0; }, n => new object[0]);
        }

        public void CopyResource(int index)
        {
            CopyResources(new ArrayList { index >= 0 && index < AllResources.Count ? AllResources[index] : null });
        }

        /// <summary>Keeps copies of the resources (their typed fields, not their assignments) for pasting.</summary>
        public void CopyResources(ArrayList resources)
        {
            mFile.ClipboardResources = resources.OfType<Resource>().Select(r => CopyResource(r, new Resource(mFile))).ToList();
        }

        public void CutResource(int index)
        {
            CutResources(new ArrayList { index >= 0 && index < AllResources.Count ? AllResources[index] : null });
        }

        public void CutResources(ArrayList resources)
        {
            CopyResources(resources);
            DeleteResources(resources);
        }

        /// <summary>Inserts the copied resources above the resource at the index.</summary>
        public void PasteResource(int index)
        {
            int at = ResourcePosition(index);
            List<Resource> copies = mFile.ClipboardResources;
            Edit(null, () => copies.Select((c, i) => CopyResource(c, mFile.InsertResourceAt(at + i))).ToList(), l => l);
        }

        static Resource CopyResource(Resource from, Resource to)
        {
            to.Name = from.Name;
            to.Initials = from.Initials;
            to.Group = from.Group;
            to.Notes = from.Notes;
            to.EmailAddress = from.EmailAddress;
            to.MaterialLabel = from.MaterialLabel;
            to.MaxUnits = new MPPPercent(to.ParentFile, from.MaxUnits.Percent);
            to.Type = new MPPResourceType { ResourceType = from.Type.ResourceType };
            to.ResourceCalendar = from.ResourceCalendar;
            return to;
        }
        #endregion
    }
}
