/*
 * Shows a project's resources in a grid next to a vertical scroll bar, and passes most screen
 * commands (fill, refresh, find, clipboard, formatting, printing) on to the grid. Fill loads the
 * file and sets up the grid and the scroll range. The scroll bar's event and ScrollVTo keep the
 * bar and the grid at the same position. Find and go-to walk the grid rows and count the visible
 * ones to place the scroll bar. Printing through IPrintable builds a print-computation object on
 * first access and caches it; PrintStart resets and rebuilds it, page queries read from it, and
 * PrintEnd disposes it.
 */
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.support.Fill;
using System;
using System.Linq;
using AlveTra;
using AlveTra.GridControl;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using PseudoInteractions = AlveTra.PseudoInteractions;
using PseudoDrawing = AlveTra.PseudoDrawing;
using GridControl = AlveTra.GridControl;

namespace Velvario.HPV_Solo.Screens.Resource_Sheet
{
    /// <summary>
    /// Resource-sheet screen whose behaviour comes mostly from the grid it owns; the base
    /// ScreenControl supplies the find state, page settings and print helpers used below.
    /// </summary>
    public class SResourceSheet : ScreenControl, IDisposable,IPrintable
    {
        #region Components

        /// <summary>
        /// Invoked by TaskInformation with the focused resource, and only when that resource is
        /// neither null nor a group; when no handler is attached, nothing happens.
        /// </summary>
        public Action<MPPPCL.Mpp.Resource> ShowResourceInfo;
        /// <summary>
        /// Notes counterpart of ShowResourceInfo, invoked by TaskNotes under the same conditions.
        /// </summary>
        public Action<MPPPCL.Mpp.Resource> ShowResourceInfoNotes;

        /// <summary>
        /// Layout set in InitializeComponent: panelScroll is a 16-pixel strip at x=296, and panel
        /// is a 16x16 square at y=336, just under the 336-pixel-high scroll bar.
        /// </summary>
        private PseudoInteractions.Panel panelScroll;
        private PseudoInteractions.Panel panelGrid;
        private PseudoInteractions.Panel panel;
        public PseudoInteractions.VScrollBarAdv vScrollBar;


        /// <summary>
        /// Holds the rows, selection, edit control and print data; nearly every override below
        /// hands its work to it.
        /// </summary>
        public GridControl.GridControl gridControl;

        #endregion
        /// <summary>
        /// Stays null until the GridTimescaleViewsPrintComputations getter builds it;
        /// ResetPagesCounters disposes it and sets it back to null.
        /// </summary>
        private GridTimescaleViewsPrintComputations _GridTimescaleViewsPrintComputations;

        #region Constructor

        public SResourceSheet()
        {
            InitializeComponent();

            // The assignment inside the expression sets IsInEditMode to true whenever an edit
            // control appears and disables the scroll bar; a null control clears the flag and
            // enables the bar again.
            gridControl.EditControlChanged += control => { vScrollBar.Enabled = !(IsInEditMode = control != null); };

            // Find and replace on this sheet match text.
            FindTasks_status.FieldType = FieldType.Text; // Text Search Type
            
          
        }
        /// <summary>
        /// Read by ScrollVTo, which ignores scroll requests while a cell is being edited, except on
        /// tablets.
        /// </summary>
        public bool IsInEditMode { get; set; }

