/*
 * Paginates a resource graph by running its print routine on a measuring surface. Before each page
 * it records the graph's drawing state (the previous line and three unit dates), so PrintPage can
 * restore that state and redraw any single page out of order. All pages sit in one row, because
 * each page's column index equals its page index. Compute clears earlier results and runs between
 * the graph's PrintStart and PrintEnd calls.
 */
using Velvario.MPPPCL;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.PseudoDrawing;
using AlveTra.Screens;
using Velvario.HPV_Solo.Screens.Resource_Graph;
using System;
using System.Linq;
using AlveTra;


namespace Velvario.HPV_Solo.Screens.Print
{
    public class ResourceGraphPrintComputations : IDisposable
    {
        public SResourceGraph RGraph;
        public SizeF PageSize;
        public DateTime Start;
        public DateTime Finish;
        public int NumberOfPages { get { return PagesInfo.Count; } }
        public int NumberOfColumns { get { return PagesInfo.Count; } }
        public int NumberOfRows { get { return 1; } }
        public ArrayList PagesInfo = new ArrayList();

        public ResourceGraphPrintComputations(SResourceGraph RGraph, SizeF PageSize, DateTime Start, DateTime Finish)
        {
            this.RGraph = RGraph;
            this.PageSize = PageSize;
            this.Start = Start;
            this.Finish = Finish;
        }
        public void Compute()
        {
            // Clears the results of any earlier run before recomputing.
            Dispose();
            Graphics dummyG = Measurement.Graphics;
            RGraph.PrintStart(null, new PrintEventArgs());
            // Zeroed for the measuring pass, so no header or footer height is taken from the page.
            RGraph.PrintData.HeaderHeight = RGraph.PrintData.FooterHeight = 0;

            Rectangle bounds = new Rectangle(0, 0, PageSize.Width, PageSize.Height);
            PageSettings printerSettings = ((ScreenControl)RGraph).PageSettings.GetPrinterSettings().DefaultPageSettings;
            PrintPageEventArgs prnPage = null;
            // prnPage starts null so the loop runs at least once; after that, the return value of
            // the graph's Print decides whether another page follows.
            while (prnPage == null || prnPage.HasMorePages)
            {
                PageInfoResourceGraph info = new PageInfoResourceGraph();
                info.PageIndex = info.ColumnIndex = PagesInfo.Count;
                info.Zoom = new Point(((ScreenControl)RGraph).PageSettings.AdjustTo, ((ScreenControl)RGraph).PageSettings.AdjustTo);

                // State is saved before Print, so each entry describes where its page starts.
                info.prevLine = RGraph.resGraph.prevLine;
                info.unit_pDate = RGraph.resGraph.unit.pDate;
                info.unit_pDateBottom = RGraph.resGraph.unit.pDateBottom;
                info.unit_pDateTop = RGraph.resGraph.unit.pDateTop;

                PagesInfo.Add(info);
                prnPage = new PrintPageEventArgs(dummyG, bounds, bounds, printerSettings, Velvario.MPPPCL.Mpp.LegendType.None);
                // The blank flag is written straight into the public _IsBlank field, because C#
                // cannot pass a property as an out argument.
                prnPage.HasMorePages = RGraph.resGraph.Print(prnPage.Graphics, Start, Finish, prnPage.MarginBounds.Location, prnPage.MarginBounds.Width, prnPage.MarginBounds.Height, ((ScreenControl)RGraph).PageSettings.AdjustTo, out info._IsBlank);
            }
            RGraph.PrintEnd(null, new PrintEventArgs());
            dummyG.Dispose();
        }
        public void PrintPage(PrintPageEventArgs e, int index)
        {
            // Out-of-range indexes print nothing.
            if (index < 0 || index >= PagesInfo.Count)
                return;
            PageInfoResourceGraph info = (PageInfoResourceGraph)PagesInfo[index];
            RGraph.resGraph.prevLine = info.prevLine;
            RGraph.resGraph.unit.pDate = info.unit_pDate;
            RGraph.resGraph.unit.pDateBottom = info.unit_pDateBottom;
            RGraph.resGraph.unit.pDateTop = info.unit_pDateTop;
            // Clipping to the margins keeps the graph inside the printable area.
            e.Graphics.SetClip(e.MarginBounds);
            // Rerunning Print also refreshes the page's blank flag.
            RGraph.resGraph.Print(e.Graphics, Start, Finish, e.MarginBounds.Location, e.MarginBounds.Width, e.MarginBounds.Height, ((ScreenControl)RGraph).PageSettings.AdjustTo, out info._IsBlank);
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
    public class PageInfoResourceGraph : PageInfoBase, IDisposable
    {
        public int prevLine;
        public DateTime unit_pDate, unit_pDateBottom, unit_pDateTop;
        public bool _IsBlank;
        public override bool IsBlank
        {
            get
            {
                return _IsBlank;
            }
            set
            {
                _IsBlank = value;
            }
        }
        public void Dispose()
        {
        }
    }
}
