/*
 * Keeps the grid's selection of cells, rows and columns and opens and closes the cell editor. The
 * selection lives in SelectedCells (cell groups), SelectedRows, SelectedColumns and SelectedItems
 * (row tags), with FocusedCell and the cellstart anchor beside them. The KeyControl, KeyShift and
 * ExtendSelection flags decide whether a click replaces the selection, adds a new group or extends
 * a range. SaveSelection stores the selection as row and column indices in the saved_* fields, and
 * RestoreSelection replays those indices later. Row indices run through TRows and then TRowsEmpty,
 * as UpdateRowIndexes assigns them. ShowEditControl sets EditedCell and EditControl,
 * HideEditControl commits the value through UpdateField and resets that state, and
 * CancelEditControl drops it without committing.
 */
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.src.support.Tracking;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Control = AlveTra.PseudoInteractions.Control;
using Timer = AlveTra.PseudoInteractions.Timer;

namespace AlveTra.GridControl
{
    public partial class GridControl : UserControl, IDisposable
    {
        /// <summary>
        /// Rebuilds the selection from the saved_* fields that SaveSelection fills, using indices
        /// so it still works after the row objects have been recreated. Rows and columns are
        /// replayed with KeyControl forced on, so each SelectRow or SelectColumn call adds to the
        /// selection instead of replacing it. Cell groups are then rebuilt cell by cell. If
        /// anything throws, the error is tracked, the modifier flags are put back and focus is
        /// reset through SetFocusCell.
        /// </summary>
        public void RestoreSelection(bool preserveFocus = false)
        {
            // The modifier flags are captured here because they are overridden below and must be
            // restored on every exit, including the error path.
            bool keyShift = KeyShift;
            bool keyControl = KeyControl;

            try
            {
                // deselect all
                KeyShift = false;
                SelectAll(false);
                // Border updates are paused while many cells are added. They resume through
                // StartUpdatingBorders on both normal exits of the try block, so borders are
                // recomputed once.
                SelectedCells.StopUpdatingBorders();

                // restore selection all
                if (isSelectAllSelection)
                {
                    // When the saved selection covered every row and column, selecting everything
                    // again is enough, and no per-index groups are replayed.
                    SelectAll(true);
                    // Focus moves only when the saved focus index still resolves to a cell.
                    if (preserveFocus && SetCellByIndex(saved_FocusCell) != null)
                    {
                        FocusedCell = SetCellByIndex(saved_FocusCell);
                    }

                    // On this path only KeyShift has been changed so far, so only KeyShift is
                    // restored.
                    KeyShift = keyShift;
                    SelectedCells.StartUpdatingBorders();
                    return;
                }

                // select rows and create groups
                KeyControl = true;
                // Holds the rows restored as whole rows. Their cells are skipped in the cell-group
                // pass so they are not added twice.
                var restored_selected_rows = new HashSet<int>();
                var last_row_selected = -1;
                // Rows are replayed in ascending order so each one can be tested for contiguity
                // with the previous one. For example, saved rows 2, 3 and 7 give one group for 2
                // and 3 and a new group for 7.
                foreach (var r in saved_SelectedRows.OrderBy(r => r))
                {
                    if (last_row_selected != -1 && last_row_selected != r - 1)
                        SelectedCells.CreateNewGroup();

                    TRow row = null;
                    // A row index covers real rows first and empty rows after them. With 10 TRows,
                    // index 12 maps to TRowsEmpty[2], and an index past both lists is dropped.
                    if (r < TRows.Count)
                        row = TRows[r];
                    else if (r >= TRows.Count && r < TRows.Count + TRowsEmpty.Count)
                        row = TRowsEmpty[r - TRows.Count];

                    // A collapsed row counts as also covering its hidden children. Collapsed row 4
                    // with 3 children sets the last index to 7, so a saved row 8 stays in the same
                    // group.
                    if (row != null)
                    {
                        SelectRow(row, false);
                        restored_selected_rows.Add(r);

                        // +Parent Task children
                        last_row_selected = r + (!row.Expanded ? row.NumberOfChildren : 0);
                    }
                }

                // select columns and create groups
                var last_column_selected = -1;
                // Columns follow the same gap rule as rows. An index at or beyond TColumns.Count
                // still advances last_column_selected but selects nothing.
                foreach (var c in saved_SelectedColumns.OrderBy(c => c))
                {
                    if (last_column_selected != -1 && last_column_selected != c - 1)
                        SelectedCells.CreateNewGroup();

                    last_column_selected = c;

                    if (c < TColumns.Count)
                        SelectColumn(TColumns[c], false);
                }

                // The focus target is resolved here but assigned only after the modifier flags are
                // restored further down.
                var restored_focused_cell = preserveFocus ? SetCellByIndex(saved_FocusCell) : null;

                // restore cells selection
                foreach (var g in saved_SelectedGroups)
                {
                    // The saved groups act as dictionary keys to their cell lists. Each point
                    // holds the column index as X and the row index as Y.
                    var cells = saved_SelectedGroupsCellsDict[g];
                    var group = new TCellsGroup();
                    if (cells != null)
                    {
                        foreach (var cell in cells)
                        {
                            // Cells in rows already restored whole, and cells in columns that no
                            // longer exist, are skipped.
                            if (!restored_selected_rows.Contains(cell.Y) && cell.X < TColumns.Count)
                            {
                                TCell restored_cell = null;
                                if (cell.Y < TRows.Count)
                                    restored_cell = TRows[cell.Y].Cells[cell.X];
                                else if (cell.Y >= TRows.Count && cell.Y < TRows.Count + TRowsEmpty.Count)
                                    restored_cell = TRowsEmpty[cell.Y - TRows.Count].Cells[cell.X];

                                if (restored_cell != null)
                                {
                                    restored_cell.Selected = true;
                                    group.Add(restored_cell);
                                }
                            }
                        }
                    }

                    // A group whose cells could not all be resolved is kept only if at least one
                    // cell remains.
                    if (group.Any())
                        SelectedCells.CellGroups.Add(group);
                }

                // reorder cells inside group
                foreach (var group in SelectedCells.CellGroups)
                    group.Reorder(true);

                SelectedCells.StartUpdatingBorders();

                // fix Ctrl and Shift
                KeyControl = keyControl;
                KeyShift = keyShift;

                if (preserveFocus)
                    FocusedCell = restored_focused_cell;

                // If the focused cell ended up outside the restored selection, focus moves to the
                // selection's top-left cell.
                if (!SelectedCells.Contains(FocusedCell))
                {
                    FocusedCell.Focused = false;
                    FocusedCell = SelectedCells.TopLeftCell;
                }
            }
            catch (Exception ex)
            {
                // Border updates are not resumed on this path; only the modifier flags and focus
                // are reset.
                Tracking.TrackError(ex);

                KeyControl = keyControl;
                KeyShift = keyShift;
                SetFocusCell();
            }

            // Runs after both success and failure, but not after the early return for a full
            // selection.
            SetPlaceholderAfterFocusCellChanged();
        }

