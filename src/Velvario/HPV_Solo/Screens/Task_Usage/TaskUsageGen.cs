/*
 * Builds and paints the grid of a task usage view: one row per task, each followed by a row for
 * every filtered resource assignment, and one column per bottom-tier timescale period, with each
 * cell showing that row's work for the period. The constructor picks the timescale, derives the
 * visible date range, creates the header and background helpers and the TUCachedColumns cache, and
 * fills TUInfoCol through GenerateTasksUsageInfo. Draw sets the column width and hands off to
 * DrawTasksUsage, which walks visible rows from vScroll and columns from mStart, shading working
 * and non-working periods and drawing the grid. The collapse and expand methods change each row's
 * isVisible and YOffset. The zoom and timescale-change paths edit the tiers, then rebuild Cache,
 * reset mStart, mFinish and Date, and rebuild the scroll bar range before the panels are
 * invalidated.
 */
using System;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;

using AlveTra.Gantt_Chart;
using AlveTra.PseudoDrawing;
using static AlveTra.Common.DrawShape;
using AlveTra.PseudoInteractions;


using Font = AlveTra.PseudoDrawing.Font;
using FontStyle = AlveTra.PseudoDrawing.FontStyle;
using GraphicsUnit = AlveTra.PseudoDrawing.GraphicsUnit;
using HatchBrush = AlveTra.PseudoDrawing.HatchBrush;
using SolidBrush = AlveTra.PseudoDrawing.SolidBrush;
using Global = AlveTra.Global;
using TimescaleDialog = AlveTra.TimescaleDialog;
using XPTheme = AlveTra.XPTheme;
using Rectangle = AlveTra.Rectangle;
using RectangleF = AlveTra.RectangleF;

namespace Velvario.HPV_Solo.Screens.Task_Usage
{
    public class TaskUsageGen : IDisposable
    {
        /// <summary>
        /// Screen whose AllTasks list supplies the task rows, whose IsLower flag chooses the
        /// timescale, and which is handed to every new cache.
        /// </summary>
        public AlveTra.Screens.ScreenControl Screen = null;
        private string Name = "TaskUsageGen";

        #region HScroll
        bool IsUserDate = false;

        /// <summary>
        /// class that manages the header
        /// </summary>
        public DrawHeader mHeader;
        /// <summary>
        /// timescale of the view (the lower one when the screen shows the lower timescale)
        /// </summary>
        public Timescale mTimescale;

        /// <summary>
        /// panelHeader's height pushes the first drawn row down, and its mDraw is given the new
        /// date on every scroll or zoom; panelUsage is the grid surface that is invalidated after
        /// each change.
        /// </summary>
        public PanelDB panelHeader;
        public PanelTaskUsage panelUsage;

        /// <summary>
        /// lowest start date among all the tasks in the project
        /// </summary>
        /// <remarks>
        /// not necessarily the start of the project
        /// </remarks>
        /// <seealso cref="mProjectFinish"/>
        /// <seealso cref="mStart"/>
        /// <seealso cref="mFinish"/>
        /// <seealso cref="Date"/>
        public DateTime mEarliestStart;
        /// <summary>
        /// highest finish date among all the tasks of the project
        /// </summary>
        /// <seealso cref="mEarliestStart"/>
        /// <seealso cref="mStart"/>
        /// <seealso cref="mFinish"/>
        /// <seealso cref="Date"/>
        public DateTime mProjectFinish;

        /// <summary>
        /// date of the title bar
        /// </summary>
        public DateTime Date;

        /// <summary>
        /// date of the start of the visible screen as per the horizontal scrollbar value
        /// </summary>
        public DateTime mStart;
        /// <summary>
        /// date of the last null date of the last day visible on the screen as per the horizontal scrollbar value
        /// </summary>
        public DateTime mFinish;

        #endregion

        /// <summary>
        /// draws the background of the current view
        /// </summary>
        public DrawBackground mBackground;
        /// <summary>
        /// collection of all the active calendars in the project
        /// </summary>
        public ArrayList mCalendars;
        /// <summary>
        /// calendar unique ID of the project
        /// </summary>
        public int mProjectCalendar;
        /// <summary>
        /// cached data for all the currently visible tasks
        /// </summary>
        public TUCachedColumns Cache = null;
        /// <summary>
        /// mpp container
        /// </summary>
        public MPPFile mFile = null;
        /// <summary>
        /// contents of <see cref="mFile"/>
        /// </summary>
        public ViewData mView = null;


        /// <summary>
        /// Day-truncated span taken from the file's earliest start and finish in the constructor;
        /// startDate is reset again by GenerateTasksUsageInfo and AfterShowZoom, and ScrollHTo
        /// writes it through panelUsage.taskUsage.
        /// </summary>
        public DateTime startDate, endDate;
        /// <summary>
        /// Index of the first AllTasks entry that becomes a row: 1 when the project summary task is
        /// hidden and AllTasks[0] has UniqueID 0, otherwise 0; numberVisibleTasks starts at its
        /// negative.
        /// </summary>
        private int mppNumDiff = 0;
        /// <summary>
        /// Column geometry; Draw recomputes width from the timescale, and the hScroll setter
        /// multiplies it by the scroll value.
        /// </summary>
        public UnitUsage unit = null;
        /// <summary>
        /// Copy of startDate taken in the constructor.
        /// </summary>
        private DateTime hDate;
        private int m_hScroll;
        /// <summary>
        /// keeps track of the currently selected horizontal scroll value
        /// </summary>
        public int hScroll
        {
            get
            {
                return m_hScroll;
            }
            set
            {
                // With no timescale the call is ignored and m_hScroll keeps its old value.
                if (mTimescale == null) { return; }


                // The scroll delta counts columns, and each column spans BottomTier.Count units.
                // For example, moving from 3 to 5 with a count of 2 shifts Date forward by 4
                // bottom-tier units.
                int Units = (value - m_hScroll) * mTimescale.BottomTier.Count;
                Date = GanttUnit.AddUnit(Date, mTimescale.BottomTier.Units, Units);
                m_hScroll = value;
                // The header is given the new Date and redrawn so its labels follow the grid.
                if (panelHeader != null && panelHeader.mDraw != null)
                {
                    panelHeader.mDraw.SetDate(Date);
                    panelHeader.Invalidate(true);
                }
                m_hScroll = value;
                // pixelStart is the left pixel of the first visible column, e.g. value 4 with
                // width 50 gives 200; unit must already exist here or this line throws.
                pixelStart = m_hScroll * unit.width;
            }

        }

