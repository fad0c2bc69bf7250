/*
 * Draws an interactive board of agile tasks laid out in columns, where the columns are either the
 * file's board status columns or its sprints, and lets the user scroll, search, select and drag
 * cards and add tasks or columns. Fill groups the view's tasks into sorted per-column lists.
 * OnPaint measures card heights into caches, lays the cards out and records a hit-test list of
 * clickable rectangles, which the mouse handlers read until the next paint. A drag runs through
 * OnMouseDown, OnMouseMove and OnMouseUp, and the drop is committed by MoveTaskTo, which rewrites
 * ordering ids. Text boxes, dialogs, menus and message boxes are left to the host through Action
 * callbacks.
 */
namespace Velvario.HPV_Solo.src.Screens.Task_Board
{
    using AlveTra.PseudoDrawing;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using AlveTra;
    using AlveTra.Screens;
    using AlveTra.PseudoInteractions;
    using AlveTra.Utility;
    using Velvario.MPPPCL.Mpp;
    using Velvario.MPPPCL.Mpp.UndoRedo;
    using Velvario.MPPPCL.Support.Collections;
    using Task = Velvario.MPPPCL.Mpp.Task;

    /// <summary>
    /// Input arrives through the public On* methods rather than through overrides. The two scroll
    /// bars are created here but exposed as public fields. Every Action callback is invoked with
    /// ?., so an unset callback does nothing.
    /// </summary>
    public class STaskBoard : ScreenControl
    {
        /// <summary>
        /// Set from Global.app.mFile at construction and replaced by each Fill; column titles,
        /// sprints and task moves all read this file.
        /// </summary>
        private MPPFile mppFile;

        private readonly Color BackgroundColor = Color.FromArgb(255, 230, 230, 230);
        private readonly Color AddNewTaskPlusBackgroundColor = Color.FromArgb(255, 37, 99, 35);
        private readonly Color OutlineColor = Color.FromArgb(255, 37, 99, 35);
        private readonly Brush ColumnTitleBrush = new SolidBrush(Color.FromArgb(255, 68, 68, 68));
        private readonly Brush AddNewColumnTitleBrush = new SolidBrush(Color.FromArgb(255, 49, 117, 40));
        private readonly Brush TaskResourceSeparatorBrush = new SolidBrush(Color.FromArgb(255, 210, 210, 210));
        /// <summary>
        /// The three Moving brushes use alpha 120 instead of 255, so the dragged card is drawn
        /// semi-transparent over the board.
        /// </summary>
        private readonly Brush MovingTaskResourceSeparatorBrush = new SolidBrush(Color.FromArgb(120, 210, 210, 210));
        private readonly Brush TaskNameBrush = new SolidBrush(Color.FromArgb(255, 68, 68, 68));
        private readonly Brush MovingTaskNameBrush = new SolidBrush(Color.FromArgb(120, 68, 68, 68));
        private readonly Brush TaskBackgroundBrush = Brushes.White;
        private readonly Brush MovingTaskBackgroundBrush = new SolidBrush(Color.FromArgb(120, 255, 255, 255));
        private readonly Brush TaskPlaceholderBrush = new SolidBrush(Color.FromArgb(255, 105, 105, 105));
        private readonly Font ColumnTitleFont = new Font("Arial", 11, FontStyle.Bold);
        private readonly Font TaskNameFont = new Font("Arial", 10, FontStyle.Regular);
        private readonly Font TaskResourceNamesFont = new Font("Arial", 8, FontStyle.Regular);
        private readonly StringFormat ColumnTitleStringFormat = new StringFormat();
        private readonly StringFormat StringFormatWordTrimming = new StringFormat();

        private const int TopMargin = 46;
        private const int LeftMargin = 54;
        /// <summary>
        /// The column pitch is ColumnWidth + ColumnHorizontalSpace = 240, so column i starts at
        /// LeftMargin + i * 240 in content coordinates; column 2, for example, starts at 54 + 480 =
        /// 534.
        /// </summary>
        private const int ColumnWidth = 212;
        private const int ColumnHorizontalSpace = 28;
        private const int ColumnVerticalSpace = 12;
        private const int ColumnTitleWidth = 36;
        private const int ColumnTitleHeight = 18;
        private const int ColumnTitleBottomPadding = 20;
        /// <summary>
        /// HeaderHeight = 46 + 18 + 20 = 84 pixels. Titles are drawn above it, and task cards, the
        /// vertical scroll bar and the clip rectangle all start at it.
        /// </summary>
        private const int HeaderHeight = TopMargin + ColumnTitleHeight + ColumnTitleBottomPadding;
        private const int AddNewTaskPlusWidth = 36;
        private const int AddNewTaskTextWidth = 176;
        private const int AddNewTaskHeight = 36;
        private const int AddNewTaskBoxHeight = 108;
        private const int TaskNameWidth = 180;
        private const int TaskNameTopMargin = 14;
        private const int TaskNameBottomMargin = 15;
        private const int TaskNameLeftMargin = 13;
        private const int TaskResourceSeparatorWidth = 180;
        /// <summary>
        /// Besides indenting the separator, this 16-pixel value is the thickness of both scroll
        /// bars and the right-hand padding in ComputeTotalWidth.
        /// </summary>
        private const int TaskResourceSeparatorLeftMargin = 16;
        private const int TaskResourceNamesWidth = 168;
        private const int TaskResourceNamesTopMargin = 12;
        private const int TaskResourceNamesBottomMargin = 13;
        private const int TaskResourceNamesLeftMargin = 31;
        private const int ResourceNamesIconLeftMargin = TaskNameLeftMargin;
        private const int ResourceNamesIconSize = 13;

        /// <summary>
        /// Per-task card measurements. TaskHeight is the full card height built by
        /// GetTaskDataDrawOffsets, and layout, scroll extents and the drag placeholder all use it.
        /// </summary>
        struct TaskDataDrawOffsets
        {
            public int TaskHeight;
            public int TaskNameHeight;
            public int ResourceNamesHeight;
        }

        /// <summary>
        /// A rectangle recorded during painting for hit-testing. Body elements are in content
        /// coordinates, with scroll offsets not applied. Header elements use a screen Y because the
        /// header never scrolls vertically. Task is set only for Type.Task.
        /// </summary>
        class ClickableElement
        {
            public enum Types { AddNewTask, AddNewTaskTextBoxPlaceholder, AddNewTaskClose, AddNewTaskAdd, AddNewColumn, Search, Task, BoardColumnTitle, SprintTitle };
            public Types Type;
            public int X, Y, Width, Height;
            public Velvario.MPPPCL.Mpp.Task Task;
        }

        /// <summary>
        /// Key is the column index, the position in BoardColumns or Sprints; value is that column's
        /// tasks in taskBoardComparer order. Rebuilt by PrefetchTasks.
        /// </summary>
        private readonly Dictionary<int, List<Task>> allTasksByColumn = new Dictionary<int, List<Task>>();
        /// <summary>
        /// These three caches are keyed by Task.UniqueID and are cleared together whenever the
        /// measurements may be stale.
        /// </summary>
        private readonly Dictionary<int, int> cachedTaskNameHeight = new Dictionary<int, int>();
        private readonly Dictionary<int, int> cachedResourceNamesHeight = new Dictionary<int, int>();
        private readonly Dictionary<int, TaskDataDrawOffsets> cachedTaskDrawOffsets = new Dictionary<int, TaskDataDrawOffsets>();
        /// <summary>
        /// Both lists are cleared and refilled on every OnPaint, so the mouse handlers hit-test
        /// against the geometry of the most recent paint only.
        /// </summary>
        private readonly List<ClickableElement> headerClickableElements = new List<ClickableElement>();
        private readonly List<ClickableElement> clickableElements = new List<ClickableElement>();
        /// <summary>
        /// Snapshot of the view's filtered tasks, taken in Fill. RefreshScreen(true) regroups this
        /// snapshot and does not reread the view.
        /// </summary>
        private Task[] allViewTasks = new Task[0];
        /// <summary>
        /// The column whose title is being renamed. RenameBoardColumn captures it so that
        /// SetNewBoardColumnName still edits that column after the mouse has moved on.
        /// </summary>
        private int activeColumnIndex = -1;
        /// <summary>
        /// Height in pixels of the tallest column, computed by ComputeTotalHeight and used to size
        /// the vertical scroll range.
        /// </summary>
        private int maximumColumnHeight = 0;
        private int totalWidth = 0;
        /// <summary>
        /// The scroll offsets are the negated scroll bar values: a bar value of 120 gives an offset
        /// of -120. Adding an offset converts content coordinates to screen coordinates, and
        /// subtracting it converts back.
        /// </summary>
        private int scrollOffsetX = 0;
        private int scrollOffsetY = 0;
        private Point mousePosition;
        private Point mouseDownLocation;
        private int mouseDownOffsetY = 0;
        /// <summary>
        /// Running Y cursor while one column is painted. DrawNewTask, DrawTask and the skip
        /// branches in OnPaint each advance it by the element's height plus spacing.
        /// </summary>
        private int currentTaskY;
        /// <summary>
        /// The column under the most recent mouse event, clamped to the existing columns; the
        /// column menu commands act on it.
        /// </summary>
        private int currentColumnIndex = -1;
        private readonly Pen TaskOutlinePen;
        /// <summary>
        /// Measuring text needs a Graphics, so code that has none sets this flag, and OnPaint then
        /// remeasures every task before drawing.
        /// </summary>
        private bool mustRefreshDrawOffsetsCache = false;
        /// <summary>
        /// Either the very same dictionary object as allTasksByColumn, which means no search is
        /// active, or a separate dictionary holding search results; the code tells the two apart by
        /// reference.
        /// </summary>
        private Dictionary<int, List<Task>> filteredTasksByColumn;

        public readonly VScrollBarAdv vScrollBar;
        public readonly HScrollBarAdv hScrollBar;
        private readonly Timer scrollTimer;
        /// <summary>
        /// The screen area below the header. Task drawing is clipped to it, so scrolled cards
        /// cannot draw over the column titles.
        /// </summary>
        private Rectangle headerClipRectangle;

        public Task SelectedTask { get { return selectedTask; } }
        private Task selectedTask;
        /// <summary>
        /// Where inside the card the mouse went down. While dragging, the card is drawn at the
        /// mouse position minus this offset, so it does not jump under the cursor.
        /// </summary>
        private int selectedTaskOffsetX;
        private int selectedTaskOffsetY;

        private bool showAddNewTaskBox = false;

        private bool movingTask = false;
        /// <summary>
        /// Non-null only during a drag; it marks the gap where the dragged card would land.
        /// </summary>
        private PlaceholderTask placeholderTask;
        private TaskBoardComparer taskBoardComparer;
        /// <summary>
        /// Chosen in Fill to match the board kind. It assigns the ordering ids that
        /// taskBoardComparer sorts by.
        /// </summary>
        private OrderingId orderingIdHelper;
        private bool isSprintPlanningBoard;