        /// <summary>
        /// Records the current selection as indices rather than object references, so
        /// RestoreSelection can map them onto rebuilt rows. isSelectAllSelection compares counts
        /// only: for example, 5 of 5 rows and 8 of 8 columns selected counts as select-all. The
        /// focused cell's index is saved only when preserveFocus is true.
        /// </summary>
        public void SaveSelection(bool preserveFocus = false)
        {
            // Earlier saved state is discarded, so only the latest call is kept.
            saved_SelectedColumns.Clear();
            saved_SelectedRows.Clear();
            saved_SelectedGroups.Clear();
            saved_SelectedGroupsCellsDict.Clear();

            foreach (TRow row1 in SelectedRows)
                saved_SelectedRows.Add(row1.RowIndex);

            foreach (TColumn column in SelectedColumns)
                saved_SelectedColumns.Add(column.ColumnIndex);

            foreach (var cellsGroup in SelectedCells.CellGroups)
            {
                var cells = new List<AlveTra.PseudoDrawing.Point>();
                foreach (var cell in cellsGroup)
                    cells.Add(new AlveTra.PseudoDrawing.Point(cell.PColumn.ColumnIndex, cell.PRow.RowIndex));

                saved_SelectedGroupsCellsDict.Add(cellsGroup, cells);
            }

            // The group order is kept as a list for replay, while the dictionary supplies each
            // group's cells.
            saved_SelectedGroups = SelectedCells.CellGroups.ToList();
            isSelectAllSelection = saved_SelectedRows.Count == TRows.Count && saved_SelectedColumns.Count == TColumns.Count;

            if (preserveFocus)
                saved_FocusCell = GetCellIndex(FocusedCell);
        }

        /// <summary>
        /// Selects a cell, with the behaviour chosen by the modifier flags. With no modifier the
        /// selection is replaced and cellstart becomes the anchor. With Ctrl, an unselected cell is
        /// added as a new group. With Shift or ExtendSelection and no Ctrl, a rectangle is drawn
        /// from cellstart to the cell. The checks are independent ifs, so Ctrl+Shift runs the Ctrl
        /// branch and skips the range.
        /// </summary>
        public void SelectCell(TCell mCell, bool updateFocus = true)
        {
            // In the TeamPlanner screen, cells whose column has FieldType 144 cannot be selected,
            // and no event is raised for them.
            if (mView != null && mView.ScreenType == ScreenTypes.TeamPlanner && mCell.PColumn.FieldType == 144)
                return;

            // The previous focused cell loses its flag before the new one gets it, so only one
            // cell is marked focused.
            if (updateFocus && FocusedCell != mCell)
            {
                if (FocusedCell != null)
                    FocusedCell.Focused = false;

                FocusedCell = mCell;
                FocusedCell.Focused = true;
            }

            if (!KeyControl && !KeyShift && !ExtendSelection)
            {
                // normal selection
                SelectAll(false);

                mCell.Selected = true;
                SelectedCells.Add(mCell);
                // cellstart is the anchor that a later Shift-click extends from.
                cellstart = mCell;
                mCell.Selected = true;

                if (updateFocus && FocusedCell != null)
                    FocusedCell.Focused = true;

                Invalidate(true);
            }

            if (KeyControl)
            {
                if (!mCell.Selected)
                {
                    // A Ctrl-click on an unselected cell opens a separate group for it. An already
                    // selected cell is left as it is, and the grid is only repainted.
                    SelectedCells.CreateNewGroup();

                    mCell.Selected = true;
                    cellstart = mCell;
                    SelectedCells.Add(mCell, true);
                }

                Invalidate(true);
            }

            if (KeyShift || ExtendSelection)
            {
                if (!KeyControl)
                {
                    // A Shift-click with nothing selected changes no cells.
                    if (!SelectedCells.IsEmpty)
                    {
                        // These values are captured before the range changes SelectedCells,
                        // because they decide below whether the result is widened back to whole
                        // columns or rows.
                        bool selected_rows = SelectedRows.Any();
                        bool selected_columns = SelectedColumns.Any();

                        // A cell without a Tag cannot extend a range. The clicked cell becomes the
                        // only selected cell instead.
                        if (mCell.Tag != null)
                        {
                            SelectedCells.Add(mCell);
                            mCell.Selected = true;

                            // When whole rows are selected, the anchor becomes column 0 of the
                            // first selected row. If the click is above that row, the anchor
                            // becomes column 0 of the last selected row.
                            if (selected_rows)
                            {
                                // SelectedRows[0] could be a TRowEmpty and not available in cellstart
                                cellstart = ((TRow)SelectedRows[0]).Cells[0];

                                // rows could be revered with their indices
                                if (mCell.PRow.RowIndex < cellstart.PRow.RowIndex)
                                    cellstart = ((TRow)SelectedRows[SelectedRows.Count - 1]).Cells[0];
                            }

                            // If the anchor has no Tag and no columns are selected, the range
                            // collapses to the clicked cell, which also takes focus.
                            if ((cellstart.Tag != null) || SelectedColumns.Any())
                            {
                                // Repainting is deferred to the Invalidate call below, after the
                                // selection has been widened to rows or columns.
                                SelectAreaOfCells(cellstart, mCell, false);
                            }
                            else
                            {
                                SelectedCells.Clear();
                                SelectedCells.Add(mCell);

                                FocusedCell = mCell;
                                FocusedCell.Focused = true;
                            }
                        }
                        else
                        {
                            SelectedCells.Clear();
                            SelectedCells.Add(mCell);

                            FocusedCell.Focused = true;
                        }

                        // SelectColumns and SelectRows rebuild the selection from the cells now
                        // selected, so a previous whole-column or whole-row selection grows to
                        // cover the new range.
                        if (selected_columns)
                            SelectColumns(false);

                        if (selected_rows)
                            SelectRows(false);

                        Invalidate(true);
                    }
                }
            }

            if (!SelectedItems.Contains(mCell.PRow.Tag))
                SelectedItems.Add(mCell.PRow.Tag);

            RaiseSelectionChanged();
        }

