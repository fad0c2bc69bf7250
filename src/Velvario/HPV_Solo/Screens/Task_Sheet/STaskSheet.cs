/*
 * Task-sheet screen that puts a GridControl beside a vertical scroll bar and hands most screen
 * commands to the grid: outline, formatting, clipboard, insert and print. Fill loads the view's
 * tasks, initializes the grid and sets the scroll range from the grid's item count. Scroll bar
 * events then scroll the grid, and opening an edit control in the grid disables the scroll bar.
 * Find-next and go-to walk the grid's rows, count the visible ones, then select a row and scroll
 * to it. Print page computations are built lazily from the page settings, cached in one field, and
 * rebuilt after ResetPagesCounters clears them.
 */
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.support.Fill;
using AlveTra;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using System;
using System.Linq;

namespace Velvario.HPV_Solo.Screens.Task_Sheet
{
    public class STaskSheet : ScreenControl, IDisposable, IPrintable
    {
        Panel panelScroll;
        public VScrollBarAdv vScrollBar;
        Panel panelGrid;
        public GridControl gridControl;
        Panel panel;
        /// <summary>
        /// These callbacks are invoked with ?., so leaving one null makes its command do nothing.
        /// </summary>
        public Action<Task> ShowTaskInfo;
        public Action<Task, bool> ShowRecurringTaskInfo;
        public Action<Task> ShowTaskNotification;
        public Action<MPPFile, ArrayList> ShowAssignResources;
        public Action<Task> ShowTaskInfoNotes;
        /// <summary>
        /// Set by the EditControlChanged handler in the constructor; while it is true, ScrollVTo
        /// ignores requests except on tablets.
        /// </summary>
        public bool IsInEditMode { get; set; }
        public STaskSheet()
        {
            InitializeComponent();
            this.gridControl.EditControlChanged += new ChangedEventHandler((sender) =>
            {
                // A non-null sender means an edit control is open, so IsInEditMode becomes true
                // and the scroll bar is disabled. A null sender reverses both.
                this.vScrollBar.Enabled = !(this.IsInEditMode = sender != null);
            });
        }

        /// <summary>
        /// Layout: the grid panel is 296 wide on the left and the 16-wide scroll column starts at x
        /// 296, giving 312 × 352 in total. The scroll bar is 336 tall, and a 16 × 16 panel fills
        /// the corner below it at y 336.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelScroll = new Panel();
            this.vScrollBar = new VScrollBarAdv();
            this.panel = new Panel();
            this.panelGrid = new Panel();
            this.gridControl = new GridControl();
            this.gridControl.ScreenControlParent = this;
            this.panelScroll.Location = new Point(296, 0);
            this.panelScroll.Name = "panelScroll";
            this.panelScroll.Size = new Size(16, 352);
            //
            // vScrollBar
            //
            this.vScrollBar.Location = new Point(0, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new Size(16, 336);
            this.vScrollBar.Scroll += new ScrollEventHandler(this.vScrollBar_Scroll);
            this.vScrollBar.ValueChanged += new EventHandler(this.vScrollBar_ValueChanged);
            //
            // panel
            //
            this.panel.Location = new Point(0, 336);
            this.panel.Name = "panel";
            this.panel.Size = new Size(16, 16);
            //
            // panelGrid
            //
            this.panelGrid.Location = new Point(0, 0);
            this.panelGrid.Name = "panelGrid";
            this.panelGrid.Size = new Size(296, 352);
            //
            // gridControl
            //
            this.gridControl.Highlight = -1;
            this.gridControl.Location = new Point(0, 0);
            this.gridControl.Name = "gridControl";
            this.gridControl.Size = new Size(292, 348);
            //
            // STaskSheet
            //
            this.Name = "STaskSheet";
            this.Size = new Size(312, 352);
            this.HighlightRowChanged += new HighlightEventHandler(this.STaskSheet_HighlightRowChanged);
            this.HighlightMousePositionChanged += new HighlightEventHandler(this.STaskSheet_HighlightMousePositionChanged);
        }

