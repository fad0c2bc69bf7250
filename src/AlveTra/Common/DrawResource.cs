/*
 * Draws one row of a resource in a team planner view; in any other view, or with no view or a null
 * resource, it draws nothing. A resource created by a group style gets a single fixed-color bar
 * across all of its rows. Otherwise, row 0 first shades overallocated periods that no unscheduled
 * assignment overlaps. Then the scheduled assignments on the requested row, or all of them when
 * the resource is collapsed, are passed to DrawAssignment.DrawBar.
 */
using System;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;

namespace AlveTra.Common
{
    public class DrawResource
    {
        #region bar
        #region public methods
        public static void DrawBar(Resource res, Graphics g, MPPFile mFile, bool isPrinting, ViewData mView, SizeF mSize, PointF mOffset, int mDatePattern,
            int mRow, bool mShowDeadline, float mUnitSize, bool mDrawText, bool is3D, Point zoom)
        {

            if (mView == null || res.IsNull || mView.ScreenType != Velvario.MPPPCL.Mpp.ScreenTypes.TEAMPLANNER)
            {
                return;
            }

            ArrayList BarList = mView.BarStyles;

            // The style lookup keyed by view name is read here and not used afterwards in this
            // method.
            Format temp = (Format)res.Styles[mView.Name];

            if (mView.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.TEAMPLANNER)
            {

                if (res.IsCreatedByAGroupStyle)
                {
                    DrawShape.ScreenTeamPlanner.Bar(g, 12320767, 12320767, 0, 10000, mOffset, mSize.Height * res.RollupAssignments.Rows, mSize.Width, "", false, false, false, false, zoom);
                }
                else
                {
                    // Only the first bar style is used, and only for the overallocation fill
                    // color, so the view must have at least one bar style.
                    BarStyleTeamPlanner s = (BarStyleTeamPlanner)BarList[0];
                    double x, y;
                    System.DateTime start = res.ParentFile.EarliestStart.Date;

                    // The shading spans every assignment row at once, so drawing it on row 0 alone
                    // avoids painting it again for each row.
                    if (mRow == 0)  /// Draw overallocations only once, on the first row.
                    {
                        foreach (TPD item in res.TPDList)
                        {
                            if (item.Overallocated)
                            {
                                bool overAllocated = true;
                                // The period is skipped if any unscheduled assignment strictly
                                // overlaps it, meaning the assignment finishes after the period
                                // starts and starts before the period finishes.
                                foreach (ResourceAssignment assignment in res.RollupAssignments.Unscheduled)
                                {
                                    if (assignment.Finish.Date > item.Start && assignment.Start.Date < item.Finish)
                                    {
                                        overAllocated = false;
                                        break;
                                    }
                                }
                                if (overAllocated)
                                {
                                    DateTime realstart, realfinish;
                                    realstart = item.Start.Date;
                                    // Adding one day makes the finish exclusive. For example, a
                                    // period covering only day 3 spans 3 to 4 days from the
                                    // earliest start, which is 60 to 80 with a day width of 20.
                                    realfinish = item.Finish.Date.AddDays(1);

                                    x = (realstart - start).TotalDays;
                                    y = (realfinish - start).TotalDays;
                                    if (!Double.IsNaN(x))
                                    {
                                        x *= mSize.Width;
                                    }
                                    if (!Double.IsNaN(y))
                                    {
                                        y *= mSize.Width;
                                    }

                                    DrawShape.ScreenTeamPlanner.Bar(g, s.Fill_Color, 255, (float)x, (float)y, mOffset, mSize.Height * res.RollupAssignments.Rows, mSize.Width, "", false, false, false, false, zoom);
                                }
                            }
                        }
                    }
                    /// Draw bars for visible rows
                    foreach (ResourceAssignment assignment in res.RollupAssignments.Scheduled)
                    {
                        if (!assignment.IsUnscheduled)
                        {
                            // A collapsed resource draws every scheduled assignment on each row
                            // call, not just the assignments whose Row matches mRow.
                            if (assignment.Row == mRow || res.Collapsed)
                            {
                                DrawAssignment.DrawBar(assignment, g, mFile, isPrinting, mView, mSize, mOffset, mDatePattern, mRow, mShowDeadline, mUnitSize, mDrawText, is3D, zoom);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}
