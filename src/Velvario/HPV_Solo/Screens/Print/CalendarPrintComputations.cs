/*
 * Paginates a calendar view for printing in two passes. Compute runs the calendar's own Print
 * against a 1x1 measuring surface until Print returns false, and for each page stores the print
 * date and overflow list the calendar held before drawing it. PrintPage later puts one page's
 * stored state back and draws that page for real. Compute must therefore run before PrintPage, and
 * both read and write the calendar's print state.
 */
using Velvario.MPPPCL;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;
using AlveTra;
using AlveTra.PseudoDrawing;
using Velvario.HPV_Solo.Screens;
using Velvario.HPV_Solo.Screens.Calendar;
using System;
using System.Collections.Generic;


namespace Velvario.HPV_Solo.Screens.Print
{
    public class CalendarPrintComputations : IDisposable
    {
        public SizeF PageSize;
        public SCalendar Calendar;
        public DateTime Start;
        public DateTime Finish;
        public int NumberOfPages { get { return PagesInfo.Count; } }
        /// <summary>
        /// Pages form a single column, so the row count equals the page count.
        /// </summary>
        public int NumberOfRows { get { return PagesInfo.Count; } }

        public ArrayList PagesInfo = new ArrayList();

        public int NumberOfColumns = 1;

        public CalendarPrintComputations(SCalendar Calendar, SizeF PageSize, DateTime Start, DateTime Finish)
        {
            this.Calendar = Calendar;
            this.PageSize = PageSize;
            this.Start = Start;
            this.Finish = Finish;

        }
        public void Compute()
        {
            // The 1x1 bitmap only supplies a graphics surface for measuring, and it is disposed
            // once the pass ends.
            Bitmap B = new Bitmap(1, 1);
            Graphics g = AlveTra.PseudoDrawing.Measurement.Graphics.FromImage(B);
            PointF p = new PointF(0, 0);
            PagesInfo.Clear();
            Calendar.StartPrint();
            bool more = false;
            do
            {
                // State is captured before Print runs, so each entry holds what the calendar had
                // at the start of that page.
                PageInfoCalendar pin = new PageInfoCalendar();
                pin.PrintDate = Calendar.PrintDate;
                pin.overflows = Calendar.overflows.Clone();
                pin.PageIndex = PagesInfo.Count;
                more = Calendar.Print(g, Start, Finish, p, PageSize.Width, PageSize.Height, 100,Calendar.PageSettings.ShowAdditional,Calendar.PageSettings.ShowAdditionalType,Calendar.PageSettings.PrintTitle,Calendar.PageSettings.PrintMonthsPerPage);

                PagesInfo.Add(pin);
            } while (more);
            g.Dispose();
            B.Dispose();
        }
        public void PrintPage(PrintPageEventArgs e, int index)
        {
            PageInfoCalendar pi = (PageInfoCalendar)PagesInfo[index];
            Calendar.PrintDate = pi.PrintDate;
            // Restores from a clone rather than handing the stored snapshot to the calendar, so
            // the same page can be printed again later.
            Calendar.overflows = pi.overflows.Clone();

            Calendar.Print(e.Graphics, Start, Finish, e.MarginBounds.Location, e.MarginBounds.Width, e.MarginBounds.Height, 100, Calendar.PageSettings.ShowAdditional, Calendar.PageSettings.ShowAdditionalType, Calendar.PageSettings.PrintTitle, Calendar.PageSettings.PrintMonthsPerPage);
        }
        public void Dispose()
        {
            // Releases each disposable page entry, then empties the list; Compute refills it.
            foreach (object O in PagesInfo)
            {
                if (O is IDisposable)
                    ((IDisposable)O).Dispose();
            }
            PagesInfo.Clear();
        }
    }
    public class PageInfoCalendar : PageInfoBase, IDisposable
    {
        public DateTime PrintDate;

        public SortedList overflows;

        public void Dispose()
        {
            overflows.Clear();
        }
    }
}
