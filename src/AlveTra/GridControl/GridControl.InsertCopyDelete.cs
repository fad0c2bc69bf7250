/*
 * Handles keys pressed while a cell editor is open, copies, deletes and inserts task or resource
 * rows, and converts between cells and row/column positions. Most commands follow the same
 * sequence: check FocusedCell and the selection, change the data through mView, rebuild AllItems
 * with SetAllItems, clear SelectedCells, call ScreenControlParent.RefreshScreen, then focus a cell
 * again by its saved row and column index. TRows holds the data rows and TRowsEmpty the blank rows
 * that follow them. Indexes are always re-read from the refreshed lists, not taken from cell
 * objects held from before the change. In collaborative mode, inserts go to CollaborationManager
 * and the grid is not changed here.
 */
namespace AlveTra.GridControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Collaborative_Gantt_Chart;
    using Velvario.MPPPCL;
    using Velvario.MPPPCL.Mpp;
    using Velvario.MPPPCL.Support.Collections;
    using PseudoDrawing;
    using PseudoInteractions;
    using Screens;
    using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;

    public partial class GridControl : UserControl
    {
        #region EditControl

        /// <summary>
        /// Adds the edit control as the child control of grid panel, so when we press the buttons to move focus,
        /// we move from edit control to the backgrid if no key is pressed, or we can move from background control to edit control if alpha or num key is pressed.
        /// </summary>
        /// <param name="sender">
        /// The target object
        /// </param>
        /// <param name="e">
        /// The event info.
        /// </param>
        public void EditControl_KeyDown(object sender, KeyEventArgs e)
        {
            // CommaPressed and oldtext are reset on every key, so only the comma keystroke handled
            // in the default branch leaves them set.
            TCell cell = null;
            this.CommaPressed = false;
            this.oldtext = "";

            // KeyData includes the modifier keys, so combinations such as Shift+Return do not
            // match these cases and fall through to the default branch.
            switch (e.KeyData)
            {
                case Keys.Return:
                    // EditedCellPosition counts rows in GetVisibleRows order, which places visible
                    // data rows before visible blank rows; GetCellByPosition turns it back into a
                    // cell.
                    TCell cellEnter = this.GetCellByPosition(this.EditedCellPosition);

                    TCell newFocusedCellEnter = this.NextRow(cellEnter);

                    // In collaborative mode the target comes from FocusedCell and replaces the
                    // result computed from the edited cell.
                    if (this.IsCollaborative)
                    {
                        newFocusedCellEnter = this.NextRow(this.FocusedCell);
                    }

                    // A value of -1 means no target; focus moves only when both indexes are found.
                    int enterNewColumnIndex = -1;
                    int enterNewRowIndex = -1;
                    bool enterIsEmptyRow = false;

                    if (newFocusedCellEnter != null)
                    {
                        // The target is stored as indexes rather than as a cell, because
                        // HideEditControl may change the grid's rows, and the cell is looked up
                        // again afterwards.
                        enterNewColumnIndex = this.TColumns.IndexOf(newFocusedCellEnter.PColumn);
                        enterNewRowIndex = this.TRows.IndexOf(newFocusedCellEnter.PRow);
                        // A row missing from TRows is looked up in TRowsEmpty, and the flag
                        // records which list the index belongs to.
                        if (enterNewRowIndex < 0)
                        {
                            enterIsEmptyRow = true;
                            enterNewRowIndex = this.TRowsEmpty.IndexOf(newFocusedCellEnter.PRow);
                        }
                    }

                    // TRows.Count is recorded before the edit is committed, so a change in the
                    // number of data rows can be detected afterwards.
                    int rowsCountBeforeUpdatingGrid = this.TRows.Count;

                    // Navigation happens only when HideEditControl returns true; otherwise the
                    // handler leaves the key unsuppressed and does nothing else.
                    if (this.HideEditControl())
                    {
                        if (enterNewColumnIndex >= 0 && enterNewRowIndex >= 0)
                        {
                            if (enterIsEmptyRow)
                            {
                                // Example: the target was TRowsEmpty[1], and committing the edit
                                // added a data row (TRows went from 5 to 6); the blank row is then
                                // taken from TRowsEmpty[0], because the blank list has shifted up
                                // by one.
                                if (enterNewRowIndex > 0 && rowsCountBeforeUpdatingGrid != this.TRows.Count)
                                {
                                    enterNewRowIndex = 0;
                                }

                                cell = this.TRowsEmpty[enterNewRowIndex].Cells[enterNewColumnIndex];
                            }
                            else
                            {
                                cell = this.TRows[enterNewRowIndex].Cells[enterNewColumnIndex];
                            }

                            // Return clears FocusedCell and passes the cell to SelectCell, while
                            // Down below writes the target straight into FocusedCell before
                            // selecting it.
                            this.FocusedCell = null;
                            this.EnsureVisible(cell);
                            this.SelectCell(cell, true);
                        }

                        // Focus returns to the grid itself, so the following keys go to grid
                        // navigation and not to the closed editor.
                        this.Focus();
                        // Only Return suppresses the key press, which keeps the Enter key from
                        // being processed again as a character.
                        e.SuppressKeyPress = true;
                        break;
                    }

                    break;
                // Follows the same steps as Return, but assigns FocusedCell directly and does not
                // suppress the key press.
                case Keys.Down:
                    TCell cellDown = this.GetCellByPosition(this.EditedCellPosition);

                    TCell newFocusedCellDown = this.NextRow(cellDown);

                    if (this.IsCollaborative)
                    {
                        newFocusedCellDown = this.NextRow(this.FocusedCell);
                    }

                    int downNewColumnIndex = -1;
                    int downNewRowIndex = -1;
                    bool downIsEmptyRow = false;

                    if (newFocusedCellDown != null)
                    {
                        downNewColumnIndex = this.TColumns.IndexOf(newFocusedCellDown.PColumn);
                        downNewRowIndex = this.TRows.IndexOf(newFocusedCellDown.PRow);
                        if (downNewRowIndex < 0)
                        {
                            downIsEmptyRow = true;
                            downNewRowIndex = this.TRowsEmpty.IndexOf(newFocusedCellDown.PRow);
                        }
                    }

                    int downRowsCountBeforeUpdatingGrid = this.TRows.Count;

                    if (this.HideEditControl())
                    {
                        if (downNewColumnIndex >= 0 && downNewRowIndex >= 0)
                        {
                            if (downIsEmptyRow)
                            {
                                if (downNewRowIndex > 0 && downRowsCountBeforeUpdatingGrid != this.TRows.Count)
                                {
                                    downNewRowIndex = 0;
                                }

                                this.FocusedCell = this.TRowsEmpty[downNewRowIndex].Cells[downNewColumnIndex];
                            }
                            else
                            {
                                this.FocusedCell = this.TRows[downNewRowIndex].Cells[downNewColumnIndex];
                            }

                            this.EnsureVisible(this.FocusedCell);
                            this.SelectCell(this.FocusedCell, true);
                        }

                        this.Focus();
                        break;
                    }

                    break;
                case Keys.Escape:
                    this.EscapeKeyAction(e);
                    break;
                // Same lookup as Return, but a blank-row target is handled differently, and the
                // visibility and selection calls run even when no target was found.
                case Keys.Up:
                    TCell cellUp = this.GetCellByPosition(this.EditedCellPosition);

                    TCell newFocusedCellUp = this.PreviousRow(cellUp);

                    if (this.IsCollaborative)
                    {
                        newFocusedCellUp = this.PreviousRow(this.FocusedCell);
                    }

                    int upNewColumnIndex = -1;
                    int upNewRowIndex = -1;
                    bool upIsEmptyRow = false;

                    if (newFocusedCellUp != null)
                    {
                        upNewColumnIndex = this.TColumns.IndexOf(newFocusedCellUp.PColumn);
                        upNewRowIndex = this.TRows.IndexOf(newFocusedCellUp.PRow);
                        if (upNewRowIndex < 0)
                        {
                            upIsEmptyRow = true;
                            upNewRowIndex = this.TRowsEmpty.IndexOf(newFocusedCellUp.PRow);
                        }
                    }

                    int upRowsCountBeforeUpdatingGrid = this.TRows.Count;

                    if (this.HideEditControl())
                    {
                        if (upNewColumnIndex >= 0 && upNewRowIndex >= 0)
                        {
                            if (upIsEmptyRow)
                            {
                                // When the target is a blank row, the second-to-last data row is
                                // focused. Example: with 5 data rows this is TRows[3]. With one
                                // data row or none, FocusedCell keeps its old value.
                                if (this.TRows.Count > 1)
                                {
                                    this.FocusedCell = this.TRows[this.TRows.Count - 1 - 1].Cells[upNewColumnIndex];
                                }
                            }
                            else
                            {
                                this.FocusedCell = this.TRows[upNewRowIndex].Cells[upNewColumnIndex];
                            }
                        }

                        // These calls run outside the index check, so when no target was found
                        // they apply to the cell that was already focused.
                        this.EnsureVisible(this.FocusedCell);
                        this.SelectCell(this.FocusedCell, true);

                        this.Focus();
                        break;
                    }

                    break;
                case Keys.Left:
                    // This branch acts only while _wasEnteredByMouse is false, and it sets the
                    // flag to true at once. A second Left or Right press is ignored here until
                    // other code resets the flag.
                    if (!this._wasEnteredByMouse)
                    {
                        this._wasEnteredByMouse = true;

                        TCell cellLeft = this.GetCellByPosition(this.EditedCellPosition);

                        TCell newFocusedCellLeft = this.PreviousCell(cellLeft, false);
                        if (this.IsCollaborative)
                        {
                            newFocusedCellLeft = this.PreviousCell(this.FocusedCell, false);
                        }

                        int leftNewColumnIndex = -1;
                        int leftNewRowIndex = -1;
                        bool leftIsEmptyRow = false;

                        if (newFocusedCellLeft != null)
                        {
                            leftNewColumnIndex = this.TColumns.IndexOf(newFocusedCellLeft.PColumn);
                            leftNewRowIndex = this.TRows.IndexOf(newFocusedCellLeft.PRow);
                            if (leftNewRowIndex < 0)
                            {
                                leftIsEmptyRow = true;
                                leftNewRowIndex = this.TRowsEmpty.IndexOf(newFocusedCellLeft.PRow);
                            }
                        }

                        int leftRowsCountBeforeUpdatingGrid = this.TRows.Count;

                        if (this.HideEditControl())
                        {
                            if (leftNewColumnIndex >= 0 && leftNewRowIndex >= 0)
                            {
                                if (leftIsEmptyRow)
                                {
                                    // A blank-row target is replaced by the last data row in the
                                    // same column. Example: with 3 data rows this is TRows[2].
                                    // With no data rows, FocusedCell is left unchanged.
                                    leftNewRowIndex = this.TRows.Count - 1;
                                    if (leftNewRowIndex >= 0)
                                    {
                                        this.FocusedCell = this.TRows[leftNewRowIndex].Cells[leftNewColumnIndex];
                                    }
                                }
                                else
                                {
                                    this.FocusedCell = this.TRows[leftNewRowIndex].Cells[leftNewColumnIndex];
                                }
                            }

                            // These calls run even when no target index was found, and they
                            // reselect the current FocusedCell.
                            this.EnsureVisible(this.FocusedCell);
                            this.SelectCell(this.FocusedCell, true);

                            this.Focus();
                            break;
                        }
                    }

                    break;
                case Keys.Right:
                    // Mirrors the Left branch, using NextCell and the same _wasEnteredByMouse
                    // guard.
                    if (!this._wasEnteredByMouse)
                    {
                        this._wasEnteredByMouse = true;

                        TCell cellRight = this.GetCellByPosition(this.EditedCellPosition);

                        TCell newFocusedCellRight = this.NextCell(cellRight, false);
                        if (this.IsCollaborative)
                        {
                            newFocusedCellRight = this.NextCell(this.FocusedCell, false);
                        }

                        int rightNewColumnIndex = -1;
                        int rightNewRowIndex = -1;
                        bool rightIsEmptyRow = false;

                        if (newFocusedCellRight != null)
                        {
                            rightNewColumnIndex = this.TColumns.IndexOf(newFocusedCellRight.PColumn);
                            rightNewRowIndex = this.TRows.IndexOf(newFocusedCellRight.PRow);
                            if (rightNewRowIndex < 0)
                            {
                                rightIsEmptyRow = true;
                                rightNewRowIndex = this.TRowsEmpty.IndexOf(newFocusedCellRight.PRow);
                            }
                        }

                        int rightRowsCountBeforeUpdatingGrid = this.TRows.Count;

                        if (this.HideEditControl())
                        {
                            if (rightNewColumnIndex >= 0 && rightNewRowIndex >= 0)
                            {
                                if (rightIsEmptyRow)
                                {
                                    // As with Left, a blank-row target becomes the last data row,
                                    // and nothing changes when TRows is empty.
                                    rightNewRowIndex = this.TRows.Count - 1;
                                    if (rightNewRowIndex >= 0)
                                    {
                                        this.FocusedCell = this.TRows[rightNewRowIndex].Cells[rightNewColumnIndex];
                                    }
                                }
                                else
                                {
                                    this.FocusedCell = this.TRows[rightNewRowIndex].Cells[rightNewColumnIndex];
                                }
                            }

                            this.EnsureVisible(this.FocusedCell);
                            this.SelectCell(this.FocusedCell, true);

                            this.Focus();
                            break;
                        }
                    }

                    break;
                default:
                    // KeyDown runs before the character reaches the editor, so oldtext holds the
                    // text as it was before the comma is added.
                    if (e.KeyData == Keys.Oemcomma)
                    {
                        this.oldtext = this.EditControl.Text;
                        this.CommaPressed = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// On keyup function of the escape button.
        /// Cancel editing if it didnt nothing but focused on the previously selected cell.
        /// </summary>
        /// <param name="e">
        /// The key event info.
        /// </param>
        internal void EscapeKeyAction(KeyEventArgs e = null)
        {
            // The focused cell is saved before CancelEditControl runs. FocusedCell is then cleared
            // and the same cell is selected again, which puts the selection back on it.
            TCell prevFocusedCell = this.FocusedCell;
            this.CancelEditControl();
            this.FocusedCell = null;
            this.EnsureVisible(prevFocusedCell);
            this.SelectCell(prevFocusedCell, true);

            // The key event is optional, so the method can also be called outside a key handler;
            // in that case there is nothing to suppress.
            if (e != null)
            {
                e.SuppressKeyPress = true;
            }
        }
        #endregion

        #region Copy, Cut and Paste
        /// <summary>
        /// Copy method for Slim.
        /// </summary>
        public void CopyTask()
        {
            // In BRITELORMode whole tasks are copied through the view; otherwise the selected
            // cells are turned into text, and the boolean result is not used.
            if (Global.BRITELORMode)
            {
                this.CopyTaskData();
            }
            else
            {
                this.CopyToClipboard();
            }
        }

        /// <summary>
        /// Copy method for BRITELOR.
        /// </summary>
        public void CopyTaskData()
        {
            // if the project selection summary task is selected, do nothing.
            if (this.FocusedCell == null ||
                this.FocusedCell.PRow.Tag == null && this.SelectedItems.Count <= 1)
            {
                // The && is evaluated before the ||, so this returns when nothing is focused, or
                // when the focused row has no Tag and at most one item is selected.
                return;
            }

            // The whole row should be selected, to copy only whole row.
            if (this.SelectedColumns.Count != 0 && this.SelectedColumns.Count != this.TColumns.Count)
            {
                // An empty SelectedColumns, or one that holds every column, counts as a whole-row
                // selection. Example: with 10 columns and 3 selected, nothing is copied.
                return;
            }

            if (this.SelectedItems.Count > 1)
            {
                // With several items selected, the whole SelectedItems list is passed on and the
                // focused row is not looked up.
                this.mView.CopyTasks(this.SelectedItems.ToArrayList());
            }
            else
            {
                int index = 0;

                // if the user has selected an entire row. Copy the entire row
                index = this.GetIndex(this.FocusedCell.PRow);
                if (index < 0)
                {
                    return;
                }

                this.mView.CopyTask(index);
            }
        }

        /// <summary>
        /// Copy method for Slim.
        /// </summary>
        public void CopyResource()
        {
            // Same routing as CopyTask, but for resources.
            if (Global.BRITELORMode)
            {
                this.CopyResourceData();
            }
            else
            {
                this.CopyToClipboard();
            }
        }

        /// <summary>
        /// Copy method for BRITELOR.
        /// </summary>
        public void CopyResourceData()
        {
            // if the project selection summary task is selected, do nothing.
            if (this.FocusedCell == null ||
                this.FocusedCell.PRow.Tag == null && this.SelectedItems.Count <= 1)
            {
                // Same guard as CopyTaskData: nothing focused, or a row without a Tag while at
                // most one item is selected.
                return;
            }

            // The whole row should be selected, to copy only whole row.
            if (this.SelectedColumns.Count != 0 && this.SelectedColumns.Count != this.TColumns.Count)
            {
                // Partial column selections are refused, so only whole resource rows are copied.
                return;
            }

            if (this.SelectedItems.Count > 1)
            {
                // Multiple selected resources are copied as one list.
                this.mView.CopyResources(this.SelectedItems.ToArrayList());
            }
            else
            {
                int index = 0;

                // if the user has selected an entire row. Copy the entire row
                index = this.GetIndex(this.FocusedCell.PRow);
                if (index < 0)
                {
                    return;
                }

                this.mView.CopyResource(index);
            }
        }

        /// <summary>
        /// Checks that the selected cells can be copied and builds their text.
        /// </summary>
        public bool CopyToClipboard()
        {
            ArrayList UsedColumns, UsedRows;
            // The selection check fills both lists with sorted, distinct row and column indexes,
            // and only accepts selections that cover every pairing of those rows and columns. When
            // the check fails, KeyControl is reset and false is returned.
            if (!this.SelectionOkForCopyToClipboard(out UsedColumns, out UsedRows))
            {
                this.KeyControl = false;
                return false;
            }
            // Builds one line per selected row, with tabs between the values and CRLF at the end.
            // Example: rows {2,3} and columns {0,1,2} produce "A\tB\r\nC\tD\r\n", because column 0
            // is skipped.
            StringBuilder s = new StringBuilder();

            foreach (int rowIndex in UsedRows)
            {
                if (rowIndex < 0 || rowIndex >= this.TRows.Count)
                {
                    // UsedRows comes from TRows.IndexOf with -1 filtered out, so an index outside
                    // the range ends the copy with an exception whose message is the index.
                    throw new Exception(rowIndex.ToString());
                }

                TRow tRow = this.TRows[rowIndex];
                bool first = true;
                foreach (int columnIndex in UsedColumns)
                {
                    if (columnIndex == 0)
                    {
                        // skip write of the first color column
                        continue;
                    }

                    TCell tCell = tRow.Cells[columnIndex];
                    // The first flag is set only after a value is written, so skipping column 0
                    // never leaves a leading tab.
                    if (!first)
                    {
                        s.Append("\t");
                    }

                    s.Append(tCell.Text);
                    first = false;
                }

                s.Append("\r\n");
            }

            return true;
        }

        public bool SelectionOkForCopyToClipboard(out ArrayList UsedColumns, out ArrayList UsedRows)
        {
            try
            {
                // The out lists are created before any early return, so callers always receive
                // non-null lists, which are empty when the selection is empty.
                UsedColumns = new ArrayList();
                UsedRows = new ArrayList();
                if (this.SelectedCells.IsEmpty)
                {
                    return false;
                }

                // The two lists are sorted with an integer comparer, so row and column order
                // follows grid position and not the order in which cells were selected.
                var cmp = new IntegerComparer();

                ArrayList selected = new ArrayList();
                foreach (TCell cell in this.SelectedCells)
                {
                    // Fixed cells and cells on hidden rows are left out of the copy area entirely.
                    if (cell.Fixed || !cell.PRow.Visible)
                    {
                        continue;
                    }

                    int rowIndex = this.TRows.IndexOf(cell.PRow);
                    int columnIndex = this.TColumns.IndexOf(cell.PColumn);
                    // Cells on blank rows or in columns missing from TColumns return -1 from
                    // IndexOf and are skipped.
                    if (rowIndex == -1 || columnIndex == -1)
                    {
                        continue;
                    }

                    selected.Add(new AlveTra.PseudoDrawing.Point(columnIndex, rowIndex));

                    if (!UsedColumns.Contains(columnIndex))
                    {
                        UsedColumns.Add(columnIndex);
                    }

                    if (!UsedRows.Contains(rowIndex))
                    {
                        UsedRows.Add(rowIndex);
                    }
                }

                // A quick rectangle test: the number of cells must equal rows times columns.
                // Example: 3 cells spread over 2 rows and 2 columns give 3 ≠ 4, so the result is
                // false. If every cell was skipped, 0 equals 0 and the method returns true with
                // empty lists.
                if (selected.Count != UsedRows.Count * UsedColumns.Count)
                {
                    return false;
                }

                UsedColumns.Sort(cmp);
                UsedRows.Sort(cmp);

                // The grid of flags checks that every row and column pairing is present. This
                // catches a count that matches while a combination is missing.
                bool[,] occupied = new bool[UsedColumns.Count, UsedRows.Count];
                occupied.Initialize();

                foreach (AlveTra.PseudoDrawing.Point p in selected)
                {
                    // Each point is mapped to its position within the sorted lists, not to its raw
                    // grid index.
                    occupied[UsedColumns.IndexOf(p.X), UsedRows.IndexOf(p.Y)] = true;
                }

                foreach (bool b in occupied)
                {
                    if (!b)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception is thrown again as a plain Exception, with the method name
                // prefixed to the original message.
                throw new Exception("GridControl.SelectionOkForCopyToClipboard: " + e.Message);
            }
        }

        public BitMatrix GetSelectedCellsFromGrid()
        {
            // The matrix has a row for every data row and every blank row. Selected columns,
            // selected rows and individual cells are combined into one mask.
            BitMatrix ret = new BitMatrix(this.TRows.Count + this.TRowsEmpty.Count, this.TColumns.Count);
            int rowIndex;
            foreach (TColumn col in this.SelectedColumns)
            {
                // Columns and rows are placed by their own ColumnIndex and RowIndex properties,
                // not by their positions in TColumns or TRows.
                ret.SetColumn(col.ColumnIndex, true);
            }

            foreach (TRow row in this.SelectedRows)
            {
                rowIndex = row.RowIndex;
                ret.SetRow(rowIndex, true);
            }

            foreach (TCell cell in this.SelectedCells)
            {
                rowIndex = cell.PRow.RowIndex;
                ret.Set(rowIndex, cell.PColumn.ColumnIndex, true);
            }

            return ret;
        }

        public bool CopyToClipboardMPP()
        {
            return true;
        }
        #endregion

        public void DeleteTask()
        {
            // if the project selection summary task is selected, do nothing.
            if (this.FocusedCell == null ||
                this.FocusedCell.PRow.Tag == null && this.SelectedItems.Count <= 1)
            {
                // Same guard as the copy methods: there must be a focused cell, and a row without
                // a Tag is accepted only when more than one item is selected.
                return;
            }

            // The whole row should be selected, to delete only whole row.
            if (this.SelectedColumns.Count != 0 && this.SelectedColumns.Count != this.TColumns.Count)
            {
                // Deleting is refused when only some columns are selected, so only whole rows are
                // removed.
                return;
            }

            // The old cell and its indexes are saved before deleting, because the focus is placed
            // again by index once the rows are rebuilt.
            TCell oldFocusedCell = this.FocusedCell;

            int oldColumnIndex = this.TColumns.IndexOf(this.FocusedCell.PColumn);
            // This is a position in TRows, not a visible index, and it is -1 when the focus is on
            // a blank row.
            int oldRowIndex = this.TRows.IndexOf(this.FocusedCell.PRow);

            if (this.SelectedItems.Count > 1)
            {
                this.mView.DeleteTasks(this.SelectedItems.ToArrayList());
            }
            else
            {
                // For a single row, the visible index from GetIndex identifies the task for mView,
                // and -1 cancels the delete.
                int index = this.GetIndex(this.FocusedCell.PRow);

                if (index == -1)
                {
                    return;
                }

                this.mView.DeleteTask(index);
            }

            // AllItems is rebuilt and the screen refreshed before TRows is indexed again, so the
            // old row position is resolved against the new rows.
            this.SetAllItems();

            Global.app.changesWereMade = true;

            this.SelectedCells.Clear();

            // update the screen to account for the new row sizes.
            this.ScreenControlParent.RefreshScreen(true, false);

            TCell nextFocusedCell;
            // Example: the focus was on TRows[4] of 5 rows; after the delete TRows has 4 rows, 4
            // >= 4, so the first blank row in the same column is chosen. Otherwise the same
            // position now holds the row that came after the deleted one.
            if (oldRowIndex >= this.TRows.Count || oldRowIndex == -1)
            {
                nextFocusedCell = this.TRowsEmpty[0].Cells[oldColumnIndex];
            }
            else
            {
                nextFocusedCell = this.TRows[oldRowIndex].Cells[oldColumnIndex];
            }

            this.FocusedCell = null;
            // The saved cell's Selected flag is cleared directly, since SelectedCells was already
            // cleared and this cell object dates from before the refresh.
            oldFocusedCell.Selected = false;

            this.SelectCell(nextFocusedCell, true);
        }

        public void DeleteResource()
        {
            // if the project selection summary task is selected, do nothing.
            if (this.FocusedCell == null ||
                this.FocusedCell.PRow.Tag == null && this.SelectedItems.Count <= 1)
            {
                // Resource version of DeleteTask, with the same guard and the same steps.
                return;
            }

            // The whole row should be selected, to delete only whole row.
            if (this.SelectedColumns.Count != 0 && this.SelectedColumns.Count != this.TColumns.Count)
            {
                return;
            }

            TCell oldFocusedCell = this.FocusedCell;

            int oldColumnIndex = this.TColumns.IndexOf(this.FocusedCell.PColumn);
            int oldRowIndex = this.TRows.IndexOf(this.FocusedCell.PRow);

            if (this.SelectedItems.Count > 1)
            {
                // Several selected resources are deleted through one mView call.
                this.mView.DeleteResources(this.SelectedItems.ToArrayList());
            }
            else
            {
                // A single resource is found by the focused row's visible index, and -1 cancels
                // the delete.
                int index = this.GetIndex(this.FocusedCell.PRow);
                if (index == -1)
                {
                    return;
                }

                this.mView.DeleteResource(index);
            }

            this.SetAllItems();

            Global.app.changesWereMade = true;

            this.SelectedCells.Clear();

            // update the screen to account for the new row sizes.
            this.ScreenControlParent.RefreshScreen(true, false);

            TCell nextFocusedCell;
            // Focus goes to the same TRows position after the delete, or to the first blank row
            // when that position no longer exists or the focus was on a blank row.
            if (oldRowIndex >= this.TRows.Count || oldRowIndex == -1)
            {
                nextFocusedCell = this.TRowsEmpty[0].Cells[oldColumnIndex];
            }
            else
            {
                nextFocusedCell = this.TRows[oldRowIndex].Cells[oldColumnIndex];
            }

            this.FocusedCell = null;
            oldFocusedCell.Selected = false;

            this.SelectCell(nextFocusedCell, true);
        }

        internal bool DeleteItem()
        {
            return true;
        }

        /// <summary>
        /// Return the list of selected rows.
        /// </summary>
        private ArrayList GetSelectedRows()
        {
            // Whole-row selections take precedence. Without them, the distinct rows of the
            // selected cells are collected in selection order.
            ArrayList ret = new ArrayList();

            if (this.SelectedRows.Count > 0)
            {
                ret.AddRange(this.SelectedRows);
            }
            else
            {
                foreach (TCell cell in this.SelectedCells)
                {
                    if (!ret.Contains(cell.PRow))
                    {
                        ret.Add(cell.PRow);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns matrix position of the selected cell (for Gantt cell).
        /// Used for table.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns>The matrix position of the cell.</returns>
        public Size GetCellIndex(TCell cell)
        {
            // Height holds the row's RowIndex and Width the column's ColumnIndex; a null cell
            // gives the default (0,0).
            Size index = new Size();
            if (cell != null)
            {
                index.Height = cell.PRow.RowIndex;
                index.Width = cell.PColumn.ColumnIndex;
            }

            return index;
        }

        /// <summary>
        /// Returns matrix position of the selected cell (for all controls).
        /// Used for scrollable area.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="checkEmpty">Shows if cell is empty or not.</param>
        /// <returns>The matrix position of the cell.</returns>
        public Size GetCellIndex(TCell cell, bool checkEmpty)
        {
            // Computed the same way as the single-argument overload; checkEmpty is not read.
            Size index = new Size();
            if (cell != null)
            {
                index.Height = cell.PRow.RowIndex;
                index.Width = cell.PColumn.ColumnIndex;
            }

            return index;
        }

        private List<TRow> GetVisibleRows(bool includeEmptyRows = true)
        {
            List<TRow> list = new List<TRow>();

            // Visible, non-external data rows come first and blank rows after them. This order
            // defines the row numbers used by CellPosition.
            list.AddRange(this.TRows.Where(r => r.Visible && !r.External).ToList());

            if (includeEmptyRows)
            {
                list.AddRange(this.TRowsEmpty.Where(r => r.Visible && !r.External).ToList());
            }

            return list;
        }

        public CellPosition GetCellPosition(TCell cell)
        {
            int colIndex = 0;
            int rowIndex = 0;
            List<TRow> tmpRows = this.GetVisibleRows();

            if (cell != null)
            {
                // A column or row that cannot be found maps to 0, not -1. For example, a cell on a
                // hidden row gets position row 0.
                colIndex = this.TColumns.IndexOf(cell.PColumn);
                if (colIndex == -1)
                {
                    colIndex = 0;
                }

                rowIndex = tmpRows.IndexOf(cell.PRow);
                if (rowIndex == -1)
                {
                    rowIndex = 0;
                }
            }

            return new CellPosition(colIndex, rowIndex);
        }

        /// <summary>
        /// Return the TCell object for matrix position.
        /// </summary>
        /// <param name="pos">The matrix position of the cell.</param>
        /// <returns>The cell on the matrix position.</returns>
        public TCell GetCellByPosition(CellPosition pos)
        {
            if (pos == null)
            {
                return null;
            }

            TCell cell = null;

            TRow row = null;
            List<TRow> tmprows = this.GetVisibleRows();
            // A row number at or beyond the number of visible rows falls back to the first data
            // row, or to the first blank row when there are no data rows.
            if (pos.Row < tmprows.Count)
            {
                row = tmprows[pos.Row];
            }

            if (row == null)
            {
                // When both lists are empty, indexing TRowsEmpty[0] throws, and the method returns
                // null.
                try
                {
                    row = this.TRows.Count > 0 ? this.TRows[0] : this.TRowsEmpty[0];
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // A column beyond the row's cells gives that row's first cell, not its last; a row
            // with no cells gives null.
            if (pos.Column >= row.Cells.Count && row.Cells.Count > 0)
            {
                cell = row.Cells[0];
            }
            else if (row.Cells.Count == 0)
            {
                cell = null;
            }
            else
            {
                cell = row.Cells[pos.Column];
            }

            return cell;
        }

        /// <summary>
        /// Return the TCell object for matrix position. Used strictly for table.
        /// </summary>
        /// <param name="index">The matrix position of the cell.</param>
        /// <returns>The cell on the matrix position.</returns>
        public TCell SetCellByIndex(Size index)
        {
            TCell cell = null;
            // Size.IsEmpty is true only for (0,0); Width then becomes 1, so (0,0) resolves to the
            // second cell of row 0. Size is a struct, so these changes affect only the local copy.
            if (index.IsEmpty)
            {
                index.Width = 1;
            }

            // A height of -1 means the last data row. Example: with 10 data rows, row 9 is chosen.
            if (index.Height == -1)
            {
                index.Height = this.TRows.Count - 1;
            }

            // Any height outside the data rows, including other negative values, falls back to the
            // first blank row; a width past the row's cells returns null.
            TRow row = index.Height >= this.TRows.Count || index.Height < 0
                ? this.TRowsEmpty[0]
                : this.TRows[index.Height];

            if (index.Width < row.Cells.Count)
            {
                cell = row.Cells[index.Width];
            }

            return cell;
        }

        /// <summary>
        /// Return the TCell object for matrix position. Used for non-table objects.
        /// </summary>
        /// <param name="index">The matrix position of the cell.</param>
        /// <param name="setEmpty">Ensures that the cell will be empty.</param>
        /// <returns>The empty cell on the matrix position.</returns>
        public TCell SetCellByIndex(Size index, bool setEmpty)
        {
            TCell cell = null;
            if (index.IsEmpty)
            {
                index.Width = 1;
            }

            if (index.Height == -1)
            {
                index.Height = this.TRows.Count - 1;
            }

            // Unlike the first overload, heights past the data rows map into TRowsEmpty by offset.
            // Example: with 10 data rows and 3 blank rows, height 11 gives TRowsEmpty[1], and
            // height 13 gives 3, which is not below 3, so TRowsEmpty[0]. setEmpty is not read.
            TRow row = index.Height < 0
                ? this.TRowsEmpty[0]
                : index.Height >= this.TRows.Count
                    ? index.Height - this.TRows.Count < this.TRowsEmpty.Count
                        ? this.TRowsEmpty[index.Height - this.TRows.Count]
                        : this.TRowsEmpty[0]
                    : this.TRows[index.Height];

            if (index.Width < row.Cells.Count)
            {
                cell = row.Cells[index.Width];
            }

            return cell;
        }

        /// <summary>
        /// Insert Task methods
        /// </summary>
        public void InsertTask(bool blank = false)
        {
            if (this.FocusedCell == null)
            {
                return;
            }

            // With whole rows selected, a block with as many tasks as there are distinct selected
            // rows is inserted above the topmost one.
            if (this.SelectedRows != null && this.SelectedRows.Count > 0)
            {
                int oldColumnIndex = this.TColumns.IndexOf(this.FocusedCell.PColumn);
                ArrayList list = new ArrayList();
                List<int> visList = new List<int>();
                foreach (TRow row in this.SelectedRows)
                {
                    // Both lists receive the same visible indexes, and duplicates are dropped
                    // through list.Contains.
                    int rowIndex = this.GetIndex(row);
                    if (!list.Contains(rowIndex))
                    {
                        list.Add(rowIndex);
                        visList.Add(rowIndex);
                    }
                }

                if (list.Count == 0)
                {
                    return;
                }
                
                // After sorting, element 0 is the topmost row. Example: selected visible rows 7, 3
                // and 5 give topRow 3 and a count of 3, so three tasks are inserted at index 3.
                list.Sort();
                visList.Sort();

                int topRow = (int)list[0];

                // Inserting above visible index 0 is refused when the project summary task is
                // shown and the first row holds it, or when there is no project task. A localized
                // message is shown in that case.
                if (topRow == 0 && this.mFile.ProjectHeader.ShowProjectSummaryTask && this.TRows[0].Tag != null)
                {
                    if (this.TRows[0].Tag == this.mFile.ProjectTask || null == this.mFile.ProjectTask)
                    {
                        this.ShowMessageBox?.Invoke(
                            this.mFile.Lang.ValueForKeyNewLine("kInsert_Above_Error"),
                            Global.ProductName);
                        
                        return;
                    }
                }

                if (this.IsCollaborative)
                {
                    if (visList.Count != 0)
                    {
                        int topIndex = visList[0];
                        // In collaborative mode the insert goes to CollaborationManager and the
                        // method returns without refreshing or refocusing the local grid.
                        CollaborationManager.Instance.AddTaskAbove(topIndex, list.Count, blank);
                        return;
                    }

                    CollaborationManager.Instance.InsertTask(this.GetCollaborationViewModel(null), topRow, !blank);
                    return;
                }

                // Only the local path changes the data directly, marks the file as changed and
                // rebuilds the grid.
                this.mView.InsertTasks(topRow, list.Count, blank);

                Global.app.changesWereMade = true;

                this.SetAllItems();

                this.SelectedCells.Clear();
                this.ScreenControlParent.RefreshScreen(true, false);

                // Set focus on the first row of the new block, in the previously focused column
                TCell oldFC;
                if (topRow < 0)
                {
                    oldFC = this.TRows[this.TRows.Count - 1].Cells[oldColumnIndex];
                }
                else
                {
                    // GetIndexForVisibleIndex turns the visible index back into a TRows position,
                    // so focus lands on the first row of the new block.
                    oldFC = this.TRows[this.GetIndexForVisibleIndex(topRow)].Cells[oldColumnIndex];
                }

                this.FocusedCell = null;
                this.SelectCell(oldFC, true);
            }
            else
            {
                if (this.FocusedCell == null)
                {
                    return;
                }

                TCell oldFC = this.FocusedCell;
                int index;

                int oldColumnIndex = this.TColumns.IndexOf(this.FocusedCell.PColumn);
                // oldRowIndex is a TRows position and is -1 on a blank row; index is the visible
                // index that mView works with.
                int oldRowIndex = this.TRows.IndexOf(this.FocusedCell.PRow);
                index = this.GetIndex(this.FocusedCell.PRow);

                // Same project-summary rule as the block insert: nothing is inserted above the
                // project summary row.
                if (index == 0 && this.mFile.ProjectHeader.ShowProjectSummaryTask && this.FocusedCell.PRow.Tag != null)
                {
                    if (this.FocusedCell.PRow.Tag == this.mFile.ProjectTask || null == this.mFile.ProjectTask)
                    {
                        this.ShowMessageBox?.Invoke(
                            this.mFile.Lang.ValueForKeyNewLine("kInsert_Above_Error"),
                            Global.ProductName);
                        return;
                    }
                }

                if (this.IsCollaborative)
                {
                    CollaborationManager.Instance.InsertTask(this.GetCollaborationViewModel(null), index, !blank);
                    return;
                }

                Task newTask = null;
                // If the nearest visible row above is a subproject task, or an expanded
                // subproject, the new task becomes its subtask instead of being inserted at index.
                TRow aboveRow = this.GetAboveRow(this.FocusedCell.PRow);
                if (aboveRow != null && aboveRow.Tag != null && aboveRow.Tag is Task)
                {
                    Task taskToAddUnder = (Task)aboveRow.Tag;
                    if (taskToAddUnder.IsSubprojectTask
                        || (taskToAddUnder.IsSubproject && !taskToAddUnder.Collapsed))
                    {
                        newTask = this.mView.InsertSubTask(taskToAddUnder, false);
                    }
                }

                if (null == newTask)
                {
                    // Otherwise the task is inserted at the focused row's visible index, pushing
                    // that row down.
                    newTask = this.mView.InsertTask(index, null);
                }

                if (null == newTask)
                {
                    // When no task was created, the method stops before the grid is rebuilt or the
                    // file is marked as changed.
                    return;
                }

                this.SetAllItems();

                // A non-blank insert gets a placeholder name; a blank insert leaves the name
                // empty.
                if (!blank)
                {
                    newTask.SetField(
                        (int)Task.MyFields.Name,
                        "<New Task>",
                        true,
                        false,
                        null,
                        false,
                        false);
                }

                Global.app.changesWereMade = true;

                this.SelectedCells.Clear();
                this.ScreenControlParent.RefreshScreen(true, false);

                // Set focus on the new row, in the previously focused column
                TCell oldFC2;
                // When the focus was on a blank row, it moves to the last data row; otherwise it
                // keeps the same TRows position.
                if (oldRowIndex < 0)
                {
                    oldFC2 = this.TRows[this.TRows.Count - 1].Cells[oldColumnIndex];
                }
                else
                {
                    oldFC2 = this.TRows[oldRowIndex].Cells[oldColumnIndex];
                }

                this.FocusedCell = null;
                // The old cell object is deselected by hand, because SelectedCells was cleared
                // before the refresh and the cell dates from before it.
                oldFC.Selected = false;

                this.SelectCell(oldFC2, true);
            }
        }

        public void InsertSummaryTask()
        {
            if (this.FocusedCell == null)
            {
                return;
            }

            bool isEmpty = false;
            int oldColumnIndex = this.TColumns.IndexOf(this.FocusedCell.PColumn);
            int oldRowIndex = this.TRows.IndexOf(this.FocusedCell.PRow);
            // A row counts as blank when it is not in TRows or its task reports IsNull. For such a
            // row, oldRowIndex is replaced by its position in TRowsEmpty.
            if (oldRowIndex < 0 || ((Task)this.FocusedCell.PRow.Tag).IsNull)
            {
                if (Global.IsTablet)
                {
                    this.SelectAll(false);
                }

                oldRowIndex = this.TRowsEmpty.IndexOf(this.FocusedCell.PRow);
                isEmpty = true;
            }

            // Selecting the whole focused row makes InsertTask take its row-selection branch,
            // which inserts one task above that row and focuses it.
            this.SelectRow(this.FocusedCell.PRow, true);

            int allTasksCount = this.ScreenControlParent.AllTasks.Count;

            this.InsertTask();

            int taskNumber = this.ScreenControlParent.AllTasks.Count;
            // Success is detected by comparing task counts. Example: 20 tasks before and 20 after
            // means InsertTask refused or created nothing, so the method stops.
            if (allTasksCount == taskNumber)
            {
                return;
            }

            ((Task)this.FocusedCell.PRow.Tag).SetField(
                (int)Task.MyFields.Name,
                "<New Summary Task>",
                true,
                false,
                null,
                false,
                false);

            // After InsertTask, the focused row holds the new task, which is named as the summary.
            // NextRow gives the row that was focused before, whose task becomes the child.
            // Example: task B at visible index 4; new task N goes to 4 and B moves to 5; B is then
            // indented under N.
            TCell newCell = this.NextRow(this.FocusedCell);
            this.SelectCell(newCell, true);

            Task newTask = !isEmpty ? (Task)newCell.PRow.Tag : null;

            // On a blank row there is no existing task below to become the child, so a second
            // InsertTask creates one, and the newly focused task is used instead.
            if (isEmpty)
            {
                this.InsertTask();
                newTask = (Task)this.FocusedCell.PRow.Tag;
            }

            List<Task> tasks = new List<Task> { newTask };
            // Indenting the child by one level is what makes the new task a summary over it.
            this.mView.IndentTasks(tasks, 1);

            TCell oldFC = this.FocusedCell;
            this.SelectedCells.Clear();
            this.ScreenControlParent.RefreshScreen(true, false);

            // Set focus on the new row, in the previously focused column
            TCell oldFC2;
            // Focus is restored to the original row position in the previously focused column.
            if (oldRowIndex < 0)
            {
                oldFC2 = this.TRows[this.TRows.Count - 1].Cells[oldColumnIndex];
            }
            else
            {
                oldFC2 = this.TRows[oldRowIndex].Cells[oldColumnIndex];                                                               
            }

            this.FocusedCell = null;
            oldFC.Selected = false;

            this.SelectCell(oldFC2, true);
        }

        public Task InsertMilestone()
        {
            if (this.FocusedCell == null)
            {
                return null;
            }

            int oldColumnIndex = this.TColumns.IndexOf(this.FocusedCell.PColumn);
            int oldRowIndex = this.TRows.IndexOf(this.FocusedCell.PRow);

            // As in InsertSummaryTask, the row is selected so that InsertTask inserts one task
            // above it and focuses the new row.
            this.SelectRow(this.FocusedCell.PRow, true);

            int allTasksCount = this.ScreenControlParent.AllTasks.Count;

            this.InsertTask();

            int taskNumber = this.ScreenControlParent.AllTasks.Count;
            // Returns null when the task count did not change, meaning no milestone was created.
            if (allTasksCount == taskNumber)
            {
                return null;
            }

            // After InsertTask, FocusedCell sits on the new row, so its Tag is the new task.
            Task newTask = (Task)this.FocusedCell.PRow.Tag;

            newTask.SetField(
                (int)Task.MyFields.Name,
                "<New Milestone Task>",
                true,
                false,
                null,
                false,
                false);

            // The start date is set from the project header's start date, written as a long date
            // string, and the duration fields are set to zero.
            newTask.SetField(
                (int)Task.MyFields.StartDate,
                this.mFile.ProjectHeader.StartDate.ToLongDateString(),
                true,
                false,
                null,
                false,
                false);

            newTask.SetField(
                (int)Task.MyFields.Duration,
                "0 day?",
                true,
                false,
                null,
                false,
                false);

            newTask.SetField(
                (int)Task.MyFields.BaseDuration,
                "0",
                true,
                false,
                null,
                false,
                false);

            // The Milestone field is replaced with a new MPPBool built from "true", and its Bool
            // is also set to true.
            newTask.Milestone = new MPPBool(this.mFile, "true");
            newTask.Milestone.Bool = true;

            TCell oldFC = this.FocusedCell;
            this.SelectedCells.Clear();
            this.ScreenControlParent.RefreshScreen(true, false);

            // Set focus on the new row, in the previously focused column
            TCell oldFC2;
            if (oldRowIndex < 0)
            {
                oldFC2 = this.TRows[this.TRows.Count - 1].Cells[oldColumnIndex];
            }
            else
            {
                oldFC2 = this.TRows[oldRowIndex].Cells[oldColumnIndex];
            }

            this.FocusedCell = null;
            oldFC.Selected = false;

            this.SelectCell(oldFC2, true);

            // Focus is restored by the saved row and column before the new task is returned.
            return newTask;
        }

        /// <summary>
        ///  Return index of the row visible in view.
        /// </summary>
        /// <param name="row">The row in the grid.</param>
        /// <returns>Index of the row.</returns>
        public int GetIndex(TRow row)
        {
            int index = -1;
            if (row == null)
            {
                return index;
            }

            // A row without a Tag is treated as blank: its visible index is its position in
            // TRowsEmpty plus the number of visible data rows. Example: with 8 visible data rows,
            // TRowsEmpty[2] gives 10.
            if (row.Tag == null)
            {
                index = this.TRowsEmpty.IndexOf(row);
                index += this.GetVisibleRowsCount();
            }
            else
            {
                // Data rows are converted from their TRows position to a visible index, which
                // skips hidden rows.
                index = this.GetVisibleIndexForIndex(this.TRows.IndexOf(row));
            }

            return index;
        }

        public TRow GetAboveRow(TRow row)
        {
            TRow otherRow = null;

            if (row == null)
            {
                return otherRow;
            }

            // Returns the last visible row before the given one. For a row not in TRows, such as a
            // blank row, the loop never breaks and the result is the last visible data row.
            foreach (TRow r in this.TRows)
            {
                if (r == row)
                {
                    break;
                }

                if (r.Visible)
                {
                    otherRow = r;
                }
            }

            return otherRow;
        }

        public void SetAllItems()
        {
            // AllItems is cleared and refilled after every change made through mView. For tasks,
            // SetAllTasks runs first so that AllTasks is current before it is copied.
            bool isTask = this.mView.ItemsType == ClassType.Task;
            this.AllItems.Clear();

            if (isTask)
            {
                this.ScreenControlParent.SetAllTasks();
                this.AllItems.AddRange(this.ScreenControlParent.AllTasks);
            }
            else
            {
                this.AllItems.AddRange(this.mView.AllResources);
            }
        }

        public Task InsertSubprojectTask()
        {
            Task newTask = null;

            if (this.FocusedCell == null)
            {
                // If nothing is focused, SetFocusCell is given a chance to choose a cell; with
                // still nothing focused, null is returned.
                this.SetFocusCell();
            }

            if (this.FocusedCell == null)
            {
                return newTask;
            }

            TCell oldFC = this.FocusedCell;

            int index = 0;
            int oldColumnIndex = this.TColumns.IndexOf(this.FocusedCell.PColumn);
            int oldRowIndex = this.TRows.IndexOf(this.FocusedCell.PRow);
            index = this.GetIndex(this.FocusedCell.PRow);

            // Same project-summary rule as InsertTask, but it returns null without a message.
            if (index == 0 && this.mFile.ProjectHeader.ShowProjectSummaryTask && this.FocusedCell.PRow.Tag != null)
            {
                if (this.FocusedCell.PRow.Tag == this.mFile.ProjectTask || null == this.mFile.ProjectTask)
                {
                    return newTask;
                }
            }

            // Unlike InsertTask, there is no collaborative path, no subtask handling, and no
            // refresh or refocus; the caller gets the created task or null.
            newTask = this.mView.InsertTask(index, null);

            if (null == newTask)
            {
                return newTask;
            }

            newTask.SetField(
                (int)Task.MyFields.Name,
                "<New Task>",
                true,
                false,
                null,
                false,
                false);

            this.SetAllItems();
            Global.app.changesWereMade = true;
            return newTask;
        }

        public int InsertRecurringTask(
            ArrayList taskDates,
            RecurringTask recurringInfo,
            string duration,
            bool shouldDeleteTask)
        {
            if (this.FocusedCell == null)
            {
                return -1;
            }

            TCell oldFC = this.FocusedCell;

            int index;
            int oldColumnIndex = this.TColumns.IndexOf(this.FocusedCell.PColumn);
            int oldRowIndex = this.TRows.IndexOf(this.FocusedCell.PRow);
            Task activeTask = null;

            // The active task is read before DeleteTask runs, so it can still be passed to the
            // summary insert. The cell and indexes saved above also date from before the delete.
            if (shouldDeleteTask)
            {
                activeTask = this.GetActiveTask();
                this.DeleteTask();
            }
            
            // DeleteTask refocuses the row now at the old position, so the index is read after the
            // delete.
            index = this.GetIndex(this.FocusedCell.PRow);
            // The post-increment puts the summary at index and the subtasks directly below it.
            // Example: index 6 places the summary at 6 and the subtasks from 7. With no dates,
            // only the summary is inserted.
            Task summaryTask = this.mView.InsertRecurringSummaryTask(index++, recurringInfo, activeTask);

            if (taskDates.Count > 0)
            {
                this.InsertRecurringSubTasks(summaryTask, index, taskDates, recurringInfo, duration, 0);
            }

            this.SetAllItems();
            Global.app.changesWereMade = true;
            this.SelectedCells.Clear();
            this.ScreenControlParent.RefreshScreen(true, false);

            // Set focus on the new row, in the previously focused column
            TCell oldFC2;
            // When the focus was on a blank row, it moves to the last data row; otherwise it stays
            // at the old TRows position.
            if (oldRowIndex < 0)
            {
                oldFC2 = this.TRows[this.TRows.Count - 1].Cells[oldColumnIndex];
            }
            else
            {
                oldFC2 = this.TRows[oldRowIndex].Cells[oldColumnIndex];
            }

            this.FocusedCell = null;
            oldFC.Selected = false;

            this.SelectCell(oldFC2, true);

            // Returns the TRows position of the refocused row, which is -1 if that row is not a
            // data row.
            return this.TRows.IndexOf(this.FocusedCell.PRow);
        }

        public void InsertRecurringSubTasks(Task summaryTask, int rowIndex, ArrayList taskDates, RecurringTask recurringInfo, string duration, int nameOffset = 0)
        {
            // Passes straight through to mView; nameOffset defaults to 0.
            this.mView.InsertRecurringSubTasks(summaryTask, rowIndex, taskDates, recurringInfo, duration, nameOffset);
        }

        #region Auxiliary class

        #region CelPosition

        /// <summary>
        /// Represents the cell position in the grid object.
        /// </summary>
        public class CellPosition
        {
            #region Constructors

            /// <summary>
            /// Column and Row are get-only, so a position is fixed once created. Row counts rows in
            /// GetVisibleRows order, with visible data rows before visible blank rows, as produced
            /// by GetCellPosition and read by GetCellByPosition.
            /// </summary>
            public CellPosition(int column, int row)
            {
                this.Column = column;
                this.Row = row;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets the Column index.
            /// </summary>
            /// <value>
            /// The column.
            /// </value>
            public int Column { get; }

            /// <summary>
            /// Gets the Row index.
            /// </summary>
            /// <value>
            /// The row.
            /// </value>
            public int Row { get; }

            #endregion
        }

        #endregion
        #endregion
    }


}
