/*
 * Shows a project's tasks as a month calendar: a seven-column header and a table of week rows,
 * with scroll bars that move it by whole columns and whole week rows. Fill loads a project file,
 * after which month buttons, zoom, go-to and the mouse wheel move the table's date and keep the
 * vertical bar in step. Each move reports the shown month as a "MMMM yyyy" string. Printing has
 * two routes: page events that draw one month at a time and then overflow-task lists, and an
 * IPrintable route that hands pages to a cached CalendarPrintComputations. The page-event route
 * keeps its progress in PrintDate and overflows, which StartPrint resets.
 */
using System;
using AlveTra;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.PseudoDrawing;
using System.Collections.Generic;
using AlveTra.Screens;
using Velvario.HPV_Solo.Screens.Print;

namespace Velvario.HPV_Solo.Screens.Calendar
{
    public class SCalendar : ScreenControl, IPrintable
    {
        int Pattern;
        private Panel panelMonth;
        private Panel panelScroll;
        public VScrollBarAdv vScrollBar;
        public HScrollBarAdv hScrollBar;
        public CalendarHeader calendarHeader;
        public CalendarTable calendarTable;
        /// <summary>
        /// Month cursor for page-event printing. DateTime.MinValue means no month has been printed
        /// yet. The single-month Print sets it to the start date on first use and moves it one
        /// month forward per month drawn.
        /// </summary>
        public DateTime PrintDate;
        /// <summary>
        /// Overflow tasks gathered week by week while months print. PrintAdditional drains it from
        /// index 0, and its Count decides whether more pages remain.
        /// </summary>
        public SortedList overflows;
        private MPPFile mppFile;

        public Action<string> OnMonthLabelChanged;

        /// <summary>
        /// Asked for a new start date and week count by ShowZoom. A null result, or a missing
        /// handler, leaves the calendar unchanged.
        /// </summary>
        public Func<DateTime,int,MPPPCL.Mpp.MPPFile,CalendarZoomModel> ShowZoomCalendar;

        /// <summary>
        /// fontH is used for printed month titles. format starts centred and is shared by header,
        /// title and overflow drawing.
        /// </summary>
        Font fontH = new Font("Arial", 22F, FontStyle.Bold);
        private StringFormat format;
        Font font = new Font("Arial", 8F);

        CalendarPrintComputations _CalendarPrintComputations;

        /// <summary>
        /// Forwards the table's month-label event through this control's own delegate, so listeners
        /// only need to subscribe here.
        /// </summary>
        public SCalendar()
        {
            InitializeComponent();
            calendarTable.ScreenControlParent = this;
            calendarTable.OnMonthLabelChanged += (obj) => { OnMonthLabelChanged?.Invoke(obj); };
            format = new StringFormat();
            format.Alignment = StringAlignment.Center;
        }

        private void InitializeComponent()
        {
            this.panelMonth = new AlveTra.PseudoInteractions.Panel();
            this.panelScroll = new AlveTra.PseudoInteractions.Panel();
            this.vScrollBar = new AlveTra.PseudoInteractions.VScrollBarAdv();
            this.hScrollBar = new AlveTra.PseudoInteractions.HScrollBarAdv();
            this.calendarHeader = new CalendarHeader();
            this.calendarTable = new CalendarTable();
            this.calendarTable.Parent = this;

            this.panelMonth.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.panelMonth.Name = "panelMonth";
            this.panelMonth.Size = new AlveTra.PseudoDrawing.Size(400, 34);
            // 
            // panelScroll
            // 
            this.panelScroll.Location = new AlveTra.PseudoDrawing.Point(384, 284);
            this.panelScroll.Name = "panelScroll";
            this.panelScroll.Size = new AlveTra.PseudoDrawing.Size(16, 16);
            // 
            // vScrollBar
            // 
            this.vScrollBar.Location = new AlveTra.PseudoDrawing.Point(384, 34);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new AlveTra.PseudoDrawing.Size(16, 250);
            // 
            // hScrollBar
            // 
            this.hScrollBar.Location = new AlveTra.PseudoDrawing.Point(0, 284);
            this.hScrollBar.Maximum = 15;
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new AlveTra.PseudoDrawing.Size(384, 16);
            // 
            // calendarTable
            // 
            this.calendarTable.Location = new AlveTra.PseudoDrawing.Point(0, 40);
            this.calendarTable.Name = "calendarTable";
            this.calendarTable.Size = new AlveTra.PseudoDrawing.Size(1400, 244);
            // 
            // SCalendar
            // 
            this.Name = "SCalendar";
            this.Size = new AlveTra.PseudoDrawing.Size(400, 300);
        }

