/*
 * Holds the grid's whole selection as an ordered list of cell groups, and new cells always go into
 * the last group. When a group's Add reports that a cell was taken from another group, every group
 * is reordered instead of only the last one being redrawn. StopUpdatingBorders and
 * StartUpdatingBorders bracket bulk additions: no borders are drawn between them, and at the end
 * either all groups are reordered or all borders are redrawn. Corner cells come from the first and
 * last groups, and the fill handle is offered only for a single group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.GridControl
{
	public class TCellsSelection : IEnumerable<TCell>
	{
		#region Properties
		public List<TCell> FillSelection { get; set; } = new List<TCell>();
		
		public List<TCellsGroup> CellGroups
		{
			get
			{
				return _cellGroups;
			}
			
			set
			{
				// Null assignments are ignored, so the list is never null.
				if (value != null)
				{
					_cellGroups = value;	
				}
			}
		}
		
		public TCell FirstSelectedCell { get; set; }

		public TCell BottomRightCell
		{
			get
			{
				// Read from the last group, while TopLeftCell is read from the first. With several
				// groups the two follow list order, not geometry, and both are null when there are
				// no groups.
				return this._cellGroups.LastOrDefault()?.BottomRightCell;
			}
		}
		
		public TCell TopLeftCell
		{
			get
			{
				return this._cellGroups.FirstOrDefault()?.TopLeftCell;
			}
		}
		
		public int Count
		{
			get
			{
				return _cellGroups.Select(g => g.Count).Sum();
			}
		}

		public bool IsEmpty
		{
			get
			{
				// True only when there are no groups. A selection holding one emptied group is not
				// empty, even though Count is 0.
				return !_cellGroups.Any();
			}
		}
		#endregion
		
		#region Fields
		private List<TCellsGroup> _cellGroups = new List<TCellsGroup>();
		private bool _updateBorders = true;
		/// <summary>
		/// Set when Add moved a cell out of another group and the full reorder has not yet run, for
		/// example while border updates are stopped.
		/// </summary>
		private bool _toUpdateOtherGroups;
		#endregion
		
		#region constructors
		public TCellsSelection() {
			this._cellGroups = new List<TCellsGroup>();
		}
		#endregion
		
		#region Methods
		
		public void CreateNewGroup()
		{
			// Opens a new group only when the last one holds cells, so repeated calls do not pile
			// up empty groups. On an empty selection it does nothing, and Add creates the first
			// group.
			if (_cellGroups.Any() && !_cellGroups.Last().IsEmpty)
			{
				this._cellGroups.Add(new TCellsGroup());
			}
		}
		
		public void ClearCurrentGroup()
		{
			// Clears the last group but returns its moved cells to their old groups. Last throws
			// when there are no groups.
			_cellGroups.Last().Clear(true);
		}

		/// <summary>
		/// Returns the cell where the fill selector must be drawed
		/// </summary>
		public TCell GetCellWithFillRectangle()
		{
			// The fill handle is shown only when there is exactly one group.
			if (this._cellGroups.Count > 1 || this.IsEmpty)
			{
				return null;
			}

			var bottomRRightCell = this._cellGroups.First().BottomRightCell;
			if (bottomRRightCell == null || bottomRRightCell.PColumn.ParentGrid.mView == null)
			{
				return null;
			}
			
			// Returns the bottom-right cell if it is editable or if any cell in the group is, and
			// null otherwise.
			if (MPPFile.IsFieldEditable(bottomRRightCell.PColumn.ColumnType,
				bottomRRightCell.PColumn.FieldType, bottomRRightCell.Tag,
				bottomRRightCell.PColumn.ParentGrid.mView.ScreenType,
				Global.HPPMode))
			{
				return bottomRRightCell; // If the base cell is editable, then the rectangle must appear there
			}

			foreach (var cell in this._cellGroups.First())
			{
				if (MPPFile.IsFieldEditable(cell.PColumn.ColumnType, cell.PColumn.FieldType,
					cell.Tag, cell.PColumn.ParentGrid.mView.ScreenType, Global.HPPMode))
				{
					return bottomRRightCell;// If the is one editable, then the rectangle must appear on the base cell;
				}
			}

			return null;
		}
		
		public void Clear()
		{
			foreach (var group in this._cellGroups)
			{
				// Groups are cleared without keeping old-group links, and then the list is
				// replaced.
				group.Clear(false);
			}
			this._cellGroups = new List<TCellsGroup>();
		}

		public List<TCell> ToList()
		{
			var selCells = new List<TCell>();
			foreach (var group in _cellGroups)
			{
				selCells.AddRange(group.ToList());
			}
			return selCells;
		}
		
		public void Add(TCell cell, bool updateBorders = true)
		{
			// The first group is created lazily.
			if(this.IsEmpty)
			{
				this._cellGroups.Add(new TCellsGroup());
			}
			if(this._cellGroups.Last().Add(cell))
			{
				this._toUpdateOtherGroups = true;
			}
			// A moved cell makes every group run Reorder, because the donor group lost a cell and
			// may need new corners. Otherwise only the last group's borders are redrawn. Both
			// paths need the per-call flag and the stop flag on; if either is off,
			// _toUpdateOtherGroups stays set.
			if (this._toUpdateOtherGroups && updateBorders && _updateBorders)
			{
				foreach (var group in this._cellGroups)
				{
					group.Reorder();
				}
				this._toUpdateOtherGroups = false;
			}
			else if (updateBorders && _updateBorders)
			{
				this._cellGroups.Last().UpdateBorders();
			}
		}
		
		public void StopUpdatingBorders()
		{
			_updateBorders = false;
		}

		public void StartUpdatingBorders()
		{
			// Flushes work deferred while stopped: a full reorder if a cell was moved meanwhile,
			// else a plain border redraw.
			_updateBorders = true;
			if (this._toUpdateOtherGroups)
			{
				foreach (var group in this._cellGroups)
				{
					group.Reorder();
				}
				this._toUpdateOtherGroups = false;
			}
			else
			{
				ForceUpdateBorders();
			}
		}
		
		public void ForceUpdateBorders()
		{
			// Does nothing while updates are stopped.
			if (!_updateBorders)
			{
				return;
			}
			if (!this.IsEmpty)
			{
				foreach (var group in this._cellGroups)
				{
					group.UpdateBorders();
				}
			}
		}
		
		public bool Contains(TCell cell)
		{
			foreach (var group in _cellGroups)
			{
				if (group.Contains(cell))
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		
		#region Interface methods
		public IEnumerator<TCell> GetEnumerator()
		{
			foreach (var group in _cellGroups)
			{
				foreach (var cell in group)
				{
					yield return cell;	
				}
			}
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.ToList().GetEnumerator();
		}
		#endregion
	}
}
