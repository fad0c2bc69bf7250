/*
 * Paints the team planner's foreground: gridlines, overallocation bands, assignment bars and the
 * bar being dragged. Team members stack top to bottom, each taking barHeight pixels when collapsed
 * or barHeight times its rollup row count otherwise. A date maps to x as step times its days after
 * startDate. DrawAssignments paints overallocations under the bars and records each bar's
 * rectangle on its AssignmentItem. DrawGuides reads the rectangle set on the guide's ModifiedItem
 * in that pass, so it must run after DrawAssignments in the same paint.
 */
using System;
using System.Collections.Generic;
using static AlveTra.Common.DrawShape;
using AlveTra.PMO.TeamMembersPlanner.Models;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;
using Velvario.TeamScheduling;
using Velvario.TeamScheduling.API.Models;
using AlveTra.Gantt_Chart;

namespace AlveTra.PMO.TeamMembersPlanner.Renderers
{
  internal class TeamMembersPlannerRenderer
  {
    public static void DrawGridLines(Graphics g, ViewData view, DateTime startDate, IReadOnlyList<TeamMemberItem> items, int xZoom, int yZoom)
    {
      if (g == null) throw new ArgumentNullException(nameof(g));
      if (view == null) throw new ArgumentNullException(nameof(view));
      int width = g.ClipBounds.Width;
      int height = g.ClipBounds.Height;
      int barHeight = view.TPLayout.BarHeightTeamPlanner;

      float moveByX = xZoom / 100f < 1f ? xZoom / 100f : 1f;

      float unitSize = GanttUnit.GetUnitSize(view.Timescale, view.mFile.DatePattern, xZoom);
      int unitsCount = (int)Math.Ceiling(width / unitSize);

      // The last argument tells GetStep whether the bottom and middle tiers use the same unit and
      // count.
      float step = GanttUnit.GetStep(view.Timescale, view.mFile.DatePattern, view.Timescale.BottomTier.Units, view.Timescale.Size, view.Timescale.BottomTier.Count, view.Timescale.BottomTier.Units == view.Timescale.MiddleTier.Units && view.Timescale.BottomTier.Count == view.Timescale.MiddleTier.Count, xZoom);

      DateTime defaultStartTime = view.mFile.DateTimeSettings.DefaultStartTimeAsDate;
      DateTime defaultEndTime = view.mFile.DateTimeSettings.DefaultEndTimeAsDate;
      // Bottom tiers of Days or higher in the enum's order turn on the time-of-day snapping used
      // for the project start and finish lines.
      bool isTimeRelevant = view.Timescale.BottomTier.Units >= TimescaleUnits.Days;

      var topTierPen = ScreenGantt.GetPen(view.GGridlines.TopTierColumn.Color, view.GGridlines.TopTierColumn.Type, view.GGridlines.ColorRGB);
      var midTierPen = ScreenGantt.GetPen(view.GGridlines.MiddleTierColumn.Color, view.GGridlines.MiddleTierColumn.Type, view.GGridlines.ColorRGB);
      var botTierPen = ScreenGantt.GetPen(view.GGridlines.BottomTierColumn.Color, view.GGridlines.BottomTierColumn.Type, view.GGridlines.ColorRGB);

      // Tier boundaries are aligned from the file's EarliestStart, not from startDate, so a tier
      // line appears only where a bottom-tier date lands exactly on the tracked boundary.
      var top = GanttUnit.SetStartCount(view.mFile.EarliestStart, view.Timescale.TopTier.Units, view.Timescale.MiddleYearStartMonth, view.Timescale.WeekStart, view.Timescale.TopTier.Count);
      var topNext = GanttUnit.AddUnit(top, view.Timescale.TopTier.Units, view.Timescale.TopTier.Count);

      var mid = GanttUnit.SetStartCount(view.mFile.EarliestStart, view.Timescale.MiddleTier.Units, view.Timescale.MiddleYearStartMonth, view.Timescale.WeekStart, view.Timescale.MiddleTier.Count);
      var midNext = GanttUnit.AddUnit(mid, view.Timescale.MiddleTier.Units, view.Timescale.MiddleTier.Count);

      var date = startDate;
      float x;
      for (int i = 0; i < unitsCount; i++)
      {
        // Lines sit one pixel left of each column's start, e.g. column 2 at unitSize 30 is drawn
        // at x = 59.
        x = (i * unitSize) - 1;
        var dateNext = GanttUnit.AddUnit(date, view.Timescale.BottomTier.Units, view.Timescale.BottomTier.Count);

        g.DrawLine(botTierPen, x, 0, x, height);

        // On a match the line is drawn and the next boundary is computed; mid is then set to
        // midNext on every iteration, and the top tier below works the same way.
        if (date == mid)
        {
          g.DrawLine(midTierPen, x, 0, x, height);
          midNext = GanttUnit.AddUnit(mid, view.Timescale.MiddleTier.Units, view.Timescale.MiddleTier.Count);
        }
        mid = midNext;

        if (date == top)
        {
          g.DrawLine(topTierPen, x, 0, x, height);
          topNext = GanttUnit.AddUnit(top, view.Timescale.TopTier.Units, view.Timescale.TopTier.Count);
        }
        top = topNext;

        date = dateNext;
      }

      float y = 0;
      var sheetRowPen = ScreenGantt.GetPen(view.GGridlines.SheetRows.Color, view.GGridlines.SheetRows.Type, view.GGridlines.ColorRGB);
      // Each separator is drawn at the bottom of a member's band, so the first line is at that
      // member's height, not at y = 0; rows here is a count, multiplied by barHeight.
      for (int teamMembersIndex = 0; teamMembersIndex < items.Count; teamMembersIndex++)
      {
        TeamMemberItem item = items[teamMembersIndex];
        int rows = (item.Resource.CollapsedInResourceUsage ? 1 : item.Resource.RollupAssignments.Rows);
        y += (rows * barHeight);
        g.DrawLine(sheetRowPen, 0, y, width, y);
      }

      var statusDate = view.mFile.ProjectHeader.StatusDate;
      var statusDatePen = ScreenGantt.GetPen(view.GGridlines.StatusDate.Color, view.GGridlines.StatusDate.Type, view.GGridlines.ColorRGB);
      // Marker pens take moveByX as their width, so they thin to 0.5 at zoom 50.
      statusDatePen.Width = moveByX;
      // Converts days to pixels: a status date 3 days after startDate at step 20 gives x = 59,
      // drawn at 58. A date before startDate gives a negative x and no line.
      x = (float)(step * (statusDate - startDate).TotalDays) - 1;
      if (x >= 0)
      {
        g.DrawLine(statusDatePen, x - 1, 0, x - 1, height);
      }

      var projectStart = view.mFile.ProjectHeader.StartDate;
      var projectStartPen = ScreenGantt.GetPen(view.GGridlines.ProjectStart.Color, view.GGridlines.ProjectStart.Type, view.GGridlines.ColorRGB);
      projectStartPen.Width = moveByX;
      if (isTimeRelevant)
      {
        // Snaps to midnight when the hour is earlier than the default start hour or the time
        // equals the default start exactly. With an 8:00 default, 7:30 and 8:00:00 become 00:00,
        // while 8:15 and 9:00 stay.
        if ((projectStart.Hour < defaultStartTime.Hour) || ((projectStart.Hour == defaultStartTime.Hour) && (projectStart.Minute == defaultStartTime.Minute) && (projectStart.Second == defaultStartTime.Second)))
        {
          projectStart = projectStart.Date;
        }
      }
      x = (float)(step * (projectStart - startDate).TotalDays);
      // Unlike the status date, this line is drawn even when x is negative.
      g.DrawLine(projectStartPen, x - 1, 0, x - 1, height);

      var projectFinish = view.mFile.ProjectHeader.FinishDate;
      var projectFinishPen = ScreenGantt.GetPen(view.GGridlines.ProjectFinish.Color, view.GGridlines.ProjectFinish.Type, view.GGridlines.ColorRGB);
      projectFinishPen.Width = moveByX;
      // A finish in or after the default end hour moves to the next midnight, e.g. 17:00 with a
      // 17:00 default end becomes 00:00 the following day.
      if (isTimeRelevant && (projectFinish.Hour >= defaultEndTime.Hour))
      {
        projectFinish = projectFinish.Date.AddDays(1);
      }
      x = (float)(step * (projectFinish - startDate).TotalDays);
      g.DrawLine(projectFinishPen, x - 1, 0, x - 1, height);
    }

