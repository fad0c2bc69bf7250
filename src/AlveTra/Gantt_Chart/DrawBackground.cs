/*
 * Paints the Gantt chart background: it fills nonworking bottom-tier units with a hatch brush and
 * draws vertical gridlines at tier boundaries and at the project start, project finish, status
 * date and today. Draw picks the layers and their order from mTimescale.Draw, and each public
 * entry point passes an origin, a start date and a zoom to a private worker. The screen paths use
 * mDrawPoint and mStart, and the Print paths take these from the caller. The line and
 * progress-line workers first re-point mView at the view chosen from Global.app, then read
 * gridline pens and project dates from it. DrawProgressLinesReferences draws nothing; it only sets
 * Visible and Left on each progress-line item.
 */
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Common;
using static AlveTra.Common.DrawShape;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using System;
using System.Collections.Generic;

namespace AlveTra.Gantt_Chart
{
    public class DrawBackground : DrawHeadBack
    {
        /// <summary>
        /// When the window is split, this chooses whether mView is taken from the lower view or the
        /// upper view before drawing lines or placing progress lines.
        /// </summary>
        public bool parentIsLowerView;

        /// <summary>
        /// Set only by the parameterless constructor; it makes Draw return right after the optional
        /// clear.
        /// </summary>
        private bool mSkip = false;

        /// <summary>
        /// Origin used by the screen paths. This class never reassigns it, so screen drawing starts
        /// at the panel's top-left corner.
        /// </summary>
        private PointF mDrawPoint = new PointF(0, 0);

        public DrawBackground(ViewData _View, Timescale _Timescale, DateTime _Start, DateTime _EarliestStartDate, DateTime _ProjectFinishDate, MPPDatePattern _DatePattern, Panel _Panel, float _Height) : base(_View, _Timescale, _Start, _EarliestStartDate, _ProjectFinishDate, _DatePattern, _Panel, _Height)
        {
        }

        /// <summary>
        /// Creates a placeholder that only clears the surface to white, because mSkip stops Draw
        /// before any lines or fills.
        /// </summary>
        public DrawBackground()
        {
            this.mClear = true;
            this.mSkip = true;
        }

        /// <summary>
        /// The layer order follows mTimescale.Draw. With 1 it draws lines, then the background.
        /// With 0 or less it draws the background, then the lines. Above 1 it draws lines only, and
        /// DrawBack would fill nothing anyway because its fill needs Draw &lt; 2.
        /// </summary>
        public override void Draw(Graphics g, bool DrawNW)
        {
            if (this.mClear)
            {
                g.Clear(Color.White);
            }
            if (this.mSkip)
            {
                return;
            }
            if (this.mTimescale.Draw == 1)
            {
                this.DrawLines(g, DrawNW, new SizeF((float)this.mPanel.Size.Width, (float)this.mPanel.Size.Height));
            }
            if (this.mTimescale.Draw <= 1)
            {
                this.DrawBack(g, DrawNW, new SizeF((float)this.mPanel.Size.Width, (float)this.mPanel.Size.Height));
            }
            if (this.mTimescale.Draw != 1)
            {
                this.DrawLines(g, DrawNW, new SizeF((float)this.mPanel.Size.Width, (float)this.mPanel.Size.Height));
            }
        }

        public void DrawLines(Graphics g, bool DrawNW, SizeF AreaSize)
        {
            // -1 means no fixed unit size, so a zoom of 100 is passed, which also gives a full
            // 1-pixel line width.
            if (this.mUnitSize == -1)
            {
                this.DrawLines(g, this.mDrawPoint, this.mStart, DrawNW, 100, AreaSize);
                return;
            }
            this.DrawLines(g, this.mDrawPoint, this.mStart, DrawNW, this.mUnitSize, AreaSize);
        }

        public void DrawProgressLinesReferences(Graphics g, SizeF AreaSize, SortedList Dates)
        {
            if (this.mUnitSize == -1)
            {
                this.DrawProgressLinesReferences(g, this.mDrawPoint, this.mStart, 100, AreaSize, Dates);
                return;
            }
            this.DrawProgressLinesReferences(g, this.mDrawPoint, this.mStart, this.mUnitSize, AreaSize, Dates);
        }

