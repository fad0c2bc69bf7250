using System;

namespace AlveTra.PMO.WorkScheduleCalendar.Models {

 /// <summary>
 /// The event argument for the event selected day changed
 /// </summary>
 public class WorkScheduleCalendarSelectionChangedEventArgs : EventArgs
 {
  public DayCell CurrentCell { get; private set; }

  /// <summary>
  /// On a click on an empty cell this still carries that empty cell, although the control's
  /// selection is then null.
  /// </summary>
  public WorkScheduleCalendarSelectionChangedEventArgs(DayCell currentCell)
  {
   CurrentCell = currentCell;
  }
 }

}