        /// <summary>
        /// Converts two corner cells into indices, clamps negative indices to 0 and delegates to
        /// the list overload over TRows. Nothing changes if either cell, or its row or column, is
        /// missing.
        /// </summary>
        public void SelectAreaOfCells(TCell cell1, TCell cell2, bool DoInvalidate)
        {
            if (cell1 == null || cell2 == null || cell1.PRow == null || cell2.PRow == null || cell1.PColumn == null || cell2.PColumn == null)
                return;

            int RowIndex1 = cell1.PRow.RowIndex;
            int ColumnIndex1 = cell1.PColumn.ColumnIndex;
            int RowIndex2 = cell2.PRow.RowIndex;
            int ColumnIndex2 = cell2.PColumn.ColumnIndex;

            if (RowIndex1 < 0)
                RowIndex1 = 0;
            if (ColumnIndex1 < 0)
                ColumnIndex1 = 0;
            if (RowIndex2 < 0)
                RowIndex2 = 0;
            if (ColumnIndex2 < 0)
                ColumnIndex2 = 0;

            SelectAreaOfCells((List<TRow>)TRows, RowIndex1, ColumnIndex1, RowIndex2, ColumnIndex2, DoInvalidate);
        }

        /// <summary>
        /// highlight area larger or equal to rows 1.row and 2.row
        /// </summary>        
        public void SelectAreaOfCells(List<TRow> rows, int RowIndex1, int ColumnIndex1, int RowIndex2, int ColumnIndex2, bool DoInvalidate)
        {
            // Set only when a row tag is newly added to SelectedItems, so SelectionChanged is
            // raised only in that case.
            bool itemsSelectionChanged = false;

            // The current group of SelectedCells is emptied before the rectangle's cells are
            // added.
            SelectedCells.ClearCurrentGroup();

            if (FocusedCell != null)
                FocusedCell.Focused = true;

            if (RowIndex1 > RowIndex2)
            {
                // Swaps the values without a temporary. With 7 and 3: RowIndex1 becomes 10,
                // RowIndex2 becomes 7, then RowIndex1 becomes 3, giving the ordered pair 3 and 7.
                RowIndex1 = RowIndex1 + RowIndex2; RowIndex2 = RowIndex1 - RowIndex2; RowIndex1 = RowIndex1 - RowIndex2;
            }

            if (ColumnIndex1 > ColumnIndex2)
            {
                ColumnIndex1 = ColumnIndex1 + ColumnIndex2; ColumnIndex2 = ColumnIndex1 - ColumnIndex2; ColumnIndex1 = ColumnIndex1 - ColumnIndex2;
            }

            // When the active table locks its first column, column 0 is never included, and a
            // range starting at 0 starts at 1 instead.
            if ((ColumnIndex1 == 0) && ((Global.app.activeView.View.Table.LockFirstColumn)))
                ColumnIndex1 = 1;

            if (RowIndex1 < 0)
                RowIndex1 = 0;

            // The end row is clamped to the last row of the list.
            if (RowIndex2 >= rows.Count)
                RowIndex2 = rows.Count - 1;

            // Kept as the focus fallback in case the focused cell falls outside the new area.
            var firstSelectedCell = rows[RowIndex1].Cells[ColumnIndex1];
            this.SelectedCells.StopUpdatingBorders();
            for (int i = RowIndex1; i <= RowIndex2; i++)
            {
                TRow prow = rows[i];
                // Hidden rows contribute neither cells nor tags.
                if (prow.Visible)
                {
                    for (int j = ColumnIndex1; j <= ColumnIndex2; j++)
                    {
                        TCell mCell = prow.Cells[j];
                        mCell.Selected = true;
                        SelectedCells.Add(mCell, false);
                    }

                    if (!this.SelectedItems.Contains(prow.Tag))
                    {
                        this.SelectedItems.Add(prow.Tag);
                        itemsSelectionChanged = true;
                    }
                }
            }

            // multiple selection
            if (_inFillAction)
            {
                // During a fill action, the fill selection's cells are added on top of the
                // rectangle.
                foreach (var item in SelectedCells.FillSelection)
                    SelectedCells.Add(item, false);
            }

            // A whole-row selection takes precedence over a whole-column one when the new area is
            // widened.
            if (this.SelectedRows.Any()) 
                SelectRows(false);
            else
            {
                if (SelectedColumns.Any()) 
                    SelectColumns(false);
            }

            SelectedCells.StartUpdatingBorders();

            if (itemsSelectionChanged)
                RaiseSelectionChanged();

            // If focus lies outside the new area, it moves to the area's first cell.
            if (!SelectedCells.Contains(FocusedCell))
            {
                FocusedCell.Focused = false;
                FocusedCell = firstSelectedCell;
                FocusedCell.Focused = true;
            }

            if (DoInvalidate)
                Invalidate(true);
        }