        /// <summary>
        /// Unlike the screen path, the caller supplies the origin, start date and zoom, for example
        /// when laying out a printed page.
        /// </summary>
        public void PrintProgressLinesReferences(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, SizeF AreaSize, SortedList Dates)
        {
            this.DrawProgressLinesReferences(g, mStartPoint, mStartDate, xZoom, AreaSize, Dates);
        }

        public void DrawBack(Graphics g, bool DrawNW, SizeF AreaSize)
        {
            if (this.mUnitSize == -1)
            {
                this.DrawBack(g, this.mDrawPoint, this.mStart, DrawNW, 100, AreaSize);
                return;
            }
            this.DrawBack(g, this.mDrawPoint, this.mStart, DrawNW, this.mUnitSize, AreaSize);
        }

        public void PrintLines(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, SizeF AreaSize)
        {
            // Turning mClear off means any later Draw call on this instance no longer clears the
            // surface to white first.
            this.mClear = false;
            this.DrawLines(g, mStartPoint, mStartDate, true, xZoom, AreaSize);
        }

        public void PrintBack(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, SizeF AreaSize)
        {
            this.mClear = false;
            this.DrawBack(g, mStartPoint, mStartDate, true, xZoom, AreaSize);
        }

        private void DrawLines(Graphics g, PointF mStartPoint, DateTime mStartDate, bool DrawNW, int xZoom, SizeF AreaSize)
        {
            // Passes the field mUnitSize on, so the worker knows whether a fixed unit size is set
            // (anything other than -1).
            this.DrawLines(g, mStartPoint, mStartDate, DrawNW, xZoom, this.mUnitSize, AreaSize);
        }

        private void DrawProgressLinesReferences(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, SizeF AreaSize, SortedList Dates)
        {
            this.DrawProgressLinesReferences(g, mStartPoint, mStartDate, xZoom, this.mUnitSize, AreaSize, Dates);
        }

