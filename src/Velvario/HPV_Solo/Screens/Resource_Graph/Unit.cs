/*
 * Computes and draws a two-tier timescale header, a coarser top tier over a finer bottom tier, for
 * a resource chart, along with non-working-day shading, and converts date spans into pixel offsets
 * on that scale. Units are indexed 0 to 3 for years, months, weeks and days. The unit and size
 * setters keep width, the pixel width of one bottom unit, current. Assigning the screen date hDate
 * snaps hDateBottom and hDateTop to unit boundaries. The print dates pDate, pDateBottom and
 * pDateTop are moved only through SetPDateBottom, AddPDateBottom and SetPDateTop, and the draw
 * methods choose the screen or print set from IsPrinting. Settings round-trip with a project
 * Timescale, and most date and drawing methods catch exceptions and pass them to ShowErrorMessage.
 */
using System;

using AlveTra;
using AlveTra.PseudoDrawing;

using Velvario.MPPPCL.Mpp;
using Velvario.HPV_Solo.Screens.Network_Diagram;

namespace Velvario.HPV_Solo.Screens.Resource_Graph
{
    /// <summary>
    /// Holds one timescale's settings and derived positions; one instance serves both screen
    /// drawing and printing, with IsPrinting selecting between the h-prefixed screen dates and the
    /// p-prefixed print dates.
    /// </summary>
    public class Unit
    {

        /// <summary>
        /// Receives the class name, the method name and the exception message from the catch
        /// blocks; it is invoked with ?. so with no handler attached the error is dropped and the
        /// method keeps whatever fields it had already changed.
        /// </summary>
        public Action<string, string, string> ShowErrorMessage;
        /// <summary>
        /// Passed as the first argument of every ShowErrorMessage call.
        /// </summary>
        private string Name = "Units class";


        private bool unitsException = false;