        public override void SetAllTasks()
        {
            // Caches the view's full task list in AllTasks.
            this.AllTasks = this.View.GetAllTasks();
        }
        public override void Fill(MPPFile mFile, string ViewName)
        {
            // base.Fill runs first, then AllTasks is loaded and the grid is initialized. The
            // scroll range is set only after that, because it depends on gridControl.ItemsCount.
            base.Fill(mFile, ViewName);
            this.Filled = true;
            this.SetAllTasks();
            gridControl.Init(mFile, View);
            vScrollBar.Value = 0;
            // The range gets 9 extra steps. For example, 40 items give Maximum 49.
            vScrollBar.Maximum = 9 + gridControl.ItemsCount;
            this.SetOptions();
            this.Invalidate(true);
        }

        public override void RefreshTable()
        {
            gridControl.RefreshColumns();
        }

        public override void RefreshScreen(bool newItems, bool preserveFocus = false)
        {
            // Rebuilds the item list before refreshing the rows, then reapplies the default
            // outline expansion.
            gridControl.SetAllItems();
            gridControl.RefreshItems(newItems, preserveFocus);
            gridControl.DefaultExpand();
        }
        public override void SetVisibleListItemsForLowerView(ArrayList visibleItems)
        {
            // Re-initializes the grid from the global project file with only the given items.
            gridControl.Init(Global.app.mFile, View, visibleItems);
        }

        public override ArrayList GetSelectedItems()
        {
            return gridControl.SelectedItems.ToArrayList();
        }
        void vScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Scroll and ValueChanged both scroll the grid and repaint it, so dragging the bar and
            // setting Value in code give the same result.
            gridControl.ScrollVTo(e.NewValue);
            gridControl.Invalidate(true);
        }

        public override void CloseEditControl()
        {
            // Any exception thrown while hiding the edit control is swallowed, so callers always
            // continue.
            try
            {
                if (gridControl.EditControl != null)
                {
                    gridControl.HideEditControl();
                }
            }
            catch
            {
            }
        }
        public override void ScrollVTo(int index)
        {
            // Requests are ignored while a cell is being edited, except on tablets.
            if (this.IsInEditMode && !Global.IsTablet) return;
            // Clamps to the scroll range. With Minimum 0 and Maximum 49, index -3 becomes 0 and
            // index 60 becomes 49.
            index = Math.Max(vScrollBar.Minimum, index);
            index = Math.Min(vScrollBar.Maximum, index);
            vScrollBar.Value = index;
        }
        public override void AutoFilterActivate(bool Active)
        {
            gridControl.RightButtons_Activate(Active);
        }
        void vScrollBar_ValueChanged(object sender, EventArgs e)
        {
            gridControl.ScrollVTo(vScrollBar.Value);
            gridControl.Invalidate(true);
        }

        protected override bool HideState()
        {
            return gridControl.HideState();
        }

        public override void HideColumn()
        {
            gridControl.HideColumn();
        }

        protected override void SetOptions()
        {
            // Every command is enabled for this sheet. Only filtering depends on the view.
            this.CanIndent = true;
            this.CanOutdent = true;
            this.CanCollapse = true;
            this.CanExpand = true;
            this.CanInsert = true;
            this.CanSelectAll = true;
            this.HasSort = true;
            this.CanFind = true;
            this.CanGoTo = true;
            this.CanAutoFilter = true;
            this.CanCopy = true;
            this.CanExport = true;
            this.CanViewTaskInformation = true;
            this.CanChangeTable = true;
            this.CanPrint = true;
            this.CanViewTaskNotes = true;
            this.CanGroup = true;
            this.CanInsertNewTask = true;

            if (!string.IsNullOrEmpty(this.View.EnglishName))
            {
                // Filtering is turned off only for these four view names, compared exactly and
                // case-sensitively. A null or empty name keeps filtering on.
                if (this.View.EnglishName.Equals("Agile Tasks") || this.View.EnglishName.Equals("Backlog Sheet") 
                    || this.View.EnglishName.Equals("Current Sprint Sheet") || this.View.EnglishName.Equals("Sprint Planning Sheet"))
                {
                    this.CanFilter = false;
                }
                else
                {
                    this.CanFilter = true;
                }
            }
            else
            {
                this.CanFilter = true;
            }
          
        }
        public override void InsertColumn()
        {
            gridControl.InsertColumn();
        }

