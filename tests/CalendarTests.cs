using System;
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.HPV_Solo.Screens.Calendar;
using Velvario.HPV_Solo.Screens.Print;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Tests
{
    /// <summary>The calendar view, hosted as example/ hosts it: days of 100 px, weeks of 100 px from Sunday 7 Jan 2024.</summary>
    [Collection("Global")]
    public class CalendarTests
    {
        /// <summary>Draft (3d from Mon 8 Jan 8:00), Review (4d after it, over the weekend) and n tasks of 2d beside Draft.</summary>
        static SCalendar View(int parallel)
        {
            Global.lang = new Lang();
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = new DateTime(2024, 1, 8, 8, 0, 0);
            for (int i = 0; i < parallel + 2; i++)
            {
                Task task = file.AddTaskAtEnd();
                // Task 1 is Draft, task 2 is Review, and the parallel tasks are P2, P3 and so on.
                task.SetField((int)kMPP_Field.Name, i == 0 ? "Draft" : i == 1 ? "Review" : "P" + i, true);
                task.SetField((int)kMPP_Field.Duration, i == 0 ? "3d" : i == 1 ? "4d" : "2d", true);
            }
            // This is set after the loop so that task 2 exists. Review then starts after Draft.
            file.GetTaskById(2).SetField((int)kMPP_Field.Predecessors, "1", true);
            Global.app = new Global.App(file);
            SCalendar view = new SCalendar();
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Calendar"];
            view.Fill(file, "Calendar");
            view.Size = new Size(716, 400);
            view.SetWidth();
            // The table is 700 px for 7 day columns of 100 px, starting on Sunday.
            view.calendarTable.Size = new Size(700, 400);
            return view;
        }

        static bool Blue(SkiaSharp.SKBitmap pixels, int x, int y)
        {
            SkiaSharp.SKColor c = pixels.GetPixel(x, y);
            // A pixel counts as bar colour when it is strongly blue with little red.
            return c.Blue > 200 && c.Red < 100;
        }

        [Fact]
        public void BarsCoverTheirDaysWeekByWeekAndAClickSelectsOne()
        {
            SCalendar view = View(1);
            SkiaSharp.SKBitmap pixels = GraphicsTests.Render(700, 400, g => view.calendarTable.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, 700, 400))));

            // a bar's top edge is 16 px under its week's top: Draft Mon-Wed, Review Thu-Sat and on Mon-Tue of the next week
            Assert.True(Blue(pixels, 120, 15) && Blue(pixels, 380, 15) && Blue(pixels, 600, 15));
            Assert.True(Blue(pixels, 150, 115) && Blue(pixels, 280, 115));
            // Wed 17 (x 350, week two) and Sun 7 (x 50) carry no bar.
            Assert.False(Blue(pixels, 350, 115) || Blue(pixels, 50, 15));

            // The click at (150, 120) lands on Review's bar on Mon 15.
            view.calendarTable.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 150, 120, 0));
            Assert.Equal("Review", ((Task)view.GetSelectedItems()[0]).Name);

            // weeks of 40 px show one sub-row: P2 (Mon-Tue 17:00) is hidden, so a "..." marker shows on Mon and Tue only
            view.calendarTable.Size = new Size(700, 160);
            pixels = GraphicsTests.Render(700, 160, g => view.calendarTable.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, 700, 160))));
            // These pixels are 7 px into the Monday and Tuesday cells of week one, where P2 is
            // hidden.
            Assert.True(pixels.GetPixel(107, 8).Red < 80 && pixels.GetPixel(207, 8).Red < 80);
            Assert.False(pixels.GetPixel(307, 8).Red < 80 || pixels.GetPixel(407, 8).Red < 80);
        }

        [Fact]
        public void TheTablePaintsWithFewerThanSixBarStyles()
        {
            SCalendar view = View(0);
            // Removing index 5 leaves five bar styles.
            view.View.BarStyles.RemoveAt(5);
            SkiaSharp.SKBitmap pixels = GraphicsTests.Render(700, 400, g => view.calendarTable.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, 700, 400))));
            Assert.True(Blue(pixels, 120, 15));
        }

        [Fact]
        public void AClickBeforeTheProjectIsProcessedSelectsNothing()
        {
            // This call only sets up Global.app. The view clicked below is a fresh one that was
            // never filled.
            View(0);
            SCalendar view = new SCalendar();
            bool told = false;
            // Set only when SelectionChanged reports null items.
            view.SelectionChanged += (sender, items) => told = items == null;
            view.calendarTable.Size = new Size(700, 400);
            view.calendarTable.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 150, 120, 0));
            Assert.True(told);
        }

        [Fact]
        public void TheHeaderPaintsWhenScrolledAndShowsTheWholeWeekWhenScrolledBack()
        {
            CalendarHeader header = View(0).calendarHeader;
            header.SetScroll(2);
            GraphicsTests.Render(700, 24, g => header.DrawHeader(new PaintEventArgs(g, new Rectangle(0, 0, 700, 24))));
            header.SetScroll(0);
            // After scrolling back, all seven day columns are there again.
            Assert.Equal(7, header.Columns.Count);
        }

        /// <summary>Presses at (x0, y0), moves twice to (x1, y1) and lets go there.</summary>
        static void Drag(CalendarTable table, int x0, int y0, int x1, int y1)
        {
            // The first move has no button down, so the table has the pointer position before the
            // press, as a real pointer would.
            table.CalendarTable_MouseMove(table, new MouseEventArgs(MouseButtons.None, 0, x0, y0, 0));
            table.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x0, y0, 0));
            table.CalendarTable_MouseMove(table, new MouseEventArgs(MouseButtons.Left, 0, x1, y1, 0));
            table.CalendarTable_MouseMove(table, new MouseEventArgs(MouseButtons.Left, 0, x1, y1, 0));
            table.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
        }

        [Fact]
        public void InThePlannerABarMovesToTheDayItIsDroppedOnAndItsRightEndSetsTheFinish()
        {
            SCalendar view = View(0);
            Global.HPPMode = true;
            Task draft = Global.app.mFile.GetTaskById(1), review = Global.app.mFile.GetTaskById(2);

            // This drags Review from Thu of week one to Tue of week two, so it starts Tue 16 Jan
            // 8:00.
            Drag(view.calendarTable, 450, 20, 230, 120);
            Assert.Equal(new DateTime(2024, 1, 16, 8, 0, 0), review.Start);

            // (399, 20) is the right end of Draft's Wednesday cell. Dropping it on Friday (x 590)
            // sets the finish to Fri 12 Jan 17:00.
            Drag(view.calendarTable, 399, 20, 590, 20);
            // Reset before the last assertion so a failure there does not leave planner mode on.
            Global.HPPMode = false;
            Assert.Equal(new DateTime(2024, 1, 12, 17, 0, 0), draft.Finish);
        }

        static CalendarPrintComputations Print(int parallel)
        {
            SCalendar view = View(parallel);
            AdvancedPrintSettings settings = new AdvancedPrintSettings(SettingType.View, ScreenTypes.Calendar, view.View);
            settings.PrinterSettings = new PrinterSettings();
            // The computations read the settings from the view, so they are attached first.
            view.View.AdvancedPrintSettings = settings;
            return view.CalendarPrintComputations;
        }

        [Fact]
        public void PrintGivesAPagePerMonthAndListsTheTasksThatDoNotFitAfterIt()
        {
            // the project ends in January: one page, no blank one after it
            Assert.Equal(1, Print(0).NumberOfPages);

            // January, then the overflow list of the week of 7 Jan (tasks from the 9th row on: the 8th is drawn)
            CalendarPrintComputations pages = Print(10);
            // Page 1 is January and page 2 is the overflow list.
            Assert.Equal(2, pages.NumberOfPages);
            Assert.Equal(3, ((PageInfoCalendar)pages.PagesInfo[1]).overflows.Count);
        }
    }
}
