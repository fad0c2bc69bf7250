// Stand-in for Velvario.TeamScheduling: the team's work schedule, as the team-schedule server shares it. Without a server it is not active.
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Velvario.TeamScheduling.API.Models;

namespace Velvario.TeamScheduling
{
    /// <summary>
    /// The work schedule of the user's team: its projects, tasks and calendar. Instance is set when the app connects to the team-schedule server.
    /// </summary>
    public class TeamWorkSchedule
    {
        public static TeamWorkSchedule Instance { get; set; }

        public static bool Active
        {
            get { return Instance != null; }
        }

        public TeamCalendar TeamCalendar = new TeamCalendar();
        public List<TeamProject> Projects = new List<TeamProject>();
        public List<TeamTask> Tasks = new List<TeamTask>();
        /// <summary>Called when the open project changed locally, so the team schedule sends it to the server.</summary>
        public Action LocalProjectChanged;

        public TeamTask GetTaskById(string id)
        {
            return Tasks.FirstOrDefault(t => t.Id == id);
        }

        public TeamProject GetProjectById(string id)
        {
            return Projects.FirstOrDefault(p => p.Id == id);
        }

        public void OnLocalProjectChanged()
        {
            LocalProjectChanged?.Invoke();
        }
    }

    public partial class TeamProject
    {
        public string Id, Name;
    }

    public partial class TeamTask
    {
        public string Id, TeamProjectId, Name;
    }

    /// <summary>
    /// The team members' assignments and time off.
    /// </summary>
    public partial class TeamCalendar
    {
        public List<AssignmentInfo> Assignments = new List<AssignmentInfo>();
        public List<UPSClient_PCL.Models.TemplateOptions.Holiday> Holidays = new List<UPSClient_PCL.Models.TemplateOptions.Holiday>();

        public TeamMemberCalendar GetTeamMemberCalendar(string email)
        {
            return new TeamMemberCalendar { Assignments = Assignments.Where(a => a.Email == email).ToList() };
        }

        /// <summary>Whether the member has more than one assignment on a day of the period; overallocations are those assignments.</summary>
        public bool IsOverallocated(string email, DateTime start, DateTime finish, out AssignmentInfo[] overallocations)
        {
            AssignmentInfo[] mine = Assignments.Where(a => a.Email == email && a.StartDate <= finish && a.FinishDate >= start).ToArray();
            overallocations = mine.Where(a => mine.Any(b => b != a && b.StartDate <= a.FinishDate && b.FinishDate >= a.StartDate)).ToArray();
            return overallocations.Length > 0;
        }

        /// <summary>Whether the member's time off overlaps the period.</summary>
        public bool IsOverlappingTimeOffHoliday(string email, DateTime start, DateTime finish, out UPSClient_PCL.Models.TemplateOptions.Holiday[] holidays)
        {
            holidays = Holidays.Where(h => h.Email == email && h.StartDate <= finish && h.EndDate >= start).ToArray();
            return holidays.Length > 0;
        }
    }

    /// <summary>
    /// One team member's assignments in the team schedule.
    /// </summary>
    public partial class TeamMemberCalendar
    {
        public List<AssignmentInfo> Assignments;

        /// <summary>The member's assignments in all the team's projects laid in rows, as the planner shows them:
        /// each in the first row that is free at its start.</summary>
        public RollupAssignments GetAssignmentsRollup(object teamMember)
        {
            List<DateTime> rowEnds = new List<DateTime>();
            RollupAssignments rollup = new RollupAssignments();
            Resource member = (Resource)teamMember;
            foreach (AssignmentInfo a in Assignments.OrderBy(a => a.StartDate))
            {
                int row = rowEnds.FindIndex(end => end <= a.StartDate);
                if (row < 0)
                {
                    row = rowEnds.Count;
                    rowEnds.Add(a.FinishDate);
                }
                else
                    rowEnds[row] = a.FinishDate;
                // the team task, as the assignment's task in the member's file
                Task task = new Task(member.ParentFile) { Name = TeamWorkSchedule.Instance?.GetTaskById(a.TeamTaskId)?.Name ?? "", Start = a.StartDate, Finish = a.FinishDate };
                rollup.Scheduled.Add(new ResourceAssignment(task, member) { Tag = a, Row = row });
            }
            rollup.RowsScheduled = rowEnds.Count;
            return rollup;
        }
    }

    /// <summary>
    /// Whether the app's work-schedule panel (shown beside a resource cell) is up; the app sets these.
    /// </summary>
    public static partial class TeamSchedulingAppInterop
    {
        public static Func<bool> WorkScheduleFloatingPanelIsVisible, WorkScheduleFloatingPanelIsMouseOver;
        public static Action HideWorkScheduleFloatingPanelAction;

        public static bool GetWorkScheduleFloatingPanelIsVisible()
        {
            return WorkScheduleFloatingPanelIsVisible != null && WorkScheduleFloatingPanelIsVisible();
        }

        public static bool GetWorkScheduleFloatingPanelIsMouseOver()
        {
            return WorkScheduleFloatingPanelIsMouseOver != null && WorkScheduleFloatingPanelIsMouseOver();
        }

        public static void HideWorkScheduleFloatingPanel()
        {
            HideWorkScheduleFloatingPanelAction?.Invoke();
        }
    }
}

namespace Velvario.TeamScheduling.API.Models
{
    /// <summary>
    /// One assignment of a team member in the team schedule.
    /// </summary>
    public class AssignmentInfo
    {
        public string Id, TeamTaskId, Email;
        public DateTime StartDate, FinishDate;
    }
}
