using System;
using AlveTra;
using AlveTra.PMO.Legend;
using AlveTra.PseudoDrawing;
using AlveTra.Screens;
using AlveTra.PseudoInteractions;
using Velvario.HPV_Solo.Screens.Resource_Sheet;
using Velvario.HPV_Solo.Screens.Task_Sheet;
using Velvario.MPPPCL.Mpp;
using AlveTra.GridControl;
using GridControl = AlveTra.GridControl.GridControl;

namespace Example
{
    /// <summary>
    /// Plays the host: builds a sample project, creates a view, fills it, paints it and writes a PNG.
    /// Run as: dotnet run --project example -- &lt;view&gt; &lt;out.png&gt;, or print &lt;view&gt; &lt;out.png&gt; to print the view's pages.
    /// </summary>
    public static partial class Program
    {
        /// <summary>The views that are no printable view (IPrintable) of the project.</summary>
        static readonly string[] NotPrinted = { "legend", "taskboard", "bubble", "collab" };
        static readonly string[] Views = { "legend", "tasksheet", "tasksheet-edit", "resourcesheet", "gantt", "gantt-zoom", "gantt-drag", "network", "calendar", "teamplanner", "teammembers", "taskusage", "resourceusage", "timeline", "taskboard", "bubble", "resourcegraph", "collab" };

        public static int Main(string[] args)
        {
            string print = null;
            if (args.Length == 3 && args[0] == "print")
            {
                print = args[2];
                args = new[] { args[1], null };
            }
            if (args.Length < 2 || Array.IndexOf(Views, args[0]) < 0 || (print != null && Array.IndexOf(NotPrinted, args[0]) >= 0))
            {
                Console.WriteLine("usage: dotnet run --project example -- <view> <out.png>");
                Console.WriteLine("       dotnet run --project example -- print <view> <out.png>");
                Console.WriteLine("views: " + string.Join(", ", Views));
                return args.Length == 0 ? 0 : 1;
            }
            Global.lang = new Lang();
            if (args[0] == "legend")
            {
                Legend(args[1]);
            }
            else if (args[0] == "taskboard")
            {
                TaskBoard(args[1]);
            }
            else if (args[0] == "collab")
            {
                Collab(args[1]);
            }
            else if (args[0] == "bubble")
            {
                Bubble(args[1]);
            }
            else if (args[0] == "calendar")
            {
                Calendar(args[1]);
            }
            else if (args[0] == "teammembers")
            {
                TeamMembers(args[1]);
            }
            else if (args[0] == "teamplanner")
            {
                TeamPlanner(args[1]);
            }
            else if (args[0].EndsWith("usage"))
            {
                Usage(args[0] == "taskusage" ? "Task Usage" : "Resource Usage", args[1]);
            }
            else if (args[0] == "timeline")
            {
                Timeline(args[1]);
            }
            else if (args[0] == "resourcegraph")
            {
                ResourceGraph(args[1]);
            }
            else if (args[0] == "network")
            {
                Network(args[1]);
            }
            else if (args[0].StartsWith("gantt"))
            {
                Gantt(args[0], args[1]);
            }
            else
            {
                Sheet(args[0].StartsWith("tasksheet") ? "Task Sheet" : "Resource Sheet", args[1], args[0] == "tasksheet-edit");
            }
            if (print != null)
            {
                Print(Global.app.activeView, print);
            }
            return 0;
        }

        /// <summary>The view legend: its title and coloured items, in columns that wrap at its height.</summary>
        static void Legend(string path)
        {
            ViewLegendControl legend = new ViewLegendControl();
            legend.Width = 460;
            legend.Height = 120;
            legend.AddItem("Critical task", Color.Red);
            legend.AddItem("Task", Color.CornflowerBlue);
            legend.AddItem("Milestone", Color.Black);
            legend.AddItem("Summary", Color.Gray);
            legend.AddItem("Progress", Color.Navy);
            legend.AddItem("Baseline", Color.Silver, Color.DimGray);
            legend.AddItem("Slack", Color.Teal);

            Snapshot(legend.Width, legend.Height, path, g => legend.Draw(g));
        }