        private void DrawLines(Graphics g, PointF mStartPoint, DateTime mStartDate, bool DrawNW, int xZoom, int mUnitSize, SizeF AreaSize)
        {
            // If the selected view slot holds no view, mView keeps whatever it pointed at before.
            if (Global.app.IsWindowSplit)
            {
                if (this.parentIsLowerView)
                {
                    if (Global.app.lowerView.View != null)
                    {
                        this.mView = Global.app.lowerView.View;
                    }
                }
                else if (Global.app.upperView.View != null)
                {
                    this.mView = Global.app.upperView.View;
                }
            }
            else if (Global.app.activeView.View != null)
            {
                this.mView = Global.app.activeView.View;
            }
            // Line width scales down only below 100% zoom. For example, xZoom 50 gives 0.5, and
            // xZoom 150 stays at 1.
            float lineWidth = ((xZoom / 100F) < 1F) ? ((float)xZoom / 100F) : 1F;
            DateTime unitStart = mStartDate;
            // Both tier starts are first aligned from the project's earliest start, so tier
            // boundaries stay in phase with the project and not with the scrolled date.
            DateTime middleTierStart = GanttUnit.SetStartCount(this.MEarliestStart, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.MiddleTier.Count);
            DateTime topTierStart = GanttUnit.SetStartCount(this.MEarliestStart, this.mTimescale.TopTier.Units, this.mTimescale.MiddleYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.TopTier.Count);
            // Counts how many whole middle-tier periods fit between the aligned start and
            // mStartDate. The start then jumps forward by that many periods to the period in view,
            // and the top tier is treated the same way.
            int tierUnitsBefore = GanttUnit.UnitsDifCount(middleTierStart, mStartDate, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleTier.Count);
            middleTierStart = GanttUnit.AddUnit(middleTierStart, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleTier.Count * tierUnitsBefore);
            tierUnitsBefore = GanttUnit.UnitsDifCount(topTierStart, mStartDate, this.mTimescale.TopTier.Units, this.mTimescale.TopTier.Count);
            topTierStart = GanttUnit.AddUnit(topTierStart, this.mTimescale.TopTier.Units, this.mTimescale.TopTier.Count * tierUnitsBefore);
            DateTime unitEnd = GanttUnit.AddUnit(unitStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomTier.Count);
            DateTime middleTierEnd = GanttUnit.AddUnit(middleTierStart, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleTier.Count);
            DateTime topTierEnd = GanttUnit.AddUnit(topTierStart, this.mTimescale.TopTier.Units, this.mTimescale.TopTier.Count);
            // Pixel width of one bottom-tier unit at this zoom.
            float unitSize = GanttUnit.GetUnitSize(this.mTimescale, this.mDatePattern, xZoom, mUnitSize != -1, mUnitSize);
            long ticks = unitStart.Ticks;
            // The tick length of the bottom unit just before mStartDate converts tick offsets into
            // pixels. With day units and unitSize 30, a boundary 12 hours after unitStart lands
            // 0.5 * 30 = 15 px to the right.
            DateTime tempDate = GanttUnit.AddUnit(unitStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomTier.Count * -1);
            double unitTicks = ticks - tempDate.Ticks;
            float unitRight = 0F;
            float middleTierX = unitRight - (int)((double)(unitStart.Ticks - middleTierStart.Ticks) / unitTicks * unitSize);
            float topTierX = unitRight - (int)((double)(unitStart.Ticks - topTierStart.Ticks) / unitTicks * unitSize);
            float width = AreaSize.Width;
            float height = AreaSize.Height;
            // One extra unit covers the partial unit at the right edge. With width 700 and
            // unitSize 30, unitCount is 24.33, so the loop runs 25 times.
            float unitCount = width / unitSize + 1F;
            // These are the defaults used when no active view exists: a silver dotted middle-tier
            // pen, and transparent pens that make the other lines invisible.
            Pen middleTierPen = new Pen(Color.Silver);
            middleTierPen.DashPattern = new float[]
            {
                1F,
                1F
            };
            Pen bottomTierPen = new Pen(Color.Transparent, lineWidth);
            Pen currentDatePen = new Pen(Color.Transparent, lineWidth);
            Pen projectStartPen = new Pen(Color.Transparent, lineWidth);
            Pen projectFinishPen = new Pen(Color.Transparent, lineWidth);
            Pen statusDatePen = new Pen(Color.Transparent, lineWidth);
            Pen topTierPen = new Pen(Color.Transparent, lineWidth);
            float fractionOfUnit = 0F;
            // The check is on the active view, but the pens are read from mView as resolved above.
            if (Global.app.activeView.View != null)
            {
                bottomTierPen = ScreenGantt.GetPen(this.mView.GGridlines.BottomTierColumn.Color, this.mView.GGridlines.BottomTierColumn.Type, this.mView.GGridlines.ColorRGB);
                bottomTierPen.Width = lineWidth;
                middleTierPen = ScreenGantt.GetPen(this.mView.GGridlines.MiddleTierColumn.Color, this.mView.GGridlines.MiddleTierColumn.Type, this.mView.GGridlines.ColorRGB);
                middleTierPen.Width = lineWidth;
                currentDatePen = ScreenGantt.GetPen(this.mView.GGridlines.CurrentDate.Color, this.mView.GGridlines.CurrentDate.Type, this.mView.GGridlines.ColorRGB);
                currentDatePen.Width = lineWidth;
                projectStartPen = ScreenGantt.GetPen(this.mView.GGridlines.ProjectStart.Color, this.mView.GGridlines.ProjectStart.Type, this.mView.GGridlines.ColorRGB);
                projectStartPen.Width = lineWidth;
                projectFinishPen = ScreenGantt.GetPen(this.mView.GGridlines.ProjectFinish.Color, this.mView.GGridlines.ProjectFinish.Type, this.mView.GGridlines.ColorRGB);
                projectFinishPen.Width = lineWidth;
                statusDatePen = ScreenGantt.GetPen(this.mView.GGridlines.StatusDate.Color, this.mView.GGridlines.StatusDate.Type, this.mView.GGridlines.ColorRGB);
                statusDatePen.Width = lineWidth;
                topTierPen = ScreenGantt.GetPen(this.mView.GGridlines.TopTierColumn.Color, this.mView.GGridlines.TopTierColumn.Type, this.mView.GGridlines.ColorRGB);
                topTierPen.Width = lineWidth;
            }
            int i = 0;
            while ((float)i < unitCount)
            {
                // unitRight is advanced before unitStart moves, so unitRight is always the x
                // position of the current unitStart, and [unitStart, unitEnd] maps to [unitRight,
                // unitRight + unitSize].
                unitRight += unitSize;
                unitStart = unitEnd;
                unitEnd = GanttUnit.AddUnit(unitStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomTier.Count);
                fractionOfUnit = 0F;
                // Dates are compared without time, so a marker is drawn in each unit whose date
                // span contains the earliest start. Its x is offset by the fraction of the unit
                // elapsed. For example, with day units of 30 px and a start at 12:00, the fraction
                // is 0.5 and the line sits 15 px right of unitRight.
                if (this.mView != null && unitStart.Date <= this.mView.mFile.EarliestStart.Date && unitEnd.Date >= this.mView.mFile.EarliestStart.Date)
                {
                    DateTime t;
                    // With RoundBars, the marker snaps to midnight of the start day; otherwise the
                    // exact start time is used.
                    if (this.mView.GLayout.RoundBars)
                    {
                        DateTime earliestStart = this.mView.mFile.EarliestStart;
                        t = new DateTime(earliestStart.Year, earliestStart.Month, earliestStart.Day, 0, 0, 0);
                    }
                    else
                    {
                        t = this.mView.mFile.EarliestStart;
                    }
                    fractionOfUnit = (float)(t.Ticks - unitStart.Ticks) / (float)(unitEnd.Ticks - unitStart.Ticks);
                    g.DrawLine(projectStartPen, unitRight - lineWidth + mStartPoint.X + unitSize * fractionOfUnit, 0F + mStartPoint.Y, unitRight - lineWidth + mStartPoint.X + unitSize * fractionOfUnit, height - lineWidth + mStartPoint.Y);
                }
                // The finish marker is tested against the day after the finish date. With
                // RoundBars it is placed at the following midnight; otherwise it is placed at the
                // exact finish timestamp.
                if (this.mView != null && unitStart.Date <= this.mView.mFile.ProjectHeader.FinishDate.Date.AddDays(1.0) && unitEnd.Date >= this.mView.mFile.ProjectHeader.FinishDate.Date.AddDays(1.0))
                {
                    DateTime t2;
                    if (this.mView.GLayout.RoundBars)
                    {
                        DateTime finishDate = this.mView.mFile.ProjectHeader.FinishDate;
                        t2 = new DateTime(finishDate.Year, finishDate.Month, finishDate.Day, 0, 0, 0).AddDays(1.0);
                    }
                    else
                    {
                        t2 = this.mView.mFile.ProjectHeader.FinishDate;
                    }
                    fractionOfUnit = (float)(t2.Ticks - unitStart.Ticks) / (float)(unitEnd.Ticks - unitStart.Ticks);
                    g.DrawLine(projectFinishPen, unitRight - lineWidth + mStartPoint.X + unitSize * fractionOfUnit, 0F + mStartPoint.Y, unitRight - lineWidth + mStartPoint.X + unitSize * fractionOfUnit, height - lineWidth + mStartPoint.Y);
                }
                // The status-date marker is always placed one day after the status date's
                // timestamp, whatever RoundBars is.
                if (this.mView != null && unitStart.Date <= this.mView.mFile.ProjectHeader.StatusDate.Date.AddDays(1.0) && unitEnd.Date >= this.mView.mFile.ProjectHeader.StatusDate.Date.AddDays(1.0))
                {
                    tempDate = this.mView.mFile.ProjectHeader.StatusDate.AddDays(1.0);
                    fractionOfUnit = (float)(tempDate.Ticks - unitStart.Ticks) / (float)(unitEnd.Ticks - unitStart.Ticks);
                    g.DrawLine(statusDatePen, unitRight - lineWidth + mStartPoint.X + unitSize * fractionOfUnit, 0F + mStartPoint.Y, unitRight - lineWidth + mStartPoint.X + unitSize * fractionOfUnit, height - lineWidth + mStartPoint.Y);
                }
                // DateTime.Today is local midnight, so the current-date line always sits at the
                // start of today.
                if (unitStart <= DateTime.Today && unitEnd >= DateTime.Today)
                {
                    tempDate = DateTime.Today;
                    fractionOfUnit = (float)(tempDate.Ticks - unitStart.Ticks) / (float)(unitEnd.Ticks - unitStart.Ticks);
                    g.DrawLine(currentDatePen, unitRight - lineWidth + mStartPoint.X + unitSize * fractionOfUnit, 0F + mStartPoint.Y, unitRight - lineWidth + mStartPoint.X + unitSize * fractionOfUnit, height - lineWidth + mStartPoint.Y);
                }
                // A bottom-tier line is drawn at unitRight only while the current middle-tier
                // period runs to or past unitEnd. When a middle boundary falls inside this unit,
                // the loop below draws the middle-tier line or lines instead.
                if (middleTierEnd.Ticks >= unitEnd.Ticks)
                {
                    g.DrawLine(bottomTierPen, unitRight - lineWidth + mStartPoint.X, 0F + mStartPoint.Y, unitRight - lineWidth + mStartPoint.X, height - lineWidth + mStartPoint.Y);
                }
                // Draws every middle-tier boundary that falls before unitEnd, which can be several
                // in one unit when the middle tier is finer. It then advances the period until its
                // end passes unitEnd.
                while (middleTierEnd.Ticks < unitEnd.Ticks)
                {
                    // The pixel offset is truncated to an int. For example, a boundary 6 hours
                    // into a 1-day unit of 30 px gives 7.5, which becomes 7.
                    int middleTierOffset = (int)((double)(middleTierEnd.Ticks - unitStart.Ticks) / unitTicks * unitSize);
                    middleTierX = unitRight + middleTierOffset;
                    g.DrawLine(middleTierPen, middleTierX - lineWidth + mStartPoint.X, 0F + mStartPoint.Y, middleTierX - lineWidth + mStartPoint.X, height - lineWidth + mStartPoint.Y);
                    middleTierStart = middleTierEnd;
                    middleTierEnd = GanttUnit.AddUnit(middleTierStart, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleTier.Count);
                }
                // Top-tier boundaries are drawn in the same way, on top of any middle or bottom
                // line at the same x.
                while (topTierEnd.Ticks < unitEnd.Ticks)
                {
                    int topTierOffset = (int)((double)(topTierEnd.Ticks - unitStart.Ticks) / unitTicks * unitSize);
                    topTierX = unitRight + topTierOffset;
                    g.DrawLine(topTierPen, topTierX - lineWidth + mStartPoint.X, 0F + mStartPoint.Y, topTierX - lineWidth + mStartPoint.X, height - lineWidth + mStartPoint.Y);
                    topTierStart = topTierEnd;
                    topTierEnd = GanttUnit.AddUnit(topTierStart, this.mTimescale.TopTier.Units, this.mTimescale.TopTier.Count);
                }
                i++;
            }
        }

