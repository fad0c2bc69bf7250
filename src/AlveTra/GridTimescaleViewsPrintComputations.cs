/*
 * Lays out a grid-and-timescale view as a list of printed pages before anything is drawn. Compute
 * first splits the visible grid rows into vertical bands that fit the page height. For the first
 * band it also works out how many horizontal pages the grid columns and the timescale need, and
 * each later band reuses that page count and column split. Legend and notes pages are appended
 * after the bands, so PagesInfo ends up in print order. The static factory picks the zoom from the
 * scaling mode, runs a measuring Compute to settle the legend placement or zoom, and then builds
 * and computes the instance it returns.
 */
using System;
using Velvario.MPPPCL.Mpp;
using AlveTra.Gantt_Chart;
using AlveTra.GridControl;
using AlveTra.Screens;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Support.Collections;

namespace AlveTra
{
	public class GridTimescaleViewsPrintComputations: IDisposable
	{
		public readonly GridControl.GridControl GridControl;
        public readonly Timescale             Timescale;
        /// <summary>
        /// Read by Compute for the legend, column-repeat and notes options; Compute writes
        /// FitToZoom back into it.
        /// </summary>
        public AdvancedPrintSettings AdvancedPrintSettings;
        /// <summary>
        /// When the legend shares the page, Compute lowers Height while it lays out the bands and
        /// adds the legend height back afterwards.
        /// </summary>
        public SizeF PageSize;
		public DateTime Start;
		public DateTime Finish;
		public Point Zoom;
		public bool AllColumnsInGrid;
        /// <summary>
        /// Upper limit on the summed unscaled widths of the grid columns taken when not all columns
        /// are printed; Compute replaces zero or negative values with the page width.
        /// </summary>
        public float SplitPosition;
        private int _NumberOfColumns;
        private int _NumberOfRowsWithGrid;
        /// <summary>
        /// -1 means no fixed width, so GanttUnit derives the unit width from the zoom.
        /// </summary>
        public int SpecifiedUnitWidth = -1;

