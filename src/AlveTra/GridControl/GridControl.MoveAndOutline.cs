/*
 * Lets the user reshape a grid and handles related grid tasks. Wrapped rows can be shrunk back,
 * rows can be dragged to a new height or a new place, and columns can be dragged into a new order
 * or selected with the mouse. The outline can be expanded, collapsed or outdented, and the code
 * also works out printed page counts and the date range of the visible rows. Each drag runs as a
 * start, move and end call (RStartResize/RResize/REndResize, CStartMove/CMove/CEndMove,
 * RStartMove/RMove/REndMove), and the three share the pos, row and column fields. pos holds the
 * screen coordinate of the guide line now drawn, or -1 when none is shown, so each step erases the
 * old line before drawing a new one. A change to a row's line count is reported through the
 * NumberOfRowsForRowChanged event and then followed by placeholder and repaint updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.Mpp.UndoRedo;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Common;
using AlveTra.Screens;
using AlveTra.Gantt_Chart;
using static Velvario.MPPPCL.Mpp.MPPFile;
using AlveTra.Collaborative_Gantt_Chart;

using static AlveTra.Collaborative_Gantt_Chart.CollaborationManager;
namespace AlveTra.GridControl
{
	public partial class GridControl : AlveTra.Screens.UserControl, IDisposable
	{
        /// <summary>
        /// Works only in HPPMode and only on Gantt, network diagram or calendar screens. Each
        /// selected row that wraps onto more than one line is reset through SetRows(true), its
        /// cells are measured again, and listeners get the new line count. ToList takes a snapshot
        /// of the selection before any row is changed.
        /// </summary>
        public void AutoresizeRows()
        {
            if (Global.HPPMode)
            {
                if (mView != null && (
                    mView.ScreenType == ScreenTypes.Gantt ||
                    mView.ScreenType == ScreenTypes.NetworkDiagram ||
                    mView.ScreenType == ScreenTypes.Calendar))
                {
                    // For the views above we have to resize any task that is showing more than one row.
                    foreach (TRow row in GetSelectedRows().Cast<TRow>().Where(r => r.Rows > 1).ToList())
                    {
                        row.SetRows(true);
                        foreach (TCell cell in row.Cells)
                        {
                            cell.RefreshText();
                            cell.EnlargeTheRowToFitLargeFonts(false);
                        }
                        // The index sent is the row's position in its own parent grid's TRows, not
                        // a selection index.
                        NumberOfRowsForRowChanged?.Invoke(row.ParentGrid.TRows.IndexOf(row), row.Rows);
                    }
                    // An editable grid removes its placeholder row, builds it again and adds it
                    // back, because the row heights above it have just changed.
                    if (IsEditable())
                    {
                        RemovePlaceHolder();
                        CreatePlaceHolder();
                        SetAndAddPlaceHolder();
                    }
                    ScreenControlParent.Invalidate(true);
                    // With a split window, the other pane is repainted too: the upper pane if this
                    // control is in the lower one, and the lower pane otherwise.
                    if (Global.app.IsWindowSplit)
                    {
                        if (ScreenControlParent.IsLower)
                            Global.app.upperView.Invalidate(true);
                        else
                            Global.app.lowerView.Invalidate(true);
                    }
                }

            }
        }

        /// <summary>
        /// Unlike AutoresizeRows, this walks every row rather than only the selection. It reports
        /// each wrapped row through RaiseNumberOfRowsForRowChanged with Invalidate set, so the
        /// parent is repainted once for each changed row.
        /// </summary>
        public void ResetNumberOfRowsForWrappedRows()
        {
            foreach (TRow row in TRows)
            {
                if (row.Rows > 1)
                {
                    row.SetRows(true);
                    RaiseNumberOfRowsForRowChanged(row.RowIndex, row.Rows, true);
                }
            }
        }
        // The event type of number of row for a Task.
        public delegate void DelegateNumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows);
        // The event itself.
        public event DelegateNumberOfRowsForRowChanged NumberOfRowsForRowChanged;
        /// <summary>
        /// Fires the event when it has listeners and repaints the parent screen control only when
        /// Invalidate is true. The placeholder location is refreshed on every call, since rows
        /// above it may have changed height.
        /// </summary>
        public void RaiseNumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows, bool Invalidate)
        {
            if (NumberOfRowsForRowChanged != null)
                NumberOfRowsForRowChanged(RowRealIndex, NewNumberOfRows);
            if (Invalidate)
                ScreenControlParent.Invalidate(true);
            RefreshPlaceHolderLocation();
        }

       
        #region [  ZOOM RESIZE - HEIGHT/WIDTH - MOVE  ]
        /// <summary>
        /// Starts a row-height drag. pos = -1 means no guide line has been drawn yet, and row is
        /// the index that GetRowAtForResize finds under y.
        /// </summary>
        private void RStartResize(int y)
        {
            pos = -1;
            // Find the index of the row we clicked on
            ResizingRows = true;
            row = GetRowAtForResize(y);
        }

        private void RResize(int y)
        {
            // A repeated position, or one over the horizontal scroll bar, is ignored, and the last
            // guide line stays where it is.
            if (pos == y) return;
            if (y >= Height - (hScrollBar.Visible ? hScrollBar.Height : 0))
                return;

            // DrawReversibleLine inverts the screen pixels, so drawing the same line twice erases
            // it. The old line is drawn again to clear it, then the new one is drawn at y.
            if (pos != -1)
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, pos)),
                                                PointToScreen(new Point(Width, pos)), SystemColors.Window);
            ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, y)),
                                            PointToScreen(new Point(Width, y)), SystemColors.Window);
            pos = y;
           
        }

        private void REndResize()
        {
            ResizingRows = false;
            // pos is still -1 if the mouse never moved, and then the row keeps its line count.
            if (pos != -1)
            {
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, pos)),
                                                PointToScreen(new Point(Width, pos)), SystemColors.Window);

                TRow r = TRows[row];
                // A non-task row has a minimum of one line. A task row needs one line per bar row,
                // plus the view's text lines above and below each bar. If the task has no style
                // for this view, the table's row height can raise that minimum further.
                int minHeight = 1;
                int start = GetRowStart(row);
                
                if( r.Tag != null && r.Tag is Task )
                {
                    Task task = ((Task)r.Tag);
                    minHeight = mView.BarRows;
                    for (int i = 0; i < mView.BarRows; i++)
                        minHeight += mView.TextTop[i] + mView.TextBottom[i];

                    if( !task.Styles.Contains( mView.Name ) )
                        minHeight = Math.Max( mView.Table.RowHeight, minHeight );
                }

                // Turns the drag distance into a whole number of lines, rounded to the nearest and
                // clamped to [minHeight, 20]. Example: with the row starting at 100, RowHeight 20
                // and release at pos 165, (65 + 10) / 20 gives 3 lines.
                r.Rows = Math.Min(20, Math.Max(minHeight, (pos - start + r.RowHeight / 2) / r.RowHeight));
                RaiseNumberOfRowsForRowChanged(row,r.Rows, true);
                ScreenControlParent.Invalidate(true);
            }
        }


        /// <summary>
        /// Starts a column drag. column holds the index of the dragged column, and pos = -1 means
        /// no guide line yet.
        /// </summary>
        public void CStartMove(int x)
        {
            MovingColumn = true;
            column = GetColumnAt(x);
            pos = -1;
        }

        // Move column
        public void CMove(int x, bool CalledFirstTime)
        {
            // Find the target position
            int curr_column = GetColumnAt(x);
            // When the pointer is outside every column, the current guide line is kept.
            if (curr_column < 0 || curr_column >= TColumns.Count)
                return;

            // Maybe we have to move to the right/left

            int right = GetColumnStart(curr_column) + TColumns[curr_column].Width;

            // If the target column's right edge lies past the visible width, the grid scrolls one
            // step right and the move is repeated once with CalledFirstTime false. One call
            // therefore scrolls at most one step.
            if (right > Width && hScrollBar.Value < hScrollBar.Maximum && CalledFirstTime)
            {
                hScrollBar.RaiseEvents = true;
                hScrollBar.Value = Math.Min(hScrollBar.Maximum, hScrollBar.Value + 1);
                CMove(x, false);
                return;
            }

            // In the same way, over the first column of a scrolled grid the view scrolls one step
            // left. pos is set to -1 first so that no erase is drawn at the old coordinate.
            if (curr_column == 0 && hScrollBar.Value > hScrollBar.Minimum && CalledFirstTime)
            {
                pos = -1;
                hScrollBar.RaiseEvents = true;
                hScrollBar.Value = Math.Max(hScrollBar.Minimum, hScrollBar.Value - 1);
                CMove(x, false);
                return;
            }

            // Draw the move mark
            x = right;

            // The guide line sits at the target column's right edge, since MoveColumn places the
            // dragged column after that column.
            if (pos != x)
            {
                // Erase old arrow
                if (pos != -1)
                    ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, 0)),
                                                    PointToScreen(new Point(pos, Height - hScrollBar.Height)), SystemColors.Window);
                // Draw new arrow
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(x, 0)),
                                                PointToScreen(new Point(x, Height - hScrollBar.Height)), SystemColors.Window);
                pos = x;
            }
        }

		/// <summary>
		/// Ends a column drag. It erases the guide line, finds the target from the current mouse
		/// position, registers an undo action and reorders the columns. The placeholder and repaint
		/// refresh runs whether or not anything moved.
		/// </summary>
		public void CEndMove()
		{
			MovingColumn = false;
            if (pos != -1)
            {
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, 0)), PointToScreen(new Point(pos, Height - hScrollBar.Height)), SystemColors.Window);

                // The drop target is read again from the live mouse position rather than taken
                // from pos.
                int curr_column = GetColumnAt(PointToClient(MousePosition).X);
                // When the pointer is over the first column of a scrolled grid, the scroll bar
                // value is used as the target column index.
                if (curr_column == 0 && hScrollBar.Value > hScrollBar.Minimum)
                {
                    hScrollBar.RaiseEvents = true;
                    curr_column = hScrollBar.Value;
                }
                // Nothing moves when the target is out of range or is the dragged column itself.
                // Nothing moves either when the target is the column just before it (column ==
                // curr_column + 1), because inserting after that column leaves the order as it
                // was.
                if (curr_column < 0 || curr_column >= TColumns.Count || column == curr_column || column == curr_column + 1)
                    return;

                // The undo entry is registered before MoveColumn changes the order.
                mFile.undoManager.RegisterAction(ActionType.ColumnOrder, null, ClassType.None, 0xffff);

                this.MoveColumn(curr_column);

                Global.app.changesWereMade = true;
            }
            this.RefreshPlaceHolderLocation();
            Parent?.Invalidate(true);

            Invalidate(true);
            ScreenControlParent.RefreshTable();
            
        }
        /// <summary>
        /// Moves the column at index column to sit after curr_column. The same Remove/Insert is
        /// applied to TColumns, to the table's columns and to the cells of every normal and empty
        /// row, so cell i still lines up with column i. When moving right, the removal shifts the
        /// target one place left, so the insert index is curr_column; when moving left it is
        /// curr_column + 1. Example: with 0..4, moving 1 after 4 gives 0,2,3,4,1, and moving 4
        /// after 1 gives 0,1,4,2,3.
        /// </summary>
        private void MoveColumn(int curr_column)
        {
            // Move TColumns
            TColumn c = TColumns[column];
            TColumns.Remove(c);
            TColumns.Insert(curr_column + (column < curr_column ? 0 : 1), c);

            // Move MPPFile.Table
            var c2 = c.GetColumnBase();
            mTable.Columns.Remove(c2);
            mTable.Columns.Insert(curr_column + (column < curr_column ? 0 : 1), c2);

            // Move all cells from rows
            for (int i = 0; i < TRows.Count; ++i)
            {
                TRow r = TRows[i];
                TCell cell = r.Cells[column];
                r.Cells.Remove(cell);
                r.Cells.Insert(curr_column + (column < curr_column ? 0 : 1), cell);
            }

            // Move the Cells in the empty rows
            for (int i = 0; i < TRowsEmpty.Count; ++i)
            {
                TRow r = TRowsEmpty[i];
                TCell cell = r.Cells[column];
                r.Cells.Remove(cell);
                r.Cells.Insert(curr_column + (column < curr_column ? 0 : 1), cell);
            }
        }
        /// <summary>
        /// Uses the same reorder to place the column whose base FieldType is 49 after the one whose
        /// FieldType is 47, then refreshes the screen. Both columns must be present, because
        /// FindIndex returns -1 when there is no match. column is set back to 0 at the end.
        /// </summary>
        public void MoveColumnForNewFile()
        {
            column = TColumns.FindIndex(c => c.GetColumnBase().FieldType == 49);
            int curr_column = TColumns.FindIndex(c => c.GetColumnBase().FieldType == 47);
            this.MoveColumn(curr_column);

            RefreshPlaceHolderLocation();
            Parent?.Invalidate(true);
            Invalidate(true);
            ScreenControlParent.RefreshTable();
            column = 0;
        }
        /// <summary>
        /// While the left button is held over the headers, this extends the column selection.
        /// Without Ctrl and with an anchor column, the selection is rebuilt as the range from the
        /// anchor to the column under x. Otherwise the column under x is selected. It returns the
        /// down-arrow cursor when it handled the move, or null.
        /// </summary>
        private Cursor HandleColumnSelectWithMouse(int x)
        {
            if (MouseButtons == MouseButtons.Left)
            {
                int index = GetColumnAt(x);
                if (index >= 0 && index < TColumns.Count)
                {
                    TColumn column = TColumns[index];
                    if (SelectedColumns.Count > 0)
                    {
                        if (SelectedFirstColumn != null && !KeyControl)
                        {
                            int start = Math.Min(SelectedFirstColumn.ColumnIndex, column.ColumnIndex);
                            int finish = Math.Max(SelectedFirstColumn.ColumnIndex, column.ColumnIndex);
                            // The selection is rebuilt only when the pointer reaches a different
                            // column, not on every mouse move inside the same one.
                            if (column != _selectedLastColumn)
                            {
                                _selectedLastColumn = column;
                                TCell SavedFocusedCell = FocusedCell;
                                SelectAll(false);
                                // KeyShift is forced on so that selecting the finish column
                                // extends the range from the start column. The focused cell and
                                // the real Shift state are put back afterwards.
                                bool OriginalKeyShift = KeyShift;
                                KeyShift = true;
                                if (start >= 0) SelectColumn(TColumns[start], false);
                                if (finish >= 0) SelectColumn(TColumns[finish], false);
                                FocusedCell = SavedFocusedCell;
                                KeyShift = OriginalKeyShift;
                            }
                        }
                        else
                        {
                            SelectColumn(column, true);
                        }
                        Invalidate(true);
                        return CustomCursors.CursorDownArrow;
                    }
                }
            }
            return null;
        }
        #endregion

        #region [  ROW MOVE  ]
        /// <summary>
        /// Starts a row drag; the argument is a vertical position. It records the dragged row and
        /// adds every visible descendant row to the selection so they move with it. For a summary
        /// task it also adds the visible rows of its null subtasks.
        /// </summary>
        private void RStartMove(int x)
        {
            MovingRow = true;
            row = GetRowAt(x);
            TRow r = TRows[row];

            TRow tr;
            bool refresh = false;

            List<TRow> rows2Select = new List<TRow>();
            // Add row to rows2Select if r is the parent or ancestor of row.
            for (int i = row + 1; i < TRows.Count; ++i)
            {
                tr = TRows[i];
                TRow r2 = tr.Parent;
                // Climbs the parent chain until it reaches r or runs out. The r2.Parent != r2 test
                // ends the climb at a row that is its own parent.
                while (r2 != null)
                {
                    if (r2 == r)
                    {
                        rows2Select.Add(tr);
                        break;
                    }

                    r2 = (r2.Parent != r2) ? r2.Parent : null;
                }
            }

            Task task = r.Tag is Task ? (Task)r.Tag : null;
            //If the Summary Task has null sub tasks. Then if the summary task is selected, the null task(s) should automatically be selected even when not expanded.
            if (task != null && !task.IsNull && task.Summary.Bool)
            {
                // Rows are matched by their Tag against the view's null subtasks, and only visible
                // rows are taken.
                List<Task> nullTask = mView.GetNullSubTasks(task);
                rows2Select.AddRange(TRows.Where(r2 => r2.Visible && nullTask.Cast<object>().Contains(r2.Tag)).ToList());
            }
            // Border updates are suspended while rows are added, then resumed once at
            // StartUpdatingBorders.
            SelectedCells.StopUpdatingBorders();
            foreach (TRow r2 in rows2Select)
            {
                if (r2.Visible)
                {
                    r2.Selected = true;
                    SelectedRows.Add(r2);
                    refresh = true;
                }
            }
            SelectedCells.StartUpdatingBorders();

            if (refresh)
                Invalidate(true);
            pos = -1;
        }

        // Move row
        private void RMove(int x, bool CalledFirstTime)
        {
            // Above the header's bottom edge, the view scrolls to the top once per call and the
            // guide line is pinned just under the header. REndMove reads that line as "insert at
            // the top", because the row found above it is -1.
            if (x < TColumns.Height)
            {
                if (CalledFirstTime && ScreenControlParent != null && ScreenControlParent.VScrollBarValue > 0)
                {
                    ScreenControlParent.ScrollVTo(0);
                    pos = -1;
                }
                x = TColumns.Height;
                if (pos != x)
                {
                    if (pos != -1)
                        ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, pos)),
                                                        PointToScreen(new Point(Width, pos)), SystemColors.Window);
                    ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, x)),
                                                    PointToScreen(new Point(Width, x)), SystemColors.Window);
                    pos = x;
                }
                return;
            }

            int curr_row = GetRowAt(x);
            // Below the last row, the last visible row becomes the target.
            if (curr_row < 0 || curr_row >= TRows.Count)
            {
                int idxCurVisible = -1;
                for (int i = TRows.Count - 1; i >= 0; i--)
                {
                    if (TRows[i].Visible && idxCurVisible == -1)
                        idxCurVisible = i;
                }
                if (idxCurVisible > -1)
                    curr_row = idxCurVisible;
            }

            int bottom = GetRowStart(curr_row) + TRows[curr_row].Height;
            // When the target row's bottom reaches the scroll bar, the view scrolls down. The
            // backward loop fits visible rows from the end into the space between header and
            // scroll bar. h becomes the last visible row and topRow the highest row that still
            // fits. y then counts the visible rows above topRow and is used as the scroll
            // position.
            if (bottom >= Height - hScrollBar.Height)
            {
                int topRow = 0;
                int h = 0;
                int currentRow = 0;
                int rowHeightCounter = Height - TColumns.Height - hScrollBar.Height;
                for (int i = TRows.Count - 1; i >= 0; i--)
                {
                    TRow row = TRows[i];
                    if (row.Visible)
                    {
                        if (h == 0)
                        {
                            h = i;
                        }
                        rowHeightCounter -= row.Height;
                        if (rowHeightCounter <= 0)
                        {
                            break;
                        }
                        topRow = i;
                    }
                }
                int y = 0;
                for (int i = 0; i < topRow; i++)
                {
                    if (TRows[i].Visible)
                    {
                        y++;
                    }
                }

                if( y > 0 && ScreenControlParent != null )
                {
                    ScreenControlParent.ScrollVTo(y);
                    // After the scroll, the line goes under the last visible row, and pos is reset
                    // so that no erase is drawn at the old coordinate.
                    bottom = GetRowStart(h) + TRows[h].Height;
					pos = -1;
                }
            }

            // A selected target row gets no line (x = -1). Releasing there does nothing, because
            // REndMove only acts when pos != -1.
            if (TRows[curr_row].Selected)
                x = -1;
            else
                x = bottom;

            if (pos != x)
            {
                if (pos != -1)
                    ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, pos)),
                                                    PointToScreen(new Point(Width, pos)), SystemColors.Window);
                if (x != -1)
                    ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, x)),
                                                    PointToScreen(new Point(Width, x)), SystemColors.Window);
                pos = x;
            }
        }
        /// <summary>
        /// Ends a row drag. The row just above the guide line (pos - 1) is the one to insert after.
        /// Nothing moves when that row sits right above the dragged row. Nothing moves either when
        /// the line is at the top, the dragged row is row 0 and the project summary task is shown.
        /// </summary>
        private void REndMove()
        {
            MovingRow = false;
            if (pos != -1)
            {
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, pos)),
                                                PointToScreen(new Point(Width, pos)),
                                                SystemColors.Window);
                int curr_row = GetRowAt(pos - 1);
                if (row == curr_row + 1)
                    return;
                if (curr_row == -1 && mFile.ProjectHeader.ShowProjectSummaryTask && row == 0)
                    return;

                // GetIndex turns grid row positions into the indexes that MoveTasks passes on.
                // afterRow -1 means the top, but if a real target row maps to -1 the move is
                // cancelled.
                int moveRow = GetIndex(TRows[row]);
                int afterRow = curr_row >= 0 ? GetIndex(TRows[curr_row]) : -1;

                if (afterRow == -1 && curr_row > -1)
                    return;

                MoveTasks(moveRow, afterRow);
            }
        }

        /// <summary>
        /// A collaborative session clears the selection, selects the focused row again and sends
        /// the move to CollaborationManager as unique IDs. Otherwise the view reorders its tasks,
        /// AllItems is refilled, the screen is refreshed and the focus is placed on the moved
        /// block.
        /// </summary>
        private void MoveTasks(int moveRow, int afterRow)
        {
            try
            {
                if (IsCollaborative)
                {
                    List<Task> tasks = mView.GetVisibleTasks();
                    Task taskRowToMove = tasks[moveRow];
                    // Inserting at the top uses the task whose unique ID is 0 as the target.
                    Task taskToMoveToRow = afterRow >= 0 ? tasks[afterRow] : mFile.getTaskByUniqueID(0);
                    int currentRowIndex = -1;
                    if (FocusedCell != null)
                    {
                        currentRowIndex = TRows.IndexOf(FocusedCell.PRow);
                    }
                    SelectedCells.Clear();

                    if (currentRowIndex != -1)
                    {
                        // The focused row is selected again through its second cell (index 1).
                        SelectCell(TRows[currentRowIndex].Cells[1],true);
                    }

                    CollaborationManager.Instance.MoveTasks(taskRowToMove.UniqueID, taskToMoveToRow.UniqueID);
                }
                else
                {
                    TCell focusCell = null;
                    int currentRowIndex = -1;
                    mView.MoveTask(moveRow, afterRow);
                    AllItems.Clear();
                    // AllItems gets its own copy of the view's task list through GetRange rather
                    // than sharing the same list.
                    AllItems.AddRange(((List<object>)mView.AllTasks).GetRange(0, ((List<object>)mView.AllTasks).Count));  //Clone
                    Global.app.changesWereMade = true;

                    if (FocusedCell != null)
                    {
                        currentRowIndex = TRows.IndexOf(FocusedCell.PRow);
                        // The focused row's new index becomes afterRow if it was above the target,
                        // or afterRow + 1 otherwise. Example: focus at 7 with afterRow 3 gives 4.
                        if (currentRowIndex != -1)
                            currentRowIndex = currentRowIndex < afterRow ? afterRow : afterRow + 1;
                    }
                    SelectedCells.Clear();
                    ScreenControlParent.RefreshScreen(true, false);
                    if (currentRowIndex < TRows.Count && currentRowIndex != -1)
                    {
                        SelectRow(TRows[currentRowIndex], true);
                    }
                    else
                    {
                        // When no focused row was found, focusCell stays null and SelectCell
                        // receives null.
                        if (currentRowIndex != -1)
                            focusCell = TRows[currentRowIndex].Cells[1];
                        SelectCell(focusCell, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion


        /// <summary>
        /// Sum of the heights of the visible rows in pixels; the column header is not included.
        /// </summary>
        public int TotalHeightOfTheRows
        {
            get
            {
                int result = 0;
                foreach (TRow row in TRows)
                    if (row.Visible)
                        result += row.Height;
                return result;
            }
        }
        /// <summary>
        /// Finds the earliest start and latest finish over visible task and assignment rows,
        /// reading Tag or, when Tag is null, Tag2. start is seeded with the project finish and
        /// finish with the earliest start, so any row moves them outward. Null tasks are skipped.
        /// If an exception is thrown, the project's own range is used.
        /// </summary>
        public void GetStartAndFinishDatesForVisibleItems(out DateTime start, out DateTime finish, bool ConsiderBarText, Timescale timescale, Point Zoom, bool IsPrinting)
        {
            start = mFile.ProjectHeader.FinishDate;
            finish = mFile.EarliestStart;
            try
            {
                var bmp = new Bitmap(1, 1);
                var g = Measurement.Graphics;

                foreach (TRow r in TRows)
                {
                    if (!r.Visible) continue;
                    object tag = null;
                    if (r.Tag != null) tag = r.Tag;
                    else tag = r.Tag2;
                    if (tag == null)
                        continue;

                    if (tag is Task)
                    {
                        Task task = (Task)tag;
                        if (!task.IsNull)
                        {
                            if (task.Start < start) start = task.Start;
                            if (task.Finish > finish) finish = task.Finish;

                            // With bar text counted, each task's range is widened by the size of
                            // its left and right bar text, turned into days. unitsPerDay is the
                            // bottom tier's unit size per day, and margins of 20 on the left and
                            // 15 on the right are added. Example: left text 40 at 10 per day moves
                            // start back by ceil(60/10) = 6 days.
                            if (ConsiderBarText && timescale != null)
                            {
                                float unitSize = GanttUnit.GetUnitSize(timescale, mFile.DatePattern, Zoom.X);
                                DateTime startTime = DateTime.Now;
                                // The length of one bottom-tier unit is measured from
                                // DateTime.Now, so for units of varying length the current one is
                                // used.
                                TimeSpan dateUnit = GanttUnit.AddUnit(startTime, timescale.BottomTier.Units, timescale.BottomTier.Count) - startTime;
                                float unitsPerDay = unitSize / (float)dateUnit.TotalDays;
                                float dayDistance = GanttUnit.GetStep(timescale, mFile.DatePattern, timescale.BottomTier.Units,
                                                     timescale.Size, timescale.BottomTier.Count, timescale.Same, Zoom.X );
                                SizeF colSize = new SizeF(dayDistance, Math.Max(1, ScreenControlParent.View.GLayout.BarHeight) * Zoom.Y / 100);

                                // Both text lengths are set to -1 before ComputeBarTextLength
                                // fills them in.
                                task.LeftBarTextLength = task.RightBarTextLength = -1;

                                DrawTask.ComputeBarTextLength(task, mFile, g, colSize, mFile.OptionsViewDate.Default, ScreenControlParent.View.Name,
                                    true, mFile.Lang, Zoom);
                                DateTime left = task.Start.Date.AddDays(-Math.Ceiling((double)(20 + task.LeftBarTextLength) / unitsPerDay));
                                if (left < start) start = left;
                                DateTime right = task.Finish.Date.AddDays(Math.Ceiling((double)(15 + task.RightBarTextLength) / unitsPerDay));
                                if (right > finish) finish = right;
                            }

                        }
                    }
                    if (tag is ResourceAssignment)
                    {
                        ResourceAssignment assign = (ResourceAssignment)tag;

                        if (assign.Start < start) start = assign.Start;
                        if (assign.Finish > finish) finish = assign.Finish;
                    }
                }
                g.Dispose();
                bmp.Dispose();
            }
            catch
            {
                start = mFile.EarliestStart;
                finish = mFile.ProjectHeader.FinishDate;
            }

            // If a bound still holds its seed value, no row set it, and the project's own date is
            // used instead.
            if (start == mFile.ProjectHeader.FinishDate) start = mFile.EarliestStart;
            if (finish == mFile.EarliestStart) finish = mFile.ProjectHeader.FinishDate;
        }
        #region [  PRINT  ]
        /// <summary>
        /// Counts pages across (X) and down (Y) at the given zoom percentages. Columns fill a page
        /// until the next one would overflow, then a new page starts; a single oversized column
        /// still gets its own page. Example: page width 500 with columns 300, 150 and 100 at 100%
        /// gives 450 on the first page and 100 on the second, so X = 2.
        /// </summary>
        public Point PrintPagesOccupiedAtZoom(SizeF PageSize, int ZoomX, int ZoomY)
        {
            Point result = new Point(0, 0);
            int ww = 0;

            result.X = 1;
            int w;
            foreach (TColumn c in TColumns)
            {
                w = c.Width * ZoomX / 100;
                if (ww + w <= PageSize.Width)
                    ww += w;
                else
                {
                    result.X++;
                    ww = w;
                }
            }

            // Every page of rows starts with the column header's height, so each new page begins
            // at the header height plus the row that overflowed.
            int hh = TColumns[0].Height * ZoomY / 100;
            result.Y = 1;
            foreach (TRow r in TRows)
            {
                int h;
                if (r.Visible)
                {
                    h = r.Height * ZoomY / 100;
                    if (hh + h <= PageSize.Height)
                        hh += h;
                    else
                    {
                        result.Y++;
                        hh = TColumns[0].Height * ZoomY / 100 + h;
                    }
                }
            }
            return result;
        }
        #endregion


        /// <summary>
        /// A table date format of 255 means the file's default date format is used. Each cell's
        /// Text is set to null so that text formatted with the old pattern is dropped.
        /// </summary>
        public void ApplyOptions()
        {
            this.DatePattern = mTable.DateFormat == 255 ? (DatePattern = mFile.OptionsViewDate.Default) : (DatePattern = mTable.DateFormat);

            foreach (TRow r in TRows.GetList())
                foreach (TCell cell in r.Cells)
                    cell.Text = null;

            Invalidate(true);
        }


        /// <summary>
        /// Shows the outline down to level, with the selection saved and restored around it.
        /// Collapsed rows with sub rows above that level are expanded, and expanded rows exactly at
        /// that level are collapsed. TRows.Count is read again on every pass.
        /// </summary>
        public void ShowLevel(int level)
        {
            SaveSelection(false);
            for (int i = 0; i < TRows.Count; i++)
            {
                if (!TRows[i].Expanded && TRows[i].SubRows.Count > 0 && TRows[i].Level < level )
                    RaiseBeforeExpand(i, null);
                if (TRows[i].Expanded && TRows[i].Level == level)
                    RaiseBeforeCollapse(i, null);

            }
            RestoreSelection(false);
        }
        /// <summary>
        /// In a multiple-project screen, every collapsed row and every row with a subproject to
        /// load is expanded, even if it has no sub rows. On other screens, a row is expanded only
        /// if it is collapsed and has sub rows, or if it needs a subproject load.
        /// </summary>
        public void ExpandAll()
        {
            for (int i = 0; i < TRows.Count; i++)
            {
                if (mView != null && mView.ScreenType == ScreenTypes.MultipleProject)
                {
                    if (!TRows[i].Expanded || TRows[i].MustLoadSubProject)
                        RaiseBeforeExpand(i, null);
                }
                else
                {
                    if (!TRows[i].Expanded && TRows[i].SubRows.Count > 0 || TRows[i].MustLoadSubProject)
                        RaiseBeforeExpand(i, null);
                }
            }
        }
        public void CollapseAll()
        {
            // Walks from the last row upward, so rows at higher indexes are collapsed before their
            // parents.
            for (int i = TRows.Count - 1; i >= 0; i--)
            {
                if (TRows[i].Expanded )
                    RaiseBeforeCollapse(i, null);
            }
        }

        public void ExpandSelected()
        {
            SelectRows(false);
            // Loops over a clone of SelectedRows. A row is passed to RaiseBeforeExpand only when
            // it is the only selected row.
            List<object> rowsClone = (List<object>)SelectedRows.Clone();
            // this is used to autoscroll to last selected
            bool onlyOne = rowsClone.Count == 1;
            foreach (TRow r in rowsClone)
                if (!r.Expanded || r.MustLoadSubProject)
                    if (TRows.IndexOf(r) >= 0)
                        RaiseBeforeExpand(TRows.IndexOf(r), onlyOne ? r : null);
        }
        /// <summary>
        /// Each pass looks for one selected leaf row whose parent is not selected and adds that
        /// parent to the selection with Ctrl held. The scan then starts again, because SelectedRows
        /// has changed. skipped keeps a leaf from being handled twice. When no such leaf remains,
        /// every expanded selected row is collapsed.
        /// </summary>
        public void CollapseSelected()
        {
            SelectRows(false);

            // find first collapsable row
            bool found;
            LinkedList<TRow> skipped = new LinkedList<TRow>();
            do
            {
                found = false;
                foreach (TRow r in SelectedRows)
                {
                    if (r.SubRows.Count == 0 && r.Parent != null && !skipped.Contains(r) && !SelectedRows.Contains(r.Parent))
                    {
                        skipped.AddLast(r);
                        // select parent
                        KeyControl = true;
                        SelectRow(r.Parent, false);
                        KeyControl = false;
        found = true;
                        break;
                    }
                }
            } while (found);

            bool onlyOne = SelectedRows.Count == 1;
            foreach (TRow r in SelectedRows)
                if (r.Expanded)
                    if (TRows.IndexOf(r) >= 0)
                        RaiseBeforeCollapse(TRows.IndexOf(r), onlyOne ? r : null);
        }

        private void OutlineSelected(int levels)
        {
            //  Outline Code is a positive number or a negative number.Outline Code is a positive number to demote (Indent) and a negative number to promote(Outdent).

            if (levels == 0)
                return;

            // Example: levels -2 calls OutdentSelected(2).
            if (levels > 0)
                IndentSelected(levels);
            else
                OutdentSelected(levels * -1);

        }
        /// <summary>
        /// Works only in HPPMode, outdenting by levels. With more than one row selected, every
        /// selected task row is outdented; otherwise only the focused row's task is.
        /// m_IsInIndentOutdent is set and the selection saved on entry, and every shown return
        /// restores the selection and clears the flag. Outside collaboration, mView.OutdentTasks
        /// does the work, and a true result marks changes and refreshes the screen.
        /// </summary>
        public void OutdentSelected( int levels = 1 )
        {
            if (Global.HPPMode)
            {
                m_IsInIndentOutdent = true;
                SaveSelection(false);


                Velvario.MPPPCL.Support.Collections.ArrayList tasksSelected = GetSelectedRows();
                if (tasksSelected.Count > 1)
                {
                    List<Task> taskList = new List<Task>();
                    // Selected rows whose Tag is not a Task are left out of the list.
                    foreach (TRow twoselected in tasksSelected)
                    {
                        if (twoselected.Tag is Task t)
                            taskList.Add(t);
                    }


                    if (IsCollaborative)
                    {
                        CollaborationManager.Instance.Outdent(taskList.Select(t => t.UniqueID).ToList());

                    }
                    else
                    {
                        // In the multi-row branch, the project summary check runs only on the
                        // non-collaborative path. In the single-row branch below, the same check
                        // runs before the collaborative call.
                        if (mFile.ProjectHeader.ShowProjectSummaryTask)
                        {
                            if (taskList.Contains(mFile.ProjectTask) || mFile.ProjectTask == null)
                            {
                                ShowMessageBox?.Invoke(mFile.Lang.ValueForKeyNewLine("kIndentOutdent_ProjectSummary_Error"), Global.ProductName);
                                RestoreSelection(false);
                                m_IsInIndentOutdent = false;
                                return;
                            }
                        }

                        if (mView.OutdentTasks(taskList, levels))
                        {
                            Global.app.changesWereMade = true;
                            ScreenControlParent.RefreshScreen(true, false);
                        }
                    }
                }
                else
                {
                    if (FocusedCell == null)
                    {
                        RestoreSelection(false);
                        m_IsInIndentOutdent = false;
                        return;
                    }

                    // The focused row's Tag is cast to Task. A null Tag gives a null task and an
                    // early return.
                    Task task = (Task)FocusedCell.PRow.Tag;
                    if (task == null)
                    {
                        RestoreSelection(false);
                        m_IsInIndentOutdent = false;
                        return;
                    }

                    if (mFile.ProjectHeader.ShowProjectSummaryTask)
                    {
                        if (task == mFile.ProjectTask || mFile.ProjectTask == null)
                        {
                            ShowMessageBox?.Invoke(mFile.Lang.ValueForKeyNewLine("kIndentOutdent_ProjectSummary_Error"), Global.ProductName);
                            RestoreSelection(false);
                            m_IsInIndentOutdent = false;
                            return;
                        }
                    }

                    if (IsCollaborative)
                    {
                        CollaborationManager.Instance.Outdent(new List<int>() { task.UniqueID });

                    }
                    else
                    {
                        if (mView.OutdentTasks(new List<Task>() { task }, levels))
                        {
                            ScreenControlParent.RefreshScreen(true, false);
                            Global.app.changesWereMade = true;
                        }
                    }
                }

                RestoreSelection(false);
                m_IsInIndentOutdent = false;
            }
        }
    }
}
