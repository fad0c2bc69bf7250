using System;
using System.Linq;
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.HPV_Solo.Screens.Team_Planner;
using Velvario.MPPPCL.Mpp;
using Velvario.TeamScheduling;
using Velvario.TeamScheduling.API.Models;
using Xunit;

namespace Tests
{
    /// <summary>The team planner, hosted as example/ hosts it: the resources' chart above, the unassigned tasks' chart below.</summary>
    [Collection("Global")]
    public class TeamTests
    {
        static readonly DateTime Monday = new DateTime(2024, 1, 8, 8, 0, 0);

        /// <summary>A (3d, Ann), then B (2d, Bob), and C (2d, nobody): each assigned task's bar lies in its resource's row
        /// from its start, C's in the unassigned tasks' chart; a print's first page has the bars.</summary>
        [Fact]
        public void TeamPlannerDrawsEachResourcesBarsAndTheUnassignedTasks()
        {
            Global.lang = new Lang();
            Global.HPPMode = false;
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = file.ProjectHeader.StatusDate = Monday;
            string[][] rows = { new[] { "A", "3d", "", "Ann" }, new[] { "B", "2d", "1", "Bob" }, new[] { "C", "2d", "", "" } };
            foreach (string[] row in rows)
            {
                Task task = file.AddTaskAtEnd();
                task.SetField(14, row[0], true);
                task.SetField(29, row[1], true);
                if (row[2] != "")
                    task.SetField(47, row[2], true);
                if (row[3] != "")
                    task.SetField(49, row[3], true);
            }
            Host.Open(file);
            STeamPlanner view = new STeamPlanner();
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Team Planner"];
            view.gridControl.Bounds = new Rectangle(0, 0, 200, 150);
            view.teamPlannerControl.Bounds = new Rectangle(0, 0, 600, 150);
            view.teamPlannerControlUnassigned.Bounds = new Rectangle(0, 160, 600, 80);
            view.Fill(file, "Team Planner");
            SkiaSharp.SKBitmap pixels = GraphicsTests.Render(600, 240, g =>
            {
                g.Clear(Color.White);
                foreach (TeamPlannerControl chart in new[] { view.teamPlannerControl, view.teamPlannerControlUnassigned })
                {
                    chart.panelTasks.Width = chart.Width;
                    g.Save();
                    g.TranslateTransform(chart.Left + chart.panelTasks.Left, chart.Top + chart.panelTasks.Top);
                    g.SetClip(new RectangleF(0, 0, chart.Width, chart.panelTasks.Height));
                    chart.panelTasks.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, chart.Width, chart.panelTasks.Height)));
                    g.Restore();
                }
            });
            ResourceAssignment a = file.GetTaskById(1).ResourceAssignments[0], b = file.GetTaskById(2).ResourceAssignments[0];
            ResourceAssignment c = file.GetAllUnassignedActiveOnly().Cast<ResourceAssignment>().Single(ra => ra.Task.Name == "C");
            Assert.True(b.DrawOffset.Y > a.DrawOffset.Y && b.DrawStart > a.DrawStart);
            Color fill = Color.FromArgb(0x5B, 0x9B, 0xD5);
            foreach (var (ra, chart) in new[] { (a, view.teamPlannerControl), (b, view.teamPlannerControl), (c, view.teamPlannerControlUnassigned) })
            {
                uint pixel = (uint)pixels.GetPixel(chart.Left + chart.panelTasks.Left + ra.DrawOffset.X + ra.DrawFinish - 3,
                    chart.Top + chart.panelTasks.Top + ra.DrawOffset.Y + ra.DrawHeight / 2);
                Assert.Equal((uint)fill.ToArgb(), pixel);
            }

            // printed as a host prints it, the first page holds the bars too
            view.PageSettings = new AdvancedPrintSettings(SettingType.View, view.View.ScreenType, view.View);
            IPrintable printable = view;
            RectangleF page = PrintEngine.GetUsefulAreaOfThePage(printable.PageSettings);
            printable.PrintStart(page);
            SkiaSharp.SKBitmap printed = GraphicsTests.Render(1100, 850, g => printable.PrintPage(new PrintPageEventArgs(g, page, new RectangleF(0, 0, 1100, 850), printable.PageSettings, LegendType.None), 0));
            Assert.Contains(new SkiaSharp.SKColor((uint)fill.ToArgb()), printed.Pixels);
        }

        /// <summary>Ann's two overlapping assignments in the team's schedule lie in two rows of bars: her grid row grows to hold
        /// them (the grid asks the host for another paint), so that Bob's row starts in the grid where his bar lies in the chart.</summary>
        [Fact]
        public void TeamMembersPlannerGrowsAMembersGridRowToHoldHerRowsOfBars()
        {
            Global.lang = new Lang();
            Global.HPPMode = false;
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = Monday;
            Task task = file.AddTaskAtEnd();
            task.SetField(14, "A", true);
            task.SetField(49, "Ann;Bob", true);
            file.getResourceByName("Ann").EmailAddress = "ann@team.example";
            file.getResourceByName("Bob").EmailAddress = "bob@team.example";
            TeamWorkSchedule team = new TeamWorkSchedule();
            team.Projects.Add(new TeamProject { Id = "p", Name = "P", GUID = "local-file" });
            foreach (string[] row in new[] { new[] { "X", "ann", "8" }, new[] { "Y", "ann", "9" }, new[] { "Z", "bob", "8" } })
            {
                team.Tasks.Add(new TeamTask { Id = row[0], TeamProjectId = "p", Name = row[0] });
                DateTime start = new DateTime(2024, 1, int.Parse(row[2]), 8, 0, 0);
                team.TeamCalendar.Assignments.Add(new AssignmentInfo { Id = row[0], TeamTaskId = row[0], Email = row[1] + "@team.example", StartDate = start, FinishDate = start.AddDays(2).Date.AddHours(17) });
            }
            TeamWorkSchedule.Instance = team;
            Host.Open(file);
            var planner = new AlveTra.PMO.TeamMembersPlanner.TeamMembersPlannerControl();
            var view = new AlveTra.PMO.TeamMembersPlanner.STeamMembersPlanner(new AlveTra.GridControl.GridControl(), planner, null);
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Team Members Planner"];
            view.GridControl.ScreenControlParent = view;
            view.GridControl.Parent = new Panel { Name = "panelGrid" };
            view.GridControl.Bounds = new Rectangle(0, 0, 300, 200);
            planner.Bounds = new Rectangle(0, 0, 600, 200);
            view.Fill(file, "Team Members Planner");
            bool repaint = true;
            view.OnInvalidate = () => repaint = true;
            for (int pass = 0; repaint && pass < 3; pass++)
            {
                repaint = false;
                using (Graphics g = Measurement.Graphics.FromImage(new Bitmap(600, 200)))
                {
                    view.GridControl.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, 300, 200)));
                    planner.Draw(g);
                }
            }
            int annRowHeight = view.GridControl.TRows[0].Height;
            Assert.Equal(2 * view.View.TPLayout.BarHeightTeamPlanner, annRowHeight);
            Assert.Equal(annRowHeight + 3, view.Items.Single(item => item.Resource.Name == "Bob").Assignments[0].DrawingInfo.Y); // bars lie 3 below their row's top
            TeamWorkSchedule.Instance = null;
        }
    }
}
