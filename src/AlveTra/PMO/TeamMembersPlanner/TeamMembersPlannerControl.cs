/*
 * Draws a team planner: a timescale header across the top and, below it, one row per team member
 * with that member's assignment bars laid out along a date axis. The horizontal position is
 * CurrentDate, the leftmost shown date, which is kept in step with HScrollBar, where one scroll
 * step equals Count units of the shown timescale tier. The host forwards mouse input to the public
 * OnMouse methods, and these split it between the header and the task area. A left press on an
 * editable bar starts a move or resize drag held in Guide, and the release writes a new Start or
 * Finish to the local task and asks the host to refresh. Init must run before Draw or scrolling,
 * and the host supplies tooltips, dialogs, the context menu and refresh through delegate fields.
 */
#pragma warning disable 
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoInteractions;
using Cursors = AlveTra.PseudoInteractions.Cursors;
using MouseEventArgs = AlveTra.PseudoInteractions.MouseEventArgs;
using EventArgs = System.EventArgs;
using EventHandler = System.EventHandler;
using MouseButtons = AlveTra.PseudoInteractions.MouseButtons;
using AlveTra.Gantt_Chart;
using AlveTra.PMO.TeamMembersPlanner.Models;
using System.Threading.Tasks;
using Task = Velvario.MPPPCL.Mpp.Task;
using AlveTra.PseudoDrawing;
using static AlveTra.PMO.WorkScheduleCalendar.WorkScheduleCalendarControl;
using AlveTra.PMO.TeamMembersPlanner;
using AlveTra.PMO.TeamMembersPlanner.Renderers;
using Color = AlveTra.PseudoDrawing.Color;
using Velvario.TeamScheduling.API.Models;

namespace AlveTra.PMO.TeamMembersPlanner
{
    /// <summary>
    /// Acts as both the painter and the input handler. The host calls Draw with a graphics surface
    /// and passes it raw mouse events in control coordinates, and the control reports changes back
    /// through events and delegates.
    /// </summary>
    public class TeamMembersPlannerControl : AlveTra.Screens.UserControl, IDisposable
    {
        //--------------------------------------------------------------------------------------------------------------
        #region /* Colors */

        public static readonly Color Color_TimeOff = AlveTra.PMO.WorkScheduleCalendar.WorkScheduleCalendarControl.Color_DayStatus_TimeOff;

        /// <summary>
        /// Takes its colour from the work schedule calendar's day status, so overallocation looks
        /// the same in both views.
        /// </summary>
        public static readonly Color Color_Overallocated = AlveTra.PMO.WorkScheduleCalendar.WorkScheduleCalendarControl.Color_DayStatus_Overallocated;

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* Child Components */

        public HScrollBarAdv HScrollBar { get; private set; }

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* Public Properties */

        public IReadOnlyList<Models.TeamMemberItem> Items { get; private set; } = new TeamMemberItem[0];

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* Constructor */

        public TeamMembersPlannerControl()
        {
            // The header panel's focus and invalidate callbacks are passed straight on to this
            // control's own handlers, so repaint requests from the header reach the host. Its size
            // and position are set on every Draw, not here.
            m_TimescalePanel = new PseudoInteractions.PanelDB();
            m_TimescalePanel.OnFocus = TimeScalePanel_OnFocus;
            m_TimescalePanel.OnInvalidate = TimeScalePanel_OnInvalidate;
            m_TimescalePanel.OnInvalidateRect = TimeScalePanel_OnInvalidateRect;

            // The scroll bar's Value counts timescale steps from StartDate. User scrolling goes
            // through ScrollToHorizontal so the date checks always apply.
            HScrollBar = new HScrollBarAdv();
            HScrollBar.Scroll += HScrollBar_Scroll;
        }

        private void TimeScalePanel_OnFocus()
        {
            OnFocus?.Invoke();
        }

        private void TimeScalePanel_OnInvalidate()
        {
            OnInvalidate?.Invoke();
        }

        private void TimeScalePanel_OnInvalidateRect(Rectangle rectangle)
        {
            OnInvalidateRect?.Invoke(rectangle);
        }

        private void HScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollToHorizontal(e.NewValue);
        }


