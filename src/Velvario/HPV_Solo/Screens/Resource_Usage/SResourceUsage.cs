/*
 * Shows resources and their assignments in a grid tree on the left and a per-period usage chart
 * with a timescale header on the right, and keeps the two panes scrolling, expanding and
 * highlighting together. The constructor builds the controls around a placeholder
 * ResourceUsageGen. Fill reprocesses resource data, then assigns MPPFileReference, whose setter
 * builds a new generator for the file and view and wires it to the header, chart panel and
 * horizontal scroll bar; RefillResUsage then resets scrolling. Vertical positions are counted in
 * visible tree rows and turned into an index in the generator's RUInfoCol, while horizontal steps
 * move the chart start date by bottom-tier units. Printing lazily computes a page layout that is
 * cached in a field until ResetPagesCounters discards it.
 */
using Velvario.HPV_Solo.Screens.Task_Usage;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using System;
using System.Collections.Generic;
using AlveTra;
using AlveTra.Gantt_Chart;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using ScrollEventArgs = AlveTra.PseudoInteractions.ScrollEventArgs;
using ScrollEventType = AlveTra.PseudoInteractions.ScrollEventType;
using ScrollEventHandler = AlveTra.PseudoInteractions.ScrollEventHandler;
using SplitterEventHandler = AlveTra.PseudoInteractions.SplitterEventHandler;

namespace Velvario.HPV_Solo.Screens.Resource_Usage
{
    public class SResourceUsage : ScreenControl, IDisposable, IPrintable
    {
        private int Pattern;
        private AlveTra.PseudoInteractions.Splitter splitter;
        private AlveTra.PseudoInteractions.Panel panelLeft;
        public AlveTra.GridControl.GridControl mppTree;
        public ResourceUsageGen resUsage;
        private AlveTra.PseudoInteractions.Panel panelTreeHeader;
        public PanelResUsage panelResUsage;
        public AlveTra.PseudoInteractions.PanelDB panelHeader;
        public AlveTra.PseudoInteractions.VScrollBarAdv vScrollBar;
        public AlveTra.PseudoInteractions.HScrollBarAdv hScrollBar;
        private MPPFile mppFile;
        private Panel panelRight;

        /// <summary>
        /// Set by the host; every ResourceUsageGen this screen creates has its ShowZoomDialog
        /// forward to this delegate.
        /// </summary>
        public System.Func<Timescale, MPPDatePattern, ArrayList, System.DateTime, System.DateTime, int, bool, int> ShowUsageZoom;

        /// <summary>
        /// The visible chart start lives on the generator; setting it invalidates this control and
        /// its children so the header and chart redraw from the new date.
        /// </summary>
        public System.DateTime StartDate
        {
            get { return resUsage.mStart; }
            set {
                resUsage.mStart = value;
                Invalidate(true);
            }
        }

        public System.DateTime FinishDate
        {
            // Read-only: the end date is derived by the generator, not by this screen.
            get { return resUsage.endDate; }
        }

        public System.Action<object> ShowInfoDialog;
        public System.Action<object> ShowNotesDialog;

        private GridTimescaleViewsPrintComputations _GridTimescaleViewsPrintComputations;

        public bool needRefresh = true;
        /// <summary>
        /// Re-entrancy guard. vScrollBar_Scroll writes vScrollBar.Value itself, and without
        /// clearing this flag around that write the ValueChanged handler would call
        /// vScrollBar_Scroll again.
        /// </summary>
        private bool vScrollBar_ValueChangedAllowed = true;

        /// <summary>
        /// The generator built here has no file, view or panel, so members that dereference
        /// resUsage work before Fill; the MPPFileReference setter replaces it with a real one.
        /// </summary>
        public SResourceUsage()
        {
            InitializeComponent();
            resUsage = new ResourceUsageGen(null, null, null, this);
            resUsage.ShowZoomDialog = (timescale, datePattern, tasks, earliestStart, projectFinish, widthZoom, usage) => (ShowUsageZoom?.Invoke(timescale, datePattern, tasks, earliestStart, projectFinish, widthZoom, usage)).Value;
            panelResUsage.resUsage = resUsage;
            panelResUsage.hScrollBar = hScrollBar;

            resUsage.ScreenControlParent = this;
            mppTree.ScreenControlParent = this;

            // Scroll is subscribed in InitializeComponent; ValueChanged is added here so that
            // assigning vScrollBar.Value in code, as GoToID and FindNext do, also moves the chart.
            vScrollBar.ValueChanged += vScrollBar_ValueChanged;

            SetOptions();

            FindTasks_status.FieldType = FieldType.LABEL;
        }

