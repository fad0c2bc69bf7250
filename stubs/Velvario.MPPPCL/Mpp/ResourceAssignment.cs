// Stand-in for the maker's project-file library Velvario.MPPPCL: the assignment of a resource to a task.
using System;
using System.Globalization;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    public partial class ResourceAssignment
    {
        public Task Task;
        public Resource Resource;
        /// <summary>Units in percent (100 = full time).</summary>
        public decimal Units = 100;
        public MPPDate Start, Finish;
        public MPPWork ActualWork;
        public MPPCost Cost;
        public string Notes = "";
        public bool IsUnscheduled;
        public int Row, DrawStart, DrawFinish, DrawHeight;
        public MPPPoint DrawOffset;
        public object Tag;
        public Hashtable ParentItem = new Hashtable();

        /// <summary>An assignment of the resource to the task, over the task's dates.</summary>
        public ResourceAssignment(Task task, Resource resource)
        {
            Task = task;
            Resource = resource;
            Start = task.Start;
            Finish = task.Finish;
            Cost = new MPPCost(task.ParentFile, 0);
            ActualWork = new MPPWork(task.ParentFile, 0, resource);
        }

        /// <summary>The assignment shown on another task (a summary rolling it up).</summary>
        public ResourceAssignment(Task task, ResourceAssignment assignment) : this(task, assignment.Resource)
        {
            Units = assignment.Units;
            Start = assignment.Start;
            Finish = assignment.Finish;
            Cost = assignment.Cost;
            ActualWork = assignment.ActualWork;
            IsUnscheduled = assignment.IsUnscheduled;
        }

        public MPPFile ParentFile { get { return Task.ParentFile; } }
        public string NotesText { get { return Notes; } }
        public string ResourceName { get { return Resource == null ? "" : Resource.Name; } }
        public string TaskName { get { return Task.Name; } }
        public double AssignmentPeakUnits { get { return (double)Units / 100; } }
        public DateTime DrawResumeDate { get { return Finish; } }

        MPXCalendar Calendar
        {
            get { return Resource != null && Resource.ResourceCalendar != null ? Resource.ResourceCalendar : Task.GetCalendar(); }
        }

        /// <summary>The assignment's working time spread over the working days of start..finish on its calendar (none without a resource).</summary>
        public TPDList TPDList
        {
            get { return Resource == null ? new TPDList(Calendar) : new TPDList(Calendar, Start, Finish, (double)Units); }
        }

        /// <summary>Work: the working time of start..finish times the units (none without a resource).</summary>
        public MPPWork Work
        {
            get { return new MPPWork(ParentFile, Resource == null ? 0 : Calendar.GetWork(Start, Finish) * 1000 * (double)Units / 100, Resource); }
        }

        public string TooltipText
        {
            get
            {
                OptionsViewDate o = ParentFile.OptionsViewDate;
                return TaskName + "\n" + ResourceName + "\n" + o.GetDefaultDate(Start, ParentFile) + " - " + o.GetDefaultDate(Finish, ParentFile);
            }
        }

        /// <summary>The text of a field of the row of this assignment in a task view (task field ids) or a resource view (resource field ids).
        /// Its name column shows the other side: the resource under a task, the task under a resource.</summary>
        public string GetAssignmentFieldText(int field, ResourceAssignment assignment, ClassType type, int datePattern, Lang lang)
        {
            if (datePattern == 255)
                datePattern = ParentFile.OptionsViewDate.Default;
            kMPP_Field f = (kMPP_Field)field;
            if (type == ClassType.Resource)
                f = f == kMPP_Field.ResourceName ? kMPP_Field.Name : f == kMPP_Field.ResourceWork ? kMPP_Field.Work
                    : f == kMPP_Field.ResourceStart ? kMPP_Field.Start : f == kMPP_Field.ResourceFinish ? kMPP_Field.Finish
                    : f == kMPP_Field.ResourceID ? kMPP_Field.ID : f == kMPP_Field.ResourceCost ? kMPP_Field.Cost : kMPP_Field.None;
            else if (f == kMPP_Field.Name)
                f = kMPP_Field.ResourceName;
            switch (f)
            {
                case kMPP_Field.Name: return TaskName;
                case kMPP_Field.ResourceName: return ResourceName;
                case kMPP_Field.ID: return Task.ID.ToString();
                case kMPP_Field.Start: return MPPDatePattern.Format(Start, datePattern);
                case kMPP_Field.Finish: return MPPDatePattern.Format(Finish, datePattern);
                case kMPP_Field.Work: return Work.ToString();
                case kMPP_Field.Cost: return Cost.ToString();
                case kMPP_Field.Notes: return Notes;
                case kMPP_Field.Duration:
                    MPXDuration d = new MPXDuration(Calendar.GetWork(Start, Finish), (int)UnitsTypes.Minute);
                    d.convertToUnits((int)UnitsTypes.Day);
                    return d.ToString(lang);
            }
            return "";
        }

        public Type GetAssignmentFieldType(int field, ClassType type)
        {
            return type == ClassType.Resource ? (Resource ?? new Resource(ParentFile)).GetResourceFieldType(field) : Task.GetTaskFieldType(field);
        }
    }
}
