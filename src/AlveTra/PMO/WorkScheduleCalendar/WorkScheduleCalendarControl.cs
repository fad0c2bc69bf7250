/*
 * Lays out and paints a one-month calendar of 6×7 day cells below a month title with previous and
 * next arrows, and turns host-supplied mouse and key input into hover, selection and month
 * changes. Every position derives from the constants: Draw translates by Margin, the grid sits
 * TimeScrollerHeight lower, and the hit-test helpers invert that layout. SetMonth refills the
 * shared Cells from GetDays and the team calendar's day statuses. Input handlers change cell flags
 * and call Invalidate, which the host points at its repaint so that Draw runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Velvario.TeamScheduling;
using Velvario.TeamScheduling.Models;

using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;

using AlveTra.PMO.WorkScheduleCalendar.Models;

using AlveTra.PMO.WorkScheduleCalendar.Renderers;

namespace AlveTra.PMO.WorkScheduleCalendar {

 /// <summary>
 /// Drawable control for the work schedule calendar.
 /// </summary>
 public class WorkScheduleCalendarControl
 {
  /// <summary>
  /// DrawCalendarGrid draws NumberOfRows − 1 inner horizontal lines: one under the header and one
  /// between each pair of the six day rows.
  /// </summary>
  public const int NumberOfColumns = 7;
  public const int NumberOfRows = 7;
  public const int NumberOfDayRows = 6;

  public const int Margin = 8;
  public const int CalendarGrid_BorderWidth = 1;
  public const int CalendarGrid_CellWidth = 25;
  public const int CalendarGrid_CellHeight = 25;
  public const int CalendarGrid_Header_CellHeight = 16;

  public const int TimeScrollerHeight = 32;
  public const int CalendarHeaderHeight = 17;
  /// <summary>
  /// Each cell plus its left border takes 26 px, with one closing border, so the width is 26 × 7 +
  /// 1 = 183 and the height is 17 + 26 × 6 + 1 = 174.
  /// </summary>
  public const int CalendarWidth = (CalendarGrid_CellWidth + CalendarGrid_BorderWidth) * NumberOfColumns + CalendarGrid_BorderWidth;
  public const int CalendarHeight = CalendarHeaderHeight + (CalendarGrid_CellHeight + CalendarGrid_BorderWidth) * NumberOfDayRows + CalendarGrid_BorderWidth;


  private string m_TeamMemberEmailAddress;

  public static readonly Color Color_TimeScrollerArrow = Color.FromArgb(255, 112, 112, 112);

  /// <summary>
  /// These are the fill colours per day status, read by the day-cell renderer.
  /// </summary>
  public static readonly Color
   Color_DayStatus_Free = Color.White,
   Color_DayStatus_NonWorking = Color.FromArgb(211, 211, 211),
   Color_DayStatus_TimeOff = Color.FromArgb(107, 149, 160),
   Color_DayStatus_Assigned = Color.FromArgb(244, 143, 34),
   Color_DayStatus_Overallocated = Color.FromArgb(209, 68, 68)
   ;

  public static readonly Color
   Color_Border_Normal = Color.FromArgb(159, 159, 159),
   Color_Border_Over = Color.FromArgb(70, 70, 70),
   Color_Border_Selected = Color.FromArgb(0, 0, 0)
   ;

  // ---

  private readonly IReadOnlyList<DayCell> Cells;
  /// <summary>
  /// Both properties point into Cells and mirror the Hovered and Selected flags. Every path that
  /// reassigns either one clears the flag on the old cell first.
  /// </summary>
  public DayCell HoveredCell { get; private set; }
  public DayCell SelectedDayCell { get; private set; }

  private Color m_BackgroundColor = Color.White;
  public Color BackgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; Invalidate(); } }

  public delegate void InvalidateDelegate();
  /// <summary>
  /// Starts as a no-op, so repaint requests do nothing until the host assigns its own callback.
  /// </summary>
  public InvalidateDelegate Invalidate = () => { };

  /// <summary>
  /// Holds the full date passed to SetMonth, day included. Only its year and month choose the grid,
  /// while the day carries into AddMonths.
  /// </summary>
  public DateTime CurrentMonth { get; private set; } = DateTime.Today;
  public string TeamMemberEmailAddress
  {
   get => m_TeamMemberEmailAddress;
   set
   {
    m_TeamMemberEmailAddress = value;
    // Reloads the current month so each cell's status is fetched for the new address. This also
    // clears hover and selection and raises MonthChanged.
    SetMonth(CurrentMonth, true);
   }
  }

  #region Events
  public EventHandler<WorkScheduleCalendarSelectionChangedEventArgs> SelectionChanged;
  public EventHandler MonthChanged;
  #endregion

  // ---

  public WorkScheduleCalendarControl()
  {
   // These lookup tables are static, so every construction rebuilds them for all instances.
   DayOfWeekLetter = GetDayOfWeekLetterArray();
   Months = GetMonthsArray();

   // Cells must exist before SetMonth fills them. TeamMemberEmailAddress is still null here, so
   // the first statuses are requested for a null address.
   Cells = InitializeCells();
   SetMonth(CurrentMonth, true);
  }

  private int GetRowByMousePosition(int mouseY)
  {
   // Turns a control-space y into a day row. Anything up to y = 57 (8 + 32 + 17) gives -1, which
   // includes the line under the header, and so does anything from 214 on. For example, y = 84
   // gives (84 − 57) / 26 = 1. y = 213 gives 6, one past the last day row, and callers reject it.
   if (mouseY <= Margin + TimeScrollerHeight + CalendarHeaderHeight)
    return -1;
   if (mouseY >= Margin + TimeScrollerHeight + CalendarHeight)
    return -1;

   return (mouseY - Margin - TimeScrollerHeight - CalendarHeaderHeight) / (CalendarGrid_CellHeight + CalendarGrid_BorderWidth);
  }
  private int GetColumnByMousePosition(int mouseX)
  {
   // x must lie strictly between 8 and 191. For example, x = 60 gives (60 − 8) / 26 = 2, while x =
   // 190 gives 7, which callers reject.
   if (mouseX <= Margin || mouseX >= Margin + CalendarWidth)
    return -1;

   return (mouseX - Margin) / (CalendarGrid_CellWidth + CalendarGrid_BorderWidth);
  }
  private void SelectDayCell(DayCell cell)
  {
   // Reselecting the current cell neither repaints nor raises SelectionChanged.
   if (SelectedDayCell == cell)
    return;

   if (SelectedDayCell != null)
    SelectedDayCell.Selected = false;

   // An empty cell clears the selection, but SelectionChanged is still raised and carries that
   // empty cell.
   if (cell.Empty)
    SelectedDayCell = null;
   else
   {
    SelectedDayCell = cell;
    SelectedDayCell.Selected = true;
   }

   OnSelectionChanged(new WorkScheduleCalendarSelectionChangedEventArgs(cell));
  }

  public void SetMonth(DateTime dateTime, bool invalidate = true)
  {
   CurrentMonth = dateTime;

   // Cell objects are reused, so stale hover and selection are dropped here without raising
   // SelectionChanged.
   if (HoveredCell != null)
   {
    HoveredCell.Hovered = false;
    HoveredCell = null;
   }
   if (SelectedDayCell != null)
   {
    SelectedDayCell.Selected = false;
    SelectedDayCell = null;
   }

   var workScheduleCalendar = TeamWorkSchedule.Instance.TeamCalendar;
   // Returns 42 entries, one per cell in Cells, with -1 marking cells outside the month.
   int[] days = GetDays(CurrentMonth, workScheduleCalendar.FirstDayOfWeek);
   for (int i = 0; i < days.Length; i++)
   {
    DayCell cell = Cells[i];
    int day = days[i];

    if (day == -1)
    {
     cell.Reset();
     cell.Empty = true;
     continue;
    }

    // Empty cells above keep their old Status and DayDateTime, but the renderer checks Empty first
    // and draws them blank.
    cell.Reset();
    cell.Empty = false;
    cell.DayDateTime = new DateTime(CurrentMonth.Year, CurrentMonth.Month, day);
    // The status is looked up per day for the current member, and the comment output is discarded.
    cell.Status = workScheduleCalendar.GetDayStatus(TeamMemberEmailAddress, cell.DayDateTime, out var comment);
   }

   // Callers can suppress the repaint, but MonthChanged is raised either way.
   if (invalidate)
    Invalidate?.Invoke();

   MonthChanged?.Invoke(this, EventArgs.Empty);
  }

  #region Keyboard and mouse interaction
  private void OnKeyDown_Up()
  {
   // Up and Down move one row (7 cells). They stop at the grid edge or at an empty cell, so the
   // selection stays inside the month.
   int index = SelectedDayCell.CellIndex - 7;
   if (index >= Cells.Count || index < 0)
    return;

   DayCell cell = Cells[index];
   if (cell.Empty)
    return;

   SelectDayCell(cell);
  }
  private void OnKeyDown_Down()
  {
   int index = SelectedDayCell.CellIndex + 7;
   if (index >= Cells.Count || index < 0)
    return;

   DayCell cell = Cells[index];
   if (cell.Empty)
    return;

   SelectDayCell(cell);
  }
  private void OnKeyDown_Left()
  {
   // Left and Right step through the linear index, so they wrap across rows. From index 13, the
   // last column, Right moves to 14, the first column of the next row.
   int index = SelectedDayCell.CellIndex - 1;
   if (index >= Cells.Count || index < 0)
    return;

   DayCell cell = Cells[index];
   if (cell.Empty)
    return;

   SelectDayCell(cell);
  }
  private void OnKeyDown_Right()
  {
   int index = SelectedDayCell.CellIndex + 1;
   if (index >= Cells.Count)
    return;

   DayCell cell = Cells[index];
   if (cell.Empty)
    return;

   SelectDayCell(cell);
  }

  public void OnKeyDown(Keys key)
  {
   // The step helpers dereference SelectedDayCell, so navigation needs an existing selection. The
   // arrow switch runs only when key.HasFlag(Keys.Modifiers) is false.
   if (SelectedDayCell == null)
    return;

   if (!key.HasFlag(Keys.Modifiers))
    switch (key)
    {
     case Keys.Up: OnKeyDown_Up(); break;
     case Keys.Down: OnKeyDown_Down(); break;
     case Keys.Left: OnKeyDown_Left(); break;
     case Keys.Right: OnKeyDown_Right(); break;
    }
  }
  public void OnMouseMove(int x, int y)
  {
   // The y value is split into bands. Above 40 (Margin + TimeScrollerHeight) is the title. From 40
   // to 56 is the weekday header, where hover is left as it is. Below that is the grid.
   if (y < 8 + TimeScrollerHeight)
   {
    OnMouseMove_TimeScroller(x, y);
    return;
   }
   if (y < 8 + TimeScrollerHeight + CalendarHeaderHeight)
    return;

   int row = GetRowByMousePosition(y);
   int column = GetColumnByMousePosition(x);

   // The index is row-major, as in InitializeCells. A negative row or column can still produce an
   // index such as -4, so every bound is checked before indexing.
   int index = row * NumberOfColumns + column;
   if (index >= Cells.Count || row >= NumberOfDayRows || column >= NumberOfColumns || column < 0 || row < 0)
   {
    if (HoveredCell != null)
    {
     HoveredCell.Hovered = false;
     HoveredCell = null;
     Invalidate();
    }

    return;
   }

   DayCell currentHoveredCell = Cells[index];
   // Moving within one cell causes no repaint.
   if (HoveredCell == currentHoveredCell)
    return;

   if (HoveredCell != null)
    HoveredCell.Hovered = false;

   // Pointing at an empty cell drops the hover instead of highlighting it.
   if (currentHoveredCell.Empty)
   {
    if (HoveredCell != null)
    {
     HoveredCell = null;
     Invalidate();
    }
    return;
   }

   currentHoveredCell.Hovered = true;
   HoveredCell = currentHoveredCell;
   Invalidate();
  }

  private void OnMouseUp_TimeScroller(int x, int y)
  {
   // Hit zones in control coordinates: x from 8 to 33 goes back a month, and x from 164 to 190
   // goes forward. AddMonths clamps the day, so 31 January plus one month gives the last day of
   // February.
   if (x >= Margin && x <= Margin + 25)
   {
    var date = CurrentMonth.AddMonths(-1);
    SetMonth(date);
    return;
   }
   if (x >= Margin + 156 && x <= Margin + CalendarWidth - CalendarGrid_BorderWidth)
   {
    var date = CurrentMonth.AddMonths(1);
    SetMonth(date);
    return;
   }
  }
  private void OnMouseMove_TimeScroller(int x, int y)
  {
  }
  public void OnMouseUp(int x, int y)
  {
   // These are the same bands as OnMouseMove but with strict bounds. A y of 8 or less falls
   // through to the grid test, fails it and clears the selection.
   if (y > Margin && y < Margin + TimeScrollerHeight)
   {
    OnMouseUp_TimeScroller(x, y);
    return;
   }
   if (y > Margin && y < Margin + TimeScrollerHeight + CalendarHeaderHeight)
    return;

   int row = GetRowByMousePosition(y);
   int column = GetColumnByMousePosition(x);

   int index = row * NumberOfColumns + column;
   if (index >= Cells.Count || row >= NumberOfDayRows || column >= NumberOfColumns || column < 0 || row < 0)
   {
    // A click outside the grid clears the selection and repaints but, unlike SelectDayCell, raises
    // no SelectionChanged.
    if (SelectedDayCell != null)
    {
     SelectedDayCell.Selected = false;
     SelectedDayCell = null;
     Invalidate();
    }
    return;
   }

   DayCell currentSelectedDayCell = Cells[index];
   // Clicks on empty cells also go through SelectDayCell, which clears the selection and raises
   // the event.
   SelectDayCell(currentSelectedDayCell);
  }

  private void OnSelectionChanged(WorkScheduleCalendarSelectionChangedEventArgs e)
  {
   // The repaint is requested before handlers run.
   Invalidate();
   SelectionChanged?.Invoke(this, e);
  }
  #endregion

  // ---

  public void Draw(Graphics graphics)
  {
   // Paired Save and Restore calls bracket the translations. Everything is drawn relative to
   // (Margin, Margin), and the calendar sits a further TimeScrollerHeight down, matching the
   // hit-test arithmetic.
   graphics.Save();
   graphics.TranslateTransform(Margin, Margin);

   graphics.Clear(BackgroundColor);

   DrawTimeScroller(graphics);

   graphics.Save();
   graphics.TranslateTransform(0, TimeScrollerHeight);
   DrawCalendar(graphics);
   graphics.Restore();

   graphics.Restore();
  }

  #region Rendering
  private static void DrawArrow(Graphics graphics, int x, int y, int width, int height)
  {
   // A triangle with its tip at the left midpoint and its base at x + width, so it points left.
   graphics.FillPolygon(
    new SolidBrush(Color_TimeScrollerArrow),
    new Point(x, y + height / 2),
    new Point(x + width, y),
    new Point(x + width, y + height)
    );
  }

  private void DrawTimeScroller(Graphics graphics)
  {
   var arrowWidth = 6;
   var arrowHeight = 12;
   var arrowPaddingLeft = 8;
   // arrowY = 16 − 6 = 10 centres the 12 px arrow on y = 16, and the left arrow spans x 8 to 14.
   var arrowY = CalendarGrid_Header_CellHeight - arrowHeight / 2;
   DrawArrow(graphics, arrowPaddingLeft, arrowY, arrowWidth, arrowHeight);

   graphics.Save();
   // A half turn about (91, 16) maps a point (x, y) to (182 − x, 32 − y). The same call therefore
   // draws a right-pointing arrow at x 168 to 174, inside the forward hit zone.
   graphics.TranslateTransform(91, CalendarGrid_Header_CellHeight);
   graphics.RotateTransform(180);
   graphics.TranslateTransform(-91, -16);
   DrawArrow(graphics, arrowPaddingLeft, arrowY, arrowWidth, arrowHeight);
   graphics.Restore();

   // The title box starts at x = 26 and is 183 − 26 − 25 − 1 = 131 wide, which keeps it clear of
   // both arrows. Long text is cut with an ellipsis.
   var x = CalendarGrid_CellWidth + 1;
   var y = 0;
   var width = CalendarWidth - x - CalendarGrid_CellWidth - CalendarGrid_BorderWidth;
   var height = TimeScrollerHeight;
   graphics.DrawString(
    FormatTimeScrollerTitle(CurrentMonth),
    new Font(Global.GetUiFontName(), 12, FontStyle.Bold),
    Brushes.Black,
    x, y, width, height,
    new StringFormat()
    {
     Alignment = StringAlignment.Center,
     LineAlignment = StringAlignment.Center,
     Trimming = StringTrimming.EllipsisCharacter
    });
  }
  private void DrawCalendar(Graphics graphics)
  {
   DrawCalendarGrid(graphics);
   DrawCalendarHeader(graphics);

   for (int i = 0; i < Cells.Count; i++)
   {
    var cell = Cells[i];

    graphics.Save();
    graphics.TranslateTransform(cell.X, cell.Y);

    WorkScheduleCalendarDayCellRenderer.DrawDayCell(graphics, cell);

    graphics.Restore();
   }

   // Outlines are drawn after every fill so that neighbouring cells cannot cover them. Selection
   // is drawn after hover so that its 2 px border shows when both are on one cell.
   if (HoveredCell != null)
   {
    graphics.Save();
    graphics.TranslateTransform(HoveredCell.X, HoveredCell.Y);

    WorkScheduleCalendarDayCellRenderer.DrawHighlightHoveredDayCell(graphics, HoveredCell);

    graphics.Restore();
   }

   if (SelectedDayCell != null)
   {
    graphics.Save();
    graphics.TranslateTransform(SelectedDayCell.X, SelectedDayCell.Y);

    WorkScheduleCalendarDayCellRenderer.DrawHighlightSelectedDayCell(graphics, SelectedDayCell);

    graphics.Restore();
   }
  }

  private void DrawCalendarGrid(Graphics graphics)
  {
   Pen borderPen = new Pen(Color_Border_Normal, 1);

   graphics.Save();
   // Clipping keeps every line inside the 183 × 174 calendar.
   graphics.SetClip(new Rectangle(0, 0, CalendarWidth, CalendarHeight), CombineMode.Replace);


   var y = 0;
   graphics.DrawLine(borderPen, 0, y, CalendarWidth, y);

   // Horizontal lines fall at 0, at 17 under the header, then every 26 px (43, 69 … 147), and
   // close at 173, the last pixel row.
   y += CalendarHeaderHeight;
   for (int i = 1; i < NumberOfRows; i++)
   {
    graphics.DrawLine(borderPen, 0, y, CalendarWidth, y);
    y += CalendarGrid_CellHeight + CalendarGrid_BorderWidth;
   }
   graphics.DrawLine(borderPen, 0, y, CalendarWidth, y);


   // Vertical lines fall at 0, 26 … 156, with a closing line at 182.
   var x = 0;
   for (int i = 0; i < NumberOfColumns; i++)
   {
    graphics.DrawLine(borderPen, x, 0, x, CalendarHeight);
    x += CalendarGrid_CellWidth + CalendarGrid_BorderWidth;
   }
   graphics.DrawLine(borderPen, x, 0, x, CalendarHeight);


   graphics.Restore();
  }
  private void DrawCalendarHeader(Graphics graphics)
  {
   var firstDayOfWeek = TeamWorkSchedule.Instance.TeamCalendar.FirstDayOfWeek;
   var font = new Font(Global.GetUiFontName(), 11, FontStyle.Regular);
   var stringFormat = new StringFormat()
   {
    Alignment = StringAlignment.Center,
    LineAlignment = StringAlignment.Center
   };

   for (int i = 0; i < 7; i++)
   {
    // Rotates the Sunday-first letters to the configured first day. With Monday (1) first, column
    // 0 shows index 1 and column 6 shows index 0, Sunday.
    var dayOfWeek = ((int)firstDayOfWeek + i) % 7;

    // One border width of offset centres each letter over its cell column, inside the 16 px
    // header.
    var x = CalendarGrid_BorderWidth + i * (CalendarGrid_CellWidth + CalendarGrid_BorderWidth);
    var y = 1;
    var width = CalendarGrid_CellWidth;
    var height = CalendarGrid_Header_CellHeight;

    graphics.DrawString(
     DayOfWeekLetter[dayOfWeek],
     font,
     Brushes.Black,
     x, y, width, height,
     stringFormat);
   }
  }
  #endregion

  // ---

  private DayCell[] InitializeCells()
  {
   // Builds 42 cells row-major, so CellIndex = row × 7 + column, as in the mouse hit-test. Y skips
   // the 17 px header, so row 1, column 2 sits at (52, 43).
   var cells = new List<DayCell>();
   var index = 0;
   for (int row = 0; row < NumberOfDayRows; row++)
    for (int column = 0; column < NumberOfColumns; column++)
    {
     cells.Add(new DayCell()
     {
      CellIndex = index,
      X = column * (CalendarGrid_CellWidth + CalendarGrid_BorderWidth),
      Y = CalendarHeaderHeight + row * (CalendarGrid_CellHeight + CalendarGrid_BorderWidth)
     });
     index++;
    }
   return cells.ToArray();
  }
  private int[] GetDays(DateTime month, DayOfWeek firstDayOfWeek)
  {
   var firstOfTheMonth = new DateTime(month.Year, month.Month, 1);

   // Counts the blanks before day 1, adding 7 so that the modulo sees a non-negative value. A
   // month starting on Wednesday (3) with Monday (1) weeks gets 2 blanks, and one starting on
   // Sunday (0) gets (7 − 1) % 7 = 6.
   int numberOfEmptyCellsBefore = (7 + ((int)firstOfTheMonth.DayOfWeek - (int)firstDayOfWeek)) % 7;
   int numberOfDaysInMonth = DateTime.DaysInMonth(month.Year, month.Month);

   int numberOfMonthCells = 6 /* rows */ * 7 /* columns */;

   var list = new List<int>();
   for (int i = 0; i < numberOfEmptyCellsBefore; i++)
    list.Add(-1);

   for (int i = 0; i < numberOfDaysInMonth; i++)
    list.Add(i + 1);

   // Pads with -1 up to 42 entries. At most 6 blanks plus 31 days makes 37, so every month fits.
   for (int i = list.Count; i < numberOfMonthCells; i++)
    list.Add(-1);

   return list.ToArray();
  }


  private string FormatTimeScrollerTitle(DateTime date)
  {
   // Months is ordered January first, hence Month − 1.
   return string.Format("{0} {1}", Months[date.Month - 1], date.Year.ToString());
  }

  /// <summary>
  /// Shared by all instances and filled in the constructor.
  /// </summary>
  private static string[] DayOfWeekLetter = null;
  private static string[] Months = null;
  #region Localization
  private static string[] GetDayOfWeekLetterArray()
  {
   // Without a language table, English initials are used. The order stays Sunday first to match
   // the DayOfWeek values used as indexes.
   if (Global.lang == null)
    return new string[] { "S", "M", "T", "W", "T", "F", "S" };

   // Each entry is the first character of the localized day name.
   return

    new string[] {
     Global.lang.ValueForKey("kDay_Sunday").Substring(0, 1),
     Global.lang.ValueForKey("kDay_Monday").Substring(0, 1),
     Global.lang.ValueForKey("kDay_Tuesday").Substring(0, 1),
     Global.lang.ValueForKey("kDay_Wednesday").Substring(0, 1),
     Global.lang.ValueForKey("kDay_Thursday").Substring(0, 1),
     Global.lang.ValueForKey("kDay_Friday").Substring(0, 1),
     Global.lang.ValueForKey("kDay_Saturday").Substring(0, 1)
    };
  }
  private static string[] GetMonthsArray()
  {
   // Without a language table, English names are used. FormatTimeScrollerTitle indexes all twelve
   // entries.
   if (Global.lang == null)
    return new string[] { "January", "February", "March", "April", "May", "June",
     "July", "August", "September", "October", "November", "December"
    };

   return
    new string[] {
     Global.lang.ValueForKey("kMth_January"),
     Global.lang.ValueForKey("kMth_February"),
     Global.lang.ValueForKey("kMth_March"),
     Global.lang.ValueForKey("kMth_April"),
     Global.lang.ValueForKey("kMth_May"),
     Global.lang.ValueForKey("kMth_June"),
     Global.lang.ValueForKey("kMth_July"),
     Global.lang.ValueForKey("kMth_August"),
     Global.lang.ValueForKey("kMth_September"),
     Global.lang.ValueForKey("kMth_October"),
     Global.lang.ValueForKey("kMth_November"),
     Global.lang.ValueForKey("kMth_December")
    };
  }
  #endregion

 }

}
