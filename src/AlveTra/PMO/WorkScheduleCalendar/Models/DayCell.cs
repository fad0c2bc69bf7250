/*
 * Mutable state for one calendar grid cell, reused from month to month: its index and drawing
 * offset, whether it holds a day, its date and status, and its hover and selection flags.
 */
using System;

using Velvario.TeamScheduling.Models;

namespace AlveTra.PMO.WorkScheduleCalendar.Models
{

 public class DayCell
 {
  public bool CurrentMonth;

  public int CellIndex;
  public int X;
  public int Y;

  public bool Empty = true;

  public bool Selected;
  public bool Hovered;

  public DayStatusValues Status;

  public DateTime DayDateTime = DateTime.MinValue;

  public string Text;

  // ---

  public DayCell()
  {
  }

  /// <summary>
  /// Clears only the flags; Empty, Status and DayDateTime are left for the caller to set.
  /// </summary>
  public void Reset()
  {
   CurrentMonth = false;
   Hovered = false;
   Selected = false;
  }

  public enum Types
  {
   Empty = 0,
   PreviousMonth,
   CurrentMonth,
   NextMonth,
  }
 }

}
