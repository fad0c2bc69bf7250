// Stand-in for the maker's project-file library Velvario.MPPPCL: a resource of the project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>A resource's assignments laid out in rows, so that assignments that overlap in time sit in different rows.</summary>
    public class RollupAssignments
    {
        public List<ResourceAssignment> Scheduled = new List<ResourceAssignment>(), Unscheduled = new List<ResourceAssignment>();
        public int RowsScheduled, RowsUnscheduled;

        public int Rows
        {
            get { return Math.Max(1, RowsScheduled + RowsUnscheduled); }
        }
    }

    public partial class Resource
    {
        public MPPFile ParentFile;
        public int ID, UniqueID, RollupLevel;
        public string Name = "", Notes = "", Hyperlink = "", HyperlinkHref = "", EmailAddress = "", MaterialLabel = "", Initials = "", Group = "";
        public MPPResourceType Type = new MPPResourceType();
        public MPPPercent MaxUnits;
        public MPPBool Overallocated;
        public MPXCalendar ResourceCalendar;
        public List<ResourceAssignment> ResourceAssignments = new List<ResourceAssignment>();
        public RollupAssignments RollupAssignments = new RollupAssignments();
        public bool IsNull, IsGroup, IsCreatedByAGroupStyle, Collapsed, CollapsedInResourceUsage;
        public Group.GroupBy GroupStyle;
        public List<string> Highlighted = new List<string>();
        public Hashtable Styles = new Hashtable(), ParentItem = new Hashtable();

        public Resource(MPPFile file)
        {
            ParentFile = file;
            MaxUnits = new MPPPercent(file, 100);
            Overallocated = new MPPBool(file, false);
        }

        public string NotesText { get { return Notes; } }
        public bool IsMaterial() { return Type.ResourceType == MPPResourceTypeEnum.Material; }
        public bool IsWork() { return Type.ResourceType == MPPResourceTypeEnum.Work; }
        public Resource GetPublicResource() { return this; }

        public DateTime Start
        {
            get { return ResourceAssignments.Count == 0 ? DateTime.MinValue : ResourceAssignments.Min(a => a.Start); }
        }

        public DateTime Finish
        {
            get { return ResourceAssignments.Count == 0 ? DateTime.MinValue : ResourceAssignments.Max(a => a.Finish); }
        }

        /// <summary>Work per day summed over the assignments, each day marked overallocated above the maximum units.</summary>
        public TPDList TPDList
        {
            get
            {
                MPXCalendar cal = ResourceCalendar ?? ParentFile.GetProjectCalendar();
                TPDList list = new TPDList(cal);
                foreach (IGrouping<DateTime, TPD> day in ResourceAssignments.Where(a => a.Task.IsActive).SelectMany(a => a.TPDList).GroupBy(t => t.Start.Date).OrderBy(g => g.Key))
                {
                    double units = day.Sum(t => t.Units);
                    list.Add(new TPD
                    {
                        Start = day.Min(t => t.Start), Finish = day.Max(t => t.Finish), Minutes = day.Sum(t => t.Minutes * t.Units / 100),
                        Units = units, Overallocated = !IsMaterial() && units > (double)MaxUnits.Percent
                    });
                }
                return list;
            }
        }

        /// <summary>Lays the scheduled assignments into rows (first row free at its start) and marks the overallocation.</summary>
        public void CalculateRollups(bool includeUnscheduled)
        {
            RollupAssignments r = new RollupAssignments();
            List<DateTime> rowEnds = new List<DateTime>();
            foreach (ResourceAssignment a in ResourceAssignments.OrderBy(a => a.Start))
            {
                if (a.IsUnscheduled)
                {
                    if (includeUnscheduled)
                    {
                        a.Row = r.RowsUnscheduled++;
                        r.Unscheduled.Add(a);
                    }
                    continue;
                }
                int row = rowEnds.FindIndex(end => end <= a.Start);
                if (row < 0)
                {
                    row = rowEnds.Count;
                    rowEnds.Add(a.Finish);
                }
                rowEnds[row] = a.Finish;
                a.Row = row;
                r.Scheduled.Add(a);
            }
            r.RowsScheduled = rowEnds.Count;
            RollupAssignments = r;
            Overallocated.Bool = TPDList.Any(t => t.Overallocated);
        }

        public string GetResourceFieldText(int field, int datePattern, Lang lang)
        {
            if (datePattern == 255)
                datePattern = ParentFile.OptionsViewDate.Default;
            switch ((kMPP_Field)field)
            {
                case kMPP_Field.ResourceName: return Name;
                case kMPP_Field.ResourceID: return IsNull ? "" : ID.ToString();
                case kMPP_Field.ResourceUniqueID: return UniqueID.ToString();
                case kMPP_Field.ResourceInitialsField: return Initials;
                case kMPP_Field.ResourceGroup: return Group;
                case kMPP_Field.MaxUnits: return IsMaterial() ? "" : MaxUnits.ToString();
                case kMPP_Field.ResourceNotes: return Notes;
                case kMPP_Field.EmailAddress: return EmailAddress;
                case kMPP_Field.MaterialLabel: return MaterialLabel;
                case kMPP_Field.BaseCalendar: return (ResourceCalendar ?? ParentFile.GetProjectCalendar()).Name;
                case kMPP_Field.ResourceType: return lang.ValueForKey("kResourceType_" + Type.ResourceType);
                case kMPP_Field.Overallocated: return Overallocated.ToString(lang);
                case kMPP_Field.PeakUnits: return Math.Round(TPDList.GetIntervalPeak(DateTime.MinValue, DateTime.MaxValue) * 100, 2).ToString(CultureInfo.InvariantCulture) + "%";
                case kMPP_Field.ResourceWork: return new MPPWork(ParentFile, ResourceAssignments.Sum(a => a.Work.Work), this).ToString();
                case kMPP_Field.ResourceCost: return new MPPCost(ParentFile, ResourceAssignments.Sum(a => a.Cost.Cost)).ToString();
                case kMPP_Field.ResourceStart: return ResourceAssignments.Count == 0 ? "NA" : MPPDatePattern.Format(Start, datePattern);
                case kMPP_Field.ResourceFinish: return ResourceAssignments.Count == 0 ? "NA" : MPPDatePattern.Format(Finish, datePattern);
            }
            return "";
        }

        public Type GetResourceFieldType(int field)
        {
            switch ((kMPP_Field)field)
            {
                case kMPP_Field.ResourceID: case kMPP_Field.ResourceUniqueID: return typeof(int);
                case kMPP_Field.MaxUnits: case kMPP_Field.PeakUnits: return typeof(MPPPercent);
                case kMPP_Field.ResourceWork: return typeof(MPPWork);
                case kMPP_Field.ResourceStart: case kMPP_Field.ResourceFinish: return typeof(DateTime);
            }
            return typeof(string);
        }

        public bool SetField(int field, string value)
        {
            return SetField(field, value, null);
        }

        /// <summary>Sets a field from its text, the state before recorded for undo (one step per guid); the resource data follow.</summary>
        /// <returns>false when the text is not a value of the field.</returns>
        public bool SetField(int field, string value, object guid)
        {
            if (!ParentFile.undoManager.Record(guid, () => Store(field, value)))
                return false;
            ParentFile.reprocessResourceData();
            return true;
        }

        bool Store(int field, string value)
        {
            try
            {
                switch ((kMPP_Field)field)
                {
                    case kMPP_Field.ResourceName: Name = value; IsNull = false; break;
                    case kMPP_Field.ResourceInitialsField: Initials = value; break;
                    case kMPP_Field.ResourceGroup: Group = value; break;
                    case kMPP_Field.MaxUnits: MaxUnits = new MPPPercent(ParentFile, value); break;
                    case kMPP_Field.ResourceNotes: Notes = value; break;
                    case kMPP_Field.EmailAddress: EmailAddress = value; break;
                    case kMPP_Field.MaterialLabel: MaterialLabel = value; break;
                    case kMPP_Field.ResourceType:
                        Type.ResourceType = (MPPResourceTypeEnum)Enum.Parse(typeof(MPPResourceTypeEnum), value, true);
                        break;
                    default: return false;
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
    }
}