    /// <summary>
    /// Fills overallocated spans in each member's band, using the same date-to-x mapping and
    /// snapping as the project lines in DrawGridLines.
    /// </summary>
    public static void DrawOverallocations(Graphics g, ViewData view, DateTime startDate, IReadOnlyList<TeamMemberItem> items, int xZoom, int yZoom)
    {
      var colorBrush = new SolidBrush(TeamMembersPlannerControl.Color_Overallocated);

      DateTime defaultStartTime = view.mFile.DateTimeSettings.DefaultStartTimeAsDate;
      DateTime defaultEndTime = view.mFile.DateTimeSettings.DefaultEndTimeAsDate;
      bool isTimeRelevant = view.Timescale.BottomTier.Units >= TimescaleUnits.Days;

      int barHeight = view.TPLayout.BarHeightTeamPlanner;

      float step = GanttUnit.GetStep(view.Timescale, view.mFile.DatePattern, view.Timescale.BottomTier.Units, view.Timescale.Size, view.Timescale.BottomTier.Count, view.Timescale.BottomTier.Units == view.Timescale.MiddleTier.Units && view.Timescale.BottomTier.Count == view.Timescale.MiddleTier.Count, xZoom);

      float y = 0;
      for (int teamMembersIndex = 0; teamMembersIndex < items.Count; teamMembersIndex++)
      {
        TeamMemberItem item = items[teamMembersIndex];

        bool collapsed = item.Resource.CollapsedInResourceUsage;
        int rows = collapsed ? barHeight : (barHeight * item.Resource.RollupAssignments.Rows);

        var calendar = TeamWorkSchedule.Instance.TeamCalendar.GetTeamMemberCalendar(item.Resource.EmailAddress.ToLower());
        // A null calendar gives an empty list, so that member gets no fill but the band offset
        // still advances.
        var ois = calendar?.GetOverallocationIntervals() ?? new TeamMemberWorkScheduleCalendar.DateRange[] { };

        foreach (var oi in ois)
        {
          var start = oi.Start;
          var finish = oi.Finish;

          if (isTimeRelevant)
          {
            if ((start.Hour < defaultStartTime.Hour) || ((start.Hour == defaultStartTime.Hour) && (start.Minute == defaultStartTime.Minute) && (start.Second == defaultStartTime.Second)))
            {
              start = start.Date;
            }
            if (finish.Hour >= defaultEndTime.Hour)
            {
              finish = finish.Date.AddDays(1);
            }
          }

          float x = (float)(start - startDate).TotalDays * step;
          // Trims one pixel: a 2-day interval at step 20 is 39 pixels wide.
          float width = (float)((finish - start).TotalDays * step) - 1;
          g.FillRectangle(colorBrush, x, y, width, rows);
        }
        // rows is already in pixels here, so y moves by the full band height.
        y += rows;
      }
    }

