/*
 * Lays a timeline out over a grid of pages. The constructor sizes the printable area from the
 * timeline's project size, padding and date label widths, and derives the column, row and page
 * counts. Compute then builds one entry per page in row-major order, giving the width and height
 * of timeline each page holds. The first and last columns lose the space taken by padding and date
 * labels, and the last row and column get only the leftover portion. PrintPage clips to the
 * margins and asks the timeline to draw the page with that index.
 */
using Velvario.MPPPCL;
using Velvario.MPPPCL.Support.Collections;
using AlveTra;
using AlveTra.PseudoDrawing;
using Velvario.HPV_Solo.Sources.Screens.Timeline;
using System;
using System.Linq;

namespace Velvario.HPV_Solo.Screens.Print
{
    public class TimelinePrintComputations : IDisposable
    {
        public STimeline TimelineScreen;
        public SizeF PageSize;
        public DateTime Start;
        public DateTime Finish;
        public int NumberOfPages { get; private set; }
        public int NumberOfColumns { get; private set; }
        public int NumberOfRows { get; private set; }
        public ArrayList PagesInfo = new ArrayList();

        //Width and height of timeline which need to be printed.
        public int PrintableTimelineWidth;
        public int PrintableTimelineHeight;

        public TimelinePrintComputations(STimeline sTimeline, SizeF pageSize, DateTime start, DateTime finish)
        {
            TimelineScreen = sTimeline;
            PageSize = pageSize;
            Start = start;
            Finish = finish;

            //Get the width and height of timeline (the part that need to be printed).

            PrintableTimelineWidth = TimelineScreen.projectWidth
                                        + TimelineScreen.extraLeftPadding + TimelineScreen.extraRightPadding
                                        + TimelineScreen.StartDateStringWidth + TimelineScreen.FinishDateStringWidth
                                        + 10;

            // Added 1 to prevent extra page.
            PrintableTimelineHeight = TimelineScreen.projectHeight + 1;

            // With a zero page dimension the counts stay 0.
            if (PageSize.Width != 0 && PageSize.Height != 0)
            {
                // Float division comes before the ceiling: 2500 wide on 1000-wide pages gives 2.5,
                // so 3 columns; 601 high on 800-high pages gives 1 row, making 3 pages.
                NumberOfColumns = (int)Math.Ceiling((double)(PrintableTimelineWidth / PageSize.Width));
                NumberOfRows = (int)Math.Ceiling((double)(PrintableTimelineHeight / PageSize.Height));
                NumberOfPages = NumberOfRows * NumberOfColumns;
            }
        }

        public void Compute()
        {
            // Clears any earlier entries first.
            Dispose();
            Bitmap dummyBitmap = new Bitmap(1, 1);
            Graphics dummyG = Measurement.Graphics.FromImage(dummyBitmap);
            TimelineScreen.PrintStart(null, new PrintEventArgs());

            Rectangle bounds = new Rectangle(0, 0, PageSize.Width, PageSize.Height);
            PageSettings printerSettings = TimelineScreen.PageSettings.GetPrinterSettings().DefaultPageSettings;
            PrintPageEventArgs prnPage = null;
            int rowIndex = 0, colIndex = 0, pageIndex = 0;
            // Calculate the dimensions of each page
            while (prnPage == null || prnPage.HasMorePages)
            {
                PageInfoTimeline info = new PageInfoTimeline();
                info.PageIndex = pageIndex;
                info.RowIndex = rowIndex;
                info.ColumnIndex = colIndex;
                info.Zoom = new Point(TimelineScreen.PageSettings.AdjustTo, TimelineScreen.PageSettings.AdjustTo);

                /* Width for printing
                 * For first column: pageWidth - (extraLeftPadding + StartDateStringWidth)  - 5(extra for safeguard)
                 * For middle column: pageWidth
                 * For last column: PrintableTimelineWidth - (NoOfColumn-1)*pageWidth - extraRightPadding - FinishDateStringWidth - 5(extra for safeguard)
                 */
                if (colIndex == 0 && NumberOfColumns > 1)
                {
                    info.ContainerWidth = PageSize.Width - TimelineScreen.extraLeftPadding
                                            - TimelineScreen.StartDateStringWidth - 5f;
                }
                else if (colIndex == NumberOfColumns - 1)
                {
                    // Leftover width: 2500 printable on 1000-wide pages over 3 columns leaves the
                    // last column 500 before the right-side deductions.
                    float portionWidth = PrintableTimelineWidth - ((NumberOfColumns - 1) * PageSize.Width);
                    info.ContainerWidth = portionWidth - TimelineScreen.extraRightPadding
                                            - TimelineScreen.FinishDateStringWidth - 5f;
                }
                else
                {
                    info.ContainerWidth = PageSize.Width;
                }

                /* Height for printing
                 * For all rows except the last: pageHeight
                 * For last row: PrintableTimelineHeight - (NoOfRow-1)*pageHeight
                 */
                if (rowIndex != NumberOfRows - 1)
                {
                    info.ContainerHeight = PageSize.Height;
                }
                else
                {
                    // Leftover height: 1601 high on 800-high pages gives 3 rows, and 1601 - 1600 =
                    // 1 for the last row.
                    float portionHeight = PrintableTimelineHeight - ((NumberOfRows - 1) * PageSize.Height);
                    info.ContainerHeight = portionHeight;
                }

                PagesInfo.Add(info);
                prnPage = new PrintPageEventArgs(dummyG, bounds, bounds, printerSettings, Velvario.MPPPCL.Mpp.LegendType.None);
                // More pages follow until NumberOfPages entries exist; this count drives the loop,
                // not the timeline's drawing.
                prnPage.HasMorePages = pageIndex < NumberOfPages - 1;
                pageIndex++;
                // Wrapping at the last column moves to the first column of the next row.
                if (colIndex == NumberOfColumns - 1)
                {
                    colIndex = 0;
                    rowIndex++;
                }
                else
                {
                    colIndex++;
                }
            }
            TimelineScreen.PrintEnd(null, new PrintEventArgs());
            dummyG.Dispose();
            dummyBitmap.Dispose();
        }

        public void PrintPage(PrintPageEventArgs e, int index)
        {
            // The clip is applied even when the index is out of range and nothing is drawn.
            e.Graphics.SetClip(e.MarginBounds);
            if (index < 0 || index >= PagesInfo.Count) return;
            PageInfoTimeline info = (PageInfoTimeline)PagesInfo[index];
            // The page index is passed to the timeline's Print; the stored container sizes are not
            // passed in this call.
            TimelineScreen.Print(e.Graphics, Start, Finish, new PointF(e.MarginBounds.Location.X, e.MarginBounds.Location.Y), e.MarginBounds.Width, e.MarginBounds.Height, TimelineScreen.PageSettings.AdjustTo, index);
        }
        public void Dispose()
        {
            foreach (object O in PagesInfo)
            {
                if (O is IDisposable)
                    ((IDisposable)O).Dispose();
            }
            PagesInfo.Clear();
        }
    }
    public class PageInfoTimeline : PageInfoBase, IDisposable
    {
        public float ContainerWidth;
        public float ContainerHeight;
        public int RowIndex;
        public void Dispose()
        {
        }
    }
}