        /// <summary>
        /// keeps track of the currently selected vertical scroll value
        /// </summary>
        public int vScroll = 0;

        /// <summary>
        /// reference object of the horizontal scroll bar
        /// </summary>
        public HScrollBarAdv hScrollBar;
        public int ZoomX = 100;

        /// <summary>
        /// Origin passed by Draw to DrawTasksUsage; on screen rows and columns start from here.
        /// </summary>
        PointF hPoint = new PointF(0f, 0f);

        private int pXOffset; // x offset of the drawing operation
        /// <summary>
        /// Running row count: set to -mppNumDiff when a file is loaded, incremented once per task
        /// and per shown assignment row, and adjusted by Collapse and Expand for the rows they hide
        /// or reveal.
        /// </summary>
        public int numberVisibleTasks = 30;
        int pixelStart = 0; // start pixel of the time scale's bottom tier
        /// <summary>
        /// Flat display-ordered list of rows, each task followed by its assignment rows; its
        /// indices are the row numbers used by drawing, highlighting and the collapse code.
        /// </summary>
        public TaskUsageInfoCollection TUInfoCol = null;
        /// <summary>
        /// Widest right edge of any day cell, set by CalculateGWidth and used by GetHSteps.
        /// </summary>
        public int gWidth = 0;

        /// <summary>
        /// Brushes and fonts shared by every row; inactive rows switch to the gray brush and the
        /// strike-out font.
        /// </summary>
        SolidBrush lettersColor = new SolidBrush(Color.Black);
        Font font = new Font("Arial", 8f);
        SolidBrush inactiveColor = new SolidBrush(Color.DimGray);
        Font inactiveFont = new Font("Arial", 8f, FontStyle.Strikeout);

        public int prevLine = -1;

        /// <summary>
        /// True while the constructor builds rows; Expand(int, int) returns at once while it is
        /// set.
        /// </summary>
        public bool firstTime = true;
		private Point pBackPoint = new Point(0, 0);

		/// <summary>
		/// Created in the constructor around unit.
		/// </summary>
		public Zoom zoom = null;
		public AlveTra.Screens.ScreenControl ScreenControlParent;
        /// <summary>
        /// Zoom dialog callback taking the timescale, date pattern, selected items, project start
        /// and finish, header width and a flag; Zoom treats a null or int.MinValue result as no
        /// change and otherwise passes it to AfterShowZoom as a unit offset.
        /// </summary>
        public Func<Timescale, MPPDatePattern, ArrayList, DateTime, DateTime, int, bool, int> ShowZoomDialog;

        /// <summary>
        /// Index into TUInfoCol of the highlighted row; -1 means none.
        /// </summary>
        private int _Highlight = -1;


        public TaskUsageGen(MPPFile mFile_ref, ViewData _View, PanelTaskUsage panelTaskUsageGen, PanelDB panelHeader, AlveTra.Screens.ScreenControl _Screen)
        {
            Screen = _Screen;
            panelUsage = panelTaskUsageGen;
            this.panelHeader = panelHeader;

            // Any exception raised below is caught and dropped, leaving the remaining fields
            // unset; Draw and DrawTasksUsage check the timescale, row list and cache for null
            // before painting.
            try
            {
                this.mFile = mFile_ref;
                // Without a file the range defaults to today through one month later, and no
                // timescale, cache or rows are built.
                if (mFile == null)
                {
                    this.startDate = DateTime.Today;
                    this.endDate = DateTime.Today.AddMonths(1);
                }
                else
                {
                    this.mView = _View;
                    if (_View != null)
                    {

                        this.mEarliestStart = mFile.EarliestStart;
                        this.mProjectFinish = mFile.ProjectHeader.FinishDate;
                        // The screen's IsLower flag chooses between the view's lower timescale and
                        // its main one.
                        mTimescale = Screen.IsLower ? _View.LowerTimescale : _View.Timescale;
                        if (mTimescale == null) // if there is no graphic or upper timescale use default timescale
                        {
                            // Fallback: the first Gantt chart view in the file that has a
                            // timescale. If none is found, the exception is caught by the outer
                            // handler and construction stops here.
                            ViewData ganttView = null;
                            foreach (ViewData item in mFile.Views.Values)
                            {
                                if (item != null && item.Timescale != null && item.ScreenType == ScreenTypes.GanttChartView)
                                {
                                    ganttView = item;
                                    break;
                                }
                            }
                            if (ganttView == null)
                            {
                                throw new Exception("can't find gantt view");
                            }
                            mTimescale = ganttView.Timescale;
                            if (mTimescale == null)
                            {
                                throw new Exception("null timescale");
                            }
                            // The tier changes below are made to this clone, not to the Gantt
                            // view's object, and the clone is also set as the active view's
                            // timescale.
                            mTimescale = (Timescale)mTimescale.Clone();
                            Global.app.activeView.View.Timescale = mTimescale;
                        }

                        if (mTimescale.Show == 1) // only show two timescales for Task Usage
                        {
                            // With Show equal to 1 the middle tier takes the bottom tier's place,
                            // so columns follow the middle tier's units and count.
                            mTimescale.BottomTier = mTimescale.MiddleTier;
                        }

                        mTimescale.MinSize = Timescale.USAGE_DEFAULT_SIZE;
                        // mStart and mFinish come from the GanttUnit helpers applied to the
                        // earliest task start and the project finish with the bottom tier's units,
                        // count, year-start month and week start. Date starts equal to mStart, so
                        // scroll value 0 shows the first column.
                        mStart = GanttUnit.SetStartCount(mEarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                        mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                        Date = mStart;
                        mCalendars = mFile.BaseCalendars;
                        mProjectCalendar = mFile.GetProjectCalendar().UniqueID;


                        // Header and background get the same timescale, dates and date pattern, so
                        // their columns line up with the grid.
                        mHeader = new DrawHeader(_View, mTimescale, Date, mEarliestStart, mProjectFinish, mFile.DatePattern, panelHeader, -1);
                        mBackground = new DrawBackground(_View, mTimescale, mStart, mFile.EarliestStart, mFile.ProjectHeader.FinishDate, mFile.DatePattern, panelUsage, -1);
                        mBackground.SetDate(Date);

                        ScreenControlParent = _Screen;

                    }
                    if (Cache != null)
                    {
                        Cache.Dispose();
                    }
                    // The cache answers the per-cell duration queries in DrawTasksUsage. Every
                    // path in this class that changes the timescale disposes it and builds a new
                    // one.
                    Cache = new TUCachedColumns(mFile, Screen);
                    this.startDate = mFile.EarliestStart;
                    // The time of day is dropped from both ends, leaving whole dates.
                    startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day);
                    endDate = mFile.ProjectHeader.FinishDate;
                    endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day);
                    TimeSpan ts = new TimeSpan(1, 0, 0, 0, 0);
                    endDate.Add(ts);
                    // When the project summary is hidden and AllTasks[0] has UniqueID 0, that
                    // entry is skipped when rows are built. In every other case rows start at
                    // index 0.
                    if (Screen.AllTasks.Count > 0)
                    {
                        if (mFile.ProjectHeader.ShowProjectSummaryTask == true)
                        {
                            this.mppNumDiff = 0;
                        }
                        else if (((Task)Screen.AllTasks[0]).UniqueID == 0)
                        {
                            this.mppNumDiff = 1;
                        }
                        else
                        {
                            this.mppNumDiff = 0;
                        }
                    }
                }
                if (mFile != null)
                {
                    this.firstTime = true;
                    numberVisibleTasks = 0 - mppNumDiff;
                    hDate = new DateTime(startDate.Ticks);
                    // unit is created from the day-truncated start before rows are built, because
                    // GenerateTasksUsageInfo reads unit.height and sets unit.hDate.
                    unit = new UnitUsage(mFile, startDate, true);
                    zoom = new Zoom(unit);
                    pBackPoint = new Point(0, 0);
                    if (mFile != null)
                    {
                        // firstTime is cleared only after the rows exist, which lets Expand(int,
                        // int) act from then on.
                        GenerateTasksUsageInfo(panelTaskUsageGen, true);
                        this.firstTime = false;
                    }


                }
            }
            catch (Exception ex)
            {
            }
        }


