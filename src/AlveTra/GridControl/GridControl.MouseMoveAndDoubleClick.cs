/*
 * Turns mouse movement and double-clicks over the grid into cursor changes, drag actions, range
 * selections and hover notifications. OnMouseMove first lets an active column or row resize or
 * move take over, then picks a cursor and selection behaviour by zone: the header band, a drag
 * that started on a column or row header, or the cell body. It extends cell selections through
 * HandleSelectAreaOfCell, which treats regular rows (TRows) and trailing empty rows (TRowsEmpty)
 * as one ordered list. It also tracks which cell is under the pointer so that cell gets
 * mouse-leave and mouse-move calls. OnDoubleClick clears any drag state, then formats a column,
 * best-fits it through ApplyBestFit, or raises an event to show details for the task, resource or
 * assignment in the row.
 */
using Velvario.MPPPCL.Mpp;
using System;
using Velvario.TeamScheduling;
using System.Collections.Generic;
using System.Linq;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using Color = AlveTra.PseudoDrawing.Color;
using AlveTra.Collaborative_Gantt_Chart;

namespace AlveTra.GridControl
{
    public partial class GridControl : UserControl, IDisposable
    {
        #region Fields
        /// <summary>
        /// Anchor column of a column-selection drag; a non-null value routes mouse movement into
        /// the column-selection branch of OnMouseMove.
        /// </summary>
        private TColumn SelectedFirstColumn
        {
            get
            {
                return this._selectedFirstColumn;
            }
            set
            {
                // Clearing the anchor also clears the last selected column, so a range end never
                // survives without its start.
                this._selectedFirstColumn = value;
                if (this._selectedFirstColumn == null)
                    this._selectedLastColumn = null;
            }
        }

        #endregion

