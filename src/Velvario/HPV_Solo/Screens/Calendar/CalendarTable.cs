/*
 * Draws a month-style grid in which each row is one week and each column one day, and turns mouse
 * input into task selection and, when Global.HPPMode is set, into drag-to-move and drag-to-resize
 * edits of task dates. SetDates aligns the range to whole weeks and fixes StartDate; scrolling and
 * navigation then move CurrentRow and CurrentDate, and DrawTable treats CurrentDate as the first
 * day of the top visible row. Process must run before any task work, because it creates the
 * CalendarMPP that draws week tasks, hit-tests lanes and holds the selection; several wrappers
 * here forward to it and do nothing while it is null. A press selects and arms a drag or resize,
 * mouse moves advance that state and set a ghost rectangle that the next paint draws once, and the
 * release writes the new date into the task, rebuilds through Process and marks the file changed.
 */
using System;
using System.Collections.Generic;

using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;

using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.Screens;
using AlveTra.PseudoInteractions;

namespace Velvario.HPV_Solo.Screens.Calendar
{
    public class CalendarTable : UserControl
    {
        /// <summary>
        /// CAN_DRAG is armed by a press on a movable task, DRAGGING starts on the first mouse move
        /// after that, and CANNOT_DRAG is idle; a press released without moving returns to idle
        /// without editing anything.
        /// </summary>
        public enum DraggingState {
            CAN_DRAG,
            DRAGGING,
            CANNOT_DRAG
        };

        /// <summary>
        /// Same cycle as DraggingState: RESIZE_STARTED is armed on a press while CanResize is set,
        /// RESIZING starts on the first move, CANNOT_RESIZE is idle.
        /// </summary>
        public enum ResizingState {
            RESIZE_STARTED,
            RESIZING,
            CANNOT_RESIZE
        };

        internal CalendarMPP MPPCalendar;

        internal ScreenControl ScreenControlParent;


        public int RowsPerPage;

        /// <summary>
        /// Index of the top visible week counted from StartDate; it can go negative, which
        /// SetSelectedDay allows for.
        /// </summary>
        public int CurrentRow;

        public int TotalRows;

        private int CurrentColumn;

        public int ColumnsPerPage;

        public int RowHeight;

        public int ColumnWidth;

        private DateTime StartDate;

        private DateTime FinishDate;

        /// <summary>
        /// First day of the top visible week; every pixel-to-date conversion adds 7 * row + column
        /// days to it.
        /// </summary>
        private DateTime CurrentDate;

        /// <summary>
        /// Day drawn with the double border; set to DateTime.MinValue when a press lands on a task,
        /// which OnDoubleClick uses to choose between day options and task info.
        /// </summary>
        private DateTime SelectedDay;

        public DraggingState draggingState;

        /// <summary>
        /// Ghost rectangle for a move in progress; DrawTable draws it once and then empties it.
        /// </summary>
        private Rectangle dragTask;

        public ResizingState resizingState;

        /// <summary>
        /// Read on mouse down to choose resizing over dragging, and reset to false whenever a
        /// resize ends.
        /// </summary>
        public bool CanResize;

        private Rectangle resizeTask;

        /// <summary>
        /// Top y of the lane pressed when a resize was armed; the resize ghost is drawn from here.
        /// </summary>
        private int resizeYposition;

        public int ResizeXoffset;

        private bool NavigatedWithArrows;

        /// <summary>
        /// Day kept for arrow navigation, set by SetSelectedDay or copied from SelectedDay on mouse
        /// up; GetSelectedDay returns it only while NavigatedWithArrows is set.
        /// </summary>
        private DateTime NavigationSelectedDay;

        public Func<ArrayList, int, int, int> ShowCalendarTimescale;

        public Action<Task, object> ShowTaskInfoDialog;

        public Action<Task> ShowReccuringTaskInfoDialog;

        public Action<string> OnMonthLabelChanged;

        /// <summary>
        /// Live selection list of MPPCalendar, so it needs Process to have run first.
        /// </summary>
        public ArrayList selectedItems
        {
            get { return MPPCalendar.selectedTask; }
        }


        public Cursor MoveCursor = CustomCursors.CursorMove;
        public Cursor ResizeCursor = CustomCursors.Resize;
        public Cursor MovingCursor = CustomCursors.Moving;

        private readonly Font font = new Font("Arial", 8);

        private readonly StringFormat format = new StringFormat();