        void STaskSheet_HighlightRowChanged(object sender, HighlightEventArgs e)
        {
            gridControl.Highlight = e.HighlightedRow;
        }
        public override void SelectAll()
        {
            gridControl.SelectAll(true);
        }
        public override void FindTasks_Initiate()
        {
            // Index is a position in the full TRows list, hidden rows included, so the maximum is
            // the row count minus one.
            this.FindTasks_status.MaximumIndex = this.gridControl.TRows.Count - 1;
            var currentRow = this.gridControl.FocusedCell != null ? this.gridControl.FocusedCell.PRow : null;

            // With no focused cell, the search starts at row 0 going down.
            if (currentRow == null)
            {
                this.FindTasks_status.Index = 0;
                this.FindTasks_status.Direction = FindTasks_Status.EDirection.Down;
            }
            else
            {
                int idx = 0;
                // idx counts every row, so it is the focused row's raw TRows index. If the focused
                // row is hidden or not found, Index and Direction keep their previous values.
                foreach (TRow PRow in this.gridControl.TRows)
                {
                    if (PRow.Visible)
                    {
                        if (PRow == currentRow)
                        {
                            this.FindTasks_status.Index = idx;
                            return;
                        }
                    }
                    idx++;
                }
            }
        }

        public override int ReplaceWith()
        {
            var currentRow = this.gridControl.FocusedCell != null ? this.gridControl.FocusedCell.PRow : null;
            return ComputeReplaceWith(currentRow, false);
        }

        public override int ReplaceAllWith()
        {
            return ComputeReplaceAllWith(this.gridControl, false);
        }

        public override bool FindTasks_FindNext()
        {
            // Downward search: i is the raw row index and visIndex counts only visible rows. A row
            // is tested only when its raw index is strictly after Index, so the current match is
            // skipped.
            if (this.FindTasks_status.Direction == FindTasks_Status.EDirection.Down)
            {
                int i = 0;
                int visIndex = 0;

                foreach (TRow PRow in this.gridControl.TRows)
                {
                    if (PRow.Visible)
                    {
                        if (i > this.FindTasks_status.Index)
                        {
                            object tag = PRow.Tag;
                            if (this.FindTasks_DoesThisTaskMatches(tag, this.View.ItemsType))
                            {
                                gridControl.KeyControl = false;
                                gridControl.SelectRow(PRow, true);
                                gridControl.FocusedCell = PRow.Cells[1];
                                // Scrolls so the match sits one row below the top. A match at
                                // visible position 5 gives Value 4, and position 0 is clamped to
                                // Minimum.
                                vScrollBar.Value = Math.Max(vScrollBar.Minimum, visIndex - 1);
                                Invalidate(true);
                                // Stores the raw index so the next call continues after this row.
                                this.FindTasks_status.Index = i;
                                return true;
                            }
                        }
                        visIndex++;

                    }
                    i++;
                }

            }
            else
            {
                // Upward search starts at the row before Index, limited to the last row, and walks
                // back to row 0. If nothing matches in either direction, the method returns false
                // and Index is unchanged.
                for (int i = Math.Min(this.gridControl.TRows.Count - 1, this.FindTasks_status.Index - 1); i >= 0; i--)
                {
                    TRow PRow = this.gridControl.TRows[i];
                    if (PRow.Visible)
                    {
                        object tag = (Task)PRow.Tag;
                        if (this.FindTasks_DoesThisTaskMatches(tag, this.View.ItemsType))
                        {
                            gridControl.KeyControl = false;
                            gridControl.SelectRow(PRow, true);
                            gridControl.FocusedCell = PRow.Cells[1];
                            // The index is raw, so the grid converts it to a visible position
                            // before scrolling.
                            vScrollBar.Value = Math.Max(vScrollBar.Minimum, gridControl.GetRowVisibleIndex(i) - 1);
                            Invalidate(true);
                            this.FindTasks_status.Index = i;
                            return true;
                        }
                    }

                }
            }
            return false;
        }