        /// <summary>
        /// Fixed layout: the control is 312x352, which is the 296-wide grid panel plus the 16-wide
        /// scroll strip; the grid itself is 292x348 inside its panel. It also subscribes the two
        /// highlight handlers.
        /// </summary>
        private void InitializeComponent()
        {
            panelScroll = new PseudoInteractions.Panel();
            vScrollBar = new PseudoInteractions.VScrollBarAdv();
            panel = new PseudoInteractions.Panel();
            panelGrid = new PseudoInteractions.Panel();
            gridControl = new GridControl.GridControl() { ScreenControlParent = this };
            // 
            // panelScroll
            // 
            panelScroll.Location = new PseudoDrawing.Point(296, 0);
            panelScroll.Name = "panelScroll";
            panelScroll.Size = new PseudoDrawing.Size(16, 352);
            // 
            // vScrollBar
            // 
            vScrollBar.Location = new PseudoDrawing.Point(0, 0);
            vScrollBar.Name = "vScrollBar";
            vScrollBar.Size = new PseudoDrawing.Size(16, 336);
            vScrollBar.Scroll += vScrollBar_Scroll;
            // 
            // panel
            // 
            panel.Location = new PseudoDrawing.Point(0, 336);
            panel.Name = "panel";
            panel.Size = new PseudoDrawing.Size(16, 16);
            // 
            // panelGrid
            // 
            panelGrid.Location = new PseudoDrawing.Point(0, 0);
            panelGrid.Name = "panelGrid";
            panelGrid.Size = new PseudoDrawing.Size(296, 352);
            //
            //gridControl
            //
            gridControl.Highlight = -1;
            gridControl.Location = new PseudoDrawing.Point(0, 0);
            gridControl.Name = "gridControl";
            gridControl.Size = new PseudoDrawing.Size(292, 348);
           
            // 
            // SResourceSheet
            // 
            Name = "SResourceSheet";
            Size = new global::AlveTra.PseudoDrawing.Size(312, 352);
            this.HighlightRowChanged += new global::AlveTra.Screens.ScreenControl.HighlightEventHandler(SResourceSheet_HighlightRowChanged);
            this.HighlightMousePositionChanged += new global::AlveTra.Screens.ScreenControl.HighlightEventHandler(SResourceSheet_HighlightMousePositionChanged);
        }

        #endregion

        /// <summary>
        /// Rebuilds the grid from the application's current file and view, limited to the given
        /// items.
        /// </summary>
        public override void SetVisibleListItemsForLowerView(ArrayList visibleItems)
        {
            gridControl.Init(Global.app.mFile, View, visibleItems);
        }

        /// <summary>
        /// Returns the grid's selection converted to an ArrayList.
        /// </summary>
        public override ArrayList GetSelectedItems()
        {
            return gridControl.SelectedItems.ToArrayList();
        }

        /// <summary>
        /// Closes any open cell editor. Exceptions thrown while hiding it are caught and ignored,
        /// so callers never see them.
        /// </summary>
        public override void CloseEditControl()
        {
            try
            {
                if (gridControl.EditControl != null)
                    gridControl.HideEditControl();
            }
            catch
            {
            }
        }

        #region Methods

        /// <summary>
        /// A null file returns at once, leaving Filled and the grid as they were.
        /// </summary>
        public override void Fill(MPPFile mFile, string ViewName)
        {
            if (mFile == null) return;
            
            // The resource data is reprocessed before the base fill and the grid Init, which both
            // read the file.
            mFile.reprocessResourceData();
            base.Fill(mFile, ViewName);
            // Filled is set here; ScrollVTo does nothing until it is true.
            Filled = true;

            gridControl.Init(mFile, View);

            vScrollBar.Value = 0;
            // Nine extra positions cover the top rows; for example, 40 items give a maximum of 49.
            vScrollBar.Maximum = 9 + gridControl.ItemsCount;

            // Capabilities are set again on every fill.
            SetOptions();
            Invalidate(true);
        }

        #region Scroll Bar Control

        /// <summary>
        /// Moves the grid to the bar's new value and repaints it.
        /// </summary>
        private void vScrollBar_Scroll(object sender, PseudoInteractions.ScrollEventArgs e)
        {
            gridControl.ScrollVTo(e.NewValue);
            gridControl.Invalidate(true);
        }

        #endregion

        public override void AutoFilterActivate(bool Active)
        {
            gridControl.RightButtons_Activate(Active);
        }

        public override void RefreshTable()
        {
            gridControl.RefreshColumns();
        }

        public override void RefreshScreenControl()
        {
            RefreshTable();
        }