        /// <summary>
        /// Sets fixed starting sizes and positions in pixels; the header height and the chart
        /// panel's top and height are adjusted later in the MPPFileReference setter to match the
        /// timescale height.
        /// </summary>
        private void InitializeComponent()
        {
            panelResUsage = new PanelResUsage();
            vScrollBar = new VScrollBarAdv();
            hScrollBar = new HScrollBarAdv();
            splitter = new Splitter();
            panelLeft = new Panel();
            mppTree = new GridControl();
            panelTreeHeader = new Panel();
            panelHeader = new PanelDB();
            panelRight = new Panel();
            // 
            // panelResUsage
            // 
            panelResUsage.Location = new Point(360, 0);
            panelResUsage.Name = "panelResUsage";
            panelResUsage.Size = new Size(432, 664);
            // 
            // panelRight
            // 
            panelRight.Location = new Point(360, 0);
            panelRight.Name = "panelRight";
            panelRight.Size = new Size(432, 664);
            // 
            // vScrollBar
            // 
            vScrollBar.Location = new Point(416, 0);
            vScrollBar.Name = "vScrollBar";
            vScrollBar.Size = new Size(16, 648);
            vScrollBar.Scroll += vScrollBar_Scroll;
            // 
            // hScrollBar
            // 
            hScrollBar.Location = new Point(0, 648);
            hScrollBar.Minimum = -2;
            hScrollBar.Name = "hScrollBar";
            hScrollBar.Size = new Size(432, 16);
            hScrollBar.Scroll += hScrollBar_Scroll;
            // 
            // splitter
            // 
            splitter.Location = new Point(355, 0);
            splitter.Name = "splitter";
            splitter.Size = new Size(4, 664);
            splitter.DoubleClick += splitter_DoubleClick;
            splitter.SplitterMoved += splitter_SplitterMoved;
            // 
            // panelLeft
            // 
            panelLeft.Location = new Point(0, 0);
            panelLeft.Name = "panelLeft";
            panelLeft.Size = new Size(268, 664);
            // 
            // mppTree
            // 
            mppTree.Location = new Point(0, 14);
            mppTree.Name = "mppTree";
            mppTree.Size = new Size(355, 650);
            mppTree.AfterExpand += mppTree_AfterExpand;
            mppTree.AfterCollapse += mppTree_AfterCollapse;
            // 
            // panelTreeHeader
            // 
            panelTreeHeader.Location = new Point(0, 0);
            panelTreeHeader.Name = "panelTreeHeader";
            panelTreeHeader.Size = new Size(355, 14);
            // 
            // panelHeader
            // 
            panelHeader.Location = new Point(246, 0);
            panelHeader.Name = "panelHeader";
            panelHeader.Size = new Size(734, 33);
            // 
            // ResourceUsage
            // 
            Name = "ResourceUsage";
            Size = new Size(792, 664);

            HighlightMousePositionChanged += SResourceUsage_HighlightMousePositionChanged;
        }

        #region Properties

        /// <summary>
        /// Assigning a file rebuilds the tree and the usage generator. Fill and
        /// SetVisibleListItemsForLowerView set AllResources before assigning this, because the tree
        /// is initialised from it.
        /// </summary>
        public MPPFile MPPFileReference
        {
            get { return mppFile; }
            set
            {
                mppFile = value;

                // Must run before the generator is rebuilt, because the chart rows follow the rows
                // the tree produces.
                mppTree.Init(value, View, AllResources);

                try
                {
                    // Copies the current generator's timescale into the view so the zoom level
                    // survives the rebuild. This runs only for the upper pane and only when a
                    // header panel is already attached, as happens at 182 on a previous
                    // assignment; any failure is ignored.
                    if (resUsage.panelHeader != null && panelResUsage.resUsage != null && !IsLower)
                        View.Timescale = panelResUsage.resUsage.mTimescale;
                }
                catch { }

                // The header is exactly one timescale tall and the chart fills the remaining
                // height below it. For example, with a control height of 664 and a timescale
                // height of 33, the chart gets top 33 and height 631.
                panelHeader.Height = View.Timescale.Height;
                panelResUsage.Top = View.Timescale.Height;
                panelResUsage.Height = Height - View.Timescale.Height;

                // A new generator is built for the file and view, and both the panel and this
                // screen point at it from here on.
                panelResUsage.resUsage = new ResourceUsageGen(mppFile, View, panelResUsage, this);
                resUsage = panelResUsage.resUsage;
                resUsage.panelHeader = panelHeader;
                resUsage.ShowZoomDialog = (timescale, datePattern, tasks, earliestStart, projectFinish, widthZoom, usage) => (ShowUsageZoom?.Invoke(timescale, datePattern, tasks, earliestStart, projectFinish, widthZoom, usage)).Value;
                resUsage.panelUsage = panelResUsage;
                resUsage.hScrollBar = hScrollBar;

                // Runs only after the scroll bar is attached at 185; SetHScrollMax relies on this
                // call instead of setting the scroll bar's range itself.
                resUsage.SetHorizontal();

                // The header panel draws through the generator's header drawer, and that drawer
                // gets a back reference to the panel it paints.
                resUsage.panelHeader.mDraw = resUsage.mHeader;
                resUsage.panelHeader.mDraw.mPanel = panelHeader;
                RefillResUsage();
            }
        }