        public override void GetTextStyle(ref TextStyleEx _style)
        {
            _style = gridControl.GetTextStyle();
        }
        public override void UpdateTextStyle(TextStyleFields field, object value)
        {
            gridControl.UpdateTextStyle(field, value);
            // Formatting changes mark the project as modified; ClearFormatting below does the
            // same.
            Global.app.changesWereMade = true;
        }
        public override void ClearFormatting()
        {
            gridControl.ClearFormatting();
            Global.app.changesWereMade = true;
        }
        public override void ExpandAll()
        {
            gridControl.ExpandAll();
        }
        public override void CollapseAll()
        {
            gridControl.CollapseAll();
        }
        public override void ExpandSelected()
        {
            gridControl.ExpandSelected();
        }
        public override void CollapseSelected()
        {
            gridControl.CollapseSelected();
        }
        public override void ShowLevel(int level)
        {
            gridControl.ShowLevel(level);
        }
        public override void DefaultExpand()
        {
            gridControl.DefaultExpand();
        }
        public override void ApplyOptions()
        {
            gridControl.ApplyOptions();
        }
        public override void Link()
        {
            gridControl.LinkTasks();
        }
        public override void Unlink()
        {
            gridControl.UnlinkTasks();
        }
        public override void Indent()
        {
            gridControl.IndentSelected(1);
        }
        public override void Outdent()
        {
            gridControl.OutdentSelected(1);
        }
        public override bool CopyToClipboard()
        {
            // Copy needs only that no cell is being edited. Paste, cut, delete and fill also
            // require HPPMode. A true result means the grid action was run.
            if (this.gridControl.EditControl == null)
            {
                this.gridControl.CopyUsingCopyPasteManager();
                return true;
            }
            return false;
        }
        public override bool PasteFromClipboard()
        {
            if (Global.HPPMode)
            {
                if (this.gridControl.EditControl == null)
                {
                    this.gridControl.PasteUsingCopyPasteManager();
                    return true;
                }
            }
            return false;
        }
        public override bool CutToClipboard()
        {
            if (Global.HPPMode)
            {
                if (this.gridControl.EditControl == null)
                {
                    this.gridControl.CutUsingCutManager();
                    return true;
                }
            }
            return false;
        }
        public override bool DeleteItem()
        {
            if (Global.HPPMode)
            {
                if (this.gridControl.EditControl == null)
                {
                    this.gridControl.DeleteUsingDeleteManager(null);
                    return true;
                }
            }
            return false;
        }

        public override void FillInGrid(FillType type)
        {
            if (Global.HPPMode)
            {
                if (this.gridControl.EditControl == null)
                {
                    this.gridControl.FillInGrid(type);
                }
            }
        }

        public override bool ClearContent()
        {
            // Outside HPPMode nothing is cleared. Otherwise the app refreshes the items of this
            // view after the grid clears its content.
            if (!Global.HPPMode)
                return false;
            var result = this.gridControl.ClearContent();
            Global.app.RefreshItems(this.View.Name);
            return result;
        }
        public override void InsertNewItem()
        {
            // The flag selects the kind of row: false for a new task, true for a blank one.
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
                return;
            var index = this.gridControl.TRows.IndexOf(this.gridControl.FocusedCell.PRow);
            if (index == 0)
            {
                MPPFile file = View.mFile;
                if (file.ProjectHeader.ShowProjectSummaryTask && this.gridControl.FocusedCell.PRow.Tag != null)
                {
                    var f = this.gridControl.FocusedCell.PRow.Tag;
                    var t = file.ProjectTask;
                    return;
                }
            }
        }

