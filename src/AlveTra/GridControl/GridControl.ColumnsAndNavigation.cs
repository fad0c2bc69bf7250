/*
 * Lets a grid of task or resource rows indent the selected tasks, hide, insert and reformat
 * columns, rebuild its rows, move between cells and rows, scroll a cell into view, pass on
 * selection changes and export itself as text. Column edits keep several structures aligned by
 * column position: TColumns, each row's Cells in TRows and TRowsEmpty, and TRowEmpty. Each edit
 * then updates the horizontal scroll range and refreshes the active screen between SaveSelection
 * and RestoreSelection. Inserting takes two calls: InsertColumn stores the target in
 * indexOldColumn and oldColumnGlobal, and AfterInsertColumnDefition reads and clears them. The
 * navigation helpers skip zero-width columns and hidden rows, and move on from TRows into
 * TRowsEmpty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Mpp.UndoRedo;
using AlveTra.Screens;
using AlveTra.PseudoDrawing;
using AlveTra.Collaborative_Gantt_Chart;

namespace AlveTra.GridControl
{
    public partial class GridControl : UserControl, IDisposable
    {

        #region RefreshRows


        /// <summary>
        /// Does nothing unless Global.HPPMode is set. When more than one row is selected, it
        /// indents the Task of each selected row; otherwise it indents only the focused cell's
        /// task. In collaborative mode the task UniqueIDs go to CollaborationManager instead of
        /// mView.IndentTasks, and changesWereMade is not set here. Every return path after the flag
        /// is raised calls RestoreSelection and clears m_IsInIndentOutdent.
        /// </summary>
        public void IndentSelected(int levels = 1)
        {
            if (!Global.HPPMode)
                return;

            // Stays true until the matching reset on whichever return path is taken below.
            m_IsInIndentOutdent = true;
            SaveSelection();
            var list = GetSelectedRows();
            if (list.Count > 1)
            {
                // Only rows whose Tag is a Task are collected. Other selected rows are ignored.
                var tasks = new List<Task>();
                foreach (TRow r in list)
                {
                    if (r.Tag is Task)
                        tasks.Add((Task)r.Tag);
                }
                // In the multi-row branch the collaborative call comes before the project-summary
                // check, so that check applies only to the local path.
                if (IsCollaborative)
                {
                    CollaborationManager.Instance.Indent(tasks.Select(t => t.UniqueID).ToList());
                }
                else
                {
                    if (mFile.ProjectHeader.ShowProjectSummaryTask)
                    {
                        // When the project summary row is shown, the request is refused if the
                        // summary task is among the selection or the file has no project task. A
                        // message is shown and nothing is indented.
                        if (tasks.Contains(mFile.ProjectTask) || mFile.ProjectTask == null)
                        {
                            ShowMessageBox?.Invoke(mFile.Lang.ValueForKeyNewLine("kIndentOutdent_ProjectSummary_Error"), Global.ProductName);
                            RestoreSelection();
                            m_IsInIndentOutdent = false;
                            return;
                        }
                    }

                    // The bool result of IndentTasks controls both the refresh and the dirty flag,
                    // so an indent that changes nothing leaves the file unmarked.
                    if (mView.IndentTasks(tasks, levels))
                    {
                        Global.app.changesWereMade = true;
                        ScreenControlParent.RefreshScreen(true, false);
                    }
                }
            }
            else
            {
                // The single-row path works from FocusedCell, not from the selection list. With no
                // focused cell there is nothing to indent.
                if (FocusedCell == null)
                {
                    RestoreSelection();
                    m_IsInIndentOutdent = false;
                    return;
                }
                // The direct cast expects the focused row's Tag to be either a Task or null.
                var t = (Task)FocusedCell.PRow.Tag;
                if (t == null)
                {
                    RestoreSelection();
                    m_IsInIndentOutdent = false;
                    return;
                }
                if (mFile.ProjectHeader.ShowProjectSummaryTask)
                {
                    if (t == mFile.ProjectTask || mFile.ProjectTask == null)
                    {
                        ShowMessageBox?.Invoke(mFile.Lang.ValueForKeyNewLine("kIndentOutdent_ProjectSummary_Error"), Global.ProductName);
                        RestoreSelection();
                        m_IsInIndentOutdent = false;
                        return;
                    }
                }

                if (IsCollaborative)
                {
                    CollaborationManager.Instance.Indent(new List<int>() { t.UniqueID });
                }
                else if (mView.IndentTasks(new List<Task>() { t }, levels))
                {
                    ScreenControlParent.RefreshScreen(true, false);
                    Global.app.changesWereMade = true;
                }
            }
            RestoreSelection();
            m_IsInIndentOutdent = false;
        }

        /// <summary>
        /// Returns true only when the project summary row is shown and the focused task is the
        /// project task, or the file has no project task. It returns false when nothing is focused,
        /// when the focused row has no tag, or when the summary row is hidden.
        /// </summary>
        public bool SummaryTaskSelected()
        {
            if (FocusedCell != null)
            {
                var t = (Task)FocusedCell.PRow.Tag;
                if (t == null)
                    return false;
                if (mFile.ProjectHeader.ShowProjectSummaryTask)
                {
                    if (t == mFile.ProjectTask || mFile.ProjectTask == null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Hiding is offered only when the focused cell's column is selected and the grid has more
        /// than two columns.
        /// </summary>
        public bool HideState()
        {
            return FocusedCell != null && FocusedCell.PColumn.Selected && TColumns.Count > 2;
        }
        /// <summary>
        /// Removes the selected columns, or the focused cell's column when none is selected. For
        /// each one it also removes the cell at that position from every row. It registers an undo
        /// action first, then moves the selection to a neighbouring column, shrinks the scroll
        /// range and refreshes the screen.
        /// </summary>
        public void HideColumn()
        {
            // Refuses when every non-fixed column is selected, so at least one non-fixed column
            // remains.
            if (AllNonFixedColumnsSelected)
            {
                return;
            }

            // The anchor is the focused cell's column, or else the first selected column. It is
            // used later to choose which column to select after the removal.
            var index = -1;
            if (FocusedCell != null)
            {
                index = TColumns.IndexOf(FocusedCell.PColumn);
            }
            else
            {
                var i = 0;
                foreach (TColumn c in TColumns.GetList())
                {
                    if (c.Selected)
                    {
                        index = i;
                        break;
                    }
                    i++;
                }
            }

            if (index < 0 || index >= TColumns.Count) return;

            // Even when a selected column was found, nothing is removed without a focused cell,
            // because the fallback below reads FocusedCell.PColumn.
            if (FocusedCell == null) return;

            // In the upper view, with auto filter or the task update configurator active, the
            // anchor column's header filter button is disposed. This happens before the
            // fixed-column check below.
            if (Global.app.activeView == Global.app.upperView)
            {
                if (mFile.AutoFilterActive || InTaskUpdateConfigurator)
                    if (TColumns[index].RightButton != null) TColumns[index].RightButton.Dispose();
            }
            // If any selected column is fixed, the whole hide is cancelled.
            if (SelectedColumns.Any(c => c.Fixed))
                return;

            mFile.undoManager.RegisterAction(ActionType.RemoveColumn, null, ClassType.None);

            List<TColumn> selColumns;

            if (SelectedColumns.Count > 0)
                selColumns = SelectedColumns.ToList();
            else
            {
                selColumns = new List<TColumn>();
                selColumns.Add(FocusedCell.PColumn);
            }

            // The position is looked up again for each column because each removal shifts the
            // later columns. Example: selected columns at 3 and 5. After 3 is removed, the second
            // one sits at 4, and IndexOf returns 4.
            foreach (var col in selColumns)
            {
                var indexOfColumn = TColumns.IndexOf(col);

                foreach (TRow r in TRows.GetList())
                    r.Cells.RemoveAt(indexOfColumn);

                foreach (TRow r in TRowsEmpty.GetList())
                    r.Cells.RemoveAt(indexOfColumn);


                TColumns.RemoveAt(indexOfColumn);
                // TRowEmpty loses its cell here only when it is not already in TRowsEmpty, which
                // has just been handled. Otherwise it would lose two cells for one column.
                if (!TRowsEmpty.Contains(TRowEmpty))
                    TRowEmpty.Cells.RemoveAt(indexOfColumn);
            }

            UpdateRowIndexes(TRows);
            UpdateColumnIndexes();

            // The column that now occupies the removed position is selected. Example: removing
            // column 4 of 6 selects the former column 5, now at 4. KeyShift is cleared during the
            // call so the selection is replaced rather than extended, then restored.
            if (index < TColumns.Count)
            {
                var tmp = KeyShift;
                KeyShift = false;
                SelectColumn(TColumns[index], true);
                KeyShift = tmp;
            }
            else if (index - 1 < TColumns.Count && index - 1 >= 0)
            {
                var tmp = KeyShift;
                KeyShift = false;
                SelectColumn(TColumns[index - 1], true);
                KeyShift = tmp;
            }
            else if (TColumns.Count > 1)
            {
                if (TColumns[1].Cells.Count > 1)
                    SelectCell(TColumns[1].Cells[1], true);
                Invalidate(true);
            }

            // Applies only while the range is wider than the number of removed columns. Both Value
            // and Maximum go down by that number. Example: Minimum 0, Maximum 10, Value 6, two
            // columns removed gives Value 4 and Maximum 8.
            if (hScrollBar.Minimum < hScrollBar.Maximum - selColumns.Count)
            {
                hScrollBar.RaiseEvents = true;
                hScrollBar.Value = Math.Max(hScrollBar.Minimum, hScrollBar.Value - selColumns.Count);
                hScrollBar.Maximum -= selColumns.Count;
            }

            #region refresh
            // The selection is saved and restored around the refresh so that it survives the
            // rebuild.
            SaveSelection();
            Global.app.activeView.RefreshScreen(true, true);
            RestoreSelection();
            #endregion

            Global.app.changesWereMade = true;
            cellstart = FocusedCell;
            Invalidate(true);
            // With a split window, the opposite pane's table is refreshed too: the upper pane when
            // this grid is the lower one, and the lower pane otherwise.
            if (Global.app.IsWindowSplit)
            {
                if (ScreenControlParent.IsLower)
                    Global.app.upperView.RefreshTable();
                else
                    Global.app.lowerView.RefreshTable();
            }
        }

        /// <summary>
        /// Compares TColumns with mTable.Columns. A different count, or a different FieldType at
        /// any position, triggers a full Init; otherwise only ApplyOptions runs. While scanning,
        /// titles and ColumnIndex are refreshed for each position up to and including the first
        /// mismatch.
        /// </summary>
        public void RefreshColumns()
        {
            var changed = false;
            if (TColumns.Count != mTable.Columns.Count)
                changed = true;
            else
            {
                for (var index = 0; index < TColumns.Count; ++index)
                {
                    TColumns[index].SetTitle();
                    TColumns[index].ColumnIndex = index;
                    if (TColumns[index].FieldType != ((Column)mTable.Columns[index]).FieldType)
                    {
                        changed = true;
                        break;
                    }
                }
            }
            if (changed)
                Init(mFile, mView, AllItems);
            else
                ApplyOptions();
        }

        /// <summary>
        /// With newItems true, the whole TRows collection is rebuilt from AllItems. With false,
        /// only the cell text of rows that have a Tag is re-read.
        /// </summary>
        public void RefreshItems(bool newItems, bool preserveFocus = false)
        {
            if (newItems)
            {
                // The focused position is captured as an index pair before the rebuild, because
                // the cell objects are replaced. SetCellByIndex maps that pair onto the new rows.
                Size cellPos = Size.Empty;
                SelectAll(false);

                if (preserveFocus)
                    cellPos = this.GetCellIndex(FocusedCell, true);

                foreach (TColumn col in TColumns)
                {
                    col.Refresh();

                    // In collaborative mode the columns' cell lists are cleared and the old TRows
                    // is not disposed. Otherwise the old rows are disposed before being replaced.
                    if (this.IsCollaborative)
                        col.Cells.Clear();
                }

                if (!this.IsCollaborative && TRows != null)
                    TRows.Dispose();

                // Without a file, the project summary row flag defaults to true.
                TRows = new TRowsCollection(this, AllItems, TColumns, mFile != null ? mFile.ProjectHeader.ShowProjectSummaryTask : true, mView.ScreenType);
                if (preserveFocus)
                {
                    TCell cell = SetCellByIndex(cellPos, true);
                    if (cell != null)
                        SelectCell(cell, true);
                }

                // If the rebuilt focus cell does not report itself as focused, SetFocusCell is
                // called to focus it.
                if (FocusedCell != null && !FocusedCell.Focused)
                    SetFocusCell();
            }
            else
            {
                foreach (TRow row in TRows)
                {
                    if (row.Tag != null)
                    {
                        foreach (TCell cell in row.Cells)
                        {
                            cell.RefreshText();
                        }
                    }
                }
            }

            this.Invalidate(true);
        }

        /// <summary>
        /// After undo or redo, AllStyle is replaced with a new TextStyle before the cells recompute
        /// their styles. Only the cells in TRowsEmpty are updated.
        /// </summary>
        public void UpdateEmptyCellsStyle(bool isUndoRedo = false)
        {
            // we have to update the text styles
            if (isUndoRedo)
                TextStyles.AllStyle = new TextStyle();
            foreach (TRow row in TRowsEmpty)
                foreach (TCell cell in row.Cells)
                    cell.UpdateStyle();
        }

        /// <summary>
        /// The owning screen. Refreshes, scrolling, highlight and selection events go through it.
        /// </summary>
        public ScreenControl ScreenControlParent
        {
            get;
            set;
        }

        #endregion RefreshRows


        #region Column operations
        /// <summary>
        /// Finds the target position the same way HideColumn does, then opens the column definition
        /// dialog in insert mode. The position and column are stored whatever the dialog returns.
        /// Only a true result continues, and if no handler is attached the result is null and
        /// nothing is inserted.
        /// </summary>
        public void InsertColumn()
        {
            // Insert before left selected column or before current Cell column.
            var index = -1;
            if (FocusedCell != null)
            {
                index = TColumns.IndexOf(FocusedCell.PColumn);
            }
            else
            {
                var i = 0;
                foreach (TColumn c in TColumns.GetList())
                {
                    if (c.Selected)
                    {
                        index = i;
                        break;
                    }
                    i++;
                }
            }
            if (index < 0 || index >= TColumns.Count)
                return;


            var column = TColumns[index]; // column before inserted, in order to display unknow fields behind selected columns

            //  Get fields for new column
            var dlgResult = ShowColumnDefinition?.Invoke(index, true); // true = insert column
            indexOldColumn = index;
            oldColumnGlobal = column;
            if (dlgResult.HasValue && dlgResult.Value == true)
                AfterInsertColumnDefition();
        }

        /// <summary>
        /// Needs indexOldColumn and oldColumnGlobal to be set, and returns at once when they are
        /// unset. It reads the new table column at mTable.Columns[index]. In the upper view it adds
        /// an auto-filter entry for that field type if there is none. It then inserts a TColumn and
        /// gives every row a cell for it.
        /// </summary>
        public void AfterInsertColumnDefition()
        {
            if (indexOldColumn == -1 || oldColumnGlobal == null)
                return;
            var index = indexOldColumn;
            var column = oldColumnGlobal;

            if (Global.app.activeView == Global.app.upperView)
            {
                var c = mTable.Columns[index] as Column;
                if (Global.app.upperView.View.AutoFilter.Columns[c.FieldType] == null)
                {
                    ClassType clt = Global.app.upperView.View.ItemsType;
                    int i = c.FieldType;
                    ColumnAutoFilter cl = new ColumnAutoFilter(mFile, AutoFilterListItemGenericTag.GenericInformationTypes.Normal, i, clt, this.ScreenType);
                    Global.app.upperView.View.AutoFilter.AddColumn(i, cl);
                }
            }


            // Insert column in table.
            TColumn newColumn = new TColumn(this, mTable.Columns[index] as Column, false);
            TColumns.Insert(index, newColumn);

            // In collaborative mode this returns right after the collaboration update, before any
            // cells are created or the stored position fields are cleared.
            if (IsCollaborative)
            {

                CollaborationManager.Instance.UpdateTaskOtherFields(false);
                return;
            }

            var added = true;

            // Each row gets a new cell at index. On the first row only, the new column first
            // receives copies of the cells that come before that row in the neighbouring column's
            // list. Example: if that column lists rows A and B ahead of the first TRows row C, the
            // new column's cells become A, B, C and so on.
            foreach (TRow row in TRows.GetList())
            {
                var cell = new TCell(newColumn, row, row.Tag);
                row.Cells.Insert(index, cell);
                // add cell afterwards to column in order to have cells of new column in right order of rows
                if (added)
                {
                    foreach (TCell c in column.Cells)
                    {
                        if (c.PRow == cell.PRow)
                            break;
                        newColumn.Cells.Add(new TCell(newColumn, c.PRow, c.Tag));
                    }
                }
                newColumn.Cells.Add(cell);
                added = false;
            }

            // The flag is reset so the same leading copy runs again, from the start of the
            // neighbouring column's cells, before the first empty row is added.
            added = true;

            foreach (TRow row in TRowsEmpty.GetList())
            {
                var cell = new TCell(newColumn, row);
                row.Cells.Insert(index, cell);
                // add cell afterwards to column in order to have cells of new column in right order of rows
                if (added)
                {
                    foreach (TCell c in column.Cells)
                    {
                        if (c.PRow == cell.PRow)
                            break;
                        newColumn.Cells.Add(new TCell(newColumn, c.PRow, c.Tag));
                    }
                }
                newColumn.Cells.Add(cell);
                added = false;
            }

            // TRowEmpty gets its cell separately, and the horizontal scroll range grows by one.
            TRowEmpty.Cells.Insert(index, new TCell(newColumn, TRowEmpty));
            hScrollBar.Maximum++;

            Invalidate(true);

            if (Global.app.IsWindowSplit)
            {
                if (ScreenControlParent.IsLower)
                    Global.app.upperView.RefreshTable();
                else
                    Global.app.lowerView.RefreshTable();
            }

            #region refresh
            SaveSelection();
            Global.app.activeView.RefreshScreen(true, true);
            RestoreSelection();
            #endregion

            Global.app.changesWereMade = true;
            indexOldColumn = -1;
            oldColumnGlobal = null;
        }


        /// <summary>
        /// Returns 1000 when the column counts differ, the first position whose FieldType differs
        /// from the table column, or 0 when every position matches.
        /// </summary>
        public int CheckColumnsToBeCorrect()
        {
            if (TColumns.Count != mTable.Columns.Count)
                return 1000;
            for (var index = 0; index < TColumns.Count; ++index)
            {
                if (TColumns[index].FieldType != ((Column)mTable.Columns[index]).FieldType)
                    return index;
            }
            return 0;
        }
        #endregion Column operations


        #region Misc

        public event ChangedEventHandler EditControlChanged;


        /// <summary>
        /// Any exception thrown by the OnFollowLink handler is caught and shown to the user as the
        /// open-link warning.
        /// </summary>
        void FollowLink(string mLink)
        {
            try
            {
                OnFollowLink?.Invoke(mLink);
            }
            catch (Exception)
            {
                ShowMessageBox?.Invoke(msgOpenLinkWarning, Global.ProductName);
            }
        }

        #endregion Misc

        #region Navigation

        /// <summary>
        /// Starts at the column to the right and skips zero-width columns. With ChangeRow false it
        /// returns null at the end of the row. With ChangeRow true it moves to NextRow and takes
        /// that row's first non-zero-width column from position 1 on, so column 0 is skipped.
        /// Example: from position 2, with column 3 at width 0 and column 4 visible, it returns cell
        /// 4.
        /// </summary>
        private TCell NextCell(TCell mCell, bool ChangeRow)
        {
            if (mCell == null)
                return null;

            TCell tNew = null;
            // Despite its name, DefaultRow holds the current cell's column position. It stops the
            // method from returning the same cell.
            var DefaultRow = mCell.PRow.Cells.IndexOf(mCell);

            var mOffset = mCell.PRow.Cells.IndexOf(mCell) + 1;

            if (!ChangeRow)
            {
                DefaultRow = mCell.PRow.Cells.IndexOf(mCell);
                while (mOffset < TColumns.Count && TColumns[mOffset].Width == 0)
                    mOffset++;

                if (mOffset < TColumns.Count && mOffset != DefaultRow)
                    tNew = mCell.PRow.Cells[mOffset];

            }
            else
            {
                DefaultRow = mCell.PRow.Cells.IndexOf(mCell);
                while (mOffset < TColumns.Count && TColumns[mOffset].Width == 0)
                    mOffset++;

                if (mOffset < TColumns.Count && mOffset != DefaultRow)
                    tNew = mCell.PRow.Cells[mOffset];
                else
                {
                    // go to the next row, first cell
                    mCell = NextRow(mCell);
                    if (mCell != null)
                    {
                        mOffset = 1;
                        while (mOffset < TColumns.Count && TColumns[mOffset].Width == 0)
                            mOffset++;

                        if (mOffset < TColumns.Count)
                            tNew = mCell.PRow.Cells[mOffset];
                    }
                }


            }

            return tNew;
        }

        /// <summary>
        /// Scans left, skipping zero-width columns, but never returns column 0 because the loop and
        /// the check stop above it. With ChangeRow true it returns null.
        /// </summary>
        private TCell PreviousCell(TCell mCell, bool ChangeRow)
        {
            TCell tNew = null;
            if (mCell == null)
                return tNew;

            var DefaultRow = mCell.PRow.Cells.IndexOf(mCell);
            var mOffset = mCell.PRow.Cells.IndexOf(mCell) - 1;

            if (!ChangeRow)
            {
                DefaultRow = mCell.PRow.Cells.IndexOf(mCell);
                while (mOffset > 0 && TColumns[mOffset].Width == 0)
                    mOffset--;

                if (mOffset > 0 && mOffset != DefaultRow)
                    tNew = mCell.PRow.Cells[mOffset];

            }

            return tNew;
        }

        /// <summary>
        /// Returns the cell at the same column position in the next visible row of TRows, or null
        /// when there is none. Past the last visible row it continues to the first row of
        /// TRowsEmpty. From an empty row it moves to the next empty row.
        /// </summary>
        private TCell NextRow(TCell mCell)
        {
            TCell tNew = null;
            if (mCell == null)
                return tNew;

            var mOffsetRow = TRows.IndexOf(mCell.PRow) + 1;
            var DefaultCol = mCell.PRow.Cells.IndexOf(mCell);
            // This branch is taken only when the current row is in TRows and is not its last row,
            // since IndexOf returns -1 for a row outside TRows and that gives 0.
            if (mOffsetRow > 0 && mOffsetRow < TRows.Count)
            {
                while (mOffsetRow < TRows.Count && !TRows[mOffsetRow].Visible)
                    mOffsetRow++;
                if (mOffsetRow < TRows.Count)
                    tNew = TRows[mOffsetRow].Cells[DefaultCol];
                else
                    if (TRowsEmpty.Count > 0)
                    tNew = TRowsEmpty[0].Cells[DefaultCol];
            }
            else
            {

                // From the last TRows row the cell moves to the first empty row. For a row outside
                // TRows, its position in TRowsEmpty plus one is used instead.
                if (mOffsetRow == TRows.Count && TRows.Count > 0)
                    mOffsetRow = 0;
                else
                    mOffsetRow = TRowsEmpty.IndexOf(mCell.PRow) + 1;
                if (mOffsetRow < TRowsEmpty.Count && mOffsetRow >= 0)
                    tNew = TRowsEmpty[mOffsetRow].Cells[DefaultCol];
            }
            return tNew;
        }

        /// <summary>
        /// Mirrors NextRow upward, skipping hidden rows. From the first TRows row, or when no
        /// visible row lies above, the cell itself is returned. From the first empty row it moves
        /// to the last visible TRows row; from a later empty row it moves to the previous empty
        /// row.
        /// </summary>
        private TCell PreviousRow(TCell mCell)
        {
            TCell tNew = null;
            if (mCell == null)
                return tNew;

            var mOffsetRow = TRows.IndexOf(mCell.PRow) - 1;
            var DefaultCol = mCell.PRow.Cells.IndexOf(mCell);
            if (TRows.IndexOf(mCell.PRow) == 0)
                tNew = mCell;
            else
                if (mOffsetRow >= 0)
            {
                while (mOffsetRow >= 0 && !TRows[mOffsetRow].Visible)
                    mOffsetRow--;
                if (mOffsetRow >= 0)
                    tNew = TRows[mOffsetRow].Cells[DefaultCol];
                else
                    tNew = mCell;
            }
            else
            {
                mOffsetRow = TRowsEmpty.IndexOf(mCell.PRow) - 1;
                if (mOffsetRow < 0)
                {
                    // last visible row
                    mOffsetRow = TRows.Count - 1;
                    while (mOffsetRow >= 0 && !TRows[mOffsetRow].Visible)
                        mOffsetRow--;
                    if (mOffsetRow >= 0)
                        tNew = TRows[mOffsetRow].Cells[DefaultCol];
                    else
                        tNew = mCell;
                }
                else
                    tNew = TRowsEmpty[mOffsetRow].Cells[DefaultCol];
            }

            return tNew;
        }
        #endregion Navigation

        #region EnsureVisible
        /// <summary>
        /// Scrolls horizontally for the column first, then vertically for the row.
        /// </summary>
        public void EnsureVisible(TCell mCell)
        {
            EnsureVisible(mCell.PColumn);
            EnsureVisible(mCell.PRow);
        }

        private void EnsureVisible(TColumn mColumn)
        {

            // The scroll value is compared with the column position minus one. Example: a column
            // at position 1 gives sel 0.
            var sel = TColumns.IndexOf(mColumn) - 1;
            if (sel < this.hScrollBar.Value)
                this.hScrollBar.Value = sel;
            else
                if (sel > this.hScrollBar.Value)
            {
                // Scroll to make Sel visible.
                var E = this.GetColumnStart(sel + 1) + mColumn.Width;
                while (E > this.Width)
                {
                    if (this.hScrollBar.Value >= sel)
                        break;
                    this.hScrollBar.Value++;
                    E = this.GetColumnStart(sel + 1) + mColumn.Width;
                }
            }
        }

        /// <summary>
        /// With a positive addToVScroll, both the scroll bar and vScrollBar_Value move by that
        /// amount, the parent scrolls, and mRow is ignored. Otherwise the row's position is looked
        /// up in TRows, then in TRowsEmpty offset by TRows.Count, and finally by matching Tag in
        /// TRows.
        /// </summary>
        public void EnsureVisible(TRow mRow, int addToVScroll = 0)
        {
            if (addToVScroll > 0)
            {
                this.vScrollBar.Value += addToVScroll;
                this.vScrollBar_Value += addToVScroll;

                this.ScreenControlParent.ScrollVTo(vScrollBar_Value);
                return;
            }

            var oldValue = vScrollBar_Value;


            var index = TRows.IndexOf(mRow);
            if (index < 0)
            {
                index = TRowsEmpty.IndexOf(mRow);
                if (index >= 0)
                    index += TRows.Count;
            }
            // In the Tag fallback, when no tag matches, index ends up equal to TRows.Count.
            if (index == -1)
            {
                index = 0;
                foreach (TRow row in TRows)
                {
                    if (row.Tag.Equals(mRow.Tag))
                        break;
                    index++;
                }
            }


            // vScrollBar_Value counts raw rows, while ScrollVTo receives a count of visible rows.
            // Example: five rows with rows 1 and 3 hidden and index 4 give sel 2. For an empty
            // row, the offset past TRows.Count is added to the visible TRows count minus one.
            if (index < oldValue)
            {
                vScrollBar_Value = index;

                int sel = -1;
                if (index < TRows.Count)
                    for (int i = 0; i <= index; ++i)
                    {
                        if (TRows[i].Visible)
                            sel++;
                    }
                else
                {
                    for (int i = 0; i < TRows.Count; ++i)
                    {
                        if (TRows[i].Visible)
                            sel++;
                    }
                    sel += index - TRows.Count;
                }

                this.ScreenControlParent.ScrollVTo(sel);
            }
            else
                if (index > oldValue)
            {
                // Scroll to make index visible
                var E = this.GetRowStart(index) + mRow.Height;
                while (E > this.Height - 16)
                {
                    if (vScrollBar_Value >= index)
                        break;
                    vScrollBar_Value++;
                    E = this.GetRowStart(index) + mRow.Height;
                }
                if (oldValue != vScrollBar_Value)
                {
                    int sel = -1;
                    if (vScrollBar_Value < TRows.Count)
                        for (int i = 0; i <= vScrollBar_Value; ++i)
                        {
                            if (TRows[i].Visible)
                                sel++;
                        }
                    else
                    {
                        for (int i = 0; i < TRows.Count; ++i)
                        {
                            if (TRows[i].Visible)
                                sel++;
                        }
                        sel += vScrollBar_Value - TRows.Count;
                    }
                    this.ScreenControlParent.ScrollVTo(sel);
                }
            }
        }

        /// <summary>
        /// Works like the row EnsureVisible but only with TRows positions, and it reaches the
        /// screen through Parent.Parent. The downward loop keeps going while E is positive, so it
        /// usually stops when vScrollBar_Value reaches index rather than at the control height.
        /// </summary>
        private void EnsureVisibleForPage(TRow mRow)
        {
            var oldValue = vScrollBar_Value;
            var index = TRows.IndexOf(mRow);
            if (index < oldValue)
            {
                vScrollBar_Value = index;

                var sel = -1;
                for (var i = 0; i <= index; ++i)
                {
                    if (TRows[i].Visible)
                        sel++;
                }
                ((Parent.Parent) as ScreenControl).ScrollVTo(sel);
            }
            else
                if (index > oldValue)
            {
                // Scroll to make index visible
                var E = this.GetRowStart(index) + mRow.Height;
                while (E > 0)
                {
                    if (vScrollBar_Value >= index)
                        break;
                    vScrollBar_Value++;
                    E = this.GetRowStart(index) + mRow.Height;
                }
                if (oldValue != vScrollBar_Value)
                {
                    var sel = -1;
                    for (var i = 0; i <= vScrollBar_Value; ++i)
                    {
                        if (TRows[i].Visible)
                            sel++;
                    }
                    ((Parent.Parent) as ScreenControl).ScrollVTo(sel);
                }
            }
        }

        #endregion EnsureVisible


        #region Events

        private void menuColumnHide_Click(object sender, EventArgs e)
        {
            this.HideColumn();
        }

        /// <summary>
        /// Passes the row to the parent screen's HightlightRow when a parent is set.
        /// </summary>
        private void SetHighlight(int _NewHighlite)
        {
            var a = ScreenControlParent;
            if (a != null)
                a.HightlightRow = _NewHighlite;

        }


        /// <summary>
        /// Maps the event's row through GetRowAt and stores it only when it differs from the
        /// current one. Update() is called in either case.
        /// </summary>
        public void HighlightEventHandler(Object sender, HighlightEventArgs e)
        {
            var mind = GetRowAt(e.HighlightedRow);

            if (mind != this.Highlight)
            {
                this.Highlight = mind;
            }

            Update();
        }

        /// <summary>
        /// Does nothing on TaskComments screens. It records the column's old field type and opens
        /// the definition dialog in edit mode. On a true result it replaces the filter button,
        /// registers a new ColumnAutoFilter for the field type, retitles the column, and rebuilds
        /// that column's cells in TRows when the field type changed.
        /// </summary>
        private void FormatColumn()
        {
            if (mView != null && mView.ScreenType == ScreenTypes.TaskComments)
                return;

            var index = -1;
            if (FocusedCell != null)
            {
                index = TColumns.IndexOf(FocusedCell.PColumn);
            }
            else
            {
                var i = 0;
                foreach (TColumn c in TColumns.GetList())
                {
                    if (c.Selected)
                    {
                        index = i;
                        break;
                    }
                    i++;
                }
            }
            if (index < 0 || index >= TColumns.Count)
                return;

            // save old field type
            var column = (mTable.Columns[index] as Column);
            var oldFieldType = column.FieldType;

            // edit Column definition (new field type and width
            var dlgResult = ShowColumnDefinition?.Invoke(index, false);// false = not insert column

            if (dlgResult.HasValue && dlgResult.Value == true)
            {
                TColumn c = TColumns[index];

                if (Global.app.mFile.AutoFilterActive)
                {
                    // The button's FieldType is updated before it is disposed and cleared. The
                    // auto filter updated below is always the upper view's.
                    c.RightButton.FieldType = c.FieldType;
                    c.RightButton.Dispose();
                    c.RightButton = null;
                }
                AutoFilter aut = Global.app.upperView.View.AutoFilter;

                ColumnAutoFilter cl = new ColumnAutoFilter(mFile, AutoFilterListItemGenericTag.GenericInformationTypes.Normal, c.FieldType, mView.ItemsType, mView.ScreenType);
                aut.AddColumn(c.FieldType, cl);

                c.SetTitle();

                if (oldFieldType != column.FieldType)
                {
                    // Invalidate cells as needed.
                    foreach (TRow row in TRows.GetList())
                    {
                        // The replacement cells go only into each TRows row's Cells. The column's
                        // own Cells list and the TRowsEmpty rows are left as they are.
                        row.Cells[index] = new TCell(c, row, row.Tag);
                    }
                }

                #region refresh
                SaveSelection();
                Global.app.activeView.RefreshScreen(true, true);
                RestoreSelection();
                #endregion

                Invalidate(true);
                // Assigning FocusedCell to itself sends it through the property setter again.
                this.FocusedCell = FocusedCell;
                Global.app.changesWereMade = true;
            }
        }


        private void menuColumnInsert_Click(object sender, EventArgs e)
        {
            this.InsertColumn();
        }

        /// <summary>
        /// Sorting is handed to the ScreenControl found two levels up the parent chain.
        /// </summary>
        private void menuColumnSort_Click(object sender, EventArgs e)
        {
            ((Parent.Parent) as ScreenControl).Sort();
        }

        private void menuMoreTables_Click(object sender, EventArgs e)
        {
        }

        private void menuTablesTable_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Repaints only the full-width strips of the old and new highlighted rows. A position
        /// outside TRows, such as -1, is skipped.
        /// </summary>
        protected void Invalidate(int OldHighlightedRow, int NewHighlightedRow)
        {
            if (OldHighlightedRow >= 0 && OldHighlightedRow < TRows.Count)
            {
                int x = 0,
                    y = GetRowStart(OldHighlightedRow),
                    w = ClientRectangle.Width,
                    h = TRows[OldHighlightedRow].Height;
                this.Invalidate(new Rectangle(x, y, w, h));
            }
            if (NewHighlightedRow >= 0 && NewHighlightedRow < TRows.Count)
            {
                int x = 0,
                    y = GetRowStart(NewHighlightedRow),
                    w = ClientRectangle.Width,
                    h = TRows[NewHighlightedRow].Height;
                this.Invalidate(new Rectangle(x, y, w, h));
            }
        }

        private void contextMenuTables_Popup(object sender, EventArgs e)
        {
        }

        private void SetLanguage(bool ByPass)
        {
        }
        #endregion Events

        #region IDisposable Members

        /// <summary>
        /// As an explicit interface member, this runs only through an IDisposable reference. It
        /// clears the selection lists, disposes TRows, TRowEmpty and every cell in each column,
        /// then disposes TColumns.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (this.SelectedCells != null)
                this.SelectedCells.Clear();
            if (this.SelectedColumns != null)
                this.SelectedColumns.Clear();
            if (this.SelectedItems != null)
                this.SelectedItems.Clear();
            if (this.SelectedRows != null)
                this.SelectedRows.Clear();

            if (TRows != null)
                TRows.Dispose();
            if (TRowEmpty != null)
                TRowEmpty.Dispose();
            if (TColumns != null)
            {
                foreach (TColumn tcol in TColumns)
                {
                    foreach (TCell tc in tcol.Cells)
                    {
                        tc.Dispose();
                    }
                }
                TColumns.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Writes a header line of column texts joined by the current culture's list separator, for
        /// example "," or ";", followed by a newline. Each row's own text is then appended with
        /// nothing added between rows.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();

            if (TColumns.Count > 0)
            {
                // Add header
                str.Append(TColumns[0].ToString());
                int i;
                for (i = 1; i < TColumns.Count; i++)
                {
                    str.Append(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator.ToString());
                    str.Append(TColumns[i].ToString());
                }
                str.Append(System.Environment.NewLine);
            }

            // Add Rows
            for (int i = 0; i < TRows.Count; i++)
                str.Append(TRows[i].ToString());

            return str.ToString();
        }

        /// <summary>
        /// Counts the rows that are both visible and not External.
        /// </summary>
        internal int GetVisibleRowsCount()
        {
            int cnt = 0;
            foreach (TRow row in TRows)
                if (row.Visible && !row.External)
                    cnt++;

            return cnt;
        }




        #region Free text edit

        private void GridControl_Load(object sender, EventArgs e)
        {
            Focus();
            Invalidate(true);
        }
        #endregion Free text edit

        #region Resize Rows AutoFit
        /// <summary>
        /// Runs only when the parent allows resizing rows. Every cell in a visible row may enlarge
        /// its row, then the parent is repainted.
        /// </summary>
        public void EnlargeTheRowsToFitLargeFonts()
        {
            if (ScreenControlParent.CanResizeRowsInGrid)
            {
                foreach (TRow row in TRows)
                {
                    if (row.Visible)
                        foreach (TCell cell in row.Cells)
                        {
                            cell.EnlargeTheRowToFitLargeFonts(false);
                        }
                }
                ScreenControlParent.Invalidate(true);
            }
        }
        #endregion

        /// <summary>
        /// Sets mFile.FocusedTask from the focused row when it holds a Task, and stops there when
        /// this grid belongs to the lower view. For TaskUsage it rebuilds SelectedTasks, and for
        /// ResourceUsage it rebuilds SelectedResources, then raises the screen's selection event
        /// with SelectedItems.
        /// </summary>
        private void RaiseSelectionChanged()
        {
            if (FocusedCell == null)
                return;
            if (FocusedCell.PRow == null)
                return;

            if (FocusedCell.PRow.Tag is Task)
                mFile.FocusedTask = (Task)FocusedCell.PRow.Tag;

            if (ScreenControlParent == Global.app.lowerView)
                return;

            if (ScreenControlParent.View == null)
                return;

            switch (ScreenControlParent.View.ScreenType)
            {
                case ScreenTypes.TaskUsage:
                    SelectedTasks.Clear();
                    foreach (TCell cell in SelectedCells)
                    {
                        // Task rows add the cell's Tag unless the task was created by a group
                        // style. Resource rows under a task add their parent row's Tag. Contains
                        // keeps duplicates out.
                        if (cell.PRow.Tag is Task && !((Task)cell.PRow.Tag).IsCreatedByAGroupStyle && !SelectedTasks.Contains(cell.Tag))
                            SelectedTasks.Add(cell.Tag);
                        if (cell.PRow.Tag is Resource && !SelectedTasks.Contains(cell.PRow.Parent.Tag))
                            SelectedTasks.Add(cell.PRow.Parent.Tag);
                    }
                    break;
                case ScreenTypes.ResourceUsage:
                    SelectedResources.Clear();
                    foreach (TCell cell in SelectedCells)
                    {
                        if (cell.PRow.Tag is Resource && !((Resource)cell.PRow.Tag).IsCreatedByAGroupStyle && !SelectedResources.Contains(cell.Tag))
                            SelectedResources.Add(cell.Tag);
                        if (cell.PRow.Tag is Task && !((Task)cell.PRow.Tag).IsCreatedByAGroupStyle)
                        {
                            // On a task row, Tag2 is read as a ResourceAssignment, and a null
                            // resource is replaced by Global.app.UnassignedRes.
                            var res = ((ResourceAssignment)cell.PRow.Tag2).Resource;
                            if (res == null)
                                res = Global.app.UnassignedRes;
                            if (!SelectedResources.Contains(res))
                                SelectedResources.Add(res);
                        }
                    }
                    break;
            }

            ScreenControlParent.RaiseSelectionChanged(ScreenControlParent, this.SelectedItems.ToArrayList());
        }

        /// <summary>
        /// Counts the visible rows at positions 0 through _index, minus one. Example: visibility
        /// [yes, no, yes] with _index 2 gives 1. It returns -1 when none is visible, and a position
        /// past the end counts all rows. External rows are counted here.
        /// </summary>
        public int GetRowVisibleIndex(int _index)
        {
            int length = -1;
            for (var i = 0; i <= _index && i < TRows.Count; ++i)
            {
                if (TRows[i].Visible)
                    length++;
            }
            return length;

        }

        /// <summary>
        /// The reverse of GetRowVisibleIndex: returns the raw position of the vi-th visible row,
        /// counted from 0. Example: visibility [no, yes, yes] with vi 1 gives 2. It returns -1 when
        /// there are fewer visible rows.
        /// </summary>
        public int GetIndexForVisibleIndex(int vi)
        {
            int index = 0;
            int currentVisible = 0;

            foreach (var tr in TRows)
            {
                if (tr.Visible && currentVisible == vi)
                    return index;

                if (tr.Visible)
                    currentVisible++;

                index++;
            }
            return -1;
        }

        /// <summary>
        /// Gets the visible index for an index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The visible index for the requested index, or -1 if the index is not visible.</returns>
        public int GetVisibleIndexForIndex(int index)
        {
            // Only visible, non-External rows before index are counted. A hidden row at index
            // still gets that count, so with rows [visible, hidden] index 1 returns 1.
            int i = 0;
            int currentVisible = 0;
            foreach (var tr in TRows)
            {
                if (i == index)
                    return tr.External ? -1 : currentVisible;

                if (tr.Visible && !tr.External)
                    currentVisible++;

                i++;
            }
            return -1;
        }

        /// <summary>
        /// Looks for field type 14 on task views or 1 on resource views, and stores the result in
        /// IndexOfNameColumnValue as it returns. With no view it returns -1 without touching that
        /// stored value.
        /// </summary>
        public int IndexOfNameColumn
        {
            get
            {
                if (mView == null)
                    return -1;

                //  Find name column

                var c = -1;

                foreach (var col in TColumns)
                {
                    c++;
                    if (mView.ItemsType == ClassType.Task && col.FieldType == 14
                        || mView.ItemsType == ClassType.Resource && col.FieldType == 1)
                        return IndexOfNameColumnValue = c;
                }



                return IndexOfNameColumnValue = -1;
            }
        }
    }
}