    public static void DrawAssignments(Graphics g, ViewData view, TeamMembersPlannerControl planner, DateTime startDate, IReadOnlyList<TeamMemberItem> items, int xZoom, int yZoom)
    {
      // Overallocations are drawn first so the bars paint over them.
      DrawOverallocations(g, view, startDate, items, xZoom, yZoom);

      int width = g.ClipBounds.Width;
      int height = g.ClipBounds.Height;
      int barHeight = view.TPLayout.BarHeightTeamPlanner;
      float step = GanttUnit.GetStep(view.Timescale, view.mFile.DatePattern, view.Timescale.BottomTier.Units, view.Timescale.Size, view.Timescale.BottomTier.Count, view.Timescale.BottomTier.Units == view.Timescale.MiddleTier.Units && view.Timescale.BottomTier.Count == view.Timescale.MiddleTier.Count, xZoom);

      DateTime defaultStartTime = view.mFile.DateTimeSettings.DefaultStartTimeAsDate;
      DateTime defaultEndTime = view.mFile.DateTimeSettings.DefaultEndTimeAsDate;

      float rowY = 0;
      for (int teamMembersIndex = 0; teamMembersIndex < items.Count; teamMembersIndex++)
      {
        TeamMemberItem item = items[teamMembersIndex];

        var assignmentItems = item.Assignments;
        bool collapsed = item.Resource.CollapsedInResourceUsage;
        int rows = collapsed ? barHeight : (barHeight * item.Resource.RollupAssignments.Rows);

        for (int assignmentIndex = 0; assignmentIndex < assignmentItems.Count; assignmentIndex++)
        {
          AssignmentItem assignmentItem = assignmentItems[assignmentIndex];
          ResourceAssignment assignment = assignmentItem.ResourceAssignment;

          // Collapsed members put every bar on the band's first row; otherwise the assignment's
          // own Row picks the sub-row.
          int row = (collapsed ? 0 : assignment.Row);
          var y = rowY + (row * barHeight);

          // if this is below the total visible area, skip
          if (y + barHeight > height) continue;

          // if the assignment bottom is above the clip area, skip
          if (y + barHeight <= g.Clip.Y) continue;

          // Start and Finish are cut to their calendar day before being mapped to x.
          var start = assignment.Start.Date;
          var finish = assignment.Finish.Date;

          // Assignments ending before the visible start are skipped; ones starting before it get a
          // negative x.
          if (finish < startDate) continue;
          if (view.Timescale.BottomTier.Units >= TimescaleUnits.Days)
          {
            if ((start.Hour < defaultStartTime.Hour) || ((start.Hour == defaultStartTime.Hour) && (start.Minute == defaultStartTime.Minute) && (start.Second == defaultStartTime.Second)))
            {
              start = start.Date;
            }
            if (finish.Hour >= defaultEndTime.Hour)
            {
              finish = finish.Date.AddDays(1);
            }
          }

          // Bar geometry for barHeight 30, row 1 and rowY 60: y is 90, the bar top is 93, its
          // height is 24, and 2 days at step 20 give width 38.
          double w = (((finish - start).TotalDays) * step) - 2;
          float x = (float)(start - startDate).TotalDays * step;
          float newX = 3 + y;
          float widthnew = (float)w;
          float heightnew = (float)(barHeight - 6);

          if (x > width) continue;


          // A bar under an active edit is not painted here; its rectangle goes to the guide's
          // ModifiedItem so DrawGuides can draw it with the drag offset.
          if (planner.Guide?.OriginalItem == assignmentItem)
          {
            planner.Guide.ModifiedItem.DrawingInfo = new DrawingInfo() { X = x, Y = newX, Width = widthnew, Height = heightnew };
          }
          else if (planner.SelectedAssignment == assignmentItem || planner.HoveredAssignment == assignmentItem)
          {
            // Selected and hovered bars share the highlighted style.
            DrawAssignment_Selected(g, view, planner, assignmentItem, x, newX, widthnew, heightnew);
          }
          else
          {
            DrawAssignment(g, view, planner, assignmentItem, x, newX, widthnew, heightnew);
          }
        }

        rowY += rows;
      }
    }