        public override int InsertNewRecurringItem(ArrayList taskDates, RecurringTask recurringInfo, string duration, bool shouldDeleteTask)
        {
            return this.gridControl.InsertRecurringTask(taskDates, recurringInfo, duration, shouldDeleteTask);
        }
        public override bool Undo()
        {
            return true;
        }

        public override bool Redo()
        {
            return true;
        }

        void refreshTasks()
        {
        }

        public override bool IsInEdit()
        {
            return this.gridControl.IsInEdit();
        }
        public override void ExportToCSV()
        {
        }
        public override void TaskInformation()
        {
            if (this.gridControl.FocusedCell != null && this.gridControl.FocusedCell.PRow.Tag != null)
            {
                Task task = (Task)this.gridControl.FocusedCell.PRow.Tag;
                if (!task.IsNull && !task.IsGroup)
                {
                    // A task whose Recurring is null or false opens the normal information
                    // callback, and a recurring task opens the recurring one with false. Null and
                    // group tasks are ignored above.
                    if (task.Recurring == null || task.IsNull || !task.Recurring)
                        ShowTaskInfo?.Invoke(task);
                    else
                        ShowRecurringTaskInfo?.Invoke(task, false);
                }

            }
        }
        public override void AddToMyCalendar()
        {
            if (this.gridControl.FocusedCell != null && this.gridControl.FocusedCell.PRow.Tag != null)
            {
                Task task = (Task)this.gridControl.FocusedCell.PRow.Tag;
                if (!task.IsNull && !task.IsGroup)
                {
                    ShowTaskNotification?.Invoke(task);
                }
            }
        }
        public override void SetAssignments()
        {
            if (this.gridControl.FocusedCell == null)
                return;

            // The as-cast makes rows whose Tag is not a Task, or is null, do nothing.
            Task task = this.gridControl.FocusedCell.PRow.Tag as Task;
            if (task == null)
                return;
            // The assignment dialog callback always gets a list holding only the focused task.
            ArrayList arr = new ArrayList() { task };
            if (arr.Count > 0)
            {
                ShowAssignResources?.Invoke(this.gridControl.mFile, arr);
            }
        }
        public override void showAssignResources()
        {

        }
        public override bool HasPrintData()
        {
            // This checks the grid's item count, while HasDataToPrint below checks its row count.
            return this.gridControl.ItemsCount > 0;
        }

        public override void PrintStart(object sender, PrintEventArgs e)
        {
            // The grid prepares printing with this screen, and its print data is copied
            // afterwards.
            this.gridControl.PrintStart(sender, e, this);
            this.PrintData = this.gridControl.PrintData;
        }

        public override void Print(object sender, PrintPageEventArgs e)
        {
            this.gridControl.Print(sender, e);
        }

        public override void PrintEnd(object sender, PrintEventArgs e)
        {
            this.gridControl.PrintEnd(sender, e);
        }

        public override void TaskNotes()
        {
            if (this.gridControl.FocusedCell != null && this.gridControl.FocusedCell.PRow.Tag != null)
            {
                Task task = (Task)this.gridControl.FocusedCell.PRow.Tag;
                if (!task.IsNull && !task.IsGroup)
                {
                    ShowTaskInfoNotes?.Invoke(task);
                }
            }
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
        }

        #endregion



        #region Highlight
        void STaskSheet_HighlightMousePositionChanged(object sender, HighlightEventArgs e)
        {
            gridControl.HighlightEventHandler(sender, e);
        }

        public void UnwrapRows()
        {
            gridControl.ResetNumberOfRowsForWrappedRows();

        }

