// Stand-in for the maker's project-file library Velvario.MPPPCL: editing the project (scheduling, critical path, structure, copied rows, undo state).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Velvario.MPPPCL.Mpp.UndoRedo;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    public partial class MPPFile
    {
        UndoManager mUndoManager;
        public UserActivityHistory UserActivityHistory = new UserActivityHistory();
        /// <summary>Set while the project is edited together through a collaboration server: local task edits are sent there.</summary>
        public Action<Task, int, string> TaskSetFieldAction;
        /// <summary>Shows the message of a refused predecessors text (set by the host).</summary>
        public Action<string> ShowPredecessorsExceptionMessageForTasks;
        /// <summary>Copies of the last copied (or cut) task and resource rows.</summary>
        internal List<Task> ClipboardTasks = new List<Task>();
        internal List<Resource> ClipboardResources = new List<Resource>();

        public UndoManager undoManager
        {
            get { return mUndoManager ?? (mUndoManager = new UndoManager(this)); }
        }

        public bool HasPasteTasks()
        {
            return ClipboardTasks.Count > 0;
        }

        public bool HasPasteResources()
        {
            return ClipboardResources.Count > 0;
        }

        #region Scheduling
        /// <summary>
        /// Schedules the project forward: each automatic task starts as soon as the links of it and of its summaries and its
        /// constraint allow, from the project start; summaries roll up. Late finishes then give each task its slack, and a task
        /// without slack is critical. Last the assignments follow their tasks.
        /// </summary>
        internal void Reschedule()
        {
            DateTime projectStart = GetProjectCalendar().getNextWorkingDate(ProjectHeader.StartDate);
            List<Task> leaves = AllTasks.Cast<Task>().Where(t => t.ChildTasks.Count == 0 && t != ProjectTask && !t.IsNull).ToList();
            for (int pass = 0; pass <= leaves.Count; pass++)
            {
                bool changed = false;
                foreach (Task t in leaves.Where(x => !x.IsManual))
                {
                    MPXCalendar cal = t.GetCalendar();
                    double dur = t.Duration.TotalMinutes;
                    DateTime start = projectStart, c = t.ConstraintDate;
                    foreach (MPPRelation r in Links(t, true))
                    {
                        bool fromFinish = r.Type == RelationEnum.FinishStart || r.Type == RelationEnum.FinishFinish;
                        DateTime d = Lag(cal, fromFinish ? r.RelTask.Finish : r.RelTask.Start, r.Lag.TotalMinutes);
                        if (r.Type == RelationEnum.FinishFinish || r.Type == RelationEnum.StartFinish)
                            d = SubWork(cal, d, dur);
                        if (d > start)
                            start = d;
                    }
                    switch (t.ConstraintType.Type)
                    {
                        case ConstraintTypeEnum.StartNoEarlierThan: if (c > start) start = c; break;
                        case ConstraintTypeEnum.MustStartOn: start = c; break;
                        case ConstraintTypeEnum.FinishNoEarlierThan: c = SubWork(cal, c, dur); if (c > start) start = c; break;
                        case ConstraintTypeEnum.MustFinishOn: start = SubWork(cal, c, dur); break;
                    }
                    if (dur > 0)
                        start = cal.getNextWorkingDate(start);
                    DateTime finish = dur > 0 ? FinishOf(t, start, dur) : start;
                    changed |= start != t.Start || finish != t.Finish;
                    t.Start = start;
                    t.Finish = finish;
                }
                BuildOutline();
                if (!changed)
                    break;
            }
            CriticalPath(leaves);
            SetStatuses();
            reprocessResourceData();
        }

        /// <summary>The finish of a task's working minutes from a start, its split gaps (MPPFile.TaskSplits) not worked.</summary>
        internal DateTime FinishOf(Task task, DateTime start, double minutes)
        {
            MPXCalendar cal = task.GetCalendar();
            DateTime finish = cal.AddWork(start, minutes);
            foreach (MPXTaskSplit gap in TaskSplits.Where(g => g.TaskId == task.UniqueID).OrderBy(g => g.Start))
                if (gap.Start < finish && gap.Finish > start)
                    finish = cal.AddWork(finish, cal.GetWork(gap.Start < start ? start : gap.Start, gap.Finish));
            return finish;
        }

        /// <summary>The working minutes of a task from its start to a finish, less its split gaps.</summary>
        internal double WorkOf(Task task, DateTime finish)
        {
            MPXCalendar cal = task.GetCalendar();
            return cal.GetWork(task.Start, finish) - TaskSplits.Where(g => g.TaskId == task.UniqueID && g.Start < finish && g.Finish > task.Start)
                .Sum(g => cal.GetWork(g.Start < task.Start ? task.Start : g.Start, g.Finish > finish ? finish : g.Finish));
        }

        /// <summary>Late finishes backward from the project finish; total and free slack; critical when no slack is left.</summary>
        void CriticalPath(List<Task> leaves)
        {
            DateTime projectFinish = leaves.Count == 0 ? ProjectTask.Finish : leaves.Max(t => t.Finish);
            Dictionary<Task, DateTime> late = leaves.ToDictionary(t => t, t => projectFinish);
            for (int pass = 0; pass <= leaves.Count; pass++)
            {
                bool changed = false;
                foreach (Task t in leaves)
                {
                    MPXCalendar cal = t.GetCalendar();
                    DateTime lf = projectFinish;
                    foreach (MPPRelation r in Links(t, false))
                    {
                        foreach (Task s in Leaves(r.RelTask).Where(late.ContainsKey))
                        {
                            bool toStart = r.Type == RelationEnum.FinishStart || r.Type == RelationEnum.StartStart;
                            DateTime d = Lag(cal, toStart ? SubWork(s.GetCalendar(), late[s], s.Duration.TotalMinutes) : late[s], -r.Lag.TotalMinutes);
                            if (r.Type == RelationEnum.StartStart || r.Type == RelationEnum.StartFinish)
                                d = cal.AddWork(d, t.Duration.TotalMinutes);
                            if (d < lf)
                                lf = d;
                        }
                    }
                    changed |= lf != late[t];
                    late[t] = lf;
                }
                if (!changed)
                    break;
            }
            foreach (Task t in leaves)
            {
                MPXCalendar cal = t.GetCalendar();
                double slack = Between(cal, t.Finish, late[t]), free = slack;
                foreach (MPPRelation r in t.Successors)
                {
                    bool fromFinish = r.Type == RelationEnum.FinishStart || r.Type == RelationEnum.FinishFinish;
                    bool toStart = r.Type == RelationEnum.FinishStart || r.Type == RelationEnum.StartStart;
                    free = Math.Min(free, Between(cal, Lag(cal, fromFinish ? t.Finish : t.Start, r.Lag.TotalMinutes), toStart ? r.RelTask.Start : r.RelTask.Finish));
                }
                t.TotalSlack = new MPXDuration(slack / 480, (int)UnitsTypes.Day);
                t.FreeSlack = new MPXDuration(Math.Max(0, free) / 480, (int)UnitsTypes.Day);
                t.Critical.Bool = slack <= 0;
            }
            foreach (Task t in AllTasks.Cast<Task>().Reverse().Where(x => x.ChildTasks.Any(c => !c.IsNull)))
            {
                List<Task> children = t.ChildTasks.Where(c => !c.IsNull).ToList();
                t.TotalSlack = children.OrderBy(c => c.TotalSlack.TotalMinutes).First().TotalSlack;
                t.FreeSlack = children.OrderBy(c => c.FreeSlack.TotalMinutes).First().FreeSlack;
                t.Critical.Bool = children.Any(c => c.Critical.Bool);
            }
        }

        /// <summary>The links of a task and of its summaries (predecessors or successors), leaving out links inside its own branch.</summary>
        IEnumerable<MPPRelation> Links(Task task, bool predecessors)
        {
            for (Task a = task; a != null; a = a.ParentTask)
                foreach (MPPRelation r in predecessors ? a.Predecessors : a.Successors)
                    if (!IsInBranch(r.RelTask, task) && !IsInBranch(task, r.RelTask))
                        yield return r;
        }

        /// <summary>Whether a task is the other task or one of its subtasks.</summary>
        static bool IsInBranch(Task task, Task top)
        {
            for (Task t = task; t != null; t = t.ParentTask)
                if (t == top)
                    return true;
            return false;
        }

        static IEnumerable<Task> Leaves(Task task)
        {
            return task.ChildTasks.Count == 0 ? new[] { task } : task.ChildTasks.SelectMany(Leaves);
        }

        /// <summary>A task and its subtasks, in outline order.</summary>
        internal static IEnumerable<Task> Branch(Task task)
        {
            return new[] { task }.Concat(task.ChildTasks.SelectMany(Branch));
        }

        /// <summary>A moment moved by a lag of working minutes (back when negative).</summary>
        static DateTime Lag(MPXCalendar cal, DateTime date, double minutes)
        {
            return minutes >= 0 ? (minutes == 0 ? date : cal.AddWork(date, minutes)) : SubWork(cal, date, -minutes);
        }

        /// <summary>The moment that many working minutes before the given one.</summary>
        static DateTime SubWork(MPXCalendar cal, DateTime end, double minutes)
        {
            if (minutes <= 0)
                return end;
            DateTime from = end;
            while (cal.GetWork(from, end) < minutes && from > end.AddYears(-20))
                from = from.AddDays(-7);
            return cal.AddWork(from, cal.GetWork(from, end) - minutes);
        }

        /// <summary>Working minutes from one moment to another (negative when the second is earlier).</summary>
        static double Between(MPXCalendar cal, DateTime from, DateTime to)
        {
            return to >= from ? cal.GetWork(from, to) : -cal.GetWork(to, from);
        }

        /// <summary>Brings the assignments to their tasks' dates and % complete (actual work), the tasks' work to their assignments', and each resource's rows and overallocation up to date.</summary>
        public void reprocessResourceData()
        {
            foreach (Task t in AllTasks.Cast<Task>().Reverse())
            {
                foreach (ResourceAssignment a in t.ResourceAssignments)
                {
                    a.Start = t.Start;
                    a.Finish = t.Finish;
                    a.ActualWork = new MPPWork(this, a.Work.Work * (double)t.PercentComplete.Percent / 100, a.Resource);
                }
                double work = t.ChildTasks.Count > 0 ? t.ChildTasks.Sum(c => c.Work == null ? 0 : c.Work.Work) : t.ResourceAssignments.Sum(a => a.Work.Work);
                t.Work = new MPPWork(this, work, null);
                t.RemainingWork = new MPPWork(this, work * (double)(1 - t.PercentComplete.Percent / 100), null);
            }
            foreach (Resource r in AllResources)
                r.CalculateRollups(true);
        }

        /// <summary>Refuses links that cannot be: to the task itself, between a summary and its own subtask, or round in a loop.</summary>
        internal void CheckLinks(Task task, MPPRelationList predecessors)
        {
            foreach (MPPRelation r in predecessors)
            {
                if (IsInBranch(r.RelTask, task) || IsInBranch(task, r.RelTask))
                    throw new MPPPredecessorsException(r.RelTask == task ? "kPredecessors_Self" : "kPredecessors_Summary", r.RelTask.ID.ToString());
                if (DependsOn(r.RelTask, task, new HashSet<Task>()))
                    throw new MPPPredecessorsException("kPredecessors_Circular", r.RelTask.ID.ToString());
            }
        }

        /// <summary>Whether a task (through its and its summaries' predecessors) waits for another.</summary>
        bool DependsOn(Task task, Task other, HashSet<Task> seen)
        {
            if (!seen.Add(task))
                return false;
            if (IsInBranch(task, other))
                return true;
            return Links(task, true).Any(r => DependsOn(r.RelTask, other, seen));
        }
        #endregion

        #region Structure
        /// <summary>Runs a change of the project as one undo step (one per group), then numbers and schedules the project again.</summary>
        internal T Change<T>(object group, Func<T> change)
        {
            undoManager.Register(group, Capture);
            T result = change();
            Renumber();
            Reschedule();
            return result;
        }

        /// <summary>IDs follow the outline order (the project summary task is 0, resources count from 1); no task is more than one level below the task above.</summary>
        internal void Renumber()
        {
            TasksIDs.Clear();
            int above = 0;
            for (int i = 0; i < AllTasks.Count; i++)
            {
                Task t = (Task)AllTasks[i];
                if (i > 0)
                    above = t.OutlineLevel = Math.Max(1, Math.Min(t.OutlineLevel, above + 1));
                t.ID = i;
                TasksIDs[i] = t;
            }
            for (int i = 0; i < AllResources.Count; i++)
                ((Resource)AllResources[i]).ID = i + 1;
            BuildOutline();
        }

        /// <summary>A new task of one day from the project start, put at a place of the outline at an outline level.</summary>
        internal Task InsertTaskAt(int at, int level, bool blank)
        {
            Task task = NewTask();
            task.IsNull = blank;
            task.OutlineLevel = level;
            AllTasks.Insert(Math.Max(1, Math.Min(at, AllTasks.Count)), task);
            Renumber();
            return task;
        }

        /// <summary>The outline level a task inserted at a place takes: that of the task it goes above, else of the last task.</summary>
        internal int LevelAt(int at)
        {
            return at < AllTasks.Count && at > 0 ? ((Task)AllTasks[at]).OutlineLevel : AllTasks.Count > 1 ? ((Task)AllTasks[AllTasks.Count - 1]).OutlineLevel : 1;
        }

        /// <summary>Deletes tasks with their subtasks, their links and their assignments.</summary>
        internal void RemoveTasks(IEnumerable<Task> tasks)
        {
            foreach (Task d in tasks.Where(t => t != ProjectTask && AllTasks.Contains(t)).SelectMany(Branch).Distinct().ToList())
            {
                SetPredecessors(d, new MPPRelationList());
                foreach (MPPRelation s in d.Successors)
                    s.RelTask.Predecessors.RemoveAll(p => p.RelTask == d);
                d.Successors.Clear();
                foreach (ResourceAssignment a in d.ResourceAssignments.Where(a => a.Resource != null))
                    a.Resource.ResourceAssignments.Remove(a);
                AllTasks.Remove(d);
                TasksUniqueIDs.Remove(d.UniqueID);
            }
            Renumber();
        }

        /// <summary>Deletes resources and their assignments (the tasks' resource names follow).</summary>
        internal void RemoveResources(IEnumerable<Resource> resources)
        {
            foreach (Resource r in resources.ToList())
            {
                foreach (ResourceAssignment a in r.ResourceAssignments)
                {
                    a.Task.ResourceAssignments.Remove(a);
                    a.Task.ResourceNames = string.Join(";", a.Task.ResourceAssignments.Select(x => new MPPTextItem { Name = x.ResourceName, Units = x.Units }.ToString()));
                }
                AllResources.Remove(r);
            }
            Renumber();
        }

        /// <summary>A new resource put before the resource at a place (at the end past the last).</summary>
        internal Resource InsertResourceAt(int at)
        {
            Resource r = new Resource(this) { UniqueID = mNextResourceUniqueID++ };
            AllResources.Insert(Math.Max(0, Math.Min(at, AllResources.Count)), r);
            Renumber();
            return r;
        }

        /// <summary>Moves tasks, each with its subtasks, by a number of outline levels: in by at most one level below the task above, out to level 1 at most.</summary>
        internal bool ShiftLevels(List<Task> tasks, int levels)
        {
            bool changed = false;
            foreach (Task t in tasks.Where(x => x != ProjectTask && AllTasks.Contains(x)).OrderBy(x => AllTasks.IndexOf(x)))
            {
                int above = ((Task)AllTasks[AllTasks.IndexOf(t) - 1]).OutlineLevel;
                int delta = Math.Max(1, Math.Min(t.OutlineLevel + levels, above + 1)) - t.OutlineLevel;
                foreach (Task d in Branch(t).ToList())
                    d.OutlineLevel += delta;
                changed |= delta != 0;
                Renumber();
            }
            return changed;
        }

        /// <summary>Moves a task with its subtasks to just below another (to the top when null), at most one level below it.</summary>
        internal void MoveTaskAfter(Task task, Task after)
        {
            List<Task> block = Branch(task).ToList();
            if (after != null && block.Contains(after))
                return;
            foreach (Task t in block)
                AllTasks.Remove(t);
            int at = after == null ? 1 : AllTasks.IndexOf(after) + 1;
            int delta = Math.Min(task.OutlineLevel, (after == null ? 0 : after.OutlineLevel) + 1) - task.OutlineLevel;
            foreach (Task t in block)
            {
                t.OutlineLevel += delta;
                AllTasks.Insert(at++, t);
            }
            Renumber();
        }
        #endregion

        #region Undo state
        /// <summary>The state of the whole project (its tasks, resources and assignments, their lists, the task splits); the action puts it back.</summary>
        internal Action Capture()
        {
            List<object> tasks = AllTasks.ToList(), resources = AllResources.ToList();
            List<object> items = tasks.Concat(resources).Concat(tasks.Cast<Task>().SelectMany(t => t.ResourceAssignments)).ToList();
            List<object[]> states = items.Select(o => Fields(o).Select(f => CopyValue(f.GetValue(o))).ToArray()).ToList();
            int nextTask = mNextTaskUniqueID, nextResource = mNextResourceUniqueID;
            List<MPXTaskSplit> splits = TaskSplits.ToList();
            return () =>
            {
                TaskSplits.Clear();
                TaskSplits.AddRange(splits);
                AllTasks.Clear();
                AllTasks.AddRange(tasks);
                AllResources.Clear();
                AllResources.AddRange(resources);
                for (int i = 0; i < items.Count; i++)
                {
                    FieldInfo[] fields = Fields(items[i]);
                    for (int j = 0; j < fields.Length; j++)
                        fields[j].SetValue(items[i], CopyValue(states[i][j]));
                }
                mNextTaskUniqueID = nextTask;
                mNextResourceUniqueID = nextResource;
                TasksUniqueIDs.Clear();
                foreach (Task t in AllTasks)
                    TasksUniqueIDs[t.UniqueID] = t;
                Renumber();
                reprocessResourceData();
            };
        }

        static FieldInfo[] Fields(object o)
        {
            return o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        static readonly MethodInfo ShallowCopy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>A copy of a value that is changed in place (flags, percents, modes, lists, the per-view style tables); others are shared.</summary>
        static object CopyValue(object v)
        {
            if (v is MPPBool || v is MPPPercent || v is MPPTaskMode || v is MPPResourceType)
                return ShallowCopy.Invoke(v, null);
            if (v is MPPRelationList)
            {
                MPPRelationList list = new MPPRelationList();
                list.AddRange((MPPRelationList)v);
                return list;
            }
            if (v is List<ResourceAssignment>)
                return new List<ResourceAssignment>((List<ResourceAssignment>)v);
            if (v is List<string>)
                return new List<string>((List<string>)v);
            if (v is Hashtable)
            {
                Hashtable h = new Hashtable();
                foreach (KeyValuePair<object, object> kv in (Hashtable)v)
                {
                    Format f = kv.Value as Format;
                    h[kv.Key] = f == null ? kv.Value : new Format { TextStyles = new Dictionary<int, TextStyleEx>(f.TextStyles), BarStyles = f.BarStyles.Clone(), Rows = f.Rows };
                }
                return h;
            }
            return v;
        }
        #endregion
    }
}