    /// <summary>
    /// Paints a grey bar with a percent-complete fill and two text lines, task name then project
    /// name, and records the rectangle on the item. The bar stays grey with no text when the task
    /// or project is not found.
    /// </summary>
    public static void DrawAssignment(Graphics g, ViewData view, TeamMembersPlannerControl planner, AssignmentItem assignment, float x, float y, float width, float height)
    {
      assignment.DrawingInfo = new DrawingInfo() { X = x, Y = y, Width = width, Height = height };

      var BackColor = Color.FromArgb(230, 130, 130, 130);
      var brush = new SolidBrush(BackColor);
      g.FillRectangle(brush, x, y, width, height);
      // Requires the assignment's Tag to be an AssignmentInfo.
      var assignmentInfo = assignment.ResourceAssignment.Tag as AssignmentInfo;
      var taskInfo = TeamWorkSchedule.Instance.GetTaskById(assignmentInfo.TeamTaskId);
      if (taskInfo == null) return;
      var projectInfo = TeamWorkSchedule.Instance.GetProjectById(taskInfo.TeamProjectId);
      if (projectInfo == null) return;

      if (taskInfo.PercentComplete > 0)
      {
        var BackCompleteColor = Color.FromArgb(135, 176, 221);
        var completeBrush = new SolidBrush(BackCompleteColor);
        // PercentComplete scales the width directly, so 0.25 on an 80-pixel bar fills 20 pixels.
        g.FillRectangle(completeBrush, x, y, (float)(width * taskInfo.PercentComplete), height);
      }

      var font = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Point);
      var fs = new StringFormat()
      {
        Alignment = StringAlignment.Near,
        LineAlignment = StringAlignment.Center,
        Trimming = StringTrimming.EllipsisCharacter
      };

      // Splits the bar in half: with height 24, line one starts at y + 2 and line two at y + 12,
      // each 10 pixels tall, inset 2 pixels from the left and 4 from the right.
      float newX = x + 2;
      float newHeight = height / 2;
      float newY = y + 2;
      float newWidth = newHeight - 2;

      float newYline2 = newY + newWidth;
      float newHeightline2 = newHeight - 2;

      g.DrawString(taskInfo.Name ?? "", font, Brushes.White, newX, newY, width - 6, newWidth, fs);
      g.DrawString($"Project: {projectInfo?.Name ?? ""}", font, Brushes.White, newX, newYline2, width - 6, newHeightline2, fs);



