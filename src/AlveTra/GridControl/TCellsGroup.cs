/*
 * Tracks a set of grid cells chosen together as one selection block, and sets each cell's
 * selection flag and edge borders from that set. Add moves a cell out of any other group it was
 * in, remembering the first such group in OldCellGroup, and tells the donor group to draw its
 * borders with the array pass. Reorder drops cells whose Selected flag was cleared, finds new
 * corner cells and then calls UpdateBorders. UpdateBorders uses either the corner-based rectangle
 * pass or the per-cell array pass for ragged shapes. Clear resets the cells and can hand moved
 * cells back to their remembered old group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveTra.GridControl
{
	public class TCellsGroup : IEnumerable<TCell>
	{
		/// <summary>
		/// These corner cells drive the rectangle border pass. Add sets BottomRightCell to the
		/// latest new cell, so it is a true corner only after Reorder.
		/// </summary>
		public TCell BottomRightCell { get; set; }
		public TCell TopLeftCell { get; set; }

		/// <summary>
		/// Membership set. Adding a cell that is already a member changes nothing, and Add then
		/// returns false.
		/// </summary>
		private HashSet<TCell> _selectedCells;

		public TCellsGroup() {
			_selectedCells = new HashSet<TCell>();
		}
		
		#region Properties
		public int Count
		{
			get
			{
				return this._selectedCells.Count();
			}
		}
		
		public bool IsEmpty
		{
			get
			{
				return this._selectedCells.Count() == 0;
			}
		}

		/// <summary>
		/// Set when another group takes one of this group's cells, because the cells left behind
		/// may no longer form a rectangle. Nothing in this class sets it back to false.
		/// </summary>
		public bool UseUpdateBordersWithArray { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Returns true if the same cell was in a different group
		/// </summary>
		/// <param name="cell"></param>
		/// <returns></returns>
		public bool Add(TCell cell)
		{
			// Only a newly added cell is processed. The cell's previous group loses it, and the
			// true return tells the caller that other groups need redrawing.
			bool toUpdate = false;
			if (_selectedCells.Add(cell))
			{
				if (cell.CellGroup != null && cell.CellGroup != this)
				{
					cell.CellGroup._selectedCells.Remove(cell);
					cell.CellGroup.UseUpdateBordersWithArray = true;
					toUpdate = true;
					// OldCellGroup keeps only the first group the cell was taken from, so later
					// moves do not overwrite it. Clear(true) uses it to return the cell.
					if (cell.OldCellGroup == null)
					{
						cell.OldCellGroup = cell.CellGroup;
					}
				}

				cell.CellGroup = this;
				// The first cell is both corners, and later cells only move BottomRightCell. For
				// example, adding (row 2, col 3) and then (row 1, col 1) leaves BottomRightCell at
				// (1,1) until Reorder runs.
				if (_selectedCells.Count == 1)
				{
					BottomRightCell = cell;
					TopLeftCell = cell;
				}
				else
				{
					BottomRightCell = cell;
				}
			}
			return toUpdate;
		}
		
		public bool Contains(TCell cell)
		{
			return _selectedCells.Contains(cell);
		}

		public void Clear(bool keepOldCellGroup = false)
		{
			// Iterates over a copy because cells can be removed from the set inside the loop.
			foreach (var cell in _selectedCells.ToList())
			{
				// Only cells that came from another group are handled here, and their CellGroup is
				// cleared. With keepOldCellGroup they are re-added to the old group, which sets
				// CellGroup back to it, and leave this set so the cleanup below skips them.
				if (cell.OldCellGroup != null && cell.OldCellGroup != this)
				{
					cell.CellGroup = null;
					if (keepOldCellGroup)
					{
						cell.OldCellGroup.Add(cell);
						_selectedCells.Remove(cell);
					}
				}
			}
			// Remaining members lose their selection, focus, borders and group link before the set
			// is emptied.
			CleanCellsBorders(keepOldCellGroup);
			_selectedCells.Clear();
		}

		public void UpdateBorders()
		{
			// Once the group has given cells away, the corner test below may not describe its
			// shape, so the neighbour-based pass is used.
			if (UseUpdateBordersWithArray)
			{
				UpdateBordersWithArray();
				return;
			}
			
			if (TopLeftCell == null || BottomRightCell == null)
			{
				return;
			}
			#region Update borders
			// Treats the group as the rectangle spanned by the two corners. Top and bottom borders
			// go on cells in the corner rows, and left and right borders on cells in the corner
			// columns. Cells in column 0 never get a top or bottom border, and when the top-left
			// corner sits in column 0 the left border goes on column 1 instead.
			foreach (TCell cell in this._selectedCells)
			{
				cell.CleanIndividualBorders();
				cell.Selected = true;
				//Horizontal borders (only in the first and last rows)
				if (cell.PRow == TopLeftCell.PRow)
				{
					if (cell.PColumn.ColumnIndex > 0)
					{
						cell.TopBorder = true;
					}
				}
				//Vertical borders (only in the first and last columns)
				if (TopLeftCell.PColumn.ColumnIndex == 0)
				{
					if (cell.PColumn.ColumnIndex == 1)
					{
						cell.LeftBorder = true;
					}
				}
				else
				{
					if (cell.PColumn == TopLeftCell.PColumn)
					{
						cell.LeftBorder = true;
					}
				}
				if (cell.PRow == BottomRightCell.PRow)
				{
					if (cell.PColumn.ColumnIndex > 0)
					{
						cell.BottomBorder = true;
					}
				}
				if (cell.PColumn == BottomRightCell.PColumn)
				{
					cell.RightBorder = true;
				}
			}
			#endregion
		}
		
		public void UpdateBordersWithArray()
		{
			if (TopLeftCell == null || BottomRightCell == null)
			{
				return;
			}
			if (_selectedCells.Count == 0)
			{
				return;
			}

			// Finds the bounding box by row and column index. For example, with minimum row 4 and
			// minimum column 2, a cell at row 5, column 3 lands at gridMatrix[1,1].
			int maxRow = -1;
			int minRow = int.MaxValue;
			int maxColumn = -1;
			int minColumn = int.MaxValue;

			TCell[,] gridMatrix;

			foreach (var cell in _selectedCells)
			{
				if (maxRow < cell.PRow.RowIndex)
				{
					maxRow = cell.PRow.RowIndex;
				}
				if (minRow > cell.PRow.RowIndex)
				{
					minRow = cell.PRow.RowIndex;
				}
				if (maxColumn < cell.PColumn.ColumnIndex)
				{
					maxColumn = cell.PColumn.ColumnIndex;
				}
				if (minColumn > cell.PColumn.ColumnIndex)
				{
					minColumn = cell.PColumn.ColumnIndex;
				}
			}

			// The matrix is indexed [column, row]. Slots with no member stay null and count as
			// outside the group.
			gridMatrix = new TCell[maxColumn + 1 - minColumn, maxRow + 1 - minRow];

			foreach (var cell in _selectedCells)
			{
				gridMatrix[cell.PColumn.ColumnIndex - minColumn, cell.PRow.RowIndex - minRow] = cell;
				cell.CleanIndividualBorders();
				cell.Selected = true;
			}

			// Turns the maxima into matrix extents, so rows 4 to 6 give 3.
			maxRow += 1 - minRow;
			maxColumn += 1 - minColumn;

			#region Update borders
			for (int y = 0; y < maxRow; ++y)
			{
				for (int x = 0; x < maxColumn; ++x)
				{
					TCell currentCell = gridMatrix[x, y];
					// Each edge gets a border where the neighbour slot is outside the box or null.
					// An L-shaped group therefore gets its full outline, including the inner
					// corner.
					if (currentCell != null)
					{
						//Top border
						if (y - 1 < 0 || gridMatrix[x, y - 1] == null)
						{
							currentCell.TopBorder = true;
						}
						//Left border
						if (x - 1 < 0 || gridMatrix[x - 1, y] == null)
						{
							currentCell.LeftBorder = true;
						}
						//Right border
						if (x+1 >= maxColumn || gridMatrix[x+1, y] == null)
						{
							currentCell.RightBorder = true;
						}
						//Bottom border
						if (y+1 >= maxRow || gridMatrix[x, y+1] == null)
						{
							currentCell.BottomBorder = true;
						}
					}
				}
			}
			#endregion
		}

		public void Reorder(bool updateBorders = true)
		{
			int minRow = int.MaxValue;
			int minColumn = int.MaxValue;
			TCell topLeftCell = null;
			
			int maxRow = int.MinValue;
			int maxColumn = int.MinValue;
			TCell bottomRightCell = null;
			
			// Cells whose Selected flag was switched off elsewhere are dropped here with their
			// borders cleared. Corners are then chosen from the rest in set enumeration order.
			foreach (var cell in _selectedCells.ToList())
			{
				if (!cell.Selected)
				{
					cell.CleanIndividualBorders();
					this._selectedCells.Remove(cell);
					continue;
				}
				int rowIndex = cell.PRow.RowIndex;
				int columnIndex = cell.PColumn.ColumnIndex;
				// The first cell, or any cell at or above and at or left of the current minimum,
				// becomes top-left. A column-0 cell sets minColumn to int.MaxValue, so the next
				// cell at or above its row replaces it whatever its column. The result depends on
				// visiting order: (row 1, col 3) then (row 2, col 1) keeps (1,3).
				if ((rowIndex <= minRow && columnIndex <= minColumn && minColumn > 0) || topLeftCell == null)
				{
					topLeftCell = cell;
					minRow = cell.PRow.RowIndex;
					minColumn = cell.PColumn.ColumnIndex;
					if (minColumn == 0)
					{
						minColumn = int.MaxValue;
					}
				}

				// && binds tighter than ||, so the first cell is taken through the null test
				// alone. After that a cell must be at or below and at or right of the current
				// maximum.
				if (rowIndex >= maxRow && columnIndex >= maxColumn || bottomRightCell == null)
				{
					bottomRightCell = cell;
					maxRow = cell.PRow.RowIndex;
					maxColumn = cell.PColumn.ColumnIndex;
				}
			}

			TopLeftCell = topLeftCell;
			BottomRightCell = bottomRightCell;
			
			if (updateBorders)
			{
				UpdateBorders();
			}
		}
		#endregion
		
		#region Interface implementations
		/// <summary>
		/// Yields straight from the live set, so changing the group while enumerating it throws
		/// InvalidOperationException.
		/// </summary>
		public IEnumerator<TCell> GetEnumerator()
		{
			foreach (var cell in _selectedCells)
			{
				yield return cell;
			}
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _selectedCells.GetEnumerator();
		}
		#endregion
		
		#region Private methods
		/// <summary>
		/// Resets each remaining member's display flags and group link. With keepOldCellGroup the
		/// OldCellGroup link survives for a later Clear(true).
		/// </summary>
		private void CleanCellsBorders(bool keepOldCellGroup = false)
		{
			foreach (TCell cell in this._selectedCells)
			{
				cell.CleanIndividualBorders();
				cell.Selected = false;
				cell.Focused = false;
				cell.CellGroup = null;
				if (!keepOldCellGroup)
				{
					cell.OldCellGroup = null;
				}
			}
		}
		#endregion
	}
}
