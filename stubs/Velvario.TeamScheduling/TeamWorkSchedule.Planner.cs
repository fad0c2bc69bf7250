// Stand-in for Velvario.TeamScheduling: what the team members planner and the work-schedule calendar read from the team schedule.
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Velvario.TeamScheduling.API.Models;
using Velvario.TeamScheduling.Models;

namespace Velvario.TeamScheduling
{
    public partial class TeamProject
    {
        /// <summary>The project file's id on the drive ("local-file" for a file that is not on it).</summary>
        public string GUID;
    }

    public partial class TeamTask
    {
        /// <summary>The task's unique id in its project file.</summary>
        public int TaskUniqueId;
        /// <summary>How much of the task is done, 0 to 1.</summary>
        public double PercentComplete;
    }

    public partial class TeamCalendar
    {
        public DayOfWeek FirstDayOfWeek = DayOfWeek.Sunday;
        /// <summary>The team's working days of the week.</summary>
        public List<DayOfWeek> WorkingDays = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };

        /// <summary>Whether the member has time off within [start, finish).</summary>
        public bool IsInTimeOff(string email, DateTime start, DateTime finish)
        {
            return Holidays.Any(h => h.Email == email && h.StartDate < finish && h.EndDate.Date.AddDays(1) > start);
        }

        /// <summary>How the member's day stands: time off (comment = its name), a nonworking day, or free, one or more assignments.</summary>
        public DayStatusValues GetDayStatus(string email, DateTime day, out string comment)
        {
            comment = null;
            DateTime next = day.Date.AddDays(1);
            UPSClient_PCL.Models.TemplateOptions.Holiday off = Holidays.FirstOrDefault(h => h.Email == email && h.StartDate < next && h.EndDate.Date.AddDays(1) > day.Date);
            if (off != null)
            {
                comment = off.Name;
                return DayStatusValues.TimeOff;
            }
            if (!WorkingDays.Contains(day.DayOfWeek))
                return DayStatusValues.NonWorking;
            int calls = Assignments.Count(a => a.Email == email && a.StartDate < next && a.FinishDate > day.Date);
            return calls == 0 ? DayStatusValues.Free : calls == 1 ? DayStatusValues.OneCall : DayStatusValues.OverAllocated;
        }
    }

    /// <summary>A team member's work schedule: the periods it reads in.</summary>
    public class TeamMemberWorkScheduleCalendar
    {
        public struct DateRange
        {
            public DateTime Start, Finish;
        }
    }

    public partial class TeamMemberCalendar
    {
        /// <summary>The periods in which two or more of the member's assignments run at once.</summary>
        public TeamMemberWorkScheduleCalendar.DateRange[] GetOverallocationIntervals()
        {
            List<TeamMemberWorkScheduleCalendar.DateRange> ranges = new List<TeamMemberWorkScheduleCalendar.DateRange>();
            var edges = Assignments.SelectMany(a => new[] { Tuple.Create(a.StartDate, 1), Tuple.Create(a.FinishDate, -1) }).OrderBy(e => e.Item1).ThenBy(e => e.Item2);
            int running = 0;
            DateTime from = DateTime.MinValue;
            foreach (var e in edges)
            {
                running += e.Item2;
                if (running == 2 && e.Item2 > 0)
                    from = e.Item1;
                else if (running == 1 && e.Item2 < 0 && e.Item1 > from)
                    ranges.Add(new TeamMemberWorkScheduleCalendar.DateRange { Start = from, Finish = e.Item1 });
            }
            return ranges.ToArray();
        }
    }

    public static partial class TeamSchedulingAppInterop
    {
        /// <summary>The drive id of the open project file and the open file itself; the app sets these.</summary>
        public static Func<string> Drive365FileId;
        public static Func<MPPFile> ProjectFile;

        public static string GetDrive365FileId()
        {
            return Drive365FileId?.Invoke();
        }

        public static MPPFile GetProjectFile()
        {
            return ProjectFile?.Invoke();
        }
    }
}