        /// <summary>
        /// Accepts only values the bar can reach, Minimum through Maximum - LargeChange + 1. It
        /// turns the change in Value into a date shift of (delta × Count) units of the shown tier.
        /// For example, with a day tier of Count 2, going from Value 3 to 5 moves CurrentDate
        /// forward 4 days. A date outside the MPP allowed range is refused and Value is left as it
        /// was, so Value and CurrentDate never drift apart.
        /// </summary>
        public void ScrollToHorizontal(int newValue)
        {
            if (newValue < HScrollBar.Minimum || newValue > (HScrollBar.Maximum - HScrollBar.LargeChange + 1))
            {
                return;
            }

            // The bottom tier is used when it is shown and the middle tier otherwise. Every date
            // calculation in this control picks its tier the same way.
            UnitsTypes units = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Units : View.Timescale.MiddleTier.Units);
            int count = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Count : View.Timescale.MiddleTier.Count);

            int step = (newValue - HScrollBar.Value) * count;

            DateTime newDate = GanttUnit.AddUnit(CurrentDate, units, step);

            if (newDate < MPPFile.MinAllowedDate || newDate > MPPFile.MaxAllowedDate)
            {
                return;
            }

            CurrentDate = newDate;

            HScrollBar.Value = newValue;

            // mDraw is created on the first Draw. Before that, only CurrentDate and the scroll
            // value change.
            if (m_TimescalePanel.mDraw != null)
            {
                m_TimescalePanel.mDraw.SetDate(CurrentDate);
                m_TimescalePanel.Invalidate(true);
            }
        }


        /// <summary>
        /// Turns the gap between CurrentDate and the target into whole scroll steps and hands it to
        /// ScrollToHorizontal. A target past the scroll range or the allowed dates is therefore
        /// ignored.
        /// </summary>
        public void ScrollToDate(DateTime newDate)
        {
            if (newDate < MPPFile.MinAllowedDate || newDate > MPPFile.MaxAllowedDate)
            {
                return;
            }

            var units = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Units : View.Timescale.MiddleTier.Units);

            int count = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Count : View.Timescale.MiddleTier.Count);

            int step = GanttUnit.UnitsDifCount(CurrentDate, newDate, units, count);

            ScrollToHorizontal(HScrollBar.Value + step);
        }

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* Mouse Events */

        private PMO.TeamMembersPlanner.Models.AssignmentItem GetAssignmentAt(int x, int y)
        {
            // Expects task-area coordinates, with the header height already removed. DrawingInfo
            // holds positions without the vertical scroll offset, so the offset is added back
            // here. Assignments not drawn in the last pass have null DrawingInfo and cannot be
            // hit. When bars overlap, the first one in Items order wins.
            return (from item in Items
                    from assignment in item.Assignments
                    where assignment.DrawingInfo != null
                    let rect = new RectangleF(assignment.DrawingInfo.X, assignment.DrawingInfo.Y + VScrollOffsetY, assignment.DrawingInfo.Width, assignment.DrawingInfo.Height)
                    where rect.Contains(x, y)
                    select assignment
                    ).FirstOrDefault();
        }

        /// <summary>
        /// Updated on mouse move only while Editable is true, and becomes null when the pointer
        /// leaves every bar.
        /// </summary>
        public PMO.TeamMembersPlanner.Models.AssignmentItem HoveredAssignment { get; private set; }

        /// <summary>
        /// Setting the same instance again does nothing. Otherwise the setter repaints and then
        /// raises SelectedAssignmentChanged.
        /// </summary>
        public PMO.TeamMembersPlanner.Models.AssignmentItem SelectedAssignment
        {
            get => m_SelectedAssignment;
            set
            {
                if (value == m_SelectedAssignment)
                {
                    return;
                }

                m_SelectedAssignment = value;

                Invalidate(true);

                SelectedAssignmentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectedAssignmentChanged;

        /// <summary>
        /// Master switch for all editing, including drags and the empty-area context menu. It is
        /// off by default.
        /// </summary>
        public bool Editable { get; set; } = false;

        private bool CanEdit()
        {
            return Editable;
        }

        /// <summary>
        /// An assignment can be edited only when editing is on and its Tag is an AssignmentInfo.
        /// Its team task and that task's project must both be known to TeamWorkSchedule, the task
        /// must have no progress, and the project GUID must match the open file's id. A file with
        /// no Drive365 id is treated as "local-file".
        /// </summary>
        private bool CanEdit(AssignmentItem assignment)
        {
            if(!CanEdit())
            {
                return false;
            }

            if (assignment == null)
            {
                return false;
            }

            var currentProjectGuid = Velvario.TeamScheduling.TeamSchedulingAppInterop.GetDrive365FileId() ?? "local-file";

            if (!(assignment.ResourceAssignment.Tag is AssignmentInfo assignmentInfo))
            {
                return false;
            }

            var taskInfo = Velvario.TeamScheduling.TeamWorkSchedule.Instance.GetTaskById(assignmentInfo.TeamTaskId);

            if (taskInfo == null)
            {
                return false;
            }

            var projectInfo = Velvario.TeamScheduling.TeamWorkSchedule.Instance.GetProjectById(taskInfo.TeamProjectId);

            if (projectInfo == null)
            {
                return false;
            }

            // Any completion above zero locks the task against dragging.
            if (taskInfo.PercentComplete > 0)
            {
                return false;
            }

            return projectInfo.GUID == currentProjectGuid;
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        private static bool IsWithing(float p, int lower, int higher)
        {
            return p >= lower && p <= higher;
        }

        private void TimeScalePanel_OnMouseMove(PseudoInteractions.MouseEventArgs e)
        {
            if (m_TimescalePanel == null || m_TimescalePanel.mDraw == null)
            {
                return;
            }

            // Over the header the cursor is always reset to the default. A tooltip is shown only
            // when the header reports non-empty text for the pointer position.
            this.Cursor = Cursors.Default;

            var tipPoint = m_TimescalePanel.mDraw.GetTipPoint(e.X, e.Y);

            var text = m_TimescalePanel.mDraw.GetTipText(tipPoint);


            if (!string.IsNullOrEmpty(text))
            {
                ShowToolTip(text, e.X, e.Y);
            }
        }

        /// <summary>
        /// Every host hook defaults to a no-op, so the control works before the host wires anything
        /// in. The host replaces these fields to supply real UI.
        /// </summary>
        public delegate void ShowToolTipDelegate(string text, int x, int y);
        public ShowToolTipDelegate ShowToolTip = (string text, int x, int y) => { };
        public HideToolTipDelegate HideToolTip = () => { };
        public ShowTimescaleDialogDelegate ShowTimescaleDialog = () => { };
        public RefreshScreenControllerDelegate RefreshScreenController = (_, __) => { };
        public ShowContextMenuDelegate ShowContextMenu = () => { };

        public delegate void ShowTimescaleDialogDelegate();
        public delegate void RefreshScreenControllerDelegate(bool newItems, bool preserveScroll);
        public delegate void ShowContextMenuDelegate();

        /// <summary>
        /// While a drag is in progress, a move only updates OffsetX, measured from the press point.
        /// A resize is clamped at MinResizeOffsetX (minus the bar width), so a 40 px bar can be
        /// dragged at most 40 px left and never to a negative width.
        /// </summary>
        private void TasksPanel_OnMouseMove(PseudoInteractions.MouseEventArgs e)
        {
            if (Guide != null)
            {
                Guide.OffsetX = e.X - Guide.StartMousePosition.X;

                if(Guide.EditType == EditingGuide.EditTypes.Resize && Guide.OffsetX < Guide.MinResizeOffsetX)
                {
                    Guide.OffsetX = Guide.MinResizeOffsetX;
                }

                Invalidate(true);

                return;
            }

            // With no drag in progress, the pointer is hit-tested to set the hover state, cursor
            // and tooltip.
            var assignment = GetAssignmentAt(e.X, e.Y);

            var canEdit = CanEdit(assignment);
            if(CanEdit())
            {
                HoveredAssignment = assignment;
            }
            

            if (assignment == null)
            {
                this.Cursor = Cursors.Default;

                this.HideToolTip();
            }
            else
            {
                if(canEdit)
                {
                    // The resize handle is the last 13 px of the bar, right edge included. For a
                    // bar at X 100 with Width 50, pointer X from 137 to 150 gives the resize
                    // cursor, and anything further left on the bar gives the move cursor.
                    if(IsWithing(e.X - (assignment.DrawingInfo.X + assignment.DrawingInfo.Width), -13, 0))
                    {
                        this.Cursor = Cursors.SizeWE;
                    }
                    else
                    {
                        this.Cursor = CustomCursors.Moving;
                    }
                }

                // The tooltip appears for any hovered bar, editable or not.
                this.ShowToolTip(GetToolTipText(assignment), e.X, e.Y);
            }

            this.Invalidate(true);
        }

        /// <summary>
        /// Finds the pixel width of one bottom-tier unit, works out how many whole units fit in
        /// Width, and adds that many units of the shown tier to CurrentDate. The date counts as
        /// visible when it lies in that closed span.
        /// </summary>
        public bool IsVisible(DateTime date)
        {
            var step = GanttUnit.GetStep(View.Timescale, View.mFile.DatePattern,
                View.Timescale.BottomTier.Units,
                View.Timescale.Size,
                View.Timescale.BottomTier.Count,
                View.Timescale.BottomTier.Units == View.Timescale.MiddleTier.Units && View.Timescale.BottomTier.Count == View.Timescale.MiddleTier.Count, 100);

            int count = (int)Math.Floor(this.Width / step);

            UnitsTypes units = View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Units : View.Timescale.MiddleTier.Units;

            DateTime start = CurrentDate;
            DateTime end = GanttUnit.AddUnit(start, units, count);

            return date >= start && date <= end;
        }


        /// <summary>
        /// MousePosition is stored in control coordinates before routing, and the drag commit later
        /// reads it.
        /// </summary>
        public void OnMouseMove(PseudoInteractions.MouseEventArgs e)
        {
            this.MousePosition = new Point(e.X, e.Y);

            if (m_TimescalePanel.ClientRectangle.Contains(e.X, e.Y))
            {
                TimeScalePanel_OnMouseMove(e);
            }
            else
            {
                var x = e.X;
                // Task-area Y starts under the header, so the header height is subtracted. X needs
                // no shift.
                var y = e.Y - m_TimescalePanel.Height;

                TasksPanel_OnMouseMove(new PseudoInteractions.MouseEventArgs(e.Button, e.Clicks, x, y, e.Delta));
            }
        }

        /// <summary>
        /// Presses over the header are ignored.
        /// </summary>
        public void OnMouseDown(PseudoInteractions.MouseEventArgs e)
        {
            this.MousePosition = new Point(e.X, e.Y);

            if (m_TimescalePanel.ClientRectangle.Contains(e.X, e.Y))
            {
            }
            else
            {
                var x = e.X;
                var y = e.Y - m_TimescalePanel.Height;

                this.TasksPanel_OnMouseDown(e.Button, x, y);
            }
        }

        /// <summary>
        /// Only the left button acts here. A press on empty space first commits any drag still
        /// open. Any bar that is hit becomes selected, even a read-only one, but a drag guide is
        /// created only for an editable bar, using the same 13 px rule to pick resize or move.
        /// </summary>
        private void TasksPanel_OnMouseDown(MouseButtons button, int x, int y)
        {
            if (button == MouseButtons.Left)
            {
                var assignment = GetAssignmentAt(x, y);

                if (assignment == null)
                {
                    EndEditing();
                }

                var canEdit = CanEdit(assignment);

                this.SelectedAssignment = assignment;

                if (canEdit && assignment != null)
                {
                    var assignmentRight = assignment.DrawingInfo.X + assignment.DrawingInfo.Width;

                    if (IsWithing(x - assignmentRight, -13, 0))
                    {
                        Guide = new EditingGuide(assignment, EditingGuide.EditTypes.Resize, new Point(x, y));
                    }
                    else
                    {
                        Guide = new EditingGuide(assignment, EditingGuide.EditTypes.MoveItem, new Point(x, y));
                    }
                }

                Invalidate(true);
            }
        }

        /// <summary>
        /// Commits the drag by its type. NewItem and NotSet commit nothing. If a bar is selected,
        /// its DrawingInfo is then copied onto the matching entry in Items, and Guide is cleared so
        /// the next move counts as hovering again.
        /// </summary>
        public void EndEditing()
        {
            if (Guide == null)
            {
                return;
            }

            switch (Guide.EditType)
            {
                case EditingGuide.EditTypes.MoveItem:
                    EndEditing_MoveItem();
                    break;
                case EditingGuide.EditTypes.Resize:
                    EndEditing_ResizeItem();
                    break;
                case EditingGuide.EditTypes.NewItem:
                    break;
                default:
                    break;
            }

            if (SelectedAssignment != null)
            {
                var selectedInfo = SelectedAssignment.ResourceAssignment.Tag as AssignmentInfo;

                // The entry is found by Id and TeamTaskId, not by reference, because Items may
                // have been rebuilt during the refresh.
                var writableItem = Items.SelectMany(member => member.Assignments).FirstOrDefault(item =>
                {
                    var info = item.ResourceAssignment.Tag as AssignmentInfo;
                    return selectedInfo.Id == info.Id && selectedInfo.TeamTaskId == info.TeamTaskId;
                });

                writableItem.DrawingInfo = SelectedAssignment.DrawingInfo.Clone();
            }

            Guide = null;
        }

        /// <summary>
        /// Null except between a press on an editable bar and the end of that drag.
        /// </summary>
        public EditingGuide Guide;

        /// <summary>
        /// A press with no drag does nothing. The pixel distance between the release and the press
        /// is divided by the pixel width of one tier unit, rounded, and added to the original start
        /// as days. For example, a 60 px drag with a 20 px step moves the start 3 days. The X
        /// values can be compared directly because only Y was shifted.
        /// </summary>
        private void EndEditing_MoveItem()
        {
            if (Guide.OffsetX == 0)
            {
                return;
            }

            var task = Guide.OriginalItem.GetLocalTask();

            if (task != null)
            {
                UnitsTypes units = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Units : View.Timescale.MiddleTier.Units);
                int count = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Count : View.Timescale.MiddleTier.Count);

                var step = GanttUnit.GetStep(View.Timescale, View.mFile.DatePattern,
                    units,
                    View.Timescale.Size,
                    count,
                    View.Timescale.BottomTier.Units == View.Timescale.MiddleTier.Units && View.Timescale.BottomTier.Count == View.Timescale.MiddleTier.Count, 100);

                var roundedDays = Math.Round((this.MousePosition.X - Guide.StartMousePosition.X) / step);

                var originalStartDate = Guide.OriginalItem.ResourceAssignment.Start.Date;

                var newStartDate = originalStartDate.AddDays(roundedDays);

                // Manually scheduled tasks take the manual start field and others take the regular
                // start field.
                int fieldId = task.IsManual ? ManualStartFieldId : StartFieldId;

                // BeforeTaskEdited fires before SetField so listeners see the task before it
                // changes. TaskEdited fires after.
                BeforeTaskEdited?.Invoke(this, new TaskEditEventArgs() { Task = task, FieldId = fieldId });

                // The value is written as text in the "g" format, short date and short time, for
                // the current culture.
                task.SetField(fieldId, newStartDate.ToString("g"), true, false, default, false, false);

                TaskEdited?.Invoke(this, new TaskEditEventArgs() { Task = task, FieldId = fieldId });

                // Asks the host to rebuild items while keeping the scroll position, since moved
                // dates change the bars.
                RefreshScreenController(true, true);
            }
        }

        /// <summary>
        /// Works like the move commit but changes Finish. The offset is clamped again because the
        /// release point can lie past the clamp applied during the drag.
        /// </summary>
        private void EndEditing_ResizeItem()
        {
            if (Guide.OffsetX == 0)
            {
                return;
            }

            var task = Guide.OriginalItem.GetLocalTask();

            if (task != null)
            {
                UnitsTypes units = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Units : View.Timescale.MiddleTier.Units);
                int count = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Count : View.Timescale.MiddleTier.Count);

                var step = GanttUnit.GetStep(View.Timescale, View.mFile.DatePattern,
                    units,
                    View.Timescale.Size,
                    count,
                    View.Timescale.BottomTier.Units == View.Timescale.MiddleTier.Units && View.Timescale.BottomTier.Count == View.Timescale.MiddleTier.Count, 100);

                var offsetX = this.MousePosition.X - Guide.StartMousePosition.X;

                if (offsetX < Guide.MinResizeOffsetX)
                {
                    offsetX = Guide.MinResizeOffsetX;
                }

                var roundedDays = Math.Round(offsetX / step);

                var originalDate = Guide.OriginalItem.ResourceAssignment.Finish.Date;

                var newDate = originalDate.AddDays(roundedDays);

                BeforeTaskEdited?.Invoke(this, new TaskEditEventArgs() { Task = task, FieldId = FinishFieldId });

                task.SetField(FinishFieldId, newDate.ToString("g"), true, false, default, false, false);

                TaskEdited?.Invoke(this, new TaskEditEventArgs() { Task = task, FieldId = FinishFieldId });

                RefreshScreenController(true, true);
            }
        }

        /// <summary>
        /// A release over the header returns at once. Any open drag then stays active until a later
        /// release or an empty-space press in the task area.
        /// </summary>
        public void OnMouseUp(PseudoInteractions.MouseEventArgs e)
        {
            this.MousePosition = new Point(e.X, e.Y);

            if (m_TimescalePanel.ClientRectangle.Contains(e.X, e.Y))
            {
                return;
            }
            else
            {
                var x = e.X;
                var y = e.Y - m_TimescalePanel.Height;

                // The drag is committed before the selection is replaced from the release point.
                this.EndEditing();

                var assignment = GetAssignmentAt(x, y);

                this.SelectedAssignment = assignment;

                // A right-click on empty task area shows the context menu, but only while Editable
                // is on.
                if (e.Button == MouseButtons.Right && assignment == null)
                {
                    if (CanEdit())
                    {
                        this.ShowContextMenu();
                    }
                }

                this.Invalidate(true);
            }
        }

        /// <summary>
        /// Appends a task to the end of the file, records the insert in the activity history,
        /// raises TaskAdded and then asks the host to rebuild items and keep the scroll position.
        /// </summary>
        public Task AddTask()
        {
            Task newTask = View.mFile.AddTaskAtEnd();

            View.mFile.UserActivityHistory.InsertTaskActivity(newTask.UniqueID);

            TaskAdded?.Invoke(this, new TaskAddedEventArgs() { NewTask = newTask });

            RefreshScreenController(true, true);

            return newTask;
        }

        public class TaskAddedEventArgs : EventArgs
        {
            public Task NewTask { get; set; }
        }

        public class TaskEditEventArgs : EventArgs
        {
            public Task Task { get; set; }
            public int FieldId { get; set; }
        }

        public event EventHandler<TaskAddedEventArgs> TaskAdded;
        public event EventHandler<TaskEditEventArgs> BeforeTaskEdited;
        public event EventHandler<TaskEditEventArgs> TaskEdited;

        /// <summary>
        /// Holds the state of one drag: the bar being dragged, the press point, the kind of edit,
        /// the running X offset and the leftmost offset a resize may reach.
        /// </summary>
        public class EditingGuide
        {
            public enum EditTypes
            {
                NotSet,
                NewItem,
                MoveItem,
                Resize
            }

            public readonly EditTypes EditType;
            /// <summary>
            /// The (-1, -1) default is always overwritten by the constructor.
            /// </summary>
            public readonly Point StartMousePosition = new Point(-1, -1);

            public AssignmentItem OriginalItem { get; private set; }
            public AssignmentItem ModifiedItem { get; private set; }
            public int OffsetX { get; set; }

            public int MinResizeOffsetX { get; private set; }

            public EditingGuide(AssignmentItem originalItem, EditTypes editType, Point startMousePosition)
            {
                this.EditType = editType;

                OriginalItem = originalItem;

                StartMousePosition = startMousePosition;

                // Set to minus the bar width, so a resize can shrink the bar to zero width at
                // most.
                MinResizeOffsetX = -(int)originalItem.DrawingInfo.Width;

                if (originalItem != null)
                {
                    // A separate copy of the bar, kept apart from the original.
                    ModifiedItem = OriginalItem.Clone();
                }
            }
        }


        /// <summary>
        /// Only left double-clicks are handled. On the header they open the timescale dialog, and
        /// below it they act on the bar under the pointer.
        /// </summary>
        public void OnMouseDoubleClick(PseudoInteractions.MouseEventArgs e)
        {
            this.MousePosition = new Point(e.X, e.Y);

            if (e.Button == MouseButtons.Left)
            {
                if (m_TimescalePanel.ClientRectangle.Contains(e.X, e.Y))
                {
                    this.TimeScalePanel_OnDoubleClick();
                }
                else
                {
                    var x = e.X;
                    var y = e.Y - m_TimescalePanel.Height;

                    this.TasksPanel_OnDoubleClick(x, y);
                }
            }
        }

        private void TimeScalePanel_OnDoubleClick()
        {
            ShowTimescaleDialog();
        }

        /// <summary>
        /// The selection is cleared first, then a double-click on a bar opens it.
        /// </summary>
        private void TasksPanel_OnDoubleClick(int x, int y)
        {
            SelectedAssignment = null;

            var assignment = GetAssignmentAt(x, y);

            if (assignment != null)
            {
                OnAssignmentDoubleClick(assignment);

                return;
            }
        }

        /// <summary>
        /// A bar with no task in the open file is treated as external and gets no dialog. Local
        /// tasks go to the host's task information dialog.
        /// </summary>
        private void OnAssignmentDoubleClick(AssignmentItem assignment)
        {
            var task = assignment.GetLocalTask();

            if (task == null)
            {
                OnExternalAssignmentDoubleClick();
            }
            else
            {
                OnLocalAssignmentDoubleClick(task);
            }
        }

        private void OnLocalAssignmentDoubleClick(Task task)
        {
            ShowTaskInformationDialog(task);
        }

        public delegate void ShowTaskInformationDialogDelegate(Task task);
        public ShowTaskInformationDialogDelegate ShowTaskInformationDialog = (Task task) => { };

        private void OnExternalAssignmentDoubleClick()
        {
        }

        /// <summary>
        /// Returns an empty string when the task or its project is not known to TeamWorkSchedule.
        /// Otherwise it builds name, start and finish, completion and project, separated by blank
        /// lines, with labels from the language table.
        /// </summary>
        private string GetToolTipText(AssignmentItem assignment)
        {
            var assignmentInfo = assignment.ResourceAssignment.Tag as AssignmentInfo;

            var taskInfo = Velvario.TeamScheduling.TeamWorkSchedule.Instance.GetTaskById(assignmentInfo.TeamTaskId);

            if (taskInfo == null)
            {
                return "";
            }

            var projectInfo = Velvario.TeamScheduling.TeamWorkSchedule.Instance.GetProjectById(taskInfo.TeamProjectId);

            if (projectInfo == null)
            {
                return "";
            }

            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("{0}: {1}", Global.lang.ValueForKey("TASK_NAME"), taskInfo.Name);
            builder.AppendLine();

            builder.AppendLine();

            builder.AppendFormat("{0}: {1}", Global.lang.ValueForKey("TASK_START"), View.mFile.OptionsViewDate.GetDefaultDate(assignmentInfo.StartDate, View.mFile));
            builder.AppendLine();

            builder.AppendFormat("{0}: {1}", Global.lang.ValueForKey("TASK_FINISH"), View.mFile.OptionsViewDate.GetDefaultDate(assignmentInfo.FinishDate, View.mFile));
            builder.AppendLine();

            builder.AppendLine();

            // PercentComplete is a fraction, so it is multiplied by 100 and shown to at most two
            // decimals. For example, 0.375 shows as 37.5%.
            builder.AppendFormat("{0}: {1:0.##}%", Global.lang.ValueForKey("TASK_PERCENT_COMPLETE"), taskInfo.PercentComplete * 100.0);
            builder.AppendLine();

            builder.AppendLine();

            builder.AppendFormat("{0}: {1}", Global.lang.ValueForKey("TASK_PROJECT"), projectInfo.Name);

            return builder.ToString();
        }

        public delegate void HideToolTipDelegate();

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* Scrolling */

        public void SetupScrollBars()
        {
            // Only the horizontal bar is managed here. Vertical scrolling comes from VScrollIndex
            // and VScrollOffsetY, which the host sets.
            SetupHorizontalScrollBar();
        }

        /// <summary>
        /// Minimum -5 allows five steps before StartDate. Maximum covers the steps from StartDate
        /// to FinishDate plus a 10-step margin. For example, with a one-day tier and a 30-day
        /// range, Minimum is -5, Maximum is 35, and Value is the number of steps from StartDate to
        /// CurrentDate.
        /// </summary>
        public void SetupHorizontalScrollBar()
        {
            if (View?.Timescale == null)
            {
                return;
            }

            HScrollBar.Minimum = -5;
            HScrollBar.Value = 0;

            MPPFile mpp = View.mFile;
            Timescale timeScale = View.Timescale;

            GetViewDates(View, Items, out var startDate,out var finishDate,false);

            UnitsTypes units = (timeScale.ShowBottomTier ? timeScale.BottomTier.Units : timeScale.MiddleTier.Units);
            int count = (timeScale.ShowBottomTier ? timeScale.BottomTier.Count : timeScale.MiddleTier.Count);
            int dateStartMonth = (timeScale.ShowBottomTier ? timeScale.BottomYearStartMonth : timeScale.MiddleYearStartMonth);

            // If the view has scrolled past the range end, FinishDate is extended before the
            // maximum is computed.
            if (CurrentDate > FinishDate  && mpp != null)
            {
                FinishDate = GanttUnit.SetFinishCount(StartDate, finishDate, units, dateStartMonth, timeScale.WeekStart, count);
            }

            HScrollBar.Maximum = HScrollBar.Minimum + GanttUnit.UnitsDifCount(StartDate, FinishDate, units, count) + 5 + 5;

            // If setting Value throws, the range is widened to take in CurrentDate on whichever
            // side it falls outside, and the bar is rebuilt with a larger margin.
            try
            {
                HScrollBar.Value = GanttUnit.UnitsDifCount(StartDate, CurrentDate, units, count);
            }
            catch
            {
                if (View.mFile == null)
                {
                    return;
                }

                if (CurrentDate > finishDate)
                {
                    FinishDate = GanttUnit.SetFinishCount(StartDate, CurrentDate, units, dateStartMonth, timeScale.WeekStart, count);
                }
                else if (CurrentDate < StartDate)
                {
                    StartDate = GanttUnit.SetStartCount(CurrentDate, units, dateStartMonth, timeScale.WeekStart, count);
                }

                HScrollBar.Maximum = HScrollBar.Minimum + GanttUnit.UnitsDifCount(StartDate, FinishDate, units, count) + 9 + 10;
                HScrollBar.Value = GanttUnit.UnitsDifCount(StartDate, CurrentDate, units, count);
            }
        }

        /// <summary>
        /// Only replaces the list. Dates, scroll bar and painting are not updated, so Init or a
        /// timescale redraw must follow.
        /// </summary>
        public void SetItems(IReadOnlyList<TeamMemberItem> items)
        {
            this.Items = items;
        }

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* Drawing */


        public void Draw(Graphics g)
        {
            // Does nothing until Init has set View.
            if (View is null)
            {
                return;
            }

            // The header sits at the top at full width with the timescale's height. Mouse routing
            // uses its ClientRectangle, so routing always follows the last Draw.
            m_TimescalePanel.Location
                = new Point
                    (
                        0,
                        0
                    );

            m_TimescalePanel.Name = "m_TimescalePanel";

            m_TimescalePanel.Size
                = new Size
                    (
                        Width,
                        View.Timescale.Height
                    );

            m_TimescalePanel.ClientRectangle
                = new Rectangle
                    (
                        m_TimescalePanel.Location,
                        m_TimescalePanel.Size
                    );

            // The header drawer is created once, from the project header dates. Later draws only
            // bring its date in line with CurrentDate.
            if (m_TimescalePanel.mDraw is null)
            {
                DrawHeader drawHeader
                   = new DrawHeader
                   (
                       View,
                       View.Timescale,
                       View.mFile.ProjectHeader.StartDate.Date,
                       View.mFile.EarliestStart.Date,
                       View.mFile.ProjectHeader.FinishDate.Date,
                       View.mFile.DatePattern,
                       m_TimescalePanel,
                       -1.0f
                   );

                m_TimescalePanel.mDraw = drawHeader;
                m_TimescalePanel.mDraw.SetDate (CurrentDate);
            }
            else if(m_TimescalePanel.mDraw.GetDate() != CurrentDate)
            {
                m_TimescalePanel.mDraw.SetDate(CurrentDate);
            }

            m_TimescalePanel.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, Width, m_TimescalePanel.Height)));

            // Clears every bar's hit area before rendering, so only bars drawn in this pass can be
            // hit-tested.
            DiscardDrawingInfo();

            // VScrollIndex is the first member row drawn, and earlier rows are skipped.
            var visibleItems = this.Items.Skip(this.VScrollIndex).ToArray();

            // The origin moves below the header and by the vertical pixel offset. The clip
            // rectangle starts at -VScrollOffsetY so that, after the translation, it still covers
            // exactly the visible task area. It is set through each clip property so every
            // renderer sees the same bounds.
            g.Save();
            g.TranslateTransform(0, m_TimescalePanel.Height + this.VScrollOffsetY);

            g.SetClip(new Rectangle(0, -this.VScrollOffsetY, Width, Height-m_TimescalePanel.Height + -this.VScrollOffsetY), CombineMode.Replace);
            g.Clip = new Rectangle(0, -this.VScrollOffsetY, Width, Height - m_TimescalePanel.Height + -this.VScrollOffsetY);
            g.ClipBounds = new Rectangle(0, -this.VScrollOffsetY, Width, Height - m_TimescalePanel.Height + -this.VScrollOffsetY);
            g.VisibleClipBounds = new Rectangle(0, -this.VScrollOffsetY, Width, Height - m_TimescalePanel.Height + -this.VScrollOffsetY);

            // Layers are painted in order: background, then grid lines, then bars, then drag
            // guides on top.
            TeamMembersPlannerBackgroundRenderer.DrawBackground(g, View, CurrentDate, visibleItems);
            TeamMembersPlannerRenderer.DrawGridLines(g, View, CurrentDate, visibleItems, 100, 100);
            TeamMembersPlannerRenderer.DrawAssignments(g, View, this, CurrentDate, visibleItems, 100, 100);

            //Render guides
            TeamMembersPlannerRenderer.DrawGuides(g, View, this);


            g.Restore();
        }

        private void DiscardDrawingInfo()
        {
            foreach (var teamItem in this.Items)
            {
                foreach (var assignmentItem in teamItem.Assignments)
                {
                    assignmentItem.DrawingInfo = null;
                }
            }
        }

        /// <summary>
        /// Needs Draw to have run once, because it uses mDraw directly. SetDates resets CurrentDate
        /// to StartDate, so the old date is saved first and, when restoreDate is true, scrolled
        /// back to once the scroll bar is rebuilt.
        /// </summary>
        public void RedrawWindowToAccommodateTimescaleChanges(bool restoreDate = true)
        {
            DateTime oldDate = CurrentDate;

            SetDates();

            m_TimescalePanel.Height = View.Timescale.Height;
            m_TimescalePanel.mDraw.SetDate(CurrentDate);

            SetupScrollBars();

            Invalidate(true);

            if (restoreDate)
            {
                ScrollToDate(oldDate);
            }
        }

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* Public Interface */

        public DateTime StartDate { get; private set; } //Range start
        /// <summary>
        /// Along with StartDate, set by SetDates to tier-unit boundaries and widened by
        /// SetupHorizontalScrollBar when CurrentDate falls outside.
        /// </summary>
        public DateTime FinishDate { get; private set; } //Range finish


        /// <summary>
        /// The leftmost date shown. It changes only through ScrollToHorizontal and SetDates.
        /// </summary>
        public DateTime CurrentDate { get; private set; }

        /// <summary>
        /// View and items are stored first because SetDates reads both, and the scroll bar is built
        /// from the dates SetDates produces.
        /// </summary>
        public void Init(ViewData view, IReadOnlyList<TeamMemberItem> items)
        {
            if (items is null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            View = view ?? throw new ArgumentNullException(nameof(view));

            SetItems(items);

            SetDates();

            SetupScrollBars();

            Invalidate(true);
        }

        /// <summary>
        /// Aligns the raw assignment span to boundaries of the shown tier using its year start
        /// month and week start, and resets the view to the start of the range.
        /// </summary>
        private void SetDates()
        {
            GetViewDates(View, Items, out var startDate, out var finishDate, false);

            UnitsTypes units = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Units : View.Timescale.MiddleTier.Units);
            int count = (View.Timescale.ShowBottomTier ? View.Timescale.BottomTier.Count : View.Timescale.MiddleTier.Count);
            int dateStartMonth = (View.Timescale.ShowBottomTier ? View.Timescale.BottomYearStartMonth : View.Timescale.MiddleYearStartMonth);

            StartDate = GanttUnit.SetStartCount(startDate, units, dateStartMonth, View.Timescale.WeekStart, count);
            FinishDate = GanttUnit.SetFinishCount(StartDate, finishDate, units, dateStartMonth, View.Timescale.WeekStart, count);
            CurrentDate = StartDate;

            if (m_TimescalePanel?.mDraw != null)
            {
                m_TimescalePanel.mDraw.SetDate(CurrentDate);
            }
        }

        /// <summary>
        /// Takes the earliest start and the latest finish over all assignments, using the date part
        /// only. With currentProjectOnly set, only bars with a task in the open file count. If
        /// there are no assignments, the project header start and finish are used instead, with
        /// their time part kept.
        /// </summary>
        public static void GetViewDates(ViewData view, IReadOnlyList<TeamMemberItem> items,out DateTime startDate,out DateTime finishDate, bool currentProjectOnly = false)
        {
            var assignments = items.SelectMany(item=>item.Assignments).ToArray();

            if (currentProjectOnly)
            {
                assignments = assignments.Where(item => item.GetLocalTask() != null).ToArray();
            }

            startDate = DateTime.MaxValue;

            foreach (var date in assignments.Select(assignment => assignment.ResourceAssignment.Start.Date))
            {
                if (date < startDate)
                {
                    startDate = date;
                }
            }

            finishDate = DateTime.MinValue;

            foreach (var date in assignments.Select(assignment => assignment.ResourceAssignment.Finish.Date))
            {
                if (date > finishDate)
                {
                    finishDate = date;
                }
            }

            if (startDate == DateTime.MaxValue)
            {
                startDate = view.mFile.ProjectHeader.StartDate;
            }

            if (finishDate == DateTime.MinValue)
            {
                finishDate = view.mFile.ProjectHeader.FinishDate;
            }
        }
        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* Private Members */

        private const int ManualStartFieldId = 35;
        /// <summary>
        /// Field ids passed to Task.SetField for drag edits.
        /// </summary>
        private const int StartFieldId = 1283;
        private const int FinishFieldId = 1284;

        /// <summary>
        /// Created in the constructor and sized on each Draw.
        /// </summary>
        private PseudoInteractions.PanelDB m_TimescalePanel;
        private PMO.TeamMembersPlanner.Models.AssignmentItem m_SelectedAssignment;

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* Public Members */

        public ViewData View;
        /// <summary>
        /// Set by the host. VScrollIndex is the first member row drawn, and VScrollOffsetY is the
        /// pixel shift applied both when drawing and when hit-testing.
        /// </summary>
        public int VScrollIndex;
        public int VScrollOffsetY;

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region /* I Disposable Contract */

        public void Dispose()
        {
        }

        #endregion
    }
}