        /// <summary>
        /// X and Y of the last mouse press; the resize ghost runs from coord[0] to the pointer.
        /// </summary>
        private int[] coord = new[] { 0, 0 };


        /// <summary>
        /// Defaults to 4 weeks of 7 days; RowHeight and ColumnWidth stay 0 until
        /// CalendarTable_Resize runs.
        /// </summary>
        public CalendarTable()
        {
            InitializeComponent();

            RowsPerPage = 4;
            CurrentRow = 0;

            CurrentColumn = 0;
            ColumnsPerPage = 7;

            // Far alignment right-aligns the day number inside the cell header.
            format.Alignment = StringAlignment.Far;
            format.Trimming = StringTrimming.Character;

            draggingState = DraggingState.CANNOT_DRAG;
            resizingState = ResizingState.CANNOT_RESIZE;
            CanResize = false;

            NavigatedWithArrows = false;
            NavigationSelectedDay = DateTime.MinValue;
        }

        /// <summary>
        /// Replaces MPPCalendar with a new instance, so any selection held by the previous one is
        /// dropped. The lambdas read this table's delegates when called, so handlers assigned after
        /// Process still get used. ScreenControlParent must be set first, since its AllTasks is
        /// read here.
        /// </summary>
        public void Process(MPPFile mFile)
        {
            MPPCalendar = new CalendarMPP(mFile, ScreenControlParent.AllTasks)
            {
                Table = this,
                ShowTaskInfoDialog = (task, obj) => ShowTaskInfoDialog?.Invoke(task, obj),
                ShowReccuringTaskInfoDialog = (task) => ShowReccuringTaskInfoDialog?.Invoke(task),
                ShowTimescale = (calendars, projectCalendar, currentCalendar) =>
                    (int)(ShowCalendarTimescale?.Invoke(calendars, projectCalendar, currentCalendar))
            };
        }
        

        private void InitializeComponent()
        {
            Name = "CalendarTable";
            Size = new Size(0, 0);
            this.Resize += new EventHandler(this.CalendarTable_Resize);
        }

