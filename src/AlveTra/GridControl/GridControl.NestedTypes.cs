/*
 * Holds small helpers nested in the grid control: a redraw step for timescale changes, a comparer
 * for boxed integers, delegate signatures for column tooltip, work schedule panel and row collapse
 * or expand callbacks, and an enum of column mouse actions.
 */
using System;
using System.Collections.Generic;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using AlveTra.Screens;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;

namespace AlveTra.GridControl
{
    public partial class GridControl :UserControl , IDisposable
    {
        internal void RedrawWindowToAccommodateTimescaleChanges()
        {
            // The column header strip takes the timescale height first, so the repaint requested
            // below draws with the new height.
            TColumns.Height = mView.Timescale.Height;
            // Passing true invalidates the child controls as well, so the nested screens repaint
            // too, not only the parent.
            ScreenControlParent.Invalidate(true);
        }

        /// <summary>
        /// Create a custom sorter that takes thing value as integer not text.
        /// </summary>
        public class IntegerComparer : IComparer<object>
        {
            public int Compare(object x, object y)
            {
                // Both arguments are unboxed as int, so any other type throws
                // InvalidCastException; for example Compare(3, 10) returns -7, which sorts 3
                // first.
                return (int)x - (int)y;
            }
        }

        public delegate void ShowColumnTooltipForColumnDelegate(float x, float y, int field, bool areElementsOfTypeTask);
        public delegate void HideColumnTooltipForColumnIfNeededDelegate();
        public delegate void HideColumnTooltipForColumnNowDelegate();
        public delegate void ShowWorkScheduleFloatingPanelForResourceDelegate(float x, float topCellY, float bottomCellY, DateTime date, string teamMemberEmail);
        public delegate void RowBeforeCollapseDelegate(int Index);
        public delegate void RowAfterCollapseDelegate(int Index, int Count);
        public delegate void RowBeforeExpandDelegate(int Index);
        public delegate void RowAfterExpandDelegate(int Index, int Count);
        public enum ColumnAction
        {
            /// <summary>
            /// Down is 0 and the others follow in order, so None is 6.
            /// </summary>
            Down = 0,
            Cross,
            Resize,
            Move,
            Show,
            Out,
            None
        }
    }
}