        /// <summary>
        /// The scroll range is recomputed only when newItems is true; a plain refresh leaves it as
        /// it is.
        /// </summary>
        public override void RefreshScreen(bool newItems, bool preserveFocus = false)
        {
            gridControl.SetAllItems();
            gridControl.RefreshItems(newItems, preserveFocus);
            gridControl.DefaultExpand();

            if (newItems) ScrollRangeUpdate();
        }

        public override void ScrollRangeUpdate()
        {
            // Math.Max means this only widens the range. With a maximum of 49, 30 rows keep it at
            // 49, while 60 rows raise it to 69.
            vScrollBar.Maximum = Math.Max(vScrollBar.Maximum, 9 + gridControl.TRows.Count); // 9 = Height of Top Rows
        }

        public override void ScrollVTo(int index)
        {
            // Scroll requests are dropped while an editor is open on a non-tablet device.
            if (IsInEditMode && !Global.IsTablet)
                return;

            // The index is clamped to the bar's range: with 0..49, a request of 60 becomes 49 and
            // -3 becomes 0.
            index = Math.Max(vScrollBar.Minimum, index);
            index = Math.Min(vScrollBar.Maximum, index);

            if (Filled)
            {
                vScrollBar.Value = index;
                gridControl.ScrollVTo(index);
            }
        }

        protected override bool HideState()
        {
            return gridControl.HideState();
        }

        public override void HideColumn()
        {
            gridControl.HideColumn();
        }

        #endregion

        #region Options

        /// <summary>
        /// Enables every screen capability this sheet supports; Fill calls it after loading.
        /// </summary>
        protected override void SetOptions()
        {
            CanGoTo = true;
            CanInsert = true;
            HasSort = true;
            CanFilter = true;
            CanAutoFilter = true;
            CanCopy = true;
            CanExport = true;
            CanChangeTable = true;
            CanPrint = true;

            CanViewTaskInformation = true;
            CanViewTaskNotes = true;

            CanGroup = true;
            CanInsertNewTask = true;
            CanFind = true;
            CanSelectAll = true;
        }

        #endregion

        #region FindTasks

        /// <summary>
        /// Sets where the next find starts. MaximumIndex becomes the last row position, which is -1
        /// when the grid has no rows.
        /// </summary>
        override public void FindTasks_Initiate()
        {
            FindTasks_status.MaximumIndex = gridControl.TRows.Count - 1;

            TRow cRow = gridControl.FocusedCell != null ? gridControl.FocusedCell.PRow : null;

            // With no focused cell, the search starts at row 0 and moves down.
            if (cRow == null)
            {
                FindTasks_status.Index = 0;
                FindTasks_status.Direction = ScreenControl.FindTasks_Status.EDirection.Down;
                return;
            }

            // The index counts every row, hidden ones included, so it is a position in the full
            // TRows list, as FindTasks_FindNext expects. If the focused row is not found among the
            // visible rows, the previous Index is kept.
            int index = 0;
            foreach (TRow row in gridControl.TRows)
            {
                if (row.Visible)
                    if (row == cRow)
                    {
                        FindTasks_status.Index = index;
                        return;
                    }
                index++;
            }

        }

        /// <summary>
        /// The focused row, or null when there is none, goes to the base replace helper.
        /// </summary>
        public override int ReplaceWith()
        {
            TRow cRow = gridControl.FocusedCell != null ? gridControl.FocusedCell.PRow : null;
            return ComputeReplaceWith(cRow, true);
        }

        public override int ReplaceAllWith()
        {
            return ComputeReplaceAllWith(gridControl, true);
        }

        #region SelectAll

        public override void SelectAll()
        {
            gridControl.SelectAll(true);
        }

        #endregion

        private void SResourceSheet_HighlightRowChanged(object sender, HighlightEventArgs e)
        {
            gridControl.Highlight = e.HighlightedRow;
        }