        public Action<MPPFile, ArrayList> ShowAssignResources;
        public Action<Task> ShowTaskInfo;
        public Action<Task> ShowTaskNotes;
        public Action<Task, Boolean> ShowRecurringTaskInfo;

        public Action<Point, Size> ShowAddTaskTextBox;
        public Action<bool> HideAddTaskTextBox;

        public Action<Point, Size> ShowNewColumnTextBox;
        public Action HideNewColumnTextBox;

        public Action<Point, Size, String> ShowBoardColumnTextBox;
        public Action HideBoardColumnTextBox;

        public Action<String, String> ShowMessageBox;
        public Action ShowTaskContextMenu;
        public Action ShowSprintTitleContextMenu;
        public Action ShowBoardColumnContextMenu;

        public Action RefreshHorizontalScroll;

        /// <summary>
        /// The outline pen is built before Initialize runs. Initialize places the scroll bars from
        /// the current Width and Height, and OnResize repeats the placement with the size at that
        /// time.
        /// </summary>
        public STaskBoard()
        {
            TaskOutlinePen = new Pen(new SolidBrush(OutlineColor), 2);
            vScrollBar = new VScrollBarAdv();
            hScrollBar = new HScrollBarAdv();
            scrollTimer = new Timer();
            Initialize();
        }

        /// <summary>
        /// The view argument is not used; tasks are loaded later through Fill.
        /// </summary>
        public STaskBoard(Velvario.MPPPCL.Mpp.ViewData view) : this() { }

        /// <summary>
        /// Both scroll bars use TaskResourceSeparatorLeftMargin, 16 pixels, as their thickness. The
        /// vertical bar begins at HeaderHeight, so it runs beside the task area only. Each arrow or
        /// page click moves 10 pixels.
        /// </summary>
        private void Initialize()
        {
            // setup task name string format
            ColumnTitleStringFormat.Trimming = StringTrimming.EllipsisCharacter;
            ColumnTitleStringFormat.FormatFlags = StringFormatFlags.NoWrap;

            StringFormatWordTrimming.Trimming = StringTrimming.Word;
            mppFile = Global.app.mFile;
            vScrollBar.Name = "vScrollBar";
            vScrollBar.Location = new Point(Width - TaskResourceSeparatorLeftMargin, HeaderHeight);
            vScrollBar.Size = new Size(TaskResourceSeparatorLeftMargin, Height - HeaderHeight);
            vScrollBar.Minimum = 0;
            vScrollBar.SmallChange = 10;
            vScrollBar.LargeChange = 10;
            vScrollBar.Scroll += VScrollBar_Scroll;
            vScrollBar.Value = 0;
            hScrollBar.Name = "hScrollBar";
            hScrollBar.Location = new Point(0, Height - TaskResourceSeparatorLeftMargin);
            hScrollBar.Size = new Size(Width, TaskResourceSeparatorLeftMargin);
            hScrollBar.Minimum = 0;
            hScrollBar.SmallChange = 10;
            hScrollBar.LargeChange = 10;
            hScrollBar.Scroll += HScrollBar_Scroll;
            hScrollBar.Value = 0;
            headerClipRectangle = new Rectangle(0, HeaderHeight, Width, Height - HeaderHeight);
        }

        /// <summary>
        /// Marks the selected task 100% complete by passing the string "100%" to the field setter,
        /// then flags unsaved changes. The refresh passes newItems false, which remeasures the
        /// cards but keeps the current column grouping.
        /// </summary>
        public void MarkTaskCompleted()
        {
            if (selectedTask == null) { return; }

            selectedTask.SetField((int)HPField.PercentComplete, "100%", true);
            Global.app.changesWereMade = true;
            RefreshScreen(false);
        }

        /// <summary>
        /// DeleteItem removes the task from the view. Clearing Filled then makes Fill rebuild from
        /// the view, so the deleted card disappears and nothing stays selected.
        /// </summary>
        public void DeleteTaskMenuItem()
        {
            if (DeleteItem())
            {
                selectedTask = null;
                Filled = false;
                Fill(View.mFile, View.Name);
                Global.app.changesWereMade = true;
                Invalidate(true);
            }
        }

        /// <summary>
        /// currentColumnIndex comes from the last mouse event, and any exception is swallowed, so
        /// the command then does nothing. RefreshScreen(true) regroups the tasks because the
        /// columns' indices change with the move.
        /// </summary>
        public void MoveRightBoardColumn()
        {
            try
            {
                BoardColumn boardColumn = mppFile.BoardColumns[currentColumnIndex];
                mppFile.BoardColumns.MoveRight(boardColumn);
                Global.app.changesWereMade = true;
                RefreshScreen(true);
            }
            catch { }
        }

        /// <summary>
        /// Same flow as MoveRightBoardColumn, moving the column one place to the left.
        /// </summary>
        public void MoveLeftBoardColumn()
        {
            try
            {
                BoardColumn boardColumn = mppFile.BoardColumns[currentColumnIndex];
                mppFile.BoardColumns.MoveLeft(boardColumn);
                Global.app.changesWereMade = true;
                RefreshScreen(true);
            }
            catch { }
        }

        /// <summary>
        /// Only DeleteResult.Ok changes the board, and only NotEmpty shows a message; any other
        /// result or exception leaves the board as it was.
        /// </summary>
        public void DeleteBoardColumn()
        {
            try
            {
                BoardColumn boardColumn = mppFile.BoardColumns[currentColumnIndex];
                BoardColumns.DeleteResult deleteResult = mppFile.BoardColumns.Delete(boardColumn);
                if (deleteResult == BoardColumns.DeleteResult.Ok)
                {
                    RefreshScreen(true);
                    Global.app.changesWereMade = true;
                }
                else if (deleteResult == BoardColumns.DeleteResult.NotEmpty)
                {
                    ShowMessageBox?.Invoke(Global.lang.HPVDictionary["kAgileTaskBoardNotEmptyColumn"].ToString(), Global.ProductName);
                }
            }
            catch { }
        }

        /// <summary>
        /// Records the column as activeColumnIndex and asks the host to overlay a text box on its
        /// title. Adding scrollOffsetX turns the content X into a screen X: column 2 scrolled by
        /// 100 gives 54 + 2 * 240 - 100 = 434.
        /// </summary>
        public void RenameBoardColumn()
        {
            try
            {
                activeColumnIndex = currentColumnIndex;
                BoardColumn boardColumn = mppFile.BoardColumns[activeColumnIndex];
                int x = LeftMargin + boardColumn.Index * (ColumnWidth + ColumnHorizontalSpace) + scrollOffsetX;
                int y = TopMargin;
                Size size = new Size(ColumnWidth, ColumnTitleHeight);
                Point point = new Point(x, y);
                ShowBoardColumnTextBox?.Invoke(point, size, boardColumn.Title);
            }
            catch { }
        }

        /// <summary>
        /// Empty text is ignored. The method uses activeColumnIndex rather than currentColumnIndex,
        /// because mouse moves after the rename began keep changing currentColumnIndex.
        /// </summary>
        public void SetNewBoardColumnName(string newText)
        {
            if (string.IsNullOrEmpty(newText)) { return; }

            BoardColumn boardColumn = mppFile.BoardColumns[activeColumnIndex];
            boardColumn.SetTitle(newText);
            Global.app.changesWereMade = true;
            RefreshScreen(false);
        }

        /// <summary>
        /// The overlay text boxes are hidden because they were placed in screen coordinates for the
        /// old size. The vertical bar is shortened and the horizontal bar narrowed by 16 pixels so
        /// the two do not overlap in the corner.
        /// </summary>
        public void OnResize()
        {
            HideNewColumnTextBox?.Invoke();
            HideBoardColumnTextBox?.Invoke();
            vScrollBar.Location = new Point(Width - TaskResourceSeparatorLeftMargin, HeaderHeight);
            vScrollBar.Size = new Size(TaskResourceSeparatorLeftMargin, Height - HeaderHeight - TaskResourceSeparatorLeftMargin);
            hScrollBar.Location = new Point(0, Height - TaskResourceSeparatorLeftMargin);
            hScrollBar.Size = new Size(Width - TaskResourceSeparatorLeftMargin, TaskResourceSeparatorLeftMargin);
            headerClipRectangle = new Rectangle(0, HeaderHeight, Width, Height - HeaderHeight);
            ComputeTotalWidth();
            ComputeTotalHeight();
            Invalidate(true);
        }

        /// <summary>
        /// Clears the measurement caches and regroups the tasks when newItems is true. Remeasuring
        /// waits for the next OnPaint through mustRefreshDrawOffsetsCache. preserveFocus is not
        /// used here.
        /// </summary>
        public override void RefreshScreen(bool newItems, bool preserveFocus = false)
        {
            mustRefreshDrawOffsetsCache = true;
            RegenerateCache(newItems);
            ComputeTotalHeight();
            SetOptions();
            Invalidate(true);
        }

        /// <summary>
        /// View.DeleteTask takes a row index, so the selected task is looked up by reference among
        /// the view's visible tasks. Returns false without deleting when nothing is selected or the
        /// task is not among the visible tasks.
        /// </summary>
        public override bool DeleteItem()
        {
            if (selectedTask == null) { return false; }
            int row = -1;
            List<Task> tasks = View.GetVisibleTasks();
            for (int i = 0; i < tasks.Count; ++i)
            {
                if (selectedTask == tasks.ElementAt(i))
                {
                    row = i;
                    break;
                }
            }

            if (row == -1) { return false; }

            View.DeleteTask(row);
            return true;
        }

        /// <summary>
        /// Passes the file and a one-element list holding the selected task to the host's resource
        /// assignment callback; nothing happens without a selection.
        /// </summary>
        public override void showAssignResources()
        {
            if (selectedTask == null) { return; }
            Velvario.MPPPCL.Support.Collections.ArrayList tasks = new Velvario.MPPPCL.Support.Collections.ArrayList() { selectedTask };
            if (tasks.Count > 0)
            {
                ShowAssignResources?.Invoke(mppFile, tasks);
            }
        }

        /// <summary>
        /// Behaves exactly as showAssignResources.
        /// </summary>
        public override void SetAssignments()
        {
            if (selectedTask == null) { return; }
            Velvario.MPPPCL.Support.Collections.ArrayList tasks = new Velvario.MPPPCL.Support.Collections.ArrayList() { selectedTask };
            if (tasks.Count > 0)
            {
                ShowAssignResources?.Invoke(mppFile, tasks);
            }
        }