        /// <summary>
        /// highlight column. the column cells
        /// </summary>        
        public void SelectColumn(TColumn mColumn, bool updateFocus = true)
        {
            // Column selection is disabled in the TeamPlanner screen.
            if (mView != null && mView.ScreenType == ScreenTypes.TeamPlanner)
                return;

            bool keyShift = KeyShift;
            bool keyControl = KeyControl;
            bool columnListChanged = false;

            TCell firstCell = null;
            // The column's top cell comes from the first real row, or from the first empty row
            // when there are no real rows.
            if (mColumn.ColumnIndex >= 0)
            {
                // fuse: when TRowEmpty is available take it
                if (TRows.Count > 0 && TRows[0].Cells.Count > mColumn.ColumnIndex)
                    firstCell = TRows[0].Cells[mColumn.ColumnIndex];
                else if (TRowsEmpty.Count > 0 && TRowsEmpty[0].Cells.Count > mColumn.ColumnIndex)
                    firstCell = TRowsEmpty[0].Cells[mColumn.ColumnIndex];
            }

            // While Shift is held, focus stays where it is, because the Shift branch below uses
            // the focused cell's column as one end of the range.
            if (updateFocus && !keyShift && FocusedCell != null && (firstCell != null && FocusedCell != firstCell))
            {
                FocusedCell.Focused = false;
                FocusedCell = firstCell;
                FocusedCell.Focused = true;
                columnListChanged = true;
            }

            // A Ctrl-click on an already selected column changes nothing. The method returns
            // before SelectedItems is rebuilt and before any event is raised.
            if (keyControl && mColumn.Selected)
            {
                if (columnListChanged) 
                    Invalidate(true);

                return;
            }

            if (keyControl)
            {
                mColumn.Selected = true;
                SelectedColumns.Add(mColumn);
                Invalidate(true);
            }
            else if (KeyShift && (FocusedCell != null))
            {
                //selection from FocusedCell to mcolumn
                int activeColumnIndex = mColumn.ColumnIndex;
                // The columns between the focused cell's column and the clicked one are selected,
                // both ends included. With focus in column 5 and a click on column 2, columns 2 to
                // 5 are selected; indices beyond TColumns are skipped.
                int focusedCellColumnIndex = FocusedCell.PColumn.ColumnIndex;

                int firstColumnIndex = Math.Min(activeColumnIndex, focusedCellColumnIndex);
                int lastColumnIndex = Math.Max(activeColumnIndex, focusedCellColumnIndex);

                for (int i = firstColumnIndex; i <= lastColumnIndex; i++)
                {
                    if (TColumns.Count > i)
                    {
                        var tColumn = TColumns[i];
                        if (!tColumn.Selected)
                        {
                            tColumn.Selected = true;
                            SelectedColumns.Add(tColumn);
                        }
                    }
                }

                ReorderCellsInSelection();

                Invalidate(true);
            }
            else
            {
                // A plain click replaces the whole selection with this column.
                SelectAll(false);

                SelectedColumns.Add(mColumn);
                mColumn.Selected = true;
                // The anchor becomes this column's cell in the last empty row if one exists,
                // otherwise the column's top cell, otherwise it stays unchanged.
                cellstart = TRowsEmpty.Count > 0 ? TRowsEmpty[TRowsEmpty.Count - 1].Cells[TColumns.IndexOf(mColumn)] : (firstCell ?? cellstart);
                Invalidate(true);
            }

            // A column spans every row, so SelectedItems is rebuilt from all visible rows.
            this.SelectedItems.Clear();
            foreach (TRow row in TRows.GetList())
            {
                if (row.Visible)
                    this.SelectedItems.Add(row.Tag);
            }

            RaiseSelectionChanged();

            AfterSelectColumn?.Invoke(mColumn);
        }

        /// <summary>
        /// This overload always repaints after selecting.
        /// </summary>
        public void SelectRow(TRow mRow, bool updateFocus = true)
        {
            SelectRow(mRow, true, updateFocus);
        }