        public void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.LightGray);
            DrawTable(e.Graphics);
        }
        
        public void OnMouseDown(MouseEventArgs e)
        {
            Parent.Focus();

            coord[0] = e.X;
            coord[1] = e.Y;

            // The first 16 pixels of a cell are the date header (subRow -1); below it each
            // 16-pixel band is one task lane, and its last 2 pixels count as a gap. With RowHeight
            // 100: Y 250 gives row 2, offset 50, subRow 2; Y 246 gives offset 46, and 46 % 16 =
            // 14, so -1.
            var rowIndex = e.Y / RowHeight;
            var colIndex = e.X / ColumnWidth;
            var subRow = (e.Y % RowHeight) / 16 - 1;

            if ((e.Y % RowHeight) % 16 >= 14)
            {
                subRow = -1;
            }
            // Horizontal fraction inside the day, e.g. ColumnWidth 100 and X 430 give 0.3; it lets
            // SelectTask tell apart tasks that cover part of a day.
            var percent = (double)(e.X % ColumnWidth) / ColumnWidth;

            var flag = true;
            SelectedDay = CurrentDate.AddDays(7 * rowIndex + colIndex);

            if (MPPCalendar != null)
            {
                if (subRow >= 0)
                {
                    // flag turns false when SelectTask reports that a task was hit.
                    flag = !MPPCalendar.SelectTask(SelectedDay, subRow, percent);
                }
                else
                {
                    // A press on a header or lane gap clears the task selection.
                    MPPCalendar.SetNotSelected();
                }
            }

            if (!flag)
            {
                // A task was hit, so no day stays highlighted and a double-click opens task info
                // instead of day options.
                SelectedDay = DateTime.MinValue;
            }

            // Resolves mSelectedID to a task object from the active view; if no ID matches, this
            // loop leaves SelectedTask as it was.
            if (MPPCalendar != null)
            foreach (Task task in Global.app.activeView.View.AllTasks)
            {
                if (task.ID == MPPCalendar.mSelectedID)
                {
                    MPPCalendar.SelectedTask = task;
                    break;
                }
            }

            Refresh();

            ((ScreenControl)Parent).RaiseSelectionChanged((ScreenControl)Parent, MPPCalendar?.selectedTask);

            // Only non-fixed tasks can be moved or resized; which one is armed depends on
            // CanResize at the moment of the press.
            if (Global.HPPMode && MPPCalendar?.SelectedTask != null && !MPPCalendar.SelectedTask.IsFixed)
            {
                if (!CanResize)
                {
                    draggingState = DraggingState.CAN_DRAG;
                }
                else
                {
                    resizingState = ResizingState.RESIZE_STARTED;
                    // Top of the pressed lane: row 2, subRow 2 and RowHeight 100 give 200 + 3 * 16
                    // = 248.
                    resizeYposition = rowIndex * RowHeight + (subRow + 1) * 16;
                }
            }
        }

        /// <summary>
        /// Resizing is handled before dragging; the early returns inside either case skip
        /// everything after them, including the NavigationSelectedDay update.
        /// </summary>
        public void OnMouseUp(MouseEventArgs e)
        {
            if (!Global.HPPMode) return;

            switch (resizingState)
            {
                // Press without movement: only disarm.
                case ResizingState.RESIZE_STARTED:
                    resizingState = ResizingState.CANNOT_RESIZE;
                    CanResize = false;
                    break;
                case ResizingState.RESIZING:
                    {
                        resizingState = ResizingState.CANNOT_RESIZE;
                        CanResize = false;
                        resizeTask = Rectangle.Empty;
                        Cursor = Cursors.Default;

                        int id = MPPCalendar.SelectedID;
                        // SelectedID -1 means nothing is selected, so nothing is written.
                        if (id == -1) return;

                        int row = e.Y / RowHeight;
                        int col = e.X / ColumnWidth;

                        // By default the new finish is the day under the pointer.
                        DateTime newfinish = CurrentDate.AddDays(7 * row + col);

                        Task task = Global.app.mFile.GetTaskById(id);

                        // Releasing at or past the right edge (within 5 pixels) snaps the finish
                        // to the next working date after the end of the current finish's week, at
                        // noon; the week end is week start plus 6 days, moved to 17:00 when it
                        // falls at midnight.
                        if (e.X > Width || (Width - e.X <= 5))
                        {
                            int week = MPPCalendar.GetWeek(MPPCalendar.SelectedTask.Finish.Date);
                            DateTime ws = MPPCalendar.GetWeekStart(week);

                            DateTime we = ws.AddDays(6);
                            if (we.Hour == 0) we = we.AddHours(17);

                            newfinish = task.ParentFile.GetProjectCalendar().getNextWorkingDate(we);
                            newfinish = new DateTime(newfinish.Year, newfinish.Month, newfinish.Day, 12, 0, 0);
                        }
                        else if (e.X < 0)
                        {
                            // Left of the control, -20 / 100 truncates to column 0, so one day is
                            // taken off to land on the day before the row's first day.
                            newfinish = newfinish.AddDays(-1);
                        }
                        else
                        {
                            // Left half of a day ends at noon, right half at 17:00; ColumnWidth
                            // 100 and X 430 give 30 < 50, so noon.
                            newfinish = (e.X % ColumnWidth < ColumnWidth / 2) ?
                                new DateTime(newfinish.Year, newfinish.Month, newfinish.Day, 12, 0, 0) :
                                new DateTime(newfinish.Year, newfinish.Month, newfinish.Day, 17, 0, 0);
                        }

                        // Same finish as before: nothing is written, only the state is reset and
                        // the grid repainted.
                        if (DateTime.Compare(newfinish, task.Finish.Date) == 0)
                        {
                            resizingState = ResizingState.CANNOT_RESIZE;
                            CanResize = false;
                            Invalidate(true);
                            return;
                        }

                        // Writes newfinish into field 36, then Process rebuilds the calendar from
                        // the file so the grid shows the changed dates.
                        task.SetField(36, newfinish.ToString());

                        Process(Global.app.mFile);
                        Invalidate(true);
                        Global.app.changesWereMade = true;
                    }
                    break;
            }

            switch (draggingState)
            {
                case DraggingState.CAN_DRAG:
                    // Press released without moving: disarm only.
                    draggingState = DraggingState.CANNOT_DRAG;
                    break;
                case DraggingState.DRAGGING:
                    {
                        draggingState = DraggingState.CANNOT_DRAG;
                        dragTask = Rectangle.Empty;
                        Cursor = Cursors.Default;

                        int id = MPPCalendar.SelectedID;
                        if (id == -1) return;

                        int row = e.Y / RowHeight;
                        int col = e.X / ColumnWidth;

                        DateTime newstart = CurrentDate.AddDays(7 * row + col);

                        // Left half of a day starts at the file's default start hour, right half
                        // at noon.
                        newstart = (e.X % ColumnWidth < ColumnWidth / 2) ?
                            new DateTime(newstart.Year, newstart.Month, newstart.Day, Global.app.mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour, 0, 0) :
                            new DateTime(newstart.Year, newstart.Month, newstart.Day, 12, 0, 0);

                        Task task = Global.app.mFile.GetTaskById(id);

                        // Same start as before: nothing is written.
                        if (DateTime.Compare(newstart, task.Start.Date) == 0)
                        {
                            draggingState = DraggingState.CANNOT_DRAG;
                            Invalidate(true);
                            return;
                        }

                        // Writes newstart into field 35, then rebuilds and marks the file changed
                        // as for a resize.
                        task.SetField(35, newstart.ToString());

                        Process(Global.app.mFile);
                        Invalidate(true);
                        Global.app.changesWereMade = true;
                    }
                    break;
            }

            // Remembered for GetSelectedDay during arrow navigation; reached only when neither
            // case returned early.
            NavigationSelectedDay = SelectedDay;
        }

        /// <summary>
        /// SelectedDay is cleared by a press on a task, so a set value means a day was picked; it
        /// is also overwritten while hovering when Global.HPPMode is set.
        /// </summary>
        public void OnDoubleClick(EventArgs e)
        {
            if (SelectedDay != DateTime.MinValue)
                ShowOptions();
            else
                MPPCalendar.ShowTaskInfo();
        }
        
        /// <summary>
        /// Integer division: a 705 by 400 control gives ColumnWidth 100 and RowHeight 100. Every
        /// mouse handler divides by both, so they need a nonzero size first.
        /// </summary>
        public void CalendarTable_Resize(object sender, EventArgs e)
        {
            ColumnWidth = Width / ColumnsPerPage;
            RowHeight = Height / RowsPerPage;
        }

        /// <summary>
        /// Acts only when Global.HPPMode is set, and checks in order: an armed resize becomes
        /// active, an idle control hit-tests the hovered lane, otherwise an active resize or drag
        /// updates its ghost, or an armed drag becomes active.
        /// </summary>
        public void CalendarTable_MouseMove(object sender, MouseEventArgs e)
        {
            if (!Global.HPPMode) return;

            if (resizingState == ResizingState.RESIZE_STARTED && MPPCalendar.SelectedTask != null)
            {
                resizingState = ResizingState.RESIZING;
                Cursor = ResizeCursor;
            }
            else if (draggingState == DraggingState.CANNOT_DRAG && resizingState != ResizingState.RESIZING)
            {
                // Same lane arithmetic as OnMouseDown; note that hovering also overwrites
                // SelectedDay with the day under the pointer, and the result of
                // GetTaskIdByDateAndSubRow is not used here.
                var rowIndex = e.Y / RowHeight;
                var colIndex = e.X / ColumnWidth;
                var subRow = (e.Y % RowHeight) / 16 - 1;
                if ((e.Y % RowHeight) % 16 >= 14)
                {
                    subRow = -1;
                }
                var percent = (double)(e.X % ColumnWidth) / ColumnWidth;

                SelectedDay = CurrentDate.AddDays(7 * rowIndex + colIndex);

                if (MPPCalendar != null && subRow >= 0)
                {
                    MPPCalendar.GetTaskIdByDateAndSubRow(SelectedDay, subRow, percent);
                }
            }
            else
            {
                if (resizingState == ResizingState.RESIZING && MPPCalendar.SelectedTask != null)
                {
                    Cursor = ResizeCursor;

                    // The ghost is only rebuilt while the pointer is right of the press point; it
                    // is 12 pixels tall at the lane top.
                    int w = e.X - coord[0];

                    if (w > 0)
                    {
                        resizeTask = new Rectangle(coord[0], resizeYposition, w, 12);
                        Invalidate(true);
                    }
                }
                else if (draggingState == DraggingState.DRAGGING && MPPCalendar.SelectedTask != null)
                {
                    double duration;
                    double finishP = 0, startP = 0;
                    bool preq = false;

                    // Milestones count as one day and day-unit durations are used directly; other
                    // units are measured as distance from the week start, with the finish capped
                    // at 7, e.g. start 2 and finish 9 give 7 - 2 = 5.
                    if (MPPCalendar.SelectedTask.Milestone.Bool)
                    {
                        duration = 1;
                    }
                    else if (MPPCalendar.SelectedTask.Duration.Type == TimeUnitsEnum.DAYS)
                    {
                        duration = MPPCalendar.SelectedTask.Duration.Duration;
                    }
                    else
                    {
                        int week = MPPCalendar.GetWeek(MPPCalendar.SelectedTask.Start.Date);
                        DateTime ws = MPPCalendar.GetWeekStart(week);

                        startP = MPPCalendar.GetDistance(ws, MPPCalendar.SelectedTask.Start.Date);
                        finishP = MPPCalendar.GetDistance(ws, MPPCalendar.SelectedTask.Finish.Date);
                        duration = (finishP <= 7 ? finishP : 7) - startP;
                        preq = true;
                    }

                    int width;
                    // Without HoursAsStandard the width comes from the uncapped start and finish
                    // distances, computed here if the branch above did not; with it, from duration
                    // minus 2 pixels.
                    if (!MPPCalendar.HoursAsStandard)
                    {
                        if (!preq)
                        {
                            int week = MPPCalendar.GetWeek(MPPCalendar.SelectedTask.Start.Date);
                            DateTime ws = MPPCalendar.GetWeekStart(week);

                            startP = MPPCalendar.GetDistance(ws, MPPCalendar.SelectedTask.Start.Date);
                            finishP = MPPCalendar.GetDistance(ws, MPPCalendar.SelectedTask.Finish.Date);
                        }
                        width = (int)(ColumnWidth * (finishP - startP));
                    }
                    else
                    {
                        width = (int)(ColumnWidth * duration) - 2;
                    }

                    // The ghost's top-left corner follows the pointer.
                    dragTask = new Rectangle(e.X, e.Y, width, 12);
                    Invalidate(true);
                }
                else if (draggingState == DraggingState.CAN_DRAG && MPPCalendar.SelectedTask != null)
                {
                    draggingState = DraggingState.DRAGGING;
                    Cursor = MovingCursor;
                }
            }
        }

        /// <summary>
        /// Each row draws its 7 cells, then that week's tasks from the row's first day, then the
        /// selection border on top so tasks cannot cover it. tempDate is reset to the row start
        /// before the tasks and ends the highlight loop 7 days later, which is the next row's first
        /// day.
        /// </summary>
        private void DrawTable(Graphics g)
        {
            PointF start = new PointF(-1, -1);

            DateTime tempDate = CurrentDate;
            DateTime tempDate2;

            for (int i = CurrentRow; i < CurrentRow + RowsPerPage; i++)
            {
                
                tempDate2 = tempDate;
                for (int j = CurrentColumn; j < ColumnsPerPage; j++)
                {
                    DrawCell(g, tempDate, RowHeight, ColumnWidth, start, false, true);
                    start.X += ColumnWidth;
                    tempDate = tempDate.AddDays(1);
                }

                start.X = -1;
                tempDate = tempDate2;

                DrawTasks(g, tempDate, RowHeight, ColumnWidth, start, false);

                for (int j = CurrentColumn; j < ColumnsPerPage; j++)
                {
                    // Exact DateTime equality, time of day included, so only SelectedDay values
                    // with the same time as the cell dates get the border.
                    if (tempDate == SelectedDay)
                    {
                        g.DrawRectangle(Pens.Black, start.X, start.Y, ColumnWidth - 1, RowHeight - 1);
                        g.DrawRectangle(Pens.Black, start.X + 1, start.Y + 1, ColumnWidth - 3, RowHeight - 3);
                    }

                    start.X += ColumnWidth;
                    tempDate = tempDate.AddDays(1);
                }

                start.X = -1;

                start.Y += RowHeight;
            }

            // Each ghost is drawn once and emptied, so a repaint with no new mouse move removes
            // it; a resize ghost wins over a drag ghost.
            if (Global.HPPMode && resizeTask != Rectangle.Empty)
            {
                Pen p = new Pen(Color.Gray, 2);
                g.DrawRectangle(p, resizeTask);

                resizeTask = Rectangle.Empty;

            }
            else if (Global.HPPMode && dragTask != Rectangle.Empty)
            {
                Pen p = new Pen(Color.Gray, 2);
                g.DrawRectangle(p, dragTask);

                dragTask = Rectangle.Empty;
            }
        }

        /// <summary>
        /// The 14-pixel header strip lies inside the 16-pixel band that the mouse handlers treat as
        /// header. Only bottom and right lines are drawn, so neighbouring cells share one line.
        /// </summary>
        public void DrawCell(Graphics g, DateTime date, float rowHeight, float columnWidth, PointF start, bool printing, bool showDay)
        {
            g.FillRectangle(
                WorkingDay(date) ? Brushes.White : Brushes.WhiteSmoke, 
                start.X, start.Y, columnWidth - 1, rowHeight - 1);

            g.FillRectangle(Brushes.Gainsboro, start.X, start.Y, columnWidth - 1, 14);

            g.DrawLine(Pens.Gray, start.X, start.Y + rowHeight - 1, start.X + columnWidth - 1, start.Y + rowHeight - 1);

            g.DrawLine(Pens.Gray, start.X + columnWidth - 1, start.Y, start.X + columnWidth - 1, start.Y + rowHeight - 1);

            var text = "";

            // On screen the first of a month gets its abbreviated month name before the day
            // number.
            if (!printing && date.Day == 1)
            {
                text = $"{date:MMM} ";
            }

            text += date.Day;

            // On screen the number is always drawn; when printing, showDay decides.
            if (!printing || showDay)
            {
                g.DrawString(
                    text,
                    font,
                    Brushes.Black,
                    new Rectangle(start.X, start.Y, columnWidth - 4, 14),
                    format);
            }
        }

        /// <summary>
        /// The RowHeight and ColumnWidth parameters hide the fields, so sizes passed by the caller
        /// are used rather than the on-screen ones.
        /// </summary>
        public void DrawTasks(Graphics g, DateTime date, float RowHeight, float ColumnWidth, PointF start, bool printing)
        {
            if (MPPCalendar != null)
            {
                MPPCalendar.DrawWeekTasks(g, date, RowHeight, ColumnWidth, start, printing);
            }
        }

        public void SetSelectedID(int mID)
        {
            if (MPPCalendar != null)
            {
                MPPCalendar.SelectedID = mID;
            }
        }

        public void ShowTaskInfo()
        {
            if (MPPCalendar != null)
            {
                MPPCalendar.ShowTaskInfo();
            }
        }

        public void ShowNotes()
        {
            if (MPPCalendar != null)
            {
                MPPCalendar.ShowNotes();
            }
        }

        public bool HasInfo()
        {
            return MPPCalendar != null && MPPCalendar.HasInfo();
        }

        public bool HasNotes()
        {
            return MPPCalendar != null && MPPCalendar.HasNotes();
        }

        public void AddOverflowForWeek(DateTime currentDate, SortedList overflows, float RowHeight)
        {
            if (MPPCalendar != null)
            {
                MPPCalendar.AddOverflowForWeek(currentDate, overflows, RowHeight);
            }
        }

        /// <summary>
        /// Weeks start on Sunday when MPPCalendar is null: a Wednesday startDate has DayOfWeek 3
        /// and moves back three days; FinishDate moves forward to the Saturday of its week.
        /// </summary>
        public void SetDates(DateTime startDate, DateTime finishDate)
        {
            SelectedDay = startDate;
            if (MPPCalendar != null)
            {
                StartDate = startDate.AddDays(-1 * MPPCalendar.ShiftedDayOfWeek(startDate));
                FinishDate = finishDate.AddDays(-1 * MPPCalendar.ShiftedDayOfWeek(finishDate) + 6);
            }
            else
            {
                StartDate = startDate.AddDays(-1 * (int)startDate.DayOfWeek);
                FinishDate = finishDate.AddDays(-1 * (int)finishDate.DayOfWeek + 6);
            }
            CurrentDate = StartDate;
            // From a Sunday StartDate to a Tuesday 16 days later: 16 / 7 = 2, plus 1 gives 3 rows.
            TotalRows = finishDate.Subtract(StartDate).Days / 7 + 1;
        }

        public int GetRowsCount()
        {
            return TotalRows;
        }

        public void SetDate(DateTime date)
        {
            CurrentDate = date;
            // Whole weeks since StartDate, truncated.
            CurrentRow = date.Subtract(StartDate).Days / 7;
        }

        public DateTime GetDate() => CurrentDate;

        /// <summary>
        /// Prefers the arrow-navigation day only while that mode is on and a day has been stored.
        /// </summary>
        public DateTime GetSelectedDay()
        {
            return NavigationSelectedDay != DateTime.MinValue && NavigatedWithArrows ?
                NavigationSelectedDay :
                SelectedDay;
        }

        public void SetSelectedDay(DateTime selectedDay)
        {
            NavigationSelectedDay = selectedDay;

            var navigationRowIndex = CurrentRow;
            // C# division truncates toward zero, so days before StartDate are shifted down by one:
            // 3 days before gives 0, then -1.
            var selectedDayRowIndex = selectedDay.Subtract(StartDate).Days / 7 + (selectedDay < StartDate ? -1 : 0);

            var selectedDayIsInThePast = selectedDayRowIndex < 0;
            var currentCtrlIsInThePast = navigationRowIndex < 0;

            // Rows are grouped into pages of RowsPerPage and the page of the top row is compared
            // with the selected day's page; with RowsPerPage 4, row 5 is page 1 and row 9 page 2,
            // so the day lies on the next page.
            var selectedDayIsInPreviousPage = (navigationRowIndex / RowsPerPage + (currentCtrlIsInThePast ? -1 : 0)) > (selectedDayRowIndex / RowsPerPage + (selectedDayIsInThePast ? -1 : 0));
            var selectedDayIsInNextPage = (navigationRowIndex / RowsPerPage + (currentCtrlIsInThePast ? -1 : 0)) < (selectedDayRowIndex / RowsPerPage + (selectedDayIsInThePast ? -1 : 0));

            // An earlier page scrolls back a full page, a later page scrolls forward only one row;
            // otherwise CurrentRow moves to the selected day's row and CurrentDate is left
            // unchanged.
            if (selectedDayIsInPreviousPage)
            {
                CurrentRow -= RowsPerPage;
                CurrentDate = StartDate.AddDays(CurrentRow * 7);
            }
            else if (selectedDayIsInNextPage)
            {
                CurrentRow += 1;
                CurrentDate = StartDate.AddDays(CurrentRow * 7);
            }
            else
            {
                CurrentRow = selectedDay.Subtract(StartDate).Days / 7 + (selectedDay < StartDate ? -1 : 0);
            }

            SelectedDay = selectedDay;
        }

        public void SetNavigatedWithArrows(bool navigatedWithArrows) => NavigatedWithArrows = navigatedWithArrows;

        public void SetLabel()
        {
            // CurrentDate plus 6 is the last day of the top week, so the label names the month
            // that week ends in.
            OnMonthLabelChanged?.Invoke(CurrentDate.AddDays(6).ToString("MMMM yyyy"));
        }

        private bool WorkingDay(DateTime day)
        {
            // Without a calendar, Monday to Friday count as working days.
            return MPPCalendar != null ? MPPCalendar.WorkingDay(day) : day.DayOfWeek != DayOfWeek.Sunday && day.DayOfWeek != DayOfWeek.Saturday;
        }

        /// <summary>
        /// Any positive amount moves exactly one week earlier and any negative one week later;
        /// nothing moves while a resize is active.
        /// </summary>
        public void SetVScroll(int rows)
        {
            if (Global.HPPMode && resizingState == ResizingState.RESIZING) return;

            if (rows > 0) rows = 1;
            if (rows < 0) rows = -1;

            CurrentRow += (-rows);
            CurrentDate = StartDate.AddDays(CurrentRow * 7);

            SetLabel();
            Refresh();
        }

        public void SetVBScroll(int row)
        {
            CurrentRow = row;
            // SelectedDay is taken from the previous top day at 08:00, before CurrentDate is
            // recomputed for the new row.
            CurrentDate = CurrentDate.Date + new TimeSpan(8, 0, 0);
            SelectedDay = CurrentDate;
            CurrentDate = StartDate.AddDays(CurrentRow * 7);
            SetLabel();
            Refresh();
        }

        public int GetRow()
        {
            return CurrentRow;
        }

        public int GetRowsPerPage()
        {
            return RowsPerPage;
        }

        public void SetRowsPerPage(int rows)
        {
            // Zero is ignored so RowHeight is never divided by zero.
            if (rows != 0)
            {
                RowsPerPage = rows;
                RowHeight = Height / RowsPerPage;
            }
        }

        public void ShowOptions()
        {
            // Repaints only when SetCalendar returns true.
            if (MPPCalendar != null && MPPCalendar.SetCalendar())
            {
                Refresh();
            }
        }
    }
}
