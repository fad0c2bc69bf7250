/*
 * Paints the grid, prints it page by page, fills selected cells from source rows, and resizes
 * columns by dragging a line. Draw paints the header row and then the rows from the vertical
 * scroll offset down to the bottom of the clip. It also records the fill-handle square that
 * IsMouseOnFillControl tests. FillInGrid turns the selection into source and target entities and
 * either sends them to the collaboration manager or inserts missing rows and calls FillManager
 * locally. PrintStart resets the shared PrintData before each print page handler call lays out one
 * page. Column resizing runs CStartResize, then CResize for each mouse move, then CEndResize,
 * sharing the pos, start, end and column fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;
using AlveTra.Common;
using static AlveTra.Common.DrawShape;
using AlveTra.PseudoInteractions;

using Velvario.MPPPCL.Support;
using static AlveTra.Common.DrawShape.ScreenGantt;
using AlveTra;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Collaborative_Gantt_Chart;
using Velvario.MPPPCL.support.Fill;
using Velvario.MPPPCL.support.CopyPasteCutDelete;
using CollaborationService.Shared.Models;
using Velvario.MPPPCL.support;
using AlveTra.Screens;

namespace AlveTra.GridControl
{
    public partial class GridControl : UserControl, IDisposable
    {
        #region Methods
        private void Draw(Graphics g, Rectangle Clip)
        {

            // The fill rectangle is reset on every paint, so a handle from an earlier paint is not
            // hit-tested when no cell qualifies this time.
            g.Clear(Color.White);
            _fillRectangle = RectangleF.Empty;
            // With no columns, or a template row without cells, the control is left blank.
            if (TColumns.Count < 1 || TRowEmpty.Cells.Count < 1)
            {
                return;
            }
            int i, j;
            // Counts the cells drawn on the unassigned panel, so only one column-2 cell is painted
            // per paint.
            int yError = default(int);
            int x = 0;
            int ysize = 0;
            // Rows start just below the header row, and data columns start right after column 0,
            // the row-header column.
            int y1 = TColumns.Height;
            int x1 = TColumns[0].Width;

            TRow tRow;

            // Resources screen goes here.
            if (mView != null && mView.ScreenType == ScreenTypes.Resource && Parent.Name == "panelGrid")
            {
                // On the resource screen's main panel, every unscheduled assignment has its
                // drawing start, finish, offset and height zeroed, so it carries no drawing
                // position into this paint.
                foreach (Resource resource in mFile.AllResources)
                {
                    foreach (ResourceAssignment raSU in resource.ResourceAssignments)
                    {
                        if (raSU.IsUnscheduled)
                        {
                            raSU.DrawStart = 0;
                            raSU.DrawFinish = 0;
                            raSU.DrawOffset = new MPPPoint(0, 0);
                            raSU.DrawHeight = 0;
                        }
                    }
                }
            }

            // The unassigned panel has no header row: rows start at y = 0 and no column headers
            // are drawn.
            if (mView != null && mView.ScreenType == ScreenTypes.Resource &&
                Parent.Name == "panelGridUnassigned")
            {
                y1 = 0;
            }
            else
            {

                // x is still 0 here, so column 0 is drawn at x = 0 whenever its right edge reaches
                // the clip, whatever the horizontal scroll.
                if (x1 + x >= Clip.X)
                {
                    TColumns[0].Draw(g, 0);
                }
                // First pass over all columns: it hides the right-hand button of every column
                // scrolled off to the left (index up to hScrollBar.Value) and of every column
                // whose running right edge passes the clip's right side.
                for (i = 0; i < TColumns.Count; i++)
                {
                    x = TColumns[i].Width;
                    if (i < hScrollBar.Value + 1)
                    {
                        if (TColumns[i].RightButton != null && TColumns[i].RightButton.ButtonVisible == true)
                        {
                            TColumns[i].RightButton.ButtonVisible = false;
                        }
                    }

                    x1 += x;
                    if (x1 > Clip.X + Clip.Width)
                    {
                        if (TColumns[i].RightButton != null && TColumns[i].RightButton.ButtonVisible == true)
                        {
                            TColumns[i].RightButton.ButtonVisible = false;
                        }
                    }
                }
                // Second pass draws only the columns after the scroll value, packed right after
                // column 0. With a scroll value of 2, column 3 is drawn at x = TColumns[0].Width,
                // and drawing stops at the first column that ends past the clip.
                x = 0;
                x1 = TColumns[0].Width;
                for (i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                {
                    x = TColumns[i].Width;
                    if (x1 + x >= Clip.X)
                    {
                        TColumns[i].Draw(g, x1);
                    }
                    x1 += x;
                    if (x1 > Clip.X + Clip.Width)
                    {
                        break;
                    }
                }
            }

            // The scroll positions are captured before InitialResize, which may change row line
            // counts. The fill-handle visibility test below uses these captured values.
            int aux_vScrollBar_Value = vScrollBar_Value;

            int aux_hScrollBar_Value = hScrollBar.Value;

            InitialResize();

            i = aux_vScrollBar_Value;

            if (i < 0)
            {
                i = 0;
            }

            // Row lookup: an index inside TRows gives a real row, the next TRowsEmpty.Count
            // indexes give placeholder rows, and anything beyond reuses the shared TRowEmpty. With
            // 10 rows and 5 placeholders, i = 12 gives TRowsEmpty[2] and i = 20 gives TRowEmpty.
            tRow = i < TRows.Count ? TRows[i] : TRowEmpty;
            if (tRow == TRowEmpty)
            {
                if (i < TRows.Count + TRowsEmpty.Count)
                {
                    tRow = TRowsEmpty[i - TRows.Count];
                }
            }
            ysize = tRow.Height;

            // Walks rows until y passes the clip's bottom edge. Invisible rows advance the index
            // but not y, so they take no space.
            while (y1 < Clip.Y + Clip.Height)
            {
                tRow = i < TRows.Count ? TRows[i] : TRowEmpty;
                if (tRow == TRowEmpty)
                {
                    if (i < TRows.Count + TRowsEmpty.Count)
                    {
                        tRow = TRowsEmpty[i - TRows.Count];
                    }
                }
                if (tRow.Visible == true)
                {
                    ysize = tRow.Height;
                    // Rows that end above the clip are not drawn, but their height still moves y1
                    // down.
                    if (y1 + ysize > Clip.Y)
                    {
                        x = 0;
                        x1 = TColumns[0].Width;
                        // The row-header cell is not drawn on the resource screen.
                        if (mView == null || mView.ScreenType != ScreenTypes.Resource)
                        {
                            if (x1 + x >= Clip.X)
                            {
                                tRow.Cells[0].Draw(g, 0, y1);
                            }
                        }

                        // This counter starts at the scroll value and grows once per column that
                        // does not cross the clip's right edge. It ends as the index of the last
                        // column drawn fully inside the clip, which limits where the fill handle
                        // may appear.
                        aux_hScrollBar_Value = hScrollBar.Value;
                        if (aux_hScrollBar_Value <= 0)
                        {
                            aux_hScrollBar_Value = 0;
                        }
					
                        // Coluna e linha como parametro
                        for (j = hScrollBar.Value + 1; j < TColumns.Count; j++)
                        {
                            x = TColumns[j].Width;
                            // Pens default to light gray. The title and page-break pens stay null
                            // outside the Gantt view. New pens are made for every cell.
                            Pen gridLinesColor = new Pen(Color.LightGray);
                            Pen gridColumnLinesColor = new Pen(Color.LightGray);
                            Pen gridLinesSTitleColor = null;
                            Pen gridLinesVTitleColor = null;
                            Pen gridLinesSPageBreaks = null;

                            // grid
                            if (mView != null && mView.ScreenType == ScreenTypes.Gantt)
                            {
                                if (mView.GGridlines.SheetRows.SInterval != 0)
                                {
                                    // Every SInterval-th row, counted from 1, gets the secondary
                                    // colour and style. With SInterval 3, rows at index 2, 5 and 8
                                    // use the S pen.
                                    if (((i + 1) % mView.GGridlines.SheetRows.SInterval) == 0)
                                    {
                                        gridLinesColor = ScreenGantt.GetPen(
                                            mView.GGridlines.SheetRows.SColor,
                                            mView.GGridlines.SheetRows.SType,
                                            mView.GGridlines.ColorRGB);
                                    }
                                    else
                                    {
                                        gridLinesColor = ScreenGantt.GetPen(
                                            mView.GGridlines.SheetRows.Color,
                                            mView.GGridlines.SheetRows.Type,
                                            mView.GGridlines.ColorRGB);
                                    }
                                }
                                else
                                {
                                    gridLinesColor = ScreenGantt.GetPen(
                                        mView.GGridlines.SheetRows.Color,
                                        mView.GGridlines.SheetRows.Type,
                                        mView.GGridlines.ColorRGB);
                                }
                                // A page-break pen is made only for rows whose tag is a Task with
                                // HasPageBreak set.
                                if (tRow.Tag != null && tRow.Tag is Task && ((Task)tRow.Tag).HasPageBreak)
                                {
                                    gridLinesSPageBreaks = ScreenGantt.GetPen(mView.GGridlines.PageBreaks.Color,
                                        mView.GGridlines.PageBreaks.Type, mView.GGridlines.ColorRGB);
                                }
                                gridLinesSTitleColor = ScreenGantt.GetPen(mView.GGridlines.TitleHorizontal.Color,
                                    mView.GGridlines.TitleHorizontal.Type, mView.GGridlines.ColorRGB);
                                gridLinesVTitleColor = ScreenGantt.GetPen(mView.GGridlines.TitleVertical.Color,
                                    mView.GGridlines.TitleVertical.Type, mView.GGridlines.ColorRGB);
                                if (mView.GGridlines.SheetColumns.SInterval != 0)
                                {
                                    // The column test uses j as it stands, while the row test
                                    // above uses i + 1.
                                    if ((j % mView.GGridlines.SheetColumns.SInterval) == 0)
                                    {
                                        gridColumnLinesColor = ScreenGantt.GetPen(
                                            mView.GGridlines.SheetColumns.SColor,
                                            mView.GGridlines.SheetColumns.SType,
                                            mView.GGridlines.ColorRGB);
                                    }
                                    else
                                    {
                                        gridColumnLinesColor = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.Color,
                                            mView.GGridlines.SheetColumns.Type, mView.GGridlines.ColorRGB);
                                    }
                                }
                                else
                                {
                                    gridColumnLinesColor = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.Color,
                                        mView.GGridlines.SheetColumns.Type, mView.GGridlines.ColorRGB);
                                }
                            }

                            // Resources screen goes here.
                            if (mView != null && mView.ScreenType == ScreenTypes.Resource &&
                                Parent.Name == "panelGridUnassigned")
                            {
                                // On the unassigned panel, only column 2 is drawn, and only in the
                                // first row that reaches it, because yError stops every later one.
                                if (x1 + x >= Clip.X)
                                {
                                    if (j == 2 && yError == 0)
                                    { //Unassigned y=2
                                        tRow.Cells[j].Draw(g, x1, y1, gridColumnLinesColor, gridLinesColor,
                                            useIdentation, usePlusMinus);
                                        yError++;
                                    }
                                }
                            }

                            // draw cells
                            else if (x1 + x >= Clip.X)
                            {
                                // Rows past all real and placeholder rows share TRowEmpty, so its
                                // individual borders are cleared before it is drawn as a blank
                                // line.
                                if (i >= TRows.Count + TRowsEmpty.Count)
                                {
                                    //end of rows are empty
                                    tRow.Cells[j].CleanIndividualBorders();
                                }

                                tRow.Cells[j].Draw(g, x1, y1, gridColumnLinesColor, gridLinesColor, useIdentation,
                                    usePlusMinus, gridLinesSTitleColor, gridLinesVTitleColor, gridLinesSPageBreaks);
                            }
                            x1 += x;
                            if (x1 > Clip.X + Clip.Width)
                            {
                                break;
                            }

                            aux_hScrollBar_Value++;
                        }
                    }
                    y1 += ysize;
                }
                i++;
            }

            // Only the cell that owns the fill rectangle gets a handle, on WinForms, and only when
            // its row lies between the first visible row and the last row index reached and its
            // column lies within the drawn columns.
            TCell LastCell = SelectedCells.GetCellWithFillRectangle();
            if (LastCell != null && LastCell.LocationX != 0 && LastCell.LocationY != 0 &&
                (int)Global.Platform == (int)Platforms.WinForms)
            {
                int rowIndex = LastCell.PRow.RowIndex;
                int columnIndex = LastCell.PColumn.ColumnIndex;
                if (rowIndex >= aux_vScrollBar_Value && rowIndex <= i && columnIndex > hScrollBar.Value &&
                    columnIndex <= aux_hScrollBar_Value)
                {
                    var rectSize = 6;
                    // The 6-pixel square is centred on the cell's bottom-right pixel. A cell at
                    // (100,40) sized 80x20 gives the corner (179,59) and the square (176,56,6,6),
                    // since rectSize / 2 is integer 3.
                    PointF rectPoint = new PointF(LastCell.LocationX + LastCell.Width - 1, LastCell.LocationY + LastCell.Height - 1);
                    _fillRectangle = new RectangleF(rectPoint.X - rectSize / 2, rectPoint.Y - rectSize / 2, rectSize, rectSize);
                    Pen p = new Pen(Color.White, 1);
                    Brush blushB = new SolidBrush(Color.FromArgb(255, 49, 117, 41));
                    // During a fill drag the square is still recorded for hit-testing but not
                    // painted.
                    if (_inFillAction == false)
                    {
                        g.DrawRectangles(p, new RectangleF[] { _fillRectangle });
                        // A white outline is drawn first, then a green fill inset by one pixel.
                        g.FillRectangle(blushB, _fillRectangle.X + 1, _fillRectangle.Y + 1, rectSize - 1, rectSize - 1);
                    }
                }
            }
        }

        private bool IsMouseOnFillControl(Point clickLocation)
        {
            // Tests against the square recorded by the last Draw. An empty rectangle has zero
            // width, so the test is false when no handle was placed.
            return _fillRectangle.Contains(clickLocation.X, clickLocation.Y);
        }

        /// <summary>
        /// Fills field values from source entities into the other selected rows, for the chosen
        /// fill direction.
        /// </summary>
        public void FillInGrid(Fill.FillType type)
        {
            if (SelectedCells.IsEmpty)
            {
                return;
            }

            try
            {
                // A selection shape that fails validation is reported through
                // TreatSelectionException, when subscribed, with false, and no fill takes place.
                ValidatorBitMatrix.ValidateAndReturnColumns(GetSelectedCellsFromGrid());
            }
            catch (SelectionException ex)
            {
                TreatSelectionException?.Invoke(ex, false);
                return;
            }

            HashSet<int> sFieldTypes = new HashSet<int>();
            HashSet<object> tFillTo = new HashSet<object>();
            HashSet<object> entitiesToFillFrom = new HashSet<object>();
            // The lowest row index among the fill-down sources. It stays int.MaxValue when there
            // are none.
            int minRow = int.MaxValue;
            // Sources by direction: FillDown takes every tagged cell in FillSelection, Right takes
            // the top-left cell's tag, and Left takes the bottom-right cell's tag. Any other type
            // leaves the source set empty.
            if (type == Fill.FillType.FillDown)
            {
                foreach (TCell cell in SelectedCells.FillSelection)
                {
                    if (cell.Tag != null)
                    {
                        entitiesToFillFrom.Add(cell.Tag);
                        if (cell.PRow != null)
                        {
                            minRow = minRow < cell.PRow.RowIndex ? minRow : cell.PRow.RowIndex;
                        }
                    }
                }
            }
            else if (type == Fill.FillType.Right)
            {
                if (SelectedCells.TopLeftCell?.Tag != null)
                {
                    entitiesToFillFrom.Add(SelectedCells.TopLeftCell.Tag);
                }
            }
            else if (type == Fill.FillType.Left)
            {
                if (SelectedCells.BottomRightCell?.Tag != null)
                {
                    entitiesToFillFrom.Add(SelectedCells.BottomRightCell.Tag);
                }
            }
            // The collaborative path inserts no rows. It sends the source UniqueIDs, so each
            // source tag must be a Task. It also sends one row index per selected cell whose row
            // is untagged or not a source, so a row can appear more than once.
            if (IsCollaborative)
            {
                foreach (TCell cell in SelectedCells)
                {
                    if (cell.PColumn != null)
                    {
                        sFieldTypes.Add(cell.PColumn.FieldType);
                    }
                }
                CollaborationViewModel viewModel = GetCollaborationViewModel(null);
                FillViewModel model = new FillViewModel()
                {
                    FillFromUniqueIds = entitiesToFillFrom.Select(t => ((Task)t).UniqueID).ToList(),
                    FillToItemsRowIndex = SelectedCells.Select(c => c.PRow).Where(r => r.Tag == null || !entitiesToFillFrom.Contains(r.Tag)).Select(r => r.RowIndex).ToList(),
                    SelectedFieldType = sFieldTypes.ToList(),
                    Type = type
                };
                CollaborationManager.Instance.Fill(viewModel, model);
            }
            else
            {
                // One guid is shared by every task inserted here and by the fill call itself.
                Guid guid = Guid.NewGuid();
                // Remembers the entity inserted for a row, so a row with several selected cells
                // gets only one new task or resource.
                Dictionary<TRow, object> rowMap = new Dictionary<TRow, object>();
                int rowCountBeforeFill = int.MaxValue;
                foreach (TCell cell in SelectedCells)
                {
                    if (cell.PColumn != null)
                    {
                        sFieldTypes.Add(cell.PColumn.FieldType);
                    }
                    object rowTag = cell.Tag;
                    int rowIndex = GetIndex(cell.PRow);
                    if (rowMap.ContainsKey(cell.PRow))
                    {
                        rowTag = rowMap[cell.PRow];
                    }
                    // An empty row gets a new task or resource only when no whole columns are
                    // selected. For any other item type, rowTag stays null and null is stored.
                    if (rowTag == null && !SelectedColumns.Any())
                    {
                        if (mView.ItemsType == ClassType.Task)
                        {
                            rowTag = mView.InsertTask(rowIndex, guid);
                        }
                        else if (mView.ItemsType == ClassType.Resource)
                        {
                            rowTag = mView.InsertResource(rowIndex);
                        }
                        rowMap[cell.PRow] = rowTag;
                    }
                    // Sources are never their own targets.
                    if (rowTag != null && !entitiesToFillFrom.Contains(rowTag))
                    {
                        tFillTo.Add(rowTag);
                    }

                    // Despite its name, this holds the lowest row index in the whole selection.
                    if (cell.PRow != null)
                    {
                        rowCountBeforeFill = rowCountBeforeFill < cell.PRow.RowIndex ? rowCountBeforeFill : cell.PRow.RowIndex;
                    }
                }
                
                // Nothing is filled unless there is at least one source, one target and one field
                // type. This check comes before the selection is saved.
                if (entitiesToFillFrom.Count == 0 || tFillTo.Count == 0 || sFieldTypes.Count == 0)
                {
                    return;
                }
                // The selection is saved here and restored after the fill and the screen refresh.
                SaveSelection(true);
                List<object> taskList = tFillTo.ToList();
                List<object> taskFromList = entitiesToFillFrom.ToList();
                // For fill-down where the sources start below the top of the selection, both lists
                // are reversed. For example, with selected rows 3 to 8 and the source in row 8,
                // minRow 8 > 3, so the entities are processed in the reverse of the order in which
                // they were gathered.
                if (type == Fill.FillType.FillDown && minRow > rowCountBeforeFill && minRow != int.MaxValue && rowCountBeforeFill != int.MaxValue)
                {
                    taskList.Reverse();
                    taskFromList.Reverse();
                }
                // The last argument is true only when the application is not in collaboration.
                FillManager.FillForSelection(Global.app.activeView.View, taskFromList, taskList, sFieldTypes.ToList(), type, guid, !Global.app.InCollaboration);
                Global.app.activeView.RefreshScreen(true, false);
                Global.app.changesWereMade = true;
                RestoreSelection(true);
            }
        }

        #region Print

        /// <returns>print size</returns>
        public SizeF Print(Graphics g, PointF offset, Point Zoom, ArrayList RowIndexes, ArrayList ColumnIndexes)
        {

            // Zoom values are percentages. The header height is scaled by Zoom.Y, and the first
            // row is placed just below it.
            var columnHeight = TColumns.Height * Zoom.Y / 100f;
            float currY = offset.Y + columnHeight;
            float maxX = 0f;

            // The pen width equals the zoom factor capped at 1, so lines thin out below 100% but
            // never grow thicker than 1.
            float zoom = Zoom.Y / 100f < 1 ? Zoom.Y / 100f : 1;

            foreach (int rowIndex in RowIndexes)
            {
                // RowIndexes index TRows and ColumnIndexes index each row's Cells. Both are
                // printed in the order given.
                TRow tRow = TRows[rowIndex];
                float currX = offset.X;

                foreach (int columnIndex in ColumnIndexes)
                {
                    TCell tCell = tRow.Cells[columnIndex];
                    Pen gridLinesColor = new Pen(Color.LightGray, zoom);
                    Pen gridColumnLinesColor = new Pen(Color.LightGray, zoom);
                    Pen gridLinesSTitleColor = new Pen(Color.LightGray, zoom);
                    Pen gridLinesVTitleColor = new Pen(Color.LightGray, zoom);

                    // Row and column gridline pens follow the same interval rules as Draw, but
                    // only in the Gantt view. Title pens are made whenever a view exists, and no
                    // page-break pen is used here.
                    if (mView != null && mView.ScreenType == ScreenTypes.Gantt)
                    {
                        if (mView.GGridlines.SheetRows.SInterval != 0)
                        {
                            if (((rowIndex + 1) % mView.GGridlines.SheetRows.SInterval) == 0)
                            {
                                gridLinesColor = ScreenGantt.GetPen(mView.GGridlines.SheetRows.SColor,
                                    mView.GGridlines.SheetRows.SType, mView.GGridlines.ColorRGB);
                            }
                            else
                            {
                                gridLinesColor = ScreenGantt.GetPen(mView.GGridlines.SheetRows.Color,
                                    mView.GGridlines.SheetRows.Type, mView.GGridlines.ColorRGB);
                            }
                        }
                        else
                        {
                            gridLinesColor = ScreenGantt.GetPen(mView.GGridlines.SheetRows.Color,
                                mView.GGridlines.SheetRows.Type, mView.GGridlines.ColorRGB);
                        }
                        if (mView.GGridlines.SheetColumns.SInterval != 0)
                        {
                            if ((columnIndex % mView.GGridlines.SheetColumns.SInterval) == 0)
                            {
                                gridColumnLinesColor = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.SColor,
                                    mView.GGridlines.SheetColumns.SType, mView.GGridlines.ColorRGB);
                            }
                            else
                            {
                                gridColumnLinesColor = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.Color,
                                    mView.GGridlines.SheetColumns.Type, mView.GGridlines.ColorRGB);
                            }
                        }
                        else
                        {
                            gridColumnLinesColor = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.Color,
                                mView.GGridlines.SheetColumns.Type, mView.GGridlines.ColorRGB);
                        }
                    }
                    if (mView != null)
                    {
                        gridLinesSTitleColor = ScreenGantt.GetPen(mView.GGridlines.TitleHorizontal.Color,
                            mView.GGridlines.TitleHorizontal.Type, mView.GGridlines.ColorRGB);
                        gridLinesVTitleColor = ScreenGantt.GetPen(mView.GGridlines.TitleVertical.Color,
                            mView.GGridlines.TitleVertical.Type, mView.GGridlines.ColorRGB);
                    }

                    tCell.Draw(g, currX, currY, true, Zoom.X, Zoom.Y, gridColumnLinesColor, gridLinesColor, true,
                        true, gridLinesSTitleColor, gridLinesVTitleColor);

                    // Column headers are drawn only while the first listed row is being printed.
                    if (currY == offset.Y + columnHeight)
                    {
                        tCell.PColumn.Draw(g, currX, currY - columnHeight, true, Zoom.X, Zoom.Y, gridLinesSTitleColor,
                            gridLinesVTitleColor);
                    }

                    // maxX tracks the rightmost edge reached. The returned size is measured from
                    // the offset and includes the header. With offset (10,20), Zoom.Y 50, a
                    // 40-pixel header and two 20-pixel rows, currY goes 40, 50, 60, giving a
                    // height of 40.
                    currX += tCell.PColumn.Width * Zoom.X / 100f;
                    if (maxX < currX)
                    {
                        maxX = currX;
                    }
                }
                currY += tRow.Height * Zoom.Y / 100f;
            }

            return new SizeF(maxX - offset.X, currY - offset.Y);
        }

        public virtual void PrintStart(object sender, PrintEventArgs e, ScreenControl gridview)
        {

            #region Constructor


            // Each print run starts with fresh PrintData. Printing is cancelled when there are no
            // columns or no rows.
            PrintData = new ScreenControl.AditionalPrintData(gridview);

            if (TColumns.Count == 0 || TRows.Count == 0)
            {
                e.Cancel = true;
                return;
            }
            PrintData.FooterHeight = 30;

            PrintData.InformationRowStart = 1;
            // Printing starts at row 1, or at row 2 when ShowProjectSummaryTask is false.
            PrintData.InformationRowStart +=
                !Global.app.mFile.ProjectHeader.ShowProjectSummaryTask ? 1 : 0;
            // A value of -1 means no page has been laid out yet. A column finish of -1 also makes
            // the next page use the vertical direction.
            PrintData.InformationRowFinish = -1;
            PrintData.InformationColumnFinish = -1;

            #endregion

        }

        /// <summary>
        /// Nothing is done when printing ends.
        /// </summary>
        public virtual void PrintEnd(object sender, PrintEventArgs e)
        {

        }

        public virtual void Print(object sender, PrintPageEventArgs e)
        {
            // Lays out one page per pass. With a SomePages range it keeps laying out pages on the
            // same Graphics, clearing each one, while the page count is still below FromPage. This
            // way the pages before the range are never returned to the printer.
            do
            {
                #region Print Page
                e.Graphics.Clear(Color.White);
                PrintData.PrintDirection = PrintUtility.PrintDirection.Horizontal;
                // A column finish of -1, set at the start or after a row band is finished, marks
                // this page as vertical and resets the marker to 0.
                if (PrintData.InformationColumnFinish == -1)
                {
                    PrintData.PrintDirection = PrintUtility.PrintDirection.Vertical;
                    PrintData.InformationColumnFinish = 0;
                }

                #region Change Area - Position

                RectangleF tClip;

                PrintData.StartNewPage(e, out tClip);

                #endregion
                Rectangle oldClip = e.Graphics.Clip;

                // Drawing is limited to the page area from StartNewPage. The previous clip is put
                // back after the page.
                e.Graphics.SetClip(tClip);
                e.HasMorePages = false;
                try
                {

                    #region Calculate zoom

                    float width = tClip.Width;
                    TColumnsCollection tColumns = TColumns;

                    // Zoom is worked out only when TotalPages is 1, and ZoomX and ZoomY keep that
                    // value for later pages.
                    if (PrintData.TotalPages == 1)
                    {
                        switch (PrintData.View.PageSettings.Scaling)
                        {
                            case ScalingType.Default:
                            {
                                ZoomX = 100;
                                ZoomY = 100;
                                break;
                            }
                            case ScalingType.Adjust:
                            {
                                ZoomX = PrintData.View.PageSettings.AdjustTo;
                                ZoomY = PrintData.View.PageSettings.AdjustTo;
                                break;
                            }
                            // Fit scaling measures the margin area minus legend, header and
                            // footer. It lowers ZoomX in steps of 2 from 100 while the pages
                            // across exceed FitTo.Width, then does the same for ZoomY. Since the
                            // loop runs while the zoom is above 25, the lowest value reached is
                            // 24.
                            case ScalingType.Fit:
                            {
                                RectangleF rect = new RectangleF(
                                    e.MarginBounds.Left,
                                    e.MarginBounds.Top,
                                    e.MarginBounds.Width,
                                    e.MarginBounds.Height - PrintData.LegendHeight -
                                    PrintData.HeaderHeight -
                                    PrintData.FooterHeight);
                                    
                                ZoomX = 100;
                                ZoomY = 100;
                                while (ZoomX > 25 &&
                                       PrintPagesOccupiedAtZoom(rect.Size, ZoomX, ZoomY).X >
                                       PrintData.View.PageSettings.FitTo.Width)
                                {
                                    ZoomX -= 2;
                                }
                                ZoomY = 100;
                                while (ZoomY > 25 &&
                                       PrintPagesOccupiedAtZoom(rect.Size, ZoomX, ZoomY).Y >
                                       PrintData.View.PageSettings.FitTo.Height)
                                {
                                    ZoomY -= 2;
                                }
                                // The smaller of the two zooms is stored back as AdjustTo.
                                PrintData.View.PageSettings.AdjustTo = Math.Min(ZoomX, ZoomY);
                                break;
                            }
                        }
                    }

                    #endregion

                    #region Get index Column To Start,Finish,Page

                    // Splits the columns into page-width groups and keeps the group for
                    // PrintData.PageColumn. With a width of 500, columns of 200 each and
                    // PageColumn 2, page 1 takes two columns. The third column overflows, which
                    // moves the count to page 2, and in the same iteration that column becomes
                    // page 2's first column.
                    int xposDef = 0;
                    int currPage = 1;
                    ArrayList InicColumns = new ArrayList();

                    bool areMoreColumns = false;

                    foreach (TColumn tCol in tColumns)
                    {
                        int colWidth = tCol.Width * ZoomX / 100;

                        if (currPage < PrintData.PageColumn)
                        {
                            if (xposDef + colWidth <= width)
                            {
                                xposDef += colWidth;
                            }
                            else
                            {
                                currPage++;
                                xposDef = 0;
                            }
                        }

                        if (currPage == PrintData.PageColumn)
                        {
                            if (xposDef + colWidth <= width)
                            {
                                xposDef += colWidth;
                                InicColumns.Add(tCol);
                            }
                            else
                            {
                                // A column that does not fit on the target page marks that more
                                // page columns follow.
                                areMoreColumns = true;
                                break;
                            }
                        }
                    }

                    #endregion

                    xposDef = 0;
                    // Each chosen column is drawn top to bottom: first its header, then its cells
                    // from InformationRowStart while they fit the page height. Invisible rows are
                    // skipped, and every column walks the same rows, so the last column's row
                    // range is what remains recorded.
                    foreach (TColumn iColumn in InicColumns)
                    {
                        int yposDef = 0;

                        #region /* */ Column
                        iColumn.Draw(e.Graphics, tClip.Left + xposDef, tClip.Top + yposDef, true, ZoomX, ZoomY);
                        yposDef += iColumn.Height * ZoomY / 100;

                        #endregion
                        #region /* */ Rows
                        int rowAux = PrintData.InformationRowStart;
                        int rowAux2 = rowAux;
                        int inicio = -1;
                        for (;
                            (rowAux >= 0) && (rowAux < iColumn.Cells.Count) && (yposDef < tClip.Height);
                            rowAux++)
                        {
                            TCell iCell = iColumn.Cells[rowAux];
                            if (iCell.PRow.Visible)
                            {
                                // A row that would only partly fit is left for the next page.
                                if (yposDef + iCell.PRow.Height * ZoomY / 100 > tClip.Height)
                                    break;
                                if (inicio == -1)
                                {
                                    PrintData.InformationRowVisibleStart = GetRowVisibleIndex(rowAux);
                                    inicio = rowAux;
                                }

                                iCell.Draw(e.Graphics, tClip.Left + xposDef, tClip.Top + yposDef, true, ZoomX, ZoomY);
                                yposDef += iCell.PRow.Height * ZoomY / 100;
                                rowAux2 = rowAux;
                            }
                        }

                        PrintData.InformationRowFinish = rowAux2;
                        PrintData.InformationRowVisibleFinish = GetRowVisibleIndex(rowAux2);

                        #endregion

                        xposDef += iColumn.Width * ZoomX / 100;
                    }

                    // By default another page follows for the same rows. When no columns remain,
                    // the next row band starts after the last printed row, and more pages follow
                    // only if a visible row remains.
                    e.HasMorePages = true;

                    if (!areMoreColumns)
                    {
                        PrintData.InformationColumnFinish = -1;
                        PrintData.InformationRowStart = PrintData.InformationRowFinish + 1;
                        e.HasMorePages = false;
                        for (int rowIndex = PrintData.InformationRowFinish + 1; rowIndex < TRows.Count; rowIndex++)
                        {
                            if (TRows[rowIndex].Visible)
                            {
                                e.HasMorePages = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // With a SomePages range, printing stops once the page count reaches ToPage. Any
                // exception during layout above is swallowed, leaving HasMorePages as it was at
                // that point.
                if (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages &&
                    PrintData.TotalPages >= e.PageSettings.PrinterSettings.ToPage)
                {
                    e.HasMorePages = false;
                }
                e.Graphics.SetClip(oldClip, CombineMode.Replace);
                #endregion
            } while (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages &&
                     PrintData.TotalPages < e.PageSettings.PrinterSettings.FromPage);
            if (!e.HasMorePages)
            {
                // Copies is a static counter shared by all print data. While copies remain,
                // PrintStart resets the layout and printing continues from the first page.
                if (--ScreenControl.AditionalPrintData.Copies > 0)
                {
                    e.HasMorePages = true;
                    PrintStart(sender, new PrintEventArgs(), PrintData.View);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs once per flag setting, for non-resource views with bar styles. Every Tag in TRows
        /// is cast to Task, so each row must hold a task.
        /// </summary>
        private void InitialResize()
        {
            if (mView != null && mView.BarStyles != null && mView.ScreenType != ScreenTypes.Resource && initialResize)
            {
                foreach (BarStyleGanttChart bs in mView.BarStyles)
                {
                    // Bar styles whose bottom or top value differs from 65535 reserve one text
                    // line below or above their style row.
                    if (bs.Bar_Bottom != 65535)
                    {
                        mView.TextBottom[bs.Style_Row] = 1;
                    }
                    if (bs.Bar_Top != 65535)
                    {
                        mView.TextTop[bs.Style_Row] = 1;
                    }
                }
                for (int tRow = 0; tRow < TRows.Count; tRow++)
                {
                    TRow row = TRows[tRow];
                    // Every row needs BarRows plus all reserved text lines. With BarRows 2,
                    // TextTop [1,0] and TextBottom [0,1], max is 4. A row with no stored format
                    // Rows and a RowHeight of 3 then gets 4 lines.
                    int max = mView.BarRows;
                    for (int i = 0; i < mView.BarRows; i++)
                    {
                        max += mView.TextTop[i] + mView.TextBottom[i];
                    }
                    Task task = (Task) TRows[tRow].Tag;
                    int rows = 0;
                    if (task.Styles.Contains(mView.Name))
                    {
                        rows = ((Format) task.Styles[mView.Name]).Rows;
                    }
                    int nrows = rows == 0 ? Math.Max(max, mView.Table.RowHeight) : Math.Max(max, rows);
                    if (nrows != rows)
                    {
                        row.Rows = nrows;
                    }
                }
                initialResize = false;
            }
        }
        #region Resize functions

        public void CStartResize(int x)
        {
            // A pos of -1 means no guide line has been drawn yet.
            pos = -1;
            Resizing = true;
            column = GetColumnAtForResize(x);
            // When the next column is under 2 pixels wide, that column is resized instead, so a
            // collapsed column can be dragged open.
            if ((column + 1 < TColumns.Count) && (TColumns[column + 1].Width < 2))
            {
                column++;
            }
            // The drag may range from the column's left edge to the control's right edge.
            start = GetColumnStart(column);
            end = Width;
        }

        public void CResize(int x)
        {
            // The mouse position is clamped to the allowed range before the guide line is drawn.
            if (x < start)
                x = start;
            if (x > end)
                x = end;
            if (pos != x)
            {
                // Reversible lines are drawn by inverting pixels, so drawing the old line again
                // erases it before the new line is drawn.
                if (pos != -1)
                {
                    ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, 0)),
                        PointToScreen(new Point(pos, Height)), SystemColors.Window);
                }
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(x, 0)), PointToScreen(new Point(x, Height)),
                    SystemColors.Window);
                pos = x;
            }
        }

        public void CEndResize()
        {
            Resizing = false;
            if (pos != -1)
            {
                // Erases the last guide line. The new width is the distance from the column's
                // start, so a start of 120 and a pos of 200 give a width of 80.
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, 0)),
                    PointToScreen(new Point(pos, Height)), SystemColors.Window);
                TColumns[column].Width = pos - start;
                // Resizing a task Rollup column recomputes the row counts of wrapped rows.
                if ((TColumns[column].ColumnType == ClassType.Task) &&
                    (TColumns[column].GetColumnBase().FieldType == (int) Task.FieldType.Rollup))
                {
                    ResetNumberOfRowsForWrappedRows();
                }

                // On an editable grid, the edit placeholder is removed and rebuilt to match the
                // new column width.
                if (IsEditable())
                {
                    RemovePlaceHolder();
                    CreatePlaceHolder();
                    SetAndAddPlaceHolder();
                }

                ScreenControlParent.Invalidate(true);
            }
            // In a split window the other view is invalidated, even when no drag took place.
            if (Global.app.IsWindowSplit)
            {
                if (ScreenControlParent.IsLower)
                {
                    Global.app.upperView.Invalidate(true);
                }
                else
                {
                    Global.app.lowerView.Invalidate(true);
                }
            }
        }

        #endregion

        #endregion
    }
}