        /// <summary>
        /// Returns both scroll bars to the start and redraws the chart. It does nothing when there
        /// is no generator or its unit is null, and any exception is swallowed.
        /// </summary>
        private void RefillResUsage()
        {
            if (resUsage == null || resUsage.unit == null)
                return;

            try
            {
                hScrollBar.Value = 0;
                vScrollBar.Value = 0;
                SetVScrollMax();

                resUsage.SetHorizontal();
                panelResUsage.resUsage = resUsage;
                // ChangeDate receives the difference between the new position and the last
                // recorded one. With hScroll at 5 and the bar reset to 0, it receives -5, and
                // hScroll then records 0.
                panelResUsage.resUsage.unit.ChangeDate(hScrollBar.Value - panelResUsage.resUsage.hScroll);
                panelResUsage.resUsage.hScroll = hScrollBar.Value;
                panelResUsage.Invalidate(true);
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// With a loaded file, the generator sets the horizontal range; without one, a neutral
        /// 0..100 range is used.
        /// </summary>
        private void SetHScrollMax()
        {
            try
            {
                if (panelResUsage.resUsage != null && panelResUsage.resUsage.mFile != null)
                {
                    panelResUsage.resUsage.SetHorizontal();
                }
                else
                {
                    hScrollBar.Maximum = 100;
                    hScrollBar.Value = 0;
                }
            }
            catch (System.Exception ex)
            {

            }
        }

        /// <summary>
        /// Vertical positions count visible tree rows. The maximum is the item count plus
        /// LargeChange, or LargeChange - 1 when empty, so the highest reachable position (Maximum -
        /// LargeChange + 1, the same bound ScrollHTo uses) is the item count. For example, 20 items
        /// and LargeChange 10 give Maximum 30, so the top row can be at most 21; 0 items give
        /// Maximum 9, so the top row can be at most 0.
        /// </summary>
        private void SetVScrollMax()
        {
            try
            {
                vScrollBar.Minimum = 0;
                if (panelResUsage.resUsage != null && panelResUsage.resUsage.mFile != null)
                {
                    int a = mppTree.ItemsCount;
                    // A negative count is treated as an empty tree.
                    if (a < 0)
                        a = 0;

                    vScrollBar.Value = 0;

                    if (a == 0)
                        a += vScrollBar.LargeChange - 1;
                    else
                        a += vScrollBar.LargeChange;
                    vScrollBar.SmallChange = 1;
                    vScrollBar.Maximum = a;
                }
                else
                {
                    vScrollBar.Maximum = 100;
                    vScrollBar.Value = 0;
                }
            }
            catch (System.Exception ex)
            {

            }
        }

        #endregion

        #region Method OnEvent

        /// <summary>
        /// The tree reports an index among all rows; it is converted to the row's position among
        /// visible rows before the chart expands the same rows.
        /// </summary>
        private void mppTree_AfterExpand(int Index, int Count)
        {
            Index = mppTree.GetRowVisibleIndex(Index);
            resUsage.Expand(Index, Count);
            panelResUsage.Invalidate(true);
        }

        /// <summary>
        /// Uses the same visible-row conversion as expand, so the chart drops the same rows the
        /// tree hid.
        /// </summary>
        private void mppTree_AfterCollapse(int Index, int Count)
        {
            Index = mppTree.GetRowVisibleIndex(Index);
            resUsage.Collapse(Index, Count);
            panelResUsage.Invalidate(true);
        }

        private void ResourceUsage_Load(object sender, System.EventArgs e)
        {
            SetHScrollMax();
        }

        private void vScrollBar_Resize(object sender, System.EventArgs e)
        {
            SetVScrollMax();
            panelResUsage.Invalidate(true);
        }

        /// <summary>
        /// Finds the RUInfoCol entry of the NewValue-th visible row. For visibility [yes, no, yes,
        /// yes] and NewValue 2, the loop counts visible rows at entries 0 and 2 and stops at i = 3.
        /// If NewValue is larger than the number of visible rows, i ends at RUInfoCol.Count.
        /// </summary>
        private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            int i = 0;
            int index = 0;

            for (i = 0; i < resUsage.RUInfoCol.Count; i++)
            {
                if (index == e.NewValue) break;
                if (resUsage.RUInfoCol[i].isVisible)
                    index++;
            }

            if (i >= 0)
            {
                // The tree scrolls by visible position, while the chart's vScroll takes the
                // RUInfoCol index found above.
                mppTree.ScrollVTo(e.NewValue);

                resUsage.vScroll = i;
                panelResUsage.Invalidate(true);
                // Update forces the chart to repaint now, so the tree and chart do not appear out
                // of step while the thumb is dragged.
                panelResUsage.Update();

                // The flag is cleared so this write does not re-enter through
                // vScrollBar_ValueChanged.
                vScrollBar_ValueChangedAllowed = false;

                vScrollBar.Value = e.NewValue;

                vScrollBar_ValueChangedAllowed = true;
            }
        }

        /// <summary>
        /// The index is clamped to the scroll bar's range before it is treated as a thumb move.
        /// </summary>
        public override void ScrollVTo(int index)
        {
            vScrollBar_Scroll(vScrollBar, new ScrollEventArgs(ScrollEventType.ThumbPosition,
                Math.Min(Math.Max(index, vScrollBar.Minimum), vScrollBar.Maximum)));
        }

        public override void AutoFilterActivate(bool Active)
        {
            mppTree.RightButtons_Activate(Active);
        }

        /// <summary>
        /// Sends changes made in code, for example in GoToID, through the same path as a user
        /// scroll. The flag is cleared first because vScrollBar_Scroll assigns Value again.
        /// </summary>
        private void vScrollBar_ValueChanged(object sender, System.EventArgs e)
        {
            if (vScrollBar_ValueChangedAllowed) {
                vScrollBar_ValueChangedAllowed = false;

                vScrollBar_Scroll(vScrollBar, new ScrollEventArgs(ScrollEventType.ThumbPosition, vScrollBar.Value));

                vScrollBar_ValueChangedAllowed = true;
            }
        }

        private void hScrollBar_Resize(object sender, System.EventArgs e)
        {
            SetHScrollMax();
            panelResUsage.Invalidate(true);
        }

        /// <summary>
        /// When the window is split, the upper view is also moved, so both timescales show the same
        /// period.
        /// </summary>
        private void hScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollHTo(e.NewValue);

            if (Global.app.IsWindowSplit) {
                Global.app.upperView.ScrollTimescaleTo(e.NewValue);
            }
        }