        /// <summary>
        /// Searches from the stored Index in the stored direction, selects the first matching
        /// visible row and stores its position. Returns true on a match.
        /// </summary>
        public override bool FindTasks_FindNext()
        {
            if (FindTasks_status.Direction == ScreenControl.FindTasks_Status.EDirection.Down)
            {
                // index is the position in all rows and becomes the stored Index; visibleIndex
                // counts only visible rows and drives the scroll bar.
                int index = 0;
                int visibleIndex = 0;
                foreach (TRow row in gridControl.TRows)
                {
                    if (row.Visible)
                    {
                        // Only rows strictly after the stored position are tested, so a repeated
                        // find moves past the current match.
                        if (index > FindTasks_status.Index)
                        {
                            object Tag = row.Tag;
                            // When Tag2 is set, it is matched instead of Tag.
                            if (row.Tag2 != null)
                                Tag = row.Tag2;
                            if (FindTasks_DoesThisTaskMatches(Tag, View.ItemsType))
                            {
                                gridControl.KeyControl = false;
                                gridControl.SelectRow(row, true);
                                gridControl.FocusedCell = row.Cells[1];

                                // Scrolls so that one row shows above the match: visibleIndex 5
                                // gives 4, and 0 is held at the bar's minimum.
                                vScrollBar.Value = Math.Max(vScrollBar.Minimum, visibleIndex - 1);
                                Invalidate(true);

                                FindTasks_status.Index = index;
                                return true;
                            }
                        }
                        visibleIndex++;
                    }
                    index++;

                }
            }
            else
            {
                // Starts one row above the stored position, capped at the last row. A stored Index
                // of 0 starts at -1, so the loop does not run and the method returns false.
                for (int index = Math.Min(gridControl.TRows.Count - 1, FindTasks_status.Index - 1); index >= 0; index--)
                {
                    TRow row = gridControl.TRows[index];

                    if (row.Visible)
                    {
                        object Tag = row.Tag;
                        if (FindTasks_DoesThisTaskMatches(Tag, View.ItemsType))
                        {
                            gridControl.KeyControl = false;
                            gridControl.SelectRow(row, true);
                            gridControl.FocusedCell = row.Cells[1];

                            // Upward matches convert the full-list position to a visible position
                            // through the grid before scrolling.
                            vScrollBar.Value = Math.Max(vScrollBar.Minimum, gridControl.GetRowVisibleIndex(index) - 1);
                            Invalidate(true);

                            FindTasks_status.Index = index;
                            return true;
                        }
                    }
                }
            }

            return false; // There are no more Tasks
        }

        #endregion

        #region Update From Task information

        public override void GetTextStyle(ref TextStyleEx _style)
        {
            // Replaces the caller's style with the grid's current style.
            _style = gridControl.GetTextStyle();
        }

        public override void UpdateTextStyle(TextStyleFields field, object value)
        {
            gridControl.UpdateTextStyle(field, value);
            // Formatting changes mark the project as modified.
            Global.app.changesWereMade = true;
        }

        public override void ClearFormatting()
        {
            gridControl.ClearFormatting();
            Global.app.changesWereMade = true;
        }

        public override void InsertColumn()
        {
            gridControl.InsertColumn();
        }

        #endregion

        #region Functions

        public override void ApplyOptions()
        {
            gridControl.ApplyOptions();
        }

        /// <summary>
        /// Runs the base activation first, then expands the default rows and focuses the grid.
        /// </summary>
        public override void ActionsAfterActivated()
        {
            base.ActionsAfterActivated();
            DefaultExpand();
            gridControl.Focus();
        }

        public override void DefaultExpand()
        {
            gridControl.DefaultExpand();
        }

        /// <summary>
        /// Copies only while no cell editor is open; otherwise it copies nothing and returns false.
        /// </summary>
        public override bool CopyToClipboard()
        {
            if (gridControl.EditControl == null)
            {
                gridControl.CopyUsingCopyPasteManager();
                return true;
            }

            return false;
        }

        public override bool PasteFromClipboard()
        {
            // Paste, cut, delete and fill also require HPPMode, and each returns false, or does
            // nothing, when either condition fails.
            if (Global.HPPMode && gridControl.EditControl == null)
            {
                gridControl.PasteUsingCopyPasteManager();
                return true;
            }

            return false;
        }