        #region Events
        public void OnMouseMove(MouseEventArgs e)
        {
            // Focus is requested on every move, and the handler gives up when focus can't be
            // taken, so no cursor or selection work happens while another control keeps focus.
            Focus();
            if (!Focused)
                return;
            if (TColumns.Count < 2)       //  skip the first column
                return;
            // Column and row indexes are -1 when the pointer is outside the grid's columns or
            // rows, and the -1 checks further down rely on that.
            var columnIndex = GetColumnAt(e.X);
            var rowIndex = GetRowAt(e.Y);
            // OverCell holds the row in X and the column in Y, the same layout HoveredCell uses
            // below.
            OverCell = new Point(rowIndex, columnIndex);
            Cursor cursor = null;
            ColumnAction action;
            if (rowIndex >= 0 && columnIndex >= 0)
            {
                // Each move over a cell either asks for the subproject refresh popover at the
                // pointer or asks for it to be hidden, so the popover follows the pointer from
                // cell to cell.
                var cell = TRows[rowIndex].Cells[columnIndex];
                if (cell.ShouldRefreshSubproject)
                    ShowSubprojectRefreshPopover?.Invoke(cell, e.X, e.Y, columnIndex, rowIndex);
                else DoNotShowSubprojectRefreshPopover?.Invoke();
            }
            // An active resize or move gets every move event and returns early, so the cursor and
            // selection logic below never competes with a drag already in progress.
            if (Resizing || ResizingRows)
            {
                if (Resizing)
                    CResize(e.X);
                else
                    RResize(e.Y);
                return;
            }
            if (MovingColumn)
            {
                CMove(e.X);
                return;
            }
            if (MovingRow)
            {
                RMove(e.Y);
                return;
            }
            // The header band only changes the cursor while no whole rows are selected; otherwise
            // the pointer falls through to the row-drag branch below.
            if (e.Y <= TColumns.Height && SelectedRows.Count == 0)
            {
                switch (GetColumnAction(e.X))
                {
                    case ColumnAction.Show: cursor = CustomCursors.CursorVResize; break;
                    case ColumnAction.Out: cursor = Cursors.Default; break;
                    case ColumnAction.Cross:
                        cursor = CustomCursors.CursorCross;
                        break;
                    case ColumnAction.Move: cursor = CustomCursors.CursorMove; break;
                    case ColumnAction.Down:
                        cursor = CustomCursors.CursorDownArrow;
                        // Holding the left button on a header extends the column selection; when
                        // no column selection results and the pointer is not on a row, the cell
                        // selection is stretched up to row 0 in the column under the pointer.
                        if (MouseButtons == MouseButtons.Left)
                        {
                            var cs = HandleColumnSelectWithMouse(e.X);
                            if (cs == null && GetRowAt(e.Y) < 0)
                            {
                                if (MouseButtons == MouseButtons.Left && !SelectedCells.IsEmpty && SelectedCells.FirstSelectedCell != null)
                                {
                                    var cIdx = GetColumnAt(e.X);
                                    HandleSelectAreaOfCell(e, 0, cIdx);
                                }
                            }
                        }
                        else
                        {
                            // With no button pressed, the tooltip is placed just under the header
                            // of the column in OverCell.Y, 2 pixels above the header's bottom
                            // edge.
                            var overColumn = TColumns[_OverCell.Y];
                            //   required for pivot timephased columns 
                            //   because column title is hidden
                            ShowColumnTooltipForColumn((int)overColumn.LocationX, (int)overColumn.LocationY + overColumn.Height - 2, overColumn.FieldType, mView != null && mView.ItemsType == ClassType.Task);
                        }
                        break;
                    case ColumnAction.Resize: cursor = CustomCursors.CursorVResize; break;
                    default: cursor = Cursors.Default; break;
                }
                if (cursor != Cursor) Cursor = cursor;
            }
            else
            {
                // A column-selection drag is under way: the cross cursor is the default, and if
                // the pointer is not on a header edge, HandleColumnSelectWithMouse may extend the
                // selection and return a cursor to use instead.
                if (SelectedFirstColumn != null)
                {
                    cursor = CustomCursors.CursorCross;
                    action = GetColumnAction(e.X);
                    if (action == ColumnAction.None)
                    {
                        var c = HandleColumnSelectWithMouse(e.X);
                        if (c != null)
                            cursor = c;
                    }
                }
                else
                if (SelectedFirstRow != null)
                {
                    cursor = CustomCursors.CursorRightArrow;
                    var action2 = GetRowAction(e.Y);
                    switch (action2)
                    {
                        case ColumnAction.Show:
                            cursor = CustomCursors.CursorRightArrow;
                            if (e.Button == MouseButtons.Left)
                            {
                                //   if auto filter is active, need to prevent row selection
                                if (mFile != null && mFile.AutoFilterActive && (KeyShift || KeyControl))
                                    return;

                                // SelectAll is called before the range is rebuilt row by row, and
                                // border updates stay paused until StartUpdatingBorders further
                                // down so the selection outline is not redrawn for every row.
                                SelectAll();
                                SelectedCells.StopUpdatingBorders();

                                //   here we need not only to select all rows
                                //   but also the areas of selected cells
                                var v = TRows.IndexOf(SelectedFirstRow);
                                int i;
                                if (v >= 0)
                                {
                                    i = GetRowAt(e.Y);
                                    // The pointer is below the last regular row, so the range runs
                                    // from the anchor to the end of the regular rows and then on
                                    // into the empty rows up to the one under the pointer, or all
                                    // of them when none is hit.
                                    if (i == -1)   //   from regular grid to blanks
                                    {
                                        i = GetEmptyRowAt(e.Y);
                                        if (i == -1)
                                            i = TRowsEmpty.Count - 1;

                                        // KeyControl is raised only while the loops call SelectRow
                                        // and is lowered again afterwards, so the flag doesn't
                                        // stay set after this move.
                                        KeyControl = true;
                                        for (var x = v; x < TRows.Count; x++)
                                            SelectRow(TRows[x], true);
                                        for (var x = 0; x <= i; x++)
                                            SelectRow(TRowsEmpty[x], true);
                                        
                                        if (i == -1)
                                            EnsureVisible(TRows[TRows.Count - 1]);
                                        else if (e.Y <= TColumns.Height)
                                        {
                                            EnsureVisible(i > 0 ? TRowsEmpty[i - 1] : TRowsEmpty[i]);
                                            //   if we are scrolling into empty area, we need to also adjust regular rows
                                            if (i == 0 && TRows.Count > 0)
                                                EnsureVisible(TRows[TRows.Count - 1]);
                                        }
                                        else
                                            EnsureVisible(i < TRowsEmpty.Count - 1 ? TRowsEmpty[i + 1] : TRowsEmpty[i]);
                                        KeyControl = false;
                                    }
                                    else  //   from regular grid to regular grid
                                    {
                                        // s and f order the anchor and pointer rows and clamp them
                                        // to the regular rows; for example, anchor v = 5 and
                                        // pointer i = 2 give s = 2 and f = 5, so rows 2 to 5 are
                                        // selected.
                                        var s = Math.Max(0, Math.Min(v, i));
                                        var f = Math.Min(Math.Max(v, i), TRows.Count - 1);
                                        
                                        KeyControl = true;
                                        for (var x = s; x <= f; x++)
                                            SelectRow(TRows[x], true);
                                        // Within 50 pixels of the header bottom counts as dragging
                                        // upwards, so the row above i is brought into view;
                                        // otherwise the row below it.
                                        if (e.Y <= TColumns.Height + 50)   //  means user is selecting upwards  
                                            EnsureVisible(i > 0 ? TRows[i - 1] : TRows[i]);
                                        else
                                        {
                                            EnsureVisible(i < TRows.Count - 1 ? TRows[i + 1] : TRows[i]);
                                            //   if we are scrolling into empty area, we need to also adjust empty rows
                                            if (i == TRows.Count - 1 && TRowsEmpty.Count > 0)
                                                EnsureVisible(TRowsEmpty[0]);
                                        }
                                        KeyControl = false;
                                    }
                                }
                                else //   it is empty row we are starting with
                                {
                                    v = TRowsEmpty.IndexOf(SelectedFirstRow);
                                    i = GetRowAt(e.Y);
                                    if (i == -1) //  from empty to empty
                                    {
                                        i = GetEmptyRowAt(e.Y);
                                        if (i == -1)
                                            i = TRowsEmpty.Count - 1;
                                        // Both ends lie in the empty rows, so they are ordered and
                                        // clamped the same way against TRowsEmpty.
                                        var s = Math.Max(0, Math.Min(v, i));
                                        var f = Math.Min(Math.Max(v, i), TRowsEmpty.Count - 1);
                                        
                                        KeyControl = true;
                                        for (var x = s; x <= f; x++)
                                            SelectRow(TRowsEmpty[x], true);
                                        
                                        // tIndex and bIndex are the rows just outside the range,
                                        // held at the list ends; for example, v = 3 and i = 1 give
                                        // s = 1 and f = 3, top is true because i < v, and empty
                                        // row 0 is scrolled into view.
                                        var top = false;
                                        var tIndex = s > 0 ? s - 1 : s;
                                        var bIndex = f < TRowsEmpty.Count - 1 ? f + 1 : f;

                                        if (e.Y <= TColumns.Height || i < v)
                                            top = true;

                                        EnsureVisible(top ? TRowsEmpty[tIndex] : TRowsEmpty[bIndex]);
                                        //   if we are scrolling into empty area, we need to also adjust regular rows
                                        if (s == 0 && top && TRows.Count > 0)
                                            EnsureVisible(TRows[TRows.Count - 1]);
                                        KeyControl = false;
                                    }
                                    else //   from empty to regular
                                    {
                                        // Empty rows follow the regular rows, so a range from an
                                        // empty anchor up to regular row i covers empty rows 0 to
                                        // v and regular rows i to the end.
                                        KeyControl = true;
                                        for (var x = 0; x <= v; x++)
                                            SelectRow(TRowsEmpty[x], true);
                                        for (var x = i; x < TRows.Count; x++)
                                            SelectRow(TRows[x], true);
                                        
                                        // Dragging down past the header margin scrolls one row
                                        // below i; at the last regular row it also brings the
                                        // first empty row into view.
                                        if (e.Y > TColumns.Height + 50)
                                        {
                                            EnsureVisible(i < TRows.Count - 1 ? TRows[i + 1] : TRows[i]);
                                            if (i == TRows.Count - 1)
                                                EnsureVisible(TRowsEmpty[0]);
                                        }
                                        else EnsureVisible(i > 0 ? TRows[i - 1] : TRows[i]);

                                        KeyControl = false;
                                    }
                                }

                                // Border updates resume only after every row of the range is
                                // selected, and Invalidate then repaints the grid once.
                                SelectedCells.StartUpdatingBorders();
                                Invalidate();
                            }
                            break;
                        case ColumnAction.Resize: cursor = Cursors.SizeNS; break;
                        case ColumnAction.Move: cursor = CustomCursors.CursorMove; break;
                    }
                }
                else
                {
                    // In an outline drag, a horizontal move of more than 10 pixels either way from
                    // the clicked point hands control to CellOutline and skips all cursor logic.
                    if (OutliningCell)
                    {
                        if ((clickedLocation.X - e.Location.X) > 10 || (e.Location.X - clickedLocation.X) > 10)
                        {
                            CellOutline(e.Location);
                            return;
                        }
                    }
                    action = GetColumnAction(e.X);
                    // Out means the pointer is past the last column, so a left-button drag
                    // stretches the cell selection to the last column in the row under the
                    // pointer.
                    if (action == ColumnAction.Out)
                    {
                        cursor = Cursors.Default;
                        //   the following code handles mouse down and move outside a view
                        //  in order to select cells on the right
                        if (MouseButtons == MouseButtons.Left && !SelectedCells.IsEmpty && SelectedCells.FirstSelectedCell != null)
                        {
                            var cIndex = TColumns.Count - 1;
                            var rIndex = GetRowAt(e.Y);
                            HandleSelectAreaOfCell(e, rIndex, cIndex);
                        }
                    }
                    else
                    {
                        cursor = CustomCursors.CursorCross;
                        // Over the first column, which serves as the row header, the cursor shows
                        // the row action: select, resize or move.
                        if (e.X < TColumns[0].Width)
                        {
                            action = GetRowAction(e.Y);
                            switch (action)
                            {
                                case ColumnAction.Show: cursor = CustomCursors.CursorRightArrow; break;
                                case ColumnAction.Resize: cursor = Cursors.SizeNS; break;
                                case ColumnAction.Move: cursor = CustomCursors.CursorMove; break;
                            }
                        }
                        
                        var cIndex = GetColumnAt(e.X);
                        var rIndex = GetRowAt(e.Y);

                        // A held left button with an anchor cell extends the selection; only with
                        // no such drag are the plus/minus, hyperlink and highlight checks made.
                        if (MouseButtons == MouseButtons.Left && !SelectedCells.IsEmpty && SelectedCells.FirstSelectedCell != null)
                        {
                            HandleSelectAreaOfCell(e, rIndex, cIndex);
                        }
                        else
                        {
                            //   set cursor for + or - sign
                            if (rIndex != -1 && cIndex != -1)
                            {
                                var row = TRows[rIndex];
                                if (row.HasPlusMinus && row.Cells[cIndex].ShowPlusMinus)
                                {
                                    var indent = row.Indent;
                                    var cellLocation = GetCellStart(e.X, e.Y);
                                    // The expand/collapse sign is hit-tested as a box from 14
                                    // pixels left of the row indent up to the indent, and from 2
                                    // to 14 pixels below the cell top; over it the cursor goes
                                    // back to the arrow.
                                    if (e.X >= cellLocation.X + indent - 14 && e.X <= cellLocation.X + indent &&
                                        e.Y >= cellLocation.Y + 2 && e.Y <= cellLocation.Y + 14)
                                        cursor = Cursors.Default;
                                }
                                if (row.Cells[cIndex].HasHyperlink || row.Cells[cIndex].isHyperlink)
                                {
                                    var loc = GetCellStart(e.X, e.Y);
                                    // The pointer is turned into cell-relative coordinates before
                                    // OverHyperlink is asked, so the hand cursor shows only over
                                    // the link text itself.
                                    loc.X = e.X - loc.X;
                                    loc.Y = e.Y - loc.Y;
                                    if (row.Cells[cIndex].OverHyperlink(loc))
                                        cursor = Cursors.Hand;
                                }
                            }
                            // The highlight-change event is raised only when the pointer's row
                            // differs from the current highlight, and it carries the raw Y so the
                            // parent can place the highlight.
                            if (Highlight != rIndex)
                            {
                                ScreenControlParent.RaiseHighlightMousePositionChanged(this, e.Y);
                            }
                        }
                    }
                }
                //   following code is for outlining of cell on expandable columns
                if (IsEditable())
                {
                    var cIndex = GetColumnAt(e.X);
                    var rIndex = GetRowAt(e.Y);
                    // On an editable grid, a 40-pixel band just right of an outline-number cell's
                    // indent shows the horizontal resize cursor, which signals that dragging
                    // sideways changes the outline level.
                    if (cIndex >= 0 && rIndex >= 0 && TColumns[cIndex].FieldType == (int)Field.TaskOutlineNumber)
                    {
                        var cell = TRows[rIndex].Cells[cIndex];
                        if (!cell.DisableOutline)
                        {
                            var cellStart = GetCellLocation(cell);
                            cellStart.X += cell.Indent;
                            if (e.X > cellStart.X && e.X < cellStart.X + 40)
                                cursor = Cursors.SizeWE;
                        }
                    }
                }

                // The cursor is assigned only when it changes; while a collaborative edit waits
                // for its response, the wait cursor overrides every choice made above.
                if (Cursor != cursor) Cursor = cursor;
                if (IsCollaborative && CollaborationManager.Instance.WaitEditResponse) {
                    Cursor = Cursors.WaitCursor;
                }
            }

            // The fill control is checked last, so its cross cursor wins over every other choice
            // made in this handler.
            if (IsMouseOnFillControl(new Point(e.X, e.Y)))
                Cursor = CustomCursors.CursorCross;

            if (rowIndex > -1 && columnIndex > -1 && rowIndex < TRows.Count)
            {
                TCell cell = null;

                // When the pointer moves to a different cell, the previously hovered cell gets
                // OnMouseLeave before the new one gets OnMouseMove, so each cell sees a leave
                // before the next cell sees a move.
                if (HoveredCell.HasValue && !(HoveredCell.Value.X == rowIndex && HoveredCell.Value.Y == columnIndex))
                {
                    cell = GetCellAt(HoveredCell.Value);
                    cell?.OnMouseLeave();
                }

                cell = GetCellAt(rowIndex, columnIndex);
                // An index pair with no cell behind it clears the hover state, so no leave call is
                // later sent to a cell that doesn't exist.
                if (cell == null)
                {
                    HoveredCell = null;
                    return;
                }

                HoveredCell = new Point(rowIndex, columnIndex);

                cell.OnMouseMove(e.X, e.Y);

            }
            else
            {
                // Outside the cells, the team scheduling floating panel is hidden when it is
                // showing and the pointer is not over it.
                if (Velvario.TeamScheduling.TeamWorkSchedule.Active
                    && Velvario.TeamScheduling.TeamSchedulingAppInterop.GetWorkScheduleFloatingPanelIsVisible()
                    && !Velvario.TeamScheduling.TeamSchedulingAppInterop.GetWorkScheduleFloatingPanelIsMouseOver())
                    Velvario.TeamScheduling.TeamSchedulingAppInterop.HideWorkScheduleFloatingPanel();

                // Leaving the grid area sends the last hovered cell its leave call and clears
                // HoveredCell.
                if (rowIndex == -1 || columnIndex == -1)
                {
                    if (HoveredCell.HasValue)
                    {
                        var cl = GetCellAt(HoveredCell.Value);
                        cl?.OnMouseLeave();
                        HoveredCell = null;
                    }
                }
            }
        }