        /// <summary>
        /// Selects a row according to the modifier flags: no modifier replaces the selection, Ctrl
        /// adds the row, and Shift fills the range from the last selected row to this one. The
        /// row's tag is added to SelectedItems and SelectionChanged is raised, except when the row
        /// is hidden or cannot be selected.
        /// </summary>
        public void SelectRow(TRow mRow, bool DoInvalidate, bool updateFocus = true)
        {
            if (mRow == null || !mRow.Visible)
                return;

            if (!IsRowSelectable(mRow))
                return;

            bool focusChanged = false;
            TCell firstCell = null;
            // Focus goes to column 1 rather than column 0, and only when the grid has more than
            // one column.
            if (TColumns.Count > 1)
                firstCell = mRow.Cells[1];

            if (updateFocus && (firstCell != null && FocusedCell != firstCell))
            {
                if (FocusedCell != null)
                    FocusedCell.Focused = false;

                FocusedCell = firstCell;
                FocusedCell.Focused = true;
                focusChanged = true;
            }

            // Unlike SelectColumn, this does not return. The Ctrl branch below then finds the row
            // already selected and leaves it unchanged.
            if (KeyControl && mRow.Selected)
            {
                if (focusChanged && DoInvalidate)
                    Invalidate(true);
            }

            if (!KeyControl && !KeyShift)
            {
                SelectAll(false);

                this.SelectedRows.Add(mRow);
                mRow.Selected = true;

                if (updateFocus && FocusedCell != null)
                    FocusedCell.Focused = true;

                if (DoInvalidate)
                    Invalidate(true);
            }

            if (KeyControl && !KeyShift)
            {
                if (!mRow.Selected)
                {
                    mRow.Selected = true;
                    this.SelectedRows.Add(mRow);
                }

                if (DoInvalidate)
                    Invalidate(true);
            }

            // The anchor is the most recently added entry in SelectedRows. With no rows selected,
            // Shift behaves like a plain click.
            if (KeyShift)
            {
                // Shift without any selected rows available
                if (this.SelectedRows.Count == 0)
                {
                    SelectAll(false);
                    this.SelectedRows.Add(mRow);
                    mRow.Selected = true;

                    if (DoInvalidate)
                        Invalidate(true);
                }
                else if (this.SelectedRows.Count > 0)
                {
                    //Allow selection behind a rows body group header...

                    TRow m1 = (TRow)SelectedRows[SelectedRows.Count - 1];
                    // IndexOf returns -1 when the row is in TRowsEmpty rather than TRows, and the
                    // four branches below depend on which list each end lies in.
                    int selectedrow1 = TRows.IndexOf(m1);
                    int selectedrow2 = TRows.IndexOf(mRow);

                    // Border and reorder updates are paused during the bulk add and resumed
                    // together afterwards.
                    SelectedCells.StopUpdatingBorders();
                    StopReorderCellsInSelection();

                    // When the anchor is an empty row and the target is also an empty row, the
                    // range stays inside TRowsEmpty. Negative indices are skipped.
                    if (selectedrow1 < 0)
                    {
                        selectedrow1 = TRowsEmpty.IndexOf(m1);
                        if (selectedrow2 < 0)
                        {
                            selectedrow2 = TRowsEmpty.IndexOf(mRow);
                            int selectedrow1b = Math.Min(selectedrow1, selectedrow2);
                            int selectedrow2b = Math.Max(selectedrow1, selectedrow2);
                            for (int Rowindex = selectedrow1b; Rowindex <= selectedrow2b; Rowindex++)
                            {
                                if (Rowindex >= 0)
                                {
                                    TRow mRowEmpty = TRowsEmpty[Rowindex];
                                    mRowEmpty.Selected = true;
                                    if (!this.SelectedRows.Contains(mRowEmpty))
                                        this.SelectedRows.Add(mRowEmpty);
                                }
                            }
                        }
                        else
                        {
                            // When the anchor is an empty row and the target a real one,
                            // everything from the target to the end of TRows is selected, plus the
                            // empty rows before the anchor. Example: target at TRows index 8 of
                            // 10, anchor at empty row 2 selects TRows 8 and 9 and empty rows 0 and
                            // 1.
                            for (int Rowindex = selectedrow2; Rowindex < TRows.Count; Rowindex++)
                            {
                                TRow mRowEmpty = TRows[Rowindex];
                                mRowEmpty.Selected = true;
                                if (!this.SelectedRows.Contains(mRowEmpty))
                                    this.SelectedRows.Add(mRowEmpty);
                            }

                            for (int Rowindex = 0; Rowindex < selectedrow1; Rowindex++)
                            {
                                TRow mRowEmpty = TRowsEmpty[Rowindex];
                                mRowEmpty.Selected = true;
                                if (!this.SelectedRows.Contains(mRowEmpty))
                                    this.SelectedRows.Add(mRowEmpty);
                            }
                        }
                    }
                    else if (selectedrow2 < 0)
                    {
                        selectedrow2 = TRowsEmpty.IndexOf(mRow);
                        for (int Rowindex = selectedrow1; Rowindex < TRows.Count; Rowindex++)
                        {
                            TRow mRowEmpty = TRows[Rowindex];
                            mRowEmpty.Selected = true;
                            if (!this.SelectedRows.Contains(mRowEmpty))
                                this.SelectedRows.Add(mRowEmpty);
                        }

                        // When the anchor is a real row and the target an empty one, the range
                        // runs from the anchor to the end of TRows and then through empty rows 0
                        // up to the target. Example: anchor 8 of 10, target empty row 1 selects
                        // TRows 8 and 9 and empty rows 0 and 1.
                        for (int Rowindex = 0; Rowindex <= selectedrow2; Rowindex++)
                        {
                            TRow mRowEmpty = TRowsEmpty[Rowindex];
                            mRowEmpty.Selected = true;
                            if (!this.SelectedRows.Contains(mRowEmpty))
                                this.SelectedRows.Add(mRowEmpty);
                        }
                    }
                    else
                    {
                        // When both ends are real rows, only the visible rows between them are
                        // selected, and only this case adds their tags to SelectedItems.
                        int selectedrow1b = Math.Min(selectedrow1, selectedrow2);
                        int selectedrow2b = Math.Max(selectedrow1, selectedrow2);
                        for (int Rowindex = selectedrow1b; Rowindex <= selectedrow2b; Rowindex++)
                        {
                            TRow prow = TRows[Rowindex];
                            if (prow.Visible)
                            {
                                prow.Selected = true;
                                if (!this.SelectedRows.Contains(prow))
                                    this.SelectedRows.Add(prow);
                                if (!this.SelectedItems.Contains(prow.Tag))
                                    this.SelectedItems.Add(prow.Tag);
                            }
                        }
                    }

                    SelectedCells.StartUpdatingBorders();
                    StartReorderCellsInSelection();
                    // Cell order is recomputed once, after reordering has been re-enabled.
                    ReorderCellsInSelection();

                    if (DoInvalidate)
                        Invalidate(true);
                }
            }

            if (!this.SelectedItems.Contains(mRow.Tag))
                this.SelectedItems.Add(mRow.Tag);

            RaiseSelectionChanged();
        }

