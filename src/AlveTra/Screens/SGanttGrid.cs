/*
 * Shows a task grid and a Gantt timeline side by side, split by a movable splitter, with one
 * vertical scrollbar that drives both. The grid owns the rows, selection, focus and editing. Its
 * collapse, expand, row-height and highlight events are passed to the Gantt so that bars stay
 * aligned with grid rows, and most screen commands are handed straight to the grid. Fill and
 * FillControlsAgain load both controls from the same file and view, then recompute the vertical
 * and horizontal scroll ranges. Printing has two paths: a per-page Print handler that moves
 * through PrintData stages (grid data, Gantt, legend, notes, blank), and IPrintable page printing
 * built on cached GridTimescaleViewsPrintComputations.
 */
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.support.Fill;
using AlveTra.GridControl;
using AlveTra.Gantt_Chart;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;

namespace AlveTra.Screens
{
    /// <summary>
    /// The screen's children are laid out at fixed pixel positions by InitializeComponent. The
    /// Gantt control receives this screen as its owner and, later, the grid as linkedGrid, which
    /// gives the Gantt the row layout it draws against.
    /// </summary>
    public class SGanttChart : ScreenControl, IDisposable, IPrintable
    {
        #region Constructor
        public SGanttChart()
        {
            // Must run first, because it creates every child control that the lines below use.
            InitializeComponent();

            // View can be null before the first Fill; only when a view is bound does the stored
            // split width replace the layout width.
            if (View != null)
            {
                int itemToTest = View.Split;
                UpdateSplitterPosition(itemToTest);
            }
            // When a wrapped row in the grid changes its line count, the Gantt is told the row's
            // real index and its new line count, so bar rows keep the same heights as grid rows.
            this.gridControl.NumberOfRowsForRowChanged += new AlveTra.GridControl.GridControl.DelegateNumberOfRowsForRowChanged(gridControl_NumberOfRowsForRowChanged);

            this.gridControl.Focus();

            // A non-null sender means an edit control opened. One assignment sets IsInEditMode and
            // disables the shared scrollbar; ScrollVTo also refuses to scroll while IsInEditMode
            // is true, except on tablets.
            this.gridControl.EditControlChanged += (sender) =>
            {
                this.vScrollBar.Enabled = !(this.IsInEditMode = (sender != null));
            };

            // The Gantt reads row positions from the grid, so this link is set before SetOptions
            // and before any Fill can initialise the Gantt.
            this.ganttControl.linkedGrid = gridControl;
            SetOptions();
        }
        #endregion

        #region IsInEditMode
        /// <summary>
        /// Kept in step with the grid's edit control by the EditControlChanged handler in the
        /// constructor; true while a cell editor is showing.
        /// </summary>
        public bool IsInEditMode { get; set; }
        #endregion IsInEditMode

        #region Initialization
        private AlveTra.PseudoInteractions.Panel panelScroll;
        /// <summary>
        /// The scrollbar, the grid and the Gantt are public fields, so code outside this screen can
        /// reach and change them directly.
        /// </summary>
        public AlveTra.PseudoInteractions.VScrollBarAdv vScrollBar;
        private AlveTra.PseudoInteractions.Panel panelGrid;
        public AlveTra.GridControl.GridControl gridControl;
        private AlveTra.PseudoInteractions.Splitter splitter;
        private AlveTra.PseudoInteractions.Panel panel;
        private AlveTra.PseudoInteractions.Panel panelGantt;
        public AlveTra.Gantt_Chart.GanttControl ganttControl;

        /// <summary>
        /// Used for the legend and page borders. PrintPage replaces it with a pen whose width
        /// follows the page zoom whenever that zoom is below 100%.
        /// </summary>
        private Pen bordersPen = Pens.Black;

        /// <summary>
        /// Builds a 696x352 layout: the grid panel starts at x 0, the splitter at 604, the Gantt
        /// panel at 608 and the scroll panel at 680. The handlers wired here are the only routes by
        /// which scrolling, splitter moves, outline collapse and expand, highlight changes and
        /// resizes reach this screen.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelScroll = new AlveTra.PseudoInteractions.Panel();
            this.vScrollBar = new AlveTra.PseudoInteractions.VScrollBarAdv();
            this.panel = new AlveTra.PseudoInteractions.Panel();
            this.panelGrid = new AlveTra.PseudoInteractions.Panel();
            this.gridControl = new AlveTra.GridControl.GridControl();
            this.gridControl.ScreenControlParent = this;
            this.splitter = new AlveTra.PseudoInteractions.Splitter();
            this.panelGantt = new AlveTra.PseudoInteractions.Panel();
            this.ganttControl = new AlveTra.Gantt_Chart.GanttControl(this);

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
            this.vScrollBar.ValueChanged += new EventHandler(vScrollBar_ValueChanged);
            this.vScrollBar.Scroll += new AlveTra.PseudoInteractions.ScrollEventHandler(this.vScrollBar_Scroll);
            // 
            // panel
            // 
            this.panel.Location = new AlveTra.PseudoDrawing.Point(0, 336);
            this.panel.Name = "panel";
            this.panel.Size = new AlveTra.PseudoDrawing.Size(16, 16);
            // 
            // panelGrid
            // 
            this.panelGrid.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.panelGrid.Name = "panelGrid";
            this.panelGrid.Size = new AlveTra.PseudoDrawing.Size(634, 352);
            // 
            // gridControl
            // 
            this.gridControl.Highlight = -1;
            this.gridControl.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.gridControl.Name = "gridControl";
            this.gridControl.Size = new AlveTra.PseudoDrawing.Size(600, 348);
            //
            this.gridControl.AfterCollapse += new AlveTra.GridControl.GridControl.RowAfterCollapseDelegate(gridControl_AfterCollapse);
            this.gridControl.AfterExpand += new AlveTra.GridControl.GridControl.RowAfterExpandDelegate(gridControl_AfterExpand);

            // 
            // splitter
            // 
            this.splitter.Location = new AlveTra.PseudoDrawing.Point(604, 0);
            this.splitter.Name = "splitter";
            this.splitter.Size = new AlveTra.PseudoDrawing.Size(4, 352);
            this.splitter.DoubleClick += new EventHandler(splitter_DoubleClick);
            this.splitter.SplitterMoved += new AlveTra.PseudoInteractions.SplitterEventHandler(this.splitter_SplitterMoved);
            // 
            // panelGantt
            // 
            this.panelGantt.Location = new AlveTra.PseudoDrawing.Point(608, 0);
            this.panelGantt.Name = "panelGantt";
            this.panelGantt.Size = new AlveTra.PseudoDrawing.Size(72, 352);
            // 
            // ganttControl
            // 
            this.ganttControl.File = null;
            this.ganttControl.Highlight = -1;
            this.ganttControl.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.ganttControl.Name = "ganttControl";
            this.ganttControl.Size = new AlveTra.PseudoDrawing.Size(68, 348);
            // 
            // SGanttChart
            // 
            this.Name = "SGanttChart";
            this.Size = new AlveTra.PseudoDrawing.Size(696, 352);
            HighlightRowChanged += new HighlightEventHandler(SGanttChart_HighlightRowChanged);
            HighlightMousePositionChanged += new HighlightEventHandler(SGanttChart_HighlightMousePositionChanged);
            this.Resize += new EventHandler(SGanttChart_Resize);
        }
        #endregion

        #region Actions
        public override bool IsInEdit()
        {
            return this.gridControl.IsInEdit();
        }

        /// <summary>
        /// The allowed flag is set before a splitter move is raised with null event arguments.
        /// Default outline expansion is then reapplied, and keyboard focus goes back to the grid.
        /// </summary>
        public override void ActionsAfterActivated()
        {
            base.ActionsAfterActivated();
            this.splitter_SplitterMovedAllowed = true;
            splitter_SplitterMoved(this.splitter, null);
            DefaultExpand();
            this.gridControl.Focus();
        }

        /// <summary>
        /// The grid reapplies option-driven settings itself; the Gantt only needs to be repainted,
        /// children included.
        /// </summary>
        public override void ApplyOptions()
        {
            gridControl.ApplyOptions();
            ganttControl.Invalidate(true);
        }

        public override void AutoFilterActivate(bool Active)
        {
            this.gridControl.RightButtons_Activate(Active);
        }

        /// <summary>
        /// Returns false while a cell editor is open, and true after the grid copies through its
        /// copy-paste manager. Unlike paste, cut and delete, copy does not check Global.HPPMode.
        /// </summary>
        public override bool CopyToClipboard()
        {
            if (this.gridControl.EditControl == null)
            {
                gridControl.CopyUsingCopyPasteManager();
                return true;
            }
            return false;
        }

        public override bool PasteFromClipboard()
        {
            // Paste, cut, delete and fill all need Global.HPPMode and no open edit control; a
            // false return tells the caller that nothing was done.
            if ((Global.HPPMode) && this.gridControl.EditControl == null)
            {
                this.gridControl.PasteUsingCopyPasteManager();
                return true;
            }
            return false;
        }

        public override bool CutToClipboard()
        {
            if ((Global.HPPMode) && this.gridControl.EditControl == null)
            {
                this.gridControl.CutUsingCutManager();
                return true;
            }
            return false;
        }

