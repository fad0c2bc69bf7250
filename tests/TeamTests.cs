using System;
using System.Linq;
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.HPV_Solo.Screens.Team_Planner;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Tests
{
    /// <summary>The team planner, hosted as example/ hosts it: the resources' chart above, the unassigned tasks' chart below.</summary>
    [Collection("Global")]
    public class TeamTests
    {
        static readonly DateTime Monday = new DateTime(2024, 1, 8, 8, 0, 0);

        /// <summary>A (3d, Ann), then B (2d, Bob), and C (2d, nobody): each assigned task's bar lies in its resource's row
        /// from its start, C's in the unassigned tasks' chart.</summary>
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
            Global.app = new Global.App(file);
            AlveTra.GridControl.TColumn.ColumnImages = new ImageList();
            AlveTra.GridControl.TColumn.ColumnImages.Images.Add(new Bitmap(14, 14));
            STeamPlanner view = new STeamPlanner();
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Team Planner"];
            view.gridControl.Bounds = new Rectangle(0, 0, 200, 150);
            view.teamPlannerControl.Bounds = new Rectangle(0, 0, 600, 150);
            view.teamPlannerControlUnassigned.Bounds = new Rectangle(0, 160, 600, 80);
            view.Fill(file, "Team Planner");
            Bitmap bitmap = new Bitmap(600, 240);
            using (Graphics g = Measurement.Graphics.FromImage(bitmap))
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
            }
            ResourceAssignment a = file.GetTaskById(1).ResourceAssignments[0], b = file.GetTaskById(2).ResourceAssignments[0];
            ResourceAssignment c = file.GetAllUnassignedActiveOnly().Cast<ResourceAssignment>().Single(ra => ra.Task.Name == "C");
            Assert.True(b.DrawOffset.Y > a.DrawOffset.Y && b.DrawStart > a.DrawStart);
            SkiaSharp.SKBitmap pixels = GraphicsTests.Pixels(bitmap);
            Color fill = Color.FromArgb(0x5B, 0x9B, 0xD5);
            foreach (var (ra, chart) in new[] { (a, view.teamPlannerControl), (b, view.teamPlannerControl), (c, view.teamPlannerControlUnassigned) })
            {
                uint pixel = (uint)pixels.GetPixel(chart.Left + chart.panelTasks.Left + ra.DrawOffset.X + ra.DrawFinish - 3,
                    chart.Top + chart.panelTasks.Top + ra.DrawOffset.Y + ra.DrawHeight / 2);
                Assert.Equal((uint)fill.ToArgb(), pixel);
            }
        }
    }
}
