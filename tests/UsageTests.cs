using System;
using System.Linq;
using AlveTra;
using AlveTra.Gantt_Chart;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using SkiaSharp;
using Velvario.HPV_Solo.Screens.Resource_Usage;
using Velvario.HPV_Solo.Screens.Task_Usage;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Tests
{
    /// <summary>The usage views, hosted as example/ hosts them: the usage panel's rows start under the timescale header.</summary>
    [Collection("Global")]
    public class UsageTests
    {
        /// <summary>A (2d, Ann) on Monday, then B (2d, Ann and Bob at 150%), as a host sets it up before it creates a view.</summary>
        static MPPFile Project()
        {
            Global.lang = new Lang();
            Global.HPPMode = false;
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = new DateTime(2024, 1, 8, 8, 0, 0);
            string[][] rows = { new[] { "A", "", "Ann" }, new[] { "B", "1", "Ann;Bob[150%]" } };
            foreach (string[] row in rows)
            {
                Task task = file.AddTaskAtEnd();
                task.SetField((int)kMPP_Field.Name, row[0], true);
                task.SetField((int)kMPP_Field.Duration, "2d", true);
                if (row[1] != "")
                    task.SetField((int)kMPP_Field.Predecessors, row[1], true);
                task.SetField((int)kMPP_Field.ResourceNames, row[2], true);
            }
            Host.Open(file);
            return file;
        }

        /// <summary>Fills the view, lays out its usage panel and header and paints the panel.</summary>
        static SKBitmap Paint(ScreenControl view, MPPFile file, string name, Control panel, PanelDB header)
        {
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views[name];
            view.Fill(file, name);
            panel.Bounds = new Rectangle(0, 0, 600, 200);
            header.Bounds = new Rectangle(0, 0, 600, view.View.Timescale.Height);
            return GraphicsTests.Render(600, 200, g => panel.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, 600, 200))));
        }

        /// <summary>The text pixels (dark green channel: black or red text on white or yellow; or red only) inside a day's cell of a row.</summary>
        static int Ink(SKBitmap pixels, ScreenControl view, PanelDB header, int row, int day, bool red = false)
        {
            float w = GanttUnit.GetUnitSize(view.View.Timescale, Global.app.mFile.DatePattern, 100, false, 50);
            int x = (int)(day * w), y = header.Height + row * view.View.MinRowHeight, ink = 0;
            for (int i = x + 1; i < x + w - 3; i++)
                for (int j = y + 1; j < y + 15; j++)
                    ink += pixels.GetPixel(i, j).Green < 128 && (!red || pixels.GetPixel(i, j).Red > 200) ? 1 : 0;
            return ink;
        }

        /// <summary>The same count for a text drawn as the views draw a cell's work.</summary>
        static int Ink(string text, Font font, ScreenControl view, PanelDB header, int row, int day, Brush brush = null)
        {
            float w = GanttUnit.GetUnitSize(view.View.Timescale, Global.app.mFile.DatePattern, 100, false, 50);
            SKBitmap pixels = GraphicsTests.Render(600, 200, g =>
            {
                g.Clear(Color.White);
                StringFormat sf = new StringFormat { Alignment = StringAlignment.Far, Trimming = StringTrimming.Character, FormatFlags = StringFormatFlags.NoWrap };
                g.DrawString(text, font, brush ?? Brushes.Black, new RectangleF(day * w - 1, header.Height + row * view.View.MinRowHeight, w, view.View.MinRowHeight), sf);
            });
            return Ink(pixels, view, header, row, day);
        }

        /// <summary>Each task with its assignments under it, row for row with the grid; A's 8h on Monday, nothing on Wednesday;
        /// C (2d, nobody) has no work.</summary>
        [Fact]
        public void TaskUsageShowsEachRowsWorkPerDay()
        {
            MPPFile file = Project();
            Task c = file.AddTaskAtEnd();
            c.SetField((int)kMPP_Field.Duration, "2d", true);
            STaskUsage view = new STaskUsage();
            SKBitmap pixels = Paint(view, file, "Task Usage", view.panelTaskUsage, view.panelHeader);
            Assert.Equal(6, view.taskUsage.TUInfoCol.Count);
            for (int i = 0; i < 6; i++)
                Assert.Same(view.mppTree.TRows[i].Tag, view.taskUsage.TUInfoCol[i].objUsage);
            Assert.Equal(Ink("8h", view.taskUsage.TUInfoCol[0].font, view, view.panelHeader, 0, 0), Ink(pixels, view, view.panelHeader, 0, 0));
            Assert.Equal(0, Ink(pixels, view, view.panelHeader, 0, 2));
            Assert.Equal(0, Ink(pixels, view, view.panelHeader, 5, 0));
        }

        /// <summary>Each resource with its assignments: Ann's 8h on Monday (hours, not minutes), Bob's 12h on Wednesday (150%, red).</summary>
        [Fact]
        public void ResourceUsageShowsEachResourcesWorkPerDay()
        {
            MPPFile file = Project();
            SResourceUsage view = new SResourceUsage();
            SKBitmap pixels = Paint(view, file, "Resource Usage", view.panelResUsage, view.panelHeader);
            TaskUsageInfoCollection rows = view.resUsage.RUInfoCol;
            Assert.Equal(new object[] { "Ann", "A", "B", "Bob", "B" }, new object[] { ((Resource)rows[0].objUsage).Name, ((Task)rows[1].objUsage).Name,
                ((Task)rows[2].objUsage).Name, ((Resource)rows[3].objUsage).Name, ((Task)rows[4].objUsage).Name });
            Assert.Equal(Ink("8h", rows[0].font, view, view.panelHeader, 0, 0), Ink(pixels, view, view.panelHeader, 0, 0));
            Assert.Equal(Ink("12h", rows[3].font, view, view.panelHeader, 3, 2, Brushes.Red), Ink(pixels, view, view.panelHeader, 3, 2));
            Assert.True(Ink(pixels, view, view.panelHeader, 3, 2, true) > 10);
        }

        /// <summary>With A's and Ann's rows collapsed, C is the fifth row shown in the task usage and Cy the fourth in the resource usage:
        /// going to them scrolls the row above them to the top.</summary>
        [Fact]
        public void GoToIDCountsOnlyTheRowsShown()
        {
            MPPFile file = Project();
            Task c = file.AddTaskAtEnd();
            c.SetField((int)kMPP_Field.Duration, "2d", true);
            c.SetField((int)kMPP_Field.ResourceNames, "Cy", true);
            STaskUsage tasks = new STaskUsage();
            Paint(tasks, file, "Task Usage", tasks.panelTaskUsage, tasks.panelHeader);
            tasks.mppTree.TRows[0].Expanded = false;
            tasks.GoToID(null, 3);
            Assert.Equal(3, tasks.vScrollBarTaskUsage.Value);
            SResourceUsage resources = new SResourceUsage();
            Paint(resources, file, "Resource Usage", resources.panelResUsage, resources.panelHeader);
            resources.mppTree.TRows[0].Expanded = false;
            resources.GoToID(null, 3);
            Assert.Equal(2, resources.vScrollBar.Value);
        }

        /// <summary>Replace all in a usage view changes the matching task or resource rows; the assignment rows under them, which show
        /// the other side's name, hold no field to replace and are left as they are.</summary>
        [Fact]
        public void ReplaceInAUsageViewChangesTheItemRowsAndLeavesTheAssignmentRows()
        {
            MPPFile file = Project();
            ScreenControl.FindTasks_Status.FindWhat = "b";
            ScreenControl.FindTasks_Status.ReplaceWith = "R";
            SResourceUsage resources = new SResourceUsage();
            Paint(resources, file, "Resource Usage", resources.panelResUsage, resources.panelHeader);
            resources.FindTasks_status.FieldType = (int)kMPP_Field.ResourceName;
            resources.mppTree.FocusedCell = resources.mppTree.TRows[2].Cells[1];
            Assert.Equal(0, resources.ReplaceWith());
            Assert.Equal(1, resources.ReplaceAllWith());
            Assert.Equal("Rob", file.GetAllResources().Cast<Resource>().Last().Name);
            STaskUsage tasks = new STaskUsage();
            Paint(tasks, file, "Task Usage", tasks.panelTaskUsage, tasks.panelHeader);
            Assert.Equal(1, tasks.ReplaceAllWith());
            Assert.Equal(new[] { "A", "R" }, file.AllTasks.Cast<Task>().Skip(1).Select(t => t.Name));
        }
    }
}
