using System;

using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;

namespace AlveTra.Common
{
	public class DrawAssignment
	{
        #region Team Planner

        /// <summary>
        /// Decides whether a view bar style of the given type applies. Type 3 never does, and type
        /// 2 only with nonzero actual work. Type 4 fails when the task's external flag exists and
        /// is false. Type 6 needs a task mode other than auto-scheduled, and type 7 fails only when
        /// such a mode is set. Type 5 fails when the task starts on or after the reference date, or
        /// has a finish on or after it. Any other type applies.
        /// </summary>
        public static bool CheckStyleTeamPlanner(ResourceAssignment ra, long mType)
        {
            bool returnValue = true;
            // The reference date is the project status date, or today when no status date is set
            // (MinValue).
            DateTime currDate = ra.ParentFile.ProjectHeader.StatusDate != DateTime.MinValue ? ra.ParentFile.ProjectHeader.StatusDate : DateTime.Today;
            //Overallocated Bar
            if (mType == 3)
                returnValue = false;
            //Work bar
            if (mType == 2 &&
                (ra.ActualWork == null || ra.ActualWork.Work == 0))
                returnValue = false;
            //External Task
            if (mType == 4
                && (ra.Task.ExternalTask != null && !ra.Task.ExternalTask.Bool))
                returnValue = false;
            //Manually scheduled
            if (mType == 6)
            {
                if (ra.Task.TaskMode == null || ra.Task.TaskMode.TaskMode == MPPTaskModeEnum.AutoScheduled)
                    returnValue = false;
            }
            //Auto scheduled
            if (mType == 7 &&
                ra.Task.TaskMode != null && ra.Task.TaskMode.TaskMode != MPPTaskModeEnum.AutoScheduled)
                returnValue = false;
            //Future
            if (mType == 5 && ra.Task.Start != null && ra.Task.Stop != null)
            {
                if (ra.Task.Start.Date >= currDate || (ra.Task.Stop.Date != DateTime.MinValue && ra.Task.Stop.Date >= currDate))
                    returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Turns a date range into pixel offsets from the project's earliest start day, at mStep
        /// pixels per day. Example with mStep 20: a start two days in, at the default start time,
        /// snaps to midnight and gives 40. A finish four days in, after the default end hour, moves
        /// to the next midnight (5 days) for 100, then drops one pixel to 99.
        /// </summary>
        private static bool SetDrawStartFinish(ResourceAssignment ra, out double mStart, out double mFinish, DateTime StartDate, DateTime FinishDate, float mStep, ViewData mView)
        {
            mStart = double.NaN;
            mFinish = double.NaN;

            DateTime mStartDate = ra.ParentFile.EarliestStart.Date;

            if (mView.Timescale.BottomTier.Units >= TimescaleUnits.Days)
            {
                // Only at day-level or coarser scales: a start before the default start hour, or
                // exactly at the default start time, is drawn from the start of its day.
                if (StartDate.Hour < ra.ParentFile.DateTimeSettings.DefaultStartTimeAsDate.Hour ||
                  (StartDate.Hour == ra.ParentFile.DateTimeSettings.DefaultStartTimeAsDate.Hour && StartDate.Minute == ra.ParentFile.DateTimeSettings.DefaultStartTimeAsDate.Minute && StartDate.Second == ra.ParentFile.DateTimeSettings.DefaultStartTimeAsDate.Second))
                    StartDate = StartDate.Date;

                // A finish in or after the default end hour is drawn to the end of its day.
                if (FinishDate.Hour >= ra.ParentFile.DateTimeSettings.DefaultEndTimeAsDate.Hour)
                    FinishDate = FinishDate.Date.AddDays(1);
            }
            mStart = (StartDate - mStartDate).TotalDays;
            mFinish = (FinishDate - mStartDate).TotalDays;

            if (!double.IsNaN(mStart))
                mStart *= mStep;


            if (!double.IsNaN(mFinish))
            {
                mFinish *= mStep;
                // Pulls the finish in by one pixel only when the bar stays wider than zero
                // afterwards.
                if (mFinish > mStart + 1)
                    mFinish -= 1;
            }

            return !double.IsNaN(mStart) && !double.IsNaN(mFinish);
        }

        public static void DrawBar(ResourceAssignment ra, Graphics g, MPPFile mFile, bool isPrinting, ViewData mView, SizeF mSize, PointF mOffset, int mDatePattern, int mRow, bool mShowDeadline, float mUnitSize, bool mDrawText, bool is3D, Point zoom)
        {
            if (mView == null || mView.ScreenType != ScreenTypes.TeamPlanner)
                return;
            // The number of rows the resource's assignments roll up to, which overallocation bars
            // span; an assignment without a resource counts as one row.
            int assignmentCount = ra.Resource != null ? ra.Resource.GetPublicResource().RollupAssignments.Rows : 1;

            double mStart, mFinish;

            Format f;
            Velvario.MPPPCL.Support.Collections.ArrayList barstyles;
            barstyles = mView.BarStyles;
            BarStyleTeamPlanner barstyle = null, barstyle1 = null;

            f = (Format)ra.Task.Styles[mView.Name];
            if (mView.ScreenType == ScreenTypes.TeamPlanner)
            {
                if (f != null && f.HasBarStyles)
                {
                    barstyle = (BarStyleTeamPlanner)f.BarStyles[0];
                    PseudoDrawing.Color backColor = Color.FromArgb(barstyle.Fill_Color);
                    // The second style is the task's fill darkened by 20 per channel and floored
                    // at 0, so fill (100, 10, 200) gives (80, 0, 180); it keeps the task's border
                    // color.
                    barstyle1 = new BarStyleTeamPlannerEx(Color.FromArgb(backColor.R < 20 ? 0 : backColor.R - 20, backColor.G < 20 ? 0 : backColor.G - 20, backColor.B < 20 ? 0 : backColor.B - 20).ToArgb(), barstyle.Border_Color);
                }
                else
                {
                    // Without a task format, a later matching view style overwrites an earlier
                    // one; type 2 fills the second style and every other type fills the main one.
                    foreach (BarStyleTeamPlanner s in barstyles)
                    {
                        if (s.Bar_Type == 3)
                        {
                            foreach (TPD tpd in ra.TPDList)
                            {

                                // Overallocation is drawn only from the first row and covers every
                                // assignment row of the resource; the extra day makes the last
                                // overallocated day fall inside the bar.
                                if (mRow == 0 && tpd.Overallocated)
                                {
                                    DrawAssignment.SetDrawStartFinish(ra, out mStart, out mFinish, tpd.Start.Date, tpd.Finish.Date.AddDays(1), mSize.Width, mView);

                                    DrawShape.ScreenTeamPlanner.Bar(g, s.Fill_Color, 255, (float)mStart, (float)mFinish, mOffset, mSize.Height * assignmentCount, mSize.Width, ra.Task.Name, false, false, false, false, zoom);
                                }
                            }
                            continue;
                        }
                        if (DrawAssignment.CheckStyleTeamPlanner(ra, s.Bar_Type))
                        {
                            if (s.Bar_Type != 2)
                                barstyle = s;
                            else
                                barstyle1 = s;
                        }
                    }
                }
                if (barstyle != null)
                {
                    DrawAssignment.SetDrawStartFinish(ra, out mStart, out mFinish, ra.Start.Date, ra.Finish.Date, mSize.Width, mView);

                    // Records the main bar's truncated pixel geometry on the assignment.
                    ra.DrawStart = (int)mStart;
                    ra.DrawFinish = (int)mFinish;
                    ra.DrawOffset = ConvertMPP.MPPPoint(new Point((int)mOffset.X, (int)mOffset.Y));
                    ra.DrawHeight = (int)mSize.Height;

                    DrawShape.ScreenTeamPlanner.Bar(g, barstyle.Fill_Color, barstyle.Border_Color, (float)mStart, (float)mFinish, mOffset, mSize.Height, mSize.Width, ra.Task.Name, mRow == 0, mRow == assignmentCount - 1, true, false, zoom);
                }

                // The second bar runs from the assignment start to its resume date and is skipped
                // when it ends at or before the timeline origin.
                if (barstyle1 != null)
                {
                    DrawAssignment.SetDrawStartFinish(ra, out mStart, out mFinish, ra.Start.Date, ra.DrawResumeDate, mSize.Width, mView);
                    if (mFinish > 0)
                        DrawShape.ScreenTeamPlanner.Bar(g, barstyle1.Fill_Color, barstyle1.Border_Color, (float)mStart, (float)mFinish, mOffset, mSize.Height, mSize.Width, ra.Task.Name, mRow == 0, mRow == assignmentCount - 1, true, false, zoom);
                }

                // The main bar is drawn a second time, after the second bar, with the last two
                // flags swapped, so this pass lies on top of the second bar.
                if (barstyle != null)
                {
                    DrawAssignment.SetDrawStartFinish(ra, out mStart, out mFinish, ra.Start.Date, ra.Finish.Date, mSize.Width, mView);
                    DrawShape.ScreenTeamPlanner.Bar(g, barstyle.Fill_Color, barstyle.Border_Color, (float)mStart, (float)mFinish, mOffset, mSize.Height, mSize.Width, ra.Task.Name, mRow == 0, mRow == assignmentCount - 1, false, true, zoom);
                }
            }
        }

        #endregion
    }
}