        public override void ActionsAfterActivated()
        {
            base.ActionsAfterActivated();

            this.DefaultExpand();
            this.gridControl.Focus();
        }

        #endregion

        #region IPrintable Members

        /// <summary>
        /// Cached page computations: built by the getter below and cleared by ResetPagesCounters.
        /// </summary>
        GridTimescaleViewsPrintComputations _GridTimescaleViewsPrintComputations;
        public GridTimescaleViewsPrintComputations GridTimescaleViewsPrintComputations
        {
            get
            {
                if (_GridTimescaleViewsPrintComputations == null)
                {
                    Point adjustTo = new Point();
                    this.PageSettings.PrintLegend = LegendType.None; // a sheet prints no legend: no page for it
                    MPPFile mFile = this.gridControl.mFile;
                    // With the Entire timescale setting, printing spans from the file's earliest
                    // start to the header finish date. Otherwise it uses the date range from page
                    // setup.
                    DateTime projectStrat = (mFile.PageSetupTimescaleType == PageSetupTimescaleType.Entire) ? mFile.EarliestStart : mFile.PageSetupTimescaleDateRangeStart;
                    DateTime projectFinish = (mFile.PageSetupTimescaleType == PageSetupTimescaleType.Entire) ? mFile.ProjectHeader.FinishDate : mFile.PageSetupTimescaleDateRangeFinish;
                    SizeF UsefullAreaOfThePage = PrintEngine.GetUsefulAreaOfThePage(PageSettings.PrinterSettings.DefaultPageSettings).Size;
                    ScreenControl.PrintStart((ScreenControl)this, ref UsefullAreaOfThePage);
                    // Scaling values other than the three cases below build nothing, so the getter
                    // returns null.
                    switch (this.PageSettings.Scaling)
                    {
                        case ScalingType.Default:
                            // Default prints at 100% on both axes, and Adjust uses the single
                            // AdjustTo percentage for both axes.
                            adjustTo = new Point(100, 100);
                            _GridTimescaleViewsPrintComputations = new GridTimescaleViewsPrintComputations(this.gridControl, true, null, projectStrat, projectFinish, adjustTo, -1.0f, -1, this.PageSettings, UsefullAreaOfThePage);
                            _GridTimescaleViewsPrintComputations.Compute();
                            break;
                        case ScalingType.Adjust:
                            adjustTo = new Point(this.PageSettings.AdjustTo, this.PageSettings.AdjustTo);
                            _GridTimescaleViewsPrintComputations = new GridTimescaleViewsPrintComputations(this.gridControl, true, null, projectStrat, projectFinish, adjustTo, -1.0f, -1, this.PageSettings, UsefullAreaOfThePage);
                            _GridTimescaleViewsPrintComputations.Compute();
                            break;
                        case ScalingType.Fit:
                            this.Cursor = Cursors.WaitCursor;
                            // Fit tries zoom levels from 100% down to 10% in steps of 1, using a
                            // quick Compute(true). It stops at the first zoom whose page columns
                            // and rows fit within FitTo. For example, with FitTo 1 × 1, a layout
                            // that needs 2 columns at 100% moves on to 99%, and so on down.
                            for (int i = 100; i >= 10; --i)
                            {
                                adjustTo = new Point(i, i);
                                _GridTimescaleViewsPrintComputations = new GridTimescaleViewsPrintComputations(this.gridControl, true, null, projectStrat, projectFinish, adjustTo, -1.0f, -1, this.PageSettings, UsefullAreaOfThePage);
                                    _GridTimescaleViewsPrintComputations.Compute(true);
                                if (_GridTimescaleViewsPrintComputations.NumberOfColumns <= this.PageSettings.FitTo.Width && _GridTimescaleViewsPrintComputations.NumberOfRowsWithGrid <= this.PageSettings.FitTo.Height)
                                    break;
                                else
                                    if (i > 10)
                                    _GridTimescaleViewsPrintComputations.Dispose();
                            }
                            _GridTimescaleViewsPrintComputations.Compute();
                            this.Cursor = Cursors.Default;
                            break;
                    }
                }
                return _GridTimescaleViewsPrintComputations;
            }
        }