        /// <summary>
        /// Ignores unchanged or out-of-range positions; the valid range is Minimum to Maximum -
        /// LargeChange + 1. Each step is one bottom-tier column: with a bottom tier of 2 units,
        /// moving from 3 to 5 shifts StartDate by (5 - 3) * 2 = 4 units.
        /// </summary>
        private void ScrollHTo(int NewValue)
        {
            if (resUsage != null && NewValue != hScrollBar.Value)
            {
                if (NewValue < hScrollBar.Minimum || NewValue > hScrollBar.Maximum - hScrollBar.LargeChange + 1)
                    return;

                var scaleUnitsToShift = (NewValue - hScrollBar.Value) * resUsage.mTimescale.BottomTier.Count;
                // The shift must be computed before hScrollBar.Value changes, because the
                // difference is taken from the old value.
                StartDate = GanttUnit.AddUnit(StartDate, resUsage.mTimescale.BottomTier.Units, scaleUnitsToShift);

                hScrollBar.ToRefreshRealScroll = true;

                if (NewValue > hScrollBar.Maximum)
                    NewValue = hScrollBar.Maximum;

                hScrollBar.Value = NewValue;

                if (panelHeader.mDraw != null)
                {
                    panelHeader.mDraw.SetDate(StartDate);
                    panelHeader.Invalidate(true);
                }
                if (panelResUsage != null)
                {
                    // The chart draws from both mStart and startDate, so both get the new start to
                    // stay consistent with the header.
                    panelResUsage.resUsage.mStart = panelResUsage.resUsage.startDate = StartDate;
                    panelResUsage.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Snaps the splitter to a column boundary. The loop starts with the first column's width,
        /// adds the columns after the tree's horizontal scroll offset until the total reaches the
        /// current split position, then adds 5. With widths 40, 100 and 80, no offset and split
        /// position 150, the total goes 40, 140, 220, so the split position becomes 225.
        /// </summary>
        private void splitter_DoubleClick(object sender, System.EventArgs e)
        {
            if (mppTree != null && mppTree.TColumns != null)
            {
                int w = mppTree.TColumns[0].Width;

                for (var c = mppTree.hScrollBar.Value + 1; c < mppTree.TColumns.Count && w < splitter.SplitPosition; c++)
                    w += mppTree.TColumns[c].Width;

                splitter.SplitPosition = w + 5;
            }
        }

        /// <summary>
        /// Mirrors the split position to the other pane of a split window. Each pane checks which
        /// pane it is, so the copy only goes to the opposite one.
        /// </summary>
        private void splitter_SplitterMoved(object sender, System.EventArgs e)
        {
            if (this == Global.app.upperView && Global.app.IsWindowSplit && Global.app.lowerView.HasSplitter)
                Global.app.lowerView.UpdateSplitterPosition(GetSplitPosition());

            if (this == Global.app.lowerView && Global.app.IsWindowSplit && Global.app.upperView.HasSplitter)
                Global.app.upperView.UpdateSplitterPosition(GetSplitPosition());
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Both arrows move by exactly one bottom-tier column through ScrollHTo's range check.
        /// </summary>
        public override void ScrollTimescaleLeft()
        {
            ScrollHTo(hScrollBar.Value - 1);
        }

        public override void ScrollTimescaleRight()
        {
            ScrollHTo(hScrollBar.Value + 1);
        }

        public override void ScrollTimescaleTo(int index)
        {
            ScrollHTo(index);
        }

        /// <summary>
        /// This screen's timescale scroll bar is never hidden, so hiding and unhiding do nothing
        /// here.
        /// </summary>
        public override void HideTimescaleScrollBar()
        {

        }

        public override void UnhideTimescaleScrollBar()
        {

        }


        public override int GetTimescaleScrollBarValue()
        {
            return hScrollBar.Value;
        }

        public override void SetScrollBarMaximumValue(int maxValue)
        {
            hScrollBar.Maximum = maxValue;
        }

        public override int GetScrollBarMaximumValue()
        {
            return hScrollBar.Maximum;
        }

        /// <summary>
        /// Rebuilding the range through SetHorizontal would lose the current position, so the
        /// position is saved before and written back after.
        /// </summary>
        public override void ResetScrollBarMaximumValueToDefault()
        {
            int hScrollBarValue = hScrollBar.Value;
            panelResUsage.resUsage.SetHorizontal();
            hScrollBar.Value = hScrollBarValue;
        }

        public override ArrayList GetSelectedItems()
        {
            return mppTree.SelectedItems.ToArrayList();
        }

        public ArrayList GetSelectedResources()
        {
            return mppTree.SelectedResources;
        }

        /// <summary>
        /// Shows only the given items in the lower pane. Reassigning the same file reruns the
        /// MPPFileReference setter, which rebuilds the tree and chart around the new list.
        /// </summary>
        public override void SetVisibleListItemsForLowerView(ArrayList visibleItems)
        {
            AllResources = visibleItems;

            Filled = true;
            resUsage.firstTime = true;
            resUsage.ScreenControlParent = this;

            MPPFileReference = mppFile;
            Invalidate(true);
        }

        /// <summary>
        /// A null file leaves the screen as it is.
        /// </summary>
        public override void Fill(MPPFile mFile, string ViewName)
        {
            if (mFile == null)
                return;

            mFile.reprocessResourceData();

            // The shared unassigned pseudo-resource is refilled on each Fill with the file's
            // assignments that have no resource, and its ID and peak are reset.
            var un = Global.app.UnassignedRes;
            un.ResourceAssignments.Clear();
            un.ResourceAssignments.AddRange(mFile.GetAllUnassigned());
            un.UniqueID = 0;
            un.Assignment = new MPPBool(mFile, false);
            un.Peak = new MPPPercent(mFile, 0.0m);

            // SwitchFill is set only on the first Fill, only when a grouping is active and there
            // are unassigned assignments.
            if (!Filled && !Global.app.SwitchFill && !View.Group.IsNoGroup && un.ResourceAssignments.Count > 0) 
                Global.app.SwitchFill = true;

            // AllResources is read from the view only after the base fill, and it must be set
            // before MPPFileReference, which passes it to the tree.
            base.Fill(mFile, ViewName);

            AllResources = View.AllResources;
            Filled = true;
            resUsage.firstTime = true;
            resUsage.ScreenControlParent = this;

            MPPFileReference = mFile;
            SetOptions();
            Invalidate(true);
        }

        /// <summary>
        /// Capability flags the host reads to decide which commands to enable for this screen.
        /// </summary>
        protected override void SetOptions()
        {
            CanGoTo = true;
            CanCollapse = true;
            CanExpand = true;
            HasTimescale = true;
            HasZoom = true;

            CanInsert = true;
            HasSort = true;

            CanFilter = true;
            CanAutoFilter = true;
            CanViewTaskInformation = true;
            CanViewTaskNotes = true;
            CanPrint = true;
            CanCopy = true;
            CanChangeTable = true;
            CanGroup = true;

            HasSplitter = true;

            CanSelectAll = true;

            CanInsertNewTask = true;
            CanFind = true;
        }

        #endregion Overriden Methods

        #region Find and Replace

        /// <summary>
        /// The search position is the focused row's index among all rows. With no focused row, the
        /// search starts at row 0 going down.
        /// </summary>
        public override void FindTasks_Initiate()
        {
            var grid = mppTree;
            FindTasks_status.MaximumIndex = grid.TRows.Count - 1;
            var current = grid.FocusedCell != null ? grid.FocusedCell.PRow : null;
            if (current == null) {
                FindTasks_status.Index = 0; 
                FindTasks_status.Direction = FindTasks_Status.EDirection.Down;
                return;
            } 
            var index = 0;
            // The counter grows for hidden rows as well, so FindTasks_status.Index is an index
            // into TRows, not a visible position.
            for (var r = 0; r < grid.TRows.Count; r++) {
                TRow row = grid.TRows[r];
                if (row.Visible && row == current) {
                    FindTasks_status.Index = index;
                    return;
                }
                index ++;
            }
        }

        public override int ReplaceWith()
        {
            var current = mppTree.FocusedCell != null ? mppTree.FocusedCell.PRow : null;
            return ComputeReplaceWith(current, true);
        }

        public override int ReplaceAllWith()
        {
            return ComputeReplaceAllWith(mppTree, true);
        }

        /// <summary>
        /// Searches from the stored TRows index in the current direction and checks only visible
        /// rows. Each row is matched on Tag2 when set, which carries the assignment on assignment
        /// rows, and otherwise on Tag. Returns false and leaves the status unchanged when nothing
        /// matches.
        /// </summary>
        public override bool FindTasks_FindNext()
        {
            var grid = mppTree;
            if (FindTasks_status.Direction == FindTasks_Status.EDirection.Down) {
                var index = 0;
                var n = 0;
                for (var r = 0; r < grid.TRows.Count; r++) {
                    var row = grid.TRows[r];
                    if (row.Visible) {
                        if (index > FindTasks_status.Index) {
                            object tag = row.Tag;
                            if (row.Tag2 != null) tag = row.Tag2;
                            if (FindTasks_DoesThisTaskMatches(tag, View.ItemsType)) {
                                grid.KeyControl = false;
                                grid.SelectRow(row, true);
                                grid.FocusedCell = row.Cells[1];
                                // n counts visible rows before the match, so the match lands one
                                // row below the top of the chart and stays at the top for the
                                // first row.
                                vScrollBar.Value = Math.Max(vScrollBar.Minimum, n - 1);
                                Invalidate(true);
                                FindTasks_status.Index = index;
                                return true;
                            }
                        }
                        n += 1;
                    }
                    index += 1;
                }
            } else {
                // The backward search starts one row before the stored index and is clamped to the
                // last row. The stored row is deselected explicitly because this branch does not
                // use SelectRow.
                for (var r = Math.Min(grid.TRows.Count - 1, FindTasks_status.Index - 1); r >= 0; r--) {
                    TRow row = grid.TRows[r];
                    if (row.Visible) {
                        object tag = row.Tag;
                        if (row.Tag2 != null) tag = row.Tag2;
                        if (FindTasks_DoesThisTaskMatches(tag, View.ItemsType)) {
                            grid.TRows[FindTasks_status.Index].Selected = false;
                            row.Selected = true;
                            grid.FocusedCell = row.Cells[1];
                            // The backward branch converts the row index to a visible position
                            // before scrolling, with the same one-row offset as the forward
                            // branch.
                            vScrollBar.Value = Math.Max(vScrollBar.Minimum, grid.GetRowVisibleIndex(r) - 1);
                            Invalidate(true);
                            FindTasks_status.Index = r;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion Find and Replace

        public override void InsertColumn()
        {
            mppTree.InsertColumn();

        }

        public override void RefreshTable()
        {
            mppTree.RefreshColumns();
        }

        /// <summary>
        /// Rebuilds the columns, then returns the chart to its first row and period.
        /// </summary>
        public override void RefreshScreenControl()
        {
            RefreshTable();
            RefillResUsage();
            Invalidate(true);
        }

        public override void RefreshScreen(bool newItems, bool preserveFocus = false)
        {
            mppTree.RefreshItems(newItems, preserveFocus);
            Invalidate(newItems);
        }

        /// <summary>
        /// Expanding or collapsing changes which rows are visible, so the view scrolls back to the
        /// top and recomputes the RUInfoCol index for the new visible rows.
        /// </summary>
        public override void ExpandAll()
        {
            mppTree.ExpandAll();
            vScrollBar_Scroll(vScrollBar, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        public override void CollapseAll()
        {
            mppTree.CollapseAll();
            vScrollBar_Scroll(vScrollBar, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        public override void ExpandSelected()
        {
            mppTree.ExpandSelected();
            vScrollBar_Scroll(vScrollBar, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        public override void CollapseSelected()
        {
            mppTree.CollapseSelected();
            vScrollBar_Scroll(vScrollBar, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        public override void ShowLevel(int level)
        {
            mppTree.ShowLevel(level);
            vScrollBar_Scroll(vScrollBar, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
        }

        /// <summary>
        /// Reapplies options by filling again from the application's current file, but only after a
        /// first Fill.
        /// </summary>
        public override void ApplyOptions()
        {
            if (Filled)
            {
                Fill(Global.app.mFile, View.Name);
            }
        }

        public override void ActionsAfterActivated()
        {
            base.ActionsAfterActivated();
            mppTree.Focus();
        }

        public override bool CanResizeRowsInGrid
        {
            get { return false; }
        }

        protected void OnParentChanged(EventArgs e)
        {
            if (Parent != null)
            {
                if (Filled && mppFile != null)
                {
                    ApplyOptions();
                }
            }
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

        public override bool CopyToClipboard()
        {
            return mppTree.CopyToClipboard();
        }
        /// <summary>
        /// Editing commands work only in HPPMode. After an edit, the application refreshes this
        /// view's items so the chart picks up the change.
        /// </summary>
        public override bool PasteFromClipboard()
        {
            if (!Global.HPPMode)
                return false;

            var b = mppTree.PasteFromClipboard();
            Global.app.RefreshItems(View.Name);
            return b;
        }
        public override bool CutToClipboard()
        {
            if (!Global.HPPMode)
                return false;

            var b = mppTree.CutToClipboard();
            Global.app.RefreshItems(View.Name);
            return b;
        }
        /// <summary>
        /// The selection is saved before deleting and restored after the refresh, so it survives
        /// the rows being rebuilt.
        /// </summary>
        public override bool DeleteItem()
        {
            if (Global.HPPMode)
            {
                mppTree.SaveSelection(false);
                var b = mppTree.DeleteItem();
                Global.app.RefreshItems(true, View.Name);
                mppTree.RestoreSelection(false);
                return b;
            }
            return false;
        }
        public override bool ClearContent()
        {
            if (!Global.HPPMode)
                return false;

            var b = mppTree.ClearContent();
            Global.app.RefreshItems(View.Name);
            return b;
        }

        public override void InsertNewItem()
        {
            if (!Global.HPPMode)
                return;

            mppTree.InsertNewItem();
            Global.app.RefreshItems(View.Name);
        }

        /// <summary>
        /// The chart and the tree both relayout for the new timescale before the lower timescale is
        /// refreshed.
        /// </summary>
        public override void ShowTimescale()
        {
            resUsage.RedrawWindowToAccommodateTimescaleChanges();
            mppTree.RedrawWindowToAccommodateTimescaleChanges();
            resUsage.Screen.SetLowerTimescale(true);
        }

        protected override bool ZoomInState()
        {
            return resUsage.ZoomInState();
        }

        protected override bool ZoomOutState()
        {
            return resUsage.ZoomOutState();
        }

        /// <summary>
        /// The generator changes its timescale, then the lower timescale is refreshed to match.
        /// </summary>
        public override void ZoomIn()
        {
            resUsage.ZoomIn();
            SetLowerTimescale(true);
        }

        public override void ZoomOut()
        {
            resUsage.ZoomOut();
            SetLowerTimescale(true);
        }

        public override void ShowZoom()
        {
            resUsage.Zoom(mppTree.SelectedItems.ToArrayList());
        }

        /// <summary>
        /// Only values that differ are assigned, so when the two panes mirror each other the
        /// exchange ends once both match.
        /// </summary>
        public override void UpdateSplitterPosition(int newSplitPosition)
        {
            if (panelLeft.Width != newSplitPosition)
                panelLeft.Width = newSplitPosition;
            if (splitter.SplitPosition != newSplitPosition)
                splitter.SplitPosition = newSplitPosition;
        }

        /// <summary>
        /// The split position is reported as the left panel's width.
        /// </summary>
        public override int GetSplitPosition()
        {
            return panelLeft.Width;
        }

        /// <summary>
        /// An assignment row is identified by a ResourceAssignment in Tag2 and is checked first;
        /// otherwise the dialog opens for the Resource in Tag, unless it is the null resource.
        /// </summary>
        public override void TaskInformation()
        {

            if (mppTree.FocusedCell != null)
            {
                if (mppTree.FocusedCell.PRow.Tag2 is ResourceAssignment)
                {
                    ResourceAssignment r = (ResourceAssignment)mppTree.FocusedCell.PRow.Tag2;
                    ShowInfoDialog?.Invoke(r);
                }
                else
                {
                    if (mppTree.FocusedCell.PRow.Tag != null && mppTree.FocusedCell.PRow.Tag is Resource)
                    {
                        Resource r = (Resource)mppTree.FocusedCell.PRow.Tag;
                        if (!r.IsNull)
                            ShowInfoDialog?.Invoke(r);
                    }
                }
            }
        }

        public override bool HasPrintData()
        {
            return mppTree.ItemsCount > 0;
        }

        /// <summary>
        /// Resolves the row's object in the same order as TaskInformation: assignment in Tag2
        /// first, then the resource in Tag.
        /// </summary>
        public override void TaskNotes()
        {
            if (mppTree.FocusedCell != null)
            {
                if (mppTree.FocusedCell.PRow.Tag2 is ResourceAssignment)
                {
                    ResourceAssignment r = (ResourceAssignment)mppTree.FocusedCell.PRow.Tag2;
                    ShowNotesDialog?.Invoke(r);
                }
                else
                {
                    if (mppTree.FocusedCell.PRow.Tag != null && mppTree.FocusedCell.PRow.Tag is Resource)
                    {
                        Resource r = (Resource)mppTree.FocusedCell.PRow.Tag;
                        ShowNotesDialog?.Invoke(r);
                    }
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes only the usage generator; the controls are left as they are.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (resUsage != null)
            {
                resUsage.Dispose();
            }

        }
        #endregion IDispose Members

        /// <summary>
        /// The chart's highlighted row comes from the tree's row at the highlighted position and is
        /// repainted at once; the tree then applies the same highlight.
        /// </summary>
        private void SResourceUsage_HighlightMousePositionChanged(object sender, HighlightEventArgs e)
        {
            resUsage.HightlightedRow = mppTree.GetRowAt(e.HighlightedRow);
            panelResUsage.Update();

            mppTree.HighlightEventHandler(sender, e);
        }

        /// <summary>
        /// The chart forwards mouse movement as a highlight change only while the tree has focus.
        /// </summary>
        public void panelResUsage_MouseMove(object sender, MouseEventArgs e)
        {
            if (mppTree.Focused)
                RaiseHighlightMousePositionChanged(sender, e.Y);
        }

        private void panelResUsage_MouseDown(object sender, MouseEventArgs e)
        {
            mppTree.Focus();
        }

        /// <summary>
        /// Passes -1 as the row position when the mouse leaves the chart.
        /// </summary>
        private void panelResUsage_MouseLeave(object sender, System.EventArgs e)
        {
            RaiseHighlightMousePositionChanged(sender, -1);
        }

        private void panelHeader_MouseDown(object sender, System.EventArgs e)
        {
            mppTree.Focus();
        }

        #region Printing
        /// <summary>
        /// The layout is computed on first use for the current page settings, tree and timescale,
        /// with a wait cursor during the computation, and is then cached until ResetPagesCounters.
        /// </summary>
        public GridTimescaleViewsPrintComputations GridTimescaleViewsPrintComputations
        {
            get
            {
                if (_GridTimescaleViewsPrintComputations == null)
                {
                    Cursor = Cursors.WaitCursor;
                    _GridTimescaleViewsPrintComputations = AlveTra.GridTimescaleViewsPrintComputations.GetGridTimescaleViewsPrintComputationsFor(PageSettings, mppTree, resUsage.mTimescale, View.Split, -1);
                    Cursor = Cursors.Default;
                }
                return _GridTimescaleViewsPrintComputations;
            }
        }

        /// <summary>
        /// Drops any cached layout and forces a new one, so page counts reflect the current
        /// settings before printing starts.
        /// </summary>
        void IPrintable.PrintStart(RectangleF UsefullPageSize)
        {
            ResetPagesCounters();
            GridTimescaleViewsPrintComputations temp = GridTimescaleViewsPrintComputations; //compute it
        }

        /// <summary>
        /// Releases the layout and clears the cache, so the next print run computes a new one.
        /// </summary>
        void IPrintable.PrintEnd()
        {
            GridTimescaleViewsPrintComputations.Dispose();
            ResetPagesCounters();
        }

        public int NumberOfColumns
        {
            get { return GridTimescaleViewsPrintComputations.NumberOfColumns; }
        }

        public bool HasDataToPrint
        {
            get { return mppTree.TRows.Count > 0; }
        }

        public int NumberOfRows
        {
            get { return GridTimescaleViewsPrintComputations.NumberOfRows; }
        }

        public void ResetPagesCounters()
        {
            if (_GridTimescaleViewsPrintComputations != null)
                _GridTimescaleViewsPrintComputations.Dispose();

            _GridTimescaleViewsPrintComputations = null;
        }


        string IPrintable.Name
        {
            get { return mppTree.mFile.ProjectHeader.ProjectTab; }
        }

        /// <summary>
        /// Prints the common page frame, then draws the page according to its layout type: grid,
        /// timescale and legend pages, or notes pages.
        /// </summary>
        public void PrintPage(PrintPageEventArgs e, int index)
        {
            ScreenControl.PrintPage(this, ref e, this, index);

            object pageInfo = GridTimescaleViewsPrintComputations.PagesInfo[index];
            if (pageInfo is PageInfoGridTimescale)
            {
                PageInfoGridTimescale pageInfoItem = (PageInfoGridTimescale)pageInfo;

                float widthOfGridColumns = 0F;
                if (pageInfoItem.IncludesGrid)
                {
                    mppTree.Print(e.Graphics, e.MarginBounds.Location, pageInfoItem.GridZoom, pageInfoItem.GridRowsIndexes, pageInfoItem.GridColumnsIndexes);
                    // The timescale part starts to the right of the grid columns printed on this
                    // page, or at the left margin when the page has no grid.
                    widthOfGridColumns = pageInfoItem.GridColumnsWidth(mppTree.TColumns);
                }

                if (pageInfoItem.IncludesTimescale)
                {
                    PointF TimescalePointOffset = new PointF(e.MarginBounds.Location.X, e.MarginBounds.Location.Y);
                    TimescalePointOffset.Offset(widthOfGridColumns, 0);
                    SizeF TimescaleArea = new SizeF(e.MarginBounds.Width - widthOfGridColumns, pageInfoItem.UsedHeigth);

                    Rectangle oldClip = e.Graphics.Clip;
                    // Clipping keeps the header and bars inside the timescale area, and the
                    // previous clip is restored after drawing.
                    e.Graphics.SetClip(new RectangleF(TimescalePointOffset, TimescaleArea));

                    // The header height scales with the vertical zoom percentage; with a timescale
                    // 33 tall at 50 percent, it is 16.5.
                    var drawHeader = new DrawHeader(View, resUsage.mTimescale, pageInfoItem.Start, mppFile.EarliestStart, mppFile.ProjectHeader.FinishDate, mppFile.DatePattern, null, resUsage.mTimescale.Height * pageInfoItem.Zoom.Y / 100f);
                    drawHeader.Print(e.Graphics, TimescalePointOffset, pageInfoItem.Start, pageInfoItem.TimescaleZoomX, pageInfoItem.Zoom.Y, 17 * pageInfoItem.Zoom.Y / 100f, false);

                    // The usage bars start below the scaled header.
                    TimescalePointOffset.Offset(0, resUsage.mTimescale.Height * pageInfoItem.Zoom.Y / 100f);
                    // The page covers TimescaleColumns bottom-tier columns from its start date.
                    // With a bottom tier of 1 unit and 12 columns, it ends 12 units later. The
                    // drawing reports whether the area came out blank, which is stored on the
                    // page.
                    pageInfoItem.IsTimescaleBlank = resUsage.DrawResourceUsage(e.Graphics, TimescalePointOffset,
                        pageInfoItem.Start, GanttUnit.AddUnit(pageInfoItem.Start, resUsage.mTimescale.BottomTier.Units,
                        resUsage.mTimescale.BottomTier.Count * pageInfoItem.TimescaleColumns), TimescaleArea.Width, TimescaleArea.Height,
                        (int)pageInfoItem.GridRowsIndexes[0], pageInfoItem.TimescaleZoomX, pageInfoItem.Zoom.Y, true);

                    e.Graphics.SetClip(oldClip, CombineMode.Replace);
                }

                // The border pen width is the vertical zoom as a fraction, capped at 1: 50 percent
                // gives 0.5, and 150 percent gives 1.
                float zoomYFactor = (pageInfoItem.Zoom.Y / 100f) < 1 ? pageInfoItem.Zoom.Y / 100f : 1;
                Pen grayPen = new Pen(Color.Black, zoomYFactor);
                e.Graphics.DrawRectangle(grayPen, e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, pageInfoItem.UsedHeigth);

                if (pageInfoItem.IncludesLegend)
                {
                    // With other content on the page, the legend fills a white 100-high strip at
                    // the bottom margin; otherwise the legend is printed as its own page.
                    if (pageInfoItem.IncludesGrid || pageInfoItem.IncludesTimescale)
                    {
                        Rectangle r = new Rectangle(e.MarginBounds.Left, e.MarginBounds.Bottom - 100f, e.MarginBounds.Width, 100f);
                        e.Graphics.FillRectangle(Brushes.White, r);

                        PrintLegend(e, (RectangleF)r);
                    }
                    else
                    {
                        PrintLegendPage(null, e);
                    }
                }
            }
            if (pageInfo is PageInfoNotes)
            {
                PageInfoNotes pageInfoItem = (PageInfoNotes)pageInfo;
                NotesPrintComputations.PrintPage(e, pageInfoItem.Lines, pageInfoItem.Zoom);
            }
        }

        public bool IsPageBlank(int index)
        {
            return ((PageInfoBase)GridTimescaleViewsPrintComputations.PagesInfo[index]).IsBlank;
        }

        public void SetPageIsBlank(int index)
        {
            ((PageInfoBase)GridTimescaleViewsPrintComputations.PagesInfo[index]).IsBlank = true;
        }

        /// <summary>
        /// Implemented explicitly because of a name conflict; it returns the default page settings
        /// of the configured printer.
        /// </summary>
        PageSettings IPrintable.PageSettings //name conflict, needs explicit implementation
        {
            get { return PageSettings.GetPrinterSettings().DefaultPageSettings; }
        }

        public int NumberOfPages
        {
            get { return GridTimescaleViewsPrintComputations.NumberOfPages; }
        }
        #endregion

        /// <summary>
        /// i2 counts visible rows, so a resource with the given ID is selected and scrolled to one
        /// row below the top. Setting Value goes through ValueChanged, which moves the chart as
        /// well.
        /// </summary>
        public override void GoToID(object mObject, int mID)
        {
            int i2 = 0;
            foreach (TRow Row in mppTree.TRows)
            {
                if (Row.Visible)
                {
                    if (Row.Tag is Resource)
                    {
                        if ((Row.Tag as Resource).ID == mID)
                        {
                            mppTree.KeyControl = false;
                            mppTree.SelectRow(Row, true);
                            vScrollBar.ToRefreshRealScroll = true;
                            vScrollBar.RaiseEvents = true;
                            vScrollBar.Value = Math.Max(vScrollBar.Minimum, i2 - 1);
                            Invalidate(true);
                        }
                    }
                    i2++;
                }
            }
        }

        /// <summary>
        /// Converts the date to the number of bottom-tier steps from the project's earliest start,
        /// the unit ScrollHTo uses, and clamps it to the scroll range. It goes through the Scroll
        /// handler, so a split upper view follows too.
        /// </summary>
        public override void GoToDate(System.DateTime mDate)
        {
            hScrollBar_Scroll(hScrollBar, new ScrollEventArgs(ScrollEventType.ThumbPosition, Math.Max(hScrollBar.Minimum, Math.Min(hScrollBar.Maximum - hScrollBar.LargeChange + 1, GanttUnit.UnitsDifCount(mppFile.EarliestStart, mDate,
                resUsage.mTimescale.BottomTier.Units, resUsage.mTimescale.BottomTier.Count)))));
        }
    }
}
