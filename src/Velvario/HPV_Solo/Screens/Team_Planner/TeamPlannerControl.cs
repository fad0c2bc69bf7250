/*
 * Shows a team planner: a timescale header strip above a drawing area of assignment bars, with a
 * horizontal scrollbar that moves through time. The first Init picks the rows to show. In a parent
 * named "panelGantt" the rows are work resources; otherwise they are unassigned, scheduled,
 * non-milestone assignments, rolled up to the layout's outline level. The second Init fixes the
 * date range (mStart, mFinish) and the left-edge date (Date), builds the Gantt and drawer objects,
 * and attaches them to the panels. Scrolling, zooming and redraws all recompute Date and push it
 * to the gantt, its background and the header, then rebuild the scrollbar. Mouse handlers hit-test
 * bars, drag a task with snapping, and commit a new start date on mouse-up.
 */
using System;
using System.Collections.Generic;
using Velvario.MPPPCL.Mpp;
using AlveTra;
using AlveTra.Gantt_Chart;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.HPV_Solo.Screens.Team_Planner
{
    /// <summary>
    /// Works in two modes chosen by Parent.Name. In "panelGantt" AllResources holds Resource
    /// objects. Under any other parent it holds ResourceAssignment objects, and the handlers cast
    /// the items to match.
    /// </summary>
    public class TeamPlannerControl : UserControl, IDisposable
    {
        /// <summary>
        /// Owning screen. The scroll and zoom handlers cast it to STeamPlanner to keep the sibling
        /// control in step, and Init reads its IsLower flag to choose the lower or upper timescale.
        /// </summary>
        public ScreenControl Screen;

        // Gantt chart drawing area
        public Gantt gantt;

        // Grid drawing area
        public GridControl linkedGrid;

        /// <summary>
        /// Date at the left edge of the visible area. Every scroll or zoom path writes it and then
        /// copies it into gantt.mDate, gantt.mDrawBack and the panel drawers, so all of them paint
        /// the same window.
        /// </summary>
        DateTime Date;

        /// <summary>
        /// Start of the scrollable range, snapped to bottom-tier units. A scrollbar value of 0
        /// corresponds to this date.
        /// </summary>
        DateTime mStart;

        /// <summary>
        /// End of the scrollable range, derived from mStart and the project finish date in the same
        /// bottom-tier units.
        /// </summary>
        DateTime mFinish;

        public DrawHeader mHeader;

        DrawBackground mBackground;

        public int ZoomX = 100;

        ViewData mView;

        // Drawing objects

        public Timescale mTimescale;

        /// <summary>
        /// Null means no project is loaded. Most handlers test it before touching project data.
        /// </summary>
        MPPFile mFile;

        ArrayList mCalendars;

        int mProjectCalendar;


        /// <summary>
        /// Row source shared with the Gantt. It holds Resource items in resource mode and
        /// ResourceAssignment items in unassigned mode, so callers that cast its elements must
        /// match the mode.
        /// </summary>
        public ArrayList AllResources;

        /// <summary>
        /// Assignment grabbed on a left mouse-down. MouseMove reads it while dragging, and MouseUp
        /// or a double-click clears it.
        /// </summary>
        ResourceAssignment m_SelectedResourceAssignment;

        public Task firstTask;

        public Task lastTask;

        public bool canDrag;

        /// <summary>
        /// Vertical row offset held by the gantt. The getter returns 0 while no project, and so no
        /// gantt, exists.
        /// </summary>
        public int vScroll
        {
            get { if (this.gantt == null) return 0; else return this.gantt.vScroll; }
            set { this.gantt.vScroll = value; }
        }

        public MPPFile File 
        {
            get { return mFile; }
            set { mFile = value; } 
        }

        public bool MouseDrag;

        int mVisibleCount = 0;

        /// <summary>
        /// Setting a different value calls SetVertical; assigning the same value again does
        /// nothing.
        /// </summary>
        int VisibleCount
        {
            get
            {
                return mVisibleCount;
            }
            set
            {
                if (mVisibleCount != value)
                {
                    mVisibleCount = value;
                    SetVertical();
                }
            }
        }

        /// <summary>
        /// Host callbacks that show and hide a tooltip for a given panel. The Tip setter checks
        /// them for null; the TipRA setter does not.
        /// </summary>
        public Action<PanelDB, string> AddToolTip;
        public Action RemoveToolTip;

        /// <summary>
        /// Header point whose tooltip is showing. (-1, -1) means no tooltip.
        /// </summary>
        PointF mTip = new PointF(-1, -1);

        public HScrollBarAdv hScrollBar;

        public PanelDB panelHeader;

        public PanelDB panelTasks;

        public Action<Task> OnShowTaskInfoDialog;

        /// <summary>
        /// Number of bar rows that fit in panelTasks, counted by taller of the view's minimum row
        /// height and the team-planner bar height.
        /// </summary>
        int mVisibleNow;

        public Action<string, string> ShowMessageBox;
        public Action ShowContextMenu;

        /// <summary>
        /// Assignment whose tooltip is showing. It is kept so the tooltip is rebuilt only when the
        /// hovered assignment changes.
        /// </summary>
        ResourceAssignment m_TipRA = null;

        /// <summary>
        /// Lets a caller expand or collapse many rows and repaint once afterwards, instead of
        /// repainting after each call.
        /// </summary>
        public bool AllowExpandCollapseInvalidate = true;

        /// <summary>
        /// Host zoom dialog. Zoom treats a null result (no handler) or int.MinValue as no change,
        /// and passes any other result to AfterShowZoom as an offset in bottom-tier units.
        /// </summary>
        public Func<Timescale, MPPDatePattern, ArrayList, DateTime, DateTime, int, bool, int> ShowZoomGantt;

        /// <summary>
        /// Builds the child panels first, then calls Init with no project. That leaves an empty
        /// timescale starting today and a background drawer, so the control can paint before a file
        /// is loaded.
        /// </summary>
        public TeamPlannerControl(ScreenControl _Screen)
        {
            this.Screen = _Screen;

            InitializeComponent();
            Init(null, null);
            SetLanguage(false);
        }

        /// <summary>
        /// Collects the rows for the current mode and hands them to the three-argument Init. With
        /// no file the list stays empty.
        /// </summary>
        public void Init(MPPFile mppFile, ViewData View)
        {
            var Items = new ArrayList();
            if (mppFile != null) //Cuando hay un proyecto
            {
                if (Parent.Name == "panelGantt")
                {
                    // Iterates a clone of the view's resource list, so the view's list is not
                    // enumerated directly. Only resources for which IsWork is true become rows.
                    foreach (Resource rs in (List<object>)View.AllResources.Clone())
                    {
                        if (rs.IsWork())
                        {
                            Items.Add(rs);
                        }
                    }
                }
                else
                {
                    foreach (ResourceAssignment ra in mppFile.GetAllUnassignedActiveOnly())
                    {
                        // Milestone must be non-null and false, so tasks with a null Milestone
                        // value are left out as well as real milestones.
                        if (ra.Task != null && ra.Resource == null && !ra.IsUnscheduled && ra.Task.Milestone != null && !(bool)ra.Task.Milestone) //Solo Entran cuando es unassigned resource
                        {
                            Task t = ra.Task;

                            // decrease outline levels to grouped level
                            if (View.TPLayout.Rollup != 0)
                            {
                                // Climbs to the ancestor at the rollup level, never going above
                                // level 1. Example: Rollup 2 and a task at level 4 gives the
                                // level-3 parent, then the level-2 parent, where the loop stops.
                                while (View.TPLayout.Rollup < t.OutlineLevel && t.OutlineLevel > 1)
                                {
                                    t = t.ParentTask;
                                }
                            }

                            ResourceAssignment rr;

                            // When the task was rolled up, a new assignment is made for the
                            // summary task from the original one. Otherwise the original
                            // assignment is used as it is.
                            if (ra.Task != t)
                            {
                                rr = new ResourceAssignment(t, ra);
                            }
                            else
                            {
                                rr = ra;
                            }

                            Items.Add(rr);
                        }
                    }
                }
            }
            Init(mppFile, View, Items);
        }

        /// <summary>
        /// Stores the file, view and rows, then sets the date range, lays out the panels and builds
        /// the Gantt. SetHorizontal and the header drawer run last because they need mStart,
        /// mFinish, Date and mTimescale to be set.
        /// </summary>
        public void Init(MPPFile mppFile, ViewData View, ArrayList Items)
        {
            this.mFile = mppFile;
            mView = View;
            AllResources = Items;

            DateTime EarliestStart, LatestEnd;
            MPPDatePattern DatePattern;

            if (mFile == null) // no project
            {
                mTimescale = new Timescale();
                EarliestStart = DateTime.Today;
                LatestEnd = DateTime.Today;

                // With no project the range starts at today snapped with a count of 1, and ends
                // three months later.
                mStart = GanttUnit.SetStartCount(EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, 1);
                mFinish = mStart.AddMonths(3);
                Date = mStart;

                mCalendars = new ArrayList();

                gantt = null;

                DatePattern = new MPPDatePattern(Global.app.Lang);

                // Header height follows the timescale height, and the task panel fills the rest of
                // the control below it.
                panelHeader.Height = mTimescale.Height;
                panelTasks.Top = mTimescale.Height;
                panelTasks.Height = Height - mTimescale.Height;

                // mBackground is assigned only in this branch. The project branch leaves it as it
                // was, and it is still attached to panelTasks at the end.
                this.mBackground = new DrawBackground(View, mTimescale, Date, EarliestStart, LatestEnd, DatePattern, panelTasks, -1);

            }
            else // there is a project
            {
                EarliestStart = mFile.EarliestStart;
                LatestEnd = mFile.ProjectHeader.FinishDate;
                DatePattern = mFile.DatePattern;

                // The lower pane of a split window uses the view's LowerTimescale; otherwise the
                // view's main Timescale is used.
                this.mTimescale = (Screen.IsLower) ? this.mView.LowerTimescale : this.mView.Timescale;

                //Para ajustar la vista del gantt de un recurso cuando se da a unassigned TeamPlanner
                if (Parent.Name == "panelGantt") //Entra cuando es la vista de un recurso pero NO unassigned
                {
                    panelHeader.Height = mTimescale.Height;
                    panelTasks.Top = mTimescale.Height;
                    panelTasks.Height = Height - mTimescale.Height;
                }
                else //Entra cuando es la vista de unassigned resource
                if (Parent.Name == "panelGanttUnassigned")
                {
                    // In the unassigned pane the header is collapsed to zero size and the task
                    // panel takes the full control height.
                    panelHeader.Size = new Size(0, 0);
                    panelTasks.Top = 23;
                    panelTasks.Height = Height;
                }

                // With Show 1 all three tiers become the middle tier; with Show 2 the top tier
                // copies the middle one. Range and zoom code read the bottom tier, so this must
                // happen before mStart is computed.
                if (this.mTimescale.Show == 1) // one bar
                {
                    this.mTimescale.BottomTier = this.mTimescale.MiddleTier;
                    this.mTimescale.TopTier = this.mTimescale.MiddleTier;
                }
                if (this.mTimescale.Show == 2) // two bars
                {
                    this.mTimescale.TopTier = this.mTimescale.MiddleTier;
                }

                // The range is computed in bottom-tier units and counts, so one scrollbar step
                // always equals one bottom-tier cell.
                mStart = GanttUnit.SetStartCount(EarliestStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
                mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
                Date = mStart;

                mCalendars = mFile.BaseCalendars;
                mProjectCalendar = mFile.GetProjectCalendar().UniqueID;

                // The Gantt is built over the same row list. The following lines give it the
                // starting date and the linked grid it uses on mouse-up.
                gantt = new Gantt(mFile, mView, panelTasks, AllResources, Screen);

                gantt.mDate = Date; gantt.mStart = Date; gantt.mDrawBack.SetDate(Date); gantt.linkedGrid = this.linkedGrid;

                gantt.mDrawBack.parentIsLowerView = Screen.IsLower;

                // Example: a 262-pixel panel with MinRowHeight 20 and bar height 24 divides by 24,
                // giving 10 rows.
                mVisibleNow = panelTasks.Size.Height / System.Math.Max(mView.MinRowHeight, mView.TPLayout.BarHeightTeamPlanner);

                // Takes the row count the gantt computed after building its rows.
                VisibleCount = gantt.mVisibleCount;
            }

            SetHorizontal();

            mHeader = new DrawHeader(View, mTimescale, Date, EarliestStart, LatestEnd, DatePattern, panelHeader, -1);
            panelHeader.mDraw = mHeader;
            panelTasks.mDraw = mBackground;
            panelTasks.mGantt = gantt;
        }

        /// <summary>
        /// Default layout of 320 by 329 pixels: a 51-pixel header, a 262-pixel task panel below it,
        /// and a 16-pixel scrollbar at y 313 (51 + 262 + 16 = 329). Only the scrollbar Scroll and
        /// control Resize events are subscribed here.
        /// </summary>
        void InitializeComponent()
        {
            this.hScrollBar = new HScrollBarAdv();
            this.panelTasks = new PanelDB();
            this.panelHeader = new PanelDB();

            this.hScrollBar.Location = new Point(0, 313);
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new Size(320, 16);
            this.hScrollBar.Scroll += new ScrollEventHandler(this.hScrollBar_Scroll);

            // panelTasks
            this.panelTasks.Location = new Point(0, 51);
            this.panelTasks.Name = "panelTasks";
            this.panelTasks.Size = new Size(320, 262);

            // panelHeader
            this.panelHeader.Location = new Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new Size(320, 51);

            // GanttControl
            this.Size = new Size(320, 329);

            this.Resize += new EventHandler(this.GanttControl_Resize);
        }

        void panelHeader_DoubleClick(object sender, EventArgs e)
        {
            Global.app.activeView.ShowTimescale();
        }

        /// <summary>
        /// Opens the info dialog for the task under the pointer, if the host set a handler. It then
        /// clears any drag state that the mouse-down started.
        /// </summary>
        public void panelTasks_DoubleClick(object sender, EventArgs e)
        {
            ResourceAssignment ra = GetAssignment();
            if (ra != null)
            {
                if (this.OnShowTaskInfoDialog != null)
                    this.OnShowTaskInfoDialog(ra.Task);
            }

            if (gantt == null) return;

            gantt.Action = Gantt.BarAction.DEFAULT;
            m_SelectedResourceAssignment = null;
            gantt.FirstTask = new Rectangle();
        }

        /// <summary>
        /// Hit-tests the current pointer position against each bar rectangle (DrawStart to
        /// DrawFinish across, DrawHeight down, shifted by DrawOffset). It returns null when no
        /// project is loaded or no bar contains the point.
        /// </summary>
        public ResourceAssignment GetAssignment()
        {
            ResourceAssignment ResultResourceAssignment = null;
            if (mFile != null)
            {
                var Start = new Point(0, 0);
                Point MouseLoc;

                MouseLoc = this.PointToClient(MousePosition);
                int i = -1;
                if (Parent.Name == "panelGantt")
                {
                    // In resource mode the pointer Y is made relative to panelTasks, and each
                    // resource's scheduled rollup assignments are tested.
                    MouseLoc.Y = MouseLoc.Y - panelTasks.Top;
                    foreach (Resource ri in AllResources)
                    {
                        foreach (ResourceAssignment ra in ri.RollupAssignments.Scheduled)
                        {
                            i++;
                            if (MouseLoc.X >= Start.X + ra.DrawStart + ra.DrawOffset.X && MouseLoc.X <= Start.X + ra.DrawFinish + ra.DrawOffset.X &&
                                MouseLoc.Y >= Start.Y + ra.DrawOffset.Y && MouseLoc.Y <= Start.Y + ra.DrawHeight + ra.DrawOffset.Y)
                            {
                                if (ResultResourceAssignment != null)
                                {
                                    // When bars overlap, the assignment with the higher Row wins.
                                    // On equal rows the first one found is kept.
                                    if (ra.Row > ResultResourceAssignment.Row)
                                    {
                                        ResultResourceAssignment = ra;
                                    }
                                }
                                else
                                {
                                    ResultResourceAssignment = ra;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In unassigned mode the rows are the assignments themselves, and the Y offset
                    // is a fixed 21 pixels.
                    MouseLoc.Y = MouseLoc.Y - 21;
                    foreach (ResourceAssignment ra in AllResources)
                    {
                        i++;
                        if (MouseLoc.X >= Start.X + ra.DrawStart + ra.DrawOffset.X && MouseLoc.X <= Start.X + ra.DrawFinish + ra.DrawOffset.X &&
                                MouseLoc.Y >= Start.Y + ra.DrawOffset.Y && MouseLoc.Y <= Start.Y + ra.DrawHeight + ra.DrawOffset.Y)
                        {
                            if (ResultResourceAssignment != null)
                            {
                                if (ra.Row > ResultResourceAssignment.Row)
                                {
                                    ResultResourceAssignment = ra;
                                }
                            }
                            else
                            {
                                ResultResourceAssignment = ra;
                            }
                        }
                    }
                }
            }
            return ResultResourceAssignment;
        }

        /// <summary>
        /// Squared Euclidean distance, with no square root taken. Example: (3, 4) against (0, 0)
        /// gives 9 + 16 = 25.
        /// </summary>
        public static float DistancePow(float x1, float y1, int x2, int y2)
        {
            return (float)(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
        }

        /// <summary>
        /// Repaints both panels so the drawers lay out again at the new size.
        /// </summary>
        void GanttControl_Resize(object sender, EventArgs e)
        {
            panelHeader.Invalidate(true);
            panelTasks.Invalidate(true);
        }

        public void NumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows)
        {
            if (gantt != null)
            {
                gantt.NumberOfRowsForRowChanged(RowRealIndex, NewNumberOfRows);
            }
        }

        /// <summary>
        /// Valid only in resource mode, because the row is cast to Resource. It marks the row
        /// expanded, lets the gantt add the rows, and refreshes VisibleCount.
        /// </summary>
        public void Expand(int index, int count)
        {
            if (gantt != null)
            {
                ((Resource)AllResources[index]).Collapsed = false;
                gantt.Expand(index, count);
                VisibleCount = gantt.mVisibleCount;

                if (AllowExpandCollapseInvalidate)
                {
                    panelTasks.Invalidate(true);
                }
            }


        }

        /// <summary>
        /// Mirror of Expand. It marks the resource collapsed, removes its rows in the gantt, and
        /// refreshes VisibleCount.
        /// </summary>
        public void Collapse(int index, int count)
        {
            if (gantt != null)
            {
                ((Resource)AllResources[index]).Collapsed = true;
                gantt.Collapse(index, count);
                VisibleCount = gantt.mVisibleCount;


                if (AllowExpandCollapseInvalidate)
                {
                    panelTasks.Invalidate(true);
                }
            }


        }


        public void vScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
        }

        /// <summary>
        /// Sets the gantt's first visible row, then calls Update so the repaint happens now instead
        /// of waiting for the message loop.
        /// </summary>
        public void ScrollVTo(int index)
        {
            if (gantt != null)
            {
                gantt.vScroll = index;
                panelTasks.Invalidate(true);
                panelTasks.Update();
            }
        }

        void SetVertical()
        {
        }


        /// <summary>
        /// Keeps the sibling team planner control in step through the screen, moves this control,
        /// then moves the upper view's timescale when the window is split.
        /// </summary>
        void hScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            ((STeamPlanner)Screen).synchronizeScrolls(this, e);
            ScrollHTo(e.NewValue);
            if (Global.app.IsWindowSplit)
                Global.app.upperView.ScrollTimescaleTo(e.NewValue);
        }


        /// <summary>
        /// Moves one scrollbar step, which is one bottom-tier count.
        /// </summary>
        public void ScrollLeft()
        {
            ScrollHTo(hScrollBar.Value - 1);
        }

        public void ScrollRight()
        {
            ScrollHTo(hScrollBar.Value + 1);
        }

        /// <summary>
        /// Ignores values outside the range a user can reach: Minimum up to Maximum - LargeChange +
        /// 1. Date moves relative to the current value. Example: going from 3 to 5 with a bottom
        /// count of 2 adds 4 bottom-tier units. Date and the scrollbar value must therefore stay in
        /// step.
        /// </summary>
        public void ScrollHTo(int NewValue)
        {
            if (NewValue < hScrollBar.Minimum || NewValue > hScrollBar.Maximum - hScrollBar.LargeChange + 1) return;
            int units = (NewValue - hScrollBar.Value) * mTimescale.BottomTier.Count;

            Date = GanttUnit.AddUnit(Date, mTimescale.BottomTier.Units, units);
            hScrollBar.Value = NewValue;
            if (gantt != null)
            {
                gantt.mDate = Date;
                gantt.mDrawBack.SetDate(Date);
            }
            if (this.panelHeader.mDraw != null)
            {
                this.panelHeader.mDraw.SetDate(Date);
                this.panelHeader.Invalidate(true);
            }
            if (this.panelTasks.mDraw != null)
            {
                this.panelTasks.mDraw.SetDate(Date);
                this.panelTasks.Invalidate(true);
            }
            if (mView != null)
            {
                // Saves the position in the view so it can be restored later.
                mView.ScrollDate = Date;
            }
        }

        /// <summary>
        /// Rebuilds the scrollbar for the current range. Minimum -5 allows five steps before
        /// mStart. Maximum is -5 plus the steps from mStart to mFinish plus 19. Example: 30 steps
        /// gives Maximum 44. Value is then set to the step count from mStart to Date.
        /// </summary>
        public void SetHorizontal()
        {
            hScrollBar.Minimum = -5;
            hScrollBar.Value = 0;
            // When Date has scrolled past mFinish, mFinish is recomputed from the project's
            // current finish date.
            if (Date > mFinish && mFile != null && mTimescale != null)
            {
                mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            }
            hScrollBar.Maximum = hScrollBar.Minimum + GanttUnit.UnitsDifCount(mStart, mFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count) + 9 + 10;
            hScrollBar.Value = GanttUnit.UnitsDifCount(mStart, Date, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
        }

        public void panelTasks_MouseClick(object sender, EventArgs e)
        {
            if (gantt != null)
            {
                gantt.MouseDrag = true;
            }
        }

        

        /// <summary>
        /// Rejects a new start date that falls before the finish date of any predecessor, comparing
        /// dates only. It returns false when nothing with a task is selected, and it returns false
        /// even when no message-box callback is set to explain why.
        /// </summary>
        bool CanConstrainAtDate(DateTime constraintDate)
        {
            #region check for error: constraint is before a predecessors finish date

            if (m_SelectedResourceAssignment == null || m_SelectedResourceAssignment.Task == null) return false;

            foreach (MPPRelation predecessor in m_SelectedResourceAssignment.Task.Predecessors)
            {
                if (constraintDate < predecessor.RelTask.Finish.Date)
                {
                    if (this.ShowMessageBox == null) return false;
                    this.ShowMessageBox(
                        string.Format(mFile.Lang.ValueForKey("kTeamPlanner_Predecessors_Msg"), m_SelectedResourceAssignment.TaskName),
                        Global.ProductName);
                    return false;
                }
            }

            #endregion

            return true;
        }

        /// <summary>
        /// MOVE means the button went up without a drag past the threshold, so only the selection
        /// is dropped. MOVING commits a new start date, but only for a task with zero actual
        /// duration.
        /// </summary>
        public void panelTasks_MouseUp(object sender, EventArgs e)
        {
            if (gantt == null) return;
            switch (gantt.Action)
            {
                case Gantt.BarAction.MOVE:
                    m_SelectedResourceAssignment = null;
                    break;
                case Gantt.BarAction.MOVING:
                    if (m_SelectedResourceAssignment != null && m_SelectedResourceAssignment.Task.ActualDuration.Duration == 0)
                    {
                        // The pixel drag is divided by Step and rounded to whole days. Example: 45
                        // pixels with a Step of 20 moves the task 2 days.
                        float fDeltaX = (gantt.MouseLocation.X - gantt.MouseDownLocation.X) / gantt.Step;
                        Task tMovingTask = m_SelectedResourceAssignment.Task;
                        double dDeltaX = Math.Round(fDeltaX);

                        DateTime dtNewStart = tMovingTask.Start.Date.AddDays(dDeltaX);
                        bool DayWorking = tMovingTask.GetCalendar().isWorkingDate(dtNewStart);

                        // The move is applied only when the day changed and the task calendar
                        // counts the new day as working.
                        if (dtNewStart != tMovingTask.Start.Date & DayWorking)
                        {
                            if (CanConstrainAtDate(dtNewStart))
                            {
                                // Manual tasks get a new ManualStart. Automatic tasks get a new
                                // Start plus a Start No Earlier Than constraint, so the new date
                                // holds.
                                if (tMovingTask.IsManual)
                                {
                                    tMovingTask.SetField((int)FieldTypes.ManualStart, dtNewStart.ToString(), true, false, null, false, false);
                                }
                                else
                                {
                                    tMovingTask.SetField((int)FieldTypes.Start, dtNewStart.ToString(), true, false, null, false, false);
                                    tMovingTask.SetField((int)FieldTypes.ConstraintType, ConstraintTypeEnum.StartNoEarlierThan.ToString(), true, false, null, false, false);
                                }

                                //Se recalculan los recursos
                                m_SelectedResourceAssignment.Resource.CalculateRollups(true);
                                // Rollups of the moved resource are recalculated, then the whole
                                // screen is filled again from the application's file and view.
                                Screen.Fill(Global.app.mFile, Screen.View.Name);
                            }
                        }
                    }
                    break;
            }

            // Whatever the action was, the drag state is reset and both the screen and the grid
            // are repainted.
            gantt.Action = Gantt.BarAction.DEFAULT;
            m_SelectedResourceAssignment = null;
            gantt.FirstTask = new Rectangle();
            Screen.RefreshScreenControl();
            gantt.linkedGrid.Invalidate(true);
        }

        /// <summary>
        /// Cursor for each bar action. MouseMove looks up gantt.Action here without a fallback, so
        /// every action the gantt can hold needs an entry.
        /// </summary>
        private static readonly IReadOnlyDictionary<Gantt.BarAction, AlveTra.PseudoInteractions.Cursor> ActionCursors = new Dictionary<Gantt.BarAction, AlveTra.PseudoInteractions.Cursor>() {
                { Gantt.BarAction.DEFAULT, Cursors.Default }, { Gantt.BarAction.LINKING, CustomCursors.Linking }, { Gantt.BarAction.MOVE, CustomCursors.CursorMove },
                { Gantt.BarAction.MOVING, CustomCursors.Moving }, { Gantt.BarAction.PROGRESS, CustomCursors.Progress }, { Gantt.BarAction.RESIZE, CustomCursors.Resize }, { Gantt.BarAction.SPLIT, CustomCursors.Split } };
        /// <summary>
        /// A right click opens the host's context menu. Every press moves focus to the linked grid,
        /// which the move and header-tooltip handlers require. A left press in HPP mode starts a
        /// MOVE on the bar under the pointer, unless it belongs to an unassigned task.
        /// </summary>
        public void panelTasks_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (this.ShowContextMenu != null)
                    this.ShowContextMenu();
            }

            linkedGrid.Focus();

            if (e.Button == MouseButtons.Left && mFile != null && Global.HPPMode)
            {
                ResourceAssignment r = GetAssignment();
                if(r == null || r.Task == null || r.Task.IsUnassigned)
                {
                    return;
                }

                m_SelectedResourceAssignment = r;
                gantt.MouseDownLocation = e.Location;
                gantt.Action = Gantt.BarAction.MOVE;
                // The drag outline starts as the bar's own rectangle. MouseMove then shifts only
                // its X.
                gantt.FirstTask = new Rectangle(r.DrawOffset.X + r.DrawStart, r.DrawOffset.Y, r.DrawFinish - r.DrawStart, r.DrawHeight);
                gantt.panelTasks.Invalidate(true);
            }
        }



        private void panelTasks_MouseEnter(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Tooltip updates happen only when the hovered assignment changes: the old tooltip is
        /// removed and, if there is a new assignment, its text is shown. Both callbacks are invoked
        /// without a null check, so the host must set them.
        /// </summary>
        ResourceAssignment TipRA
        {
            set
            {
                if (value != m_TipRA)
                {
                    this.RemoveToolTip.Invoke();
                    if (value != null)
                    {
                        this.AddToolTip.Invoke(panelTasks, value.TooltipText);
                        
                    }
                    m_TipRA = value;
                }
            }
        }

        /// <summary>
        /// Tracks the pointer and the assignment tooltip. While the linked grid has focus it also
        /// runs dragging: a MOVE becomes MOVING after more than 2 pixels of horizontal travel. The
        /// outline's X then follows the pointer, snapping to nearby bars or to the step grid.
        /// </summary>
        public void panelTasks_MouseMove(object sender, MouseEventArgs e)
        {
            if (gantt != null) gantt.MouseLocation = e.Location;
           
            TipRA = GetAssignment();

            if (gantt == null || !linkedGrid.Focused) return;

            if (gantt.Action == Gantt.BarAction.MOVE && Math.Abs(gantt.MouseDownLocation.X - gantt.MouseLocation.X) > 2)
            {
                gantt.Action = Gantt.BarAction.MOVING;
            }

            if (gantt.Action == Gantt.BarAction.MOVING)
            {
                // Tasks that already have actual duration cannot be moved. The drag is cancelled
                // and a message is shown if the host set a handler.
                if(m_SelectedResourceAssignment.Task.ActualDuration.Duration > 0)
                {
                    gantt.Action = Gantt.BarAction.DEFAULT;
                    m_SelectedResourceAssignment = null;
                    gantt.FirstTask = new Rectangle();
                    this.ShowMessageBox?.Invoke(mFile.Lang.ValueForKey("kTeamPlanner_ActualWork_Msg"), Global.ProductName);
                    return;
                }
                int newX = m_SelectedResourceAssignment.DrawStart + m_SelectedResourceAssignment.DrawOffset.X +
                           (gantt.MouseLocation.X - gantt.MouseDownLocation.X);
                
                //Este if es para magnetizar en el inicio o fin de cada otra tarea del recurso
                bool isMoving = false;

                // Snapping: within 5 pixels of its own start the bar snaps back to its original
                // spot. Within 15 pixels of another assignment's finish it snaps to that finish.
                // When several match, the last one in the list wins.
                foreach (ResourceAssignment rAssignment in m_SelectedResourceAssignment.Resource.ResourceAssignments)
                {
                    if (rAssignment == m_SelectedResourceAssignment)
                    {
                        int otherX = rAssignment.DrawOffset.X + rAssignment.DrawStart;

                        if (Math.Abs(Math.Abs(newX) - Math.Abs(otherX)) <= 5)
                        {
                            isMoving = true;
                            newX = otherX;
                        }
                    }
                    else
                    {

                        int otherX = rAssignment.DrawOffset.X + rAssignment.DrawFinish;

                        if (Math.Abs(Math.Abs(newX) - Math.Abs(otherX)) <= 15)
                        {
                            isMoving = true;
                            newX = otherX;
                        }
                    }
                }
                
                if (!isMoving)
                {
                    // Without a snap, X rounds to the nearest step. Example: 47 with a Step of 20
                    // gives 2.35, which rounds to 2, so X is 40.
                    newX = (int)(Math.Round(newX / gantt.Step) * gantt.Step);
                }

                gantt.FirstTask.X = newX;

            }

            Cursor = ActionCursors[gantt.Action];

            // Refresh repaints at once, so the outline follows the pointer without lag.
            gantt.panelTasks.Refresh();
        }

        private void panelTasks_MouseLeave(object sender, EventArgs e)
        {
        }

        private void panelHeader_MouseDown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Snaps the given date to the start of its bottom-tier unit, using the project's week
        /// start day. It pushes the result to all drawers, and SetHorizontal then moves the
        /// scrollbar to match. A project must be loaded.
        /// </summary>
        public void ScrollHTo(DateTime mDate)
        {
            Date = GanttUnit.SetStart(mDate, mTimescale.BottomTier.Units, 0, mFile.ProjectHeader.WeekStartDay); // first day of week

            if (gantt != null)
            {
                gantt.mDate = Date;
                gantt.mDrawBack.SetDate(Date);
            }

            if (panelHeader.mDraw != null)
            {
                panelHeader.mDraw.SetDate(Date);
                panelHeader.Invalidate(true);
            }
            if (panelTasks.mDraw != null)
            {
                panelTasks.mDraw.SetDate(Date);
                panelTasks.Invalidate(true);
            }
            SetHorizontal();
        }

        /// <summary>
        /// Rebuilds the range after a timescale edit but keeps the scroll position. Date is reset
        /// to mStart, so SetHorizontal sets Value to 0, and ScrollHTo(old) then moves forward
        /// again. Example: old 7 with a count of 1 puts Date 7 units after mStart.
        /// </summary>
        public void RedrawWindowToAccommodateTimescaleChanges()
        {
            int old = hScrollBar.Value;
            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            Date = mStart;

            gantt.mDate = Date;
            gantt.mDrawBack.SetDate(Date);


            // Only the control named "teamPlannerControl" resizes its panels to the new timescale
            // height.
            if (this.Name == "teamPlannerControl")
            {
                panelHeader.Height = this.mTimescale.Height;
                panelTasks.Top = this.mTimescale.Height;
                panelTasks.Height = Height - mTimescale.Height;
            }


            panelHeader.mDraw.SetDate(Date);
            SetHorizontal();
            panelHeader.Invalidate(true);
            panelTasks.Invalidate(true);
            ScrollHTo(old);
        }

        public void ShowProgressLines()
        {
        }

        public void ShowLayout()
        {
        }

        public void ShowGridlines()
        {

        }

        void menuContextGridlines_Click(object sender, EventArgs e)
        {
            ShowGridlines();
        }


        void menuContextNonworking_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shows header tooltips only while the linked grid has focus. The header drawer returns
        /// (-1, -1) when the pointer is over nothing.
        /// </summary>
        public void panelHeader_MouseMove(object sender, MouseEventArgs e)
        {
            if (!linkedGrid.Focused) return;

            Tip = this.panelHeader.mDraw.GetTipPoint(e.X, e.Y);
        }

        /// <summary>
        /// Acts only when the point changes. A real point shows the drawer's text for it, and (-1,
        /// -1) hides the tooltip.
        /// </summary>
        PointF Tip
        {
            set
            {
                if (mTip.X != value.X || mTip.Y != value.Y)
                {
                    mTip = value;

                    if (mTip.X != -1 && mTip.Y != -1)
                    {
                        if (this.AddToolTip != null)
                            this.AddToolTip(panelHeader, panelHeader.mDraw.GetTipText(mTip));
                    }
                    else
                    {
                        if (RemoveToolTip != null)
                            RemoveToolTip();
                    }
                }
            }
        }

        void panelHeader_MouseLeave(object sender, EventArgs e)
        {
            if (!linkedGrid.Focused) return;
            Tip = new PointF(-1, -1);
        }

        /// <summary>
        /// In the unassigned pane the main control's timescale is reused instead of being stepped.
        /// Otherwise each tier moves one unit finer: top stops at middle, middle stops at bottom,
        /// and bottom stops at 30 minutes. Top is checked before middle changes, so the tiers keep
        /// their order.
        /// </summary>
        public void ZoomIn()
        {
            if (Parent.Name == "panelGanttUnassigned")
            {
                mTimescale = ((STeamPlanner)Screen).teamPlannerControl.mTimescale;
            }
            else
            {
                if (mTimescale.TopTier.Units != mTimescale.MiddleTier.Units)
                {
                    mTimescale.TopTier.Units--;
                    mTimescale.TopTier.Label = mFile.DatePattern.GetTimescaleDefaultID(3, mTimescale.TopTier.Units);
                }
                if (mTimescale.MiddleTier.Units != mTimescale.BottomTier.Units)
                {
                    mTimescale.MiddleTier.Units--;
                    mTimescale.MiddleTier.Label = mFile.DatePattern.GetTimescaleDefaultID(2, mTimescale.MiddleTier.Units);
                }
                if (mTimescale.BottomTier.Units != UnitsTypes._30_MINUTES)
                {
                    mTimescale.BottomTier.Units--;
                    mTimescale.BottomTier.Label = mFile.DatePattern.GetTimescaleDefaultID(1, mTimescale.BottomTier.Units);
                }
                // When the bottom and middle units and counts no longer agree under
                // GanttUnit.Compare, the bottom count takes the middle count.
                if (!GanttUnit.Compare(mTimescale.BottomTier.Units, mTimescale.BottomTier.Count,
                                        mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count))
                {
                    mTimescale.BottomTier.Count = mTimescale.MiddleTier.Count;
                }
            }

            // The range is recomputed for the new units and Date goes back to mStart, so the
            // scroll position returns to the start.
            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            Date = mStart;
            gantt.mDate = Date;
            gantt.mDrawBack.SetDate(Date);
            panelHeader.mDraw.SetDate(Date);

            SetHorizontal();

            if (Parent.Name == "panelGantt")
            {
                ((STeamPlanner)Screen).synchronizeZoomIn();
            }

            // Refresh screen
            panelHeader.Invalidate(true);
            panelTasks.Invalidate(true);
        }

        /// <summary>
        /// Steps the tiers one unit coarser. Bottom stops at the middle unit, while middle and top
        /// stop at weeks. Bottom is checked before middle moves, and the unassigned pane reuses the
        /// main control's timescale.
        /// </summary>
        public void ZoomOut()
        {
            if (Parent.Name == "panelGanttUnassigned")
            {
                mTimescale = ((STeamPlanner)Screen).teamPlannerControl.mTimescale;
            }
            else
            {
                if (mTimescale.BottomTier.Units != mTimescale.MiddleTier.Units)
                {
                    mTimescale.BottomTier.Units++;
                    mTimescale.BottomTier.Label = mFile.DatePattern.GetTimescaleDefaultID(1, mTimescale.BottomTier.Units);
                }
                if (mTimescale.MiddleTier.Units != UnitsTypes._WEEKS)
                {
                    mTimescale.MiddleTier.Units++;
                    mTimescale.MiddleTier.Label = mFile.DatePattern.GetTimescaleDefaultID(2, mTimescale.MiddleTier.Units);
                }
                if (mTimescale.TopTier.Units != UnitsTypes._WEEKS)
                {
                    mTimescale.TopTier.Units++;
                    mTimescale.TopTier.Label = mFile.DatePattern.GetTimescaleDefaultID(3, mTimescale.TopTier.Units);
                }
                if (!GanttUnit.Compare(mTimescale.BottomTier.Units, mTimescale.BottomTier.Count,
                                            mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count))
                {
                    mTimescale.BottomTier.Count = mTimescale.MiddleTier.Count;
                }
            }

            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            Date = mStart;
            gantt.mDate = Date;
            gantt.mDrawBack.SetDate(Date);
            panelHeader.mDraw.SetDate(Date);

            SetHorizontal();

            if (Parent.Name == "panelGantt")
            {
                ((STeamPlanner)Screen).synchronizeZoomOut();
            }

            // Refresh screen
            panelHeader.Invalidate(true);
            panelTasks.Invalidate(true);
        }

        /// <summary>
        /// Reports whether zooming in is still offered, based on the middle tier not yet being at
        /// 30 minutes.
        /// </summary>
        public bool ZoomInState()
        {
            return mTimescale.MiddleTier.Units != UnitsTypes._30_MINUTES;
        }

        /// <summary>
        /// Reports whether zooming out is still offered, based on the bottom tier not yet being at
        /// weeks.
        /// </summary>
        public bool ZoomOutState()
        {
            return mTimescale.BottomTier.Units != UnitsTypes._WEEKS;
        }

        /// <summary>
        /// Opens the zoom dialog only when the header is wider than 100 pixels, and passes it the
        /// header width to fit.
        /// </summary>
        public void Zoom(ArrayList mSelectedItems)
        {
            if (panelHeader.ClientSize.Width > 100)
            {
                int? newZoom = this.ShowZoomGantt?.Invoke(mTimescale, mFile.DatePattern, mSelectedItems, mFile.EarliestStart, mFile.ProjectHeader.FinishDate, panelHeader.ClientSize.Width, false);

                if (newZoom.HasValue && newZoom.Value != int.MinValue)
                {
                    AfterShowZoom(newZoom.Value);
                }
            }
        }

        /// <summary>
        /// Rebuilds the range for the new timescale, then puts Date the given number of bottom-tier
        /// units after mStart. Example: an offset of 4 with week units shows mStart plus 4 weeks at
        /// the left edge.
        /// </summary>
        public void AfterShowZoom(int unitsOffSet)
        {
            mStart = GanttUnit.SetStartCount(mFile.EarliestStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            mFinish = GanttUnit.SetFinishCount(mStart, mFile.ProjectHeader.FinishDate, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            Date = mStart;


            Date = GanttUnit.AddUnit(Date, mTimescale.BottomTier.Units, unitsOffSet);

            gantt.mDate = Date;
            gantt.mDrawBack.SetDate(Date);
            panelHeader.mDraw.SetDate(Date);

            SetHorizontal();

            // Refresh screen
            panelHeader.Invalidate(true);
            panelTasks.Invalidate(true);
            ////Sincro
            if (Parent.Name == "panelGantt")
            {
                // In resource mode the unassigned control gets the same range and Date and is
                // redrawn, so both panes line up.
                TeamPlannerControl teamfinallist = ((STeamPlanner)Screen).teamPlannerControlUnassigned;

                teamfinallist.mStart = mStart; teamfinallist.mFinish = mFinish; teamfinallist.Date = Date;

                teamfinallist.gantt.mDate = Date;
                teamfinallist.gantt.mDrawBack.SetDate(Date);
                teamfinallist.panelHeader.mDraw.SetDate(Date);

                teamfinallist.SetHorizontal();

                // Refresh screen
                teamfinallist.panelHeader.Invalidate(true);
                teamfinallist.panelTasks.Invalidate(true);
            }

            Screen.SetLowerTimescale(true);
        }

        /// <summary>
        /// Delegates to the gantt and returns false when there is no project to print.
        /// </summary>
        public bool Print(AlveTra.PseudoDrawing.Graphics g, PointF startPoint, int startTask,
            int tasksCount, int pWidth, int pHeight, DateTime DateFrom, DateTime DateTo, Point Zoom,
            int HeaderHeight100Percent)
        {
            bool ret = false;
            if (gantt != null)
            {
                ret = gantt.Print(g, startPoint, startTask, tasksCount, pWidth, pHeight, DateFrom, DateTo, Zoom,
                                  HeaderHeight100Percent);
            }
            return ret;
        }

        /// <summary>
        /// Resets the gantt's last printed line to -1 before a new print run.
        /// </summary>
        public void SetPrintStart()
        {
            if (gantt != null)
            {
                gantt.mPrevLine = -1;
            }
        }

        /// <summary>
        /// The parameters hide the fields of the same names, so the control's date range is not
        /// changed. Without a range, printing covers every task in the view.
        /// </summary>
        public void SetPrintRange(bool mRange, int mStart, int mFinish)
        {
            if (gantt != null)
            {
                if (mRange)
                {
                    gantt.mPrintStartTask = mStart;
                    gantt.mPrintFinishTask = mFinish;
                }
                else
                {
                    gantt.mPrintStartTask = 0;
                    gantt.mPrintFinishTask = ((List<object>)mView.AllTasks).Count;
                }
            }
        }

        /// <summary>
        /// Picks the largest zoom, from 100 down to 10, at which the first page plus the other
        /// pages hold more than the range's unit count plus one. Example: 800 and 1000 pixels over
        /// 2 pages at 20 pixels per unit give 40 + 50 = 90 units. The parameters hide the range
        /// fields.
        /// </summary>
        public int ZoomFit(DateTime mStart, DateTime mFinish, float mFirstWidth, float mOthersWidth, int mPages)
        { //Suponemos un trocito mas para que abarque por lo menos un unit mas

            DateTime NewStart, NewFinish;
            // Uses the given dates when either is set; otherwise uses the project range padded by
            // one bottom count on each side.
            if (mStart != DateTime.MinValue || mFinish != DateTime.MinValue)
            {
                NewStart = GanttUnit.SetStartCount(mStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
                NewFinish = GanttUnit.SetFinishCount(NewStart, mFinish, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
            }
            else
            {
                NewStart = GanttUnit.SetStartCount(mFile.EarliestStart, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
                NewFinish = GanttUnit.SetFinishCount(NewStart, mFile.ProjectHeader.FinishDate, this.mTimescale.BottomTier.Units, this.mTimescale.BottomYearStartMonth, this.mTimescale.WeekStart, this.mTimescale.BottomTier.Count);
                //Na mas para que meta un poco de margen
                NewStart = GanttUnit.AddUnit(NewStart, this.mTimescale.BottomTier.Units, -1 * this.mTimescale.BottomTier.Count);
                NewFinish = GanttUnit.AddUnit(NewFinish, this.mTimescale.BottomTier.Units, this.mTimescale.BottomTier.Count);
            }
            int unitsDifCount = GanttUnit.UnitsDifCount(NewStart, NewFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
            for (int Zoom = 100; Zoom >= 10; Zoom--)
            {
                float tam = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, Zoom);

                float Pages = mFirstWidth / tam;
                float Others = mOthersWidth / tam;
                if (Pages + ((mPages - 1) * Others) > unitsDifCount + 1)
                {
                    return Zoom;
                }
            }
            return 10;
        }

        /// <summary>
        /// Explicit interface method: only the gantt is released here.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (gantt != null) gantt.Dispose();
        }

        public void SetLanguage(bool ByPass)
        {
        }

        void menuSplit_Click(object sender, EventArgs e)
        {
        }

        void GanttContextMenu_Popup(object sender, EventArgs e)
        {
        }
    }
}