        /// <summary>
        /// Top-tier unit, 0 to 3. The setter recomputes width from the bottom unit's base width
        /// because a same-unit pair widens each cell, then refreshes only hDateTop, since the
        /// bottom tier's start does not depend on the top unit.
        /// </summary>
        public int topUnitsIndex
        {
            get { return m_topUnitsIndex; }
            set
            {
                unitsException = false;
                m_topUnitsIndex = value;
                m_width = widths[m_bottomUnitsIndex];
                // When both tiers use the same unit, each cell is widened so the top label fits:
                // days 20 × 4 = 80, weeks 40 × 3 = 120, months 60 × 2 = 120, years 80 × 1 = 80
                // pixels at 100%.
                if (m_bottomUnitsIndex == m_topUnitsIndex)
                {
                    if (m_bottomUnitsIndex == 3) m_width = m_width * 4;
                    if (m_bottomUnitsIndex == 2) m_width = m_width * 3;
                    if (m_bottomUnitsIndex == 1) m_width = m_width * 2;
                    if (m_bottomUnitsIndex == 0) m_width = m_width * 1;
                }
                // The cast truncates toward zero, so width is the whole-pixel part of the scaled
                // width.
                width = (int)(scale * m_width);
                SetDateTop();
            }
        }
        /// <summary>
        /// Bottom-tier unit, 0 to 3. Besides width, the setter refreshes hDateBottom and then
        /// hDateTop; that order matters because SetDateTop snaps from hDateBottom, so reversing it
        /// would align the top tier to the old bottom start.
        /// </summary>
        public int bottomUnitsIndex
        {
            get { return m_bottomUnitsIndex; }
            set
            {
                unitsException = false;
                m_bottomUnitsIndex = value;
                m_width = widths[m_bottomUnitsIndex];
                if (m_bottomUnitsIndex == m_topUnitsIndex)
                {
                    if (m_bottomUnitsIndex == 3) m_width = m_width * 4;
                    if (m_bottomUnitsIndex == 2) m_width = m_width * 3;
                    if (m_bottomUnitsIndex == 1) m_width = m_width * 2;
                    if (m_bottomUnitsIndex == 0) m_width = m_width * 1;
                }
                width = (int)(scale * m_width);
                SetDateBottom();
                SetDateTop();


            }
        }
        /// <summary>
        /// 0, 1 and 2 give left, centered and right text inside each top cell; any other value is
        /// stored but leaves the previous alignment. headerFormatTextTop must already exist, which
        /// is why the constructor runs InitStyles first.
        /// </summary>
        public int topAlignIndex
        {
            get { return m_topAlignIndex; }
            set
            {
                m_topAlignIndex = value;
                switch (value)
                {
                    case 0: headerFormatTextTop.Alignment = StringAlignment.Near; break;
                    case 1: headerFormatTextTop.Alignment = StringAlignment.Center; break;
                    case 2: headerFormatTextTop.Alignment = StringAlignment.Far; break;
                }
            }
        }
        /// <summary>
        /// Same mapping as topAlignIndex, applied to the bottom-tier text format.
        /// </summary>
        public int bottomAlignIndex
        {
            get { return m_bottomAlignIndex; }
            set
            {
                m_bottomAlignIndex = value;
                switch (value)
                {
                    case 0: headerFormatTextBottom.Alignment = StringAlignment.Near; break;
                    case 1: headerFormatTextBottom.Alignment = StringAlignment.Center; break;
                    case 2: headerFormatTextBottom.Alignment = StringAlignment.Far; break;
                }
            }
        }
        /// <summary>
        /// Picks a zoom percentage from sizeItems, 0 for 50% up to 5 for 300%; Convert.ToInt32
        /// accepts the leading space in entries such as " 50". width is rebuilt from the unchanged
        /// m_width, so only the scale changes: m_width 40 at index 3 gives 60. An index outside 0
        /// to 5 throws on the array access before scale changes.
        /// </summary>
        public int sizeIndex
        {
            get { return m_sizeIndex; }
            set
            {
                m_sizeIndex = value;
                scale = Convert.ToInt32(sizeItems[m_sizeIndex]) / 100.0;
                width = (int)(m_width * scale);
            }
        }
        /// <summary>
        /// Whether DrawHeader and ReDrawHeader draw tick lines between top cells, tick lines
        /// between bottom cells, and the horizontal separator line.
        /// </summary>
        public bool topLine;
        public bool bottomLine;
        public bool separatorLine;
        /// <summary>
        /// In the preview paint handler, nwDrawBehind shades non-working days before the header is
        /// drawn and nwDrawInFront after it; the constructor clears both and sets nwNotDraw when
        /// non-working days are disabled.
        /// </summary>
        public bool nwDrawBehind;
        public bool nwDrawInFront;
        public bool nwNotDraw;
        private int m_nwColor;
        /// <summary>
        /// 0 selects WhiteSmoke and 1 Lavender for non-working-day shading by recoloring the shared
        /// backBrush, so the change appears on the next DrawBackground; other values keep the
        /// current color.
        /// </summary>
        private int nwColor
        {
            get
            {
                return m_nwColor;
            }
            set
            {
                m_nwColor = value;
                switch (m_nwColor)
                {
                    case 0:
                        {
                            backBrush.Color = Color.WhiteSmoke;
                            break;
                        }
                    case 1:
                        {
                            backBrush.Color = Color.Lavender;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// headerBrushBack fills the screen header with the system control color; pHeaderBrushBack
        /// fills the printed header with white.
        /// </summary>
        private SolidBrush headerBrushBack;
        private SolidBrush pHeaderBrushBack;
        private SolidBrush headerBrushText;

        /// <summary>
        /// Separate formats let each tier keep its own horizontal alignment; both center text
        /// vertically.
        /// </summary>
        private StringFormat headerFormatTextTop;
        private StringFormat headerFormatTextBottom;

        private Pen headerPenLine;
        private Font headerFont;

        /// <summary>
        /// backBrush shades non-working-day columns; backPen draws the vertical grid lines that
        /// continue each top-tier boundary down through the chart area.
        /// </summary>
        private SolidBrush backBrush;
        private Pen backPen;
        /// <summary>
        /// Top-left corner passed to the header and background draws by the preview paint handler;
        /// the constructor sets it to (0, 0).
        /// </summary>
        public PointF hPoint;

        private DateTime m_hDate;
        /// <summary>
        /// Screen start date. Each assignment snaps hDateBottom to the start of its bottom unit and
        /// then hDateTop to the start of the enclosing top unit, so scrolling and unit changes both
        /// leave the two tiers aligned.
        /// </summary>
        public DateTime hDate
        {
            get { return m_hDate; }
            set
            {
                m_hDate = value;
                SetDateBottom();
                SetDateTop();
            }
        }
        /// <summary>
        /// For top units 0 to 3, hDateTop is never later than hDateBottom, because each snap only
        /// moves back. DrawHeader relies on this to start the first top cell at or to the left of
        /// the drawing origin.
        /// </summary>
        private DateTime hDateTop;
        public DateTime hDateBottom;

        private int weekTop;
        private int pWeekTop;

        public int typeTop = 2;
        public int typeBottom = 3;

        /// <summary>
        /// m_width is the unscaled width of one bottom unit after the same-unit multiplier; width
        /// is m_width times scale and is the factor used by every distance and drawing method.
        /// </summary>
        public int m_width = 20;
        public int width = 20;

        /// <summary>
        /// height is the fractional screen row pitch used to fill heights; pHeight is the
        /// whole-pixel print row and tier height, further scaled by pZoomV when printing.
        /// </summary>
        public double height = 17.1;
        public int pHeight = 17;

        /// <summary>
        /// Ratio derived from sizeItems, 0.5 to 3.0; it is 1.0 until sizeIndex is first assigned.
        /// </summary>
        private double scale = 1.0;

        /// <summary>
        /// Base pixel width of one bottom unit by index: years 80, months 60, weeks 40, days 20.
        /// Each instance gets its own array, so the constructor's change of the day width to 40
        /// affects only that timescale, and Size reads the same array.
        /// </summary>
        public int[] widths = { 80, 60, 40, 20 };
        /// <summary>
        /// heights[i] is the screen y offset of row i; heights[2] = 34 is also used as the combined
        /// height of both header tiers. pHeights is the print equivalent, and both hold 300 rows.
        /// </summary>
        public int[] heights = new int[300];
        public int[] pHeights = new int[300];

        private SolidBrush backWhiteBrush = new SolidBrush(Color.White);

        private string[] days = { "S", "M", "T", "W", "T", "F", "S" };
        private string[] daysMed = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
        private string[] months = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
        private string[] monthsLong = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        /// <summary>
        /// Zoom percentages selected by sizeIndex; ConvertSize and the scale step in Size use the
        /// same six factors.
        /// </summary>
        private string[] sizeItems = { " 50", " 75", "100", "150", "200", "300" };

        //Sizes
        private int m_topUnitsIndex = 2;
        /// <summary>
        /// The tiers start as weeks over days; the constructor assigns the same values again
        /// through the setters so that width and the snapped dates are computed.
        /// </summary>
        private int m_bottomUnitsIndex = 3;
        private int m_topAlignIndex = 0;
        private int m_bottomAlignIndex;
        private int m_sizeIndex;

        //State on load
        private int topUnitsIndex_s;
        /// <summary>
        /// Snapshot of the settings taken by Unit_Load and written back by Unit_Closed when the
        /// dialog ends without okExit.
        /// </summary>
        private int bottomUnitsIndex_s;
        private int topAlignIndex_s;
        private int bottomAlignIndex_s;
        private int sizeIndex_s;
        private bool topLine_s;
        private bool bottomLine_s;
        private bool separatorLine_s;

        /// <summary>
        /// Horizontal and vertical print zoom in percent, applied with integer arithmetic: width 20
        /// at pZoom 150 gives 20 × 150 / 100 = 30 pixels per unit.
        /// </summary>
        public int pZoom = 100;
        public int pZoomV = 100;

        private bool nwDrawBehind_s;
        private bool nwDrawInFront_s;
        private bool nwNotDraw_s;
        private int nwColor_s;
        /// <summary>
        /// inDialog is true between Unit_Load and Unit_Closing; okExit decides whether Unit_Closed
        /// restores the snapshot.
        /// </summary>
        private bool inDialog;
        private bool okExit;

        /// <summary>
        /// Print counterparts of hDate, hDateBottom and hDateTop. Assigning pDate does not update
        /// the others; SetPDateBottom and then SetPDateTop derive them.
        /// </summary>
        public DateTime pDate;
        public DateTime pDateTop;
        public DateTime pDateBottom;
        /// <summary>
        /// Optional project file. When it is null, weeks start on Sunday (0) and only Saturdays and
        /// Sundays are non-working.
        /// </summary>
        MPPFile mFile;
        private bool nwEnabled;

        /// <summary>
        /// Builds the scale around startDate, or around the current time when startDate is the
        /// default value. InitStyles must run before the alignment and color setters, and mFile
        /// must be set before hDate, because the hDate setter already reads the project's week
        /// start day.
        /// </summary>
        public Unit(MPPFile mFile_ref, DateTime startDate, bool nonWorkingEnabled)
        {
            // With non-working days disabled, one day is drawn 40 pixels wide instead of 20; this
            // change comes before the unit setters read widths.
            if (!nonWorkingEnabled) widths[3] = 40;
            inDialog = false;

            try
            {
                InitStyles();
                nwEnabled = nonWorkingEnabled;
                mFile = mFile_ref;

                // A DateTime with zero ticks is the default value, so an unset start date falls
                // back to now.
                if (startDate.Ticks == 0) startDate = DateTime.Now;

                // Rebuilding from Ticks keeps the instant but sets Kind to Unspecified. This
                // assignment snaps hDateBottom and hDateTop with the initial weeks-over-days
                // units; pDate is only copied.
                hDate = new DateTime(startDate.Ticks);
                pDate = new DateTime(startDate.Ticks);

                double tmpHeight = 0;
                // Heights accumulate in floating point and are truncated on store: 0, 17, 34, 51,
                // … for screen rows, against exact multiples of 17 for print rows.
                for (int i = 0; i < 300; i++)
                {
                    heights[i] = (int)tmpHeight;
                    tmpHeight += height;

                    pHeights[i] = i * pHeight;
                }
                // The unit setters run while scale is still 1.0; the sizeIndex assignment
                // afterwards rescales width by the chosen factor, which is 100% at index 2.
                topUnitsIndex = 2;
                bottomUnitsIndex = 3;
                topAlignIndex = 0;
                bottomAlignIndex = 1;
                sizeIndex = 2;

                topLine = true;
                bottomLine = true;
                separatorLine = true;

                nwDrawBehind = true;
                nwDrawInFront = false;
                nwNotDraw = false;
                // Setting the color through the property recolors backBrush, which InitStyles has
                // just created.
                nwColor = 0;

                hPoint = new PointF(0, 0);

                // Overrides the defaults so that no non-working shading is requested when the
                // feature is off.
                if (!nwEnabled)
                {
                    nwDrawBehind = false;
                    nwDrawInFront = false;
                    nwNotDraw = true;
                    nwColor = 0;
                }



            }
            catch (Exception e_catch)
            {
                // Any failure during setup is reported here instead of propagating, which leaves
                // the object partly initialized.
                ShowErrorMessage?.Invoke(Name, "Constructor", e_catch.Message);
            }
        }



        /// <summary>
        /// Creates the formats, brushes, pens and font shared by all drawing calls. The top text
        /// starts left-aligned and the bottom centered, and the constructor then assigns both
        /// alignments again through their setters.
        /// </summary>
        private void InitStyles()
        {
            headerFormatTextTop = new StringFormat();
            headerFormatTextTop.Alignment = StringAlignment.Near;
            headerFormatTextTop.LineAlignment = StringAlignment.Center;

            headerFormatTextBottom = new StringFormat();
            headerFormatTextBottom.Alignment = StringAlignment.Center;
            headerFormatTextBottom.LineAlignment = StringAlignment.Center;

            headerBrushBack = new SolidBrush(SystemColors.Control);
            pHeaderBrushBack = new SolidBrush(Color.White);

            headerPenLine = new Pen(Color.DarkGray);

            headerBrushText = new SolidBrush(Color.Black);
            headerFont = new Font("Arial", 8);

            backBrush = new SolidBrush(Color.WhiteSmoke);
            backPen = new Pen(Color.LightGray);
        }

        /// <summary>
        /// Returns pDateBottom rebuilt from its ticks, which gives the same instant with Kind
        /// Unspecified.
        /// </summary>
        public DateTime retPDB()
        {
            return new DateTime(pDateBottom.Ticks);
        }

        /// <summary>
        /// Snaps hDateTop to the start of the top unit containing hDateBottom. Days keep the date,
        /// weeks go back to the week start day, months go to the 1st and years to 1 January, with
        /// the time of day kept. Because it reads hDateBottom, SetDateBottom must run first
        /// whenever hDate or the bottom unit changes.
        /// </summary>
        private void SetDateTop()
        {
            try
            {
                switch (topUnitsIndex)
                {
                    case 3: hDateTop = new DateTime(hDateBottom.Ticks); break;
                    case 2:

                        int wsd = 0;
                        if (mFile != null) wsd = mFile.ProjectHeader.WeekStartDay;
                        // (wsd − weekday − 7) % 7 lies between −6 and 0 because C# keeps the
                        // dividend's sign, so the date moves back to the most recent week start.
                        // With Monday (1) and a Wednesday (3): (1 − 3 − 7) % 7 = −2; a Monday
                        // gives −7 % 7 = 0 and stays put.
                        hDateTop = hDateBottom.AddDays((wsd - Convert.ToInt32(hDateBottom.DayOfWeek) - 7) % 7);
                        break;
                    // Adding 1 − Day lands on the 1st: the 17th moves back 16 days.
                    case 1: hDateTop = hDateBottom.AddDays(-1 * hDateBottom.Day + 1); break;
                    case 0:
                        // First moves to January of the same year, then to the 1st of January.
                        hDateTop = hDateBottom.AddMonths(-1 * hDateBottom.Month + 1);
                        hDateTop = hDateTop.AddDays(-1 * hDateTop.Day + 1);
                        break;
                }
                if (topUnitsIndex == 2)
                {
                    int wsd = 0;
                    if (mFile != null) wsd = mFile.ProjectHeader.WeekStartDay;
                    DateTime daysCounter = hDateTop.AddDays(hDateBottom.Day + 1);

                    while (Convert.ToInt32(daysCounter.DayOfWeek) != wsd)
                    {
                        daysCounter = daysCounter.AddDays(1);
                    }
                    weekTop = 0;
                    while (daysCounter.Ticks <= hDateTop.Ticks)
                    {
                        weekTop++;
                        daysCounter = daysCounter.AddDays(7);
                    }
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "SetDateTop", e.Message);
            }
        }
        /// <summary>
        /// Snaps hDateBottom from hDate with the same rules as SetDateTop, using the bottom unit;
        /// the result is the left edge of the first screen cell. For days it copies hDate
        /// unchanged, time of day included.
        /// </summary>
        private void SetDateBottom()
        {
            try
            {
                switch (bottomUnitsIndex)
                {
                    case 3: hDateBottom = new DateTime(hDate.Ticks); break;
                    case 2:
                        int wsd = 0;
                        hDateBottom = hDate;
                        if (mFile != null) wsd = mFile.ProjectHeader.WeekStartDay;
                        hDateBottom = hDate.AddDays((wsd - Convert.ToInt32(hDateBottom.DayOfWeek) - 7) % 7);
                        break;
                    case 1: hDateBottom = hDate.AddDays(-1 * hDate.Day + 1); break;
                    case 0:
                        hDateBottom = hDate.AddMonths(-1 * hDate.Month + 1);
                        hDateBottom = hDateBottom.AddDays(-1 * hDateBottom.Day + 1);
                        break;
                }
            }

            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "SetDateBottom", e.Message);
            }
        }
        /// <summary>
        /// Print version of SetDateTop: derives pDateTop from pDateBottom, so call it after
        /// SetPDateBottom or AddPDateBottom has moved pDateBottom.
        /// </summary>
        public void SetPDateTop()
        {
            try
            {
                switch (topUnitsIndex)
                {
                    case 3: pDateTop = new DateTime(pDateBottom.Ticks); break;
                    case 2:

                        int wsd = 0;
                        if (mFile != null) wsd = mFile.ProjectHeader.WeekStartDay;
                        pDateTop = pDateBottom.AddDays((wsd - Convert.ToInt32(pDateBottom.DayOfWeek) - 7) % 7);
                        break;
                    case 1: pDateTop = pDateBottom.AddDays(-1 * pDateBottom.Day + 1); break;
                    case 0:
                        pDateTop = pDateBottom.AddMonths(-1 * pDateBottom.Month + 1);
                        pDateTop = pDateTop.AddDays(-1 * pDateTop.Day + 1);
                        break;
                }
                if (topUnitsIndex == 2)
                {
                    int wsd = 0;
                    if (mFile != null) wsd = mFile.ProjectHeader.WeekStartDay;
                    DateTime daysCounter = pDateTop.AddDays(pDateTop.Day + 1);

                    while (Convert.ToInt32(daysCounter.DayOfWeek) != wsd)
                    {
                        daysCounter = daysCounter.AddDays(1);
                    }
                    pWeekTop = 0;
                    while (daysCounter.Ticks <= pDateTop.Ticks)
                    {
                        pWeekTop++;
                        daysCounter = daysCounter.AddDays(7);
                    }
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "SetPDsteTop", e.Message);
            }
        }
        /// <summary>
        /// Snaps pDate to a bottom-unit boundary and stores the result in pDateBottom. With IsGantt
        /// the printed range starts two bottom units earlier: 2 days, 14 days (two weeks), 2 months
        /// or 2 years back from the snapped date.
        /// </summary>
        public void SetPDateBottom(bool IsGantt)
        {
            try
            {
                switch (bottomUnitsIndex)
                {
                    case 3:
                        pDateBottom = new DateTime(pDate.Ticks);
                        if (IsGantt == true) pDateBottom = pDateBottom.AddDays(-2);
                        break;
                    case 2:
                        int wsd = 0;
                        pDateBottom = pDate;
                        if (mFile != null) wsd = mFile.ProjectHeader.WeekStartDay;
                        pDateBottom = pDate.AddDays((wsd - Convert.ToInt32(pDateBottom.DayOfWeek) - 7) % 7);
                        if (IsGantt == true) pDateBottom = pDateBottom.AddDays(-14);
                        break;
                    case 1:
                        pDateBottom = pDate.AddDays(-1 * pDate.Day + 1);
                        // The two months are subtracted after moving to the 1st, so the result is
                        // still the first day of a month.
                        if (IsGantt == true) pDateBottom = pDateBottom.AddMonths(-2);
                        break;
                    case 0:
                        pDateBottom = pDate.AddMonths(-1 * pDate.Month + 1);
                        pDateBottom = pDateBottom.AddDays(-1 * pDateBottom.Day + 1);
                        // The two years are subtracted after the snap, so the result is still 1
                        // January.
                        if (IsGantt == true) pDateBottom = pDateBottom.AddYears(-2);
                        break;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "SetPDateBottom", e.Message);
            }

        }
        /// <summary>
        /// Without a project file, only Saturday and Sunday count, compared through their English
        /// DayOfWeek names. With a file, the project calendar's working-date test decides. If that
        /// call throws, the error is reported and the day is treated as working.
        /// </summary>
        private bool NonWorkingDay(DateTime dayNW)
        {
            bool nw = false;
            try
            {
                if (mFile == null) nw = (dayNW.DayOfWeek.ToString() == "Sunday" || dayNW.DayOfWeek.ToString() == "Saturday");
                else
                {
                    nw = !mFile.GetProjectCalendar().isWorkingDate(dayNW);
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "NonWorkingDay", e.Message);
            }
            return nw;

        }
        /// <summary>
        /// Scrolls the screen scale by step bottom units, negative for earlier; the hDate setter
        /// re-snaps both tiers. For months and years, AddMonths and AddYears may clamp the day of
        /// hDate, but the snap to the 1st makes that invisible in the drawn header.
        /// </summary>
        public void ChangeDate(int step)
        {
            try
            {
                if (step == 0) return;
                switch (bottomUnitsIndex)
                {
                    case 3: hDate = hDate.AddDays(step); break;
                    case 2: hDate = hDate.AddDays(7 * step); break;
                    case 1: hDate = hDate.AddMonths(step); break;
                    case 0: hDate = hDate.AddYears(step); break;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "ChangeDate", e.Message);
            }

        }
        /// <summary>
        /// Returns the first point not earlier than endDate on a grid of step bottom units,
        /// anchored at startDate's day with endDate's time of day. Only a positive step moves the
        /// date toward endDate. For days, step 3, start 1 March and end 4 March 17:00 in a non-leap
        /// year: the anchor is 1 March 17:00, it backs up to 28 February, then steps to 3 March and
        /// 6 March, and the result is 6 March 17:00.
        /// </summary>
        public DateTime NormalizeEndDate(DateTime startDate, DateTime endDate, int step)
        {
            try
            {
                if (step == 0) return endDate;
                // Copying the fields drops any ticks finer than a millisecond and sets Kind to
                // Unspecified.
                DateTime tempDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, endDate.Hour, endDate.Minute, endDate.Second, endDate.Millisecond);
                switch (bottomUnitsIndex)
                {
                    // Backing up one unit first lets the loop below land on the anchor itself when
                    // the anchor already reaches endDate.
                    case 3: tempDate = tempDate.AddDays(-1); break;
                    case 2: tempDate = tempDate.AddDays(-7); break;
                    case 1: tempDate = tempDate.AddMonths(-1); break;
                    case 0: tempDate = tempDate.AddYears(-1); break;
                }
                while (tempDate.Ticks < endDate.Ticks)
                {
                    switch (bottomUnitsIndex)
                    {
                        case 3: tempDate = tempDate.AddDays(step); break;
                        case 2: tempDate = tempDate.AddDays(7 * step); break;
                        case 1: tempDate = tempDate.AddMonths(step); break;
                        case 0: tempDate = tempDate.AddYears(step); break;
                    }
                }
                return tempDate;
            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "NormalizeEndDate", e.Message);
                // On failure the unmodified endDate is returned, the same as for a zero step.
                return endDate;
            }
        }