		/// <summary>
		/// Holds PageInfoGridTimescale pages first, then any legend page, then notes pages; each
		/// entry's PageIndex equals its position here.
		/// </summary>
		public ArrayList PagesInfo=new ArrayList();
		public GridTimescaleViewsPrintComputations(
			GridControl.GridControl GridControl, bool AllColumnsInGrid,
            Timescale Timescale, DateTime Start, DateTime Finish,
			Point Zoom, float SplitPosition, int SpecifiedUnitWidth, AdvancedPrintSettings AdvancedPrintSettings,
            SizeF UsefulPageSize)
		{
            this.PageSize = UsefulPageSize;
			this.GridControl=GridControl;
			// The print settings can force all columns even when the caller asks only for the
			// scrolled-into-view ones.
			this.AllColumnsInGrid= AllColumnsInGrid || AdvancedPrintSettings.PrintAllColumns;
			this.Timescale=Timescale;
			this.Start=Start;
            GridControl.EnlargeTheRowsToFitLargeFonts();
			// With no timescale, Finish is set to Start so the page loop in Compute, which runs
			// while tIni <= Finish, still runs for the grid-only pages.
			if(Timescale==null)
			{
				this.Finish=Start;
			}
			else
			{
				this.Finish=Finish;
                // In visible-items mode the passed dates are discarded, and the grid's own
                // computed range is written straight into the Start and Finish fields through out.
                if (GridControl.mFile.PageSetupTimescaleType == PageSetupTimescaleType.VisibleItems) 
				    GridControl.GetStartAndFinishDatesForVisibleItems(out this.Start,out this.Finish,GridControl.ScreenControlParent is SGanttChart,Timescale,Zoom,true);
			}
			this.Zoom=Zoom;
            this.AdvancedPrintSettings = AdvancedPrintSettings;
            this.SplitPosition = SplitPosition;
            this.SpecifiedUnitWidth = SpecifiedUnitWidth;
		}
		public int Compute()
		{
			return Compute(false);
		}
		/// <summary>
		/// Returns 0 on success, or -1 when the 10000-page limit is hit during a measuring pass
		/// with the legend in the same box; in every other over-limit case it throws
		/// PrintJobTooComplex.
		/// </summary>
		public int Compute(bool JustForMeasuring)
		{
            // The 1x1 bitmap only provides a measurement Graphics, which the notes layout at the
            // end uses.
            Bitmap b = new Bitmap(1, 1);
            Graphics g = PseudoDrawing.Measurement.Graphics.FromImage(b);
			PagesInfo.Clear();
			_NumberOfColumns=0;
			int maxColumnsIndex=-1;
			// The header height repeats on every vertical band, so each band starts already this
			// full.
			float HeightToFill=GridControl.TColumns.Height*Zoom.Y/100.0f;

            // The grid normally shares the vertical zoom. When only the horizontal zoom was
            // changed and the fit is one page tall, the grid takes the horizontal zoom instead;
            // for example, Zoom (70,100) with FitTo.Height 1 gives a grid zoom of 70.
            int ZommForGrid = Zoom.Y;
            if (Zoom.Y == 100 && Zoom.X != 100 && AdvancedPrintSettings.FitTo.Height == 1)
                ZommForGrid = Zoom.X;
            if (SplitPosition <= 0) SplitPosition = this.PageSize.Width; 

			
            LegendType legendType = AdvancedPrintSettings.PrintLegend;
			if (legendType == LegendType.LegendInSameBoundingBox)
			{
                AdvancedPrintSettings.FitToZoom = new Point(ZommForGrid, Zoom.Y);
                float OriginalPageHeight = PageSize.Height;
                PageSize.Height -= AdvancedPrintSettings.GetLegendHeight(PageSize.Width, PageSize.Height,
                    GridControl.ScreenControlParent is SGanttChart ? ScreenTypes.Gantt_Chart : ScreenTypes.None);
                if (PageSize.Height < 0) PageSize.Height = OriginalPageHeight;
            }

		    float dateScaleUnitSizeX;
			if(Timescale==null)
                dateScaleUnitSizeX = 0;
			else
                dateScaleUnitSizeX = GanttUnit.GetUnitSize(Timescale, GridControl.mFile.DatePattern, Zoom.X, 
                    SpecifiedUnitWidth != -1, SpecifiedUnitWidth);

			ArrayList tasksWithNotes=new ArrayList();
			ArrayList visibleColumns=new ArrayList();
            // Column 0 is always included, even when the loop below starts after the horizontal
            // scroll position.
            visibleColumns.Add(0);
			float accWidth=GridControl.TColumns[0].Width;
			// In all-columns mode every column is taken. Otherwise columns are taken from just
			// right of the scroll position until the next one would push the unscaled total past
			// SplitPosition.
			for(int i=AllColumnsInGrid?1:GridControl.hScrollBar.Value+1;
                AllColumnsInGrid ? i < GridControl.TColumns.Count : 
                (i < GridControl.TColumns.Count && accWidth + GridControl.TColumns[i].Width <= SplitPosition)
                ; i++)
			{
				visibleColumns.Add(i); 
				int colWidth=GridControl.TColumns[i].Width;
                if (colWidth > this.PageSize.Width) throw new ColumnTooWideException();
				accWidth+=colWidth;
			}

			int rowsAdded=0, pagesForRows=0;
			// Each pass of this loop builds one vertical band of rows and all of that band's
			// horizontal pages; j is advanced inside the inner loop as well.
			for(int j=0; j<GridControl.TRows.Count; j++)
			{
				float usedHeight=HeightToFill;
				ArrayList visibleRows=new ArrayList();
				// At least one visible row goes into each band even if it alone overflows the
				// page, which keeps the loop from stalling on a tall row.
				while((usedHeight<PageSize.Height || visibleRows.Count==0) && j<GridControl.TRows.Count)
				{
					TRow row=GridControl.TRows[j];
					if(row.Visible)
					{
						float newHeight=row.Height*Zoom.Y/100.0f;
						if(usedHeight + newHeight > PageSize.Height && visibleRows.Count > 0)
							break;
						usedHeight+=newHeight;
						visibleRows.Add(j);
						// Tasks and resources with non-empty notes are collected once each, for
						// the notes pages appended at the end.
						if(row.Tag!=null)
						{
							if(row.Tag is Task)
							{
								Task tsk=(Task)row.Tag;
								if(tsk.Notes!=null && tsk.Notes!="" && !tasksWithNotes.Contains(tsk))
									tasksWithNotes.Add(tsk);
							}
							if(row.Tag is Resource)
							{
								Resource rsc=(Resource)row.Tag;
								if(rsc.Notes!=null && rsc.Notes!="" && !tasksWithNotes.Contains(rsc))
									tasksWithNotes.Add(rsc);
							}
						}
					}
					j++;
				}
				// The inner loop leaves j on the first row not placed, so stepping back lets the
				// outer j++ start the next band on that row.
				j--;
				
				// how many pages to draw with this rows
		         
				int i=0;
				
				// i is the horizontal page index in the band. The first band runs until the dates
				// pass Finish, which fixes _NumberOfColumns, and later bands stop at that count.
				for(DateTime tIni=Start; tIni<=Finish && (_NumberOfColumns==0 || i<_NumberOfColumns);i++)
				{
					PageInfoGridTimescale page=new PageInfoGridTimescale();
					page.GridRowsIndexes = (ArrayList)visibleRows.Clone();
					page.PageIndex=PagesInfo.Count;
					page.ColumnIndex=i;
                    page.LegendType = AdvancedPrintSettings.PrintLegend; 
                    if (AdvancedPrintSettings.PrintColumns)
                    {
                        page.GridPrintColumnsCount = AdvancedPrintSettings.PrintColumnsCount;
                    }
                    page.Zoom = Zoom;
                    page.TimescaleZoomX = Zoom.X; 
                    page.GridZoomX = ZommForGrid;
                    page.UsedHeigth = usedHeight;
		           
					// Only the first band decides the column split, consuming visibleColumns page
					// by page.
					if(_NumberOfColumns==0)
					{
						accWidth=0;
                        // The repeated columns, column 0 plus those below PrintColumnsCount by
                        // index, are added to every page of the first band; Remove is a no-op once
                        // they are gone. A zero-width column raises the limit so it does not use
                        // up a slot.
                        if (AdvancedPrintSettings.PrintColumns)
                        {
                            page.GridColumnsIndexes.Add(0);
                            accWidth += GridControl.TColumns[0].Width * ZommForGrid / 100f;
                            visibleColumns.Remove(0);

                            int loopLimit = AdvancedPrintSettings.PrintColumnsCount;

                            for(int c = AllColumnsInGrid? 1 : GridControl.hScrollBar.Value +1;
                                c < GridControl.TColumns.Count &&
                                c < loopLimit && (accWidth + GridControl.TColumns[c].Width * ZommForGrid / 100f <= PageSize.Width);
                                c++ )
                            {
                                if (GridControl.TColumns[c].Width == 0) loopLimit++;
                                accWidth += GridControl.TColumns[c].Width * ZommForGrid / 100f;
                                page.GridColumnsIndexes.Add(c);
                                visibleColumns.Remove(c);
                            }
                        }

						// Free columns are then packed onto the page in order until the scaled
						// width would pass the page width.
						if(visibleColumns.Count>0)
						{
							int timesLooped=visibleColumns.Count;
							while(accWidth<PageSize.Width && visibleColumns.Count>0)
							{
								float newWidth=GridControl.TColumns[(int)visibleColumns[0]].Width * ZommForGrid /100f;
								if(accWidth+newWidth>PageSize.Width)
									break;
								page.GridColumnsIndexes.Add(visibleColumns[0]);
								accWidth+=newWidth;
								visibleColumns.RemoveAt(0);
							}
							// If not a single column could be placed on this page, the layout
							// cannot progress.
							if (visibleColumns.Count == timesLooped) throw new ColumnTooWideException();
						}

						// Records the first horizontal page on which the grid columns ran out;
						// from here on pages carry timescale.
						if(visibleColumns.Count==0 && maxColumnsIndex==-1)
							maxColumnsIndex=i;
					}
					else
					{
                        // Later bands copy the split from the page _NumberOfColumns entries back,
                        // which is the same horizontal position one band up.
                        page.GridColumnsIndexes = (ArrayList)((PageInfoGridTimescale)PagesInfo[PagesInfo.Count -
                            _NumberOfColumns]).GridColumnsIndexes.Clone();
					}
			        
					// Recomputed from the page's own columns at the grid zoom, so later bands get
					// the correct remaining width too.
					accWidth=page.GridColumnsWidth(GridControl.TColumns);

					// now we find out the start date
					if(Timescale!=null &&
						((maxColumnsIndex==-1 && visibleColumns.Count==0) ||
						(maxColumnsIndex!=-1 && i>=maxColumnsIndex)))
					{
						// Timescale gets whatever width the grid columns leave on this page.
						float widthForDateScale=PageSize.Width-accWidth;
						
						// Only the first timescale page aligns its start to a bottom-tier unit
						// boundary; later pages continue from where the previous one ended.
						if(tIni==Start)
							tIni=GanttUnit.SetStartCount(tIni,Timescale.BottomTier.Units,
								0,GridControl.mFile.ProjectHeader.WeekStartDay,Timescale.BottomTier.Count);

						//set the page Start to take into account all grouping patterns.
						page.Start=tIni;
						
						// Truncates to whole units; for example, 530 free units of width at a unit
						// size of 50 gives 10 columns.
						page.TimescaleColumns=(int)(widthForDateScale/dateScaleUnitSizeX);

                        DateTime prevIni = tIni;
						tIni=GanttUnit.AddUnit(tIni,Timescale.BottomTier.Units,
							Timescale.BottomTier.Count*page.TimescaleColumns);

                        // For a fixed date range, the last page stretches its remaining units to
                        // fill its columns. For example, Zoom.X 100 with 20 columns and 5 units
                        // left gives TimescaleZoomX 400.
                        if (tIni >= Finish && GridControl.mFile.PageSetupTimescaleType == PageSetupTimescaleType.DateRange)
                        {
                            float nUnits = 1 + GanttUnit.UnitsDifCount(prevIni, Finish, Timescale.BottomTier.Units,
                                Timescale.BottomTier.Count);

                            nUnits = Math.Max(1, nUnits);
                            page.TimescaleZoomX = (int)(page.Zoom.X*page.TimescaleColumns/nUnits);
                        }

						// Pushing tIni past Finish ends the band after its first timescale page.
						if(AdvancedPrintSettings.PrintLeftColumnOfPagesOnly)
							tIni=Finish.AddDays(1);
					}
					else if((_NumberOfColumns==0 && visibleColumns.Count==0) ||
						(_NumberOfColumns!=0 && i==maxColumnsIndex))
					{
						// Without a timescale, the band ends once the grid columns are used up
						// (first band) or at the page where they ran out (later bands).
						tIni=Finish.AddDays(1);
					}
					
                    if (AdvancedPrintSettings.PrintLegend == LegendType.LegendInSameBoundingBox)
					    page.IncludesLegend = true;
					// Contains compares references, and each page here is new, so every page is
					// added.
					if(!PagesInfo.Contains(page))
						PagesInfo.Add(page);
					// Caps the layout at 10000 pages.
					if(PagesInfo.Count>10000)
					{
						if (page.LegendType == LegendType.LegendInSameBoundingBox && JustForMeasuring)
							return -1;
						throw new PrintJobTooComplex();
					}
				}
			
				// After the first band, i equals the number of horizontal pages, which every later
				// band then reuses.
				if(_NumberOfColumns==0)
					_NumberOfColumns=i;
				// Ends up as the number of row bands processed.
				_NumberOfRowsWithGrid=rowsAdded+1;
			    rowsAdded++;
			}

            switch (AdvancedPrintSettings.PrintLegend)
            {
                // Restores the page height lowered at the start, then adds one page for the
                // legend.
                case LegendType.LegendInSameBoundingBox:
                    this.AdvancedPrintSettings.FitToZoom = new Point(ZommForGrid, Zoom.Y);
                    PageSize.Height += AdvancedPrintSettings.GetLegendHeight(PageSize.Width, PageSize.Height,
                        GridControl.ScreenControlParent is SGanttChart ? ScreenTypes.Gantt_Chart : ScreenTypes.None);
                    
                    PageInfoGridTimescale pageGInTimescale = new PageInfoGridTimescale();
                    pageGInTimescale.PageIndex = this.PagesInfo.Count;
                    // Keeps the legend page on the horizontal grid, so PageIndex 7 with 3 columns
                    // gives ColumnIndex 1.
                    pageGInTimescale.ColumnIndex = NumberOfColumns == 0 ? 0 : pageGInTimescale.PageIndex % NumberOfColumns;
                    pageGInTimescale.Zoom = Zoom;
                    pageGInTimescale.IncludesLegend = true;
                    PagesInfo.Add(pageGInTimescale);
                    break;

                case LegendType.LegendBelow:
                    PageInfoGridTimescale pageGInTimescale2 = new PageInfoGridTimescale();
                    
                    pageGInTimescale2.PageIndex = this.PagesInfo.Count;
                    pageGInTimescale2.ColumnIndex = NumberOfColumns == 0 ? 0 : pageGInTimescale2.PageIndex % NumberOfColumns;
                    pageGInTimescale2.Zoom = Zoom;
                    pageGInTimescale2.IncludesLegend = true;
                    PagesInfo.Add(pageGInTimescale2);
                    break;
            }

            // Measuring passes skip notes, since only the page counts and the -1 signal matter to
            // them.
            if (AdvancedPrintSettings.PrintNotes && tasksWithNotes.Count > 0 && !JustForMeasuring)
            {
                NotesPrintComputations notesPage = new NotesPrintComputations( tasksWithNotes, PageSize, Zoom, g);
                foreach (PageInfoNotes pin in notesPage.PagesInfo)
                {
                    pin.PageIndex = PagesInfo.Count;
                    pin.ColumnIndex = PagesInfo.Count % _NumberOfColumns;
                    PagesInfo.Add(pin);
                }
                // The notes pages now belong to this instance's PagesInfo, so the temporary list
                // is emptied.
                notesPage.PagesInfo.Clear();
            }

            g.Dispose();
            b.Dispose();
			return 0;
		}
		public int NumberOfPages
		{
			get
			{
				return PagesInfo.Count;
			}
		}
		/// <summary>
		/// The number of page rows, rounded up and counting legend and notes pages; for example, 7
		/// pages over 3 columns gives 3.
		/// </summary>
		public int NumberOfRows
		{
			get
			{
				if(NumberOfColumns==0) return 0;
				return (PagesInfo.Count%NumberOfColumns==0 ? 0 : 1) +
					PagesInfo.Count/NumberOfColumns;
			}
		}
		public int NumberOfRowsWithGrid
		{
			get
			{
				return _NumberOfRowsWithGrid;
			}
		}
		public int NumberOfColumns
		{
			get
			{
				return _NumberOfColumns;
			}
		}

