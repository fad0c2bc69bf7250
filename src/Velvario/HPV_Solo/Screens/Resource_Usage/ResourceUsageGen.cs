/*
 * Builds and paints a resource usage grid. Rows are resources, plus an unassigned bucket, each
 * followed by its assignment or task rows; columns are bottom-tier timescale units, and each cell
 * shows the work read from an RUCachedColumns cache. The constructor settles the timescale, aligns
 * the date range to the bottom tier, creates the cache and the header and background drawers, then
 * fills RUInfoCol through GenerateResUsageInfo. Draw sets the column width and hands the visible
 * area to DrawResourceUsage, which walks RUInfoCol from the vertical scroll row. Expand and
 * Collapse flip row visibility and shift YOffset values. The zoom and timescale methods all run
 * the same sequence: change the tiers, recompute mStart/mFinish, recreate the cache, reset the
 * header date and scrollbar, then invalidate both panels.
 */
using System;
using System.Globalization;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using Velvario.HPV_Solo.Screens.Task_Usage;
using AlveTra;
using AlveTra.Screens;
using AlveTra.Gantt_Chart;
using AlveTra.PseudoInteractions;
using AlveTra.PseudoDrawing;

namespace Velvario.HPV_Solo.Screens.Resource_Usage
{

    /// <summary>
    /// Summary description for ResourceUsage.
    /// </summary>
    public class ResourceUsageGen : IDisposable
    {
        private String Name = "ResourceUsageGen"; //$NON-NLS-1$
        private CultureInfo en = new CultureInfo("en-us"); //$NON-NLS-1$

        public ScreenControl Screen;
        /// <summary>
        /// Draw does not read this field. Draw passes a fixed 100 to DrawResourceUsage, whose own
        /// ZoomX parameter hides this field inside that method.
        /// </summary>
        public int ZoomX = 100;

        public DrawHeader mHeader;//DrawShape.ScreenGanttHeader
        public Timescale mTimescale;

        public PanelDB panelHeader;//pseudo

        public PanelResUsage panelUsage;//pseudoPanel

        /// <summary>
        /// mStart is the earliest start rounded by GanttUnit.SetStartCount to a bottom-tier
        /// boundary, and mFinish is the matching aligned end. Date is the anchor date handed to the
        /// header drawer and used by SetHorizontal to place the scrollbar thumb.
        /// </summary>
        public DateTime mEarliestStart;
        public DateTime mProjectFinish;
        public DateTime Date;
        public DateTime mStart;
        public DateTime mFinish;

        public DrawBackground mBackground;//, DrawShape.ScreenGanttBackground

        /// <summary>
        /// mCalendars holds the file's base calendars, and mProjectCalendar holds the project
        /// calendar's UniqueID, which the constructor also forces onto the timescale. Cache answers
        /// the per-cell duration queries and is disposed and recreated whenever the timescale range
        /// changes.
        /// </summary>
        public ArrayList mCalendars;
        public int mProjectCalendar;
        public RUCachedColumns Cache;

        /// <summary>
        /// Drawing origin that Draw passes to DrawResourceUsage; the shown code leaves it at (0,0).
        /// </summary>
        private PointF hPoint = new PointF(0, 0);

        /// <summary>
        /// The constructor first sets this to minus mppNumDiff. When a file is loaded,
        /// GenerateResUsageInfo replaces it with the row count, and Collapse and Expand adjust it
        /// afterwards.
        /// </summary>
        public int numberVisibleTasks = 30;//dummy number. It will be determinde later

        public MPPFile mFile;
        public MPPPCL.Mpp.ViewData mView;

        public DateTime startDate, endDate;
        /// <summary>
        /// Becomes 1 only when the project summary task is hidden and the first task has UniqueID
        /// 0; otherwise it stays 0.
        /// </summary>
        private int mppNumDiff;//=0

        public UnitUsage unit;
        DateTime hDate;
        int m_hScroll;
        /// <summary>
        /// Setting the scroll position also recomputes pixelStart in pixels. For example, hScroll 3
        /// with unit.width 50 gives 150. unit must already exist before this setter runs.
        /// </summary>
        public int hScroll
        {
            get { return m_hScroll; }
            set
            {
                m_hScroll = value;
                pixelStart = m_hScroll * unit.width;
            }
        }
        public int vScroll;
        public HScrollBarAdv hScrollBar;
        private int pXOffset;
        private Font font = new Font("Arial", 8);
        private Font inactiveFont = new Font("Arial", 8, FontStyle.Strikeout);
        int pixelStart;//=0;
        public int prevLine = -1;
        /// <summary>
        /// Stays true during construction until the rows have been generated, and Expand does
        /// nothing while it is set.
        /// </summary>
        public bool firstTime = true;
        /// <summary>
        /// Flat, ordered row list. Each parent row (a resource, or the null-object unassigned
        /// bucket) is followed by its child rows, and the drawing and expand/collapse code index
        /// into it directly.
        /// </summary>
        public TaskUsageInfoCollection RUInfoCol;
        public int gWidth;

        private Point pBackPoint;

        public Zoom zoom;

        public ScreenControl ScreenControlParent;

        /// <summary>
        /// When either flag is true, GenerateResUsageInfo drops task rows by remaining work:
        /// complete keeps only rows with no remaining work, incomplete keeps only rows that still
        /// have some.
        /// </summary>
        private bool workComplete;
        private bool workIncomplete;

        /// <summary>
        /// Index into RUInfoCol of the row painted with the cell background brush; -1 marks no row.
        /// </summary>
        private int _Highlight = -1;

        /// <summary>
        /// Supplied by the host. Zoom calls it with the timescale, date pattern, selection, project
        /// start and finish, header width and true. The int it returns is a bottom-tier unit
        /// offset, and int.MinValue is treated as no result.
        /// </summary>
        public Func<MPPPCL.Mpp.Timescale, MPPDatePattern, ArrayList, DateTime, DateTime, int, bool, int> ShowZoomDialog;

        public int mPrevLine;