        /// <summary>
        /// Advances pDateBottom by the whole number of bottom units that fit in pWidth pixels at
        /// the print zoom. With width 40 and pZoom 50, a week is 20 pixels, so pWidth 610 gives 30
        /// units, which is 210 days. pDateTop is not updated; SetPDateTop must follow. A zero unit
        /// width throws, and the catch reports it and leaves the date unchanged.
        /// </summary>
        public void AddPDateBottom(float pWidth)
        {
            try
            {
                int w = width;
                w = width * pZoom / 100;
                int newDel = (int)pWidth / w;
                switch (bottomUnitsIndex)
                {
                    case 3: pDateBottom = pDateBottom.AddDays(newDel); break;
                    case 2: pDateBottom = pDateBottom.AddDays(7 * newDel); break;
                    case 1: pDateBottom = pDateBottom.AddMonths(newDel); break;
                    case 0: pDateBottom = pDateBottom.AddYears(newDel); break;
                }

            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "AddPDateBottom", e.Message);
            }

        }

        /// <summary>
        /// Counts the bottom units that the range from startDate's day through endDate's day
        /// touches, both ends included; times of day are discarded.
        /// </summary>
        public int GetDistanceInUnits(DateTime startDate, DateTime endDate)
        {
            int result = 0;
            // sD is midnight and eD is 01:01:01 on the end day, so the end always falls after a
            // same-day start, while TimeSpan.Days truncates that extra hour away: 1 March to 3
            // March gives 2 + 1 = 3 days.
            DateTime sD = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
            DateTime eD = new DateTime(endDate.Year, endDate.Month, endDate.Day, 1, 1, 1);
            switch (bottomUnitsIndex)
            {
                case 3:
                    result = eD.Subtract(sD).Days + 1;
                    break;
                case 2:
                    int wsd = 0;
                    if (mFile != null) wsd = mFile.ProjectHeader.WeekStartDay;
                    // eD moves to the start of the week after its own, and sD moves back to its
                    // week start. With Monday weeks, a Wednesday start and a Tuesday in the
                    // following week give Monday to the Monday two weeks later, which is 14 days,
                    // or 2 weeks.
                    eD = eD.AddDays(((wsd - (int)eD.DayOfWeek - 7) % 7) + 7);
                    sD = sD.AddDays((wsd - (int)sD.DayOfWeek - 7) % 7);

                    result = (eD.Subtract(sD).Days) / 7;
                    break;
                case 1:
                    // Months are counted by calendar, both ends included: 15 November to 2 January
                    // is 1 × 12 + 1 − 11 + 1 = 3.
                    result = (eD.Year - sD.Year) * 12 + eD.Month - sD.Month + 1;
                    break;
                case 0:
                    // Years are counted by calendar year, both ends included, so any two dates in
                    // the same year give 1.
                    result = (eD.Year - sD.Year) + 1;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Pixel length of a span at the screen width, returning 0 at once for equal dates. Without
        /// a project file the span is converted to days. With a file, the calendar supplies it. The
        /// span is then divided by 1, 7, 30 or 365 per bottom unit, so months and years are
        /// approximated. For example, 3.5 days over weeks at width 40 is 0.5 × 40 = 20 pixels.
        /// </summary>
        public int GetDistance(DateTime startDateP, DateTime endDateP)
        {
            if (startDateP.Ticks == endDateP.Ticks) { return 0; }
            int distance = 0;

            double type = 0;

            try
            {
                if (mFile != null)
                {

                    type = mFile.GetProjectCalendar().getDistance(startDateP, endDateP);
                }
                else
                {
                    type = endDateP.Ticks - startDateP.Ticks;
                    // A day has 24 × 60 × 60 × 1000 × 10,000 = 864,000,000,000 ticks; the long
                    // casts keep the product from overflowing int.
                    type = type / (double)(24 * 60 * 60 * (long)1000 * (long)10000);
                }
                switch (bottomUnitsIndex)
                {
                    case 3:
                        distance = (int)(type * width);
                        break;
                    case 2:
                        type = type / 7;
                        distance = (int)(type * width);
                        break;
                    case 1:
                        type = type / 30;
                        distance = (int)(type * width);
                        break;
                    case 0:
                        type = type / 365;
                        distance = (int)(type * width);
                        break;
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "GetDistance", e.Message);
            }
            return distance;
        }
        /// <summary>
        /// Days per bottom unit, using the same 30- and 365-day approximations as GetDistance; 1
        /// for any other index.
        /// </summary>
        public float GetZoom()
        {
            float zoom = 1;
            switch (bottomUnitsIndex)
            {
                case 3: zoom = 1; break;
                case 2: zoom = 7; break;
                case 1: zoom = 30; break;
                case 0: zoom = 365; break;
            }
            return zoom;
        }
        /// <summary>
        /// Pixel extent from the start of startDate's day through the end of endDate's day; adding
        /// a day to eD includes the end day. The same date gives one day. Over months, 20 January
        /// to 5 February gives 1 + (6 − 20) / 31 ≈ 0.55 months, so a negative day difference pulls
        /// the month count back.
        /// </summary>
        public int GetDistanceDeadline(DateTime startDate, DateTime endDate)
        {
            double days = 0;
            DateTime sD = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
            DateTime eD = new DateTime(endDate.Year, endDate.Month, endDate.Day, 1, 1, 1);
            eD = eD.AddDays(1);
            switch (bottomUnitsIndex)
            {
                case 3:
                    days = eD.Subtract(sD).Days;
                    break;
                case 2:
                    days = eD.Subtract(sD).Days / 7.0;
                    break;
                case 1:
                    days = (eD.Year - sD.Year) * 12 + eD.Month - sD.Month + (eD.Day - sD.Day) / 31.0;
                    break;
                case 0:
                    days = (eD.Year - sD.Year) + (eD.Month - sD.Month) / 12.0 + (eD.Day - sD.Day) / 365.0;
                    break;
            }
            return (int)(days * width);
        }
        /// <summary>
        /// Pixel offset between two dates counted in bottom units, with width scaled by pZoom when
        /// printing. Weeks multiply before dividing: 10 days at width 40 is 400 / 7 = 57. Months
        /// ignore the day and years ignore month and day.
        /// </summary>
        public int GetDistanceTop(DateTime startDateP, DateTime endDateP, bool IsPrinting)
        {
            if (startDateP.Ticks == endDateP.Ticks) return 0;
            int w = width;
            if (IsPrinting == true)
            {
                w = width * pZoom / 100;
            }

            switch (bottomUnitsIndex)
            {
                case 3:
                    return endDateP.Subtract(startDateP).Days * w;
                case 2:
                    return endDateP.Subtract(startDateP).Days * w / 7;
                case 1:
                    return ((endDateP.Year - startDateP.Year) * 12 + (endDateP.Month - startDateP.Month)) * w;
                case 0:
                    return (endDateP.Year - startDateP.Year) * w;
            }
            return 0;
        }


        /// <summary>
        /// Draws both header tiers across hWidth from dStart, then vertical grid lines down the
        /// chart. The bottom tier comes first, one cell per bottom unit; then the top tier runs
        /// until it reaches the date where the bottom tier stopped. Printing uses the print dates,
        /// zoomed sizes, a white fill and a font fitted to the tier height. The screen uses
        /// 17-pixel tiers.
        /// </summary>
        public void DrawHeader(Graphics g, DateTime hStartDate, PointF dStart, float hWidth, float hHeight, bool IsPrinting, bool peakUnits)
        {
            try
            {
                int width_unit = width;
                int countUnits;
                int headerHeight;
                DateTime currentDate;
                SolidBrush headerBrush;
                if (IsPrinting == true)
                {
                    currentDate = new DateTime(pDateBottom.Ticks);
                    width_unit = width * pZoom / 100;
                    headerBrush = pHeaderBrushBack;
                    // Printing draws only the whole units that fit in hWidth; the screen path adds
                    // one more so a partial unit reaches the right edge.
                    countUnits = (int)(hWidth / width_unit);
                    headerHeight = pHeight * pZoomV / 100;
                    headerFont = NetworkDiagram.FontForHeight(g, headerHeight, pZoomV, false);
                }
                else
                {
                    currentDate = new DateTime(hDateBottom.Ticks);
                    headerBrush = headerBrushBack;
                    countUnits = (int)(hWidth / width_unit) + 1;
                    headerHeight = 17;
                    headerFont = new Font("Arial", 8);
                }

                float startPointX = dStart.X;
                float startPointY = dStart.Y;

                int sepInt = Convert.ToInt32(separatorLine);
                int topInt = Convert.ToInt32(topLine);
                int bottomInt = Convert.ToInt32(bottomLine);

                string HeaderTextTop;
                string HeaderTextBottom;

                RectangleF rectTop = new RectangleF(0, 0, 0, 0);
                RectangleF rectBottom = new RectangleF(0, 0, 0, 0);

                // The top band is one pixel shorter when separatorLine is on; the bottom band
                // always leaves its last row unfilled.
                g.FillRectangle(headerBrush, startPointX, startPointY, hWidth, headerHeight - sepInt); // top
                g.FillRectangle(headerBrush, startPointX, startPointY + headerHeight, hWidth, headerHeight - 1); // bottom

                if (separatorLine == true)
                {
                    // The separator runs along the last row of the bottom band, at start + 2 ×
                    // headerHeight − 1.
                    g.DrawLine(headerPenLine, startPointX, startPointY + headerHeight * 2 - 1, startPointX + hWidth, startPointY + headerHeight * 2 - 1);
                }

                if (IsPrinting == true)
                {
                    // The first top cell begins at hDateTop, which may come before hDateBottom, so
                    // it is shifted left by that gap. For example, weeks over days with weeks
                    // starting Monday and a Wednesday start moves it 2 × 20 = 40 pixels left of
                    // the origin.
                    rectTop.X = startPointX - (float)GetDistanceTop(pDateTop, pDateBottom, true);
                }
                else
                {
                    rectTop.X = startPointX - (float)GetDistanceTop(hDateTop, hDateBottom, false);
                }
                rectTop.Y = startPointY;
                rectTop.Height = headerHeight - 1;
                rectTop.Width = width_unit;

                rectBottom.X = startPointX;
                rectBottom.Y = startPointY + headerHeight;
                rectBottom.Height = headerHeight - 1;
                rectBottom.Width = width_unit;
                // Date order and separator come from the application options; the order value
                // chooses the field arrangement in both tiers' labels.
                int orderDate = Global.app.OptionsViewDate.Order;
                string sepDate = Global.app.OptionsViewDate.Separator;
                for (int i = 0; i < countUnits; i++)
                {
                    switch (bottomUnitsIndex)
                    {
                        case 3:
                            {
                                // Upper-cases the culture's day name and keeps its first
                                // character, giving single-letter day labels.
                                HeaderTextBottom = currentDate.ToString("ddddd").ToUpper();
                                HeaderTextBottom = HeaderTextBottom[0].ToString();
                                currentDate = currentDate.AddDays(1);
                                break;
                            }
                        case 2:
                            {
                                string day1 = currentDate.ToString("dd");
                                string month1 = currentDate.ToString("MM");
                                switch (orderDate)
                                {
                                    case 0:
                                    case 3:
                                    case 4:
                                        {
                                            // Week labels are two-digit day and month joined by
                                            // the separator option: orders 0, 3 and 4 put the day
                                            // first, any other order puts the month first.
                                            HeaderTextBottom = day1 + sepDate + month1;
                                            break;
                                        }
                                    default:
                                        {
                                            HeaderTextBottom = month1 + sepDate + day1;
                                            break;
                                        }
                                }

                                currentDate = currentDate.AddDays(7);
                                break;
                            }
                        case 1:
                            {
                                HeaderTextBottom = currentDate.ToString("MMM");
                                currentDate = currentDate.AddMonths(1);
                                break;
                            }
                        case 0:
                            {
                                // Years show as an apostrophe and two digits, as in '24.
                                HeaderTextBottom = "'" + currentDate.ToString("yy");
                                currentDate = currentDate.AddYears(1);
                                break;
                            }
                        default:
                            {
                                HeaderTextBottom = "";
                                break;
                            }
                    }
                    g.DrawString(HeaderTextBottom, headerFont, headerBrushText, rectBottom, headerFormatTextBottom);
                    // The cell's tick line is drawn on its right edge, after the rectangle has
                    // moved on to the next cell.
                    rectBottom.X = rectBottom.X + width_unit;


                    if (bottomLine == true)
                    {
                        g.DrawLine(headerPenLine, rectBottom.X, rectBottom.Y, rectBottom.X, rectBottom.Y + headerHeight - 1);
                    }
                }
                DateTime currentDate_top;
                int weekNumber;
                if (IsPrinting == true)
                {
                    currentDate_top = new DateTime(pDateTop.Ticks);
                    weekNumber = pWeekTop;
                }
                else
                {
                    currentDate_top = new DateTime(hDateTop.Ticks);
                    weekNumber = weekTop;
                }
                int monthCounter = currentDate_top.Month;
                int unitith = 0;

                // The top tier ends at the first cell starting at or after currentDate, the first
                // date past the last bottom cell, so top cells cover the whole bottom span and the
                // last may extend past the right edge.
                while (currentDate_top.Ticks < currentDate.Ticks)
                {
                    switch (topUnitsIndex)
                    {
                        case 3:
                            {
                                // Day labels pair the abbreviated day name with the date: orders
                                // 0, 3 and 4 give the style "Tue, Mar 05", other orders "Tue, 05
                                // Mar".
                                HeaderTextTop = currentDate_top.ToString("ddd") + ", ";
                                string day = currentDate_top.ToString("dd");
                                string month2 = currentDate_top.ToString("MMM");
                                switch (orderDate)
                                {
                                    case 0:
                                    case 3:
                                    case 4:
                                        {
                                            HeaderTextTop += month2 + " " + day;
                                            break;
                                        }
                                    default:
                                        {
                                            HeaderTextTop += day + " " + month2;
                                            break;
                                        }
                                }
                                if (bottomUnitsIndex == 3)
                                {
                                    unitith = width;
                                }
                                currentDate_top = currentDate_top.AddDays(1);
                                break;
                            }
                        case 2:
                            {
                                string day = currentDate_top.ToString("dd") + ",";
                                string month2 = currentDate_top.ToString("MMM");
                                string year = "'" + currentDate_top.ToString("yy");
                                string ss = "";
                                // Week labels arrange day, month and two-digit year by order, such
                                // as "Mar 05, '24" for order 0; when the day comes last, as in
                                // orders 3 and 4, its trailing comma is trimmed.
                                if (orderDate == 0) ss = month2 + " " + day + " " + year;
                                if (orderDate == 1) ss = day + " " + month2 + " " + year;
                                if (orderDate == 2) ss = day + " " + year + " " + month2;
                                if (orderDate == 3) ss = month2 + " " + year + " " + day;
                                if (orderDate == 4) ss = year + " " + month2 + " " + day;
                                if (orderDate == 5) ss = year + " " + day + " " + month2;
                                if (ss[ss.Length - 1] == ',') ss = ss.Substring(0, ss.Length - 1);
                                HeaderTextTop = ss;
                                currentDate_top = currentDate_top.AddDays(7);
                                weekNumber++;
                                if (monthCounter != currentDate_top.Month)
                                {
                                    monthCounter = currentDate_top.Month;
                                    weekNumber = 1;
                                }
                                if (bottomUnitsIndex == 3)
                                {
                                    // unitith is the top cell's pixel width, one width per bottom
                                    // unit it spans, so a week over days is 7 × width.
                                    unitith = width * 7;
                                }
                                if (bottomUnitsIndex == 2)
                                {
                                    unitith = width;
                                }
                                break;
                            }
                        case 1:
                            {
                                string month = currentDate_top.ToString("MMM");
                                string year = currentDate_top.ToString("yyyy");
                                string sss;
                                // Month labels read "Mar, 2024" for orders 0, 1 and 3 and "2024,
                                // Mar" otherwise.
                                if (orderDate == 0 || orderDate == 1 || orderDate == 3)
                                {
                                    sss = month + ", " + year;
                                }
                                else
                                {
                                    sss = year + ", " + month;
                                }
                                HeaderTextTop = sss;
                                // The cell spans the real month length: March over days at width
                                // 20 is 31 × 20 = 620 pixels; over weeks at width 40, 31 × 40 / 7
                                // = 177 after integer division.
                                DateTime tempDate = currentDate_top.AddMonths(1);
                                TimeSpan tempTS = tempDate.Subtract(currentDate_top);
                                if (bottomUnitsIndex == 3)
                                {
                                    unitith = width * tempTS.Days;
                                }
                                if (bottomUnitsIndex == 2)
                                {
                                    unitith = width * tempTS.Days / 7;
                                }
                                if (bottomUnitsIndex == 1)
                                {
                                    unitith = width;
                                }
                                currentDate_top = tempDate;
                                break;
                            }
                        case 0:
                            {
                                HeaderTextTop = currentDate_top.ToString("yyyy");
                                // Year cells also use the real length, so a leap year over days is
                                // 366 × width; over months a year is 12 × width.
                                DateTime tempDate = currentDate_top.AddYears(1);
                                TimeSpan tempTS = tempDate.Subtract(currentDate_top);
                                if (bottomUnitsIndex == 3)
                                {
                                    unitith = width * tempTS.Days;
                                }
                                if (bottomUnitsIndex == 2)
                                {
                                    unitith = width * tempTS.Days / 7;
                                }
                                if (bottomUnitsIndex == 1)
                                {
                                    unitith = width * 12;
                                }
                                if (bottomUnitsIndex == 0)
                                {
                                    unitith = width;
                                }
                                currentDate_top = tempDate;
                                break;
                            }
                        default:
                            {
                                HeaderTextTop = "";
                                break;
                            }
                    }
                    rectTop.Width = unitith;
                    if (IsPrinting == true)
                    {
                        // When printing, a top label is drawn only if its cell starts less than 90
                        // pixels left of the page origin, and tick and grid lines only if they
                        // fall left of the page's right edge.
                        if (rectTop.X > dStart.X - 90)
                        {
                            g.DrawString(HeaderTextTop, headerFont, headerBrushText, rectTop, headerFormatTextTop);
                        }
                    }
                    else
                    {
                        g.DrawString(HeaderTextTop, headerFont, headerBrushText, rectTop, headerFormatTextTop);
                    }
                    rectTop.X = rectTop.X + unitith;

                    if (topLine == true)
                    {
                        if (IsPrinting == true)
                        {
                            if (rectTop.X < dStart.X + hWidth)
                            {
                                g.DrawLine(headerPenLine, rectTop.X, rectTop.Y, rectTop.X, rectTop.Y + headerHeight - 1);
                            }
                        }
                        else
                        {
                            g.DrawLine(headerPenLine, rectTop.X, rectTop.Y, rectTop.X, rectTop.Y + headerHeight - 1);
                        }
                    }

                    // Grid lines continue each top-tier boundary from 34 pixels below the header
                    // top. On screen they end at hHeight − 33 below that top with peakUnits and at
                    // hHeight + 34 without; printed lines end at hHeight − 15 or hHeight + 2 ×
                    // headerHeight.
                    if (peakUnits == true)
                    {
                        if (IsPrinting == true)
                        {
                            if (rectTop.X < dStart.X + hWidth)
                            {
                                g.DrawLine(backPen, rectTop.X, rectTop.Y + heights[2], rectTop.X, rectTop.Y + hHeight - 15);
                            }
                        }
                        else
                        {
                            g.DrawLine(backPen, rectTop.X, rectTop.Y + heights[2], rectTop.X, rectTop.Y + hHeight - 17 * 2 + 1);
                        }

                    }
                    else
                    {
                        if (IsPrinting == true)
                        {
                            if (rectTop.X < dStart.X + hWidth)
                            {
                                g.DrawLine(backPen, rectTop.X, rectTop.Y + heights[2], rectTop.X, rectTop.Y + hHeight + headerHeight * 2);
                            }
                        }
                        else
                        {
                            g.DrawLine(backPen, rectTop.X, rectTop.Y + heights[2], rectTop.X, rectTop.Y + hHeight + heights[2]);
                        }

                    }

                }
            }
            catch (Exception e)

            {
                ShowErrorMessage?.Invoke(Name, "DrawHeader", e.Message);
            }
        }

        /// <summary>
        /// Shades non-working days over the full hHeight, one column per day, and only when the
        /// bottom tier shows days; for weeks, months or years nothing is drawn. On screen the
        /// columns start below the header at heights[2], and when printing at dStart.Y. Each column
        /// calls NonWorkingDay, which with a project file asks the calendar.
        /// </summary>
        public void DrawBackground(Graphics g, DateTime hStartDate, PointF dStart, float hWidth, float hHeight, bool IsPrinting)
        {
            try
            {
                int width_unit = width;

                if (IsPrinting == true)
                {
                    width_unit = width * pZoom / 100;
                }
                if (bottomUnitsIndex == 3)
                {
                    DateTime currentDate;
                    if (IsPrinting == true)
                    {
                        currentDate = new DateTime(pDateBottom.Ticks);
                    }
                    else
                    {
                        currentDate = new DateTime(hDateBottom.Ticks);
                    }

                    // One extra column covers the partial day at the right edge, for print as well
                    // as for screen.
                    int countUnits = (int)(hWidth / width_unit) + 1;

                    RectangleF dRect = new RectangleF(0, 0, 0, 0);
                    dRect.X = dStart.X;
                    if (IsPrinting == true)
                    {
                        dRect.Y = dStart.Y;
                    }
                    else
                    {
                        dRect.Y = dStart.Y + heights[2];
                    }
                    dRect.Height = hHeight;
                    dRect.Width = width_unit;

                    for (int i = 0; i < countUnits; i++)
                    {
                        if (NonWorkingDay(currentDate))
                            g.FillRectangle(backBrush, dRect);
                        currentDate = currentDate.AddDays(1);
                        dRect.X = dRect.X + width_unit;
                    }
                }
            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "DrawBackground", e.Message);
            }

        }
        /// <summary>
        /// Clears everything below y = 34, the height of the two 17-pixel screen tiers, to white,
        /// using the clip height so the visible area below the header is covered.
        /// </summary>
        public void DrawWhiteBackground(Graphics g)
        {
            try
            {
                g.FillRectangle(backWhiteBrush, 0, 34, g.VisibleClipBounds.Width, g.VisibleClipBounds.Height);
            }
            catch (Exception e)
            {
                ShowErrorMessage?.Invoke(Name, "DrawWhiteBackground", e.Message);
            }
        }

        /// <summary>
        /// Takes a snapshot of every setting before the dialog can change it, so Unit_Closed can
        /// undo the changes.
        /// </summary>
        private void Unit_Load(object sender, EventArgs e)
        {
            topUnitsIndex_s = topUnitsIndex;
            bottomUnitsIndex_s = bottomUnitsIndex;
            topAlignIndex_s = topAlignIndex;
            bottomAlignIndex_s = bottomAlignIndex;
            sizeIndex_s = sizeIndex;

            topLine_s = topLine;
            bottomLine_s = bottomLine;

            nwDrawBehind_s = nwDrawBehind;
            nwDrawInFront_s = nwDrawInFront;
            nwNotDraw_s = nwNotDraw;

            separatorLine_s = separatorLine;

            nwColor_s = nwColor;

            inDialog = true;
            okExit = false;
        }

        /// <summary>
        /// Paints a preview of the current settings at hPoint over the visible clip area, shading
        /// before the header when nwDrawBehind is set and after it when nwDrawInFront is set.
        /// </summary>
        private void panelPreview_Paint(object sender, PaintEventArgs e)
        {
            if (nwDrawBehind == true)
            {
                DrawBackground(e.Graphics, hDate, hPoint, e.Graphics.VisibleClipBounds.Width, e.Graphics.VisibleClipBounds.Height, false);
            }
            DrawHeader(e.Graphics, hDate, hPoint, e.Graphics.VisibleClipBounds.Width, e.Graphics.VisibleClipBounds.Height, false, false);
            if (nwDrawInFront == true)
            {
                DrawBackground(e.Graphics, hDate, hPoint, e.Graphics.VisibleClipBounds.Width, e.Graphics.VisibleClipBounds.Height, false);
            }
        }

        private void Unit_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            inDialog = false;
        }