        /// <summary>
        /// Mutates APS: PrintStart adjusts the page size, and a failed measuring pass switches the
        /// legend to LegendBelow.
        /// </summary>
        public static GridTimescaleViewsPrintComputations GetGridTimescaleViewsPrintComputationsFor(
            AdvancedPrintSettings APS,
            GridControl.GridControl gridControl, Timescale timescale, int splitterSplitPosition, int SpecifiedUnitWidth)
        {
            Point zoom = new Point();
            GridTimescaleViewsPrintComputations gtspc = null;
            MPPFile file = gridControl.mFile;

            // Visible-items mode takes the project's earliest start and finish date; the
            // constructor then replaces these with the grid's computed range.
            DateTime PageSetupTimescaleStart = file.PageSetupTimescaleType == PageSetupTimescaleType.VisibleItems ? 
                file.EarliestStart : file.PageSetupTimescaleDateRangeStart; 
            DateTime PageSetupTimescaleFinish = file.PageSetupTimescaleType == PageSetupTimescaleType.VisibleItems ? 
                file.ProjectHeader.FinishDate : file.PageSetupTimescaleDateRangeFinish;
            SizeF UsefulPageSize = PrintEngine.GetUsefulAreaOfThePage(APS.PrinterSettings.DefaultPageSettings).Size;
            APS.PrintStart(ref UsefulPageSize);
            switch (APS.Scaling)
            {
                case ScalingType.Default:
                    zoom = new Point(100, 100);

                    // we'll compute twice to define wich legend to use
                    gtspc = new GridTimescaleViewsPrintComputations(gridControl, false, timescale,
                        PageSetupTimescaleStart, PageSetupTimescaleFinish, zoom, splitterSplitPosition, SpecifiedUnitWidth, 
                        APS, UsefulPageSize);

                    // The measuring pass returns -1 only when the same-box legend layout passes
                    // 10000 pages; in that case a separate legend page is used instead.
                    if (-1 == gtspc.Compute(true) && APS.PrintLegend == LegendType.LegendInSameBoundingBox)
                        APS.PrintLegend = LegendType.LegendBelow;

                    gtspc.Dispose();

                    gtspc = new GridTimescaleViewsPrintComputations(gridControl, false, timescale,
                        PageSetupTimescaleStart, PageSetupTimescaleFinish, zoom, splitterSplitPosition, SpecifiedUnitWidth, 
                        APS, UsefulPageSize);

                    gtspc.Compute();
                    break;

                case ScalingType.Adjust:
                    zoom = new Point(APS.AdjustTo, APS.AdjustTo);

                    // we'll compute twice to define wich legend to use
                    gtspc = new GridTimescaleViewsPrintComputations(gridControl, false, timescale,
                      PageSetupTimescaleStart, PageSetupTimescaleFinish, zoom, splitterSplitPosition, SpecifiedUnitWidth, APS, UsefulPageSize);

                    if (-1 == gtspc.Compute(true) && APS.PrintLegend == LegendType.LegendInSameBoundingBox)
                        APS.PrintLegend = LegendType.LegendBelow;

                    gtspc.Dispose();

                    gtspc = new GridTimescaleViewsPrintComputations(gridControl, false, timescale,
                      PageSetupTimescaleStart, PageSetupTimescaleFinish, zoom, splitterSplitPosition, SpecifiedUnitWidth, APS, UsefulPageSize);

                    gtspc.Compute();
                    break;

                // Fit mode first lowers the vertical zoom until the rows fit FitTo.Height, then
                // lowers the horizontal zoom until both the rows and the columns fit.
                case ScalingType.Fit:
                    Point newZoom = new Point(-1, -1);
                    int backPosX = 100;
                    newZoom = new Point(100, 100);
                    bool ypriority = true;
                    // Binary search gives a starting vertical zoom between 10 and 100 from the row
                    // heights alone.
                    int i = SearchBestY(10, 100, APS.FitTo.Height, gridControl, UsefulPageSize);
                    backPosX = i;
                    while (backPosX >= 10)
                    {
                        if (ypriority)
                            newZoom.Y = backPosX;
                        else
                            newZoom.X = backPosX;
                        // we'll compute twice to define wich legend to use
                        gtspc = new GridTimescaleViewsPrintComputations(gridControl, false, timescale,
                            PageSetupTimescaleStart, PageSetupTimescaleFinish, newZoom, splitterSplitPosition, 
                            SpecifiedUnitWidth, APS, UsefulPageSize);
                        gtspc.Compute(true);
                        // The horizontal phase stops at the first zoom whose page grid fits both
                        // limits.
                        if (!ypriority && gtspc.NumberOfColumns <= APS.FitTo.Width && gtspc.NumberOfRows <= APS.FitTo.Height)
                        {
                            break;
                        }
                        else
                        {
                            // A legend-below layout adds one page, so it is not counted as a row
                            // when fitting the height.
                            int rows = APS.PrintLegend != LegendType.LegendBelow ? gtspc.NumberOfRows : gtspc.NumberOfRows - 1;
                            if (ypriority)
                            {
                                // The vertical phase also ends at zoom 10 even if the rows still
                                // don't fit. The horizontal phase then starts at the searched zoom
                                // minus 2, because of the decrement below.
                                if (rows <= APS.FitTo.Height || backPosX == 10)
                                {
                                    ypriority = false;
                                    backPosX = i;
                                }
                            }
                            gtspc.Dispose();
                            // Vertical zoom falls one point per try, horizontal zoom two.
                            backPosX -= ypriority ? 1 : 2;
                        }
                    }
                    // The final layout uses whatever zoom the search loop stopped at.
                    gtspc = new GridTimescaleViewsPrintComputations(gridControl, false, timescale,
                        PageSetupTimescaleStart, PageSetupTimescaleFinish, newZoom, splitterSplitPosition, SpecifiedUnitWidth, APS, UsefulPageSize);
                    gtspc.Compute();
                    break;
            }
            return gtspc;
        }
        /// <summary>
        /// Estimates the number of vertical pages at a zoom using the full page height with no
        /// legend reduction. A row that overflows starts a new page, but its own height is not
        /// counted on that page.
        /// </summary>
        private static int GetNumberOfYPages(int yZoom, GridControl.GridControl gridControl, SizeF pageSize)
        {
            float HeightToFill = gridControl.TColumns.Height * yZoom / 100.0f;

            int numrows = 1;
            foreach (TRow row in gridControl.TRows)
            {
                if (row.Visible)
                {
                    float newHeight = row.Height * yZoom / 100.0f;
                    if (HeightToFill + newHeight <= pageSize.Height)
                        HeightToFill += newHeight;
                    else
                    {
                        numrows++;
                        HeightToFill = gridControl.TColumns.Height * yZoom / 100.0f;
                    }
                }
            }
            return numrows;
        }
        /// <summary>
        /// Finds the largest zoom whose estimated page count does not exceed fitToHeigt, halving
        /// the range on each step; it returns 10 when the range collapses without a match.
        /// </summary>
        private static int SearchBestY(int lowestZoom, int biggestZoom, int fitToHeigt, GridControl.GridControl gridControl, SizeF pageSize)
        {
            if (GetNumberOfYPages(biggestZoom, gridControl, pageSize) <= fitToHeigt)
                return biggestZoom;
            if (biggestZoom > lowestZoom)
            {
                // For example, the range 10..100 tests 55 first.
                int newZoom = lowestZoom + ((biggestZoom - lowestZoom) / 2);
                int i = GetNumberOfYPages(newZoom, gridControl, pageSize);
                if (i == fitToHeigt)
                    return GetFineTunnedYZoom(newZoom, biggestZoom, fitToHeigt, gridControl, pageSize);
                if (i > fitToHeigt)
                    return SearchBestY(lowestZoom, newZoom, fitToHeigt, gridControl, pageSize);
                // Fewer pages at the midpoint means a larger zoom may still fit, unless the range
                // can no longer shrink.
                return newZoom == lowestZoom ? lowestZoom : SearchBestY(newZoom, biggestZoom, fitToHeigt, gridControl, pageSize);
            }
            return 10;
        }
        /// <summary>
        /// Scans upward from a zoom that hits the target exactly and returns the last zoom before
        /// the page count exceeds it. For example, if 56 and 57 fit and 58 does not, it returns 57.
        /// </summary>
        private static int GetFineTunnedYZoom(int lowestZoom, int biggestZoom, int fitToHeigt, 
            GridControl.GridControl gridControl, SizeF pageSize)
        {
            int retVal = lowestZoom + 1;
            for (int i = lowestZoom + 1; i <= biggestZoom; i++)
            {
                int currentValue = GetNumberOfYPages(i, gridControl, pageSize);
                if (currentValue > fitToHeigt)
                {
                    retVal = i;
                    break;
                }
            }
            return retVal - 1;
        }

		#region IDisposable Members

		/// <summary>
		/// Releases every page that implements IDisposable; the grid pages only clear their index
		/// lists.
		/// </summary>
		public void Dispose()
		{
			foreach(object page in PagesInfo)
			{
				if(page is IDisposable)
				{
					((IDisposable)page).Dispose();
				}
			}
		}

		#endregion
	}
}