        /// <summary>
        /// Splits the full control width into seven equal whole-pixel columns, e.g. 400 / 7 = 57,
        /// giving a table and header 399 wide. SetWidth differs in that it first subtracts the
        /// vertical bar's width.
        /// </summary>
        private void CalendarView_Load(object sender, EventArgs e)
        {
            int width = this.Width / 7;
            calendarHeader.ColumnWidth = width;
            for (int i = 0; i < 7;i++)
            {
                calendarHeader.Columns[i].Width = width;                
            }
            calendarTable.Width = width * 7;
            calendarHeader.Width = width * 7;
        }

        /// <summary>
        /// Keeps the table shifted left by the horizontal scroll in whole columns, e.g. value 2
        /// with 54-pixel columns puts it at X = -108. The header is sized to all its columns, while
        /// the table is sized to seven.
        /// </summary>
        private void calendarHeader_Resize(object sender, EventArgs e)
        {
            int ScrollPixels = this.hScrollBar.Value * this.calendarHeader.ColumnWidth;
            calendarTable.Location = new Point(-1 * ScrollPixels, calendarTable.Location.Y);
            calendarTable.Width = this.calendarHeader.ColumnWidth * 7;
            calendarHeader.Width = this.calendarHeader.ColumnWidth * this.calendarHeader.Columns.Count;
            calendarTable.Refresh();
        }

        public void ButtonLeftClick()
        {
            Focus();
            string mMonth;
            // Six days past the table's date is the last day of the first shown week, which lies
            // in the labelled month. E.g. a table starting Sunday 26 Feb 2023 gives 4 Mar 2023.
            DateTime mDate = calendarTable.GetDate().AddDays(6);
            mDate = mDate.AddMonths(-1);
            // Subtracting Day - 1 days lands on day 1 of the month, e.g. 4 Feb becomes 1 Feb.
            mDate = mDate.AddDays(-1 * mDate.Day + 1);
            // Backs up to the first day of the week that holds day 1. It uses the project
            // calendar's shifted weekday when one exists, otherwise the Sunday-based DayOfWeek;
            // e.g. Wednesday 1 Feb 2023 minus 3 gives 29 Jan.
            mDate = calendarTable != null && calendarTable.MPPCalendar != null ? mDate.AddDays(calendarTable.MPPCalendar.ShiftedDayOfWeek(mDate) * -1) : mDate.AddDays((int)mDate.DayOfWeek * -1);
            calendarTable.SetDate(mDate);
            // The same six-day offset that SetLabelMonth uses, so 29 Jan yields the label
            // "February 2023".
            mDate = mDate.AddDays(6);
            mMonth = mDate.ToString("MMMM yyyy"); ;
            OnMonthLabelChanged?.Invoke(mMonth);
            SetVScroll();
            Invalidate(true);
        }

        /// <summary>
        /// Mirror of ButtonLeftClick, moving one month forward. E.g. from a table starting 26 Feb
        /// 2023 it goes to 1 Apr 2023, then back to Sunday 26 Mar.
        /// </summary>
        public void ButtonRightClick()
        {
            Focus();
            string mMonth;
            DateTime mDate = calendarTable.GetDate().AddDays(6);
            mDate = mDate.AddMonths(1);
            mDate = mDate.AddDays(-1 * mDate.Day + 1);
            mDate = calendarTable != null && calendarTable.MPPCalendar != null ? mDate.AddDays(calendarTable.MPPCalendar.ShiftedDayOfWeek(mDate) * -1) : mDate.AddDays((int)mDate.DayOfWeek * -1);
            calendarTable.SetDate(mDate);
            mDate = mDate.AddDays(6);
            mMonth = mDate.ToString("MMMM yyyy");
            OnMonthLabelChanged?.Invoke(mMonth);
            SetVScroll();
            Invalidate(true);
        }

        /// <summary>
        /// Scrolls the table by whole columns and gives the header the same column offset, so the
        /// two stay aligned.
        /// </summary>
        private void hScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            int ScrollPixels = this.hScrollBar.Value * this.calendarHeader.ColumnWidth;
            calendarTable.Location = new Point(-1 * ScrollPixels, calendarTable.Location.Y);
            calendarTable.Refresh();
            calendarHeader.SetScroll(this.hScrollBar.Value);
        }

