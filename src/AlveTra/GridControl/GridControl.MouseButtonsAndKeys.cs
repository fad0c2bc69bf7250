/*
 * Handles mouse and keyboard input for the grid: pressing, releasing and leaving with the mouse,
 * key down, key up and key press, and keyboard navigation of the focused cell. OnMouseDown works
 * out from the pointer position whether the press is on the fill handle, the column header strip,
 * the row header column, a data row or the empty rows below the data. It then starts a resize or
 * move, changes the selection, toggles a row's plus/minus or opens the in-place editor. OnMouseUp
 * ends whatever gesture the press started, applies a pending fill, and on right-click raises the
 * context menu callbacks. KeyControl and KeyShift are modifier flags shared by the mouse and key
 * paths, and characterKey is set by ProcessKey and read by OnKeyPress, so ProcessKey has to see a
 * key before its key press can open the editor. Rows are split between TRows and TRowsEmpty, and
 * many branches fall back from one list to the other when an index comes back as -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Mpp.UndoRedo;
using Velvario.MPPPCL.support.Fill;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;

namespace AlveTra.GridControl
{
    public partial class GridControl
    {
        #region Events

        /// <summary>
        /// Handles the press in a fixed order: the fill handle first, which returns early, then
        /// cleanup of stale modifier flags, then focus, and only when HideEditControl returns true,
        /// dispatch by button. For the left button, y ≤ TColumns.Height is the header strip. Below
        /// it, x less than TColumns[0].Width is the row header column and anything else is a cell.
        /// </summary>
        public void OnMouseDown(MouseEventArgs e)
        {
            // Stored before any early return, so it holds the press point even when the fill
            // handle branch exits straight away.
            clickedLocation = e.Location;

            // A press on the fill handle only arms the fill. The source cells are snapshotted
            // here, and the fill itself runs in OnMouseUp because _inFillAction stays true until
            // the release.
            if (IsMouseOnFillControl(new Point(e.X, e.Y)))
            {
                if (!SelectedCells.IsEmpty)
                {
                    // ToList takes a copy of the current selection as the fill source, and its
                    // top-left cell becomes the anchor. With an empty selection the previous
                    // FillSelection is left untouched, but the fill is still armed.
                    SelectedCells.FillSelection = SelectedCells.ToList();
                    SelectedCells.FirstSelectedCell = SelectedCells.TopLeftCell;
                }
                _inFillAction = true;
                return;
            }

            // KeyControl comes from OnKeyDown and can still be true when Control is no longer
            // held, so the live ModifierKeys value is used to clear it. Only a state of exactly
            // Control keeps the flag, which means Control+Shift also clears it. Clearing it also
            // triggers a redraw of the parent screen.
            if (KeyControl && ModifierKeys != Keys.Control)
            {
                KeyControl = false;
                ScreenControlParent.RefreshScreen(true, false);
            }

            // The same reconciliation for Shift, but without a redraw.
            if (ModifierKeys != Keys.Shift && KeyShift)
            {
                KeyShift = false;
            }

            // The grid takes focus before the editor is closed. If HideEditControl returns false,
            // nothing below runs, so the press has no further effect beyond focus and the flag
            // cleanup above.
            Focus();
            if (HideEditControl())
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Header strip press. The previous anchor column is saved in temp before both
                    // anchors are reset, because Shift-extension below needs it.
                    if (e.Y <= TColumns.Height)
                    {
                        TColumn temp = SelectedFirstColumn;
                        SelectedFirstRow = null;
                        SelectedFirstColumn = null;

                        // The action picks the gesture. Cross selects every cell, Down selects
                        // columns, Move and Resize start the matching column drag, and Show also
                        // starts a resize. The column index is read up front even for gestures
                        // that don't use it.
                        ColumnAction cAction = GetColumnAction(e.X);
                        int colNum = GetColumnAt(e.X);
                        switch (cAction)
                        {
                            case ColumnAction.Cross:
                                SelectAll(true);
                                break;
                            case ColumnAction.Down:

                                // Control starts a new group in SelectedCells before the column is
                                // selected, so each Control-click pick is kept as its own group.
                                if (KeyControl)
                                {
                                    SelectedCells.CreateNewGroup();
                                }

                                // With Shift, the saved anchor is put back so
                                // HandleColumnSelectWithMouse can extend from it to the column
                                // under x. Without Shift, the clicked column becomes the new
                                // anchor through the assignment inside the call.
                                if (KeyShift)
                                {
                                    SelectedFirstColumn = temp;
                                    HandleColumnSelectWithMouse(e.X);
                                }
                                else
                                {
                                    SelectColumn(SelectedFirstColumn = TColumns[colNum], true);
                                }

                                break;
                            case ColumnAction.Move:
                                CStartMove(e.X);
                                break;
                            case ColumnAction.Resize:
                                CStartResize(e.X);
                                break;
                            case ColumnAction.Show:
                                CStartResize(e.X);
                                break;
                        }
                    }
                    else
                    {
                        // Both anchors are reset for every press below the header. The row header
                        // branch then sets SelectedFirstRow again.
                        SelectedFirstRow = null;
                        SelectedFirstColumn = null;

                        int rowNum = GetRowAt(e.Y);
                        // Column 0 is the row header column, and its width is the boundary here.
                        // The test is strict less-than, while the right-button path uses
                        // less-than-or-equal.
                        if (e.X < TColumns[0].Width)
                        {
                            // Row header presses reuse the ColumnAction values. Show selects a
                            // row, Resize and Move start the matching row drag, and any other
                            // value ends the handler without changing anything.
                            ColumnAction rAction = GetRowAction(e.Y);
                            switch (rAction)
                            {
                                case ColumnAction.Show:
                                    // GetRowAt returns -1 when y is not over a real row. In that
                                    // case the blank rows below the data are tried through
                                    // GetEmptyRowAt, whose result indexes TRowsEmpty.
                                    if (rowNum != -1 && rowNum < TRows.Count)
                                    {
                                        // Control opens a new selection group only when the row is
                                        // not already selected. The third SelectRow argument is
                                        // the negation of KeyShift, so a Shift press selects the
                                        // row in the other mode.
                                        if (KeyControl && !TRows[rowNum].Selected)
                                        {
                                            SelectedCells.CreateNewGroup();
                                        }

                                        SelectRow(SelectedFirstRow = TRows[rowNum], true, !KeyShift);

                                        // CurrentRow is the row that keyboard Shift+Up and
                                        // Shift+Down later extend from, through
                                        // SetCurrentRowAndSelect.
                                        CurrentRow = TRows[rowNum];

                                        // On iOS the parent screen is told the highlight position
                                        // as the press's y coordinate.
                                        if (Global.Platform == Platform.IOS)
                                        {
                                            ScreenControlParent.RaiseHighlightMousePositionChanged(this, e.Y);
                                        }

                                        return;
                                    }
                                    else
                                    {
                                        rowNum = GetEmptyRowAt(e.Y);
                                        if (rowNum != -1 && rowNum < TRowsEmpty.Count)
                                        {
                                            if (KeyControl)
                                            {
                                                SelectedCells.CreateNewGroup();
                                            }

                                            // Empty rows ignore Shift: SelectRow gets only two
                                            // arguments here, and Control starts a new group
                                            // whether or not the row is already selected.
                                            SelectRow(SelectedFirstRow = TRowsEmpty[rowNum], true);

                                            CurrentRow = TRowsEmpty[rowNum];

                                            return;
                                        }
                                    }

                                    break;
                                case ColumnAction.Resize:
                                    RStartResize(e.Y);
                                    break;
                                case ColumnAction.Move:
                                    RStartMove(e.Y);
                                    break;
                                default:
                                    return;
                            }
                        }
                        else
                        {
                            // Press in the cell area of a data row. Nothing happens when either
                            // the row or the column lookup returns -1.
                            SelectedFirstRow = null;
                            if (rowNum != -1)
                            {
                                int colNum = GetColumnAt(e.X);
                                if (colNum != -1)
                                {
                                    bool plusMinus = false;
                                    bool hide = false;

                                    // Hit test for the plus/minus icon, which is 14 pixels wide
                                    // and ends indent pixels from the cell's left edge. When
                                    // IndentName is off, indent stays 14, so the icon starts at
                                    // the cell edge. For example, with cell start (100, 40),
                                    // indent 30 and an extra touch area of 4, the hit box is x
                                    // 112..134 and y 38..58.
                                    if (TRows[rowNum].HasPlusMinus && TRows[rowNum].Cells[colNum].ShowPlusMinus)
                                    {
                                        int indent = 14;

                                        if (mFile.ProjectHeader.IndentName)
                                        {
                                            indent = TRows[rowNum].Indent;
                                        }

                                        Point pt = GetCellStart(e.X, e.Y);

                                        if (e.X >= pt.X + indent - 14 - Global.PlusMinusIconExtraTouchArea &&
                                            e.X <= pt.X + indent + Global.PlusMinusIconExtraTouchArea &&
                                            e.Y >= pt.Y + 2 - Global.PlusMinusIconExtraTouchArea &&
                                            e.Y <= pt.Y + 14 + Global.PlusMinusIconExtraTouchArea)
                                        {
                                            // The toggle only acts when the parent screen allows
                                            // collapse or expand, or IsGroup() holds. Setting hide
                                            // stops this click from opening the editor later on.
                                            if (ScreenControlParent.CanCollapse || ScreenControlParent.CanExpand || IsGroup())
                                            {
                                                hide = true;

                                                // A row whose subproject is not loaded yet loads it
                                                // synchronously under the wait cursor. The Tag is
                                                // cast directly, so the row has to carry a Task.
                                                // Setting plusMinus skips the hyperlink, selection
                                                // and edit handling for this click.
                                                if (TRows[rowNum].MustLoadSubProject)
                                                {
                                                    Cursor = Cursors.WaitCursor;

                                                    var item = (Task) TRows[rowNum].Tag;

                                                    ScreenControlParent.LoadSubproject(item);

                                                    plusMinus = true;

                                                    Cursor = Cursors.Default;
                                                }
                                                else
                                                {
                                                    // For subproject tasks and tasks inside a
                                                    // subproject, an undo action is registered before
                                                    // the row is collapsed or expanded.
                                                    var t = TRows[rowNum].Tag as Task;

                                                    if (t != null)
                                                    {
                                                        if (t.IsSubproject || t.IsSubprojectTask)
                                                        {
                                                            mFile.undoManager.RegisterAction(ActionType.MoveSubprojectTask,
                                                                t, ClassType.Task,
                                                                28673);
                                                        }
                                                    }

                                                    // Expanded rows raise the before-collapse event and
                                                    // others raise before-expand. After an expand,
                                                    // plusMinus is set only when the parent can refill
                                                    // its controls, the row holds a Task and the view
                                                    // has no grouping, and in that case the rest of the
                                                    // click is skipped.
                                                    if (TRows[rowNum].Expanded)
                                                    {
                                                        RaiseBeforeCollapse(rowNum, TRows[rowNum]);
                                                    }
                                                    else
                                                    {
                                                        RaiseBeforeExpand(rowNum, TRows[rowNum]);

                                                        var item = TRows[rowNum].Tag;
                                                        if (ScreenControlParent.CanFillControlsAgain && item != null &&
                                                            item is Task && mView.Group.IsNoGroup)
                                                        {
                                                            plusMinus = true;
                                                        }
                                                    }

                                                    // When the click is not skipped, the toggled cell is
                                                    // selected.
                                                    SelectCell(TRows[rowNum].Cells[colNum], true);
                                                }
                                            }
                                        }
                                    }

                                    // Normal cell press, used whenever the plus/minus toggle did
                                    // not consume the click.
                                    if (plusMinus == false)
                                    {
                                        // HasHyperlink takes the href from the row's item, while
                                        // isHyperlink takes the cell's own text as the link. When
                                        // both are true, the cell text wins because it is assigned
                                        // second.
                                        if (TRows[rowNum].Cells[colNum].HasHyperlink ||
                                            TRows[rowNum].Cells[colNum].isHyperlink)
                                        {
                                            // OverHyperlink expects a point relative to the cell's
                                            // top-left corner, so the cell start is subtracted
                                            // from the press point. Indicator cells follow the
                                            // link from a press anywhere inside the cell.
                                            Point pt = GetCellStart(e.X, e.Y);
                                            pt.X = e.X - pt.X;
                                            pt.Y = e.Y - pt.Y;
                                            TCell c = TRows[rowNum].Cells[colNum];
                                            bool overHyperlink = c.OverHyperlink(pt);

                                            string hypRef = "";

                                            if (overHyperlink || c.isIndicator)
                                            {
                                                if (TRows[rowNum].Tag is Task)
                                                {
                                                    Task t = TRows[rowNum].Tag as Task;
                                                    if (TRows[rowNum].Cells[colNum].HasHyperlink)
                                                    {
                                                        hypRef = t.HyperlinkHref;
                                                    }
                                                    if (TRows[rowNum].Cells[colNum].isHyperlink)
                                                    {
                                                        hypRef = TRows[rowNum].Cells[colNum].Text;
                                                    }

                                                    // A link judged dangerous is followed only after an
                                                    // explicit yes. If ShowYesNoMessageBox has no
                                                    // handler, b is null and the link is not followed.
                                                    if (Task.IsHrefDangerous(hypRef))
                                                    {
                                                        bool? b = ShowYesNoMessageBox?.Invoke(
                                                            msgHyperlinkWarning.Replace("$URL$", hypRef),
                                                            Global.ProductName);

                                                        if (b.HasValue && b.Value)
                                                        {
                                                            FollowLink(hypRef);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        FollowLink(hypRef);
                                                    }
                                                }

                                                // Resource rows follow the same rules, and
                                                // Task.IsHrefDangerous is used for resource links as
                                                // well.
                                                if (TRows[rowNum].Tag is Resource)
                                                {
                                                    Resource r = TRows[rowNum].Tag as Resource;
                                                    if (TRows[rowNum].Cells[colNum].HasHyperlink)
                                                    {
                                                        hypRef = r.HyperlinkHref;
                                                    }

                                                    if (TRows[rowNum].Cells[colNum].isHyperlink)
                                                    {
                                                        hypRef = TRows[rowNum].Cells[colNum].Text;
                                                    }

                                                    if (Task.IsHrefDangerous(hypRef))
                                                    {
                                                        bool? b = ShowYesNoMessageBox?.Invoke(
                                                            msgHyperlinkWarning.Replace("$URL$", hypRef),
                                                            Global.ProductName);

                                                        if (b.HasValue && b.Value)
                                                        {
                                                            FollowLink(hypRef);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        FollowLink(hypRef);
                                                    }
                                                }
                                            }
                                        }

                                        // A second press on the focused cell while it is the only
                                        // selected cell is what opens the in-place editor. This is
                                        // captured before SelectCell moves the focus.
                                        bool showEditControl = false;
                                        TCell cell = TRows[rowNum].Cells[colNum];
                                        if (FocusedCell == cell && SelectedCells.Count == 1)
                                        {
                                            showEditControl = true;
                                        }

                                        if (KeyControl)
                                        {
                                            SelectedCells.CreateNewGroup();
                                        }

                                        // With the SizeWE cursor in BRITELORMode, the press starts
                                        // an outline drag on the cell. An existing multi-cell or
                                        // multi-row selection that already contains the cell or
                                        // its row is kept. Otherwise the cell becomes the new
                                        // anchor and is selected.
                                        if (Cursor == Cursors.SizeWE && Global.BRITELORMode)
                                        {
                                            CellStartOutline(e.Location, cell);
                                            if (SelectedCells.Count > 1 || SelectedRows.Count > 1)
                                            {
                                                if (!SelectedCells.Contains(cell) && !SelectedRows.Contains(TRows[rowNum]))
                                                {
                                                    SelectCell(
                                                        SelectedCells.FirstSelectedCell =
                                                            TRows[rowNum].Cells[colNum], true);
                                                }
                                            }
                                            else
                                            {
                                                SelectCell(SelectedCells.FirstSelectedCell = cell, true);
                                            }
                                        }
                                        else
                                        {
                                            // On iOS the highlight is cleared first. SelectCell
                                            // then receives the negation of KeyShift, and the cell
                                            // becomes FirstSelectedCell.
                                            if (Global.Platform == Platform.IOS)
                                            {
                                                Highlight = -1;
                                                ScreenControlParent.RaiseHighlightMousePositionChanged(this, -1);
                                            }

                                            SelectCell(SelectedCells.FirstSelectedCell = cell, !KeyShift);
                                        }

                                        // An outline drag that is in progress never opens the
                                        // editor.
                                        if (OutliningCell)
                                        {
                                            showEditControl = false;
                                        }

                                        // The editor opens for the second-press case, or on any
                                        // press while a virtual keyboard is showing. It also needs
                                        // an editable view, a single click and no plus/minus hit.
                                        // ShowEditControl gets 0 as the initial character, and
                                        // _wasEnteredByMouse records that editing began by mouse.
                                        if (showEditControl ||
                                            (Global.VirtualKeyboardIsShowing != null &&
                                             Global.VirtualKeyboardIsShowing()))
                                        {
                                            if (IsEditable())
                                            {
                                                if (e.Clicks == 1)
                                                {
                                                    if (hide == false)
                                                    {
                                                        ShowEditControl(FocusedCell, 0);

                                                        if (EditControl != null)
                                                        {
                                                            EditControl.Focus();
                                                            _wasEnteredByMouse = true;
                                                        }

                                                        return;
                                                    }
                                                }
                                            }
                                        }

                                        // When the second-press case applied but the view is not
                                        // editable, the host is told through OnEditForbidden. A
                                        // double click does not raise it.
                                        if (showEditControl && !IsEditable() && e.Clicks == 1 && hide == false)
                                        {
                                            OnEditForbidden?.Invoke();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Press below the data rows. colNum > 0 excludes column 0, and
                                // unlike data rows there is no Control group and no plus/minus
                                // handling here.
                                rowNum = GetEmptyRowAt(e.Y);
                                int colNum = GetColumnAt(e.X);
                                if (rowNum >= 0 && colNum > 0 && rowNum < TRowsEmpty.Count)
                                {
                                    bool showEditControl = false;
                                    TCell cell = TRowsEmpty[rowNum].Cells[colNum];
                                    if (FocusedCell == cell)
                                    {
                                        showEditControl = true;
                                    }

                                    SelectCell(SelectedCells.FirstSelectedCell = cell, true);
                                    if (showEditControl || (Global.VirtualKeyboardIsShowing != null && Global.VirtualKeyboardIsShowing()))
                                    {
                                        if (IsEditable())
                                        {
                                            if (e.Clicks == 1)
                                            {
                                                ShowEditControl(FocusedCell, 0);

                                                if (EditControl != null)
                                                {
                                                    EditControl.Focus();
                                                    _wasEnteredByMouse = true;
                                                }

                                                return;
                                            }
                                        }
                                    }

                                    if (showEditControl && !IsEditable() && e.Clicks == 1)
                                    {
                                        OnEditForbidden?.Invoke();
                                    }
                                }
                                else if (rowNum < 0 && colNum > 0)
                                {
                                    bool showEditControl = false;
                                    TCell cell = TRowsEmpty[0].Cells[colNum];
                                    if (FocusedCell == cell)
                                    {
                                        showEditControl = true;
                                    }

                                    SelectCell(SelectedCells.FirstSelectedCell = cell, true);

                                    if (showEditControl && IsEditable())
                                    {
                                        if (e.Clicks == 1)
                                        {
                                            ShowEditControl(FocusedCell, 0);

                                            if (EditControl != null)
                                            {
                                                EditControl.Focus();
                                                _wasEnteredByMouse = true;
                                            }
                                        }
                                    }
                                    else if (showEditControl && !IsEditable() && e.Clicks == 1)
                                    {
                                        OnEditForbidden?.Invoke();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A right press only adjusts the selection, so the context menu raised in
                    // OnMouseUp acts on what was clicked. An already-selected column, row or cell
                    // is left alone, which keeps a multi-selection intact. Header presses in
                    // Timeline views are ignored.
                    if (e.Button == MouseButtons.Right)
                    {
                        if (e.Y <= TColumns.Height)
                        {
                            if (mView != null && mView.ScreenType == ScreenTypes.Timeline)
                            {
                                return;
                            }

                            int colNum = GetColumnAt(e.X);
                            if (colNum != -1)
                            {
                                // In the header, column 0 selects everything.
                                if (colNum == 0)
                                {
                                    SelectAll(true);
                                }
                                else if (!TColumns[colNum].Selected)
                                {
                                    SelectColumn(TColumns[colNum], true);
                                }
                            }
                        }
                        else
                        {
                            int rowNum = GetRowAt(e.Y);
                            if (e.X <= TColumns[0].Width)
                            {
                                if (rowNum != -1)
                                {
                                    if (!TRows[rowNum].Selected)
                                    {
                                        SelectRow(TRows[rowNum], true);
                                    }
                                }
                                else
                                {
                                    rowNum = GetEmptyRowAt(e.Y);
                                    if (rowNum != -1 && !TRowsEmpty[rowNum].Selected)
                                    {
                                        SelectRow(TRowsEmpty[rowNum], true);
                                    }
                                }
                            }
                            else
                            {
                                if (rowNum != -1)
                                {
                                    int colNum = GetColumnAt(e.X);
                                    if (colNum != -1)
                                    {
                                        // The highlight is reset before the cell under the pointer
                                        // is checked and selected if needed.
                                        Highlight = -1;
                                        if (!TRows[rowNum].Cells[colNum].Selected)
                                        {
                                            SelectCell(SelectedCells.FirstSelectedCell = TRows[rowNum].Cells[colNum],
                                                true);
                                        }
                                    }
                                }
                                else
                                {
                                    rowNum = GetEmptyRowAt(e.Y);
                                    int colNum = GetColumnAt(e.X);
                                    if (rowNum != -1 && colNum != -1)
                                    {
                                        Highlight = -1;
                                        if (!TRowsEmpty[rowNum].Cells[colNum].Selected)
                                        {
                                            SelectCell(
                                                SelectedCells.FirstSelectedCell = TRowsEmpty[rowNum].Cells[colNum],
                                                true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set by row header presses and by SetCurrentRowAndSelect. SetCurrentRowAndSelect
        /// dereferences it, so it has to be set before Shift+Up or Shift+Down extends a row
        /// selection.
        /// </summary>
        public TRow CurrentRow { get; set; }

        /// <summary>
        /// True when any fixed column is among the selected columns. OnMouseUp treats that as a
        /// whole-table selection.
        /// </summary>
        private bool IsAllSelected()
        {
            return SelectedColumns.Any(c => c.Fixed);
        }

        /// <summary>
        /// True when every non-fixed column is selected. With no non-fixed columns, All returns
        /// true. It decides the table context menu and blocks Delete in ProcessKey.
        /// </summary>
        public bool AllNonFixedColumnsSelected
        {
            get { return TColumns.Where(c => c.Fixed == false).All(c => SelectedColumns.Contains(c)); }
        }

        /// <summary>
        /// Editing counts as active exactly while EditControl exists. The new modifier hides an
        /// inherited member with the same name.
        /// </summary>
        internal new bool IsInEdit()
        {
            return EditControl != null;
        }

        /// <summary>
        /// FirstSelectedCell is cleared at the start, so the anchor set by OnMouseDown lasts only
        /// for the press. The right button picks a context menu callback, the left button ends
        /// drags, and an armed fill runs for either button.
        /// </summary>
        public void OnMouseUp(MouseEventArgs e)
        {
            SelectedCells.FirstSelectedCell = null;
            if (e.Button == MouseButtons.Right)
            {
                if (mFile != null)
                {
                    // A whole-table selection opens the table menu wherever the release happens.
                    if (IsAllSelected() || AllNonFixedColumnsSelected)
                    {
                        ShowContextMenuTables?.Invoke();
                    }
                    else
                    {
                        // In the header strip, past the row header column the column menu opens
                        // unless GetColumnAction reports Out or the view is a Timeline. Over the
                        // row header column, the table menu opens.
                        if (e.Y < TColumns.Height)
                        {
                            if (e.X > TColumns[0].Width)
                            {
                                if (GetColumnAction(e.X) != ColumnAction.Out)
                                {
                                    if (this.mView != null && this.mView.ScreenType == ScreenTypes.Timeline)
                                    {
                                        return;
                                    }

                                    ShowContextMenuColumns?.Invoke();
                                }
                            }
                            else
                            {
                                ShowContextMenuTables?.Invoke();
                            }
                        }
                        else if (GetColumnAction(e.X) != ColumnAction.Out)
                        {
                            // In Timeline views, no menu is shown for a grid whose parent is named
                            // panelGridUnassigned, or for a release over column index 2.
                            if (mView != null && mView.ScreenType == ScreenTypes.Timeline)
                            {
                                if (Parent.Name == "panelGridUnassigned" || GetColumnAt(e.X) == 2)
                                {
                                    return;
                                }
                            }

                            // rowNum is -1 over empty rows and is passed to the callbacks as it
                            // is. SetRowsInBitMatrix resolves empty rows on its own.
                            int rowNum = GetRowAt(e.Y);

                            // In the cell area, allocation screens get the assignment cell menu.
                            // Other screens first mark the row in the bit matrix that
                            // DeleteItem_Click uses, then raise the task or resource cell menu by
                            // the view's item type.
                            if (e.X > TColumns[0].Width)
                            {
                                if (mView.ScreenType == ScreenTypes.Allocation ||
                                    mView.ScreenType == ScreenTypes.AllocationLimit)
                                {
                                    ShowContextMenuAssignmentCell?.Invoke(rowNum);
                                }
                                else
                                {
                                    SetRowsInBitMatrix(e, rowNum);

                                    if (this.mView.ItemsType == ClassType.Task)
                                    {
                                        ShowContextMenuTaskCell?.Invoke(rowNum);
                                    }
                                    else if (this.mView.ItemsType == ClassType.Resource)
                                    {
                                        ShowContextMenuResourceCell?.Invoke(rowNum);
                                    }
                                }
                            }

                            // If any rows are selected, the row menu for the item type is raised
                            // as well. A single right-click in the cell area can therefore raise
                            // both a cell callback and a row callback.
                            if (this.SelectedRows.Count == 0)
                            {
                                return;
                            }

                            if (this.mView.ItemsType == ClassType.Task)
                            {
                                ShowContextMenuTaskRow?.Invoke(rowNum);
                            }
                            else if (mView.ItemsType == ClassType.Resource)
                            {
                                ShowContextMenuResourceRow?.Invoke(rowNum);
                            }
                        }
                    }
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                // Each gesture flag is checked on its own and its end method is called, so more
                // than one can finish on the same release.
                if (Resizing)
                {
                    CEndResize();
                }

                if (ResizingRows)
                {
                    REndResize();
                }

                if (MovingColumn)
                {
                    CEndMove();
                }

                if (MovingRow)
                {
                    REndMove();
                }

                if (OutliningCell)
                {
                    CellEndOutline(e.Location);
                }
            }

            // A fill armed in OnMouseDown is applied with FillType.Fill on release, whichever
            // button was used, and the flag is always cleared after that.
            if (_inFillAction)
            {
                FillInGrid(FillType.Fill);
            }

            _inFillAction = false;
        }

        /// <summary>
        /// Rebuilds the matrix with one row per real and empty row and one column per grid column,
        /// then marks one whole row. Empty rows come after real rows: with 10 real rows, empty row
        /// 2 becomes matrix row 12. If no row is found, the matrix stays clear.
        /// </summary>
        private void SetRowsInBitMatrix(MouseEventArgs e, int row)
        {
            m_SelectedCellsBitMatrix = new BitMatrix(TRows.Count + TRowsEmpty.Count, TColumns.Count);

            if (row < 0)
            {
                row = GetEmptyRowAt(e.Y);

                if (row >= 0)
                {
                    row += TRows.Count;
                }
            }

            if (row >= 0)
            {
                m_SelectedCellsBitMatrix.SetRow(row, true);
            }
        }

        /// <summary>
        /// Deletes the cells marked by the most recent SetRowsInBitMatrix call, which is made on a
        /// right-button release in the cell area.
        /// </summary>
        private void DeleteItem_Click(object sender, EventArgs e)
        {
            DeleteUsingDeleteManager(m_SelectedCellsBitMatrix);
        }

        /// <summary>
        /// A column resize in progress is snapped to whichever of start or end is nearer to pos.
        /// For example, with start 100, end 180 and pos 130, 30 &lt; 50 gives 100. On a tie, end is
        /// used.
        /// </summary>
        protected void OnMouseLeave(EventArgs e)
        {
            HideColumnTooltipForColumnIfNeeded();

            if (Resizing)
            {
                int dist = (Math.Abs(pos - start) < Math.Abs(pos - end)) ? start : end;
                CResize(dist);
            }

            if (ResizingRows)
            {
                RResize(-1);
            }

            // A highlight that is showing is cleared by reporting -1 to the parent screen.
            if (Highlight >= 0)
            {
                ScreenControlParent.RaiseHighlightMousePositionChanged(this, -1);
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Mirrors the modifier state from the key event. ProcessKey and OnMouseDown read these
        /// flags.
        /// </summary>
        protected void OnKeyDown(KeyEventArgs e)
        {
            KeyControl = e.Control;
            KeyShift = e.Shift;
        }

        /// <summary>
        /// Any key release clears both flags, including the release of a non-modifier key while a
        /// modifier is still held.
        /// </summary>
        protected void OnKeyUp(KeyEventArgs e)
        {
            KeyControl = false;
            KeyShift = false;
        }

        /// <summary>
        /// Acts only when ProcessKey flagged the last key as a character key and the char is
        /// printable (code 32 or above, so backspace 8 and enter 13 are excluded). The typed
        /// character is passed to ShowEditControl as the editor's first input. In every other case,
        /// including when an editor is already open, OnEditForbidden is raised.
        /// </summary>
        public void OnKeyPress(KeyPressEventArgs e)
        {
            if (characterKey && e.KeyChar >= 32)
            {
                if (IsEditable() && EditControl == null)
                {
                    ShowEditControl(FocusedCell, e.KeyChar);
                }
                else
                {
                    OnEditForbidden?.Invoke();
                }

                // The editor gets focus, is marked as entered by keyboard and not mouse, and the
                // focused cell is selected again.
                if (EditControl != null)
                {
                    if (!EditControl.Focused)
                    {
                        EditControl.Focus();
                        _wasEnteredByMouse = false;
                        SelectCell(FocusedCell, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the key counts as handled. The stages run in order: space selection
        /// shortcuts, plain navigation when Control is not held, Control+Home/End, Control+Shift+E,
        /// Alt+Left/Right, Alt+F3, Alt+Shift+plus/minus, F8 and Insert. characterKey is reset first
        /// so OnKeyPress acts only on the most recent key.
        /// </summary>
        public bool ProcessKey(Keys keyData)
        {
            bool ret = false;
            characterKey = false;

            switch (keyData)
            {
                // Shift+Space returns straight away and skips every later stage. Control+Space and
                // Control+Shift+Space fall through to the stages below.
                case Keys.Shift | Keys.Space:
                    SelectRows(true);
                    ret = true;
                    return true;
                case Keys.Control | Keys.Space:
                    SelectColumns(true);
                    ret = true;
                    break;
                case Keys.Control | Keys.Shift | Keys.Space:
                    SelectAll(true);
                    break;
            }

            // Shift without Alt is stripped from keyData and recorded in KeyShift, so Shift+arrow
            // reaches the plain arrow case. For example, Shift|Down becomes Down with KeyShift
            // true. Shift+Alt keeps both bits.
            if (KeyControl == false)
            {
                if ((keyData & (Keys.Shift | Keys.Alt)) == Keys.Shift)
                {
                    KeyShift = true;
                    keyData ^= Keys.Shift;
                }

                var count = SelectedColumns.Count;
                if (FocusedCell != null)
                {
                    TCell newCell = null;
                    switch (keyData)
                    {
                        // Tab moves the focused flag to the next cell. The cell is then selected
                        // and scrolled into view by the shared block below, and the key is
                        // reported as not handled.
                        case Keys.Tab:
                            Focus();

                            if (FocusedCell != null)
                            {
                                newCell = NextCell(FocusedCell, true);
                                if (newCell != null)
                                {
                                    FocusedCell.Focused = false;
                                    FocusedCell = newCell;
                                    FocusedCell.Focused = true;
                                }
                            }

                            ret = false;
                            break;
                        // Right and Left move only when no whole rows are selected. Otherwise this
                        // case does nothing.
                        case Keys.Right:
                            if (this.SelectedRows.Count == 0)
                            {
                                Focus();
                                SelectedFirstRow = null;
                                newCell = NextCell(FocusedCell, false);
                                if (newCell != null)
                                {
                                    SelectCell(newCell, true);
                                }

                                ret = false;
                            }

                            break;
                        case Keys.Left:
                            if (this.SelectedRows.Count == 0)
                            {
                                Focus();
                                newCell = PreviousCell(FocusedCell, false);
                                if (newCell != null)
                                {
                                    SelectCell(newCell, true);
                                }

                                ret = false;
                            }

                            break;
                        // With Shift and a row anchor, the row selection extends upward from
                        // CurrentRow, starting at its cell at index 1. Nothing happens when the
                        // previous row is CurrentRow itself. newCell stays null on this path, so
                        // the shared block below is skipped.
                        case Keys.Up:
                            Focus();
                            if (SelectedFirstRow != null && KeyShift)
                            {
                                var prev = PreviousRow(CurrentRow.Cells[1]);

                                if (prev != null && prev.PRow != CurrentRow)
                                {
                                    SetCurrentRowAndSelect(prev);

                                    EnsureVisible(prev);
                                }
                            }
                            else
                            {
                                // Without Shift, the cell in the same column of the row above is
                                // selected, and the key is reported as handled.
                                newCell = PreviousRow(FocusedCell);
                                if (newCell != null)
                                {
                                    SelectCell(newCell, true);
                                }


                                ret = true;
                            }

                            break;
                        // Downward version of the Up case. The next row is not compared with
                        // CurrentRow here.
                        case Keys.Down:
                            Focus();
                            if (SelectedFirstRow != null && KeyShift)
                            {
                                var next = NextRow(CurrentRow.Cells[1]);
                                if (next != null)
                                {
                                    SetCurrentRowAndSelect(next);

                                    EnsureVisible(next);
                                }
                            }
                            else
                            {
                                newCell = NextRow(FocusedCell);
                                if (newCell != null)
                                {
                                    SelectCell(newCell, true);
                                }


                                ret = true;
                            }

                            break;
                        // Walks down one row at a time while the running height plus the next row
                        // fits the visible data area: control height, minus a visible horizontal
                        // scroll bar, minus the header. For example, 300 − 17 − 25 gives 258. With
                        // 20-pixel rows the body runs 12 times and newCell ends 12 rows down.
                        // Running past the last row falls back to the last cell visited.
                        case Keys.PageDown:
                        {
                            var lastValidCell = FocusedCell;
                            newCell = FocusedCell;
                            for (int h = Height - (hScrollBar.Visible ? hScrollBar.Height : 0) 
                                     - TColumns[0].Height, hh = 0; newCell != null && hh + newCell.PRow.Height < h; 
                                 newCell = NextRow(newCell))
                            {
                                hh += newCell.PRow.Height;
                                lastValidCell = newCell;
                            }

                            if (newCell == null)
                            {
                                newCell = lastValidCell;
                            }

                            ret = false;
                            break;
                        }
                        // Same walk upward through PreviousRow. Unlike PageDown, it reports the
                        // key as handled.
                        case Keys.PageUp:
                        {
                            var lastValidCell = FocusedCell;
                            newCell = FocusedCell;
                            for (int h = Height - (hScrollBar.Visible ? hScrollBar.Height : 0) 
                                     - TColumns[0].Height, hh = 0; newCell != null && hh + newCell.PRow.Height < h; 
                                 newCell = PreviousRow(newCell))
                            {
                                hh += newCell.PRow.Height;
                                lastValidCell = newCell;
                            }

                            if (newCell == null)
                                newCell = lastValidCell;

                            ret = true;
                            break;
                        }
                        // Walks left until the cell before would be in a fixed column or no cell
                        // remains, which leaves the leftmost non-fixed cell. If the focused cell
                        // is itself in a fixed column, focus stays where it is.
                        case Keys.Home:
                        {
                            TCell lastValidCell = FocusedCell;
                            newCell = FocusedCell;

                            while (newCell != null && newCell.PColumn.Fixed == false)
                            {
                                lastValidCell = newCell;
                                newCell = PreviousCell(newCell, false);
                            }

                            newCell = lastValidCell;
                            ret = true;
                            break;
                        }
                        // Mirror of Home that walks right to the last non-fixed cell of the row.
                        case Keys.End:
                        {
                            var lastValidCell = FocusedCell;
                            newCell = FocusedCell;

                            while (newCell != null && newCell.PColumn.Fixed == false)
                            {
                                lastValidCell = newCell;
                                newCell = NextCell(newCell, false);
                            }

                            newCell = lastValidCell;
                            ret = true;
                            break;
                        }
                        // Delete shows an error message when every non-fixed column is selected.
                        // Otherwise it deletes through the active view, but only while no cell is
                        // being edited and the view is editable. Dashboard files are then
                        // re-sorted and re-filtered.
                        case Keys.Delete:

                            if (AllNonFixedColumnsSelected)
                            {
                                ShowMessageBox?.Invoke(mFile.Lang.ValueForKeyNewLine("kHideColumn_All_Error"),
                                    Global.ProductName);
                            }
                            else
                            {
                                if (EditedCell == null && Global.app.ViewIsEditable())
                                {
                                    Global.app.activeView.DeleteItem();

                                    if (Global.app.mFile.IsDashboardFile)
                                    {
                                        ResortRefilterAllItems?.Invoke();
                                    }
                                }
                            }

                            break;
                        // A key without Alt or Control is flagged as a character key, so the
                        // following OnKeyPress can open the editor. The key is reported as not
                        // handled so the key press still arrives.
                        default:
                            if ((keyData & Keys.Alt) == 0 && (keyData & Keys.Control) == 0)
                            {
                                characterKey = true;
                            }

                            ret = false;
                            break;
                    }

                    // Shared commit for the cases above. The target row is looked up in TRows and
                    // then in TRowsEmpty, and on tablets moving into an empty row clears the
                    // selection first. If neither list contains the row, the cell is used as
                    // found.
                    if (newCell != null)
                    {
                        bool isInEmptyRows = false;
                        int rowNum = TRows.IndexOf(newCell.PRow);
                        if (rowNum < 0)
                        {
                            if (Global.IsTablet)
                                SelectAll(false);

                            rowNum = TRowsEmpty.IndexOf(newCell.PRow);
                            isInEmptyRows = true;
                        }

                        int colNum = TColumns.IndexOf(newCell.PColumn);

                        // The cell is looked up again by index once the editor has closed. On
                        // tablets the position combines the new column with the focused cell's row
                        // index. Scrolling into view, selecting and focusing then happen only if
                        // HideEditControl returns true.
                        if (HideEditControl())
                        {
                            if (rowNum >= 0)
                            {
                                if (Global.IsTablet)
                                {
                                    var cellPosition = new CellPosition(colNum, GetIndex(FocusedCell.PRow));
                                    newCell = GetCellByPosition(cellPosition);
                                }
                                else
                                {
                                    newCell = isInEmptyRows ? TRowsEmpty[rowNum].Cells[colNum] : TRows[rowNum].Cells[colNum];
                                }
                            }

                            EnsureVisible(newCell);

                            SelectCell(newCell, true);

                            FocusedCell = newCell;
                        }
                    }
                }
            }

            // Control+Home/End runs only with Control held and Shift not. The Control bit is
            // removed so the switch can match plain Home and End.
            if (KeyControl && (KeyShift == false) && (FocusedCell != null))
            {
                if ((TRows.Count > 0))
                {
                    Keys ctrlKeyData = keyData & ~Keys.Control;
                    TCell newCell = null;

                    switch (ctrlKeyData)
                    {
                        case Keys.End:
                            if ((FocusedCell != null))
                            {
                                // The target is the last cell of the last visible row, or of the
                                // first row when none is visible. An empty Cells list throws
                                // inside the try and leaves newCell null.
                                TRow lastVisibleRow = TRows[0];
                                foreach (TRow row in TRows)
                                {
                                    if (row.Visible)
                                    {
                                        lastVisibleRow = row;
                                    }
                                }

                                try
                                {
                                    newCell = lastVisibleRow.Cells[lastVisibleRow.Cells.Count - 1];
                                }
                                catch
                                {
                                }

                                ret = true;
                            }

                            break;
                        case Keys.Home:
                            if ((FocusedCell != null))
                            {
                                // The target is the first non-fixed cell of the first row, whether
                                // or not that row is visible.
                                foreach (TCell cell in TRows[0].Cells)
                                {
                                    if (cell.PColumn.Fixed == false)
                                    {
                                        newCell = cell;
                                        break;
                                    }
                                }

                                ret = true;
                            }

                            break;
                    }

                    if (newCell != null)
                    {
                        // The old focused cell is explicitly deselected and unfocused before the
                        // target is scrolled into view, selected and focused.
                        FocusedCell.Selected = false;
                        FocusedCell.Focused = false;

                        EnsureVisible(newCell);

                        SelectCell(newCell, true);

                        FocusedCell = newCell;
                    }
                }
            }

            // Control+Shift+E loads the focused row's unloaded subproject under the wait cursor.
            // The row's Tag is cast directly to Task.
            if (keyData == (Keys.Control | Keys.Shift | Keys.E) && FocusedCell != null && FocusedCell.PRow.MustLoadSubProject)
            {
                Cursor = Cursors.WaitCursor;

                var item = (Task) FocusedCell.PRow.Tag;
                ScreenControlParent.LoadSubproject(item);

                Cursor = Cursors.Default;
            }

            switch (keyData)
            {
                case Keys.Alt | Keys.Left:
                    ScreenControlParent.ScrollTimescaleLeft();
                    break;
                case Keys.Alt | Keys.Right:
                    ScreenControlParent.ScrollTimescaleRight();
                    break;
            }

            // Alt+F3 opens column formatting and marks the key as handled.
            if (keyData == (Keys.Alt | Keys.F3))
            {
                FormatColumn();
                ret = true;
            }

            switch (keyData)
            {
                // Alt+Shift with plus or minus expands or collapses the selected items.
                case Keys.Alt | Keys.Shift | Keys.Oemplus:
                    ScreenControlParent.ExpandSelected();
                    ret = true;
                    break;
                case Keys.Alt | Keys.Shift | Keys.OemMinus:
                    ScreenControlParent.CollapseSelected();
                    ret = true;
                    break;
            }

            // F8 toggles ExtendSelection. This stage leaves the return value unchanged.
            if (keyData == Keys.F8)
            {
                ExtendSelection = !ExtendSelection;
            }

            // Insert adds a column when any column is selected and a blank item otherwise, and
            // marks the key as handled.
            if (keyData == Keys.Insert)
            {
                if (SelectedColumns.Count > 0)
                {
                    ScreenControlParent.InsertColumn();
                }
                else
                {
                    ScreenControlParent.InsertBlankItem();
                }

                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Extends a Shift+Up/Down row selection. An unselected target row is added, and
        /// SelectRow's second argument is true only when no row was selected. An already-selected
        /// target means the selection is moving back, so CurrentRow is dropped. For example, with
        /// rows 3–5 selected and CurrentRow 5, moving up to 4 deselects 5. CurrentRow then moves to
        /// the target row, taken from TRows or else TRowsEmpty.
        /// </summary>
        private void SetCurrentRowAndSelect(TCell cell)
        {
            if (!SelectedRows.Contains(cell.PRow))
            {
                SelectRow(cell.PRow, this.SelectedRows.Count == 0);
            }
            else
            {
                SelectedRows.Remove(CurrentRow);
                CurrentRow.Selected = false;
            }

            var nextRowNum = TRows.IndexOf(cell.PRow);
            if (nextRowNum >= 0)
            {
                CurrentRow = TRows[nextRowNum];
            }
            else
            {
                nextRowNum = TRowsEmpty.IndexOf(cell.PRow);
                CurrentRow = TRowsEmpty[nextRowNum];
            }
        }

        /// <summary>
        /// Turns the reorder gate off, so later calls to ReorderCellsInSelection do nothing.
        /// </summary>
        private void StopReorderCellsInSelection()
        {
            _canReorderCells = false;
        }

        /// <summary>
        /// Turns the reorder gate on and reorders the current selection straight away.
        /// </summary>
        private void StartReorderCellsInSelection()
        {
            _canReorderCells = true;
            ReorderCellsInSelection();
        }

        /// <summary>
        /// Does nothing while the gate is off. Only the most recently created selection group is
        /// reordered, and having no groups is a no-op.
        /// </summary>
        public void ReorderCellsInSelection()
        {
            if (!_canReorderCells)
            {
                return;
            }

            TCellsGroup group = SelectedCells.CellGroups.LastOrDefault();
            if (group != null)
            {
                group.Reorder(true);
            }
        }

        /// <summary>
        /// Sends dialog keys through ProcessKey, whose return value reports whether the key was
        /// handled.
        /// </summary>
        protected bool ProcessDialogKey(Keys keyData)
        {
            return ProcessKey(keyData);
        }

        #endregion
    }
}
