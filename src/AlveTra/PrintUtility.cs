/*
 * Draws printable page content for project views: task or resource notes split over successive
 * pages, a legend of Gantt bar styles, and a fixed legend of network-diagram node shapes.
 * PrintNotes is the stateful part. It keeps the current note's wrapped lines in lines and its
 * resume position in startLine, and it removes each note from the caller's list once the note is
 * finished. A caller therefore repeats the call, on the same instance with a new page rectangle,
 * while it returns true. The legend methods are static and take their layout metrics from the
 * view's AdvancedPrintSettings. Any exception inside them ends drawing without a message.
 */
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using System;

namespace AlveTra
{
    public class PrintUtility
    {
        private bool Legend;
        private bool printNotes;
        private ArrayList notes;
        /// <summary>
        /// Body text of the note being printed, cut into pieces of at most 128 characters. It is
        /// kept between PrintNotes calls so a note can continue on the next page.
        /// </summary>
        private string[] lines;
        private readonly bool _hppMode;
        private PrintUtility.PrintType mPrintType;
        public PseudoInteractions.Panel mPanel;
        private PseudoDrawing.Point mLastPrintPosition;
        private int mNodeHeight;
        private PrintUtility.PrintDirection mCurrentDir;
        private int mScrollBarHeight;
        private int mScrollBarWidth;
        private int mSeparatorX;
        private int mPageNumber;
        private DateTime mDate;
        private int tasktd;
        private int mTasksPrinted;
        private int mTasksPrintedBefore;
        private int GanttStartColumnIndex;
        private int GanttTotalWidth;
        private DateTime GanttDateFrom;
        private DateTime GanttDateTo;
        public string mTitle = "";
        private string ErrPagesH = "The current project is to large to fit on specified number of horizontal pages.\n\n" +
                                     "Printer scaling is set to 10 percent and will print your project at 10\n" +
                                     "percent of normal size.";
        private string ErrPagesV = "The current project is to large to fit on specified number of vertical pages.\n\n" +
                                     "Printer scaling is set to 10 percent and will print your project at 10\n" +
                                     "percent of normal size.";
        private string ErrPages = "The current project is to large to fit on specified number of pages.\n\n" +
                                     "Printer scaling is set to 10 percent and will print your project at 10\n" +
                                     "percent of normal size.";

        /// <summary>
        /// Resume point for PrintNotes. -1 means the note at the head of the list still needs its
        /// header row and line wrapping. Any other value is the index in lines of the next body
        /// line to draw.
        /// </summary>
        public int startLine = -1;
        private int FromPage = 1;
        private int ToPage = 1000;
        private AlveTra.PseudoDrawing.Point GanttZoomFactor = new AlveTra.PseudoDrawing.Point(100, 100);
        private AlveTra.PseudoDrawing.Point GanttZoomFactorForTasksView = new AlveTra.PseudoDrawing.Point(100, 100);

        public enum PrintType
        {
            Print,
            PrintPreview
        };

        public enum PrintDirection
        {
            Horizontal,
            Vertical
        };

        public PrintUtility(bool hppMode)
        {
            _hppMode = hppMode;
        }

