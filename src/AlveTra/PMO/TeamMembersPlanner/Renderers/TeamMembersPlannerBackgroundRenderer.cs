/*
 * Paints the non-working and time-off shading behind the team planner's chart. The project
 * calendar hatches whole columns first. Then each team member's horizontal band gets its own
 * calendar hatching and a solid time-off fill, so time-off sits on top. Columns step through the
 * timescale's bottom tier from startDate, one unitSize wide each, and member bands stack downward
 * in list order.
 */
using System;
using System.Collections.Generic;
using Velvario.MPPPCL.Mpp;
using Velvario.TeamScheduling;
using static AlveTra.Common.DrawShape;
using AlveTra.Gantt_Chart;
using AlveTra.PMO.TeamMembersPlanner.Models;
using AlveTra.PseudoDrawing;

namespace AlveTra.PMO.TeamMembersPlanner.Renderers
{
  internal static class TeamMembersPlannerBackgroundRenderer
  {
    public static void DrawBackground(Graphics g, ViewData view, DateTime startDate, IReadOnlyList<TeamMemberItem> teamMembers)
    {
      if (g == null) throw new ArgumentNullException(nameof(g));
      // Zoom is fixed at 100 here, so moveByX is 1 and unitSize is the unzoomed width.
      DrawWorkingTimeBackground(g, view, teamMembers, startDate, 100, 100);
    }

    private static void DrawWorkingTimeBackground(Graphics g, ViewData view, IReadOnlyList<TeamMemberItem> teamMembers, DateTime startDate, int xZoom, int yZoom)
    {
      float unitSize = GanttUnit.GetUnitSize(view.Timescale, view.mFile.DatePattern, xZoom);
      // Rounds up so a partial column at the right edge is still shaded: a 1000-pixel clip with
      // 30-pixel units gives 34 columns.
      int unitsCount = (int)Math.Ceiling(g.ClipBounds.Width / unitSize);

      var projectCalendar = view.mFile.GetProjectCalendar();
      if (projectCalendar != null)
      {
        DrawWorkingTimeBackgroundByProjectCalendar(g, view.Timescale, projectCalendar, startDate, unitSize, unitsCount, g.ClipBounds.Width, g.ClipBounds.Height, 100, 100);
      }

      DrawWorkingTimeBackgroundForTeamMember(g, view, startDate, teamMembers, unitSize, unitsCount, xZoom, yZoom);
    }

    private static void DrawWorkingTimeBackgroundByProjectCalendar(Graphics g, Timescale timescale, MPXCalendar projectCalendar, DateTime startDate, float unitSize, int unitsCount, int width, int height, int xZoom, int yZoom)
    {
      if (projectCalendar == null) return;
      if (timescale == null) return;
      // Draw values of 2 or more turn off only this project-calendar pass; the per-member pass
      // still runs.
      if (timescale.Draw >= 2) return;
      Color foreColor = TimescaleDialog.GetColor(timescale.Color, timescale.ColorRGB);
      var BackColor = Color.White;
      var brush = ScreenGantt.GetHatchBrush(timescale.Pattern, ref foreColor, ref BackColor);
      // Caps the left shift at one pixel: zoom 50 gives 0.5, and zoom 100 or more gives 1.
      float moveByX = xZoom / 100f < 1f ? xZoom / 100f : 1f;
      float x = 0;
      var date = startDate;
      for (int i = 0; i < unitsCount; i++)
      {
        var dateNext = GanttUnit.AddUnit(date, timescale.BottomTier.Units, timescale.BottomTier.Count);
        // Shades the full clip height of a column when isWorkingRange reports that unit as not
        // working.
        if (!projectCalendar.isWorkingRange(date, dateNext))
        {
          g.FillRectangle(brush, x - moveByX, g.ClipBounds.Y, unitSize, height);
        }
        date = dateNext;
        x += unitSize;
      }
    }

    private static void DrawWorkingTimeBackgroundForTeamMember(Graphics g, ViewData view, DateTime startDate, IReadOnlyList<TeamMemberItem> teamMembers, float unitSize, int unitsCount, int xZoom, int yZoom)
    {
      float moveByX = xZoom / 100f < 1f ? xZoom / 100f : 1f;
      Color foreColor = TimescaleDialog.GetColor(view.Timescale.Color, view.Timescale.ColorRGB);
      var BackColor = Color.White;
      HatchBrush brush = ScreenGantt.GetHatchBrush(view.Timescale.Pattern, ref foreColor, ref BackColor);
      var colorBrush = new SolidBrush(TeamMembersPlannerControl.Color_TimeOff);
      int barHeight = view.TPLayout.BarHeightTeamPlanner;

      float y = 0;
      for (int teamMembersIndex = 0; teamMembersIndex < teamMembers.Count; teamMembersIndex++)
      {
        TeamMemberItem item = teamMembers[teamMembersIndex];
        // Time-off lookups use the lower-cased address, so each member needs a non-null
        // EmailAddress.
        string emailAddress = item.Resource.EmailAddress.ToLower();
        MPXCalendar calendar = item.Resource.ResourceCalendar;

        bool collapsed = item.Resource.CollapsedInResourceUsage;
        // Band height in pixels is barHeight when collapsed, otherwise barHeight times the rollup
        // row count, e.g. 30 × 3 = 90.
        int rows = collapsed ? barHeight : (barHeight * item.Resource.RollupAssignments.Rows);

        var date = startDate;
        for (int i = 0; i < unitsCount; i++)
        {
          var dateNext = GanttUnit.AddUnit(date, view.Timescale.BottomTier.Units, view.Timescale.BottomTier.Count);
          float x = i * unitSize - moveByX;

          if (calendar != null && !calendar.isWorkingRange(date, dateNext))
          {
            g.FillRectangle(brush, x, y, unitSize, rows);
          }
          // Drawn after the calendar hatch, so time-off covers it where both apply.
          if (TeamWorkSchedule.Instance.TeamCalendar.IsInTimeOff(emailAddress, date, dateNext))
          {
            g.FillRectangle(colorBrush, x, y, unitSize, rows);
          }

          date = dateNext;
        }

        // Moves down by the same band height used for rows, so the next member starts below this
        // one.
        y += (barHeight * (collapsed ? 1 : item.Resource.RollupAssignments.Rows));
      }
    }
  }
}
