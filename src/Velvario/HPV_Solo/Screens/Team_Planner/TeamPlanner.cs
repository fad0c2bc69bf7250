/*
 * Shows resources against a timeline in two grid-and-timeline pairs: a main pair (gridControl with
 * teamPlannerControl) and a second pair for unassigned items placed below it. Fill rebuilds both
 * pairs from an MPPFile and the current View, then restores the vertical position, the horizontal
 * date and the capability flags. One shared vertical scroll bar drives the main grid and the main
 * timeline through its ValueChanged handler. Horizontal scroll and timescale calls are sent to
 * both timelines, so they stay aligned. Printing has two routes: the PrintStart/Print event pair,
 * which switches PrintData between a grid stage and a timeline stage, and the IPrintable members,
 * which draw pages from a lazily built GridTimescaleViewsPrintComputations.
 */
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.support.Fill;
using Velvario.MPPPCL.Support.Collections;
using Velvario.TeamScheduling;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using System;
using System.Linq;

namespace Velvario.HPV_Solo.Screens.Team_Planner
{
    /// <summary>
    /// Screen control for the team planner. Most commands go to the main grid, and edits that
    /// change data are gated by AlveTra.Global.HPPMode and followed by a Global.app.RefreshItems
    /// call.
    /// </summary>
    public class STeamPlanner : AlveTra.Screens.ScreenControl, IDisposable, AlveTra.IPrintable
    {

        #region Private members

        /// <summary>
        /// Host panels for the main pair. Fill makes panelGrid the parent of gridControl and
        /// panelGantt the parent of teamPlannerControl, and UpdateSplitterPosition keeps
        /// panelGrid's width equal to the splitter position.
        /// </summary>
        private AlveTra.PseudoInteractions.Panel panelScroll = new AlveTra.PseudoInteractions.Panel();
        private AlveTra.PseudoInteractions.Panel panelGrid = new AlveTra.PseudoInteractions.Panel();
        private AlveTra.PseudoInteractions.Panel panelGantt = new AlveTra.PseudoInteractions.Panel();

        /// <summary>
        /// Host panels for the unassigned pair, placed at y 488 so that pair sits below the main
        /// one; Fill parents gridControlUnassigned and teamPlannerControlUnassigned into them.
        /// </summary>
        private AlveTra.PseudoInteractions.Panel panelGridUnassigned = new AlveTra.PseudoInteractions.Panel();
        private AlveTra.PseudoInteractions.Panel panelGanttUnassigned = new AlveTra.PseudoInteractions.Panel();


        private AlveTra.PseudoInteractions.Panel panel = new AlveTra.PseudoInteractions.Panel();

        #endregion

        /// <summary>
        /// The single vertical scroll bar for the screen. vScrollBar_ValueChanged forwards its
        /// value to gridControl and teamPlannerControl, but not to the unassigned pair.
        /// </summary>
        public AlveTra.PseudoInteractions.VScrollBarAdv vScrollBar = new AlveTra.PseudoInteractions.VScrollBarAdv();

        /// <summary>
        /// Main grid: find, selection, clipboard, expand/collapse and the event-based print path
        /// all read from this grid.
        /// </summary>
        public AlveTra.GridControl.GridControl gridControl = new AlveTra.GridControl.GridControl();

        /// <summary>
        /// Grid for the unassigned pair; it is initialised, refreshed and given options alongside
        /// the main grid, but it is not vertically scrolled by vScrollBar.
        /// </summary>
        public AlveTra.GridControl.GridControl gridControlUnassigned = new AlveTra.GridControl.GridControl();

        /// <summary>
        /// Reports 0 when the scroll bar has not been created, so callers never need a null check.
        /// </summary>
        public override int VScrollBarValue
        {
            get
            {
                return vScrollBar == null ? 0 : vScrollBar.Value;
            }
        }
        /// <summary>
        /// Both timeline controls are created in InitializeComponent with this screen as owner; the
        /// constructor then links each one to its grid.
        /// </summary>
        public TeamPlannerControl teamPlannerControl;
        public TeamPlannerControl teamPlannerControlUnassigned;

        private AlveTra.PseudoInteractions.Splitter splitter = new AlveTra.PseudoInteractions.Splitter();
        private AlveTra.PseudoInteractions.Panel panelSplitUnassigned = new AlveTra.PseudoInteractions.Panel();
        /// <summary>
        /// The item list last passed to SetVisibleListItemsForLowerView; PrintStart cancels
        /// printing while it is null or empty.
        /// </summary>
        private ArrayList AllTasks = null;
        /// <summary>
        /// While false, vScrollBar_ValueChanged ignores value changes and the grid and timeline are
        /// not scrolled.
        /// </summary>
        private bool vScrollBar_ValueChangedAllowed = true;
        /// <summary>
        /// Stays false until ActionsAfterActivated sets it, after the screen has been activated.
        /// </summary>
        public bool splitter_SplitterMovedAllowed = false;

        /// <summary>
        /// InitializeComponent must run first because it creates teamPlannerControl and
        /// teamPlannerControlUnassigned; the linkedGrid assignments below would throw a
        /// NullReferenceException without them.
        /// </summary>
        public STeamPlanner()
        {
            InitializeComponent();

            // When a View is already available, its stored split is applied to the splitter and
            // the grid panel width.
            if (View != null)
            {
                int vSplit = View.Split;
                UpdateSplitterPosition(vSplit);
            }

            // Row height changes in the main grid are forwarded to the main timeline, so each bar
            // row stays the same height as its grid row.
            gridControl.NumberOfRowsForRowChanged += new AlveTra.GridControl.GridControl.DelegateNumberOfRowsForRowChanged(this.gridControl_NumberOfRowsForRowChanged);
            this.gridControl.Focus();
            // Each timeline is tied to its own grid: the main timeline to gridControl, the
            // unassigned timeline to gridControlUnassigned.
            this.teamPlannerControl.linkedGrid = gridControl;
            this.teamPlannerControlUnassigned.linkedGrid = gridControlUnassigned;
            // Capability flags are set here and again at the end of every Fill.
            SetOptions();
        }

        /// <summary>
        /// Builds the layout in code: the main grid and timeline sit at y 0 and the unassigned ones
        /// at y 488, and the grids sit left of the timelines at x 608. It also hooks the scroll
        /// bar's ValueChanged and Scroll events, the main grid's AfterCollapse/AfterExpand events
        /// and Resize. Only the main grid's expand/collapse events are wired, so only the main
        /// timeline follows them.
        /// </summary>
        private void InitializeComponent()
        {
            this.teamPlannerControl = new TeamPlannerControl(this);
            this.teamPlannerControlUnassigned = new TeamPlannerControl(this);
            // 
            // panelScroll
            // 
            this.panelScroll.Location = new AlveTra.PseudoDrawing.Point(680, 0);
            this.panelScroll.Name = "panelScroll";
            this.panelScroll.Size = new AlveTra.PseudoDrawing.Size(16, 352);
            // 
            // vScrollBar
            // 
            this.vScrollBar.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new AlveTra.PseudoDrawing.Size(16, 336);
            this.vScrollBar.ValueChanged += new System.EventHandler(this.vScrollBar_ValueChanged);
            this.vScrollBar.Scroll += new AlveTra.PseudoInteractions.ScrollEventHandler(this.vScrollBar_Scroll);
            // 
            // panel
            // 
            this.panel.Location = new AlveTra.PseudoDrawing.Point(0, 836);
            this.panel.Name = "panel";
            this.panel.Size = new AlveTra.PseudoDrawing.Size(16, 16);
            // 
            // panelGrid
            // 
            this.panelGrid.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.panelGrid.Name = "panelGrid";
            this.panelGrid.Size = new AlveTra.PseudoDrawing.Size(634, 352);

            this.panelGridUnassigned.Location = new AlveTra.PseudoDrawing.Point(0, 488);
            this.panelGridUnassigned.Name = "panelGridUnassigned";
            this.panelGridUnassigned.Size = new AlveTra.PseudoDrawing.Size(634, 352);

            // 
            // gridControl
            // 
            gridControl.Highlight = -1;
            this.gridControl.Name = "gridControl";
            this.gridControl.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.gridControl.Size = new AlveTra.PseudoDrawing.Size(600, 348);
            this.gridControl.AfterCollapse += new AlveTra.GridControl.GridControl.RowAfterCollapseDelegate(this.gridControl_AfterCollapse);
            this.gridControl.AfterExpand += new AlveTra.GridControl.GridControl.RowAfterExpandDelegate(this.gridControl_AfterExpand);

            this.gridControlUnassigned.Highlight = -1;
            this.gridControlUnassigned.Name = "gridControlUnassigned";
            this.gridControlUnassigned.Location = new AlveTra.PseudoDrawing.Point(0, 488);
            this.gridControlUnassigned.Size = new AlveTra.PseudoDrawing.Size(600, 348);

            this.gridControl.ScreenControlParent = this;
            this.gridControlUnassigned.ScreenControlParent = this;

            // 
            // panelGantt
            // 
            this.panelGantt.Location = new AlveTra.PseudoDrawing.Point(608, 0);
            this.panelGantt.Name = "panelGantt";
            this.panelGantt.Size = new AlveTra.PseudoDrawing.Size(72, 356);

            this.panelGanttUnassigned.Location = new AlveTra.PseudoDrawing.Point(608, 488);
            this.panelGanttUnassigned.Name = "panelGanttUnassigned";
            this.panelGanttUnassigned.Size = new AlveTra.PseudoDrawing.Size(72, 352);

            this.panelSplitUnassigned.Name = "panelSplitUnassigned";
            this.panelSplitUnassigned.Height = 25;
            // 
            // teamPlannerControl
            // 
            this.teamPlannerControl.File = null;
            this.teamPlannerControl.Location = new AlveTra.PseudoDrawing.Point(608, 0);
            this.teamPlannerControl.Name = "teamPlannerControl";
            this.teamPlannerControl.Size = new AlveTra.PseudoDrawing.Size(68, 348);

            this.teamPlannerControlUnassigned.File = null;
            this.teamPlannerControlUnassigned.Location = new AlveTra.PseudoDrawing.Point(608, 488);
            this.teamPlannerControlUnassigned.Name = "teamPlannerControlUnassigned";
            this.teamPlannerControlUnassigned.Size = new AlveTra.PseudoDrawing.Size(68, 348);


            // 
            // STeamPlanner
            // 
            this.Name = "STeamPlanner";
            this.Size = new AlveTra.PseudoDrawing.Size(696, 352);
            this.Resize += new System.EventHandler(this.SGanttChart_Resize);

        }

