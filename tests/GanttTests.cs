/*
 * Exercises the Gantt chart view end to end: it builds a four-task project in memory, hosts it in
 * an SGanttChart, paints grid and chart into one bitmap, and checks pixels, bar positions and task
 * fields. Chart sets shared global state (language, the HPP flag, the graphics-path factory, the
 * active and upper view) before opening the file, so every test starts by calling it, and the
 * "Global" collection keeps these tests from running in parallel with the other classes in that
 * collection. The tests paint after each change before reading a task's Draw* values or pixels,
 * because Middle and PixelAt use the offsets that painting leaves on each task. Drag and
 * AddDCollapseAndScrollTwoRows drive the same chart through mouse events and view commands.
 */
using System;
using System.Linq;
using AlveTra;
using AlveTra.Common;
using AlveTra.Gantt_Chart;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Tests
{
    /// <summary>The Gantt chart view, hosted as example/ hosts it: grid and chart side by side, painted with one Graphics.</summary>
    [Collection("Global")]
    public class GanttTests
    {
        /// <summary>
        /// Project start, 8 January 2024 at 8:00; the drag test's expected start of 17 January at
        /// 8:00 keeps this time of day.
        /// </summary>
        static readonly DateTime Monday = new DateTime(2024, 1, 8, 8, 0, 0);

        /// <summary>A summary "S" over A (3d) and B (2d, after A), then C (4d, after B) outside it; the view filled and laid out.</summary>
        static SGanttChart Chart(out MPPFile file, bool hpp = false)
        {
            Global.lang = new Lang();
            Global.HPPMode = hpp;
            DrawShape.ScreenGantt.CreateGraphicsPath = () => new GraphicsPath();
            file = new MPPFile();
            file.ProjectHeader.StartDate = Monday;
            // Each row holds a name, a duration, a predecessor given by its 1-based row position
            // ("2" is A, "3" is B) and a fourth value that is 2 only for the two rows under S.
            string[][] rows = { new[] { "S", "", "", "1" }, new[] { "A", "3d", "", "2" }, new[] { "B", "2d", "2", "2" }, new[] { "C", "4d", "3", "1" } };
            foreach (string[] row in rows)
            {
                Task task = file.AddTaskAtEnd();
                task.SetField(14, row[0], true);
                task.SetField(85, row[3], true);
                // Empty cells are skipped, so S gets no duration of its own and neither S nor A
                // gets a predecessor.
                if (row[1] != "")
                    task.SetField(29, row[1], true);
                if (row[2] != "")
                    task.SetField(47, row[2], true);
            }
            Host.Open(file);
            SGanttChart chart = new SGanttChart();
            Global.app.activeView = Global.app.upperView = chart;
            chart.View = file.Views["Gantt Chart"];
            chart.Fill(file, "Gantt Chart");
            chart.Size = new Size(900, 200);
            // The splitter sits at 300 and the chart starts at 304, leaving a 4-pixel gap; 304 +
            // 596 fills the 900-pixel width.
            chart.UpdateSplitterPosition(300);
            chart.gridControl.Bounds = new Rectangle(0, 0, 300, 200);
            chart.ganttControl.Bounds = new Rectangle(304, 0, 596, 200);
            return chart;
        }

        static Bitmap Paint(SGanttChart chart)
        {
            Bitmap bitmap = new Bitmap(chart.Width, chart.Height);
            using (Graphics g = Measurement.Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.Save();
                // The grid sits at the origin, so it paints in bitmap coordinates under a clip of
                // its own bounds.
                g.SetClip(chart.gridControl.Bounds);
                chart.gridControl.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, chart.gridControl.Width, chart.gridControl.Height)));
                g.Restore();
                g.Save();
                // The chart paints in its own coordinates, so the transform shifts them by its
                // Left and Top, and the clip is given in those shifted coordinates.
                g.TranslateTransform(chart.ganttControl.Left, chart.ganttControl.Top);
                g.SetClip(new RectangleF(0, 0, chart.ganttControl.Width, chart.ganttControl.Height));
                chart.ganttControl.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, chart.ganttControl.Width, chart.ganttControl.Height)));
                g.Restore();
            }
            return bitmap;
        }

        static Task Named(MPPFile file, string name)
        {
            // First throws InvalidOperationException if no task has the name.
            return file.AllTasks.Cast<Task>().First(t => t.Name == name);
        }

        /// <summary>The middle of a task's bar, in the chart's panel of bars.</summary>
        static Point Middle(Task task)
        {
            // DrawStart and DrawFinish are x positions within the row, added to the row's offset;
            // with offset X 10, start 0 and finish 60 the middle is at x 40.
            return new Point(task.DrawOffset.X + (task.DrawStart + task.DrawFinish) / 2, task.DrawOffset.Y + task.DrawHeight / 2);
        }

        /// <summary>The colour (ARGB) painted at a point of the chart's panel of bars.</summary>
        static uint PixelAt(Bitmap bitmap, SGanttChart chart, Point inPanel)
        {
            // Panel coordinates become bitmap ones by adding the chart's Left, and its Top plus
            // the panel's Top within it; the cast to uint lets results compare with the 0xFF...u
            // literals.
            return (uint)GraphicsTests.Pixels(bitmap).GetPixel(chart.ganttControl.Left + inPanel.X, chart.ganttControl.Top + chart.ganttControl.panelTasks.Top + inPanel.Y);
        }

        /// <summary>Adds a task D after C, collapses S and scrolls past the two rows shown above D (S and C).</summary>
        static Task AddDCollapseAndScrollTwoRows(SGanttChart chart)
        {
            // Index 4 follows S, A, B and C, so D becomes the fifth task; the refresh comes before
            // collapsing so the new row is included.
            Task d = chart.View.InsertTask(4);
            d.SetField(14, "D", true);
            chart.RefreshScreen(true);
            chart.CollapseAll();
            chart.ScrollVTo(2);
            return d;
        }

        [Fact]
        public void ChartDrawsEachRowsBarBesideItAndCollapsingASummaryHidesItsBars()
        {
            SGanttChart chart = Chart(out MPPFile file);
            Bitmap bitmap = Paint(chart);
            Task a = Named(file, "A"), c = Named(file, "C");
            // With default colours a normal bar is blue.
            Assert.Equal((uint)Color.Blue.ToArgb(), PixelAt(bitmap, chart, Middle(c)));
            // x is the middle of the sixth day column (5.5 steps from the chart's left edge),
            // where silver is expected rather than the white background.
            Assert.Equal((uint)Color.Silver.ToArgb(), PixelAt(bitmap, chart, new Point((int)(5.5 * chart.ganttControl.gantt.Step), 140)));
            // The two links are A to B and B to C.
            Assert.Equal(2, chart.ganttControl.gantt.allRelations.Count);
            int rowHeight = Math.Max(chart.View.MinRowHeight, chart.View.GLayout.BarHeight);
            // A is the second row and C the fourth, so their offsets differ by two row heights.
            Assert.Equal(2 * rowHeight, c.DrawOffset.Y - a.DrawOffset.Y);
            Assert.True(c.DrawOffset.X > a.DrawOffset.X + a.DrawFinish);

            // green bars and purple links, which stay so when the views refresh
            chart.SetBarColor(MPPColor.FromArgb(unchecked((int)0xFF00FF00)), MPPColor.FromArgb(unchecked((int)0xFF800080)));
            Global.app.RefreshItems(chart.View.Name);
            bitmap = Paint(chart);
            Task b = Named(file, "B");
            Assert.Equal(0xFF00FF00u, PixelAt(bitmap, chart, Middle(c)));
            // Five pixels past B's bar end and one below its middle lies on the link from B to C.
            Assert.Equal(0xFF800080u, PixelAt(bitmap, chart, new Point(b.DrawOffset.X + b.DrawFinish + 5, Middle(b).Y + 1)));
            int y = a.DrawOffset.Y;
            chart.ScrollVTo(1);
            Paint(chart);
            // Scrolling one row moves every shown bar up by exactly one row height.
            Assert.Equal(y - rowHeight, a.DrawOffset.Y);
            chart.ScrollVTo(0);
            chart.CollapseAll();
            Paint(chart);
            // Collapsing S hides A (height 0), while C, outside S, keeps its bar.
            Assert.Equal(0, a.DrawHeight);
            Assert.True(c.DrawHeight > 0);
            // with S collapsed and the chart scrolled two rows, D is the first row shown: a click on it finds D
            Task d = AddDCollapseAndScrollTwoRows(chart);
            Paint(chart);
            Gantt bars = chart.ganttControl.gantt;
            // 200 matches the height the chart was given; the row found for D's top is its index
            // in AllTasks (4), so the lookup skips the collapsed and scrolled-off rows.
            Assert.Same(d, bars.AllTasks[bars.RowIndexForYPosition(d.DrawOffset.Y + 1, 200)]);
        }

        [Fact]
        public void TimescaleScrollsToDatesAndTasksAndZoomChangesItsUnits()
        {
            SGanttChart chart = Chart(out MPPFile file);
            GanttControl gantt = chart.ganttControl;
            var pixels = GraphicsTests.Pixels(Paint(chart));
            int step = (int)gantt.gantt.Step, tier = chart.View.Timescale.TopBottomTier;
            // the bottom tier names each day's weekday: Monday's label comes again a week on, Tuesday's differs
            Func<int, string> dayLabel = d => string.Concat(Enumerable.Range(0, step * (tier - 1)).Select(i => pixels.GetPixel(gantt.Left + d * step + i % step, gantt.Top + tier + i / step)));
            Assert.Equal(dayLabel(0), dayLabel(7));
            Assert.NotEqual(dayLabel(0), dayLabel(1));
            DateTime first = gantt.gantt.mDate;
            // Each scroll step moves the first shown date by one day, and scrolling left undoes
            // it.
            chart.ScrollTimescaleRight();
            Assert.Equal(first.AddDays(1), gantt.gantt.mDate);
            chart.ScrollTimescaleLeft();
            Assert.Equal(first, gantt.gantt.mDate);
            chart.GoToDate(new DateTime(2024, 1, 17));
            Assert.Equal(new DateTime(2024, 1, 17), gantt.gantt.mDate);
            // The scroll bar counts days here: two less than its value at 17 January gives 15
            // January.
            chart.ScrollTimescaleTo(gantt.hScrollBar.Value - 2);
            Assert.Equal(new DateTime(2024, 1, 15), gantt.gantt.mDate);
            Task c = Named(file, "C");
            // ScrollToTask follows the focused grid row, so focusing a cell in C's row makes the
            // chart start at C's start date.
            chart.gridControl.FocusedCell = chart.gridControl.TRows[chart.AllTasks.IndexOf(c)].Cells[1];
            chart.ScrollToTask();
            Assert.Equal(c.Start.Date.Date, gantt.gantt.mDate);
            // Zooming out from day units gives weeks below months, and zooming in returns to days.
            chart.ZoomOut();
            Assert.Equal(UnitsTypes.Week, gantt.mTimescale.BottomTier.Units);
            Assert.Equal(UnitsTypes.Month, gantt.mTimescale.MiddleTier.Units);
            chart.ZoomIn();
            Assert.Equal(UnitsTypes.Day, gantt.mTimescale.BottomTier.Units);
        }

        /// <summary>Presses at a point of the bars' panel, drags by (dx, dy) and lets go.</summary>
        static void Drag(GanttControl gantt, Point from, int dx, int dy)
        {
            // The press and release carry a click count of 1, the moves 0; moving halfway first
            // gives the control an intermediate drag position.
            gantt.panelTasks.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            gantt.panelTasks.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, from.X + dx / 2, from.Y + dy / 2, 0));
            gantt.panelTasks.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, from.X + dx, from.Y + dy, 0));
            gantt.panelTasks.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, from.X + dx, from.Y + dy, 0));
        }

        [Fact]
        public void DraggingBarsMovesResizesSetsProgressLinksAndSplitsTasks()
        {
            SGanttChart chart = Chart(out MPPFile file, true);
            GanttControl gantt = chart.ganttControl;
            Task a = Named(file, "A"), b = Named(file, "B"), c = Named(file, "C");
            float day = gantt.gantt.Step;
            Paint(chart);
            // Dragging C's middle two days right moves its start from 15 to 17 January, keeping
            // 8:00.
            Drag(gantt, Middle(c), (int)(2 * day), 0);
            Assert.Equal(new DateTime(2024, 1, 17, 8, 0, 0), c.Start);
            Paint(chart);
            // Dragging the bar's right end one day lengthens C from 4 days to 5.
            Drag(gantt, new Point(c.DrawOffset.X + c.DrawFinish, Middle(c).Y), (int)day, 0);
            Assert.Equal(5, c.Duration.Duration);
            Paint(chart);
            // Dragging from the left end of A by a third of its width sets its progress to about a
            // third; the range allows for rounding to whole pixels.
            Drag(gantt, new Point(a.DrawOffset.X + a.DrawStart, Middle(a).Y), (int)(a.DrawFinish - a.DrawStart) / 3, 0);
            Assert.InRange(a.PercentComplete.Percent, 30, 36);
            Bitmap bitmap = Paint(chart);
            int sixth = (a.DrawFinish - a.DrawStart) / 6;
            // A sixth of the way in lies inside the progress part of the bar, five sixths of the
            // way in does not, so the two pixels differ.
            Assert.NotEqual(PixelAt(bitmap, chart, new Point(a.DrawOffset.X + a.DrawStart + sixth, Middle(a).Y)), PixelAt(bitmap, chart, new Point(a.DrawOffset.X + a.DrawFinish - sixth, Middle(a).Y)));
            // Dragging from A's middle onto C's middle links A as a predecessor of C.
            Drag(gantt, Middle(a), Middle(c).X - Middle(a).X, Middle(c).Y - Middle(a).Y);
            Assert.Contains(c.Predecessors, r => r.RelTask == a);
            Paint(chart);
            // After SplitTask, dragging from 1.5 days into B by one day leaves one split that
            // starts a day after B's start date.
            chart.SplitTask();
            Drag(gantt, new Point(b.DrawOffset.X + b.DrawStart + (int)(day * 1.5), Middle(b).Y), (int)day, 0);
            Assert.Single(b.Splits);
            Assert.Equal(b.Start.Date.Date.AddDays(1), b.Splits[0].Start);
            // The bar colour no longer fills that spot once the task is split.
            Assert.NotEqual((uint)Color.Blue.ToArgb(), PixelAt(Paint(chart), chart, new Point(b.DrawOffset.X + (int)(day * 1.5), Middle(b).Y)));
        }

        [Fact]
        public void CriticalPathProgressLinesAndDrawingsAreDrawn()
        {
            SGanttChart chart = Chart(out MPPFile file);
            Task c = Named(file, "C");
            chart.ShowCriticalPath();
            ViewData view = chart.View;
            DateTime line = new DateTime(2024, 1, 9);
            view.ProgressLines.ProgressLineDates.Add(line, new ProgressLineDataItem(line, ProgressLineDataItem.ProgressLineType.PROGRESS_LINE_AS_OF_DATE));
            Drawing box = new Drawing { Type = (int)Drawing.ShapeTypes.dtshpRectangle, Pos_Date_Tml = new DateTime(2024, 1, 22), Pos_V_Tml = 100, SizeWidth = 40, SizeHeight = 20, Line_Color = 9 };
            box.Coordinates.Add(new Point(0, 0));
            box.Coordinates.Add(new Point(40, 20));
            view.Drawings.Add(box);
            Bitmap bitmap = Paint(chart);
            Task b = Named(file, "B");
            // With the critical path shown, C's bar and the link from B into C are red.
            Assert.Equal((uint)Color.Red.ToArgb(), PixelAt(bitmap, chart, Middle(c)));
            Assert.Equal((uint)Color.Red.ToArgb(), PixelAt(bitmap, chart, new Point(b.DrawOffset.X + b.DrawFinish + 5, Middle(b).Y + 1)));
            ProgressLineDataItem item = (ProgressLineDataItem)view.ProgressLines.ProgressLineDates[line];
            Assert.True(item.Visible);
            // The progress line for 9 January is drawn red at its Left.
            Assert.Equal((uint)Color.Red.ToArgb(), PixelAt(bitmap, chart, new Point((int)item.Left, 120)));
            float day = chart.ganttControl.gantt.Step;
            // 22 January is 14 days after the project start, so the box starts at 14 steps; 20 is
            // half its 40-pixel width and 100 is its Pos_V_Tml.
            Assert.Equal((uint)Color.Green.ToArgb(), PixelAt(bitmap, chart, new Point((int)(14 * day) + 20, 100)));
            // scrolled past two shown rows (S, with A and B collapsed under it, and C), the box moves up by those two rows
            AddDCollapseAndScrollTwoRows(chart);
            int rowHeight = Math.Max(view.MinRowHeight, view.GLayout.BarHeight);
            Assert.Equal((uint)Color.Green.ToArgb(), PixelAt(Paint(chart), chart, new Point((int)(14 * day) + 20, 100 - 2 * rowHeight)));
        }

        [Fact]
        public void HighlightingARowInTheGridHighlightsItInTheChartAndTheOtherWayRound()
        {
            SGanttChart chart = Chart(out MPPFile file);
            Task b = Named(file, "B");
            int row = chart.AllTasks.IndexOf(b);
            // Setting the chart's row highlight passes it to both halves.
            chart.HightlightRow = row;
            Assert.Equal(row, chart.ganttControl.gantt.Highlight);
            Assert.Equal(row, chart.gridControl.Highlight);
            Paint(chart);
            Task c = Named(file, "C");
            // Moving the mouse with no button over C's row in the bar panel highlights that row in
            // both the chart and the grid.
            chart.ganttControl.panelTasks.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 5, Middle(c).Y, 0));
            Assert.Equal(chart.AllTasks.IndexOf(c), chart.gridControl.Highlight);
            Assert.Equal(chart.AllTasks.IndexOf(c), chart.ganttControl.gantt.Highlight);
        }
    }
}
