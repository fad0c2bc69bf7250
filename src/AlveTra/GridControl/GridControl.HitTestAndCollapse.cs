/*
 * Maps pixel positions in the grid to rows, columns and the pointer action they imply, and keeps
 * rows' expanded state in step with the tasks and resources they carry. Row hit tests start just
 * below the column header, walk rows from the vertical scroll index and add each visible row's
 * height until the running top passes the point. Column hit tests treat column 0 as fixed and walk
 * the rest from the horizontal scroll value plus one. Collapse and Expand update the row and its
 * tagged object, then reapply the scroll value and repaint. Outline dragging is a three-call
 * sequence: CellStartOutline, then CellOutline on each move, then CellEndOutline.
 */
namespace AlveTra.GridControl
{
    using System;
    using System.Linq;
    using Velvario.TeamScheduling;
    using AlveTra.Screens;
    using Velvario.MPPPCL.Mpp;
    using AlveTra.PseudoDrawing;
    using AlveTra.PseudoInteractions;

    public partial class GridControl : UserControl
    {
        /// <summary>
        /// Returns the TRows index of the visible row under y, or -1 when y is in the header, below
        /// the last shown row or past the control's height. Example: header 20, rows of 18, scroll
        /// 0, y = 45: row 0 ends at 38, which is not past 45, so t becomes 38; row 1 ends at 56
        /// &gt; 45, giving 1.
        /// </summary>
        public int GetRowAt(int y)
        {
            int result = -1;
            // t is the top edge of the row being tested; hidden rows add nothing to it.
            int t = TColumns.Height;
            if (y >= t)
            {
                for (int i = vScrollBar_Value; i < TRows.Count && t < Height; i++)
                {
                    // Guards against a negative scroll value, which would index TRows out of
                    // range.
                    if (i >= 0)
                    {
                        TRow r = TRows[i];

                        if (r.Visible)
                        {
                            int h = r.Height;

                            if (t + h > y)
                            {
                                result = i;
                                break;
                            }
                            t += h;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the row under y among TRowsEmpty, the rows listed after the real ones. The first
        /// loop moves t to the bottom of the shown real rows and lowers rinx once per real row
        /// scrolled off and once per hidden row, so what is left of the scroll value becomes the
        /// start index into TRowsEmpty.
        /// </summary>
        private int GetEmptyRowAt(int y)
        {
            int result = -1;
            int t = TColumns.Height;

            int rinx = vScrollBar_Value;

            foreach (TRow r in TRows)
            {
                if (r.Visible)
                {
                    if (rinx > 0)
                    {
                        rinx--;
                    }
                    else
                    {
                        t += r.Height;
                    }
                }
                else
                {
                    // Hidden rows lower rinx even after it reaches zero, so rinx can go negative;
                    // the i >= 0 check below then skips those indices.
                    rinx--;
                }
            }

            if (y >= t)
            {
                for (int i = rinx; i < TRowsEmpty.Count && t < Height; i++)
                {
                    if (i >= 0)
                    {
                        TRow r = TRowsEmpty[i];

                        if (r.Visible)
                        {
                            int h = r.Height;

                            if (t + h > y)
                            {
                                result = i;
                                break;
                            }
                            t += h;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Like GetRowAt, but a point in the top 3 pixels of a visible row returns the previous
        /// visible row, so grabbing a row border picks the row above it. Example: header 20, rows
        /// of 18, y = 39: row 1 starts at 38 and 39 - 38 = 1 &lt; 3, so 0 is returned. In the first
        /// shown row's top band the result is -1, and a negative scroll value ends the loop at
        /// once.
        /// </summary>
        public int GetRowAtForResize(int y)
        {
            int result = -1;
            int t = TColumns.Height;
            int prevInx = -1;
            int grewingIndent = 3;
            if (y >= t)
            {
                for (int i = vScrollBar_Value; i < TRows.Count && t < Height && i >= 0; i++)
                {
                    TRow r = TRows[i];

                    if (r.Visible)
                    {
                        if (t <= y && y < t + r.Height && y - t < grewingIndent)
                        {
                            return prevInx;
                        }

                        if (t + r.Height > y)
                        {
                            result = i;
                            break;
                        }
                        t += r.Height;

                        prevInx = i;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Decides what the pointer at y would do on the row area: Out in the header, Resize near a
        /// row edge when the parent allows row resizing, Move on the one selected row in HPP mode
        /// in a Gantt or PERT view, and Show otherwise, including below the last row.
        /// </summary>
        public ColumnAction GetRowAction(int y)
        {
            if (y < TColumns.Height)
                return ColumnAction.Out;

            int indent = 3;
            int t = TColumns.Height;
            for (int i = vScrollBar_Value >= 0 ? vScrollBar_Value : 0; i < TRows.Count && t < Height; i++)
            {
                TRow r = TRows[i];

                if (r.Visible)
                {
                    if (t <= y && y < t + r.Height)
                    {
                        if (ScreenControlParent != null && ScreenControlParent.CanResizeRowsInGrid)
                        {
                            // The top band is 3 pixels (y - t is 0 to 2), skipped on the first
                            // shown row, which has no row above it in view; the bottom band is the
                            // last 2 pixels of the row.
                            if ((y - t < indent && i != vScrollBar_Value) || t + r.Height - y < indent)
                            {
                                return ColumnAction.Resize;
                            }
                        }

                        if (r.Selected && SelectedRows.Count == 1 && Global.HPPMode && ScreenControlParent != null && ScreenControlParent.View != null && (ScreenControlParent.View.ScreenType == ScreenTypes.Gantt || ScreenControlParent.View.ScreenType == ScreenTypes.PERT))
                        {
                            return ColumnAction.Move;
                        }

                        break;
                    }

                    t += r.Height;
                }
            }

            return ColumnAction.Show;
        }
        
        /// <summary>
        /// Only in HPP mode and in Gantt, PERT or Global views: when the rows fill the visible
        /// height, the view is switched to again and the parent is scrolled back to the position it
        /// had.
        /// </summary>
        public void AddRowsIfGridIsFilled()
        {
            if (!Global.HPPMode)
            {
                return;
            }

            if (mView.ScreenType != ScreenTypes.Gantt && mView.ScreenType != ScreenTypes.PERT && mView.ScreenType != ScreenTypes.Global)
            {
                return;
            }

            try
            {
                // dynamic defers member lookup on the parent to run time; any exception here, a
                // failed lookup included, is swallowed by the empty catch.
                dynamic parent = ScreenControlParent;

                // Row counts come from pixel heights divided by the larger of the minimum row
                // height and the bar height. Example: unit 20, total row height 400 and control
                // height 220 give taskCount 20 and maxRowsCount 11 - 2 = 9; 20 % 9 is 2, so
                // isFilled is false, but with scroll value 5, 20 - 5 = 15 >= 9 still triggers the
                // switch.
                int taskCount = this.TotalHeightOfTheRows / Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);
                int maxRowsCount = Size.Height / Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) - 2;
                bool isFilled = ((float)taskCount % (float)maxRowsCount).Equals(0f);
                if (isFilled || taskCount - parent.vScrollBar.Value >= maxRowsCount)
                {
                    // The scroll value is read before SwitchToView and passed to ScrollVTo
                    // afterward.
                    var newValue = (int)parent.vScrollBar.Value;
                    Global.app.SwitchToView(mView.Name);
                    parent.ScrollVTo(newValue);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the left x of column index. Column 0 always counts at full width; columns from
        /// hScrollBar.Value + 1 up to index - 1 add their widths, and Math.Min keeps the sum inside
        /// TColumns. Example: widths 40, 100, 80, 60 with scroll 0 and index 3 give 220; with
        /// scroll 1 column 1 is skipped, giving 120.
        /// </summary>
        public int GetColumnStart(int index)
        {
            int result = 0;
            if (index > 0)
            {
                result = TColumns[0].Width;
                if (index > 1)
                {
                    int w;
                    for (int i = hScrollBar.Value + 1; i < Math.Min(TColumns.Count, index); i++)
                    {
                        w = TColumns[i].Width;
                        result += w;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the left x of the column under x: 0 inside the fixed column, -1 past the last
        /// column or with fewer than two columns. Example: widths 40, 100, 80 and x = 150 give 140.
        /// </summary>
        public int GetColumnStartAt(int x)
        {
            int result = -1;
            if (TColumns.Count >= 2)
            {
                int left;
                int w;

                left = TColumns[0].Width;
                if (x < left)
                {
                    result = 0;
                }
                if (result == -1)
                {
                    for (int i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                    {
                        w = TColumns[i].Width;

                        if (x < left + w)
                        {
                            result = left;
                        }
                        left += w;

                        if (result != -1)
                            break;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Returns the index of the column under x, or -1. The last 2 pixels of a column still
        /// belong to it, but when the next columns have zero width the result moves to the last of
        /// them. Example: widths 40, 100, 0, 60 and x = 138 fail 138 &lt; 138, pass 138 &lt; 140,
        /// and since column 2 is zero wide the result is 2.
        /// </summary>
        public int GetColumnAt(int x)
        {
            int result = -1;
            if (TColumns.Count >= 2)
            {
                int left;
                int w;

                left = TColumns[0].Width;
                if (x < left)
                {
                    result = 0;
                }
                if (result == -1)
                {
                    for (int i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                    {
                        w = TColumns[i].Width;
                        if (x < left + w - 2)
                        {
                            result = i;
                        }
                        else if (x < left + w)
                        {
                            // This advances the loop variable itself; the result is set and the
                            // loop breaks right after.
                            while (i < TColumns.Count - 1 && TColumns[i + 1].Width == 0)
                            {
                                i++;
                            }
                            result = i;
                        }
                        left += w;

                        if (result != -1)
                            break;
                        // Up to 2 pixels past the right edge of the last column still count as
                        // that column.
                        if (i == TColumns.Count - 1 && x < left + 2)
                        {
                            result = i;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Widens each column's hit zone 3 pixels past its right edge, so a pointer just right of a
        /// border still picks the column to its left. Example: widths 40, 100: x = 42 gives 0, x =
        /// 142 gives 1 and x = 143 gives -1.
        /// </summary>
        private int GetColumnAtForResize(int x)
        {
            int result = -1;
            if (TColumns.Count >= 2)
            {
                int left;
                int w;

                left = TColumns[0].Width;
                if (x < left + 3)
                {
                    result = 0;
                }
                if (result == -1)
                {
                    for (int i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                    {
                        w = TColumns[i].Width;
                        if (x < left + w + 3)
                        {
                            result = i;
                        }
                        left += w;

                        if (result != -1)
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Decides the header pointer action for x. In the fixed column it is Cross, with Resize in
        /// the last 2 pixels. In later columns a point up to 2 pixels right of the left edge is
        /// Resize; the middle is Move when the column is the only selected one, otherwise Down; the
        /// last 2 pixels are Show when the next column is zero wide, else Resize. Example: widths
        /// 40, 100: x = 39 and 41 are Resize, 90 is Down, 139 is Resize.
        /// </summary>
        private ColumnAction GetColumnAction(int x)
        {
            ColumnAction result = ColumnAction.Out;
            if (TColumns.Count >= 2)
            {
                int left;
                int w;

                left = TColumns[0].Width;
                if (x < left - 2)
                {
                    result = ColumnAction.Cross;
                }
                else if (x < left)
                {
                    result = ColumnAction.Resize;
                }
                if (result == ColumnAction.Out)
                {
                    for (int i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                    {
                        w = TColumns[i].Width;
                        if (x <= left + 2)
                        {
                            result = ColumnAction.Resize;
                        }
                        else if (x < left + w - 2)
                        {
                            result = (TColumns[i].Selected && SelectedColumns.Count == 1 ? ColumnAction.Move : ColumnAction.Down);
                        }
                        else if (x < left + w)
                        {
                            if (i < TColumns.Count - 1 && TColumns[i + 1].Width == 0)
                            {
                                result = ColumnAction.Show;
                            }
                            else
                            {
                                result = ColumnAction.Resize;
                            }
                        }
                        left += w;

                        if (result != ColumnAction.Out)
                            break;
                        // Within 2 pixels past the last column it is Resize, unless that column is
                        // zero wide, which leaves Out.
                        if (i == TColumns.Count - 1 && x < left + 2)
                        {
                            result = TColumns[i].Width == 0 ? ColumnAction.Out : ColumnAction.Resize;
                        }
                    }
                }
            }

            return result;
        }

        public event RowAfterExpandDelegate AfterExpand;

        public event RowAfterCollapseDelegate AfterCollapse;

        public event RowBeforeExpandDelegate BeforeExpand;

        public event RowBeforeCollapseDelegate BeforeCollapse;
        /// <summary>
        /// Internal entry points that forward to the On methods; e is a row index into TRows, as
        /// CollapseAndExpandBecauseOfTags passes it.
        /// </summary>
        internal void RaiseBeforeExpand(int e, object s = null)
        {
            this.OnBeforeExpand(e, s);
        }

        internal void RaiseBeforeCollapse(int e, object s = null)
        {
            this.OnBeforeCollapse(e, s);
        }

        internal void RaiseAfterExpand(int e, int c)
        {
            this.OnAfterExpand(e, c);
        }

        internal void RaiseAfterCollapse(int e, int c)
        {
            this.OnAfterCollapse(e, c);
        }

        /// <summary>
        /// With a non-null sender, outside collaboration and for a non-subproject task, the state
        /// is written with SetField as the text of the bool and the method returns; otherwise
        /// Collapsed is assigned directly. A null Global.app counts as not in collaboration.
        /// </summary>
        private void SetCollapse(object sender, Velvario.MPPPCL.Mpp.Task task, bool value)
        {
            if (sender != null)
            {
                if (!(Global.app?.InCollaboration ?? false) && !task.IsSubproject)
                {
                    task.SetField(28673, value.ToString(), false);
                    return;
                }
            }
            task.Collapsed = value;
        }

        /// <summary>
        /// Returns the row's NumberOfChildren. Task rows get their collapsed state set through
        /// SetCollapse and, for a UniqueID of zero or more, a collapse entry in the user activity
        /// history; group resources set Collapsed and other resources set CollapsedInResourceUsage.
        /// </summary>
        public int Collapse(int e, object s = null)
        {
            TRow tr = TRows[e];
            int result = tr.NumberOfChildren;
            tr.Expanded = false;
            if (tr.Tag != null && tr.Tag is Velvario.MPPPCL.Mpp.Task)
            {
                SetCollapse(s, (tr.Tag as Velvario.MPPPCL.Mpp.Task), true);

                if ((tr.Tag as Velvario.MPPPCL.Mpp.Task).UniqueID >= 0)
                {
                    mFile.UserActivityHistory.AddCollapseTaskActivity((tr.Tag as Velvario.MPPPCL.Mpp.Task).UniqueID);
                }
            }
            if (tr.Tag != null && tr.Tag is Velvario.MPPPCL.Mpp.Resource)
            {
                if ((tr.Tag as Velvario.MPPPCL.Mpp.Resource).IsGroup)
                {
                    (tr.Tag as Velvario.MPPPCL.Mpp.Resource).Collapsed = true;
                }
                else
                {
                    (tr.Tag as Velvario.MPPPCL.Mpp.Resource).CollapsedInResourceUsage = true;
                }
            }

            // In the Resource Usage view the row shrinks to one sub-row and the parent grid is
            // told the new count.
            if (mView.ScreenType == ScreenTypes.Resource_Usage)
            {
                tr.Rows = 1;
                tr.ParentGrid.RaiseNumberOfRowsForRowChanged(tr.RowIndex, tr.Rows);
            }


            // Assigning the property its own current value runs its setter again after the row
            // visibility change, before the repaint.
            vScrollBar_Value_Real = mVScrollBar_Value_Real;
            this.Invalidate(true);

            return result;
        }

        /// <summary>
        /// Mirrors Collapse and returns NumberOfChildren, except for rows whose subproject must
        /// still be loaded, which return 0. Unlike Collapse, it leaves the Resource Usage sub-row
        /// count as it is.
        /// </summary>
        public int Expand(int e, object s = null)
        {
            int result = 0;

            TRow tr = TRows[e];
            if (tr.MustLoadSubProject)
            {
                var task = (Velvario.MPPPCL.Mpp.Task)tr.Tag;
                try
                {
                    if (task.SubPrjInfo != null && task.SubPrjInfo.BrowsePath != null)
                    {
                        // Only a browse path with the "<>" prefix is handed to the parent to load;
                        // any other path, or NotSupportedException from the load, leaves the row
                        // unexpanded while the task is marked not collapsed.
                        if (task.SubPrjInfo.BrowsePath.StartsWith("<>"))
                        {
                            ScreenControlParent.LoadSubproject(task);
                        }
                        else
                        {
                            tr.Expanded = false;
                            SetCollapse(s, task, false);
                        }

                    }
                }
                catch (NotSupportedException)
                {
                    tr.Expanded = false;
                    SetCollapse(s, task, false);
                }
                return result;
            }

            result = tr.NumberOfChildren;
            tr.Expanded = true;
            if (tr.Tag != null && tr.Tag is Velvario.MPPPCL.Mpp.Task)
            {
                SetCollapse(s, (tr.Tag as Velvario.MPPPCL.Mpp.Task), false);

                if ((tr.Tag as Velvario.MPPPCL.Mpp.Task).UniqueID >= 0)
                {
                    mFile.UserActivityHistory.AddExpandTaskActivity((tr.Tag as Velvario.MPPPCL.Mpp.Task).UniqueID);
                }
            }
            if (tr.Tag != null && tr.Tag is Velvario.MPPPCL.Mpp.Resource)
            {
                if ((tr.Tag as Velvario.MPPPCL.Mpp.Resource).IsGroup)
                {
                    (tr.Tag as Velvario.MPPPCL.Mpp.Resource).Collapsed = false;
                }
                else
                {
                    (tr.Tag as Velvario.MPPPCL.Mpp.Resource).CollapsedInResourceUsage = false;
                }
            }

            vScrollBar_Value_Real = mVScrollBar_Value_Real;
            this.Invalidate(true);

            return result;
        }

        /// <summary>
        /// Raises the Before events needed to bring each row's expanded state in line with its
        /// tagged object's Collapsed flag; it changes no row itself. Only summary tasks and loaded
        /// subprojects are checked, and i counts every row, hidden ones included, so it matches
        /// TRows indices.
        /// </summary>
        public void CollapseAndExpandBecauseOfTags()
        {
            var i = -1;
            foreach (TRow tr in TRows)
            {
                i++;

                if (tr.Tag != null && tr.Tag is Velvario.MPPPCL.Mpp.Task)
                {
                    if ((tr.Tag as Velvario.MPPPCL.Mpp.Task).Summary.Bool
                        || ((tr.Tag as Velvario.MPPPCL.Mpp.Task).IsSubproject
                        && (tr.Tag as Velvario.MPPPCL.Mpp.Task).IsSubprojectLoaded))
                    {
                        var t = (Velvario.MPPPCL.Mpp.Task)tr.Tag;
                        if (t.Collapsed && tr.Expanded)
                        {
                            RaiseBeforeCollapse(i);
                        }
                        else if (!t.Collapsed)
                        {
                            // A row that still has to load its subproject gets BeforeExpand even
                            // when it is already marked expanded.
                            if (!tr.Expanded || tr.MustLoadSubProject)
                            {
                                RaiseBeforeExpand(i);
                            }
                        }
                    }
                }
                if (tr.Tag != null && tr.Tag is Velvario.MPPPCL.Mpp.Resource)
                {
                    var r = (Velvario.MPPPCL.Mpp.Resource)tr.Tag;

                    if (r.Collapsed && tr.Expanded)
                    {
                        RaiseBeforeCollapse(i);
                    }
                    else if (!r.Collapsed && !tr.Expanded)
                    {
                        RaiseBeforeExpand(i);
                    }
                }
            }
        }

        /// <summary>
        /// Starts an outline drag: remembers the focused cell and the dragged cell, caches the
        /// cell's location and sets pos to -1, meaning no guide line has been drawn yet.
        /// </summary>
        private void CellStartOutline(PseudoDrawing.Point p, TCell cell)
        {
            outlineFocus = FocusedCell;
            outlineCell = cell;
            OutliningCell = true;
            pos = -1;
            outlineCellLocation = GetCellLocation(outlineCell);
            outlineLevelDelta = 0;
        }

        private void CellOutline(PseudoDrawing.Point p)
        {
            // Prepare for XPos determination:	
            // Calculate increases along X axis:
            double length = p.X - outlineCellLocation.X - outlineCell.Indent;


            // The new level is the current level plus the number of indent steps the pointer has
            // moved, rounded, then clamped to 1..LevelMax. Example: level 2, IndentStep 16 and a
            // 37-pixel move give round(2.31) = 2, so level 4; with LevelMax 3 it becomes 3 and the
            // delta 1.
            int level = outlineCell.PRow.Level + (int)Math.Round(length / TRow.IndentStep);
            level = Math.Min(Math.Max(1, level), outlineCell.PRow.LevelMax);
            outlineLevelDelta = (level - outlineCell.PRow.Level);
            var newPos = outlineCellLocation.X + outlineCell.Indent + outlineLevelDelta * TRow.IndentStep;
            // End of determinining XPos of blackline    

            if (outlineCell.PRow.Tag != null && outlineCell.PRow.Tag is Velvario.MPPPCL.Mpp.Task && !(outlineCell.PRow.Tag as Velvario.MPPPCL.Mpp.Task).IsSubprojectTask)
            {
                // The guide line, in screen coordinates from the header bottom to the control
                // bottom, is drawn only for task rows that are not subproject tasks, and only when
                // its x changes.
                if (pos != newPos)
                {
                    pos = newPos;
                    ControlPaint.DrawReversibleLine(PointToScreen(new PseudoDrawing.Point(pos, TColumns.Height)), PointToScreen(new PseudoDrawing.Point(pos, Height)), SystemColors.Window);
                }
            }
        }

        /// <summary>
        /// Ends the drag. If a guide line was drawn, drawing the reversible line again at pos
        /// removes it and the level change is applied to the selection; otherwise a click on the
        /// already focused cell, with one cell selected in an editable grid, opens the editor.
        /// </summary>
        private void CellEndOutline(PseudoDrawing.Point p)
        {
            OutliningCell = false;
            if (pos != -1)
            {
                ControlPaint.DrawReversibleLine(PointToScreen(new PseudoDrawing.Point(pos, TColumns.Height)), PointToScreen(new PseudoDrawing.Point(pos, Height)), SystemColors.Window);
                OutlineSelected(outlineLevelDelta);
            }
            else if (outlineCell == outlineFocus && SelectedCells.Count == 1 && this.IsEditable())
            {
                ShowEditControl(FocusedCell);

                if (EditControl != null)
                {
                    EditControl.Focus();

                    // Records that editing started from the mouse.
                    _wasEnteredByMouse = true;
                }
            }
        }

        /// <summary>
        /// Sets both the parent's scroll value and the grid's own to index, then repaints.
        /// </summary>
        public void ScrollVTo(int index)
        {
            ParentVScrollValue = index;
            vScrollBar_Value_Real = index;
            this.Invalidate(true);
        }

        public void DefaultExpand()
        {
            CollapseAndExpandBecauseOfTags();
        }


        /// <summary>
        /// Passes each column its left x counted from 0 across all columns; unlike GetColumnStart,
        /// the horizontal scroll is not taken into account.
        /// </summary>
        public void RightButtons_Activate(bool Active)
        {
            int w = 0;
            int left = 0;
            for (int i = 0; i < TColumns.Count; i++)
            {
                w = TColumns[i].Width;
                TColumns[i].RightButton_Activate(Active, left);
                left += w;
            }

        }
    }

}