        void IPrintable.PrintStart(AlveTra.RectangleF UsefullPageSize)
        {
            // Clears any cached computations, then reads the property so they are rebuilt from the
            // current settings.
            ResetPagesCounters();

            GridTimescaleViewsPrintComputations computations = this.GridTimescaleViewsPrintComputations;
        }

        void IPrintable.PrintEnd()
        {
            this.GridTimescaleViewsPrintComputations.Dispose();
        }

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
                return this.gridControl.TRows.Count > 0;
            }
        }

        public int NumberOfRows
        {
            get { return this.GridTimescaleViewsPrintComputations.NumberOfRows; }
        }

        public void ResetPagesCounters()
        {
            if (_GridTimescaleViewsPrintComputations != null)
                _GridTimescaleViewsPrintComputations.Dispose();
            // Setting the field to null makes the next read of GridTimescaleViewsPrintComputations
            // rebuild it.
            _GridTimescaleViewsPrintComputations = null;
        }

        string IPrintable.Name
        {
            get
            {
                return this.gridControl.mFile.ProjectHeader.ProjectTab;
            }
        }

        public void PrintPage(PrintPageEventArgs e, int index)
        {
            // The shared page parts are printed first. The page info at index then decides whether
            // a grid slice or notes lines are printed. The index has to be within PagesInfo.
            ScreenControl.PrintPage(this, ref e, this, index);
            object PageInfo = GridTimescaleViewsPrintComputations.PagesInfo[index];
            if (PageInfo is PageInfoGridTimescale)
            {
                PageInfoGridTimescale PageInfoGT = (PageInfoGridTimescale)PageInfo;
                if (PageInfoGT.IncludesGrid)
                {
                    // Only the rows and columns assigned to this page are printed, at the page's
                    // zoom, at the margin origin.
                    this.gridControl.Print(e.Graphics, e.MarginBounds.Location, PageInfoGT.Zoom, PageInfoGT.GridRowsIndexes, PageInfoGT.GridColumnsIndexes);
                    ((PageInfoGridTimescale)PageInfo).GridColumnsWidth(gridControl.TColumns);
                }
            }
            if (PageInfo is PageInfoNotes)
            {
                PageInfoNotes PageInfoN = (PageInfoNotes)PageInfo;
                NotesPrintComputations.PrintPage(e, PageInfoN.Lines, PageInfoN.Zoom);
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
                // Returns the printer's default page settings, not this screen's PageSettings.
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

        public override void GoToID(object mObject, int mID)
        {
            {
                // visIndex counts only visible rows, and hidden rows are never matched. The loop
                // does not stop at a match, so when several visible tasks share the ID, the last
                // one ends up selected and scrolled to.
                int visIndex = 0;
                foreach (TRow PRow in this.gridControl.TRows)
                {
                    if (PRow.Visible)
                    {
                        if (PRow.Tag is Task && (PRow.Tag as Task).ID == mID)
                        {
                            gridControl.KeyControl = false;
                            gridControl.SelectRow(PRow, true);
                            // Both scroll bar flags are set before Value is assigned, so that
                            // assignment comes after them.
                            this.vScrollBar.ToRefreshRealScroll = true;
                            this.vScrollBar.RaiseEvents = true;
                            // Scrolls so the match is one row below the top. Visible position 0 is
                            // clamped to Minimum.
                            vScrollBar.Value = Math.Max(vScrollBar.Minimum, visIndex - 1);
                            Invalidate(true);
                        }
                        visIndex++;

                    }
                }
            }
        }
        public override void GoToDate(DateTime mDate)
        {
        }
    }

}