        public override bool CutToClipboard()
        {
            if (Global.HPPMode && gridControl.EditControl == null)
            {
                gridControl.CutUsingCutManager();
                return true;
            }

            return false;
        }

        public override bool DeleteItem()
        {
            if (Global.HPPMode && gridControl.EditControl == null)
            {
                gridControl.DeleteUsingDeleteManager(null);
                return true;
            }

            return false;
        }

        public override void FillInGrid(FillType type)
        {
            if (Global.HPPMode && gridControl.EditControl == null)
                gridControl.FillInGrid(type);
        }

        /// <summary>
        /// Returns false without HPPMode. Otherwise it clears the content, refreshes this view's
        /// items by name, and returns the grid's result.
        /// </summary>
        public override bool ClearContent()
        {
            if (!Global.HPPMode)
                return false;

            var b = gridControl.ClearContent();
            Global.app.RefreshItems(View.Name);
            return b;
        }

        public override void InsertNewItem()
        {
            gridControl.InsertResource();
        }

        public override bool Undo()
        {
            return true;
        }

        public override bool Redo()
        {
            return true;
        }

        #endregion

        #region IsInEdit

        public override bool IsInEdit()
        {
            return gridControl.IsInEdit();
        }

        #endregion

        #region Dialogs

        public override void TaskInformation()
        {
            // The focused row's Tag is cast to Resource, so a Tag of any other non-null type makes
            // this cast throw.
            if (gridControl.FocusedCell != null && gridControl.FocusedCell.PRow.Tag != null)
            {
                var resource = (MPPPCL.Mpp.Resource)gridControl.FocusedCell.PRow.Tag;

                if (!resource.IsNull && !resource.IsGroup)
                {
                    ShowResourceInfo?.Invoke(resource);
                }
            }
        }
        #endregion

        #region Print



        public override bool HasPrintData()
        {
            // Print data exists when the grid holds at least one item; HasDataToPrint below counts
            // TRows instead.
            return gridControl.ItemsCount > 0;
        }

        public override void PrintStart(object sender, PrintEventArgs e)
        {
            // The grid prepares printing first, and its PrintData is then copied to this screen.
            gridControl.PrintStart(sender, e, this);
            PrintData = gridControl.PrintData;
        }
        public override void Print(object sender, PrintPageEventArgs e)
        {
            gridControl.Print(sender, e);
        }

        public override void PrintEnd(object sender, PrintEventArgs e)
        {
            gridControl.PrintEnd(sender, e);
        }

        #endregion
        /// <summary>
        /// Scans the visible rows for a Resource whose ID equals mID, selects it, and scrolls one
        /// row above it. For example, a match at visible position 3 sets the bar to 2.
        /// </summary>
        public override void GoToID(object mObject, int mID)
        {
            int visibleIndex = 0;
            foreach (TRow row in gridControl.TRows)
            {
                if (row.Visible)
                {
                    if (row.Tag is MPPPCL.Mpp.Resource && (row.Tag as MPPPCL.Mpp.Resource).ID == mID)
                    {
                        gridControl.KeyControl = false;
                        gridControl.SelectRow(row, true);

                        // These bar flags are set before Value is assigned.
                        vScrollBar.ToRefreshRealScroll = true;
                        vScrollBar.RaiseEvents = true;

                        vScrollBar.Value = Math.Max(vScrollBar.Minimum, visibleIndex - 1);
                        Invalidate(true);

                    }
                    visibleIndex++;
                }
            }
        }

        public override void TaskNotes()
        {
            if (gridControl.FocusedCell != null && gridControl.FocusedCell.PRow.Tag != null)
            {
                var resource = (MPPPCL.Mpp.Resource)gridControl.FocusedCell.PRow.Tag;

                if (!resource.IsNull && !resource.IsGroup)
                {
                    ShowResourceInfoNotes?.Invoke(resource);
                }
            }
        }

