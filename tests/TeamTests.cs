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
        /// <summary>
        /// The expected dates below are counted in whole days from this Monday at 8:00.
        /// </summary>
        static readonly DateTime Monday = new DateTime(2024, 1, 8, 8, 0, 0);

        /// <summary>A (3d, Ann), then B (2d, Bob), and C (2d, nobody): each assigned task's bar lies in its resource's row
        /// from its start to the end of its last day (where B's starts), C's in the unassigned tasks' chart; the unassigned lane
        /// of the grid names no resource; a print's first page has the bars. Bob's bar, pressed and dragged a day right as the host
        /// forwards the mouse, starts B a day later.</summary>
        [Fact]
        public void TeamPlannerDrawsEachResourcesBarsAndTheUnassignedTasks()
        {
            // Tests in the "Global" collection share the static Global state and don't run in
            // parallel, so each test sets the language and mode it relies on.
            Global.lang = new Lang();
            Global.HPPMode = true;
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = file.ProjectHeader.StatusDate = Monday;
            // Each row's cells feed fields 14, 29, 47 and 49 in that order. An empty cell leaves
            // its field unset, so A and C get no predecessor and C gets no resource.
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
            // As in the host, the view becomes the active and upper view before its View is set
            // and it is filled.
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Team Planner"];
            // The grid is 200 wide. The upper chart covers y 0 to 150 and the unassigned chart
            // covers y 160 to 240, so both fit the 600 x 240 render without overlapping.
            view.gridControl.Bounds = new Rectangle(0, 0, 200, 150);
            view.teamPlannerControl.Bounds = new Rectangle(0, 0, 600, 150);
            view.teamPlannerControlUnassigned.Bounds = new Rectangle(0, 160, 600, 80);
            view.Fill(file, "Team Planner");
            SkiaSharp.SKBitmap pixels = GraphicsTests.Render(600, 240, g =>
            {
                g.Clear(Color.White);
                foreach (TeamPlannerControl chart in new[] { view.teamPlannerControl, view.teamPlannerControlUnassigned })
                {
                    // The panel is given its chart's full 600 pixels so that every bar is painted.
                    chart.panelTasks.Width = chart.Width;
                    // Save and Restore keep one chart's translation and clip from carrying into
                    // the next chart's paint.
                    g.Save();
                    // Each panel is painted at its own place in the shared bitmap, which is why
                    // the pixel lookups below add the chart and panel offsets.
                    g.TranslateTransform(chart.Left + chart.panelTasks.Left, chart.Top + chart.panelTasks.Top);
                    g.SetClip(new RectangleF(0, 0, chart.Width, chart.panelTasks.Height));
                    chart.panelTasks.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, chart.Width, chart.panelTasks.Height)));
                    g.Restore();
                }
            });
            // Ids follow insertion order, so 1 is A and 2 is B, and each has one assignment. C is
            // found among the unassigned by its name instead.
            ResourceAssignment a = file.GetTaskById(1).ResourceAssignments[0], b = file.GetTaskById(2).ResourceAssignments[0];
            ResourceAssignment c = file.GetAllUnassignedActiveOnly().Cast<ResourceAssignment>().Single(ra => ra.Task.Name == "C");
            // Bob's row lies below Ann's.
            Assert.True(b.DrawOffset.Y > a.DrawOffset.Y);
            Assert.Equal(b.DrawStart, a.DrawFinish + 1); // a bar stops a pixel short of its end
            Color fill = Color.FromArgb(0x5B, 0x9B, 0xD5);
            foreach (var (ra, chart) in new[] { (a, view.teamPlannerControl), (b, view.teamPlannerControl), (c, view.teamPlannerControlUnassigned) })
            {
                // The sample is taken 3 px left of the bar's drawn end at half its height, inside
                // the bar and clear of its edge.
                uint pixel = (uint)pixels.GetPixel(chart.Left + chart.panelTasks.Left + ra.DrawOffset.X + ra.DrawFinish - 3,
                    chart.Top + chart.panelTasks.Top + ra.DrawOffset.Y + ra.DrawHeight / 2);
                Assert.Equal((uint)fill.ToArgb(), pixel);
            }
            // The unassigned lane of the grid is painted alone. Any opaque pixel with red below
            // 128 counts as text.
            SkiaSharp.SKBitmap lane = GraphicsTests.Render(200, 80, g => view.gridControlUnassigned.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, 200, 80))));
            Assert.DoesNotContain(lane.Pixels, p => p.Alpha > 0 && p.Red < 128);   // no text: cell 2 is the unscheduled tasks' lane


            // printed as a host prints it, the first page holds the bars too
            view.PageSettings = new AdvancedPrintSettings(SettingType.View, view.View.ScreenType, view.View);
            // The view is printed through IPrintable, as a host does. PrintStart lays out the
            // useful area of the page before page 0 is printed.
            IPrintable printable = view;
            RectangleF page = PrintEngine.GetUsefulAreaOfThePage(printable.PageSettings);
            printable.PrintStart(page);
            SkiaSharp.SKBitmap printed = GraphicsTests.Render(1100, 850, g => printable.PrintPage(new PrintPageEventArgs(g, page, new RectangleF(0, 0, 1100, 850), printable.PageSettings, LegendType.None), 0));
            // The bars' fill appears somewhere on the printed first page.
            Assert.Contains(new SkiaSharp.SKColor((uint)fill.ToArgb()), printed.Pixels);

            TeamPlannerControl upper = view.teamPlannerControl;
            // The tooltip hooks are set to do nothing, as this test has no host to show tips.
            upper.AddToolTip = (panel, text) => { };
            upper.RemoveToolTip = () => { };
            // The press lands 5 px inside B's start at half its height. The release is one
            // timescale step to the right, which the assertion below takes to be one day.
            Point press = new Point(b.DrawOffset.X + b.DrawStart + 5, b.DrawOffset.Y + b.DrawHeight / 2), to = new Point(press.X + (int)upper.gantt.Step, press.Y);
            // MousePosition is in screen coordinates. The press point is panel-relative, so
            // panelTasks.Top is added to its y.
            upper.MousePosition = upper.PointToScreen(new Point(press.X, upper.panelTasks.Top + press.Y));
            // Down, move, then up, in the order the host forwards them.
            upper.panelTasks_MouseDown(upper.panelTasks, new MouseEventArgs(MouseButtons.Left, 1, press.X, press.Y, 0));
            upper.panelTasks_MouseMove(upper.panelTasks, new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            upper.panelTasks_MouseUp(upper.panelTasks, new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
            // A takes Mon to Wed, so B started Thu (Monday + 3). One day later is Fri, which is
            // Monday + 4.
            Assert.Equal(Monday.AddDays(4), (DateTime)file.GetTaskById(2).Start);
        }

        /// <summary>With no project open, the mouse moved, released and double-clicked over the team planner's chart does nothing.</summary>
        [Fact]
        public void TeamPlannerWithNoProjectIgnoresTheMouse()
        {
            Global.lang = new Lang();
            // The opened file has no tasks and the view is never filled.
            Host.Open(new MPPFile());
            TeamPlannerControl chart = new STeamPlanner().teamPlannerControl;
            chart.AddToolTip = (panel, text) => { };
            chart.RemoveToolTip = () => { };
            // There are no asserts. The test passes when none of these three handlers throws.
            chart.panelTasks_MouseMove(chart.panelTasks, new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0));
            chart.panelTasks_MouseUp(chart.panelTasks, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            chart.panelTasks_DoubleClick(chart.panelTasks, EventArgs.Empty);
        }

        /// <summary>Ann's two overlapping assignments in the team's schedule lie in two rows of bars: her grid row grows to hold
        /// them (the grid asks the host for another paint), so that Bob's row starts in the grid where his bar lies in the chart.
        /// In HPP mode, Bob's bar moved and then stretched moves and stretches its task in the file.</summary>
        [Fact]
        public void TeamMembersPlannerGrowsAMembersGridRowToHoldHerRowsOfBars()
        {
            Global.lang = new Lang();
            Global.HPPMode = true;
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = Monday;
            Task task = file.AddTaskAtEnd();
            task.SetField(14, "A", true);
            // The resources are created by assigning A to both names, which lets getResourceByName
            // find them below.
            task.SetField(49, "Ann;Bob", true);
            // The team's assignments are matched by email, built below as the member's name plus
            // "@team.example".
            file.getResourceByName("Ann").EmailAddress = "ann@team.example";
            file.getResourceByName("Bob").EmailAddress = "bob@team.example";
            TeamWorkSchedule team = new TeamWorkSchedule();
            team.Projects.Add(new TeamProject { Id = "p", Name = "P", GUID = "local-file" });
            // Each row holds a team task id, a member and a day in January. X runs from Mon 8 Jan
            // to Wed 10 Jan 17:00 and Y from Tue 9 Jan to Thu 11 Jan 17:00. They overlap on the
            // 9th and 10th, so Ann needs two rows of bars.
            foreach (string[] row in new[] { new[] { "X", "ann", "8" }, new[] { "Y", "ann", "9" }, new[] { "Z", "bob", "8" } })
            {
                // All three team tasks point at A's UniqueID, so changing Z changes A in the file.
                team.Tasks.Add(new TeamTask { Id = row[0], TeamProjectId = "p", Name = row[0], TaskUniqueId = task.UniqueID });
                DateTime start = new DateTime(2024, 1, int.Parse(row[2]), 8, 0, 0);
                team.TeamCalendar.Assignments.Add(new AssignmentInfo { Id = row[0], TeamTaskId = row[0], Email = row[1] + "@team.example", StartDate = start, FinishDate = start.AddDays(2).Date.AddHours(17) });
            }
            TeamWorkSchedule.Instance = team;
            TeamSchedulingAppInterop.ProjectFile = () => file;
            var planner = new AlveTra.PMO.TeamMembersPlanner.TeamMembersPlannerControl { Editable = true };
            var view = MembersView(file, planner);
            // repaint starts true so the loop runs at least once. A pass that invalidates the view
            // (the grid growing a row) asks for one more pass, up to three.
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
            // Ann's grid row holds her two rows of bars.
            Assert.Equal(2 * view.View.TPLayout.BarHeightTeamPlanner, annRowHeight);
            Assert.Equal(annRowHeight + 3, view.Items.Single(item => item.Resource.Name == "Bob").Assignments[0].DrawingInfo.Y); // bars lie 3 below their row's top

            // Bob's bar moved a day (20 px) right, then its right end stretched a day: A, Z's task in the file, follows
            var z = view.Items.Single(item => item.Resource.Name == "Bob").Assignments[0].DrawingInfo;
            // z.Y is measured below the timescale, so the timescale's height is added to get the
            // mouse y.
            int y = view.View.Timescale.Height + (int)(z.Y + z.Height / 2);
            // The first press, 5 px inside the left end, moves the bar. The second, 3 px inside
            // the right end, stretches it.
            foreach (int x in new[] { (int)z.X + 5, (int)(z.X + z.Width) - 3 })
            {
                planner.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                planner.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x + 20, y, 0));
                planner.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x + 20, y, 0));
                // A redraw after each gesture refreshes DrawingInfo before the next press reads
                // it.
                using (Graphics g = Measurement.Graphics.FromImage(new Bitmap(600, 200)))
                    planner.Draw(g);
            }
            // A now starts Tue 9 Jan 8:00 and finishes Thu 11 Jan 17:00.
            Assert.Equal(Monday.AddDays(1), (DateTime)task.Start);
            Assert.Equal(Monday.AddDays(3).AddHours(9), (DateTime)task.Finish);
            // The static schedule and file hooks are cleared so later tests don't see them.
            TeamWorkSchedule.Instance = null;
            TeamSchedulingAppInterop.ProjectFile = null;
        }

        /// <summary>Bob's bar, selected, paints though the team's schedule doesn't hold its task.</summary>
        [Fact]
        public void TeamMembersPlannerPaintsASelectedBarWhoseTeamTaskIsUnknown()
        {
            Global.lang = new Lang();
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = Monday;
            file.AddTaskAtEnd().SetField(49, "Bob", true);
            file.getResourceByName("Bob").EmailAddress = "bob@team.example";
            TeamWorkSchedule team = new TeamWorkSchedule();
            // The team has no tasks, so Z's TeamTaskId matches none.
            team.TeamCalendar.Assignments.Add(new AssignmentInfo { Id = "Z", TeamTaskId = "Z", Email = "bob@team.example", StartDate = Monday, FinishDate = Monday.AddHours(9) });
            TeamWorkSchedule.Instance = team;
            var planner = new AlveTra.PMO.TeamMembersPlanner.TeamMembersPlannerControl();
            var view = MembersView(file, planner);
            // The bar is selected before any draw.
            planner.SelectedAssignment = view.Items.Single().Assignments[0];
            using (Graphics g = Measurement.Graphics.FromImage(new Bitmap(600, 200)))
                planner.Draw(g);
            Assert.NotNull(planner.SelectedAssignment.DrawingInfo);
            TeamWorkSchedule.Instance = null;
        }

        /// <summary>Opens the file and fills a team members planner view over the planner, its grid 300 and its chart 600 pixels wide.</summary>
        static AlveTra.PMO.TeamMembersPlanner.STeamMembersPlanner MembersView(MPPFile file, AlveTra.PMO.TeamMembersPlanner.TeamMembersPlannerControl planner)
        {
            Host.Open(file);
            var view = new AlveTra.PMO.TeamMembersPlanner.STeamMembersPlanner(new AlveTra.GridControl.GridControl(), planner, null);
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Team Members Planner"];
            // The grid gets its screen parent and a parent panel before its bounds are set and the
            // view is filled.
            view.GridControl.ScreenControlParent = view;
            view.GridControl.Parent = new Panel { Name = "panelGrid" };
            view.GridControl.Bounds = new Rectangle(0, 0, 300, 200);
            planner.Bounds = new Rectangle(0, 0, 600, 200);
            view.Fill(file, "Team Members Planner");
            return view;
        }
    }
}