        /// <summary>
        /// Passes the scroll value straight to the table as the first visible week row.
        /// </summary>
        private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            calendarTable.SetVBScroll(this.vScrollBar.Value);
        }

        private void ManipulationDelta()
        {
        }

        public override void SetAllTasks()
        {
            AllTasks = View.GetAllTasks();
        }

        /// <summary>
        /// Order matters here. The file and Filled flag are stored first, because ApplyOptions
        /// re-fills only when Filled is set. The table processes the file before SetDates so that
        /// row counts are current. Any exception from header reordering is swallowed, so loading
        /// continues.
        /// </summary>
        public override void Fill(MPPFile mFile, string ViewName)
        {
            base.Fill(mFile, ViewName);
            this.mppFile = mFile;
            Filled = true;
            SetAllTasks();

            try
            {
                calendarHeader.ReorderColumns();
                calendarHeader.SetScroll(hScrollBar.Value);
            }
            catch { }
            calendarTable.Process(mFile);
            // The project span from earliest start to project finish sets the table's range and
            // the vertical scroll range.
            SetDates(mFile.EarliestStart, mFile.ProjectHeader.FinishDate);
            // This binds to the empty Refresh at the end of this class, so the repaint comes from
            // Invalidate(true).
            Refresh();
            SetOptions();
            Invalidate(true);
        }

        public override ArrayList GetSelectedItems()
        {
            // Returns the table's own list object, not a copy.
            return calendarTable.selectedItems;
        }

        /// <summary>
        /// The table scrolls itself by the wheel delta first, then SetVScroll copies the resulting
        /// row into the scroll bar.
        /// </summary>
        public void OnMouseWheel(int delta)
        {
            this.calendarTable.SetVScroll(delta);
            SetVScroll();
        }

        public override void TaskInformation()
        {
            calendarTable.ShowTaskInfo();
        }

        public override void TaskNotes()
        {
            calendarTable.ShowNotes();
        }

        public bool HasInfo()
        {
            return calendarTable.HasInfo();
        }

        public bool HasNotes()
        {
            return calendarTable.HasNotes();
        }

        private void SetLabelMonth()
        {
            string LabelMonth;
            DateTime mDate = calendarTable.GetDate().AddDays(6);
            LabelMonth = mDate.ToString("MMMM yyyy");
            OnMonthLabelChanged?.Invoke(LabelMonth);
        }

        /// <summary>
        /// Clamps the table's first visible row into 0..RowsCount - rowsPerPage before showing it
        /// on the bar. E.g. 10 rows with 4 per page: row 8 becomes 6 and row -1 becomes 0. With 3
        /// rows and 5 per page the bound is negative, so the value is 0.
        /// </summary>
        public void SetVScroll()
        {
            int row = calendarTable.GetRow();
            int rowsPerPage = calendarTable.GetRowsPerPage();
            if (row <= calendarTable.GetRowsCount() - rowsPerPage && row >= 0)
            {
                vScrollBar.Value = row;
            }
            if (row > calendarTable.GetRowsCount() - rowsPerPage)
            {
                vScrollBar.Value = (calendarTable.GetRowsCount() - rowsPerPage >= 0) ? calendarTable.GetRowsCount() - rowsPerPage : 0;
            }
            if (row < 0)
            {
                vScrollBar.Value = 0;
            }
        }

        /// <summary>
        /// If either date is unset (MinValue), both are replaced by today and two months ahead.
        /// </summary>
        public void SetDates(DateTime StartDate, DateTime FinishDate)
        {
            if (StartDate == DateTime.MinValue || FinishDate == DateTime.MinValue)
            {
                StartDate = DateTime.Today;
                FinishDate = StartDate.AddMonths(2);
            }
            calendarTable.SetDates(StartDate, FinishDate);
            SetLabelMonth();
            int rowsPerPage = calendarTable.GetRowsPerPage();
            int scrollInterval = calendarTable.GetRowsCount()- rowsPerPage;
            if (scrollInterval < 0)
            {
                scrollInterval = 0;
            }
            // E.g. LargeChange 10 with 12 rows and 4 per page gives a scroll interval of 8 and a
            // Maximum of 17. When every row fits on the page, Maximum is LargeChange - 1.
            vScrollBar.Maximum = vScrollBar.LargeChange - 1 + scrollInterval;
            calendarTable.Refresh();
        }

        /// <summary>
        /// Moves to a date and rebuilds the vertical range for the current rows per page. The value
        /// is zeroed before Maximum changes, and SetVScroll then sets it to the table's actual row.
        /// </summary>
        public void SetDate(DateTime CurrentDate)
        {
            calendarTable.SetDate(CurrentDate);
            SetLabelMonth();
            int rowsPerPage = calendarTable.GetRowsPerPage();
            int scrollInterval = calendarTable.GetRowsCount() - rowsPerPage;
            if (scrollInterval < 0)
            {
                scrollInterval = 0;
            }
            vScrollBar.Value = 0;
            vScrollBar.Maximum = vScrollBar.LargeChange - 1 + scrollInterval;
            SetVScroll();
            calendarTable.Refresh();
        }
        
        public override void ShowTimescale()
        {
            calendarTable.ShowOptions();
        }

        /// <summary>
        /// The dialog receives the current date and the visible week count. Changes apply only if
        /// either differs. Rows per page is set before SetDate, so the new scroll range uses it.
        /// </summary>
        public override void ShowZoom()
        {
            DateTime mDate = this.calendarTable.GetDate();
            int mWeeks = calendarTable.GetRowsPerPage();
            CalendarZoomModel zoomResult = ShowZoomCalendar?.Invoke(mDate, mWeeks,mppFile);
            if (zoomResult != null)
            {
                DateTime newDate = zoomResult.GetStartDate();
                int newWeeks = zoomResult.GetWeeks();
                if (newDate != mDate || newWeeks != mWeeks)
                {
                    calendarTable.SetRowsPerPage(newWeeks);
                    SetDate(newDate);
                }
            }
        }

        /// <summary>
        /// Seven equal columns across the width left beside the vertical bar, e.g. (400 - 16) / 7 =
        /// 54 pixels.
        /// </summary>
        public void SetWidth()
        {
            int width = (this.Width - vScrollBar.Width) / 7;
            calendarHeader.ColumnWidth = width;
            for (int i = 0; i < 7; i++)
            {
                calendarHeader.Columns[i].Width = width;
            }
            calendarTable.Width = width * 7;
            calendarHeader.Width = width * 7;
        }

        /// <summary>
        /// Together with ZoomInState, keeps the visible week rows between 1 and 14: zoom out is
        /// offered below 14, zoom in above 1.
        /// </summary>
        protected override bool ZoomOutState()
        {
            return calendarTable.GetRowsPerPage() < 14;
        }

        protected override bool ZoomInState()
        {
            return calendarTable.GetRowsPerPage() > 1;
        }

        /// <summary>
        /// Re-applying the current date recomputes the scroll range for the new row count.
        /// </summary>
        public override void ZoomOut()
        {
            calendarTable.SetRowsPerPage(calendarTable.GetRowsPerPage() + 1);
            SetDate(calendarTable.GetDate());
        }

        public override void ZoomIn()
        {
            calendarTable.SetRowsPerPage(calendarTable.GetRowsPerPage() - 1);
            SetDate(calendarTable.GetDate());
        }

        /// <summary>
        /// Checks the application's upper view, whereas HasDataToPrint checks this control's View.
        /// </summary>
        public override bool HasPrintData()
        {
            return Global.app.upperView.View.AllTasks.Count > 0;
        }

        /// <summary>
        /// Must run before the first page of a job, since both overloads of Print rely on a
        /// MinValue cursor and an empty overflow list at the start. PrintStart calls it.
        /// </summary>
        public void StartPrint()
        {
            PrintDate = DateTime.MinValue;
            overflows = new SortedList();
        }

        /// <summary>Whether the month to print next comes after the finish's month.</summary>
        private bool IsPastFinish(DateTime FinishDate)
        {
            // E.g. a cursor at Jan 2025 with finish Dec 2024 is past, as is Dec 2024 with finish
            // Nov 2024. Nov 2024 with finish Dec 2024 is not.
            return (PrintDate.Month > FinishDate.Month && PrintDate.Year == FinishDate.Year) || PrintDate.Year > FinishDate.Year;
        }

        /// <summary>
        /// Decides whether a page gets calendar months or an overflow list. Months print while
        /// months remain and overflow printing is off, or in mixed mode with no pending overflows,
        /// or in after-last-page mode. Otherwise pending overflows get a list page. The result,
        /// true while months or overflows remain, becomes HasMorePages.
        /// </summary>
        public bool Print(Graphics g, DateTime StartDate, DateTime FinishDate, PointF Start, float Width, float Height, int Zoom, bool PrintOverflow, AdditionalType AddType, bool PrintTitle, int Pages)
        {
            // True when the page is at least as wide as it is tall; such pages are split side by
            // side rather than stacked.
            bool    vert = (Width >= Height);
            bool    pastFinish = IsPastFinish(FinishDate);
            bool    FinishPrinting = (PrintOverflow == false && !pastFinish) ||
                (AddType == AdditionalType.MixedWithMonths && overflows.Count == 0 && !pastFinish) ||
                (AddType == AdditionalType.AfterLastPage && !pastFinish);
            if (FinishPrinting == true)
            {
                if (Pages == 1)
                {
                    // Each call of the single-month overload prints the month at PrintDate and
                    // advances it, so two calls on one page print two consecutive months.
                    Print(g, StartDate, FinishDate, Start, Width, Height, Zoom, PrintOverflow, PrintTitle);
                }
                else
                {
                    if (vert)
                    {
                        Width = Width / 2;
                    }
                    else
                    {
                        Height = Height / 2;
                    }

                    Print(g, StartDate, FinishDate, Start, Width, Height, Zoom, PrintOverflow, PrintTitle);

                    if (vert)
                    {
                        Start.X = Start.X + Width;
                    }
                    else
                    {
                        Start.Y = Start.Y + Height;
                    }

                    Print(g, StartDate, FinishDate, Start, Width, Height, Zoom, PrintOverflow, PrintTitle);
                }
            }
            else if (overflows.Count > 0)
            {
                PrintAdditional(g, StartDate, FinishDate, Start, Width, Height, Zoom);
            }
            // Rechecked because the months just printed moved PrintDate forward.
            pastFinish = IsPastFinish(FinishDate);
            return !pastFinish || overflows.Count != 0;
        }

        /// <summary>
        /// Draws the month at PrintDate as a grid of week rows with a weekday header, adds each
        /// week's tasks, and optionally collects that week's overflow. It then advances PrintDate
        /// by one month.
        /// </summary>
        public bool Print(Graphics g, DateTime StartDate, DateTime FinishDate, PointF Start, float Width, float Height, int Zoom, bool PrintOverflow, bool PrintTitle)
        {
            if (PrintDate == DateTime.MinValue)
            {
                PrintDate = StartDate;
            }
            RectangleF  rect;
            float       Height1, Width1;
            int         rows, cols,i,h,PageIndent;
            if (PrintTitle)
            {
                // Reserves 50 units at the top for the centred month title.
                PageIndent = 50;
            }
            else
            {
                PageIndent = 0;
            }
            DateTime    PrintingDate = PrintDate.AddDays(-1 * PrintDate.Day + 1);
            PrintingDate = calendarTable != null && calendarTable.MPPCalendar != null ? PrintingDate.AddDays(calendarTable.MPPCalendar.ShiftedDayOfWeek(PrintingDate) * -1) : PrintingDate.AddDays(-1 * (int)PrintingDate.DayOfWeek);
            // The day before day 1, then +1 day, +1 month and -1 day gives the month's last day.
            // E.g. 15 Mar 2023 becomes 28 Feb, 1 Mar, 1 Apr and then 31 Mar.
            DateTime    endDate = PrintDate.AddDays(-1 * PrintDate.Day);
            endDate = endDate.AddDays(1).AddMonths(1).AddDays(-1);
            DateTime    PrintingDateT = PrintingDate;
            PointF      DrawPos = new PointF(Start.X + 10 + 1,Start.Y + 22 + PageIndent + 1);

            cols = 7;
            // Whole weeks from the first row start to the month's last day. E.g. 26 Feb to 31 Mar
            // 2023 is 33 days, so 33 / 7 + 1 = 5 rows.
            rows = (endDate.Subtract(PrintingDate).Days / 7) + 1;
            Width1 = (Width - 20) / cols;
            // The 32 units are the 10-unit top gap, the 12-unit header row and a 10-unit bottom
            // margin. 20 units of width give 10 each side.
            Height1 = (Height - 32 - PageIndent) / rows;

            if (PrintTitle)
            {
                string      mMonth = PrintDate.ToString("MMMM yyyy");
                g.DrawString(mMonth, fontH, Brushes.Black, new Rectangle(Start.X, Start.Y + 20, Width, 50), format);
            }

            for (i = 0; i < cols; i++)
            {
                rect = new Rectangle(Start.X + 10 + i * Width1, Start.Y + 10 + PageIndent, Width1, 12);
                g.DrawRectangle(Pens.Black,rect);
                g.DrawString(calendarHeader.columns[i].Text, font, Brushes.Black, rect, format, 0, false);
            }

            for (h = 0; h < rows; h++)
            {
                // Remembers the week's first day so tasks and overflows for the row are handled
                // after its seven cells are drawn.
                DateTime	mPrintingDateT = PrintingDateT;
                for (i = 0; i < cols; i++)
                {
                    // The last argument marks days that belong to the printed month, as opposed to
                    // spill-over days from neighbouring months.
                    calendarTable.DrawCell(g, PrintingDateT, Height1, Width1, DrawPos, true, PrintingDateT.Month == PrintDate.Month);
                    PrintingDateT = PrintingDateT.AddDays(1);
                    DrawPos.X += Width1;
                }
                DrawPos.X = Start.X + 11;
                calendarTable.DrawTasks(g, mPrintingDateT, Height1, Width1, DrawPos, true);
                if (PrintOverflow) {
                    calendarTable.AddOverflowForWeek(mPrintingDateT, overflows, Height1);
                }
                DrawPos.Y += Height1;
            }
            // The outer frame starts one unit up and left of the cell origin, which is drawn with
            // a +1 inset.
            DrawPos = new PointF(Convert.ToSingle(Start.X + 10), Convert.ToSingle(Start.Y + 22 + PageIndent));
            rect = new RectangleF(DrawPos.X, DrawPos.Y, Width1 * cols, Height1 * rows);
            g.DrawRectangle(Pens.Black, rect);

            // Computed before PrintDate advances: false only when the month just drawn is the
            // finish month. The page-level overload recomputes its status with IsPastFinish
            // instead.
            bool result = (PrintDate.Month != FinishDate.Month || PrintDate.Year != FinishDate.Year);
            PrintDate = PrintDate.AddMonths(1);
            return result;
        }


        /// <summary>
        /// Prints a table of ID, Name, Start and Finish for pending overflow tasks, taking each
        /// from index 0 and removing it. The list's key order therefore sets the print order, and
        /// no task repeats on later pages.
        /// </summary>
        private bool PrintAdditional(Graphics g, DateTime StartDate, DateTime FinishDate, PointF Start, float Width, float Height, int Zoom)
        {
            Width = Width - 10;
            bool result;
            float Width1 = Width * 0.10F;//width of ID column
            float Width2 = Width * 0.30F;//width of Name column
            float Width3 = Width * 0.30F;//width of Start column
            float Width4 = Width * 0.30F;//width of Finish column
            Font font = new Font("Arial", 8F);
            float j, countID;
            float[,] FixedPoints ={{10+0,Width1},
                                  {10+Width1,Width2},
                                  {10+Width1+Width2,Width3},
                                  {10+Width1+Width2+Width3,Width4}};
            // Rows are 30 units tall below an 80-unit heading. E.g. a height of 680 fits floor(600
            // / 30) = 20 tasks.
            countID = (float)Math.Floor((Height - 80) / (30));

            g.DrawString("Overflow Tasks", font, Brushes.Black, new RectangleF(Start.X, Start.Y + 20, Width, 50), format, 0, false);

            g.DrawLine(Pens.Black, Start.X + 10, Start.Y + 75, Start.X + Width - 20, Start.Y + 75);
            // The shared format is left-aligned for the table and reset to centred at the end, so
            // later month pages still centre their text.
            format.Alignment = StringAlignment.Near;
            g.DrawString(Global.lang.HPVDictionary["kCalendar_ID"].ToString(), font, Brushes.Black, new RectangleF(Start.X + FixedPoints[0, 0], Start.Y +  60, FixedPoints[0, 1], 20), format, 0, false);
            g.DrawString(Global.lang.HPVDictionary["kCalendar_Name"].ToString(), font, Brushes.Black, new RectangleF(Start.X + FixedPoints[1, 0], Start.Y +  60, FixedPoints[1, 1], 20), format, 0, false);
            g.DrawString(Global.lang.HPVDictionary["kCalendar_Start"].ToString(), font, Brushes.Black, new RectangleF(Start.X + FixedPoints[2, 0], Start.Y +  60, FixedPoints[2, 1], 20), format, 0, false);
            g.DrawString(Global.lang.HPVDictionary["kCalendar_Finish"].ToString(), font, Brushes.Black, new RectangleF(Start.X + FixedPoints[3, 0], Start.Y +  60, FixedPoints[3, 1], 20), format, 0, false);

            for (j = 0; j < countID; j++)
            {
                if (overflows.Count <= 0)
                {
                    break;
                }
                OverflowTask task = (OverflowTask)overflows.GetByIndex(0);
                g.DrawString(task.ID, font, Brushes.Black, new RectangleF(Start.X + FixedPoints[0, 0], Start.Y + 80 + j * 30, FixedPoints[0, 1], 30), format, 0, false);
                g.DrawString(task.Name, font, Brushes.Black, new RectangleF(Start.X + FixedPoints[1, 0], Start.Y + 80 + j * 30, FixedPoints[1, 1], 30), format, 0, false);
                g.DrawString(task.StartDate, font, Brushes.Black, new RectangleF(Start.X + FixedPoints[2, 0], Start.Y +  80 + j * 30, FixedPoints[2, 1], 30), format, 0, false);
                g.DrawString(task.FinishDate, font, Brushes.Black, new RectangleF(Start.X + FixedPoints[3, 0], Start.Y + 80 + j * 30, FixedPoints[3, 1], 30), format, 0, false);//30 for the height

                overflows.RemoveAt(0);//delete task information after paint
            }
            format.Alignment = StringAlignment.Center;
            // PrintDate already points past the last month printed, so one month back is that
            // month.
            DateTime mDate = PrintDate.AddMonths(-1);
            result = (mDate.Month != FinishDate.Month || mDate.Year != FinishDate.Year);
            if (overflows.Count > 0)
                result = true;
            return result;
        }

        private void SCalendar_Resize(object sender, EventArgs e)
        {
            SetWidth();
        }

        protected override void SetOptions()
        {
            CanGoTo = true;
            HasTimescale = true;
            HasZoom = true;
            HasSort = true;
            CanFilter = true;
            CanAutoFilter = false;
            CanPrint = true;
            CanViewTaskInformation = true;
            CanViewTaskNotes = true;
        }

        /// <summary>
        /// Reloads from the application's current file and view only when a fill has already
        /// happened.
        /// </summary>
        public override void ApplyOptions()
        {
            if (Filled)
                Fill(Global.app.mFile, Global.app.upperView.View.Name);
        }

        /// <summary>
        /// Sets 30-unit header and footer heights with no legend, then resets the month cursor and
        /// overflow list for the new job.
        /// </summary>
        public override void PrintStart(object sender, PrintEventArgs e)
        {
            base.PrintStart(sender, e);
            PrintData.FooterHeight = 30;
            PrintData.HeaderHeight = 30;
            PrintData.LegendHeight = 0;
            StartPrint();
        }

        /// <summary>
        /// Renders pages into the same cleared surface until TotalPages reaches the requested
        /// FromPage, so pages before a print range are drawn and then discarded. HasMorePages is
        /// forced false once ToPage is reached. The date range is the project span or the
        /// page-setup range, depending on PageSetupTimescaleType.
        /// </summary>
        public override void Print(object sender, PrintPageEventArgs e)
        {

            do
            {
                e.Graphics.Clear(Color.White);
                PrintData.PrintDirection = PrintUtility.PrintDirection.Vertical;//vertical print direction
                PrintData.StartNewPage(e, out RectangleF rectF);
                e.HasMorePages = Print(e.Graphics,
                    mppFile.PageSetupTimescaleType == PageSetupTimescaleType.DurationOfTheProject ? Global.app.mFile.EarliestStart : mppFile.PageSetupTimescaleDateRangeStart,
                    mppFile.PageSetupTimescaleType == PageSetupTimescaleType.DurationOfTheProject ? Global.app.mFile.ProjectHeader.FinishDate : mppFile.PageSetupTimescaleDateRangeFinish,
                    rectF.Location, rectF.Width, rectF.Height, PageSettings.AdjustTo, PageSettings.ShowAdditional, PageSettings.ShowAdditionalType, PageSettings.PrintTitle, PageSettings.PrintMonthsPerPage);
                e.Graphics.DrawRectangle(Pens.Black, rectF.Left, rectF.Top, rectF.Width - 1, rectF.Height - 1);

                if (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages >= e.PageSettings.PrinterSettings.ToPage)
                {
                    e.HasMorePages = false;
                }
            } while (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages < e.PageSettings.PrinterSettings.FromPage);

            if (!e.HasMorePages)
            {
                // After the last page, each further copy restarts the job through PrintStart,
                // which resets PrintDate and overflows.
                if (--AditionalPrintData.Copies > 0)
                {

                    e.HasMorePages = true;
                    PrintStart(sender, new PrintEventArgs());
                }
            }
        }


        public override void PrintEnd(object sender, PrintEventArgs e)
        {
            base.PrintEnd(sender, e);
        }

        #region IPrintable

        /// <summary>
        /// Built lazily on first use and then cached. It uses the project span or the page-setup
        /// range, and a usable page size that ScreenControl.PrintStart may adjust through ref.
        /// Setting a value disposes the cached one, and setting null makes the next read rebuild
        /// it.
        /// </summary>
        public CalendarPrintComputations CalendarPrintComputations
        {
            get
            {
                if (_CalendarPrintComputations == null)
                {
                    DateTime StartDate = mppFile.PageSetupTimescaleType == PageSetupTimescaleType.DurationOfTheProject ? mppFile.EarliestStart : mppFile.PageSetupTimescaleDateRangeStart;
                    DateTime FinishDate = mppFile.PageSetupTimescaleType == PageSetupTimescaleType.DurationOfTheProject ? mppFile.ProjectHeader.FinishDate : mppFile.PageSetupTimescaleDateRangeFinish;
                    SizeF usablePageSize = PrintEngine.GetUsefulAreaOfThePage(PageSettings.PrinterSettings.DefaultPageSettings).Size;
                    ScreenControl.PrintStart(this, ref usablePageSize);
                    _CalendarPrintComputations = new CalendarPrintComputations(this, usablePageSize, StartDate, FinishDate);
                    _CalendarPrintComputations.Compute();
                }
                return _CalendarPrintComputations;
            }
            set {
                if (_CalendarPrintComputations != null) {
                    _CalendarPrintComputations.Dispose();
                }
                _CalendarPrintComputations = value;
            }
        }

        /// <summary>
        /// Both start and end of an IPrintable job drop the cached computations, so each job
        /// recomputes with current settings.
        /// </summary>
        void IPrintable.PrintStart(RectangleF UsefullPageSize)
        {
            ResetPagesCounters();
        }

        void IPrintable.PrintEnd()
        {
            ResetPagesCounters();
        }
        /// <summary>
        /// Reading this, NumberOfRows or NumberOfPages triggers the lazy build.
        /// </summary>
        public int NumberOfColumns => CalendarPrintComputations.NumberOfColumns;

        public bool HasDataToPrint => View.AllTasks.Count > 0;
        
        public int NumberOfRows => CalendarPrintComputations.NumberOfRows;
        public void ResetPagesCounters() {
            CalendarPrintComputations = null;
        }

        string IPrintable.Name
        {
            get
            {
                return mppFile.ProjectHeader.ProjectTab;
            }
        }

        /// <summary>
        /// The shared ScreenControl page step runs first, then the cached computations draw page
        /// index.
        /// </summary>
        public void PrintPage(PrintPageEventArgs e, int index)
        {
            ScreenControl.PrintPage(this, ref e,this,index);
            CalendarPrintComputations.PrintPage(e, index);
        }
        /// <summary>
        /// Every page index is reported as non-blank, and SetPageIsBlank records nothing.
        /// </summary>
        public bool IsPageBlank(int index)
        {
            return false;
        }
        public void SetPageIsBlank(int index)
        {

        }
        public int NumberOfPages
        {
            get
            {
                return CalendarPrintComputations.NumberOfPages;
            }
        }
        PageSettings IPrintable.PageSettings
        {
            get {
                return PageSettings.GetPrinterSettings().DefaultPageSettings;
            }
        }
        #endregion
        #region GoTo
        /// <summary>
        /// Selects mID, then goes to the start of the task stored at mID in the file's AllTasks.
        /// That final GoToDate call decides the shown date, clamped to the project span.
        /// </summary>
        public override void GoToID(object mObject, int mID) {
            Task tsk =  mObject as Task;
            if (tsk != null)
            {
                this.calendarTable.SetDate(tsk.Start);
            }
            calendarTable.SetSelectedID(mID);
            Task mTask = (Task)mppFile.AllTasks[mID];
            GoToDate(mTask.Start.Date);
        }

        public override void GoToDate(DateTime mDate)
        {
            // Dates outside the project span are clamped to its earliest start or finish.
            DateTime minDate = Global.app.mFile.EarliestStart;
            DateTime maxDate = Global.app.mFile.ProjectHeader.FinishDate;
            if (DateTime.Compare(mDate, minDate) < 0)
            {
                calendarTable.SetDate(minDate);
            }
            else if (DateTime.Compare(maxDate, mDate) < 0)
            {
                calendarTable.SetDate(maxDate);
            }
            else
            {
                calendarTable.SetDate(mDate);
            }
            Invalidate(true);
            int row = calendarTable.GetRow();
            vScrollBar.ToRefreshRealScroll = true;
            vScrollBar.RaiseEvents = true;
            // A row beyond the bar's Maximum puts the bar at Maximum and hands Maximum + 1 to the
            // table. Otherwise the bar and the table get the row as is.
            if(row > vScrollBar.Maximum)
            {
                vScrollBar.Value = vScrollBar.Maximum;
                row = vScrollBar.Maximum + 1;
            }
            else
            {
                vScrollBar.Value = row;
            }
            calendarTable.SetVBScroll(row);
        }
        #endregion
        /// <summary>
        /// Calls to Refresh() inside this class bind to this private method and draw nothing.
        /// </summary>
        void Refresh() {
            //nothing
        }
    }
}
