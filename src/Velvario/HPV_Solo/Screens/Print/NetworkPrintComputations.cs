/*
 * Splits a network diagram into a grid of page-sized tiles and draws one tile per printed page.
 * Compute measures the diagram at the print zoom and walks the tiles row by row, recording each
 * tile's offset and the tasks it overlaps. It may then append a separate legend page, and notes
 * pages built by NotesPrintComputations. PrintPage takes one of those tile records, shifts the
 * diagram by its offset, and draws the lines, the tile's tasks and, where flagged, the legend
 * band. PagesInfo is shared state that Compute rebuilds and Dispose empties.
 */
using Velvario.MPPPCL;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;
using AlveTra;
using AlveTra.PseudoDrawing;
using static Velvario.HPV_Solo.Screens.Network_Diagram.NetworkDiagram;
using Velvario.HPV_Solo.Screens.Network_Diagram;
using System;
using System.Linq;



namespace Velvario.HPV_Solo.Screens.Print
{
    public class NetworkPrintComputations : IDisposable
    {
        public AdvancedPrintSettings AdvancedPrintSettings;
        public NetworkDiagram NetworkDiagram;
        public SizeF UsefulPageSize;
        public int NumberOfColumns;
        public int NumberOfRowsWithTasks;
        public int NumberOfRows
        {
            get
            {
                // Ceiling division of the page count by the column count: 7 pages over 3 columns
                // give 2 full rows plus 1 partial row, so 3. With no columns counted it reports 1.
                if (NumberOfColumns == 0)
                    return 1;
                return (PagesInfo.Count % NumberOfColumns == 0 ? 0 : 1) + (PagesInfo.Count / NumberOfColumns);
            }
        }
        public ArrayList PagesInfo = new ArrayList();
        public int Zoom = 100;