      // A hovered item gets a 1-pixel border on the bar's edge; others get a 2-pixel border inset
      // by one pixel.
      if (planner.HoveredAssignment == assignment)
      {
        var borderPen = new Pen(Color.FromArgb(70, 70, 70), 1);
        g.DrawRectangle(borderPen, x, y, width, height);
      }
      else
      {
        var borderPen = new Pen(Color.FromArgb(70, 70, 70), 2);
        g.DrawRectangle(borderPen, x + 1, y + 1, width - 1, height - 1);
      }
    }

    /// <summary>
    /// Draws the same bar and text as DrawAssignment, with a blue 2-pixel border and, when editing
    /// is allowed, a resize handle. Unlike DrawAssignment, it still draws text when the project is
    /// missing, with an empty project name.
    /// </summary>
    public static void DrawAssignment_Selected(Graphics g, ViewData view, TeamMembersPlannerControl planner, AssignmentItem assignment, float x, float y, float width, float height)
    {
      assignment.DrawingInfo = new DrawingInfo() { X = x, Y = y, Width = width, Height = height };

      var BackColor = Color.FromArgb(230, 130, 130, 130);
      var brush = new SolidBrush(BackColor);
      g.FillRectangle(brush, x, y, width, height);
      var assignmentInfo = assignment.ResourceAssignment.Tag as AssignmentInfo;
      var taskInfo = TeamWorkSchedule.Instance.GetTaskById(assignmentInfo.TeamTaskId);
      if (taskInfo == null) return;
      var projectInfo = TeamWorkSchedule.Instance.GetProjectById(taskInfo.TeamProjectId);
      if (taskInfo.PercentComplete > 0)
      {
        var BackCompleteColor = Color.FromArgb(135, 176, 221);
        var completeBrush = new SolidBrush(BackCompleteColor);
        g.FillRectangle(completeBrush, x, y, (float)(width * taskInfo.PercentComplete), height);
      }

      var font = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Point);
      var fs = new StringFormat()
      {
        Alignment = StringAlignment.Near,
        LineAlignment = StringAlignment.Center,
        Trimming = StringTrimming.EllipsisCharacter
      };

      float newX = x + 2;
      float newHeight = height / 2;
      float newY = y + 2;
      float newWidth = newHeight - 2;

      float newYline2 = newY + newWidth;
      float newHeightline2 = newHeight - 2;

      g.DrawString(taskInfo.Name ?? "", font, Brushes.White, newX, newY, width - 6, newWidth, fs);
      g.DrawString($"Project: {projectInfo?.Name ?? ""}", font, Brushes.White, newX, newYline2, width - 6, newHeightline2, fs);


      var borderPen = new Pen(Color.FromArgb(255, 10, 118, 219), 2);
      g.DrawRectangle(borderPen, x + 1, y + 1, width - 1, height - 1);

      // draw EditBar
      if (planner.Editable && taskInfo.PercentComplete == 0 && assignment.GetLocalTask() != null)
      {
        float newX2 = x + width - 2 - 2;
        float newY2 = y + 2 + 2;
        float newY3 = y + height - 2 - 1;
        var penEditBar = new Pen(Color.FromArgb(255, 10, 118, 219), 2);
        g.DrawLine(penEditBar, newX2, newY2, newX2, newY3);

      }
    }

    /// <summary>
    /// Applies the guide's horizontal offset to the rectangle that DrawAssignments gave
    /// ModifiedItem: MoveItem shifts X, and Resize changes Width. The offset is added, not
    /// assigned, so a second call without a fresh DrawAssignments pass adds it again.
    /// </summary>
    public static void DrawGuides(Graphics g, ViewData view, TeamMembersPlannerControl planner)
    {
      if (planner.Guide == null) return;

      AssignmentItem modifiedItem = planner.Guide.ModifiedItem;
      if (modifiedItem != null)
      {
        if (planner.Guide.EditType == TeamMembersPlannerControl.EditingGuide.EditTypes.MoveItem)
        {
          modifiedItem.DrawingInfo.X += planner.Guide.OffsetX;
        }
        else if (planner.Guide.EditType == TeamMembersPlannerControl.EditingGuide.EditTypes.Resize)
        {
          modifiedItem.DrawingInfo.Width = modifiedItem.DrawingInfo.Width + planner.Guide.OffsetX;
        }

        // OriginalItem gets its own copy, so later changes to one rectangle do not move the other.
        planner.Guide.OriginalItem.DrawingInfo = modifiedItem.DrawingInfo.Clone();
        DrawAssignment(g, view, planner, modifiedItem, modifiedItem.DrawingInfo.X, modifiedItem.DrawingInfo.Y, modifiedItem.DrawingInfo.Width, modifiedItem.DrawingInfo.Height);
      }
    }
  }
}