        /// <summary>
        /// The recurring-task dialog is used only when Recurring is set and true and RecurringTask
        /// exists. A null Recurring flag counts as non-recurring.
        /// </summary>
        public override void TaskInformation()
        {
            if (selectedTask == null) { return; }
            if (selectedTask.Recurring == null || !(bool)selectedTask.Recurring || selectedTask.RecurringTask == null)
            {
                ShowTaskInfo?.Invoke(selectedTask);
            }
            else
            {
                ShowRecurringTaskInfo?.Invoke(selectedTask, true);
            }
        }

        /// <summary>
        /// Also does nothing for a task whose IsNull is set.
        /// </summary>
        public override void TaskNotes()
        {
            if (selectedTask == null || selectedTask.IsNull) { return; }

            ShowTaskNotes?.Invoke(selectedTask);
        }

        /// <summary>
        /// Appends a task after the view's visible tasks, marks it agile and puts it in the board
        /// column and the sprint with unique id 0, with both ordering ids 0. Equal ordering ids
        /// make taskBoardComparer fall back to start date and then UniqueID. Fill then rebuilds the
        /// board so the card appears.
        /// </summary>
        public void AddNewTask(string taskName)
        {
            if (string.IsNullOrEmpty(taskName)) { return; }

            Task task = View.InsertTask(View.GetVisibleTasks().Count);
            task.SetField((int)HPField.TaskName, taskName, true);
            task.Agile = new MPPBool(mppFile, true);
            task.BoardStatus = mppFile.BoardColumns.GetByUniqueId(0);
            task.BoardStatusColumnOrderingId = 0;
            task.NextAvailableBoardStatusColumnOrderingId = 0;
            task.Sprint = mppFile.Sprints.GetByUniqueId(0);
            task.SprintColumnOrderingId = 0;
            task.NextAvailableSprintColumnOrderingId = 0;
            Global.app.changesWereMade = true;
            Filled = false;
            Fill(View.mFile, View.Name);
        }

        public override void InsertNewItem() { }

        /// <summary>
        /// On a first fill, Global.app.SwitchFill is forced to true around base.Fill and its saved
        /// value is restored afterwards. The view's English name sets the board kind: "Sprint
        /// Planning Board" groups by sprint with sprint ordering ids, and any other name groups by
        /// board status column. Cards are measured on the next paint.
        /// </summary>
        public override void Fill(MPPFile mFile, string ViewName)
        {
            bool swapFill = Global.app.SwitchFill;
            mppFile = mFile;
            if (!Filled && !Global.app.SwitchFill)
            {
                Global.app.SwitchFill = true;
            }
            base.Fill(mFile, ViewName);
            Global.app.SwitchFill = swapFill;
            Filled = true;
            ViewData viewData = mFile.Views[ViewName];
            isSprintPlanningBoard = viewData.EnglishName == "Sprint Planning Board";
            taskBoardComparer = new TaskBoardComparer(isSprintPlanningBoard);
            if (isSprintPlanningBoard)
            {
                orderingIdHelper = new SprintColumnOrderingId();
            }
            else
            {
                orderingIdHelper = new BoardStatusColumnOrderingId();
            }
            allViewTasks = viewData.AllFiltredTasks.Cast<Task>().ToArray();
            mustRefreshDrawOffsetsCache = true;
            RegenerateCache(true);
            ComputeTotalHeight();
            SetOptions();
        }

        /// <summary>
        /// Filtering is offered only when the view's English name is exactly "TaskBoard".
        /// </summary>
        protected override void SetOptions()
        {
            base.SetOptions();
            CanFilter = !string.IsNullOrEmpty(View.EnglishName) && View.EnglishName.Equals("TaskBoard");
            CanViewTaskInformation = true;
            CanViewTaskNotes = true;
            HasSplitter = false;
        }

        /// <summary>
        /// Paints in two layers: the header scrolls only horizontally, while the clipped body
        /// scrolls both ways. The offsets are read from the scroll bars on every paint, so code
        /// that sets a bar's Value directly only needs to invalidate.
        /// </summary>
        public void OnPaint(PaintEventArgs e)
        {
            // The relative position of the contents with respect to the page
            scrollOffsetX = -Clamp(hScrollBar.Minimum, hScrollBar.Maximum, hScrollBar.Value);
            // Clamping stops a bar value outside its range from shifting the content past the
            // scroll extent.
            scrollOffsetY = -Clamp(vScrollBar.Minimum, vScrollBar.Maximum, vScrollBar.Value);

            e.Graphics.Clear(BackgroundColor);
            headerClickableElements.Clear();
            clickableElements.Clear();

            // The two Save calls are matched by the two Restore calls at the end of the method.
            e.Graphics.Save();
            e.Graphics.TranslateTransform(scrollOffsetX, 0);

            // draw column titles
            if (isSprintPlanningBoard)
            {
                for (int i = 0; i < mppFile.Sprints.Count; ++i)
                {
                    Sprint sprint = mppFile.Sprints[i];
                    DrawColumnTitle(e.Graphics, sprint);
                }
            }
            else
            {
                for (int i = 0; i < mppFile.BoardColumns.Count; ++i)
                {
                    BoardColumn boardColumn = mppFile.BoardColumns[i];
                    DrawColumnTitle(e.Graphics, boardColumn);
                }

                if (Global.HPPMode)
                {
                    DrawAddNewColumn(e.Graphics);
                }
            }

            // Undoes the horizontal shift so the clip rectangle is set in screen coordinates, then
            // shifts again for the body.
            e.Graphics.TranslateTransform(-scrollOffsetX, 0);

            e.Graphics.SetClip(headerClipRectangle, CombineMode.Replace);
            e.Graphics.TranslateTransform(scrollOffsetX, 0);

            e.Graphics.Save();
            e.Graphics.TranslateTransform(0, scrollOffsetY);

            // draw tasks
            int selectedTaskX = 0, selectedTaskY = 0;
            // Measuring happens here because it needs this Graphics; it also recomputes both
            // scroll extents.
            if (mustRefreshDrawOffsetsCache)
            {
                CacheTaskDrawOffsets(e.Graphics);
                mustRefreshDrawOffsetsCache = false;
            }
            for (int columnIndex = 0; columnIndex < filteredTasksByColumn.Count; columnIndex++)
            {
                // Every column starts 2 pixels below the header, at Y 86.
                currentTaskY = HeaderHeight + 2;

                List<Task> tasks = filteredTasksByColumn[columnIndex];
                int x = LeftMargin + columnIndex * (ColumnWidth + ColumnHorizontalSpace);
                // In HPPMode the first column starts with the add-task button, which moves the
                // cursor down by 36 + 12 = 48 pixels.
                if (Global.HPPMode && columnIndex == 0)
                {
                    DrawNewTask(e.Graphics);
                    if (showAddNewTaskBox)
                    {
                        DrawAddNewTaskBox(e.Graphics, x, currentTaskY);
                        // If the open add-task box lies above the visible area, the board scrolls
                        // up by the overshoot and painting stops. The scroll invalidates, so the
                        // next paint draws the box in view. Cursor 134 with offset -200 gives 134
                        // - 200 - 84 = -150, a scroll of -150.
                        int taskMIddleYEnd = currentTaskY + scrollOffsetY - HeaderHeight;
                        if (taskMIddleYEnd < 0)
                        {
                            ScrollVerticallyBy(taskMIddleYEnd);
                            return;
                        }

                        // The same correction, applied when the box lies left of the visible area.
                        int taskMiddleLeft = x + scrollOffsetX;
                        if (taskMiddleLeft < 0)
                        {
                            ScrollHorizontallyBy(taskMiddleLeft);
                            return;
                        }

                        // 108 is the add-task box height, so the cards below start after the box
                        // plus the spacing.
                        currentTaskY += 108 + ColumnVerticalSpace;
                    }
                }

                int placeholderTaskY = 0;
                for (int rowIndex = 0; rowIndex < tasks.Count; rowIndex++)
                {
                    Task task = tasks[rowIndex];
                    TaskDataDrawOffsets taskDataDrawOffsets = GetCachedTaskDrawOffsets(e.Graphics, task);
                    // The placeholder gap is inserted before the card at RowIndex, which shifts
                    // that card and every later one down by the placeholder height plus spacing.
                    if (placeholderTask != null && placeholderTask.ColumnIndex == columnIndex && placeholderTask.RowIndex == rowIndex)
                    {
                        placeholderTaskY = currentTaskY;
                        currentTaskY += placeholderTask.Height + ColumnVerticalSpace;
                    }

                    // The dragged card keeps its slot in its source column. Its position is
                    // remembered and the card is drawn last, so it floats above the others.
                    if (selectedTask == task && movingTask)
                    {
                        selectedTaskX = x;
                        selectedTaskY = currentTaskY;
                        currentTaskY += taskDataDrawOffsets.TaskHeight;
                        currentTaskY += ColumnVerticalSpace;
                    }
                    else if (currentTaskY + scrollOffsetY > Height || currentTaskY + taskDataDrawOffsets.TaskHeight < -scrollOffsetY + HeaderHeight)
                    {
                        // This card lies entirely below the viewport or above the header line, so
                        // it is skipped but still moves the cursor down, and later cards keep
                        // their positions. A skipped card gets no clickable element, so it cannot
                        // be clicked or used as a drop reference.
                        currentTaskY += taskDataDrawOffsets.TaskHeight;
                        currentTaskY += ColumnVerticalSpace;
                    }
                    else
                    {
                        // DrawTask moves currentTaskY down itself.
                        DrawTask(e.Graphics, task, x, currentTaskY, ref taskDataDrawOffsets);
                    }
                }

                if (placeholderTask != null && placeholderTask.ColumnIndex == columnIndex)
                {
                    // A RowIndex at or beyond the end of the list places the gap after the last
                    // card.
                    if (placeholderTask.RowIndex >= tasks.Count) { placeholderTaskY = currentTaskY; }
                    e.Graphics.FillRectangle(TaskPlaceholderBrush, x, placeholderTaskY, ColumnWidth, placeholderTask.Height);
                }
            }

            // Drawn after every column, so the dragged card is on top.
            if (selectedTask != null && movingTask)
            {
                TaskDataDrawOffsets taskDataDrawOffsets = GetCachedTaskDrawOffsets(e.Graphics, selectedTask);
                DrawTask(e.Graphics, selectedTask, selectedTaskX, selectedTaskY, ref taskDataDrawOffsets);
            }

            e.Graphics.Restore();
            e.Graphics.Restore();
        }

