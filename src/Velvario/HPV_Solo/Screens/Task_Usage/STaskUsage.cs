/*
 * Shows a task grid (mppTree) on the left of a splitter and a time-phased usage panel on the
 * right, drawn by a TaskUsageGen that follows the same rows. Setting MPPFileReference is the
 * central step: it initialises the grid, builds a new TaskUsageGen wired to the header panel, the
 * usage panel and the horizontal scroll bar, and resets the scroll state; Fill and
 * SetVisibleListItemsForLowerView both go through it. The vertical bar, the grid and the usage
 * panel stay aligned by turning a count of visible rows into a row index, while the horizontal bar
 * moves the timescale start date in bottom-tier units. Bulk expand and collapse calls clear
 * AllowSetVisible so that per-row visibility updates are skipped, then recompute visibility once.
 * Printing goes through IPrintable and uses a page computation that is built on first use, cached,
 * and cleared by ResetPagesCounters.
 */
using System;
using AlveTra;
using AlveTra.Gantt_Chart;
using Velvario.MPPPCL.Mpp;
using AlveTra.GridControl;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Screens;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;

namespace Velvario.HPV_Solo.Screens.Task_Usage
{
    ///<summary>STaskUsage class</summary>
    public class STaskUsage : ScreenControl, IDisposable, IPrintable
    {
        private int Pattern;

        /// <summary>
        /// The grid whose rows, order and expand state the usage panel mirrors; the constructor
        /// subscribes to its collapse and expand events.
        /// </summary>
        public GridControl mppTree;
        /// <summary>
        /// The usage generator. The constructor gives it a placeholder with no file, and every
        /// assignment to MPPFileReference replaces it with a new instance.
        /// </summary>
        public TaskUsageGen taskUsage;
        private Velvario.MPPPCL.Mpp.MPPFile mppFile;
        private AlveTra.PseudoInteractions.Panel panelLeft;
        private AlveTra.PseudoInteractions.Splitter splitter;
        public PanelTaskUsage panelTaskUsage;
        public VScrollBarAdv vScrollBarTaskUsage;
        public HScrollBarAdv hScrollBarTaskUsage;
        public PanelDB panelHeader;
        private AlveTra.PseudoInteractions.Panel panelRight;

        /// <summary>
        /// Used as the header panel's starting height in InitializeComponent; MPPFileReference
        /// later sets that height to the timescale's height.
        /// </summary>
        public const int UnitSizePixels = 50;

        /// <summary>
        /// Setting this writes the generator's mStart and invalidates all children, so a repaint
        /// follows every horizontal scroll step made by ScrollHTo.
        /// </summary>
        public DateTime StartDate
        {
            get { return taskUsage.mStart ; }
            set 
            {
                taskUsage.mStart = value;
                Invalidate(true);
            }
        }
        /// <summary>
        /// Read-only; it comes straight from the current generator, so it changes when
        /// MPPFileReference replaces taskUsage.
        /// </summary>
        public DateTime FinishDate
        {
            get { return taskUsage.endDate; }
        }

        public bool needRefresh = true;
        /// <summary>
        /// Callback supplied by the host; each generator's ShowZoomDialog forwards its seven
        /// arguments to it unchanged and returns its result.
        /// </summary>
        public Func<Timescale, MPPDatePattern, ArrayList, DateTime, DateTime, int, bool, int> ShowUsageZoom;
        public Action<object> ShowInfoDialog;
        public Action<object> ShowNotesDialog;


        /// <summary>
        /// Re-entrancy guard between the vertical Scroll and ValueChanged handlers; it is false
        /// while one of them writes the bar's Value, so the other does not run a second time.
        /// </summary>
        public bool vScrollBarTaskUsage_ScrollAllowed = true;

        /// <summary>
        /// Passed to taskUsage.Collapse and Expand from the grid's after-events. Bulk operations
        /// set it to false around the grid call and then call SetVisibleItems once themselves.
        /// </summary>
        bool AllowSetVisible = true;


        /// <summary>
        /// STaskUsage constructor
        /// </summary>
        public STaskUsage()
            : base()
        {
            // Must run first, because panelTaskUsage and vScrollBarTaskUsage are created there and
            // are used by the lines below.
            InitializeComponent();

            this.mppTree = new GridControl();
            this.mppTree.Name = "mppTree";
            this.mppTree.BeforeCollapse += new GridControl.RowBeforeCollapseDelegate(mppTree_BeforeCollapse);
            this.mppTree.BeforeExpand += new GridControl.RowBeforeExpandDelegate(mppTree_BeforeExpand);
            this.mppTree.AfterCollapse += new GridControl.RowAfterCollapseDelegate(gridControl_AfterCollapse);
            this.mppTree.AfterExpand += new GridControl.RowAfterExpandDelegate(gridControl_AfterExpand);
            this.mppTree.ScreenControlParent = this;

            // A generator with no file, so that taskUsage has a value before any file is loaded;
            // MPPFileReference replaces it.
            this.taskUsage = new TaskUsageGen(null, null, null, null, this);
            // The same forwarding lambda is attached again at each MPPFileReference assignment,
            // because the generator it belongs to is replaced there.
            this.taskUsage.ShowZoomDialog =
                (timescale, datePattern, tasks, earliestStart, projectFinish, widthZoom, usage) => 
                    (ShowUsageZoom?.Invoke(timescale, datePattern, tasks, earliestStart, projectFinish, widthZoom, usage)).Value;
            this.panelTaskUsage.taskUsage = taskUsage;
            
            // ValueChanged sends programmatic Value changes (from FindNext or GoToID, for example)
            // through the Scroll handler, so the grid and panel follow the bar.
            this.vScrollBarTaskUsage.ValueChanged += new System.EventHandler(this.vScrollBarTaskUsage_ValueChanged);

            // Sets the capability flags; Fill calls it again after loading a file.
            SetOptions();
        }

