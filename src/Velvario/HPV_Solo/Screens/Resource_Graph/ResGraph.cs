/*
 * Draws a resource usage graph for one resource at a time, both on screen and across printed
 * pages. GenerateVisResAll builds one row per project day holding the resource's peak units on
 * working days. GenerateVisRes folds those days into one value per visible day, week, month or
 * year column, and GenerateLines picks the vertical scale and gridline positions from the column
 * peak. DrawRight paints header, gridlines, bars and the peak-units row, while DrawLeft paints
 * axis labels and a legend box; both read the state Generate leaves behind. Print repeats the
 * pipeline on separate print copies (pVisRes, pLines), one page per call, advancing the unit's
 * print date until the end date is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.ResourceGraph;
using AlveTra.Screens;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;


namespace Velvario.HPV_Solo.Screens.Resource_Graph
{
    public class ResGraph : IDisposable
    {
        private string Name = "ResGraph class";
        MPPFile mFile;
        ScreenControl Screen;
        ViewData View;
        public Timescale mTimescale = new Timescale();
        DateTime startDate;
        DateTime endDate;
        public Unit unit;
        private Point hPoint = new Point(0, 0);
        DateTime hDate;
        private int m_hScroll;
        /// <summary>
        /// Setting the scroll position also recomputes pixelStart as a pixel offset: scroll 4 with
        /// unit.width 30 gives 120. unit must already exist, which the constructor ensures.
        /// </summary>
        public int hScroll
        {
            get { return m_hScroll; }
            set { this.m_hScroll = value; pixelStart = m_hScroll * unit.width; }
        }
        private int pixelStart;
        Point pBackPoint;
        /// <summary>
        /// -1 marks the print state as not yet built; the first Print call sets it to 0 and creates
        /// pVisRes and pLines, so a caller has to set it back to -1 before starting another print
        /// run.
        /// </summary>
        public int prevLine = -1;
        public ResourceGraphControl.Zoom zoom;
        /// <summary>
        /// Index of the shown resource counted past resStart; Generate reads
        /// resourceList[hScrollLeft + resStart].
        /// </summary>
        public int hScrollLeft;
        public Action<string, string, string> ShowErrorMessage;

        Rectangle textRectangle = new Rectangle(0, 0, 0, 0);
        Font font = new Font("Arial", 9);
        Font fontOver = new Font("Arial", 9, FontStyle.Bold);
        SolidBrush textBrush = new SolidBrush(Color.Black);
        SolidBrush textBrushOver = new SolidBrush(Color.Red);

        SolidBrush subTextBrush = new SolidBrush(Color.Black);
        Font fontSub = new Font("Arial", 8);
        Pen penRectangle = new Pen(Color.Black);   // the border of some partial rectangles

        /// <summary>
        /// visRes serves the screen; pVisRes is the print copy that Print fills from visRes.allVal
        /// on its first call.
        /// </summary>
        VisRes visRes = null;
        VisRes pVisRes = null;
        public MPPPCL.Mpp.Resource res = null;
        Lines lines = null;
        Lines pLines = null;
        bool isMaterial = false;
        public bool ok = true;
        /// <summary>
        /// 1 when the first list entry is a nameless resource that must be skipped, otherwise 0.
        /// </summary>
        public int resStart = 0;
        public bool isEmpty;

        string m_Overallocated = "Overallocated:";
        string m_Allocated = "Allocated:";
        string m_PeakUnits = "Peak Units:";
        private bool peakUnits = true;

        /// <summary>
        /// Holds the resource currently drawn; Generate clears it and adds the resource again on
        /// each call.
        /// </summary>
        public ArrayList selectedItems;
        public ArrayList resourceList;

        /// <summary>
        /// SetLanguage runs first so the captions are loaded. Without a file the graph spans one
        /// month from today and isEmpty keeps its default false; with a file the range runs from
        /// the earliest start to the project finish.
        /// </summary>
        public ResGraph(MPPFile mFile_ref, ViewData mView, ScreenControl mScreen)
        {
            this.Screen = mScreen;
            this.View = mView;
            SetLanguage();
            
            this.mFile = mFile_ref;
            resourceList = mView.AllResources;
            if (mFile == null)
            {
                startDate = DateTime.Today;
                endDate = DateTime.Today.AddMonths(1);
            }
            else
            {
                startDate = new DateTime(mFile.EarliestStart.Ticks);
                endDate = new DateTime(mFile.ProjectHeader.FinishDate.Ticks);
                
                Calculate_resStart();
                isEmpty = resourceList.Count - resStart <= 0;
            }
            hDate = new DateTime(startDate.Ticks);
            unit = new Unit(mFile, startDate, false);
            zoom = new ResourceGraphControl.Zoom(unit);
            pBackPoint = new Point(0, 0);

            selectedItems = new ArrayList();
        }

        private void Calculate_resStart()
        {
            // The first resource is skipped (resStart 1) when its name is null or empty; any other
            // first resource, or an empty list, gives 0.
            resStart = 0;
            if (resourceList.Count > 0)
            {
                if (((Resource)resourceList[0]).Name != null && ((Resource)resourceList[0]).Name.CompareTo("") != 0)
                    resStart = 0;
                else
                    resStart = 1;
            }
        }

        public void SetVisibleResources( ArrayList visibleItems )
        {
            // hScrollLeft now indexes this list, so the blank-first-entry skip and isEmpty are
            // recomputed to match it.
            resourceList = visibleItems;
            Calculate_resStart();
            isEmpty = resourceList.Count - resStart <= 0;
        }

        /// <summary>
        /// Rebuilds screen state for the resource at hScrollLeft + resStart; when that index is out
        /// of range, res keeps its previous value. resChange must be true at least once per
        /// resource, because GenerateVisRes returns early while visRes is null. Lines are then
        /// sized to the column peak, or to a peak of 1 when there is no resource. Errors are
        /// reported through ShowErrorMessage rather than thrown.
        /// </summary>
        public void Generate(int hWidth, int hHeight, bool resChange)
        {
            // initialize
            ok = true;
            selectedItems.Clear();

            try
            {
                if ((resourceList.Count > resStart) && ((hScrollLeft + resStart) < resourceList.Count))
                {
                    res = (Resource)resourceList[hScrollLeft + resStart];
                }
                if (res != null)
                {
                    // Any resource that is not a work resource is drawn on the material scale.
                    isMaterial = res.IsWork()==false;
                    if (resChange == true)
                        GenerateVisResAll(res);
                    GenerateVisRes(hWidth, hHeight, unit.hDateBottom, false, 1);
                    if (visRes != null)
                        GenerateLines(hHeight, visRes.peak, false);
                    selectedItems.Add(res);
                }
                else
                    GenerateLines(hHeight, 1, false);
            }
            catch (Exception ex)
            {
                ShowErrorMessage?.Invoke(Name, "Generate", ex.Message);
            }
        }
        /// <summary>
        /// Chooses the gridline count and step so the top line sits at or just above peak. Work
        /// peaks are fractions of 100% and steps are in percent; material peaks are multiplied by 8
        /// before dividing by the step. Each branch rounds count up when the division leaves a
        /// remainder: a work peak of 1.5 gives 150/20 = 7.5, so count 8, scale 20 and maxValue 160.
        /// IsPrinting selects whether pLines or the screen lines are replaced.
        /// </summary>
        private void GenerateLines(float height, double peak, bool IsPrinting)
        {
            try
            {
                Lines lines = null;
                if (IsPrinting == true)
                {
                    pLines = new Lines();
                    lines = pLines;
                }
                else
                {
                    this.lines = new Lines();
                    lines = this.lines;
                }

                // The bottom 32 pixels hold the peak-units row and the top 36 the header, so
                // unitHeight starts as the plot height between them.
                if (peakUnits == true)
                    height -= 32;
                lines.unitHeight = (height - 36);
                // Below 136 pixels the Lines defaults stay in place: 5 lines with a step of 20,
                // top value 100.
                if (height >= 136)
                {
                    if (isMaterial == true)
                    {
                        // count keeps its default 5, so maxValue becomes 5 * 1.6 = 8.
                        if (peak <= 1)
                            lines.scale = 1.6;
                        else if (peak <= 20)
                        {
                            lines.count = (int)(peak * 8 / 20);
                            if (lines.count != (peak * 8 / 20))
                                lines.count++;
                            lines.scale = 20;
                        }
                        else if (peak <= 40)
                        {
                            lines.count = (int)(peak * 8 / 50);
                            if (lines.count != (peak * 8 / 50))
                                lines.count++;
                            lines.scale = 50;
                        }
                        else if (peak < 100)
                        {
                            lines.count = (int)(peak * 8 / 100);
                            if (lines.count != (peak * 8 / 100))
                                lines.count++;
                            lines.scale = 100;
                        }
                        else
                        {
                            // From 100 up, the step is the peak rounded down to a hundred: peak
                            // 250 gives scale 200 and 2000/200 = 10 lines.
                            int scale = 100 * (int)(peak / 100);
                            lines.count = (int)(peak * 8 / scale);
                            if (lines.count != (peak * 8 / scale))
                                lines.count++;
                            lines.scale = scale;
                        }
                    }
                    else
                    {
                        // A work peak of up to 100% always gets 5 lines of 20%, topping out at
                        // 100.
                        if (peak <= 1)
                        {
                            lines.count = 5;
                            lines.scale = 20;
                        }
                        else if (peak <= 2)
                        {
                            lines.count = (int)(peak * 100 / 20);
                            if (lines.count != (peak * 100 / 20))
                                lines.count++;
                            lines.scale = 20;
                        }
                        else if (peak <= 4)
                        {
                            lines.count = (int)(peak * 100 / 50);
                            if (lines.count != (peak * 100 / 50))
                                lines.count++;
                            lines.scale = 50;
                        }
                        else if (peak < 10)
                        {
                            lines.count = (int)(peak * 100 / 100);
                            if (lines.count != (peak * 100 / 100))
                                lines.count++;
                            lines.scale = 100;
                        }
                        else
                        {
                            // From 10 (1000%) up, the step grows with the peak: peak 25 gives
                            // scale 200 and 2500/200 = 12.5, rounded up to 13 lines with maxValue
                            // 2600.
                            int scale = 100 * (int)(peak / 10);
                            lines.count = (int)(peak * 100 / scale);
                            if (lines.count != (peak * 100 / scale))
                                lines.count++;
                            lines.scale = scale;
                        }
                    }
                }
                lines.maxValue = (float)(lines.count * lines.scale);
                lines.unitHeight = lines.unitHeight / lines.count;
                lines.unitValue = lines.maxValue / lines.count;

                lines.posVal = new float[lines.count, 2];
                for (int i = 0; i < lines.count; i++)
                {
                    lines.posVal[i, 0] = 36 + (int)(i * lines.unitHeight);
                    lines.posVal[i, 1] = lines.maxValue - i * lines.unitValue;
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage?.Invoke(Name, "GenerateLines", ex.Message);
            }
        }
        /// <summary>
        /// Fills values with one number per column starting at StartDate, each the largest daily
        /// value inside that column, and records the overall peak. Nothing happens until both res
        /// and the screen visRes exist, even when printing. For print, columns are narrowed by the
        /// zoom percent and only whole columns are counted; on screen one extra column covers a
        /// partly visible one. Errors are rethrown with a prefix, which Generate catches and
        /// reports.
        /// </summary>
        public void GenerateVisRes(float width, float height, DateTime StartDate, bool IsPrinting, int zoom)
        {
            try
            {
                if (res == null || this.visRes == null)
                    return;

                int unitWidth;
                VisRes visRes;
                if (IsPrinting == true)
                {
                    unitWidth = (int)unit.width * zoom / 100;
                    visRes = this.pVisRes;
                    visRes.count = (int)width / unitWidth;
                }
                else
                {
                    unitWidth = unit.width;
                    visRes = this.visRes;
                    visRes.count = (int)width / unit.width + 1;
                }

                DateTime date = new DateTime(StartDate.Ticks);
                visRes.values = new double[visRes.count];
                visRes.peak = 0;
                for (int i = 0; i < visRes.count; i++)
                {
                    // Unit index 3 is day, 2 week, 1 month, 0 year; any other index leaves the
                    // column at 0 and does not move date.
                    switch (unit.bottomUnitsIndex)
                    {
                        case 3:     // day
                            // Each column restarts its lookup at row 0 and scans forward to the
                            // day matching date; the scan stops at the last row so the index stays
                            // in range. A day only counts when its ticks equal a stored row
                            // exactly, so StartDate needs the same time of day as EarliestStart,
                            // and days outside the project read as 0.
                            int j = 0;
                            visRes.values[i] = 0;
                            for (; date.Ticks > visRes.allVal[j, 1] && j < visRes.allVal.Length / 2 - 1; j++) ;
                            if (date.Ticks == visRes.allVal[j, 1])
                                visRes.values[i] = visRes.allVal[j, 0];
                            if (visRes.peak < visRes.values[i])
                                visRes.peak = visRes.values[i];
                            date = date.AddDays(1); break;
                        case 2:     // week
                            int k = 0;
                            double v;
                            visRes.values[i] = 0;
                            // A week column is the maximum of seven consecutive days: daily values
                            // 0.5, 1.2, 0 and four zeros give 1.2.
                            for (int m = 0; m < 7; m++)
                            {
                                for (; date.Ticks > visRes.allVal[k, 1] && k < visRes.allVal.Length / 2 - 1; k++) ;
                                v = 0;
                                if (date.Ticks == visRes.allVal[k, 1])
                                    v = visRes.allVal[k, 0];
                                if (visRes.values[i] < v)
                                    visRes.values[i] = v;
                                date = date.AddDays(1);
                            }
                            if (visRes.peak < visRes.values[i])
                                visRes.peak = visRes.values[i];
                            break;
                        case 1:     // month
                            int p = 0;
                            double v1;
                            // Month and year columns run until the calendar month or year changes,
                            // so a StartDate in mid-month makes the first column cover only the
                            // rest of that month.
                            int curMonth = date.Month;
                            visRes.values[i] = 0;
                            for (; date.Month == curMonth; )
                            {
                                for (; date.Ticks > visRes.allVal[p, 1] && p < visRes.allVal.Length / 2 - 1; p++) ;
                                v1 = 0;
                                if (date.Ticks == visRes.allVal[p, 1])
                                    v1 = visRes.allVal[p, 0];
                                if (visRes.values[i] < v1)
                                    visRes.values[i] = v1;
                                date = date.AddDays(1);
                            }
                            if (visRes.peak < visRes.values[i])
                                visRes.peak = visRes.values[i];
                            break;
                        case 0:     // year
                            int q = 0;
                            double v2;
                            int curYear = date.Year;
                            visRes.values[i] = 0;
                            for (; date.Year == curYear; )
                            {
                                for (; date.Ticks > visRes.allVal[q, 1] && q < visRes.allVal.Length / 2 - 1; q++) ;
                                v2 = 0;
                                if (date.Ticks == visRes.allVal[q, 1])
                                    v2 = visRes.allVal[q, 0];
                                if (visRes.values[i] < v2)
                                    visRes.values[i] = v2;
                                date = date.AddDays(1);
                            }
                            if (visRes.peak < visRes.values[i])
                                visRes.peak = visRes.values[i];
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ResGraph.GenerateVisRes: " + ex.Message);
            }
        }
        /// <summary>
        /// Builds visRes.allVal with one row per calendar day from EarliestStart through
        /// FinishDate. Column 0 is the resource's peak over that day from TPDList, or 0 on
        /// non-working days of the resource calendar (the project calendar when the resource has
        /// none), and column 1 is the day's ticks. Days + 1 rows match the loop, as both count
        /// whole days from the same start. mFile must be set; a missing calendar throws, which the
        /// catch reports, leaving a new visRes whose rows are all zero.
        /// </summary>
        public void GenerateVisResAll(MPPPCL.Mpp.Resource res)
        {
            try
            {
                if (res == null)
                    return;

                visRes = new VisRes();
                visRes.allVal = new double[mFile.ProjectHeader.FinishDate.Subtract(mFile.EarliestStart).Days + 1, 2];

                DateTime strt = mFile.EarliestStart;

                int i = 0;

                MPPPCL.Mpp.MPXCalendar cal = res.ResourceCalendar;

                if (cal == null)
                    cal = res.ParentFile.GetProjectCalendar();

                if (cal == null)
                {
                    throw new Exception("Project's calendar is null.");
                }

                for (; strt.Ticks <= mFile.ProjectHeader.FinishDate.Ticks; strt = strt.AddDays(1))
                {
                    DateTime sd = strt;
                    DateTime fn = strt.AddDays(1);
                    double vl = 0;
                    if (cal.isWorkingDate(strt) == true)
                        vl = res.TPDList.GetIntervalPeak(sd, fn);
                    visRes.allVal[i, 0] = vl;  // resource utilization
                    visRes.allVal[i, 1] = strt.Ticks;  // current day ticks
                    i++;
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage?.Invoke(Name, "GenerateVisResAll", ex.Message);
            }
        }

        /// <summary>
        /// Scans every daily row of pVisRes.allVal and returns the largest value, or 0 when none is
        /// positive; pVisRes exists only after Print's first call.
        /// </summary>
        private double Peak(DateTime startDate, DateTime endDate)
        {
            double res = 0;
            for (int i = 0; i < pVisRes.allVal.Length / 2; i++)
                if (res < pVisRes.allVal[i, 0])
                    res = pVisRes.allVal[i, 0];
            return res;
        }
        /// <summary>
        /// Paints the screen graph at the unit's current header date over the whole visible clip
        /// area.
        /// </summary>
        public void DrawRight(Graphics g)
        {
            DrawRightP(g, unit.hDate, new PointF(0, 0), (int)g.VisibleClipBounds.Width, (int)g.VisibleClipBounds.Height, false);
        }

        /// <summary>
        /// Draws header, gridlines, the peak-units row and one bar per column from the screen
        /// visRes and lines. normal is the resource's maximum units in percent (100 with no
        /// resource); for work resources the gridline whose label equals it is drawn two pixels
        /// thick, and bar parts above it are pink. Lines that were never generated are built here
        /// with a peak of 1.
        /// </summary>
        private void DrawRightP(Graphics g, DateTime hDate, PointF hPoint, int hWidth, int hHeight, bool IsPrinting)
        {
            try
            {
                double normal = 100;
                if (res != null)
                    normal = (double)res.MaxUnits.Percent;
                unit.DrawWhiteBackground(g);
                unit.DrawHeader(g, hDate, hPoint, hWidth, hHeight, IsPrinting, peakUnits);

                if (peakUnits == true)
                {
                    g.DrawLine(new Pen(Color.Black), 0, hHeight - 32, hWidth, hHeight - 32);
                    if (lines == null)
                        GenerateLines(hHeight, 1, false);
                    for (int i = 0; i < lines.count; i++)
                    {
                        if ((int)lines.posVal[i, 1] == (int)normal && res != null && isMaterial == false)
                        {
                            g.DrawLine(new Pen(Color.Black), 0, lines.posVal[i, 0], g.VisibleClipBounds.Width, lines.posVal[i, 0]);
                            g.DrawLine(new Pen(Color.Black), 0, lines.posVal[i, 0] - 1, g.VisibleClipBounds.Width, lines.posVal[i, 0] - 1);
                        }
                        else
                            g.DrawLine(new Pen(Color.Black), 0, lines.posVal[i, 0], g.VisibleClipBounds.Width, lines.posVal[i, 0]);
                    }
                }

                // With no resource only the column separators of the peak-units row are drawn.
                if (res == null)
                {
                    for (int i = 0; i < hWidth / unit.width + 1; i++)
                        g.DrawLine(new Pen(Color.Black), (i + 1) * unit.width, hHeight - 32, (i + 1) * unit.width, hHeight);
                    return;
                }

                if (visRes != null && !isEmpty)
                {
                    for (int i = 0; i < visRes.count; i++)
                    {
                        g.DrawLine(new Pen(Color.Black), (i + 1) * unit.width, hHeight - 32, (i + 1) * unit.width, hHeight);
                        if (isMaterial == false)
                        {
                            if (visRes.values[i] > 0)
                            {
                                Rectangle rect = new Rectangle(0, 0, 0, 0);
                                double value = visRes.values[i];
                                // Bars fill the area between the 36-pixel header and the 32-pixel
                                // peak row. With a 272-pixel plot, maxValue 160, normal 100 and
                                // value 1.5, the blue part is 272*100/160 = 170 pixels and the
                                // pink part 272*50/160 = 85 pixels stacked above it.
                                int height = hHeight - 32 - 36;
                                rect.X = i * unit.width + 2;
                                rect.Width = unit.width - 4;
                                string s = (Math.Round(visRes.values[i] * 100)).ToString() + "%";
                                g.DrawString(s, fontSub, textBrush, i * unit.width + 5, hHeight - 30);
                                if (value * 100 > normal)
                                {
                                    rect.Height = (int)(height * normal / lines.maxValue);
                                    rect.Y = 36 + height - rect.Height - 1;
                                    g.FillRectangle(Brushes.Blue, rect);
                                    g.DrawRectangle(Pens.Blue, rect);

                                    rect.Height = (int)(height * (value * 100 - normal) / lines.maxValue);
                                    rect.Y -= rect.Height;
                                    g.FillRectangle(Brushes.Pink, rect);
                                    g.DrawRectangle(Pens.Red, rect);
                                }
                                else
                                {
                                    rect.Height = (int)(height * (value * 100) / lines.maxValue);
                                    rect.Y = 36 + height - rect.Height - 1;
                                    g.FillRectangle(Brushes.Blue, rect);
                                    g.DrawRectangle(Pens.Blue, rect);
                                }
                            }
                        }
                        else
                        {
                            // Material bars and labels use value * 8 against maxValue, matching
                            // the material scale chosen in GenerateLines.
                            Rectangle rect = new Rectangle(0, 0, 0, 0);
                            double value = visRes.values[i];
                            double height = hHeight - 36 - 32;
                            height = height * 8 / lines.maxValue;
                            rect.X = i * unit.width + 2;
                            rect.Width = unit.width - 4;
                            g.DrawString((Math.Round(visRes.values[i] * 8)).ToString(), fontSub, textBrush, i * unit.width + 5, hHeight - 30);
                            rect.Y = hHeight - 32 - (int)(height * value) - 1;
                            rect.Height = (int)(height * value);
                            g.FillRectangle(new SolidBrush(Color.CornflowerBlue), rect);
                            g.DrawRectangle(new Pen(Color.Blue), rect);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage?.Invoke(Name, "DrawRightP", ex.Message);
            }
        }

        /// <summary>
        /// Paints the left pane: the peak-units caption, gridline labels and tick marks aligned
        /// with the right pane, and, when the pane is at least 210 pixels wide, a legend box with
        /// the resource name. It reads the screen lines, so Generate or DrawRight must have built
        /// them first. The name is bold red only for an overallocated work resource.
        /// </summary>
        public void DrawLeft(Graphics g)
        {
            try
            {
                int hWidth = (int)g.VisibleClipBounds.Width;

                g.Clear(Color.White);
                if (peakUnits == true)
                    g.DrawString(m_PeakUnits, fontSub, subTextBrush, (int)(g.VisibleClipBounds.Width - g.MeasureString(m_PeakUnits, fontSub).Width) - 5, (int)g.VisibleClipBounds.Height - 32);

                if (res == null)
                    return;
                for (int i = 0; i < lines.count; i++)
                {
                    if (isMaterial == true)
                        g.DrawString(lines.posVal[i, 1].ToString(), fontSub, subTextBrush, g.VisibleClipBounds.Width - 35, (int)lines.posVal[i, 0] - 6);
                    else
                        g.DrawString((lines.posVal[i, 1] + "%").ToString(), fontSub, subTextBrush, g.VisibleClipBounds.Width - 35, (int)lines.posVal[i, 0] - 6);
                    g.DrawLine(new Pen(Color.Black), g.VisibleClipBounds.Width - 5, lines.posVal[i, 0], g.VisibleClipBounds.Width, lines.posVal[i, 0]);
                }

                if (hWidth >= 210)
                {
                    textRectangle.X = 20;
                    textRectangle.Y = (int)g.VisibleClipBounds.Height / 2 - 40;
                    textRectangle.Width = 145;
                    textRectangle.Height = 14;

                    if (isEmpty == false)
                    {
                        if (res.Overallocated.Bool == true && isMaterial == false)
                            g.DrawString(res.Name, fontOver, textBrushOver, textRectangle, null);
                        else
                            g.DrawString(res.Name, font, textBrush, textRectangle, null);
                    }

                    // The box grows 5 pixels out to the left and top and 65 pixels down to take
                    // the two legend rows, and two black strips offset by 5 draw its shadow.
                    textRectangle.X -= 5;
                    textRectangle.Y -= 5;
                    textRectangle.Width += 5;
                    textRectangle.Height += 65;
                    g.DrawRectangle(penRectangle, textRectangle.X, textRectangle.Y, textRectangle.Width, textRectangle.Height);
                    g.FillRectangle(new SolidBrush(Color.Black), textRectangle.X + textRectangle.Width, textRectangle.Y + 5, 5, textRectangle.Height);
                    g.FillRectangle(new SolidBrush(Color.Black), textRectangle.X + 5, textRectangle.Y + textRectangle.Height, textRectangle.Width, 5);

                    g.DrawString(m_Overallocated, fontSub, subTextBrush, 30, textRectangle.Y + 30);
                    g.DrawString(m_Allocated, fontSub, subTextBrush, 30, textRectangle.Y + 55);
                    g.FillRectangle(new SolidBrush(Color.LightPink), 120, textRectangle.Y + 30, 35, 15);
                    g.FillRectangle(new SolidBrush(Color.CornflowerBlue), 120, textRectangle.Y + 55, 35, 15);
                    g.DrawRectangle(new Pen(Color.Red), 120, textRectangle.Y + 30, 35, 15);
                    g.DrawRectangle(new Pen(Color.Blue), 120, textRectangle.Y + 55, 35, 15);
                    // The label is drawn rotated to read upward along the box's right edge; g
                    // keeps this translation and rotation after the call returns.
                    g.TranslateTransform(175, textRectangle.Y + 78);
                    g.RotateTransform(-90);
                    g.DrawString(res.MaterialLabel, fontSub, textBrush, 0, 0);
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage?.Invoke(Name, "DrawLeft", ex.Message);
            }
        }

        /// <summary>
        /// Lays out the printed legend in one row near the page bottom: the name in a 160-wide box
        /// starting 100 pixels in, then each caption followed by its swatch. Each swatch border is
        /// inset one pixel on both sides and the rectangle is restored before stepping on, so later
        /// positions are unaffected.
        /// </summary>
        private void PDrawLegend(Graphics g, PointF startPoint, float height)
        {
            RectangleF rectangle = new RectangleF(0, 0, 0, 0);
            rectangle.X = startPoint.X + 100;
            rectangle.Y = startPoint.Y + height - 40;
            rectangle.Width = 160;
            rectangle.Height = 30;

            if (res.Overallocated.Bool == true && isMaterial == false)
                g.DrawString(res.Name, fontOver, textBrushOver, rectangle);
            else
                g.DrawString(res.Name, font, textBrush, rectangle);
            rectangle.Y += 2;
            rectangle.X += rectangle.Width + 10;
            rectangle.Width = 100;
            g.DrawString("Overallocated:", fontSub, subTextBrush, rectangle);
            rectangle.X += 70;
            rectangle.Y -= 5;
            rectangle.Width = 30;
            g.FillRectangle(new SolidBrush(Color.LightPink), rectangle);
            rectangle.X += 1;
            rectangle.Width -= 2;
            g.DrawRectangle(new Pen(Color.Red), rectangle);
            rectangle.X -= 1;
            rectangle.Width += 2;

            rectangle.Y += 5;
            rectangle.X += rectangle.Width + 10;
            rectangle.Width = 100;
            g.DrawString("Allocated:", fontSub, subTextBrush, rectangle);
            rectangle.X += 50;
            rectangle.Y -= 5;
            rectangle.Width = 30;
            g.FillRectangle(new SolidBrush(Color.CornflowerBlue), rectangle);
            rectangle.X += 1;
            rectangle.Width -= 2;
            g.DrawRectangle(new Pen(Color.Blue), rectangle);
        }
        /// <summary>
        /// Draws a centred title and a gray rule 30 pixels below startPoint. The title is the
        /// project tab text, replaced by the file name when it equals that name minus its last four
        /// characters: a file Build.mpp in any folder with tab text Build prints Build.mpp.
        /// </summary>
        private void PDrawName(Graphics g, Point startPoint, int width)
        {
            string s = mFile.ProjectHeader.ProjectTab;
            string fileName = mFile.mFileName;
            int lindex = fileName.LastIndexOf('\\');
            if (lindex >= 0)
                fileName = fileName.Remove(0, lindex + 1);
            if (fileName.Length >= 4)
                if (s == fileName.Substring(0, fileName.Length - 4))
                    s = fileName;
            int stringWidth = (int)g.MeasureString(s, font).Width;
            g.DrawString(s, font, new SolidBrush(Color.Black), startPoint.X + (width - stringWidth) / 2, startPoint.Y + 7);
            g.DrawLine(new Pen(Color.Gray), startPoint.X, startPoint.Y + 30, startPoint.X + width, startPoint.Y + 30);
        }
        /// <summary>
        /// Draws the printed gridlines from pLines shifted onto the page: y is startPoint.Y + 4
        /// plus the line's pixel position, and x runs from 95 pixels in to width. The line labelled
        /// exactly 100 is doubled for work resources, and labels sit left of the lines.
        /// </summary>
        private void PDrawLines(Graphics g, PointF startPoint, float width)
        {
            for (int i = 0; i < pLines.count; i++)
            {
                if (pLines.posVal[i, 1] == 100 && res != null && isMaterial == false)
                {
                    g.DrawLine(new Pen(Color.Black), startPoint.X + 95, startPoint.Y + 35 + pLines.posVal[i, 0] - 31, startPoint.X + width, startPoint.Y + 35 + pLines.posVal[i, 0] - 31);
                    g.DrawLine(new Pen(Color.Black), startPoint.X + 95, startPoint.Y + 35 + pLines.posVal[i, 0] + 1 - 31, startPoint.X + width, startPoint.Y + 35 + pLines.posVal[i, 0] + 1 - 31);
                }
                else
                    g.DrawLine(new Pen(Color.Black), startPoint.X + 95, startPoint.Y + 35 + pLines.posVal[i, 0] - 31, startPoint.X + width, startPoint.Y + 35 + pLines.posVal[i, 0] - 31);
                if (isMaterial == true)
                    g.DrawString(pLines.posVal[i, 1].ToString(), fontSub, subTextBrush, new PointF(startPoint.X + 40, (int)(startPoint.Y + 35 + pLines.posVal[i, 0] - 31 - 6)));
                else
                    g.DrawString((pLines.posVal[i, 1] + "%").ToString(), fontSub, subTextBrush, new PointF(startPoint.X + 30, (int)(startPoint.Y + 35 + pLines.posVal[i, 0] - 31 - 6)));
            }
        }
        /// <summary>
        /// Draws the printed peak-units row under the plot: one 16-pixel-high cell per pVisRes
        /// column at the zoomed column width, with text nudged 2 right and 1 down and a separator
        /// at the cell's right edge. The nudges are undone, so each cell advances exactly
        /// unitWidth.
        /// </summary>
        private void PDrawPeakUnits(Graphics g, PointF startPoint, float width, float height, int zoom)
        {
            int unitWidth = (int)unit.width * zoom / 100;
            startPoint.Y += height - 1;
            Rectangle rect = new Rectangle(startPoint.X, startPoint.Y + 1, unitWidth, 16);
            g.DrawLine(new Pen(Color.Black), startPoint.X, startPoint.Y, startPoint.X + width, startPoint.Y);
            for (int i = 0; i < pVisRes.count; i++)
            {
                rect.X += 2;
                rect.Y += 1;
                if (isMaterial == false)
                    g.DrawString((Math.Round(pVisRes.values[i] * 100)).ToString() + "%", fontSub, textBrush, rect, null);
                else
                    g.DrawString((Math.Round(pVisRes.values[i] * 8)).ToString(), fontSub, textBrush, rect, null);
                rect.X += rect.Width - 2;
                rect.Y -= 1;
                g.DrawLine(new Pen(Color.Black), rect.X, rect.Y, rect.X, rect.Y + rect.Height);
            }
        }
        /// <summary>
        /// Draws the printed bars and reports whether any bar taller than one pixel lands inside
        /// the page area. Work values above 1 (100%) get a pink part from 100% up to the value,
        /// then the value is clamped to 1 for the blue part; the blank check sees only that blue
        /// part, or the whole material bar.
        /// </summary>
        private void PDrawBars(Graphics g, PointF startPoint, float pHeight, float pWidth, int zoom, out bool IsPageBlank)
        {
            VisRes visRes = pVisRes;
            Lines lines = pLines;
            pHeight += 10;  
            startPoint.Y += 21;
            int unitWidth = unit.width * zoom / 100;
            IsPageBlank = true;
            RectangleF pageRect = new RectangleF(startPoint.X, startPoint.Y, pWidth, pHeight);
            for (int i = 0; i < visRes.count; i++)
            {
                if (isMaterial == false) 
                {
                    if (visRes.values[i] > 0)
                    {
                        RectangleF rect = new RectangleF(0, 0, 0, 0);
                        double value = visRes.values[i];
                        double height = pHeight - 36 - 16;
                        // Pixels per unit of value: with pHeight 452 and maxValue 160, a value of
                        // 1.0 is (452 - 52) * 100 / 160 = 250 pixels tall.
                        height = height * 100 / lines.maxValue;
                        rect.X = i * unitWidth + 2 + startPoint.X;
                        rect.Width = unitWidth - 4;
                        if (value > 1)
                        {
                            rect.Y = pHeight - 32 - (int)(height * value) - 1 + startPoint.Y;
                            rect.Height = (int)(height * (value - 1));
                            g.FillRectangle(new SolidBrush(Color.Pink), rect);
                            g.DrawRectangle(new Pen(Color.Red), rect);
                            value = 1;
                        }
                        rect.Y = pHeight - 32 - (int)(height * value) - 1 + startPoint.Y;
                        rect.Height = (int)(height * value);
                        g.FillRectangle(new SolidBrush(Color.CornflowerBlue), rect);
                        g.DrawRectangle(new Pen(Color.Blue), rect);
                        if (rect.Height > 1 && pageRect.IntersectsWith(rect) == true)
                        {
                            IsPageBlank = false;
                        }
                    }
                }
                else 
                {
                    RectangleF rect = new RectangleF(0, 0, 0, 0);
                    double value = visRes.values[i];
                    double height = pHeight - 36 - 16;
                    height = height * 8 / lines.maxValue;
                    rect.X = i * unitWidth + 2 + startPoint.X;
                    rect.Width = unitWidth - 4;
                    rect.Y = pHeight - 32 - (int)(height * value) - 1 + startPoint.Y;
                    rect.Height = (int)(height * value);
                    g.FillRectangle(new SolidBrush(Color.CornflowerBlue), rect);
                    g.DrawRectangle(new Pen(Color.Blue), rect);
                    if (rect.Height > 1 && pageRect.IntersectsWith(rect) == true)
                    {
                        IsPageBlank = false;
                    }
                }
            }
        }
        /// <summary>
        /// Prints one page per call and returns true while more pages follow. The first call
        /// (prevLine -1) snapshots the screen visRes rows into pVisRes and sizes pLines to the
        /// whole project's peak, so Generate with resChange must have run for the current resource.
        /// The left 100 pixels hold axis labels, and 73 pixels of height go to the header, legend
        /// and peak row. With no resource, or when an error is reported, it returns false with
        /// IsPageBlank true.
        /// </summary>
        public bool Print(Graphics g, DateTime startDate, DateTime endDate, PointF startPoint, float width, float height, int zoom, out bool IsPageBlank)
        {
            IsPageBlank = true;

            try
            {
                if (res != null)
                {
                    unit.pZoom = zoom;
                    float pWidth = width - 100;
                    float pHeight = height - 30 - 27 - 16;

                    PointF startLPoint = new PointF(0, 0);

                    DateTime dateBottom = endDate;
                    // endDate is normalized to a whole number of zoomed columns per page, while
                    // dateBottom keeps the caller's value for sizing the last page.
                    endDate = unit.NormalizeEndDate(startDate, endDate, (int)pWidth / (int)(unit.width * zoom / 100));

                    startPoint.X++;
                    startLPoint.X = startPoint.X + 101;
                    startLPoint.Y = startPoint.Y + 1;
                    if (prevLine == -1)
                    {
                        prevLine = 0;
                        unit.pDate = new DateTime(startDate.Ticks);
                        unit.SetPDateBottom(false);
                        unit.SetPDateTop();
                        pVisRes = new VisRes();
                        pVisRes.allVal = (double[,])(visRes.allVal.Clone());

                        GenerateLines(pHeight + 26, Peak(startDate, endDate), true);
                    }


                    // Trial advance by one page: if that passes endDate, this is the last page and
                    // zoom is recomputed so the remaining units fill pWidth, never below 10%. With
                    // pWidth 700, unit.width 30 and 5 units left, zoom is 70000/150 = 466. message
                    // only records that this refit happened.
                    string message = "no";
                    DateTime tempDate = unit.pDateBottom;
                    unit.AddPDateBottom(pWidth);

                    if (unit.IsOver(endDate))
                    {
                        int nr_units = Math.Max(1, unit.GetDistanceInUnits(tempDate, dateBottom));
                        zoom = (int)pWidth * 100 / (unit.width * nr_units);
                        zoom = Math.Max(10, zoom);
                        message = "yes ";
                        message = message + zoom + " | s=" + startDate + " | e=" + endDate + " | opD=" + tempDate + " | pD=" + unit.pDateBottom + "\n nr_units=" + nr_units + " unit.width=" + unit.width;
                        unit.pZoom = zoom;
                    }

                    // The trial advance is undone so the columns are generated from this page's
                    // first date.
                    unit.pDateBottom = tempDate;
                    GenerateVisRes(pWidth, pHeight, unit.pDateBottom, true, zoom);

                    pVisRes.peak = Peak(startDate, endDate);

                    PDrawLegend(g, startPoint, height);

                    unit.DrawHeader(g, unit.pDate, startLPoint, pWidth, pHeight + 15, true, peakUnits);
                    g.DrawLine(new Pen(Color.Black), startLPoint.X, startLPoint.Y, startLPoint.X, startLPoint.Y + pHeight + 16);
                    g.DrawLine(new Pen(Color.Black), startLPoint.X, startLPoint.Y + pHeight + 16, startLPoint.X + pWidth, startLPoint.Y + pHeight + 16);

                    StringFormat sf = new StringFormat(StringFormatFlags.LineLimit | StringFormatFlags.NoClip);
                    sf.Trimming = StringTrimming.Word;
                    SizeF tsize = g.MeasureString(m_PeakUnits, fontSub, 140, sf);
                    g.DrawString(m_PeakUnits, font, Brushes.Black, new RectangleF(startPoint.X + 2, startLPoint.Y + pHeight, tsize.Width, tsize.Height + 30), sf);

                    PDrawLines(g, startPoint, width);
                    PDrawPeakUnits(g, startLPoint, pWidth, pHeight, zoom);
                    PDrawBars(g, startLPoint, pHeight, pWidth, zoom, out IsPageBlank);

                    // Advances to the next page for the following call and resets pZoom; the
                    // result is false once the end is passed or this page was the refitted last
                    // one.
                    unit.AddPDateBottom(pWidth);
                    unit.SetPDateTop();
                    unit.pZoom = 100;

                    return (unit.IsOver(endDate) || message != "no") ? false : true;
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage?.Invoke("ResGraph", "Print", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the horizontal scroll range in columns: the project's length in bottom units
        /// plus 5, minus the columns that fit in sWidth, never below 5. Months count as 30 days and
        /// years as 365, so 90 days in weeks with unit.width 40 and sWidth 400 gives 12 + 5 - 10 =
        /// 7.
        /// </summary>
        public int GetHSteps(int sWidth)
        {
            int res = 100;
            if (mFile != null)
            {
                TimeSpan ts = mFile.ProjectHeader.FinishDate.Subtract(mFile.EarliestStart);
                switch (unit.bottomUnitsIndex)
                {
                    case 3:     // day
                        res = ts.Days + 5 - sWidth / unit.width; break;
                    case 2:     // week
                        res = ts.Days / 7 + 5 - sWidth / unit.width; break;
                    case 1:     // month
                        res = ts.Days / 30 + 5 - sWidth / unit.width; break;
                    case 0:     // year
                        res = ts.Days / 365 + 5 - sWidth / unit.width; break;
                    default:
                        res = 100; break;
                }
            }
            
            if (res < 5)
                res = 5;
            return res;
        }
        /// <summary>
        /// Total pixel width of the whole project at the current bottom unit, plus 3 spare columns:
        /// 90 days at day units of 30 pixels gives 93 * 30 = 2790. Returns 100 without a file or
        /// for an unknown unit index.
        /// </summary>
        public int PrintSize()
        {
            if (mFile == null)
                return 100;
            TimeSpan ts = mFile.ProjectHeader.FinishDate.Subtract(mFile.EarliestStart);
            switch (unit.bottomUnitsIndex)
            {
                case 3:     // day
                    return (ts.Days + 3) * unit.width;
                case 2:     // week
                    return (ts.Days / 7 + 3) * unit.width;
                case 1:     // month
                    return (ts.Days / 30 + 3) * unit.width;
                case 0:     // year
                    return (ts.Days / 365 + 3) * unit.width;
                default:
                    return 100;
            }
        }

        // Language support
        public void SetLanguage()
        {
            // Loads the three screen captions from the language dictionary; the constructor calls
            // this before anything else is set up.
            m_Overallocated = Global.lang.HPVDictionary["kFRMResGraph_Overalloc"].ToString();
            m_Allocated = Global.lang.HPVDictionary["kFRMResGraph_Alloc"].ToString();
            m_PeakUnits = Global.lang.HPVDictionary["kFRMResGraph_PeakUnits"].ToString();
        }

        /// <summary>
        /// Usage data for one resource: allVal holds one (value, ticks) row per project day, values
        /// one aggregated value per drawn column, count the number of columns and peak the largest
        /// column value.
        /// </summary>
        private class VisRes : IDisposable
        {
            public int count;
            public double peak;
            public double[] values;
            public double[,] allVal;
            
            public void Dispose()
            {
                values = null;
                allVal = null;
            }
        }

        /// <summary>
        /// Vertical scale of the graph: count gridlines spaced unitHeight pixels apart, each step
        /// worth unitValue, with maxValue at the top line, and posVal holding a (y pixel, label)
        /// pair per line. The defaults describe 5 lines of 20 up to 100.
        /// </summary>
        public class Lines : IDisposable
        {
            public int count = 5;
            public float maxValue = 100;
            public double scale = 20;
            public float[,] posVal;
            public double unitHeight;
            public float unitValue;

            public void Dispose()
            {
                posVal = null;
            }
        }

        /// <summary>
        /// Clears the gridline tables of both the screen and print scales; each is checked for
        /// null, so this works even before Generate or Print has run.
        /// </summary>
        public void Dispose()
        {
            if (lines != null)
            {
                lines.Dispose();
            }
            if (pLines != null)
            {
                pLines.Dispose();
            }
        }


    }
}
