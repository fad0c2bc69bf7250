using System;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.PseudoDrawing;

namespace AlveTra.Common
{
    public partial class DrawTask
    {
        public static Size GetMinMax(Task task, Graphics g, MPPFile mFile, string mView, SizeF mSize, int mDatePattern, Lang mLang, float mUnitSize)
        {
            // Width holds the lowest unit index and Height the highest, so every result covers at
            // least -1 to 1. A null task gets this range back unchanged.
            Size mLines = new Size(-1, 1);
            if(task.IsNull)
            {
                return mLines;
            }
            double mLeft = 0;
            double mRight = 0;
            
            ArrayList BarStyles = mFile.Views[mView].BarStyles;
            var TextStyles = mFile.Views[mView].TextStyles;
            // Looked up by view name; null means the task has no per-view format, and the style's
            // own label fields are then used.
            Format format = (Format)task.Styles[mView];

            if (mFile.Views[mView].ScreenType == ScreenTypes.Gantt)
            {
                string sLeft;
                string sRight;
                string sTop;
                string sBottom;
                foreach (BarStyleGanttChart mLoop in BarStyles)
                {
                    if (Task.CheckStyleGantt(task, mLoop.Style_ShowForTasks, mLoop.Style_HideForTasks))
                    {
                        BarStyleGanttChartEx ex = null;
                        if (format != null && format.HasBarStyles)
                        {
                            foreach (BarStyleGanttChartEx mLoopEx in format.BarStyles)
                            {
                                // A null entry in the task's extended styles stops measuring with
                                // an exception rather than being skipped.
                                if(mLoopEx == null)
                                {
                                    throw new Exception("mLoop is null");
                                }
                                if (mLoopEx.Bar_Type == mLoop.Bar_Type)
                                {
                                    ex = mLoopEx;
                                    break;
                                }
                            }
                        }
                        // SetDrawStartFinish fills mLeft and mRight through ref for this style's
                        // From/To pair. Only styles for which it returns true add to the range.
                        // Here deadlines are always included.
                        if (Task.SetDrawStartFinish(task, ref mLeft, ref mRight, mLoop.Style_From, mLoop.Style_To, mSize.Width, true))
                        {
                            sLeft = "";
                            sRight = "";

                            TextStyle left = TextStyles[8];
                            TextStyle right = TextStyles[12];
                            TextStyle top = TextStyles[9];
                            TextStyle bottom = TextStyles[10];
                            TextStyle inside = TextStyles[11];

                            if (ex != null)
                            {
                                sLeft = task.GetTaskFieldText(ex.Bar_Left, mDatePattern, mLang);
                                sRight = task.GetTaskFieldText(ex.Bar_Right, mDatePattern, mLang);
                                sTop = task.GetTaskFieldText(ex.Bar_Top, mDatePattern, mLang);
                                sBottom = task.GetTaskFieldText(ex.Bar_Bottom, mDatePattern, mLang);
                            }
                            else
                            {
                                sLeft = task.GetTaskFieldText(mLoop.Bar_Left, mDatePattern, mLang);
                                sRight = task.GetTaskFieldText(mLoop.Bar_Right, mDatePattern, mLang);
                                sTop = task.GetTaskFieldText(mLoop.Bar_Top, mDatePattern, mLang);
                                sBottom = task.GetTaskFieldText(mLoop.Bar_Bottom, mDatePattern, mLang);
                            }

                            int i = 0;
                            if (sLeft != "")
                            {
                                // The pixel width of the left label plus 15 of padding; an empty
                                // label adds nothing.
                                i = (int)(g.MeasureString(sLeft, ConvertMPP.Font(left.CellFont)).Width);
                                i += 15;
                            }
                            // Example: mLeft 10, label span 55, mUnitSize 20 gives (int)(-45/20) =
                            // -2, then -3. That is below -1, so Width becomes -3. A bar starting
                            // at 100 gives 1 instead and leaves Width alone.
                            int j = (int)((mLeft - i) / mUnitSize) - 1;
                            if (j < mLines.Width) { mLines.Width = j; }

                            i = 0;
                            if (sRight != "")
                            {
                                i = (int)(g.MeasureString(sRight, ConvertMPP.Font(top.CellFont)).Width);
                                i += 10;
                            }
                            // Example: mRight 200, right label span 40, mUnitSize 20 gives 12 + 1
                            // = 13, which raises Height to 13 if it is larger.
                            j = (int)((mRight + i) / mUnitSize) + 1;
                            if (j > mLines.Height) { mLines.Height = j; }

                        }
                    }
                }
            }
            return mLines;

        }