        /// <summary>
        /// X comes from the column's own Index, not the loop counter. The element gets a screen Y
        /// because the header does not scroll vertically.
        /// </summary>
        private void DrawColumnTitle(Graphics graphics, BoardColumn column)
        {
            int x = LeftMargin + column.Index * (ColumnWidth + ColumnHorizontalSpace);
            int y = TopMargin;
            graphics.DrawString(column.Title, ColumnTitleFont, ColumnTitleBrush, new Rectangle(x, y, ColumnWidth, ColumnTitleHeight), ColumnTitleStringFormat);
            headerClickableElements.Add(new ClickableElement() { Type = ClickableElement.Types.BoardColumnTitle, X = x, Y = y, Width = ColumnWidth, Height = ColumnTitleHeight });
        }

        /// <summary>
        /// Sprint variant of the title. Its element type, SprintTitle, sends right-clicks to the
        /// sprint menu.
        /// </summary>
        private void DrawColumnTitle(Graphics graphics, Sprint sprint)
        {
            int x = LeftMargin + sprint.Index * (ColumnWidth + ColumnHorizontalSpace);
            int y = TopMargin;
            graphics.DrawString(sprint.Title, ColumnTitleFont, ColumnTitleBrush, new Rectangle(x, y, ColumnWidth, ColumnTitleHeight), ColumnTitleStringFormat);
            headerClickableElements.Add(new ClickableElement() { Type = ClickableElement.Types.SprintTitle, X = x, Y = y, Width = ColumnWidth, Height = ColumnTitleHeight });
        }

        /// <summary>
        /// Placed one slot past the last column: with 3 columns, at 54 + 3 * 240 = 774.
        /// </summary>
        private void DrawAddNewColumn(Graphics graphics)
        {
            int x = LeftMargin + (ColumnWidth + ColumnHorizontalSpace) * mppFile.BoardColumns.Count;
            int y = TopMargin;
            graphics.DrawString(Global.lang.ValueForKey("kAgileAddNewColumn"), ColumnTitleFont, AddNewColumnTitleBrush, new Rectangle(x, y, ColumnWidth, ColumnTitleHeight), ColumnTitleStringFormat);
            headerClickableElements.Add(new ClickableElement() { Type = ClickableElement.Types.AddNewColumn, X = x, Y = y, Width = ColumnWidth, Height = ColumnTitleHeight });
        }

        /// <summary>
        /// Draws a 36-pixel plus square and a 176-pixel label, which together span the 212-pixel
        /// column; the clickable element covers both. Moves the cursor down 48 pixels, the same
        /// amount ComputeTotalHeight reserves for the button.
        /// </summary>
        private void DrawNewTask(Graphics graphics)
        {
            int x = LeftMargin;
            clickableElements.Add(new ClickableElement() { Type = ClickableElement.Types.AddNewTask, X = x, Y = currentTaskY, Width = ColumnWidth, Height = AddNewTaskHeight });
            graphics.FillRectangle(new SolidBrush(AddNewTaskPlusBackgroundColor), x, currentTaskY, AddNewTaskPlusWidth, AddNewTaskHeight);
            graphics.DrawString("+", new Font("Arial", 18, FontStyle.Bold), Brushes.White, new Point((int)(x + 7.5f), (int)(currentTaskY + 2.5f)));

            x += AddNewTaskPlusWidth;
            graphics.FillRectangle(Brushes.White, x, currentTaskY, AddNewTaskTextWidth, AddNewTaskHeight);
            graphics.DrawString(MPPUtility.RemoveAmp(Global.lang.ValueForKey("kEdit_NewTask")), TaskNameFont, Brushes.Black, x + 10, currentTaskY + 10);

            currentTaskY += AddNewTaskHeight + 12;
        }

        /// <summary>
        /// Lays the card out from top to bottom: a 14-pixel margin, the name, a 15-pixel margin,
        /// and then, only when resources exist, a 1-pixel separator 6 pixels above that point, a
        /// 12-pixel margin and the resource line. These steps mirror GetTaskDataDrawOffsets, so the
        /// card fills exactly TaskHeight.
        /// </summary>
        private void DrawTask(Graphics graphics, Task task, int x, int y, ref TaskDataDrawOffsets taskDataDrawOffsets)
        {
            bool anyResourceNames = task.ResourceNames.Count() > 0;
            // A card whose top is below the visible area gets no clickable element.
            bool draw = y + scrollOffsetY <= Height;

            int originalY = y;
            RectangleF? originalClip = null;
            Rectangle? clip = null;
            bool drawWithoutFill = selectedTask == task && movingTask;
            // The dragged card follows the mouse. The mouse position minus the grab offset gives
            // the card's screen top-left, and subtracting the scroll offsets undoes the body's
            // translation. Drawing is clipped to the card, and the previous clip is restored at
            // the end.
            if (selectedTask == task && movingTask)
            {
                x = mousePosition.X - selectedTaskOffsetX - scrollOffsetX;
                y = mousePosition.Y - selectedTaskOffsetY - scrollOffsetY;
                originalClip = graphics.ClipBounds;
                clip = new Rectangle(x, y, ColumnWidth, taskDataDrawOffsets.TaskHeight);
                graphics.SetClip(clip.Value, CombineMode.Replace);
            }

            // The outline sits one pixel outside the card and uses the unmoved position.
            int taskOutlineX = x - 1, taskOutlineY = y - 1;

            // draw task rectangle
            graphics.FillRectangle((selectedTask == task && movingTask) ? MovingTaskBackgroundBrush : TaskBackgroundBrush, x, y, ColumnWidth, taskDataDrawOffsets.TaskHeight);
            // The image at index 1 is drawn at the card's top right when the task's
            // PercentComplete reports CanShow100Percent.
            if (task.PercentComplete.CanShow100Percent)
            {
                graphics.DrawImage(TaskBoardImages.agileImages.Images[1], x + ColumnWidth - 22, y + 6);
            }
            y += TaskNameTopMargin;

            // draw task name
            if (Global.Platform.Equals(Platform.OSX))
            {
                // On OSX the name is drawn with word trimming and a 2-pixel indent; on other
                // platforms the default format is used. Both rectangles are 5 pixels taller than
                // the measured name height.
                graphics.DrawString(task.Name, TaskNameFont, (selectedTask == task && movingTask) ? MovingTaskNameBrush : TaskNameBrush, new Rectangle(x + TaskNameLeftMargin + (Global.Platform.Equals(Platform.OSX) ? 2 : 0), y, TaskNameWidth, taskDataDrawOffsets.TaskNameHeight + 5), StringFormatWordTrimming);
            }
            else
            {
                graphics.DrawString(task.Name, TaskNameFont, (selectedTask == task && movingTask) ? MovingTaskNameBrush : TaskNameBrush, new Rectangle(x + TaskNameLeftMargin + (Global.Platform.Equals(Platform.OSX) ? 2 : 0), y, TaskNameWidth, taskDataDrawOffsets.TaskNameHeight + 5));
            }

            y += taskDataDrawOffsets.TaskNameHeight;
            y += TaskNameBottomMargin;

            // Without resources the card ends after the name's bottom margin, which matches
            // TaskHeight.
            if (anyResourceNames)
            {
                // draw separator
                graphics.FillRectangle((selectedTask == task && movingTask) ? MovingTaskResourceSeparatorBrush : TaskResourceSeparatorBrush, x + TaskResourceSeparatorLeftMargin, y - 6, TaskResourceSeparatorWidth, 1);
                y += 1;

                // draw resource names
                y += TaskResourceNamesTopMargin;
                // The icon sits 2 pixels above the resource text.
                graphics.DrawImage(TaskBoardImages.agileImages.Images[2], x + ResourceNamesIconLeftMargin, y - 2);

                if (Global.Platform.Equals(Platform.OSX))
                {

                    graphics.DrawString(task.ResourceNames.ToString(), TaskResourceNamesFont,
                        (selectedTask == task && movingTask) ? MovingTaskNameBrush : TaskNameBrush,
                        new Rectangle(x + TaskResourceNamesLeftMargin, y - 4, TaskResourceNamesWidth,
                        taskDataDrawOffsets.ResourceNamesHeight + 10), StringFormatWordTrimming);
                }
                else
                {
                    graphics.DrawString(task.ResourceNames.ToString(), TaskResourceNamesFont,
                        (selectedTask == task && movingTask) ? MovingTaskNameBrush : TaskNameBrush,
                        new Rectangle(x + TaskResourceNamesLeftMargin, y, TaskResourceNamesWidth,
                        taskDataDrawOffsets.ResourceNamesHeight));
                }
            }

            // The selection outline is drawn only when the selected card is not being dragged.
            if (selectedTask == task && !movingTask)
            {
                graphics.DrawRectangle(TaskOutlinePen, taskOutlineX, taskOutlineY, ColumnWidth + 2, taskDataDrawOffsets.TaskHeight);
            }

            // OnPaint has already moved the cursor past the dragged card's slot, so it is not
            // moved again here.
            if (selectedTask != task || !movingTask)
            {
                currentTaskY += taskDataDrawOffsets.TaskHeight;
                currentTaskY += ColumnVerticalSpace;
            }

            // add task clickable item
            if (draw && !drawWithoutFill)
            {
                // The dragged card registers no clickable element, so OnMouseMove cannot pick it
                // as its own drop neighbour.
                clickableElements.Add(new ClickableElement() { Type = ClickableElement.Types.Task, Task = task, X = x, Y = originalY, Width = ColumnWidth, Height = taskDataDrawOffsets.TaskHeight });
            }

            if (originalClip != null)
            {
                graphics.SetClip(originalClip.Value);
            }
        }

        /// <summary>
        /// Turns content coordinates into screen coordinates for the host's text box, which is 4
        /// pixels narrower than the label and 30 pixels high.
        /// </summary>
        private void ShowAddNewTaskTextBox(int x, int y)
        {
            Point point = new Point(x + scrollOffsetX, y + scrollOffsetY);
            Size size = new Size(AddNewTaskTextWidth - 4, 30);
            ShowAddTaskTextBox?.Invoke(point, size);
        }

