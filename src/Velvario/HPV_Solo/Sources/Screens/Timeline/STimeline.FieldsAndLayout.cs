/*
 * Lays out and drives a timeline screen that shows the view's tasks between its start and finish
 * dates in three parts: a timescale header, a panel of stacked bars and a panel of milestone
 * callouts. CalculateRows filters AllTasks to the date range, separates milestones (milestonesInfo
 * and milestonePanelTasks, kept in the same UniqueID order) from bars (mainPanelTasks), and gives
 * each bar a row. The paint code then measures callouts with ComputeTasksSize and sizes the panels
 * and scroll bars with ComputeProjectHeight and ComputeProjectWidth. The flags isEntireProject,
 * shouldRecalcultateRows, shouldRecalculateSizes and isResizing carry requests from the zoom,
 * fill, resize and mouse handlers to the next OnPaint, which does the work. Printing reuses this
 * layout: IPrintable.PrintStart runs OnPaint once, and a lazily built TimelinePrintComputations
 * splits the result into pages, each drawn by PDrawContainer with the chart offset for that page's
 * row and column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Velvario.MPPPCL.Mpp;
using AlveTra;
using static AlveTra.Common.DrawShape;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;

namespace Velvario.HPV_Solo.Sources.Screens.Timeline
{
    public partial class STimeline : ScreenControl, IPrintable
	{

        /// <summary>
        /// Marks the zoom directions in which a format may be chosen. ZoomIn and ZoomOut accept
        /// ZoomInOut plus their own value, so the two "Months, 1" entries with different labels are
        /// each picked in only one direction. EntireProject tags the fit-to-width list.
        /// </summary>
        private enum TimescaleStatus
        {
            EntireProject,
            ZoomIn,
            ZoomOut,
            ZoomInOut
        }

        /// <summary>
        /// One candidate tier setting. Label is an id that is copied into the timescale tiers and
        /// also passed to DatePattern.GetIDSize to get the pixel width of one unit.
        /// </summary>
        private struct TimescaleFormat
        {
            public UnitsTypes Type { get; set; }
            public int UnitsCount { get; set; }
            public int Label { get; set; }
            public TimescaleStatus Status { get; set; }
        }




        /// <summary>
        /// Layout record for one milestone callout. As a struct it is copied out of milestonesInfo,
        /// so every change must be written back by index, as ComputeTasksSize and the mouse
        /// handlers do. Width and Height are the measured text size. OriginX and OriginY give the
        /// callout's top-left corner. The DistanceOriginOffset pair is the gap from the milestone
        /// marker to a dragged callout, so the callout follows its marker when the scale changes.
        /// </summary>
        private struct MilestoneInfo
        {
            public Task Task { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public int OriginX { get; set; }
            public int OriginY { get; set; }
            public int DistanceOriginOffsetX { get; set; }
            public int DistanceOriginOffsetY { get; set; }
        }

        /// <summary>
        /// Orders milestonePanelTasks by UniqueID so that it matches milestonesInfo, which is
        /// sorted the same way. OnMouseDown relies on one index i meaning the same milestone in
        /// both lists and in milestonesPanel.mGantt.AllTasks.
        /// </summary>
        private class UIDComparer : IComparer<Task>
        {
            public int Compare(Task x, Task y)
            {
                return x.UniqueID.CompareTo(y.UniqueID);
            }
        }

        /// <summary>
        /// Same UniqueID ordering as UIDComparer, applied to the callout records.
        /// </summary>
        private class MilestoneInfoUIDComparer : IComparer<MilestoneInfo>
        {
            public int Compare(MilestoneInfo x, MilestoneInfo y)
            {
                return x.Task.UniqueID.CompareTo(y.Task.UniqueID);
            }
        }

        /// <summary>
        /// OnPaint stacks the three panels top to bottom: timescale header, then bars, then
        /// milestones. All three share one left edge that shifts with the horizontal scroll bar.
        /// </summary>
        public PanelDB mainPanel;
        private PanelDB timescalePanel;
        private PanelDB milestonesPanel;
        public HScrollBarAdv hScrollBar;
        public VScrollBarAdv vScrollBar;

		/// <summary>
		/// Callbacks supplied by the host to show and hide the hover tooltip. Both are called with
		/// ?., so a screen without handlers simply shows no tooltip.
		/// </summary>
		public Action<PanelDB, string> AddToolTip;
		public Action RemoveToolTip;
        private Task m_TipTask;
		/// <summary>
		/// The setter does nothing unless the hovered task changes. On a change it removes the old
		/// tooltip and, for a non-null task, shows that task's TimelineTooltip text.
		/// </summary>
		private Task TipTask
		{
			get
			{
				return m_TipTask;
			}

			set
			{
				if (value != m_TipTask)
				{
					RemoveToolTip?.Invoke();

					if (value != null)
					{
						AddToolTip?.Invoke(mainPanel, value.TimelineTooltip);
                        
                        // On first hover the tooltip text is built from name, start, finish,
                        // duration and percent complete and stored on the task, so later hovers
                        // reuse it without rebuilding.
                        if (value.TimelineTooltip == string.Empty)
                        {
                            StringBuilder tip = new StringBuilder();
                            tip.Append(value.Name);
                            tip.Append("\n\n");
                            tip.Append(Global.lang.HPVDictionary["kFRMProperties_Startdate"].ToString() + " ");
                            tip.Append(value.Start);
                            tip.Append("\n");
                            tip.Append(Global.lang.HPVDictionary["kFRMProperties_Finishdate"].ToString() + " ");
                            tip.Append(value.Finish);
                            tip.Append("\n");
                            tip.Append(Global.lang.HPVDictionary["kFRMTaskInfo_Duration"].ToString() + " ");
                            tip.Append(value.Duration);
                            tip.Append("\n");
                            tip.Append(Global.lang.HPVDictionary["TASK_PERCENT_COMPLETE"].ToString() + ": ");
                            tip.Append(value.PercentComplete);
                            value.TimelineTooltip = tip.ToString();
                            
                        }

                        string message = value.TimelineTooltip;
						AddToolTip?.Invoke(mainPanel, message);
					}

					// Stored last so the inequality test above always compares against the task
					// that was hovered before this call.
					m_TipTask = value;
				}
			}
		}

        /// <summary>
        /// Reused on every paint to draw a one-pixel frame just outside mainPanel.
        /// </summary>
        private Rectangle mainPanelBorders;
        /// <summary>
        /// Measured in OnPaint from the two-line "label, newline, date" strings. They reserve room
        /// left and right of the panels and feed the minimum-width sums in OnPaint and
        /// ComputeProjectWidth.
        /// </summary>
        public int StartDateStringWidth { get; set; }
        public int FinishDateStringWidth { get; set; }
        public int StartDateStringHeight { get; set; }
        public int FinishDateStringHeight { get; set; }

        /// <summary>
        /// Both lists are ordered from finest to coarsest unit. SetTimescaleEntireProject stops at
        /// the first entry that fits, and ZoomIn and ZoomOut step along ZoomTimescaleFormats
        /// relative to the current middle tier.
        /// </summary>
        private List<TimescaleFormat> EntireProjectTimescaleFormats;
        private List<TimescaleFormat> ZoomTimescaleFormats;

        /// <summary>
        /// One entry per milestone within the date range, rebuilt by CalculateRows. OnMouseDown
        /// moves the selected entry to the end so it is drawn last and hit-tested last in GetTask.
        /// </summary>
        private List<MilestoneInfo> milestonesInfo;

        /// <summary>
        /// One more than the highest TimelineRow, as set by CalculateRows. OnPaint sizes the bar
        /// panel to (rows - 1) * 35, so bars in rows 1 and 2 give rows = 3 and a height of 70.
        /// </summary>
        private int rows;
        /// <summary>
        /// Last pointer position during a drag. OnMouseMove subtracts it from the new point and
        /// then overwrites it, so each move applies only the increment since the previous event.
        /// </summary>
        private int moveStartX;
        private int moveStartY;

        /// <summary>
        /// Used for the on-screen and printed start and finish labels and for measuring callouts.
        /// dateStringFormat aligns the start label to the far side so that it ends next to the
        /// panel.
        /// </summary>
        Font dateFont = new Font("Arial", 8.5f, FontStyle.Regular);
        Brush dateBrush = new SolidBrush(Color.Black);
        StringFormat dateStringFormat = new StringFormat(StringFormatFlags.LineLimit) { Alignment = StringAlignment.Far };

        Pen borderPen = new Pen(Color.DarkSlateGray) { Width = 1 };

        /// <summary>
        /// isEntireProject selects SetTimescaleEntireProject or SetTimescaleZoom in OnPaint.
        /// shouldRecalcultateRows makes the next paint reset the start dates, rebuild the header
        /// and rerun CalculateRows. canMoveTask is set by GetTask when a mouse-down lands on a
        /// callout and is cleared on mouse-up.
        /// </summary>
        bool isEntireProject = false;
        bool shouldRecalculateSizes = false;
        bool shouldRecalcultateRows = false;
        public bool isResizing = false;
        bool canMoveTask = false;

        /// <summary>
        /// Format string passed to DateTime.ToString for the start and finish labels and for the
        /// date line of each callout.
        /// </summary>
        string dateFormat;

        Font addTasksFont = new Font("Segoe UI", 15f, FontStyle.Regular, GraphicsUnit.Point);
        /// <summary>
        /// Returned by GetCommonTaskStyle when the tasks do not all share one text style.
        /// </summary>
        TextStyle defaultTaskStyle = new TextStyle("Arial", 8f, -16777216, -2102281, 1, false, false, false);
        /// <summary>
        /// Centers both the "add tasks" prompt shown on an empty timeline and the callout text
        /// measured in ComputeTasksSize.
        /// </summary>
        StringFormat addTasksStringFormat = new StringFormat(StringFormatFlags.LineLimit) { Alignment = StringAlignment.Center }; //centered
        Brush addTasksBrush = new SolidBrush(Color.DimGray);

        /// <summary>
        /// Non-milestone tasks inside the date range, rebuilt by CalculateRows. GetTask hit-tests
        /// them only after no milestone has matched.
        /// </summary>
        private List<Task> mainPanelTasks = new List<Task>();
        private List<Task> milestonePanelTasks = new List<Task>();

        /// <summary>
        /// Shared timescale. The zoom and fit methods change its two tiers and its Size, and
        /// CalculateEntireProjectWidth derives the pixel step from them.
        /// </summary>
        Timescale mTimescale;
        MPPFile mFile;
        /// <summary>
        /// The selected task. It is drawn with borders, returned by GetSelectedTask and used by the
        /// text-style commands.
        /// </summary>
        Task previousTask;

        /// <summary>
        /// Data that needs to be passed to the Application form
        /// </summary>
        public Action ShowTaskContextMenu;
        /// <summary>
        /// Host callbacks. Every call site uses ?., so a callback the host leaves unset is skipped
        /// without error.
        /// </summary>
        public Action ShowCopyTimelineContextMenu;
        public Action changeDateRangeAction;
        public Action RefreshHorizontalScroll;
        /// <summary>
        /// Shows the zoom dialog. ShowZoom treats a result of int.MinValue as cancellation.
        /// </summary>
        public Func<Timescale, MPPDatePattern, MPPPCL.Support.Collections.ArrayList, DateTime, DateTime, int, bool, int> ShowZoomDialog;
        public Action<Task> ShowTaskInfo;
        public Action<Task> ShowTaskNotes;
        public Action<Task, bool> ShowRecurringTaskInfo;
        public Action ShowAddTasksDialog;

        /// <summary>
        /// InitializeComponent must run before SetOptions and before any paint, since it creates
        /// the panels and scroll bars. This constructor leaves both timescale format lists null;
        /// only the ViewData overload fills them.
        /// </summary>
        public STimeline()
        {
            InitializeComponent();
            SetOptions();
            milestonesInfo = new List<MilestoneInfo>();
        }

        /// <summary>
        /// Takes the view's task list and raises all three flags, so the first paint fits the whole
        /// range to the width and lays everything out from scratch.
        /// </summary>
        public STimeline(ViewData view)
            : this()
		{
            AllTasks = view.AllTasks;

            isEntireProject = true;
            shouldRecalculateSizes = true;
            isResizing = true;
            milestonesInfo = new List<MilestoneInfo>();

            //Entire Project View
            EntireProjectTimescaleFormats = new List<TimescaleFormat>();
            // Tried in this order by SetTimescaleEntireProject. The first unit whose width at Size
            // 100 fits the available width is kept, and its Size is then raised to fill that
            // width.
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Hours, 1, 30, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Hours, 2, 30, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Hours, 4, 30, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Hours, 12, 28, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Days, 1, 23, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Weeks, 1, 13, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Weeks, 2, 13, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Months, 1, 8, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Months, 2, 8, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Months, 3, 8, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Halfyears, 1, 124, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Years, 1, 0, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Years, 2, 0, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Years, 5, 0, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Years, 10, 0, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Years, 20, 0, TimescaleStatus.EntireProject);
            AddToTimescaleFormats(EntireProjectTimescaleFormats, UnitsTypes.Years, 50, 0, TimescaleStatus.EntireProject);

            //Zoom in/out View
            ZoomTimescaleFormats = new List<TimescaleFormat>();
            // Ordered from finest to coarsest. ZoomIn picks the entry just before the current
            // middle tier, and ZoomOut picks an entry further along the list.
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Minutes, 15, 34, TimescaleStatus.ZoomInOut);
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Hours, 2, 31, TimescaleStatus.ZoomInOut);
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Hours, 6, 31, TimescaleStatus.ZoomInOut);
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Days, 1, 20, TimescaleStatus.ZoomInOut);
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Days, 3, 21, TimescaleStatus.ZoomInOut);
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Weeks, 1, 87, TimescaleStatus.ZoomInOut);
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Months, 1, 11, TimescaleStatus.ZoomIn);
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Months, 1, 10, TimescaleStatus.ZoomOut);
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Quarters, 1, 6, TimescaleStatus.ZoomInOut);
            AddToTimescaleFormats(ZoomTimescaleFormats, UnitsTypes.Halfyears, 1, 127, TimescaleStatus.ZoomInOut);
        }

        private void AddToTimescaleFormats(List<TimescaleFormat> list, UnitsTypes type, int count, int label, TimescaleStatus status)
        {
            list.Add(new TimescaleFormat() { Type = type, UnitsCount = count, Label = label, Status = status });
        }

        /// <summary>
        /// Reads and writes the view's own start date, so a change here also moves the range that
        /// OnPaint, CalculateRows and the width calculations use. finishDate below does the same
        /// for the finish date.
        /// </summary>
        public DateTime startDate
        {
            get
            {
                return View.StartDate;
            }
            set
            {
                View.StartDate = value;
            }
        }

        public DateTime finishDate
        {
            get
            {
                return View.FinishDate;
            }
            set
            {
                View.FinishDate = value;
            }
        }

        /// <summary>
        /// OnPaint resets both paddings to 20 on each relayout. ComputeProjectWidth then adds
        /// extraLeftPadding and extraRightPadding in zoom mode so that callouts reaching past the
        /// labels stay reachable by scrolling.
        /// </summary>
        public int leftPadding = 20;
        public int rightPadding = 20;

        public int extraLeftPadding = 0;
        public int extraRightPadding = 0;

        /// <summary>
        /// projectHeight is the stacked height of the three panels. projectWidth is the pixel width
        /// of the date range at the current scale, which is also the width of the bar and timescale
        /// panels.
        /// </summary>
        public int projectHeight = 0;
        public int projectWidth = 0;

        /// <summary>
        /// Init always runs first. With a null file the method returns right after it, leaving the
        /// screen reset but unfilled. After the base fill, the view's task list is replaced by a
        /// clone of this screen's list, options are reapplied and the whole control is repainted.
        /// </summary>
        public override void Fill(MPPFile mFile, string ViewName)
        {
            Init();

            if (mFile == null)
            {
                return;
            }

            base.Fill(mFile, ViewName);

            View.AllTasks = (MPPPCL.Support.Collections.ArrayList)this.AllTasks.Clone();
            SetOptions();
            Invalidate(true);
        }

        /// <summary>
        /// Ignores both arguments. It clears Filled so that Fill repopulates from the current file
        /// and view.
        /// </summary>
        public override void RefreshScreen(bool newItems, bool preserveFocus = false)
        {
            Filled = false;
            Fill(mFile, View.Name);
        }

        /// <summary>
        /// Passes the current timescale, date pattern, an empty task list, the file's earliest
        /// start and project finish, and the timescale panel's client width to the host dialog.
        /// </summary>
        public override void ShowZoom()
        {
            int? result = ShowZoomDialog?.Invoke(mTimescale, mFile.DatePattern, new MPPPCL.Support.Collections.ArrayList(), mFile.EarliestStart, mFile.ProjectHeader.FinishDate, timescalePanel.ClientSize.Width, false);

            // Any result other than int.MinValue switches back to entire-project fitting and
            // refills. With no handler the call yields null, which is not equal to int.MinValue,
            // so that path is taken as well.
            if (result != int.MinValue)
            {
                isEntireProject = true;
                SetLowerTimescale(true);
                Fill(mFile, View.Name);
            }
        }

        /// <summary>
        /// Both zoom directions always report as available.
        /// </summary>
        protected override bool ZoomInState()
        {
            return true;
        }

        protected override bool ZoomOutState()
        {
            return true;
        }

        /// <summary>
        /// Resets the scale to 100 percent, then walks the formats allowed for zooming in from the
        /// finest. It keeps the last one seen before GanttUnit.Compare returns false or the current
        /// middle tier itself is reached. If the current tier is "Days, 1" and the three earlier
        /// entries pass, the result is "Hours, 6". If the first allowed entry already stops the
        /// loop, entry 0 is kept.
        /// </summary>
        public override void ZoomIn()
        {
            mTimescale.Size = 100;

            TimescaleFormat tf = ZoomTimescaleFormats[0];
            foreach (TimescaleFormat format in ZoomTimescaleFormats)
            {
                if (format.Status == TimescaleStatus.ZoomIn || format.Status == TimescaleStatus.ZoomInOut)
                {
                    if (AlveTra.Gantt_Chart.GanttUnit.Compare(format.Type, format.UnitsCount, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count) == false) break;
                    if (format.Type == mTimescale.MiddleTier.Units && format.UnitsCount == mTimescale.MiddleTier.Count)
                        break;

                    tf = format;
                }
            }

            // Both tiers get the same unit and count. CalculateEntireProjectWidth passes the fact
            // that the tiers are equal to GetStep.
            mTimescale.BottomTier.Label = tf.Label;
            mTimescale.BottomTier.Units = tf.Type;
            mTimescale.BottomTier.Count = tf.UnitsCount;
            mTimescale.MiddleTier.Label = tf.Label;
            mTimescale.MiddleTier.Units = tf.Type;
            mTimescale.MiddleTier.Count = tf.UnitsCount;

            /**now, we set's the timescale after the change**/
            isEntireProject = false;
            SetLowerTimescale(true);
            ZoomIndex = -1;
            Fill(mFile, View.Name);
        }

        /// <summary>
        /// Unlike ZoomIn, each allowed format is assigned before the test. The loop therefore ends
        /// on the first allowed format for which GanttUnit.Compare returns false, and that format
        /// becomes the new tier. If none returns false, the last allowed entry ("Halfyears, 1") is
        /// used.
        /// </summary>
        public override void ZoomOut()
        {
            mTimescale.Size = 100;

            TimescaleFormat tf = ZoomTimescaleFormats[0];
            foreach (TimescaleFormat format in ZoomTimescaleFormats)
            {
                if (format.Status == TimescaleStatus.ZoomOut || format.Status == TimescaleStatus.ZoomInOut)
                {
                    tf = format;

                    if (AlveTra.Gantt_Chart.GanttUnit.Compare(format.Type, format.UnitsCount, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count) == false) break;
                }
            }

            // Clearing isEntireProject below makes OnPaint call SetTimescaleZoom, which keeps this
            // tier and the 100 percent Size instead of searching for a fit.
            mTimescale.BottomTier.Label = tf.Label;
            mTimescale.BottomTier.Units = tf.Type;
            mTimescale.BottomTier.Count = tf.UnitsCount;
            mTimescale.MiddleTier.Label = tf.Label;
            mTimescale.MiddleTier.Units = tf.Type;
            mTimescale.MiddleTier.Count = tf.UnitsCount;

            // Now, we set the timescale after the change 
            isEntireProject = false;
            SetLowerTimescale(true);
            ZoomIndex = -1;
            Fill(mFile, View.Name);
        }

        /// <summary>
        /// The lowest byte of c becomes red, the next green and the third blue, with full alpha.
        /// For example, c = 0x0000FF gives red 255 and blue 0, and c = 0xFF0000 gives blue 255.
        /// </summary>
        private Color GetColor(int c)
        {
            return Color.FromArgb(255, c & 0xff, (c & 0xff00) >> 8, (c & 0xff0000) >> 16); // 0xffbbggrr?? weird but ok.
        }

        /// <summary>
        /// Returns null when no task is selected, because of the null-conditional call.
        /// </summary>
        public override void GetTextStyle(ref TextStyleEx _style)
        {
            _style = GetSelectedTask()?.GetTextStyle(View, 65535);
        }

        /// <summary>
        /// Reads the selected task's style, changes one field, writes it back, repaints and marks
        /// the application as changed. The casts unbox the incoming value, so it must have exactly
        /// the expected type: a boxed double for FontSize would throw.
        /// </summary>
        public override void UpdateTextStyle(TextStyleFields field, object value)
        {
            Task task = GetSelectedTask();
            if (task != null)
            {
                TextStyleEx ws = task.GetTextStyle(View, 65535);
                switch (field)
                {
                    case TextStyleFields.Bold:
                        ws.Bold = (bool)value;
                        break;
                    case TextStyleFields.Italic:
                        ws.Italic = (bool)value;
                        break;
                    case TextStyleFields.Underline:
                        ws.Underline = (bool)value;
                        break;
                    case TextStyleFields.Strike:
                        ws.Strike = (bool)value;
                        break;
                    case TextStyleFields.FontName:
                        ws.FontName = (string)value;
                        break;
                    case TextStyleFields.FontSize:
                        ws.FontSize = (float)value;
                        break;
                    case TextStyleFields.Color:
                        ws.color = (int)value;
                        // The incoming integer is read with red in its low byte and converted to
                        // an ARGB integer before it is stored.
                        ws.color = GetColor(ws.color).ToArgb();
                        break;
                    case TextStyleFields.BackColor:
                        ws.backColor = (int)value;
                        var b = ws.backColor;
                        ws.backColor = GetColor(b).ToArgb();
                        break;
                    case TextStyleFields.BackPattern:
                        ws.backPattern = (int)value;
                        break;
                    case TextStyleFields.ColorRGB:
                        ws.colorRGB = (bool)value;
                        break;
                }

                task.SetTextStyle(View, ws, 65535);
                Invalidate(true);
                Global.app.changesWereMade = true;
            }
        }

        /// <summary>
        /// Does nothing when no task is selected. Otherwise it clears that task's formatting in
        /// this view, repaints and marks the application as changed.
        /// </summary>
        public override void ClearFormatting()
        {
            Task task = GetSelectedTask();
            if (task != null)
            {
                task.ClearFormatting(View, 65535);
                Invalidate(true);
                Global.app.changesWereMade = true;
            }
        }

        /// <summary>
        /// Stores the new scroll value and repaints. OnPaint shifts the panels and the start label
        /// left by hScrollBar.Value.
        /// </summary>
        public void Horizontal_Scroll(object sender, ScrollEventArgs e)
        {
            hScrollBar.Value = e.NewValue;
            Invalidate(true);
        }

        /// <summary>
        /// Stores the new scroll value and repaints. OnPaint shifts all panels up by
        /// vScrollBar.Value.
        /// </summary>
        public void Vertical_Scroll(object sender, ScrollEventArgs e)
        {
            vScrollBar.Value = e.NewValue;
            Invalidate(true);
        }

        /// <summary>
        /// Capability flags read by the host UI. Only timescale, zoom, task information, task
        /// notes, printing and CanFillControlsAgain are enabled; every other listed flag is off.
        /// This runs in the constructor and again on each Fill.
        /// </summary>
        protected override void SetOptions()
        {
			CanCollapse = false;
			CanExpand = false;
			CanIndent = false;
			CanOutdent = false;
			HasTimescale = true;
			HasZoom = true;
            CanInsert = false;
			CanSelectAll = false;
			CanFind = false;
			CanGoTo = false;
			CanFilter = false;
            CanAutoFilter = false;
			CanProgressLines = false;
			HasSort = false;
			CanCopy = false;
			CanExport = false;
			CanViewTaskInformation = true;
			CanChangeTable = false;
			CanPrint = true;
            CanScrollToTask = false;
            CanViewTaskNotes = true;
            HasLayout = false;
			HasGridlines = false;
			CanGroup = false;
            CanFillControlsAgain = true;
            HasSplitter = false;
            CanInsertNewTask = false;
            CanShowTimescaleDialog = false;
		}

        /// <summary>
        /// Returns the task according to position and it's validity for this timeline.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Task GetTask(bool onMouseDown = false, Point point = new Point())
        {
            // Returns null when no file is loaded. The cursor is reset to the default on every
            // call. Milestones are tested first, against either their callout rectangle or the
            // marker area within 7 px on each side and 7 px below DrawOffset.Y. Because later
            // matches overwrite earlier ones, the last milestone in the list wins. With a marker
            // at x = 200, y = 50, the point (205, 55) hits and (208, 55) misses.
            Task task = null;
            if (mFile != null)
            {
                var location = point;

                Cursor = Cursors.Default;
                foreach (MilestoneInfo taskInfo in milestonesInfo)
                {
                    Task t = taskInfo.Task;

                    if (taskInfo.OriginX <= location.X && taskInfo.OriginX + taskInfo.Width >= location.X && taskInfo.OriginY <= location.Y && taskInfo.OriginY + taskInfo.Height >= location.Y)
                    {
                        // Only a hit on a callout arms dragging. A hit on the marker alone selects
                        // the task but does not let OnMouseMove move anything.
                        if (onMouseDown) canMoveTask = true;
                        task = t;
                    }

                    if (t.DrawOffset.X + t.DrawStart - 7 <= location.X && t.DrawOffset.X + t.DrawStart + 7 >= location.X && t.DrawOffset.Y <= location.Y && t.DrawOffset.Y + 7 >= location.Y)
                    {
                        task = t;
                    }
                }

                if (task != null)
                {
                    return task;
                }

                // Bars are tested only when no milestone matched. The first bar whose DrawStart to
                // DrawFinish and DrawOffset.Y to DrawHeight box contains the point is returned,
                // with all edges inclusive.
                foreach (Task t in mainPanelTasks)
                {
                    if (location.X >= t.DrawStart + t.DrawOffset.X && location.X <= t.DrawFinish + t.DrawOffset.X && location.Y >= t.DrawOffset.Y && location.Y <= t.DrawHeight + t.DrawOffset.Y)
                    {
                        return t;
                    }
                }
            }

            return task;
        }

        /// <summary>
        /// The selection is the task chosen by the latest mouse-down, not the hovered TipTask.
        /// </summary>
        public Task GetSelectedTask()
        {
            return previousTask;
        }

        /// <summary>
        /// Returns the common style used in the timeline
        /// </summary>
        /// <returns></returns>
        public TextStyle GetCommonTaskStyle()
        {
            // Compares each task's style in this view with the first task's style using Equals.
            // Any difference returns defaultTaskStyle; if all match, a TextStyle is built from the
            // shared values. With no tasks, a default-constructed TextStyle is returned.
            if (AllTasks.Count > 0)
            {
                TextStyleEx ts = ((Task)AllTasks[0]).GetTextStyle(View, 65535);
                foreach (Task t in AllTasks)
                {
                    if (ts.Equals(t.GetTextStyle(View, 65535)) == false)
                    {
                        return defaultTaskStyle;
                    }
                }
                return new TextStyle(ts.FontName, ts.FontSize, ts.color, ts.backColor, ts.darkBackColor, ts.Bold, ts.Italic, ts.Underline);
            }
            else
            {
                return new TextStyle();
            }
        }

		/// <summary>
		/// Edges count as inside, so a point on the container's border returns true.
		/// </summary>
		private bool IsInsideContainer(Control container, Point pointerLocation)
		{
			if (container.Location.X > pointerLocation.X || container.Location.X + container.Width < pointerLocation.X || container.Location.Y > pointerLocation.Y || container.Location.Y + container.Height < pointerLocation.Y)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Only updates the hovered task, which in turn updates the tooltip.
		/// </summary>
		public void MainPanel_MouseMove(object sender, MouseEventArgs e, Point point)
		{
			TipTask = GetTask(false, point);
		}

		/// <summary>
		/// A double-click on a recurring task that has a RecurringTask opens the recurring-task
		/// dialog, and any other task opens the normal information dialog. Recurring is checked for
		/// null before the nullable cast.
		/// </summary>
		public void MainPanel_DoubleClick(object sender, MouseEventArgs e, Point point)
		{
            var taskView = GetTask(false, point);
			if (taskView != null)
			{
				if (taskView.Recurring != null && (bool)taskView.Recurring && taskView.RecurringTask != null)
				{
                    ShowRecurringTaskInfo?.Invoke(taskView, true);
				}
				else
				{
                    ShowTaskInfo?.Invoke(taskView);
				}
			}
            else
            {
                // A double-click on empty space inside the bar panel flags the rows for
                // recalculation before opening the dialog, so tasks added there get rows on the
                // next paint.
                if (IsInsideContainer(mainPanel, point))
                {
                    shouldRecalcultateRows = true;
                    ShowAddTasksDialog?.Invoke();
                }
            }
		}

		private void ContextMenu_Popup(object sender, EventArgs e)
		{
            Task t = TipTask;
		}

		/// <summary>
		/// Acts on the hovered task, not the selected one. It finds the file's task with the same
		/// ID, removes it from AllTasks, stops any drag, and refills so CalculateRows rebuilds the
		/// panels.
		/// </summary>
		public void RemoveTask()
        {
			if (TipTask == null)
			{
				return;
			}

			canMoveTask = false;
			AllTasks.Remove(mFile.GetTaskById(TipTask.ID));
			Fill(mFile, View.Name);
		}

        /// <summary>
        /// Uses the hovered task, choosing between the recurring and normal information dialogs the
        /// same way the double-click handler does.
        /// </summary>
        public override void TaskInformation()
        {
            if(TipTask == null)
            {
                return;
            }
            if (TipTask.Recurring != null && (bool)TipTask.Recurring && TipTask.RecurringTask != null)
            {
                ShowRecurringTaskInfo?.Invoke(TipTask, true);
            }
            else
            {
                ShowTaskInfo?.Invoke(TipTask);
            }
        }

        public override void TaskNotes()
        {
            if (TipTask == null)
            {
                return;
            }

            ShowTaskNotes?.Invoke(TipTask);
        }

        /// <summary>
        /// A new range changes which tasks pass the filter in CalculateRows, so rows are rebuilt on
        /// the next paint.
        /// </summary>
        public override void SetDateRange()
        {
            shouldRecalcultateRows = true;
            Fill(mFile, View.Name);
        }

        /// <summary>
        /// Measures each callout as the task name over its start date and stores the rounded-up
        /// size. A callout without a stored TimelineOffset is centered under its marker, 47 px
        /// below DrawOffset.Y: a marker at x = 300 with an 80 px callout gives OriginX = 260. A
        /// dragged callout keeps its stored offset.
        /// </summary>
        private void ComputeTasksSize(PaintEventArgs e)
        {
            if (AllTasks.Count != 0)
            {
                for (int i = 0; i < milestonesInfo.Count; i++)
                {
                    MilestoneInfo task = milestonesInfo[i];
                    string textName = task.Task.Name;
                    string textDate = task.Task.Start.Date.ToString(dateFormat);

                    //Compute width
                    SizeF taskSize = ScreenTimeline.MeasureMilestoneString(e.Graphics, textName, "\r\n" + textDate, dateFont, addTasksStringFormat);
                    task.Width = (int)Math.Ceiling(taskSize.Width);
                    task.Height = (int)Math.Ceiling(taskSize.Height);

                    if (task.Task.TimelineOffset == null)
                    {
                        task.OriginX = task.Task.DrawOffset.X + task.Task.DrawStart - task.Width / 2;
                        task.OriginY = task.Task.DrawOffset.Y + 47;
                    }
                    else
                    {
                        task.OriginX = task.Task.TimelineOffset.Value.X;
                        task.OriginY = task.Task.TimelineOffset.Value.Y;
                    }

                    // Writes the modified struct back. Without this the measured size and origin
                    // would be lost.
                    milestonesInfo[i] = task;
                }
            }
        }

        /// <summary>
        /// Sets projectHeight to timescale plus bars. With tasks present it also sizes the
        /// milestone panel and the vertical scroll bar; with none, both keep their previous size
        /// and visibility.
        /// </summary>
        private void ComputeProjectHeight()
        {
            //Set initial location of panels
            projectHeight = timescalePanel.Height + mainPanel.Height;

            if (AllTasks.Count != 0)
            {
                //Calculate height of the milestone panel
                int height = 0;

                for (int i = 0; i < milestonesInfo.Count; i++)
                {
                    MilestoneInfo task = milestonesInfo[i];

                    // Callout bottom relative to the marker. A default callout (OriginY =
                    // DrawOffset.Y + 47) of height 30 needs 30 + 44 = 74 px, and the tallest such
                    // value becomes the panel height.
                    int taskHeight = task.Height + (task.OriginY - task.Task.DrawOffset.Y - 3);

                    if (height < taskHeight)
                    {
                        height = taskHeight;
                    }
                }
                milestonesPanel.Height = height;


                projectHeight = timescalePanel.Height + mainPanel.Height + milestonesPanel.Height;

                // Only the part that overflows the control can be scrolled. For example,
                // projectHeight 500 in a 328 px control gives a maximum of 172; zero or less hides
                // the bar.
                int maximum = projectHeight - Height;
                vScrollBar.Maximum = maximum < 0 ? 0 : maximum;

                if (vScrollBar.Maximum == 0)
                {
                    vScrollBar.Visible = false;
                }
                else
                {
                    vScrollBar.Visible = true;
                }

            }
        }

        /// <summary>
        /// With tasks present, this computes the full content width, sets it on the milestone panel
        /// and derives the horizontal scroll range. In zoom mode it also widens the paddings by the
        /// largest amount any callout reaches past the left edge of the control or past the right
        /// end of the finish label.
        /// </summary>
        private void ComputeProjectWidth()
        {
            if (AllTasks.Count != 0)
            {
                //Extra padding for padding
                extraLeftPadding = 0;
                extraRightPadding = 0;

                int minWidth = leftPadding + rightPadding + 10 + StartDateStringWidth + FinishDateStringWidth + projectWidth;
                for (int i = 0; i < milestonesInfo.Count; i++)
                {
                    MilestoneInfo task = milestonesInfo[i];
                    if (isEntireProject == false)
                    {
                        //Left padding
                        int leftPadding = this.leftPadding + 5 + StartDateStringWidth + (task.Task.DrawOffset.X + task.Task.DrawStart - mainPanel.Location.X - task.Width / 2);
                        if (leftPadding < 0)
                        {
                            if (extraLeftPadding < Math.Abs(leftPadding))
                            {
                                extraLeftPadding = Math.Abs(leftPadding);
                            }
                        }

                        //Right padding
                        int rightPadding = projectWidth + (5 + (this.rightPadding + FinishDateStringWidth)) + mainPanel.Location.X - (task.Task.DrawOffset.X + task.Task.DrawStart + task.Width / 2);
                        if (rightPadding < 0)
                        {
                            if (extraRightPadding < Math.Abs(rightPadding))
                            {
                                extraRightPadding = Math.Abs(rightPadding);
                            }
                        }
                    }
                }

                // In entire-project mode the extras stay 0, so the paddings keep the values set in
                // OnPaint.
                if (isEntireProject == false)
                {
                    leftPadding += extraLeftPadding;
                    rightPadding += extraRightPadding;
                }

                // Adds the overhangs to the label, padding and chart width. The milestone panel
                // takes this width, and any amount beyond the control's width becomes the
                // horizontal scroll range.
                minWidth = minWidth + extraLeftPadding + extraRightPadding;

                int maximum = minWidth - Width;
                milestonesPanel.Width = minWidth;
                hScrollBar.Maximum = maximum < 0 ? 0 : maximum;

                if (hScrollBar.Maximum == 0)
                {
                    hScrollBar.Visible = false;
                }
                else
                {
                    hScrollBar.Visible = true;

                    // When both bars show, each range grows by the other bar's thickness, so
                    // content under the other bar can still be scrolled into view.
                    if (vScrollBar.Visible == true)
                    {
                        vScrollBar.Maximum += hScrollBar.Height;
                        hScrollBar.Maximum += vScrollBar.Width;
                    }
                }

                // Notifies the host after the horizontal range may have changed.
                RefreshHorizontalScroll?.Invoke();
            }
        }

        /// <summary>
        /// Computes the best fit scale in order to fit the sizes of the panels
        /// </summary>
        private void SetTimescaleZoom(int availableWidth)
        {
            // Keeps the tier and Size chosen by ZoomIn or ZoomOut. With no tasks or a zero-length
            // range the width stays the available width; otherwise it becomes the range's width at
            // the current scale and may exceed the available width, which brings up the horizontal
            // scroll bar.
            projectWidth = availableWidth;

            if (AllTasks.Count == 0 || (finishDate - startDate).Ticks == 0)
            {
                return;
            }
            
            projectWidth = CalculateEntireProjectWidth();
        }

        /// <summary>
        /// Tries each format from finest to coarsest and stops at the first that fits at Size 100;
        /// that call also stretches the Size to fill the width. If none fits, the last one tried
        /// stays set in mTimescale and projectWidth ends as the available width.
        /// </summary>
        private void SetTimescaleEntireProject(int availableWidth)
        {
            projectWidth = availableWidth;

            if (AllTasks.Count == 0 || (finishDate - startDate).Ticks == 0)
            {
                return;
            }

            foreach (TimescaleFormat tf in EntireProjectTimescaleFormats)
            {
                if (IsTimescaleWithinSpecifiedWidth(availableWidth, tf.Type, tf.UnitsCount, tf.Label) == true) break;
            }
        }

        /// <summary>
        /// Sets both tiers to the candidate. The range length is counted in groups of count units,
        /// rounded up: if UnitsDif returns 5 for a count of 2, unitsDif is 3. smallestUnitWidth is
        /// the pixel width for the label id at 100 percent.
        /// </summary>
        private bool IsTimescaleWithinSpecifiedWidth(int availableWidth, UnitsTypes type, int count, int id)
        {
            mTimescale.BottomTier.Label = id;
            mTimescale.BottomTier.Units = type;
            mTimescale.BottomTier.Count = count;
            mTimescale.MiddleTier.Label = id;
            mTimescale.MiddleTier.Units = type;
            mTimescale.MiddleTier.Count = count;

            //compute the width of the smallest unit
            int unitsDif = (int)Math.Ceiling((double)AlveTra.Gantt_Chart.GanttUnit.UnitsDif(startDate, finishDate, type) / (double)count);
            int smallestUnitWidth = mFile.DatePattern.GetIDSize(id);

            bool isZero = false;
            int division = 1;
            // For an hour-based range that yields zero units, division becomes the truncated
            // inverse of the hours: 0.25 h gives 4, 0.5 h gives 2, and anything between 0.5 and 1
            // h gives 1. unitsDif is forced to 1 so the divisions below stay non-zero, and
            // division is applied to the Size once it has been enlarged.
            if (unitsDif == 0 && type == UnitsTypes.Hours) //We want to prevent 100% scale to be drawn
            {
                double totalHours = finishDate.Subtract(startDate).TotalHours;
                division = (int)(1d / totalHours);
                isZero = true;
                unitsDif = 1;
            }

            mTimescale.Size = 100;

            projectWidth = CalculateEntireProjectWidth();

            // If the range fits at 100 percent, Size grows by the spare width as a share of one
            // unit-width per unit. With 800 available, 500 used, 10 units and 30 px per unit: 300
            // / 300 * 100 = 100, so Size becomes 200.
            if (availableWidth >= projectWidth)
            {
                int scaleFormat = (int)(((float)(availableWidth - projectWidth) / (float)(unitsDif * smallestUnitWidth)) * 100);
                mTimescale.Size += scaleFormat;

                if (isZero == true)
                {
                    mTimescale.Size *= division;
                }

                // Remeasures and, while the width is too wide, lowers Size by half the estimated
                // overshoot in percent, rounded up and at least 1. A 15 px overshoot at 300 px per
                // percent-step gives 5, so Size drops by 3. The loop ends once the width fits.
                do
                {
                    projectWidth = CalculateEntireProjectWidth();

                    if (projectWidth > availableWidth)
                    {
                        scaleFormat = (int)(((float)(projectWidth - availableWidth) / (float)(unitsDif * smallestUnitWidth)) * 100);

                        if (scaleFormat == 0)
                        {
                            scaleFormat = 1;
                        }
                        mTimescale.Size -= (int)Math.Ceiling(scaleFormat / 2d);
                    }

                } while (projectWidth > availableWidth);

                return true;

            }
            else
            {
                // The candidate is too wide even at 100 percent. The caller moves on to the next,
                // coarser format.
                projectWidth = availableWidth;
                return false;
            }
        }

        /// <summary>
        /// Gets the pixel step for the bottom tier at the current Size, then has the first task
        /// compute draw start and finish for the whole startDate to finishDate range. The width is
        /// finish minus start, truncated to an int. AllTasks must be non-empty, which each caller
        /// checks first.
        /// </summary>
        private int CalculateEntireProjectWidth()
        {
            int tm = 100;

            float step = AlveTra.Gantt_Chart.GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count, mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units && mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count, tm);

            ((Task)AllTasks[0]).SetDrawStartFinish(out double taskStart, out double taskFinish, startDate, finishDate, step, View);

            return (int)(taskFinish - taskStart);
        }

        /// <summary>
        /// Rebuilds the three task lists from AllTasks and assigns TimelineRow to each bar. Callout
        /// records that carry a stored TimelineOffset are saved by UniqueID first, so dragged
        /// callouts keep their positions and distances across the rebuild.
        /// </summary>
        private void CalculateRows()
        {
            List<Task> paintTasksInfo = new List<Task>();
            List<Task> ownedTasksInfo = new List<Task>();
            mainPanelTasks.Clear();

            //Jump the calculations thing if we have already computed this
            Dictionary<int, MilestoneInfo> lastMilestonesComputations = new Dictionary<int, MilestoneInfo>();
            foreach (MilestoneInfo task in milestonesInfo)
            {
                if (task.Task.TimelineOffset != null)
                {
                    // Dictionary.Add throws if two saved milestones share a UniqueID.
                    lastMilestonesComputations.Add(task.Task.UniqueID, task);
                }
            }

            milestonesInfo.Clear();
            milestonePanelTasks.Clear();

            //First loop to find all tasks within the timescale boundaries
            rows = 1;
            int milestones = 0;
            foreach (Task task in AllTasks)
            {
			    // Keeps tasks that touch the range widened by one day on each side. For a range
			    // starting 10 March 00:00, a task finishing 9 March 12:00 is kept, while one
			    // finishing on 8 March is skipped.
			    if ((DateTime)task.Finish < startDate.AddDays(-1) || (DateTime)task.Start > finishDate.AddDays(1))
			    {
				    continue;
			    }

                // Every kept task starts in row 1. Milestones never change row, because the row
                // loop below skips them.
                task.TimelineRow = 1;
                ownedTasksInfo.Add(task);

                if ((bool)task.Milestone)
                {
                    milestones++;

                    // Reuses the saved record, with its offsets and size, for a milestone that had
                    // been dragged. Other milestones get a fresh record that ComputeTasksSize
                    // fills on the next paint.
                    if (lastMilestonesComputations.TryGetValue(task.UniqueID, out MilestoneInfo milestoneInfo))
                    {
                        milestonesInfo.Add(lastMilestonesComputations[task.UniqueID]);
                    }
                    else
                    {
                        milestonesInfo.Add(new MilestoneInfo() { Task = task });
                    }

                    milestonePanelTasks.Add(task);
                }
                else
                {
                    mainPanelTasks.Add(task);
                }
            }
            lastMilestonesComputations.Clear();

            //Sort list by earlier start date
            ownedTasksInfo.Sort(CompareDateTasks);

            //Sort by UID
            milestonePanelTasks.Sort(new UIDComparer());
            // Both milestone lists are sorted by UniqueID so that index i refers to the same
            // milestone in each.
            milestonesInfo.Sort(new MilestoneInfoUIDComparer());

            //Second loop to find in which row each task is
            foreach (Task task in ownedTasksInfo)
            {
                foreach (Task pTask in paintTasksInfo)
                {
                    if ((bool)task.Milestone || (bool)pTask.Milestone)
                    {
                        continue;
                    }

                    if (task.Finish.Date > pTask.Start.Date && task.Start.Date < pTask.Finish.Date) //If it's overlapping in time
                    {
                        // Moves the task below any overlapping bar that sits in the same row or a
                        // lower one.
                        if (pTask.TimelineRow >= task.TimelineRow)
                        {
                            task.TimelineRow = pTask.TimelineRow + 1;

                            continue;
                        }
                    }
                    else
                    {
                        bool should = true;
                        //Check in all other tasks if it's overlapping time
                        foreach (Task paintedTask in paintTasksInfo.Reverse<Task>())
                        {
                            if ((bool)paintedTask.Milestone || pTask.TimelineRow != paintedTask.TimelineRow) continue;

                            if (task.Finish.Date > paintedTask.Start.Date && task.Start.Date < paintedTask.Finish.Date)
                            {
                                if (paintedTask.TimelineRow < task.TimelineRow)
                                {
                                    break;
                                }
                                else
                                {
                                    task.TimelineRow = paintedTask.TimelineRow + 1;
                                    break;
                                }
                            }
                            else
                            {
                                task.TimelineRow = paintedTask.TimelineRow;
                                should = false;

                                break;
                            }
                        }
                        // Once a free row is found, no further bars are compared for this task.
                        if (should == false) break;
                    }

                }

                paintTasksInfo.Add(task);

                if (task.TimelineRow > rows)
                {
                    rows = (int)task.TimelineRow;
                }
            }
            // rows ends one above the highest row used. OnPaint's (rows - 1) * 35 therefore gives
            // 35 px per used row.
            rows++;
        }

        /// <summary>
        /// Orders by the date part of Start only, so times on the same day are ignored, and then by
        /// UniqueID.
        /// </summary>
        private static int CompareDateTasks(Task x, Task y)
        {
            int compareStarts = x.Start.Date.CompareTo(y.Start.Date);
            if (compareStarts == 0)
            {
                return x.UniqueID.CompareTo(y.UniqueID);
            }

            return compareStarts;
        }

        /// <summary>
        /// Disposes the two fonts and clears the task and format lists. The remaining pens, brushes
        /// and string formats are only set to null.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (dateFont != null)
                {
                    dateFont.Dispose();
                    dateFont = null;
                }

                if (mainPanelTasks != null)
                {
                    mainPanelTasks.Clear();
                    mainPanelTasks = null;
                }

                if (milestonePanelTasks != null)
                {
                    milestonePanelTasks.Clear();
                    milestonePanelTasks = null;
                }

                if (borderPen != null)
                {
                    borderPen = null;
                }

                if (addTasksBrush != null)
                {
                    addTasksBrush = null;
                }

                if (addTasksFont != null)
                {
                    addTasksFont.Dispose();
                    addTasksFont = null;
                }

                if (addTasksStringFormat != null)
                {
                    addTasksStringFormat = null;
                }

                if (dateBrush != null)
                {
                    dateBrush = null;
                }

                if (dateFont != null)
                {
                    dateFont.Dispose();
                    dateFont = null;
                }

                if (dateStringFormat != null)
                {
                    dateStringFormat = null;
                }

                if (EntireProjectTimescaleFormats != null)
                {
                    EntireProjectTimescaleFormats.Clear();
                    EntireProjectTimescaleFormats = null;
                }

                if (ZoomTimescaleFormats != null)
                {
                    ZoomTimescaleFormats.Clear();
                    ZoomTimescaleFormats = null;
                }
            }
        }

        /// <summary>
        /// HasDataToPrint and HasPrintData both report whether there is at least one task.
        /// </summary>
        public bool HasDataToPrint { get { return AllTasks.Count > 0; } }

        public override bool HasPrintData()
        {
            return AllTasks.Count > 0;
        }

        /// <summary>
        /// Cancels the print job when there are no tasks. Otherwise it reserves 130 px for the
        /// legend and 30 px each for the header and footer.
        /// </summary>
        public override void PrintStart(object sender, PrintEventArgs e)
        {
            base.PrintStart(sender, e);

            if (AllTasks.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            PrintData.LegendHeight = 130;
            PrintData.HeaderHeight = 30;
            PrintData.FooterHeight = 30;
        }

        /// <summary>
        /// When only some pages are requested, the loop keeps starting new pages until the page
        /// count reaches FromPage, and it stops further pages once ToPage is reached. After the
        /// last page each remaining copy restarts printing: with Copies at 2 a second pass runs,
        /// and the next decrement reaches 0 and ends.
        /// </summary>
        public override void Print(object sender, PrintPageEventArgs e)
        {
            do
            {
                e.Graphics.Clear(Color.White);
                PrintData.PrintDirection = PrintUtility.PrintDirection.Horizontal;
                RectangleF r;
                PrintData.StartNewPage(e, out r);
                e.Graphics.DrawRectangle(Pens.Black, r.Left, r.Top, r.Width - 1, r.Height - 1);
                if (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages >= e.PageSettings.PrinterSettings.ToPage)
                    e.HasMorePages = false;
            } while (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages < e.PageSettings.PrinterSettings.FromPage);

            if (e.HasMorePages == false)
            {
                if (--ScreenControl.AditionalPrintData.Copies > 0)
                {
                    e.HasMorePages = true;
                    PrintStart(sender, new PrintEventArgs());
                }
            }
        }


        /// <summary>
        /// Draws one page. The start label is drawn only on page 0, shifted right by
        /// extraLeftPadding and placed below the timescale. The finish label is drawn only on the
        /// first-row page of the last column, 10 px past the container. The start label uses the
        /// startDate argument, while the chart uses the screen's own startDate property. Any
        /// exception while drawing is caught and discarded, leaving whatever was drawn so far.
        /// </summary>
        public void Print(AlveTra.PseudoDrawing.Graphics g, DateTime startDate, DateTime endDate, AlveTra.PseudoDrawing.PointF startPoint, float width, float height, int zoom, int pageIndex)
        {
            AlveTra.PseudoDrawing.PointF tmpPoint = startPoint;

            try
            {
                HPV_Solo.Screens.Print.PageInfoTimeline pi = (HPV_Solo.Screens.Print.PageInfoTimeline)TimelinePrintComputations.PagesInfo[pageIndex];

                if (pageIndex == 0)
                {
                    //Start Date
                    AlveTra.PseudoDrawing.PointF startDateStringLocation = new AlveTra.PseudoDrawing.PointF(tmpPoint.X + extraLeftPadding, tmpPoint.Y + timescalePanel.Height);
                    AlveTra.PseudoDrawing.SizeF startDateStringSize = new AlveTra.PseudoDrawing.SizeF((float)StartDateStringWidth, (float)StartDateStringHeight);
                    AlveTra.RectangleF startDateStringRectangle = new AlveTra.RectangleF(startDateStringLocation, startDateStringSize);
                    g.DrawString(Global.app.Lang.ValueForKey("kTaskFieldColumn_Start") + "\r\n" + startDate.ToString(dateFormat), dateFont, dateBrush, startDateStringRectangle, dateStringFormat, 0, false);
                }

                PDrawContainer(g, tmpPoint, pi.ContainerWidth, pi.ContainerHeight, this.startDate, pi.RowIndex, pi.ColumnIndex, width, height);

                if (pi.RowIndex == 0 && pi.ColumnIndex == TimelinePrintComputations.NumberOfColumns-1)
                {
                    //Finish Date
                    AlveTra.PseudoDrawing.PointF finishDateStringLocation = new AlveTra.PseudoDrawing.PointF(tmpPoint.X + pi.ContainerWidth + 10.0f, tmpPoint.Y + timescalePanel.Height);
                    AlveTra.PseudoDrawing.SizeF finishDateStringSize = new AlveTra.PseudoDrawing.SizeF((float)FinishDateStringWidth, (float)FinishDateStringHeight);
                    AlveTra.RectangleF finishDateStringRectangle = new AlveTra.RectangleF(finishDateStringLocation, finishDateStringSize);

                    g.DrawString(Global.app.Lang.ValueForKey("kTaskFieldColumn_Finish") + "\r\n" + finishDate.ToString(dateFormat), dateFont, dateBrush, finishDateStringRectangle, null, 0, false);
                }

            }
            catch (Exception) { }

        }
        /// <summary>
        /// Draws the network legend for this view into the given rectangle.
        /// </summary>
        public override void PrintLegend(PrintPageEventArgs e, RectangleF Where)
        {
            PrintUtility.DrawNetworkLegend(e.Graphics, Where, View, Global.HPPMode);
            
        }
        /// <summary>
        /// Places the legend directly above the footer. With a bottom margin at 1000, a 30 px
        /// footer and a 130 px legend, its top is at 840.
        /// </summary>
        public override void PrintLegendPage(object sender, PrintPageEventArgs e)
        {
            RectangleF legend = (RectangleF)new Rectangle(e.MarginBounds.Left, e.MarginBounds.Bottom - PrintData.FooterHeight - PrintData.LegendHeight, e.MarginBounds.Width, (float)PrintData.LegendHeight);
            PrintUtility.DrawNetworkLegend(e.Graphics, legend, View, Global.HPPMode);
        }

        public override void PrintEnd(object sender, PrintEventArgs e)
        {
            base.PrintEnd(sender, e);
        }

        /// <summary>
        /// Draws this page's slice of a chart laid out in one continuous coordinate space. The
        /// start point moves left by pageColumn * pageWidth and up by pageRow * pageHeight, then
        /// right again by the start label width plus 5 plus extraLeftPadding. With a 700 px page,
        /// column 2, a 60 px label and no extra, the net shift is 1400 - 65 = 1335 px left.
        /// </summary>
        private void PDrawContainer(AlveTra.PseudoDrawing.Graphics g, AlveTra.PseudoDrawing.PointF startPoint, float width, float height, DateTime _startDate, int pageRow, int pageColumn, float pageWidth, float pageHeight)
        {
            AlveTra.PseudoDrawing.Point scrollShiftPoint = new Point(100, 100);
            AlveTra.PseudoDrawing.PointF originalStartPoint = new AlveTra.PseudoDrawing.PointF(startPoint.X + 1, startPoint.Y); //"+1" makes it pretty

            startPoint.X -= (((float)pageColumn) * pageWidth) - StartDateStringWidth - 5 - extraLeftPadding;
            startPoint.Y -= (((float)pageRow) * pageHeight);

            // The first milestone pass uses an empty clip, so it draws nothing visible but
            // positions the markers for this page. The loop that follows then moves each dragged
            // callout to its marker using the stored distances.
            g.Clip = new AlveTra.Rectangle(0, 0, 0, 0);
            milestonesPanel.mGantt.Print(g, new AlveTra.PseudoDrawing.PointF(startPoint.X, startPoint.Y + mainPanel.Height + timescalePanel.Height), (new AlveTra.PseudoDrawing.SizeF((float)milestonesPanel.Size.Width, (float)milestonesPanel.Size.Height)), scrollShiftPoint, milestonesPanel.mGantt.mStart, -1);

            for (int i = 0; i < milestonesInfo.Count; i++)
            {
                MilestoneInfo task = milestonesInfo[i];

                if (task.Task.TimelineOffset != null)
                {
                    int x, y;

                    x = task.Task.DrawOffset.X + task.Task.DrawStart - task.DistanceOriginOffsetX;
                    y = task.Task.DrawOffset.Y - task.DistanceOriginOffsetY;

                    task.Task.TimelineOffset = new MPPPoint(x, y);

                    milestonesInfo[i] = task;
                }
            }

            // Clips the bar drawing to the page, one pixel narrower than the page width.
            g.Clip = new AlveTra.Rectangle(new AlveTra.PseudoDrawing.Point((int)originalStartPoint.X, (int)originalStartPoint.Y), new AlveTra.PseudoDrawing.Size((int)pageWidth - 1, (int)pageHeight));

            // On the first-row page of the last column, the clip bounds use the full container
            // width instead of the page width.
            if (pageColumn == TimelinePrintComputations.NumberOfColumns - 1 && pageRow == 0)
            {
                g.ClipBounds = new AlveTra.Rectangle(new AlveTra.PseudoDrawing.Point((int)originalStartPoint.X, (int)originalStartPoint.Y), new AlveTra.PseudoDrawing.Size((int)width, (int)pageHeight));
            }

            // The bar panel is printed with a height that includes the timescale, so the header is
            // printed above the bars.
            mainPanel.mGantt.Print(g, startPoint, new AlveTra.PseudoDrawing.SizeF((float)mainPanel.Width, (float)(mainPanel.Height + timescalePanel.Height)), scrollShiftPoint, _startDate, -1);
            g.Clip = new AlveTra.Rectangle(new AlveTra.PseudoDrawing.Point((int)originalStartPoint.X, (int)originalStartPoint.Y), new AlveTra.PseudoDrawing.Size((int)pageWidth - 1, (int)pageHeight)); // the last page's bounds end the timescale and bars, not the callouts and the Finish label

            //Draw Main Panel border. Without it, it was buggy for showing when a task in between panels
            g.DrawRectangle(borderPen, new Rectangle(startPoint.X, startPoint.Y + timescalePanel.Height, (float)mainPanel.Width, (float)mainPanel.Height));

            // The second milestone pass draws the callouts visibly, at the positions set by the
            // loop above.
            milestonesPanel.mGantt.Print(g, new AlveTra.PseudoDrawing.PointF(startPoint.X, startPoint.Y + mainPanel.Height + timescalePanel.Height), (new AlveTra.PseudoDrawing.SizeF(milestonesPanel.Size.Width, (float)milestonesPanel.Size.Height)), scrollShiftPoint, milestonesPanel.mGantt.mStart, -1);
        }

        /// <summary>
        /// Built on first access and then cached. The useful page area is adjusted by
        /// ScreenControl.PrintStart. The date range is the project's earliest start to its finish
        /// for an entire-project page setup, and otherwise the page setup's own range. The cache is
        /// cleared by ResetPagesCounters, and assigning a new value disposes the old one.
        /// </summary>
        private HPV_Solo.Screens.Print.TimelinePrintComputations _TimelinePrintComputations;
        public HPV_Solo.Screens.Print.TimelinePrintComputations TimelinePrintComputations
        {
            get
            {
                if (_TimelinePrintComputations == null)
                {
                    var pSize = PrintEngine.GetUsefulAreaOfThePage(PageSettings.GetPrinterSettings().DefaultPageSettings).Size;
                    ScreenControl.PrintStart(this as ScreenControl, ref pSize);
                    DateTime start = mFile.PageSetupTimescaleType == PageSetupTimescaleType.EntireProject ? mFile.EarliestStart : mFile.PageSetupTimescaleDateRangeStart;
                    DateTime end = mFile.PageSetupTimescaleType == PageSetupTimescaleType.EntireProject ? mFile.ProjectHeader.FinishDate : mFile.PageSetupTimescaleDateRangeFinish;
                    _TimelinePrintComputations = new HPV_Solo.Screens.Print.TimelinePrintComputations(this, pSize, start, end);
                    _TimelinePrintComputations.Compute();
                }
                return _TimelinePrintComputations;
            }
            set
            {
                if (_TimelinePrintComputations != null)
                    _TimelinePrintComputations.Dispose();

                _TimelinePrintComputations = value;
            }
        }

        #region IPrintable


        /// <summary>
        /// Clears the cached page computations, then runs OnPaint on a measuring graphics so that
        /// sizes, rows and callout positions are current before pages are computed.
        /// </summary>
        void IPrintable.PrintStart(RectangleF UsefullPageSize)
        {
            ResetPagesCounters();

            using (var i = new AlveTra.PseudoDrawing.Bitmap(1, 1))
                using(var g = AlveTra.PseudoDrawing.Measurement.Graphics)
            {
                OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, Width, Height))); // lays the timeline out as the screen does: sizes, timescale, rows
            }
            
        }

        /// <summary>
        /// Clears the cached page computations so the next print job recomputes them.
        /// </summary>
        void IPrintable.PrintEnd()
        {
            ResetPagesCounters();
        }

        /// <summary>
        /// Reading this, NumberOfRows or NumberOfPages builds the page computations if they are not
        /// cached yet.
        /// </summary>
        public int NumberOfColumns { get { return TimelinePrintComputations.NumberOfColumns; } }

        #region IPrintable Members

        /// <summary>
        /// Disposes and clears the cache, so the next access recomputes it from the current page
        /// settings and layout.
        /// </summary>
        public void ResetPagesCounters()
        {

            if (_TimelinePrintComputations != null)
                _TimelinePrintComputations.Dispose();
            _TimelinePrintComputations = null;
        }

        /// <summary>
        /// The printed name is the project tab from the file's header.
        /// </summary>
        string IPrintable.Name
        {
            get { return mFile.ProjectHeader.ProjectTab; }
        }

        /// <summary>
        /// Runs the shared page setup first, then lets the computations draw page index.
        /// </summary>
        void IPrintable.PrintPage(AlveTra.PrintPageEventArgs e, int index)
        {
            ScreenControl.PrintPage(this as ScreenControl, ref e, this as IPrintable, index);
            TimelinePrintComputations.PrintPage(e, index);
        }

        public int NumberOfRows { get { return TimelinePrintComputations.NumberOfRows; } }

        /// <summary>
        /// Each page entry is cast to PageInfoTimeline; index must be within the range of
        /// PagesInfo.
        /// </summary>
        public bool IsPageBlank(int index)
        {
            return ((HPV_Solo.Screens.Print.PageInfoTimeline)TimelinePrintComputations.PagesInfo[index]).IsBlank;
        }

        /// <summary>
        /// Marks a page as blank in the cached page computations.
        /// </summary>
        public void SetPageIsBlank(int index)
        {
            ((HPV_Solo.Screens.Print.PageInfoTimeline)TimelinePrintComputations.PagesInfo[index]).IsBlank = true;
        }

        /// <summary>
        /// Returns the default page settings of the printer settings each time it is read.
        /// </summary>
        AlveTra.PageSettings IPrintable.PageSettings
        {
            get { return PageSettings.GetPrinterSettings().DefaultPageSettings; }
        }

        /// <summary>
        /// Total page count taken from the cached page computations.
        /// </summary>
        public int NumberOfPages
        {
            get { return TimelinePrintComputations.NumberOfPages; }
        }

        #endregion

        #endregion
    }
}
