/*
 * Draws the three-tier timescale header (top, middle and bottom rows of date labels) of a Gantt
 * chart onto a Graphics surface, and records each drawn segment's pixel range and date text for
 * tooltips. The public Draw and Print overloads all funnel into one private Draw. That method
 * aligns each tier's first segment to the visible start date, then walks bottom-tier cells across
 * the clip width. Along the way it closes top and middle segments whenever their end dates fall
 * inside the next bottom cell. The parallel tip lists filled during drawing are the shared state
 * read by GetTipPoint, which maps a mouse position to a segment index and tier row, and by
 * GetTipText, which turns that pair into text, so a draw must run before tips return anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using AlveTra.Common;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;

namespace AlveTra
{
    namespace Gantt_Chart
    {
        /// <summary>
        /// Draws a DrawHeader Component of a GanttChart.
        /// </summary>
        public class DrawHeader : DrawHeadBack
        {
            /// <summary>
            /// Origin passed to the private Draw by both screen overloads; Print callers supply
            /// their own start point instead.
            /// </summary>
            public PointF mDrawPoint = new PointF(0, 0);
            /// <summary>
            /// Tooltip text per drawn segment for the bottom, middle and top tiers; each index
            /// lines up with the same index in the matching point list below.
            /// </summary>
            List<string> mBTipText;
            List<string> mMTipText;
            List<string> mTTipText;
            /// <summary>
            /// Each PointF here is a horizontal range, not a position: X holds the segment's left
            /// pixel and Y its right pixel, relative to the header's left edge without
            /// mStartPoint.X added.
            /// </summary>
            List<PointF> mBTipPoint;
            List<PointF> mMTipPoint;
            List<PointF> mTTipPoint;

            /// <summary>
            /// Construct DrawHeader object where the ViewData, Timescale, EarliestStart, ProjectFinish and MPPDatePattern are the information that build up the headder.
            /// </summary>
            /// <param name="_View"></param>
            /// <param name="_Timescale"></param>
            /// <param name="_EarliestStart"></param>
            /// <param name="_ProjectFinish"></param>
            /// <param name="_DatePattern"></param>
            public DrawHeader(ViewData _View, Timescale _Timescale, DateTime _Start, DateTime _EarliestStart, DateTime _ProjectFinish, MPPDatePattern _DatePattern, Panel _Panel, float _Heigth)
                : base(_View, _Timescale, _Start, _EarliestStart, _ProjectFinish, _DatePattern, _Panel, _Heigth)
            {
                // All six lists start empty, so GetTipPoint and GetTipText find no match (index
                // -1, empty text) until Draw has run once.
                mBTipText = new List<string>();
                mBTipPoint = new List<PointF>();
                mMTipText = new List<string>();
                mMTipPoint = new List<PointF>();
                mTTipText = new List<string>();
                mTTipPoint = new List<PointF>();
            }

            /// <summary>
            /// exposing the draw base 
            /// </summary>
            /// <param name="g"></param>
            /// <param name="DrawNW"></param>
            public override void Draw(Graphics g, bool DrawNW)
            {
                // Screen drawing uses 100% zoom on both axes and a tier height of 17, the same 17
                // that GetTipPoint divides the mouse Y by to pick a tier row.
                Draw(g, mDrawPoint, mStart, DrawNW, 100, 100, 17f, mUnitSize);
            }

            /// <summary>
            /// The mUnitSize parameter hides the inherited field of the same name; -1 makes the
            /// private Draw pass false as GetUnitSize's flag, and any other value passes true.
            /// </summary>
            public void Draw(Graphics g, bool DrawNW, int mUnitSize)
            {
                Draw(g, mDrawPoint, mStart, DrawNW, 100, 100, 17f, mUnitSize, false);
            }

            /// <summary>
            /// Exposing the print method 
            /// </summary>
            /// <param name="g"></param>
            /// <param name="mStartPoint"></param>
            /// <param name="mStartDate"></param>
            /// <param name="xZoom"></param>
            /// <param name="yZoom"></param>
            /// <param name="mTierHeight"></param>
            public void Print(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, int yZoom, float mTierHeight, bool isTimescale = false)
            {
                // Forwards the inherited mUnitSize field as the unit size.
                Print(g, mStartPoint, mStartDate, xZoom, yZoom, mTierHeight, mUnitSize, isTimescale);
            }

            /// <summary>
            /// Exposing the print method 
            /// </summary>
            /// <param name="g"></param>
            /// <param name="mStartPoint"></param>
            /// <param name="mStartDate"></param>
            /// <param name="xZoom"></param>
            /// <param name="yZoom"></param>
            /// <param name="mTierHeight"></param>
            /// <param name="mUnitSize"></param>
            public void Print(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, int yZoom, float mTierHeight, int mUnitSize, bool isTimescale = false)
            {
                // Turns off the white clear before drawing so a print page keeps what is already
                // on it; nothing in this class sets mClear back to true, so later screen draws
                // also skip the clear.
                mClear = false;
                Draw(g, mStartPoint, mStartDate, true, xZoom, yZoom, mTierHeight, mUnitSize, isTimescale);
            }

            /// <summary>
            /// True when any of the three tiers shows one of the listed labels; callers then pass
            /// the project header's start date to GetTimescaleText in place of MEarliestStart,
            /// provided a file is loaded.
            /// </summary>
            bool ShouldUseProjectStartDate()
            {
                return (mTimescale.BottomTier.Label == 42) ||    //project start date
                        (mTimescale.BottomTier.Label == 69) ||   //enterprise project start date
                        (mTimescale.BottomTier.Label == 70) ||   //enterprise project finish date
                        (mTimescale.MiddleTier.Label == 42) ||   //project start date
                        (mTimescale.MiddleTier.Label == 69) ||   //enterprise project start date
                        (mTimescale.MiddleTier.Label == 70) ||   //enterprise project finish date
                        (mTimescale.TopTier.Label == 42) ||      //project start date
                        (mTimescale.TopTier.Label == 69) ||      //enterprise project start date
                        (mTimescale.TopTier.Label == 70);        //enterprise project finish date
            }

            /// <summary>
            /// Shared by every public overload; forPrinting only reaches the DrawString calls, and
            /// mStartPoint offsets every drawn coordinate while the recorded tip ranges stay
            /// unoffset.
            /// </summary>
            void Draw(Graphics g, PointF mStartPoint, DateTime mStartDate, bool DrawNW, int xZoom, int yZoom, float mTierHeight, int mUnitSize, bool forPrinting = false)
            {
                _ = Global.app.IsWindowSplit;
                // Zero is rejected outright; any other value below 10, negatives included, is
                // raised to 10, so GetUnitSize never sees an xZoom under 10.
                if (xZoom == 0)
                {
                    throw new Exception("DrawHeader.Draw: xZoom must be greater than zero.");
                }

                if (xZoom < 10)
                {
                    xZoom = 10;
                }
                // a is yZoom/100 capped at 1 and serves as pen width and text inset: yZoom 50
                // gives 0.5, yZoom 150 gives 1.
                float a = yZoom / 100f < 1 ? yZoom / 100f : 1f;

                // Tip lists are rebuilt on every draw so they describe only the most recent
                // output.
                mBTipText.Clear();
                mBTipPoint.Clear();
                mMTipText.Clear();
                mMTipPoint.Clear();
                mTTipText.Clear();
                mTTipPoint.Clear();

                //Create Fonts & Brushes from MPP as needed.						
                TextStyle mfs = GridControl.TextStyles.GetTierStyle(mView, 1);
                // Style 1 feeds the bottom tier (ft, br), style 2 the middle (ft2, br2) and style
                // 3 the top (ft3, br3), as the DrawString calls below show.
                FontStyle fs = FontStyle.Regular;
                if (mfs.Bold) fs |= FontStyle.Bold;
                if (mfs.Italic) fs |= FontStyle.Italic;
                if (mfs.Underline) fs |= FontStyle.Underline;

                TextStyle mfs2 = GridControl.TextStyles.GetTierStyle(mView, 2);
                FontStyle fs2 = FontStyle.Regular;
                if (mfs2.Bold) fs2 |= FontStyle.Bold;
                if (mfs2.Italic) fs2 |= FontStyle.Italic;
                if (mfs2.Underline) fs2 |= FontStyle.Underline;

                TextStyle mfs3 = GridControl.TextStyles.GetTierStyle(mView, 3);
                FontStyle fs3 = FontStyle.Regular;
                if (mfs3.Bold) fs3 |= FontStyle.Bold;
                if (mfs3.Italic) fs3 |= FontStyle.Italic;
                if (mfs3.Underline) fs3 |= FontStyle.Underline;

                // Each font size is capped at 8 points before zoom scaling: a 10 pt tier style at
                // yZoom 150 becomes 8 × 1.5 = 12 pt, while a 6 pt style becomes 9 pt.
                Font ft = new Font(mfs.FontName, (mfs.FontSize > 8f ? 8f : mfs.FontSize) * yZoom / 100f, fs, GraphicsUnit.Point);
                Font ft2 = new Font(mfs2.FontName, (mfs2.FontSize > 8f ? 8f : mfs2.FontSize) * yZoom / 100f, fs2, GraphicsUnit.Point);
                Font ft3 = new Font(mfs3.FontName, (mfs3.FontSize > 8f ? 8f : mfs3.FontSize) * yZoom / 100f, fs3, GraphicsUnit.Point);
                SolidBrush br = new SolidBrush(ConvertMPP.Color(mfs.CellColor));
                SolidBrush br2 = new SolidBrush(ConvertMPP.Color(mfs2.CellColor));
                SolidBrush br3 = new SolidBrush(ConvertMPP.Color(mfs3.CellColor));

                //Set working variables								
                DateTime SStart;
                DateTime SEnd;
                DateTime UMStart;
                DateTime UMEnd;
                DateTime UTStart;
                DateTime UTEnd;
                float x1;
                float x2;
                float TScaleSize;
                float BTScaleX1 = 0;
                float BMScaleX1 = 0;
                RectangleF RUMScale;
                RectangleF RUTScale;
                RectangleF RUBScale;
                StringFormat UMSFormat;
                StringFormat UTSFormat;
                StringFormat UBSFormat;
                float cX1;
                float cX2;
                string bottomTierText;
                string middleTierText;
                string topTierText;
                bool mTF = false;
                bool mMF = false;

                //Adjust for "Lock Top and Middle Tiers" option in .MPP timescales so that they redraw properly for Timescale Calendar buttons in Settings dialog
                if (mTimescale.Show == 1)
                { //AHA! Is set when "Lock Top and Middle Tiers" option is checked in .MPP timescales
                    // This writes into the shared Timescale object, so the bottom tier keeps the
                    // middle tier's units after the call returns.
                    mTimescale.BottomTier.Units = mTimescale.MiddleTier.Units;
                }

                //Set start date's Month --> mUnitSize = 2
                SStart = mStartDate;

                //Set Month --> mUnitSize = 2
                UMStart = GanttUnit.SetStartCount(
                    MEarliestStart,
                    mTimescale.MiddleTier.Units,
                    mTimescale.MiddleYearStartMonth,
                    mTimescale.WeekStart,
                    mTimescale.MiddleTier.Count
                    );

                //Set Year Year --> mUnitSize = 1
                UTStart = GanttUnit.SetStartCount(
                    MEarliestStart,
                    mTimescale.TopTier.Units,
                    mTimescale.TopYearStartMonth,
                    mTimescale.WeekStart,
                    mTimescale.TopTier.Count
                    );

                //Set Month count?
                int nCount = GanttUnit.UnitsDifCount(UMStart, SStart, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count);

                // Jumps the aligned middle start forward by the whole steps UnitsDifCount counted
                // between it and SStart.
                UMStart = GanttUnit.AddUnit(UMStart, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count * nCount);

                //A fix for when we get to early in the count
                while (UMStart.Ticks > SStart.Ticks)
                {
                    // Steps back one middle step at a time until the segment start is no later
                    // than SStart, so the first middle label begins at or left of the header's
                    // left edge.
                    UMStart = GanttUnit.AddUnit(UMStart, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count * -1);
                }

                // Same jump-then-step-back alignment for the top tier.
                nCount = GanttUnit.UnitsDifCount(UTStart, SStart, mTimescale.TopTier.Units, mTimescale.TopTier.Count);

                UTStart = GanttUnit.AddUnit(UTStart, mTimescale.TopTier.Units, mTimescale.TopTier.Count * nCount);

                //A fix for when we get to early in the count
                while (UTStart.Ticks > SStart.Ticks)
                {
                    UTStart = GanttUnit.AddUnit(UTStart, mTimescale.TopTier.Units, mTimescale.TopTier.Count * -1);
                }

                // Each tier's current segment end is its start plus one step of Count units;
                // during the loop these ends decide when the next segment begins.
                SEnd = GanttUnit.AddUnit(SStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
                UMEnd = GanttUnit.AddUnit(UMStart, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count);
                UTEnd = GanttUnit.AddUnit(UTStart, mTimescale.TopTier.Units, mTimescale.TopTier.Count);

                // mBSize is one bottom cell's pixel width; it divides the clip width below, hence
                // the zero check.
                float mBSize = GanttUnit.GetUnitSize(mTimescale, mDatePattern, xZoom, (mUnitSize == -1 ? false : true), mUnitSize);

                // pStart lies one bottom step before SStart; the length of that step in ticks
                // (mBTicks) is the scale for turning any tick span into pixels as span / mBTicks ×
                // mBSize.
                DateTime pStart = GanttUnit.AddUnit(SStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count * -1);

                double mBTicks = SStart.Ticks - pStart.Ticks;

                // Width from the start point to the clip's right edge plus one pixel; it bounds
                // both the cell count and the separator lines.
                var g_ClipWidth = g.ClipBounds.Right - mStartPoint.X + 1;

                if (mBSize == 0)
                {
                    throw new Exception("DrawHeader.Draw: mBSize is 0. Avoided divide by 0.");
                }

                // Number of bottom cells needed to cover the clip: a 600 px clip from X 0 with 30
                // px cells gives 601 / 30 + 1 ≈ 21.03, so the loop runs for i = 0 through 21,
                // which is 22 cells.
                float Num = (g_ClipWidth) / mBSize + 1;

                x2 = 0;	//Get set to the top left inside corner						
                x1 = 0; //Get set to the top left inside corner

                if (mBTicks == 0)
                {
                    throw new Exception("DrawHeader.Draw: mBTicks is 0. Avoided divide by 0.");
                }

                // Left pixel of the first middle and top segments, negative when they start before
                // SStart: with 30 px day cells, mBTicks is one day, and a middle segment starting
                // 3 days earlier gives 0 − 3 × 30 = −90. The int cast truncates to whole pixels.
                BMScaleX1 = x2 - (int)((SStart.Ticks - UMStart.Ticks) / mBTicks * mBSize);
                BTScaleX1 = x2 - (int)((SStart.Ticks - UTStart.Ticks) / mBTicks * mBSize);

                //Set the Rectangles to be used for bounding the Header Timescale Text						
                RUTScale = new RectangleF(0, mTimescale.TopTopTier * yZoom / 100f + a + mStartPoint.Y, 0, (mTierHeight - a));
                // Each tier rectangle takes its Y from the tier's top edge scaled by yZoom and
                // pushed down by a, and its X and Width per segment; Alignment is cast directly
                // from the tier's Align value using StringAlignment numbering, LineLimit lays out
                // only whole lines, and trimming cuts at a character.
                UTSFormat = new StringFormat();
                UTSFormat.Alignment = (StringAlignment)mTimescale.TopTier.Align;
                UTSFormat.FormatFlags = StringFormatFlags.LineLimit;
                UTSFormat.Trimming = StringTrimming.Character;

                RUMScale = new RectangleF(0, mTimescale.TopMiddleTier * yZoom / 100f + a + mStartPoint.Y, 0, (mTierHeight - a));
                UMSFormat = new StringFormat();
                UMSFormat.Alignment = (StringAlignment)mTimescale.MiddleTier.Align;
                UMSFormat.FormatFlags = StringFormatFlags.LineLimit;
                UMSFormat.Trimming = StringTrimming.Character;

                RUBScale = new RectangleF(0, mTimescale.TopBottomTier * yZoom / 100f + a + mStartPoint.Y, 0, (mTierHeight - a));
                UBSFormat = new StringFormat();
                UBSFormat.Alignment = (StringAlignment)mTimescale.BottomTier.Align;
                UBSFormat.FormatFlags = StringFormatFlags.LineLimit;
                UBSFormat.Trimming = StringTrimming.Character;

                // Skipped for Print calls, which set mClear to false first.
                if (mClear == true)
                    g.Clear(Color.White);

                // Gray pens are the fallback when no view is set; with a view, bp (vertical tick
                // lines) and bp2 (horizontal separators) come from the view's title gridline
                // settings and are a wide.
                Pen bp = new Pen(Color.Gray);
                if (mView != null)
                {
                    bp = DrawShape.ScreenGantt.GetPen(mView.GGridlines.TitleVertical.Color, mView.GGridlines.TitleVertical.Type, mView.GGridlines.ColorRGB);
                    bp.Width = a;
                }

                Pen bp2 = new Pen(Color.Gray);
                if (mView != null)
                {
                    bp2 = DrawShape.ScreenGantt.GetPen(mView.GGridlines.TitleHorizontal.Color, mView.GGridlines.TitleHorizontal.Type, mView.GGridlines.ColorRGB);
                    bp2.Width = a;
                }

                //draw scale(s)
                for (int i = 0; i < Num; i++)
                {
                    // Stops early once the next bottom boundary falls outside the file's allowed
                    // date range, so no label or tip is made for that cell.
                    if (SEnd < MPPFile.MinAllowedDate || SEnd > MPPFile.MaxAllowedDate)
                        break;
                    // x2 and x1 are the left and right pixels of the current bottom cell; starting
                    // from 0, they advance by mBSize on each pass.
                    x2 = x1;
                    x1 = x2 + mBSize;

                    //draw the Bottom Scale						
                    RUBScale.X = x2 + 2 * a + mStartPoint.X;
                    // Text is inset 2a on each side: with mBSize 30 and a 1, a cell at x2 0 gets
                    // text from X 2 with width 26.
                    RUBScale.Width = x1 - x2 - 4 * a;
                    bottomTierText = mDatePattern.GetTimescaleText(mTimescale.BottomTier.Label, SStart,
                        (this.ShouldUseProjectStartDate() && Global.app.mFile != null) ? Global.app.mFile.ProjectHeader.StartDate : MEarliestStart, mProjectFinish);

                    if (mTimescale.BottomTier.TickLines == true && mTimescale.ShowBottomTier == true)
                    {
                        // Tick line at the cell's right edge, drawn a to the left so it sits
                        // inside the cell, spanning the bottom tier's top to bottom edge.
                        g.DrawLine(bp, x1 - a + mStartPoint.X, (mTimescale.TopBottomTier * yZoom / 100f) + mStartPoint.Y,
                            x1 - a + mStartPoint.X, (mTimescale.BottomBottomTier * yZoom / 100f) - a + mStartPoint.Y);
                    }

                    if (mTimescale.ShowBottomTier == true)
                    {
                        // On these two platforms the rectangle is shifted left by a and
                        // forPrinting is passed; elsewhere the bottom tier always passes false.
                        if (Global.Platform == Platform.WindowsPhone || Global.Platform == Platform.IOS)
                        {
                            g.DrawString(bottomTierText, ft, br, new RectangleF(RUBScale.X - a, RUBScale.Y, RUBScale.Width, RUBScale.Height), UBSFormat, 0, forPrinting);
                        } else
                        {
                            g.DrawString(bottomTierText, ft, br, RUBScale, UBSFormat, 0, false);
                        }
                    }
                    // Bottom tip range covers x2 to x1 − a, and its text is the cell's start date
                    // in short date form.
                    mBTipPoint.Add(new PointF(x2, x1 - a));
                    mBTipText.Add(SStart.ToString("d"));

                    // SStart now equals the previous SEnd, the date at pixel x1, the right edge
                    // just drawn.
                    SStart = SEnd;
                    SEnd = GanttUnit.AddUnit(SStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);

                    // A top segment closes when its end falls before the end of the next bottom
                    // cell, and its right edge is x1 plus UTEnd's offset from SStart. UTEnd equal
                    // to SStart gives TScaleSize 0 and an edge at x1, while half a cell later
                    // gives mBSize/2, truncated. At most one top boundary is handled per pass.
                    if (UTEnd.Ticks < SEnd.Ticks)
                    {
                        TScaleSize = (int)((UTEnd.Ticks - SStart.Ticks) / mBTicks * mBSize);

                        // cX1 keeps the previous boundary so the segment spans from cX1 to the new
                        // BTScaleX1.
                        cX1 = BTScaleX1;
                        BTScaleX1 = x1 + TScaleSize;

                        //Draw the Top Scale						
                        RUTScale.X = cX1 + 2 * a + mStartPoint.X;
                        RUTScale.Width = BTScaleX1 - cX1 - 4 * a;

                        topTierText = mDatePattern.GetTimescaleText(mTimescale.TopTier.Label, UTStart,
                            (this.ShouldUseProjectStartDate() && Global.app.mFile != null) ? Global.app.mFile.ProjectHeader.StartDate : MEarliestStart, mProjectFinish);

                        if (mTimescale.TopTier.TickLines == true && mTimescale.ShowTopTier == true)
                        {
                            g.DrawLine(bp, BTScaleX1 - a + mStartPoint.X, (mTimescale.TopTopTier * yZoom / 100f) + mStartPoint.Y,
                                BTScaleX1 - a + mStartPoint.X, (mTimescale.BottomTopTier * yZoom / 100f) - a + mStartPoint.Y);
                        }
                        if (mTimescale.ShowTopTier)
                        {
                            g.DrawString(topTierText, ft3, br3, RUTScale, UTSFormat, 0, forPrinting);
                        }
                        mTTipPoint.Add(new PointF(cX1, BTScaleX1 - a));
                        // Top tip text is the segment's start and end dates in short date form.
                        mTTipText.Add(UTStart.ToString("d") + " - " + UTEnd.ToString("d"));

                        // Moves on to the next top segment.
                        UTStart = UTEnd;
                        UTEnd = GanttUnit.AddUnit(UTStart, mTimescale.TopTier.Units, mTimescale.TopTier.Count);
                        // mTF ends up true only if the last top boundary closed on the final pass,
                        // when i + 1 equals the float Num; otherwise the block after the loop
                        // draws the segment still open.
                        mTF = Num == i + 1;
                    }

                    // Middle segments close by the same rule as top ones, using UMEnd, cX2 and
                    // BMScaleX1.
                    if (UMEnd.Ticks < SEnd.Ticks)
                    {
                        TScaleSize = (int)((UMEnd.Ticks - SStart.Ticks) / mBTicks * mBSize);
                        cX2 = BMScaleX1;
                        BMScaleX1 = x1 + TScaleSize;

                        //Draw the Middle Scale						
                        RUMScale.X = cX2 + 2 * a + mStartPoint.X;
                        RUMScale.Width = BMScaleX1 - cX2 - 4 * a;

                        middleTierText = mDatePattern.GetTimescaleText(mTimescale.MiddleTier.Label, UMStart,
                         (ShouldUseProjectStartDate() && Global.app.mFile != null) ? Global.app.mFile.ProjectHeader.StartDate : MEarliestStart, mProjectFinish);

                        if (mTimescale.MiddleTier.TickLines == true && mTimescale.ShowMiddleTier == true)
                        {
                            g.DrawLine(bp, BMScaleX1 - a + mStartPoint.X, (mTimescale.TopMiddleTier * yZoom / 100f) + mStartPoint.Y,
                                BMScaleX1 - a + mStartPoint.X, (mTimescale.BottomMiddleTier * yZoom / 100f) - a + mStartPoint.Y);
                        }

                        if (mTimescale.ShowMiddleTier == true)
                        {
                            g.DrawString(middleTierText, ft2, br2, RUMScale, UMSFormat, 0, forPrinting);
                        }

                        mMTipPoint.Add(new PointF(cX2, BMScaleX1 - a));
                        mMTipText.Add(UMStart.ToString("d") + " - " + UMEnd.ToString("d"));

                        UMStart = UMEnd;
                        UMEnd = GanttUnit.AddUnit(UMStart, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count);
                        mMF = Num == i + 1;
                    }
                }

                // Draws the top segment still open after the loop, from the last boundary to the
                // pixel its end date maps to, which may lie past the clip; its tick line uses
                // Pens.Gray and runs from the start point's Y down mTierHeight − a.
                if (mTF == false)
                {
                    TScaleSize = (int)((UTEnd.Ticks - SStart.Ticks) / mBTicks * mBSize);

                    cX1 = BTScaleX1;
                    BTScaleX1 = x1 + TScaleSize;

                    //Draw the Top Scale						
                    RUTScale.X = cX1 + 2 * a + mStartPoint.X;
                    RUTScale.Width = BTScaleX1 - cX1 - 4 * a;

                    topTierText = mDatePattern.GetTimescaleText(mTimescale.TopTier.Label, UTStart,
                        (ShouldUseProjectStartDate() && Global.app.mFile != null) ? Global.app.mFile.ProjectHeader.StartDate : MEarliestStart, mProjectFinish);

                    if (mTimescale.TopTier.TickLines == true && mTimescale.ShowTopTier == true)
                    {
                        g.DrawLine(Pens.Gray, BTScaleX1 - a + mStartPoint.X, 0 + mStartPoint.Y,
                            BTScaleX1 - a + mStartPoint.X, mTierHeight - a + mStartPoint.Y);
                    }
                    if (mTimescale.ShowTopTier)
                    {
                        g.DrawString(topTierText, ft3, br3, RUTScale, UTSFormat, 0, forPrinting);
                    }
                    mTTipPoint.Add(new PointF(cX1, BTScaleX1 - a));
                    mTTipText.Add(UTStart.ToString("d") + " - " + UTEnd.ToString("d"));
                }

                // Same closing step for the open middle segment; its label always uses
                // MEarliestStart as the reference date, with no ShouldUseProjectStartDate check.
                if (mMF == false)
                {
                    TScaleSize = (int)((UMEnd.Ticks - SStart.Ticks) / mBTicks * mBSize);
                    cX2 = BMScaleX1;
                    BMScaleX1 = x1 + TScaleSize;

                    //Draw the Middle Scale						
                    RUMScale.X = cX2 + 2 * a + mStartPoint.X;
                    RUMScale.Width = BMScaleX1 - cX2 - 4 * a;

                    middleTierText = mDatePattern.GetTimescaleText(mTimescale.MiddleTier.Label, UMStart, MEarliestStart, mProjectFinish);

                    if (mTimescale.MiddleTier.TickLines == true && mTimescale.ShowMiddleTier == true)
                    {
                        g.DrawLine(Pens.Gray, BMScaleX1 - a + mStartPoint.X, 0 + mStartPoint.Y,
                            BMScaleX1 - a + mStartPoint.X, mTierHeight - a + mStartPoint.Y);
                    }
                    if (mTimescale.ShowMiddleTier == true)
                    {
                        g.DrawString(middleTierText, ft2, br2, RUMScale, UMSFormat, 0, forPrinting);
                    }
                    mMTipPoint.Add(new PointF(cX2, BMScaleX1 - a));
                    mMTipText.Add(UMStart.ToString("d") + " - " + UMEnd.ToString("d"));
                }

                //Draw the Scales Lines						
                if (mTimescale.ScaleSeparator == true)
                {
                    // Horizontal separators run across the clip width at each shown tier's top and
                    // bottom edges, raised by a.
                    if (mTimescale.ShowTopTier)
                    {
                        g.DrawLine(bp2, 0 + mStartPoint.X, (mTimescale.TopTopTier * yZoom / 100f) - a + mStartPoint.Y,
                            (g_ClipWidth - a + mStartPoint.X), (mTimescale.TopTopTier * yZoom / 100f) - a + mStartPoint.Y);
                        g.DrawLine(bp2, 0 + mStartPoint.X, (mTimescale.BottomTopTier * yZoom / 100f) - a + mStartPoint.Y,
                            (g_ClipWidth - a + mStartPoint.X), (mTimescale.BottomTopTier * yZoom / 100f) - a + mStartPoint.Y);
                    }

                    if (mTimescale.ShowMiddleTier == true)
                    {
                        // Middle-tier edges are drawn only when the middle tier is the sole tier
                        // shown.
                        if (mTimescale.ShowTopTier == false && mTimescale.ShowBottomTier == false)
                        {
                            g.DrawLine(bp2, 0 + mStartPoint.X, (mTimescale.TopMiddleTier * yZoom / 100f) - a + mStartPoint.Y,
                                (g_ClipWidth - a + mStartPoint.X), (mTimescale.TopMiddleTier * yZoom / 100f) - a + mStartPoint.Y);
                            g.DrawLine(bp2, 0 + mStartPoint.X, (mTimescale.BottomMiddleTier * yZoom / 100f) - a + mStartPoint.Y,
                                (g_ClipWidth - a + mStartPoint.X), (mTimescale.BottomMiddleTier * yZoom / 100f) - a + mStartPoint.Y);
                        }
                    }

                    if (mTimescale.ShowBottomTier == true)
                        g.DrawLine(bp2, 0 + mStartPoint.X, (mTimescale.BottomBottomTier * yZoom / 100f) - a + mStartPoint.Y,
                            (g_ClipWidth - a + mStartPoint.X), (mTimescale.BottomBottomTier * yZoom / 100f) - a + mStartPoint.Y);
                }
            }

            /// <summary>
            /// Used to retrieve the necessary tip text
            /// </summary>
            /// <param name="mTip"></param>
            /// <returns></returns>
            public override string GetTipText(PointF mTip)
            {
                // mTip comes from GetTipPoint: Y picks the tier row (0 top, 1 middle, 2 bottom)
                // and X the segment index. An index of −1 or one outside the list, or any other
                // row, yields an empty string.
                string Text = "";

                if (mTip.Y == 1 && mTip.X >= 0 && mTip.X < mMTipText.Count)
                {
                    Text = mMTipText[(int)mTip.X];
                }

                if (mTip.Y == 2 && mTip.X >= 0 && mTip.X < mBTipText.Count)
                {
                    Text = mBTipText[(int)mTip.X];
                }

                if (mTip.Y == 0 && mTip.X >= 0 && mTip.X < mTTipText.Count)
                {
                    Text = mTTipText[(int)mTip.X];
                }

                return Text;
            }

            /// <summary>
            /// Retrieves the position of the mouse in a point form
            /// </summary>
            /// <param name="mX"></param>
            /// <param name="mY"></param>
            /// <returns></returns>
            public override PointF GetTipPoint(int mX, int mY)
            {
                // The result starts as (−1, −1), meaning no segment was found.
                PointF mTTPoint = new PointF(-1, -1);
                int Count;
                // Integer division by 17 turns the mouse Y into a row, so Y 20 gives row 1. A
                // hidden top tier shifts every row down by one and a hidden middle tier by one
                // more, so with the top hidden, Y 20 maps to row 2, the bottom tier.
                mTTPoint.Y = mY / 17;
                if (mTimescale.ShowTopTier == false) mTTPoint.Y = mTTPoint.Y + 1;
                if (mTimescale.ShowMiddleTier == false) mTTPoint.Y = mTTPoint.Y + 1;

                // Each row scans its own range list, comparing mouse X to ranges stored without
                // mStartPoint.X; because the loop never stops early, the last matching range wins
                // when ranges overlap.
                Count = -1;
                if (mTTPoint.Y == 0)
                {
                    foreach (PointF mDPoint in mTTipPoint)
                    {
                        Count++;
                        if (mX >= mDPoint.X && mX <= mDPoint.Y)
                        {
                            mTTPoint.X = Count;
                        }
                    }
                }

                Count = -1;
                if (mTTPoint.Y == 1)
                {
                    foreach (PointF mDPoint in mMTipPoint)
                    {
                        Count++;
                        if (mX >= mDPoint.X && mX <= mDPoint.Y)
                        {
                            mTTPoint.X = Count;
                        }
                    }
                }

                Count = -1;
                if (mTTPoint.Y == 2)
                {
                    foreach (PointF mDPoint in mBTipPoint)
                    {
                        Count++;
                        if (mX >= mDPoint.X && mX <= mDPoint.Y)
                        {
                            mTTPoint.X = Count;
                        }
                    }
                }

                // X stays −1 if no range contains mX.
                return mTTPoint;
            }

        }
    }
}