        /// <summary>
        /// Called on every paint while the box is open, so the host text box is shown again at the
        /// box's current scrolled position each time. The 26-pixel close button at x + 186 ends at
        /// the column's right edge. The Add button and its element sit at the bottom right.
        /// </summary>
        private void DrawAddNewTaskBox(Graphics graphics, int x, int y)
        {
            graphics.FillRectangle(TaskBackgroundBrush, x, y, ColumnWidth, AddNewTaskBoxHeight);

            int addNewTaskBoxCloseButtonX = x + 186, addNewTaskBoxCloseButtonY = y + 1;

            graphics.DrawImage(TaskBoardImages.agileImages.Images[0], x + 186, y + 1);
            clickableElements.Add(new ClickableElement() { Type = ClickableElement.Types.AddNewTaskClose, X = addNewTaskBoxCloseButtonX, Y = addNewTaskBoxCloseButtonY, Width = 26, Height = 26 });

            // outline
            graphics.DrawRectangle(new Pen(new SolidBrush(Color.FromArgb(255, ColumnWidth, ColumnWidth, ColumnWidth)), 1), x + 11, y + 27, 190, 29);

            // placeholder text
            clickableElements.Add(new ClickableElement() { Type = ClickableElement.Types.AddNewTaskTextBoxPlaceholder, X = x + 12, Y = y + ColumnHorizontalSpace, Width = 188, Height = 27 });

            using (StringFormat stringFormat = new StringFormat())
            {
                stringFormat.FormatFlags = StringFormatFlags.NoWrap;
                stringFormat.Trimming = StringTrimming.Character;
                ShowAddNewTaskTextBox(x + 20, y + 35);
            }

            // add text
            using (StringFormat stringFormat = new StringFormat())
            {
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Alignment = StringAlignment.Center;
                graphics.FillRectangle(new SolidBrush(Color.FromArgb(255, 210, 210, 210)), x + 126, y + 74, 75, 25);
                graphics.DrawString(Global.lang.ValueForKey("kAgileAdd"), TaskNameFont, TaskNameBrush, new Rectangle(x + 128, y + 75, 69, 23), stringFormat);
                clickableElements.Add(new ClickableElement() { Type = ClickableElement.Types.AddNewTaskAdd, X = x + 131, Y = y + 74, Width = 70, Height = 25 });
            }
        }

        /// <summary>
        /// Hides the host text box with false and clears the flag, then recomputes the height
        /// because the box no longer reserves space.
        /// </summary>
        private void OnAddNewTaskBoxClose()
        {
            HideAddTaskTextBox?.Invoke(false);
            showAddNewTaskBox = false;
            ComputeTotalHeight();
            Invalidate(true);
        }

        /// <summary>
        /// Opens the box and makes column 0 taller; the next paint shows the host text box.
        /// </summary>
        private void OnAddNewTaskClicked()
        {
            showAddNewTaskBox = true;
            ComputeTotalHeight();
            Invalidate(true);
        }

        /// <summary>
        /// Hides the host text box with true and refreshes the active view with newItems. No task
        /// is created in this method.
        /// </summary>
        public void OnAddNewTaskAddClicked()
        {
            showAddNewTaskBox = false;
            HideAddTaskTextBox?.Invoke(true);
            Global.app.activeView.RefreshScreen(true);
        }

        /// <summary>
        /// Scrolls by the remaining distance to the maximum. ScrollHorizontallyBy updates
        /// scrollOffsetX before X is computed, so the text box lands on the add-column title at its
        /// scrolled screen position.
        /// </summary>
        private void OnAddNewColumnClicked()
        {
            // scroll to last column
            ScrollHorizontallyBy(hScrollBar.Maximum - hScrollBar.Value);

            int x = LeftMargin + (ColumnWidth + ColumnHorizontalSpace) * mppFile.BoardColumns.Count + scrollOffsetX;
            int y = TopMargin;
            Point point = new Point(x, y);
            Size size = new Size(ColumnWidth, ColumnTitleHeight);
            ShowNewColumnTextBox?.Invoke(point, size);
            Invalidate(true);
        }

        /// <summary>
        /// An empty name only triggers a repaint. On Ok the board is regrouped, which gives the new
        /// column an empty task list. A duplicate name shows a message and changes nothing.
        /// </summary>
        public void AddNewColumn(string newColumnName)
        {
            if (!string.IsNullOrEmpty(newColumnName))
            {
                BoardColumns.AddBoardColumnResult result = mppFile.BoardColumns.Add(newColumnName);
                if (result == BoardColumns.AddBoardColumnResult.Ok)
                {
                    mustRefreshDrawOffsetsCache = true;
                    RegenerateCache(true);
                    Global.app.changesWereMade = true;
                }
                else if (result == BoardColumns.AddBoardColumnResult.AlreadyExists)
                {
                    ShowMessageBox?.Invoke(Global.lang.HPVDictionary["kAgileTaskBoardColumnNameAlreadyExists"].ToString(), Global.ProductName);
                }
            }

            Invalidate(true);
        }

        /// <summary>
        /// The text boxes are hidden because they were placed in screen coordinates that scrolling
        /// makes wrong; the bar's delta is then applied.
        /// </summary>
        public void VScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            HideAddTaskTextBox?.Invoke(false);
            HideNewColumnTextBox?.Invoke();
            HideBoardColumnTextBox?.Invoke();
            ScrollVerticallyBy(e.NewValue - e.OldValue);
        }