        /// <summary>
        /// Same as the four-argument overload with a zoom of 100.
        /// </summary>
        public bool PrintNotes(PseudoDrawing.Graphics g, RectangleF rectangle, ArrayList notes)
        {
            return PrintNotes(g, rectangle, notes, 100);
        }
        /// <summary>
        /// Draws as many note rows as fit in rectangle and returns true while notes remain, so the
        /// caller can print another page with the same list. Each note gets a header row followed
        /// by its plain-text lines. Rows are a fixed 15 units apart, starting 10 units inside the
        /// rectangle's top-left corner. The header shows the ID right-aligned in a 30-unit box and
        /// the name at x + 40. An empty list draws nothing and returns false.
        /// </summary>
        public bool PrintNotes(PseudoDrawing.Graphics g, RectangleF rectangle, ArrayList notes, int Zoom)
        {
            bool isTask = true;
            RichTextBox rich = new RichTextBox();
            float y = rectangle.Y + 10;
            float x = rectangle.X + 10;
            int LineHeight = 15;
            // One row of the rectangle is held back. A 300-high rectangle gives (300 - 15) / 15 =
            // 19 rows, and each note's header uses one of them.
            int visibleLines = (int)(rectangle.Height - LineHeight) / LineHeight;
            PseudoDrawing.Font fnt = new PseudoDrawing.Font("Arial", 8);
            PseudoDrawing.StringFormat format = new PseudoDrawing.StringFormat();
            // Far alignment right-aligns the ID inside its 30-unit box, so IDs of different
            // lengths end at the same point before the name.
            format.Alignment = PseudoDrawing.StringAlignment.Far;
            // Only the first element decides whether the list is read as tasks or as resources.
            // Every later element is cast to that same type.
            if (notes.Count > 0)
            {
                isTask = notes[0] is Task;
            }
            while (notes.Count > 0)
            {

                // Only a note that has not started gets a header. A note carried over from the
                // previous page resumes its body at startLine, with no header.
                if (startLine == -1)
                {
                    object obj = notes[0];
                    if (isTask)
                    {
                        Task task = (Task)obj;
                        g.DrawString(task.VisibleID.ToString(), fnt, PseudoDrawing.Brushes.Black, new Rectangle(x, y, 30, LineHeight), format);
                        g.DrawString(task.Name, fnt, PseudoDrawing.Brushes.Black, x + 40, y);
                        // Loading the note's RTF into the text box lets rich.Lines supply the note
                        // as plain-text lines.
                        rich.Rtf = task.Notes;
                    }
                    else
                    {
                        Resource resource = (Resource)obj;
                        g.DrawString(resource.ID.ToString(), fnt, PseudoDrawing.Brushes.Black, new Rectangle(x, y, 30, LineHeight), format);
                        g.DrawString(resource.Name, fnt, PseudoDrawing.Brushes.Black, x + 40, y);
                        rich.Rtf = resource.Notes;
                    }
                    string[] str = rich.Lines;
                    ArrayList list = new ArrayList();
                    // Each source line is cut into 128-character pieces: a 300-character line
                    // becomes pieces of 128, 128 and 44. An empty source line still adds one empty
                    // piece, so it keeps its row on the page.
                    for (int i = 0; i < str.Length; i++)
                    {
                        int pos = 0;
                        while (str[i].Length > pos + 128)
                        {
                            list.Add(str[i].Substring(pos, 128));
                            pos += 128;
                        }
                        list.Add(str[i].Substring(pos, str[i].Length - pos));
                    }
                    lines = new string[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        lines[i] = (string)list[i];
                    }
                    startLine = 0;
                    y += LineHeight;
                    visibleLines--;
                    if (visibleLines == 0)
                    {
                        break;
                    }
                }
                // Draws body lines from the resume point and advances startLine per line. A page
                // break therefore leaves startLine at the first undrawn line.
                for (int i = startLine; i < lines.Length; i++)
                {
                    g.DrawString(lines[i], fnt, PseudoDrawing.Brushes.Black, x + 40, y);
                    y += LineHeight;
                    visibleLines--;
                    startLine++;
                    if (visibleLines == 0)
                    {
                        break;
                    }
                }
                // A note is finished only when every line is drawn. It is then removed and
                // startLine is reset so the next note gets a header. A note with no text lines is
                // removed right after its header.
                if (startLine == lines.Length)
                {
                    startLine = -1;
                    notes.RemoveAt(0);
                }

                // A full page ends the call even when the current note has just finished, leaving
                // later notes for the next call.
                if (visibleLines == 0)
                {
                    break;
                }
            }
            return notes.Count > 0;
        }
        /// <summary>
        /// Flat overload with no right-edge limit, so the bar is never shifted.
        /// </summary>
        private static void DrawGanttLegendBar(PseudoDrawing.Graphics g, Velvario.MPPPCL.Mpp.ViewData view, Velvario.MPPPCL.Mpp.BarStyleGanttChart mBarStyle, float x, float y)
        {
            DrawGanttLegendBar(g, view, mBarStyle, x, y, false);
        }
        /// <summary>
        /// Draws one legend entry: the style name at (x, y) and, to its right, a sample bar built
        /// from the style's start, middle and end shapes. A rectRight of -1 means no limit.
        /// Otherwise a bar that would pass rectRight is moved left, while the label stays put.
        /// </summary>
        private static void DrawGanttLegendBar(PseudoDrawing.Graphics g, Velvario.MPPPCL.Mpp.ViewData view,
                 Velvario.MPPPCL.Mpp.BarStyleGanttChart mBarStyle, float x, float y, bool is3D, float rectRight = -1)
        {
            AdvancedPrintSettings printSettings = (AdvancedPrintSettings)view.AdvancedPrintSettings;
            // FitToZoom.Y is a percentage, so 100 gives a scale of 1.
            float scaleFactor = ((float)printSettings.FitToZoom.Y) / 100;
            PseudoDrawing.Font font = printSettings.BarLabelsFont;
            float shiftToLeft = 0;
            g.DrawString(mBarStyle.Style_Name, font,
                           new PseudoDrawing.SolidBrush(printSettings.BarLabelsColor),
                           x, y);
            // Moves the bar down so it is centred vertically in the cell. With CellHeight 20 and
            // BarHeight 10, the bar starts 5 units below the label's y.
            y += (printSettings.CellHeight - printSettings.BarHeight) / 2;
            // The shift is the overflow plus a 2-unit margin scaled by zoom. At 100 percent with x
            // 500, LabelMaxWidth 100, InnerCellSpacing 10, BarWidth 60 and rectRight 650, the bar
            // would end at 670, 20 past the edge. It moves left by 22 and ends at 648.
            if ((x + printSettings.LabelMaxWidth + printSettings.InnerCellSpacing + printSettings.BarWidth > rectRight) && rectRight != -1)
            {
                shiftToLeft = (x + printSettings.LabelMaxWidth + printSettings.InnerCellSpacing + printSettings.BarWidth - rectRight + 2 * scaleFactor);
            }
            // Both branches pass the same arguments; is3D only picks the 3D drawing routine.
            if (is3D)
            {
                Common.DrawShape.ScreenGantt.BarS3D(g,
                           mBarStyle.Start_Shape, mBarStyle.Start_Type, mBarStyle.Start_Color,
                           mBarStyle.Middle_Shape, mBarStyle.Middle_Pattern, mBarStyle.Middle_Color,
                           mBarStyle.End_Shape, mBarStyle.End_Type, mBarStyle.End_Color,
                           0, printSettings.BarWidth,
                           new PseudoDrawing.PointF(x + printSettings.LabelMaxWidth + printSettings.InnerCellSpacing - shiftToLeft, y), printSettings.BarHeight,
                           null, false, printSettings.BarWidth, false, mBarStyle.Color_RGB, printSettings.FitToZoom);
            }
            else
            {
                Common.DrawShape.ScreenGantt.BarS(g,
                               mBarStyle.Start_Shape, mBarStyle.Start_Type, mBarStyle.Start_Color,
                               mBarStyle.Middle_Shape, mBarStyle.Middle_Pattern, mBarStyle.Middle_Color,
                               mBarStyle.End_Shape, mBarStyle.End_Type, mBarStyle.End_Color,
                               0, printSettings.BarWidth,
                               new PseudoDrawing.PointF(x + printSettings.LabelMaxWidth + printSettings.InnerCellSpacing - shiftToLeft, y), printSettings.BarHeight,
                               null, false, printSettings.BarWidth, false, mBarStyle.Color_RGB, printSettings.FitToZoom);
            }
        }