		public void Draw(Graphics g)
		{
			// Clears to white, then stops if the file, timescale, row list, cache or unit is
			// missing. Otherwise it recomputes the column width from the timescale size and bottom
			// tier, passing whether the bottom and middle tiers share units and count. It then
			// paints rows from vScroll at 100% zoom, not for printing. Exceptions are caught,
			// leaving the cleared surface.
			try
			{
				g.Clear(Color.White);
                if (mFile == null || mTimescale == null || TUInfoCol == null || Cache == null || unit == null) { return; }
                unit.width = mTimescale != null ? (int)GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count,
					mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units && mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count, 100) : 50; 
                if (mFile != null)
				{
					DrawTasksUsage(g, hPoint, mStart, mFinish, panelUsage.Width, panelUsage.Height, vScroll, 100, 100, false);
                }
			}
			catch (Exception ex)
			{
			}
		}

        /// <summary>
        /// Draws the screen graphics
        /// </summary>
        /// <param name="g"></param>
        /// <param name="hPoint"></param>
        /// <param name="mStart"></param>
        /// <param name="mFinish"></param>
        /// <param name="hWidth"></param>
        /// <param name="hHeight"></param>
        /// <param name="taskStart"></param>
        /// <param name="ZoomX"></param>
        /// <param name="ZoomY"></param>
        /// <param name="IsPrinting"></param>
        public bool DrawTasksUsage(Graphics g, PointF hPoint, DateTime mStart, DateTime mFinish,
			float hWidth, float hHeight, float taskStart,
			int ZoomX, int ZoomY, bool IsPrinting)
		{
            try
            {
                // Returns true, the same result as a table with no work, when there is nothing to
                // draw.
                if (mTimescale == null || TUInfoCol == null || Cache == null) { return true; }
                // A zero minimum row height is replaced by 18 on the view itself; rows are then
                // scaled by ZoomY, e.g. 18 at 150 gives 27.
                if (mView.MinRowHeight == 0) { mView.MinRowHeight = 18; }
                float height = (float)mView.MinRowHeight * ZoomY / 100;

                float y, x;

                // Lines are 1 wide at 100% or more and narrow with ZoomY below that, e.g. 0.5 at
                // 50.
                float penWidth = (ZoomY / 100f) < 1f ? ZoomY / 100f : 1f;
                // Cell text is right-aligned, kept to one line and trimmed by character.
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Far;
                sf.Trimming = StringTrimming.Character;
                sf.FormatFlags = StringFormatFlags.NoWrap;
                float Unit_Height;
                // Although named as a height, this is the width of one column: x advances by it
                // for each cell and the vertical grid lines are spaced by it.
                Unit_Height = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, ZoomX, false, 50);

                Pen outlinePen = new Pen(Color.Black, penWidth);
                outlinePen.DashStyle = DashStyle.Dot;

                // The calendar is looked up by the timescale's calendar ID in the application's
                // global file. If no calendar matches, the project calendar is used and its ID is
                // written back into the timescale.
                Velvario.MPPPCL.Mpp.MPXCalendar calendar = null;
                if (mTimescale != null && AlveTra.Global.app.mFile != null)
                {
                    calendar = Global.app.mFile.getCalendarByUniqueID(mTimescale.Calendar);

                }
                if (calendar == null)
                {
                    calendar = AlveTra.Global.app.mFile.GetProjectCalendar();
                    if (mTimescale != null) { mTimescale.Calendar = calendar.UniqueID; }
                }

                Font workFont = null;
                Color tempFillHatchColor = Color.Black;
                Color tempBackHatchColor = Color.White;



                tempFillHatchColor = TimescaleDialog.GetColor(mTimescale.Color, mTimescale.ColorRGB);

                // On Android one specific light gray fill is swapped for a slightly darker gray.
                if (Global.Platform == AlveTra.Screens.PlatformType.Android)
                {
                    if (tempFillHatchColor.R == 247 && tempFillHatchColor.G == 247 && tempFillHatchColor.B == 247 && tempFillHatchColor.A == 255)
                    {
                        tempFillHatchColor = AlveTra.PseudoDrawing.Color.FromArgb(255, 243, 243, 243);
                    }
                }

                // Working cells are white on assignment rows and pale yellow on task rows;
                // non-working cells use the hatch built from the timescale's pattern and colours.
                Brush dateFillBrush = new HatchBrush(HatchStyle.Cross, Color.White, Color.White);
                Brush workFillBrush = new Brush() {  Color = Color.FromArgb(255, 245, 245, 205)};
                Brush nonWorkFillBrush = ScreenGantt.GetHatchBrush(mTimescale.Pattern, ref tempFillHatchColor, ref tempBackHatchColor);

                Brush highlightBrush = new SolidBrush(XPTheme.SystemColors_CellBackground);




                // Holds the working-time result per column start date, so the calendar is asked
                // once per column rather than once per cell.
                Hashtable timescaleColumnDates = new Hashtable();

                // Stays true until a cell shows a positive duration, and is returned to the
                // caller.
                bool isEmptyTable = true;

                // y starts one row above the origin because each drawn row first advances y by a
                // row height; on screen it is also moved below the header.
                y = hPoint.Y - height;

                if (!IsPrinting) //For Printing Purposes - Task Usage
                {
                    y += panelHeader.Height + 1;
                }

                // Both counters start at 1 and size the grid drawn after the cells:
                // HorizontalGridLines rises once per drawn row, and VerticalGridLines once per
                // column of the first drawn row.
                int VerticalGridLines = 1, HorizontalGridLines = 1;
                // Rows start at taskStart (vScroll on screen), clamped at 0.
                int i = Math.Max(0,(int)taskStart);
                // On screen, rows are drawn until the panel height is filled, even past the last
                // row, where mInfo is null and only shading is drawn. When printing, only real
                // rows that fit completely are drawn.
                while (IsPrinting ? (i < TUInfoCol.Count && y + 2 * height <= hPoint.Y + hHeight) : y < hPoint.Y + hHeight)
                {
                    TaskUsageInfo mInfo;
                    mInfo = i < TUInfoCol.Count ? TUInfoCol[i] : null;
                    // Hidden rows under a collapsed parent are skipped without moving y.
                    if (mInfo == null || mInfo.isVisible)
                    {
                        workFont = null;

                        x = hPoint.X;
                        y += height;
                        // The row's y is stored so HightlightedRow can later repaint only that
                        // strip.
                        if (mInfo != null) { mInfo.YCoordinateLastTimeDrawing = y; }
                        HorizontalGridLines++;

                        // Cells are painted only when the row's strip meets the clip area. y and
                        // the row counter still advance when it does not.
                        if (g.ClipBounds.IntersectsWith(new Rectangle(x, y, hWidth, hHeight)))
                        {
                            DateTime hStart = mStart;

                            // On screen, columns continue until the width is filled; when
                            // printing, only whole columns are drawn.
                            while (IsPrinting ? (x + Unit_Height <= hPoint.X + hWidth) : (x < hPoint.X + hWidth))
                            {
                                DateTime hEnd = GanttUnit.AddUnit(hStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);

                                MPXDuration duration = null;
                                if (mInfo != null)
                                {
                                    // Assignment rows query the cache with the assignment, and
                                    // task rows with the task, for the span hStart to hEnd.
                                    duration = Cache.GetDuration((mInfo.ResAssign != null) ? mInfo.ResAssign : mInfo.objUsage, hStart, hEnd);
                                }

                                //  Determine Shading Pattern
                                int workTime;
                                if (!timescaleColumnDates.Contains(hStart))
                                {
                                    // A column counts as working only if the calendar reports the
                                    // whole span as working time, with one second trimmed from
                                    // each end. The result is stored as 0 for working and 2 for
                                    // non-working.
                                    workTime = (calendar.isWorkingRange(hStart.AddSeconds(1), hEnd.AddSeconds(-1))) ? 0 : 2;
                                    timescaleColumnDates.Add(hStart, workTime);
                                }
                                else
                                {
                                    workTime = (int)timescaleColumnDates[hStart];
                                }

                                Brush backBrush = workTime == 0 || workTime == 1 ? (mInfo != null && mInfo.ResAssign != null ? (Brush)dateFillBrush
                                    : workFillBrush) : nonWorkFillBrush;
                                // The cell is shifted up and left by one pen width, the same
                                // offset used for the grid lines drawn afterwards.
                                RectangleF rect = new RectangleF(x - 1 * penWidth, y - 1 * penWidth, Unit_Height, height);



                                // The highlighted row uses the highlight brush on screen when the
                                // setting is on; printing always uses the normal shading.
                                g.FillRectangle(i == _Highlight && !IsPrinting && Global.app.AppSettings.ShowHighlight ? highlightBrush : backBrush, rect);

                                if (duration != null)
                                {
                                    if (duration.Duration > 0.0)
                                    {
                                        isEmptyTable = false;

                                        String str;
                                        // When a material label is present, the raw number is
                                        // formatted with the file's currency format. Otherwise the
                                        // duration is multiplied by 60000 (480 becomes 28,800,000)
                                        // and shown as short work text in the application's
                                        // language.
                                        if (duration.ResourceMaterialLabel != string.Empty)
                                        {
                                            str = MPPUtility.FormatNumber((decimal)duration.Duration, mFile.CurrencyFormat);
                                        }
                                        else
                                        {
                                            MPPWork work = new MPPWork(mFile, duration.Duration * 60000, null);
                                            str = work.ToStringShort(Global.app.Lang);
                                        }
                                        // The font is chosen once per row. Inactive rows switch to
                                        // strike-out, and at any zoom other than 100 a scaled copy
                                        // is made, e.g. 8 pt at ZoomY 150 gives 12 pt.
                                        if (workFont == null)
                                        {
                                            if (mInfo.isInactive)
                                            {
                                                // This also replaces the font stored on the row
                                                // itself.
                                                mInfo.font = inactiveFont;
                                            }
                                            workFont = mInfo.font;
                                            if (ZoomY != 100) { workFont = new Font(mInfo.font.Name, mInfo.font.Size * ZoomY / 100, mInfo.font.Style, GraphicsUnit.Point); }

                                        }
                                        g.DrawString(str, workFont, mInfo.isInactive ? inactiveColor : lettersColor, rect, sf);
                                    }
                                }
                                x += Unit_Height;

                                // Only the columns of the first drawn row are counted for the
                                // vertical grid.
                                if (HorizontalGridLines == 2)
                                {
                                    VerticalGridLines++;
                                }

                                // The next column starts where this one ended, one bottom-tier
                                // step later.
                                hStart = GanttUnit.AddUnit(hStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
                            }
                        }
                    }
                    i++;
                }

                // BACKGROUND GRID
                x = hPoint.X - 1 * penWidth;
                // The grid origin uses the same pen offset as the cells and, on screen, the same
                // header shift, so lines fall on cell edges.
                y = hPoint.Y - 1 * penWidth;

                if (!IsPrinting)
                {
                    y -= height;
                    y += panelHeader.Height + 1;
                }

                float yCliPos = y + height * HorizontalGridLines;
                float xCliPos = x + Unit_Height * VerticalGridLines;

                for (int MVG = 0; MVG <= VerticalGridLines; MVG++) //Start from 0 to include the REAL first line, if you start from 1 you ignore the real first line
                {
                    g.DrawLine(outlinePen, x, y, x, yCliPos);
                    x += Unit_Height;
                }

                x = hPoint.X - 1;
                for (int MHG = 0; MHG <= HorizontalGridLines; MHG++)
                {
                    g.DrawLine(outlinePen, x, y, xCliPos, y);
                    y += height;
                }

                // True means no cell showed any work.
                return isEmptyTable;
            }
            catch (Exception ex)
            {
            }
            // Reached only after an exception has been caught.
            return false;
        }




        private TaskUsageInfo FindParent(TaskUsageInfo mCurrent, TaskUsageInfoCollection mList)
        {
            // Walks the rows built so far from the end and returns the nearest task row whose task
            // is the current task's parent in the active view's outline. It returns null for an
            // empty list, for no match, or when an exception is caught, such as when the current
            // row's objUsage is not a Task.
            try
            {
                if (mList.Count == 0) { return null; }
                for (int i = mList.Count - 1; i >= 0; i--)
                {
                    if (mList[i].objUsage is Task && ((Task)mCurrent.objUsage).ParentItem[Global.app.activeView.View.Name] ==
                            (Task)mList[i].objUsage)
                    {
                        return mList[i];
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return null;
        }



        /// <summary>
        /// Creates the GUI and GUI Model for the TaskUsageInfo class. After all calculation has been completed,
        /// they can be accessed by <see cref="TUInfoCol"/>
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="first"></param>
        private void GenerateTasksUsageInfo(PanelTaskUsage panel, bool first)
        {
            // Rebuilds TUInfoCol from Screen.AllTasks, starting at mppNumDiff. Offsets start at
            // two unit heights and grow by one unit height per row, so with a height of 17 the
            // first task row sits at 51. Each task row is followed by one row per sorted
            // assignment that passes the view's auto filter and has a resource.
            try
            {
                unit.hDate = mFile.EarliestStart;
                startDate = unit.hDate;
                TUInfoCol = new TaskUsageInfoCollection();

                int offset = 2 * unit.height;
                TaskUsageInfo infoTask;
                for (int w = this.mppNumDiff; w < Screen.AllTasks.Count; w++)
                {
                    Task task = (Task)Screen.AllTasks[w];
                    this.numberVisibleTasks++;

                    offset += unit.height;

                    infoTask = new TaskUsageInfo();

                    infoTask.objUsage = task;
                    infoTask.YOffset = offset;
                    infoTask.isResource = false;
                    infoTask.font = font;
                    // The parent lookup reads the rows added so far, so it has to run before this
                    // row is added; a found parent makes the row one outline level deeper.
                    infoTask.Parent = FindParent(infoTask, TUInfoCol);
                    // A task is inactive only when it is not a null placeholder and its Active
                    // flag is false.
                    infoTask.isInactive = !task.IsNull && !task.Active.Bool;
                    if (infoTask.Parent != null)
                    {
                        infoTask.OutlineLevel = infoTask.Parent.OutlineLevel + 1;
                    }
                    TUInfoCol.Add(infoTask);
                    // Null placeholder tasks get no assignment rows.
                    if (!task.IsNull)
                    {
                        foreach (ResourceAssignment taskResourceAssignment in task.ResourceAssignmentsSorted())
                        {
                            if (mView.AutoFilter.Passes(taskResourceAssignment) && taskResourceAssignment.Resource != null)
                            {
                                this.numberVisibleTasks++;

                                offset += unit.height;

                                TaskUsageInfo infoTaskResource = new TaskUsageInfo();

                                infoTaskResource.objUsage = taskResourceAssignment.Resource;
                                infoTaskResource.font = font;
                                infoTaskResource.isResource = true;
                                infoTaskResource.YOffset = offset;
                                // Assignment rows take the task as parent, share its inactive
                                // state, sit one level deeper, and keep the assignment in
                                // ResAssign so drawing queries the assignment and not the
                                // resource.
                                infoTaskResource.Parent = infoTask;
                                infoTaskResource.isInactive = infoTask.isInactive;
                                infoTaskResource.ResAssign = taskResourceAssignment;
                                infoTaskResource.OutlineLevel = infoTask.OutlineLevel + 1;
                                TUInfoCol.Add(infoTaskResource);
                            }
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Determines if the task at <paramref name="index"/> has chil;dren/subtasks
        /// </summary>
        /// <param name="index">index we're testing for children</param>
        /// <returns><b>TRUE</b> is the task has children, <b>FALSE</b> otherwise</returns>
        private bool HasChilds(int index)
        {
            // Works on Screen.AllTasks indices, not TUInfoCol. The last task has no following
            // entry to compare with, so it has no children.
            if (index == Screen.AllTasks.Count - 1)
            {
                return false;
            }

            // Children are detected only by the next task being deeper in the outline.
            if (((Task)Screen.AllTasks[index]).OutlineLevel <
                ((Task)Screen.AllTasks[index + 1]).OutlineLevel)
            {
                return true;
            }
            return false;
        }




        public void Expand1(int index, int count)
        {
            // Converts index, counted among visible rows, to a TUInfoCol index and clips count to
            // the list end. It then shows rows index+1 to index+count-1 and restacks every later
            // row at fixed 17-pixel steps from that row's YOffset, e.g. a base of 51 gives 68, 85
            // and so on.
            try
            {
                index = FindVisibleIndex(index);

                if (index + count > TUInfoCol.Count)
                {
                    count = TUInfoCol.Count - index;
                }
                int yoffset = 34;
                yoffset = TUInfoCol[index].YOffset;
                for (int i = index + 1; i < index + count; i++)
                {
                    TUInfoCol[i].isVisible = true;
                }

                for (int i = index + 1; i < TUInfoCol.Count; i++)
                {
                    yoffset += 17;
                    TUInfoCol[i].YOffset = yoffset;
                }
            }
            catch { }
        }


        public void Collapse1(int index, int count)
        {
            // Hides rows index+1 to index+count-1 after the same conversion and clipping. The base
            // is the YOffset of the row before the unconverted index (34 when it is 0), plus 17,
            // and each restacked row from index+count adds another 17, so a base of 51 puts the
            // first one at 85.
            try
            {

                int indexOrig = index;
                index = FindVisibleIndex(index);

                if (index + count > TUInfoCol.Count)
                {
                    count = TUInfoCol.Count - index;
                }
                int yoffset = 34;
                if (indexOrig > 0)
                {
                    yoffset = TUInfoCol[indexOrig - 1].YOffset;
                }
                for (int i = index + 1; i < index + count; i++)
                {
                    TUInfoCol[i].isVisible = false;
                }

                yoffset += 17;
                if (index + count < TUInfoCol.Count)
                {
                    for (int i = index + count; i < TUInfoCol.Count; i++)
                    {
                        yoffset += 17;
                        TUInfoCol[i].YOffset = yoffset;
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Hides all children of the Task withthe specified <paramref name="index"/> and updates all related data of the task
        /// </summary>
        /// <param name="index">Task index</param>
        /// <param name="count">number of sub/children tasks</param>
        /// <seealso cref="Expand(int, int)"/>
        public void Collapse(int index, int count)
        {
            try
            {
                int i, c = count;
                index = FindVisibleIndex(index);

                // count is clipped so the block ends at the last row, e.g. index 5, count 10 and
                // 12 rows give count 6.
                if (index + count >= TUInfoCol.Count) { c = count = TUInfoCol.Count - index - 1; }
                // Each row in the block has its levelCollapsed raised. Rows whose counter is now
                // above 1 were already hidden by an outer collapse and are not counted in c, so
                // only newly hidden rows shift later rows.
                for (i = index + 1; i <= index + count && i < TUInfoCol.Count; i++)
                {
                    TUInfoCol[i].levelCollapsed++;
                    if (TUInfoCol[i].levelCollapsed > 1)
                    {
                        c--;
                        TUInfoCol[i].isVisible = false;
                    }
                    else
                    {
                        TUInfoCol[i].isVisible = false;
                    }
                }

                // Later rows move up 17 pixels per newly hidden row, and the visible count drops
                // by the same amount.
                for (i = index + count + 1; i < TUInfoCol.Count; i++)
                {
                    TUInfoCol[i].YOffset -= c * 17;
                }
                numberVisibleTasks -= c;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Collapse Task at specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="SetVisible"></param>
        public void Collapse(int index, bool SetVisible)
        {
            // Unlike the count-based overloads, index here is a raw TUInfoCol index. The collapsed
            // flag is copied to the row's task, and visibility is recomputed only when SetVisible
            // is true.
            TaskUsageInfo tempTask = TUInfoCol[index];

            tempTask.Collapsed = true;
            if (tempTask.objUsage != null
                            && tempTask.objUsage is Velvario.MPPPCL.Mpp.Task)
            {
                Task t = (Task)tempTask.objUsage;
                t.Collapsed = tempTask.Collapsed;
            }

            if (SetVisible)
            {
                SetVisibleItems();
            }
        }

        /// <summary>
        /// Expand Task at specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="SetVisible"></param>
        public void Expand(int index, bool SetVisible)
        {
            // Mirror of Collapse(int, bool): clears the flag on the row and its task, then
            // optionally recomputes visibility.
            TaskUsageInfo tempTask = TUInfoCol[index];

            tempTask.Collapsed = false;
            if (tempTask.objUsage != null
                            && tempTask.objUsage is Velvario.MPPPCL.Mpp.Task)
            {
                Task t = (Task)tempTask.objUsage;
                t.Collapsed = tempTask.Collapsed;
            }

            if (SetVisible)
            {
                SetVisibleItems();
            }
        }

        /// <summary>
        /// Set Visible tasks
        /// </summary>
        public void SetVisibleItems()
        {
            // Recomputes isVisible for every row from the Collapsed flags and outline levels,
            // keeping a stack of collapsed ancestors.
            if (TUInfoCol == null) { return; }
            Velvario.MPPPCL.Support.Collections.ArrayList stopItems
                                         = new Velvario.MPPPCL.Support.Collections.ArrayList();

            for (int i = 0; i < TUInfoCol.Count; i++)
            {
                TaskUsageInfo current = TUInfoCol[i];
                // prev is the innermost collapsed row whose subtree is still being walked.
                TaskUsageInfo prev = stopItems.Count > 0 ?
                                    (TaskUsageInfo)stopItems[stopItems.Count - 1]
                                    : null;

                if (prev == null)
                {
                    // With no open collapsed row the row is shown, and a collapsed row opens a
                    // subtree to hide.
                    if (current.Collapsed)
                    {
                        stopItems.Add(current);
                    }
                    current.isVisible = true;
                }
                else
                {
                    // Deeper rows lie inside prev's subtree and are hidden.
                    if (current.OutlineLevel > prev.OutlineLevel)
                    {
                        current.isVisible = false;
                    }
                    // A row at prev's level or shallower ends that subtree. prev is popped and the
                    // same row is checked again, so levels 1 (collapsed), 2, 2, 1 hide both
                    // level-2 rows and show the final level-1 row.
                    if (current.OutlineLevel <= prev.OutlineLevel)
                    {
                        stopItems.Remove(prev);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Un-hides all hidden children/subtasks of the Task with the specified <paramref name="index"/>
        /// and updates all related data of the task
        /// </summary>
        /// <param name="index">Specified index of the task</param>
        /// <param name="count">number of children/subtasks of the specified task</param>
        public void Expand(int index, int count)
        {
            int i;
            int c = count;

            // Does nothing while the constructor is still building rows.
            if (firstTime) { return; }

            try
            {
                index = FindVisibleIndex(index);

                // Same clipping as Collapse(int, int), e.g. index 5, count 10 and 12 rows give
                // count 6.
                if (index + count >= TUInfoCol.Count) { c = count = TUInfoCol.Count - index - 1; }
                for (i = index + 1; i < index + count + 1; i++)
                {
                    // Each decrement undoes one Collapse. Rows still under another collapse
                    // (counter above 0) stay hidden and are not counted, so later rows move down
                    // 17 pixels per row actually shown.
                    TUInfoCol[i].levelCollapsed--;
                    if (TUInfoCol[i].levelCollapsed > 0)
                    {
                        c--;
                        TUInfoCol[i].isVisible = false;
                    }
                    else
                    {
                        TUInfoCol[i].isVisible = true;
                    }
                }

                for (i = index + count + 1; i < TUInfoCol.Count; i++)
                {
                    TUInfoCol[i].YOffset += c * 17;
                }
                numberVisibleTasks += c;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Find the visible index of the item
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private int FindVisibleIndex(int index)
        {
            // Maps the n-th visible row to its TUInfoCol index, e.g. visible, hidden, visible with
            // index 1 returns 2. If fewer rows are visible, or the list is missing, index is
            // returned unchanged.
            try
            {
                int count = 0;
                for (int i = 0; i < TUInfoCol.Count; i++)
                {
                    if (TUInfoCol[i].isVisible)
                    {
                        if (count == index) { return i; }
                        count++;
                    }
                }
            }
            catch
            {
            }
            return index;
        }

        public int GetHSteps(int sWidth)
        {
			// Without a file this returns 100. Otherwise it is the columns by which gWidth exceeds
			// sWidth, plus one, e.g. gWidth 1000, sWidth 600 and width 50 give 9.
			if (mFile == null) { return 100; }
            CalculateGWidth();

            return (gWidth - sWidth) / unit.width + 1;
        }

        ///   <summary>
        ///   Calculate the width of the Gantt
        ///   </summary>
        public void CalculateGWidth()
        {
            // gWidth becomes the largest right edge (location.X plus size.Width) of any DayData in
            // any row's Days. It is 0 when no row has days, and keeps its old value if an
            // exception is caught.
            try
            {
                int tmpWidth = 0;
                int tWidth = 0;
                for (int i = 0; i < TUInfoCol.Count; i++)
                {
                    for (int d = 0; d < TUInfoCol[i].Days.Count; d++)
                    {
                        tWidth = ((DayData)TUInfoCol[i].Days.GetByIndex(d)).location.X + ((DayData)TUInfoCol[i].Days.GetByIndex(d)).size.Width;
                        if (tWidth > tmpWidth)
                        {
                            tmpWidth = tWidth;
                        }
                    }
                }
                gWidth = tmpWidth;
            }
            catch (Exception ex)
            {
            }
        }


        #region Horizontal Scroll Listeners
        public void panelHeader_DoubleClick(object sender, System.EventArgs e)
        {
            // Calls ShowTimescale on the application's active view.
            Global.app.activeView.ShowTimescale();
        }

        public void RedrawWindowToAccommodateTimescaleChanges()
        {
            // Saves the scroll position, rebuilds the date range, scroll range and cache from the
            // current timescale, resizes both panels to the timescale height, then scrolls back to
            // the saved value.
            int scroll = hScrollBar.Value;

            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            Date = mStart;

            panelHeader.mDraw.SetDate(Date);
            SetHorizontal();
            if (Cache != null)
            {
                Cache.Dispose();
            }
            Cache = new TUCachedColumns(mFile, Screen);

            // The header takes the timescale's height, and the usage panel's top moves to match
            // while its bottom edge stays put, e.g. top 40, height 400 and a new height of 60 give
            // top 60, height 380.
            panelHeader.Height = mTimescale.Height;
            panelUsage.Height = panelUsage.Height + panelUsage.Top - mTimescale.Height;
            panelUsage.Top = mTimescale.Height;

            panelHeader.Invalidate(true);
            panelUsage.Invalidate(true);
            // SetHorizontal set the bar to Date's column, so this re-applies the saved value as a
            // column offset from there.
            ScrollHTo(scroll);
        }


        /// <summary>
        /// ScrollHTo
        /// </summary>
        /// <param name="NewValue"></param>
        private void ScrollHTo(int NewValue)
        {
            // Acts only on a changed value within Minimum to Maximum-LargeChange+1, the furthest
            // value the bar reaches with that page size. mStart then moves by the column delta
            // times the bottom tier count.
            if (NewValue != hScrollBar.Value)
            {
                if (NewValue < hScrollBar.Minimum ||
                    NewValue > hScrollBar.Maximum - hScrollBar.LargeChange + 1)
                {
                    return;
                }

                int units = (NewValue - hScrollBar.Value) * mTimescale.BottomTier.Count;
                mStart = GanttUnit.AddUnit(mStart, mTimescale.BottomTier.Units, units);
                hScrollBar.Value = NewValue;

                if (panelHeader.mDraw != null)
                {
                    panelHeader.mDraw.SetDate(mStart);
                    panelHeader.Invalidate(true);
                }
                if (panelUsage != null)
                {
                    // The panel's own taskUsage object gets the same start so it draws from the
                    // new date.
                    panelUsage.taskUsage.mStart
                    = panelUsage.taskUsage.startDate
                    = this.mStart;
                    panelUsage.Invalidate(true);
                }
            }
        }
        #endregion


        public void SetHorizontal()
        {
            try
            {
                // The range starts 5 columns before the first one. Maximum adds the column count
                // between the unit-aligned earliest start and project finish, plus 19 more.
                if (mTimescale != null)
                {
                    hScrollBar.Minimum = -5;
                    hScrollBar.Value = 0;



                    // Need to get min and max scroll
                    DateTime start = GanttUnit.SetStart(mFile.EarliestStart,
                                                        mTimescale.BottomTier.Units, mTimescale.YearStart, mTimescale.WeekStart);
                    DateTime finish = GanttUnit.SetFinish(mFile.ProjectHeader.FinishDate,
                                                      mTimescale.BottomTier.Units, mTimescale.YearStart, mTimescale.WeekStart);
                    hScrollBar.Maximum = hScrollBar.Minimum + GanttUnit.UnitsDifCount(start, finish, mTimescale.BottomTier.Units,
                                                                                      mTimescale.BottomTier.Count) + 9 + 10;


                    // The bar is placed at the number of columns from the aligned start to Date,
                    // clamped into the range; if an exception is caught, whatever was already set
                    // stays.
                    hScrollBar.Value = Math.Min(Math.Max(GanttUnit.UnitsDifCount(start, Date,
                            mTimescale.BottomTier.Units, mTimescale.BottomTier.Count), hScrollBar.Minimum), hScrollBar.Maximum);
                }
            }
            catch
            {
            }

        }



        public void ZoomIn()
        {
            // Steps each tier one unit type finer. A tier moves only while it differs from the
            // tier below, and the bottom stops at minutes. Units is changed as a number, so the
            // enum's order from Minutes up to Years defines each step, and each changed tier gets
            // the default label for its new unit.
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
            if (mTimescale.BottomTier.Units != UnitsTypes.Minutes)
            {
                mTimescale.BottomTier.Units--;
                mTimescale.BottomTier.Label = mFile.DatePattern.GetTimescaleDefaultID(1, mTimescale.BottomTier.Units);
            }
            // When GanttUnit.Compare returns false for the bottom and middle unit-count pairs, the
            // bottom tier takes the middle tier's count.
            if (!GanttUnit.Compare(mTimescale.BottomTier.Units, mTimescale.BottomTier.Count, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count))
            {
                mTimescale.BottomTier.Count = mTimescale.MiddleTier.Count;
            }
            // As in every timescale change here, the cache is rebuilt before the range, header
            // date and scroll bar are reset from the new tiers.
            if (Cache != null)
            {
                Cache.Dispose();
            }
            Cache = new TUCachedColumns(mFile, Screen);

            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            Date = mStart;

            panelHeader.mDraw.SetDate(Date);
            SetHorizontal();
            panelHeader.Invalidate(true);
            panelUsage.Invalidate(true);
        }

        public void ZoomOut()
        {
            // Mirror of ZoomIn, one unit type coarser: the bottom moves only while it differs from
            // the middle, and the middle and top tiers stop at years.
            if (mTimescale.BottomTier.Units != mTimescale.MiddleTier.Units)
            {
                mTimescale.BottomTier.Units++;
                mTimescale.BottomTier.Label = mFile.DatePattern.GetTimescaleDefaultID(1, mTimescale.BottomTier.Units);
            }
            if (mTimescale.MiddleTier.Units != UnitsTypes.Years)
            {
                mTimescale.MiddleTier.Units++;
                mTimescale.MiddleTier.Label = mFile.DatePattern.GetTimescaleDefaultID(2, mTimescale.MiddleTier.Units);
            }
            if (mTimescale.TopTier.Units != UnitsTypes.Years)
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
            Cache = new TUCachedColumns(mFile, Screen);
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
            // Zoom in is offered until the middle tier reaches minutes.
            if (mTimescale.MiddleTier.Units != UnitsTypes.Minutes)
            {
                return true;
            }
            return false;
        }

        public bool ZoomOutState()
        {
            // Zoom out is offered until the bottom tier reaches years.
            if (mTimescale.BottomTier.Units != UnitsTypes.Years)
            {
                return true;
            }
            return false;
        }

        public void Zoom(ArrayList mSelectedItems)
        {
            // The dialog is shown only when the header is more than 100 pixels wide; a null result
            // (no callback set) or int.MinValue applies nothing.
            if (panelHeader.ClientSize.Width > 100)
            {
                int? scrollValue = ShowZoomDialog?.Invoke(mTimescale, mFile.DatePattern, mSelectedItems,
                   mFile.EarliestStart, mFile.ProjectHeader.FinishDate,
                   panelHeader.ClientSize.Width, true);

                if (scrollValue != null && scrollValue != int.MinValue)
                {
                    AfterShowZoom((int)scrollValue);
                }
            }
        }

        public void AfterShowZoom(int unitsOffSet)
        {
            // Resets the range from the timescale as the dialog left it and rebuilds the cache. It
            // then moves mStart, startDate and Date forward by unitsOffSet bottom-tier units
            // before resetting the scroll bar and the screen's lower timescale.
            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            Date = mStart;
            if (Cache != null)
            {
                Cache.Dispose();
            }
            Cache = new TUCachedColumns(mFile, Screen);

            mStart = startDate = Date = GanttUnit.AddUnit(Date, mTimescale.BottomTier.Units, unitsOffSet);

            panelHeader.mDraw.SetDate(Date);
            SetHorizontal();
            panelHeader.Invalidate(true);
            panelUsage.Invalidate(true);
            Screen.SetLowerTimescale(true);
        }

        /// <summary>
        /// Clears all objects of the class
        /// <para>Clean-up call</para>
        /// </summary>
        public void Dispose()
        {
            // Releases the cache and empties the row list; the fields keep their references.
            if (Cache != null) { Cache.Dispose(); }
            if (TUInfoCol != null) { TUInfoCol.Clear(); }
        }
        public int HightlightedRow
        {
            get { return _Highlight; }
            // Storing a new index repaints only the old row's strip and the new row's strip, using
            // the y saved at their last draw and the view's minimum row height. Indices outside
            // the list, such as -1, are skipped. The value is stored even when highlighting is off
            // or nothing is repainted.
            set
            {
                var temp = _Highlight;
                _Highlight = value;
                if (_Highlight != temp && panelUsage != null && unit != null && Global.app.AppSettings.ShowHighlight)
                {

                    if (temp >= 0 && temp < TUInfoCol.Count)
                    {
                        TaskUsageInfo info = TUInfoCol[temp];
                        panelUsage.Invalidate(new AlveTra.Rectangle(0, info.YCoordinateLastTimeDrawing, (float)panelUsage.Width, this.mView.MinRowHeight));
                    }

                    if (_Highlight >= 0 && _Highlight < TUInfoCol.Count)
                    {
                        TaskUsageInfo info = TUInfoCol[_Highlight];
                        panelUsage.Invalidate(new AlveTra.Rectangle(0, info.YCoordinateLastTimeDrawing, (float)panelUsage.Width, this.mView.MinRowHeight));
                    }
                }
            }
        }
    }
}
