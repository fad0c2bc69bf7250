using System;
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using SkiaSharp;
using Velvario.HPV_Solo.Sources.Screens.Timeline;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Tests
{
    /// <summary>The timeline view, hosted as example/ hosts it: tasks added, filled, sized and painted.</summary>
    [Collection("Global")]
    public class TimelineTests
    {
        /// <summary>A (3d, done), B (2d after A), milestone M after B, and C (4d from the start, so beside A and B in time), all on the timeline.</summary>
        static STimeline View(out MPPFile file)
        {
            // HPPMode is reset because other tests in the collection set it true.
            Global.lang = new Lang();
            Global.HPPMode = false;
            file = new MPPFile();
            file.ProjectHeader.StartDate = new DateTime(2024, 1, 8, 8, 0, 0);
            // Each row holds a name, a duration and a predecessor id. M, at 0d, is the milestone.
            string[][] rows = { new[] { "A", "3d", "" }, new[] { "B", "2d", "1" }, new[] { "M", "0d", "2" }, new[] { "C", "4d", "" } };
            foreach (string[] row in rows)
            {
                Task task = file.AddTaskAtEnd();
                task.SetField((int)kMPP_Field.Name, row[0], true);
                task.SetField((int)kMPP_Field.Duration, row[1], true);
                if (row[2] != "")
                    task.SetField((int)kMPP_Field.Predecessors, row[2], true);
            }
            file.GetTaskById(1).SetField((int)kMPP_Field.PercentComplete, "100", true);
            // A new App over this file is created directly rather than through Host.Open.
            Global.app = new Global.App(file);
            STimeline view = new STimeline(file.Views["Timeline"]);
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Timeline"];
            // Ids 1 to 4 are A, B, M and C. They are put on the timeline before Fill.
            for (int id = 1; id <= 4; id++)
                view.AllTasks.Add(file.GetTaskById(id));
            view.Fill(file, "Timeline");
            view.Size = new Size(800, 240);
            return view;
        }

        static SKBitmap Paint(STimeline view)
        {
            return GraphicsTests.Render(view.Width, view.Height, g => view.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, view.Width, view.Height))));
        }

        static uint Color(SKBitmap pixels, Task task, int dx, int dy)
        {
            // dx is counted from the bar's drawn start and dy from its row's top.
            return (uint)pixels.GetPixel(task.DrawOffset.X + task.DrawStart + dx, task.DrawOffset.Y + dy);
        }

        [Fact]
        public void TasksAreBarsInRowsWhereTheyOverlapAndMilestonesDiamondsBelow()
        {
            STimeline view = View(out MPPFile file);
            SKBitmap pixels = Paint(view);
            Task a = file.GetTaskById(1), b = file.GetTaskById(2), m = file.GetTaskById(3), c = file.GetTaskById(4);
            // A, B and M follow one another and share row 1. C overlaps A and B in time, so it
            // moves to row 2.
            Assert.Equal(new[] { 1, 1, 1, 2 }, new[] { a.TimelineRow, b.TimelineRow, m.TimelineRow, c.TimelineRow });
            Assert.True(a.DrawStart < a.DrawFinish && a.DrawFinish < b.DrawStart && b.DrawFinish == m.DrawStart);
            // Row 2 lies 35 px below row 1.
            Assert.Equal(a.DrawOffset.Y + 35, c.DrawOffset.Y);
            // A, fully done, is expected in one fill. C, with nothing done, and M's diamond 2 px
            // below its top are expected in another.
            Assert.Equal(0xFF8CB6E8u, Color(pixels, a, a.DrawFinish - a.DrawStart - 3, 32));
            Assert.Equal(0xFFD3E5FAu, Color(pixels, c, c.DrawFinish - c.DrawStart - 3, 30));
            Assert.Equal(0xFFD3E5FAu, Color(pixels, m, 0, 2));

            // the host's tooltip over A is built from the task
            string tip = null;
            view.AddToolTip = (panel, text) => tip = text;
            // The mouse sits 5 px inside A's top-left corner. The tip starts with A's name and a
            // line break.
            view.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0), new Point(a.DrawOffset.X + a.DrawStart + 5, a.DrawOffset.Y + 5));
            Assert.StartsWith("A\n", tip);

            // a date range from Wed 10 Jan to B's finish: B ends at the panel's end; C, done through Mon 8 Jan, shows none done
            c.SetField((int)kMPP_Field.PercentComplete, "25", true);
            view.View.StartDate = new DateTime(2024, 1, 10, 8, 0, 0);
            view.View.FinishDate = new DateTime(2024, 1, 12, 17, 0, 0);
            // SetDateRange applies the view's new start and finish before the next paint.
            view.SetDateRange();
            pixels = Paint(view);
            Assert.Equal(view.mainPanel.Location.X + view.mainPanel.Width, b.DrawOffset.X + b.DrawFinish);
            // 3 px into C's drawn start, the not-done fill shows.
            Assert.Equal(0xFFD3E5FAu, Color(pixels, c, 3, 30));
        }

        [Fact]
        public void AMilestoneCalloutMovesWithTheMouseButSnapsBackWhenDroppedAboveTheMilestones()
        {
            STimeline view = View(out MPPFile file);
            // A first paint sets the draw positions used below.
            Paint(view);
            Task m = file.GetTaskById(3);
            // The press lands on M's callout, 55 px below its row's top at the diamond's x.
            Point callout = new Point(m.DrawOffset.X + m.DrawStart, m.DrawOffset.Y + 55);
            MouseEventArgs left = new MouseEventArgs(MouseButtons.Left, 1, callout.X, callout.Y, 0);
            view.OnMouseDown(left, callout);
            view.OnMouseMove(left, new Point(callout.X + 40, callout.Y + 20));
            Assert.Same(m, view.GetSelectedTask());
            Assert.True(m.DrawBorders);
            // it hung centred 47 below its diamond; now 40 to the right and 20 lower
            Assert.InRange(m.TimelineOffset.Value.X - (m.DrawOffset.X + m.DrawStart), 1, 39);
            // The callout hung 47 below its diamond. After the 20 px move down it hangs 67 below
            // (47 + 20).
            Assert.Equal(67, m.TimelineOffset.Value.Y - m.DrawOffset.Y);

            // This move takes it 130 above the press point, above the milestones.
            view.OnMouseMove(left, new Point(callout.X + 40, callout.Y - 130));
            Paint(view);
            view.OnMouseUp(left);
            // On release it snaps back to 47 below.
            Assert.Equal(47, m.TimelineOffset.Value.Y - m.DrawOffset.Y);
        }

        /// <summary>Printed as a host prints, before any paint: the print lays the timeline out as a paint does, so the Start
        /// label prints left of the bars, the bars lie right under the timescale's one band and the Finish label right of them.</summary>
        [Fact]
        public void PrintingBeforeAnyPaintGivesTheTimelineWithItsStartAndFinishLabels()
        {
            STimeline view = View(out MPPFile file);
            view.PageSettings = new AdvancedPrintSettings(SettingType.View, view.View.ScreenType, view.View);
            IPrintable printable = view;
            RectangleF page = PrintEngine.GetUsefulAreaOfThePage(printable.PageSettings);
            printable.PrintStart(page);
            Assert.Equal(1, printable.NumberOfPages);
            SKBitmap pixels = GraphicsTests.Render(1100, 850, g =>
            {
                g.Clear(AlveTra.PseudoDrawing.Color.White);
                printable.PrintPage(new PrintPageEventArgs(g, page, new RectangleF(0, 0, 1100, 850), printable.PageSettings, LegendType.None), 0);
            });
            // The bars' top is the header's height plus 16 px below the page's top. Their left is
            // after a 1 px margin, the Start label's width, a 5 px gap and the extra left padding.
            float top = page.Top + view.PageSettings.HeaderHeight + 16, bars = page.Left + 1 + view.StartDateStringWidth + 5 + view.extraLeftPadding;
            // "Start" and its date left of the bars, A's bar right under the band, "Finish" and its date right of the bars
            Assert.True(GraphicsTests.Ink(pixels, new SKRectI((int)page.Left, (int)top + 4, (int)bars - 5, (int)top + 24)).Width > 40);
            // A is sampled 30 px into its bar and 3 px below the top.
            Assert.Equal(0xFF8CB6E8u, (uint)pixels.GetPixel((int)bars + 30, (int)top + 3));
            // The Finish label's ink is looked for 10 px past the bars' width.
            Assert.True(GraphicsTests.Ink(pixels, SKRectI.Create((int)bars + view.projectWidth + 10, (int)top + 4, 60, 20)).Width > 40);
        }

        /// <summary>A page with no width leaves no page count: the layout gives one page and ends.</summary>
        [Fact]
        public void PrintLayoutOnAPageWithNoWidthEnds()
        {
            STimeline view = View(out MPPFile file);
            view.PageSettings = new AdvancedPrintSettings(SettingType.View, view.View.ScreenType, view.View);
            // The page has zero width.
            var pages = new Velvario.HPV_Solo.Screens.Print.TimelinePrintComputations(view, new SizeF(0, 600), file.EarliestStart, file.ProjectHeader.FinishDate);
            // Compute runs on a task with a 5 s limit, so a layout that never ends fails the test
            // instead of hanging it.
            Assert.True(System.Threading.Tasks.Task.Run(pages.Compute).Wait(5000));
            Assert.Single(pages.PagesInfo);
        }
    }
}