        /// <summary>
        /// Without okExit, writes the snapshot back through the setters so width, snapped dates,
        /// alignment and brush color are recomputed. The top unit is restored before the bottom
        /// unit and size last, so the final width reflects all three restored values.
        /// </summary>
        private void Unit_Closed(object sender, EventArgs e)
        {
            if (okExit == false)
            {
                topUnitsIndex = topUnitsIndex_s;
                bottomUnitsIndex = bottomUnitsIndex_s;
                topAlignIndex = topAlignIndex_s;
                bottomAlignIndex = bottomAlignIndex_s;
                sizeIndex = sizeIndex_s;

                topLine = topLine_s;
                bottomLine = bottomLine_s;


                nwDrawBehind = nwDrawBehind_s;
                nwDrawInFront = nwDrawInFront_s;
                nwNotDraw = nwNotDraw_s;

                separatorLine = separatorLine_s;

                nwColor = nwColor_s;
            }
        }

        /// <summary>
        /// True when compDate is before midnight of pDateBottom's day, that is, earlier than the
        /// first printed unit.
        /// </summary>
        public bool IsOver(DateTime compDate)
        {
            DateTime bottomDate = new DateTime(pDateBottom.Year, pDateBottom.Month, pDateBottom.Day, 0, 0, 0);
            if (bottomDate.Ticks > compDate.Ticks) return true;
            return false;
        }