        public NetworkPrintComputations(NetworkDiagram NetworkDiagram, AdvancedPrintSettings AdvancedPrintSettings, int Zoom, SizeF UsefulPageSize)
        {
            this.AdvancedPrintSettings = AdvancedPrintSettings;
            this.NetworkDiagram = NetworkDiagram;
            this.Zoom = Zoom;
            this.UsefulPageSize = UsefulPageSize;
        }
        public void Compute()
        {
            Compute(false);
        }
        public void Compute(bool JustForMeasuring)
        {
            Bitmap B = new Bitmap(1, 1);

            Graphics g = AlveTra.PseudoDrawing.Measurement.Graphics;
            PagesInfo.Clear();
            SizeF SFullPage = UsefulPageSize;

            // Zoom is changed only long enough to read the pixel size at print zoom, then the
            // on-screen settings are put back.
            NetworkDiagram.SaveSettings();
            NetworkDiagram.Zoom = Zoom;
            NetworkDiagram.SizePixelsReset();

            SizeF NetworkPixelSize = NetworkDiagram.SizePixels;

            NetworkDiagram.RestoreSettings();

            PointF NetworkLocation = new PointF(0, 0);

            ArrayList MPPTasks = new ArrayList();

            Point PZoom = new Point(Zoom, Zoom);
            NumberOfColumns = 0;
            switch (AdvancedPrintSettings.PrintLegend)
            {
                case Velvario.MPPPCL.Mpp.LegendType.Bottom:
                    // Tiles are made 130 units shorter to leave room for the bottom legend; for a
                    // 1000-high page each tile covers 870.
                    SFullPage.Height -= 130;// minimal legend
                    break;

            }
            // Row-major walk: a 2500-wide diagram on 1000-wide tiles gives X = 0, 1000, 2000, so
            // three columns, counted only on the first row.
            for (float Y = 0; Y < NetworkPixelSize.Height; Y += SFullPage.Height)
            {
                for (float X = 0; X < NetworkPixelSize.Width; X += SFullPage.Width)
                {
                    if (Y == 0)
                        NumberOfColumns++;
                    RectangleF Rpage = new RectangleF(X, Y, SFullPage.Width, SFullPage.Height);

                    PageInfoNetwork pin = new PageInfoNetwork();
                    pin.Zoom = PZoom;
                    pin.PageIndex = PagesInfo.Count;
                    pin.ColumnIndex = NumberOfColumns - 1;
                    // The offset is negative so that drawing the whole diagram from the margin
                    // origin brings this tile's area under the printable region.
                    pin.Offset.X = -X;
                    pin.Offset.Y = -Y;

                    foreach (NetworkTask T in NetworkDiagram.Tasks)
                    {
                        // A task whose rectangle crosses a tile edge is added to every tile it
                        // touches; tasks with notes are collected only once each.
                        if (Rpage.IntersectsWith(new RectangleF(T.PositionPixels(NetworkLocation, Zoom), T.SizePixels(Zoom))))
                        {
                            pin.Tasks.Add(T);
                            if (AdvancedPrintSettings.PrintNotes && T.MppTask.Notes != null && T.MppTask.Notes != "" && !MPPTasks.Contains(T.MppTask))
                                MPPTasks.Add(T.MppTask);
                        }
                    }

                    pin.LegendType = AdvancedPrintSettings.PrintLegend;
                    switch (AdvancedPrintSettings.PrintLegend)
                    {
                        case Velvario.MPPPCL.Mpp.LegendType.Bottom:
                            pin.IncludesLegend = true;
                            break;
                    }
                    PagesInfo.Add(pin);
                    // More than 10000 pages aborts the job with PrintJobTooComplex.
                    if (PagesInfo.Count > 10000)
                        throw new PrintJobTooComplex();
                }
                NumberOfRowsWithTasks++;
            }

            switch (AdvancedPrintSettings.PrintLegend)
            {
                case Velvario.MPPPCL.Mpp.LegendType.Bottom:
                    // Restores the full height so the notes pages laid out below use the whole
                    // page.
                    SFullPage.Height += 130;

                    break;
                case Velvario.MPPPCL.Mpp.LegendType.Pages:
                    // Pages mode adds one page with no tasks and no offset that carries only the
                    // legend.
                    PageInfoNetwork pin = new PageInfoNetwork();
                    pin.PageIndex = PagesInfo.Count;
                    pin.ColumnIndex = NumberOfColumns == 0 ? 0 : pin.PageIndex % NumberOfColumns;
                    pin.Zoom = PZoom;
                    pin.IncludesLegend = true;
                    pin.LegendType = AdvancedPrintSettings.PrintLegend;
                    PagesInfo.Add(pin);
                    break;
                case Velvario.MPPPCL.Mpp.LegendType.None:

                    break;
            }

            if (AdvancedPrintSettings.PrintNotes && MPPTasks.Count > 0)
                if (!JustForMeasuring)
                {
                    NotesPrintComputations npc = new NotesPrintComputations(MPPTasks, SFullPage, new Point(Zoom, Zoom), g);
                    // Notes pages are renumbered to follow the diagram pages. The source list is
                    // cleared afterwards, so only this object holds them and its Dispose releases
                    // them.
                    foreach (PageInfoNotes pip in npc.PagesInfo)
                    {
                        pip.PageIndex = PagesInfo.Count;
                        pip.ColumnIndex = PagesInfo.Count % NumberOfColumns;

                        PagesInfo.Add(pip);
                    }
                    npc.PagesInfo.Clear();
                }
            g.Dispose();
            B.Dispose();
        }
        public void PrintPage(PrintPageEventArgs e, PageInfoNetwork pin)
        {
            PointF P1 = e.MarginBounds.Location;
            PointF D = pin.Offset;
            PointF P2 = new PointF(P1.X + D.X, P1.Y + D.Y);

            // Diagram content is skipped only for the dedicated legend page, meaning Pages mode
            // with the legend flag set.
            if (pin.LegendType != Velvario.MPPPCL.Mpp.LegendType.Pages || //If there are pages for the legend, no diagram on this page
                !pin.IncludesLegend)// must be the reason that this isn't a legend page
            {
                // Every visible line is drawn on every page at the tile's offset, while tasks come
                // only from the tile's own list.
                foreach (Line L in NetworkDiagram.Lines)
                {
                    if (L.Visible)
                        L.Draw(e.Graphics, P2, pin.Zoom.X, L.first.Position.X < L.last.Position.X);
                }
                foreach (NetworkTask T in pin.Tasks)
                {
                    if (T.Visible)
                        T.Draw(e.Graphics, P2, pin.Zoom.X, true);
                }

            }


            if (pin.IncludesLegend)
            {
                // The legend fills the bottom 130 units of the margin area, the same height
                // reserved in Compute, and is painted white first to cover any diagram content
                // beneath it.
                Rectangle RLegend = new Rectangle(e.MarginBounds.Left, e.MarginBounds.Bottom - 130, e.MarginBounds.Width, 130);
                e.Graphics.FillRectangle(Brushes.White, RLegend);
                PrintUtility.DrawNetworkLegend(e.Graphics, RLegend, AdvancedPrintSettings.ViewData, Global.HPPMode);
            }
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
    public class PageInfoNetwork : PageInfoBase, IDisposable
    {
        public PointF Offset;
        public ArrayList Tasks = new ArrayList();
        public bool IncludesLegend;

        public Velvario.MPPPCL.Mpp.LegendType LegendType = Velvario.MPPPCL.Mpp.LegendType.Pages;
        /// <summary>
        /// In Pages mode a legend page is never blank; any other page is blank when it holds no
        /// tasks.
        /// </summary>
        public override bool IsBlank
        {
            get
            {
                switch (LegendType)
                {
                    case Velvario.MPPPCL.Mpp.LegendType.Pages:
                        if (IncludesLegend)
                            return false;
                        break;
                }
                return Tasks.Count == 0;
            }
            set => base.IsBlank = value;
        }

        public void Dispose()
        {
            Tasks.Clear();
        }
    }
}