        /// <summary>
        /// Positions each progress-line item horizontally and marks it visible or hidden; g is not
        /// drawn on.
        /// </summary>
        private void DrawProgressLinesReferences(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, int mUnitSize, SizeF AreaSize, SortedList Dates)
        {
            float lineWidth = ((xZoom / 100F) < 1F) ? ((float)xZoom / 100F) : 1F;
            if (Global.app.IsWindowSplit)
            {
                if (this.parentIsLowerView)
                {
                    if (Global.app.lowerView.View != null)
                    {
                        this.mView = Global.app.lowerView.View;
                    }
                }
                else if (Global.app.upperView.View != null)
                {
                    this.mView = Global.app.upperView.View;
                }
            }
            else if (Global.app.activeView.View != null)
            {
                this.mView = Global.app.activeView.View;
            }
            // The step is requested with a flag telling GetStep whether the bottom and middle
            // tiers use the same units and count.
            float mStep = GanttUnit.GetStep(this.mTimescale, this.mDatePattern, this.mTimescale.BottomTier.Units, this.mTimescale.Size, this.mTimescale.BottomTier.Count, this.mTimescale.BottomTier.Units == this.mTimescale.MiddleTier.Units && this.mTimescale.BottomTier.Count == this.mTimescale.MiddleTier.Count, xZoom);
            foreach (object obj in Dates.Values)
            {
                ProgressLineDataItem progressLineDataItem = (ProgressLineDataItem)obj;
                // 864000000000 ticks is one day. Adding one day before the integer division shifts
                // the count. For example, a date 2.5 days after mStartDate gives 3. Because
                // integer division truncates toward zero, a date 1.5 days before gives 0, and only
                // dates two or more days before give a negative count.
                long daysFromStart = (progressLineDataItem.Data.Ticks - mStartDate.Ticks + 864000000000L) / 864000000000L;
                if ((float)daysFromStart < 0.0)
                {
                    progressLineDataItem.Visible = false;
                }
                else
                {
                    progressLineDataItem.Visible = true;
                    // For example, daysFromStart 3, mStep 20, lineWidth 1 and origin X 0 give Left
                    // = 59.
                    progressLineDataItem.Left = (float)daysFromStart * mStep - 1.0f * lineWidth + mStartPoint.X;
                }
            }
        }