        public override bool DeleteItem()
        {
            if ((Global.HPPMode) && this.gridControl.EditControl == null)
            {
                this.gridControl.DeleteUsingDeleteManager(null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the clipboard actions, this gives no result: when its conditions are not met it
        /// simply returns.
        /// </summary>
        public override void FillInGrid(FillType type)
        {
            if ((Global.HPPMode) && this.gridControl.EditControl == null)
            {
                this.gridControl.FillInGrid(type);
            }
        }

        /// <summary>
        /// Outside HPPMode nothing is cleared and false is returned. Otherwise the app refreshes
        /// items for this view by name and redo is turned off, even when the grid reports that
        /// nothing was cleared.
        /// </summary>
        public override bool ClearContent()
        {
            if (!Global.HPPMode)
                return false;

            bool didClean = this.gridControl.ClearContent();

            Global.app.RefreshItems(true, View.Name);
            this.CanRedoTasks = false;

            return didClean;
        }

        public override void InsertNewItem()
        {
            // The flag given to InsertTask is the only difference between this method and
            // InsertBlankItem.
            this.gridControl.InsertTask(false);
        }

        public override void InsertBlankItem()
        {
            this.gridControl.InsertTask(true);
        }

        public override Task InsertSubproject()
        {
            return this.gridControl.InsertSubprojectTask();
        }

        public override void ShowInsertNewRecurringItem()
        {
            if (this.gridControl.FocusedCell == null)
            {
                return;
            }
            if (this.gridControl.TRows.IndexOf(this.gridControl.FocusedCell.PRow) == 0)
            {
                MPPFile activeFile = this.View.mFile;
                if ((activeFile.ProjectHeader.ShowProjectSummaryTask && this.gridControl.FocusedCell.PRow.Tag != null) && this.gridControl.FocusedCell.PRow.Tag != activeFile.ProjectTask)
                {
                }
            }
        }

        public override int InsertNewRecurringItem(ArrayList taskDates, RecurringTask recurringInfo, string duration, bool shouldDeleteTask)
        {
            // Passes every argument through unchanged and returns the grid's integer result as it
            // comes.
            return (this.gridControl.InsertRecurringTask(taskDates, recurringInfo, duration, shouldDeleteTask));
        }

        public override void InsertSummaryTask()
        {
            this.gridControl.InsertSummaryTask();
        }

        public override Task InsertMilestone()
        {
            return this.gridControl.InsertMilestone();
        }

        /// <summary>
        /// The Gantt's own invalidation is switched off while the grid collapses rows and raises
        /// AfterCollapse for each one. The task panel is then repainted once. The same bracket
        /// wraps ExpandAll, ShowLevel, ExpandSelected, CollapseSelected and DefaultExpand.
        /// </summary>
        public override void CollapseAll()
        {
            this.ganttControl.AllowExpandCollapseInvalidate = false;
            this.gridControl.CollapseAll();
            this.ganttControl.AllowExpandCollapseInvalidate = true;
            this.ganttControl.panelTasks.Invalidate(true);
        }

        public override void ExpandAll()
        {
            this.ganttControl.AllowExpandCollapseInvalidate = false;
            this.gridControl.ExpandAll();
            this.ganttControl.AllowExpandCollapseInvalidate = true;
            this.ganttControl.panelTasks.Invalidate(true);
        }

        public override void ShowLevel(int level)
        {
            this.ganttControl.AllowExpandCollapseInvalidate = false;
            // The level number goes to the grid unchecked; the Gantt follows through the grid's
            // collapse and expand events.
            this.gridControl.ShowLevel(level);
            this.ganttControl.AllowExpandCollapseInvalidate = true;
            this.ganttControl.panelTasks.Invalidate(true);
        }

        public override void ExpandSelected()
        {
            this.ganttControl.AllowExpandCollapseInvalidate = false;
            this.gridControl.ExpandSelected();
            this.ganttControl.AllowExpandCollapseInvalidate = true;
            this.ganttControl.panelTasks.Invalidate(true);
        }

        public override void CollapseSelected()
        {
            this.ganttControl.AllowExpandCollapseInvalidate = false;
            this.gridControl.CollapseSelected();
            this.ganttControl.AllowExpandCollapseInvalidate = true;
            this.ganttControl.panelTasks.Invalidate(true);
        }

        public override void DefaultExpand()
        {
            this.ganttControl.AllowExpandCollapseInvalidate = false;
            // The same bracket as CollapseAll. RefreshScreen calls the grid's DefaultExpand
            // directly instead, without switching off Gantt invalidation.
            this.gridControl.DefaultExpand();
            this.ganttControl.AllowExpandCollapseInvalidate = true;
            this.ganttControl.panelTasks.Invalidate(true);
        }

        public override void IndentSelected()
        {
            // Indents by one level; Indent further down does the same.
            this.gridControl.IndentSelected(1);
        }

        public override void OutdentSelected()
        {
            this.gridControl.OutdentSelected(1);
        }

        public override void ExportToCSV()
        {
        }

        /// <summary>
        /// Shows a given subset instead of the whole view: both controls are loaded with these
        /// items from the app's active file. resetScroll is set, so a later Fill does not restore
        /// View.ScrollIndex.
        /// </summary>
        public override void SetVisibleListItemsForLowerView(ArrayList visibleItems)
        {
            this.AllTasks = visibleItems;
            this.resetScroll = true;
            this.gridControl.Init(Global.app.mFile, View, visibleItems);
            this.ganttControl.Init(Global.app.mFile, View, visibleItems);
            this.gridControl.Invalidate(true);
            this.ganttControl.Invalidate(true);
        }

        public override ArrayList GetSelectedItems()
        {
            // Selection comes only from the grid; the Gantt holds no selection of its own.
            return this.gridControl.SelectedItems.ToArrayList();
        }

        public override void CloseEditControl()
        {
            // Any exception raised while the editor is hidden is swallowed, so this method always
            // returns normally.
            try
            {
                if (this.gridControl.EditControl != null)
                    this.gridControl.HideEditControl();
            }
            catch
            { }
        }
        public override void SetAllTasks()
        {
            // AllTasks drives printing (an empty list cancels a print job) and SetBarColor's
            // per-task link colouring.
            this.AllTasks = View.GetAllTasks();
        }
        /// <summary>
        /// Steps run in this order: base fill, mark as filled, load AllTasks, load the Gantt, then
        /// the grid. After that come the first-fill split width, the vertical position, the
        /// scrollbar range, the horizontal range and the options. Each step below reads state set
        /// by the ones before it.
        /// </summary>
        public override void Fill(MPPFile mFile, string ViewName)
        {
            base.Fill(mFile, ViewName);

            // wasFilled is captured before Filled is set, because Filled is also the flag that
            // lets scroll handlers and ScrollVTo act.
            bool wasFilled = Filled;
            Filled = true;


            this.SetAllTasks();

            this.ganttControl.Init(mFile, View);

            this.gridControl.Init(mFile, View);
            if (!wasFilled)
            {
                // The split width is forced only on the first fill, and only when the view's
                // stored split differs from 766; the splitter and the grid panel are updated
                // together.
                int newSplitter = 766;
                if (newSplitter != View.Split)
                {
                    UpdateSplitterPosition(newSplitter);
                    splitter_SplitterMoved(null, null);
                }
                // Only the width changes, taken from View.Split; the panel height stays as it is.
                panelGrid.Size = new Size(View.Split, panelGrid.Size.Height);
            }

            // Read before the scrollbar is reset, so the saved position can be reapplied at the
            // end of Fill.
            int index = View.ScrollIndex;
            // ResetScroll true sends the scrollbar to 0. Otherwise the Gantt copies the grid's
            // real scroll offset, so both stay at the grid's current position.
            if (this.gridControl.ResetScroll)
                this.vScrollBar.Value = 0;
            else
                this.ganttControl.vScroll = this.gridControl.vScrollBar_Value_Real;

            // The maximum is 9 more than the grid's item count. ScrollRangeUpdate uses the same
            // offset against TRows.Count, but can only raise the maximum.
            this.vScrollBar.Maximum = 9 + gridControl.ItemsCount;
            // MaxValue marks both dates as unknown, which makes SetChartHorizontalScroll ask the
            // grid for the dates of the visible items again.
            this.leftScrollDate = DateTime.MaxValue;
            this.rightScrollDate = DateTime.MaxValue;
            SetChartHorizontalScroll(false);
            SetOptions();
            // ScrollVTo clamps the index to the scrollbar range and writes only when the value
            // changes.
            if (!resetScroll)
                ScrollVTo(index);

            Invalidate(true);
        }

        public override void Fill(bool keepScroll, MPPFile mFile, string ViewName)
        {
            // With ResetScroll off, Fill takes the branch that copies the grid's real offset to
            // the Gantt instead of zeroing the scrollbar. The flag is turned back on afterwards,
            // so later plain Fill calls reset to the top again.
            this.gridControl.ResetScroll = false;
            Fill(mFile, ViewName);
            this.leftScrollDate = DateTime.MaxValue;
            this.rightScrollDate = DateTime.MaxValue;
            this.SetChartHorizontalScroll(false);
            this.gridControl.ResetScroll = true;
        }

        /// <summary>
        /// Reloads both controls from the grid's current file and view. The Gantt's horizontal
        /// value is saved before the reload and written back after it. The vertical scrollbar range
        /// is grown if needed, and the current vertical value is scrolled to again.
        /// </summary>
        public override void FillControlsAgain()
        {
            base.FillControlsAgain();
            int hValue = this.ganttControl.hScrollBar.Value;

            this.ganttControl.Init(this.gridControl.mFile, View);
            this.gridControl.Init(this.gridControl.mFile, View);

            DefaultExpand();

            this.ganttControl.hScrollBar.Value = hValue;
            ScrollRangeUpdate();
            ScrollVTo(vScrollBar.Value);

            // Clearing both dates makes the following SetChartHorizontalScroll query fresh
            // visible-item dates, even though it is passed false.
            this.leftScrollDate = DateTime.MaxValue;
            this.rightScrollDate = DateTime.MaxValue;

            this.SetChartHorizontalScroll(false);

            Invalidate(true);
        }

        public override void FindTasks_Initiate()
        {
            // Indexes are real row indexes, hidden rows included, so the maximum is the last row
            // of TRows.
            this.FindTasks_status.MaximumIndex = this.gridControl.TRows.Count - 1;

            TRow focused = (this.gridControl.FocusedCell != null) ? this.gridControl.FocusedCell.PRow : null;
            // With no focused row the search starts at row 0 going down.
            if (focused == null)
            {
                this.FindTasks_status.Index = 0;
                this.FindTasks_status.Direction = ScreenControl.FindTasks_Status.EDirection.Down;
                return;
            }

            // The index counts every row, so FindTasks_status.Index ends up as the focused row's
            // real index. If the focused row is hidden, no match is found and Index keeps its
            // earlier value.
            int index = 0;
            foreach (TRow row in this.gridControl.TRows)
            {
                if (row.Visible && row == focused)
                {
                    this.FindTasks_status.Index = index;
                    return;
                }
                ++index;
            }
        }

        public override int ReplaceWith()
        {
            TRow focused = (this.gridControl.FocusedCell != null) ? this.gridControl.FocusedCell.PRow : null;
            return ComputeReplaceWith((TRow)focused, false);
        }

        public override int ReplaceAllWith()
        {
            return ComputeReplaceAllWith(this.gridControl, false);
        }

        /// <summary>
        /// Both directions skip hidden rows and track real indexes in FindTasks_status.Index. The
        /// scrollbar works in visible-row units, and each match is placed one row below the top
        /// (clamped to Minimum). Returns false and leaves the status unchanged when nothing
        /// matches.
        /// </summary>
        public override bool FindTasks_FindNext()
        {
            if (FindTasks_status.Direction == ScreenControl.FindTasks_Status.EDirection.Down)
            {
                // The real index is compared with the search start; the visible index sets the
                // scroll. Example: rows 0, 1, 3 and 4 visible, row 2 hidden, Index 1. The first
                // visible row past 1 is real 3 (visible 2); if real 4 matches instead, its visible
                // index is 3 and the scrollbar becomes 2.
                int rowRealIndex = 0;
                int rowVisibleIndex = 0;
                foreach (TRow row in this.gridControl.TRows)
                {
                    if (row.Visible)
                    {
                        if (rowRealIndex > FindTasks_status.Index)
                        {
                            object currentTask = row.Tag;

                            if (this.FindTasks_DoesThisTaskMatches(currentTask, this.View.ItemsType))
                            {
                                this.gridControl.KeyControl = false;
                                this.gridControl.SelectRow(row, true);
                                this.gridControl.FocusedCell = row.Cells[1];
                                // RaiseEvents and ToRefreshRealScroll are set before Value is
                                // written; GoToID and ScrollVTo set the same flags before writing
                                // Value.
                                vScrollBar.RaiseEvents = true;
                                vScrollBar.ToRefreshRealScroll = true;
                                vScrollBar.Value = Math.Max(vScrollBar.Minimum, rowVisibleIndex - 1);
                                Invalidate(true);

                                // The next downward search begins after this row.
                                FindTasks_status.Index = rowRealIndex;
                                return (true);
                            }
                        }
                        ++rowVisibleIndex;
                    }
                    ++rowRealIndex;
                }
            }
            else
            {
                // Starts one row above the current index, clamped to the last row. With Index 0
                // the loop does not run and false is returned.
                for (int r = Math.Min(this.gridControl.TRows.Count - 1, FindTasks_status.Index - 1); r >= 0; --r)
                {
                    TRow row = this.gridControl.TRows[r];
                    if (row.Visible)
                    {
                        object currentTask = row.Tag;
                        if (this.FindTasks_DoesThisTaskMatches(currentTask, this.View.ItemsType))
                        {
                            {
                                // Here only the row found before is deselected and the new one
                                // marked selected, while the downward path calls SelectRow. The
                                // visible index comes from the grid's GetRowVisibleIndex, because
                                // this loop does not count it.
                                this.gridControl.TRows[FindTasks_status.Index].Selected = false;
                                row.Selected = true;
                                this.gridControl.FocusedCell = row.Cells[1];
                                vScrollBar.RaiseEvents = true;
                                vScrollBar.ToRefreshRealScroll = true;
                                vScrollBar.Value = Math.Max(vScrollBar.Minimum, this.gridControl.GetRowVisibleIndex(r) - 1);
                                Invalidate(true);

                                FindTasks_status.Index = r;
                                return (true);
                            }
                        }
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// Matches visible rows whose Task.VisibleID equals mID, counting visible rows for the
        /// scroll position. The loop does not stop at a match, so with duplicate IDs each match is
        /// selected in turn and the scroll ends at the last one.
        /// </summary>
        public override void GoToID(object mObject, int mID)
        {
            int rowVisibleIndex = 0;
            foreach (TRow row in this.gridControl.TRows)
            {
                if (row.Visible)
                {
                    Task task = (row.Tag as Task);
                    if (task != null && task.VisibleID == mID)
                    {
                        this.gridControl.KeyControl = false;
                        this.gridControl.SelectRow(row, true);
                        vScrollBar.ToRefreshRealScroll = true;
                        vScrollBar.RaiseEvents = true;
                        vScrollBar.Value = Math.Max(vScrollBar.Minimum, rowVisibleIndex - 1);
                        Invalidate(true);
                    }
                    ++rowVisibleIndex;
                }
            }
        }

        /// <summary>
        /// Dates before the file's earliest start scroll to the left end of the timeline. Dates
        /// after the project finish scroll to the last full screen, for example Maximum 500 with
        /// LargeChange 40 gives 460. Any other date is scrolled to directly.
        /// </summary>
        public override void GoToDate(DateTime mDate)
        {
            DateTime startDate = Global.app.mFile.EarliestStart;
            DateTime endDate = Global.app.mFile.ProjectHeader.FinishDate;

            if (DateTime.Compare(mDate, startDate) < 0)
            {
                this.ganttControl.ScrollHTo(this.ganttControl.hScrollBar.Minimum);
            }
            else
            {
                if (DateTime.Compare(endDate, mDate) < 0)
                    this.ganttControl.ScrollHTo(this.ganttControl.hScrollBar.Maximum - this.ganttControl.hScrollBar.LargeChange);
                else
                    this.ganttControl.ScrollHTo(mDate);
            }
        }

        public override void InsertColumn()
        {
            gridControl.InsertColumn();
        }

        public override void HideColumn()
        {
            gridControl.HideColumn();
        }

        public override bool LinkTasks()
        {
            return false;
        }

        #endregion

        #region Printing
        public override bool HasPrintData()
        {
            // Counts the grid's items; IPrintable's HasDataToPrint counts TRows instead.
            return (this.gridControl.ItemsCount > 0);
        }

        public override void PrintStart(object sender, PrintEventArgs e)
        {
            base.PrintStart(sender, e);
            // With no tasks the whole print job is cancelled before any page is produced.
            if (this.AllTasks.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            // The legend and footer take fixed heights. Data columns are first limited to the
            // on-screen splitter width, and the first page starts at the grid-data stage.
            PrintData.LegendHeight = 100;
            PrintData.FooterHeight = 30;

            PrintData.HorizontalSeparatorPosition = this.splitter.SplitPosition;
            PrintData.Stage = (int)(ScreenControl.EPrintStage.USEFULL_DATA);
            // The first row printed is real row 1, or row 2 when the project summary task is
            // hidden. InformationRowFinish -1 means no rows have been printed yet.
            PrintData.InformationRowStart = 1 + (Global.app.mFile.ProjectHeader.ShowProjectSummaryTask == false ? 1 : 0);
            PrintData.InformationRowFinish = -1;
            this.ganttControl.SetPrintStart();
        }

        /// <summary>
        /// Called once for each printed page. The outer loop renders pages and discards them until
        /// the page counter reaches FromPage when a page range is chosen. The inner loop lets a
        /// single page show a strip of grid data followed by a strip of Gantt to its right.
        /// PrintData carries the stage, row range and separator position from one call to the next.
        /// </summary>
        public override void Print(object sender, PrintPageEventArgs e)
        {
            do
            {
                e.Graphics.Clear(Color.White);
                // Zoom is chosen once, before the first page. Fit starts grid ZoomY at 100 and
                // lowers it by 2 while more vertical pages than FitTo.Height are needed and the
                // zoom is above 25. It then clamps to 10–100 and copies the result to ZoomX.
                // Example: if 88% fits and 90% does not, the loop stops at 88.
                if (PrintData.TotalPages == 0)
                {
                    switch (this.PageSettings.Scaling)
                    {
                        case ScalingType.Default:
                            this.gridControl.ZoomX = 100;
                            this.gridControl.ZoomY = 100;
                            break;
                        case ScalingType.Adjust:
                            this.gridControl.ZoomX = this.PageSettings.AdjustTo;
                            this.gridControl.ZoomY = this.PageSettings.AdjustTo;
                            break;
                        case ScalingType.Fit:
                            {
                                RectangleF fitRect = new RectangleF(e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width,
                                    e.MarginBounds.Height - PrintData.LegendHeight - PrintData.HeaderHeight - PrintData.FooterHeight);
                                this.gridControl.ZoomY = 100;
                                while (this.gridControl.ZoomY > 25 && this.gridControl.PrintPagesOccupiedAtZoom(fitRect.Size, this.gridControl.ZoomX, this.gridControl.ZoomY).Y > this.PageSettings.FitTo.Height)
                                    this.gridControl.ZoomY -= 2;
                                this.gridControl.ZoomY = Math.Max(Math.Min(this.gridControl.ZoomY, 100), 10);
                                this.gridControl.ZoomX = this.gridControl.ZoomY;
                            }
                            break;
                    }
                }

                // Data and Gantt stages lay pages out horizontally. Other stages go vertical when
                // the page count is an exact multiple of PageColumns, for example 6 pages with 3
                // columns; with 7 pages they stay horizontal.
                if (PrintData.Stage == (int)(ScreenControl.EPrintStage.GANTT) || PrintData.Stage == (int)(ScreenControl.EPrintStage.USEFULL_DATA))
                    PrintData.PrintDirection = PrintUtility.PrintDirection.Horizontal;
                else if (PrintData.TotalPages % PrintData.PageColumns == 0)
                    PrintData.PrintDirection = PrintUtility.PrintDirection.Vertical;
                else
                    PrintData.PrintDirection = PrintUtility.PrintDirection.Horizontal;

                // InformationColumnFinish -1 is set when a Gantt strip has ended and visible rows
                // remain. The next page then goes back to grid data for the next band of rows.
                if (PrintData.Stage == (int)(ScreenControl.EPrintStage.GANTT) && PrintData.InformationColumnFinish == -1)
                {
                    PrintData.PrintDirection = PrintUtility.PrintDirection.Vertical;
                    PrintData.Stage = (int)(ScreenControl.EPrintStage.USEFULL_DATA);
                }

                RectangleF clipRect;
                // StartNewPage gives the printable rectangle for this page. The old clip is saved
                // and put back at the end of each pass of the outer loop.
                PrintData.StartNewPage(e, out clipRect);
                Rectangle restoreClip = e.Graphics.Clip;
                e.Graphics.SetClip(clipRect);
                // Starts at false; each stage sets it to decide whether another page follows.
                e.HasMorePages = false;
                // With PrintColumns set, every page starts with the fixed columns, even when the
                // Gantt stage was left pending.
                if (this.PageSettings.PrintColumns && PrintData.Stage == (int)(ScreenControl.EPrintStage.GANTT))
                    PrintData.Stage = (int)(ScreenControl.EPrintStage.USEFULL_DATA);

                bool toContinue = false;
                do
                {
                    switch (PrintData.Stage)
                    {
                        case (int)(ScreenControl.EPrintStage.USEFULL_DATA):
                            try
                            {
                                // Grid data takes the splitter width or the page width, whichever
                                // is smaller; PrintColumns and PrintAllColumns allow the full page
                                // width.
                                float usefullWidth = PrintData.HorizontalSeparatorPosition < clipRect.Width ? PrintData.HorizontalSeparatorPosition : clipRect.Width;
                                if (this.PageSettings.PrintColumns || this.PageSettings.PrintAllColumns)
                                    usefullWidth = clipRect.Width;
                                bool isFirstPage = (PrintData.PageColumn == 1);
                                List<TColumn> columnsToPrint = new List<TColumn>();

                                // Column 0 always leads the candidate list. Other columns start
                                // after the grid's horizontal scroll offset, or at column 1 when
                                // all columns or a fixed count are printed.
                                columnsToPrint.Add(this.gridControl.TColumns[0]);

                                int columnsWidth = this.gridControl.TColumns[0].Width;
                                int columnStart = this.gridControl.hScrollBar.Value + 1;
                                if (this.PageSettings.PrintAllColumns)
                                    columnStart = 1;
                                if (this.PageSettings.PrintColumns)
                                    columnStart = 1;
                                // Zero-width columns are skipped, and widths here are unzoomed.
                                // With PrintColumns, the first page takes columns while the index
                                // is below PrintColumnsCount or the total stays within the
                                // splitter; later pages stop at PrintColumnsCount columns.
                                // Otherwise a column that would pass the splitter ends the list.
                                for (int c = columnStart; c < this.gridControl.TColumns.Count; ++c)
                                {
                                    if (this.gridControl.TColumns[c].Width != 0)
                                    {
                                        if (this.PageSettings.PrintColumns)
                                        {
                                            if (isFirstPage)
                                            {
                                                if (c < this.PageSettings.PrintColumnsCount || columnsWidth + this.gridControl.TColumns[c].Width <= this.splitter.SplitPosition)
                                                {
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                if (columnsToPrint.Count >= this.PageSettings.PrintColumnsCount)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        if (this.PageSettings.PrintColumns == false && this.PageSettings.PrintAllColumns == false && columnsWidth + this.gridControl.TColumns[c].Width > this.splitter.SplitPosition)
                                            break;


                                        columnsToPrint.Add(this.gridControl.TColumns[c]);
                                        columnsWidth += this.gridControl.TColumns[c].Width;
                                    }
                                }

                                // Splits the candidates into page columns at zoomed width. A
                                // column that overflows an earlier page column starts the next
                                // one. Example: widths 120, 120, 120 and 80, usable width 300,
                                // PageColumn 2: the third column overflows page column 1, so page
                                // column 2 prints the third and fourth.
                                int x = 0;
                                int column = 1;
                                List<TColumn> pageColumns = new List<TColumn>();
                                bool exceededColumns = false;
                                foreach (TColumn c in columnsToPrint)
                                {
                                    int columnWidth = c.Width * this.gridControl.ZoomX / 100;
                                    // With PrintColumns, every candidate that still fits is taken
                                    // and the ones that don't are skipped, without moving to
                                    // another page column.
                                    if (this.PageSettings.PrintColumns)
                                    {
                                        if (x + columnWidth <= usefullWidth)
                                        {
                                            x += columnWidth;
                                            pageColumns.Add(c);
                                        }
                                    }
                                    else
                                    {
                                        if (column < PrintData.PageColumn)
                                        {
                                            if (x + columnWidth <= usefullWidth)
                                                x += columnWidth;
                                            else
                                            {
                                                column++;
                                                x = 0;
                                            }
                                        }
                                        if (column == PrintData.PageColumn)
                                        {
                                            if (x + columnWidth <= usefullWidth)
                                            {
                                                x += columnWidth;
                                                pageColumns.Add(c);
                                            }
                                            else
                                            {
                                                // The rest of the grid continues on another page
                                                // column, so no Gantt is drawn on this page.
                                                exceededColumns = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // If not even one column fit, the page is not treated as
                                // overflowing, and the stage moves on to the Gantt or ends.
                                if (pageColumns.Count == 0)
                                    exceededColumns = false;

                                x = 0;



                                // Each column is drawn as a header followed by its visible rows
                                // from InformationRowStart, until the next row would pass the clip
                                // height. Only the first page column counts rows. The finish
                                // indexes are overwritten for each column, so the last column's
                                // values are the ones kept.
                                PrintData.InformationRowsToPrint = 0;
                                foreach (TColumn c in pageColumns)
                                {
                                    int columnHeight = 0;
                                    c.Draw(e.Graphics, clipRect.Left + x, clipRect.Top + columnHeight, true, this.gridControl.ZoomX, this.gridControl.ZoomY, null, null);
                                    columnHeight += c.Height * this.gridControl.ZoomY / 100;
                                    int rowRealIndex = PrintData.InformationRowStart;
                                    int lastRowPrinted = rowRealIndex;
                                    int firstRowPrinted = -1;

                                    for (; (rowRealIndex >= 0) && (rowRealIndex < c.Cells.Count) && (columnHeight < clipRect.Height); ++rowRealIndex)
                                    {
                                        TCell cell = c.Cells[rowRealIndex];

                                        if (cell.PRow.Visible)
                                        {
                                            if (columnHeight + cell.PRow.Height > (clipRect.Height))
                                                break;

                                            // The first visible row drawn sets the visible start
                                            // index that the Gantt later uses to line up its bars.
                                            if (firstRowPrinted == -1)
                                            {
                                                PrintData.InformationRowVisibleStart = this.gridControl.GetRowVisibleIndex(rowRealIndex);
                                                firstRowPrinted = rowRealIndex;
                                            }
                                            cell.Draw(e.Graphics, clipRect.Left + x, clipRect.Top + columnHeight, true, this.gridControl.ZoomX, this.gridControl.ZoomY);
                                            columnHeight += cell.PRow.Height * this.gridControl.ZoomY / 100;
                                            lastRowPrinted = rowRealIndex;
                                            // Notes are gathered only while printing page column
                                            // 1. Every printed column visits the same rows, so
                                            // Contains keeps each task in the list once.
                                            if (isFirstPage && cell.PRow.Tag is Task)
                                            {
                                                Task taskNote = (Task)cell.PRow.Tag;
                                                if ((taskNote.Notes != null) && (taskNote.Notes != "") && (!PrintData.Notes.Contains(taskNote)))
                                                {
                                                    PrintData.Notes.Add(taskNote);
                                                }
                                            }
                                            if (c == pageColumns[0])
                                                PrintData.InformationRowsToPrint++;
                                        }
                                    }
                                    PrintData.InformationRowFinish = lastRowPrinted;
                                    PrintData.InformationRowVisibleFinish = this.gridControl.GetRowVisibleIndex(lastRowPrinted);

                                    x += c.Width * this.gridControl.ZoomX / 100;
                                }

                                // Another page follows by default. If the grid fit and rows were
                                // printed, the same page goes on into the GANTT stage, starting at
                                // the printed width x. If no rows were printed, printing ends.
                                e.HasMorePages = true;
                                if (exceededColumns == false)
                                {
                                    if (PrintData.InformationRowsToPrint > 0)
                                    {
                                        PrintData.Stage = (int)ScreenControl.EPrintStage.GANTT;
                                        PrintData.HorizontalSeparatorPosition = x;
                                        toContinue = true;

                                        // The Gantt's date range and zoom are set once for each
                                        // band of rows. This is skipped for later page columns
                                        // with PrintColumns, and skipped when mPrevLine already
                                        // equals this band's Gantt start line (the visible start
                                        // minus 1, or minus 2 without a summary task).
                                        bool defineRangeAndStagesOnce = true;
                                        if (PrintData.PageColumn > 1 && PrintData.View.PageSettings.PrintColumns)
                                            defineRangeAndStagesOnce = false;
                                        if (defineRangeAndStagesOnce)
                                        {
                                            if (this.ganttControl.gantt.mPrevLine != (PrintData.InformationRowVisibleStart - (Global.app.mFile.ProjectHeader.ShowProjectSummaryTask ? 1 : 2)))
                                            {
                                                MPPFile crtActiveFile = Global.app.mFile;
                                                // The visible-date mode clears the range to
                                                // MinValue; any other mode uses the file's
                                                // page-setup start and finish.
                                                if (crtActiveFile.PageSetupTimescaleType == PageSetupTimescaleType.VISIBLE_DATE_WHEN_PRESSING_PRINT_BUTTON)
                                                {
                                                    this.ganttControl.gantt.mPrintStart = DateTime.MinValue;
                                                    this.ganttControl.gantt.mPrintFinish = DateTime.MinValue;
                                                }
                                                else
                                                {
                                                    this.ganttControl.gantt.mPrintStart = crtActiveFile.PageSetupTimescaleDateRangeStart;
                                                    this.ganttControl.gantt.mPrintFinish = crtActiveFile.PageSetupTimescaleDateRangeFinish;
                                                }
                                                this.ganttControl.SetPrintRange(true, PrintData.InformationRowVisibleStart - 1, PrintData.InformationRowVisibleFinish - 1);

                                                // In Fit mode, ZoomFit gets the project dates, the
                                                // width right of the printed columns, the page width
                                                // minus the first PrintColumnsCount columns (the
                                                // full width without PrintColumns), and the
                                                // FitTo.Width pages that remain. Otherwise the Gantt
                                                // copies the grid's ZoomX.
                                                if (this.PageSettings.Scaling == ScalingType.Fit)
                                                {
                                                    DateTime start = crtActiveFile.PageSetupTimescaleType == PageSetupTimescaleType.VISIBLE_DATE_WHEN_PRESSING_PRINT_BUTTON ?
                                                        crtActiveFile.EarliestStart : crtActiveFile.PageSetupTimescaleDateRangeStart;
                                                    DateTime finish = crtActiveFile.PageSetupTimescaleType == PageSetupTimescaleType.VISIBLE_DATE_WHEN_PRESSING_PRINT_BUTTON ?
                                                        crtActiveFile.ProjectHeader.FinishDate : crtActiveFile.PageSetupTimescaleDateRangeFinish;
                                                    float ganttWidthToConsider = clipRect.Width - PrintData.HorizontalSeparatorPosition;
                                                    float columnsWidthToConsider = 0;
                                                    if (this.PageSettings.PrintColumns)
                                                    {
                                                        for (int col = 0; col < this.gridControl.TColumns.Count && col < this.PageSettings.PrintColumnsCount; ++col)
                                                            columnsWidthToConsider += this.gridControl.TColumns[col].Width * this.gridControl.ZoomX / 100;
                                                    }
                                                    columnsWidthToConsider = clipRect.Width - columnsWidthToConsider;
                                                    this.ganttControl.ZoomX = this.ganttControl.ZoomFit(start, finish, ganttWidthToConsider, columnsWidthToConsider, this.PageSettings.FitTo.Width - (PrintData.PageColumn - 1));
                                                }
                                                else
                                                {
                                                    this.ganttControl.ZoomX = this.gridControl.ZoomX;
                                                }

                                            }
                                        }

                                    }
                                    else
                                    {
                                        e.HasMorePages = false;
                                    }
                                }

                            }
                            catch (Exception)
                            {
                            }
                            break;
                        // The Gantt is drawn right of the data, for InformationRowsToPrint rows,
                        // or for the visible span when none were counted (start 5, finish 9 gives
                        // 5). A false result means the timeline ended on this page and checks for
                        // more rows. A true result keeps the GANTT stage and starts the next page
                        // at x 0.
                        case (int)(ScreenControl.EPrintStage.GANTT):
                            try
                            {
                                if (!this.ganttControl.Print(e.Graphics, new PointF(clipRect.Left + PrintData.HorizontalSeparatorPosition, clipRect.Top),
                                    PrintData.InformationRowVisibleStart - (Global.app.mFile.ProjectHeader.ShowProjectSummaryTask ? 1 : 2), PrintData.InformationRowsToPrint == 0 ? PrintData.InformationRowVisibleFinish - PrintData.InformationRowVisibleStart + 1 : PrintData.InformationRowsToPrint,
                                        (int)clipRect.Width - PrintData.HorizontalSeparatorPosition, (int)clipRect.Height, this.ganttControl.gantt.mPrintStart, this.ganttControl.gantt.mPrintFinish,
                                        new Point(this.ganttControl.ZoomX, this.gridControl.ZoomY), this.gridControl.TColumns.Height))
                                {
                                    e.HasMorePages = false;
                                    // Looks for any visible row after the last one printed; the
                                    // first one found ends the search.
                                    for (int rowRealIndex = PrintData.InformationRowFinish + 1;
                                        (rowRealIndex < (this.gridControl.TRows.Count)) && e.HasMorePages == false; ++rowRealIndex)
                                    {
                                        if (this.gridControl.TRows[rowRealIndex].Visible)
                                            e.HasMorePages = true;
                                    }
                                    // More rows: the next page returns to grid data at the next
                                    // row, with the full splitter width again.
                                    if (e.HasMorePages)
                                    {
                                        PrintData.InformationColumnFinish = -1;
                                        PrintData.HorizontalSeparatorPosition = this.splitter.SplitPosition;
                                        PrintData.InformationRowStart = PrintData.InformationRowFinish + 1;
                                    }
                                    else
                                    {
                                        PrintData.InformationColumnFinish = 0;
                                    }
                                    // After the last rows, a separate legend page comes next, then
                                    // the collected notes if note printing is on; otherwise the
                                    // job ends.
                                    if (e.HasMorePages == false)
                                    {
                                        if (PrintData.View.PageSettings.PrintLegend == LegendType.SEPARETE)
                                        {
                                            e.HasMorePages = true;
                                            PrintData.Stage = (int)ScreenControl.EPrintStage.LEGEND;
                                        }
                                        else if (this.PageSettings.PrintNotes && PrintData.Notes.Count > 0)
                                        {
                                            PrintData.Stage = (int)(ScreenControl.EPrintStage.NOTES);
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
                                    PrintData.InformationColumnFinish = 0;
                                    PrintData.HorizontalSeparatorPosition = 0;
                                    e.HasMorePages = true;
                                }
                            }
                            catch (Exception)
                            {
                                e.HasMorePages = false;
                            }
                            // The GANTT stage always ends the inner loop, so one page holds at
                            // most one data strip followed by one Gantt strip.
                            toContinue = false;
                            break;
                        case (int)(ScreenControl.EPrintStage.LEGEND):
                            // The legend fills the page. Notes follow only when note printing is
                            // enabled and notes were collected.
                            PrintLegendPage(sender, e);
                            if (this.PageSettings.PrintNotes && PrintData.Notes.Count > 0)
                            {
                                e.HasMorePages = this.PageSettings.PrintNotes;
                                PrintData.Stage = (int)ScreenControl.EPrintStage.NOTES;
                            }
                            else
                                e.HasMorePages = false;
                            break;
                        case (int)(ScreenControl.EPrintStage.NOTES):
                            try
                            {
                                // PrintNotes reports whether more note pages remain.
                                e.HasMorePages = this.PrintData.PrintUtility.PrintNotes(e.Graphics, clipRect, this.PrintData.Notes);

                            }
                            catch (Exception)
                            {
                                e.HasMorePages = false;
                            }
                            break;
                        case (int)(ScreenControl.EPrintStage.BLANK):
                            // Blank pages continue until the page count reaches a multiple of
                            // PageColumns.
                            e.HasMorePages = (PrintData.TotalPages % PrintData.PageColumns) != 0;
                            break;

                    }
                } while (toContinue);
                // In preview, when a job would end partway through a row of pages and there are
                // more page rows than MAX_PRINTPREVIEW_PAGEROWS, blank pages fill out that row.
                if ((PrintData.PrintPreview && e.HasMorePages == false && PrintData.Stage != (int)(ScreenControl.EPrintStage.BLANK)) &&
                   (PrintData.TotalPages % PrintData.PageColumns) != 0 && PrintData.PageRows > AditionalPrintData.MAX_PRINTPREVIEW_PAGEROWS)
                {
                    PrintData.Stage = (int)(ScreenControl.EPrintStage.BLANK);
                    e.HasMorePages = true;
                }
                // draw an rectangle so as the user can understand the pages limits
                e.Graphics.DrawRectangle(Pens.Black, clipRect.Left,
                    clipRect.Top, clipRect.Width - 1, clipRect.Height - 1);

                // When printing a page range, output stops once the page counter reaches ToPage.
                if ((!PrintData.PrintPreview) && (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages) && (PrintData.TotalPages >= e.PageSettings.PrinterSettings.ToPage))
                {
                    e.HasMorePages = false;
                }

                e.Graphics.SetClip(restoreClip, CombineMode.Replace);
            } while (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages < e.PageSettings.PrinterSettings.FromPage);
            // After the last page the copy count is decremented. While copies remain, PrintStart
            // runs again with fresh arguments, its Cancel result is not read, and printing
            // restarts for the next copy in the same job.
            if (e.HasMorePages == false)
            {
                if (--AditionalPrintData.Copies > 0)
                {
                    e.HasMorePages = true;
                    this.PrintStart(sender, new PrintEventArgs());
                }
            }
        }
        /// <summary>
        /// Draws the legend into the given rectangle with the app's 3D setting; the border uses
        /// bordersPen, which PrintPage may have thinned.
        /// </summary>
        public override void PrintLegend(PrintPageEventArgs e, RectangleF Where)
        {
            PrintUtility.DrawGanttLegend(e.Graphics, Where, this.View, Global.app.AppSettings.is3D, Global.HPPMode);
            if (this.PageSettings.Borders == BorderType.BORDER_DEFAULT)
            {
                e.Graphics.DrawRectangle(bordersPen, Where.Left, Where.Top, Where.Width, Where.Height);
            }
        }

        /// <summary>
        /// The legend height is measured at 100% zoom and capped at the margin height. On Windows
        /// the legend sits at the bottom of the margins; on other platforms it sits at the top.
        /// </summary>
        public override void PrintLegendPage(object sender, PrintPageEventArgs e)
        {
            AdvancedPrintSettings settings = (AdvancedPrintSettings)View.AdvancedPrintSettings;
            // This is written to the view's shared settings object; PrintPage writes FitToZoom
            // there again before measuring its own legend.
            settings.FitToZoom = new Point(100, 100);
            float legendHeight = Math.Min(settings.GetLegendHeight(e.MarginBounds.Width,
                e.MarginBounds.Height, ScreenTypes.SCREEN_GANTT), e.MarginBounds.Height);
            float y = Global.Platform == EPlatform.eWindows ? e.MarginBounds.Bottom - legendHeight : e.MarginBounds.Top;
            Rectangle legendRect = new Rectangle(e.MarginBounds.Left, y, e.MarginBounds.Width, legendHeight);
            PrintUtility.DrawGanttLegend(e.Graphics, (RectangleF)legendRect, View, Global.HPPMode);
            if (this.PageSettings.Borders == BorderType.BORDER_DEFAULT)
                e.Graphics.DrawRectangle(Pens.Black, legendRect);
        }

        public override void PrintEnd(object sender, PrintEventArgs e)
        {
            base.PrintEnd(sender, e);
        }
        #endregion

        #region RefreshTable
        public override void RefreshTable()
        {
            gridControl.RefreshColumns();
        }
        #endregion

        #region RefreshScreenControl
        public override void RefreshScreenControl()
        {
            RefreshTable();
            this.ganttControl.Invalidate(true);
        }
        #endregion

        #region RefreshScreen
        /// <summary>
        /// Grid items are reloaded first, so both controls refresh against the same item set. The
        /// vertical range grows only for new items. The horizontal range is recomputed for new
        /// items or when the cached dates are unknown.
        /// </summary>
        public override void RefreshScreen(bool newItems, bool preserveFocus = false)
        {
            this.gridControl.SetAllItems();
            this.ganttControl.RefreshItems(newItems);
            this.gridControl.RefreshItems(newItems, preserveFocus);

            this.gridControl.DefaultExpand();

            if (newItems)
            {
                ScrollRangeUpdate();
            }
            SetChartHorizontalScroll(newItems);
        }
        #endregion

        #region Scroll
        public override void ScrollTimescaleLeft()
        {
            this.ganttControl.ScrollLeft();
        }

        public override void ScrollTimescaleRight()
        {
            this.ganttControl.ScrollRight();
        }

        public override void ScrollTimescaleTo(int index)
        {
            this.ganttControl.ScrollHTo(index);

        }

        public override void ScrollTimescaleTo(DateTime date)
        {
            this.ganttControl.SetHorizontal(date);
        }

        public override void SetScrollBarMaximumValue(int maxValue)
        {
            this.ganttControl.hScrollBar.Maximum = maxValue;
        }

        public override int GetScrollBarMaximumValue()
        {
            return this.ganttControl.hScrollBar.Maximum;
        }

        /// <summary>
        /// SetHorizontal rebuilds the default range; the old value is written back afterwards, so
        /// the timeline keeps its position.
        /// </summary>
        public override void ResetScrollBarMaximumValueToDefault()
        {
            int value = this.ganttControl.hScrollBar.Value;
            this.ganttControl.SetHorizontal();
            this.ganttControl.hScrollBar.Value = value;
        }

        /// <summary>
        /// The range can only grow. Positions count bottom-tier timescale units from the file's
        /// earliest start, clamped to the allowed dates, with 5 units of margin. Example: a visible
        /// start 3 units earlier gives start -3, and Minimum becomes -8 only if it was above -8.
        /// </summary>
        private void SetChartHorizontalScroll(bool newItems)
        {
            if (((leftScrollDate == DateTime.MaxValue) || (rightScrollDate == DateTime.MaxValue)) | newItems)
            {
                // The dates are fetched with the Gantt's current horizontal zoom, and newItems is
                // forced to true so the range update below runs.
                this.gridControl.GetStartAndFinishDatesForVisibleItems(out leftScrollDate, out rightScrollDate, true,
                    this.ganttControl.mTimescale, new Point(this.ganttControl.ZoomX, 100), false);
                newItems = true;
            }

            if (newItems)
            {
                int minUnits = GanttUnit.UnitsDif(this.gridControl.mFile.EarliestStart, MPPFile.MinAllowedDate,
                    this.ganttControl.mTimescale.BottomTier.Units);
                int maxUnits = GanttUnit.UnitsDif(this.gridControl.mFile.EarliestStart, MPPFile.MaxAllowedDate,
                    this.ganttControl.mTimescale.BottomTier.Units);
                int start = Math.Max(minUnits,
                    GanttUnit.UnitsDif(this.gridControl.mFile.EarliestStart, leftScrollDate, this.ganttControl.mTimescale.BottomTier.Units));
                int end = Math.Min(maxUnits,
                    GanttUnit.UnitsDif(this.gridControl.mFile.EarliestStart, rightScrollDate, this.ganttControl.mTimescale.BottomTier.Units));

                this.ganttControl.hScrollBar.Minimum = start - 5 < this.ganttControl.hScrollBar.Minimum ? start - 5 : this.ganttControl.hScrollBar.Minimum;
                this.ganttControl.hScrollBar.Maximum = end > this.ganttControl.hScrollBar.Maximum ? end + 5 : this.ganttControl.hScrollBar.Maximum;
            }
        }

        public override void ScrollToTask()
        {
            if (this.gridControl.FocusedCell != null && this.gridControl.FocusedCell.PRow.Tag != null)
            {
                // The tag is cast straight to Task, and the Gantt scrolls to the date part of the
                // task's start; null tasks are skipped.
                Task mTask = (Task)this.gridControl.FocusedCell.PRow.Tag;
                if (!mTask.IsNull)
                    this.ganttControl.ScrollHTo(mTask.Start.Date);
            }
        }
        #endregion

        #region SelectAll
        public override void SelectAll()
        {
            this.gridControl.SelectAll(true);
        }
        #endregion

        #region SetOptions
        /// <summary>
        /// Lists the capabilities the screen offers to ScreenControl; the constructor and every
        /// Fill call this again.
        /// </summary>
        protected override void SetOptions()
        {
            CanCollapse = true;
            CanExpand = true;
            CanIndent = true;
            CanOutdent = true;
            HasTimescale = true;
            HasZoom = true;
            CanInsert = true;
            CanSelectAll = true;
            CanFind = true;
            CanGoTo = true;
            CanFilter = true;
            CanAutoFilter = true;
            CanProgressLines = true;
            HasSort = true;
            CanCopy = true;
            CanExport = true;
            CanViewTaskInformation = true;
            CanChangeTable = true;
            CanPrint = true;
            CanScrollToTask = true;
            CanViewTaskNotes = true;
            HasLayout = true;
            HasGridlines = true;
            CanGroup = true;
            CanFillControlsAgain = true;
            HasSplitter = true;
            CanInsertNewTask = true;
        }
        #endregion

        #region Timescale
        public override void ShowTimescale()
        {
        }
        #endregion

        #region ShowPogressLine
        public override void ShowPogressLine()
        {
            this.ganttControl.ShowProgressLines();
        }
        #endregion

        #region Layout
        public override void ShowLayout()
        {
            this.ganttControl.ShowLayout();
        }
        #endregion

        #region ShowGridlines
        public override void ShowGridlines()
        {
            this.ganttControl.ShowGridlines();
        }
        #endregion

        #region Zoom
        public override void ShowZoom()
        {
            // The Gantt zooms to fit the tasks currently selected in the grid.
            this.ganttControl.Zoom(this.gridControl.SelectedItems.ToArrayList());
        }
        #endregion

        #region Splitter
        /// <summary>
        /// Only SetVisibleListItemsForLowerView sets this; while it is true, Fill leaves the scroll
        /// position where it is instead of restoring View.ScrollIndex.
        /// </summary>
        private bool resetScroll = false;

        /// <summary>
        /// Keeps the splitter position and the grid panel width equal, writing each one only when
        /// it differs. GetSplitPosition reads the panel width back.
        /// </summary>
        public override void UpdateSplitterPosition(int newSplitPosition)
        {
            if (this.splitter.SplitPosition != newSplitPosition)
            {
                this.splitter.SplitPosition = newSplitPosition;
            }
            if (this.panelGrid.Width != newSplitPosition)
            {
                this.panelGrid.Width = newSplitPosition;
            }
        }

        public override int GetSplitPosition()
        {
            return this.panelGrid.Width;
        }
        #endregion

        #region GetSetTextStyle
        public override void SetTextStyle()
        {
            this.gridControl.GetTextStyle();
        }

        public override void GetTextStyle(ref TextStyleEx _style)
        {
            _style = this.gridControl.GetTextStyle();
        }

        /// <summary>
        /// Any text style change marks the app as having unsaved changes; ClearFormatting does the
        /// same.
        /// </summary>
        public override void UpdateTextStyle(TextStyleFields field, object value)
        {
            this.gridControl.UpdateTextStyle(field, value);
            Global.app.changesWereMade = true;
        }

        public override void ClearFormatting()
        {
            this.gridControl.ClearFormatting();
            Global.app.changesWereMade = true;
        }

        public override void SetTextStyles()
        {
        }

        public override void SetBarStyle()
        {
            this.gridControl.GetActiveTask();
        }

        public override void SetBarStyles()
        {
        }

        /// <summary>
        /// Finds the first bar style named Task or its localised name; without one nothing changes.
        /// Colours are packed with A in the top byte, then B, G, and R in the low byte; opaque red
        /// (A 255, R 255) gives 0xFF0000FF.
        /// </summary>
        public override void SetBarColor(MPPColor colorBar, MPPColor colorLink)
        {
            BarStyleGanttChart bar = this.View.BarStyles.OfType<BarStyleGanttChart>().FirstOrDefault(
                    item => item.Style_Name == "Task" || item.Style_Name == Global.lang.ValueForKey("kFRMTableMore_Task"));
            if (bar != null)
            {
                bar.Color_RGB = true;
                // Middle_Color holds the link colour while every task recomputes its link colours
                // for this view, and only then is set to the bar colour.
                bar.Middle_Color = (colorLink.A << 24) + (colorLink.B << 16) + (colorLink.G << 8) + colorLink.R;
                foreach (Task mTask in this.AllTasks)
                {
                    mTask.SetLinksColor(Global.app.mFile, this.View.Name);
                }

                bar.Middle_Color = (colorBar.A << 24) + (colorBar.B << 16) + (colorBar.G << 8) + colorBar.R;
                Refresh();
            }
        }
        private void Refresh()
        {

        }

        #endregion

        #region ShowCriticalPath
        public override void ShowCriticalPath()
        {
            // The critical-path setting lives on the view; the Gantt redraws its existing items
            // without reloading.
            View.ToggleCriticalPath();
            this.ganttControl.RefreshItems(false);
        }
        #endregion

        #region SetAssignments

        /// <summary>
        /// Supplied by the host. When it is null, asking to assign resources does nothing.
        /// </summary>
        public Action<MPPFile, ArrayList> ShowAssignResources;

        /// <summary>
        /// Only the focused row's task is passed, not the whole grid selection; rows without a Task
        /// tag are ignored.
        /// </summary>
        public override void SetAssignments()
        {
            if (this.gridControl.FocusedCell == null)
                return;
            Task task = this.gridControl.FocusedCell.PRow.Tag as Task;

            if (task == null)
                return;

            ArrayList selectedTasks = new ArrayList();

            selectedTasks.Add(task);

            if (selectedTasks.Count > 0)
            {
                this.ShowAssignResources?.Invoke(gridControl.mFile, selectedTasks);
            }
        }

        #endregion

        #region Actions
        public override void Link()
        {
            this.gridControl.LinkTasks();
        }

        public override void Unlink()
        {
            this.gridControl.UnlinkTasks();
        }

        public override void Indent()
        {
            this.gridControl.IndentSelected(1);
        }

        public override void Outdent()
        {
            this.gridControl.OutdentSelected(1);
        }

        /// <summary>
        /// Callbacks set by the host for the task dialogs; each is invoked only when it is set.
        /// </summary>
        public Action<Task> ShowTaskInfo, ShowTaskInfoNotes, ShowTaskNotification;
        public Action<Task, bool> ShowRecurringTaskInfo;

        /// <summary>
        /// Null and group tasks are ignored. Recurring is a nullable flag: null or false opens the
        /// normal dialog, and true opens the recurring dialog with false as its second argument.
        /// </summary>
        public override void TaskInformation()
        {
            if (this.gridControl.FocusedCell != null)
            {
                if (this.gridControl.FocusedCell.PRow.Tag != null)
                {
                    Task task = (Task)this.gridControl.FocusedCell.PRow.Tag;
                    if (!task.IsNull && !task.IsGroup)
                    {
                        if (task.Recurring == null || (bool)task.Recurring == false)
                        {
                            this.ShowTaskInfo?.Invoke(task);
                        }
                        else
                        {
                            this.ShowRecurringTaskInfo?.Invoke(task, false);
                        }
                    }
                }
            }


        }

        public override void TaskNotes()
        {
            if (this.gridControl.FocusedCell != null && this.gridControl.FocusedCell.PRow.Tag != null)
            {
                Task task = (Task)this.gridControl.FocusedCell.PRow.Tag;
                if (!task.IsNull && !task.IsGroup)
                    ShowTaskInfoNotes?.Invoke(task);
            }
        }

        public override void AddToMyCalendar()
        {
            if (this.gridControl.FocusedCell != null && this.gridControl.FocusedCell.PRow.Tag != null)
            {
                Task task = (Task)this.gridControl.FocusedCell.PRow.Tag;
                if (!task.IsNull && !task.IsGroup)
                    ShowTaskNotification?.Invoke(task);
            }
        }
        #endregion

        #region Timescales Scroll Bars
        public override void HideTimescaleScrollBar()
        {
        }

        public override void UnhideTimescaleScrollBar()
        {
        }

        public override int GetTimescaleScrollBarValue()
        {
            return this.ganttControl.hScrollBar.Value;
        }
        #endregion

        #region ActionManager Functions

        public override bool Undo()
        {
            return true;
        }

        public override bool Redo()
        {
            return true;
        }

        public override bool UnlinkTasks()
        {
            return true;
        }

        protected override bool ZoomInState()
        {
            return this.ganttControl.ZoomInState();
        }

        protected override bool ZoomOutState()
        {
            return this.ganttControl.ZoomOutState();
        }

        public override void ZoomIn()
        {
            // After each zoom step the lower timescale is updated and ZoomIndex is reset to -1.
            this.ganttControl.ZoomIn();
            SetLowerTimescale(true);
            ZoomIndex = -1;
        }

        public override void ZoomOut()
        {
            this.ganttControl.ZoomOut();
            SetLowerTimescale(true);
            ZoomIndex = -1;
        }
        public override void showAssignResources()
        {
        }

        #endregion

        /// <summary>
        /// Unbinds both controls by loading them with a null file and view, sets the grid panel
        /// back to 606 px wide and repaints both controls.
        /// </summary>
        public override void Close()
        {
            this.gridControl.Init((MPPFile)(null), (ViewData)(null));
            this.ganttControl.Init((MPPFile)(null), (ViewData)(null));
            this.panelGrid.Size = new Size(606, panelGrid.Size.Height);
            this.gridControl.Invalidate(true);
            this.ganttControl.Invalidate(true);
        }

        protected override bool HideState()
        {
            return this.gridControl.HideState();
        }

        public override void SplitTask()
        {
            if (this.ganttControl != null)
            {
                this.ganttControl.StartSplit();
            }
        }

        public override int VScrollBarValue
        {
            get
            {
                // Returns 0 when the scrollbar has not been created.
                if (vScrollBar != null)
                    return vScrollBar.Value;
                return 0;
            }
        }

        public override void ScrollRangeUpdate()
        {
            // Only ever raises the maximum. Example: a maximum of 50 with 30 rows stays 50; with
            // 60 rows it becomes 69.
            vScrollBar.Maximum = Math.Max(vScrollBar.Maximum, 9 + gridControl.TRows.Count);
        }

        /// <summary>
        /// The new value is clamped to the scrollbar range and written only once the screen is
        /// filled; writing it raises ValueChanged, which moves both controls.
        /// </summary>
        private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            int newValue = e.NewValue;
            newValue = Math.Max(vScrollBar.Minimum, newValue);
            newValue = Math.Min(vScrollBar.Maximum, newValue);

            if (this.Filled)
                vScrollBar.Value = newValue;
        }

        public override void ScrollVTo(int index)
        {
            // Refused while a cell is being edited, except on tablets.
            if (IsInEditMode && Global.IsTablet == false)
                return;

            index = Math.Max(vScrollBar.Minimum, index);
            index = Math.Min(vScrollBar.Maximum, index);

            // Written only when the value changes, so scrolling to the current position raises no
            // ValueChanged.
            if (this.Filled && vScrollBar.Value != index)
            {
                vScrollBar.RaiseEvents = true;
                vScrollBar.Value = index;
            }
        }

        /// <summary>
        /// One scrollbar value moves both controls together, which keeps grid rows and Gantt bars
        /// in line.
        /// </summary>
        private void vScrollBar_ValueChanged(Object sender, EventArgs e)
        {
            if (this.Filled && this.vScrollBar_ValueChangedAllowed)
            {
                this.gridControl.ScrollVTo(vScrollBar.Value);
                this.ganttControl.ScrollVTo(vScrollBar.Value);
            }
        }

        /// <summary>
        /// Moves the splitter to the right edge of the first column that ends at or past the
        /// current position, plus 5 px, starting with column 0 and the columns after the horizontal
        /// scroll. Example: widths 40, 100 and 120 with split 200 give 40, 140, then 260, so the
        /// split becomes 265.
        /// </summary>
        private void splitter_DoubleClick(Object sender, EventArgs e)
        {
            if (this.gridControl != null && this.gridControl.TColumns != null)
            {
                int columnsWidth = this.gridControl.TColumns[0].Width;
                int columnStart = this.gridControl.hScrollBar.Value + 1;
                for (; columnStart < this.gridControl.TColumns.Count && (columnsWidth < this.splitter.SplitPosition); columnsWidth += this.gridControl.TColumns[columnStart].Width, ++columnStart)
                    ;

                this.splitter.SplitPosition = columnsWidth + 5;
            }
        }

        /// <summary>
        /// When false, scrollbar changes no longer reach the grid and the Gantt.
        /// </summary>
        bool vScrollBar_ValueChangedAllowed = true;

        /// <summary>
        /// DateTime.MaxValue marks a date as unknown; SetChartHorizontalScroll then fetches both
        /// dates from the grid.
        /// </summary>
        DateTime leftScrollDate = DateTime.MaxValue;
        DateTime rightScrollDate = DateTime.MaxValue;

        /// <summary>
        /// Set to true in ActionsAfterActivated, just before a splitter move is raised.
        /// </summary>
        public bool splitter_SplitterMovedAllowed;

        private void splitter_SplitterMoved(Object sender, SplitterEventArgs e)
        {
        }

        void IDisposable.Dispose()
        {
            // The explicit Dispose releases only the grid control.
            if (gridControl != null) ((IDisposable)gridControl).Dispose();
        }

        #region PRINTING
        GridTimescaleViewsPrintComputations _GridTimescaleViewsPrintComputations;
        /// <summary>
        /// Built on first read, with a wait cursor, from the current page settings, the grid, the
        /// Gantt timescale and View.Split. It is cached until ResetPagesCounters disposes it, and
        /// every page-count property reads through here.
        /// </summary>
        public GridTimescaleViewsPrintComputations GridTimescaleViewsPrintComputations
        {
            get
            {
                if (_GridTimescaleViewsPrintComputations == null)
                {
                    Cursor = Cursors.WaitCursor;
                    _GridTimescaleViewsPrintComputations = GridTimescaleViewsPrintComputations.GetGridTimescaleViewsPrintComputationsFor(this.PageSettings, this.gridControl, this.ganttControl.gantt.mTimescale,
                        View.Split, -1);
                    Cursor = Cursors.Default;
                }

                return _GridTimescaleViewsPrintComputations;
            }
        }

        /// <summary>
        /// Throws away any cached computation, then reads the property so a new one is built at the
        /// start of the job.
        /// </summary>
        void IPrintable.PrintStart(RectangleF UsefullPageSize)
        {
            ResetPagesCounters();
            var x = GridTimescaleViewsPrintComputations;
        }

        void IPrintable.PrintEnd()
        {
            GridTimescaleViewsPrintComputations.Dispose();
            ResetPagesCounters();
        }
        /// <summary>
        /// Reading this builds the print computations if they are not cached yet.
        /// </summary>
        public int NumberOfColumns { get { return GridTimescaleViewsPrintComputations.NumberOfColumns; } }

        public bool HasDataToPrint
        {
            // Counts all rows, hidden ones included, while HasPrintData counts the grid's items.
            get { return gridControl.TRows.Count > 0; }
        }

        public int NumberOfRows { get { return GridTimescaleViewsPrintComputations.NumberOfRows; } }

        public void ResetPagesCounters()
        {
            if (_GridTimescaleViewsPrintComputations != null) _GridTimescaleViewsPrintComputations.Dispose();
            _GridTimescaleViewsPrintComputations = null;
        }

        string IPrintable.Name
        {
            // The project tab of the grid's file names the printout.
            get { return gridControl.mFile.ProjectHeader.ProjectTab; }
        }

        /// <summary>
        /// After the shared page setup, a grid page draws its listed rows and columns at the grid
        /// zoom. The timescale is drawn right of those columns, and the legend goes below the used
        /// height. On Windows, an individual-legend setting turns on the legend for this page.
        /// Notes pages are printed from their own line lists.
        /// </summary>
        public void PrintPage(PrintPageEventArgs e, int index)
        {
            ScreenControl.PrintPage(this, ref e, this, index);
            var pageInfo = GridTimescaleViewsPrintComputations.PagesInfo[index];
            if (pageInfo is PageInfoGridTimescale)
            {
                var p = pageInfo as PageInfoGridTimescale;
                float legendHorizontalPosition = 0;
                AdvancedPrintSettings settings = (AdvancedPrintSettings)View.AdvancedPrintSettings;
                if (this.PageSettings.PrintLegend == LegendType.INDIVIDUAL || e.LegendType == LegendType.INDIVIDUAL)
                {
                    if (Global.Platform == EPlatform.eWindows)
                    {
                        p.IncludesLegend = settings.HasLegend = true;
                        settings.PrintLegend = LegendType.INDIVIDUAL;
                    }
                }
                if (p.IncludesGrid)
                {
                    gridControl.Print(e.Graphics, e.MarginBounds.Location, p.GridZoom, p.GridRowsIndexes, p.GridColumnsIndexes);
                    legendHorizontalPosition = p.GridColumnsWidth(gridControl.TColumns);
                }
                // Below 100% the border pen gets thinner with the zoom (80% gives 0.8); otherwise
                // it stays 1.
                float ligneRatio = (p.Zoom.Y / 100f) < 1 ? (p.Zoom.Y / 100f) : 1f;
                bordersPen = new Pen(Color.Black, ligneRatio);
                // Draw Legend
                if (p.IncludesLegend)
                {
                    // When the page has a grid or timescale, the legend is drawn over a white fill
                    // below the used height. A page with only a legend gets the full legend page
                    // instead.
                    if (p.IncludesGrid || p.IncludesTimescale)
                    {
                        settings.FitToZoom = p.GridZoom;
                        var legendHeight = settings.GetLegendHeight(e.MarginBounds.Width,
                            e.MarginBounds.Height, ScreenTypes.SCREEN_GANTT);
                        var rect = new RectangleF(e.MarginBounds.Left, e.MarginBounds.Top + p.UsedHeigth + ligneRatio,
                           e.MarginBounds.Width, legendHeight);
                        e.Graphics.FillRectangle(Brushes.White, rect);
                        PrintLegend(e, rect);
                    }
                    else
                    {
                        PrintLegendPage(null, e);
                    }
                }
                if (p.IncludesTimescale)
                {
                    PointF start = new PointF(e.MarginBounds.Location.X, e.MarginBounds.Location.Y);
                    start.Offset(legendHorizontalPosition, 0);
                    SizeF size = new SizeF(e.MarginBounds.Width - legendHorizontalPosition, p.UsedHeigth);
                    Rectangle bounds = e.Graphics.Clip;
                    e.Graphics.SetClip(new RectangleF(start, size));
                    // The timescale is clipped to its own area and starts at the visible index of
                    // the page's first grid row; the result records whether this part of the page
                    // came out blank.
                    p.IsTimescaleBlank = ganttControl.gantt.Print(e.Graphics, start, size, new Point(p.TimescaleZoomX, p.Zoom.Y), p.Start, gridControl.GetRowVisibleIndex((int)p.GridRowsIndexes[0]));
                    e.Graphics.SetClip(bounds, CombineMode.Replace);
                }
                e.Graphics.DrawRectangle(bordersPen, e.MarginBounds.Left,
                    e.MarginBounds.Top, e.MarginBounds.Width, p.UsedHeigth);
            }
            if (pageInfo is PageInfoNotes)
            {
                PageInfoNotes p = pageInfo as PageInfoNotes;
                NotesPrintComputations.PrintPage(e, p.Lines, p.Zoom);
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

        PageSettings IPrintable.PageSettings
        {
            get
            {
                // IPrintable gets the default page settings of the printer chosen in the screen's
                // page settings.
                return this.PageSettings.GetPrinterSettings().DefaultPageSettings;
            }
        }

        public int NumberOfPages
        {
            get { return GridTimescaleViewsPrintComputations.NumberOfPages; }
        }

        #endregion

        /// <summary>
        /// The incoming row is a position. The Gantt gets the row found there, turned into a
        /// visible index when this screen is the app's lower view. The original value is then put
        /// back for the grid.
        /// </summary>
        private void SGanttChart_HighlightMousePositionChanged(object sender, HighlightEventArgs e)
        {
            int real = e.HighlightedRow;
            if (this == Global.app.lowerView)
            {
                e.HighlightedRow = this.gridControl.GetRowVisibleIndex(this.gridControl.GetRowAt(e.HighlightedRow));
            }
            else
            {
                e.HighlightedRow = this.gridControl.GetRowAt(e.HighlightedRow);
            }
            this.ganttControl.HighlightEventHandler(sender, e);

            e.HighlightedRow = real;

            this.gridControl.HighlightEventHandler(sender, e);
        }

        /// <summary>
        /// The grid keeps the real row index; the Gantt uses the matching visible index, since it
        /// counts only visible rows.
        /// </summary>
        private void SGanttChart_HighlightRowChanged(object sender, HighlightEventArgs e)
        {
            this.gridControl.Highlight = e.HighlightedRow;

            this.ganttControl.Highlight = this.gridControl.GetRowVisibleIndex(e.HighlightedRow);
        }

        private void gridControl_NumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows)
        {
            this.ganttControl.NumberOfRowsForRowChanged(RowRealIndex, NewNumberOfRows);
        }

        /// <summary>
        /// Collapse and expand pass the grid's index and row count on to the Gantt, so its rows
        /// match the grid.
        /// </summary>
        private void gridControl_AfterCollapse(int Index, int Count)
        {
            this.ganttControl.Collapse(Index, Count);
        }

        private void gridControl_AfterExpand(int Index, int Count)
        {
            this.ganttControl.Expand(Index, Count);
        }

        /// <summary>
        /// A resize raises the same null-argument splitter move as Fill and ActionsAfterActivated.
        /// </summary>
        private void SGanttChart_Resize(object sender, EventArgs e)
        {
            this.splitter_SplitterMoved(null, null);
        }
        public void UnwrapRows()
        {
            // Resets the line counts of wrapped grid rows.
            gridControl.ResetNumberOfRowsForWrappedRows();
        }
    }
}
