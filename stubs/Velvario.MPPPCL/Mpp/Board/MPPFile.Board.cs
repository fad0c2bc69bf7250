// Stand-in for the maker's project-file library Velvario.MPPPCL: task statuses and the outline code lookup tables (the risk field's levels).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvario.MPPPCL.Mpp
{
    public partial class MPPFile
    {
        public OutlineCode Outline_Code = new OutlineCode();

        /// <summary>
        /// Each task's status as of the status date: complete at 100%; a future task when it starts after the date; on
        /// schedule when its percent complete reaches the share of its work due by the date, late when it does not.
        /// </summary>
        internal void SetStatuses()
        {
            DateTime date = ProjectHeader.DateStatus;
            foreach (Task t in AllTasks.Cast<Task>().Where(x => !x.IsNull))
            {
                MPXCalendar cal = t.GetCalendar();
                double work = cal.GetWork(t.Start, t.Finish), due = cal.GetWork(t.Start, date < t.Finish ? date : t.Finish);
                MPPStatusTypeEnum status = t.PercentComplete.IsCompleted ? MPPStatusTypeEnum.Complete : t.Start > date ? MPPStatusTypeEnum.FutureTask
                    : (double)t.PercentComplete.Percent >= (work > 0 ? due / work * 100 : 100) ? MPPStatusTypeEnum.OnSchedule : MPPStatusTypeEnum.Late;
                t.Status = new MPPStatus(this) { StatusType = status };
            }
        }
    }

    /// <summary>The value lists of the project's custom fields, by field id (0x0B400000 | field).</summary>
    public class OutlineCode
    {
        public Dictionary<int, List<LookupTableEntry>> LookupTables = new Dictionary<int, List<LookupTableEntry>>();
    }

    public class LookupTableEntry
    {
        public object Value;
    }
}