        private void DrawBack(Graphics g, PointF mStartPoint, DateTime mStartDate, bool DrawNW, int xZoom, SizeF AreaSize)
        {
            this.DrawBack(g, mStartPoint, mStartDate, DrawNW, xZoom, this.mUnitSize, AreaSize);
        }

        /// <summary>
        /// Fills nonworking bottom-tier units with the timescale's hatch pattern; it draws no
        /// lines.
        /// </summary>
        private void DrawBack(Graphics g, PointF mStartPoint, DateTime mStartDate, bool DrawNW, int xZoom, int mUnitSize, SizeF AreaSize)
        {
            float x = 0F;
            DateTime unitStart = mStartDate;
            DateTime unitEnd = mStartDate;
            Color color = Color.Black;
            Color hatchBackColor = Color.White;
            float lineWidth = ((xZoom / 100F) < 1F) ? ((float)xZoom / 100F) : 1F;
            float width = AreaSize.Width;
            float height = AreaSize.Height;
            float unitSize = GanttUnit.GetUnitSize(this.mTimescale, this.mDatePattern, xZoom, mUnitSize != -1, mUnitSize);
            // Same count as the line worker: one extra unit so the right edge is covered.
            float unitCount = width / unitSize + 1F;
            color = TimescaleDialog.GetColor(this.mTimescale.Color, this.mTimescale.ColorRGB);
            // On iOS, an opaque timescale color of exactly 247,247,247 is swapped for 243,243,243.
            bool iosNW = Global.Platform == PlatformType.iOS;
            if (color.R == 247 && color.G == 247 && color.B == 247 && color.A == byte.MaxValue && iosNW)
            {
                color = Color.FromArgb(byte.MaxValue, 243, 243, 243);
            }
            // Both colors are passed by ref, so GetHatchBrush can change them as it builds the
            // brush.
            HatchBrush hatchBrush = ScreenGantt.GetHatchBrush(this.mTimescale.Pattern, ref color, ref hatchBackColor);
            MPXCalendar mpxcalendar = null;
            // The timescale's calendar ID selects a base calendar from the open file. Without a
            // file or a match, the weekend rule below is used.
            if (this.mTimescale != null && Global.app.mFile != null)
            {
                mpxcalendar = Global.app.mFile.getBaseCalendarByUniqueID(this.mTimescale.Calendar);
            }
            for (int i = 0; (float)i < unitCount; i++)
            {
                // Fills only when nonworking time is to be drawn and Draw is below 2, but x still
                // advances every pass, so later units stay aligned.
                if (DrawNW && this.mTimescale.Draw < 2)
                {
                    // On the first pass unitStart is mStartDate and x is 0, so unit i spans x to x
                    // + unitSize.
                    unitStart = unitEnd;
                    unitEnd = GanttUnit.AddUnit(unitStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomTier.Count);
                    if (mpxcalendar != null)
                    {
                        // A unit is hatched when the calendar reports the range as not working.
                        // The rectangle starts lineWidth to the left and is lineWidth wider, which
                        // closes the gap at the unit's left gridline.
                        if (!mpxcalendar.isWorkingRange(unitStart, unitEnd))
                        {
                            g.FillRectangle(hatchBrush, new RectangleF(x - lineWidth + mStartPoint.X, 0F + mStartPoint.Y, unitSize + lineWidth, height));
                        }
                    }
                    else if (unitStart.DayOfWeek == DayOfWeek.Saturday || unitStart.DayOfWeek == DayOfWeek.Sunday)
                    {
                        g.FillRectangle(hatchBrush, new RectangleF(x - lineWidth + mStartPoint.X, 0F + mStartPoint.Y, unitSize + lineWidth, height));
                    }
                }
                x += unitSize;
            }
        }
    }
}
