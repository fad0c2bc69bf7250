/*
 * Describes one page of a grid-and-timescale printout: which grid rows and columns it carries, and
 * which slice of the timescale from Start spanning TimescaleColumns bottom-tier units. The layout
 * code fills these fields and reads GridColumnsWidth to find the width left for the timescale. The
 * blank test lets pages with only repeated columns and no timescale content be skipped.
 */
using System;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;

namespace AlveTra
{
	public class PageInfoGridTimescale : PageInfoBase, IDisposable
	{
        public bool IsTimescaleBlank = false;
		public ArrayList GridRowsIndexes=new ArrayList();
		/// <summary>
		/// Indexes into the grid's column collection, in print order.
		/// </summary>
		public ArrayList GridColumnsIndexes=new ArrayList();
        public int TimescaleZoomX = 100;
        public int GridZoomX = 100;
        /// <summary>
        /// Number of repeated grid columns; only pages holding more columns than this count as
        /// having their own grid content.
        /// </summary>
        public int GridPrintColumnsCount = 0;
        /// <summary>
        /// Header height plus the heights of this page's rows, both at the vertical zoom.
        /// </summary>
        public float UsedHeigth = 0;
		public bool IncludesGrid
		{
			get
			{
				return this.GridColumnsIndexes.Count>0;
			}
		}

		// and/or timescale
		public DateTime Start;
		public int TimescaleColumns; // 0 for none.
		public bool IncludesTimescale
		{
			get
			{
				return TimescaleColumns>0;
			}
		}

		
	    public bool IncludesLegend;    
        public Velvario.MPPPCL.Mpp.LegendType LegendType;

		/// <summary>
		/// Requires at least one row index; an empty list fails on index -1.
		/// </summary>
		public int LastRowIndex
		{
			get
			{
				return (int)GridRowsIndexes[GridRowsIndexes.Count-1];
			}
		}
		public int LastColumnIndex
		{
			get
			{
				return (int)GridColumnsIndexes[GridColumnsIndexes.Count-1];
			}
		}
		/// <summary>
		/// Sums the column widths at the grid's horizontal zoom; for example, widths 100 and 50 at
		/// GridZoomX 80 give 120.
		/// </summary>
		public float GridColumnsWidth(TColumnsCollection tcol)
		{
			float w=0;

            foreach (int id in GridColumnsIndexes)
            {
                w += tcol[id].Width * this.GridZoomX / 100f;
            }
			return w;
		}
        /// <summary>
        /// The grid may use a different horizontal zoom from the timescale but always shares the
        /// vertical zoom.
        /// </summary>
        public Point GridZoom
        {
            get
            {
                return new Point(GridZoomX, Zoom.Y);
            }
        }
        #region IDisposable Members

		public void Dispose()
		{
			this.GridRowsIndexes.Clear();
			this.GridColumnsIndexes.Clear();
		}

		#endregion



        /// <summary>
        /// The first column of pages is never blank, and neither is a page with more grid columns
        /// than the repeated ones. Any other page is blank when it has no timescale columns or its
        /// timescale is flagged blank. The setter ignores assigned values.
        /// </summary>
        public override bool IsBlank
        {
            get
            {
                if (this.ColumnIndex == 0) return false;
                if (this.IncludesGrid)
                {
                    if (this.GridColumnsIndexes.Count > GridPrintColumnsCount)
                        return false;
                }
                return !this.IncludesTimescale || this.IsTimescaleBlank;
            }
            set
            {
            }
        }
		public override string ToString()
		{
            string retVal = base.ToString();
			retVal += this.IncludesGrid.ToString() + "\n";
			retVal += "\nrow indexes: ";
			foreach(int i in GridRowsIndexes)
			{
				retVal += i.ToString() + " ";
			}
			if(IncludesGrid)
			{
				retVal += "\ncolumn indexes: ";
				foreach(int i in GridColumnsIndexes)
				{
					retVal += i.ToString() + " ";
				}
				retVal += "\n";
			}
			retVal+="\n" + this.IncludesTimescale.ToString() + "\n";
			if(IncludesTimescale)
			{
				retVal+=this.Start.ToString()+"\n"+this.TimescaleColumns+"\n";
			}
			return retVal;
		}
	}
}