        #region constructor
        /// <summary>
        /// There are three start states. A null file gives a window from today to one month ahead
        /// with no timescale or cache. A file with tasks gets the full timescale, cache and drawer
        /// setup when a view is given. A file with no tasks has mFile reset to null, so every later
        /// step runs as if no file were loaded.
        /// </summary>
        public ResourceUsageGen(MPPPCL.Mpp.MPPFile mFile_ref, Velvario.MPPPCL.Mpp.ViewData _View, PanelResUsage panelResUsageGen, ScreenControl _Screen)
        {
            Screen = _Screen;
            this.en.DateTimeFormat.ShortDatePattern = "MM/dd/yyyy"; //$NON-NLS-1$
            mFile = mFile_ref;
            mView = _View;
            // With no file, mTimescale and Cache stay null. Draw then falls back to a width of 50
            // and does not call DrawResourceUsage.
            if (mFile == null)
            {
                startDate = DateTime.Today;
                endDate = DateTime.Today.AddMonths(1);
            }
            else
            {
                if (_View != null)
                {
                    mEarliestStart = mFile.EarliestStart;
                    mProjectFinish = mFile.ProjectHeader.FinishDate;

                    // The lower screen reads the view's lower timescale, and the upper screen
                    // reads the main one.
                    mTimescale = (Screen.IsLower) ? _View.LowerTimescale : _View.Timescale;

                    // When the view has no timescale, the first Gantt chart view that has one is
                    // used. Its timescale is cloned and the clone is also installed on the active
                    // view.
                    if (mTimescale == null)
                    {
                        MPPPCL.Mpp.ViewData found = null;
                        foreach (MPPPCL.Mpp.ViewData itemView in mFile.Views.Values)
                        {
                            if (itemView != null && itemView.Timescale != null && itemView.ScreenType == ScreenTypes.GANTT_CHART)
                            {
                                found = itemView;
                                break;
                            }
                        }
                        if (found == null)
                        {
                            throw (new Exception("can't find gantt view"));
                        }
                        else
                        {
                            mTimescale = found.Timescale;
                            if (mTimescale == null)
                            {
                                throw (new Exception("null timescale"));
                            }
                            mTimescale = (Timescale)mTimescale.Clone();
                            Global.app.activeView.View.Timescale = mTimescale;
                        }
                    }
                    // When Show equals 1, BottomTier is set to the MiddleTier object. All later
                    // column maths reads BottomTier only, so it then uses the middle tier's units
                    // and count.
                    if (mTimescale.Show == 1)
                    {
                        mTimescale.BottomTier = mTimescale.MiddleTier;
                    }
                    mTimescale.MinSize = Timescale.USAGE_DEFAULT_SIZE;
                    // mStart is the earliest start rounded to the bottom tier using the units,
                    // year start month, week start and count. mFinish is worked out from that
                    // aligned start, and the header date begins at mStart.
                    mStart = GanttUnit.SetStartCount(mEarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                    mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                    Date = mStart;

                    if (Cache != null)
                    {
                        Cache.Dispose();
                    }
                    Cache = new RUCachedColumns(mFile, Screen);
                    mCalendars = mFile.BaseCalendars;
                    MPXCalendar projectCalendar = mFile.GetProjectCalendar();
                    mProjectCalendar = projectCalendar.UniqueID;
                    // The timescale calendar is forced to the project calendar. DrawResourceUsage
                    // looks up this id to decide which columns are non-working.
                    if (mProjectCalendar != mTimescale.Calendar)
                    {
                        mTimescale.Calendar = mProjectCalendar;
                        mTimescale.CalendarName = projectCalendar.Name;
                    }

                    // The header and background drawers are both anchored at Date. SetDate is
                    // called again later whenever the visible range moves.
                    mHeader = new DrawHeader(_View, mTimescale, Date, mEarliestStart, mProjectFinish, mFile.DatePattern, panelHeader, -1);
                    mHeader.SetDate(Date);

                    mBackground = new DrawBackground(_View, mTimescale, mStart, mFile.EarliestStart, mFile.ProjectHeader.FinishDate, mFile.DatePattern, panelUsage, -1);
                    mBackground.SetDate(Date);

                    ScreenControlParent = _Screen;
                }

                // Both ends are truncated to midnight, and the finish is pushed one day later so
                // that the last day is included. For example, a finish at 2 PM on day D gives an
                // endDate of midnight on day D+1.
                startDate = mFile.EarliestStart;
                startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day);
                endDate = mFile.ProjectHeader.FinishDate;
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day);//reset time to midnight
                endDate = endDate.AddDays(1);
                // mppNumDiff is 1 only when the summary task is hidden and the first task has
                // UniqueID 0. A file with no tasks clears mFile, which skips row generation below.
                if (mFile.AllTasks.Count > 0)
                {
                    if (mFile.ProjectHeader.ShowProjectSummaryTask)
                    {
                        mppNumDiff = 0;
                    }
                    else if (((MPPPCL.Mpp.Task)mFile.AllTasks[0]).UniqueID == 0)
                    {
                        mppNumDiff = 1;
                    }
                    else
                    {
                        mppNumDiff = 0;
                    }
                }
                else
                {
                    mFile = null;
                }
            }

            if (mFile != null)
            {
                firstTime = true;
            }
            // This is only a placeholder count; GenerateResUsageInfo overwrites it with
            // RUInfoCol.Count when a file is present.
            numberVisibleTasks = 0 - mppNumDiff;

            // Zero ticks means a default DateTime, for example a file without an earliest start;
            // the current time is used instead.
            if (startDate.Ticks == 0)
            {
                startDate = System.DateTime.Now;
            }
            hDate = new System.DateTime(startDate.Ticks);

            // UnitUsage is built even when mFile is null, so unit and zoom always exist for Draw
            // and the hScroll setter.
            unit = new UnitUsage(mFile, startDate, true);

            zoom = new Zoom(unit);
            pBackPoint = new Point(0, 0);

            // Rows are built only with a file. firstTime is cleared afterwards so that Expand
            // starts responding.
            if (mFile != null)
            {
                GenerateResUsageInfo(panelResUsageGen, true);
                firstTime = false;
            }
        }