        protected void OnMouseWheel(MouseEventArgs e)
        {


        }

        /// <summary>
        /// Point overload: X is the row index and Y the column index, matching HoveredCell.
        /// </summary>
        private TCell GetCellAt(Point location)
        {
            return GetCellAt(location.X, location.Y);
        }

        /// <summary>
        /// Returns null instead of throwing when either index falls outside the rows or that row's
        /// cells, so callers can pass stale or -1 indexes.
        /// </summary>
        TCell GetCellAt(int rowIndex, int colIndex)
        {
            try
            {
                return TRows[rowIndex].Cells[colIndex];
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Cell under the pointer as (row, column), or null when the pointer is over no cell; only
        /// OnMouseMove sets it.
        /// </summary>
        public Point? HoveredCell { get; private set; } = null;



        /// <summary>
        /// Stretches the cell selection from SelectedCells.FirstSelectedCell to the cell at rIndex,
        /// cIndex, handling anchors and targets that are either regular rows or empty rows.
        /// </summary>
        private void HandleSelectAreaOfCell(MouseEventArgs e, int rIndex, int cIndex)
        {
            // During a fill drag the target column is fixed to the column of the last cell in the
            // fill selection, so the fill can only grow along rows.
            if (this._inFillAction && this.SelectedCells.FillSelection.Count > 0)
                cIndex = this.SelectedCells.FillSelection[this.SelectedCells.FillSelection.Count() - 1].PColumn.ColumnIndex;

            //   if selected cell in empty space, then it can't be in normal rows, we need to take this into account  
            var fr = this.SelectedCells.FirstSelectedCell.PRow.RowIndex;
            var bc = this.SelectedCells.BottomRightCell;
            int? lr = bc == null ? null : (int?)bc.PRow.RowIndex;
            var fc = this.SelectedCells.FirstSelectedCell.PColumn.ColumnIndex;
            // JoinedR holds the regular rows followed by the empty rows, so empty row k sits at
            // index TRows.Count + k; for example, with 10 regular rows, empty row 2 is at 12.
            var JoinedR = this.TRows.ToList();
            JoinedR.AddRange(this.TRowsEmpty.ToList());
            // Shift with no whole rows or columns selected makes the cell under the pointer the
            // new anchor and selects just that cell.
            if (this.KeyShift && this.SelectedRows.Count == 0 && this.SelectedColumns.Count == 0 &&
                rIndex >= 0 && cIndex >= 0)
            {
                if (rIndex < this.TRows.Count && cIndex < this.TRows[rIndex].Cells.Count)
                {
                    var cl = this.TRows[rIndex].Cells[cIndex];
                    this.SelectCell(this.SelectedCells.FirstSelectedCell = cl, !(this.KeyShift));
                }
            }
            else
            if (rIndex >= 0 && rIndex < this.TRows.Count)
            {
                if (fr >= 0 && fr < this.TRows.Count)                       //   regular row
                {
                    if (cIndex >= 0 && cIndex < this.TColumns.Count)
                    {
                        if (this.KeyShift)
                        {
                            // With Shift held, the area is rebuilt only when the pointer is on a
                            // cell other than the current bottom-right one, so repeated moves
                            // inside that cell do no work.
                            if (!(rIndex == lr && bc.PColumn.ColumnIndex == cIndex))
                                this.SelectAreaOfCells<TRow>(this.TRows, fr, fc, rIndex, cIndex, true);
                        }
                        else
                            this.SelectAreaOfCells<TRow>(this.TRows, fr, fc, rIndex, cIndex, true);
                    }
                }
                else
                {
                    // The anchor is an empty row while the pointer is on a regular row, so the
                    // area spans JoinedR from the pointer row to the anchor's joined index; for
                    // example, pointer row 7 and anchor empty row 2 with 10 regular rows select
                    // rows 7 to 12.
                    fr = this.TRowsEmpty.IndexOf(this.SelectedCells.FirstSelectedCell.PRow);
                    if (fr >= 0 && fr < this.TRowsEmpty.Count)               //   empty row
                    {
                        if (cIndex >= 0 && cIndex < this.TColumns.Count)
                            this.SelectAreaOfCells(JoinedR, rIndex, fc, this.TRows.Count + fr, cIndex, true);
                    }
                }
            }
            else
            {
                // A pointer below the regular rows is mapped to an empty-row index, and a miss
                // leaves the selection unchanged.
                rIndex = this.GetEmptyRowAt(e.Y);                           //   empty rows
                if (rIndex >= 0 && rIndex < this.TRowsEmpty.Count)
                {
                    if (fr >= 0 && fr < this.TRows.Count)                   //  regular row
                    {
                        if (cIndex >= 0 && cIndex < this.TColumns.Count)
                            this.SelectAreaOfCells(JoinedR, fr, fc, this.TRows.Count + rIndex, cIndex, true);
                    }
                    else
                    {
                        fr = this.TRowsEmpty.IndexOf(this.SelectedCells.FirstSelectedCell.PRow);
                        if (fr >= 0 && fr < this.TRowsEmpty.Count)          //  empty row
                        {
                            if (cIndex >= 0 && cIndex < this.TColumns.Count)
                            {
                                if (this.KeyShift)
                                {
                                    // Both ends are empty rows, so the area is selected within
                                    // TRowsEmpty alone, again skipped under Shift while the
                                    // pointer stays on the bottom-right cell.
                                    if (!(rIndex == lr && this.TColumns.IndexOf(bc?.PColumn) == cIndex))
                                        this.SelectAreaOfCells<TRow>(this.TRowsEmpty, rIndex, fc, fr, cIndex, true);
                                }
                                else
                                    this.SelectAreaOfCells<TRow>(this.TRowsEmpty, rIndex, fc, fr, cIndex, true);
                            }
                        }
                    }
                }
            }
        }

        #region DblClick
        /// <summary>
        /// Handles a double-click on the header (format or best-fit a column) and on a cell (show
        /// details for the row's task, resource or assignment).
        /// </summary>
        public void OnDoubleClick(EventArgs e)
        {
            // Any drag flags set by the first click of the double-click are cleared, so no resize,
            // move or outline carries on after it.
            MovingColumn = false;
            MovingRow = false;
            OutliningCell = false;
            Resizing = false;
            ResizingRows = false;

            var point = PointToClient(MousePosition);
            if (point.Y < TColumns.Height)
            {
                if (TRows.Count > 0 || Global.HPPMode)
                {
                    //   determine the column index from x-coordinate
                    var colStart = GetColumnStartAt(point.X);
                    var cIndex = GetColumnAt(point.X);
                    if (cIndex != -1)
                    {
                        int w = TColumns[cIndex].Width;
                        // A double-click on a header, more than 2 pixels from either edge of the
                        // column, opens column formatting; clicks nearer the edges are left to the
                        // best-fit code below.
                        if (point.X > colStart + 2
                            && point.X < colStart + w - 2)
                        {
                            FormatColumn();
                        }
                    }
                }
            }

            if (MouseButtons.Left == MouseButtons
                || MouseButtons.Middle == MouseButtons
                || MouseButtons.None == MouseButtons)
            {
                var mouseLocation = PointToClient(MousePosition);
                if (mouseLocation.Y < TColumns.Height)
                {
                    if (TRows.Count > 0 || Global.HPPMode)
                    {
                        var action = GetColumnAction(mouseLocation.X);
                        if (action == ColumnAction.Resize)
                        {
                            var n = GetColumnAt(mouseLocation.X);
                            var column = TColumns[n];
                            // When the column after the edge is narrower than one WidthMultiplier
                            // step, that hidden column is the one fitted.
                            if (n + 1 < TColumns.Count && TColumns[n + 1].Width < TColumn.WidthMultiplier)
                            {
                                n++;
                                column = TColumns[n];
                            }
                            else
                            {
                                // Otherwise x is worked out as the left edge of column n, summing
                                // the first column's width and the visible columns between the
                                // scroll position and n; a pointer 0 to 6 pixels right of that
                                // edge sits on column n-1's right border, so that column is
                                // fitted.
                                var x = TColumns[0].Width;
                                for (var i = hScrollBar.Value + 1; i < n; i++)
                                    x += TColumns[i].Width;

                                if (mouseLocation.X - x >= 0 && mouseLocation.X - x <= 6)
                                {
                                    n--;
                                    column = TColumns[n];
                                }
                            }
                            ApplyBestFit(n);
                        }
                    }
                }
            }


            var rowIndex = GetRowAt(point.Y);
            var colIndex = GetColumnAt(point.X);

            //   don't allow double-click in people view to pop up custom field dialog
            if (Parent != null && Parent.Name == "panelGridUnassigned" && colIndex == 1)
                return;

            // In the resource-assignment-over-time screen, column 2 hit-tests the drawn rectangles
            // of unscheduled assignments and shows the task of the first hit; this screen never
            // reaches the row handling below.
            if (this.mView != null && this.mView.ScreenType == ScreenTypes.ResourceAssignmentVersusTime && colIndex == 2)
            {
                foreach (ResourceAssignment ra in Global.app.activeView.View.mFile.AllResourceAssignments)
                {
                    if (point.X >= ra.DrawStart + ra.DrawOffset.X &&
                        point.X <= ra.DrawFinish + ra.DrawOffset.X &&
                        point.Y >= ra.DrawOffset.Y &&
                        point.Y <= ra.DrawHeight + ra.DrawOffset.Y &&
                        ra.IsUnscheduled)
                    {
                        ShowTaskInfo?.Invoke(ra.Task, null);
                        break;
                    }

                }

                return;
            }

            if (rowIndex >= 0 && rowIndex < TRows.Count
                && colIndex >= 0 && colIndex < TColumns.Count)
            {
                // The cell is selected for the duration of the info dialogs by SaveSelection, and
                // RestoreSelection at the end brings the earlier selection back.
                SaveSelection();

                // Rows whose Tag is a Task and whose Tag2 is empty are task rows: recurring tasks
                // open the recurring info, and other tasks that are neither null nor groups open
                // task info focused on the clicked column's field.
                if (TRows[rowIndex].Tag != null && TRows[rowIndex].Tag is Task && TRows[rowIndex].Tag2 == null)
                {
                    var t = TRows[rowIndex].Tag as Task;
                    if (t != null && !t.IsNull || t.RecurringTask == null)
                    {
                        var fn = TColumns[colIndex].Title;
                        if (t.Recurring != null && (bool)t.Recurring && t.RecurringTask != null)
                            ShowReccuringTaskInfo?.Invoke(t);
                        else
                            if (!t.IsNull && !t.IsGroup)
                                ShowTaskInfo?.Invoke(t, TColumns[colIndex].FieldType);
                    }
                }


                // Rows tagged with a Resource and no Tag2 open resource info, but not for null or
                // group resources.
                if (rowIndex < TRows.Count && TRows[rowIndex].Tag != null && TRows[rowIndex].Tag is Resource && TRows[rowIndex].Tag2 == null)
                {
                    var t = TRows[rowIndex].Tag as Resource;
                    if (t != null && !t.IsNull && !t.IsGroup)
                        ShowResourceInfo?.Invoke(t);
                }


                // A non-null Tag2 marks an assignment row, and its ResourceAssignment opens the
                // assignment info.
                if (rowIndex < TRows.Count && TRows[rowIndex].Tag != null && TRows[rowIndex].Tag2 != null)
                {
                    var t = TRows[rowIndex].Tag2 as ResourceAssignment;
                    if (t != null)
                        ShowAssignmentInfo?.Invoke(t);
                }

                RestoreSelection();   //  unselect the cells get in the SaveSelection() call
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Sets a column's width to its text width rounded up to the next multiple of
        /// TColumn.WidthMultiplier, then refreshes the layout.
        /// </summary>
        public void ApplyBestFit(int columnIndex)
        {
            var column = TColumns[columnIndex];
            // Floors the width at 10; for example, with a WidthMultiplier of 8, a text width of 21
            // gives 21 % 8 = 5, so (2 + 1) × 8 = 24.
            int alteredMaxTextWidth = Math.Max(10, column.TextWidth);                    //   to take into account custom columns that have no text on header

            if (alteredMaxTextWidth % TColumn.WidthMultiplier != 0)
                alteredMaxTextWidth = (int)Math.Ceiling(((int)(alteredMaxTextWidth / TColumn.WidthMultiplier) + 1) * TColumn.WidthMultiplier);
            // Columns whose FieldType is 65535 keep their width, though the layout refresh below
            // still runs.
            if (column.FieldType != 65535)
                column.Width = alteredMaxTextWidth;

            // Outline-number widths change how many lines wrapped rows take, so row line counts
            // are reset before placeholders are moved and the grid repainted.
            if (column.FieldType == (int)Field.TaskOutlineNumber)
                ResetNumberOfRowsForWrappedRows();

            RefreshPlaceHolderLocation();
            Invalidate();
        }

        /// <summary>
        /// Widens only columns whose text is wider than the column, using the same rounding up to a
        /// multiple of WidthMultiplier but without the 10-pixel floor, and leaves narrower text
        /// alone; unlike ApplyBestFit, it does not repaint.
        /// </summary>
        public void ExpandColumns()
        {
            foreach (TColumn c in TColumns)
            {
                if (c.TextWidth > c.Width)
                {
                    var alteredMaxTextWidth = c.TextWidth;
                    if (alteredMaxTextWidth % TColumn.WidthMultiplier != 0)
                        alteredMaxTextWidth = (int)(((int)(alteredMaxTextWidth / TColumn.WidthMultiplier) + 1) * TColumn.WidthMultiplier);
                    if (c.FieldType != 65535)
                        c.Width = alteredMaxTextWidth;
                }
            }
        }

    }
}
