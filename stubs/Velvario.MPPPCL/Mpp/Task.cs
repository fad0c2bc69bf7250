// Stand-in for the maker's project-file library Velvario.MPPPCL: a task of the project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.src.support;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>Field ids that callers ask of tasks through a type.</summary>
    public class FieldType
    {
        public static int LABEL { get { return (int)kMPP_Field.ResourceName; } }
        public static int Text { get { return (int)kMPP_Field.ResourceName; } }
        public int Rollup { get { return 97; } }
    }

    /// <summary>A resource name in a task's resource names, with its units.</summary>
    public class MPPTextItem
    {
        public string Name;
        public decimal Units = 100;

        public override string ToString()
        {
            return Units == 100 ? Name : Name + "[" + Units.ToString(CultureInfo.InvariantCulture) + "%]";
        }
    }

    public static class MPPTextExtensions
    {
        /// <summary>The items of a resource names text ("Ann;Bob[50%]"), by resource name.</summary>
        public static IEnumerable<KeyValuePair<string, MPPTextItem>> getItems(this string text, MPPFile file)
        {
            foreach (string part in (text ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                MPPTextItem item = new MPPTextItem { Name = part.Trim() };
                int b = item.Name.IndexOf('[');
                if (b > 0)
                {
                    item.Units = decimal.Parse(item.Name.Substring(b + 1).TrimEnd(']', '%'), CultureInfo.InvariantCulture);
                    item.Name = item.Name.Substring(0, b).Trim();
                }
                yield return new KeyValuePair<string, MPPTextItem>(item.Name, item);
            }
        }
    }

    /// <summary>Where a subproject's file is found.</summary>
    public class SubprojectInfo
    {
        public string BrowsePath;
    }

    public partial class Task
    {
        public enum MyFields
        {
            Name = 14, BaseDuration = 27, Duration = 29, StartDate = 35
        }

        public static FieldType FieldType { get; } = new FieldType();

        #region Data
        public MPPFile ParentFile;
        public int ID, UniqueID, OutlineLevel = 1;
        public string Name = "", Notes = "", Hyperlink = "", HyperlinkHref = "", SubprojectFile;
        public MPPBool Summary, Milestone, Active, Critical, Marked, ExternalTask, Agile, GroupBySummary, Recurring;
        public MPPDate Start, Finish;
        public DateTime ConstraintDate;
        public MPXDuration Duration = new MPXDuration(1, (int)UnitsTypes.Day), ActualDuration, FreeSlack, TotalSlack;
        public MPPPercent PercentComplete;
        public MPPCost Cost;
        public MPPWork Work, ActualWork, RemainingWork;
        public MPPDate ActualStart, ActualFinish, Stop, Deadline, BaselineStart, BaselineFinish;
        public MPXDuration BaselineDuration;
        public MPPConstraintType ConstraintType;
        public MPPStatus Status;
        public MPPTaskMode TaskMode = new MPPTaskMode();
        public MPXCalendar TaskCalendar;
        public RecurringTask RecurringTask;
        public Guid GUID = Guid.NewGuid();
        public string ResourceNames = "";
        public MPPRelationList Predecessors = new MPPRelationList(), Successors = new MPPRelationList();
        public List<ResourceAssignment> ResourceAssignments = new List<ResourceAssignment>();
        public List<Task> ChildTasks = new List<Task>();
        public Task ParentTask;
        public bool IsNull, IsSubproject, IsSubprojectLoaded, IsSubprojectTask, ShouldRefreshSubproject, HasPageBreak, HideBar, Rollup;
        public MPPBool Overallocated;
        public SubprojectInfo SubPrjInfo;
        #endregion

        #region Presentation state kept by the views
        public bool Collapsed, DrawBorders, IsGroup, IsCreatedByAGroupStyle;
        public Group.GroupBy GroupStyle;
        public int DrawStart, DrawFinish, DrawHeight, LeftBarTextLength, RightBarTextLength, TimelineRow;
        public MPPPoint DrawOffset;
        public MPPPoint? TimelineOffset;
        public string TimelineTooltip = string.Empty;
        /// <summary>The views (by name) in which the task is highlighted.</summary>
        public List<string> Highlighted = new List<string>();
        /// <summary>Per view name: the colour (ARGB) of the task's links.</summary>
        public Dictionary<string, MPPColor> LinkColor = new Dictionary<string, MPPColor>();
        /// <summary>Per view name: the row its links are drawn in.</summary>
        public Hashtable LinkRow = new Hashtable();
        /// <summary>Per view name: the task's own format.</summary>
        public Hashtable Styles = new Hashtable();
        /// <summary>Per view name: the item above the task in that view's outline.</summary>
        public Hashtable ParentItem = new Hashtable();
        public int VisibleID, VisibleUniqueID, VisibleOutlineLevel, VisibleOutlineLevelMax, OutlineLevelMax, OutlineLevelOriginal;
        #endregion

        #region Agile
        public BoardColumn BoardStatus;
        public Sprint Sprint;
        public double BoardStatusColumnOrderingId, SprintColumnOrderingId, NextAvailableBoardStatusColumnOrderingId, NextAvailableSprintColumnOrderingId;
        #endregion

        public Task(MPPFile file)
        {
            ParentFile = file;
            Start = new MPPDate(file, DateTime.MinValue);
            Finish = new MPPDate(file, DateTime.MinValue);
            Summary = new MPPBool(file, false);
            Milestone = new MPPBool(file, false);
            Active = new MPPBool(file, true);
            Critical = new MPPBool(file, false);
            Marked = new MPPBool(file, false);
            ExternalTask = new MPPBool(file, false);
            Agile = new MPPBool(file, false);
            Recurring = new MPPBool(file, false);
            Overallocated = new MPPBool(file, false);
            PercentComplete = new MPPPercent(file, 0);
            Cost = new MPPCost(file, 0);
            ConstraintType = new MPPConstraintType(file, ConstraintTypeEnum.AsSoonAsPossible);
            Status = new MPPStatus(file) { StatusType = MPPStatusTypeEnum.FutureTask };
            FreeSlack = new MPXDuration(0, (int)UnitsTypes.Day);
            TotalSlack = new MPXDuration(0, (int)UnitsTypes.Day);
            ActualDuration = new MPXDuration(0, (int)UnitsTypes.Day);
        }

        #region Derived state
        public bool IsActive { get { return Active; } }
        public bool IsManual { get { return TaskMode.TaskMode == MPPTaskModeEnum.ManuallyScheduled; } }
        public bool IsFixed { get { return ConstraintType.Type == ConstraintTypeEnum.MustStartOn || ConstraintType.Type == ConstraintTypeEnum.MustFinishOn; } }
        public bool Unassigned { get { return ResourceAssignments.All(a => a.Resource == null) && !Summary.Bool && !IsNull; } }
        public bool IsUnassigned { get { return Unassigned; } }
        public bool HasBaseline { get { return BaselineStart != null; } }
        public bool ExternalPredecessor { get { return Predecessors.Any(r => r.RelTask.ExternalTask); } }
        public bool ExternalSuccessor { get { return Successors.Any(r => r.RelTask.ExternalTask); } }
        public MPPRelationList UniqueIDSuccessors { get { return Successors; } }
        public DateTime ScheduledStart { get { return Start; } }
        public DateTime ScheduledFinish { get { return Finish; } }
        public string NotesText { get { return Notes; } }
        /// <summary>Whether following the address may run something on this machine (a local file, a program, a script).</summary>
        public static bool IsHrefDangerous(string href)
        {
            string h = (href ?? "").Trim().ToLowerInvariant();
            return h.StartsWith("file:") || h.EndsWith(".exe") || h.EndsWith(".bat") || h.StartsWith("javascript:");
        }

        /// <summary>Whether a bar style applies: the task has every "show" bit of BarStyleGanttChart and none of the "hide" bits.</summary>
        public static bool CheckStyleGantt(Task task, int show, int hide)
        {
            bool summary = task.Summary.Bool && task.UniqueID != 0, milestone = task.Milestone.Bool;
            decimal p = task.PercentComplete.Percent;
            bool[] has =
            {
                !summary && !milestone, milestone, summary, task.Critical.Bool, !task.Critical.Bool, task.UniqueID == 0, task.Marked.Bool,
                false, task.ExternalTask.Bool, p > 0 && p < 100, p >= 100, p == 0, task.IsManual
            };
            int bits = 0;
            for (int i = 0; i < has.Length; i++)
                if (has[i])
                    bits |= 1 << i;
            return (bits & show) == show && (bits & hide) == 0;
        }

        /// <summary>The task's own text style for a field in a view (65535: the whole row).</summary>
        public TextStyleEx GetTextStyle(ViewData view, int field)
        {
            return view.GetItemTextStyle(this, field);
        }

        public void SetTextStyle(ViewData view, TextStyleEx style, int field)
        {
            view.SetItemTextStyle(this, style, field);
        }

        public void ClearFormatting(ViewData view, int field)
        {
            view.ClearFormatting(this, field);
        }

        /// <summary>The task's own calendar, or the project's.</summary>
        public MPXCalendar GetCalendar()
        {
            return TaskCalendar ?? ParentFile.GetProjectCalendar();
        }

        public string GetSubprojectFileName()
        {
            return System.IO.Path.GetFileName(SubprojectFile ?? "");
        }

        /// <summary>The time-phased working time of the task: its assignments' days (none for a task without resources).</summary>
        public TPDList TPDList
        {
            get
            {
                TPDList list = new TPDList(GetCalendar());
                foreach (ResourceAssignment a in ResourceAssignments)
                    list.AddRange(a.TPDList);
                return list;
            }
        }

        public List<ResourceAssignment> ResourceAssignmentsSorted()
        {
            return ResourceAssignments.OrderBy(a => a.Resource == null ? "" : a.Resource.Name).ToList();
        }
        #endregion

        #region Field text
        /// <summary>The text of a field as the grid and the bars' labels show it; dates through the given date pattern.</summary>
        public string GetTaskFieldText(int field, int datePattern, Lang lang)
        {
            if (datePattern == 255)
                datePattern = ParentFile.OptionsViewDate.Default;
            switch ((kMPP_Field)field)
            {
                case kMPP_Field.Name: return Name;
                case kMPP_Field.ID: return IsNull ? "" : ID.ToString();
                case kMPP_Field.UniqueID: return UniqueID.ToString();
                case kMPP_Field.OutlineLevel: return OutlineLevel.ToString();
                case kMPP_Field.OutlineNumber: return OutlineNumber;
                case kMPP_Field.Notes: return Notes;
                case kMPP_Field.Hyperlink: return Hyperlink;
                case kMPP_Field.Start: return MPPDatePattern.Format(Start, datePattern);
                case kMPP_Field.Finish: return MPPDatePattern.Format(Finish, datePattern);
                case kMPP_Field.ConstraintDate: return ConstraintDate == DateTime.MinValue ? "NA" : MPPDatePattern.Format(ConstraintDate, datePattern);
                case kMPP_Field.ActualStart: return ActualStart == null ? "NA" : ActualStart.ToString(datePattern);
                case kMPP_Field.ActualFinish: return ActualFinish == null ? "NA" : ActualFinish.ToString(datePattern);
                case kMPP_Field.BaselineStart: return BaselineStart == null ? "NA" : BaselineStart.ToString(datePattern);
                case kMPP_Field.BaselineFinish: return BaselineFinish == null ? "NA" : BaselineFinish.ToString(datePattern);
                case kMPP_Field.Deadline: return Deadline == null ? "NA" : Deadline.ToString(datePattern);
                case kMPP_Field.Duration: return Duration.ToString(lang) + (Duration.Duration == 0 && !Milestone ? "?" : "");
                case kMPP_Field.ActualDuration: return ActualDuration.ToString(lang);
                case kMPP_Field.RemainingDuration: return new MPXDuration(Duration.Duration * (double)(1 - PercentComplete.Percent / 100), Duration.Type).ToString(lang);
                case kMPP_Field.BaselineDuration: return BaselineDuration == null ? "0 days" : BaselineDuration.ToString(lang);
                case kMPP_Field.FreeSlack: return FreeSlack.ToString(lang);
                case kMPP_Field.TotalSlack: return TotalSlack.ToString(lang);
                case kMPP_Field.Work: return GetWork().ToString();
                case kMPP_Field.Cost: return Cost.ToString();
                case kMPP_Field.PercentComplete: return PercentComplete.ToString();
                case kMPP_Field.Milestone: return Milestone.ToString(lang);
                case kMPP_Field.Critical: return Critical.ToString(lang);
                case kMPP_Field.Summary: return Summary.ToString(lang);
                case kMPP_Field.Active: return Active.ToString(lang);
                case kMPP_Field.Predecessors: return Predecessors.ToString();
                case kMPP_Field.Successors: return Successors.ToString();
                case kMPP_Field.ResourceNames: return ResourceNames;
                case kMPP_Field.ConstraintType: return ConstraintType.ToString();
                case kMPP_Field.Status: return Status == null ? "" : Status.ToString();
                case kMPP_Field.Mode: return lang.ValueForKey(IsManual ? "kTaskMode_ManualName" : "kTaskMode_AutoName");
                case kMPP_Field.Calendar: return TaskCalendar == null ? "None" : TaskCalendar.Name;
                case kMPP_Field.Subproject: return SubprojectFile ?? "";
                case kMPP_Field.BoardStatus: return BoardStatus == null ? "" : BoardStatus.Title;
                case kMPP_Field.Sprint: return Sprint == null ? "" : Sprint.Title;
            }
            return "";
        }

        /// <summary>Dotted outline position, e.g. "1.2.3".</summary>
        public string OutlineNumber
        {
            get
            {
                if (ParentTask == null || ParentTask.UniqueID == 0)
                    return ((ParentTask == null ? ParentFile.AllTasks.Cast<Task>().Where(t => t.ParentTask == null && t.UniqueID != 0).ToList() : ParentTask.ChildTasks).IndexOf(this) + 1).ToString();
                return ParentTask.OutlineNumber + "." + (ParentTask.ChildTasks.IndexOf(this) + 1);
            }
        }

        /// <summary>The task's work: the sum of its assignments' work, or its children's for a summary.</summary>
        MPPWork GetWork()
        {
            double work = Summary.Bool ? ChildTasks.Sum(c => c.GetWork().Work) : ResourceAssignments.Sum(a => a.Work.Work);
            return new MPPWork(ParentFile, work, null);
        }

        public Type GetTaskFieldType(int field)
        {
            switch ((kMPP_Field)field)
            {
                case kMPP_Field.Start: case kMPP_Field.Finish: case kMPP_Field.ConstraintDate: case kMPP_Field.ActualStart:
                case kMPP_Field.ActualFinish: case kMPP_Field.BaselineStart: case kMPP_Field.BaselineFinish: case kMPP_Field.Deadline:
                    return typeof(DateTime);
                case kMPP_Field.Duration: case kMPP_Field.ActualDuration: case kMPP_Field.RemainingDuration: case kMPP_Field.BaselineDuration:
                case kMPP_Field.FreeSlack: case kMPP_Field.TotalSlack:
                    return typeof(MPXDuration);
                case kMPP_Field.ID: case kMPP_Field.UniqueID: case kMPP_Field.OutlineLevel:
                    return typeof(int);
                case kMPP_Field.PercentComplete: return typeof(MPPPercent);
                case kMPP_Field.Cost: return typeof(MPPCost);
                case kMPP_Field.Work: return typeof(MPPWork);
                case kMPP_Field.Milestone: case kMPP_Field.Critical: case kMPP_Field.Summary: case kMPP_Field.Active:
                    return typeof(MPPBool);
            }
            return typeof(string);
        }
        #endregion

        #region SetField
        public void SetField(int field, string value)
        {
            SetField(field, value, true);
        }

        public bool SetField(int field, string value, bool reschedule)
        {
            return SetField(field, value, reschedule, true, null, false, false);
        }

        public bool SetField(int field, string value, bool reschedule, bool registerUndo)
        {
            return SetField(field, value, reschedule, registerUndo, null, false, false);
        }

        public bool SetField(int field, string value, bool reschedule, bool registerUndo, object guid)
        {
            return SetField(field, value, reschedule, registerUndo, guid, false, false);
        }

        /// <summary>
        /// Sets a field from its text. In a collaboration session a local edit goes to the session instead. The state before is
        /// recorded for undo (one step per guid); with reschedule the project is scheduled again (links, summaries, slack).
        /// </summary>
        /// <returns>false when the text is not a value of the field.</returns>
        /// <exception cref="MPPPredecessorsException">a predecessors text that names no task, the task itself, its summary or subtask, or makes a loop.</exception>
        public bool SetField(int field, string value, bool reschedule, bool registerUndo, object guid, bool collaboration, bool fromServer)
        {
            if (ParentFile.TaskSetFieldAction != null && !fromServer)
            {
                ParentFile.TaskSetFieldAction(this, field, value);
                return true;
            }
            if (!(registerUndo ? ParentFile.undoManager.Record(guid, () => Store(field, value)) : Store(field, value)))
                return false;
            if (reschedule)
                ParentFile.Reschedule();
            return true;
        }

        /// <summary>Stores a field from its text; start, duration and finish stay consistent on the task's calendar. A typed start
        /// of an automatic task becomes its "start no earlier than" constraint; the percent complete moves the task's board column.</summary>
        bool Store(int field, string value)
        {
            if (field == 1283 || field == 1284) // the team members planner's start and finish
                field = field == 1283 ? (int)kMPP_Field.Start : (int)kMPP_Field.Finish;
            try
            {
                MPXCalendar cal = GetCalendar();
                switch ((kMPP_Field)field)
                {
                    case kMPP_Field.Name: Name = value; IsNull = false; break;
                    case kMPP_Field.Notes: Notes = value; break;
                    case kMPP_Field.Hyperlink: Hyperlink = value; break;
                    case kMPP_Field.OutlineLevel: ParentFile.SetOutlineLevel(this, int.Parse(value)); break;
                    case kMPP_Field.Start:
                        Start = cal.getNextWorkingDate(ParseDate(value, true));
                        Finish = ParentFile.FinishOf(this, Start, Duration.TotalMinutes);
                        if (!IsManual && (ConstraintType.Type == ConstraintTypeEnum.AsSoonAsPossible || ConstraintType.Type == ConstraintTypeEnum.AsLateAsPossible))
                            ConstraintType = new MPPConstraintType(ParentFile, ConstraintTypeEnum.StartNoEarlierThan);
                        if (!IsManual)
                            ConstraintDate = Start;
                        break;
                    case kMPP_Field.Finish:
                        DateTime f = ParseDate(value, false);
                        if (f < Start)
                            return false;
                        Finish = f;
                        Duration = new MPXDuration(ParentFile.WorkOf(this, Finish) / 480, (int)UnitsTypes.Day);
                        break;
                    case kMPP_Field.Duration:
                        MPXDuration d = MPXDuration.Parse(value);
                        if (d.Duration < 0)
                            return false;
                        Duration = d;
                        Milestone = new MPPBool(ParentFile, d.Duration == 0);
                        Finish = ParentFile.FinishOf(this, Start, d.TotalMinutes);
                        break;
                    case kMPP_Field.BaselineDuration: BaselineDuration = MPXDuration.Parse(value); break;
                    case kMPP_Field.PercentComplete:
                        MPPPercent p = new MPPPercent(ParentFile, value);
                        if (p.Percent < 0 || p.Percent > 100)
                            return false;
                        PercentComplete = p;
                        SyncBoardStatus();
                        break;
                    case kMPP_Field.Milestone: Milestone = new MPPBool(ParentFile, value); break;
                    case kMPP_Field.Active: Active = new MPPBool(ParentFile, value); break;
                    case kMPP_Field.Collapsed: Collapsed = bool.Parse(value); break;
                    case kMPP_Field.ConstraintType:
                        ConstraintType = new MPPConstraintType(ParentFile, (ConstraintTypeEnum)Enum.Parse(typeof(ConstraintTypeEnum), value));
                        break;
                    case kMPP_Field.ConstraintDate: ConstraintDate = ParseDate(value, true); break;
                    case kMPP_Field.Deadline: Deadline = new MPPDate(ParentFile, ParseDate(value, false)); break;
                    case kMPP_Field.Predecessors:
                        MPPRelationList links = new MPPRelationList(ParentFile, value, this);
                        ParentFile.CheckLinks(this, links);
                        ParentFile.SetPredecessors(this, links);
                        break;
                    case kMPP_Field.ResourceNames: ParentFile.SetResourceNames(this, value); break;
                    default: return false;
                }
                if (field == (int)kMPP_Field.Start || field == (int)kMPP_Field.Finish || field == (int)kMPP_Field.Duration)
                {
                    foreach (ResourceAssignment a in ResourceAssignments)
                    {
                        a.Start = Start;
                        a.Finish = Finish;
                    }
                    ParentFile.BuildOutline();
                }
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>Keeps the board column in step with the percent complete: a column that fixes a percent holds the tasks at that
        /// percent; a task at another percent goes to the last column that fixes none (unless it is in such a column already).</summary>
        void SyncBoardStatus()
        {
            BoardColumns columns = ParentFile.BoardColumns;
            if (BoardStatus != null && (BoardStatus.PercentComplete == null ? PercentComplete.Percent > 0 && PercentComplete.Percent < 100 : BoardStatus.PercentComplete == PercentComplete.Percent))
                return;
            BoardColumn to = null;
            for (int i = columns.Count - 1; i >= 0; i--)
                if (columns[i].PercentComplete == PercentComplete.Percent || to == null && columns[i].PercentComplete == null)
                    to = columns[i];
            BoardStatus = to ?? BoardStatus;
        }

        /// <summary>A date from its text; a date without a time of day gets the default start (or end) time.</summary>
        DateTime ParseDate(string text, bool start)
        {
            DateTime d = DateTime.Parse(text);
            return d.TimeOfDay == TimeSpan.Zero ? DateUtil.AddDefaultStartOrEndTimeOfDay(ParentFile, d, !start) : d;
        }
        #endregion
    }
}
