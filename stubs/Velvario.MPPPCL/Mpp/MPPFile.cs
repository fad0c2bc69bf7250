// Stand-in for the maker's project-file library Velvario.MPPPCL: the project file (its tasks, resources, assignments and calendars).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>A custom field definition (enterprise or local).</summary>
    public class CustomField
    {
        public enum CustomAttributes
        {
            None, Lookup, Formula
        }

        public CustomAttributes CustomAttribute;
        public GraphicalIndicators Indicators;
    }

    public static class MPPFields
    {
        /// <summary>Whether a field id is an enterprise custom field (their ids start at 0x8000).</summary>
        public static bool IsECF(int field)
        {
            return field >= 0x8000 && field != (int)kMPP_Field.Collapsed && field != (int)kMPP_Field.None;
        }

        /// <summary>A task field's value (the cost field: the task's cost).</summary>
        public static object GetTaskPropertyValue(int field, Task task)
        {
            return field == (int)kMPP_Field.Cost ? task.Cost : null;
        }
    }

    /// <summary>
    /// One open project. A new file holds the project summary task (unique ID 0), the Standard base calendar and the
    /// project's options; a host builds the schedule with AddTaskAtEnd and the tasks' SetField.
    /// </summary>
    public partial class MPPFile
    {
        public delegate void LoadProgressChangedDelegate(int _NewValue);

        public static DateTime MinAllowedDate { get { return new DateTime(1984, 1, 1); } }
        public static DateTime MaxAllowedDate { get { return new DateTime(2149, 12, 31); } }

        public ProjectHeader ProjectHeader = new ProjectHeader();
        public Task ProjectTask;
        public Task FocusedTask;
        public string mFileName = "";
        public bool IsDashboardFile;
        public Lang Lang = new Lang();
        public MPPDatePattern DatePattern;
        public OptionsViewDate OptionsViewDate = new OptionsViewDate();
        public DateTimeSettings DateTimeSettings = new DateTimeSettings();
        public NumberFormatInfo CurrencyFormat = (NumberFormatInfo)CultureInfo.GetCultureInfo("en-US").NumberFormat.Clone();
        /// <summary>All tasks in outline order, the project summary task first.</summary>
        public ArrayList AllTasks = new ArrayList();
        public ArrayList AllResources = new ArrayList();
        public ArrayList BaseCalendars = new ArrayList(), Calendars = new ArrayList();
        public List<MPXTaskSplit> TaskSplits = new List<MPXTaskSplit>();
        /// <summary>The titles of the task fields.</summary>
        public TaskFields TaskFields
        {
            get { TaskFields f = new TaskFields(); f.AddRange(Column_Titles.TASK_COLUMNS.Values); return f; }
        }
        /// <summary>Tasks by ID and by unique ID.</summary>
        public Hashtable TasksIDs = new Hashtable(), TasksUniqueIDs = new Hashtable();
        /// <summary>Custom field definitions and enterprise field titles, by field id.</summary>
        public Hashtable Task_Custom_Fields = new Hashtable(), Resource_Custom_Fields = new Hashtable(),
            Task_Enterprise_Extra_Fields = new Hashtable(), Resource_Enterprise_Extra_Fields = new Hashtable();
        int mNextTaskUniqueID = 1, mNextResourceUniqueID = 1;

        public MPPFile()
        {
            DatePattern = new MPPDatePattern(Lang);
            MPXCalendar standard = new MPXCalendar(this);
            standard.SetStandard();
            BaseCalendars.Add(standard);
            Calendars.Add(standard);
            ProjectHeader.StartDate = DateTime.Today.AddHours(8);
            ProjectTask = new Task(this) { OutlineLevel = 0, Name = ProjectHeader.ProjectTab };
            ProjectTask.Summary.Bool = true;
            ProjectTask.Start = ProjectTask.Finish = ProjectHeader.FinishDate = ProjectHeader.StartDate;
            AllTasks.Add(ProjectTask);
            TasksIDs[0] = TasksUniqueIDs[0] = ProjectTask;
        }

        #region Lookups
        public DateTime EarliestStart
        {
            get { return AllTasks.Count > 1 ? AllTasks.Cast<Task>().Skip(1).Min(t => t.Start) : ProjectHeader.StartDate; }
        }

        public ArrayList AllResourceAssignments
        {
            get { return new ArrayList(AllResources.Cast<Resource>().SelectMany(r => r.ResourceAssignments)); }
        }

        /// <summary>Resources by name.</summary>
        public Dictionary<string, Resource> AllResourcesMerged
        {
            get { return AllResources.Cast<Resource>().GroupBy(r => r.Name).ToDictionary(g => g.Key, g => g.First()); }
        }

        public Task getTaskByID(int id)
        {
            return (Task)TasksIDs[id];
        }

        public Task GetTaskById(int id)
        {
            return getTaskByID(id);
        }

        public Task getTaskByUniqueID(int uniqueID)
        {
            return (Task)TasksUniqueIDs[uniqueID];
        }

        public Resource getResourceByName(string name)
        {
            return AllResources.Cast<Resource>().FirstOrDefault(r => r.Name == name);
        }

        public ArrayList GetAllResources()
        {
            return new ArrayList(AllResources.Cast<Resource>().Where(r => !r.IsNull));
        }

        /// <summary>
        /// The resource-less assignment of each task without resources (not summaries), as the team planner and the usage views
        /// show them; the task keeps it among its assignments (as a project file does) until it gets a resource.
        /// </summary>
        public ArrayList GetAllUnassigned()
        {
            ArrayList list = new ArrayList();
            foreach (Task t in GetAllUnassignedTasks())
            {
                if (t.ResourceAssignments.Count == 0)
                    t.ResourceAssignments.Add(new ResourceAssignment(t, (Resource)null));
                list.Add(t.ResourceAssignments[0]);
            }
            return list;
        }

        public ArrayList GetAllUnassignedActiveOnly()
        {
            return new ArrayList(GetAllUnassigned().Cast<ResourceAssignment>().Where(a => a.Task.IsActive));
        }

        public ArrayList GetAllUnassignedTasks()
        {
            return new ArrayList(AllTasks.Cast<Task>().Where(t => t.Unassigned && t.UniqueID != 0));
        }

        public ArrayList GetAllUnassignedTasksActiveOnly()
        {
            return new ArrayList(GetAllUnassignedTasks().Cast<Task>().Where(t => t.IsActive));
        }

        public bool HasSubsprojects()
        {
            return AllTasks.Cast<Task>().Any(t => t.IsSubproject);
        }

        public int NumberOfChildrenForTaskByOutlineLevel(Task task)
        {
            return task.ChildTasks.Count;
        }

        /// <summary>Puts the task's children (and their open children) right after it in the list.</summary>
        public void AddChildTasksToTheList(Task task, ArrayList list, ViewData view)
        {
            int at = list.IndexOf(task) + 1;
            foreach (Task child in task.ChildTasks)
            {
                if (list.Contains(child))
                    continue;
                list.Insert(at++, child);
                if (!child.Collapsed)
                {
                    AddChildTasksToTheList(child, list, view);
                    at = list.IndexOf(child) + 1 + CountDescendantsIn(child, list);
                }
            }
        }

        int CountDescendantsIn(Task task, ArrayList list)
        {
            return task.ChildTasks.Where(list.Contains).Sum(c => 1 + CountDescendantsIn(c, list));
        }

        public void RemoveChildTasksFromTheList(Task task, ArrayList list)
        {
            foreach (Task child in task.ChildTasks)
            {
                RemoveChildTasksFromTheList(child, list);
                list.Remove(child);
            }
        }

        /// <summary>The text of rich text (RTF): control words, groups and escapes removed.</summary>
        public static string RtfToText(string rtf)
        {
            if (rtf == null || !rtf.TrimStart().StartsWith("{\\rtf"))
                return rtf;
            string text = Regex.Replace(rtf, @"\{\\\*[^{}]*\}|\{\\(fonttbl|colortbl|stylesheet)[^{}]*(\{[^{}]*\}[^{}]*)*\}", "");
            text = Regex.Replace(text, @"\\par[d]?\b ?", "\n");
            text = Regex.Replace(text, @"\\'([0-9a-fA-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            text = Regex.Replace(text, @"\\[a-zA-Z]+-?\d* ?|[{}]", "");
            return text.Trim();
        }
        #endregion

        #region Calendars
        public MPXCalendar GetProjectCalendar()
        {
            return (MPXCalendar)BaseCalendars[0];
        }

        public MPXCalendar getCalendarByUniqueID(int uniqueID)
        {
            return Calendars.Cast<MPXCalendar>().FirstOrDefault(c => c.UniqueID == uniqueID);
        }

        public MPXCalendar getBaseCalendarByUniqueID(int uniqueID)
        {
            return BaseCalendars.Cast<MPXCalendar>().FirstOrDefault(c => c.UniqueID == uniqueID);
        }
        #endregion

        #region Building the schedule
        /// <summary>A new task of one day at the end of the project, starting at the project start.</summary>
        public Task AddTaskAtEnd()
        {
            Task task = NewTask();
            task.ID = AllTasks.Count;
            AllTasks.Add(task);
            TasksIDs[task.ID] = task;
            BuildOutline();
            return task;
        }

        /// <summary>A new task of one day from the project start, known by its unique ID.</summary>
        Task NewTask()
        {
            // tasks may have come with their own unique IDs (a collaboration server's project)
            while (TasksUniqueIDs.Contains(mNextTaskUniqueID))
                mNextTaskUniqueID++;
            Task task = new Task(this) { UniqueID = mNextTaskUniqueID++ };
            MPXCalendar cal = GetProjectCalendar();
            task.Start = cal.getNextWorkingDate(ProjectHeader.StartDate);
            task.Finish = cal.AddWork(task.Start, task.Duration.TotalMinutes);
            TasksUniqueIDs[task.UniqueID] = task;
            return task;
        }

        /// <summary>Sets a task's outline level (at most one deeper than the task above), its subtasks moving with it, and rebuilds the outline.</summary>
        internal void SetOutlineLevel(Task task, int level)
        {
            ShiftLevels(new List<Task> { task }, level - task.OutlineLevel);
        }

        /// <summary>Parent and child links from the outline levels, summaries flagged and their dates and % complete (by duration) rolled up.</summary>
        internal void BuildOutline()
        {
            Task[] stack = new Task[64];
            stack[0] = ProjectTask;
            foreach (Task t in AllTasks)
                t.ChildTasks.Clear();
            foreach (Task t in AllTasks.Cast<Task>().Skip(1))
            {
                t.ParentTask = stack[t.OutlineLevel - 1];
                t.ParentTask.ChildTasks.Add(t);
                stack[t.OutlineLevel] = t;
                t.OutlineLevelOriginal = t.OutlineLevel;
                t.VisibleID = t.ID;
                t.VisibleUniqueID = t.UniqueID;
                t.VisibleOutlineLevel = t.OutlineLevel;
            }
            foreach (Task t in AllTasks.Cast<Task>().Reverse())
            {
                t.Summary.Bool = t.ChildTasks.Count > 0 || t == ProjectTask;
                t.OutlineLevelMax = t.VisibleOutlineLevelMax = Math.Max(t.OutlineLevel, t.ChildTasks.Select(c => c.OutlineLevelMax).DefaultIfEmpty(0).Max());
                if (t.ChildTasks.Count > 0)
                {
                    t.Start = t.ChildTasks.Min(c => c.Start);
                    t.Finish = t.ChildTasks.Max(c => c.Finish);
                    t.Duration = new MPXDuration(t.GetCalendar().GetWork(t.Start, t.Finish) / 480, (int)UnitsTypes.Day);
                    double minutes = t.ChildTasks.Sum(c => c.Duration.TotalMinutes);
                    if (minutes > 0)
                        t.PercentComplete = new MPPPercent(this, Math.Round(t.ChildTasks.Sum(c => c.Duration.TotalMinutes * (double)c.PercentComplete.Percent) / minutes));
                }
            }
            ProjectHeader.FinishDate = ProjectTask.Finish;
        }

        /// <summary>Replaces a task's predecessors and keeps the predecessors' successor lists in step.</summary>
        internal void SetPredecessors(Task task, MPPRelationList predecessors)
        {
            foreach (MPPRelation r in task.Predecessors)
                r.RelTask.Successors.RemoveAll(s => s.RelTask == task);
            task.Predecessors = predecessors;
            foreach (MPPRelation r in predecessors)
                r.RelTask.Successors.Add(new MPPRelation { RelTask = task, Type = r.Type, Lag = r.Lag });
        }

        /// <summary>Assigns the named resources ("Ann;Bob[50%]") to a task; an unknown name becomes a new work resource.</summary>
        internal void SetResourceNames(Task task, string text)
        {
            List<KeyValuePair<string, MPPTextItem>> items = text.getItems(this).ToList();
            foreach (ResourceAssignment a in task.ResourceAssignments.ToList())
            {
                if (a.Resource == null || !items.Any(i => i.Key == a.Resource.Name))
                {
                    task.ResourceAssignments.Remove(a);
                    a.Resource?.ResourceAssignments.Remove(a);
                }
            }
            foreach (KeyValuePair<string, MPPTextItem> item in items)
            {
                Resource r = getResourceByName(item.Key);
                if (r == null)
                {
                    r = new Resource(this) { Name = item.Key, UniqueID = mNextResourceUniqueID++, ID = AllResources.Count + 1 };
                    AllResources.Add(r);
                }
                ResourceAssignment a = task.ResourceAssignments.FirstOrDefault(x => x.Resource == r);
                if (a == null)
                {
                    a = new ResourceAssignment(task, r);
                    task.ResourceAssignments.Add(a);
                    r.ResourceAssignments.Add(a);
                }
                a.Units = item.Value.Units;
            }
            task.ResourceNames = string.Join(";", items.Select(i => i.Value.ToString()));
        }
        #endregion

        #region Field rules
        static readonly int[] EditableTaskFields =
        {
            (int)kMPP_Field.Name, (int)kMPP_Field.Notes, (int)kMPP_Field.Hyperlink, (int)kMPP_Field.OutlineLevel, (int)kMPP_Field.Start,
            (int)kMPP_Field.Finish, (int)kMPP_Field.Duration, (int)kMPP_Field.BaselineDuration, (int)kMPP_Field.PercentComplete,
            (int)kMPP_Field.Milestone, (int)kMPP_Field.Active, (int)kMPP_Field.ConstraintType, (int)kMPP_Field.ConstraintDate,
            (int)kMPP_Field.Deadline, (int)kMPP_Field.Predecessors, (int)kMPP_Field.ResourceNames
        };
        static readonly int[] EditableResourceFields =
        {
            (int)kMPP_Field.ResourceName, (int)kMPP_Field.ResourceInitialsField, (int)kMPP_Field.ResourceGroup, (int)kMPP_Field.MaxUnits,
            (int)kMPP_Field.ResourceNotes, (int)kMPP_Field.EmailAddress, (int)kMPP_Field.MaterialLabel, (int)kMPP_Field.ResourceType
        };

        /// <summary>Whether a cell may be edited: only in the planner edition, only stored fields, and a summary's
        /// dates, duration, work, predecessors and resources only when it is manually scheduled.</summary>
        public static bool IsFieldEditable(ClassType type, int field, object item, ScreenTypes screen, bool hppMode)
        {
            if (!hppMode)
                return false;
            if (type == ClassType.Resource)
                return EditableResourceFields.Contains(field);
            Task task = item as Task;
            if (task != null && task.Summary.Bool && !task.IsManual && (field == (int)kMPP_Field.Start || field == (int)kMPP_Field.Finish
                || field == (int)kMPP_Field.Duration || field == (int)kMPP_Field.Predecessors || field == (int)kMPP_Field.ResourceNames))
                return false;
            return EditableTaskFields.Contains(field);
        }

        /// <summary>Whether a text is a value of the field (a date, a duration, a percent 0..100, a number, a flag).</summary>
        public bool IsFieldCorrect(ClassType type, int field, string text)
        {
            Type t = type == ClassType.Resource ? new Resource(this).GetResourceFieldType(field) : new Task(this).GetTaskFieldType(field);
            try
            {
                if (t == typeof(DateTime))
                    DateTime.Parse(text);
                else if (t == typeof(MPXDuration))
                    return MPXDuration.Parse(text).Duration >= 0;
                else if (t == typeof(MPPPercent))
                    return new MPPPercent(this, text).Percent >= 0 && new MPPPercent(this, text).Percent <= 100;
                else if (t == typeof(int))
                    int.Parse(text);
                else if (t == typeof(MPPBool))
                    return "yes no true false".Split(' ').Contains(text.Trim().ToLowerInvariant());
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
        #endregion
    }
}
