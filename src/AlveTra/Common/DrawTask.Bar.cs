/*
 * Draws one task's bar for one row of a view and records where it went. Timeline views take their
 * own branch, which draws the part of the task inside the view's dates and returns. Other views go
 * through the view's bar styles, which may snap bar ends to whole days. The Draw fields set on the
 * task (DrawStart, DrawFinish, DrawOffset, DrawHeight) are left for later users of the task's
 * position.
 */
using System;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;

namespace AlveTra.Common
{
    public partial class DrawTask
    {
        /// <summary>
        /// Draws one row of a task's Gantt bar: every bar style of the view for that row that applies to the task,
        /// in the view's order (later styles on top), with the texts around it. The bar its links attach to
        /// (from Start to Start or Finish) gives the task's DrawStart, DrawFinish, DrawOffset and DrawHeight.
        /// </summary>
        /// <param name="mSize">Width of a day and height of the bar.</param>
        /// <param name="mOffset">Where the bars' origin (midnight of the task's start day) is.</param>
        public static void DrawBar(Task task, Graphics g, MPPFile mFile, bool isPrinting, ViewData mView, SizeF mSize, PointF mOffset, int mDatePattern, int mRow, bool mShowDeadline, float mUnitSize, bool mDrawText, bool is3D, Point zoom)
        {
            // With no task or no view nothing is drawn, and the task's Draw fields keep their old
            // values.
            if (task.IsNull || mView == null)
            {
                return;
            }
            // The task's own formatting for this view; it may be null, and every later use checks
            // for that.
            Format format = (Format)task.Styles[mView.Name];
            if (mView.ScreenType == ScreenTypes.Timeline)
            {
                // The part of the task inside the view's dates; a milestone is a diamond with a callout. The task's own
                // whole-row style (colours kept as ARGB) overrides the view's timeline style.
                BarStyleTimeline style = (BarStyleTimeline)mView.BarStyles[0];
                TextStyleEx own;
                // Only a task that has its own text style for the Name column changes the timeline
                // style; otherwise the view's first bar style is used as it is.
                if (format != null && format.TextStyles.TryGetValue((int)GridColumnFields.Name, out own))
                {
                    // A colour counts only if its unsigned value is above 0xFFFFFF, i.e. its alpha
                    // bits are set: 0xFF00FF00 is taken, while 0x0000FF00 falls back to the view's
                    // colour. The percent fill colour always comes from the view.
                    style = new BarStyleTimeline { Fill_Color = (uint)own.backColor > 0xFFFFFF ? own.backColor : style.Fill_Color, Percent_Fill_Color = style.Percent_Fill_Color,
                        Text_Color = (uint)own.color > 0xFFFFFF ? own.color : style.Text_Color, FontName = own.FontName, FontSize = own.FontSize,
                        IsBold = own.Bold, IsItalic = own.Italic, IsUnderline = own.Underline, IsStrikeout = own.Strike };
                }
                bool milestone = (bool)task.Milestone;
                double mLeft, mRight;
                // The drawn span is clipped to the view's start and finish dates; a milestone runs
                // from its start to its start.
                task.SetDrawStartFinish(out mLeft, out mRight, task.Start > mView.StartDate ? task.Start : mView.StartDate,
                    milestone ? task.Start : task.Finish < mView.FinishDate ? task.Finish : mView.FinishDate, mSize.Width, mView);
                // A milestone's DrawStart is the right edge, so its start and finish are the same
                // x.
                task.DrawStart = (int)(milestone ? mRight : mLeft);
                task.DrawFinish = (int)mRight;
                task.DrawOffset = ConvertMPP.MPPPoint(new Point((int)mOffset.X, (int)mOffset.Y));
                task.DrawHeight = (int)mSize.Height;
                // the share of the visible part that is done: the whole bar's done part, cut to the view's dates
                double taskLeft, taskRight;
                task.SetDrawStartFinish(out taskLeft, out taskRight, task.Start, task.Finish, mSize.Width, mView);
                double doneRight = taskLeft + (taskRight - taskLeft) * (double)task.PercentComplete.Percent / 100;
                // Example: the whole bar spans x 0 to 200 and is 50% done, so doneRight is 100.
                // The visible part runs 50 to 150, so 100 clamps to 100 and the result is (100 −
                // 50) × 100 / 100 = 50%. A visible width of zero falls back to the task's own
                // percent.
                decimal percent = mRight > mLeft ? (decimal)((Math.Min(Math.Max(doneRight, mLeft), mRight) - mLeft) * 100 / (mRight - mLeft)) : task.PercentComplete.Percent;
                DrawShape.ScreenTimeline.Bar(g, style, task.TimelineOffset, task.DrawStart, task.DrawFinish, mOffset, (int)mSize.Height, mSize.Width, task.Name,
                    milestone ? task.Start.ToString(mDatePattern) : task.Start.ToString(mDatePattern) + " - " + task.Finish.ToString(mDatePattern),
                    mRow == 1, false, task.DrawBorders, mDrawText, milestone, percent, isPrinting);
                return;
            }
            var TextStyles = mView.TextStyles;
            double dayStart = mFile.DateTimeSettings.DefaultStartTimeAsDate.TimeOfDay.TotalDays;
            double dayEnd = mFile.DateTimeSettings.DefaultEndTimeAsDate.TimeOfDay.TotalDays;
            // Rounding applies only when the view asks for it and the bottom tier is days or
            // coarser.
            bool round = mView.GLayout.RoundBars && mView.Timescale.BottomTier.Units >= TimescaleUnits.Days;
            // Each split becomes a pair of day offsets from midnight of the task's start day. For
            // example, a split from Jan 10 12:00 on a task starting Jan 8 gives 2.5.
            double[] splits = task.Splits.SelectMany(s => new[] { (s.Start - task.Start.Date.Date).TotalDays, (s.Finish - task.Start.Date.Date).TotalDays }).ToArray();
            foreach (BarStyleGanttChart mLoop in mView.BarStyles)
            {
                double mLeft = 0, mRight = 0;
                // A style is skipped if it belongs to another row, if the task's show/hide filters
                // reject it, or if SetDrawStartFinish reports no span for it.
                if (mLoop.Style_Row != mRow || !Task.CheckStyleGantt(task, mLoop.Style_ShowForTasks, mLoop.Style_HideForTasks)
                    || !Task.SetDrawStartFinish(task, ref mLeft, ref mRight, mLoop.Style_From, mLoop.Style_To, mSize.Width, mShowDeadline))
                {
                    continue;
                }
                if (round)
                {
                    mLeft = RoundToDay(mLeft, mSize.Width, dayStart, dayEnd);
                    // Rounding each end on its own could put the right end before the left; Max
                    // prevents that.
                    mRight = Math.Max(mLeft, RoundToDay(mRight, mSize.Width, dayStart, dayEnd));
                }
                if (is3D)
                {
                    DrawShape.ScreenGantt.BarS3D(g, mLoop.Start_Shape, mLoop.Start_Type, mLoop.Start_Color, mLoop.Middle_Shape, mLoop.Middle_Pattern, mLoop.Middle_Color,
                        mLoop.End_Shape, mLoop.End_Type, mLoop.End_Color, (float)mLeft, (float)mRight, mOffset, mSize.Height, splits, false, mSize.Width, true, mLoop.Color_RGB, zoom);
                }
                else
                {
                    DrawShape.ScreenGantt.BarS(g, mLoop.Start_Shape, mLoop.Start_Type, mLoop.Start_Color, mLoop.Middle_Shape, mLoop.Middle_Pattern, mLoop.Middle_Color,
                        mLoop.End_Shape, mLoop.End_Type, mLoop.End_Color, (float)mLeft, (float)mRight, mOffset, mSize.Height, splits, false, mSize.Width, true, mLoop.Color_RGB, zoom);
                }
                // Only styles drawn from the bar start to Start or Finish record the Draw fields.
                // When several match, the last in the view's order wins.
                if (mLoop.Style_From == (int)BarFromTo.Bar_Start && (mLoop.Style_To == (int)kMPP_Field.Start || mLoop.Style_To == (int)kMPP_Field.Finish))
                {
                    task.DrawStart = (int)mLeft;
                    task.DrawFinish = (int)mRight;
                    task.DrawOffset = ConvertMPP.MPPPoint(new Point((int)mOffset.X, (int)mOffset.Y));
                    task.DrawHeight = (int)mSize.Height;
                }
                // Text is skipped only after the Draw fields have been recorded.
                if (!mDrawText)
                {
                    continue;
                }
                // A bar style in the task's own format with the same Bar_Type supplies the texts
                // in place of the view's style.
                BarStyleGanttChartEx ex = format != null && format.HasBarStyles ? format.BarStyles.OfType<BarStyleGanttChartEx>().FirstOrDefault(b => b.Bar_Type == mLoop.Bar_Type) : null;
                // A position set to None gets empty text rather than a field lookup.
                Func<int, string> text = field => field == (int)kMPP_Field.None ? "" : task.GetTaskFieldText(field, mDatePattern, mFile.Lang);
                TextStyle left = TextStyles[8], right = TextStyles[9], top = TextStyles[10], bottom = TextStyles[11], inside = TextStyles[12];
                float leftWidth, rightWidth;
                // The measured left and right text widths are not used here.
                DrawShape.ScreenGantt.Text(mView, g, text(ex != null ? ex.Bar_Left : mLoop.Bar_Left), ConvertMPP.Font(left.CellFont), ConvertMPP.Color(left.CellColor),
                    text(ex != null ? ex.Bar_Inside : mLoop.Bar_Inside), ConvertMPP.Font(inside.CellFont), ConvertMPP.Color(inside.CellColor),
                    text(ex != null ? ex.Bar_Right : mLoop.Bar_Right), ConvertMPP.Font(right.CellFont), ConvertMPP.Color(right.CellColor),
                    text(ex != null ? ex.Bar_Top : mLoop.Bar_Top), ConvertMPP.Font(top.CellFont), ConvertMPP.Color(top.CellColor),
                    text(ex != null ? ex.Bar_Bottom : mLoop.Bar_Bottom), ConvertMPP.Font(bottom.CellFont), ConvertMPP.Color(bottom.CellColor),
                    (int)mLeft, (int)mRight, mOffset, (int)mSize.Height, out leftWidth, out rightWidth, isPrinting, zoom);
            }
        }

        public static void ComputeBarTextLength(Task task, MPPFile mFile, Graphics g, SizeF mSize, int mDatePattern, string mView, bool mShowDeadline, Lang mLang, Point Zoom)
        {
            // This overload forwards to the fuller one with null as its last argument.
            ComputeBarTextLength(task, mFile, g, mSize, mDatePattern, mView, mShowDeadline, mLang, Zoom, null);
        }

        /// <summary>An x at the default start of a day moves to the day's beginning, one at the default end to the day's end.</summary>
        static double RoundToDay(double x, float width, double dayStart, double dayEnd)
        {
            // Example: width 20 and a day start of 8:00 (0.3333 of a day). x = 46.67 gives days
            // 2.3333, so it snaps to 40. With a day end of 17:00 (0.7083), x = 54.17 snaps up to
            // 60. A tolerance of 0.001 of a day is about 1.4 minutes.
            double days = x / width, time = days - Math.Floor(days);
            if (Math.Abs(time - dayStart) < 0.001)
            {
                return Math.Floor(days) * width;
            }
            // An x at neither boundary is returned unchanged.
            return Math.Abs(time - dayEnd) < 0.001 ? Math.Ceiling(days) * width : x;
        }
    }
}