        public override void HideTimescaleScrollBar()
        {

        }
        public override void UnhideTimescaleScrollBar()
        {

        }
        /// <summary>
        /// Reads only the main timeline; the scroll methods below move both timelines, so the two
        /// values are expected to match.
        /// </summary>
        public override int GetTimescaleScrollBarValue()
        {
            return teamPlannerControl.hScrollBar.Value;
        }
        /// <summary>
        /// Left, right and absolute horizontal scrolls are applied to both timelines so their dates
        /// stay lined up.
        /// </summary>
        public override void ScrollTimescaleLeft()
        {
            teamPlannerControl.ScrollLeft();
            teamPlannerControlUnassigned.ScrollLeft();
        }
        public override void ScrollTimescaleRight()
        {
            teamPlannerControl.ScrollRight();
            teamPlannerControlUnassigned.ScrollRight();
        }
        public override void ScrollTimescaleTo(int index)
        {
            teamPlannerControl.ScrollHTo(index);
            teamPlannerControlUnassigned.ScrollHTo(index);
        }
        /// <summary>
        /// Sets the maximum on both timelines, while GetScrollBarMaximumValue reads it back from
        /// the main one only.
        /// </summary>
        public override void SetScrollBarMaximumValue(int maxValue)
        {
            teamPlannerControl.hScrollBar.Maximum = maxValue;
            teamPlannerControlUnassigned.hScrollBar.Maximum = maxValue;
        }
        public override int GetScrollBarMaximumValue()
        {
            return teamPlannerControl.hScrollBar.Maximum;
        }
        /// <summary>
        /// SetHorizontal recomputes the main timeline's scroll range and can move its position. The
        /// current value is saved first and written back afterwards so the view keeps showing the
        /// same place. Only the main timeline is reset here.
        /// </summary>
        public override void ResetScrollBarMaximumValueToDefault()
        {
            int value = teamPlannerControl.hScrollBar.Value;
            teamPlannerControl.SetHorizontal();
            teamPlannerControl.hScrollBar.Value = value;
        }
        /// <summary>
        /// Prepares a search over the main grid's rows. With no focused cell, the search starts at
        /// index 0 going down. Otherwise Index becomes the focused row's position in TRows,
        /// counting hidden rows too; for example, with rows [A visible, B hidden, C visible and
        /// focused], Index is 2. If the focused row is not found among the visible rows, Index
        /// keeps its previous value.
        /// </summary>
        public override void FindTasks_Initiate()
        {
            FindTasks_status.MaximumIndex = gridControl.TRows.Count - 1;
            AlveTra.GridControl.TRow row = gridControl.FocusedCell == null ? null : gridControl.FocusedCell.PRow;
            if (row == null)
            {
                FindTasks_status.Index = 0;
                FindTasks_status.Direction = AlveTra.Screens.ScreenControl.FindTasks_Status.EDirection.Down;
            }
            else
            {
                int i = 0;
                foreach (AlveTra.GridControl.TRow tRow in gridControl.TRows)
                {
                    if (tRow.Visible)
                    {
                        if (tRow == row)
                        {
                            FindTasks_status.Index = i;
                            break;
                        }
                    }
                    i++;
                }
            }
        }
        /// <summary>
        /// Replacement works on the focused row of the main grid, or on no row when nothing is
        /// focused.
        /// </summary>
        public override int ReplaceWith()
        {
            AlveTra.GridControl.TRow row = gridControl.FocusedCell == null ? null : gridControl.FocusedCell.PRow;
            return base.ComputeReplaceWith(row, false);
        }
        public override int ReplaceAllWith()
        {
            return base.ComputeReplaceAllWith(gridControl, false);
        }
        /// <summary>
        /// Finds the next matching row from FindTasks_status.Index. Index holds a raw position in
        /// TRows, hidden rows included, and the stored Index is updated on each hit so the next
        /// call continues past it. Returns false without changing the selection when nothing
        /// matches.
        /// </summary>
        public override bool FindTasks_FindNext()
        {
            if (FindTasks_status.Direction == AlveTra.Screens.ScreenControl.FindTasks_Status.EDirection.Down)
            {
                // visibleTasksIndex counts every row, hidden ones included, so it can be compared
                // with Index; visibleTasksCount counts only the visible rows before the current
                // one and drives the scroll position.
                int visibleTasksIndex = 0;
                int visibleTasksCount = 0;
                foreach (AlveTra.GridControl.TRow gridRow in gridControl.TRows)
                {
                    if (gridRow.Visible)
                    {
                        // Only rows strictly after the current Index are tested, so repeated calls
                        // step forward through the matches.
                        if (visibleTasksIndex > FindTasks_status.Index)
                        {

                            object obj = gridRow.Tag;
                            if (FindTasks_DoesThisTaskMatches(obj, View.ItemsType) == true)
                            {
                                gridControl.KeyControl = false;
                                gridControl.SelectRow(gridRow, true);
                                // Focus goes to the second cell of the row (Cells[1]), not the
                                // first.
                                this.gridControl.FocusedCell = gridRow.Cells[1];
                                // Scrolls so the match is one row below the top. For example, if
                                // the match is the fifth visible row, visibleTasksCount is 4 and
                                // the scroll value is 3. Math.Max keeps the value from going below
                                // the minimum when the match is the first row.
                                vScrollBar.Value = Math.Max(vScrollBar.Minimum, visibleTasksCount - 1);
                                Invalidate(true);
                                FindTasks_status.Index = visibleTasksIndex;
                                return true;
                            }
                        }
                        visibleTasksCount++;
                    }
                    visibleTasksIndex++;
                }
            }
            else
            {
                // Upward search starts one row above the current Index, capped at the last row,
                // and walks back to row 0, skipping hidden rows.
                for (int i = Math.Min(gridControl.TRows.Count - 1, FindTasks_status.Index - 1); i >= 0; i--)
                {
                    AlveTra.GridControl.TRow gridRow = gridControl.TRows[i];
                    if (gridRow.Visible)
                    {
                        object obj = gridRow.Tag;
                        if (FindTasks_DoesThisTaskMatches(obj, View.ItemsType) == true)
                        {
                            // The previously found row is deselected by its raw index before the
                            // new match is selected.
                            gridControl.TRows[FindTasks_status.Index].Selected = false;
                            gridRow.Selected = true;
                            this.gridControl.FocusedCell = gridRow.Cells[1];
                            // Here the scroll target comes from GetRowVisibleIndex, because the
                            // loop runs backwards and keeps no visible-row counter.
                            vScrollBar.Value = Math.Max(vScrollBar.Minimum, gridControl.GetRowVisibleIndex(i) - 1);
                            Invalidate(true);
                            FindTasks_status.Index = i;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Runs after activation: it enables the splitter flag, calls the splitter handler once,
        /// applies the default expansion, and gives keyboard focus to the main grid.
        /// </summary>
        public override void ActionsAfterActivated()
        {
            base.ActionsAfterActivated();
            splitter_SplitterMovedAllowed = true;
            splitter_SplitterMoved(splitter, null);
            DefaultExpand();
            gridControl.Focus();
        }

        /// <summary>
        /// Stores the list for the print path and rebuilds only the main grid and main timeline
        /// from the global app's file with this explicit item list; the unassigned pair is not
        /// touched.
        /// </summary>
        public override void SetVisibleListItemsForLowerView(ArrayList visibleItems)
        {
            AllTasks = visibleItems;
            gridControl.Init(AlveTra.Global.app.mFile, View, visibleItems);
            teamPlannerControl.Init(AlveTra.Global.app.mFile, View, visibleItems);
            gridControl.Invalidate(true);
            teamPlannerControl.Invalidate(true);
        }

        /// <summary>
        /// Only the main grid's selection is returned.
        /// </summary>
        public override ArrayList GetSelectedItems()
        {
            return gridControl.SelectedItems.ToArrayList();
        }
        /// <summary>
        /// Filled is cleared before calling Fill, so Fill's wasFilled check can take the first-fill
        /// path and widen the grid panels again. The grid's current file and the View's name are
        /// reused.
        /// </summary>
        public override void RefreshScreen(bool newItems, bool preserveFocus = false)
        {
            Invalidate(newItems);
            this.Filled = false;
            this.Fill(gridControl.mFile, View.Name);
        }

        /// <summary>
        /// Rebuilds the whole screen from a file. A null file returns at once and leaves every
        /// control as it was.
        /// </summary>
        public override void Fill(Velvario.MPPPCL.Mpp.MPPFile mFile, string ViewName)
        {
            if (mFile == null)
            {
                return;
            }

            // Resource data is reprocessed before the resources are read below.
            mFile.reprocessResourceData();

            // Rows are made at least as tall as a team planner bar. For example, a MinRowHeight of
            // 16 with a BarHeightTeamPlanner of 20 becomes 20; a taller minimum is kept.
            if (View != null && View.MinRowHeight < View.TPLayout.BarHeightTeamPlanner)
            {
                View.MinRowHeight = View.TPLayout.BarHeightTeamPlanner;
            }

            // Every resource takes the rollup level stored in the layout, so a level chosen
            // through ShowLevel is applied again on each refill.
            foreach (Resource res in View.GetAllResources(true))
            {
                res.RollupLevel = View.TPLayout.Rollup;
            }

            base.Fill(mFile, ViewName);

            // The previous Filled state is kept for the first-fill width check. Filled is set
            // before the scroll calls below, because the scroll handlers ignore changes while
            // Filled is false.
            bool wasFilled = Filled;
            Filled = true;


            // The controls are placed into their host panels before Init, for both pairs.
            teamPlannerControl.Parent = panelGantt;
            teamPlannerControlUnassigned.Parent = panelGanttUnassigned;

            teamPlannerControl.Init(mFile, View);
            teamPlannerControlUnassigned.Init(mFile, View);

            gridControl.Parent = panelGrid;
            gridControlUnassigned.Parent = panelGridUnassigned;
            gridControl.Init(mFile, View);
            gridControlUnassigned.Init(mFile, View);

            // Only on a first fill are both grid panels widened to 1000; a refill keeps whatever
            // width they have.
            if (!wasFilled)
            {
                panelGrid.Size = new AlveTra.PseudoDrawing.Size(1000, panelGrid.Size.Height);
                panelGridUnassigned.Size = new AlveTra.PseudoDrawing.Size(1000, panelGridUnassigned.Size.Height);
            }

            // ResetScroll is false only while the keepScroll overload of Fill is running. In that
            // case the timeline's vertical offset is copied from the grid instead of jumping back
            // to the top.
            if (gridControl.ResetScroll)
            {
                vScrollBar.Value = 0;
            }
            else
            {
                teamPlannerControl.vScroll = gridControl.vScrollBar_Value_Real;
            }

            // The scroll range is nine more than the item count; for example, 40 items give a
            // maximum of 49.
            vScrollBar.Maximum = 9 + gridControl.ItemsCount;


            SetOptions();

            // A ScrollDate of DateTime.MinValue means no saved position. It then falls back to the
            // status date when the status date differs from the finish date, or when the finish
            // date is on or after the current date. Otherwise the date stays MinValue, which
            // GoToDate sends to the start of the timeline when it precedes the earliest start.
            DateTime date = View.ScrollDate;

            if (date == DateTime.MinValue)
            {
                if (DateTime.Compare(mFile.ProjectHeader.DateStatus.Date, mFile.ProjectHeader.FinishDate.Date) != 0 ||
                    DateTime.Compare(mFile.ProjectHeader.FinishDate.Date, mFile.ProjectHeader.CurrentDate.Date) >= 0)
                {
                    date = mFile.ProjectHeader.DateStatus;
                }
            }

            this.GoToDate(date);

            // The saved row index is applied to the main grid and the main timeline directly, not
            // through vScrollBar.
            gridControl.ScrollVTo(View.ScrollIndex);
            teamPlannerControl.ScrollVTo(View.ScrollIndex);

            UpdateUnassignedCount(mFile);
            Invalidate(true);
        }


        /// <summary>
        /// Sets ResetScroll to false around the call so Fill keeps the current vertical position,
        /// then sets it back to true so later plain Fill calls start at the top again.
        /// </summary>
        public override void Fill(bool keepScroll, Velvario.MPPPCL.Mpp.MPPFile mFile, string ViewName)
        {
            this.gridControl.ResetScroll = false;
            Fill(mFile, ViewName);
            this.gridControl.ResetScroll = true;
        }

        /// <summary>
        /// Re-initialises all four controls with their existing files. The main timeline's
        /// horizontal value is saved first and written to both timelines afterwards, so Init and
        /// DefaultExpand leave them showing the same dates.
        /// </summary>
        public override void FillControlsAgain()
        {
            base.FillControlsAgain();
            int value = teamPlannerControl.hScrollBar.Value;
            teamPlannerControl.Init(gridControl.mFile, View);
            teamPlannerControlUnassigned.Init(gridControlUnassigned.mFile, View);

            gridControl.Init(gridControl.mFile, View);
            gridControlUnassigned.Init(gridControlUnassigned.mFile, View);
            DefaultExpand();
            teamPlannerControl.hScrollBar.Value = value;
            teamPlannerControlUnassigned.hScrollBar.Value = value;
            // The vertical range can only grow here. For example, a maximum of 49 with 60 rows
            // becomes 60, while 30 rows leave it at 49.
            vScrollBar.Maximum = Math.Max(vScrollBar.Maximum, gridControl.TRows.Count);
            // Re-applies the current vertical value through ScrollVTo, which clamps it into the
            // range.
            this.ScrollVTo(vScrollBar.Value);

            Invalidate(true);
        }
        /// <summary>
        /// Sets the inherited capability flags for this screen. Because this runs in the
        /// constructor and again at the end of every Fill, any of these flags changed elsewhere are
        /// put back to these values on the next fill.
        /// </summary>
        protected override void SetOptions()
        {
            CanCollapse = true;
            CanExpand = true;
            CanIndent = false;
            CanOutdent = false;
            HasTimescale = true;
            HasZoom = true;
            CanInsert = false;
            CanSelectAll = false;
            CanFind = false;
            CanGoTo = false;
            CanFilter = true;
            CanAutoFilter = true;
            CanProgressLines = false;
            HasSort = true;
            CanCopy = false;
            CanExport = false;
            CanViewTaskInformation = true;
            CanChangeTable = false;
            CanPrint = true;
            CanScrollToTask = false;
            CanViewTaskNotes = true;
            HasLayout = false;
            HasGridlines = true;
            CanGroup = true;
            CanFillControlsAgain = true;
            HasSplitter = true;
            CanInsertNewTask = false;

        }
        public override void ShowTimescale()
        {
        }
        /// <summary>
        /// Progress lines, layout and gridlines are forwarded to the main timeline only.
        /// </summary>
        public override void ShowPogressLine()
        {
            teamPlannerControl.ShowProgressLines();
        }
        public override void ShowLayout()
        {
            teamPlannerControl.ShowLayout();
        }
        public override void ShowGridlines()
        {
            teamPlannerControl.ShowGridlines();
        }
        /// <summary>
        /// Zooms the main timeline to the items selected in the main grid.
        /// </summary>
        public override void ShowZoom()
        {
            this.teamPlannerControl.Zoom(gridControl.SelectedItems.ToArrayList());
        }
        protected override bool ZoomInState()
        {
            return teamPlannerControl.ZoomInState();
        }
        protected override bool ZoomOutState()
        {
            return teamPlannerControl.ZoomOutState();
        }
        /// <summary>
        /// Only the main timeline zooms here; the unassigned timeline changes only when
        /// synchronizeZoomIn or synchronizeZoomOut is called. The lower timescale is refreshed and
        /// ZoomIndex is set to -1 after each step.
        /// </summary>
        public override void ZoomIn()
        {
            teamPlannerControl.ZoomIn();
            SetLowerTimescale(true);
            ZoomIndex = -1;
        }
        public override void ZoomOut()
        {
            teamPlannerControl.ZoomOut();
            SetLowerTimescale(true);
            ZoomIndex = -1;

        }
        /// <summary>
        /// Each value is written only when it differs. Afterwards the splitter position and
        /// panelGrid's width are equal, which is what GetSplitPosition relies on.
        /// </summary>
        public override void UpdateSplitterPosition(int newSplitPosition)
        {
            if (splitter.SplitPosition != newSplitPosition) splitter.SplitPosition = newSplitPosition;
            if (panelGrid.Width != newSplitPosition) panelGrid.Width = newSplitPosition;
        }
        public override int GetSplitPosition()
        {
            return panelGrid.Width;
        }
        private void UpdateUnassignedCount(Velvario.MPPPCL.Mpp.MPPFile mFile)
        {

            if (mFile == null)
            {
                return;
            }
            int count = 0;
            foreach (Task task in mFile.GetAllUnassignedTasksActiveOnly())
            {
                if (task.IsUnassigned && !task.Milestone)
                {
                    count++;

                }

            }

        }
        /// <summary>
        /// Columns are refreshed on both grids; RefreshScreenControl then repaints both timelines.
        /// </summary>
        public override void RefreshTable()
        {
            gridControl.RefreshColumns();
            gridControlUnassigned.RefreshColumns();
        }
        public override void RefreshScreenControl()
        {
            RefreshTable();
            teamPlannerControl.Invalidate(true);
            teamPlannerControlUnassigned.Invalidate(true);
        }
        public override bool LinkTasks()
        {
            return false;
        }
        public override bool UnlinkTasks()
        {
            return true;
        }
        /// <summary>
        /// Forwards the collapsed row range to the main timeline, so its bars hide the same rows
        /// the grid just hid and the two stay row-aligned.
        /// </summary>
        private void gridControl_AfterCollapse(int Index, int Count)
        {
            teamPlannerControl.Collapse(Index, Count);
        }
        private void gridControl_AfterExpand(int Index, int Count)
        {
            teamPlannerControl.Expand(Index, Count);
        }

        /// <summary>
        /// Drag or arrow scrolling is copied into Value only after the screen is filled; the new
        /// value then reaches the grid and timeline through vScrollBar_ValueChanged.
        /// </summary>
        private void vScrollBar_Scroll(object sender, AlveTra.PseudoInteractions.ScrollEventArgs e)
        {
            if (Filled)
            {
                vScrollBar.Value = e.NewValue;
            }
        }
        /// <summary>
        /// Clamps the index into the scroll bar's range before applying it. For example, with a
        /// range of 0 to 49, 60 becomes 49 and -3 becomes 0. Before the first fill the call has no
        /// effect.
        /// </summary>
        public override void ScrollVTo(int index)
        {
            index = Math.Max(vScrollBar.Minimum, index);
            index = Math.Min(vScrollBar.Maximum, index);

            if (Filled)
            {
                vScrollBar.Value = index;
            }
        }

        public override void AutoFilterActivate(bool Active)
        {
            gridControl.RightButtons_Activate(Active);
        }
        /// <summary>
        /// Moves the main grid and main timeline to the same row so their rows line up; nothing
        /// happens before Fill or while vScrollBar_ValueChangedAllowed is false.
        /// </summary>
        private void vScrollBar_ValueChanged(object sender, System.EventArgs e)
        {
            if (!Filled || !vScrollBar_ValueChangedAllowed)
            {
                return;
            }
            gridControl.ScrollVTo(vScrollBar.Value);
            teamPlannerControl.ScrollVTo(vScrollBar.Value);
        }


        /// <summary>
        /// Copy is not gated by HPPMode, unlike paste. After copying, items are refreshed and redo
        /// is disabled, the same pattern the other editing actions follow.
        /// </summary>
        public override bool CopyToClipboard()
        {
            bool success = gridControl.CopyToClipboard();
            AlveTra.Global.app.RefreshItems(true, View.Name);
            CanRedoTasks = false;
            return success;
        }
        public override bool PasteFromClipboard()
        {
            if (!AlveTra.Global.HPPMode)
            {
                return false;
            }
            bool success = gridControl.PasteFromClipboard();
            AlveTra.Global.app.RefreshItems(true, View.Name);
            CanRedoTasks = false;
            return success;
        }
        public override bool CutToClipboard()
        {
            return gridControl.CutToClipboard();
        }
        /// <summary>
        /// The selection is saved before the delete and restored after RefreshItems has rebuilt the
        /// rows, so the user keeps a selection close to where it was.
        /// </summary>
        public override bool DeleteItem()
        {
            if (!AlveTra.Global.HPPMode)
            {
                return false;
            }
            this.gridControl.SaveSelection(false);
            bool success = gridControl.DeleteItem();
            AlveTra.Global.app.RefreshItems(true, View.Name);
            this.gridControl.RestoreSelection(false);
            CanRedoTasks = false;
            return success;
        }
        /// <summary>
        /// Nothing is filled while a cell editor is open (EditControl is not null) or when HPPMode
        /// is off.
        /// </summary>
        public override void FillInGrid(FillType type)
        {
            if (!AlveTra.Global.HPPMode || gridControl.EditControl != null)
            {
                return;
            }
            gridControl.FillInGrid(type);
        }
        public override bool ClearContent()
        {
            if (!AlveTra.Global.HPPMode)
            {
                return false;
            }

            bool result = gridControl.ClearContent();
            AlveTra.Global.app.RefreshItems(true, View.Name);
            CanRedoTasks = false;
            return result;
        }
        /// <summary>
        /// Inserts one new item for each selected row, or one item when no row is selected; for
        /// example, three selected rows give three inserts. With no row selection, the focused cell
        /// becomes the first selected cell so the grid has an anchor to insert at.
        /// </summary>
        public override void InsertNewItem()
        {
            if (!AlveTra.Global.HPPMode)
            {
                return;
            }
            // The focused cell is remembered by its grid position, because RefreshItems rebuilds
            // the cells and the old cell object would no longer be current.
            Size cell_index = gridControl.GetCellIndex(gridControl.FocusedCell);
            int len = gridControl.SelectedRows.Count;
            if (len == 0)
            {
                ++len;
                gridControl.SelectedCells.FirstSelectedCell = gridControl.FocusedCell;
            }
            for (int x = 0; x < len; ++x)
            {
                gridControl.InsertNewItem();
            }
            AlveTra.Global.app.RefreshItems(true, View.Name);
            CanRedoTasks = false;
            // After the refresh, focus returns to the same position and the selection is reduced
            // to that single cell.
            gridControl.FocusedCell = gridControl.SetCellByIndex(cell_index);
            gridControl.SelectedCells = new AlveTra.GridControl.TCellsSelection();
            gridControl.SelectedCells.Add(gridControl.FocusedCell, true);
            gridControl.SelectedCells.FirstSelectedCell = gridControl.FocusedCell;
        }
        public override bool Undo()
        {
            if (!AlveTra.Global.HPPMode)
            {
                return false;
            }
            return true;
        }
        public override bool Redo()
        {
            return true;
        }
        public override bool IsInEdit()
        {
            return gridControl.IsInEdit();
        }
        private void refreshTasks()
        {
        }
        public override void showAssignResources()
        {
        }
        /// <summary>
        /// Detaches all four controls from the file and view by calling Init with nulls, and
        /// shrinks both grid panels back to width 606. The next Fill widens them to 1000 again only
        /// if Filled is false at that point.
        /// </summary>
        public override void Close()
        {
            gridControl.Init(null, null);
            gridControlUnassigned.Init(null, null);
            teamPlannerControl.Init(null, null);
            teamPlannerControlUnassigned.Init(null, null);
            panelGrid.Size = new AlveTra.PseudoDrawing.Size(606, panelGrid.Size.Height);
            panelGridUnassigned.Size = new AlveTra.PseudoDrawing.Size(606, panelGridUnassigned.Size.Height);
            gridControl.Invalidate(true);
            gridControlUnassigned.Invalidate(true);
            teamPlannerControl.Invalidate(true);
            teamPlannerControlUnassigned.Invalidate(true);
        }

        protected override bool HideState()
        {
            return gridControl.HideState();
        }
        public override void HideColumn()
        {
        }
        public override void InsertColumn()
        {
        }

        private void splitter_SplitterMoved(object sender, AlveTra.PseudoInteractions.SplitterEventArgs e)
        {

        }
        private void SGanttChart_Resize(object sender, System.EventArgs e)
        {
            splitter_SplitterMoved(null, null);
        }
        /// <summary>
        /// Select-all works on the main grid only.
        /// </summary>
        public override void SelectAll()
        {
            this.gridControl.SelectAll(true);
        }
       

        private void splitContainer_SplitterMoving(object sender, AlveTra.PseudoInteractions.SplitterEventArgs e)
        {

        }
        private void splitContainerUnassigned_SplitterMoving(object sender, AlveTra.PseudoInteractions.SplitterEventArgs e)
        {

        }

        /// <summary>
        /// The main timeline's per-row repaint is switched off while the grid collapses every row,
        /// since each collapse is forwarded to the timeline through gridControl_AfterCollapse. A
        /// single repaint of panelTasks follows once the flag is back on. ExpandAll,
        /// ExpandSelected, CollapseSelected and DefaultExpand use the same pattern.
        /// </summary>
        public override void CollapseAll()
        {
            teamPlannerControl.AllowExpandCollapseInvalidate = false;
            gridControl.CollapseAll();
            teamPlannerControl.AllowExpandCollapseInvalidate = true;
            teamPlannerControl.panelTasks.Invalidate(true);
        }
        public override void ExpandAll()
        {
            teamPlannerControl.AllowExpandCollapseInvalidate = false;
            gridControl.ExpandAll();
            teamPlannerControl.AllowExpandCollapseInvalidate = true;
            teamPlannerControl.panelTasks.Invalidate(true);
        }
        /// <summary>
        /// Stores the rollup level in the layout as well as on each resource, so Fill keeps the
        /// level on later refills; FillControlsAgain then rebuilds the rows at that level.
        /// </summary>
        public override void ShowLevel(int level)
        {
            View.TPLayout.Rollup = level;
            foreach (Resource res in View.mFile.AllResources) res.RollupLevel = level;
            FillControlsAgain();
        }
        public override void ExpandSelected()
        {
            teamPlannerControl.AllowExpandCollapseInvalidate = false;
            gridControl.ExpandSelected();
            teamPlannerControl.AllowExpandCollapseInvalidate = true;
            teamPlannerControl.panelTasks.Invalidate(true);
        }
        public override void CollapseSelected()
        {
            teamPlannerControl.AllowExpandCollapseInvalidate = false;
            gridControl.CollapseSelected();
            teamPlannerControl.AllowExpandCollapseInvalidate = true;
            teamPlannerControl.panelTasks.Invalidate(true);
        }
        public override void DefaultExpand()
        {
            teamPlannerControl.AllowExpandCollapseInvalidate = false;
            gridControl.DefaultExpand();
            teamPlannerControl.AllowExpandCollapseInvalidate = true;
            teamPlannerControl.panelTasks.Invalidate(true);
        }
        public override void IndentSelected()
        {
            gridControl.IndentSelected(1);
        }
        public override void OutdentSelected()
        {
            gridControl.OutdentSelected(1);
        }
        /// <summary>
        /// Options are applied to both grids, and both timelines are repainted to match.
        /// </summary>
        public override void ApplyOptions()
        {
            gridControl.ApplyOptions();
            gridControlUnassigned.ApplyOptions();
            teamPlannerControl.Invalidate(true);
            teamPlannerControlUnassigned.Invalidate(true);
        }
        public override void ExportToCSV()
        {
        }
        /// <summary>
        /// Callback set from outside this class; when it is null, TaskInformation does nothing even
        /// when a resource row is focused.
        /// </summary>
        public Action<Resource> ShowResourceInfo = null;
        /// <summary>
        /// Acts on the focused row's tag as a Resource; nothing happens without a focused cell,
        /// without a tag, or when the resource is a null placeholder (IsNull).
        /// </summary>
        public override void TaskInformation()
        {
            if ((gridControl.FocusedCell != null) && (gridControl.FocusedCell.PRow.Tag != null))
            {
                Resource res = (Resource)gridControl.FocusedCell.PRow.Tag;
                if (!res.IsNull)
                {
                    ShowResourceInfo?.Invoke(res);
                }
            }
        }
        /// <summary>
        /// Scrolls the main timeline horizontally to the start date of the task in the focused row;
        /// rows without a tag, or whose task is a null placeholder, are ignored.
        /// </summary>
        public override void ScrollToTask()
        {
            if ((gridControl.FocusedCell != null) && (gridControl.FocusedCell.PRow.Tag != null))
            {
                Task mTask = (Task)gridControl.FocusedCell.PRow.Tag;
                if (!mTask.IsNull)
                {
                    teamPlannerControl.ScrollHTo(mTask.Start.Date);
                }
            }
        }


        /// <summary>
        /// Counts items in the main grid, while HasDataToPrint counts grid rows, so the two checks
        /// can answer differently.
        /// </summary>
        public override bool HasPrintData()
        {
            return gridControl.ItemsCount > 0;
        }
        /// <summary>
        /// Prepares the event-based print route. Printing is cancelled when
        /// SetVisibleListItemsForLowerView has not supplied any items.
        /// </summary>
        public override void PrintStart(object sender, AlveTra.PrintEventArgs e)
        {
            base.PrintStart(sender, e);
            if (AllTasks == null || AllTasks.Count == 0)
            {
                e.Cancel = true;
                return;
            }
            PrintData.LegendHeight = 100;
            PrintData.FooterHeight = 30;
            // The grid part of each page is as wide as the splitter, and the first page begins in
            // the grid stage (8).
            PrintData.HorizontalSeparatorPosition = splitter.SplitPosition;
            PrintData.Stage = 8;
            // Grid row 0 is never printed; when the project summary task is hidden, row 1 is
            // skipped as well. An InformationRowFinish of -1 means no row has been printed yet.
            PrintData.InformationRowStart = 1 + (AlveTra.Global.app.mFile.ProjectHeader.ShowProjectSummaryTask ? 0 : 1);
            PrintData.InformationRowFinish = -1;
            teamPlannerControl.SetPrintStart();
        }
        /// <summary>
        /// Renders one printed page by running PrintData.Stage through its stages: 8 draws grid
        /// columns, 1 draws the timeline next to them, and there are legend, notes and blank stages
        /// as well. Each stage sets e.HasMorePages and the next stage. The outer loop draws pages
        /// again onto the same cleared graphics while a page range is set and PrintData.TotalPages
        /// is still below FromPage, so earlier pages are never sent.
        /// </summary>
        public override void Print(object sender, AlveTra.PrintPageEventArgs e)
        {
            do
            {
                e.Graphics.Clear(AlveTra.PseudoDrawing.Color.White);
                // The grid zoom is chosen only before the first page. Default uses 100 percent and
                // Adjust uses AdjustTo.
                if (PrintData.TotalPages == 0)
                {
                    switch (PageSettings.Scaling)
                    {
                        case AlveTra.ScalingType.Default:
                            gridControl.ZoomX = 100;
                            gridControl.ZoomY = 100;
                            break;
                        case AlveTra.ScalingType.Adjust:
                            gridControl.ZoomX = PageSettings.AdjustTo;
                            gridControl.ZoomY = PageSettings.AdjustTo;
                            break;
                        // Fit lowers the vertical zoom by 2 from 100 until the pages needed
                        // vertically are no more than FitTo.Height, or the zoom is no longer above
                        // 25. The last step can therefore reach 24 (26 goes to 24). The horizontal
                        // zoom then takes the same value, clamped between 10 and 100.
                        case AlveTra.ScalingType.Fit:
                            {
                                AlveTra.RectangleF fitTo = new AlveTra.RectangleF(e.MarginBounds.Left,
                                    e.MarginBounds.Top,
                                    e.MarginBounds.Width,
                                    e.MarginBounds.Height - PrintData.LegendHeight - PrintData.HeaderHeight - PrintData.FooterHeight);
                                gridControl.ZoomY = 100;
                                while (gridControl.ZoomY > 25 && gridControl.PrintPagesOccupiedAtZoom(fitTo.Size, gridControl.ZoomX, gridControl.ZoomY).Y > PageSettings.FitTo.Height)
                                    gridControl.ZoomY -= 2;
                                gridControl.ZoomY = Math.Max(Math.Min(gridControl.ZoomY, 100), 10);
                                gridControl.ZoomX = gridControl.ZoomY;
                            }
                            break;
                    }
                }
                // Grid and timeline stages advance horizontally. Other stages go down a row once
                // TotalPages is a multiple of PageColumns, and across otherwise.
                if (PrintData.Stage == 1 || PrintData.Stage == 8)
                {
                    PrintData.PrintDirection = AlveTra.PrintUtility.PrintDirection.Horizontal;
                }
                else
                {
                    if ((PrintData.TotalPages % PrintData.PageColumns) == 0)
                        PrintData.PrintDirection = AlveTra.PrintUtility.PrintDirection.Vertical;
                    else
                        PrintData.PrintDirection = AlveTra.PrintUtility.PrintDirection.Horizontal;
                }
                // An InformationColumnFinish of -1 is set by the timeline stage when rows remain,
                // so the next page starts a new grid block below it.
                if (PrintData.Stage == 1)
                {
                    if (PrintData.InformationColumnFinish == -1)
                    {
                        PrintData.PrintDirection = AlveTra.PrintUtility.PrintDirection.Vertical;
                        PrintData.Stage = 8;
                    }
                }

                // Drawing is clipped to the page margins, and the previous clip is restored at the
                // end of the page.
                PrintData.StartNewPage(e, out var margins);
                var prevClip = e.Graphics.Clip;
                e.Graphics.SetClip(margins);
                e.HasMorePages = false;
                // With PrintColumns, every page returns to the grid stage instead of continuing a
                // timeline-only page.
                if (PageSettings.PrintColumns && PrintData.Stage == 1)
                {
                    PrintData.Stage = 8;
                }
                bool repeat = false;
                // The grid stage sets repeat so the timeline stage draws on the same page; the
                // timeline stage clears it again.
                do
                {
                    switch (PrintData.Stage)
                    {
                        case 8:
                            {
                                try
                                {
                                    // Column space is the smaller of the separator position and
                                    // the margin width, or the full margin width when PrintColumns
                                    // or PrintAllColumns is set.
                                    float columnWidth = (PrintData.HorizontalSeparatorPosition < margins.Width) ? PrintData.HorizontalSeparatorPosition : margins.Width;
                                    if (PageSettings.PrintColumns || PageSettings.PrintAllColumns)
                                    {
                                        columnWidth = margins.Width;
                                    }
                                    // True only for the first page column; the column limits, and
                                    // the collection of task notes, depend on it.
                                    bool PrintColumnsNeedDivideInMoreThanOnePage = PrintData.PageColumn == 1;
                                    ArrayList columnsToPrint = new ArrayList();
                                    // Column 0 is always included. The others come from the grid's
                                    // horizontal scroll position onward, or from column 1 with
                                    // PrintColumns or PrintAllColumns.
                                    columnsToPrint.Add(gridControl.TColumns[0]);
                                    int computedWidth = gridControl.TColumns[0].Width;
                                    //start with 1, to ignore Id
                                    int scrollValue = gridControl.hScrollBar.Value + 1;
                                    if (PageSettings.PrintAllColumns)
                                    {
                                        scrollValue = 1;
                                    }
                                    if (PageSettings.PrintColumns)
                                    {
                                        scrollValue = 1;
                                    }

                                    // Columns of width zero are skipped. Without PrintColumns or
                                    // PrintAllColumns, columns are added until the next one would
                                    // pass the splitter position; for example, with a splitter of
                                    // 300 and widths 40, 100, 120 and 80, columns 0 to 2 are taken
                                    // (260) and the 80 is left out. PrintAllColumns takes every
                                    // column, and PrintColumns stops at PrintColumnsCount.
                                    for (int z = scrollValue; z < gridControl.TColumns.Count; z++)
                                    {
                                        if (gridControl.TColumns[z].Width != 0)
                                        {
                                            if (PageSettings.PrintColumns)
                                            {
                                                if (PrintColumnsNeedDivideInMoreThanOnePage)
                                                {
                                                    if (z >= PageSettings.PrintColumnsCount && computedWidth + gridControl.TColumns[z].Width > splitter.SplitPosition)
                                                        break;
                                                }
                                                else if (columnsToPrint.Count >= PageSettings.PrintColumnsCount)
                                                    break;
                                            }
                                            if (!PageSettings.PrintColumns && !PageSettings.PrintAllColumns)
                                            {
                                                if (computedWidth + gridControl.TColumns[z].Width > splitter.SplitPosition)
                                                    break;
                                            }
                                            columnsToPrint.Add(gridControl.TColumns[z]);
                                            computedWidth += gridControl.TColumns[z].Width;
                                        }
                                    }
                                    int x = 0;
                                    int pagesCounter = 1;
                                    ArrayList printNowColumns = new ArrayList();
                                    bool blankPage = false;
                                    // Splits the chosen columns across page columns at zoomed
                                    // width. With PrintColumns, only the columns that fit are
                                    // kept. Otherwise columns fill earlier page columns until one
                                    // overflows, which moves the counter on; for example, with a
                                    // width of 200, columns of 80, 90, 70 and 60 and PageColumn 2,
                                    // page 1 takes 80 and 90, and page 2 prints 70 and 60.
                                    foreach (AlveTra.GridControl.TColumn tc in columnsToPrint)
                                    {
                                        int w = tc.Width * gridControl.ZoomX / 100;
                                        if (PageSettings.PrintColumns)
                                        {
                                            if (x + w <= columnWidth)
                                            {
                                                x += w;
                                                printNowColumns.Add(tc);
                                            }
                                        }
                                        else
                                        {
                                            if (pagesCounter < PrintData.PageColumn)
                                            {
                                                if (x + w <= columnWidth)
                                                    x += w;
                                                else
                                                {
                                                    pagesCounter++;
                                                    x = 0;
                                                }
                                            }
                                            if (pagesCounter == PrintData.PageColumn)
                                            {
                                                if (x + w <= columnWidth)
                                                {
                                                    x += w;
                                                    printNowColumns.Add(tc);
                                                }
                                                else
                                                {
                                                    // A column that does not fit on the current page
                                                    // column ends the list and marks the page, so it is
                                                    // not followed by a timeline stage; with nothing
                                                    // printed, the mark is cleared.
                                                    blankPage = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (printNowColumns.Count == 0)
                                    {
                                        blankPage = false;
                                    }
                                    x = 0;
                                    // Each column draws its header, then its visible cells from
                                    // InformationRowStart down, stopping at the first visible row
                                    // that no longer fits in the margin height.
                                    PrintData.InformationRowsToPrint = 0;
                                    foreach (AlveTra.GridControl.TColumn tc in printNowColumns)
                                    {
                                        int y = 0;
                                        tc.Draw(e.Graphics, margins.Left + x, margins.Top + y, true, gridControl.ZoomX, gridControl.ZoomY, null, null);
                                        y += tc.Height * gridControl.ZoomY / 100;
                                        int i = PrintData.InformationRowStart;
                                        int last_i = i;
                                        int first_i = -1;
                                        while (i >= 0 && i < tc.Cells.Count && y < margins.Height)
                                        {
                                            AlveTra.GridControl.TCell tcell = tc.Cells[i];
                                            if (tcell.PRow.Visible)
                                            {
                                                if (!(y + tcell.PRow.Height <= margins.Height))
                                                {
                                                    break;
                                                }
                                                // The first drawn row fixes
                                                // InformationRowVisibleStart, which the timeline
                                                // stage uses to draw bars for the same rows.
                                                if (first_i == -1)
                                                {
                                                    PrintData.InformationRowVisibleStart = gridControl.GetRowVisibleIndex(i);
                                                    first_i = i;
                                                }
                                                tcell.Draw(e.Graphics, margins.Left + x, margins.Top + y, true, gridControl.ZoomX, gridControl.ZoomY);
                                                y += tcell.PRow.Height * gridControl.ZoomY / 100;
                                                last_i = i;
                                                // Task notes are gathered only on the first page
                                                // column, and only once per task, so the notes page
                                                // lists each one once.
                                                if (PrintColumnsNeedDivideInMoreThanOnePage && tcell.PRow.Tag is Task)
                                                {
                                                    Task t = tcell.PRow.Tag as Task;
                                                    if (t.Notes != null && t.Notes != "" && !PrintData.Notes.Contains(t))
                                                    {
                                                        PrintData.Notes.Add(t);
                                                    }
                                                }
                                                // Rows are counted only for the first column;
                                                // otherwise the count would be multiplied by the
                                                // number of columns.
                                                if (tc == printNowColumns[0])
                                                {
                                                    PrintData.InformationRowsToPrint++;
                                                }
                                            }
                                            i++;
                                        }
                                        PrintData.InformationRowFinish = last_i;
                                        PrintData.InformationRowVisibleFinish = gridControl.GetRowVisibleIndex(last_i);
                                        x += tc.Width * gridControl.ZoomX / 100;
                                    }
                                    Velvario.MPPPCL.Mpp.MPPFile mFile = AlveTra.Global.app.mFile;
                                    e.HasMorePages = true;
                                    if (blankPage == false)
                                    {
                                        // When rows were drawn, the next stage is the timeline.
                                        // The separator moves to the width actually drawn, so the
                                        // bars start right after the printed columns.
                                        if (PrintData.InformationRowsToPrint > 0)
                                        {
                                            PrintData.Stage = 1;
                                            PrintData.HorizontalSeparatorPosition = x;
                                            repeat = true;
                                            bool printTasks = true;
                                            // On later page columns with PrintColumns, the grid is
                                            // printed without setting up the timeline.
                                            if (PrintData.PageColumn > 1 && PrintData.View.PageSettings.PrintColumns)
                                            {
                                                printTasks = false;
                                            }
                                            if (printTasks)
                                            {
                                                // The timeline's date range, rows and zoom are set
                                                // up again only when its previous first line differs
                                                // from this page's first row; the offset of 1 or 2
                                                // matches the one used when the timeline stage
                                                // draws.
                                                if (teamPlannerControl.gantt.mPrevLine != PrintData.InformationRowVisibleStart - (mFile.ProjectHeader.ShowProjectSummaryTask ? 1 : 2))
                                                {
                                                    // An Entire timescale passes DateTime.MinValue for
                                                    // both ends; otherwise the page setup date range is
                                                    // used.
                                                    if (mFile.PageSetupTimescaleType == Velvario.MPPPCL.Mpp.PageSetupTimescaleType.Entire)
                                                    {
                                                        teamPlannerControl.gantt.mPrintStart = DateTime.MinValue;
                                                        teamPlannerControl.gantt.mPrintFinish = DateTime.MinValue;
                                                    }
                                                    else
                                                    {
                                                        teamPlannerControl.gantt.mPrintStart = mFile.PageSetupTimescaleDateRangeStart;
                                                        teamPlannerControl.gantt.mPrintFinish = mFile.PageSetupTimescaleDateRangeFinish;
                                                    }
                                                    teamPlannerControl.SetPrintRange(true, PrintData.InformationRowVisibleStart - 1, PrintData.InformationRowVisibleFinish - 1);
                                                    // With Fit scaling, the horizontal zoom is computed
                                                    // so the calendar span fits into FitTo.Width pages,
                                                    // minus the page columns already used; otherwise the
                                                    // timeline uses the grid's horizontal zoom.
                                                    if (PageSettings.Scaling == AlveTra.ScalingType.Fit)
                                                    {
                                                        DateTime calendarStart = mFile.PageSetupTimescaleType == Velvario.MPPPCL.Mpp.PageSetupTimescaleType.Entire ? mFile.EarliestStart : mFile.PageSetupTimescaleDateRangeStart;
                                                        DateTime calendarFinish = mFile.PageSetupTimescaleType == Velvario.MPPPCL.Mpp.PageSetupTimescaleType.Entire ? mFile.ProjectHeader.FinishDate : mFile.PageSetupTimescaleDateRangeFinish;
                                                        float calendarWidth = margins.Width - PrintData.HorizontalSeparatorPosition;
                                                        float gridWidth = 0;
                                                        if (PageSettings.PrintColumns)
                                                        {
                                                            for (int W = 0; W < gridControl.TColumns.Count && W < PageSettings.PrintColumnsCount; W++)
                                                                gridWidth += ((gridControl.TColumns[W].Width * gridControl.ZoomX) / 100);
                                                        }
                                                        gridWidth = margins.Width - gridWidth;
                                                        teamPlannerControl.ZoomX = teamPlannerControl.ZoomFit(calendarStart, calendarFinish, calendarWidth, gridWidth, PageSettings.FitTo.Width - (PrintData.PageColumn - 1));
                                                    }
                                                    else
                                                    {
                                                        teamPlannerControl.ZoomX = gridControl.ZoomX;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // No rows left to draw, so printing ends here.
                                            e.HasMorePages = false;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            break;
                        case 1:
                            {
                                try
                                {
                                    // Draws bars for the grid rows just printed, to the right of
                                    // the separator, using the timeline's horizontal zoom and the
                                    // grid's vertical zoom.
                                    if (!teamPlannerControl.Print(e.Graphics,
                                        new AlveTra.PseudoDrawing.PointF(margins.Left + PrintData.HorizontalSeparatorPosition, margins.Top),
                                        PrintData.InformationRowVisibleStart - (AlveTra.Global.app.mFile.ProjectHeader.ShowProjectSummaryTask ? 1 : 2),
                                        PrintData.InformationRowsToPrint == 0 ? PrintData.InformationRowVisibleFinish - PrintData.InformationRowVisibleStart + 1 : PrintData.InformationRowsToPrint,
                                        (int)(margins.Width - PrintData.HorizontalSeparatorPosition), (int)margins.Height,
                                        teamPlannerControl.gantt.mPrintStart, teamPlannerControl.gantt.mPrintFinish,
                                        new AlveTra.PseudoDrawing.Point(teamPlannerControl.ZoomX, gridControl.ZoomY), gridControl.TColumns.Height)
                                        )
                                    {
                                        e.HasMorePages = false;
                                        // When the timeline fits, printing continues only if a
                                        // visible row remains after the last printed one. The next
                                        // page then restarts the grid from that row at the
                                        // splitter width.
                                        for (int i = PrintData.InformationRowFinish + 1; i < gridControl.TRows.Count && !e.HasMorePages; i++)
                                        {
                                            if (gridControl.TRows[i].Visible)
                                            {
                                                e.HasMorePages = true;
                                            }
                                        }
                                        if (e.HasMorePages)
                                        {
                                            PrintData.InformationColumnFinish = -1;
                                            PrintData.HorizontalSeparatorPosition = splitter.SplitPosition;
                                            PrintData.InformationRowStart = PrintData.InformationRowFinish + 1;
                                        }
                                        else
                                        {
                                            PrintData.InformationColumnFinish = 0;
                                        }

                                        // After the last rows, a legend page (when the legend goes
                                        // on a separate page) or a notes page (when notes were
                                        // gathered) may follow.
                                        if (!e.HasMorePages)
                                        {
                                            if (PrintData.View.PageSettings.PrintLegend == Velvario.MPPPCL.Mpp.LegendType.SeparatePage_OnlyOnFirstPage)
                                            {
                                                e.HasMorePages = true;
                                                PrintData.Stage = AditionalPrintData.LEGEND_PAGE;
                                            }
                                            else if (PageSettings.PrintNotes && PrintData.Notes.Count > 0)
                                            {
                                                PrintData.Stage = AditionalPrintData.NOTES_PAGE;
                                                e.HasMorePages = true;
                                            }
                                            else
                                            {
                                                e.HasMorePages = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When the timeline's Print returns true, another page is
                                        // requested with the stage still at 1 and the separator at
                                        // 0, so the next page continues the timeline across the
                                        // full width.
                                        PrintData.InformationColumnFinish = 0;
                                        PrintData.HorizontalSeparatorPosition = 0;
                                        e.HasMorePages = true;
                                    }
                                }
                                catch (Exception)
                                {
                                    e.HasMorePages = false;
                                }
                                repeat = false;
                            }
                            break;
                        // After the legend page, the notes page follows when notes are enabled and
                        // there are notes to print.
                        case AditionalPrintData.LEGEND_PAGE:
                            this.PrintLegendPage(sender, e);
                            if (PageSettings.PrintNotes && PrintData.Notes.Count > 0)
                            {
                                e.HasMorePages = PageSettings.PrintNotes;
                                PrintData.Stage = AditionalPrintData.NOTES_PAGE;
                            }
                            else
                            {
                                e.HasMorePages = false;
                            }
                            break;
                        case AditionalPrintData.NOTES_PAGE:
                            {
                                try
                                {
                                    // The notes printer reports whether further notes pages are
                                    // needed.
                                    e.HasMorePages = PrintData.PrintUtility.PrintNotes(e.Graphics, margins, PrintData.Notes);
                                }
                                catch (Exception)
                                {
                                    e.HasMorePages = false;
                                }
                            }
                            break;

                        case AditionalPrintData.BLANK_PAGE: // Blank page to accomplish print all columns
                            {
                                // Blank pages are added until TotalPages is a multiple of
                                // PageColumns, so every row of page columns is complete.
                                e.HasMorePages = PrintData.TotalPages % PrintData.PageColumns == 0 ? false : true;
                                break;
                            }
                    }
                }
                while (repeat);

                // In preview, when printing would end partway through a row of page columns and
                // PageRows exceeds MAX_PRINTPREVIEW_PAGEROWS, the blank stage is used to pad that
                // row.
                if (PrintData.PrintPreview && e.HasMorePages == false && PrintData.Stage != AditionalPrintData.BLANK_PAGE && PrintData.TotalPages % PrintData.PageColumns != 0 && PrintData.PageRows > AditionalPrintData.MAX_PRINTPREVIEW_PAGEROWS)
                {
                    PrintData.Stage = AditionalPrintData.BLANK_PAGE;
                    e.HasMorePages = true;
                }

                // Draw document
                e.Graphics.DrawRectangle(AlveTra.PseudoDrawing.Pens.Black, margins.Left, margins.Top, margins.Width - 1, margins.Height - 1);

                // limit print according with printrange
                if (PrintData.PrintPreview == false && e.PageSettings.PrinterSettings.PrintRange == AlveTra.PrintRange.SomePages &&
                    PrintData.TotalPages >= e.PageSettings.PrinterSettings.ToPage)
                {
                    e.HasMorePages = false;
                }
                e.Graphics.SetClip(prevClip, AlveTra.PseudoDrawing.CombineMode.Replace);


            } while (e.PageSettings.PrinterSettings.PrintRange == AlveTra.PrintRange.SomePages && PrintData.TotalPages < e.PageSettings.PrinterSettings.FromPage);

            // Copies control.
            if (!e.HasMorePages)
            {
                // Copies is a shared static counter. While copies remain, printing restarts from
                // PrintStart and continues on the next page.
                if (--AlveTra.Screens.ScreenControl.AditionalPrintData.Copies > 0)
                {
                    e.HasMorePages = true;
                    PrintStart(sender, new AlveTra.PrintEventArgs());
                }
            }
        }
        /// <summary>
        /// Draws the legend inside the given area, with a black frame when black borders are
        /// selected.
        /// </summary>
        public override void PrintLegend(AlveTra.PrintPageEventArgs e, AlveTra.RectangleF Where)
        {
            AlveTra.PrintUtility.DrawGanttLegend(e.Graphics, Where, View, AlveTra.Global.app.AppSettings.is3D, AlveTra.Global.HPPMode);
            if (PageSettings.Borders == AlveTra.PrintBordersType.Black)
                e.Graphics.DrawRectangle(AlveTra.PseudoDrawing.Pens.Black, Where.Left, Where.Top, Where.Width - 1, Where.Height - 1);
        }
        /// <summary>
        /// Places the legend at the bottom of the margins, with its height computed at zoom 100.
        /// This leaves FitToZoom at 100 on the View's print settings.
        /// </summary>
        public override void PrintLegendPage(object sender, AlveTra.PrintPageEventArgs e)
        {
            AlveTra.AdvancedPrintSettings printSettings = (AlveTra.AdvancedPrintSettings)View.AdvancedPrintSettings;
            printSettings.FitToZoom = new Point(100, 100);
            int height = printSettings.GetLegendHeight(e.MarginBounds.Width);
            AlveTra.Rectangle Where = new AlveTra.Rectangle(e.MarginBounds.Left, e.MarginBounds.Bottom - height, e.MarginBounds.Width, height);
            AlveTra.PrintUtility.DrawGanttLegend(e.Graphics, Where, View, AlveTra.Global.HPPMode);
            if (PageSettings.Borders == AlveTra.PrintBordersType.Black)
                e.Graphics.DrawRectangle(AlveTra.PseudoDrawing.Pens.Black, Where);
        }
        public override void PrintEnd(object sender, AlveTra.PrintEventArgs e)
        {
            base.PrintEnd(sender, e);
        }
        /// <summary>
        /// Same checks as TaskInformation, but calls ShowResourceInfoNotes; nothing happens while
        /// that callback is null.
        /// </summary>
        public override void TaskNotes()
        {
            if ((gridControl.FocusedCell != null) && (gridControl.FocusedCell.PRow.Tag != null))
            {
                Resource res = (Resource)gridControl.FocusedCell.PRow.Tag;
                if (!res.IsNull)
                {
                    ShowResourceInfoNotes?.Invoke(res);
                }
            }
        }
        public Action<Resource> ShowResourceInfoNotes = null;

        #region IDisposable Members
        /// <summary>
        /// Only the main grid is disposed through this interface.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (gridControl != null)
                gridControl.Dispose();
        }
        #endregion

        #region IPrintable Members

        /// <summary>
        /// Page layout cache for the IPrintable route. The property getter builds it on first use,
        /// and ResetPagesCounters disposes it and sets it to null.
        /// </summary>
        private AlveTra.GridTimescaleViewsPrintComputations _GridTimescaleViewsPrintComputations = null;

        public AlveTra.GridTimescaleViewsPrintComputations GridTimescaleViewsPrintComputations
        {
            get
            {
                // Building the cache forces the legend onto the same page and shows a wait cursor
                // while the main grid and the main timeline's timescale are measured.
                if (_GridTimescaleViewsPrintComputations == null)
                {
                    PageSettings.PrintLegend = Velvario.MPPPCL.Mpp.LegendType.IncludeOnSamePage;
                    Cursor = Cursors.WaitCursor;
                    _GridTimescaleViewsPrintComputations = AlveTra.GridTimescaleViewsPrintComputations.GetGridTimescaleViewsPrintComputationsFor(this.PageSettings, gridControl, teamPlannerControl.gantt.mTimescale, 500, -1);
                    Cursor = Cursors.Default;
                }
                return _GridTimescaleViewsPrintComputations;
            }
        }
        /// <summary>
        /// Discards any old layout and reads the property, which builds a fresh layout for this
        /// print run.
        /// </summary>
        void AlveTra.IPrintable.PrintStart(AlveTra.RectangleF UsefullPageSize)
        {
            ResetPagesCounters();
            AlveTra.GridTimescaleViewsPrintComputations blank = GridTimescaleViewsPrintComputations;
        }
        /// <summary>
        /// Disposes the layout and clears the cache, so the next print builds it again.
        /// </summary>
        void AlveTra.IPrintable.PrintEnd()
        {
            this.GridTimescaleViewsPrintComputations.Dispose();
            this.ResetPagesCounters();
        }
        /// <summary>
        /// NumberOfColumns, NumberOfRows and NumberOfPages all come from the cached layout and
        /// build it if it is absent.
        /// </summary>
        public int NumberOfColumns
        {
            get
            {
                return this.GridTimescaleViewsPrintComputations.NumberOfColumns;
            }
        }
        public bool HasDataToPrint
        {
            get
            {
                return gridControl.TRows.Count > 0;
            }
        }
        public int NumberOfRows
        {
            get
            {
                return GridTimescaleViewsPrintComputations.NumberOfRows;
            }
        }
        public void ResetPagesCounters()
        {
            if (_GridTimescaleViewsPrintComputations != null)
            {
                _GridTimescaleViewsPrintComputations.Dispose();
            }
            _GridTimescaleViewsPrintComputations = null;
        }
        /// <summary>
        /// The project tab of the main grid's file is used as the printable's name.
        /// </summary>
        string AlveTra.IPrintable.Name
        {
            get
            {
                return this.gridControl.mFile.ProjectHeader.ProjectTab;
            }
        }
        /// <summary>
        /// Draws one precomputed page. The base page drawing runs first; then the grid, timescale
        /// and legend parts that the page info includes are drawn, or notes lines for a notes page.
        /// </summary>
        public void PrintPage(AlveTra.PrintPageEventArgs e, int index)
        {
            PrintPage(this, ref e, this, index);
            object genericPageInfo = GridTimescaleViewsPrintComputations.PagesInfo[index];
            if (genericPageInfo is AlveTra.PageInfoGridTimescale)
            {
                AlveTra.PageInfoGridTimescale pageInfo = (AlveTra.PageInfoGridTimescale)genericPageInfo;
                float gridWidth = 0;
                // Frame pen width follows the vertical zoom up to 1; for example, a zoom of 60
                // gives 0.6 and a zoom of 120 gives 1.
                float defaultPenWidth = (pageInfo.Zoom.Y / 100f < 1) ? pageInfo.Zoom.Y / 100f : 1;
                if (pageInfo.IncludesGrid)
                {
                    gridControl.Print(e.Graphics, e.MarginBounds.Location, pageInfo.GridZoom, pageInfo.GridRowsIndexes, pageInfo.GridColumnsIndexes);
                    // The width of the printed grid columns moves the timescale to the right of
                    // the grid; a page without grid starts the timescale at the left margin.
                    gridWidth = pageInfo.GridColumnsWidth(gridControl.TColumns);
                }
                if (pageInfo.IncludesTimescale)
                {
                    PointF timescaleDrawOn = new PointF(e.MarginBounds.Location.X, e.MarginBounds.Location.Y);
                    timescaleDrawOn.Offset(gridWidth, 0);
                    SizeF availableSizeForTimescale = new SizeF(e.MarginBounds.Width - gridWidth, pageInfo.UsedHeigth);
                    AlveTra.Rectangle clipBackup = e.Graphics.Clip;
                    e.Graphics.SetClip(new AlveTra.RectangleF(timescaleDrawOn, availableSizeForTimescale));
                    // The timescale is clipped to the space beside the grid, and the page's first
                    // grid row is turned into its visible index so the bars line up with the grid.
                    // The timeline's result is stored as IsTimescaleBlank.
                    pageInfo.IsTimescaleBlank = teamPlannerControl.gantt.Print(e.Graphics, timescaleDrawOn, availableSizeForTimescale, new Point(pageInfo.TimescaleZoomX, pageInfo.Zoom.Y), pageInfo.Start, gridControl.GetRowVisibleIndex((int)pageInfo.GridRowsIndexes[0]));
                    e.Graphics.SetClip(clipBackup, AlveTra.PseudoDrawing.CombineMode.Replace);
                }
                var pen6 = new AlveTra.PseudoDrawing.Pen(AlveTra.PseudoDrawing.Color.Black, defaultPenWidth);
                e.Graphics.DrawRectangle(pen6, e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, pageInfo.UsedHeigth);

                // A legend sharing a page with grid or timescale gets a white strip cleared at the
                // bottom first; a page with only the legend uses the separate legend-page layout.
                if (pageInfo.IncludesLegend)
                {
                    if (pageInfo.IncludesGrid || pageInfo.IncludesTimescale)
                    {
                        AlveTra.AdvancedPrintSettings printSettings = (AlveTra.AdvancedPrintSettings)View.AdvancedPrintSettings;
                        printSettings.FitToZoom = pageInfo.GridZoom;
                        int height = printSettings.GetLegendHeight(e.MarginBounds.Width);
                        AlveTra.Rectangle Where = new AlveTra.Rectangle(e.MarginBounds.Left, e.MarginBounds.Bottom - height, e.MarginBounds.Width, height);
                        e.Graphics.FillRectangle(AlveTra.PseudoDrawing.Brushes.White, Where);
                        this.PrintLegend(e, Where);
                    }
                    else
                    {
                        this.PrintLegendPage(null, e);
                    }
                }
            }
            if (genericPageInfo is AlveTra.PageInfoNotes)
            {
                AlveTra.PageInfoNotes pageInfo = (AlveTra.PageInfoNotes)genericPageInfo;
                AlveTra.NotesPrintComputations.PrintPage(e, pageInfo.Lines, pageInfo.Zoom);
            }
        }
        /// <summary>
        /// Reads or sets the blank mark on one page of the cached layout; the index must be a valid
        /// page index there.
        /// </summary>
        public bool IsPageBlank(int index)
        {
            AlveTra.PageInfoBase pageInfo = (AlveTra.PageInfoBase)GridTimescaleViewsPrintComputations.PagesInfo[index];
            return pageInfo.IsBlank;
        }
        public void SetPageIsBlank(int index)
        {
            ((AlveTra.PageInfoBase)GridTimescaleViewsPrintComputations.PagesInfo[index]).IsBlank = true;
        }
        /// <summary>
        /// The printer's default page settings are returned, not the screen's own PageSettings
        /// object.
        /// </summary>
        AlveTra.PageSettings AlveTra.IPrintable.PageSettings
        {
            get
            {
                return PageSettings.GetPrinterSettings().DefaultPageSettings;
            }
        }
        public int NumberOfPages
        {
            get
            {
                return GridTimescaleViewsPrintComputations.NumberOfPages;
            }
        }
        #endregion

        /// <summary>
        /// Keeps the main timeline's row heights in step with the grid when a grid row's line count
        /// changes.
        /// </summary>
        private void gridControl_NumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows)
        {
            this.teamPlannerControl.NumberOfRowsForRowChanged(RowRealIndex, NewNumberOfRows);
        }

        /// <summary>
        /// Scans the visible rows of the main grid for a task with this visible ID, selecting it
        /// and scrolling so it is one row below the top; for example, visible position 6 gives a
        /// scroll value of 5. The scan does not stop at a hit, so the last match wins.
        /// </summary>
        public override void GoToID(object mObject, int mID)
        {
            int i = 0;
            foreach (AlveTra.GridControl.TRow tRow in gridControl.TRows)
            {
                if (tRow.Visible)
                {
                    if ((tRow.Tag as Task).VisibleID == mID)
                    {
                        gridControl.KeyControl = false;
                        gridControl.SelectRow(tRow, true);
                        vScrollBar.Value = Math.Max(vScrollBar.Minimum, i - 1);
                        Invalidate(true);
                    }
                    i++;
                }
            }


        }

        /// <summary>
        /// Dates before the earliest start scroll both timelines to the scroll minimum. The
        /// earliest start is compared by date only, while the finish date keeps its time.
        /// </summary>
        public override void GoToDate(DateTime mDate)
        {
            DateTime firstDate = AlveTra.Global.app.mFile.EarliestStart.Date;
            DateTime lastDate = AlveTra.Global.app.mFile.ProjectHeader.FinishDate;

            if (DateTime.Compare(mDate, firstDate) < 0)
            {
                teamPlannerControl.ScrollHTo(teamPlannerControlUnassigned.hScrollBar.Minimum);
                teamPlannerControlUnassigned.ScrollHTo(teamPlannerControlUnassigned.hScrollBar.Minimum);
                return;
            }
            // Dates after the finish scroll to Maximum minus LargeChange plus 1, the last position
            // that shows a full view; for example, a maximum of 500 with LargeChange 50 gives 451.
            if (DateTime.Compare(lastDate, mDate) < 0)
            {
                teamPlannerControl.ScrollHTo(teamPlannerControl.hScrollBar.Maximum - teamPlannerControl.hScrollBar.LargeChange + 1);
                teamPlannerControlUnassigned.ScrollHTo(teamPlannerControlUnassigned.hScrollBar.Maximum - teamPlannerControlUnassigned.hScrollBar.LargeChange + 1);
                return;
            }

            teamPlannerControl.ScrollHTo(mDate);
            teamPlannerControlUnassigned.ScrollHTo(mDate);
        }

        /// <summary>
        /// One-way link: horizontal scrolls raised by the unassigned timeline move the main
        /// timeline, and scrolls from any other sender are ignored.
        /// </summary>
        public void synchronizeScrolls(object sender, AlveTra.PseudoInteractions.ScrollEventArgs e)
        {
            if (sender == teamPlannerControlUnassigned)
                teamPlannerControl.ScrollHTo(e.NewValue);
        }
        /// <summary>
        /// Zoom steps are copied to the unassigned timeline so its scale matches the main one.
        /// </summary>
        public void synchronizeZoomIn()
        {
            teamPlannerControlUnassigned.ZoomIn();
        }
        public void synchronizeZoomOut()
        {
            teamPlannerControlUnassigned.ZoomOut();
        }
    }
}
