/*
 * Shows a project's tasks as bars under a timescale, scrolls them in time and in rows, and turns
 * mouse drags on the bars into edits of task fields. Init builds a Gantt for the bars and a
 * DrawHeader for the labels over two PanelDB panels, from the file, the view and the view's task
 * list; with no file or view, the tasks panel draws only a background. Date is the first shown
 * date, aligned to a bottom-tier label, and SetDate passes it to the chart, its background, the
 * header and the view. The scroll bar's value counts bottom-tier labels from mStart, so Date and
 * the value must change together. A drag runs from panelTasks_MouseDown, which picks the task and
 * the action, through panelTasks_MouseMove, which sets the preview rectangles on the Gantt, to
 * panelTasks_MouseUp, which clears the drag and lets DropBar write the change through SetField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;

namespace AlveTra.Gantt_Chart
{
    /// <summary>
    /// The chart side of a Gantt chart view: the timescale header over the bars, drawn through Gantt on two PanelDB,
    /// scrolled in time by its own scroll bar and in rows with the grid beside it, and edited by dragging the bars.
    /// </summary>
    public class GanttControl : UserControl, IDisposable
    {
        /// <summary>
        /// The owning screen: its IsLower picks the lower timescale, and it receives the
        /// highlighted row and the refresh after an edit.
        /// </summary>
        public ScreenControl Screen;

        // Gantt chart drawing area
        public Gantt gantt;

        // Grid beside the chart
        public GridControl.GridControl linkedGrid;

        /// <summary>
        /// Draws the timescale labels into panelHeader; rebuilt by each Init with a file and a
        /// view.
        /// </summary>
        public DrawHeader mHeader;
        /// <summary>
        /// The view's Timescale, or its LowerTimescale on a lower screen; every scroll, range and
        /// zoom step is counted in its bottom tier.
        /// </summary>
        public Timescale mTimescale;
        public HScrollBarAdv hScrollBar;
        public PanelDB panelHeader;
        public PanelDB panelTasks;
        public int ZoomX = 100;
        /// <summary>
        /// When false, Expand and Collapse update the chart's rows without repainting it.
        /// </summary>
        public bool AllowExpandCollapseInvalidate = true;

        /// <summary>Shows the zoom dialog: returns the units to scroll to after it, or int.MinValue when cancelled.</summary>
        public Func<Timescale, MPPDatePattern, ArrayList, DateTime, DateTime, int, bool, int> ShowZoomGantt;
        /// <summary>Shows the progress lines, layout and gridlines dialogs of the view.</summary>
        public Action<ViewData> ShowProgressLinesDialog, ShowLayoutDialog, ShowGridlinesDialog;

        MPPFile mFile;
        ViewData mView;
        ArrayList AllTasks = new ArrayList();
        /// <summary>
        /// Date is the first date shown; mStart and mFinish are the project's span aligned to
        /// bottom-tier labels, and scroll values are counted from mStart.
        /// </summary>
        DateTime Date, mStart, mFinish;
        /// <summary>
        /// Kept while there is no chart, so that Init can apply it again.
        /// </summary>
        int mHighlight = -1;
        /// <summary>
        /// The task being dragged; set only between a left-button press on a non-summary bar in
        /// HPPMode and the button's release.
        /// </summary>
        Task mDragTask;

        /// <summary>
        /// Gives the cursor for each drag action; looking up an action that is not a key here would
        /// throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<Gantt.BarAction, Cursor> ActionCursors = new Dictionary<Gantt.BarAction, Cursor>() {
            { Gantt.BarAction.DEFAULT, Cursors.Default }, { Gantt.BarAction.LINKING, CustomCursors.Linking }, { Gantt.BarAction.MOVE, CustomCursors.CursorMove },
            { Gantt.BarAction.MOVING, CustomCursors.Moving }, { Gantt.BarAction.PROGRESS, CustomCursors.Progress }, { Gantt.BarAction.RESIZE, CustomCursors.Resize }, { Gantt.BarAction.SPLIT, CustomCursors.Split } };

        public GanttControl(ScreenControl _Screen)
        {
            Screen = _Screen;
            // InitializeComponent must come first, because Init(null, null) touches the panels to
            // leave the chart empty with a background.
            InitializeComponent();
            Init(null, null);
        }

        /// <summary>
        /// Makes the scroll bar and both panels children of this control and routes the tasks
        /// panel's mouse events to the drag handlers.
        /// </summary>
        void InitializeComponent()
        {
            hScrollBar = new HScrollBarAdv();
            panelTasks = new PanelDB();
            panelHeader = new PanelDB();
            hScrollBar.Name = "hScrollBar";
            hScrollBar.Parent = panelTasks.Parent = panelHeader.Parent = this;
            hScrollBar.Scroll += new ScrollEventHandler(hScrollBar_Scroll);
            panelTasks.Name = "panelTasks";
            panelHeader.Name = "panelHeader";
            panelTasks.MouseDown += panelTasks_MouseDown;
            panelTasks.MouseMove += panelTasks_MouseMove;
            panelTasks.MouseUp += panelTasks_MouseUp;
            panelTasks.DoubleClick += panelTasks_DoubleClick;
            Resize += new EventHandler(GanttControl_Resize);
            Size = new Size(320, 329);
        }

        #region Properties
        public MPPFile File
        {
            get { return mFile; }
            // Only stores the file; the chart is rebuilt by Init, not by this setter.
            set { mFile = value; }
        }

        /// <summary>The visible row highlighted in the chart, -1 for none.</summary>
        public int Highlight
        {
            get { return mHighlight; }
            set
            {
                mHighlight = value;
                if (gantt != null)
                {
                    // The stored value is a visible row; the chart needs the row's real index,
                    // which RealIndexForCollapsedWithIndexField works out from the collapsed rows.
                    gantt.Highlight = value < 0 ? -1 : gantt.RealIndexForCollapsedWithIndexField(value);
                    panelTasks.Invalidate(true);
                }
            }
        }

        /// <summary>The first visible row of the chart.</summary>
        public int vScroll
        {
            // 0 without a chart; the setter does nothing then, and it does not repaint, unlike
            // ScrollVTo.
            get { return gantt == null ? 0 : gantt.vScroll; }
            set
            {
                if (gantt != null)
                {
                    gantt.vScroll = value;
                }
            }
        }
        #endregion

        #region Init
        public void Init(MPPFile mppFile, ViewData View)
        {
            // A null view gives an empty task list.
            Init(mppFile, View, View == null ? new ArrayList() : View.GetAllTasks());
        }

        /// <summary>
        /// Items become the chart's rows; TaskAt reads them with the same index as the chart's
        /// mCollapsed list.
        /// </summary>
        public void Init(MPPFile mppFile, ViewData View, ArrayList Items)
        {
            mFile = mppFile;
            mView = View;
            AllTasks = Items;
            // Without both a file and a view there is no chart or header, and the tasks panel
            // draws only a background.
            if (mFile == null || mView == null)
            {
                gantt = null;
                mHeader = null;
                panelHeader.mDraw = null;
                panelTasks.mGantt = null;
                panelTasks.mDraw = new DrawBackground();
                return;
            }
            mTimescale = Screen.IsLower ? mView.LowerTimescale : mView.Timescale;
            // The header's height comes from the timescale just chosen, so the panels are laid out
            // again.
            GanttControl_Resize(this, EventArgs.Empty);
            // The range comes first: the shown date starts at the aligned project start.
            SetRange();
            Date = mStart;

            gantt = new Gantt(mFile, mView, panelTasks, AllTasks, Screen);
            gantt.linkedGrid = linkedGrid;
            gantt.mDrawBack.parentIsLowerView = Screen.IsLower;
            mHeader = new DrawHeader(mView, mTimescale, Date, mFile.EarliestStart, mFile.ProjectHeader.FinishDate, mFile.DatePattern, panelHeader, -1);
            panelHeader.mDraw = mHeader;
            panelTasks.mDraw = gantt.mDrawBack;
            panelTasks.mGantt = gantt;
            // SetDate gives the new chart its start and its Step, the property applies the kept
            // highlight again, and SetHorizontal fits the scroll bar to the new range.
            SetDate();
            Highlight = mHighlight;
            SetHorizontal();
        }

        /// <summary>The tasks were changed: the chart draws them again, from the view's tasks when there are new ones.</summary>
        public void RefreshItems(bool newItems)
        {
            if (gantt != null)
            {
                if (newItems)
                {
                    // Init moves the chart back to the project's start and its first row, so the
                    // shown date and the first row are saved and restored.
                    DateTime date = Date;
                    int scroll = vScroll;
                    Init(mFile, mView);
                    SetHorizontal(date);
                    vScroll = scroll;
                }
            }
            // Repaints even when there is no chart, so the background is drawn again.
            panelHeader.Invalidate(true);
            panelTasks.Invalidate(true);
        }

        void GanttControl_Resize(object sender, EventArgs e)
        {
            // With no timescale yet the header is 34 px high. Example: Height 329 with a timescale
            // 40 px high gives a header of 40, tasks from 40 with a height of 273, and a 16 px
            // scroll bar at 313.
            int header = mTimescale == null ? 34 : mTimescale.Height;
            panelHeader.Bounds = new Rectangle(0, 0, Width, header);
            panelTasks.Bounds = new Rectangle(0, header, Width, Math.Max(0, Height - header - 16));
            hScrollBar.Bounds = new Rectangle(0, Math.Max(0, Height - 16), Width, 16);
            panelHeader.Invalidate(true);
            panelTasks.Invalidate(true);
        }

        /// <summary>Paints the timescale header and the bars, each in its place, with the host's Graphics.</summary>
        public override void OnPaint(AlveTra.PaintEventArgs e)
        {
            // Each panel paints in its own coordinates: the Graphics is moved to the panel's
            // corner and clipped to its size, then restored so the next panel starts from the
            // host's transform.
            foreach (PanelDB panel in new[] { panelHeader, panelTasks })
            {
                e.Graphics.Save();
                e.Graphics.TranslateTransform(panel.Left, panel.Top);
                e.Graphics.SetClip(new RectangleF(0, 0, panel.Width, panel.Height));
                panel.OnPaint(new AlveTra.PaintEventArgs(e.Graphics, new Rectangle(0, 0, panel.Width, panel.Height)));
                e.Graphics.Restore();
            }
            base.OnPaint(e);
        }
        #endregion

        #region Rows: collapse, expand, highlight, vertical scroll
        public void NumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows)
        {
            if (gantt != null)
            {
                gantt.NumberOfRowsForRowChanged(RowRealIndex, NewNumberOfRows);
                panelTasks.Invalidate(true);
            }
        }

        public void Expand(int index, int count)
        {
            if (gantt != null)
            {
                gantt.Expand(index, count);
                if (AllowExpandCollapseInvalidate)
                {
                    panelTasks.Invalidate(true);
                }
            }
        }

        public void Collapse(int index, int count)
        {
            if (gantt != null)
            {
                gantt.Collapse(index, count);
                if (AllowExpandCollapseInvalidate)
                {
                    panelTasks.Invalidate(true);
                }
            }
        }

        /// <summary>The mouse is over a row of the grid or of the chart: e.HighlightedRow is that row's index.</summary>
        public void HighlightEventHandler(object sender, HighlightEventArgs e)
        {
            // Repaints only when the row changes; the row is passed to the chart as given, without
            // the conversion the Highlight property does.
            if (gantt != null && gantt.Highlight != e.HighlightedRow)
            {
                gantt.Highlight = e.HighlightedRow;
                panelTasks.Invalidate(true);
            }
        }

        public void ScrollVTo(int index)
        {
            if (gantt != null)
            {
                gantt.vScroll = index;
                panelTasks.Invalidate(true);
            }
        }
        #endregion

        /// <summary>The chart's span: the project's start and finish, set to whole units of the bottom tier.</summary>
        void SetRange()
        {
            // Both ends are aligned to bottom-tier labels; the finish is counted from the aligned
            // start.
            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
        }

        #region Horizontal scroll
        void hScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollHTo(e.NewValue);
            // In a split window, moving this scroll bar on another screen than the upper one moves
            // the upper view's timescale to the same value.
            if (Global.app != null && Global.app.IsWindowSplit && Global.app.upperView != Screen)
            {
                Global.app.upperView.ScrollTimescaleTo(e.NewValue);
            }
        }

        public void ScrollLeft()
        {
            ScrollHTo(hScrollBar.Value - 1);
        }

        public void ScrollRight()
        {
            ScrollHTo(hScrollBar.Value + 1);
        }

        /// <summary>Scrolls to a position of the scroll bar: one step is one label of the bottom tier.</summary>
        public void ScrollHTo(int NewValue)
        {
            // The highest value allowed is Maximum - LargeChange + 1. Example: Minimum -5, Maximum
            // 60, LargeChange 10 allow -5 to 51; values outside are ignored.
            if (mTimescale == null || NewValue < hScrollBar.Minimum || NewValue > hScrollBar.Maximum - hScrollBar.LargeChange + 1)
            {
                return;
            }
            // Date moves by the change of value, in labels of Count units each. Example: a bottom
            // tier of 2 days and a value going from 3 to 5 move Date 4 days later.
            Date = GanttUnit.AddUnit(Date, mTimescale.BottomTier.Units, (NewValue - hScrollBar.Value) * mTimescale.BottomTier.Count);
            hScrollBar.Value = NewValue;
            SetDate();
        }

        /// <summary>Scrolls so that the chart starts at the bottom tier's label holding the date.</summary>
        public void ScrollHTo(DateTime mDate)
        {
            SetHorizontal(mDate);
        }

        public void SetHorizontal(DateTime mDate)
        {
            if (mTimescale == null || mFile == null)
            {
                return;
            }
            // The date is aligned to the start of the bottom-tier label holding it.
            Date = GanttUnit.SetStartCount(mDate, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            SetDate();
            SetHorizontal();
        }

        /// <summary>Sets the scroll bar's range (the project, five labels before, some after, and the shown date) and its value from the shown date.</summary>
        public void SetHorizontal()
        {
            if (mTimescale == null || mFile == null)
            {
                return;
            }
            // The number of labels from the project's start to the shown date.
            int value = GanttUnit.UnitsDifCount(mStart, Date, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
            // The range begins at most five labels before the project, and further back when the
            // shown date is earlier.
            hScrollBar.Minimum = Math.Min(-5, value);
            // The last value reachable is max(span + 9, value) + 1. Example: a project 20 labels
            // long gives 30, ten labels past its start's count of 20.
            hScrollBar.Maximum = Math.Max(GanttUnit.UnitsDifCount(mStart, mFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count) + 9, value) + hScrollBar.LargeChange;
            hScrollBar.Value = value;
        }

        /// <summary>The chart, its background and its header start at Date.</summary>
        void SetDate()
        {
            if (gantt != null)
            {
                // DropBar divides drag distances by Step and adds whole Steps to mDate to find the
                // split's start.
                gantt.mDate = gantt.mStart = Date;
                gantt.mDrawBack.SetDate(Date);
                gantt.Step = GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count, false, 100);
            }
            if (mHeader != null)
            {
                mHeader.SetDate(Date);
            }
            if (mView != null)
            {
                // The view keeps the shown date.
                mView.ScrollDate = Date;
            }
            panelHeader.Invalidate(true);
            panelTasks.Invalidate(true);
        }
        #endregion

        #region Zoom
        /// <summary>Shorter units: each tier one unit smaller.</summary>
        public void ZoomIn()
        {
            if (!ZoomInState())
            {
                return;
            }
            ChangeUnits(-1);
        }

        /// <summary>Longer units: each tier one unit larger.</summary>
        public void ZoomOut()
        {
            if (!ZoomOutState())
            {
                return;
            }
            ChangeUnits(1);
        }

        public bool ZoomInState()
        {
            // Minute is the shortest unit, so zooming in stops there; zooming out stops at Year.
            return mTimescale != null && mTimescale.BottomTier.Units > UnitsTypes.Minute;
        }

        public bool ZoomOutState()
        {
            return mTimescale != null && mTimescale.BottomTier.Units < UnitsTypes.Year;
        }

        void ChangeUnits(int by)
        {
            DateTime date = Date;
            TimescaleTier[] tiers = { mTimescale.BottomTier, mTimescale.MiddleTier, mTimescale.TopTier };
            for (int i = 0; i < tiers.Length; i++)
            {
                // Each tier moves one unit in the same direction; a tier landing on TenDays moves
                // one more, so TenDays is never chosen here.
                int units = (int)tiers[i].Units + by;
                if (units == (int)UnitsTypes.TenDays)
                {
                    units += by;
                }
                // Kept between Minute and Year; the count goes back to 1 and the label to the
                // default for the tier (1 bottom, 2 middle, 3 top).
                tiers[i].Units = (UnitsTypes)Math.Max((int)UnitsTypes.Minute, Math.Min((int)UnitsTypes.Year, units));
                tiers[i].Count = 1;
                tiers[i].Label = mFile.DatePattern.GetTimescaleDefaultID(i + 1, tiers[i].Units);
            }
            // The units changed, so the range is aligned again and the saved date is aligned to
            // the new bottom unit.
            SetRange();
            SetHorizontal(date);
        }

        /// <summary>The zoom dialog: the host shows it and says how many units to scroll to.</summary>
        public void Zoom(ArrayList mSelectedItems)
        {
            if (mFile == null || ShowZoomGantt == null)
            {
                return;
            }
            int newZoom = ShowZoomGantt(mTimescale, mFile.DatePattern, mSelectedItems, mFile.EarliestStart, mFile.ProjectHeader.FinishDate, panelHeader.Width, false);
            // int.MinValue means the dialog was cancelled and nothing changes.
            if (newZoom != int.MinValue)
            {
                // The dialog may have changed the timescale, so the range is recomputed; the chart
                // then starts newZoom bottom-tier units after the project start.
                SetRange();
                SetHorizontal(GanttUnit.AddUnit(mStart, mTimescale.BottomTier.Units, newZoom));
                Screen.SetLowerTimescale(true);
            }
        }

        /// <summary>The x zoom (10..100) at which the dates fit on the pages: the first page mFirstWidth wide, the others mOthersWidth.</summary>
        public int ZoomFit(DateTime mStart, DateTime mFinish, float mFirstWidth, float mOthersWidth, int mPages)
        {
            // The parameters hide the fields of the same names; the fields are reached through
            // this.
            DateTime NewStart, NewFinish;
            // With both dates DateTime.MinValue, the span is the project's range widened by one
            // label on each side.
            if (mStart != DateTime.MinValue || mFinish != DateTime.MinValue)
            {
                NewStart = GanttUnit.SetStartCount(mStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                NewFinish = GanttUnit.SetFinishCount(NewStart, mFinish, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
            }
            else
            {
                NewStart = GanttUnit.AddUnit(this.mStart, mTimescale.BottomTier.Units, -mTimescale.BottomTier.Count);
                NewFinish = GanttUnit.AddUnit(this.mFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
            }
            int units = GanttUnit.UnitsDifCount(NewStart, NewFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
            // Tries zooms from 100 down and returns the first at which the pages hold more than
            // units + 1 labels. Example: first page 800, others 1000, 2 pages and a label 20 wide
            // hold 40 + 50 = 90 labels, which fit a span of up to 88 labels.
            for (int zoom = 100; zoom >= 10; zoom--)
            {
                float size = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, zoom);
                if (mFirstWidth / size + (mPages - 1) * (mOthersWidth / size) > units + 1)
                {
                    return zoom;
                }
            }
            // No zoom from 100 to 10 fits; the smallest is returned.
            return 10;
        }
        #endregion

        #region Dialogs of the view
        public void ShowProgressLines()
        {
            ShowDialog(ShowProgressLinesDialog);
        }

        public void ShowLayout()
        {
            ShowDialog(ShowLayoutDialog);
        }

        public void ShowGridlines()
        {
            ShowDialog(ShowGridlinesDialog);
        }

        /// <summary>The host edits the view's settings in its dialog; then the chart draws them.</summary>
        void ShowDialog(Action<ViewData> dialog)
        {
            if (mView != null && dialog != null)
            {
                dialog(mView);
                // Passing false only repaints: the tasks stay the same.
                RefreshItems(false);
            }
        }
        #endregion

        #region Printing
        public bool Print(Graphics g, PointF startPoint, int startTask, int tasksCount, int pWidth, int pHeight, DateTime DateFrom, DateTime DateTo, Point Zoom, int HeaderHeight100Percent)
        {
            // Nothing is printed without a chart.
            return gantt != null && gantt.Print(g, startPoint, startTask, tasksCount, pWidth, pHeight, DateFrom, DateTo, Zoom, HeaderHeight100Percent);
        }

        public void SetPrintStart()
        {
            if (gantt != null)
            {
                // Set before a print run starts.
                gantt.mPrevLine = -1;
            }
        }

        public void SetPrintRange(bool mRange, int mStart, int mFinish)
        {
            if (gantt != null)
            {
                gantt.mPrintStartTask = mRange ? mStart : 0;
                // Without a range, every task is printed.
                gantt.mPrintFinishTask = mRange ? mFinish : AllTasks.Count;
            }
        }
        #endregion

        #region Mouse: highlight and drags
        /// <summary>
        /// The squared distance, with no square root; compare it with squared limits.
        /// </summary>
        public static float DistancePow(float x1, float y1, int x2, int y2)
        {
            return (float)(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
        }

        /// <summary>The mouse over the control: passed on to the bars' panel, in its coordinates.</summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The tasks panel sits under the header, so the point is moved into its coordinates.
            panelTasks.OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X - panelTasks.Left, e.Y - panelTasks.Top, e.Delta));
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            panelTasks.OnMouseMove(new MouseEventArgs(e.Button, e.Clicks, e.X - panelTasks.Left, e.Y - panelTasks.Top, e.Delta));
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            panelTasks.OnMouseUp(new MouseEventArgs(e.Button, e.Clicks, e.X - panelTasks.Left, e.Y - panelTasks.Top, e.Delta));
        }

        /// <summary>The next drag on a bar splits its task.</summary>
        public void StartSplit()
        {
            // Splitting is only in HPPMode; while isSplitting is set, ActionAt returns SPLIT for
            // any bar.
            if (gantt != null && Global.HPPMode)
            {
                gantt.isSplitting = true;
                Cursor = ActionCursors[Gantt.BarAction.SPLIT];
            }
        }

        /// <summary>The bar of a task, as last drawn (milestones as wide as high).</summary>
        static Rectangle BarOf(Task task)
        {
            // The Draw fields hold where the bar was last drawn. A bar narrower than it is high
            // becomes a square centred on DrawStart. Example: DrawStart 100, DrawFinish 100,
            // DrawHeight 12 give a 12 by 12 square from offset + 94.
            int width = task.DrawFinish - task.DrawStart;
            if (width < task.DrawHeight)
            {
                return new Rectangle(task.DrawOffset.X + task.DrawStart - task.DrawHeight / 2, task.DrawOffset.Y, task.DrawHeight, task.DrawHeight);
            }
            return new Rectangle(task.DrawOffset.X + task.DrawStart, task.DrawOffset.Y, width, task.DrawHeight);
        }

        /// <summary>The task whose bar is at the point, or null.</summary>
        Task TaskAt(Point p)
        {
            if (gantt == null)
            {
                return null;
            }
            // The first task in list order whose bar holds the point wins; null tasks, rows whose
            // mCollapsed entry has a Level other than 0, and tasks with no drawn height are
            // skipped.
            for (int i = 0; i < AllTasks.Count; i++)
            {
                Task task = AllTasks[i] as Task;
                if (task != null && !task.IsNull && gantt.mCollapsed[i].Level == 0 && task.DrawHeight > 0)
                {
                    Rectangle bar = BarOf(task);
                    // The bar is 3 px wider on each side, so that its ends can be grabbed.
                    if (p.X >= bar.X - 3 && p.X <= bar.Right + 3 && p.Y >= bar.Y && p.Y <= bar.Bottom)
                    {
                        return task;
                    }
                }
            }
            return null;
        }

        /// <summary>The x of the end of a task's progress on its bar.</summary>
        static int ProgressX(Task task)
        {
            Rectangle bar = BarOf(task);
            // Example: a bar from x 50, 200 wide, at 25% gives 100.
            return bar.X + (int)(bar.Width * (double)task.PercentComplete.Percent / 100);
        }

        /// <summary>What a drag from the point on the task's bar does: resize at its end, progress at the end of its progress, else move.</summary>
        Gantt.BarAction ActionAt(Task task, Point p)
        {
            // The order of the checks sets priority: at 100% the progress end is at the bar's end,
            // and resize wins there. Milestones can only be moved.
            if (gantt.isSplitting)
            {
                return Gantt.BarAction.SPLIT;
            }
            Rectangle bar = BarOf(task);
            if (!task.Milestone.Bool && Math.Abs(p.X - bar.Right) <= 3)
            {
                return Gantt.BarAction.RESIZE;
            }
            if (!task.Milestone.Bool && Math.Abs(p.X - ProgressX(task)) <= 3)
            {
                return Gantt.BarAction.PROGRESS;
            }
            return Gantt.BarAction.MOVE;
        }

        public void panelTasks_MouseDown(object sender, MouseEventArgs e)
        {
            if (gantt == null)
            {
                return;
            }
            // Needs linkedGrid set; its rows are found with the y in this control's coordinates.
            int row = linkedGrid.GetRowAt(e.Y + panelTasks.Top);
            if (row >= 0)
            {
                Screen.HightlightRow = row;
            }
            // Any button highlights the row, but only the left button in HPPMode starts a drag.
            if (e.Button != MouseButtons.Left || !Global.HPPMode)
            {
                return;
            }
            mDragTask = TaskAt(e.Location);
            // Summary bars cannot be dragged.
            if (mDragTask == null || mDragTask.Summary.Bool)
            {
                mDragTask = null;
                return;
            }
            // The chart draws the drag from these: the press point, the current point, the action
            // and the preview rectangle, which starts as the bar itself.
            gantt.MouseDownLocation = gantt.MouseLocation = e.Location;
            gantt.MouseDrag = true;
            gantt.Action = ActionAt(mDragTask, e.Location);
            gantt.FirstTask = BarOf(mDragTask);
            if (gantt.Action == Gantt.BarAction.SPLIT)
            {
                // A split's preview starts 1 px wide at the press point.
                gantt.FirstTask = new Rectangle(e.X, gantt.FirstTask.Y, 1, gantt.FirstTask.Height);
            }
            Cursor = ActionCursors[gantt.Action];
            panelTasks.Invalidate(true);
        }

        public void panelTasks_MouseMove(object sender, MouseEventArgs e)
        {
            if (gantt == null)
            {
                return;
            }
            gantt.MouseLocation = e.Location;
            // With no drag, the mouse only moves the highlight and shows the cursor of the action
            // a press there would start.
            if (mDragTask == null)
            {
                Screen.RaiseHighlightMousePositionChanged(sender, e.Y + panelTasks.Top);
                Task over = Global.HPPMode ? TaskAt(e.Location) : null;
                Cursor = ActionCursors[over == null || over.Summary.Bool ? Gantt.BarAction.DEFAULT : ActionAt(over, e.Location)];
                return;
            }
            // The task's fields stay the same during the drag, so the bar is where it was last
            // drawn and previews are measured from it.
            Rectangle bar = BarOf(mDragTask);
            int dx = e.X - gantt.MouseDownLocation.X;
            // A move becomes linking when the mouse goes further up or down than the bar's height,
            // else moving after more than 2 px sideways; once changed it stays. Example: a 12 px
            // bar and 15 px down start linking.
            if (gantt.Action == Gantt.BarAction.MOVE && Math.Abs(e.Y - gantt.MouseDownLocation.Y) > bar.Height)
            {
                gantt.Action = Gantt.BarAction.LINKING;
            }
            else if (gantt.Action == Gantt.BarAction.MOVE && Math.Abs(dx) > 2)
            {
                gantt.Action = Gantt.BarAction.MOVING;
            }
            switch (gantt.Action)
            {
                case Gantt.BarAction.MOVING:
                    gantt.FirstTask = new Rectangle(bar.X + dx, bar.Y, bar.Width, bar.Height);
                    break;
                case Gantt.BarAction.RESIZE:
                    gantt.FirstTask = new Rectangle(bar.X, bar.Y, Math.Max(1, bar.Width + dx), bar.Height);
                    break;
                case Gantt.BarAction.PROGRESS:
                    // The progress preview is kept between 1 px and the bar's width.
                    gantt.FirstTask = new Rectangle(bar.X, bar.Y, Math.Max(1, Math.Min(bar.Width, e.X - bar.X)), bar.Height);
                    break;
                case Gantt.BarAction.SPLIT:
                    gantt.FirstTask = new Rectangle(gantt.MouseDownLocation.X, bar.Y, Math.Max(1, dx), bar.Height);
                    break;
                case Gantt.BarAction.LINKING:
                    Task other = TaskAt(e.Location);
                    gantt.Link = new Rectangle(gantt.MouseDownLocation.X, gantt.MouseDownLocation.Y, 1, 1);
                    // No second bar is shown over empty space or over the dragged bar itself.
                    gantt.SecondTask = other == null || other == mDragTask ? new Rectangle() : BarOf(other);
                    break;
            }
            Cursor = ActionCursors[gantt.Action];
            panelTasks.Invalidate(true);
        }

        public void panelTasks_MouseUp(object sender, MouseEventArgs e)
        {
            if (gantt == null)
            {
                return;
            }
            // The drag is cleared before DropBar, so the previews and the cursor end whatever the
            // drop returns.
            Task task = mDragTask;
            Gantt.BarAction action = gantt.Action;
            mDragTask = null;
            gantt.MouseDrag = gantt.isSplitting = false;
            gantt.Action = Gantt.BarAction.DEFAULT;
            gantt.FirstTask = gantt.SecondTask = gantt.Link = new Rectangle();
            Cursor = Cursors.Default;
            // Only a change that was made marks the file changed and refreshes the screen and the
            // grid.
            if (task != null && DropBar(task, action, e))
            {
                Global.app.changesWereMade = true;
                Screen.RefreshScreen(false);
                linkedGrid.Invalidate(true);
            }
            panelTasks.Invalidate(true);
        }

        /// <summary>Changes the task's fields for the drag that ended at e: moved, resized, its progress dragged, linked to another bar, or split.</summary>
        bool DropBar(Task task, Gantt.BarAction action, MouseEventArgs e)
        {
            Rectangle bar = BarOf(task);
            // The distance dragged, in whole Steps. Example: Step 20 and 50 px give 2.5, which
            // Math.Round takes to 2.
            int days = (int)Math.Round((e.X - gantt.MouseDownLocation.X) / gantt.Step);
            switch (action)
            {
                case Gantt.BarAction.MOVING:
                    // The start keeps its date without its time, moved by the days, and is written
                    // in the sortable "s" format; no move writes nothing.
                    return days != 0 && task.SetField((int)kMPP_Field.Start, task.Start.Date.AddDays(days).ToString("s"), true, true, null, false, false);
                case Gantt.BarAction.RESIZE:
                    DateTime finish = task.Finish.Date.AddDays(days);
                    // The new finish must stay after the start.
                    return days != 0 && finish > task.Start && task.SetField((int)kMPP_Field.Finish, finish.ToString("s"), true, true, null, false, false);
                case Gantt.BarAction.PROGRESS:
                    // The share of the bar left of the drop point, kept between 0 and 1. Example:
                    // a bar from x 50, 200 wide, dropped at 150 gives 50.
                    int percent = bar.Width <= 0 ? 0 : (int)Math.Round(Math.Max(0, Math.Min(1, (e.X - bar.X) / (double)bar.Width)) * 100);
                    return task.SetField((int)kMPP_Field.PercentComplete, percent.ToString(), true, true, null, false, false);
                case Gantt.BarAction.LINKING:
                    Task other = TaskAt(e.Location);
                    // Nothing is linked onto empty space, the task itself, a summary, or a task
                    // that already has the dragged task among its predecessors.
                    if (other == null || other == task || other.Summary.Bool || other.Predecessors.Any(r => r.RelTask == task))
                    {
                        return false;
                    }
                    string links = other.GetTaskFieldText((int)kMPP_Field.Predecessors, 255, mFile.Lang);
                    try
                    {
                        // The dragged task becomes a predecessor of the task it was dropped on.
                        // Example: "2" becomes "2;6" for task 6.
                        return other.SetField((int)kMPP_Field.Predecessors, (links == "" ? "" : links + ";") + task.ID, true, true, null, false, false);
                    }
                    catch (MPPPredecessorsException x)
                    {
                        // A link the model refuses is shown to the host as an alert and nothing
                        // changes.
                        Screen.OnShowPredecessorAlertOnLinking?.Invoke(x.GetPredecessorExceptionMessage(mFile.Lang));
                        return false;
                    }
                case Gantt.BarAction.SPLIT:
                    // The split starts at the chart's first date plus the whole Steps left of the
                    // press point and lasts the days dragged; a drag to the left splits nothing.
                    DateTime from = gantt.mDate.AddDays(Math.Floor(gantt.MouseDownLocation.X / gantt.Step));
                    return days > 0 && task.Split(from, from.AddDays(days));
            }
            return false;
        }

        public void panelTasks_DoubleClick(object sender, EventArgs e)
        {
            // A double-click has no point of its own, so the last mouse point picks the task; only
            // a Gantt chart screen shows its information.
            Task task = gantt == null ? null : TaskAt(gantt.MouseLocation);
            if (task != null && Screen is SGanttChart)
            {
                ((SGanttChart)Screen).ShowTaskInfo?.Invoke(task);
            }
        }
        #endregion

        void IDisposable.Dispose()
        {
            if (gantt != null)
            {
                // Disposes the chart, if there is one.
                gantt.Dispose();
            }
        }
    }
}
