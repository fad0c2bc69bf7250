/*
 * Paints one day cell and its hover and selection outlines. Coordinates are local to the cell's
 * top-left grid corner, which the control sets with a translation before each call. Fills cover
 * the 25×25 interior at (1, 1), just inside the grid lines, and outlines start at (0, 0) so that
 * they sit on those lines.
 */
using Velvario.TeamScheduling.Models;

using AlveTra.PseudoDrawing;

using AlveTra.PMO.WorkScheduleCalendar.Models;

namespace AlveTra.PMO.WorkScheduleCalendar.Renderers
{
 static class WorkScheduleCalendarDayCellRenderer
 {
  public static void DrawDayCell(Graphics graphics, Models.DayCell dayCell)
  {
   if (dayCell.Empty)
   {
    // Empty cells get a plain white fill with no day number.
    graphics.FillRectangle(Brushes.White, 1, 1, 25, 25);
    return;
   }

   // The status picks the fill colour, and any status not listed here stays white.
   Brush brush = Brushes.White;
   if (dayCell.Status == DayStatusValues.Free)
    brush = new SolidBrush(WorkScheduleCalendarControl.Color_DayStatus_Free);
   else if (dayCell.Status == DayStatusValues.TimeOff)
    brush = new SolidBrush(WorkScheduleCalendarControl.Color_DayStatus_TimeOff);
   else if (dayCell.Status == DayStatusValues.NonWorking)
    brush = new SolidBrush(WorkScheduleCalendarControl.Color_DayStatus_NonWorking);
   else if (dayCell.Status == DayStatusValues.OneCall)
    brush = new SolidBrush(WorkScheduleCalendarControl.Color_DayStatus_Assigned);
   else if (dayCell.Status == DayStatusValues.OverAllocated)
    brush = new SolidBrush(WorkScheduleCalendarControl.Color_DayStatus_Overallocated);

   graphics.FillRectangle(brush, 1, 1, 25, 25);

   // Only the day of the month is printed, centred in the cell.
   graphics.DrawString(
    dayCell.DayDateTime.Day.ToString(), new Font(Global.GetUiFontName(), 11), Brushes.Black,
    1, 1, 25, 25,
    new StringFormat()
    {
     Alignment = StringAlignment.Center,
     LineAlignment = StringAlignment.Center
    });
  }
  public static void DrawHighlightHoveredDayCell(Graphics graphics, DayCell dayCell)
  {
   // Nothing is drawn unless the flag is set, so callers may pass any cell.
   if (!dayCell.Hovered)
    return;

   graphics.DrawRectangle(new Pen(WorkScheduleCalendarControl.Color_Border_Over, 1),
    0, 0, 26, 26);
  }
  public static void DrawHighlightSelectedDayCell(Graphics graphics, DayCell dayCell)
  {
   if (!dayCell.Selected)
    return;

   // The 2 px pen on a 27 px box makes the selection outline thicker than the 1 px hover outline
   // drawn over the 26 px cell pitch.
   graphics.DrawRectangle(new Pen(WorkScheduleCalendarControl.Color_Border_Selected, 2),
    0, 0, 27, 27);
  }
 }

}
