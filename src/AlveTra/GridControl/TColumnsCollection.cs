/*
 * Keeps the grid's TColumn wrappers in step with the column list of the underlying Table, where
 * each TColumn wraps one table Column. Remove, RemoveAt and Move change both lists together, so
 * their positions must keep matching. The second constructor and Refresh build the wrappers from
 * the table and mark only the first one as fixed. The Height setter pushes one height to every
 * column, and SelectAll and the two dispose methods act on all columns in one pass.
 */
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using System;
using System.Collections.Generic;

namespace AlveTra.GridControl
{
    /// <summary>
    /// Insert, Remove and RemoveAt hide the List&lt;TColumn&gt; members with new rather than
    /// overriding them. They run only when called through a TColumnsCollection reference, not
    /// through a List&lt;TColumn&gt; or interface reference.
    /// </summary>
    public class TColumnsCollection : List<TColumn>, IDisposable
    {
        public GridControl ParentGrid;


        private Table mTable;
        private int mHeight;

        public int Height
        {

            get { return mHeight; }
            // Stores the value and copies it to each existing column; Insert gives the same height
            // to columns added later.
            set
            {
                mHeight = value;
                foreach (TColumn item in this)
                {
                    item.Height = mHeight;
                }
            }
        }

        public void SelectAll()
        {
            // Border updating is turned off while each column's Selected flag is set, and turned
            // back on after the loop.
            ParentGrid.SelectedCells.StopUpdatingBorders();
            foreach (TColumn item in this)
            {
                item.Selected = true;
            }
            ParentGrid.SelectedCells.StartUpdatingBorders();
        }

        public TColumnsCollection(GridControl grid)
        {
            ParentGrid = grid;
        }

        public TColumnsCollection(GridControl grid, Table _Table, int _Height)
        {
            // Registers one auto-filter per table column, and only when the upper view, its View
            // and AutoFilter all exist and the grid has a file.
            if ((Global.app.upperView != null) && (Global.app.upperView.View != null) && (Global.app.upperView.View.AutoFilter != null) && (grid.mFile != null))
            {
                foreach (Column mColumn in _Table.Columns)
                {
                    ColumnAutoFilter mAutoFilter = new ColumnAutoFilter(grid.mFile, 0, mColumn.FieldType, grid.mView.ItemsType, grid.mView.ScreenType);

                    Global.app.upperView.View.AutoFilter.AddColumn(mColumn.FieldType, mAutoFilter);
                }
            }
            ParentGrid = grid;

            bool FirstFixed = true;
            foreach (Column mColumn in _Table.Columns)
            {
                Add(new TColumn(ParentGrid, mColumn, FirstFixed));
                FirstFixed = false;
            }

            mTable = _Table;
            // Set after the columns are added, so the setter passes the height on to every one of
            // them.
            Height = _Height;
        }

        public void Refresh()
        {
            bool FirstFixed = true;
            Clear();
            foreach (Column mColumn in mTable.Columns)
            {
                Add(new TColumn(ParentGrid, mColumn, FirstFixed));
                FirstFixed = false;
            }
            // On a table with no columns this indexer throws ArgumentOutOfRangeException.
            this[0].Fixed = true;
        }

        public void Move(TColumn mColumn, TColumn afterColumn)
        {
            if (mColumn != afterColumn)
            {

                // Remove also drops the column's base from the table, and the table insert below
                // puts it back at the wrapper's new index. Inserting at afterColumn's index places
                // mColumn just before afterColumn. For example, moving A with C as afterColumn
                // turns A,B,C into B,A,C.
                Remove(mColumn);
                Insert(IndexOf(afterColumn), mColumn);
                mTable.Columns.Insert(IndexOf(mColumn), mColumn.GetColumnBase());

            }
        }

        public new void Insert(int index, TColumn column)
        {
            column.Height = Height;
            base.Insert(index, column);
        }

        public new void Remove(TColumn mColumn)
        {
            base.Remove(mColumn);
            mTable.Columns.Remove(mColumn.GetColumnBase());
        }

        public new void RemoveAt(int index)
        {
            base.RemoveAt(index);
            // Uses the same index in the table, which holds only while both lists keep the same
            // order.
            mTable.Columns.RemoveAt(index);
        }

        public ArrayList GetListClone()
        {
            return new ArrayList(this);
        }

        public IEnumerable<object> GetList()
        {
            return this;
        }

        public void DisposeRightButtons()
        {
            foreach (TColumn item in this)
            {
                if (item.RightButton != null)
                {
                    item.RightButton.Dispose();
                }
            }
        }

        public void Dispose()
        {
            foreach (TColumn item in this)
            {
                item.Dispose();
            }
        }
    }
}