        public static bool GetTaskStartPoint(Task task, MPPFile mFile, ViewData mView, float mWidth, PointF mOffset, int mRow, float mUnitSize, Point Zoom, out PointF mOffsetRet)
        {
            bool Ret = false;
            mOffsetRet = new PointF();
            foreach (BarStyleGanttChart mLoop in mView.BarStyles)
            {
                if (mLoop.Style_Row == mRow
                    && Task.CheckStyleGantt(task, mLoop.Style_ShowForTasks, mLoop.Style_HideForTasks)
                    && mLoop.Style_From == (int)BarFromTo.Bar_Start)
                {
                    if (mLoop.Style_To == 35 || mLoop.Style_To == 36)
                    {
                        // A collapsed summary task in a layout that both always rolls up and hides
                        // rollups yields no point for this style, and the loop goes on to the next
                        // style.
                        if (mView.GLayout.AlwaysRollup && mView.GLayout.HideRollup && task.Summary.Bool && task.Collapsed)
                        { }
                        else
                        {
                            double d;
                            if (task.Milestone.Bool)
                            {
                                d = 0;
                            }
                            else
                            {
                                // A milestone starts right at the offset; other tasks are shifted
                                // by their progress-line start fraction scaled by mWidth.
                                d = task.ProgressLineStart.MetricStart(mView.ProgressLines.ProgressLinesRelationTo.Value) * mWidth;
                            }
                            if (mView.GLayout.RoundBars)
                            {
                                if (mView.Timescale.BottomTier.Units >= TimescaleUnits.Hours)
                                {
                                    if (task.Start.Date.Hour == mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour)
                                    {
                                        if (task.Start.Date.Minute == mFile.DateTimeSettings.DefaultStartTimeAsDate.Minute)
                                        {
                                            d = (d / mUnitSize) * mUnitSize;
                                        }
                                    }
                                }
                            }
                            mOffsetRet.X = mOffset.X + (float)d;
                            // Y is the vertical middle of the bar. Example: BarHeight 12 at Zoom.Y
                            // 150 gives 18 pixels, so the offset is 9.
                            mOffsetRet.Y = mOffset.Y + ((mView.GLayout.BarHeight * Zoom.Y / 100f) / 2f);
                            Ret = true;
                            // Only the first matching style is used.
                            break;
                        }
                    }
                }
            }
            return Ret;
        }

        public static void DrawBar(Task task, Graphics g, MPPFile mFile, bool isPrinting, ViewData mView, SizeF mSize, PointF mOffset, int mDatePattern, int mRow, bool mShowDeadline, float mUnitSize, bool mDrawText, Point zoom)
        {
            // The flat variant passes false for the 3D flag.
            DrawBar(task, g, mFile, isPrinting, mView, mSize, mOffset, mDatePattern, mRow, mShowDeadline, mUnitSize, mDrawText, false, zoom);
        }

        public static void DrawBar3D(Task task, Graphics g, MPPFile mFile, bool isPrinting, ViewData mView, SizeF mSize, PointF mOffset, int mDatePattern, int mRow, bool mShowDeadline, float mUnitSize, bool mDrawText, Point zoom)
        {
            // Same arguments as DrawBar, but the 3D flag is true.
            DrawBar(task, g, mFile, isPrinting, mView, mSize, mOffset, mDatePattern, mRow, mShowDeadline, mUnitSize, mDrawText, true, zoom);
        }

        public static void ComputeBarTextLengthND(Task task, MPPFile mFile, Graphics g, SizeF mSize, int mDatePattern, string mView, Lang mLang, Point Zoom)
        {
            // Same as ComputeBarTextLength except that deadlines are left out when bar ends are
            // found.
            DrawTask.ComputeBarTextLength(task, mFile, g, mSize, mDatePattern, mView, false, mLang, Zoom, null);
        }

        public static void ComputeBarTextLength(Task task, MPPFile mFile, Graphics g, SizeF mSize, int mDatePattern, string mView, Lang mLang, Point Zoom)
        {
            // Includes deadlines and lets the main overload choose the font.
            DrawTask.ComputeBarTextLength(task, mFile, g, mSize, mDatePattern, mView, true, mLang, Zoom, null);
        }