        /// <summary>
        /// Redraws only the header tiers with the same cell and label rules as DrawHeader, taking
        /// integer coordinates and sizes. It draws no grid lines into the chart, fills the top band
        /// at full height, places the separator on the last row of the top band and always draws a
        /// gray line along the header's bottom row.
        /// </summary>
        public void ReDrawHeader(Graphics g, DateTime hStartDate, Point dStart, int hWidth, int hHeight, bool IsPrinting, bool peakUnits)
        {
            try
            {
                int width_unit = width;
                int countUnits;
                int headerHeight;
                DateTime currentDate;
                SolidBrush headerBrush;
                if (IsPrinting == true)
                {
                    currentDate = new DateTime(pDateBottom.Ticks);
                    width_unit = width * pZoom / 100;
                    headerBrush = pHeaderBrushBack;
                    // hWidth and width_unit are both int here, so this is integer division and the
                    // cast changes nothing.
                    countUnits = (int)(hWidth / width_unit);
                    headerHeight = pHeight * pZoomV / 100;
                    headerFont = NetworkDiagram.FontForHeight(g, headerHeight, pZoomV, false);
                }
                else
                {
                    currentDate = new DateTime(hDateBottom.Ticks);
                    headerBrush = headerBrushBack;
                    countUnits = (int)(hWidth / width_unit) + 1;
                    headerHeight = 17;
                    headerFont = new Font("Arial", 8);
                }

                int startPointX = dStart.X;
                int startPointY = dStart.Y;

                int sepInt = Convert.ToInt32(separatorLine);
                int topInt = Convert.ToInt32(topLine);
                int bottomInt = Convert.ToInt32(bottomLine);

                string HeaderTextTop;
                string HeaderTextBottom;

                RectangleF rectTop = new RectangleF(0, 0, 0, 0);
                RectangleF rectBottom = new RectangleF(0, 0, 0, 0);
                g.FillRectangle(headerBrush, startPointX, startPointY, hWidth, headerHeight); // top
                g.FillRectangle(headerBrush, startPointX, startPointY + headerHeight, hWidth, headerHeight - 1); // bottom
                g.DrawLine(Pens.White, startPointX, startPointY + headerHeight * 2 - 1, startPointX + hWidth, startPointY + headerHeight * 2 - 1);
                if (separatorLine == true)
                {
                    g.DrawLine(headerPenLine, startPointX, startPointY + headerHeight - 1, startPointX + hWidth, startPointY + headerHeight - 1);
                }
                g.DrawLine(headerPenLine, startPointX, startPointY + headerHeight * 2 - 1, startPointX + hWidth, startPointY + headerHeight * 2 - 1);
                if (IsPrinting == true)
                {
                    rectTop.X = startPointX - (float)GetDistanceTop(pDateTop, pDateBottom, true);
                }
                else
                {
                    // The int offset is subtracted directly; the float cast in the print branch
                    // gives the same value.
                    rectTop.X = startPointX - GetDistanceTop(hDateTop, hDateBottom, false);
                }
                rectTop.Y = startPointY;
                rectTop.Height = headerHeight - 1;
                rectTop.Width = width_unit;

                rectBottom.X = startPointX;
                rectBottom.Y = startPointY + headerHeight;
                rectBottom.Height = headerHeight - 1;
                rectBottom.Width = width_unit;
                int orderDate = Global.app.OptionsViewDate.Order;
                string sepDate = Global.app.OptionsViewDate.Separator;
                for (int i = 0; i < countUnits; i++)
                {
                    switch (bottomUnitsIndex)
                    {
                        case 3:
                            {
                                HeaderTextBottom = currentDate.ToString("ddddd").ToUpper();
                                HeaderTextBottom = HeaderTextBottom[0].ToString();
                                currentDate = currentDate.AddDays(1);
                                break;
                            }
                        case 2:
                            {
                                string day1 = currentDate.ToString("dd");
                                string month1 = currentDate.ToString("MM");
                                switch (orderDate)
                                {
                                    case 0:
                                    case 3:
                                    case 4:
                                        {
                                            HeaderTextBottom = day1 + sepDate + month1;
                                            break;
                                        }
                                    default:
                                        {
                                            HeaderTextBottom = month1 + sepDate + day1;
                                            break;
                                        }
                                }

                                currentDate = currentDate.AddDays(7);
                                break;
                            }
                        case 1:
                            {
                                HeaderTextBottom = currentDate.ToString("MMM");
                                currentDate = currentDate.AddMonths(1);
                                break;
                            }
                        case 0:
                            {
                                HeaderTextBottom = "'" + currentDate.ToString("yy");
                                currentDate = currentDate.AddYears(1);
                                break;
                            }
                        default:
                            {
                                HeaderTextBottom = "";
                                break;
                            }
                    }
                    g.DrawString(HeaderTextBottom, headerFont, headerBrushText, rectBottom, headerFormatTextBottom);
                    rectBottom.X = rectBottom.X + width_unit;
                    if (bottomLine == true)
                    {
                        g.DrawLine(headerPenLine, rectBottom.X, rectBottom.Y, rectBottom.X, rectBottom.Y + headerHeight - 1);
                    }
                }
                DateTime currentDate_top;
                int weekNumber;
                if (IsPrinting == true)
                {
                    currentDate_top = new DateTime(pDateTop.Ticks);
                    weekNumber = pWeekTop;
                }
                else
                {
                    currentDate_top = new DateTime(hDateTop.Ticks);
                    weekNumber = weekTop;
                }
                int monthCounter = currentDate_top.Month;
                int unitith = 0;

                while (currentDate_top.Ticks < currentDate.Ticks)
                {
                    switch (topUnitsIndex)
                    {
                        case 3:
                            {
                                HeaderTextTop = currentDate_top.ToString("ddd") + ", ";
                                string day = currentDate_top.ToString("dd");
                                string month2 = currentDate_top.ToString("MMM");
                                switch (orderDate)
                                {
                                    case 0:
                                    case 3:
                                    case 4:
                                        {
                                            HeaderTextTop += month2 + " " + day;
                                            break;
                                        }
                                    default:
                                        {
                                            HeaderTextTop += day + " " + month2;
                                            break;
                                        }
                                }
                                if (bottomUnitsIndex == 3)
                                {
                                    unitith = width;
                                }
                                currentDate_top = currentDate_top.AddDays(1);
                                break;
                            }
                        case 2:
                            {
                                string day = currentDate_top.ToString("dd") + ",";
                                string month2 = currentDate_top.ToString("MMM");
                                string year = "'" + currentDate_top.ToString("yy");
                                string ss = "";
                                if (orderDate == 0) ss = month2 + " " + day + " " + year;
                                if (orderDate == 1) ss = day + " " + month2 + " " + year;
                                if (orderDate == 2) ss = day + " " + year + " " + month2;
                                if (orderDate == 3) ss = month2 + " " + year + " " + day;
                                if (orderDate == 4) ss = year + " " + month2 + " " + day;
                                if (orderDate == 5) ss = year + " " + day + " " + month2;
                                if (ss[ss.Length - 1] == ',') ss = ss.Substring(0, ss.Length - 1);
                                HeaderTextTop = ss;
                                currentDate_top = currentDate_top.AddDays(7);
                                weekNumber++;
                                if (monthCounter != currentDate_top.Month)
                                {
                                    monthCounter = currentDate_top.Month;
                                    weekNumber = 1;
                                }
                                if (bottomUnitsIndex == 3)
                                {
                                    unitith = width * 7;
                                }
                                if (bottomUnitsIndex == 2)
                                {
                                    unitith = width;
                                }
                                break;
                            }
                        case 1:
                            {
                                string month = currentDate_top.ToString("MMM");
                                string year = currentDate_top.ToString("yyyy");
                                string sss;
                                if (orderDate == 0 || orderDate == 1 || orderDate == 3)
                                {
                                    sss = month + ", " + year;
                                }
                                else
                                {
                                    sss = year + ", " + month;
                                }
                                HeaderTextTop = sss;
                                DateTime tempDate = currentDate_top.AddMonths(1);
                                TimeSpan tempTS = tempDate.Subtract(currentDate_top);
                                if (bottomUnitsIndex == 3)
                                {
                                    unitith = width * tempTS.Days;
                                }
                                if (bottomUnitsIndex == 2)
                                {
                                    unitith = width * tempTS.Days / 7;
                                }
                                if (bottomUnitsIndex == 1)
                                {
                                    unitith = width;
                                }
                                currentDate_top = tempDate;
                                break;
                            }
                        case 0:
                            {
                                HeaderTextTop = currentDate_top.ToString("yyyy");
                                DateTime tempDate = currentDate_top.AddYears(1);
                                TimeSpan tempTS = tempDate.Subtract(currentDate_top);
                                if (bottomUnitsIndex == 3)
                                {
                                    unitith = width * tempTS.Days;
                                }
                                if (bottomUnitsIndex == 2)
                                {
                                    unitith = width * tempTS.Days / 7;
                                }
                                if (bottomUnitsIndex == 1)
                                {
                                    unitith = width * 12;
                                }
                                if (bottomUnitsIndex == 0)
                                {
                                    unitith = width;
                                }
                                currentDate_top = tempDate;
                                break;
                            }
                        default:
                            {
                                HeaderTextTop = "";
                                break;
                            }
                    }
                    rectTop.Width = unitith;
                    if (IsPrinting == true)
                    {
                        if (rectTop.X > dStart.X - 90)
                        {
                            g.DrawString(HeaderTextTop, headerFont, headerBrushText, rectTop, headerFormatTextTop);
                        }
                    }
                    else
                    {
                        g.DrawString(HeaderTextTop, headerFont, headerBrushText, rectTop, headerFormatTextTop);
                    }
                    rectTop.X = rectTop.X + unitith;

                    if (topLine == true)
                    {
                        if (IsPrinting == false)
                        {
                            g.DrawLine(headerPenLine, rectTop.X, rectTop.Y, rectTop.X, rectTop.Y + headerHeight - 1);
                        }
                        else
                        {
                            if (rectTop.X < dStart.X + hWidth)
                            {
                                g.DrawLine(headerPenLine, rectTop.X, rectTop.Y, rectTop.X, rectTop.Y + headerHeight - 1);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ShowErrorMessage?.Invoke(Name, "ReDrawHeader", exc.Message);
            }
        }

        /// <summary>
        /// Pixel size of a span for a given bottom unit, scale level and same-unit flag, using the
        /// same multipliers and zoom factors as the setters but without reading the current
        /// settings. For example, 14 days over weeks with sameUnit at level 3 gives 14 / 7 = 2,
        /// then × 3 × 40 × 1.5 = 360 pixels.
        /// </summary>
        public int Size(TimeSpan ts, int bottomUnit, int scaleLevel, bool sameUnit)
        {
            double size = 0;

            switch (bottomUnit)
            {
                case 3:
                    {
                        size = ts.TotalDays;
                        if (sameUnit == true) size *= 4;
                        size *= widths[bottomUnit];
                        break;
                    }
                case 2:
                    {
                        size = ts.TotalDays / 7;
                        if (sameUnit == true) size *= 3;
                        size *= widths[bottomUnit];
                        break;
                    }
                case 1:
                    {
                        size = ts.TotalDays / 30;
                        if (sameUnit == true) size *= 2;
                        size *= widths[bottomUnit];
                        break;
                    }
                case 0:
                    {
                        size = ts.TotalDays / 365;
                        if (sameUnit == true) size *= 1;
                        size *= widths[bottomUnit];
                        break;
                    }
            }
            // Scale levels 0 to 5 match sizeItems as factors 0.5 to 3; any other level leaves the
            // size unscaled.
            switch (scaleLevel)
            {
                case 0:
                    size *= 0.5;
                    break;
                case 1:
                    size *= 0.75;
                    break;
                case 2:
                    size *= 1;
                    break;
                case 3:
                    size *= 1.5;
                    break;
                case 4:
                    size *= 2;
                    break;
                case 5:
                    size *= 3;
                    break;
            }
            return (int)size;
        }
        /// <summary>
        /// Loads settings from a project Timescale, mapping its middle tier to the top tier and its
        /// bottom tier to the bottom tier.
        /// </summary>
        public void FromTimescale(Timescale timescale)
        {
            separatorLine = timescale.ScaleSeparator;
            topLine = timescale.MiddleTier.TickLines;
            topAlignIndex = timescale.MiddleTier.Align;
            // The top unit is set before the bottom unit, so the bottom setter recomputes width
            // and both snapped dates with the final pair; sizeIndex is set last and rescales
            // width.
            topUnitsIndex = ConvertType(timescale.MiddleTier.Units);
            bottomLine = timescale.BottomTier.TickLines;
            bottomAlignIndex = timescale.BottomTier.Align;
            bottomUnitsIndex = ConvertType(timescale.BottomTier.Units);
            sizeIndex = ConvertSizeIndex(timescale.Size);
        }
        /// <summary>
        /// Writes the settings back into a project Timescale. Units are always written as years,
        /// months, weeks or days, so a timescale read with quarters is written back as months.
        /// </summary>
        public void ToTimescale(Timescale timescale)
        {
            timescale.Draw = 2;
            timescale.ScaleSeparator = separatorLine;

            timescale.MiddleTier.TickLines = topLine;
            timescale.MiddleTier.Align = topAlignIndex;
            timescale.MiddleTier.Units = ConvertType(topUnitsIndex);

            timescale.BottomTier.TickLines = bottomLine;
            timescale.BottomTier.Align = bottomAlignIndex;
            timescale.BottomTier.Units = ConvertType(bottomUnitsIndex);
            timescale.Size = ConvertSize(sizeIndex);
        }
        /// <summary>
        /// Maps 0 to 3 to years, months, weeks and days; any other value gives weeks.
        /// </summary>
        private UnitsTypes ConvertType(int type)
        {
            UnitsTypes result = UnitsTypes.Weeks;
            switch (type)
            {
                case 0: result = UnitsTypes.Years; break;
                case 1: result = UnitsTypes.Months; break;
                case 2: result = UnitsTypes.Weeks; break;
                case 3: result = UnitsTypes.Days; break;
            }
            return result;
        }
        /// <summary>
        /// Collapses the project's units onto the four indexes: half-years to years, quarters to
        /// months, thirds of months to weeks, and minutes and hours to days; any other value gives
        /// weeks (2).
        /// </summary>
        private int ConvertType(UnitsTypes type)
        {
            int result = 2;
            switch (type)
            {
                case UnitsTypes.HalfYears:
                case UnitsTypes.Years:
                    result = 0; break;
                case UnitsTypes.Months:
                case UnitsTypes.Quarters:
                    result = 1; break;
                case UnitsTypes.Weeks:
                case UnitsTypes.ThirdsOfMonths:
                    result = 2; break;
                case UnitsTypes.Minutes:
                case UnitsTypes.Hours:
                case UnitsTypes.Days:
                    result = 3; break;
            }
            return result;
        }
        /// <summary>
        /// Turns a size index into a percentage, 0 to 5 giving 50, 75, 100, 150, 200 and 300; any
        /// other index gives 100.
        /// </summary>
        private int ConvertSize(int scaleLevel)
        {
            double size = 100;
            switch (scaleLevel)
            {
                case 0:
                    size *= 0.5;
                    break;
                case 1:
                    size *= 0.75;
                    break;
                case 2:
                    size *= 1;
                    break;
                case 3:
                    size *= 1.5;
                    break;
                case 4:
                    size *= 2;
                    break;
                case 5:
                    size *= 3;
                    break;
            }
            return (int)size;
        }
        /// <summary>
        /// Rounds a percentage up to the next listed size: 120 gives index 3 (150%), anything at or
        /// below 50 gives 0, and anything above 200 gives 5.
        /// </summary>
        private int ConvertSizeIndex(int size)
        {
            if (size <= 50) return 0;
            if (size <= 75) return 1;
            if (size <= 100) return 2;
            if (size <= 150) return 3;
            if (size <= 200) return 4;
            return 5;
        }
    }
}
