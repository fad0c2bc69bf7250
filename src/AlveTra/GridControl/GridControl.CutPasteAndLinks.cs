/*
 * Grid editing commands: inserting resources, copy, cut, paste and delete of cell selections
 * through the copy/paste, cut and delete managers, whole-row cut and paste of tasks and resources,
 * text styling, task linking, and pixel-position helpers for cells and rows. Most local edits go
 * through mView, set Global.app.changesWereMade, call ScreenControlParent.RefreshScreen, and then
 * restore the saved selection or focus a cell in the same column. In collaborative mode, paste,
 * delete, cut and text-style requests go to CollaborationManager.Instance as view models instead
 * of changing the file directly. State shared across methods includes FocusedCell, SelectedRows,
 * SelectedCells, Clipboard and vScrollBar_Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Mpp.UndoRedo;
using Velvario.MPPPCL;
using AlveTra.Collaborative_Gantt_Chart;
using Velvario.MPPPCL.support.CopyPasteCutDelete;
using Velvario.MPPPCL.support.SharedMPPFieldTypes;
using CollaborationService.Shared.Models;
using AlveTra.Screens;

namespace AlveTra.GridControl
{
	public partial class GridControl : Screens.UserControl
	{
        #region OperationsCreateMethods
        /// <summary>
        /// Inserts new resources. With rows selected, it inserts one resource per distinct selected
        /// index as a block at the lowest index. Without selected rows, it inserts a single
        /// resource at the focused row. It then rebuilds the grid and focuses the cell in the same
        /// column. For example, rows at indices 5, 3 and 5 give the distinct set {3, 5}, so two
        /// resources are inserted starting at index 3.
        /// </summary>
        public void InsertResource()
        {
            // The column used for refocusing comes from the focused cell, so without one there is
            // nothing to anchor the insert on.
            if (FocusedCell == null)
                return;
            if (this.SelectedRows != null && this.SelectedRows.Count > 0)
            {
                int col = TColumns.IndexOf(FocusedCell.PColumn);
                Velvario.MPPPCL.Support.Collections.ArrayList sIndices = new Velvario.MPPPCL.Support.Collections.ArrayList();
                // Several grid rows can resolve to the same index, so duplicates are skipped and
                // the insert count matches the distinct positions.
                foreach (TRow r in this.SelectedRows)
                {
                    int index = GetIndex(r);
                    if (!sIndices.Contains(index))
                        sIndices.Add(index);
                }
                if (sIndices.Count == 0)
                    return;

                // After sorting, the first entry is the lowest index, and the whole block is
                // inserted there.
                sIndices.Sort();
                int row1 = (int)sIndices[0];

                Velvario.MPPPCL.Support.Collections.ICollection rs = mView.InsertResources(row1, sIndices.Count);
                foreach (Resource r in rs)
                    r.SetField((int)ResourceFields.Name, r.Name, null);


                Global.app.changesWereMade = true;
                // SetAllItems rebuilds the grid items so that TRows includes the inserted
                // resources before the new cell is looked up below.
                SetAllItems();
                SelectedCells.Clear();

                ScreenControlParent.RefreshScreen(true);

                TCell ncell;
                // A negative start index falls back to the last grid row. Otherwise the index is
                // mapped to a grid row through GetIndexForVisibleIndex.
                if (row1 < 0)
                    ncell = TRows[TRows.Count - 1].Cells[col];
                else
                    ncell = TRows[GetIndexForVisibleIndex(row1)].Cells[col];

                FocusedCell = null;//we are forcing selected cell to refresh and re-calculate cell location

                SelectCell(ncell, true);
            }
            else
            {
                // The old focused cell is kept so its Selected flag can be cleared after
                // FocusedCell is reset.
                TCell fc = FocusedCell;

                int col = TColumns.IndexOf(FocusedCell.PColumn);
                // This grid position is captured before the insert and reused afterwards to pick
                // the cell to focus.
                int row = TRows.IndexOf(FocusedCell.PRow);
                int index = GetIndex(FocusedCell.PRow);
                Resource r = mView.InsertResource(index);
                // In this branch the grid is rebuilt before the placeholder name is assigned. The
                // multi-row branch does it the other way round.
                SetAllItems();
                r.SetField((int)ResourceFields.Name, "<New Resource>", null);

                Global.app.changesWereMade = true;
                SelectedCells.Clear();

                ScreenControlParent.RefreshScreen(true);

                TCell ncell;
                if (row < 0)
                    ncell = TRows[TRows.Count - 1].Cells[col];
                else
                    ncell = TRows[row].Cells[col];

                FocusedCell = null;//we are forcing selected cell to refresh and re-calculate cell location
                fc.Selected = false;
                SelectCell(ncell, true);
            }
        }

        /// <summary>
        /// Dispatches on the view's item type. Every view whose items are not resources takes the
        /// task path.
        /// </summary>
        internal void InsertNewItem()
        {
            if (mView.ItemsType == ClassType.Resource)
                InsertResource();
            else
                InsertTask();
        }

        /// <summary>
        /// Stores the current grid selection in Clipboard through CopyPasteManager. A
        /// SelectionException goes to the TreatSelectionException handler, if one is attached, and
        /// Clipboard keeps its previous value.
        /// </summary>
        public void CopyUsingCopyPasteManager()
        {
            try
            {
                Clipboard = CopyPasteManager.CopyForSelection(mView, GetSelectedCellsFromGrid());
            }
            catch (SelectionException ex)
            {
                TreatSelectionException?.Invoke(ex, false);
            }
        }

        /// <summary>
        /// Builds the snapshot sent with collaborative edits. It contains the selection bits, every
        /// task's unique ID in mView.AllTasks order, the set of collapsed task IDs, and each table
        /// column's field type. When no matrix is passed, the current grid selection is used.
        /// </summary>
        public CollaborationViewModel GetCollaborationViewModel(BitMatrix bitMatrix = null)
        {
            if (bitMatrix == null)
                bitMatrix = GetSelectedCellsFromGrid();

            // The field types stay index-aligned with mView.Table.Columns, so a selection column
            // number maps directly to its field.
            var columnFlexibleSettings = mView.Table.Columns.Select((c) => ((Column)c).FieldType).ToArray();
            var tuids = new List<int>();
            var collapsedTuids = new HashSet<int>();

            foreach (Task task in mView.AllTasks)
            {
                tuids.Add(task.UniqueID);
                if (task.Collapsed)
                    collapsedTuids.Add(task.UniqueID);
            }

            return new CollaborationViewModel()
            {
                Selection = bitMatrix.GetSharedBitMatrix(),
                TaskUniqueIdList = tuids,
                CollapsedTasksUniqueIds = collapsedTuids,
                ColumnsFieldType = columnFlexibleSettings
            };
        }

        /// <summary>
        /// Pre-converts clipboard text for a collaborative paste. It only runs when the clipboard
        /// holds plain text without a JSON payload; otherwise it returns null. Tab-separated cells
        /// are placed starting at the selection's top-left column. Each non-empty value is
        /// converted to a shared object and stored under its text, then under its field type, so
        /// the same text in the same field is converted only once whatever row it came from.
        /// </summary>
        public Dictionary<string, Dictionary<int, object>> GetCollaborativeSharedObjectDictionaryForPaste(BitMatrix bitMatrix, ClipboardData clipboard)
        {
            Dictionary<string, Dictionary<int, object>> sharedObjectsDictionary = null;
            if (clipboard.UnicodeText != null && clipboard.ClipboardFormatJson == null)
            {
                string[] rows = clipboard.UnicodeText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                var columns = mView.Table.Columns;
                // The anchor row is the smallest selected row, and the anchor column is the
                // smallest column selected within that row. For example, cells (2,4), (2,3) and
                // (3,1) give top row 2 and left column 3.
                int topRow = bitMatrix.GetSelectedCells().Select(cell => cell.row).Min();
                int leftCol = bitMatrix.GetSelectedCells().Where(cell => cell.row == topRow).Select(cell => cell.col).Min();
                sharedObjectsDictionary = new Dictionary<string, Dictionary<int, object>>();
                for (int i = 0; i < rows.Length; i++)
                {
                    string tabRow = rows[i];
                    // Text that ends with a newline splits into a final empty element, which is
                    // skipped. Other empty lines split into one empty cell and add nothing.
                    if (i == rows.Length - 1 && tabRow == String.Empty)
                        continue;

                    string[] textCell = tabRow.Split('\t');
                    int leftIndex = leftCol;
                    for (int j = 0; j < textCell.Length; j++)
                    {

                        // Empty cells and cells that would land past the last column are skipped.
                        // For example, with left column 3 and five columns, "a\tb\tc" maps a to
                        // column 3 and b to column 4, and c is dropped.
                        if (textCell[j] != String.Empty && j + leftIndex < columns.Count)
                        {
                          	string stringValueToPaste = textCell[j];
                            // Predecessor text is normalised through FieldValuesCorrector. If that
                            // throws, the original text is used unchanged.
                            try {
                                if(((Column)columns[leftIndex + j]).FieldType == (int)TaskFields.Predecessors)
                                {
                                    stringValueToPaste = FieldValuesCorrector.GetCorrectPredecessorValue(stringValueToPaste);
                                }

                            } catch (Exception)
                            {

                            }
                            int fieldType = ((Column)columns[leftIndex + j]).FieldType;

                            // The field is always created as a task field, whatever the view's
                            // item type.
                            object sharedObject = SharedMPPFieldUtils.GetSharedObject(MPPField.CreateField(mFile,ClassType.Task, fieldType, stringValueToPaste, true));
                            // The first conversion stored for a given text and field type is kept,
                            // and later duplicates are ignored.
                            if (!sharedObjectsDictionary.ContainsKey(stringValueToPaste))
                                sharedObjectsDictionary[stringValueToPaste] = new Dictionary<int, object>();
                            if (!sharedObjectsDictionary[stringValueToPaste].ContainsKey(fieldType))
                                sharedObjectsDictionary[stringValueToPaste][fieldType] = sharedObject;
                        }
                    }
                }
            }
            return sharedObjectsDictionary;
        }

        /// <summary>
        /// Pastes Clipboard into the current selection and does nothing when the clipboard is
        /// empty. In collaborative mode it sends the clipboard, the view model and the
        /// pre-converted values to the collaboration manager, and no local refresh happens here.
        /// Otherwise it pastes locally, wrapped in SaveSelection and RestoreSelection.
        /// </summary>
        public void PasteUsingCopyPasteManager()
        {
            if (Clipboard == null)
                return;
            try
            {
                BitMatrix selectedCells = GetSelectedCellsFromGrid();
                if (IsCollaborative)
                    CollaborationManager.Instance.Paste(Clipboard, GetCollaborationViewModel(selectedCells), GetCollaborativeSharedObjectDictionaryForPaste(selectedCells, Clipboard));
                else
                {
                    SaveSelection(false);
                    try
                    {
                        // Predecessor errors are caught here so that the change flag, the refresh
                        // and the selection restore below still run, and the message is passed to
                        // the file's handler, if one is attached.
                        CopyPasteManager.PasteForSelection(mView, selectedCells, Clipboard);
                    }
                    catch (MPPPredecessorsException except)
                    {
                        mFile.ShowPredecessorsExceptionMessageForTasks?.Invoke(except.GetPredecessorExceptionMessage(mFile.Lang));
                    }
                    Global.app.changesWereMade = true;
                    ScreenControlParent.RefreshScreen(true);
                    RestoreSelection(false);
                }
            }
            catch (SelectionException ex)
            {
                TreatSelectionException?.Invoke(ex, false);
            }
        }

        /// <summary>
        /// Deletion tries three cases in order. First, selected columns may be hidden instead of
        /// cleared. Second, a focused subproject task is deleted as a whole. Third, the selected
        /// cells are deleted, either locally or through the collaboration manager.
        /// </summary>
        public void DeleteUsingDeleteManager(BitMatrix selectedCells = null)
        {
            // When only non-fixed columns are selected, more than one non-fixed column exists, and
            // not all of them are selected, the columns are hidden instead. For example, with four
            // non-fixed columns and two selected, those two are hidden. With all four selected,
            // execution falls through to deleting cell contents.
            if (!SelectedColumns.Any(c => c.Fixed) && SelectedColumns.Count > 0)
            {
                if (TColumns.Where(col => !col.Fixed).Count() > 1 && !AllNonFixedColumnsSelected)
                {
                    HideColumn();
                    return;
                }
            }

            if (FocusedCell != null)
            {
                if (FocusedCell.PRow.Tag != null)
                {
                    // A focused subproject task is removed with DeleteSubTask, and the selection
                    // matrix is not consulted.
                    if (FocusedCell.PRow.Tag is Task)
                    {
                        Task task = (Task)FocusedCell.PRow.Tag;
                        if (task.IsSubprojectTask)
                        {
                            mView.DeleteSubTask(task);
                            Global.app.changesWereMade = true;
                            ScreenControlParent.RefreshScreen(true);
                            return;
                        }
                    }
                }
            }

            try
            {
                // Callers may pass a precomputed matrix; otherwise the current grid selection is
                // read.
                if (selectedCells == null)
                    selectedCells = GetSelectedCellsFromGrid();

                if (IsCollaborative)
                    CollaborationManager.Instance.Delete(GetCollaborationViewModel(selectedCells));
                else
                {
                    SaveSelection(false);
                    DeleteManager.DeteleForSelection(mView, selectedCells);

                    Global.app.changesWereMade = true;

                    ScreenControlParent.RefreshScreen(true);
                    RestoreSelection(false);
                }
            }
            catch (SelectionException)
            {
                //Cells inside the grid have been selected. This message is annoying since there is no multi-cell selection.
                ScreenControlParent.RefreshScreen(true);
            }
        }

        /// <summary>
        /// Cuts the selection. In collaborative mode it copies into the local Clipboard first and
        /// then sends a delete request, so the data is captured before the delete is issued.
        /// Locally, CutManager returns the clipboard contents and removes the data in one call.
        /// </summary>
        public void CutUsingCutManager()
        {
            try
            {
                BitMatrix selectedCells = GetSelectedCellsFromGrid();
                if (IsCollaborative)
                {
                    Clipboard = CopyPasteManager.CopyForSelection(mView, selectedCells);
                    CollaborationManager.Instance.Delete(GetCollaborationViewModel(selectedCells));
                }
                else
                {
                    SaveSelection(false);
                    Clipboard = CutManager.CutForSelection(mView, selectedCells);
                    Global.app.changesWereMade = true;
                    ScreenControlParent.RefreshScreen(true);
                    RestoreSelection(false);
                }
            }
            catch (SelectionException ex)
            {
                TreatSelectionException?.Invoke(ex, false);
            }
        }

        /// <summary>
        /// Cuts whole task rows. It needs a focused cell, and it needs either a row that holds an
        /// item or more than one selected item. Columns must be either unselected or all selected.
        /// Several selected items are cut together; otherwise only the focused row's item is cut.
        /// Focus then moves to the same grid position in the same column.
        /// </summary>
        public void CutTask()
        {
            if (FocusedCell == null)
                return;
            
            if (FocusedCell.PRow.Tag == null && this.SelectedItems.Count <= 1)
                return;

            // A partial column selection cancels the row cut. For example, with 10 columns and 3
            // selected, nothing happens.
            if (this.SelectedColumns.Count != 0 && this.SelectedColumns.Count != this.TColumns.Count)
                return;
            
            TCell fc = FocusedCell;

            int col = TColumns.IndexOf(FocusedCell.PColumn);
            int row = TRows.IndexOf(FocusedCell.PRow);
            if (this.SelectedItems.Count > 1)
            {
                mView.CutTasks(this.SelectedItems.ToArrayList());
            }
            else
            {
                int index = GetIndex(FocusedCell.PRow);
                // An index of -1 means the focused row has no item position, so nothing is cut.
                if (index == -1)
                    return;
                mView.CutTask(index);
            }
            SetAllItems();

            Global.app.changesWereMade = true;

            SelectedCells.Clear();

            ScreenControlParent.RefreshScreen(true);

            TCell ncell;
            // After the cut, the saved position can be past the last data row, and it is -1 when
            // the focused row was not a data row. In both cases focus moves to the first empty
            // row.
            if (row >= TRows.Count || row == -1)
                ncell = TRowsEmpty[0].Cells[col];
            else
                ncell = TRows[row].Cells[col];

            FocusedCell = null;//we are forcing selected cell to refresh and re-calculate cell location
            fc.Selected = false;

            SelectCell(ncell, true);
        }

        /// <summary>
        /// Does the same as CutTask for resource rows. The guards are the same, several selected
        /// items go through CutResources, and focus is restored the same way.
        /// </summary>
        public void CutResource()
        {
            if (FocusedCell == null)
                return;

            if (FocusedCell.PRow.Tag == null && this.SelectedItems.Count <= 1)
                return;

            if (this.SelectedColumns.Count != 0 && this.SelectedColumns.Count != this.TColumns.Count)
                return;

            TCell fc = FocusedCell;

            int col = TColumns.IndexOf(FocusedCell.PColumn);
            int row = TRows.IndexOf(FocusedCell.PRow);

            if (this.SelectedItems.Count > 1)
            {
                mView.CutResources(this.SelectedItems.ToArrayList());
            }
            else
            {
                int index = GetIndex(FocusedCell.PRow);
                if (index == -1)
                    return;
                mView.CutResource(index);
            }
            SetAllItems();

            Global.app.changesWereMade = true;

            SelectedCells.Clear();

            ScreenControlParent.RefreshScreen(true);

            TCell ncell;
            if (row >= TRows.Count || row == -1)
                ncell = TRowsEmpty[0].Cells[col];
            else
                ncell = TRows[row].Cells[col];

            FocusedCell = null;//we are forcing selected cell to refresh and re-calculate cell location
            fc.Selected = false;

            SelectCell(ncell, true);
        }

        internal bool CutToClipboard()
        {
            return false;
        }

        /// <summary>
        /// Pastes previously cut tasks at the focused row's index. It stops when the file has no
        /// pending tasks to paste or the row has no index.
        /// </summary>
        public void PasteTask()
        {
            if (FocusedCell == null)
                return;
            if (!mFile.HasPasteTasks())
                return;

            TCell fc = FocusedCell;

            int index = 0;
            int col = TColumns.IndexOf(FocusedCell.PColumn);
            int row = TRows.IndexOf(FocusedCell.PRow);
            index = GetIndex(FocusedCell.PRow);
            if (index == -1)
                return;
            // At index 0, with the project summary task shown, pasting is refused when the focused
            // row holds the project task or the file has no project task. A localized
            // kInsert_Above_Error message is shown if a message box handler is attached.
            if (index == 0 && mFile.ProjectHeader.ShowProjectSummaryTask && FocusedCell.PRow.Tag != null)
            {
                if (FocusedCell.PRow.Tag == mFile.ProjectTask || mFile.ProjectTask == null)
                {
                    if (ShowMessageBox != null)
                    {
                        string m1 = mFile.Lang.ValueForKeyNewLine("kInsert_Above_Error");
                        ShowMessageBox(m1, Global.ProductName);
                    }
                    return;
                }
            }
            mView.PasteTask(index);

            SetAllItems();

            Global.app.changesWereMade = true;

            SelectedCells.Clear();

            ScreenControlParent.RefreshScreen(true);

            TCell ncell;
            // A negative grid position falls back to the last data row.
            if (row < 0)
                ncell = TRows[TRows.Count - 1].Cells[col];
            else
                ncell = TRows[row].Cells[col];

            FocusedCell = null; //we are forcing selected cell to refresh and re-calculate cell location
            fc.Selected = false;

            SelectCell(ncell, true);
        }

        /// <summary>
        /// Pastes pending resources at the focused row's index. It has the same guards and
        /// refocusing as PasteTask, but no project-summary check.
        /// </summary>
        public void PasteResource()
        {
            if (FocusedCell == null)
                return;
            if (!mFile.HasPasteResources())
                return;

            TCell fc = FocusedCell;

            int index = 0;
            int col = TColumns.IndexOf(FocusedCell.PColumn);
            int row = TRows.IndexOf(FocusedCell.PRow);
            index = GetIndex(FocusedCell.PRow);
            if (index == -1)
                return;
            
            mView.PasteResource(index);

            SetAllItems();

            Global.app.changesWereMade = true;

            SelectedCells.Clear();

            ScreenControlParent.RefreshScreen(true);

            TCell ncell;
            if (row < 0)
                ncell = TRows[TRows.Count - 1].Cells[col];
            else
                ncell = TRows[row].Cells[col];

            FocusedCell = null; //we are forcing selected cell to refresh and re-calculate cell location
            fc.Selected = false;

            SelectCell(ncell, true);
        }

        internal bool PasteFromClipboard()
        {
            return true;
        }

        internal bool ClearContent()
        {
            return true;
        }

		private void ClearPercentComplete(Task myTask)
        {
        }

        /// <summary>
        /// Checks the local properties of all the currently selected items and builds the TextStyleEx object accurately reporting the current aspect of selection.
        /// </summary>
        /// <returns>TextStyleEx</returns>
        public TextStyleEx GetTextStyle()
        {
            TextStyleEx style = null;
            // Rows take priority over cells. For rows, the Name column's style stands for the
            // whole row, while each cell uses its own column's field. With nothing selected, null
            // is returned.
            if (SelectedRows.Count > 1)
            {
                // Enumerate the target styles, exclude any null entries
                var styles = from t in SelectedRows.Cast<TRow>()
                             where t != null && (t.Tag) != null
                             select mView.GetItemTextStyle(t.Tag, (int)GridColumnFields.Name) into ts
                             where ts != null
                             select ts;
                // Pick the first target for summary, if exists
                style = styles.FirstOrDefault();
                // check rest of them for conflicts
                if (styles.Count() > 1)
                    style.isStyleUnset = styles.Skip(1).Any(s => s.Bold != style.Bold || s.Italic != style.Italic);
            }
            else if (SelectedRows.Count == 1)
            {
                TRow r = (TRow)SelectedRows[0];
                style = mView.GetItemTextStyle(r.Tag, (int)GridColumnFields.Name);
            }
            else if (SelectedCells.Count > 1)
            {
                // Enumerate the target styles, exclude any null entries
                var styles = from t in SelectedCells.Cast<TCell>()
                             where t != null && (t.Tag) != null
                             select mView.GetItemTextStyle(t.Tag, (t.PColumn.FieldType)) into ts
                             where ts != null
                             select ts;
                // Pick the first target for summary, if exists
                style = styles.FirstOrDefault();
                // check rest of them for conflicts
                if (styles.Count() > 1)
                    style.isStyleUnset = styles.Skip(1).Any(s => s.Bold != style.Bold || s.Italic != style.Italic);
            }
            else if (SelectedCells.Count == 1)
            {
                // A single selected cell is read through TopLeftCell.
                TCell c = SelectedCells.TopLeftCell;
                int fieldType = c.PColumn.FieldType;
                style = mView.GetItemTextStyle(c.Tag, fieldType);
            }
            return style;
        }

        /// <summary>
        /// Clears the textstyles of all the current local multiple selection of cells or rows 
        /// </summary>
        public void ClearFormatting()
        {
            // An undo action of type TaskTextStyle is registered before any style is cleared.
            mFile.undoManager.RegisterAction(ActionType.TaskTextStyle, null, ClassType.Any, (int)GridColumnFields.Name);
            // Selected rows take priority over cells. Rows clear formatting only on the Name
            // field, while cells clear it on their own field.
            if (SelectedRows.Count > 0)
            {
                foreach (TRow r in SelectedRows)
                {
                    mView.ClearFormatting(r.Tag, (int)GridColumnFields.Name);
                }
            }
            else if (!SelectedCells.IsEmpty)
            {
                foreach (TCell c in SelectedCells)
                {
                    int index = c.PColumn.FieldType;
                    mView.ClearFormatting(c.Tag, index);
                }
            }
            ScreenControlParent.RefreshScreen(false,false);
            // Row heights are recalculated after the reset.
            AutoresizeRows();
        }

        /// <summary>
        /// Applies the TextStyleEx object as an update to the new styles of all the local selected rows or cells. 
        /// </summary>
        /// <param name="_field"></param>
        /// <param name="value"></param>
        public void UpdateTextStyle(TextStyleFields _field, object value)
        {
            // An undo action is registered first. Then the single style attribute is applied to
            // the Name field of each selected row or, if no rows are selected, to each selected
            // cell's own field.
            mFile.undoManager.RegisterAction(ActionType.TaskTextStyle, null, ClassType.Any, (int)GridColumnFields.Name);

            if (SelectedRows.Count > 0)
            {
                foreach (TRow r in SelectedRows)
                {
                    mView.UpdateItemTextStyle(r.Tag, _field, value, (int)GridColumnFields.Name);
                }
            }
            else if (!SelectedCells.IsEmpty)
            {
                foreach (TCell c in SelectedCells)
                {
                    int index = c.PColumn.FieldType;
                    mView.UpdateItemTextStyle(c.Tag, _field, value, index);
                }
            }
            ScreenControlParent.RefreshScreen(false,false);
        }

        /// <summary>
        /// Applies the TextStyleEx object to all the grid selected rows or cells.      
        /// </summary>
        /// <param name="style"></param>
        public void SetTextStyle(TextStyleEx style)
        {
            // Applies a complete style. In collaborative mode it sends unique ID and field pairs
            // to the collaboration manager, and nothing is changed or refreshed locally. Otherwise
            // it sets the style on each selected row's Name field or on each selected cell's
            // field.
            mFile.undoManager.RegisterAction(ActionType.TaskTextStyle, null, ClassType.Any, (int)GridColumnFields.Name);

            if (IsCollaborative)
            {
                // Row and cell items are cast to Task, and items whose tag is null are left out.
                // Nothing is sent when no pairs are collected.
                List<UniqueIdAndFieldType> collabObjects = new List<UniqueIdAndFieldType>();
                Task task;
                if (SelectedRows.Count > 0)
                {
                    foreach (TRow r in SelectedRows)
                    {
                        task = (Task)r.Tag;
                        if (task != null)
                            collabObjects.Add(new UniqueIdAndFieldType(task.UniqueID, (int)GridColumnFields.Name));
                    }
                }
                else if (!SelectedCells.IsEmpty)
                {
                    foreach (TCell c in SelectedCells)
                    {
                        int index = c.PColumn.FieldType;
                        task = (Task)c.Tag;
                        if (task != null)
                            collabObjects.Add(new UniqueIdAndFieldType(task.UniqueID, index));
                    }
                }
                if (collabObjects.Any())
                    CollaborationManager.Instance.SetTextStyle(style, collabObjects);
            }
            else
            {
                // Keeping the version of the TextStyle set by the user
                // Fetching to build a new style to avoid having any undefined styles (null values)
                if (SelectedRows.Count > 0)
                {
                    // A copy keeps the style as the user set it, because the style variable is
                    // replaced per item inside the loop.
                    var originalStyle = new TextStyleEx(style);
                    originalStyle.SetStyle(style.isStyleUnset);
                    foreach (TRow r in SelectedRows)
                    {
                        // Keep the value of the style - only if isStyleUnset is false
                        // Grab the existing - based on actual value if isStyleUnset is true
                        if (originalStyle.isStyleUnset)
                        {
                            // When the incoming style is marked unset, which is how GetTextStyle
                            // reports a mixed Bold or Italic selection, each item gets the user's
                            // style but keeps its own Bold and Italic. For example, applying a
                            // colour to one bold row and one plain row keeps one bold and one
                            // plain.
                            style = new TextStyleEx(originalStyle);
                            var targetStyle = mView.GetItemTextStyle(r.Tag, (int)GridColumnFields.Name);
                            style.Bold = targetStyle.Bold;
                            style.Italic = targetStyle.Italic;
                        }
                        mView.SetItemTextStyle(r.Tag, style, (int)GridColumnFields.Name);
                    }
                }
                else if (!SelectedCells.IsEmpty)
                {
                    var originalStyle = new TextStyleEx(style);
                    originalStyle.SetStyle(style.isStyleUnset);
                    foreach (TCell c in SelectedCells)
                    {
                        if (originalStyle.isStyleUnset)
                        {
                            style = new TextStyleEx(originalStyle);
                            var targetStyle = mView.GetItemTextStyle(c.Tag, c.PColumn.FieldType);
                            style.Bold = targetStyle.Bold;
                            style.Italic = targetStyle.Italic;
                        }
                        mView.SetItemTextStyle(c.Tag, style, c.PColumn.FieldType);
                    }
                }
                ScreenControlParent.RefreshScreen(true);
            }
        }

        #endregion

        #region [Task & Predecessor Functions]
        /// <summary>
        /// Returns the task that needs to be operated with
        /// -If a single/selectedcells cells has been selected: the task of the row/focusedcell is returned
        /// -If a multi-selected rows has been selected: the task of the first selected row is returned
        /// </summary>
        /// <returns></returns>
        public Task GetActiveTask()
        {
            // The focused cell's row wins over the selected rows. The tag is cast to Task, so this
            // assumes a task view.
            Task task = null;
            if (FocusedCell != null)
            {
                task = (Task)FocusedCell.PRow.Tag;
            }
            else if (this.SelectedRows.Count > 0)
            {
                task = (Task)((TRow)this.SelectedRows[0]).Tag;
            }
            return task;
        }

        /// <summary>
        /// Collects Task items from the selected rows in the order GetSelectedRows returns them.
        /// Rows without a Task tag are skipped, and summary tasks are dropped unless
        /// excludeSummaries is false.
        /// </summary>
        public List<Task> GetSelectedTasks(bool excludeSummaries = true)
        {
            List<Task> tasks = new List<Task>();
            foreach (TRow row in GetSelectedRows())
            {
                if (row.Tag is Task)
                {
                    Task task = (Task)row.Tag;
                    if ((!excludeSummaries || !task.Summary.Bool))
                        tasks.Add(task);
                }
            }
            return tasks;
        }

        /// <summary>
        /// Links the selected tasks as a chain, where each task becomes a predecessor of the next.
        /// For example, A, B, C gives B the predecessor A and C the predecessor B. Only the first
        /// predecessor error message is kept, and it is shown once after all pairs are processed.
        /// </summary>
        public void LinkTasks()
        {
            List<Task> tasks = GetSelectedTasks(false);
            bool showError = false;
            string message = "";
            if (tasks.Count == 0)
                return;
            // A single task cannot be linked, so a localized alert is shown instead.
            if (tasks.Count == 1)
            {
                string mes = string.Format(mFile.Lang.ValueForKey("kLink_OneTaskAlert"), mFile.Lang.ValueForKey("kLink"), mFile.Lang.ValueForKey("kLink"), mFile.Lang.ValueForKey("kTask")); 
                if (ShowMessageBox != null)
                    ShowMessageBox(mes, mFile.Lang.ValueForKey("kFRMPlanningWizard"));
                return;
            }
            for (int i = 0; i < tasks.Count - 1; i++)
            {
                Task srcTask = tasks[i];
                Task link = tasks[i + 1];
                // A pair is skipped if either task is null, marked IsNull, the same as the other,
                // or has a unique ID of 0 or less.
                if (srcTask != null && link != null && link != srcTask 
                    && !srcTask.IsNull && !link.IsNull
                    && srcTask.UniqueID > 0 && link.UniqueID > 0)
                {
                    try
                    {
                        string predecessors = link.Predecessors.ToString();
                        if (!string.IsNullOrEmpty(predecessors))
                        {
                            // The existing text is split on commas and compared token by token
                            // with the source VisibleID. For example, with "2,4" and source 4,
                            // nothing changes. With source 7, the text becomes "2,4,7".
                            if (!predecessors.Split(',').Contains(srcTask.VisibleID.ToString()))
                            {
                                predecessors = predecessors + "," + srcTask.VisibleID;
                                link.SetField((int)Velvario.MPPPCL.Mpp.TaskFields.Predecessors, predecessors, true);
                            }
                        }
                        else
                        {
                            predecessors = srcTask.VisibleID.ToString();
                            link.SetField((int)Velvario.MPPPCL.Mpp.TaskFields.Predecessors, predecessors, true);
                        }
                        Global.app.changesWereMade = true;
                        // The selection is saved and restored around each successful link's
                        // refresh.
                        SaveSelection(false);
                        ScreenControlParent.RefreshScreen(false);
                        RestoreSelection(false);
                    }
                    catch (MPPPredecessorsException ex)
                    {
                        if (!showError)
                            message = ex.GetPredecessorExceptionMessage(mFile.Lang);
                        showError = true;
                    }
                }
            }
            if (showError)
            {
                if (ShowMessageBox != null)
                    ShowMessageBox(message, Global.ProductName);
            }
        }

        /// <summary>
        /// With one selected task, all of its predecessors are cleared. With several, only
        /// relations whose related task is also selected are removed. For example, if A, B and C
        /// are selected and C has predecessors B and X, only X remains.
        /// </summary>
        public void UnlinkTasks()
        {
            List<Task> tasks = GetSelectedTasks(false);
            bool showError = false;
            string message = "";
            if (tasks.Count == 0)
                return;
            if (tasks.Count == 1)
            {
                Task task = tasks[0];
                if (!task.IsNull)
                    task.SetField((int)Velvario.MPPPCL.Mpp.TaskFields.Predecessors, "", true, false, null, false, false);
                // The change flag is set even when the task is IsNull and no field was written.
                Global.app.changesWereMade = true;
            }
            else
            {
                foreach (Task task in tasks)
                {
                    try
                    {
                        string predecessors = task.Predecessors.ToString();
                        // The predecessor text is parsed into a relation list so individual links
                        // can be filtered out and the list reserialized.
                        MPPRelationList rels = new MPPRelationList(task.ParentFile, predecessors, null);
                        if (rels.RemoveIf((rel) => { return rel.RelTask != null && tasks.Contains(rel.RelTask); }) > 0)
                        {
                            string newPredecessors = rels.ToString();
                            // The field is written only when the reserialized text differs from
                            // the original.
                            if (newPredecessors != predecessors)
                            {
                                task.SetField((int)Velvario.MPPPCL.Mpp.TaskFields.Predecessors, newPredecessors, true);
                                Global.app.changesWereMade = true;
                            }
                        }
                    }
                    catch (MPPPredecessorsException ex)
                    {
                        if (!showError)
                            message = ex.GetPredecessorExceptionMessage(mFile.Lang);
                        showError = true;
                    }
                }
            }
            if (showError)
            {
                if (ShowMessageBox != null)
                    ShowMessageBox(message, Global.ProductName);
            }
            // The refresh and the selection save and restore run in every case, including when
            // nothing changed.
            SaveSelection(false);
            ScreenControlParent.RefreshScreen(false);
            RestoreSelection(false);
        }

        public Velvario.MPPPCL.Support.Collections.ArrayList GetSortedRows()
        {
            Velvario.MPPPCL.Support.Collections.ArrayList sortedRows = new Velvario.MPPPCL.Support.Collections.ArrayList();
            GetSelectedRows();
            return sortedRows;
        }

        public Velvario.MPPPCL.Support.Collections.ArrayList GetSortedItems()
        {
            Velvario.MPPPCL.Support.Collections.ArrayList sortedItems = new Velvario.MPPPCL.Support.Collections.ArrayList();
            GetSelectedRows();
            return sortedItems;
        }

        public Velvario.MPPPCL.Support.Collections.ArrayList GetSortedParents()
        {
            Velvario.MPPPCL.Support.Collections.ArrayList sortedRows = new Velvario.MPPPCL.Support.Collections.ArrayList();
            GetSelectedRows();
            return sortedRows;
        }

        public void IndentTasks()
        {
            IndentSelected();
        }

        public void OutdentTasks()
        {
            OutdentSelected();
        }
        #endregion //#region [Task & Predecessor Functions]
        
        #region Support Methods
        
        /// <summary>
        /// Returns the top-left pixel of the cell under the point. Either coordinate is -1 when it
        /// lies outside a column or a visible row.
        /// </summary>
        private Point GetCellStart(int x, int y)
        {
            Point p = new Point(-1, -1);
            p.X = GetColumnStartAt(x);
            p.Y = GetRowStartAt(y);
            return p;
        }

        /// <summary>
        /// Data rows are positioned by their index in TRows. Empty rows follow the data rows, so
        /// their index is offset by TRows.Count. For example, with 10 data rows, TRowsEmpty[2] is
        /// placed at GetRowStart(12).
        /// </summary>
        public Point GetCellLocation(TCell mCell)
        {
            Point p = new Point(-1, -1);
            int col = TColumns.IndexOf(mCell.PColumn);
            int row = TRows.IndexOf(mCell.PRow);
            if (row < 0)
            {
                row = TRowsEmpty.IndexOf(mCell.PRow);
                p.Y = GetRowStart(TRows.Count + row);
            }
            else
            {
                p.Y = GetRowStart(row);
            }
            p.X = GetColumnStart(col);
            return p;
        }

        /// <summary>
        /// Finds the top of the row containing y by adding row heights from the first data row,
        /// ignoring the scroll offset, until the running total reaches y. Past the data rows,
        /// TRowEmpty's height is used repeatedly. For example, with a 20-pixel header, 18-pixel
        /// rows and y=50, the total goes 38, then 56, and subtracting 18 gives 38.
        /// </summary>
        public Point GetCellLocation(int x, int y)
        {
            Point p = new Point(0, TColumns.Height);
            int col = GetColumnAt(x);
            p.X = GetColumnStart(col);
            TRow r = null;
            int index = 0;
            do
            {
                if (index < TRows.Count)
                {
                    r = TRows[index++];
                }
                else
                {
                    r = TRowEmpty;
                }
                p.Y += r.Height;
            }
            while (p.Y < y);
            p.Y -= r.Height;
            return p;
        }

        /// <summary>
        /// Accepts a pixel value on the y-axis to determine the location of an row 
        /// if that pixel location falls inside that row's height.
        /// </summary>
        /// <param name="y">y-Pixel Location on the Control</param>
        /// <returns>An int representing a pixel location on the y-axis if y is inside the height of an row</returns>
        private int GetRowStartAt(int y)
        {
            // Only rows from the first scrolled row onward are scanned, and scanning stops at the
            // control's height. The result stays -1 for points above the header, past the data
            // rows or below the visible area. For example, with a 20-pixel header, 18-pixel rows,
            // scroll 0 and y=45, row 0 ends at 38 and row 1 spans 38 to 56, so 38 is returned.
            int top = -1;
            int current = TColumns.Height;
            if (y >= current)
            {
                for (int i = vScrollBar_Value; i < TRows.Count; i++)
                {
                    if (current >= Height)
                        break;
                    TRow r = TRows[i];
                    if (!r.Visible)
                        continue;
                    if (current + r.Height > y)
                    {
                        top = current;
                        break;
                    }
                    current += r.Height;
                }
            }
            return top;
        }

        /// <summary>
        /// Accepts an integer representing an index of an row, and then returns the 
        /// start of the grid point of the row. This can be used to position the rows.
        /// </summary>
        /// <param name="index">An Index of an row</param>
        /// <returns>An integer representing a position of the row</returns>
        public int GetRowStart(int index)
        {
            // Adds the heights of visible rows from the scroll position up to, but not including,
            // the index. Indices past TRows read from TRowsEmpty. An index at or before the scroll
            // position returns the header height. For example, with scroll 2, index 5, 18-pixel
            // rows and a 20-pixel header, the result is 20 + 3 × 18 = 74.
            int current = TColumns.Height;
            if (index > vScrollBar_Value)
            {
                for (int i = vScrollBar_Value; i < index; i++)
                {
                    if (i < 0)
                        continue;
                    TRow r;
                    if (i < TRows.Count)
                    {
                        r = TRows[i];
                    }
                    else
                    {
                        r = TRowsEmpty[i - TRows.Count];
                    }
                    if (!r.Visible)
                        continue;
                    current += r.Height;
                }
            }
            return current;
        }

        /// <summary>
        /// Accepts an integer representing an index of an empty row, and then returns the 
        /// start of the grid point of the empty row. This can be used to position the rows.
        /// </summary>
        /// <param name="index">An Index of an row</param>
        /// <returns>An integer representing a position of the row</returns>
        private int GetEmptyRowStart(int index)
        {
            // Starts from the top of the last data row and adds its height if it is visible and
            // not scrolled past, which gives the bottom of the data rows.
            int current = GetRowStart(TRows.Count - 1);
            if (TRows.Count > 0 && vScrollBar_Value < TRows.Count)
            {
                TRow r = TRows[TRows.Count - 1];
                if (r.Visible)
                    current += r.Height;
            }
            // When scrolled past all data rows, counting starts at the first visible empty row.
            // For example, with 10 data rows and scroll 12, counting starts at empty row 2, so
            // index 5 adds the heights of empty rows 2, 3 and 4.
            int start = Math.Max(0, vScrollBar_Value - TRows.Count);
            if (index > start)
            {
                for (int i = start; i < index; i++)
                {
                    if (i < 0)
                        continue;
                    TRow r = TRowsEmpty[i];
                    if (!r.Visible)
                        continue;
                    current += r.Height;
                }
            }
            return current;
        }

        #endregion
	}
}