        /// <summary>
        /// Flat (non-3D) overload.
        /// </summary>
        public static void DrawGanttLegend(PseudoDrawing.Graphics g, RectangleF rect, Velvario.MPPPCL.Mpp.ViewData view, bool hppMode)
        {
            DrawGanttLegend(g, rect, view, false, hppMode);
        }
        /// <summary>
        /// Draws the Gantt legend into rect. An optional legend panel LegendWidthInPixels wide sits
        /// at the left edge with a separator line, and the bar styles follow in a grid to its
        /// right. Styles whose name is empty or starts with '*' are left out. An exception stops
        /// drawing and leaves whatever was already drawn.
        /// </summary>
        public static void DrawGanttLegend(PseudoDrawing.Graphics g, RectangleF rect, Velvario.MPPPCL.Mpp.ViewData view, bool is3D, bool hppMode)
        {
            try
            {
                AdvancedPrintSettings printSettings = (AdvancedPrintSettings)view.AdvancedPrintSettings;
                int LegendWidth = printSettings.LegendWidthInPixels;

                // The separator's line width follows the vertical zoom: FitToZoom.Y 150 gives a
                // 1.5-unit line.
                float ScaleFactor = ((float)printSettings.FitToZoom.Y) / 100;
                if (LegendWidth > 0)
                {
                    // The legend image is rendered at the panel size first. Graphics is passed as
                    // null, and the result is read back from Lgd_Image.
                    printSettings.DrawLegend(null, view.mFile, view.Legend_RTF_Left, view.Legend_RTF_Center, view.Legend_RTF_Right, LegendWidth, (int)rect.Height);
                    if (printSettings.Lgd_Image != null)
                    {
                        // On Windows Phone, a panel narrower than the rect is tall is drawn
                        // square, LegendWidth by LegendWidth. Elsewhere the image fills the full
                        // rect height.
                        g.DrawImage(printSettings.Lgd_Image, new RectangleF(rect.Left, rect.Top, LegendWidth, (Global.Platform == Global.PlatformID.WindowsPhone) && (LegendWidth < rect.Height) ? LegendWidth : rect.Height));
                    }

                    g.DrawLine(new PseudoDrawing.Pen(PseudoDrawing.Color.Black, ScaleFactor), rect.Left + LegendWidth, rect.Top, rect.Left + LegendWidth, rect.Bottom);
                }
                // Entries fill each column top to bottom, then move right. columnIndex counts the
                // slot within a column, rowIndex counts the column, and the column wraps after
                // RowsCount slots. With RowsCount 3, the fourth style starts column 2.
                int columnIndex = 1;
                int rowIndex = 1;
                foreach (Velvario.MPPPCL.Mpp.BarStyleGanttChart mBarStyle in view.BarStyles)
                {
                    if (mBarStyle.Style_Name != "" && mBarStyle.Style_Name[0] != '*')
                    {
                        // With LegendWidth 200, rect.X 0, HSpacing 10 and CellWidth 150, column 1
                        // starts at x 210 and column 2 at x 370. Slot k sits 10 + (k - 1) *
                        // (CellHeight + VSpacing) below rect.Top.
                        float XPosition = LegendWidth + rect.X + (rowIndex) * printSettings.HSpacing + (rowIndex - 1) * printSettings.CellWidth;
                        float YPosition = rect.Top + 10 + (columnIndex - 1) * printSettings.CellHeight + (columnIndex - 1) * printSettings.VSpacing;

                        // The first entry that would start at or below the bottom edge ends the
                        // whole loop. Later styles are not drawn, not even in a new column.
                        if (YPosition >= rect.Bottom)
                        {
                            break;
                        }
                        // Passing rect.Right keeps bars in the last column from running past the
                        // right edge.
                        DrawGanttLegendBar(g, view, mBarStyle, XPosition, YPosition, is3D, rect.Right);

                        columnIndex++;
                        if (columnIndex > printSettings.RowsCount)
                        {
                            columnIndex = 1;
                            rowIndex++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //Dont want to show anything if it fails
            }
        }
        /// <summary>
        /// Draws a fixed network-diagram legend. It outlines rect, draws the view's legend image
        /// over it, then lays out sample node shapes with localized labels in up to three columns
        /// of five rows. The second and third columns appear only if each ends left of the rect's
        /// right edge. An exception stops drawing without a message.
        /// </summary>
        public static void DrawNetworkLegend(PseudoDrawing.Graphics g, RectangleF rect, Velvario.MPPPCL.Mpp.ViewData view, bool hppMode)
        {

            try
            {
                // Each sample column is a quarter of the width minus 20, and the first column
                // starts one column width plus 10 in from rect.X. An 800-wide rect gives w3 180
                // and a first column at rect.X + 190.
                float w3 = rect.Width / 4 - 20;
                PseudoDrawing.Pen pen = new PseudoDrawing.Pen(PseudoDrawing.Color.Black);
                PseudoDrawing.SolidBrush brush = new PseudoDrawing.SolidBrush(PseudoDrawing.Color.Black);
                PseudoDrawing.Font font = new PseudoDrawing.Font("Arial", 7);
                g.DrawRectangle(PseudoDrawing.Pens.Black, rect);
                AdvancedPrintSettings printSettings = (AdvancedPrintSettings)view.AdvancedPrintSettings;
                printSettings.MeasureTextHeight(view);
                // The network legend measures its text first and renders the legend image at the
                // full rect size, not at a separate panel width.
                printSettings.DrawLegend(null, view.mFile, view.Legend_RTF_Left, view.Legend_RTF_Center, view.Legend_RTF_Right, (int)rect.Width, (int)rect.Height);
                if (printSettings.Lgd_Image != null)
                {
                    // The image is drawn one unit lower than rect, at full width and height.
                    g.DrawImage(printSettings.Lgd_Image, new Rectangle(rect.Left, rect.Top + 1, rect.Width, rect.Height));
                }
                float LxStart = w3;
                PseudoDrawing.PointF lp = new PseudoDrawing.PointF(LxStart + rect.X + 10, rect.Top + 4);
                // Rows are 25 units apart. Each swatch is 25 - 4 - 3 = 18 units high and starts 1
                // unit below the top of its label.
                const int ArrowHeight = 25;
                float LWidth = w3;
                // Labels get 80 units, and the swatch gets the rest of the column, capped at 50. A
                // 180-wide column leaves 100, which is capped to 50.
                const int bRectWidth = 80;
                float w = LWidth - bRectWidth;
                const int space = 4;
                if (w > 50) w = 50;
                g.DrawString(view.mFile.Lang.ValueForKey("TASK_CRITICAL"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2);
                pen.Color = PseudoDrawing.Color.Red;
                pen.Width = 1;
                g.DrawRectangle(pen, lp.X + bRectWidth, lp.Y + 3, w, ArrowHeight - space - 3);

                // Every following row uses the same pattern: label at lp.Y + 2 + k * 25, swatch at
                // lp.Y + 3 + k * 25, starting 80 units right of the label.
                g.DrawString(view.mFile.Lang.ValueForKey("kNonCritical"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + ArrowHeight);
                brush.Color = PseudoDrawing.Color.LightCyan;
                pen.Color = PseudoDrawing.Color.Blue;
                pen.Width = 1;
                g.FillRectangle(brush, lp.X + bRectWidth, lp.Y + 3 + ArrowHeight, w, ArrowHeight - space - 3);
                g.DrawRectangle(pen, lp.X + bRectWidth, lp.Y + 3 + ArrowHeight, w, ArrowHeight - space - 3);

                g.DrawString(view.mFile.Lang.ValueForKey("kCriticalMilestone"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + 2 * (float)ArrowHeight);
                pen.Color = PseudoDrawing.Color.Red;
                pen.Width = 1;
                // Hexagon spanning exactly the swatch width. Its pointed ends are 7 units deep and
                // meet at half the swatch height, 9 units down. With w 50 it runs from the
                // swatch's left edge to 50 units right of it.
                PseudoDrawing.PointF[] points = new PseudoDrawing.PointF[6];
                points[0].X = lp.X + bRectWidth + 7;
                points[0].Y = lp.Y + 3 + 2 * (float)ArrowHeight;
                points[1].X = points[0].X - 7;
                points[1].Y = points[0].Y + (float)(ArrowHeight - space - 3) / 2;
                points[2].X = points[1].X + 7;
                points[2].Y = points[1].Y + (float)(ArrowHeight - space - 3) / 2;
                points[3].X = points[2].X + w - 14;
                points[3].Y = points[2].Y;
                points[4].X = points[3].X + 7;
                points[4].Y = points[3].Y - (float)(ArrowHeight - space - 3) / 2;
                points[5].X = points[4].X - 7;
                points[5].Y = points[4].Y - (float)(ArrowHeight - space - 3) / 2;
                g.DrawPolygon(pen, points);

                // Same hexagon as the row above, filled light cyan with a blue outline.
                g.DrawString(view.mFile.Lang.ValueForKey("TASK_MILESTONE"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + 3 * (float)ArrowHeight);
                brush.Color = PseudoDrawing.Color.LightCyan;
                pen.Color = PseudoDrawing.Color.Blue;
                pen.Width = 1;
                points = new PseudoDrawing.PointF[6];
                points[0].X = lp.X + bRectWidth + 7;
                points[0].Y = lp.Y + 3 + 3 * (float)ArrowHeight;
                points[1].X = points[0].X - 7;
                points[1].Y = points[0].Y + (float)(ArrowHeight - space - 3) / 2;
                points[2].X = points[1].X + 7;
                points[2].Y = points[1].Y + (float)(ArrowHeight - space - 3) / 2;
                points[3].X = points[2].X + w - 14;
                points[3].Y = points[2].Y;
                points[4].X = points[3].X + 7;
                points[4].Y = points[3].Y - (float)(ArrowHeight - space - 3) / 2;
                points[5].X = points[4].X - 7;
                points[5].Y = points[4].Y - (float)(ArrowHeight - space - 3) / 2;
                g.FillPolygon(brush, points);
                g.DrawPolygon(pen, points);

                g.DrawString(view.mFile.Lang.ValueForKey("kHighlightedCritical"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + 4 * (float)ArrowHeight);
                brush.Color = PseudoDrawing.Color.Yellow;
                pen.Color = PseudoDrawing.Color.Red;
                pen.Width = 1;
                // Highlighted critical: yellow fill with a red outline, drawn over the same
                // 18-unit swatch area.
                g.FillRectangle(brush, lp.X + bRectWidth, lp.Y + 3 + 4 * ArrowHeight, w, ArrowHeight - space - 3);
                g.DrawRectangle(pen, lp.X + bRectWidth, lp.Y + 3 + 4 * ArrowHeight, w, ArrowHeight - space - 3);

                // The next column starts LWidth + 24 further right and is drawn only if it ends
                // before the rect's right edge. At width 800, the second column runs from rect.X +
                // 394 to 574 and the third from 598 to 778, so all three fit.
                lp.X += LWidth + space * 6;
                if (lp.X + LWidth < rect.Width + rect.X)
                {

                    g.DrawString(view.mFile.Lang.ValueForKey("kCriticalSummary"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2);
                    pen.Color = PseudoDrawing.Color.Red;
                    pen.Width = 1;
                    // Parallelogram with 7-unit slanted sides. With L as the swatch's left edge,
                    // the top runs from L + 7 to L + w and the bottom from L to L + w - 7.
                    points = new PseudoDrawing.PointF[4];
                    points[0].X = lp.X + bRectWidth + 7;
                    points[0].Y = lp.Y + 3;
                    points[1].X = points[0].X - 7;
                    points[1].Y = points[0].Y + (ArrowHeight - space - 3);
                    points[2].X = points[1].X + w - 7;
                    points[2].Y = points[1].Y;
                    points[3].X = points[2].X + 7;
                    points[3].Y = points[2].Y - (ArrowHeight - space - 3);
                    g.DrawPolygon(pen, points);

                    g.DrawString(view.mFile.Lang.ValueForKey("TASK_SUMMARY"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + ArrowHeight);
                    brush.Color = PseudoDrawing.Color.LightCyan;
                    pen.Color = PseudoDrawing.Color.Blue;
                    pen.Width = 1;
                    points = new PseudoDrawing.PointF[4];
                    points[0].X = lp.X + bRectWidth + 7;
                    points[0].Y = lp.Y + 3 + ArrowHeight;
                    points[1].X = points[0].X - 7;
                    points[1].Y = points[0].Y + (ArrowHeight - space - 3);
                    points[2].X = points[1].X + w - 7;
                    points[2].Y = points[1].Y;
                    points[3].X = points[2].X + 7;
                    points[3].Y = points[2].Y - (ArrowHeight - space - 3);
                    // The filled variants fill first and outline second, so the outline stays
                    // visible over the fill.
                    g.FillPolygon(brush, points);
                    g.DrawPolygon(pen, points);

                    g.DrawString(view.mFile.Lang.ValueForKey("kCriticalInserted"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + 2 * ArrowHeight);
                    brush.Color = PseudoDrawing.Color.LightGray;
                    pen.Color = PseudoDrawing.Color.Red;
                    pen.Width = 1;
                    points = new PseudoDrawing.PointF[4];
                    points[0].X = lp.X + bRectWidth + 7;
                    points[0].Y = lp.Y + 3 + 2 * ArrowHeight;
                    points[1].X = points[0].X - 7;
                    points[1].Y = points[0].Y + (ArrowHeight - space - 3);
                    points[2].X = points[1].X + w - 7;
                    points[2].Y = points[1].Y;
                    points[3].X = points[2].X + 7;
                    points[3].Y = points[2].Y - (ArrowHeight - space - 3);
                    g.FillPolygon(brush, points);
                    g.DrawPolygon(pen, points);

                    g.DrawString(view.mFile.Lang.ValueForKey("kInserted"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + 3 * ArrowHeight);
                    brush.Color = PseudoDrawing.Color.LightGray;
                    pen.Color = PseudoDrawing.Color.Blue;
                    pen.Width = 1;
                    points = new PseudoDrawing.PointF[4];
                    points[0].X = lp.X + bRectWidth + 7;
                    points[0].Y = lp.Y + 3 + 3 * ArrowHeight;
                    points[1].X = points[0].X - 7;
                    points[1].Y = points[0].Y + (ArrowHeight - space - 3);
                    points[2].X = points[1].X + w - 7;
                    points[2].Y = points[1].Y;
                    points[3].X = points[2].X + 7;
                    points[3].Y = points[2].Y - (ArrowHeight - space - 3);
                    g.FillPolygon(brush, points);
                    g.DrawPolygon(pen, points);

                    g.DrawString(view.mFile.Lang.ValueForKey("kFRMRep_ProjectSummary"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + 4 * ArrowHeight);
                    brush.Color = PseudoDrawing.Color.LightCyan;
                    pen.Color = PseudoDrawing.Color.Blue;
                    pen.Width = 1;
                    points = new PseudoDrawing.PointF[4];
                    points[0].X = lp.X + bRectWidth + 7 ;
                    points[0].Y = lp.Y + 3 + 4 * ArrowHeight;
                    points[1].X = points[0].X - 7;
                    points[1].Y = points[0].Y + (ArrowHeight - space - 3);
                    points[2].X = points[1].X + w - 7;
                    points[2].Y = points[1].Y;
                    points[3].X = points[2].X + 7;
                    points[3].Y = points[2].Y - (ArrowHeight - space - 3);
                    g.FillPolygon(brush, points);
                    g.DrawPolygon(pen, points);

                    lp.X += LWidth + space * 6;
                    // The third column is checked only after the second was drawn, so it can never
                    // appear without the second.
                    if (lp.X + LWidth < rect.Width + rect.X)
                    {
                        g.DrawString(view.mFile.Lang.ValueForKey("kCriticalMarked"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2);
                        pen.Color = PseudoDrawing.Color.Red;
                        pen.Width = 1;
                        // Octagon with notched ends. Each end slopes 7 units in over 6 units of
                        // height, runs straight for 6, then slopes back, giving the 18-unit swatch
                        // height (6 + 6 + 6).
                        points = new PseudoDrawing.PointF[8];
                        points[0].X = lp.X + bRectWidth + 7;
                        points[0].Y = lp.Y + 3;
                        points[1].X = points[0].X - 7;
                        points[1].Y = points[0].Y + (float)(ArrowHeight - space - 3) / 2 - 3;
                        points[2].X = points[1].X;
                        points[2].Y = points[1].Y + 6;
                        points[3].X = points[2].X + 7;
                        points[3].Y = points[2].Y + (float)(ArrowHeight - space - 3) / 2 - 3;
                        points[4].X = points[3].X + w - 14;
                        points[4].Y = points[3].Y;
                        points[5].X = points[4].X + 7;
                        points[5].Y = points[4].Y - (float)(ArrowHeight - space - 3) / 2 + 3;
                        points[6].X = points[5].X;
                        points[6].Y = points[5].Y - 6;
                        points[7].X = points[6].X - 7;
                        points[7].Y = points[6].Y - (float)(ArrowHeight - space - 3) / 2 + 3;
                        g.DrawPolygon(pen, points);

                        g.DrawString(view.mFile.Lang.ValueForKey("TASK_MARKED"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + ArrowHeight);
                        brush.Color = PseudoDrawing.Color.LightCyan;
                        pen.Color = PseudoDrawing.Color.Blue;
                        pen.Width = 1;
                        points = new PseudoDrawing.PointF[8];
                        points[0].X = lp.X + bRectWidth + 7;
                        points[0].Y = lp.Y + 3 + ArrowHeight;
                        points[1].X = points[0].X - 7;
                        points[1].Y = points[0].Y + (float)(ArrowHeight - space - 3) / 2 - 3;
                        points[2].X = points[1].X;
                        points[2].Y = points[1].Y + 6;
                        points[3].X = points[2].X + 7;
                        points[3].Y = points[2].Y + (float)(ArrowHeight - space - 3) / 2 - 3;
                        points[4].X = points[3].X + w - 14;
                        points[4].Y = points[3].Y;
                        points[5].X = points[4].X + 7;
                        points[5].Y = points[4].Y - (float)(ArrowHeight - space - 3) / 2 + 3;
                        points[6].X = points[5].X;
                        points[6].Y = points[5].Y - 6;
                        points[7].X = points[6].X - 7;
                        points[7].Y = points[6].Y - (float)(ArrowHeight - space - 3) / 2 + 3;
                        g.FillPolygon(brush, points);
                        g.DrawPolygon(pen, points);

                        g.DrawString(view.mFile.Lang.ValueForKey("kCriticalExternal"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + 2 * (float)ArrowHeight);
                        brush.Color = PseudoDrawing.Color.LightGray;
                        pen.Color = PseudoDrawing.Color.Brown;
                        pen.Width = 1;
                        // Rectangle with 3-unit chamfered corners spanning the swatch's width and
                        // height. The critical version has a brown outline; the next row's blue
                        // outline marks the non-critical one.
                        points = new PseudoDrawing.PointF[8];
                        points[0].X = lp.X + bRectWidth + 3;
                        points[0].Y = lp.Y + 3 + 2 * (float)ArrowHeight;
                        points[1].X = points[0].X - 3;
                        points[1].Y = points[0].Y + 3;
                        points[2].X = points[1].X;
                        points[2].Y = points[1].Y + (float)(ArrowHeight - space - 3) - 6;
                        points[3].X = points[2].X + 3;
                        points[3].Y = points[2].Y + 3;
                        points[4].X = points[3].X + w - 6;
                        points[4].Y = points[3].Y;
                        points[5].X = points[4].X + 3;
                        points[5].Y = points[4].Y - 3;
                        points[6].X = points[5].X;
                        points[6].Y = points[5].Y - (float)(ArrowHeight - space - 3) + 6;
                        points[7].X = points[6].X - 3;
                        points[7].Y = points[6].Y - 3;
                        g.FillPolygon(brush, points);
                        g.DrawPolygon(pen, points);

                        g.DrawString(view.mFile.Lang.ValueForKey("TASK_EXTERNAL_TASK"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + 3 * ArrowHeight);
                        brush.Color = PseudoDrawing.Color.LightGray;
                        pen.Color = PseudoDrawing.Color.Blue;
                        pen.Width = 1;
                        points = new PseudoDrawing.PointF[8];
                        points[0].X = lp.X + bRectWidth + 3;
                        points[0].Y = lp.Y + 3 + 3 * ArrowHeight;
                        points[1].X = points[0].X - 3;
                        points[1].Y = points[0].Y + 3;
                        points[2].X = points[1].X;
                        points[2].Y = points[1].Y + (ArrowHeight - space - 3) - 6;
                        points[3].X = points[2].X + 3;
                        points[3].Y = points[2].Y + 3;
                        points[4].X = points[3].X + w - 6;
                        points[4].Y = points[3].Y;
                        points[5].X = points[4].X + 3;
                        points[5].Y = points[4].Y - 3;
                        points[6].X = points[5].X;
                        points[6].Y = points[5].Y - (ArrowHeight - space - 3) + 6;
                        points[7].X = points[6].X - 3;
                        points[7].Y = points[6].Y - 3;
                        g.FillPolygon(brush, points);
                        g.DrawPolygon(pen, points);

                        g.DrawString(view.mFile.Lang.ValueForKey("kHighlightedNoncritical"), font, PseudoDrawing.Brushes.Black, lp.X, lp.Y + 2 + 4 * ArrowHeight);
                        brush.Color = PseudoDrawing.Color.Yellow;
                        pen.Color = PseudoDrawing.Color.Blue;
                        pen.Width = 1;
                        // Highlighted non-critical: yellow fill with a blue outline, the blue
                        // counterpart of the red-outlined highlighted critical sample in the first
                        // column.
                        g.FillRectangle(brush, lp.X + bRectWidth, lp.Y + 3 + 4 * ArrowHeight, w, ArrowHeight - space - 3);
                        g.DrawRectangle(pen, lp.X + bRectWidth, lp.Y + 3 + 4 * ArrowHeight, w, ArrowHeight - space - 3);
                    }
                }
                font.Dispose();
            }
            catch (Exception e)
            {
                //Dont want to show anything if it fails
            }
        }
    }


}