        /// <summary>
        /// Sets unit.width from the timescale through GanttUnit.GetStep, passing true when the
        /// bottom and middle tiers have equal units and count, or falls back to 50 without a file
        /// or timescale. It then paints the whole usage panel starting at row vScroll at 100% zoom
        /// on both axes.
        /// </summary>
        public void Draw(Graphics g)
        {
            try
            {
                g.Clear(Color.White);

                if ((mTimescale != null) && (mFile != null))
                {
                    unit.width = (int)GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count, (((mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units) && mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count)), 100);
                }
                else
                {
                    unit.width = 50;
                }
                if (mFile != null)
                {
                    DrawResourceUsage(g, hPoint, mStart, mFinish, panelUsage.Width, panelUsage.Height, vScroll, 100, 100, false);

                }
            }
            catch (Exception) { } // Avoids error messages, but not the problem (timescale too small)
        }//Draw

        /// <summary>
        /// Draws rows from index taskStart downward. Each visible row is one unitHeight tall and
        /// holds one cell per bottom-tier unit, starting at mStart, until hWidth is filled; a
        /// dotted grid is drawn over the cells afterwards. Returns true when no cell had positive
        /// work, and also when there is no timescale or cache or when an exception is swallowed.
        /// When printing, only complete rows and columns are drawn and the loop stops at the end of
        /// RUInfoCol.
        /// </summary>
        public bool DrawResourceUsage(Graphics g, PointF hPoint, DateTime mStart, DateTime mFinish, float hWidth, float hHeight, float taskStart, int ZoomX, int ZoomY, bool IsPrinting)
        {
            bool hasNoUsage = true;

            float YPos = 0;

            RectangleF r;

            float resizeFactor;

            StringFormat format;
            Pen pen;
            float unitSize;

            MPXCalendar calendar;
            TaskUsageInfo taskUsageInfo;
            Font tFont;
            Color backColor, foreColor;
            bool isTask;
            DateTime unitStart, unitFinish;
            MPPPCL.Mpp.MPXDuration duration;
            int IsNonWorking;
            string dDuration;
            Brush hBrushU, hBrushO, hBrushD, hBrushC, brush;
            Hashtable nonWorking;
            int VLines = 1;
            int HLines = 1;
            float YPosMax;
            float XPosMax;
            float rightMarginMax;

            try
            {
                if (mTimescale == null || Cache == null)
                {
                    return hasNoUsage;
                }

                // A zero minimum row height is replaced by 18, and the value is written back into
                // the view so later calls see it too.
                if (mView.MinRowHeight == 0)
                {
                    mView.MinRowHeight = 18;
                }

                // Row height scales with ZoomY. For example, MinRowHeight 18 at ZoomY 50 gives 9.
                float unitHeight = mView.MinRowHeight * ZoomY / 100f; //Minimum Height value in the View Maintenance.
                YPos = 0;

                // Shrinks pen width and cell offsets when zoomed out but never enlarges them:
                // ZoomY 50 gives 0.5, and ZoomY 150 gives 1.
                resizeFactor = (((float)ZoomY / 100) < 1 ? ((float)ZoomY / 100) : 1);

                format = new StringFormat();
                format.Alignment = StringAlignment.Far;
                format.Trimming = StringTrimming.Character;
                format.FormatFlags = StringFormatFlags.NoWrap;
                pen = new Pen(Brushes.Black, resizeFactor);
                pen.DashStyle = DashStyle.Dot;
                // Column width here comes from GetUnitSize at ZoomX. This is separate from the
                // unit.width that Draw stores.
                unitSize = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, ZoomX, false, 50);

                calendar = null;
                // The working-time calendar is the application file's calendar with the
                // timescale's id. If that is missing, the project calendar is used and its id is
                // written back to the timescale.
                if (mTimescale != null && AlveTra.Global.app.mFile != null)
                {
                    calendar = AlveTra.Global.app.mFile.getCalendarByUniqueID(mTimescale.Calendar);
                }
                if (calendar == null)
                {
                    calendar = AlveTra.Global.app.mFile.GetProjectCalendar();
                    if (mTimescale != null)
                        mTimescale.Calendar = calendar.UniqueID;
                }
                tFont = null;

                foreColor = Color.Black;
                backColor = Color.White;

                // This colour, together with backColor, is passed by reference to build the
                // non-working pattern brush below.
                foreColor = TimescaleDialog.GetColor(mTimescale.Color, mTimescale.ColorRGB);
                isTask = false;
                // hBrushU fills working cells on assignment and task rows (white on white), and
                // hBrushO fills working cells on resource and unassigned rows. When printing,
                // hBrushO is replaced by a solid pale fill.
                hBrushU = new HatchBrush(HatchStyle.Cross, Color.White, Color.White);
                hBrushO = new HatchBrush(HatchStyle.Percent25, Color.Yellow, Color.White);
                if (IsPrinting)
                {
                    hBrushO = new Brush();
                    hBrushO.Color = Color.FromArgb(255, 245, 245, 205);
                }
                // hBrushD paints non-working columns using the timescale pattern, and hBrushC
                // paints the highlighted row.
                hBrushD = AlveTra.Common.DrawShape.ScreenGantt.GetHatchBrush(mTimescale.Pattern, ref foreColor, ref backColor);
                hBrushC = new SolidBrush(XPTheme.SystemColors_CellBackground);
                // Caches each column's working state by unit start: 0 means working and 2 means
                // non-working. Every row shares the same columns, so the calendar is asked once
                // per column per call.
                nonWorking = new Hashtable();
                // YPos starts one row above the origin because each row adds unitHeight before it
                // draws. On screen, the header height plus one pixel is added so that rows start
                // below the header.
                YPos = hPoint.Y - unitHeight;
                if (!IsPrinting)
                {
                    YPos += panelHeader.Height + 1; //Compensar la altura del cabezal
                }

                VLines = 1;
                HLines = 1;
                int i = (int)taskStart;

                // On screen the loop keeps going past the end of RUInfoCol with null rows, which
                // paint blank cells to fill the panel. When printing it stops at the last row, or
                // when the next row would not fit entirely inside hHeight.
                while ((IsPrinting) ? (i < RUInfoCol.Count && ((YPos + 2 * unitHeight) <= (hPoint.Y + hHeight))) : (YPos < hPoint.Y + hHeight))
                {
                    taskUsageInfo = (i < RUInfoCol.Count) ? RUInfoCol[i] : null;
                    // Hidden rows are skipped without advancing YPos, so collapsed rows take up no
                    // space.
                    if (taskUsageInfo == null || taskUsageInfo.isVisible)
                    {
                        isTask = (taskUsageInfo != null && taskUsageInfo.objUsage != null && taskUsageInfo.objUsage is MPPPCL.Mpp.Task);
                        tFont = null;
                        XPosMax = hPoint.X;
                        YPos += unitHeight;
                        HLines++;
                        unitStart = mStart;
                        // Printing draws only columns that fit completely; on screen the last
                        // column may be clipped.
                        while ((IsPrinting) ? XPosMax + unitSize <= hPoint.X + hWidth : XPosMax < hPoint.X + hWidth)
                        {

                            unitFinish = GanttUnit.AddUnit(unitStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
                            // The assignment is queried first, then the row object. If that gives
                            // nothing, an assignment row falls back to its task's value, and the
                            // unassigned parent row (no object, no assignment) uses the
                            // "Unassigned" key.
                            duration = (taskUsageInfo != null && (taskUsageInfo.objUsage != null || taskUsageInfo.ResAssign != null)) ? Cache.GetDuration(((taskUsageInfo.ResAssign != null) ? taskUsageInfo.ResAssign : taskUsageInfo.objUsage), unitStart, unitFinish) : null;
                            if (duration == null && taskUsageInfo != null)
                            {
                                duration = Cache.GetDuration(((taskUsageInfo.objUsage == null && taskUsageInfo.ResAssign == null) ? "Unassigned" : taskUsageInfo.objUsage), unitStart, unitFinish);
                            }
                            if (!nonWorking.Contains(unitStart))
                            {
                                // The range is shrunk by one second at each end, so a neighbouring
                                // unit's boundary instant does not decide this column.
                                IsNonWorking = (calendar.isWorkingRange(unitStart.AddSeconds(1), unitFinish.AddSeconds(-1)) ? 0 : 2);
                                nonWorking.Add(unitStart, IsNonWorking);
                            }
                            else
                            {
                                IsNonWorking = (int)nonWorking[unitStart];
                            }
                            // Working columns use the row-type brush, and non-working columns use
                            // the timescale pattern whatever the row type.
                            brush = (IsNonWorking == 0 || IsNonWorking == 1) ? ((taskUsageInfo != null && taskUsageInfo.ResAssign != null) || isTask ? hBrushU : hBrushO) : hBrushD;

                            // The cell is shifted up and left by resizeFactor so that its fill
                            // meets the dotted grid lines.
                            r = new RectangleF(XPosMax - (1 * resizeFactor), YPos - (1 * resizeFactor), unitSize, unitHeight);
                            if ((i == _Highlight) && (!IsPrinting) && (Global.app.AppSettings.ShowHighlight))
                            {
                                g.FillRectangle(hBrushC, r);

                            }
                            else
                            {
                                g.FillRectangle(brush, r);

                            }

                            // Only positive work is printed. It is converted to hours first;
                            // material resources, which have a non-empty label, are formatted as a
                            // plain number with the currency format, and everything else goes
                            // through MPPWork short text, scaled by 60000.
                            if (duration != null && duration.Duration > 0d)
                            {

                                hasNoUsage = false;
                                duration.convertToUnits((int)MPPPCL.Mpp.UnitsTypes.HOURS);
                                if (duration.ResourceMaterialLabel != String.Empty)
                                {
                                    dDuration = MPPPCL.Mpp.MPPUtility.FormatNumber((decimal)duration.Duration, mFile.CurrencyFormat);
                                }
                                else
                                {
                                    dDuration = new MPPWork(mFile, duration.Duration * 60000, (MPPPCL.Mpp.Resource)null).ToStringShort(Global.app.Lang);
                                }
                                // The font is resolved once per row, at its first non-empty cell.
                                // An inactive row gets the strikeout font stored on the row
                                // itself. With a ZoomY other than 100 the size is scaled, for
                                // example 8 points at 50 becomes 4.
                                if (tFont == null)
                                {
                                    if (taskUsageInfo.isInactive)
                                    {
                                        taskUsageInfo.font = inactiveFont;
                                    }
                                    tFont = taskUsageInfo.font;
                                    if (ZoomY != 100)
                                    {
                                        tFont = new Font(taskUsageInfo.font.Name, taskUsageInfo.font.Size * ZoomY / 100, taskUsageInfo.font.Style, GraphicsUnit.Point);
                                    }
                                }

                                // Overallocated work is drawn in red, but inactive rows are always
                                // drawn in dim gray.
                                if (duration.Overallocated)
                                {
                                    g.DrawString(dDuration, tFont, taskUsageInfo.isInactive ? Brushes.DimGray : Brushes.Red, r, format);
                                }
                                else
                                {
                                    g.DrawString(dDuration, tFont, taskUsageInfo.isInactive ? Brushes.DimGray : Brushes.Black, r, format);
                                }
                            }

                            XPosMax += unitSize;
                            // VLines counts columns only while the first drawn row is being laid
                            // out (HLines is 2 then), so it ends up as one more than the column
                            // count. For example, 10 columns give VLines 11.
                            if (HLines == 2)
                            {
                                VLines++;
                            }
                            unitStart = GanttUnit.AddUnit(unitStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
                        }
                    }
                    i++;
                }
                // The grid goes on after all cells so that lines are not painted over. YPos
                // returns to the top of the first row using the same header offset, and YPosMax
                // spans HLines rows, which is the drawn rows plus one.
                XPosMax = hPoint.X - 1 * resizeFactor;
                YPos = hPoint.Y - 1 * resizeFactor;
                if (!IsPrinting)
                {
                    YPos -= unitHeight;
                    YPos += panelHeader.Height + 1; //Compensar la altura del cabezal
                }
                YPosMax = YPos + (unitHeight * HLines);
                rightMarginMax = XPosMax + (unitSize * VLines);
                // Draws VLines+1 vertical dotted lines one column apart, then HLines+1 horizontal
                // lines reaching the right margin computed above.
                for (i = 0; i <= VLines; i++)
                {
                    g.DrawLine(pen, XPosMax, YPos, XPosMax, YPosMax);
                    XPosMax += unitSize;
                }

                XPosMax = hPoint.X - 1;
                for (i = 0; i <= HLines; i++)
                {
                    g.DrawLine(pen, XPosMax, YPos, rightMarginMax, YPos);
                    YPos += unitHeight;
                }

            }
            catch (Exception)
            {
            }
            return hasNoUsage;
        }

        /// <summary>
        /// For a positive id, returns the index of the first row whose object is the resource with
        /// that UniqueID. For zero or a negative id, returns the first row with no object, which is
        /// the unassigned bucket. A missing match and an exception both return 0, the same as a
        /// match on row 0.
        /// </summary>
        private int FindParentResource(int resourceUniqueID)
        {
            try
            {
                for (int i = 0; i < RUInfoCol.Count; i++)
                {
                    if (resourceUniqueID > 0)
                    {
                        if (RUInfoCol[i].objUsage is Resource && ((Resource)RUInfoCol[i].objUsage).UniqueID == resourceUniqueID)
                        {
                            return (i);
                        }
                    }
                    else
                    {
                        if (RUInfoCol[i].objUsage == null)
                        {
                            return (i);
                        }
                    }
                }
                return (0);
            }
            catch (Exception)
            {
            }
            return (0);
        }

        /// <summary>
        /// The unassigned pseudo-resource must pass the view filter and the auto filter, grouping
        /// must be off, and on the lower screen it must be in AllResources. After that it counts as
        /// shown once any non-null, non-summary task has no assignments, or only assignments
        /// missing a resource or a task; the scan stops at the first such task.
        /// </summary>
        private bool ShowUnassigned()
        {
            bool showUnassigned = false;

            bool show = true;
            Resource unass = Global.app.UnassignedRes;

            show = Global.app.activeView.View.Filter.Passes(unass);
            show = (show && (Global.app.activeView.View.AutoFilter.Passes(unass, null)));
            show = (show && Global.app.activeView.View.Group.IsNoGroup);
            if (Screen.IsLower)
            {
                show = (show && (Screen.AllResources.Contains(unass)));
            }
            if (show)
            {
                MPPPCL.Support.Collections.ArrayList allTasks = Global.app.mFile.AllTasks;
                foreach (Task t in allTasks)
                {
                    if (t.IsNull || t.Summary.Bool)
                    {
                        continue;
                    }
                    showUnassigned = (t.ResourceAssignments.Count == 0);
                    if (!showUnassigned)
                    {
                        showUnassigned = true;
                        foreach (ResourceAssignment ra in t.ResourceAssignments)
                        {
                            if (ra.Resource != null && ra.Task != null)
                            {
                                showUnassigned = false;
                                break;
                            }
                        }
                    }
                    if (showUnassigned)
                    {
                        break;
                    }
                }
            }
            if (!showUnassigned)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds RUInfoCol from Screen.AllResources, then sets numberVisibleTasks to the row
        /// count. Any exception is swallowed, which can leave a partly built list and the old
        /// count. The first parameter and first are not read.
        /// </summary>
        private void GenerateResUsageInfo(PanelResUsage panel, bool first)
        {
            try
            {
                MPPPCL.Mpp.Resource objRes;
                TaskUsageInfo parentRow;
                MPPPCL.Mpp.ResourceAssignment objAssign;
                int YOffset;

                TaskUsageInfo row;

                // With group assignments applied, AllResources is read as a mixed sequence. Each
                // Resource starts a parent row, and each following ResourceAssignment becomes a
                // child row of the most recent parent. Assignment rows get isResource true and
                // resource rows get false.
                if (Screen.HasGroupAssignmentsApplied)
                {
                    objRes = null;
                    parentRow = null;
                    objAssign = null;
                    // YOffset starts two unit heights down, and each row adds one more. For
                    // example, with a height of 17 the first row gets 51 and the second 68.
                    YOffset = 2 * unit.height;
                    numberVisibleTasks = 0;

                    if (mFile.EarliestStart.Ticks == 0)
                    {
                        unit.hDate = System.DateTime.Now;
                    }
                    else
                    {
                        unit.hDate = new System.DateTime(mFile.EarliestStart.Ticks);
                    }

                    RUInfoCol = new TaskUsageInfoCollection();

                    foreach (object objUsage in Screen.AllResources)
                    {
                        numberVisibleTasks++;
                        YOffset += unit.height;
                        if (objUsage is Resource)
                        {
                            objRes = (MPPPCL.Mpp.Resource)objUsage;
                            parentRow = new TaskUsageInfo();
                            parentRow.objUsage = objRes;
                            parentRow.YOffset = YOffset;
                            parentRow.isResource = false;
                            parentRow.font = font;
                            parentRow.Parent = null;

                            RUInfoCol.Add(parentRow);
                        }
                        else
                        {
                            objAssign = (MPPPCL.Mpp.ResourceAssignment)objUsage;
                            row = new TaskUsageInfo();
                            row.objUsage = objAssign.Task;
                            row.font = font;
                            row.isResource = true;
                            row.YOffset = YOffset;

                            row.Parent = parentRow;
                            row.ResAssign = objAssign;
                            row.isInactive = (objAssign != null && objAssign.Task != null && !objAssign.Task.Active.Bool);

                            RUInfoCol.Add(row);
                        }
                    }
                }
                else
                {
                    bool showUnassigned = ShowUnassigned();

                    if (mFile.EarliestStart.Ticks == 0)
                    {
                        unit.hDate = System.DateTime.Now;
                    }
                    else
                    {
                        unit.hDate = new System.DateTime(mFile.EarliestStart.Ticks);
                    }

                    RUInfoCol = new TaskUsageInfoCollection();

                    YOffset = 2 * unit.height;
                    int removedCount;
                    int i2;
                    // Slot 0 is the unassigned bucket, and slots 1..Count map to
                    // AllResources[i-1], which is why the bound is inclusive.
                    for (int i = 0; i <= Screen.AllResources.Count; i++)
                    {
                        if (i == 0)
                        {

                            numberVisibleTasks++;
                            YOffset += unit.height;
                            parentRow = new TaskUsageInfo();
                            parentRow.objUsage = null;
                            parentRow.YOffset = YOffset;
                            parentRow.isResource = false;
                            parentRow.font = font;
                            parentRow.Parent = null;

                            RUInfoCol.Add(parentRow);

                            // Now the user can set unassigned rows
                            MPPPCL.Support.Collections.ArrayList allTasks2 = Global.app.mFile.GetAllUnassignedTasks();
                            foreach (Task t in allTasks2)
                            {
                                if (t.IsNull || t.Summary.Bool)
                                {
                                    continue;
                                }
                                // An unassigned task is listed only if it has assignments, every
                                // one passes the auto filter, and none has both a resource and a
                                // task; a task with zero assignments is not added here.
                                bool add = t.ResourceAssignments.Count > 0;

                                if (add)
                                {
                                    add = true;
                                    foreach (ResourceAssignment ra in t.ResourceAssignments)
                                    {
                                        if (!mView.AutoFilter.Passes(ra, null))
                                        {
                                            add = false;
                                            break;
                                        }
                                        if (ra.Resource != null && ra.Task != null)
                                        {
                                            add = false;
                                            break;
                                        }
                                    }
                                }

                                if (add)
                                {
                                    row = new TaskUsageInfo();
                                    row.objUsage = t;
                                    row.font = font;
                                    row.isResource = false;
                                    row.YOffset = YOffset;

                                    row.Parent = parentRow;
                                    row.ResAssign = null;

                                    RUInfoCol.Add(row);
                                }
                            }


                            continue;
                        }

                        objRes = (Resource)Screen.AllResources[i - 1];

                        numberVisibleTasks++;

                        YOffset += unit.height;
                        parentRow = new TaskUsageInfo();
                        parentRow.objUsage = objRes;
                        parentRow.YOffset = YOffset;
                        parentRow.isResource = false;
                        parentRow.font = font;
                        parentRow.Parent = null;

                        RUInfoCol.Add(parentRow);

                        foreach (ResourceAssignment ra in objRes.ResourceAssignments)
                        {
                            // An assignment row is kept when it has a resource or belongs to the
                            // resource with UniqueID 0, and it must also pass the view's auto
                            // filter.
                            if (ra.Resource != null || objRes.UniqueID == 0)
                            {
                                if (mView.AutoFilter.Passes(ra, null))
                                {
                                    row = new TaskUsageInfo();
                                    row.objUsage = ra.Task;
                                    row.font = font;
                                    row.isResource = true;
                                    row.YOffset = YOffset;

                                    row.Parent = parentRow;
                                    row.ResAssign = ra;
                                    row.isInactive = (ra != null && ra.Task != null && !ra.Task.Active.Bool);

                                    RUInfoCol.Add(row);
                                }
                            }
                        }
                    }
                    // When unassigned work is shown but its bucket got no child rows (row 1 is
                    // already a resource), the empty bucket row is removed. When unassigned work
                    // is hidden, the bucket and every row before the first resource are removed.
                    if (showUnassigned)
                    {
                        if (RUInfoCol.Count > 1 && RUInfoCol[1].objUsage is MPPPCL.Mpp.Resource)
                        {
                            RUInfoCol.RemoveAt(0);
                        }
                    }
                    else
                    {
                        if (RUInfoCol.Count > 0)
                        {
                            RUInfoCol.RemoveAt(0);
                        }
                        if (RUInfoCol.Count > 0)
                        {
                            while (!(RUInfoCol[0].objUsage is MPPPCL.Mpp.Resource))
                            {
                                RUInfoCol.RemoveAt(0);
                                if (RUInfoCol.Count == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Removing shifts later rows down, so x - removedCount points at the current
                    // element. For example, in [R, T1, T2, R2], removing T1 at x=1 makes x=2 read
                    // index 1, which is T2.
                    removedCount = 0;
                    int oldTasks = RUInfoCol.Count;
                    if ((this.workComplete || this.workIncomplete))
                    {
                        int x = 0;
                        while ((x < oldTasks))
                        {
                            if (!(RUInfoCol[(x - removedCount)].objUsage is MPPPCL.Mpp.Resource))
                            {
                                Task task = ((Task)(RUInfoCol[(x - removedCount)].objUsage));
                                if ((workComplete && task.RemainingWork.Work > 0)
                                    || (workIncomplete && task.RemainingWork.Work == 0))
                                {

                                    RUInfoCol.RemoveAt((x - removedCount));
                                    removedCount++;
                                }
                            }
                            x++;
                        }

                        // The second pass removes a resource row when the next row is also a
                        // resource, because it lost all its children. The bound Count-1 keeps the
                        // +1 lookahead in range, and a trailing resource row is removed
                        // afterwards.
                        oldTasks = (RUInfoCol.Count - 1);
                        removedCount = 0;
                        x = 0;
                        while ((x < oldTasks))
                        {
                            if (((RUInfoCol[(x - removedCount)].objUsage is MPPPCL.Mpp.Resource)
                                        && (RUInfoCol[((x - removedCount) + 1)].objUsage is MPPPCL.Mpp.Resource)))
                            {
                                RUInfoCol.RemoveAt((x - removedCount));
                                removedCount++;
                            }
                            x++;
                        }

                        if (((RUInfoCol.Count - 1) >= 0))
                        {
                            if ((RUInfoCol[(RUInfoCol.Count - 1)].objUsage is MPPPCL.Mpp.Resource))
                            {
                                RUInfoCol.RemoveAt((RUInfoCol.Count - 1));
                            }
                        }

                    }//workComplete


                    // Offsets are renumbered from scratch because rows may have been removed
                    // above.
                    YOffset = 2 * unit.height;
                    for (i2 = 0; (i2 < RUInfoCol.Count); i2++)
                    {
                        YOffset = (YOffset + unit.height);
                        RUInfoCol[i2].YOffset = YOffset;
                    }




                }
                numberVisibleTasks = RUInfoCol.Count;

            }
            catch (Exception)
            {
            }
        }//GenerateResUsageInfo

        /// <summary>
        /// A task has children when the next task in AllTasks has a deeper outline level; the last
        /// task never does.
        /// </summary>
        private bool HasChilds(int index)
        {
            if (index == mFile.AllTasks.Count - 1)
            {
                return false;
            }
            return (((MPPPCL.Mpp.Task)mFile.AllTasks[index]).OutlineLevel < ((MPPPCL.Mpp.Task)mFile.AllTasks[index + 1]).OutlineLevel);
        }

        /// <summary>
        /// index is a position among visible rows and is mapped to a list index. Rows index+1 up to
        /// index+count-1 become visible, for example index 3 and count 4 show rows 4, 5 and 6. Then
        /// every later row is re-offset in fixed steps of 17 from the clicked row's offset.
        /// </summary>
        public void Expand1(int index, int count)
        {
            try
            {
                index = FindVisibleIndex(index);
                if (index + count > RUInfoCol.Count)
                {
                    count = RUInfoCol.Count - index;
                }
                int YOffset = 34;
                YOffset = RUInfoCol[index].YOffset;

                for (int i = index + 1; i < index + count; i++)
                {
                    RUInfoCol[i].isVisible = true;
                }

                for (int i = index + 1; i < RUInfoCol.Count; i++)
                {
                    YOffset = (YOffset + 17);
                    RUInfoCol[i].YOffset = YOffset;
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides rows index+1 up to index+count-1. The offset base is taken from the row just
        /// before the unmapped index (34 when it is 0) and stepped once by 17, then each row from
        /// index+count on gets another 17. For example, a base of 100 gives 134, 151 and so on.
        /// </summary>
        public void Collapse1(int index, int count)
        {

            try
            {
                int index2 = index;
                index = FindVisibleIndex(index);
                if ((index + count) > RUInfoCol.Count)
                {
                    count = (RUInfoCol.Count - index);

                }
                int YOffset = 34;
                if (index2 > 0)
                {
                    YOffset = RUInfoCol[(index2 - 1)].YOffset;
                }
                for (int i = index + 1; (i < (index + count)); i++)
                {
                    RUInfoCol[i].isVisible = false;
                }

                YOffset = (YOffset + 17);

                if (((index + count) < RUInfoCol.Count))
                {
                    for (int i = (index + count); (i < RUInfoCol.Count); i++)
                    {
                        YOffset = (YOffset + 17);
                        RUInfoCol[i].YOffset = YOffset;
                    }
                }

            }
            catch
            {
            }

        }

        /// <summary>
        /// levelCollapsed counts nested collapses, and only a row's first collapse hides it.
        /// lVisible counts the rows that really became hidden; every later row moves up 17 pixels
        /// per hidden row. For example, collapsing rows 3 to 5 when row 4 was already collapsed
        /// gives lVisible 2 and moves later rows up 34. When the range reaches the end, count is
        /// clamped so that the last row is included.
        /// </summary>
        public void Collapse(int index, int count)
        {
            try
            {
                int lVisible = count;
                index = FindVisibleIndex(index);
                if ((index + count) >= RUInfoCol.Count)
                {
                    lVisible = (RUInfoCol.Count - index - 1);
                    count = (RUInfoCol.Count - index - 1);
                }

                for (int i = (index + 1); (i <= (index + count)); i++)
                {
                    RUInfoCol[i].levelCollapsed++;
                    if (RUInfoCol[i].levelCollapsed > 1)
                    {
                        lVisible--;
                    }
                    else
                    {
                        RUInfoCol[i].isVisible = false;
                    }
                }

                for (int i = (index + count + 1); (i < RUInfoCol.Count); i++)
                {
                    RUInfoCol[i].YOffset -= (lVisible * 17);
                }
                numberVisibleTasks -= lVisible;
            }
            catch (Exception)
            {

            }
        }//collapse

        /// <summary>
        /// Mirror of Collapse. Each row's counter drops by one, and a row shows again only when its
        /// counter is no longer positive, so nested collapses must be undone with matching index
        /// and count. Does nothing while construction is still in progress.
        /// </summary>
        public void Expand(int index, int count)
        {
            if (firstTime)
            {
                return;
            }

            try
            {
                int lVisible = count;
                index = FindVisibleIndex(index);
                if ((index + count) >= RUInfoCol.Count)
                {
                    lVisible = (RUInfoCol.Count - index - 1);
                    count = (RUInfoCol.Count - index - 1);
                }

                for (int i = (index + 1); (i < ((index + count) + 1)); i++)
                {
                    RUInfoCol[i].levelCollapsed--;
                    if (RUInfoCol[i].levelCollapsed > 0)
                    {
                        lVisible--;
                    }
                    else
                    {
                        RUInfoCol[i].isVisible = true;
                    }
                }
                for (int i = (index + count + 1); (i < RUInfoCol.Count); i++)
                {
                    RUInfoCol[i].YOffset += (lVisible * 17);
                }

                numberVisibleTasks += lVisible;
            }
            catch (Exception)
            {

            }
        }//expand

        /// <summary>
        /// Maps the n-th visible row to its index in RUInfoCol. For example, visibility [yes, no,
        /// yes, yes] with index 2 gives 3. If there are too few visible rows, the input is returned
        /// unchanged.
        /// </summary>
        private int FindVisibleIndex(int index)
        {
            try
            {
                int visIndex = 0;
                for (int i = 0; i < RUInfoCol.Count; i++)
                {
                    if (RUInfoCol[i].isVisible)
                    {
                        if (visIndex == index)
                        {
                            return (i);
                        }
                        else
                        {
                            visIndex++;
                        }
                    }
                }
            }
            catch
            {
            }
            return (index);
        }//FindVisibleIndex()

        /// <summary>
        /// Without a file the answer is 100. Otherwise it is the count of unit-wide steps by which
        /// the grid exceeds sWidth, plus one. For example, gWidth 1000, sWidth 400 and width 50
        /// give 13.
        /// </summary>
        public int GetHSteps(int sWidth)
        {
            if (mFile == null)
            {
                return 100;
            }
            else
            {
                CalculateGWidth();
                return ((gWidth - sWidth) / unit.width + 1);
            }
        }

        /// <summary>
        /// The grid width is the largest right edge (location plus width) over every row's Days
        /// entries, or 0 when there are none. An exception leaves the previous gWidth in place.
        /// </summary>
        public void CalculateGWidth()
        {
            try
            {
                int maxWidth = 0;
                int dayWidth = 0;
                for (int i = 0; i < RUInfoCol.Count; i++)
                {
                    for (int d = 0; d < RUInfoCol[i].Days.Count; d++)
                    {
                        dayWidth = RUInfoCol[i].Days.GetByIndex(d).location.X + RUInfoCol[i].Days.GetByIndex(d).size.Width;
                        if (dayWidth > maxWidth)
                        {
                            maxWidth = dayWidth;
                        }
                    }
                }
                gWidth = maxWidth;
            }
            catch (Exception)
            {
            }
        }//CalculateGWidth

        public void panelHeader_DoubleClick(object sender, System.EventArgs e)
        {
            Global.app.activeView.ShowTimescale();
        }

        public void RedrawWindowToAccommodateTimescaleChanges()
        {
            // The scrollbar value is saved first because SetHorizontal resets it. ScrollHTo at the
            // end then sees a difference and scrolls back to it.
            int value = hScrollBar.Value;
            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            Date = mStart;
            if (Cache != null)
            {
                Cache.Dispose();
            }
            Cache = new RUCachedColumns(mFile, Screen);
            panelHeader.mDraw.SetDate(Date);
            SetHorizontal();
            panelHeader.Height = mTimescale.Height;
            // The usage panel loses the header's growth and moves below it. For example, a top of
            // 40 with a new timescale height of 50 shrinks the panel by 10 and moves it to 50.
            panelUsage.Height -= mTimescale.Height - panelUsage.Top;
            panelUsage.Top = mTimescale.Height;
            panelHeader.Invalidate(true);
            panelUsage.Invalidate(true);
            ScrollHTo(value);

        }//end method

        /// <summary>
        /// Ignores an unchanged value or one outside Minimum to Maximum-LargeChange+1. Otherwise it
        /// moves mStart by the step difference times the bottom-tier count, so going from 2 to 5
        /// with count 2 adds 6 units. The header date and the usage panel's generator start are
        /// updated before repainting.
        /// </summary>
        private void ScrollHTo(int NewValue)
        {
            if (NewValue != this.hScrollBar.Value)
            {
                if (NewValue < this.hScrollBar.Minimum || NewValue > this.hScrollBar.Maximum - this.hScrollBar.LargeChange + 1)
                {
                    return;
                }
                int diff = (NewValue - this.hScrollBar.Value) * mTimescale.BottomTier.Count; ;
                mStart = GanttUnit.AddUnit(mStart, mTimescale.BottomTier.Units, diff);

                this.hScrollBar.Value = NewValue;
                if (panelHeader.mDraw != null)
                {
                    panelHeader.mDraw.SetDate(mStart);
                    panelHeader.Invalidate(true);
                }
                if (panelUsage != null)
                {
                    panelUsage.resUsage.mStart = panelUsage.resUsage.startDate = mStart;
                    panelUsage.Invalidate(true);
                }
            }
        }

        public void SetHorizontal()
        {
            if (mTimescale != null)
            {
                // Five steps before the aligned start can be reached. Maximum adds the unit count
                // between mStart and mFinish plus 19, so 30 units gives a Maximum of 44. The thumb
                // is then placed at Date's distance from mStart, clamped to that range.
                hScrollBar.Minimum = -5; //vScroll range shouldn't be limited by 100.
                hScrollBar.Value = 0;
                hScrollBar.Maximum = hScrollBar.Minimum + GanttUnit.UnitsDifCount(mStart, mFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count) + 9 + 10;
                hScrollBar.Value = Math.Min(Math.Max(GanttUnit.UnitsDifCount(mStart, Date, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count), hScrollBar.Minimum), hScrollBar.Maximum);
            }
        }//setHorizontal

        /// <summary>
        /// Steps each tier one unit value lower. The top tier stops at the middle tier's units, the
        /// middle tier at the bottom tier's units, and the bottom tier at NONE, with tier labels
        /// reset to their defaults. The bottom count takes the middle count when GanttUnit.Compare
        /// rejects the pair, and then the whole range, cache and scrollbar are rebuilt.
        /// </summary>
        public void ZoomIn()
        {
            if (mTimescale.TopTier.Units != mTimescale.MiddleTier.Units)
            {
                mTimescale.TopTier.Units--;
                mTimescale.TopTier.Label = mFile.DatePattern.GetTimescaleDefaultID(3, mTimescale.TopTier.Units);
            }
            if (mTimescale.MiddleTier.Units != mTimescale.BottomTier.Units)
            {
                mTimescale.MiddleTier.Units--;
                mTimescale.MiddleTier.Label = mFile.DatePattern.GetTimescaleDefaultID(2, mTimescale.MiddleTier.Units);
            }
            if (mTimescale.BottomTier.Units != MPPPCL.Mpp.UnitsTypes.NONE)
            {
                mTimescale.BottomTier.Units--;
                mTimescale.BottomTier.Label = mFile.DatePattern.GetTimescaleDefaultID(1, mTimescale.BottomTier.Units);
            }
            if (!GanttUnit.Compare(mTimescale.BottomTier.Units, mTimescale.BottomTier.Count, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count))
            {
                mTimescale.BottomTier.Count = mTimescale.MiddleTier.Count;
            }
            if (Cache != null)
            {
                Cache.Dispose();
            }
            Cache = new RUCachedColumns(mFile, Screen);
            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            Date = mStart;
            panelHeader.mDraw.SetDate(Date);
            SetHorizontal();
            panelHeader.Invalidate(true);
            panelUsage.Invalidate(true);

        }

        /// <summary>
        /// Mirror of ZoomIn, with each tier one unit value higher. The bottom tier stops at the
        /// middle tier's units, and the middle and top tiers stop at HALF_YEARS.
        /// </summary>
        public void ZoomOut()
        {
            if (mTimescale.BottomTier.Units != mTimescale.MiddleTier.Units)
            {
                mTimescale.BottomTier.Units++;
                mTimescale.BottomTier.Label = mFile.DatePattern.GetTimescaleDefaultID(1, mTimescale.BottomTier.Units);
            }
            if (mTimescale.MiddleTier.Units != MPPPCL.Mpp.UnitsTypes.HALF_YEARS)
            {
                mTimescale.MiddleTier.Units++;
                mTimescale.MiddleTier.Label = mFile.DatePattern.GetTimescaleDefaultID(2, mTimescale.MiddleTier.Units);
            }
            if (mTimescale.TopTier.Units != MPPPCL.Mpp.UnitsTypes.HALF_YEARS)
            {
                mTimescale.TopTier.Units++;
                mTimescale.TopTier.Label = mFile.DatePattern.GetTimescaleDefaultID(3, mTimescale.TopTier.Units);
            }
            if (!GanttUnit.Compare(mTimescale.BottomTier.Units, mTimescale.BottomTier.Count, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count))
            {
                mTimescale.BottomTier.Count = mTimescale.MiddleTier.Count;
            }
            if (Cache != null)
            {
                Cache.Dispose();
            }
            Cache = new RUCachedColumns(mFile, Screen);
            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            Date = mStart;
            panelHeader.mDraw.SetDate(Date);
            SetHorizontal();
            panelHeader.Invalidate(true);
            panelUsage.Invalidate(true);

        }

        public bool ZoomInState()
        {
            // Zoom in stays available while the middle tier is not NONE, and zoom out while the
            // bottom tier is not HALF_YEARS.
            return (mTimescale.MiddleTier.Units != MPPPCL.Mpp.UnitsTypes.NONE);
        }

        public bool ZoomOutState()
        {
            return (mTimescale.BottomTier.Units != MPPPCL.Mpp.UnitsTypes.HALF_YEARS);
        }

        public void Zoom(MPPPCL.Support.Collections.ArrayList mSelectedItems)
        {
            // Nothing happens when the header is 100 pixels wide or less, or when no dialog
            // delegate is set, because then the null-conditional call yields null.
            if (panelHeader.ClientSize.Width > 100)
            {
                Func<MPPPCL.Mpp.Timescale, MPPDatePattern, ArrayList, DateTime, DateTime, int, bool, int> invoker = ShowZoomDialog;
                int? timescaleUnitsOffset = invoker?.Invoke(mTimescale, mFile.DatePattern, mSelectedItems, mFile.EarliestStart, mFile.ProjectHeader.FinishDate, panelHeader.ClientSize.Width, true);
                if (timescaleUnitsOffset != null && timescaleUnitsOffset != int.MinValue)
                {
                    AfterShowZoom((int)timescaleUnitsOffset);
                }
            }
        }

        /// <summary>
        /// Rebuilds the range and cache from the file, then moves Date by the returned offset in
        /// bottom-tier units, not multiplied by the tier count. SetHorizontal places the thumb from
        /// that Date, and the lower timescale is synchronised last.
        /// </summary>
        public void AfterShowZoom(int unitsOffSet)
        {
            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            Date = mStart;
            if (Cache != null)
            {
                Cache.Dispose();
            }
            Cache = new RUCachedColumns(mFile, Screen);
            Date = GanttUnit.AddUnit(Date, mTimescale.BottomTier.Units, unitsOffSet);
            panelHeader.mDraw.SetDate(Date);
            SetHorizontal();
            panelHeader.Invalidate(true);
            panelUsage.Invalidate(true);
            Screen.SetLowerTimescale(true);
        }

        /// <summary>
        /// Returns a zoom percentage so that the whole date span fits across mPages pages. With
        /// default (MinValue) dates, the project range is padded by one bottom-tier step on each
        /// side. The search starts at total width divided by the unit count and goes down to the
        /// first per-column width i whose per-page integer divisions fit the count. For example,
        /// with widths 600 and 500 over 2 pages and 22 units, i is 50 and 12+10 ≥ 22. That width is
        /// turned into a percentage and lowered until GetUnitSize no longer exceeds i. If no width
        /// fits, 9 is returned.
        /// </summary>
        public int ZoomFit(DateTime mStart, DateTime mFinish, int mFirstWidth, int mOthersWidth, int mPages)
        {

            int ret = 9;//Scale 9% is the standard. For resource usage, initial screen size is 50 pixels
            DateTime FileStart, FileFinish;
            if (mStart.Ticks == DateTime.MinValue.Ticks && mFinish.Ticks == DateTime.MinValue.Ticks)
            {
                FileStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                FileFinish = GanttUnit.SetFinishCount(FileStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                FileStart = GanttUnit.AddUnit(FileStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count * -1);
                FileFinish = GanttUnit.AddUnit(FileFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
            }
            else
            {
                FileStart = GanttUnit.SetStartCount(mStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                FileFinish = GanttUnit.SetFinishCount(FileStart, mFinish, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            }
            int difCount = GanttUnit.UnitsDifCount(FileStart, FileFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
            float unitSize = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, 100, false, 50);

            for (int i = (int)(((double)(mFirstWidth + (mOthersWidth * (mPages - 1))) / difCount)); i > 0; i--)
            {
                if (mFirstWidth / i + mOthersWidth / i * (mPages - 1) >= difCount)
                {
                    ret = (int)((double)i / unitSize * 100);
                    while (GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, ret) > i)
                    {
                        ret--;
                    }
                    break;
                }
            }
            return (ret);
        }//ZoomFit

        public void SetPrintRange(bool mRange, int mStart, int mFinish)
        {
        }

        /// <summary>
        /// Disposes the cache and empties the row list; the fonts are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (Cache != null)
            {
                Cache.Dispose();
            }

            if (RUInfoCol != null)
            {
                RUInfoCol.Clear();
            }
        }

        /// <summary>
        /// Repaints the usage panel only when the highlighted index really changes and highlighting
        /// is turned on in the settings.
        /// </summary>
        public int HightlightedRow
        {
            get { return _Highlight; }

            set
            {
                bool b = _Highlight != value;
                _Highlight = value;
                if (b && Global.app.AppSettings.ShowHighlight)
                {
                    panelUsage.Invalidate(true);
                }
            }
        }

        #endregion constructor

        public DateTime mPrintStart, mPrintFinish;
        public DateTime mPrintDate;
        public DrawHeader mPrintHead;//DrawShape.ScreenGanttHeader
        public DrawBackground mPrintBack;//DrawShape.ScreenGanttBackground

    }
}