        public void HScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            HideAddTaskTextBox?.Invoke(false);
            HideNewColumnTextBox?.Invoke();
            HideBoardColumnTextBox?.Invoke();
            ScrollHorizontallyBy(e.NewValue - e.OldValue);
        }

        /// <summary>
        /// A target outside the bar's range is ignored rather than clamped: value 90, maximum 100
        /// and amount 20 give 110, so nothing scrolls.
        /// </summary>
        private void ScrollVerticallyBy(int amount)
        {
            int targetValue = vScrollBar.Value + amount;
            if (targetValue < vScrollBar.Minimum || targetValue > vScrollBar.Maximum) { return; }
            vScrollBar.Value = targetValue;
            scrollOffsetY = -vScrollBar.Value;
            Invalidate(true);
        }

        private void ScrollHorizontallyBy(int amount)
        {
            int targetValue = hScrollBar.Value + amount;
            if (targetValue < hScrollBar.Minimum || targetValue > hScrollBar.Maximum) { return; }
            hScrollBar.Value = targetValue;
            scrollOffsetX = -hScrollBar.Value;
            Invalidate(true);
        }

        /// <summary>
        /// While dragging, scrolls when the mouse is within 154 pixels of the top or 70 pixels of
        /// the bottom, left or right edge, by the distance into that band: mouse Y 100 scrolls up
        /// 54. The vertical and horizontal checks run separately, so a corner scrolls both ways. A
        /// step that would pass the end of the range sets the bar straight to its limit, and
        /// OnPaint reads the offset from the bar.
        /// </summary>
        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            if (movingTask)
            {
                // vscroll up
                int upperMargin = 154;
                int lowerMargin = Height - 70;
                if (mousePosition.Y >= 0 && mousePosition.Y <= upperMargin)
                {
                    int offset = upperMargin - mousePosition.Y;
                    if (vScrollBar.Value - offset >= vScrollBar.Minimum)
                    {
                        ScrollVerticallyBy(-offset);
                    }
                    else
                    {
                        vScrollBar.Value = 0;
                    }
                    Invalidate(true);
                }
                // vscroll down
                else if (mousePosition.Y <= Height && mousePosition.Y >= lowerMargin)
                {
                    int offset = mousePosition.Y - lowerMargin;
                    if (vScrollBar.Value + offset <= vScrollBar.Maximum)
                    {
                        ScrollVerticallyBy(offset);
                    }
                    else
                    {
                        vScrollBar.Value = vScrollBar.Maximum;
                    }
                    Invalidate(true);
                }

                // hscroll left
                int leftMargin = 70;
                int rightMargin = Width - 70;
                if (mousePosition.X <= leftMargin)
                {
                    int offset = leftMargin - mousePosition.X;
                    if (hScrollBar.Value - offset >= hScrollBar.Minimum)
                    {
                        ScrollHorizontallyBy(-offset);
                    }
                    else
                    {
                        hScrollBar.Value = 0;
                    }
                    Invalidate(true);
                }
                // hscroll right
                else if (mousePosition.X >= rightMargin)
                {
                    int offset = mousePosition.X - rightMargin;
                    if (hScrollBar.Value + offset <= hScrollBar.Maximum)
                    {
                        ScrollHorizontallyBy(offset);
                    }
                    else
                    {
                        hScrollBar.Value = hScrollBar.Maximum;
                    }
                    Invalidate(true);
                }
            }
        }

        /// <summary>
        /// An empty query points filteredTasksByColumn back at allTasksByColumn, which ends the
        /// search. Otherwise a task matches when the query is a case-insensitive substring of its
        /// name or of its resource names. The continue keeps a task that matches both from being
        /// added twice.
        /// </summary>
        public void PerformSearch(string query)
        {
            if (query.Length == 0)
            {
                filteredTasksByColumn = allTasksByColumn;
                ComputeTotalHeight();
                Invalidate(true);
                return;
            }

            // allocate space for filtered tasks if not yet allocated
            if (filteredTasksByColumn == allTasksByColumn)
            {
                // The filtered dictionary is allocated once with the same column keys and reused
                // by later queries.
                filteredTasksByColumn = new Dictionary<int, List<Task>>();
                for (int i = 0; i < allTasksByColumn.Keys.Count; ++i)
                {
                    filteredTasksByColumn.Add(i, new List<Task>());
                }
            }
            else
            {
                // clear existing results
                for (int i = 0; i < filteredTasksByColumn.Keys.Count; ++i)
                {
                    filteredTasksByColumn[i].Clear();
                }
            }

            query = query.ToLower();

            // Each column is filtered by one worker and scanned in order, so the results keep the
            // sorted order of allTasksByColumn.
            Parallel.ForEach(allTasksByColumn, (KeyValuePair<int, List<Task>> columnTasks, ParallelLoopState s) =>
            {
                for (int i = 0; i < columnTasks.Value.Count; ++i)
                {
                    Task task = columnTasks.Value[i];
                    if (task.Name.ToLower().Contains(query))
                    {
                        lock (filteredTasksByColumn[columnTasks.Key]) { filteredTasksByColumn[columnTasks.Key].Add(task); }
                        continue;
                    }
                    if (task.ResourceNames.ToString().ToLower().Contains(query))
                    {
                        lock (filteredTasksByColumn[columnTasks.Key]) { filteredTasksByColumn[columnTasks.Key].Add(task); }
                    }
                }
            });

            ComputeTotalHeight();
            Invalidate(true);
        }

        /// <summary>
        /// The wheel delta is subtracted from the bar value. A result outside the range is ignored
        /// rather than clamped: value 30 with delta 120 gives -90, so nothing scrolls.
        /// </summary>
        public void OnMouseWheel(MouseEventArgs e)
        {
            HideAddTaskTextBox?.Invoke(true);

            int value = vScrollBar.Value - e.Delta;
            if (value >= vScrollBar.Minimum && value <= vScrollBar.Maximum)
            {
                vScrollBar.Value = value;
            }

            Invalidate(true);
        }

        /// <summary>
        /// Acts on the task chosen by the mouse down that came before the double click.
        /// </summary>
        public void OnMouseDoubleClick(MouseEventArgs e, Point point)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (selectedTask != null)
                {
                    if (selectedTask.Recurring == null || !(bool)selectedTask.Recurring || selectedTask.RecurringTask == null)
                    {
                        ShowTaskInfo?.Invoke(selectedTask);
                    }
                    else
                    {
                        ShowRecurringTaskInfo?.Invoke(selectedTask, true);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the task under the cursor or clears the selection; buttons, titles and menus are
        /// handled on mouse up. The column index is (content X - 54) / 240, clamped to the column
        /// range. Integer division gives column 1 for X 300, and column 0 for X 30, since -24 / 240
        /// truncates to 0.
        /// </summary>
        public void OnMouseDown(MouseEventArgs e, Point point)
        {
            HideNewColumnTextBox?.Invoke();
            HideBoardColumnTextBox?.Invoke();
            mouseDownLocation = point;
            mousePosition = point;

            mouseDownOffsetY = scrollOffsetY;

            int adjustedMouseDownLocationX = mouseDownLocation.X + -scrollOffsetX;
            int adjustedMouseDownLocationY = mouseDownLocation.Y + -scrollOffsetY;

            // get the column index
            int columnCOunt = isSprintPlanningBoard ? mppFile.Sprints.Count : mppFile.BoardColumns.Count;
            int newColumnIndex = (Clamp(0, columnCOunt - 1, (adjustedMouseDownLocationX - LeftMargin) / (ColumnHorizontalSpace + ColumnWidth)));
            currentColumnIndex = newColumnIndex + 1 - 1;

            // Only Task elements are tested here. A hit clears any drag state, so the next move
            // starts a new placeholder.
            for (int i = 0; i < clickableElements.Count; ++i)
            {
                ClickableElement clickableElement = clickableElements[i];
                if (adjustedMouseDownLocationX >= clickableElement.X && adjustedMouseDownLocationX <= (clickableElement.X + clickableElement.Width) &&
                    adjustedMouseDownLocationY >= clickableElement.Y && adjustedMouseDownLocationY <= (clickableElement.Y + clickableElement.Height) &&
                    clickableElement.Type == ClickableElement.Types.Task)
                {
                    selectedTask = clickableElement.Task;
                    selectedTaskOffsetX = adjustedMouseDownLocationX - clickableElement.X;
                    selectedTaskOffsetY = adjustedMouseDownLocationY - clickableElement.Y;
                    movingTask = false;
                    placeholderTask = null;
                    Invalidate(true);
                    return;
                }
            }

            selectedTask = null;
            selectedTaskOffsetX = 0;
            selectedTaskOffsetY = 0;
            Invalidate(true);
        }

        /// <summary>
        /// Column 0 is never offered for deletion.
        /// </summary>
        public bool DeleteColumnMenuItemEnabled()
        {
            return currentColumnIndex > 0;
        }

        /// <summary>
        /// Requires index 2 or above, so column 1 cannot be moved into slot 0.
        /// </summary>
        public bool MoveLeftMenuItemEnabled()
        {
            return currentColumnIndex > 0 && currentColumnIndex > 1;
        }

        /// <summary>
        /// Column 0 cannot be moved, and the last column cannot move right.
        /// </summary>
        public bool MoveRightMenuItemEnabled()
        {
            return currentColumnIndex > 0 && currentColumnIndex < mppFile.BoardColumns.Count - 1;
        }

        /// <summary>
        /// A release that ends a drag commits the move when the placeholder has left its first
        /// position. mustShowNewColumnTextBox records that a drag was active, and it then blocks
        /// every button action on this release. Header elements are tested with the screen Y, body
        /// elements after the vertical offset is removed. After a paint, hScrollBar.Value equals
        /// -scrollOffsetX.
        /// </summary>
        public void OnMouseUp(MouseEventArgs e, Point point)
        {
            bool mustShowNewColumnTextBox = movingTask;
            movingTask = false;
            if (placeholderTask != null && placeholderTask.Moved)
            {
                MoveTaskTo(selectedTask, placeholderTask.ColumnIndex, placeholderTask.RowIndex, placeholderTask.InitialColumnIndex);
            }
            placeholderTask = null;
            Invalidate(true);
            mousePosition = point;
            int adjustedMouseDownLocationX = mousePosition.X + hScrollBar.Value;
            int adjustedMouseDownLocationY = mousePosition.Y;

            // get the column index
            int columnCOunt = isSprintPlanningBoard ? mppFile.Sprints.Count : mppFile.BoardColumns.Count;
            // currentColumnIndex is updated before any context menu opens, so the column menu
            // commands act on the right-clicked column.
            int newColumnIndex = (Clamp(0, columnCOunt - 1, (adjustedMouseDownLocationX - LeftMargin) / (ColumnHorizontalSpace + ColumnWidth)));
            currentColumnIndex = newColumnIndex + 1 - 1;

            for (int i = 0; i < headerClickableElements.Count; ++i)
            {
                ClickableElement clickableElement = headerClickableElements[i];
                if (adjustedMouseDownLocationX >= clickableElement.X && adjustedMouseDownLocationX <= (clickableElement.X + clickableElement.Width) &&
                    adjustedMouseDownLocationY >= clickableElement.Y && adjustedMouseDownLocationY <= (clickableElement.Y + clickableElement.Height))
                {
                    switch (clickableElement.Type)
                    {
                        case ClickableElement.Types.AddNewColumn:
                            if (Global.HPPMode && !mustShowNewColumnTextBox)
                            {
                                if (e.Button == MouseButtons.Left)
                                {
                                    OnAddNewColumnClicked();
                                }
                            }
                            return;
                        case ClickableElement.Types.BoardColumnTitle:
                            if (Global.HPPMode && !mustShowNewColumnTextBox)
                            {
                                if (e.Button == MouseButtons.Right)
                                {
                                    ShowBoardColumnContextMenu?.Invoke();
                                }
                            }
                            return;
                        case ClickableElement.Types.SprintTitle:
                            if (Global.HPPMode && !mustShowNewColumnTextBox)
                            {
                                if (e.Button == MouseButtons.Right)
                                {
                                    ShowSprintTitleContextMenu?.Invoke();
                                }
                            }
                            return;
                    }
                }
            }

            // Converts Y to content coordinates for the body elements.
            adjustedMouseDownLocationY += -scrollOffsetY;
            for (int i = 0; i < clickableElements.Count; ++i)
            {
                ClickableElement clickableElement = clickableElements[i];
                if (adjustedMouseDownLocationX >= clickableElement.X && adjustedMouseDownLocationX <= (clickableElement.X + clickableElement.Width) &&
                    adjustedMouseDownLocationY >= clickableElement.Y && adjustedMouseDownLocationY <= (clickableElement.Y + clickableElement.Height))
                {
                    switch (clickableElement.Type)
                    {
                        case ClickableElement.Types.AddNewTaskClose:
                            if (!mustShowNewColumnTextBox) { OnAddNewTaskBoxClose(); }
                            return;
                        case ClickableElement.Types.AddNewTask:
                            if (Global.HPPMode && !mustShowNewColumnTextBox)
                            {
                                OnAddNewTaskClicked();
                            }
                            return;
                        case ClickableElement.Types.AddNewTaskAdd:
                            if (Global.HPPMode && !mustShowNewColumnTextBox)
                            {
                                OnAddNewTaskAddClicked();
                            }
                            return;
                        // A click on the text area of the add-task box does nothing here.
                        case ClickableElement.Types.AddNewTaskTextBoxPlaceholder:
                            return;
                        case ClickableElement.Types.AddNewColumn:
                            if (Global.HPPMode && !mustShowNewColumnTextBox)
                            {
                                if (e.Button == MouseButtons.Left)
                                {
                                    OnAddNewColumnClicked();
                                }
                            }
                            return;
                        case ClickableElement.Types.BoardColumnTitle:
                            if (Global.HPPMode && !mustShowNewColumnTextBox)
                            {
                                if (e.Button == MouseButtons.Right)
                                {
                                    ShowBoardColumnContextMenu?.Invoke();
                                }
                            }
                            return;
                        case ClickableElement.Types.SprintTitle:
                            if (Global.HPPMode && !mustShowNewColumnTextBox)
                            {
                                if (e.Button == MouseButtons.Right)
                                {
                                    ShowSprintTitleContextMenu?.Invoke();
                                }
                            }
                            return;
                        // Right-clicking a card shows the task menu; the card was already selected
                        // on mouse down.
                        case ClickableElement.Types.Task:
                            if (Global.HPPMode && !mustShowNewColumnTextBox)
                            {
                                if (e.Button == MouseButtons.Right && selectedTask != null)
                                {
                                    ShowTaskContextMenu?.Invoke();
                                }
                            }
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Any movement with the left or right button held while a task is selected starts a drag,
        /// with no distance threshold. The placeholder takes the card's cached height, or 50 pixels
        /// when the card is unmeasured. Moves over the header, the left margin or a gap between
        /// columns return early and leave the placeholder where it was.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e, Point point)
        {
            mousePosition = point;

            int adjustedMouseDownLocationX = mousePosition.X + -scrollOffsetX;
            int adjustedMouseDownLocationY = mousePosition.Y + -scrollOffsetY;

            int columnCOunt = isSprintPlanningBoard ? mppFile.Sprints.Count : mppFile.BoardColumns.Count;
            int newColumnIndex = (Clamp(0, columnCOunt - 1, (adjustedMouseDownLocationX - LeftMargin) / (ColumnHorizontalSpace + ColumnWidth)));
            currentColumnIndex = newColumnIndex + 1 - 1;

            if (Global.HPPMode && selectedTask != null)
            {
                if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
                {
                    Cursor = Cursors.Default;
                    movingTask = true;
                    if (placeholderTask == null)
                    {
                        TaskDataDrawOffsets taskDrawOffsets;
                        if (cachedTaskDrawOffsets.TryGetValue(selectedTask.UniqueID, out taskDrawOffsets))
                        {
                            placeholderTask = new PlaceholderTask() { Height = taskDrawOffsets.TaskHeight };
                        }
                        else
                        {
                            placeholderTask = new PlaceholderTask() { Height = 50 };
                        }
                    }

                    // The drop row follows the lowest visible card in the cursor's column whose
                    // vertical middle lies above the cursor; when there is none, the row is 0.
                    int taskPredY = 0;
                    Velvario.MPPPCL.Mpp.Task taskPred = null;
                    if (adjustedMouseDownLocationY <= HeaderHeight)
                    {
                        Invalidate(true);
                        return;
                    }
                    if (Between(adjustedMouseDownLocationX, 0, LeftMargin))
                    {
                        Invalidate(true);
                        return;
                    }
                    for (int i = 0; i < columnCOunt; ++i)
                    {
                        // c is the right edge of column i, so the gap runs from c to c + 28; for
                        // column 0 that is 266 to 294.
                        int c = LeftMargin + (i + 1) * ColumnWidth + i * ColumnHorizontalSpace;
                        if (Between(adjustedMouseDownLocationX, c, c + ColumnHorizontalSpace))
                        {
                            Invalidate(true);
                            return;
                        }
                    }

                    // determine placeholder taks
                    for (int i = 0; i < clickableElements.Count; ++i)
                    {
                        ClickableElement clickableElement = clickableElements[i];
                        if (clickableElement.Type == ClickableElement.Types.Task)
                        {
                            if (adjustedMouseDownLocationX >= (clickableElement.X) && adjustedMouseDownLocationX <= (clickableElement.X + clickableElement.Width))
                            {
                                int clickableElementMiddleY = clickableElement.Y + (clickableElement.Height / 2);
                                if (clickableElementMiddleY < adjustedMouseDownLocationY && taskPredY <= clickableElementMiddleY)
                                {
                                    taskPredY = clickableElementMiddleY;
                                    taskPred = clickableElement.Task;
                                }
                            }
                        }
                    }

                    placeholderTask.ColumnIndex = newColumnIndex;
                    if (taskPred == null)
                    {
                        placeholderTask.RowIndex = 0;
                    }
                    else
                    {
                        // GetTaskRow gives the row in the filtered list, and its -1 for a missing
                        // task becomes row 0.
                        placeholderTask.RowIndex = GetTaskRow(taskPred, placeholderTask.ColumnIndex) + 1;
                    }

                    // Height is recomputed only when the placeholder has left its first column.
                    if (placeholderTask.InitialColumnIndex != placeholderTask.ColumnIndex)
                    {
                        ComputeTotalHeight();
                    }
                    Invalidate(true);
                }
            }

            // Leaves the cursor as it is over the add-task box's text area and sets the default
            // cursor everywhere else.
            for (int i = 0; i < clickableElements.Count; ++i)
            {
                ClickableElement clickableElement = clickableElements[i];
                if (adjustedMouseDownLocationX >= clickableElement.X && adjustedMouseDownLocationX <= (clickableElement.X + clickableElement.Width) &&
                    adjustedMouseDownLocationY >= clickableElement.Y && adjustedMouseDownLocationY <= (clickableElement.Y + clickableElement.Height))
                {
                    if (clickableElement.Type == ClickableElement.Types.AddNewTaskTextBoxPlaceholder)
                    {
                        return;
                    }
                    else
                    {
                        Cursor = Cursors.Default;
                        return;
                    }
                }
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Clears every measurement cache; with newItems the tasks are regrouped too.
        /// </summary>
        private void RegenerateCache(bool newItems = false)
        {
            cachedTaskNameHeight.Clear();
            cachedResourceNamesHeight.Clear();
            cachedTaskDrawOffsets.Clear();
            if (newItems)
            {
                PrefetchTasks();
            }
        }

        /// <summary>
        /// Drops null, summary and non-agile tasks. For each column it then takes the remaining
        /// tasks whose Sprint or BoardStatus is that column object and removes them from the pool,
        /// so a task lands in at most one column and a task that matches no column is not shown.
        /// Each column is sorted and passed to CheckForBalance. Any search ends, and the
        /// measurements are marked stale.
        /// </summary>
        private void PrefetchTasks()
        {
            allTasksByColumn.Clear();
            List<Task> unsortedTasks = new List<Task>(allViewTasks);
            unsortedTasks.RemoveAll(task => task.IsNull || task.Summary.Bool || !task.Agile.Bool);
            // process tasks by column so that they can be sorted appropriately
            if (isSprintPlanningBoard)
            {
                for (int i = 0; i < mppFile.Sprints.Count; ++i)
                {
                    Sprint sprint = mppFile.Sprints[i];
                    List<Task> tasksByColumn = new List<Task>();
                    allTasksByColumn[i] = tasksByColumn;
                    for (int j = 0; j < unsortedTasks.Count; ++j)
                    {
                        Task task = unsortedTasks[j];
                        if (task.Sprint != sprint) { continue; }
                        tasksByColumn.Add(task);
                    }

                    unsortedTasks.RemoveAll(t => tasksByColumn.Contains(t));
                    tasksByColumn.Sort(taskBoardComparer);
                    orderingIdHelper.CheckForBalance(tasksByColumn);
                }
            }
            else
            {
                for (int i = 0; i < mppFile.BoardColumns.Count; ++i)
                {
                    BoardColumn boardColumn = mppFile.BoardColumns[i];
                    List<Task> tasksByColumn = new List<Task>();
                    allTasksByColumn[i] = tasksByColumn;

                    for (int j = 0; j < unsortedTasks.Count; ++j)
                    {
                        Task task = unsortedTasks[j];
                        if (task.Summary.Bool || !task.Agile.Bool) { continue; }
                        if (task.BoardStatus != boardColumn) { continue; }
                        tasksByColumn.Add(task);
                    }

                    unsortedTasks.RemoveAll(t => tasksByColumn.Contains(t));
                    tasksByColumn.Sort(taskBoardComparer);
                    orderingIdHelper.CheckForBalance(tasksByColumn);
                }
            }

            filteredTasksByColumn = allTasksByColumn;
            SortTasks();
            mustRefreshDrawOffsetsCache = true;
        }

        /// <summary>
        /// Measures the name wrapped at 180 pixels, rounds up and adds 3: a measured 15.2 gives 16
        /// + 3 = 19.
        /// </summary>
        private int CachedTaskNameHeight(Graphics graphics, Task task)
        {
            int height;
            if (!cachedTaskNameHeight.TryGetValue(task.UniqueID, out height))
            {
                height = (int)Math.Ceiling(graphics.MeasureString(task.Name, TaskNameFont, TaskNameWidth).Height) + 3;
                cachedTaskNameHeight.Add(task.UniqueID, height);
            }

            return height;
        }

        /// <summary>
        /// The same measurement for the resource names, at 168 pixels and with no padding.
        /// </summary>
        private int CachedResourceNamesHeight(Graphics graphics, Task task)
        {
            int height;
            if (!cachedResourceNamesHeight.TryGetValue(task.UniqueID, out height))
            {
                height = (int)Math.Ceiling(graphics.MeasureString(task.ResourceNames.ToString(), TaskResourceNamesFont, TaskResourceNamesWidth).Height);
                cachedResourceNamesHeight.Add(task.UniqueID, height);
            }

            return height;
        }

        /// <summary>
        /// Measures a task on demand when it is missing from the cache.
        /// </summary>
        private TaskDataDrawOffsets GetCachedTaskDrawOffsets(Graphics graphics, Task task)
        {
            TaskDataDrawOffsets drawOffsets;
            if (!cachedTaskDrawOffsets.TryGetValue(task.UniqueID, out drawOffsets))
            {
                drawOffsets = GetTaskDataDrawOffsets(graphics, task);
                cachedTaskDrawOffsets.Add(task.UniqueID, drawOffsets);
            }

            return drawOffsets;
        }

        /// <summary>
        /// Measures every task in allTasksByColumn, not only the search results, so changing the
        /// query needs no remeasuring. It then recomputes both scroll extents, which depend on the
        /// card heights.
        /// </summary>
        private void CacheTaskDrawOffsets(Graphics graphics)
        {
            cachedTaskNameHeight.Clear();
            cachedResourceNamesHeight.Clear();
            cachedTaskDrawOffsets.Clear();
            for (int i = 0; i < allTasksByColumn.Count; ++i)
            {
                List<Task> tasks = allTasksByColumn[i];
                for (int j = 0; j < tasks.Count; ++j)
                {
                    Task task = tasks[j];
                    TaskDataDrawOffsets drawOffsets = GetTaskDataDrawOffsets(graphics, task);
                    cachedTaskDrawOffsets.Add(task.UniqueID, drawOffsets);
                }
            }

            ComputeTotalHeight();
            ComputeTotalWidth();
        }

        /// <summary>
        /// The height is the name plus 14 + 15, plus the resource line plus 12 + 13 + 1 when
        /// resources exist. With a 19-pixel name and a 13-pixel resource line: 19 + 29 = 48, then
        /// 48 + 13 + 26 = 87.
        /// </summary>
        private TaskDataDrawOffsets GetTaskDataDrawOffsets(Graphics graphics, Task task)
        {
            TaskDataDrawOffsets drawOffsets = new TaskDataDrawOffsets();
            bool anyResourceNames = task.ResourceNames.Count() > 0;

            drawOffsets.TaskNameHeight = CachedTaskNameHeight(graphics, task);
            drawOffsets.ResourceNamesHeight = 0;
            drawOffsets.TaskHeight = drawOffsets.TaskNameHeight + TaskNameTopMargin + TaskNameBottomMargin;
            if (anyResourceNames)
            {
                drawOffsets.ResourceNamesHeight = CachedResourceNamesHeight(graphics, task);
                drawOffsets.TaskHeight += drawOffsets.ResourceNamesHeight + TaskResourceNamesTopMargin + TaskResourceNamesBottomMargin + 1;
            }

            return drawOffsets;
        }

        /// <summary>
        /// Turns a drop row in the filtered list into neighbours in the full column, so ordering
        /// ids also fall correctly among tasks hidden by a search. Row 0 or an empty filtered
        /// column gives only a below task, the column's first. A row past the end gives the last
        /// visible task and its successor in the full list. Any other row gives the visible task at
        /// that row and its predecessor in the full list. For full [A,B,C,D] and filtered [B,D],
        /// row 1 gives C above and D below.
        /// </summary>
        private void GetAboveBelowTasks(Task task, int dstColumnIndex, int dstRowIndex, out Task aboveTask, out Task belowTask)
        {
            aboveTask = null;
            belowTask = null;

            List<Task> unfilteredTasks = allTasksByColumn[dstColumnIndex];
            List<Task> visibleTasks = filteredTasksByColumn[dstColumnIndex];
            // no visible tasks or we move task to top
            if (visibleTasks.Count == 0 || dstRowIndex == 0)
            {
                if (unfilteredTasks.Count > 0)
                {
                    belowTask = unfilteredTasks.First();
                }
                return;
            }
            // we move task to the bottom
            if (dstRowIndex == visibleTasks.Count)
            {
                aboveTask = visibleTasks.Last();
                for (int i = 0; i < unfilteredTasks.Count; ++i)
                {
                    if (unfilteredTasks.ElementAt(i) == aboveTask)
                    {
                        if (i >= unfilteredTasks.Count - 1) { break; }
                        belowTask = unfilteredTasks[i + 1];
                        break;
                    }
                }
            }
            else
            {
                belowTask = filteredTasksByColumn[dstColumnIndex][dstRowIndex];
                for (int i = 0; i < unfilteredTasks.Count; ++i)
                {
                    if (unfilteredTasks.ElementAt(i) == belowTask)
                    {
                        if (i > 0)
                        {
                            aboveTask = unfilteredTasks.ElementAt(i - 1);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Registers an undo action before changing anything, then has the ordering-id helper place
        /// the task relative to its neighbours; with no neighbours the task gets the first id. A
        /// change of column also updates Sprint or BoardStatus and moves the task between lists.
        /// The destination is then checked for balance on a copy of its list.
        /// </summary>
        private void MoveTaskTo(Task task, int dstColumnIndex, int dstRowIndex, int initialColumnIndex)
        {
            mppFile.undoManager.RegisterAction(isSprintPlanningBoard ? ActionType.TaskBoardMoveSprint :
                ActionType.TaskBoardMoveTask, task);

            bool sortTasks = true;
            Task aboveTask;
            Task belowTask;
            GetAboveBelowTasks(task, dstColumnIndex, dstRowIndex, out aboveTask, out belowTask);
            if (aboveTask == null && belowTask == null)
            {
                orderingIdHelper.SetFirstTask(task);
                sortTasks = false;
            }
            else if (aboveTask != null && belowTask != null)
            {
                orderingIdHelper.MoveTaskBetween(task, aboveTask, belowTask);
            }
            else if (aboveTask == null && belowTask != null)
            {
                orderingIdHelper.MoveTaskFirst(task, belowTask);
            }
            else if (aboveTask != null && belowTask == null)
            {
                orderingIdHelper.MoveTaskLast(task, aboveTask);
            }

            if (dstColumnIndex != initialColumnIndex)
            {
                if (isSprintPlanningBoard)
                {
                    task.Sprint = mppFile.Sprints[dstColumnIndex];
                }
                else
                {
                    task.BoardStatus = mppFile.BoardColumns[dstColumnIndex];
                }
                MoveTask(task, initialColumnIndex, dstColumnIndex);
            }

            if (sortTasks)
            {
                SortTasks();
            }
            orderingIdHelper.CheckForBalance(new List<Task>(allTasksByColumn[dstColumnIndex]));
            Global.app.changesWereMade = true;
            Invalidate(true);
        }

        /// <summary>
        /// Moves the task between the column lists. When the task's board status defines a percent
        /// complete, that value is written to the task. The destination list is re-sorted, and
        /// during a search the filtered lists are updated the same way.
        /// </summary>
        private void MoveTask(Task task, int srcColumnIndex, int dstColumnIndex)
        {
            List<Task> srcList = allTasksByColumn[srcColumnIndex];
            List<Task> dstList = allTasksByColumn[dstColumnIndex];
            srcList.Remove(task);
            dstList.Add(task);
            if (task.BoardStatus.PercentComplete != null)
            {
                task.SetField((int)HPField.PercentComplete, task.BoardStatus.PercentComplete.ToString() + "%", true);
            }
            dstList.Sort(taskBoardComparer);
            if (filteredTasksByColumn != allTasksByColumn)
            {
                filteredTasksByColumn[srcColumnIndex].Remove(task);
                List<Task> dstFilteredByNameList = filteredTasksByColumn[dstColumnIndex];
                dstFilteredByNameList.Add(task);
                dstFilteredByNameList.Sort(taskBoardComparer);
            }
        }

        /// <summary>
        /// With fewer than 200 view tasks the sorting runs on this thread. Otherwise the columns
        /// are sorted in parallel, each list by a single worker, so no list is shared.
        /// </summary>
        private void SortTasks()
        {
            bool sortFiltered = filteredTasksByColumn != allTasksByColumn;
            // if the number of tasks is small, do in a single thread
            if (allViewTasks.Length < 200)
            {
                for (int i = 0; i < allTasksByColumn.Count; ++i)
                {
                    allTasksByColumn[i].Sort(taskBoardComparer);
                    if (sortFiltered)
                    {
                        filteredTasksByColumn[i].Sort(taskBoardComparer);
                    }
                }
                return;
            }

            // sort all tasks by column concurently
            Parallel.ForEach(allTasksByColumn, (KeyValuePair<int, List<Task>> columnTasks) =>
            {
                columnTasks.Value.Sort(taskBoardComparer);
            });
            // if necessary, sort the filtered tasks by column concurently
            if (sortFiltered)
            {
                Parallel.ForEach(filteredTasksByColumn, (KeyValuePair<int, List<Task>> columnTasks) =>
                {
                    columnTasks.Value.Sort(taskBoardComparer);
                });
            }
        }

        /// <summary>
        /// The task's position in the column's filtered list, or -1 when it is absent.
        /// </summary>
        private int GetTaskRow(Task task, int column)
        {
            List<Task> tasks = filteredTasksByColumn[column];
            for (int i = 0; i < tasks.Count; ++i)
            {
                if (tasks[i] == task) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Each column's height is 130, the header plus the top margin, plus every card and its
        /// spacing. Column 0 adds 48 for the add-task button and 120 more while the box is open,
        /// and during a drag the column holding the placeholder adds its height. An unmeasured card
        /// is skipped and sets the running maximum to Height. The bar maximum is the tallest column
        /// minus Height, floored at 0: 900 in a 600-pixel control gives 300.
        /// </summary>
        public void ComputeTotalHeight()
        {
            maximumColumnHeight = 0;
            for (int columnIterator = 0; columnIterator < filteredTasksByColumn.Count; columnIterator++)
            {
                List<Task> tasks = filteredTasksByColumn[columnIterator];
                int height = HeaderHeight + TopMargin;
                for (int i = 0; i < tasks.Count; ++i)
                {
                    Task task = tasks[i];
                    if (!cachedTaskDrawOffsets.ContainsKey(task.UniqueID))
                    {
                        maximumColumnHeight = Height;
                        continue;
                    }
                    TaskDataDrawOffsets drawOffsets = cachedTaskDrawOffsets[task.UniqueID];
                    height += drawOffsets.TaskHeight + ColumnVerticalSpace;
                }

                if (columnIterator == 0) //add new task
                {
                    height += AddNewTaskHeight + ColumnVerticalSpace;
                    if (showAddNewTaskBox)
                    {
                        height += AddNewTaskBoxHeight + ColumnVerticalSpace;
                    }
                }

                if (placeholderTask != null && movingTask && placeholderTask.ColumnIndex == columnIterator)
                {
                    height += placeholderTask.Height + ColumnVerticalSpace;
                }

                if (height > maximumColumnHeight) { maximumColumnHeight = height; }
            }

            vScrollBar.Maximum = Math.Max(0, maximumColumnHeight - Height);
            // A value beyond the new maximum goes back to the top rather than to the nearest valid
            // value.
            if (vScrollBar.Value > vScrollBar.Maximum)
            {
                vScrollBar.Value = 0;
                scrollOffsetY = 0;
            }

            if (maximumColumnHeight <= Height)
            {
                vScrollBar.Visible = false;
            }
            else
            {
                vScrollBar.Visible = true;
            }

            if (vScrollBar.Value < vScrollBar.Minimum)
            {
                vScrollBar.Value = vScrollBar.Minimum;
            }

            if (vScrollBar.Value > vScrollBar.Maximum)
            {
                vScrollBar.Value = vScrollBar.Maximum;
            }
        }

        /// <summary>
        /// The status board counts an extra slot for the add-column title. The width is 54 + n *
        /// 240 + 54 + 16: four status columns give five slots, 54 + 1200 + 70 = 1324, so a
        /// 1000-pixel control scrolls up to 324.
        /// </summary>
        private void ComputeTotalWidth()
        {
            int columnCount = isSprintPlanningBoard ? mppFile.Sprints.Count : mppFile.BoardColumns.Count + 1;
            totalWidth = LeftMargin + columnCount * (ColumnWidth + ColumnHorizontalSpace) + LeftMargin + TaskResourceSeparatorLeftMargin;

            hScrollBar.Maximum = Math.Max(0, totalWidth - Width);

            if (totalWidth <= Width)
            {
                hScrollBar.Visible = false;
            }
            else
            {
                hScrollBar.Visible = true;
            }

            if (hScrollBar.Value < hScrollBar.Minimum)
            {
                hScrollBar.Value = hScrollBar.Minimum;
            }
            
            if (hScrollBar.Value > hScrollBar.Maximum)
            {
                hScrollBar.Value = hScrollBar.Maximum;
            }

            RefreshHorizontalScroll?.Invoke();
        }

        /// <summary>
        /// The arguments come in the order min, max, value. When max is below min, as for a board
        /// with no columns, any non-negative value returns max, -1.
        /// </summary>
        static private int Clamp(int min, int max, int value)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>
        /// Inclusive at both ends.
        /// </summary>
        static private bool Between(int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// Orders by the sprint or board-status ordering id, then by start date, then by UniqueID,
        /// so tasks with distinct UniqueIDs never compare equal and sorting is deterministic.
        /// ScheduledStart is used for the date when both tasks have one; otherwise Start is used.
        /// </summary>
        class TaskBoardComparer : IComparer<Task>
        {
            private readonly bool sprints;

            public TaskBoardComparer(bool sprints)
            {
                this.sprints = sprints;
            }

            public int Compare(Task t1, Task t2)
            {
                int comparison = 0;

                if (sprints)
                {
                    comparison = t1.SprintColumnOrderingId.CompareTo(t2.SprintColumnOrderingId);
                }
                else
                {
                    comparison = t1.BoardStatusColumnOrderingId.CompareTo(t2.BoardStatusColumnOrderingId);
                }

                if (comparison == 0)
                {
                    // use start date as next sorting criterion
                    if (t1.ScheduledStart == null || t2.ScheduledStart == null)
                    {
                        comparison = t1.Start.Date.CompareTo(t2.Start.Date);
                    }
                    else
                    {
                        comparison = t1.ScheduledStart.Date.CompareTo(t2.ScheduledStart.Date);
                    }

                    if (comparison == 0)
                    {
                        // As a last resort, tie break by unique id.
                        return t1.UniqueID.CompareTo(t2.UniqueID);
                    }
                }

                return comparison;
            }
        }

        /// <summary>
        /// Drop-target marker. The first value assigned to ColumnIndex and to RowIndex is kept as
        /// the initial one, and Moved is true once either index differs from it. OnMouseUp passes
        /// InitialColumnIndex as the source column of the move.
        /// </summary>
        class PlaceholderTask
        {
            public int Height;
            public int InitialColumnIndex = -1;
            public int InitialRowIndex = -1;
            private int columnIndex;
            private int rowIndex;

            public int ColumnIndex
            {
                get { return columnIndex; }
                set
                {
                    if (InitialColumnIndex == -1)
                    {
                        InitialColumnIndex = value;
                    }
                    columnIndex = value;
                }
            }

            public int RowIndex
            {
                get { return rowIndex; }
                set
                {
                    if (InitialRowIndex == -1)
                    {
                        InitialRowIndex = value;
                    }
                    rowIndex = value;
                }
            }

            public bool Moved
            {
                get { return ColumnIndex != InitialColumnIndex || RowIndex != InitialRowIndex; }
            }
        }
    }
}
