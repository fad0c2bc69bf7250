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
        public bool parentIsLowerView;

        private bool mSkip = false;

        private PointF mDrawPoint = new PointF(0, 0);

        public DrawBackground(ViewData _View, Timescale _Timescale, DateTime _Start, DateTime _EarliestStartDate, DateTime _ProjectFinishDate, MPPDatePattern _DatePattern, Panel _Panel, float _Height) : base(_View, _Timescale, _Start, _EarliestStartDate, _ProjectFinishDate, _DatePattern, _Panel, _Height)
        {
        }

        public DrawBackground()
        {
            this.mClear = true;
            this.mSkip = true;
        }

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
            this.DrawLines(g, mStartPoint, mStartDate, DrawNW, xZoom, this.mUnitSize, AreaSize);
        }

        private void DrawProgressLinesReferences(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, SizeF AreaSize, SortedList Dates)
        {
            this.DrawProgressLinesReferences(g, mStartPoint, mStartDate, xZoom, this.mUnitSize, AreaSize, Dates);
        }

        private void DrawLines(Graphics g, PointF mStartPoint, DateTime mStartDate, bool DrawNW, int xZoom, int mUnitSize, SizeF AreaSize)
        {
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
            float num = ((xZoom / 100F) < 1F) ? ((float)xZoom / 100F) : 1F;
            DateTime dateTime = mStartDate;
            DateTime dateTime2 = GanttUnit.SetStartCount(this.MEarliestStart, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.MiddleTier.Count);
            DateTime dateTime3 = GanttUnit.SetStartCount(this.MEarliestStart, this.mTimescale.TopTier.Units, this.mTimescale.MiddleYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.TopTier.Count);
            int num2 = GanttUnit.UnitsDifCount(dateTime2, mStartDate, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleTier.Count);
            dateTime2 = GanttUnit.AddUnit(dateTime2, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleTier.Count * num2);
            num2 = GanttUnit.UnitsDifCount(dateTime3, mStartDate, this.mTimescale.TopTier.Units, this.mTimescale.TopTier.Count);
            dateTime3 = GanttUnit.AddUnit(dateTime3, this.mTimescale.TopTier.Units, this.mTimescale.TopTier.Count * num2);
            DateTime dateTime4 = GanttUnit.AddUnit(dateTime, this.mTimescale.BottomTier.Units, this.mTimescale.BottomTier.Count);
            DateTime dateTime5 = GanttUnit.AddUnit(dateTime2, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleTier.Count);
            DateTime dateTime6 = GanttUnit.AddUnit(dateTime3, this.mTimescale.TopTier.Units, this.mTimescale.TopTier.Count);
            float unitSize = GanttUnit.GetUnitSize(this.mTimescale, this.mDatePattern, xZoom, mUnitSize != -1, mUnitSize);
            long ticks = dateTime.Ticks;
            DateTime tempDate = GanttUnit.AddUnit(dateTime, this.mTimescale.BottomTier.Units, this.mTimescale.BottomTier.Count * -1);
            double num3 = ticks - tempDate.Ticks;
            float num5;
            float num4 = num5 = 0F;
            float num7 = num5 - (int)((double)(dateTime.Ticks - dateTime2.Ticks) / num3 * unitSize);
            float num8 = num5 - (int)((double)(dateTime.Ticks - dateTime3.Ticks) / num3 * unitSize);
            float width = AreaSize.Width;
            float height = AreaSize.Height;
            float num9 = width / unitSize + 1F;
            Pen pen = new Pen(Color.Silver);
            pen.DashPattern = new float[]
            {
                1F,
                1F
            };
            Pen pen2 = new Pen(Color.Transparent, num);
            Pen pen4 = new Pen(Color.Transparent, num);
            Pen pen5 = new Pen(Color.Transparent, num);
            Pen pen6 = new Pen(Color.Transparent, num);
            Pen pen7 = new Pen(Color.Transparent, num);
            Pen pen8 = new Pen(Color.Transparent, num);
            float num10 = 0F;
            if (Global.app.activeView.View != null)
            {
                pen2 = ScreenGantt.GetPen(this.mView.GGridlines.BottomTierColumn.Color, this.mView.GGridlines.BottomTierColumn.Type, this.mView.GGridlines.ColorRGB);
                pen2.Width = num;
                pen = ScreenGantt.GetPen(this.mView.GGridlines.MiddleTierColumn.Color, this.mView.GGridlines.MiddleTierColumn.Type, this.mView.GGridlines.ColorRGB);
                pen.Width = num;
                pen4 = ScreenGantt.GetPen(this.mView.GGridlines.CurrentDate.Color, this.mView.GGridlines.CurrentDate.Type, this.mView.GGridlines.ColorRGB);
                pen4.Width = num;
                pen5 = ScreenGantt.GetPen(this.mView.GGridlines.ProjectStart.Color, this.mView.GGridlines.ProjectStart.Type, this.mView.GGridlines.ColorRGB);
                pen5.Width = num;
                pen6 = ScreenGantt.GetPen(this.mView.GGridlines.ProjectFinish.Color, this.mView.GGridlines.ProjectFinish.Type, this.mView.GGridlines.ColorRGB);
                pen6.Width = num;
                pen7 = ScreenGantt.GetPen(this.mView.GGridlines.StatusDate.Color, this.mView.GGridlines.StatusDate.Type, this.mView.GGridlines.ColorRGB);
                pen7.Width = num;
                pen8 = ScreenGantt.GetPen(this.mView.GGridlines.TopTierColumn.Color, this.mView.GGridlines.TopTierColumn.Type, this.mView.GGridlines.ColorRGB);
                pen8.Width = num;
            }
            int i = 0;
            while ((float)i < num9)
            {
                num4 += unitSize;
                dateTime = dateTime4;
                dateTime4 = GanttUnit.AddUnit(dateTime, this.mTimescale.BottomTier.Units, this.mTimescale.BottomTier.Count);
                num10 = 0F;
                if (this.mView != null && dateTime.Date <= this.mView.mFile.EarliestStart.Date && dateTime4.Date >= this.mView.mFile.EarliestStart.Date)
                {
                    Pen w = pen5;
                    DateTime t;
                    if (this.mView.GLayout.RoundBars)
                    {
                        DateTime earliestStart = this.mView.mFile.EarliestStart;
                        int year = earliestStart.Year;
                        earliestStart = this.mView.mFile.EarliestStart;
                        int month = earliestStart.Month;
                        earliestStart = this.mView.mFile.EarliestStart;
                        t = new DateTime(year, month, earliestStart.Day, 0, 0, 0);
                    }
                    else
                    {
                        t = this.mView.mFile.EarliestStart;
                    }
                    num10 = (float)(t.Ticks - dateTime.Ticks) / (float)(dateTime4.Ticks - dateTime.Ticks);
                    g.DrawLine(w, num4 - num + mStartPoint.X + unitSize * num10, 0F + mStartPoint.Y, num4 - num + mStartPoint.X + unitSize * num10, height - num + mStartPoint.Y);
                }
                if (this.mView != null && dateTime.Date <= this.mView.mFile.ProjectHeader.FinishDate.Date.AddDays(1.0) && dateTime4.Date >= this.mView.mFile.ProjectHeader.FinishDate.Date.AddDays(1.0))
                {
                    Pen w = pen6;
                    DateTime t2;
                    if (this.mView.GLayout.RoundBars)
                    {
                        DateTime finishDate = this.mView.mFile.ProjectHeader.FinishDate;
                        int year = finishDate.Year;
                        finishDate = this.mView.mFile.ProjectHeader.FinishDate;
                        int month = finishDate.Month;
                        finishDate = this.mView.mFile.ProjectHeader.FinishDate;
                        t2 = new DateTime(year, month, finishDate.Day, 0, 0, 0).AddDays(1.0);
                    }
                    else
                    {
                        t2 = this.mView.mFile.ProjectHeader.FinishDate;
                    }
                    num10 = (float)(t2.Ticks - dateTime.Ticks) / (float)(dateTime4.Ticks - dateTime.Ticks);
                    g.DrawLine(w, num4 - num + mStartPoint.X + unitSize * num10, 0F + mStartPoint.Y, num4 - num + mStartPoint.X + unitSize * num10, height - num + mStartPoint.Y);
                }
                if (this.mView != null && dateTime.Date <= this.mView.mFile.ProjectHeader.StatusDate.Date.AddDays(1.0) && dateTime4.Date >= this.mView.mFile.ProjectHeader.StatusDate.Date.AddDays(1.0))
                {
                    Pen w = pen7;
                    tempDate = this.mView.mFile.ProjectHeader.StatusDate.AddDays(1.0);
                    num10 = (float)(tempDate.Ticks - dateTime.Ticks) / (float)(dateTime4.Ticks - dateTime.Ticks);
                    g.DrawLine(w, num4 - num + mStartPoint.X + unitSize * num10, 0F + mStartPoint.Y, num4 - num + mStartPoint.X + unitSize * num10, height - num + mStartPoint.Y);
                }
                if (dateTime <= DateTime.Today && dateTime4 >= DateTime.Today)
                {
                    Pen w = pen4;
                    tempDate = DateTime.Today;
                    num10 = (float)(tempDate.Ticks - dateTime.Ticks) / (float)(dateTime4.Ticks - dateTime.Ticks);
                    g.DrawLine(w, num4 - num + mStartPoint.X + unitSize * num10, 0F + mStartPoint.Y, num4 - num + mStartPoint.X + unitSize * num10, height - num + mStartPoint.Y);
                }
                if (dateTime5.Ticks >= dateTime4.Ticks)
                {
                    Pen w = pen2;
                    g.DrawLine(w, num4 - num + mStartPoint.X, 0F + mStartPoint.Y, num4 - num + mStartPoint.X, height - num + mStartPoint.Y);
                }
                while (dateTime5.Ticks < dateTime4.Ticks)
                {
                    int num11 = (int)((double)(dateTime5.Ticks - dateTime.Ticks) / num3 * unitSize);
                    num7 = num4 + num11;
                    g.DrawLine(pen, num7 - num + mStartPoint.X, 0F + mStartPoint.Y, num7 - num + mStartPoint.X, height - num + mStartPoint.Y);
                    dateTime2 = dateTime5;
                    dateTime5 = GanttUnit.AddUnit(dateTime2, this.mTimescale.MiddleTier.Units, this.mTimescale.MiddleTier.Count);
                }
                while (dateTime6.Ticks < dateTime4.Ticks)
                {
                    int num12 = (int)((double)(dateTime6.Ticks - dateTime.Ticks) / num3 * unitSize);
                    num8 = num4 + num12;
                    g.DrawLine(pen8, num8 - num + mStartPoint.X, 0F + mStartPoint.Y, num8 - num + mStartPoint.X, height - num + mStartPoint.Y);
                    dateTime3 = dateTime6;
                    dateTime6 = GanttUnit.AddUnit(dateTime3, this.mTimescale.TopTier.Units, this.mTimescale.TopTier.Count);
                }
                i++;
            }
        }

        private void DrawProgressLinesReferences(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, int mUnitSize, SizeF AreaSize, SortedList Dates)
        {
            float num = ((xZoom / 100F) < 1F) ? ((float)xZoom / 100F) : 1F;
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
            float mStep = GanttUnit.GetStep(this.mTimescale, this.mDatePattern, this.mTimescale.BottomTier.Units, this.mTimescale.Size, this.mTimescale.BottomTier.Count, this.mTimescale.BottomTier.Units == this.mTimescale.MiddleTier.Units && this.mTimescale.BottomTier.Count == this.mTimescale.MiddleTier.Count, xZoom);
            foreach (object obj in Dates.Values)
            {
                ProgressLineDataItem progressLineDataItem = (ProgressLineDataItem)obj;
                long num2 = (progressLineDataItem.Data.Ticks - mStartDate.Ticks + 864000000000L) / 864000000000L;
                if ((float)num2 < 0.0)
                {
                    progressLineDataItem.Visible = false;
                }
                else
                {
                    progressLineDataItem.Visible = true;
                    progressLineDataItem.Left = (float)num2 * mStep - 1.0f * num + mStartPoint.X;
                }
            }
        }

        private void DrawBack(Graphics g, PointF mStartPoint, DateTime mStartDate, bool DrawNW, int xZoom, SizeF AreaSize)
        {
            this.DrawBack(g, mStartPoint, mStartDate, DrawNW, xZoom, this.mUnitSize, AreaSize);
        }

        private void DrawBack(Graphics g, PointF mStartPoint, DateTime mStartDate, bool DrawNW, int xZoom, int mUnitSize, SizeF AreaSize)
        {
            float num = 0F;
            DateTime dateTime = mStartDate;
            DateTime dateTime2 = mStartDate;
            Color color = Color.Black;
            Color color2 = Color.White;
            float num2 = ((xZoom / 100F) < 1F) ? ((float)xZoom / 100F) : 1F;
            float width = AreaSize.Width;
            float height = AreaSize.Height;
            float unitSize = GanttUnit.GetUnitSize(this.mTimescale, this.mDatePattern, xZoom, mUnitSize != -1, mUnitSize);
            float num3 = width / unitSize + 1F;
            color = TimescaleDialog.GetColor(this.mTimescale.Color, this.mTimescale.ColorRGB);
            bool iosNW = Global.Platform == PlatformType.iOS;
            if (color.R == 247 && color.G == 247 && color.B == 247 && color.A == byte.MaxValue && iosNW)
            {
                color = Color.FromArgb(byte.MaxValue, 243, 243, 243);
            }
            HatchBrush hatchBrush = ScreenGantt.GetHatchBrush(this.mTimescale.Pattern, ref color, ref color2);
            MPXCalendar mpxcalendar = null;
            if (this.mTimescale != null && Global.app.mFile != null)
            {
                mpxcalendar = Global.app.mFile.getBaseCalendarByUniqueID(this.mTimescale.Calendar);
            }
            for (int i = 0; (float)i < num3; i++)
            {
                if (DrawNW && this.mTimescale.Draw < 2)
                {
                    dateTime = dateTime2;
                    dateTime2 = GanttUnit.AddUnit(dateTime, this.mTimescale.BottomTier.Units, this.mTimescale.BottomTier.Count);
                    if (mpxcalendar != null)
                    {
                        if (!mpxcalendar.isWorkingRange(dateTime, dateTime2))
                        {
                            g.FillRectangle(hatchBrush, new RectangleF(num - num2 + mStartPoint.X, 0F + mStartPoint.Y, unitSize + num2, height));
                        }
                    }
                    else if (dateTime.DayOfWeek == DayOfWeek.Saturday || dateTime.DayOfWeek == DayOfWeek.Sunday)
                    {
                        g.FillRectangle(hatchBrush, new RectangleF(num - num2 + mStartPoint.X, 0F + mStartPoint.Y, unitSize + num2, height));
                    }
                }
                num += unitSize;
            }
        }
    }
}