        /// <summary>
        /// Turns a cell selection into whole columns. It collects the distinct columns of the
        /// selected cells, clears everything and selects those columns in index order, opening a
        /// new group at each gap. For example, columns 1, 2 and 5 give the groups {1, 2} and {5}.
        /// </summary>
        private void SelectColumns(bool DoInvalidate)
        {
            // The snapshot is taken before SelectAll(false) empties SelectedCells.
            var selected_cells = SelectedCells.ToList();

            SelectAll(false);

            var selected_columns = new HashSet<TColumn>();
            foreach (var c in selected_cells)
                selected_columns.Add(c.PColumn);

            var ordered_columns = selected_columns.ToList();
            ordered_columns.Sort((c1, c2) => c1.ColumnIndex - c2.ColumnIndex);

            var last_column_selected = -1;
            foreach (var column in ordered_columns)
            {
                var c_index = column.ColumnIndex;
                if (last_column_selected != -1 && last_column_selected != c_index - 1)
                    SelectedCells.CreateNewGroup();

                last_column_selected = c_index;

                column.Selected = true;
                SelectedColumns.Add(column);
            }

            SelectedCells.ForceUpdateBorders();

            if (DoInvalidate)
                Invalidate(true);
        }

        /// <summary>
        /// Turns a cell selection into whole rows in the same way SelectColumns does for columns,
        /// grouping contiguous row indices.
        /// </summary>
        private void SelectRows(bool DoInvalidate)
        {
            var selected_cells = SelectedCells.ToList();

            SelectAll(false);

            var selected_rows = new HashSet<TRow>();
            foreach (var c in selected_cells)
                selected_rows.Add(c.PRow);

            var ordered_rows = selected_rows.ToList();
            ordered_rows.Sort((c1, c2) => c1.RowIndex - c2.RowIndex);

            var last_row_selected = -1;
            foreach (var row in ordered_rows)
            {
                var r_index = row.RowIndex;
                // A collapsed row also covers its hidden children when contiguity is tested.
                // Collapsed row 3 with 2 children lets row 6 continue the same group.
                if (last_row_selected != -1 && last_row_selected != r_index - 1)
                    SelectedCells.CreateNewGroup();

                // +Parent Task children
                last_row_selected = r_index + (!row.Expanded ? row.NumberOfChildren : 0);

                row.Selected = true;
                SelectedRows.Add(row);
            }

            SelectedCells.ForceUpdateBorders();

            if (DoInvalidate) 
                Invalidate(true);
        }

        /// <summary>
        /// With true, focus moves to column 1 of the row at the vertical scroll position and every
        /// column is selected. SelectedRows then gets every TRow, hidden ones included, while
        /// SelectedItems gets only the visible rows' tags, and SelectionChanged is raised. With
        /// false, everything is cleared and no SelectionChanged is raised.
        /// </summary>
        public void SelectAll(bool Select)
        {
            // BeforeSelectAll fires for both selecting and clearing.
            BeforeSelectAll?.Invoke(Select);

            if (Select)
            {
                TCell tempCell = null;
                if (TColumns.Count > 1 && TRows.Count > 0)
                {
                    // The scroll position is clamped to the last row: with a scroll value of 40
                    // and 30 rows, row 29 is used.
                    int min = vScrollBar_Value >= TRows.Count ? TRows.Count - 1 : vScrollBar_Value;
                    tempCell = TRows[min].Cells[1];
                }

                if (FocusedCell != null && (tempCell != null && FocusedCell != tempCell))
                {
                    FocusedCell.Focused = false;
                    FocusedCell = tempCell;
                    FocusedCell.Focused = true;
                }

                SelectedCells.Clear();
                TColumns.SelectAll();

                // SelectedColumns is replaced with a new set built from a clone of the column
                // list.
                SelectedColumns = new HashSet<TColumn>();
                foreach (var item in (List<object>)TColumns.GetListClone())
                    SelectedColumns.Add((TColumn)item);

                Invalidate(true);

                this.SelectedItems.Clear();
                this.SelectedRows.Clear();

                // Only TRows are added, not TRowsEmpty.
                foreach (TRow row in TRows.GetList())
                {
                    this.SelectedRows.Add(row);

                    if (row.Visible)
                        this.SelectedItems.Add(row.Tag);
                }
                RaiseSelectionChanged();
            }
            else
            {
                // Rows and columns are reset through their _Selected fields rather than the
                // Selected property before their lists are cleared.
                SelectedCells.Clear();

                // reset '_Selected' of the rows
                foreach (TRow row in this.SelectedRows)
                    row._Selected = false;
                this.SelectedRows.Clear();

                foreach (TColumn column in SelectedColumns)
                    column._Selected = false;
                SelectedColumns.Clear();
                this.SelectedItems.Clear();

                Invalidate(true);
            }
        }

