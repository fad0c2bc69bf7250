using System;
using AlveTra;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.HPV_Solo.Screens.Team_Planner;
using Velvario.MPPPCL.Mpp;
using Velvario.TeamScheduling;
using Velvario.TeamScheduling.API.Models;

namespace Example
{
    public static partial class Program
    {
        /// <summary>
        /// The team planner of the sample project: each resource's row in the grid with its assigned tasks' bars beside it
        /// (Bob at 50% on Specification), and under them the unassigned task "User guide".
        /// </summary>
        static void TeamPlanner(string path)
        {
            MPPFile file = SampleProject.Build();
            SampleProject.AddUserGuide(file);
            file.ProjectHeader.StatusDate = SampleProject.Start;
            // This has to come before TeamPlannerView, which stores the view on Global.app.
            Global.app = new Global.App(file);
            TColumn.ColumnImages = ColumnImages();
            STeamPlanner view = TeamPlannerView(file);
            Snapshot(view.Width, view.Height, path, g => PaintTeamPlanner(view, g));
        }

        /// <summary>Creates the team planner of the file, lays its parts out (the resources' grid and chart above, the unassigned
        /// tasks' grid and chart below, the charts right of the splitter) and fills it.</summary>
        public static STeamPlanner TeamPlannerView(MPPFile file)
        {
            STeamPlanner view = new STeamPlanner();
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Team Planner"];
            view.Size = new Size(1100, 330);
            view.UpdateSplitterPosition(300);
            view.gridControl.Bounds = new Rectangle(0, 0, 300, 220);
            // The charts start at 304, four pixels right of the 300 splitter, and are 796 wide so
            // they end at the 1100 edge.
            view.teamPlannerControl.Bounds = new Rectangle(304, 0, 796, 220);
            // The unassigned part starts at 230, ten pixels under the 220-high upper part, and its
            // 100 rows end at the view's height of 330.
            view.gridControlUnassigned.Bounds = new Rectangle(0, 230, 300, 100);
            view.teamPlannerControlUnassigned.Bounds = new Rectangle(304, 230, 796, 100);
            view.Fill(file, "Team Planner");
            foreach (TeamPlannerControl chart in new[] { view.teamPlannerControl, view.teamPlannerControlUnassigned })
            {
                // The header and task panels are widened to their chart after Fill.
                // PaintTeamPlanner paints each panel at its own width, so a narrower panel would
                // leave the chart's right side blank.
                chart.panelHeader.Width = chart.panelTasks.Width = chart.Width;
            }
            return view;
        }

        /// <summary>Paints both grids and both charts' header and bars with one Graphics, each at its place.</summary>
        public static void PaintTeamPlanner(STeamPlanner view, Graphics g)
        {
            foreach (GridControl grid in new[] { view.gridControl, view.gridControlUnassigned })
            {
                PaintAt(g, grid.Bounds, grid.OnPaint);
            }
            foreach (TeamPlannerControl chart in new[] { view.teamPlannerControl, view.teamPlannerControlUnassigned })
            {
                foreach (PanelDB panel in new[] { chart.panelHeader, chart.panelTasks })
                {
                    // Panel bounds are relative to their chart, so they are offset by the chart's
                    // place on the shared Graphics. A panel at (0, 20) in the lower chart is
                    // painted at (304, 250).
                    PaintAt(g, new Rectangle(chart.Left + panel.Left, chart.Top + panel.Top, panel.Width, panel.Height), panel.OnPaint);
                }
            }
        }

        /// <summary>
        /// The team members planner: Ann's and Bob's assignments in all the team's projects as the team schedule shares them
        /// (Ann's two overlapping ones in two rows, the overlap red), Ann's day off shaded.
        /// </summary>
        static void TeamMembers(string path)
        {
            MPPFile file = SampleProject.Build();
            Resource ann = file.getResourceByName("Ann"), bob = file.getResourceByName("Bob");
            ann.EmailAddress = "ann@team.example";
            bob.EmailAddress = "bob@team.example";
            TeamWorkSchedule team = new TeamWorkSchedule();
            team.Projects.Add(new TeamProject { Id = "p1", Name = "Website", GUID = "local-file" });
            // Each row is task, member, start day in January 2024 and length in days. Finish is
            // the start plus length minus one day, at 17:00: Specification runs 11 Jan 08:00 to 16
            // Jan 17:00 and Budget 15 to 17 Jan, so the two overlap on the 15th and 16th.
            string[][] rows = { new[] { "Requirements", "ann", "8", "3" }, new[] { "Specification", "ann", "11", "6" }, new[] { "Budget", "ann", "15", "3" }, new[] { "Implementation", "bob", "17", "14" } };
            foreach (string[] row in rows)
            {
                team.Tasks.Add(new TeamTask { Id = row[0], TeamProjectId = "p1", Name = row[0], PercentComplete = row[0] == "Requirements" ? 1 : 0 });
                DateTime start = new DateTime(2024, 1, int.Parse(row[2]), 8, 0, 0);
                // The member's address is built to equal the EmailAddress given to Ann or Bob
                // above.
                team.TeamCalendar.Assignments.Add(new AssignmentInfo { Id = row[0], TeamTaskId = row[0], Email = row[1] + "@team.example", StartDate = start, FinishDate = start.AddDays(int.Parse(row[3]) - 1).Date.AddHours(17) });
            }
            // A one-day holiday: start and end are both 12 Jan, inside Ann's gap between
            // Requirements and Specification.
            team.TeamCalendar.Holidays.Add(new UPSClient_PCL.Models.TemplateOptions.Holiday { Name = "Day off", Email = "ann@team.example", StartDate = new DateTime(2024, 1, 12), EndDate = new DateTime(2024, 1, 12) });
            // Shared before the view is built and filled, so the planner reads this schedule.
            TeamWorkSchedule.Instance = team;
            Global.app = new Global.App(file);
            TColumn.ColumnImages = ColumnImages();
            AlveTra.PMO.TeamMembersPlanner.TeamMembersPlannerControl planner = new AlveTra.PMO.TeamMembersPlanner.TeamMembersPlannerControl();
            AlveTra.PMO.TeamMembersPlanner.STeamMembersPlanner view = new AlveTra.PMO.TeamMembersPlanner.STeamMembersPlanner(new GridControl(), planner, null);
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Team Members Planner"];
            view.GridControl.ScreenControlParent = view;
            view.GridControl.Parent = new Panel { Name = "panelGrid" };
            view.GridControl.Bounds = new Rectangle(0, 0, 300, 200);
            planner.Bounds = new Rectangle(304, 0, 796, 200);
            view.Fill(file, "Team Members Planner");
            // a paint may ask for another (the grid's rows grow to hold a member's rows of bars): paint again, as a host does
            bool repaint = true;
            view.OnInvalidate = () => repaint = true;
            Snapshot(1100, 200, path, g =>
            {
                // Three passes at most, and only while the last pass asked for another. Each pass
                // clears the canvas, so only the final pass's drawing ends up in the snapshot.
                for (int pass = 0; repaint && pass < 3; pass++)
                {
                    repaint = false;
                    g.Clear(Color.White);
                    PaintAt(g, view.GridControl.Bounds, view.GridControl.OnPaint);
                    PaintAt(g, planner.Bounds, e => planner.Draw(e.Graphics));
                }
            });
        }
    }
}