        /// <summary>
        /// The result is cached on the task: it is measured only while either length is still -1.
        /// Each accepted style can only raise the stored values, because every result goes through
        /// Math.Max. A font passed in is used for all four labels; otherwise each label uses its
        /// text style's cell font.
        /// </summary>
        public static void ComputeBarTextLength(Task task, MPPFile mFile, Graphics g, SizeF mSize, int mDatePattern, string mView, bool mShowDeadline, Lang mLang, Point Zoom, Font font)
        {
            if (task.LeftBarTextLength != -1 && task.RightBarTextLength != -1)
            {
                return;
            }
            try
            {
                ArrayList BarStyles = mFile.Views[mView].BarStyles;
                var TextStyles = mFile.Views[mView].TextStyles;
                Format format = (Format)task.Styles[mView];
                double mLeft = 0;
                double mRight = 0;
                foreach (BarStyleGanttChart mLoop in BarStyles)
                {
                    if (Task.CheckStyleGantt(task, mLoop.Style_ShowForTasks, mLoop.Style_HideForTasks))
                    {
                        BarStyleGanttChartEx ex = null;
                        if (format != null && format.HasBarStyles)
                        {
                            foreach (BarStyleGanttChartEx mLoopEx in format.BarStyles)
                            {
                                if (mLoopEx.Bar_Type == mLoop.Bar_Type)
                                {
                                    ex = mLoopEx;
                                    break;
                                }
                            }
                        }
                        // Any failure in finding the bar ends, reading fields or measuring text is
                        // rethrown with a "SetDrawStartFinish: " prefix. The outer handler adds
                        // "Task.ComputeBarTextLength: ", so only the message text is kept.
                        try
                        {
                            if (Task.SetDrawStartFinish(task, ref mLeft, ref mRight, mLoop.Style_From, mLoop.Style_To, mSize.Width, mShowDeadline))
                            {
                                string sLeft = "";
                                string sRight = "";
                                string sTop = "";
                                string sBottom = "";

                                TextStyle left = TextStyles[8];
                                TextStyle right = TextStyles[9];
                                TextStyle top = TextStyles[10];
                                TextStyle bottom = TextStyles[11];
                                if (ex != null)
                                {
                                    sLeft = task.GetTaskFieldText(ex.Bar_Left, mDatePattern, mLang);
                                    sRight = task.GetTaskFieldText(ex.Bar_Right, mDatePattern, mLang);
                                    sTop = task.GetTaskFieldText(ex.Bar_Top, mDatePattern, mLang);
                                    sBottom = task.GetTaskFieldText(ex.Bar_Bottom, mDatePattern, mLang);
                                }
                                else
                                {
                                    sLeft = task.GetTaskFieldText(mLoop.Bar_Left, mDatePattern, mLang);
                                    sRight = task.GetTaskFieldText(mLoop.Bar_Right, mDatePattern, mLang);
                                    sTop = task.GetTaskFieldText(mLoop.Bar_Top, mDatePattern, mLang);
                                    sBottom = task.GetTaskFieldText(mLoop.Bar_Bottom, mDatePattern, mLang);
                                }
                                // When no font is given and rows are taller or shorter than the
                                // view's minimum, the left style's font is scaled by the height
                                // ratio. Example: 8pt at height 30 against a minimum of 20 gives
                                // 12pt. The font variable is reassigned, so this scaled font is
                                // then reused for every label and later style.
                                if (font == null && mSize.Height != mFile.Views[mView].MinRowHeight)
                                {
                                    font = new Font(left.CellFont.Name, left.CellFont.Size * mSize.Height / mFile.Views[mView].MinRowHeight, ConvertMPP.FontStyle(left.CellFont.Style), GraphicsUnit.Point);
                                }
                                // The bar width in pixels. Top and bottom labels are centred on
                                // the bar, so only half of their excess width spills to each side.
                                int i = (int)(mRight - mLeft);
                                var l0 = (1.03 * g.MeasureString(sTop, font == null ? ConvertMPP.Font(top.CellFont) : font).Width);
                                int j = 2 + (int)l0;
                                var l1 = (1.03 * g.MeasureString(sBottom, font == null ? ConvertMPP.Font(bottom.CellFont) : font).Width);
                                int mBottom = 2 + (int)l1;
                                // Example: bar 40 wide, top text 58 wide gives 1.03 × 58 = 59.74,
                                // so j = 61 and k = (61 − 40) / 2 = 10. The result is negative
                                // when the label fits within the bar.
                                int k = (j - i) / 2;
                                mBottom = (mBottom - i) / 2;
                                int mTopBottom = Math.Max(k, mBottom);
                                var l2 = 1.03 * g.MeasureString(sLeft, font == null ? ConvertMPP.Font(left.CellFont) : font).Width;
                                // Each side is at least the top/bottom spill and at least the
                                // padded left label width, scaled by 3% plus 2. A stored -1 is
                                // replaced by any value from 0 up.
                                task.LeftBarTextLength = Math.Max(task.LeftBarTextLength, Math.Max(mTopBottom, 2 + (int)l2));
                                var l3 = 1.03 * g.MeasureString(sRight, font == null ? ConvertMPP.Font(right.CellFont) : font).Width;
                                task.RightBarTextLength = Math.Max(task.RightBarTextLength, Math.Max(mTopBottom, 2 + (int)l3));
                                if (task.TotalSlack.Duration < 0)
                                {
                                    // Negative total slack widens the left margin by |slack| times
                                    // mSize.Width. The slack is cast to int first, so -2.5 counts
                                    // as 2 widths.
                                    task.LeftBarTextLength = Math.Max(task.LeftBarTextLength, ((int)task.TotalSlack.Duration * -1) * (int)mSize.Width);
                                }
                                else
                                {
                                    // Zero or positive total slack widens the right margin in the
                                    // same way. Free slack above zero can raise it further.
                                    task.RightBarTextLength = Math.Max(task.RightBarTextLength, ((int)task.TotalSlack.Duration) * (int)mSize.Width);
                                }
                                if (task.FreeSlack != null && task.FreeSlack.Duration > 0)
                                {
                                    task.RightBarTextLength = Math.Max(task.RightBarTextLength, ((int)task.FreeSlack.Duration) * (int)mSize.Width);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            throw new Exception("SetDrawStartFinish: " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Task.ComputeBarTextLength: " + e.Message);
            }
            // Only the right margin is capped, at 300; the left margin can grow without limit.
            if (task.RightBarTextLength > 300) { task.RightBarTextLength = 300; }
        }
    }
}