        /// <summary>
        /// Mouse-position highlight changes go straight to the grid.
        /// </summary>
        private void SResourceSheet_HighlightMousePositionChanged(object sender, HighlightEventArgs e)
        {
            gridControl.HighlightEventHandler(sender, e);
        }

        /// <summary>
        /// Builds the print layout on first access and returns the cached one afterwards. The date
        /// range is the project's earliest start to finish when the timescale type is
        /// ProjectMinMaxDates, and otherwise the page-setup range.
        /// </summary>
        public GridTimescaleViewsPrintComputations GridTimescaleViewsPrintComputations
        {
            get
            {
                if (_GridTimescaleViewsPrintComputations == null)
                {
                    PseudoDrawing.Point shrinkFactor;
                    shrinkFactor=new PseudoDrawing.Point();
                    var mFile = gridControl.mFile;
                    var startDate = mFile.PageSetupTimescaleType ==
                                    PageSetupTimescaleType.ProjectMinMaxDates
                                        ? mFile.EarliestStart
                                        : mFile.PageSetupTimescaleDateRangeStart;

                    var finishDate = mFile.PageSetupTimescaleType ==
                                     PageSetupTimescaleType.ProjectMinMaxDates
                                         ? mFile.ProjectHeader.FinishDate
                                         : mFile.PageSetupTimescaleDateRangeFinish;
                    PseudoDrawing.SizeF usefulAreaOfThePage =
                        PrintEngine.GetUsefulAreaOfThePage(PageSettings.PrinterSettings.DefaultPageSettings).Size;
                    // The base PrintStart can change the useful page area through the ref argument
                    // before any scaling is computed.
                    ScreenControl.PrintStart(this, ref usefulAreaOfThePage);

                    switch (PageSettings.Scaling)
                    {
                        case ScalingType.Default:
                             
                            // Default scaling prints at 100% on both axes; Adjust uses the
                            // AdjustTo percentage on both axes.
                            shrinkFactor=new PseudoDrawing.Point(100,100); 
                            _GridTimescaleViewsPrintComputations = new GridTimescaleViewsPrintComputations(
                                gridControl, true, null,
                                startDate, finishDate, shrinkFactor, -1, -1, PageSettings, usefulAreaOfThePage);
                            _GridTimescaleViewsPrintComputations.Compute();
                            break;
                        case ScalingType.Adjust:
                            shrinkFactor=new PseudoDrawing.Point(PageSettings.AdjustTo, PageSettings.AdjustTo);
                            _GridTimescaleViewsPrintComputations = new GridTimescaleViewsPrintComputations(
                                gridControl, true, null,
                                startDate, finishDate, shrinkFactor, -1, -1, PageSettings, usefulAreaOfThePage);
                            _GridTimescaleViewsPrintComputations.Compute();
                            break;
                        case ScalingType.Fit:
                            Cursor = PseudoInteractions.Cursors.WaitCursor;
                            // Fit tries zoom levels from 100 down to 10 in steps of 1 and stops at
                            // the first whose column count and rows with grid fit within FitTo
                            // width and height.
                            for (var zoom = 100; zoom >= 10; zoom--) {
                                shrinkFactor=new PseudoDrawing.Point(zoom , zoom );
                                _GridTimescaleViewsPrintComputations = new GridTimescaleViewsPrintComputations(
                                    gridControl, true, null,
                                    startDate, finishDate, shrinkFactor, -1, -1, PageSettings, usefulAreaOfThePage);

                                // Compute(true) is used for the trial layouts; the chosen one is
                                // computed again in full after the loop.
                                _GridTimescaleViewsPrintComputations.Compute(true);

                                if (_GridTimescaleViewsPrintComputations.NumberOfColumns <= PageSettings.FitTo.Width &&
                                    _GridTimescaleViewsPrintComputations.NumberOfRowsWithGrid <= PageSettings.FitTo.Height)
                                    break;
                                    
                                       // Trials that do not fit are disposed, except the one at
                                       // zoom 10, which remains the result when no zoom fits.
                                       if (zoom > 10)                                       
                                            _GridTimescaleViewsPrintComputations.Dispose();  
                            }

                            _GridTimescaleViewsPrintComputations.Compute();
                            Cursor = PseudoInteractions.Cursors.Default;
                            
                            break;
                    }
                }
                return _GridTimescaleViewsPrintComputations;
            }
        }