        /// <summary>
        /// Fixed design layout for a 996 x 576 control: the left panel, a 4-pixel splitter at x
        /// 241, and the right-hand parts from x 246. The vertical bar at x 980 leaves 980 - 246 =
        /// 734 pixels, the header's width, and the horizontal bar sits at y 560 = 576 - 16. The
        /// horizontal Minimum of -2 lets the timescale scroll two positions before zero.
        /// </summary>
        void InitializeComponent()
        {
            this.panelLeft = new AlveTra.PseudoInteractions.Panel();
            this.panelRight = new AlveTra.PseudoInteractions.Panel();
            this.splitter = new AlveTra.PseudoInteractions.Splitter();
            this.panelTaskUsage = new Velvario.HPV_Solo.Screens.Task_Usage.PanelTaskUsage();
            this.vScrollBarTaskUsage = new AlveTra.PseudoInteractions.VScrollBarAdv();
            this.hScrollBarTaskUsage = new AlveTra.PseudoInteractions.HScrollBarAdv();
            this.panelHeader = new AlveTra.PseudoInteractions.PanelDB();
            this.panelLeft.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new AlveTra.PseudoDrawing.Size(300, 576);
            this.splitter.Location = new AlveTra.PseudoDrawing.Point(241, 0);
            this.splitter.Name = "splitter";
            this.splitter.Size = new AlveTra.PseudoDrawing.Size(4, 576);
            this.splitter.DoubleClick += new System.EventHandler(this.splitter_DoubleClick);
            this.splitter.SplitterMoved += new AlveTra.PseudoInteractions.SplitterEventHandler(this.splitter_SplitterMoved);
            this.panelRight.Location = new AlveTra.PseudoDrawing.Point(246, 0);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new AlveTra.PseudoDrawing.Size(750, 576);
            this.panelTaskUsage.Location = new AlveTra.PseudoDrawing.Point(246, 0);
            this.panelTaskUsage.Name = "panelTaskUsage";
            this.panelTaskUsage.Size = new AlveTra.PseudoDrawing.Size(750, 576);
            this.vScrollBarTaskUsage.Location = new AlveTra.PseudoDrawing.Point(980, 0);
            this.vScrollBarTaskUsage.Name = "vScrollBarTaskUsage";
            this.vScrollBarTaskUsage.Size = new AlveTra.PseudoDrawing.Size(16, 560);
            this.vScrollBarTaskUsage.Scroll += new AlveTra.PseudoInteractions.ScrollEventHandler(this.vScrollBarTaskUsage_Scroll);
            this.hScrollBarTaskUsage.Location = new AlveTra.PseudoDrawing.Point(246, 560);
            this.hScrollBarTaskUsage.Minimum = -2;
            this.hScrollBarTaskUsage.Name = "hScrollBarTaskUsage";
            this.hScrollBarTaskUsage.Size = new AlveTra.PseudoDrawing.Size(750, 16);
            this.hScrollBarTaskUsage.Scroll += new AlveTra.PseudoInteractions.ScrollEventHandler(this.hScrollBarTaskUsage_Scroll);
            this.panelHeader.Location = new AlveTra.PseudoDrawing.Point(246, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new AlveTra.PseudoDrawing.Size(734, UnitSizePixels);
            this.Name = "STaskUsage";
            this.Size = new AlveTra.PseudoDrawing.Size(996, 576);
            this.HighlightRowChanged += new ScreenControl.HighlightEventHandler(this.SGanttChart_HighlightRowChanged);
            this.HighlightMousePositionChanged += new ScreenControl.HighlightEventHandler(this.STaskUsage_HighlightMousePositionChanged);
        }

        /// <summary>
        /// A change of highlighted row takes the same path as a mouse-position highlight, so both
        /// update the usage panel and the grid in the same way.
        /// </summary>
        void SGanttChart_HighlightRowChanged(object sender, AlveTra.Screens.HighlightEventArgs e)
        {
            STaskUsage_HighlightMousePositionChanged(sender, e);
        }

        void TaskUsage_Load(object sender, System.EventArgs e)
        {
        }

        public Velvario.MPPPCL.Mpp.MPPFile MPPFileReference
        {
            get { return mppFile; }
            set
            {
                mppFile = value;
                // The grid is initialised first, because the scroll maximum below is taken from
                // its ItemsCount.
                mppTree.Init(mppFile, View, AllTasks);
                vScrollBarTaskUsage.Value = 0;
                // The maximum leaves nine extra positions below the last item; for example, 40
                // items give a maximum of 49.
                vScrollBarTaskUsage.Maximum = mppTree.ItemsCount + 9;
                // Copies the outgoing generator's timescale into the view, except for the lower
                // view; any exception is swallowed, and the view then keeps its own timescale.
                try
                {
                    if (taskUsage != null && taskUsage.mTimescale != null && !IsLower)
                    {
                        View.Timescale = taskUsage.mTimescale;
                    }
                }
                catch { }
                // The header is made as tall as the timescale, and the usage panel fills the rest;
                // a timescale 50 pixels high on a 576-pixel control gives a panel at top 50 with
                // height 526.
                this.panelHeader.Height = View.Timescale.Height;
                this.panelTaskUsage.Top = View.Timescale.Height;
                this.panelTaskUsage.Height = Height - View.Timescale.Height;

                // A new generator is built for every file assignment, bound to the current view
                // and to both panels.
                this.panelTaskUsage.taskUsage = new TaskUsageGen(mppFile, View, panelTaskUsage, panelHeader, this);
                taskUsage = panelTaskUsage.taskUsage;

                this.taskUsage.ShowZoomDialog =
                    (timescale, datePattern, tasks, earliestStart, projectFinish, widthZoom, usage) =>
                        (ShowUsageZoom?.Invoke(timescale, datePattern, tasks, earliestStart, projectFinish, widthZoom, usage)).Value;
                // The header, usage panel and horizontal bar are attached before SetHorizontal is
                // called on the new generator.
                taskUsage.panelHeader = panelHeader;
                taskUsage.panelUsage = panelTaskUsage;
                taskUsage.hScrollBar = hScrollBarTaskUsage;
                taskUsage.SetHorizontal();
                // The header panel draws with the new generator's header object, so ScrollHTo can
                // move it through SetDate.
                panelHeader.mDraw = taskUsage.mHeader;
                // Resets both scroll bars and repaints against the new generator.
                RefillTaskUsage();
            }
        }

        void RefillTaskUsage()
        {
            // Nothing is done until a generator with a unit exists.
            if (taskUsage == null || taskUsage.unit == null)
            {
                return;
            }
            try
            {
                // Both bars return to zero. Exceptions from any step below are swallowed, so a
                // failed refill leaves the screen as it was.
                hScrollBarTaskUsage.Value = 0;
                vScrollBarTaskUsage.Value = 0;
                SetVScrollMax();
                SetHScrollMax();
                this.panelTaskUsage.taskUsage = taskUsage;

                // Moves the unit's date by the difference between the bar and the last stored
                // offset, then stores the bar value. For example, a stored hScroll of 5 with the
                // bar at 0 gives ChangeDate(-5), then hScroll = 0.
                this.panelTaskUsage.taskUsage.unit.ChangeDate(this.hScrollBarTaskUsage.Value - this.panelTaskUsage.taskUsage.hScroll);
                this.panelTaskUsage.taskUsage.hScroll = hScrollBarTaskUsage.Value;

                this.panelTaskUsage.Invalidate(true);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Scrolls this timescale, and in split-window mode passes the same position to the upper
        /// view.
        /// </summary>
        void hScrollBarTaskUsage_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollHTo(e.NewValue);
            if (Global.app.IsWindowSplit)
            {
                Global.app.upperView.ScrollTimescaleTo(e.NewValue);
            }
        }

        private void ScrollHTo(int NewValue)
        {
            // An unchanged position does no work; this also stops the split-view mirroring from
            // repeating a step.
            if (taskUsage == null || NewValue == hScrollBarTaskUsage.Value)
            {
                return;
            }
            // The upper limit, Maximum - LargeChange + 1, is the highest value the thumb can
            // reach; with Maximum 100 and LargeChange 10 that is 91.
            if (NewValue < hScrollBarTaskUsage.Minimum || NewValue > (hScrollBarTaskUsage.Maximum - hScrollBarTaskUsage.LargeChange + 1))
            {
                return;
            }

            // The date shift is the number of positions moved times the bottom tier's Count;
            // moving from 3 to 5 with a Count of 7 gives 14 bottom-tier units.
            int NSettimane = (NewValue - hScrollBarTaskUsage.Value) * taskUsage.mTimescale.BottomTier.Count;

            // The StartDate setter also invalidates the control.
            StartDate = GanttUnit.AddUnit(this.StartDate, taskUsage.mTimescale.BottomTier.Units, NSettimane);
            this.hScrollBarTaskUsage.ToRefreshRealScroll = true;
            if (NewValue > hScrollBarTaskUsage.Maximum)
            {
                NewValue = hScrollBarTaskUsage.Maximum;
            }
            hScrollBarTaskUsage.Value = NewValue;
            if (panelHeader.mDraw != null)
            {
                // The header is redrawn from the new start date.
                panelHeader.mDraw.SetDate(StartDate);
                panelHeader.Invalidate(true);
            }
            if (panelTaskUsage != null)
            {
                // Both start fields on the panel's generator are set to the same date.
                panelTaskUsage.taskUsage.mStart = panelTaskUsage.taskUsage.startDate = this.StartDate;
                panelTaskUsage.Invalidate(true);
            }
        }

        void vScrollBarTaskUsage_Scroll(object sender, AlveTra.PseudoInteractions.ScrollEventArgs e)
        {
            // Nothing happens until the generator has built its row info list, and positions
            // outside the bar's range are ignored.
            if (taskUsage.TUInfoCol == null)
            {
                return;
            }
            if (e.NewValue < vScrollBarTaskUsage.Minimum || e.NewValue > vScrollBarTaskUsage.Maximum)
            {
                return;
            }

            int selectedRow = 0;

            int actualValue = 0;
            // Turns the bar value, which counts visible rows, into an index in TUInfoCol. With
            // visibility [true, false, true, true] and NewValue 2, the loop counts visible rows at
            // indexes 0 and 2 and stops at index 3. If NewValue is larger than the number of
            // visible rows, the index ends at Count.
            for (selectedRow = 0; selectedRow < taskUsage.TUInfoCol.Count; selectedRow++)
            {
                if (actualValue == e.NewValue)
                {
                    break;
                }
                if (taskUsage.TUInfoCol[selectedRow].isVisible)
                {
                    actualValue += 1;
                }
            }
            // The grid scrolls by the same visible-row value, so both sides show the same first
            // row.
            this.mppTree.ScrollVTo(e.NewValue);

            taskUsage.vScroll = selectedRow;
            // The guard stops ValueChanged from calling this handler again while Value is written.
            vScrollBarTaskUsage_ScrollAllowed = false;
            vScrollBarTaskUsage.Value = e.NewValue;
            vScrollBarTaskUsage_ScrollAllowed = true;

            // Invalidate followed by Update repaints the panel at once, not on the next paint
            // cycle.
            panelTaskUsage.Invalidate(true);
            panelTaskUsage.Update();
        }

        public override void ScrollVTo(int index)
        {
            // The requested grid index becomes a step from the grid's real scroll value, which is
            // added to this bar; with the grid at 10, the bar at 10 and index 13, the bar goes to
            // 13. A result outside the bar's range is ignored.
            int dif = index - this.mppTree.vScrollBar_Value_Real;
            int newIndex = this.vScrollBarTaskUsage.Value + dif;
            if (newIndex >= vScrollBarTaskUsage.Minimum && newIndex <= vScrollBarTaskUsage.Maximum)
            {
                this.vScrollBarTaskUsage_Scroll(vScrollBarTaskUsage, new ScrollEventArgs(ScrollEventType.ThumbPosition, newIndex));
            }
        }

        void vScrollBarTaskUsage_ValueChanged(object sender, System.EventArgs e)
        {
            // Runs only when the change did not come from the Scroll handler, and the guard stays
            // false while the handler runs.
            if (vScrollBarTaskUsage_ScrollAllowed)
            {
                vScrollBarTaskUsage_ScrollAllowed = false;
                vScrollBarTaskUsage_Scroll(vScrollBarTaskUsage, new AlveTra.PseudoInteractions.ScrollEventArgs(AlveTra.PseudoInteractions.ScrollEventType.ThumbPosition, this.vScrollBarTaskUsage.Value));
                vScrollBarTaskUsage_ScrollAllowed = true;
            }
        }

        void vScrollBarTaskUsage_Resize(object sender, System.EventArgs e)
        {
            // Recomputes the scroll limits and repaints after a resize.
            SetVScrollMax();
            panelTaskUsage.Invalidate(true);
        }

        void hScrollBarTaskUsage_Resize(object sender, System.EventArgs e)
        {
            SetHScrollMax();
            panelTaskUsage.Invalidate(true);
        }

        private void SetHScrollMax()
        {
            try
            {
                // With a loaded file the generator computes the horizontal range. Without one the
                // bar gets a maximum of 100 and a value of max(0, Minimum), which is 0 with the
                // Minimum of -2. Exceptions are swallowed.
                if (panelTaskUsage.taskUsage != null && panelTaskUsage.taskUsage.mFile != null)
                {
                    panelTaskUsage.taskUsage.SetHorizontal();
                }
                else
                {
                    hScrollBarTaskUsage.Maximum = 100;
                    hScrollBarTaskUsage.Value = Math.Max(0, hScrollBarTaskUsage.Minimum);
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void SetVScrollMax()
        {
        }

        /// <summary>
        /// Auto-filter state is passed on to the grid's header buttons.
        /// </summary>
        public override void AutoFilterActivate(bool Active)
        {
            mppTree.RightButtons_Activate(Active);
        }

        private void splitter_DoubleClick(object sender, System.EventArgs e)
        {
            // Snaps the splitter to a column edge. Column 0 is always counted; then columns are
            // added from hScrollBar.Value + 1 until the total reaches the current split position,
            // and 5 pixels are added. With widths 40, 100, 120, scroll 0 and split 180, the total
            // goes 40, 140, 260, so the split becomes 265.
            if (mppTree != null && mppTree.TColumns !=null)
            {
                int totColWidth = mppTree.TColumns[0].Width;
                for (int i = (mppTree.hScrollBar.Value + 1); (i < mppTree.TColumns.Count && totColWidth < this.splitter.SplitPosition); totColWidth += mppTree.TColumns[i].Width, i++){}
                splitter.SplitPosition = totColWidth + 5;
            }
        }

        private void splitter_SplitterMoved(object sender, System.EventArgs e)
        {
            // In split-window mode the other view's splitter follows this one when that view has a
            // splitter; UpdateSplitterPosition writes the new position only if it differs.
            if (this == Global.app.upperView && Global.app.IsWindowSplit && Global.app.lowerView.HasSplitter)
            {
                Global.app.lowerView.UpdateSplitterPosition(splitter.SplitPosition);
            }
            if (this == Global.app.lowerView && Global.app.IsWindowSplit && Global.app.upperView.HasSplitter)
            {
                Global.app.upperView.UpdateSplitterPosition(splitter.SplitPosition);
            }
        }

        public override ArrayList GetSelectedItems()
        {
            return mppTree.SelectedItems.ToArrayList();
        }

        public ArrayList GetSelectedTasks()
        {
            return mppTree.SelectedTasks;
        }

        /// <summary>
        /// Replaces the task list with the rows chosen for the lower view, then assigns the same
        /// file again so that the grid, generator and scroll bars are rebuilt from the new list.
        /// </summary>
        public override void SetVisibleListItemsForLowerView(ArrayList visibleItems)
        {
            AllTasks = visibleItems;
            Filled = true;
            taskUsage.firstTime = true;
            MPPFileReference = mppFile;
            Invalidate(true);
        }

        public override void SetAllTasks()
        {
            AllTasks = View.GetAllTasks();
        }

        public override void RefreshScreen(bool newItems, bool preserveFocus = false)
        {
            // Refreshes the grid's columns and the usage scroll state, and repaints children only
            // when newItems is true.
            RefreshScreenControl();
            Invalidate(newItems);
        }

        public override void Fill(MPPFile mFile, string ViewName)
        {
            // A null file is ignored. Otherwise resource data is reprocessed before the base fill,
            // and the task list is loaded before MPPFileReference rebuilds the grid and generator
            // from it.
            if (mFile == null)
            {
                return;
            }
            mFile.reprocessResourceData();
            base.Fill(mFile, ViewName);
            SetAllTasks();
            Filled = true;
            taskUsage.firstTime = true;
            MPPFileReference = mFile;
            SetOptions();
            Invalidate(true);
        }

        protected override void SetOptions()
        {
            CanIndent = true;
            CanOutdent = true;
            CanGoTo = true;
            CanCollapse = true;
            CanExpand = true;
            HasTimescale = true;
            HasZoom = true;
            CanInsert = true;
            HasSort = true;
            CanFilter = true;
            CanAutoFilter = true;
            CanViewTaskNotes = true;
            CanViewTaskInformation = true;
            CanPrint = true;
            CanCopy = true;
            CanScrollToTask = true;
            CanChangeTable = true;
            CanGroup = true;
            HasSplitter = true;
            CanSelectAll = true;
            CanInsertNewTask = true;
            CanFind = true;
        }

        public override void FindTasks_Initiate()
        {
            GridControl grid = this.mppTree;
            // The search range covers every grid row, hidden ones included.
            FindTasks_status.MaximumIndex = grid.TRows.Count - 1;

            TRow focusedRow = grid.FocusedCell == null ? null : grid.FocusedCell.PRow;
            // With no focused cell the search starts at row 0 going down. Otherwise Index becomes
            // the focused row's position in TRows, where hidden rows are counted too; if that row
            // is hidden, Index stays unchanged.
            if (focusedRow == null)
            {
                FindTasks_status.Index = 0;
                FindTasks_status.Direction = FindTasks_Status.EDirection.Down;
            }
            else
            {
                int i = 0;
                foreach (TRow row in grid.TRows)
                {
                    if (row.Visible && row == focusedRow)
                    {
                        FindTasks_status.Index = i;
                        return;
                    }
                    i++;
                }
            }
        }

        public override int ReplaceWith()
        {
            GridControl grid = this.mppTree;
            TRow focusedRow = grid.FocusedCell == null ? null : grid.FocusedCell.PRow;
            // The focused row is the only row that is replaced; with no focused cell a null row is
            // passed.
            return ComputeReplaceWith(focusedRow, true);
        }

        public override int ReplaceAllWith()
        {
            GridControl grid = this.mppTree;
            return ComputeReplaceAllWith(grid, true);
        }

        public override bool FindTasks_FindNext()
        {
            GridControl grid = this.mppTree;
            // Going down, visibleRowIndex counts every row in TRows and is what
            // FindTasks_status.Index stores, while index counts only visible rows and is used to
            // scroll.
            if (FindTasks_status.Direction == FindTasks_Status.EDirection.Down)
            {
                //Search downward 
                int visibleRowIndex = 0;
                int index = 0;
                foreach (TRow tempRow in grid.TRows)
                {
                    if (tempRow.Visible)
                    {
                        if (visibleRowIndex > FindTasks_status.Index)
                        {
                            // Assignment rows carry their assignment in Tag2, which is matched
                            // before the row's Tag.
                            object task = tempRow.Tag;
                            if (tempRow.Tag2 != null)
                            {
                                task = tempRow.Tag2;
                            }
                            if (FindTasks_DoesThisTaskMatches(task, this.View.ItemsType) == true)
                            {
                                grid.KeyControl = false;
                                grid.SelectRow(tempRow, true);
                                grid.FocusedCell = tempRow.Cells[1];
                                // The bar goes to one row above the match, kept within the bar's
                                // minimum; the ValueChanged handler then scrolls the grid and
                                // panel.
                                this.vScrollBarTaskUsage.Value = Math.Max(this.vScrollBarTaskUsage.Minimum, index - 1);
                                Invalidate(true);

                                FindTasks_status.Index = visibleRowIndex;
                                return true;
                            }
                        }
                        index++;
                    }
                    visibleRowIndex++;
                }
            }
            else
            {
                //Search upward 
                for (int i = System.Math.Min(grid.TRows.Count - 1, FindTasks_status.Index - 1); i >= 0; i--)
                {
                    TRow row = grid.TRows[i];
                    if (row.Visible == false)
                    {
                        continue;
                    }
                    object task = row.Tag2 ?? row.Tag;
                    if (FindTasks_DoesThisTaskMatches(task, this.View.ItemsType) == true)
                    {
                        grid.TRows[FindTasks_status.Index].Selected = false;
                        row.Selected = true;
                        grid.FocusedCell = row.Cells[1];
                        this.vScrollBarTaskUsage.Value = Math.Max(this.vScrollBarTaskUsage.Minimum, grid.GetRowVisibleIndex(i) - 1);
                        Invalidate(true);

                        FindTasks_status.Index = i;
                        return true;
                    }
                }
            }
            // Reached when no row past the start position matches in the chosen direction.
            return false;
        }

        public override void InsertColumn()
        {
            mppTree.InsertColumn();
        }

        public override void RefreshTable()
        {
            mppTree.RefreshColumns();
        }

        public override void RefreshScreenControl()
        {
            RefreshTable();
            RefillTaskUsage();
        }

        public override void DefaultExpand()
        {
            // The grid's tag-based expand state is applied with per-row updates off, then
            // visibility is recomputed once.
            base.DefaultExpand();
            AllowSetVisible = false;
            mppTree.CollapseAndExpandBecauseOfTags();
            AllowSetVisible = true;
            taskUsage.SetVisibleItems();
        }

        public override void ExpandAll()
        {
            // Expand, collapse and level commands all follow the same order: per-row updates off,
            // grid change, updates on, one SetVisibleItems call, then scroll to the top through
            // the Scroll handler, which also resets the generator's vScroll.
            AllowSetVisible = false;
            mppTree.ExpandAll();
            AllowSetVisible = true;
            taskUsage.SetVisibleItems();
            vScrollBarTaskUsage_Scroll(vScrollBarTaskUsage, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        public override void CollapseAll()
        {
            AllowSetVisible = false;
            mppTree.CollapseAll();
            AllowSetVisible = true;
            taskUsage.SetVisibleItems();
            vScrollBarTaskUsage_Scroll(vScrollBarTaskUsage, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        public override void ExpandSelected()
        {
            AllowSetVisible = false;
            mppTree.ExpandSelected();
            AllowSetVisible = true;
            taskUsage.SetVisibleItems();
            vScrollBarTaskUsage_Scroll(vScrollBarTaskUsage, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        public override void CollapseSelected()
        {
            AllowSetVisible = false;
            mppTree.CollapseSelected();
            AllowSetVisible = true;
            taskUsage.SetVisibleItems();
            vScrollBarTaskUsage_Scroll(vScrollBarTaskUsage, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        public override void ShowLevel(int level)
        {
            AllowSetVisible = false;
            mppTree.ShowLevel(level);
            AllowSetVisible = true;
            taskUsage.SetVisibleItems();
            vScrollBarTaskUsage_Scroll(vScrollBarTaskUsage, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        public override void ApplyOptions()
        {
            // Options are applied by filling again from the application's current file, and only
            // when this screen has been filled before.
            if (Filled)
            {
                Fill(Global.app.mFile, View.Name);
            }
        }

        public override void ShowTimescale()
        {
        }

        protected override bool ZoomInState()
        {
            return taskUsage.ZoomInState();
        }

        protected override bool ZoomOutState()
        {
            return taskUsage.ZoomOutState();
        }

        public override void ZoomIn()
        {
            // After zooming, SetLowerTimescale(true) is called on this screen.
            taskUsage.ZoomIn();
            this.SetLowerTimescale(true);
        }

        public override void ZoomOut()
        {
            taskUsage.ZoomOut();
            this.SetLowerTimescale(true);
        }

        public override void ShowZoom()
        {
            // The zoom dialog receives the grid's current selection.
            taskUsage.Zoom(mppTree.SelectedItems.ToArrayList());
        }

        public override void SelectAll()
        {
            mppTree.SelectAll(true);
        }

        protected override bool HideState()
        {
            return mppTree.HideState();
        }

        public override void HideColumn()
        {
            mppTree.HideColumn();
        }

        private void gridControl_AfterCollapse(int Index, int Count)
        {
            // Collapse and expand updates go to the generator with AllowSetVisible, which is false
            // during bulk operations.
            taskUsage.Collapse(Index, AllowSetVisible);
            panelTaskUsage.Invalidate(true);
        }

        private void gridControl_AfterExpand(int Index, int Count)
        {
            taskUsage.Expand(Index, AllowSetVisible);
            panelTaskUsage.Invalidate(true);
        }

        public override void TaskInformation()
        {
            if (mppTree.FocusedCell != null)
            {
                // Assignment rows carry a ResourceAssignment in Tag2 and are checked first;
                // otherwise a non-null Task in Tag is shown.
                if (mppTree.FocusedCell.PRow.Tag2 is ResourceAssignment)
                {
                    ResourceAssignment ASS = (ResourceAssignment)mppTree.FocusedCell.PRow.Tag2;
                    ShowInfoDialog?.Invoke(ASS);
                }
                else if (mppTree.FocusedCell.PRow.Tag != null && mppTree.FocusedCell.PRow.Tag is Velvario.MPPPCL.Mpp.Task)
                {
                    Task temp = (Task)mppTree.FocusedCell.PRow.Tag;
                    if (!temp.IsNull)
                    {
                        if (temp.Recurring != null && temp.Recurring == true && temp.RecurringTask != null)
                        {
                            ShowInfoDialog?.Invoke(temp);
                        }
                        else
                        {
                            ShowInfoDialog?.Invoke(temp);
                        }
                    }
                }
            }
        }

        public override bool HasPrintData()
        {
            return mppTree.ItemsCount > 0;
        }

        public override void PrintStart(object sender, PrintEventArgs e)
        {
            // The grid prepares its own print data, which this screen then exposes as PrintData.
            mppTree.PrintStart(sender, e, this);

            PrintData = mppTree.PrintData;
            return;

        }

        public override void Print(object sender, AlveTra.PrintPageEventArgs e)
        {
            mppTree.Print(sender, e);
        }

        public override void PrintEnd(object sender, PrintEventArgs e)
        {
            mppTree.PrintEnd(sender, e);
        }

        public override void TaskNotes()
        {
            // Like TaskInformation, but it calls the notes callback: Tag2 assignments first, then
            // non-null Tasks in Tag.
            if (mppTree.FocusedCell != null)
            {
                if (mppTree.FocusedCell.PRow.Tag2 is ResourceAssignment)
                {
                    ResourceAssignment ASS = (ResourceAssignment)mppTree.FocusedCell.PRow.Tag2;
                    ShowNotesDialog?.Invoke(ASS);
                }
                else if (mppTree.FocusedCell.PRow.Tag is Task)
                {
                    Task temp = (Task)mppTree.FocusedCell.PRow.Tag;
                    if (!temp.IsNull)
                    {
                        ShowNotesDialog?.Invoke(temp);
                    }
                }
            }
        }

        public override void ScrollTimescaleLeft()
        {
            // Steps of one position go through ScrollHTo, so the range checks and the date shift
            // apply.
            ScrollHTo(hScrollBarTaskUsage.Value - 1);
        }

        public override void ScrollTimescaleRight()
        {
            ScrollHTo(hScrollBarTaskUsage.Value + 1);
        }

        public override void ScrollTimescaleTo(int index)
        {
            ScrollHTo(index);
        }

        public override void SetScrollBarMaximumValue(int maxValue)
        {
            hScrollBarTaskUsage.Maximum = maxValue;
        }

        public override int GetScrollBarMaximumValue()
        {
            return hScrollBarTaskUsage.Maximum;
        }

        public override void ResetScrollBarMaximumValueToDefault()
        {
            // SetHorizontal may change Value, so the current position is saved and written back
            // afterwards.
            int currentValue = hScrollBarTaskUsage.Value;
            panelTaskUsage.taskUsage.SetHorizontal();
            hScrollBarTaskUsage.Value = currentValue;
        }

        public override void ActionsAfterActivated()
        {
            base.ActionsAfterActivated();
            // Each activation applies the default expand state and returns focus to the grid.
            DefaultExpand();
            mppTree.Focus();
        }

        public override bool CanResizeRowsInGrid
        {
            get { return false; }
        }

        private void mppTree_BeforeCollapse(int Index)
        {
        }

        private void mppTree_BeforeExpand(int Index)
        {
        }

        public override void ScrollToTask()
        {
            // Scrolls so that the focused task's start is one position right of the left edge. The
            // position is UnitsDifCount from the project's earliest start minus one, kept between
            // the bar's Minimum and Maximum, and it goes through the Scroll handler, so a split
            // view follows too.
            if (mppTree.FocusedCell != null)
            {
                if (mppTree.FocusedCell.PRow.Tag != null && mppTree.FocusedCell.PRow.Tag is Task)
                {
                    Task temp = (Task)mppTree.FocusedCell.PRow.Tag;
                    if (!temp.IsNull)
                    {
                        this.hScrollBarTaskUsage_Scroll(hScrollBarTaskUsage, new ScrollEventArgs(ScrollEventType.ThumbPosition, 
                                                                                                 Math.Max(hScrollBarTaskUsage.Minimum,
                                                                                                 Math.Min(hScrollBarTaskUsage.Maximum,
                                                                                                 GanttUnit.UnitsDifCount(mppFile.EarliestStart,
                                                                                                                         temp.Start.Date, 
                                                                                                                         taskUsage.mTimescale.BottomTier.Units, 
                                                                                                                         taskUsage.mTimescale.BottomTier.Count) - 1))));
                    }
                }
            }
        }

        public override void UpdateSplitterPosition(int newSplitPosition)
        {
            // An unchanged position is not written again.
            if (this.splitter.SplitPosition != newSplitPosition)
            {
                this.splitter.SplitPosition = newSplitPosition;
            }
        }

        public override int GetSplitPosition()
        {
            return this.splitter.SplitPosition;
        }

        public override void HideTimescaleScrollBar()
        {
        }

        public override void UnhideTimescaleScrollBar()
        {
        }

        public override int GetTimescaleScrollBarValue()
        {
            return this.hScrollBarTaskUsage.Value;
        }

        public override bool CopyToClipboard()
        {
            return this.mppTree.CopyToClipboard();
        }

        public override bool PasteFromClipboard()
        {
            // Editing commands work only in HPPMode. After each change the application refreshes
            // this view's items.
            if (!Global.HPPMode)
            {
                return false;
            }
            bool result = this.mppTree.PasteFromClipboard();
            Global.app.RefreshItems(View.Name);
            return result;
        }

        public override bool CutToClipboard()
        {
            bool result = false;
            if (Global.HPPMode)
            {
                result = this.mppTree.CutToClipboard();
                Global.app.RefreshItems(true, View.Name);
            }
            return result;
        }

        public override bool DeleteItem()
        {
            bool result = false;
            if (Global.HPPMode)
            {
                // The selection is saved before the delete and restored after the refresh, so it
                // comes back once the rows are rebuilt.
                mppTree.SaveSelection(false);
                result = this.mppTree.DeleteItem();
                Global.app.RefreshItems(true, View.Name);
                mppTree.RestoreSelection(false);
            }
            return result;
        }

        public override bool ClearContent()
        {
            if (!Global.HPPMode)
            {
                return false;
            }
            bool result = this.mppTree.ClearContent();
            Global.app.RefreshItems(View.Name);
            return result;
        }

        public override void InsertNewItem()
        {
            if (!Global.HPPMode)
            {
                return;
            }
            this.mppTree.InsertNewItem();
            Global.app.RefreshItems(View.Name);
        }

        void IDisposable.Dispose()
        {
            // Disposes the grid, then the current generator.
            if (mppTree != null)
            {
	            ((IDisposable)mppTree).Dispose();
            }
            taskUsage.Dispose();
        }


        private void STaskUsage_HighlightMousePositionChanged(object sender, HighlightEventArgs e)
        {
            // The highlighted position becomes a grid row for the usage panel, and the event is
            // also passed on to the grid, so both sides show the same highlight.
            taskUsage.HightlightedRow = mppTree.GetRowAt(e.HighlightedRow);
            panelTaskUsage.Invalidate(true);
            mppTree.HighlightEventHandler(sender, e);
        }

        public void panelTaskUsage_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse movement over the usage panel raises a highlight only while the grid has
            // focus.
            if (mppTree.Focused)
            {
                this.RaiseHighlightMousePositionChanged(this, e.Y);
            }
        }

        void panelTaskUsage_MouseLeave(object sender, EventArgs e)
        {
            // -1 is the position raised when the mouse leaves the panel.
            RaiseHighlightMousePositionChanged(this, -1);
        }

        void panelTaskUsage_MouseDown(object sender, EventArgs e)
        {
            mppTree.Focus();
        }

        void panelHeader_MouseDown(object sender, EventArgs e)
        {
            mppTree.Focus();
        }

        GridTimescaleViewsPrintComputations _GridTimescaleViewsPrintComputations;
        public GridTimescaleViewsPrintComputations GridTimescaleViewsPrintComputations
        {
            get
            {
                // Built on first access and cached; the wait cursor shows while the page layout is
                // computed from the page settings, grid, timescale and split state.
                if (_GridTimescaleViewsPrintComputations == null)
                {
                    this.Cursor = AlveTra.PseudoInteractions.Cursors.WaitCursor;
                    this._GridTimescaleViewsPrintComputations = AlveTra.GridTimescaleViewsPrintComputations.GetGridTimescaleViewsPrintComputationsFor(this.PageSettings, this.mppTree, this.taskUsage.mTimescale, View.Split, -1);
                    this.Cursor = AlveTra.PseudoInteractions.Cursors.Default;
                }
                return _GridTimescaleViewsPrintComputations;
            }
        }

        void AlveTra.IPrintable.PrintStart(AlveTra.RectangleF UsefullPageSize)
        {
            // Any earlier layout is discarded, and reading the property builds a new one for this
            // print run.
            ResetPagesCounters();
            GridTimescaleViewsPrintComputations temp = this.GridTimescaleViewsPrintComputations; //Trigger internel PrintComputation
        }

        void AlveTra.IPrintable.PrintEnd()
        {
            // The layout is disposed and then cleared, so the next run computes it again.
            GridTimescaleViewsPrintComputations.Dispose();
            ResetPagesCounters();
        }

        public int NumberOfColumns { get { return GridTimescaleViewsPrintComputations.NumberOfColumns; } }

        public bool HasDataToPrint
        {
            get { return mppTree.TRows.Count > 0; }
        }

        public int NumberOfRows { get { return GridTimescaleViewsPrintComputations.NumberOfRows; } }

        public void ResetPagesCounters()
        {
            // Disposes any cached layout and clears the field, so the next property access builds
            // a new one.
            if (_GridTimescaleViewsPrintComputations != null)
            {
                _GridTimescaleViewsPrintComputations.Dispose();

            }
            _GridTimescaleViewsPrintComputations = null;
        }

        string AlveTra.IPrintable.Name { get { return mppTree.mFile.ProjectHeader.ProjectTab; } }
        public void PrintPage(AlveTra.PrintPageEventArgs e, int index)
        {
            // The shared page frame is drawn first; then the page's info object decides which
            // parts are printed.
            ScreenControl.PrintPage(this, ref e, this, index);

            object info = GridTimescaleViewsPrintComputations.PagesInfo[index];

            if (info is PageInfoGridTimescale)
            {
                PageInfoGridTimescale pageInfo = (PageInfoGridTimescale)info;
                float gridWidth = 0;
                // The grid part is printed at the margin origin, and its width moves the timescale
                // part to the right.
                if (pageInfo.IncludesGrid)
                {
                    mppTree.Print(e.Graphics, e.MarginBounds.Location, pageInfo.GridZoom, pageInfo.GridRowsIndexes, pageInfo.GridColumnsIndexes);
                    gridWidth = pageInfo.GridColumnsWidth(mppTree.TColumns);
                }
                if (pageInfo.IncludesTimescale)
                {
                    // The timescale part is clipped to the area right of the grid, and its header
                    // height is scaled by Zoom.Y percent; a 50-pixel timescale at 80 percent is 40
                    // high.
                    PointF point = new PointF(e.MarginBounds.Location.X, e.MarginBounds.Location.Y);
                    point.Offset(gridWidth, 0);
                    SizeF size = new SizeF(e.MarginBounds.Width - gridWidth, pageInfo.UsedHeigth);
                    AlveTra.Rectangle temp = e.Graphics.Clip;
                    e.Graphics.SetClip(new AlveTra.RectangleF(point, size));
                    DrawHeader DH = new DrawHeader(View, taskUsage.mTimescale, pageInfo.Start, mppFile.EarliestStart, mppFile.ProjectHeader.FinishDate, mppFile.DatePattern, null, taskUsage.mTimescale.Height * pageInfo.Zoom.Y / 100f);
                    DH.Print(e.Graphics, point, pageInfo.Start, pageInfo.TimescaleZoomX, pageInfo.Zoom.Y, 17 * pageInfo.Zoom.Y / 100f, false);
                    point.Offset(0, taskUsage.mTimescale.Height * pageInfo.Zoom.Y / 100f);
                    // Usage is drawn from the page start over TimescaleColumns times Count
                    // bottom-tier units, starting from the page's first grid row; the result marks
                    // the timescale area as blank or not. The previous clip is restored
                    // afterwards.
                    pageInfo.IsTimescaleBlank = taskUsage.DrawTasksUsage(e.Graphics, point, pageInfo.Start, GanttUnit.AddUnit(pageInfo.Start, taskUsage.mTimescale.BottomTier.Units, taskUsage.mTimescale.BottomTier.Count * pageInfo.TimescaleColumns), size.Width, size.Height, (int)pageInfo.GridRowsIndexes[0], pageInfo.TimescaleZoomX, pageInfo.Zoom.Y, true);
                    e.Graphics.SetClip(temp, CombineMode.Replace);
                }

                // The border pen is Zoom.Y / 100 wide, capped at 1; zoom 50 gives 0.5.
                float PenWidth = (pageInfo.Zoom.Y / 100f) < 1 ? pageInfo.Zoom.Y / 100f : 1;
                Pen MainLine = new Pen(AlveTra.PseudoDrawing.Color.Black, PenWidth);
                e.Graphics.DrawRectangle(MainLine, e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, pageInfo.UsedHeigth);
                if (pageInfo.IncludesLegend)
                {
                    // On a page that also has grid or timescale content, the legend is drawn in a
                    // 100-pixel white strip at the bottom margin; otherwise the whole page is a
                    // legend page.
                    if (pageInfo.IncludesGrid || pageInfo.IncludesTimescale)
                    {
                        AlveTra.Rectangle legendeRect = new AlveTra.Rectangle(e.MarginBounds.Left, e.MarginBounds.Bottom - 100, e.MarginBounds.Width, 100);
                        e.Graphics.FillRectangle(AlveTra.PseudoDrawing.Brushes.White, legendeRect);
                        PrintLegend(e, (AlveTra.RectangleF)legendeRect);
                    }
                    else
                    {
                        PrintLegendPage(null, e);
                    }
                }
            }
            if (info is PageInfoNotes)
            {
                // Notes pages print their own lines at the page's zoom.
                PageInfoNotes pageInfo = (PageInfoNotes)info;
                NotesPrintComputations.PrintPage(e, pageInfo.Lines, pageInfo.Zoom);
            }
        }

        public bool IsPageBlank(int index)
        {
            // Blank flags are kept on the cached layout's page entries, so they are lost when
            // ResetPagesCounters runs.
            return ((PageInfoBase)GridTimescaleViewsPrintComputations.PagesInfo[index]).IsBlank;
        }

        public void SetPageIsBlank(int index)
        {
            ((PageInfoBase)GridTimescaleViewsPrintComputations.PagesInfo[index]).IsBlank = true;
        }

        AlveTra.PageSettings IPrintable.PageSettings
        {
            get { return PageSettings.GetPrinterSettings().DefaultPageSettings; }
        }

        public int NumberOfPages { get { return GridTimescaleViewsPrintComputations.NumberOfPages; } }


        public override void GoToID(object mObject, int mID)
        {
            int index = 0;
            // Selects each visible task row whose VisibleID matches, and sets the bar to one above
            // its visible position. The loop does not stop at a match, and index counts only
            // visible rows.
            foreach (TRow row in mppTree.TRows)
            {
                if (row.Visible && row.Tag is Velvario.MPPPCL.Mpp.Task && ((row.Tag as Velvario.MPPPCL.Mpp.Task).VisibleID == mID))
                {
                    mppTree.KeyControl = false;
                    mppTree.SelectRow(row, true);
                    vScrollBarTaskUsage.ToRefreshRealScroll = true;
                    vScrollBarTaskUsage.RaiseEvents = true;
                    vScrollBarTaskUsage.Value = Math.Max(vScrollBarTaskUsage.Minimum, index - 1);
                    mppTree.Invalidate(true);
                }
                if (row.Visible)
                {
                    index++;
                }
            }
        }

        public override void GoToDate(DateTime mDate)
        {
            // Dates before the file's earliest start scroll to the bar's minimum, and dates after
            // its finish scroll to the last reachable position.
            DateTime min = Global.app.mFile.EarliestStart;
            DateTime max = Global.app.mFile.ProjectHeader.FinishDate;
            if (DateTime.Compare(mDate, min) < 0)
            {
                ScrollHTo(hScrollBarTaskUsage.Minimum);
                return;
            }

            if (DateTime.Compare(max, mDate) < 0)
            {
                ScrollHTo(hScrollBarTaskUsage.Maximum - hScrollBarTaskUsage.LargeChange + 1);
                return;
            }

            // Other dates scroll to UnitsDifCount from the earliest start to the date, kept
            // between Minimum and Maximum, through the Scroll handler so a split view follows.
            hScrollBarTaskUsage_Scroll(hScrollBarTaskUsage, new ScrollEventArgs(ScrollEventType.ThumbPosition, Math.Max(hScrollBarTaskUsage.Minimum,
                                                                                Math.Min(hScrollBarTaskUsage.Maximum,
                                                                                GanttUnit.UnitsDifCount(mppFile.EarliestStart,
                                                                                                        mDate,
                                                                                                        taskUsage.mTimescale.BottomTier.Units,
                                                                                                        taskUsage.mTimescale.BottomTier.Count)))));
        }
    }
}
