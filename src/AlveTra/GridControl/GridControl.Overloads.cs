using System.Collections.Generic;
using System.Linq;
using AlveTra.Screens;
using Velvario.MPPPCL.support.CopyPasteCutDelete;

namespace AlveTra.GridControl
{
    public partial class GridControl : UserControl, System.IDisposable
    {
        /// <summary>
        /// The app's clipboard: what the last copy or cut put there (the host may swap it with the platform clipboard).
        /// </summary>
        public static ClipboardData Clipboard;

        /// <summary>
        /// Moves the dragged column to x (a call from the mouse, so it may scroll).
        /// </summary>
        public void CMove(int x)
        {
            CMove(x, true);
        }

        /// <summary>
        /// Moves the dragged row to y (a call from the mouse, so it may scroll).
        /// </summary>
        void RMove(int y)
        {
            RMove(y, true);
        }

        public void SelectAll()
        {
            SelectAll(true);
        }

        public void RaiseNumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows)
        {
            RaiseNumberOfRowsForRowChanged(RowRealIndex, NewNumberOfRows, true);
        }

        /// <summary>
        /// Selects the area between two row and column indices of rows (the task rows or the empty rows).
        /// </summary>
        public void SelectAreaOfCells<T>(List<T> rows, int RowIndex1, int ColumnIndex1, int RowIndex2, int ColumnIndex2, bool DoInvalidate) where T : TRow
        {
            // List<T> does not convert to List<TRow>, so the rows are copied into a new List<TRow>
            // for the non-generic overload.
            SelectAreaOfCells(rows.Cast<TRow>().ToList(), RowIndex1, ColumnIndex1, RowIndex2, ColumnIndex2, DoInvalidate);
        }
    }
}