        /// <summary>
        /// A sheet view of the sample project: the grid with the view's table, one row per task or resource. "tasksheet-edit"
        /// edits it as a user would (HPPMode on): a longer duration for Requirements, a row inserted above Testing with a name
        /// and a duration typed in and linked after Implementation, and the Finish column selected.
        /// </summary>
        static void Sheet(string name, string path, bool edit)
        {
            MPPFile file = SampleProject.Build();
            file.ShowPredecessorsExceptionMessageForTasks = text => Console.WriteLine(text);
            Global.HPPMode = edit;
            Global.app = new Global.App(file);
            TColumn.ColumnImages = ColumnImages();
            ScreenControl view;
            GridControl grid;
            if (name == "Task Sheet")
            {
                STaskSheet sheet = new STaskSheet();
                view = sheet;
                grid = sheet.gridControl;
            }
            else
            {
                SResourceSheet sheet = new SResourceSheet();
                view = sheet;
                grid = sheet.gridControl;
            }
            Global.app.activeView = Global.app.upperView = view;
            EditBox box = new EditBox();
            box.Attach(grid);
            view.View = file.Views[name];
            view.Fill(file, name);
            view.Size = new Size(700, 240);
            grid.Size = new Size(684, 240);
            if (edit)
            {
                Paint(grid, null);
                box.Type(grid, grid.TRows[1].Cells[3], "5d");
                Click(grid, grid.TRows[6].Cells[0], 5);
                grid.ProcessKey(Keys.Insert);
                box.Type(grid, grid.TRows[6].Cells[2], "Code review");
                box.Type(grid, grid.TRows[6].Cells[3], "2d");
                Click(grid, grid.TRows[5].Cells[0], 5);
                Control.ModifierKeys = Keys.Control;
                grid.KeyControl = true;
                Click(grid, grid.TRows[6].Cells[0], 5);
                Control.ModifierKeys = 0;
                grid.KeyControl = false;
                view.Link();
                grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, grid.GetColumnStart(5) + 20, 5, 0));
            }
            Paint(grid, path);
        }

        /// <summary>A click of the left button at x pixels into the cell, as the host forwards it to the grid.</summary>
        public static void Click(GridControl grid, TCell cell, int x = 20)
        {
            Point p = grid.GetCellLocation(cell);
            grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X + x, p.Y + 5, 0));
            grid.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X + x, p.Y + 5, 0));
        }

        /// <summary>
        /// The Gantt chart of the sample project, with some progress and a task that has slack: the grid and the chart side
        /// by side at the splitter. "gantt" shows the critical path, a progress line, a drawing and a highlighted row;
        /// "gantt-zoom" zooms out and scrolls to a date; "gantt-drag" drags bars (move, resize, progress, link, split).
        /// </summary>
        static void Gantt(string how, string path)
        {
            MPPFile file = SampleProject.Build();
            Task doc = SampleProject.AddUserGuide(file);
            SampleProject.SetProgress(file);
            Global.app = new Global.App(file);
            TColumn.ColumnImages = ColumnImages();
            Global.HPPMode = how == "gantt-drag";
            AlveTra.Common.DrawShape.ScreenGantt.CreateGraphicsPath = () => new GraphicsPath();
            SGanttChart chart = new SGanttChart();
            Global.app.activeView = Global.app.upperView = chart;
            new EditBox().Attach(chart.gridControl);
            FillAndLayOut(chart, file);
            AlveTra.Gantt_Chart.GanttControl gantt = chart.ganttControl;
            if (how == "gantt")
            {
                chart.ShowCriticalPath();
                DateTime line = new DateTime(2024, 1, 12);
                chart.View.ProgressLines.ProgressLineDates.Add(line, new ProgressLineDataItem(line, ProgressLineDataItem.ProgressLineType.PROGRESS_LINE_AS_OF_DATE));
                chart.View.ProgressLines.ProgressLinesDateDisplay.Show = true;
                chart.View.Drawings.Add(new Drawing { Type = (int)Drawing.ShapeTypes.dtshpText, Text = "Code freeze", Pos_Date_Tml = new DateTime(2024, 1, 29), Pos_V_Tml = 190, SizeWidth = 90, SizeHeight = 20 });
                chart.HightlightRow = 6;
            }
            else if (how == "gantt-zoom")
            {
                chart.ZoomOut();
                chart.GoToDate(new DateTime(2024, 1, 15));
            }
            else
            {
                float day = gantt.gantt.Step;
                PaintGantt(chart, null);
                Task testing = file.GetTaskById(7), impl = file.GetTaskById(6);
                DragBar(gantt, testing.DrawOffset.X + testing.DrawFinish, testing, (int)(2 * day), 0);
                DragBar(gantt, impl.DrawOffset.X + (impl.DrawStart + impl.DrawFinish) / 2, impl, (int)(4 * day), 0);
                DragBar(gantt, impl.DrawOffset.X + impl.DrawStart + (int)(3 * day), impl, (int)(2 * day), 0, true);
                DragBar(gantt, doc.DrawOffset.X + doc.DrawStart, doc, (int)(2 * day), 0);
                DragBar(gantt, doc.DrawOffset.X + doc.DrawStart + 5, doc, testing.DrawOffset.X + (testing.DrawStart + testing.DrawFinish) / 2 - doc.DrawOffset.X - doc.DrawStart - 5,
                    testing.DrawOffset.Y - doc.DrawOffset.Y);
            }
            PaintGantt(chart, path);
        }

        /// <summary>Fills the Gantt chart view of the file and lays out its grid and chart side by side at the splitter.</summary>
        static void FillAndLayOut(SGanttChart chart, MPPFile file)
        {
            chart.View = file.Views["Gantt Chart"];
            chart.Fill(file, "Gantt Chart");
            chart.Size = new Size(1100, 260);
            chart.UpdateSplitterPosition(420);
            chart.gridControl.Bounds = new Rectangle(0, 0, 420, 260);
            chart.ganttControl.Bounds = new Rectangle(424, 0, 676, 260);
        }

        /// <summary>Presses on a task's bar at x, drags it by (dx, dy) and lets go, as the user's mouse would; repaints after.</summary>
        static void DragBar(AlveTra.Gantt_Chart.GanttControl gantt, int x, Task task, int dx, int dy, bool split = false)
        {
            int y = task.DrawOffset.Y + task.DrawHeight / 2;
            if (split)
            {
                ((SGanttChart)gantt.Screen).SplitTask();
            }
            gantt.panelTasks.OnMouseDown(new AlveTra.PseudoInteractions.MouseEventArgs(AlveTra.PseudoInteractions.MouseButtons.Left, 1, x, y, 0));
            gantt.panelTasks.OnMouseMove(new AlveTra.PseudoInteractions.MouseEventArgs(AlveTra.PseudoInteractions.MouseButtons.Left, 0, x + dx, y + dy, 0));
            gantt.panelTasks.OnMouseUp(new AlveTra.PseudoInteractions.MouseEventArgs(AlveTra.PseudoInteractions.MouseButtons.Left, 1, x + dx, y + dy, 0));
            PaintGantt((SGanttChart)gantt.Screen, null);
        }

        /// <summary>Paints the grid and the chart with one Graphics, each at its place, and writes the PNG if a path is given.</summary>
        static void PaintGantt(SGanttChart chart, string path)
        {
            Snapshot(chart.Width, chart.Height, path, g =>
            {
                PaintAt(g, chart.gridControl.Bounds, chart.gridControl.OnPaint);
                PaintAt(g, chart.ganttControl.Bounds, chart.ganttControl.OnPaint);
            });
        }

        /// <summary>The app's image of the indicators column header: an "i" in a circle.</summary>
        static ImageList ColumnImages()
        {
            Bitmap info = new Bitmap(14, 14);
            using (Graphics g = Measurement.Graphics.FromImage(info))
            {
                g.FillEllipse(new SolidBrush(Color.FromArgb(70, 110, 170)), 0, 0, 13, 13);
                g.DrawString("i", new Font("DejaVu Sans", 8, FontStyle.Bold), Brushes.White, 4, 0);
            }
            ImageList images = new ImageList();
            images.Images.Add(info);
            return images;
        }

        static void Paint(GridControl grid, string path)
        {
            Snapshot(grid.Width, grid.Height, path, g => grid.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, grid.Width, grid.Height))));
        }

        /// <summary>A white bitmap of this size, painted by the action; written as a PNG if a path is given.</summary>
        static Bitmap Snapshot(int width, int height, string path, Action<Graphics> paint)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Measurement.Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                paint(g);
            }
            if (path != null)
            {
                bitmap.Save(path);
            }
            return bitmap;
        }

        /// <summary>Paints one part of a view at its place: moves the Graphics to the part's corner, clips to the part, paints, and puts the Graphics back.</summary>
        static void PaintAt(Graphics g, Rectangle at, Action<PaintEventArgs> paint)
        {
            g.Save();
            g.TranslateTransform(at.Left, at.Top);
            g.SetClip(new RectangleF(0, 0, at.Width, at.Height));
            paint(new PaintEventArgs(g, new Rectangle(0, 0, at.Width, at.Height)));
            g.Restore();
        }
    }
}
