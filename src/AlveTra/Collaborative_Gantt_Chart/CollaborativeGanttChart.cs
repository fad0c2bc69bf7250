/*
 * Keeps a Gantt chart grid in step with a collaboration session. When connected, Fill hands
 * loading to the collaboration manager instead of filling the view itself. CollaborativeRefresh
 * rebuilds the view on the main thread under the shared MPP lock. It records the focused cell,
 * selection and highlight before the rebuild and finds them again afterwards by task and column.
 * UpdateFocusCells marks cells and rows that other users have focused or are editing, and keeps
 * the last model list so each refresh can reapply those marks. Task rows are matched by UniqueID
 * and cells by column field type, while rows without a task are addressed by their index among the
 * empty rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CollaborationService.Shared.Models;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;

namespace AlveTra.Collaborative_Gantt_Chart {
    public class CollaborativeGanttChart : SGanttChart {
        readonly object _locker = new object();
        List<int> _selectedRows = new List<int>();
        List<int> _selectedColumns = new List<int>();

        /// <summary>
        /// Cells coloured for other users by the last UpdateFocusCells call, kept so the next call
        /// can reset them before applying new marks.
        /// </summary>
        readonly List<TCell> _focusedCells = new List<TCell>();
        /// <summary>
        /// Rows marked as being edited by another user when no matching cell was found, reset on
        /// the next update.
        /// </summary>
        readonly List<TRow> _rowsInEdit = new List<TRow>();

        /// <summary>
        /// Last focus list received, reapplied by CollaborativeRefresh so the marks reach the
        /// rebuilt rows.
        /// </summary>
        IEnumerable<FocusCellModel> _latestFocusCellModel = new List<FocusCellModel>();

        /// <summary>
        /// Set by CollaborativeRefresh when the view shows a different number of tasks than the
        /// file holds, after the hidden project summary task is discounted.
        /// </summary>
        public bool IsFilterOrAutoFilterUsed;

        public override void Fill(MPPFile mFile, string ViewName) {
            // When offline this behaves like the base chart; when online the manager's
            // UpdateTaskOtherFields call is the only action here.
            if (!CollaborationManager.Instance.Connected) {
                base.Fill(mFile, View.Name);
                return;
            }
            CollaborationManager.Instance.UpdateTaskOtherFields(true);
        }

        /// <summary>
        /// Supplied by the host to marshal work onto the UI thread; if it is null,
        /// CollaborativeRefresh does nothing.
        /// </summary>
        public Action<Action> InvokeOnMainThread;

        public void CollaborativeRefresh(bool refreshEmptyRows = false, bool fill = false) {
            InvokeOnMainThread?.Invoke(() => {
                MPPFile mFile = Global.app.mFile;

                lock (CollaborationManager.MppLocker) {
                    if (fill) {
                        base.Fill(mFile, View.Name);
                    }

                    TCell c = gridControl.FocusedCell;
                    int focusedCellColumnIndex = -1;
                    int focusedCellTaskInRowsIndex = -1;
                    bool isEmptyRow = false;
                    // Row count before the rebuild, needed later to shift focus that sat in the
                    // empty rows below the task rows.
                    int latestRowsCount = gridControl.TRows.Count;
                    if (c != null) {
                        focusedCellColumnIndex = c.PRow.Cells.IndexOf(c);
                        focusedCellTaskInRowsIndex = c.PRow.ParentGrid.TRows.IndexOf(c.PRow);
                        if (focusedCellTaskInRowsIndex == -1) {
                            // A cell outside TRows is taken to be in the empty rows, so its index
                            // is relative to TRowsEmpty.
                            focusedCellTaskInRowsIndex = c.PRow.ParentGrid.TRowsEmpty.IndexOf(c.PRow);
                            isEmptyRow = true;
                        }
                    }
                    int highlight = gridControl.Highlight;

                    SaveGridSelection();
                    ClearGridSelection();
                    int count = mFile.AllTasks.Count;
                    // The hidden project summary task (UniqueID 0) is in AllTasks but never shown,
                    // so it is removed from the count to avoid a false filter flag.
                    if (!mFile.ProjectHeader.ShowProjectSummaryTask && mFile.TasksUniqueIDs.Contains(0)) {
                        count--;
                    }
                    View.Fill(mFile, "Collaborative Gantt Chart");
                    View.AllTasks = View.AllFiltredTasks;

                    IsFilterOrAutoFilterUsed = count != View.AllTasks.Count;

                    RefreshScreen();
                    if (refreshEmptyRows) {
                        // Rebuilds the empty rows with EmptyRowsCount placeholders, then renumbers
                        // the task rows.
                        gridControl.TRowsEmpty = new TRowsCollection(gridControl, gridControl.TColumns);
                        for (var i = 0; i < gridControl.EmptyRowsCount; i++)
                            gridControl.TRowsEmpty.Add(null);
                        gridControl.UpdateRowIndexes(gridControl.TRows);
                    }

                    RestoreGridSelection();
                    if (c != null) {
                        // A focused task row is found again by UniqueID and field type, because
                        // its position may change after the rebuild.
                        if (c.PRow.Tag != null) {
                            SetFocusedCell(c, focusedCellColumnIndex);
                        }
                        else if (!isEmptyRow) {
                            gridControl.FocusedCell = gridControl.TRows[focusedCellTaskInRowsIndex].Cells[focusedCellColumnIndex];
                        }
                        else if (WasEditting) {
                            gridControl.FocusedCell = gridControl.TRowsEmpty[0].Cells[focusedCellColumnIndex];
                        }
                        else {
                            int nowRowsCount = gridControl.TRows.Count;
                            // Keeps focus at the same absolute position. With 10 rows before, 12
                            // now, and focus on empty row 3, 10 - 12 + 3 = 1 gives empty row 1,
                            // which is still position 13.
                            int newFocusedCellTaskInRowsIndex = Math.Min(latestRowsCount - nowRowsCount + focusedCellTaskInRowsIndex, gridControl.TRowsEmpty.Count - 1);
                            if (newFocusedCellTaskInRowsIndex >= 0) {
                                gridControl.FocusedCell = gridControl.TRowsEmpty[newFocusedCellTaskInRowsIndex].Cells[focusedCellColumnIndex];

                            }
                            else {
                                // A negative index means the old position is now a task row. With
                                // 10 before, 15 now and empty row 2, the index is -3, giving
                                // TRows[12], which is position 10 + 2.
                                gridControl.FocusedCell = gridControl.TRows[nowRowsCount + newFocusedCellTaskInRowsIndex].Cells[focusedCellColumnIndex];
                            }
                        }
                    }

                    // Invalidation is skipped because both controls are invalidated once at the
                    // end.
                    UpdateFocusCells(_latestFocusCellModel, false);
                    gridControl.Highlight = highlight;
                    ScrollRangeUpdate();
                }
                
                WasEditting = false;
                // The busy cursor stays while the manager still waits for an edit response.
                if (!CollaborationManager.Instance.WaitEditResponse) {
                    Cursor = Cursors.Default;
                }

                gridControl.Invalidate(true);
                ganttControl.Invalidate(true);
            });
        }

        void ClearGridSelection() {
            gridControl.SelectAll(false);
        }

        void SaveGridSelection() {
            gridControl.SaveSelection(true);
        }

        void RestoreGridSelection() {
            gridControl.RestoreSelection(true);
        }

        public bool WasEditting { get; set; }

        /// <summary>
        /// Looks for the row with the same task UniqueID. It uses the cell at the old column index
        /// when that cell has the same field type, and otherwise the first cell with that field
        /// type. Only the first matching row is searched, and nothing changes if no cell is found.
        /// </summary>
        void SetFocusedCell(TCell focusedCell, int columnIndex = -1) {
            int focusedUniqueId = ((Task)focusedCell.PRow.Tag).UniqueID;
            int focusedFieldType = focusedCell.PColumn.FieldType;
            TCell cell = null;

            foreach (TRow row in gridControl.TRows) {
                if (((Task) row.Tag).UniqueID == focusedUniqueId) {
                    if (columnIndex >= 0 && columnIndex < row.Cells.Count && row.Cells[columnIndex].PColumn.FieldType == focusedFieldType) {
                        cell = row.Cells[columnIndex];
                        break;
                    }

                    foreach (TCell rowCell in row.Cells) {
                        if (rowCell.PColumn.FieldType == focusedFieldType) {
                            cell = rowCell;
                            break;
                        }
                    }

                    break;
                }
            }

            if (cell != null) {
                // The manager flag is false only while focus is set here, and is set back to true
                // afterwards whatever its earlier value was.
                CollaborationManager.Instance.UseTimeStampFromSelectCell = false;
                gridControl.FocusedCell = cell;
                CollaborationManager.Instance.UseTimeStampFromSelectCell = true;
            }
        }

        /// <summary>
        /// Reloads items into the grid and Gantt control, then applies the default expansion.
        /// </summary>
        void RefreshScreen() {
            gridControl.SetAllItems();
            gridControl.RefreshItems(true, false);
            ganttControl.RefreshItems(true);
            gridControl.DefaultExpand();
        }

        /// <summary>
        /// Clears every earlier mark before applying the new list, so cells no longer reported lose
        /// their colour and edit state. Entries from the current user are ignored.
        /// </summary>
        public void UpdateFocusCells(IEnumerable<FocusCellModel> cells, bool toInvalidate = true) {
            int userId = CollaborationManager.Instance.UserId;
            foreach (TCell cell in _focusedCells) {
                cell.CollaborationColor = Color.Transparent;
                cell.PRow.ConcurentEditable = false;
                cell.ConcurentEditable = false;
                cell.TooltipInCollaborative = null;
            }

            foreach (TRow row in _rowsInEdit) {
                row.ConcurentEditable = false;
            }

            _rowsInEdit.Clear();
            _focusedCells.Clear();

            // The sequence is copied so it is read once here and can be stored for later
            // refreshes.
            List<FocusCellModel> focusCellModels = cells.ToList();


            foreach (FocusCellModel focusCellModel in focusCellModels) {
                if (focusCellModel.UserId != userId) {
                    TCell cell = FindCell(focusCellModel);

                    if (cell != null) {
                        cell.CollaborationColor = Color.FromArgb(focusCellModel.Color);
                        // The tooltip name is set only for users in the online list; otherwise it
                        // stays null.
                        if (CollaborationManager.Instance.OnlineUsers.ContainsKey(focusCellModel.UserId)) {
                            cell.TooltipInCollaborative = CollaborationManager.Instance.OnlineUsers[focusCellModel.UserId]
                                .Name;
                        }

                        if (focusCellModel.InEdit) {
                            cell.PRow.ConcurentEditable = true;
                            cell.ConcurentEditable = true;
                        }


                        _focusedCells.Add(cell);
                    }
                    else if (focusCellModel.InEdit) {
                        TRow row = FindRow(focusCellModel);

                        if (row != null) {
                            row.ConcurentEditable = true;
                            _rowsInEdit.Add(row);
                        }
                    }
                }
            }

            _latestFocusCellModel = focusCellModels;

            if (toInvalidate) {
                gridControl.Invalidate(true);
            }
        }

        /// <summary>
        /// A TaskUniqueId of -1 means the target is an empty row, found by EmptyRowIndex with a
        /// bounds check. Otherwise the first row with that UniqueID is searched for the field type,
        /// and no further rows are tried.
        /// </summary>
        TCell FindCell(FocusCellModel focusCellModel) {
            if (focusCellModel.TaskUniqueId != -1) {
                foreach (TRow row in gridControl.TRows) {
                    if (((Task)row.Tag).UniqueID == focusCellModel.TaskUniqueId) {
                        foreach (TCell cell in row.Cells) {
                            if (cell.PColumn.FieldType == focusCellModel.FieldType) {
                                return cell;
                            }
                        }
                        break;
                    }
                }
            }
            else {
                if (focusCellModel.EmptyRowIndex >= 0 && focusCellModel.EmptyRowIndex < gridControl.TRowsEmpty.Count) {
                    foreach (TCell cell in gridControl.TRowsEmpty[focusCellModel.EmptyRowIndex].Cells) {
                        if (cell.PColumn.FieldType == focusCellModel.FieldType) {
                            return cell;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same row lookup as FindCell without matching a column, and returns null when no
        /// row matches or the empty-row index is out of range.
        /// </summary>
        TRow FindRow(FocusCellModel focusCellModel) {
            if (focusCellModel.TaskUniqueId != -1) {
                foreach (TRow row in gridControl.TRows) {
                    if (((Task) row.Tag).UniqueID == focusCellModel.TaskUniqueId) {
                        return row;
                    }
                }
            }
            else {
                if (focusCellModel.EmptyRowIndex >= 0 && focusCellModel.EmptyRowIndex < gridControl.TRowsEmpty.Count) {
                    return gridControl.TRowsEmpty[focusCellModel.EmptyRowIndex];
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Plain holder pairing a display name with a colour.
    /// </summary>
    public class NameAndColor {
        public string Name { get; set; }
        public Color Color { get; set; }
    }
}