        /// <summary>
        /// Drops the cached layout and builds a new one, so counts and pages follow the current
        /// page settings.
        /// </summary>
        void IPrintable.PrintStart(RectangleF UsefullPageSize)
        {
            ResetPagesCounters();

            var result = GridTimescaleViewsPrintComputations;
        }

        void IPrintable.PrintEnd()
        {
            // Disposes the layout reached through the getter; the field keeps its reference until
            // the next reset.
            GridTimescaleViewsPrintComputations.Dispose();
        }

        /// <summary>
        /// NumberOfColumns, NumberOfRows and NumberOfPages each read the cached layout, building it
        /// first if needed.
        /// </summary>
        public int NumberOfColumns
        {
            get { return GridTimescaleViewsPrintComputations.NumberOfColumns; }
        }

        public bool HasDataToPrint
        {
            get { return gridControl.TRows.Count > 0; }
        }

        public int NumberOfRows
        {
            get { return GridTimescaleViewsPrintComputations.NumberOfRows; }
        }

        /// <summary>
        /// Disposes the cached layout, if any, and clears the field so the next access rebuilds it.
        /// </summary>
        public void ResetPagesCounters()
        {
            if (_GridTimescaleViewsPrintComputations != null)
                _GridTimescaleViewsPrintComputations.Dispose();
            _GridTimescaleViewsPrintComputations = null;
        }

        string IPrintable.Name
        {
            // The printable's name is the project's ProjectTab header value.
            get { return gridControl.mFile.ProjectHeader.ProjectTab; }
        }

        /// <summary>
        /// Draws the shared page parts first, then the page's own content, based on the type of its
        /// page info.
        /// </summary>
        public void PrintPage(PrintPageEventArgs e,
            int index)
        {
            PrintPage(this, ref e, this, index);

            var pageInfo = GridTimescaleViewsPrintComputations.PagesInfo[index];
            if (pageInfo is PageInfoGridTimescale)
            {
                var pageInfoGridTimescale = (PageInfoGridTimescale)pageInfo;

                // Grid pages draw only their row and column indexes at the page zoom, starting
                // from the top-left of the margin bounds.
                if (pageInfoGridTimescale.IncludesGrid)
                {
                    gridControl.Print(e.Graphics, e.MarginBounds.Location, pageInfoGridTimescale.Zoom,
                        pageInfoGridTimescale.GridRowsIndexes,
                        pageInfoGridTimescale.GridColumnsIndexes);
                    pageInfoGridTimescale.GridColumnsWidth(gridControl.TColumns);
                }
            }
            // Notes pages print their lines at the page zoom; a page of any other type gets only
            // the shared drawing.
            if (pageInfo is PageInfoNotes)
            {
                var pageInfoNotes = (PageInfoNotes) pageInfo;
                NotesPrintComputations.PrintPage(e, pageInfoNotes.Lines, pageInfoNotes.Zoom);
            }
        }

        public bool IsPageBlank(int index)
        {
            // Every page info is treated as a PageInfoBase, which holds the blank flag.
            return ((PageInfoBase)GridTimescaleViewsPrintComputations.PagesInfo[index]).IsBlank;
        }

        public void SetPageIsBlank(int index)
        {
            ((PageInfoBase)GridTimescaleViewsPrintComputations.PagesInfo[index]).IsBlank = true;
        }

        PageSettings IPrintable.PageSettings
        {
            // Uses the default page settings of the configured printer.
            get { return PageSettings.GetPrinterSettings().DefaultPageSettings; }
        }

        public int NumberOfPages
        {
            get { return GridTimescaleViewsPrintComputations.NumberOfPages; }
        }


    }
}