        /// <summary>
        /// Numbers the given rows from 0 and then continues through TRowsEmpty, so empty rows
        /// follow the real rows in one index space, as RestoreSelection and SelectRow assume. With
        /// 10 rows and 3 empty rows, the indices are 0 to 9 and 10 to 12. A null list lets the
        /// empty rows start at 0. Empty rows are renumbered only when TRowEmpty is not null.
        /// </summary>
        public void UpdateRowIndexes(TRowsCollection rows)
        {
            int count = 0;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    rows[i].RowIndex = count;
                    count++;
                }
            }

            if (TRowEmpty != null)
            {
                for (int i = 0; i < TRowsEmpty.Count; i++)
                {
                    TRowsEmpty[i].RowIndex = count;
                    count++;
                }
            }
        }

        /// <summary>
        /// Each ColumnIndex is set to the column's current position in TColumns.
        /// </summary>
        public void UpdateColumnIndexes()
        {
            for (int i = 0; i < TColumns.Count; i++)
                TColumns[i].ColumnIndex = i;
        }

        /// <summary>
        /// is item editable, includeSubprojectSummary is false for entry-level controlling (so can set 100% completed fo example) and true for include subproject summary in e.x. copytask
        /// </summary>
        public bool IsItemEditable(int row, bool includeSubprojectSummary = false)
        {
            // Starts from view-level editability with no grouping. In task views, a subproject
            // task row is never editable, and with includeSubprojectSummary a subproject summary
            // is not editable either. A row index out of range keeps the view-level result.
            bool isEditable = IsEditable() && !IsGroup();
            if (isEditable && mView.ItemsType == ClassType.Task)
            {
                if(row >= 0 && row < TRows.Count)
                {
                    var item = TRows[row].Tag;
                    if (item != null)
                    {
                        if (((Task)item).IsSubprojectTask)
                        {
                            isEditable = false;
                        }
                        else if (includeSubprojectSummary)
                        {
                            isEditable = !((Task)item).IsSubproject;
                        }
                    }
                }
            }
            return isEditable;
        }

        /// <summary>
        /// Outside HPPMode, or without a view, every row can be selected. In HPPMode, rows of a
        /// grouped view cannot be selected.
        /// </summary>
        private bool IsRowSelectable(TRow row)
        {
            bool result = true;

            if (!Global.HPPMode || (mView == null))
                return result;

            if (IsGroup())
                return !result;

            return result;
        }

        /// <summary>
        /// A view counts as grouped when it exists and HasNoGroup is false.
        /// </summary>
        internal bool IsGroup()
        {
            return mView != null && !mView.HasNoGroup;
        }

        /// <summary>
        /// HPP: check is view editable
        /// </summary>
        /// <returns></returns>
        public bool IsEditable()
        {
            // Starts as false, so outside HPPMode nothing is editable. In HPPMode, only the Gantt,
            // Assignment and TaskUsage screens can edit, and only with a table that is not a
            // compare table. A grouped view also requires the focused row's tag to be a Task.
            bool isEditable = false;

            if (Global.HPPMode && (mView != null))
            {
                if ((mView.ScreenType == ScreenTypes.GanttChart) ||
                    (mView.ScreenType == ScreenTypes.Assignment) ||
                    (mView.ScreenType == ScreenTypes.TaskUsage))
                {
                    isEditable = mTable != null && !mTable.IsCompare();
                }
            }

            if ((mView != null) && (!mView.HasNoGroup))
            {
                if (!(FocusedCell?.PRow?.Tag is Task)) { isEditable = false; }
            }

            return isEditable;
        }

        private bool IsGanttView()
        {
            return mView != null && mView.ScreenType == ScreenTypes.GanttChart;
        }

        /// <summary>
        /// The setter raises EditControlChanged on every assignment, including null.
        /// </summary>
        internal Control EditControl
        {
            get { return _mEditControl; }
            set
            {
                _mEditControl = value;

                EditControlChanged?.Invoke(_mEditControl);
            }
        }

        /// <summary>
        /// The setter keeps EditedCellPosition in step with the cell: null clears it, and otherwise
        /// it is recomputed through GetCellPosition.
        /// </summary>
        private TCell EditedCell
        {
            get { return editedCell; }
            set
            {
                editedCell = value;
                if (editedCell == null)
                    EditedCellPosition = null;
                else
                    EditedCellPosition = GetCellPosition(editedCell);
            }
        }

        /// <summary>
        /// Opens the editor at a point. The column at x must be above 0, so column 0 and misses are
        /// rejected. When no row lies at y, TRowEmpty is used and the cell is edited without being
        /// selected.
        /// </summary>
        private void ShowEditControl(int x, int y)
        {
            if (mFile == null)
                return;

            int i = GetColumnAt(x);
            if (i <= 0)
                return;

            TRow row = TRowEmpty;
            int j = GetRowAt(y);
            if (j >= 0)
                row = this.TRows[j];

            EditedCell = row.Cells[i];
            if (row != TRowEmpty)//Group row could be empty
            {
                SelectedCells.FirstSelectedCell = EditedCell;

                SelectCell(EditedCell);
            }

            //Defining edit control
            EditControl = this.EditedCell.GetEditControl();
        }

        /// <summary>
        /// Opens the editor on a given cell and passes keyCode to OnShowEditControl.
        /// parametersForEditor is cleared only after that handler has run. If ExistEditControl
        /// reports an existing editor, a blank Control stands in for it.
        /// </summary>
        public void ShowEditControl(TCell mCell, int keyCode = 0)
        {
            if ((mCell == null) || (mFile == null))
                return;

            EditedCell = mCell;
            EditControl = EditedCell.GetEditControl();

            OnShowEditControl?.Invoke(EditedCell, keyCode);

            EditedCell.parametersForEditor = null;

            if (ExistEditControl != null && ExistEditControl())
            {
                EditControl = new Control();
                EditedCell.EditControl = EditControl;
            }

            if (EditControl != null)
            {
                // The placeholder is removed unless a mouse-down started the edit; in that case
                // the flag is consumed instead.
                if (!m_IsMouseDownFired)
                    RemovePlaceHolder();
                else
                    m_IsMouseDownFired = false;

                SendFocusCell();
                DisableControls?.Invoke();
            }
        }

        private void EditControl_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Commits the edited value and closes the editor. InRecursiveHide makes nested calls
        /// return false. If CheckEditControlValue rejects the value, the editor keeps focus and
        /// false is returned. Otherwise true is returned, even when the commit finishes later in a
        /// callback.
        /// </summary>
        public bool HideEditControl()
        {
            if (InRecursiveHide)
                return false;

            InRecursiveHide = true;

            // Text supplied by GetTextEditControl is wrapped in a new Control, so UpdateField
            // reads it from there.
            if (GetTextEditControl != null)
            {
                var text = GetTextEditControl();
                if (text != null)
                {
                    EditControl = new Control();
                    EditControl.Text = text;
                }
            }

            if (EditControl != null && mFile != null && EditedCell != null)
            {
                SendFocusCell();

                if (CheckEditControlValue != null && !CheckEditControlValue())
                {
                    EditControl.Focus();
                    InRecursiveHide = false;
                    return false;
                }
                TCell.UpdateFieldEventArgs mArgs = new TCell.UpdateFieldEventArgs();
                // With no TaskSetField, or in a resource view, the commit runs synchronously.
                // Otherwise UpdateField receives a callback that clears the selection and the edit
                // state, and InRecursiveHide stays set until that callback runs.
                if (TCell.TaskSetField == null || mView.ItemsType == ClassType.Resource)
                {
                    this.EditedCell.UpdateField(this.EditControl, mArgs, null);
                    this.EditedCell.RemoveEditControl();
                    this.SelectedCells.Clear();
                    EditedCell.Selected = false;

                    if (!IsCollaborative && mView != null)
                    {
                        if (mView.ItemsType == ClassType.Resource)
                        {
                            ScreenControlParent.RefreshScreen(true, true);
                        }
                        else
                        {
                            ScreenControlParent.RefreshScreen(mArgs.NewItemAdded, true);
                            var view = Global.app.activeView.View;
                            // After editing the risk field in the view whose EnglishName is "Risk
                            // View" and that is grouped "Group by Risk", SwitchToGroupAction is
                            // called with the group's Name.
                            if (EditedCell.PColumn != null && Global.app.mFile.RiskManagement.Enabled && EditedCell.PColumn.FieldType == Global.app.mFile.RiskManagement.RiskFieldId && view.EnglishName == "Risk View")
                            {
                                if (view.Group != null && view.Group.EnglishName == "Group by Risk")
                                    SwitchToGroupAction?.Invoke(Global.app.activeView.View.Group.Name);
                            }
                        }
                    }
                }
                else
                {
                    this.EditedCell.UpdateField(this.EditControl, mArgs, () =>
                    {
                        this.EditedCell.RemoveEditControl();
                        this.SelectedCells.Clear();
                        EditedCell.Selected = false;

                        if (!IsCollaborative && mView != null)
                        {
                            if (mView.ItemsType == ClassType.Resource)
                            {
                                ScreenControlParent.RefreshScreen(true, false);
                            }
                            else
                            {
                                ScreenControlParent.RefreshScreen(mArgs.NewItemAdded, Global.IsTablet);
                            }
                        }
                        OnHideEditControl?.Invoke();
                        EditControl = null;
                        this.EditedCell = null;
                        InRecursiveHide = false;
                    });
                }
            }
            else
            {
                OnHideEditControl?.Invoke();
                EditControl = null;
                EditedCell = null;
                InRecursiveHide = false;
            }
            // Finishes the synchronous path by clearing the edit state, which in the callback path
            // is done by the callback.
            if (TCell.TaskSetField == null || mView.ItemsType == ClassType.Resource)
            {
                OnHideEditControl?.Invoke();
                EditControl = null;
                EditedCell = null;
                InRecursiveHide = false;
            }
            EnableControls?.Invoke();

            return true;
        }

        /// <summary>
        /// Closes the editor without calling UpdateField. The cell is deselected and the selection
        /// cleared only when an editor and a file exist, but EditControl and EditedCell are always
        /// reset.
        /// </summary>
        internal void CancelEditControl()
        {
            if (EditControl != null && mFile != null)
            {
                EditedCell.RemoveEditControl();
                EditedCell.Selected = false;
                SelectedCells.Clear();
                Invalidate(true);
            }
            EditControl = null;
            EditedCell = null;
        }
    }
}
