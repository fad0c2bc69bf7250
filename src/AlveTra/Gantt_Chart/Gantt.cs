/*
 * Renders a project Gantt chart onto a Graphics surface, both for the on-screen panel (Draw) and
 * for printed pages (the two Print overloads). Each drawing pass walks AllTasks in order, together
 * with the parallel mCollapsed array, and skips any entry whose Level is not 0 or whose visible
 * Index lies before the requested first row. Init must run first; it clones the item list, builds
 * the collapse map and picks the timescale. Collapse and Expand then keep that map current. Screen
 * drawing stacks its layers in a fixed order: grid rows, background, bars, bar rows, links,
 * drawings and progress lines. DrawTasks records per-item Draw* geometry, which the blank-page
 * test and task-attached drawings read back.
 */
using System;
using System.Collections.Generic;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Common;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.GridControl;
using AlveTra.Screens;
namespace AlveTra.Gantt_Chart
{
    /// <summary>
    /// Summary description for Gantt.
    /// </summary>
    public class Gantt : IDisposable
    {
        /// <summary>
        /// Owning screen control; Init reads IsLower to choose between the view's upper and lower
        /// timescale, and DrawTasks reads its view's ScreenType to pick the timeline branch.
        /// </summary>
        private ScreenControl Screen;
        /// <summary>
        /// Timescale shared by every drawing and printing method in the class; Init points it at
        /// the view's upper or lower timescale, so changing its settings here changes the view's
        /// own timescale object.
        /// </summary>
        public Timescale mTimescale;
        /// <summary>
        /// Background and gridline painter built by Init over panelTasks; the screen path calls
        /// DrawBack/DrawLines on it, and both Print overloads call its PrintBack/PrintLines.
        /// </summary>
        public DrawBackground mDrawBack;
        /// <summary>
        /// Grid whose TRowEmpty height DrawBarRows uses to repeat the bar-row lines below the last
        /// item; DrawBarRows dereferences it without a check, so it must be assigned before Draw or
        /// the first Print overload runs.
        /// </summary>
        public GridControl.GridControl linkedGrid;
        private string Name = "Gantt class";
        /// <summary>
        /// False only for the TEAM_PLANNER screen type; when true, the drawing loops treat every
        /// AllTasks entry as a Task.
        /// </summary>
        private bool taskItems = true;
        /// <summary>
        /// Left edge date of the on-screen body, passed as the start date to every screen drawing
        /// call; the constructor sets it to the file's earliest start and Init leaves it untouched.
        /// </summary>
        public DateTime mDate;
        public DateTime mStart;
        /// <summary>
        /// Horizontal pixels per bottom-tier timescale step, overwritten by every DrawTasks call;
        /// 16 holds only until the first draw.
        /// </summary>
        public float Step = 16;
        /// <summary>
        /// Init sets this to 0 and mFinishTask to the item count, so the range spans the whole
        /// list.
        /// </summary>
        private int mStartTask;
        private int mFinishTask;
        /// <summary>
        /// Print task range, reset by Init to cover the whole list in the same way as
        /// mStartTask/mFinishTask.
        /// </summary>
        public int mPrintStartTask;
        public int mPrintFinishTask;
        /// <summary>
        /// Paged-print period used by the second Print overload: mPrintStart and mPrintFinish bound
        /// the whole printed span, and mPrintDate is the left edge of the next page slice, advanced
        /// after every page.
        /// </summary>
        public DateTime mPrintStart;
        public DateTime mPrintFinish;
        public DateTime mPrintDate;
        /// <summary>
        /// Header and background rebuilt by the second Print overload whenever the first printed
        /// row changes or no header exists yet.
        /// </summary>
        private DrawHeader mPrintHead;
        private DrawBackground mPrintBack;
        /// <summary>
        /// Copy of the view's name taken in Init; NumberOfRowsForRowChanged uses it as the Styles
        /// key.
        /// </summary>
        private string ViewName;

        /// <summary>
        /// Shallow clone of the list given to Init, so later changes to the caller's list do not
        /// reach the chart. Entries are Task, Resource or ResourceAssignment objects depending on
        /// the view, and mCollapsed holds exactly one entry per item in the same order.
        /// </summary>
        public ArrayList AllTasks;

        /// <summary>
        /// Drawing panel; its Size gives the on-screen drawing area, and in the timeline screen
        /// type its Name ("mainPanel" or "milestonesPanel") decides which bars are drawn and where
        /// the header goes.
        /// </summary>
        public PanelDB panelTasks;
        /// <summary>
        /// vScroll is the visible-row index of the first row drawn on screen; it is compared
        /// against mCollapsed Index values and passed as the start task to every screen layer.
        /// </summary>
        public int vScroll, hScroll;

        /// <summary>
        /// Relations whose links were laid out by the last DrawLinks2 call. Each one's RelRegion
        /// path holds the geometry of its link. Init and DrawLinks2 clear the list before refilling
        /// it.
        /// </summary>
        public ArrayList allRelations = new ArrayList();
        /// <summary>
        /// Draw resets this to false at the end of every screen pass.
        /// </summary>
        public bool OnlyDrawHighlight;
        /// <summary>
        /// Index into AllTasks of the row DrawTasks fills with the cell-background colour on
        /// screen; -1 matches no row, and both print paths pass -1.
        /// </summary>
        public int HighlightOld = -1,
            Highlight = -1;
        /// <summary>
        /// startTask of the last call to the second Print overload; -1 until the first call, and a
        /// different value forces the print range, header and background to be recomputed.
        /// </summary>
        public int mPrevLine = -1;
        /// <summary>
        /// Mouse state for bar interaction; while Link is non-empty, Draw paints a gray line from
        /// MouseDownLocation to MouseLocation over the chart.
        /// </summary>
        public bool
            MouseDrag;
        public Point
            MouseDownLocation,
            MouseLocation;
        public BarAction
            Action;
        public enum BarAction
        {
            DEFAULT,
            RESIZE,
            MOVE,
            PROGRESS,
            MOVING,
            LINKING,
            SPLIT
        }
        /// <summary>
        /// Per-item link anchor built by DrawLinks2's first pass and read by its second pass,
        /// indexed by list position.
        /// </summary>
        public class LinksStructure
        {
            public Task
                mTask;
            /// <summary>
            /// Count of in-range visible items up to and including this one, minus one: -1 for
            /// items before the first visible row, and items after the range keep the last count
            /// reached.
            /// </summary>
            public int
                IndexInScreen;
            /// <summary>
            /// Y offset, relative to the drawing origin, of the row where this item's links attach;
            /// -mRowHeight marks an item above the view and VisibleHeightPixels + mRowHeight an
            /// item below it.
            /// </summary>
            public float
                Y;
        }
        /// <summary>
        /// Highlight rectangles for a link being made with the mouse; Draw outlines each non-empty
        /// one with a 2-pixel gray pen, one pixel shorter than stored.
        /// </summary>
        public Rectangle
            FirstTask,
            SecondTask,
            Link;
        public bool
            isSplitting;
        /// <summary>
        /// Number of visible rows; Init starts it at the item count minus one if the project
        /// summary is hidden, and Collapse and Expand recount it after every change.
        /// </summary>
        public int
            mVisibleCount;
        /// <summary>
        /// Set by DrawGanttRows, DrawBarRows and DrawTasks to the number of visible items each
        /// walked before leaving the area; the stored value comes from whichever of them ran last.
        /// </summary>
        public int mVisNow; // Visible now


        private MPPFile mFile;
        private ViewData mView;
        /// <summary>
        /// 1 when Init hides the project summary task at position 0, else 0; Collapse and Expand
        /// add it to their index argument and start renumbering at it.
        /// </summary>
        private int mDStart;
        /// <summary>
        /// True when the first item is a Resource; it selects the resource branches in
        /// DrawGanttRows and DrawTasks when taskItems is false.
        /// </summary>
        private bool resourceItems;
        // Collapse - Expand of summary rows
        public struct Collaps
        {
            /// <summary>
            /// Collapse adds 1 and Expand subtracts 1 for each hidden descendant, so nested
            /// collapses stack: a row is drawn only while Level is exactly 0, and Init gives a
            /// hidden project summary -1.
            /// </summary>
            public int Level; // nuber of summary rows
            /// <summary>
            /// For hidden rows Collapse and Expand store the Index of the nearest visible row
            /// above, or -1 if none precedes them.
            /// </summary>
            public int Index; // Index in visibile rows
            // -1 not visible
        }
        /// <summary>
        /// Drawing and hit-testing read this in step with AllTasks; DrawLinks2 refuses to draw when
        /// the two lengths differ, and Dispose sets it to null.
        /// </summary>
        public Collaps[] mCollapsed;

        /// <summary>
        /// The main constructor.
        /// </summary>
        /// <param name="View">Gantt ViewData.</param>
        public Gantt(MPPFile File, ViewData View,
            PanelDB panelTasks, ArrayList AllTasks, 	ScreenControl _Screen)
        {
            // Both dates start at the project's earliest start; Init does not reset them, so
            // calling Init again keeps the current scroll date.
            mDate = File.EarliestStart;
            mStart = File.EarliestStart;
            Init(File, View, panelTasks, AllTasks,  _Screen);
        }
        /// <summary>
        /// Rebuilds all per-view state from a file, view and item list: item kind flags, the
        /// collapse map with every row expanded, the timescale, the background painter, the row
        /// ranges and the per-view link colours.
        /// </summary>
        public void Init(MPPFile File, ViewData View,
            PanelDB panelTasks, ArrayList AllTasks,    ScreenControl _Screen)
        {
            // Team planner lists are not treated as Tasks; all other screen types go through the
            // Task branches.
            taskItems = View.ScreenType != ScreenTypes.TEAM_PLANNER;
            // Only the first entry is inspected, so the list is assumed to hold one kind of item;
            // an empty list gives false.
            resourceItems = AllTasks.Count > 0 ? (AllTasks[0] is Resource) : false;
            Screen = _Screen;
            int Change = 0;
            mView = View;
            mFile = File;
            this.panelTasks = panelTasks;
            // Cloned before any other use, so AllTasks and mCollapsed always start with the same
            // length.
            this.AllTasks = (ArrayList)AllTasks.Clone();
            mVisibleCount = AllTasks.Count;
            mCollapsed = new Collaps[mVisibleCount];
            // When the first item is the project summary task (UniqueID 0) and the file hides it,
            // every Index shifts down by one. Example: 5 items give Index values -1,0,1,2,3,
            // mVisibleCount 4 and mCollapsed[0].Level -1. The Task cast runs only for task lists,
            // because taskItems is checked first.
            if (AllTasks.Count > 0 && taskItems && ((Task)AllTasks[0]).UniqueID == 0
                && File.ProjectHeader.ShowProjectSummaryTask == false)
            {
                Change = -1;
                mDStart = 1;
            }

            // Every row starts expanded with Level 0 and Index equal to its list position plus the
            // shift.
            for (int i = 0; i < mCollapsed.Length; i++)
            {
                mCollapsed[i].Level = 0;
                mCollapsed[i].Index = i + Change;
            }
            mVisibleCount += Change;
            if (mCollapsed.Length > 0)
            {
                // A Level of -1 fails every Level == 0 test, so the hidden summary is never drawn,
                // hit-tested or linked, and Collapse/Expand never reach position 0 because they
                // offset by mDStart.
                mCollapsed[0].Level += Change;
            }
            // The lower pane of a split window gets the view's lower timescale; this object is
            // shared by reference, not copied.
            mTimescale = Screen.IsLower ? mView.LowerTimescale : mView.Timescale;
            // Draw sets MinSize again on every pass and may switch it to the usage default.
            mTimescale.MinSize = Timescale.GANTT_DEFAULT_SIZE;
            // The painter starts at mDate and is told the project's earliest start and finish, so
            // it must be rebuilt through Init when those change.
            mDrawBack = new DrawBackground(mView, mTimescale, mDate, File.EarliestStart, File.ProjectHeader.FinishDate, File.DatePattern, panelTasks, -1f);

            mStartTask = 0;
            mFinishTask = AllTasks.Count;
            // printing
            mPrintStartTask = 0;
            mPrintFinishTask = AllTasks.Count;
            ViewName = mView.Name;

            // Old relation hit paths are dropped; DrawLinks2 refills the list on the next draw.
            allRelations.Clear();
            // The team planner has no task links, so it returns before preparing link colours.
            if (mView.ScreenType == ScreenTypes.TEAM_PLANNER)
            {
                return;
            }
            // Prepares a link colour for this view on every task that lacks one; DrawLinks2 skips
            // a relation when either end has no colour for the view.
            foreach (Task Task in AllTasks)
            {
                if (!Task.LinkColor.ContainsKey(mView.Name))
                {
                    Task.SetLinksColor(mFile, mView.Name);
                }

            }
        }

        /// <summary>
        /// This method draws the progress bars for each Gantt bar, the Gantt links, Timescale,
        /// Backgroup colors, etc. It calls helper functions to draw all of these elements.
        /// </summary>
        /// <param name="g">Graphis object where the elements are drawn.</param>
        public void Draw(Graphics g, int Height)
        {
            // A disposed view produces no drawing at all, not even the white background.
            if (this.mView.IsDisposed())
            {
                return;
            }
            // Any exception in the layers below is discarded, so a failure leaves whatever layers
            // were already painted and the method still returns normally.
            try
            {
                // The screen always draws at 100% in both directions; only the print paths pass
                // other zoom values.
                Point Zoom = new Point(100, 100);
                PointF mPoint = new PointF();

                mDrawBack.mClear = false;
                // The timeline screen type draws over the existing surface; every other type
                // starts from a white background.
                if (mView.ScreenType != ScreenTypes.ModifiedGanttForTimeLine)
                {
                    g.Clear(Color.White);
                }
                // Reset on every pass so the usage size applies only while the split-window
                // pairing below holds.
                mTimescale.MinSize = Timescale.GANTT_DEFAULT_SIZE;
                if (Global.app.IsWindowSplit)
                {
                    ScreenTypes First = Global.app.upperView.View.ScreenType;
                    ScreenTypes Last = Global.app.lowerView.View.ScreenType;
                    // Pairs a task usage view with an assignment usage view (plain or
                    // resource-name) in either pane order; for any other pairing the Gantt default
                    // size stays.
                    if (
                       ((First == ScreenTypes.TASK_USAGE)
                       && ((Last == ScreenTypes.ASSIGNMENT_USAGE) || (Last == ScreenTypes.RESOURCE_NAME_ASSIGNMENT_USAGE)))
                       || ((Last == ScreenTypes.TASK_USAGE)
                       && ((First == ScreenTypes.ASSIGNMENT_USAGE) || (First == ScreenTypes.RESOURCE_NAME_ASSIGNMENT_USAGE)))
                    )
                    {
                        mTimescale.MinSize = Timescale.USAGE_DEFAULT_SIZE;
                    }
                }
                // Layer order matters: grid rows go first, background goes behind or in front of
                // the bars according to Timescale.Draw, links sit above bars and bar-row lines,
                // and drawings with ZOrder 1 and progress lines come last so they stay on top.
                if (mView.ScreenType != ScreenTypes.ModifiedGanttForTimeLine)
                {
                    // Row height is the larger of the view's minimum row height and bar height;
                    // for example 18 and 12 give 18.
                    int TotalHeight = Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);
                    DrawGanttRows(g, new PointF(0, 0), vScroll, mDate, Highlight, Zoom, TotalHeight, false, new SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    // Timescale.Draw 0 paints the background (nonworking shading and similar)
                    // behind the bars; 1 paints it over them at the later call.
                    if (mTimescale.Draw == 0)
                    {
                        mDrawBack.DrawBack(g, true, new SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    }
                    mDrawBack.DrawLines(g, true, new SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    if (mView.GLayout.ShowDrawings)
                    {
                        // Drawings with ZOrder 0 are painted here, before the bars; task-attached
                        // ones use the Draw* geometry left by the previous DrawTasks call.
                        DrawDrawings(g, mPoint, new SizeF(panelTasks.Size.Width, panelTasks.Size.Height), Zoom, mDate, vScroll, 0);
                    }
                    // Besides painting bars, DrawTasks resets and records each item's
                    // DrawStart/DrawFinish/DrawOffset and updates Step.
                    DrawTasks(g, new PointF(0, 0), vScroll, mDate, Highlight, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight), false, new SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    if (mTimescale.Draw == 1)
                    {
                        mDrawBack.DrawBack(g, true, new SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    }
                    DrawBarRows(g, new PointF(0, 0), vScroll, mDate, Highlight, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight), false, new SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    // Links are skipped entirely when the layout's link type is NONE; they are the
                    // only layer given the caller's Height rather than the panel height.
                    if (mView.GLayout.LinkType != LinkTypeEnum.NONE)
                    {
                        DrawLinks2(g, mPoint, vScroll, Height, mDate, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight));
                    }
                    if (mView.GLayout.ShowDrawings)
                    {
                        DrawDrawings(g, new PointF(0, 0), new SizeF(panelTasks.Size.Width, panelTasks.Size.Height), Zoom, mDate, vScroll, 1);
                    }
                    // Progress lines exist only when the view defines them; the reference markers
                    // are drawn first, then the per-task lines.
                    if (mView.ProgressLines != null)
                    {
                        mDrawBack.DrawProgressLinesReferences(g, new SizeF(panelTasks.Size.Width, panelTasks.Size.Height), mView.ProgressLines.ProgressLineDates);
                        DrawProgressLines(g, new PointF(0, 0), vScroll, mDate, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight), new SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    }
                }
                else
                {
                    // The timeline layout uses a fixed 35-pixel row height and draws from the
                    // panel's own location instead of the origin.
                    int TotalHeight = 35;
                    PointF mPoint2 = new PointF(panelTasks.Location.X, panelTasks.Location.Y);

                    DrawTasks(g, mPoint2, vScroll, mDate, Highlight, Zoom, TotalHeight, false, new SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                }

                // Interaction overlays are drawn last so they stay visible above every chart
                // layer.
                OnlyDrawHighlight = false;
                Pen mRectStroke = new Pen(Color.Gray, 2);
                if (!FirstTask.IsEmpty)
                {
                    g.DrawRectangle(mRectStroke, new Rectangle(FirstTask.X, FirstTask.Y, FirstTask.Width, FirstTask.Height - 1));
                }
                if (!SecondTask.IsEmpty)
                {
                    g.DrawRectangle(mRectStroke, new Rectangle(SecondTask.X, SecondTask.Y, SecondTask.Width, SecondTask.Height - 1));
                }
                if (!Link.IsEmpty)
                {
                    g.DrawLine(mRectStroke, MouseDownLocation, MouseLocation);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Prints the whole chart area for one page starting at startTask, with its own timescale
        /// header except for a timeline outside the main panel. Returns DrawTasks' blank flag,
        /// which is true when no bar (with its side text) intersects the printed area.
        /// </summary>
        public bool Print(Graphics g, PointF startPoint,
           SizeF size, Point Zoom, DateTime start,
            int startTask)
        {
            mDrawBack.mClear = false;
            // Regular views always get a header; a timeline gets one only when printing its main
            // panel.
            if (mView.ScreenType != ScreenTypes.ModifiedGanttForTimeLine
                || ((mView.ScreenType == ScreenTypes.ModifiedGanttForTimeLine) && panelTasks.Name == "mainPanel"))
            {
                // Header height is the active view's timescale height scaled by Zoom.Y; for
                // example 40 pixels at 150% gives 60.
                mPrintHead = new DrawHeader(mView, mTimescale, start, this.mFile.EarliestStart, this.mFile.ProjectHeader.FinishDate, this.mFile.DatePattern, null, (Global.app.activeView.View.Timescale.Height) * (Zoom.Y / 100.0f));
                if (mView.ScreenType == ScreenTypes.ModifiedGanttForTimeLine && panelTasks.Name == "mainPanel")
                {
                    // The timeline's main panel anchors the header at the page start point.
                    mPrintHead.mDrawPoint.X = startPoint.X;
                    mPrintHead.mDrawPoint.Y = startPoint.Y;
                }

                mPrintHead.Print(g, startPoint, start, Zoom.X, Zoom.Y, 34 * (Zoom.Y / 100.0f) / 2.0f, true);
                // Moves the body origin below the header just printed.
                startPoint.Offset(0, Global.app.activeView.View.Timescale.Height * (Zoom.Y / 100.0f));
            }
            if (mView.ScreenType != ScreenTypes.ModifiedGanttForTimeLine)
            {
                // Regular views shrink the body by the header height so rows and header fill the
                // requested size together.
                size.Height -= (Global.app.activeView.View.Timescale.Height) * (Zoom.Y / 100.0f);
            }

            bool IsBlank;
            // The caller's clip is saved here and restored at the end, because the body is clipped
            // to the page area for non-timeline views.
            Rectangle oldBound = g.Clip;
            if (mView.ScreenType != ScreenTypes.ModifiedGanttForTimeLine)
            {
                g.SetClip(new RectangleF(startPoint, size));
            }
            if (mView.ScreenType != ScreenTypes.ModifiedGanttForTimeLine)
            {
                int TotalHeight = Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);
                // Prints use startTask as the first visible row and -1 so no row is highlighted.
                DrawGanttRows(g, startPoint, startTask, start, -1, Zoom, TotalHeight, true, size);
                if (mTimescale.Draw == 0)
                {
                    mDrawBack.PrintBack(g, startPoint, start, Zoom.X, size);
                }
                mDrawBack.PrintLines(g, startPoint, start, Zoom.X, size);

                if (mView.GLayout.ShowDrawings)
                {
                    DrawDrawings(g, startPoint, size, Zoom, start, startTask, 0);
                }

                // This DrawTasks call supplies the page's blank flag.
                DrawTasks(g, startPoint, startTask, start, -1, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight), true, size, out IsBlank);
                if (mTimescale.Draw == 1)
                {
                    mDrawBack.PrintBack(g, startPoint, start, Zoom.X, size);
                }
                // DrawBarRows, DrawLinks2 and DrawProgressLines receive a row height already
                // scaled by Zoom.Y, while DrawGanttRows and DrawTasks receive it unscaled and
                // scale it themselves; for example 18 at 50% is passed here as 9.
                DrawBarRows(g, startPoint, startTask, start, -1, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) * (Zoom.Y / 100.0f), true, size);
                if (mView.GLayout.LinkType != LinkTypeEnum.NONE)
                {
                    DrawLinks2(g, startPoint, startTask, size.Height, start, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) * (Zoom.Y / 100.0f));
                }
                if (mView.GLayout.ShowDrawings)
                {
                    DrawDrawings(g, startPoint, size, Zoom, start, startTask, 1);
                }
                if (mView.ProgressLines != null)
                {
                    mDrawBack.PrintProgressLinesReferences(g, startPoint, start, Zoom.X, size, mView.ProgressLines.ProgressLineDates);
                    DrawProgressLines(g, startPoint, startTask, start, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) * (Zoom.Y / 100.0f), size);
                }
            }
            else
            {
                int TotalHeight = 35;
                PointF mPoint2 = new PointF(startPoint.X, startPoint.Y);

                // Integer arithmetic truncates the timeline row height; at 75% it becomes 26.
                DrawTasks(g, mPoint2, startTask, start, -1, Zoom, TotalHeight * Zoom.Y / 100, true, size, out IsBlank);
            }
            if (mView.ScreenType != ScreenTypes.ModifiedGanttForTimeLine)
            {
                g.SetClip(oldBound, CombineMode.Replace);
            }
            // Both the timeline and regular branches assign IsBlank through DrawTasks, so it is
            // always set here.
            return IsBlank;
        }
        /// <summary>
        /// Paged horizontal printing: each call prints one page-width slice of the period from
        /// mPrintDate, advances mPrintDate past it, and returns true while more of the period
        /// remains. A new startTask, or the first call, recomputes the period; any exception
        /// returns false, which ends paging.
        /// </summary>
        public bool Print(Graphics g, PointF startPoint, int startTask,
            int tasksCount, int pWidth, int pHeight, DateTime DateFrom, DateTime DateTo, Point Zoom, int HeaderHeight100Percent)
        {
            // tasksCount is not being used yet;

            try
            {
                // Zoom below 10% is raised to 10%, which is also the lowest value the fitting loop
                // below tries.
                if (Zoom.X < 10)
                {
                    Zoom.X = 10;
                }
                if (mFile == null)
                {
                    throw new Exception("no file");
                }
                if (mTimescale == null)
                {
                    throw new Exception("no timescale");
                }
                // A negative start row is treated as 0.
                startTask = Math.Max(0, startTask);
                float mWidth;
                float ZoomK;
                float unitWidth;
                SizeF areaSize;
                RectangleF oldBound;
                // The header is scaled by Zoom.Y but the body height subtracts the unscaled
                // header; for example header 40, Zoom.Y 150 and pHeight 800 give HeaderHeight 60
                // and mHeight 760.
                int HeaderHeight = HeaderHeight100Percent * Zoom.Y / 100;
                int mHeight = pHeight - HeaderHeight100Percent;
                // Period, header and background are recomputed only for a new block of rows; later
                // calls for the same rows continue from the stored mPrintDate.
                if (mPrevLine != startTask || mPrintHead == null)
                {
                    mPrevLine = startTask;
                    // Two MinValue dates mean no range was given, so the range is taken from the
                    // bars themselves via GetPrintStartFinish.
                    if (DateFrom.Ticks == DateTime.MinValue.Ticks && DateTo.Ticks == DateTime.MinValue.Ticks)
                    {
                        Size pSize = GetPrintStartFinish(g);
                        // The start is aligned to the bottom tier from the project's earliest
                        // start. The finish is then placed Count times pSize.Height units after
                        // that aligned start and aligned too. Finally the start moves Count times
                        // pSize.Width units; since Width is at most -1 and Height at least 1, this
                        // gives at least one unit of margin before and after.
                        mPrintStart = GanttUnit.SetStartCount(mFile.EarliestStart, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                        mPrintFinish = GanttUnit.AddUnit(mPrintStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count * pSize.Height);
                        mPrintFinish = GanttUnit.SetFinishCount(mPrintStart, mPrintFinish, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                        mPrintStart = GanttUnit.AddUnit(mPrintStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count * pSize.Width);
                        mPrintDate = mPrintStart;
                    }
                    else
                    {
                        // An explicit range is aligned outward to whole bottom-tier units at both
                        // ends.
                        mPrintStart = GanttUnit.SetStartCount(DateFrom, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                        mPrintFinish = GanttUnit.SetFinishCount(mPrintStart, DateTo, mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth, mTimescale.WeekStart, mTimescale.BottomTier.Count);
                        mPrintDate = mPrintStart;
                    }

                    // The header uses the scaled header height and the background uses the body
                    // height left after the unscaled header.
                    mPrintHead = new DrawHeader(mView, mTimescale, mPrintStart, this.mFile.EarliestStart, this.mFile.ProjectHeader.FinishDate, this.mFile.DatePattern, null, HeaderHeight);
                    mPrintBack = new DrawBackground(mView, mTimescale, mPrintStart, this.mFile.EarliestStart, this.mFile.ProjectHeader.FinishDate, this.mFile.DatePattern, (Panel)null, mHeight);

                }


                // Re-aligned on every call so each page begins on a unit boundary.
                mPrintDate = GanttUnit.SetStart(mPrintDate, mTimescale.BottomTier.Units, 0, mFile.ProjectHeader.WeekStartDay);
                // Pixels per bottom-tier unit at the current horizontal zoom; a non-positive width
                // throws, which the catch turns into false.
                unitWidth = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, Zoom.X);
                if (unitWidth <= 0.0f)
                {
                    throw new Exception("Gantt.Print: mUnitSize is <=0 (Zoom.X=" + Zoom.X + ")");
                }
                // Number of units that fit across the page; for example pWidth 700 and a unit
                // width of 35 give 20.
                mWidth = pWidth / unitWidth;
                // A non-positive page width prints nothing but returns true.
                if (mWidth <= 0.0f)
                {
                    return true;
                }
                // When a full page would run past mPrintFinish, mWidth becomes the units still
                // remaining (at least 1), and the zoom is raised from 10 until those units fill
                // the page width or the zoom passes 1000. It is then stepped back one, so the last
                // page is stretched to the widest zoom that still fits.
                if (GanttUnit.AddUnit(mPrintDate, mTimescale.BottomTier.Units, (int)(mTimescale.BottomTier.Count * mWidth)) > mPrintFinish)
                {
                    mWidth = GanttUnit.UnitsDifCount(mPrintDate, mPrintFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
                    if (mWidth <= 0.0f)
                    {
                        mWidth = 1;
                    }
                    Zoom.X = 9;
                    do
                    {
                        Zoom.X++;
                        unitWidth = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, Zoom.X);
                    } while (unitWidth * mWidth < pWidth && Zoom.X < 1001);
                    Zoom.X--;
                    unitWidth = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, Zoom.X);
                }

                // Printed body width in pixels; the fitting above keeps it within pWidth.
                ZoomK = unitWidth * mWidth;

                // The guard turns an over-wide body into a false return through the catch.
                if (ZoomK > pWidth)
                {
                    throw new Exception("Gantt.Print: mWidth > pWidth");
                }

                // draw head
                oldBound = (RectangleF)g.ClipBounds;

                // The header is clipped to its own strip of width ZoomK so labels do not spill
                // into the body.
                areaSize = new SizeF(ZoomK, mHeight);
                RectangleF pRect = new RectangleF(startPoint.X, startPoint.Y, ZoomK, HeaderHeight);
                g.SetClip(pRect);
                if (mPrintHead == null)
                {
                    throw new Exception("mPrintHead is null");
                }
                else
                {
                    // The header starts at mPrintDate so its columns line up with this page's
                    // slice.
                    mPrintHead.Print(g, startPoint, mPrintDate, Zoom.X, Zoom.Y, HeaderHeight / 2, false);
                }
                // draw body

                PointF pt = new PointF(startPoint.X, startPoint.Y + HeaderHeight);
                // The body is clipped to the slice width and the remaining page height.
                pRect = new RectangleF(pt.X, pt.Y, ZoomK, mHeight);
                g.SetClip(pRect);
                if (mTimescale.Draw == 0)
                {
                    mDrawBack.PrintBack(g, pt, mPrintDate, Zoom.X, areaSize);
                }
                mDrawBack.PrintLines(g, pt, mPrintDate, Zoom.X, areaSize);
                // Bars get the unscaled row height (DrawTasks scales it), while links below get it
                // already scaled with integer arithmetic.
                DrawTasks(g, pt, startTask, mPrintDate, -1, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight), false, new SizeF(ZoomK, mHeight));
                if (mTimescale.Draw == 1)
                {
                    mDrawBack.PrintBack(g, pt, mPrintDate, Zoom.X, areaSize);
                }
                if (mView.GLayout.LinkType != LinkTypeEnum.NONE)
                {
                    DrawLinks2(g, pt, startTask, mHeight, mPrintDate, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) * Zoom.Y / 100);
                }
                // The caller's clip is restored before advancing, so the next page starts with the
                // same clipping.
                g.SetClip(oldBound);
                // Advances by whole units; for example Count 1 and mWidth 20 move mPrintDate 20
                // units.
                mPrintDate = GanttUnit.AddUnit(mPrintDate, mTimescale.BottomTier.Units, (int)(mTimescale.BottomTier.Count * mWidth));
                // Paging continues only while the next page start is still before the finish and
                // the unit difference is not negative.
                return (mPrintDate.Ticks < mPrintFinish.Ticks) && (0 <= GanttUnit.UnitsDifCount(mPrintDate, mPrintFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count));
            }
            catch (Exception)
            {
                // Any failure, including the thrown guard messages, ends paging by returning
                // false.
                return false;
            }
        }
        /// <summary>
        /// Measures the horizontal extent of all visible bars in bottom-tier units. Width keeps the
        /// smallest (leftmost) value and Height the largest (rightmost) value returned by
        /// DrawTask.GetMinMax. Both start at -1 and 1, so the result always spans at least one unit
        /// on each side.
        /// </summary>
        private Size GetPrintStartFinish(Graphics g)
        {
            Size SizeReturn = new Size(-1, 1);
            Size pSize;
            int cnt = -1;
            // Step and unit size are computed at 100% zoom, because the result is in units and not
            // pixels.
            float unitWidth = GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count,
                                                  (mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units) && (mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count), 100);
            int t = Global.app.OptionsViewDate.Default;

            float unitHeight = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, 100, false, -1);
            foreach (Task Task in AllTasks)
            {
                cnt++;
                // Collapsed rows are left out, so hidden children do not widen the printed period.
                if (mCollapsed[cnt].Level == 0)
                {
                    pSize = DrawTask.GetMinMax(Task, g, mFile, Global.app.activeView.View.Name, new SizeF(unitWidth, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight)), t, Global.lang, unitHeight);
                    SizeReturn.Width = Math.Min(SizeReturn.Width, pSize.Width);
                    SizeReturn.Height = Math.Max(SizeReturn.Height, pSize.Height);
                }
            }
            return SizeReturn;
        }

        /// <summary>
        /// This methods draws the Gantt rows, which are lines that seperate each Gantt bar. The 
        /// number of Gantt rows depend on the timescale unit to which the view is set.
        /// </summary>
        /// <param name="g">Graphics object where rows will be drawn.</param>
        /// <param name="mPoint">Starting position to begin drawing rows.</param>
        /// <param name="mStartTask">Index in the task Arraylist of the first visible row.</param>
        /// <param name="mSDate">Start date of the Gantt body.</param>
        /// <param name="Highlight">Index of the current Gantt bar that has been selected, index in the task Arraylist.</param>
        /// <param name="Zoom">Zoom percent.</param>
        /// <param name="unscaledTaskHeight">Height of each Gantt bar.</param>
        /// <param name="isPrinting">Printing mode.</param>
        /// <param name="AreaSize">Size of available drawing area.</param>
        private int DrawGanttRows(Graphics g, PointF mPoint, int mStartTask,
            DateTime mSDate, int Highlight, Point Zoom, int unscaledTaskHeight, bool isPrinting, SizeF AreaSize)
        {
            // Draws one horizontal separator under each visible item, starting at the visible row
            // mStartTask, and returns the y reached. The item height follows the bar rows, text
            // rows and per-task row count.
            int ZoomX = Zoom.X;
            // Line width and offset are capped at 1 pixel, so lines thin out below 100% but never
            // thicken; 50% gives 0.5 and 200% gives 1.
            float ZoomY = (Zoom.Y / 100.0f > 1.0f) ? 1.0f : (Zoom.Y / 100.0f);
            int cnt = -1;
            int t = 0;
            int t2 = 0;
            float mUnitSize;
            float mNgt;
            float mX;
            float mY = mPoint.Y;
            float mLineY = mY;
            int pFormat = mView.GLayout.DateFormatType == 255 ? Global.app.OptionsViewDate.Default : mView.GLayout.DateFormatType;

            // Width and height come from the current clip bounds, not from AreaSize.
            float mWidth = g.ClipBounds.Width;
            float mHeight = g.ClipBounds.Height;
            int rows;

            float mTaskHeight = unscaledTaskHeight * Zoom.Y / 100f;
            bool IsBlank = true;
            RectangleF mMyRect = new RectangleF(mPoint, AreaSize);
            SolidBrush CBrush = new SolidBrush(XPTheme.SystemColors_CellBackground);
            // mNgt first holds pixels per timescale step and is later reused as the per-item row
            // count.
            mNgt = GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count,
                (mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units) && (mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count), ZoomX);
            // A zero minimum row height is replaced in the view itself, so the change persists
            // after this call.
            if (mView.MinRowHeight == 0)
            {
                mView.MinRowHeight = 18;
            }
            // Horizontal unit used for bar x positions: the smaller of the step and the unit size.
            mUnitSize = Math.Min(mNgt, GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, ZoomX, false, -1));

            //*****Draw lines between Gantt bars
            Pen CPenBR = new Pen(Color.Transparent);
            // Sub-rows per item: the bar rows plus one for every text row shown above or below
            // them; for example BarRows 2, TextTop [1,0] and TextBottom [0,1] give 4.
            rows = mView.BarRows;
            for (int i = 0; i < mView.BarRows; i++)
            {
                rows += mView.TextTop[i] + mView.TextBottom[i];
            }
            cnt = -1;
            if (taskItems)
            {
                foreach (Task Task in AllTasks)
                {
                    cnt++;
                    // Only items that are expanded and at or after the first visible row are laid
                    // out.
                    if (mCollapsed[cnt].Level == 0 && (mCollapsed[cnt].Index - mStartTask) >= 0)
                    {
                        int tr = 0;
                        // A per-task row count stored for this view overrides the default; 0 means
                        // none is stored.
                        if (Task.Styles.Contains(mView.Name))
                        {
                            tr = (int)((Format)Task.Styles[mView.Name]).Rows;
                        }
                        // The item's height in sub-rows is at least the layout's rows; for example
                        // rows 4 with Table.RowHeight 1 gives 4, and a task override of 6 gives 6.
                        mNgt = tr == 0 ? Math.Max(rows, mView.Table.RowHeight) : Math.Max(rows, tr);
                        int mFirstDown = 0;
                        // Stops once the running y has passed the bottom of the area.
                        if (mY - mPoint.Y > mHeight)
                        {
                            break;
                        }
                        t2++;

                        // j counts bar rows and mFirstDown counts text rows passed. For example
                        // mNgt 4, TextTop[0]=1 and TextBottom[1]=1 give text, bar, bar, text (four
                        // row heights) before j + mFirstDown reaches 4. Only the first four bar
                        // rows can carry text rows.
                        for (int j = 0; j + mFirstDown < mNgt; j++)
                        {
                            if (j < 4 && mView.TextTop[j] == 1)
                            {
                                mY += mTaskHeight;
                                mFirstDown++;
                                if (j + mFirstDown >= mNgt)
                                {
                                    break;
                                }
                            }
                            mY += mTaskHeight;
                            if (!Task.IsNull)
                            {
                                // One row of overflow below the area is allowed before the item's
                                // rows stop.
                                if (mY > mHeight + mPoint.Y + mTaskHeight)
                                {
                                    break;
                                }


                                // Days from the body start to the task start (8.64E+11 is the
                                // number of ticks in a day) minus the task's start metric, times
                                // the unit width; for example 3 days, metric 0 and unit 20 give 60
                                // pixels.
                                mX = (float)(((Task.Start.Ticks - mSDate.Ticks) / 8.64E+11 - Task.Metrics.Start) * mUnitSize);
                                mX += mPoint.X;
                                // The bar is centred in its row: row top plus half the gap between
                                // row height and scaled bar height.
                                PointF mMyPoint = new PointF(mX, (int)(mY - mTaskHeight + (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2));
                                if (IsBlank && !Task.IsNull)
                                {
                                    Rectangle mU = new Rectangle((Task.DrawStart + Task.DrawOffset.X - Task.LeftBarTextLength), mMyPoint.Y, Task.DrawFinish - Task.DrawStart + Task.LeftBarTextLength + Task.RightBarTextLength, mTaskHeight);
                                    if (mMyRect.IntersectsWith((RectangleF)mU))
                                    {
                                        IsBlank = false;
                                    }
                                }
                            }
                            if (j < 4 && mView.TextBottom[j] == 1)
                            {
                                mY += mTaskHeight;
                                mFirstDown++;
                                if (j + mFirstDown >= mNgt)
                                {
                                    break;
                                }
                            }
                        }

                        // The separator moves down by the item's full height (rows times row
                        // height) even when the row loop stopped early.
                        t++;
                        float mDY = mNgt * mTaskHeight;
                        mLineY += mDY;

                        // Every SInterval-th item uses the special line style; for example
                        // SInterval 3 gives items 3, 6, 9 and so on, and 0 disables it.
                        if (mView.GGridlines.GanttRows.SInterval > 0 && (t) % mView.GGridlines.GanttRows.SInterval == 0)
                        {
                            CPenBR = DrawShape.ScreenGantt.GetPen(mView.GGridlines.GanttRows.SColor, mView.GGridlines.GanttRows.SType, mView.GGridlines.ColorRGB);
                        }
                        else
                        {
                            CPenBR = DrawShape.ScreenGantt.GetPen(mView.GGridlines.GanttRows.Color, mView.GGridlines.GanttRows.Type, mView.GGridlines.ColorRGB);
                        }
                        CPenBR.Width = ZoomY;
                        // Drawn ZoomY above the boundary so the line falls inside the item it
                        // closes.
                        g.DrawLine(CPenBR, g.ClipBounds.X, mLineY - ZoomY, mWidth + g.ClipBounds.X, mLineY - ZoomY);
                    }
                }
            }
            else if (resourceItems)
            {
                // Resources skip the Level test and use their rolled-up assignment count as the
                // row count, one row height each, with the separator at the running y.
                foreach (Resource Task in AllTasks)
                {
                    cnt++;
                    if ((mCollapsed[cnt].Index - mStartTask) >= 0)
                    {
                        mNgt = Task.RollupAssignments.Rows;
                        int mFirstDown = 0;
                        if (mY - mPoint.Y > mHeight)
                        {
                            break;
                        }
                        t2++;
                        for (int j = 0; j + mFirstDown < mNgt; j++)
                        {
                            mY += mTaskHeight;
                            if (mY > mHeight + mPoint.Y + mTaskHeight)
                            {
                                break;
                            }
                        }
                        t++;
                        if (mView.GGridlines.GanttRows.SInterval > 0 && (t) % mView.GGridlines.GanttRows.SInterval == 0)
                        {
                            CPenBR = DrawShape.ScreenGantt.GetPen(mView.GGridlines.GanttRows.SColor, mView.GGridlines.GanttRows.SType, mView.GGridlines.ColorRGB);
                        }
                        else
                        {
                            CPenBR = DrawShape.ScreenGantt.GetPen(mView.GGridlines.GanttRows.Color, mView.GGridlines.GanttRows.Type, mView.GGridlines.ColorRGB);
                        }
                        CPenBR.Width = ZoomY;
                        g.DrawLine(CPenBR, g.ClipBounds.X, mY - ZoomY, mWidth + g.ClipBounds.X, mY - ZoomY);

                    }
                }

            }
            // Records how many items were laid out; the returned y is truncated to an int.
            mVisNow = t;
            return (int)mY;
        }

        /// <summary>
        /// This methods draws the row heights of each individual gantt bar Usually, when rows are added to Gantt task specific fields(Finish, % Complete)
        /// are added to these rows. This method draws the horizontal lines seperating each task rows.
        /// </summary>
        /// <param name="g">Graphics object where rows will be drawn.</param>
        /// <param name="mPoint">Starting position to begin drawing rows.</param>
        /// <param name="mStartTask">Index in the task Arraylist of the first visible row.</param>
        /// <param name="mSDate">Start date of the Gantt body.</param>
        /// <param name="Highlight">Index of the current Gantt bar that has been selected, index in the task Arraylist.</param>
        /// <param name="Zoom">Zoom percent.</param>
        /// <param name="mTaskHeight">Height of each task row.</param>
        /// <param name="isPrinting">Printing mode.</param>
        /// <param name="AreaSize">Size of available drawing area.</param>
        private int DrawBarRows(Graphics g, PointF mPoint, int mStartTask,
            DateTime mSDate, int Highlight, Point Zoom, float mTaskHeight, bool isPrinting, SizeF AreaSize)
        {
            // Draws the thin lines between the sub-rows of each visible item, then repeats that
            // pattern down to the bottom of the area. mTaskHeight arrives already scaled. Returns
            // the y below the last item.
            int ZoomX = Zoom.X;
            float ZoomY = (Zoom.Y / 100.0f > 1.0f) ? 1.0f : (Zoom.Y / 100.0f);
            int cnt = -1;
            int t = 0;
            int t2 = 0;
            float mUnitSize;
            float mNgt;
            float mX;
            float mY = mPoint.Y;
            int pFormat = mView.GLayout.DateFormatType == 255 ? Global.app.OptionsViewDate.Default : mView.GLayout.DateFormatType;

            float mWidth = AreaSize.Width;
            float mHeight = AreaSize.Height;
            int rows;
            // The pen comes from the bar-row gridline settings, and its width is capped at 1 pixel
            // like the Gantt row lines.
            Pen CPenBR = new Pen(Color.Transparent, ZoomY);
            CPenBR = DrawShape.ScreenGantt.GetPen(mView.GGridlines.BarRows.Color, mView.GGridlines.BarRows.Type, mView.GGridlines.ColorRGB);
            CPenBR.Width = ZoomY;
            bool IsBlank = true;
            RectangleF mMyRect = new RectangleF(mPoint, AreaSize);
            SolidBrush CBrush = new SolidBrush(XPTheme.SystemColors_CellBackground);
            mNgt = GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count,
                (mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units) && (mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count), ZoomX);
            if (mView.MinRowHeight == 0)
            {
                mView.MinRowHeight = 18;
            }
            mUnitSize = Math.Min(mNgt, GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, ZoomX, false, -1));

            //*****Draw lines between the rows of each bar
            rows = mView.BarRows;
            // Always true here, so every sub-row past the first gets its line.
            bool first;
            for (int i = 0; i < mView.BarRows; i++)
            {
                rows += mView.TextTop[i] + mView.TextBottom[i];
            }
            cnt = -1;
            if (taskItems)
            {
                foreach (Task Task in AllTasks)
                {
                    cnt++;
                    // Same visibility rule as the other passes: expanded and at or after the first
                    // visible row.
                    if (mCollapsed[cnt].Level == 0 && (mCollapsed[cnt].Index - mStartTask) >= 0)
                    {
                        int tr = 0;
                        if (Task.Styles.Contains(mView.Name))
                        {
                            tr = (int)((Format)Task.Styles[mView.Name]).Rows;
                        }
                        // The item's sub-row count uses the same rule as DrawGanttRows.
                        mNgt = tr == 0 ? Math.Max(rows, mView.Table.RowHeight) : Math.Max(rows, tr);
                        int mFirstDown = 0;
                        if (mY - mPoint.Y > mHeight)
                        {
                            break;
                        }
                        first = true;

                        t2++;
                        for (int j = 0; j + mFirstDown < mNgt; j++)
                        {
                            if (j < 4 && mView.TextTop[j] == 1)
                            {
                                mY += mTaskHeight;
                                mFirstDown++;
                                if (j + mFirstDown >= mNgt)
                                {
                                    break;
                                }
                            }
                            mY += mTaskHeight;
                            if (!Task.IsNull)
                            {
                                if (mY > mHeight + mPoint.Y + mTaskHeight)
                                {
                                    break;
                                }

                                mX = (float)(((Task.Start.Ticks - mSDate.Ticks) / 8.64E+11 - Task.Metrics.Start) * mUnitSize);
                                mX += mPoint.X;
                                PointF mMyPoint = new PointF(mX, (int)(mY - mTaskHeight + (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2));
                                if (first)
                                {
                                    // A line sits at the top of bar row j for 0 < j < rows, found
                                    // by undoing the bar's centring. For example row 18 and bar 12
                                    // at 100% place the bar 3 pixels below the row top, and the
                                    // line at the row top.
                                    if (j < rows && j > 0)
                                    {
                                        g.DrawLine(CPenBR, g.ClipBounds.X, mMyPoint.Y - (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2, mWidth + g.ClipBounds.X, mMyPoint.Y - (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2);
                                    }

                                }
                                if (IsBlank && !Task.IsNull)
                                {
                                    Rectangle mU = new Rectangle((Task.DrawStart + Task.DrawOffset.X - Task.LeftBarTextLength), mMyPoint.Y, Task.DrawFinish - Task.DrawStart + Task.LeftBarTextLength + Task.RightBarTextLength, mTaskHeight);
                                    if (mMyRect.IntersectsWith((RectangleF)mU))
                                    {
                                        IsBlank = false;
                                    }
                                }
                            }
                            if (j < 4 && mView.TextBottom[j] == 1)
                            {
                                mY += mTaskHeight;
                                mFirstDown++;
                                if (j + mFirstDown >= mNgt)
                                {
                                    break;
                                }
                            }
                        }

                        t++;
                    }
                }
            }
            // The empty grid row's height is the step between repeated line blocks below the last
            // item.
            AlveTra.GridControl.TRow newRow1 = linkedGrid.TRowEmpty;
            float mLineY = mY;
            while (mLineY - mPoint.Y <= mHeight)
            {
                float mYold = mLineY;
                for (int j = 1; j < mView.BarRows; j++)
                {
                    mLineY += (mView.TextTop[j - 1] + mView.TextBottom[j - 1] + 1) * mTaskHeight;

                    // Filler lines run from x 0 to the area width, not from the clip's left edge.
                    g.DrawLine(CPenBR, 0, mLineY, mWidth, mLineY);
                }
                mLineY = mYold + newRow1.Height;
            }
            // Counts only the items walked, not the filler blocks.
            mVisNow = t;
            return (int)mY;
        }



        /// <summary>
        /// This is the default method for drawing Gantt bars. Each Gantt bar is made up of 1-10 
        /// seperate rows that are parts of a Gannt task. This default method will call another
        /// method that will draw the bar row by row.
        /// </summary>
        /// <param name="g">Graphics object where rows will be drawn.</param>
        /// <param name="mPoint">Starting position to begin drawing rows.</param>
        /// <param name="mStartTask">Index in the task Arraylist of the first visible row.</param>
        /// <param name="mSDate">Start date of the Gantt body.</param>
        /// <param name="Highlight">Index of the current Gantt bar that has been selected, index in the task Arraylist.</param>
        /// <param name="Zoom">Zoom percent.</param>
        /// <param name="unscaledTaskHeight">Height of each Gantt bar.</param>
        /// <param name="isPrinting">Printing mode.</param>
        /// <param name="AreaSize">Size of available drawing area.</param>
        private int DrawTasks(Graphics g, PointF mPoint, int mStartTask,
                            DateTime mSDate, int Highlight, Point Zoom, int unscaledTaskHeight, bool isPrinting, SizeF AreaSize)
        {
            // Same as the main overload, with the blank flag discarded; used by the screen path
            // and the first Print overload's timeline branch.
            bool IsBlank;
            return DrawTasks(g, mPoint, mStartTask, mSDate, Highlight, Zoom, unscaledTaskHeight, isPrinting, AreaSize, out IsBlank);
        }

        /// <summary>
        /// If the XML opened via the AlveTra control contains task level progress lines, this method is called when
        /// the AlveTra library is called to draw them. This method iterates through all tasks, checking to see if the 
        /// progress line is visible. If it is visible, the method calculates various parameters for each progress line (like
        /// duration and x,y location). Once all these variables are calculated, the method calls ProgressLinesDraw helper
        /// class to draw all visible progress lines.
        /// </summary>
        /// <param name="g">Graphics context to draw.</param>
        /// <param name="mPoint">X,Y starting point to draw.</param>
        /// <param name="mStartTask">The start task, whose progress line will be drawn.</param>
        /// <param name="mSDate">Start date of the whole graphic.</param>
        /// <param name="Zoom">Zoom percentages for x and y.</param>
        /// <param name="mTaskHeight">Height of all graphics.</param>
        /// <param name="AreaSize">Dimensions of drawing area</param>
        private int DrawProgressLines(Graphics g, PointF mPoint, int mStartTask,
                            DateTime mSDate, Point Zoom, float mTaskHeight, SizeF AreaSize)
        {
            // Computes the progress-line anchor for every visible task first, storing it on the
            // task's ProgressLineStart, and only then draws all lines in one ProgressLinesDraw
            // call, because each line joins points across many tasks.
            int ZoomX = Zoom.X;
            int cnt = -1;
            float mY = mPoint.Y;

            float mHeight = AreaSize.Height;
            float mUnitSize, mNgt;
            mNgt = GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count,
                (mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units) && (mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count), ZoomX);
            // A zero minimum row height is replaced in the view itself, as in the other passes.
            if (mView.MinRowHeight == 0)
            {
                mView.MinRowHeight = 18;
            }
            // mUnitSize is passed to GetTaskStartPoint and ProgressLinesDraw, while the x position
            // below uses mNgt.
            mUnitSize = Math.Min(mNgt, GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, ZoomX, false, -1));
            //Determine how many rows there are to each task's gantt bar
            int rows = mView.BarRows;
            for (int i = 0; i < mView.BarRows; i++)
            {
                rows += mView.TextTop[i] + mView.TextBottom[i];
            }
            //Initialize all task progress lines so they are not visible - any that are visible will be explicitly set visible
            foreach (Task Task in AllTasks)
            {
                // Every task is marked not visible first, so tasks scrolled out of view or
                // collapsed are ignored when the lines are drawn.
                Task.ProgressLineStart.TaskVisible = false;
            }
            cnt = -1;
            foreach (Task Task in AllTasks)
            {
                cnt++;

                //For each visible Gantt bar, we iterate through all rows
                if (mCollapsed[cnt].Level == 0 && (mCollapsed[cnt].Index - mStartTask) >= 0)
                {
                    int tr = 0;
                    if (Task.Styles.Contains(mView.Name))
                    {
                        tr = (int)((Format)Task.Styles[mView.Name]).Rows;
                    }
                    // Sub-row count uses the same rule as the other passes.
                    int mNumGanttRows = tr == 0 ? Math.Max(rows, mView.Table.RowHeight) : Math.Max(rows, tr);
                    int mFirstDown = 0;

                   //exit if we're off the screen
                    if (mY - mPoint.Y > mHeight)
                    {
                        break;
                    }
                    //Make the current task visible 
                    Task.ProgressLineStart.TaskVisible = true;
                    //Start the vertical rendering of progress line at the top of the bar 
                    Task.ProgressLineStart.Top = mY;
                    // The vertical span covers the whole item, all sub-rows included, from where
                    // the item starts.
                    Task.ProgressLineStart.Bottom = mY + (mTaskHeight * mNumGanttRows);
                    //Loop over all rows in a Gantt bar
                    for (int j = 0; j + mFirstDown < mNumGanttRows; j++)
                    {
                        // Text rows above and below bar rows advance y exactly as in DrawTasks, so
                        // anchors line up with the drawn bars.
                        if (j < 4 && mView.TextTop[j] == 1)
                        {
                            mY += mTaskHeight;
                            mFirstDown++;
                            if (j + mFirstDown >= mNumGanttRows)
                            {
                                break;
                            }
                        }
                        mY += mTaskHeight;
                        if (!Task.IsNull)
                        {
                            if (mY > mHeight + mPoint.Y + mTaskHeight)
                            {
                                break;
                            }
                            // Date and metric are both taken relative to the view's progress-line
                            // reference setting.
                            MPPDate TaskProgressLineDate = Task.ProgressLineStart.Start(mView.ProgressLines.ProgressLinesRelationTo.Value);
                            double TaskProgressLineDateAsDouble = Task.ProgressLineStart.MetricStart(mView.ProgressLines.ProgressLinesRelationTo.Value);
                            // A NaN metric means the task has no progress point, so Middle keeps
                            // its earlier value.
                            if (!double.IsNaN(TaskProgressLineDateAsDouble))
                            {
                                // Integer division by ticks per day truncates to whole days (36
                                // hours counts as 1), and the metric is then subtracted before
                                // scaling by the step.
                                float mWidth = (float)(((TaskProgressLineDate.Ticks - mSDate.Ticks) / 864000000000L - TaskProgressLineDateAsDouble) * mNgt);
                                mWidth += mPoint.X;
                                float myFinalHeight = mY - mTaskHeight + (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2;
                                PointF mMyPoint = new PointF(mWidth, myFinalHeight);

                                PointF progressLineStart;
                                //Calculate the coordinates for the progress line along the x axis (along the time line)
                                if (DrawTask.GetTaskStartPoint(Task, mFile, mView, mNgt, mMyPoint, j, mUnitSize, Zoom, out progressLineStart))
                                {
                                    //Set these coordinates in the ProgressLine object for the current task
                                    Task.ProgressLineStart.Middle = ConvertMPP.MPPPointF(progressLineStart);
                                }
                            }
                        }
                        if (j < 4 && mView.TextBottom[j] == 1)
                        {
                            mY += mTaskHeight;
                            mFirstDown++;
                            if (j + mFirstDown >= mNumGanttRows)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            //Only draw once all progress lines have been calculated
            AlveTra.Common.DrawProgressLines.ProgressLinesDraw(mView.ProgressLines, mFile, g, mView, AreaSize, mNgt, mUnitSize, Zoom);

            // Returns the y reached, truncated.
            return (int)mY;
        }

        /// <summary>
        /// This is the main calling method for drawing Gantt bars. It called a helper method
        /// to draw each row of each bar. At the end, it reports whether any bar was visible
        /// in the drawing area.
        /// </summary>
        /// <param name="g">Graphics object where rows will be drawn.</param>
        /// <param name="mPoint">Starting position to begin drawing rows.</param>
        /// <param name="mStartTask">Index in the task Arraylist of the first visible row.</param>
        /// <param name="mSDate">Start date of the Gantt body.</param>
        /// <param name="Highlight">Index of the current Gantt bar that has been selected, index in the task Arraylist.</param>
        /// <param name="Zoom">Zoom percent.</param>
        /// <param name="unscaledTaskHeight">Height of each Gantt bar.</param>
        /// <param name="isPrinting">Printing mode.</param>
        /// <param name="AreaSize">Size of available drawing area.</param>
        /// <param name="IsBlank">Set to true, if no data to display.</param>
        private int DrawTasks(Graphics g, PointF mPoint, int mStartTask, DateTime mSDate, int Highlight, Point Zoom,
                                int unscaledTaskHeight, bool isPrinting, SizeF AreaSize, out bool IsBlank)
        {
            // Draws the bars of every visible item from mStartTask down, dispatching on item kind
            // and screen type. The blank flag comes out false as soon as any bar's recorded
            // extent, side text included, intersects the area. Returns the y reached.
            int ZoomX = Zoom.X;
            int cnt = -1;
            int t = 0;
            int t2 = 0;
            float mNgt;
            float mX;
            float mY = mPoint.Y;
            int pFormat = mView.GLayout.DateFormatType == 255 ? Global.app.OptionsViewDate.Default : mView.GLayout.DateFormatType;

            float mWidth = AreaSize.Width;
            float mHeight = AreaSize.Height;
            int rows;
            int mTaskRows;

            // The row height is scaled here, so callers pass it unscaled.
            float mTaskHeight = unscaledTaskHeight * Zoom.Y / 100f;
            IsBlank = true;
            RectangleF mMyRect = new RectangleF(mPoint, AreaSize);
            SolidBrush CBrush = new SolidBrush(XPTheme.SystemColors_CellBackground);
            // The horizontal step is published in Step for other code to read after drawing.
            mNgt = GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count,
                (mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units) && (mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count), ZoomX);
            Step = mNgt;
            if (mView.MinRowHeight == 0)
            {
                mView.MinRowHeight = 18;
            }
            // mUnitSize is passed to the bar painters; bar x positions in this method use mNgt.
            float mUnitSize = Math.Min(mNgt, GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, ZoomX, false, -1));

            //*****Draw Task gantts
            if (taskItems)
            {
                // Draw geometry is cleared before drawing, so items not drawn this pass end with
                // all-zero values, which DrawDrawings treats as not drawn. When a timeline's
                // milestones panel is drawn, the values left by the main panel's pass are kept.
                if (mView.ScreenType != ScreenTypes.ModifiedGanttForTimeLine || panelTasks.Name != "milestonesPanel")
                {
                    foreach (Task xTask in AllTasks)
                    {
                        xTask.DrawStart = 0;
                        xTask.DrawFinish = 0;
                        xTask.DrawOffset = new MPPPoint(0, 0);
                        xTask.DrawHeight = 0;
                    }
                }
            }
            else if (resourceItems)
            {
                // For resource lists the geometry of every scheduled assignment in the file is
                // cleared, not just the listed resources.
                foreach (Resource xTask in mFile.GetAllResources())
                {
                    foreach (ResourceAssignment xAssign in xTask.ResourceAssignments)
                    {
                        if (!xAssign.IsUnscheduled)
                        {
                            xAssign.DrawStart = 0;
                            xAssign.DrawFinish = 0;
                            xAssign.DrawOffset = new MPPPoint(0, 0);
                            xAssign.DrawHeight = 0;
                        }
                    }
                }
            }
            else
            {
                // Assignment lists clear only the listed, scheduled assignments.
                foreach (ResourceAssignment xAssign in AllTasks)
                {
                    if (!xAssign.IsUnscheduled)
                    {
                        xAssign.DrawStart = 0;
                        xAssign.DrawFinish = 0;
                        xAssign.DrawOffset = new MPPPoint(0, 0);
                        xAssign.DrawHeight = 0;
                    }
                }
            }
            // Sub-rows per item: bar rows plus text rows, as in the other passes.
            rows = mView.BarRows;
            for (int i = 0; i < mView.BarRows; i++)
            {
                rows += mView.TextTop[i] + mView.TextBottom[i];
            }
            cnt = -1;

            if (taskItems)
            {
                // Timeline branch: one row per task, placed by the task's TimelineRow instead of a
                // running y.
                if (Screen.View.ScreenType == ScreenTypes.ModifiedGanttForTimeLine)
                {
                    foreach (Task Task in AllTasks)
                    {
                        cnt++;
                        if (mCollapsed[cnt].Level == 0 && (mCollapsed[cnt].Index - mStartTask) >= 0)
                        {
                            mTaskRows = 1;
                            int mFirstDown = 0;
                            // Only the main panel stops at the area bottom; the milestones panel
                            // walks every task.
                            if (panelTasks.Name == "mainPanel" && mY - mPoint.Y > mHeight)
                            {
                                break;
                            }
                            bool first = true;

                            t2++;
                            for (int j = 0; j + mFirstDown < mTaskRows; j++)
                            {
                                // y is recomputed from TimelineRow for each task, so rows can
                                // repeat or leave gaps; for example TimelineRow 2 with height 35
                                // gives a bar top 35 pixels below the origin.
                                mY = Task.TimelineRow * mTaskHeight + mPoint.Y;
                                if (!Task.IsNull)
                                {
                                    if (mY > mHeight + mPoint.Y + mTaskHeight)
                                    {
                                        break;
                                    }
                                    float start;
                                    // curr is the later of the body start and the task start. For
                                    // a task starting 2 days after the body start, curr is the
                                    // task start, dtemp is 2 and start is (int)((2 - 2) * mNgt) =
                                    // 0.
                                    DateTime curr = mSDate > (DateTime)Task.Start ? mSDate : (DateTime)Task.Start;
                                    if ((curr.Ticks - mSDate.Ticks) == 0)
                                    {
                                        start = 0;
                                    }
                                    else
                                    {
                                        double dtemp = ((DateTime)Task.Start - mSDate).TotalDays;
                                        start = (int)(((curr.Ticks - mSDate.Ticks) / 8.64E+11 - dtemp) * mNgt);

                                    }

                                    start += mPoint.X;


                                    PointF mMyPoint = new PointF(start, (int)(mY - mTaskHeight));
                                    if (first && mView.ScreenType == ScreenTypes.ModifiedGanttForTimeLine)
                                    {
                                        // Milestones are pinned vertically: at the bottom of the
                                        // area in the main panel and at the top in the milestones
                                        // panel.
                                        if ((bool)Task.Milestone)
                                        {
                                            if (panelTasks.Name == "mainPanel")
                                            {
                                                mMyPoint.Y = (mPoint.Y + AreaSize.Height);
                                            }
                                            else if (panelTasks.Name == "milestonesPanel")
                                            {
                                                mMyPoint.Y = mPoint.Y;
                                            }

                                        }
                                        // The main panel draws only non-milestones and the
                                        // milestones panel only milestones, so each task appears
                                        // in exactly one of the two.
                                        if ((panelTasks.Name == "mainPanel" && !(bool)Task.Milestone) || (panelTasks.Name == "milestonesPanel" && (bool)Task.Milestone))
                                        {
                                            DrawTask.DrawBar3D(Task, g, mFile, isPrinting, mView, new SizeF(mNgt, mTaskHeight * (Zoom.Y / 100.0f)), mMyPoint, (int)pFormat, Task.TimelineRow, true, mUnitSize, mCollapsed[cnt].Level == 0, Zoom);
                                        }
                                    }
                                }
                            }
                            t++;
                        }
                    }
                }
                else
                {
                    // Regular Gantt and team planner task lists advance y row by row through every
                    // visible item.
                    foreach (Task Task in AllTasks)
                    {
                        cnt++;
                        if (mCollapsed[cnt].Level == 0 && (mCollapsed[cnt].Index - mStartTask) >= 0)
                        {
                            int tr = 0;
                            if (Task.Styles.Contains(mView.Name))
                            {
                                tr = (int)((Format)Task.Styles[mView.Name]).Rows;
                            }
                            // Sub-row count uses the same rule as DrawGanttRows.
                            mTaskRows = tr == 0 ? Math.Max(rows, mView.Table.RowHeight) : Math.Max(rows, tr);
                            int mFirstDown = 0;
                            if (mY - mPoint.Y > mHeight)
                            {
                                break;
                            }
                            bool first = true;

                            // The highlight fills the whole item height across the area width; it
                            // is skipped when printing cells or when the setting is off.
                            if (cnt == Highlight && Global.app.AppSettings.ShowHighlight && !TCell.IsForPrint)
                            {
                                Rectangle mR = new Rectangle(0, (int)mY, mWidth, mTaskHeight * mTaskRows);
                                g.FillRectangle(CBrush, mR);
                            }

                            t2++;
                            for (int j = 0; j + mFirstDown < mTaskRows; j++)
                            {
                                // Text rows above and below bar rows advance y in the same order
                                // as in DrawGanttRows, so bars and grid lines stay aligned.
                                if (j < 4 && mView.TextTop[j] == 1)
                                {
                                    mY += mTaskHeight;
                                    mFirstDown++;
                                    if (j + mFirstDown >= mTaskRows)
                                    {
                                        break;
                                    }
                                }
                                mY += mTaskHeight;
                                if (!Task.IsNull)
                                {
                                    if (mY > mHeight + mPoint.Y + mTaskHeight)
                                    {
                                        break;
                                    }

                                    // Days from the body start to the task start minus the start
                                    // metric, times the step; for example 2.5 days and step 20
                                    // give 50 pixels.
                                    mX = (float)(((Task.Start.Ticks - mSDate.Ticks) / 8.64E+11 - Task.Metrics.Start) * mNgt);
                                    mX += mPoint.X;
                                    // Bar top is the row top plus half the gap between row and
                                    // scaled bar height; for example row 18 and bar 12 give 3.
                                    PointF mMyPoint = new PointF(mX, mY - mTaskHeight + (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2);
                                    if (first)
                                    {
                                        // A hidden bar is skipped unless it is rolled up; continue
                                        // also skips the text-below step for this sub-row.
                                        if ((bool)Task.HideBar && !((bool)Task.Rollup))
                                        {
                                            continue;
                                        }
                                        // The 3D setting chooses the painter; the team planner
                                        // uses its own bar height, and the sub-row index j tells
                                        // the painter which bar row it is drawing.
                                        if (Global.app.AppSettings.is3D)
                                        {
                                            if (mView.ScreenType == ScreenTypes.TEAM_PLANNER)
                                            {
                                                DrawTask.DrawBar3D(Task, g, mFile, isPrinting, mView, new SizeF(mNgt, mView.TPLayout.BarHeightTeamPlanner * (Zoom.Y / 100.0f)), mMyPoint, (int)pFormat, j, true, mUnitSize, mCollapsed[cnt].Level == 0, Zoom);
                                            }
                                            else
                                            {
                                                DrawTask.DrawBar3D(Task, g, mFile, isPrinting, mView, new SizeF(mNgt, mView.GLayout.BarHeight * (Zoom.Y / 100.0f)), mMyPoint, (int)pFormat, j, true, mUnitSize, mCollapsed[cnt].Level == 0, Zoom);
                                            }
                                        }
                                        else
                                        {
                                            if (mView.ScreenType == ScreenTypes.TEAM_PLANNER)
                                            {
                                                DrawTask.DrawBar(Task, g, mFile, isPrinting, mView, new SizeF(mNgt, mView.TPLayout.BarHeightTeamPlanner * (Zoom.Y / 100.0f)), mMyPoint, (int)pFormat, j, true, mUnitSize, mCollapsed[cnt].Level == 0, Zoom);
                                            }
                                            else
                                            {
                                                DrawTask.DrawBar(Task, g, mFile, isPrinting, mView, new SizeF(mNgt, mView.GLayout.BarHeight * (Zoom.Y / 100.0f)), mMyPoint, (int)pFormat, j, true, mUnitSize, mCollapsed[cnt].Level == 0, Zoom);
                                            }
                                        }
                                    }
                                    // The extent is the recorded bar span widened by the left and
                                    // right bar text, one row high.
                                    if (IsBlank && !Task.IsNull)
                                    {
                                        Rectangle mU = new Rectangle((Task.DrawStart + Task.DrawOffset.X - Task.LeftBarTextLength), mMyPoint.Y, Task.DrawFinish - Task.DrawStart + Task.LeftBarTextLength + Task.RightBarTextLength, mTaskHeight);
                                        if (mMyRect.IntersectsWith((RectangleF)mU))
                                        {
                                            IsBlank = false;
                                        }
                                    }
                                }
                                if (j < 4 && mView.TextBottom[j] == 1)
                                {
                                    mY += mTaskHeight;
                                    mFirstDown++;
                                    if (j + mFirstDown >= mTaskRows)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (mTaskRows > 1)
                            {
                                mY += ((mTaskRows - 1) * (unscaledTaskHeight * Zoom.Y / 100f - mTaskHeight));
                            }
                            t++;
                        }
                    }
                }
            }
            else if (resourceItems)
            {
                // Resources: one row per rolled-up assignment, all placed from the project's
                // earliest start date at midnight; for example 5 days before the body start at
                // step 20 gives x = -100. Only the team planner paints them.
                foreach (Resource Task in AllTasks)
                {
                    cnt++;
                    if (mCollapsed[cnt].Level == 0 && (mCollapsed[cnt].Index - mStartTask) >= 0)
                    {
                        mTaskRows = Task.RollupAssignments.Rows;
                        int mFirstDown = 0;
                        if (mY - mPoint.Y > mHeight)
                        {
                            break;
                        }
                        bool first = true;

                        t2++;
                        for (int j = 0; j + mFirstDown < mTaskRows; j++)
                        {

                            mY += mTaskHeight;
                            if (mY > mHeight + mPoint.Y + mTaskHeight)
                            {
                                break;
                            }
                            mX = (float)((Task.ParentFile.EarliestStart.Date.Ticks - mSDate.Ticks) / 8.64E+11 * mNgt);
                            mX += mPoint.X;
                            PointF mMyPoint = new PointF(mX, (int)(mY - mTaskHeight));
                            if (first && mView.ScreenType == ScreenTypes.TEAM_PLANNER)
                            {
                                DrawResource.DrawBar(Task, g, mFile, isPrinting, mView, new SizeF(mNgt, mView.TPLayout.BarHeightTeamPlanner * (Zoom.Y / 100.0f)), mMyPoint, (int)pFormat, j, true, mUnitSize, true, true, Zoom);
                            }
                        }
                        t++;
                    }
                }
            }
            else
            {
                // One row is reserved at the top for each unscheduled assignment with no resource,
                // before the listed assignments are laid out.
                foreach (ResourceAssignment xRes in mFile.GetAllUnassigned())
                {
                    if (xRes.Resource == null && xRes.IsUnscheduled)
                    {
                        mY += mTaskHeight;
                    }
                }
                foreach (ResourceAssignment Task in AllTasks)
                {
                    cnt++;
                    // Assignments ignore collapse levels and take one row each.
                    if ((mCollapsed[cnt].Index - mStartTask) >= 0)
                    {
                        mTaskRows = 1;
                        int mFirstDown = 0;
                        if (mY - mPoint.Y > mHeight)
                        {
                            break;
                        }
                        bool first = true;

                        t2++;
                        for (int j = 0; j + mFirstDown < mTaskRows; j++)
                        {

                            mY += mTaskHeight;
                            if (mY > mHeight + mPoint.Y + mTaskHeight)
                            {
                                break;
                            }
                            // The x position is truncated to whole pixels, unlike the resource
                            // branch.
                            mX = (int)((Task.ParentFile.EarliestStart.Date.Ticks - mSDate.Ticks) / 8.64E+11 * mNgt);
                            mX += mPoint.X;
                            PointF mMyPoint = new PointF(mX, (int)(mY - mTaskHeight));
                            if (first && mView.ScreenType == ScreenTypes.TEAM_PLANNER)
                            {
                                DrawAssignment.DrawBar(Task, g, mFile, isPrinting, mView, new SizeF(mNgt, mView.TPLayout.BarHeightTeamPlanner * Zoom.Y / 100), mMyPoint, (int)pFormat, j, true, mUnitSize, true, true, Zoom);
                            }
                        }

                        t++;
                    }
                }
            }

            // Records the number of items laid out; the returned y is truncated.
            mVisNow = t;
            return (int)mY;
        }

        private void DrawSubtasks(Task xTask, Graphics g, MPPFile mFile, bool isPrinting, ViewData mView, SizeF mSize, Point mOffset, string mDatePattern, int mRow, bool mShowDeadline, float mUnitSize)
        {
        }
        /// <summary>
        /// This method determines what row the user has selected. The bar may be made up of one to many rows,
        /// depeding on the default view settings. In addition to this, there may be multiple bars that are made up
        /// of this many rows. This method loops through all the visible tasks until the index of the current
        /// task is found.
        /// </summary>
        /// <param name="y">The Y coordinate of the currently selected row.</param>
        /// <param name="VisibleHeightPixels">The height of the drawing area for bars and rows.</param>
        /// <returns>Index of the task at the position, or -1.</returns>
        public int RowIndexForYPosition(int y, int VisibleHeightPixels)
        {
            // Hit test in unscaled pixels (100% zoom) measured from the top of the body. Walks the
            // expanded rows from vScroll, summing each item's height, and returns the list
            // position whose band contains y. For example with height 18, one row per item and y
            // 40, the bands are 0–17, 18–35 and 36–53, so the third visible item is returned.
            int hgt = Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);

            int startRow = vScroll;
            int rows = mView.BarRows;
            for (int i = 0; i < mView.BarRows; i++)
            {
                rows += mView.TextTop[i] + mView.TextBottom[i];
            }
            int yP = 0;
            int realY = 0;
            // The walk stops once the bands reach the visible height, so a y below the visible
            // area returns -1.
            for (int i = 0; i < this.mCollapsed.Length && yP < VisibleHeightPixels; i++)
            {
                if (mCollapsed[i].Level == 0)
                {
                    realY++;
                    if (mCollapsed[i].Index >= startRow)
                    {
                        // Every entry is cast to Task, so this hit test expects a task list.
                        Task t = (Task)AllTasks[i];
                        int numRowsForBar = 0;
                        if (t.Styles.Contains(mView.Name))
                        {
                            numRowsForBar = (int)((Format)t.Styles[mView.Name]).Rows;
                        }
                        // Band height uses the same sub-row rule as drawing.
                        int mRows = numRowsForBar == 0 ? Math.Max(rows, mView.Table.RowHeight) : Math.Max(rows, numRowsForBar);
                        int space = hgt * mRows;
                        if (yP <= y && y < yP + space)
                        {
                            return i;
                        }
                        yP += space;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// This method draws task links for for all visible tasks in arraylist. The method loopts
        /// through all visible tasks and calculates the start and end positions
        /// for the links. Once all these coordinates are determined, then the method calls another 
        /// helper to draw the actual link using these parameters.
        /// </summary>
        /// <param name="g">Graphic context to use in drawing.</param>
        /// <param name="mPoint">Left corner position on grapics where drawing starts.</param>
        /// <param name="mStartVisibleTask">The index of the first visible task on the screen.</param>
        /// <param name="VisibleHeightPixels">The height of the visible timeline pixels in the view.</param>
        /// <param name="mSDate">The start date of the timeline.</param>
        /// <param name="Zoom">X and Y zoomm percentage level.</param>
        /// <param name="mRowHeight">Height of each row if gantt has multiple rows.</param>
        private void DrawLinks2(Graphics g, PointF mPoint,
            float mStartVisibleTask, float VisibleHeightPixels, DateTime mSDate, Point Zoom, float mRowHeight)
        {
            // Draws dependency links in two passes. The first pass finds, for every item, the y of
            // its link row or a marker above or below the view. The second draws each visible,
            // unhidden task's successor links by relation type and appends the same geometry to
            // each relation's RelRegion path. mRowHeight arrives scaled by the caller.
            float ZoomY = (Zoom.Y / 100.0f > 1.0f) ? 1.0f : (Zoom.Y / 100.0f);
            allRelations.Clear();
            int ZoomX = Zoom.X;
            // A size mismatch between the list and the collapse map draws a red message instead of
            // links.
            if (AllTasks.Count != mCollapsed.Length)
            {
                g.DrawString("DrawLinks2: AllTasks.Count != mCollapsed.Length", new AlveTra.PseudoDrawing.Font("Arial", 10, AlveTra.PseudoDrawing.FontStyle.Bold), Brushes.Red, mPoint);
                return;
            }

            PointF[] p = new PointF[3];
            float mWidth = g.ClipBounds.Width;
            float mHeight = VisibleHeightPixels;

            float dStart, dEnd, dMiddle;
            float PointD;
            float mNgt;
            Color lColor;
            float x2;
            float y2;
            int rows;
            // Arrow and stub sizes scale with vertical zoom; at 150% the arrow length is 15 and
            // the stub length 9.
            float lrArrowPoint = 2 * Zoom.Y / 100f;
            float lineLength = 6 * Zoom.Y / 100f;
            float arrowLenth = 10 * Zoom.Y / 100f;
            float lrArrowWidth = 10 * Zoom.Y / 100f;
            float lrArrowHeight = 6 * Zoom.Y / 100f;
            // Step uses the timescale's own Same flag rather than comparing the tiers here.
            mNgt = GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count,
                mTimescale.Same, ZoomX);

            //*****Calculate screen Lines from mStartVisibleTask to mFinishVisibleTask
            //Calculate Y
            Dictionary<Task, int> mapTaskToIndex = new Dictionary<Task, int>();
            // Maps each task to its list position so a successor's row data can be found in
            // constant time.
            for (int k = 0; k < AllTasks.Count; k++)
            {
                Task t = AllTasks[k] as Task;
                mapTaskToIndex[t] = k;
            }
            rows = mView.BarRows;
            for (int i = 0; i < mView.BarRows; i++)
            {
                rows += mView.TextTop[i] + mView.TextBottom[i];
            }
            int mFirstTask = -1;
            int mLastTask = -1;
            int numMadeVisible = -1;
            LinksStructure[] mScreenTask = new LinksStructure[mCollapsed.Length];
            int currIndex = -1;
            int taskIndex = -1;
            float mYNow = 0;
            // First pass: mYNow grows only from the first visible item on. Items before it keep y
            // -mRowHeight (above the view), items after the visible height get VisibleHeightPixels
            // + mRowHeight (below), and in-range items get the y of their link row.
            foreach (Task Task in AllTasks)
            {
                currIndex++;
                if (mCollapsed[currIndex].Level == 0)
                {
                    taskIndex++;
                }
                PointD = 0;
                if (mYNow == 0)
                {
                    PointD = -mRowHeight;
                }
                if (mYNow > VisibleHeightPixels)
                {
                    PointD = VisibleHeightPixels + mRowHeight;
                }
                // mStartVisibleTask counts expanded items, not list positions, so collapsed rows
                // before it are skipped over.
                if (mFirstTask == -1 && taskIndex == mStartVisibleTask)
                {
                    mFirstTask = currIndex;
                }

                // Only expanded items within the visible height add to mYNow and become mLastTask.
                if ((mCollapsed[currIndex].Level == 0) && (mFirstTask > -1) && mYNow <= VisibleHeightPixels)
                {
                    numMadeVisible++;
                    mLastTask = currIndex;
                    int tr = 0;
                    if (Task.Styles.Contains(mView.Name))
                    {
                        tr = (int)((Format)Task.Styles[mView.Name]).Rows;
                    }
                    int mNgt2 = tr == 0 ? Math.Max(rows, mView.Table.RowHeight) : Math.Max(rows, tr);
                    int mFirstDown = 0;
                    float mRowDown = 0;
                    for (int j = 0; j + mFirstDown < mNgt2; j++)
                    {
                        if (j < 4 && mView.TextTop[j] == 1)
                        {
                            mYNow += mRowHeight;
                            mRowDown += mRowHeight;
                            mFirstDown++;
                            if (j + mFirstDown >= mNgt2)
                            {
                                break;
                            }
                        }
                        // The link row defaults to 0 when the task stores none for this view.
                        if ((int)(Task.LinkRow.Contains(mView.Name) ? (object)Task.LinkRow[mView.Name] : 0) == j)
                        {
                            // Only text rows passed within this item are rescaled by Zoom.Y; for
                            // example mYNow 36, one text row of 18 above and Zoom.Y 50 give 36 -
                            // 18 + 9 = 27.
                            PointD = mYNow - mRowDown + mRowDown * Zoom.Y / 100;
                        }
                        mYNow += mRowHeight;
                        if (j < 4 && mView.TextBottom[j] == 1)
                        {
                            mYNow += mRowHeight;
                            mRowDown += mRowHeight;
                            mFirstDown++;
                            if (j + mFirstDown >= mNgt2)
                            {
                                break;
                            }
                        }
                    }
                }

                // Every item gets a record, collapsed ones included, so the second pass can index
                // by list position.
                mScreenTask[currIndex] = new LinksStructure();
                mScreenTask[currIndex].mTask = Task;
                mScreenTask[currIndex].IndexInScreen = numMadeVisible;
                mScreenTask[currIndex].Y = PointD;
            }

            //Draw Link
            currIndex = -1;
            // Second pass: collapsed or hidden-bar tasks draw no links, and their successors are
            // checked the same way below.
            foreach (Task Task in AllTasks)
            {
                currIndex++;
                if (mCollapsed[currIndex].Level != 0 || ((bool)Task.HideBar))
                {
                    continue;
                }
                if (!Task.LinkColor.ContainsKey(mView.Name))
                {
                    Task.SetLinksColor(mFile, mView.Name);
                }
                if (Task.UniqueIDSuccessors != null)
                {
                    // Records for the predecessor (this task) and the successor are read for each
                    // relation.
                    LinksStructure currentStructure = mScreenTask[currIndex];
                    int ScreenRow = currentStructure.IndexInScreen;
                    foreach (MPPRelation Rel in Task.UniqueIDSuccessors)
                    {
                        Task t = Rel.RelTask;
                        // A relation gets a fresh hit path from the shared factory only when it
                        // has none; later draws add to the existing path.
                        if (Rel.RelRegion == null)
                        {
                            Rel.RelRegion = DrawShape.ScreenGantt.CreateGraphicsPath?.Invoke();
                        }

                        // Both ends need a link colour for this view.
                        if (!t.LinkColor.ContainsKey(mView.Name) || !Task.LinkColor.ContainsKey(mView.Name))
                        {
                            continue;
                        }
                        int otherIndex = -1;
                        // Successors outside the list are skipped.
                        if (!mapTaskToIndex.TryGetValue(t, out otherIndex) || otherIndex < 0)
                        {
                            continue;
                        }
                        if (mCollapsed[otherIndex].Level != 0 || ((bool)t.HideBar))
                        {
                            continue;
                        }
                        LinksStructure otherStructure = mScreenTask[otherIndex];
                        int otherScreenRow = otherStructure.IndexInScreen;
                        // A link is skipped when both ends are above the first visible row or both
                        // are below the last.
                        if (currIndex < mFirstTask && otherIndex < mFirstTask)
                        {
                            continue;
                        }
                        if (currIndex > mLastTask && otherIndex > mLastTask)
                        {
                            continue;
                        }

                        float yStart = mPoint.Y + currentStructure.Y;
                        float yScreenRow = otherScreenRow;
                        float yFinish = mPoint.Y + otherStructure.Y;
                        int mStartVisible = 0;
                        int mMiddle = 0;
                        int mEndVisible = 0;
                        int mStartSummary = 0;
                        int mEndSummary = 0;
                        // The shape metrics count how many stub lengths the link end sits beyond
                        // the bar's start, finish or middle, for both predecessor and successor.
                        lColor = ConvertMPP.Color(Task.LinkColor[mView.Name]);
                        mStartVisible = Task.Metrics.ShapeStart[mView.Name];
                        mEndVisible = Task.Metrics.ShapeFinish[mView.Name];
                        mMiddle = Task.Metrics.ShapeMiddle[mView.Name];

                        mStartSummary = t.Metrics.ShapeStart[mView.Name];
                        mEndSummary = t.Metrics.ShapeFinish[mView.Name];
                        int mMidSummary = t.Metrics.ShapeMiddle[mView.Name];

                        // dStart/dEnd are the predecessor's start and finish x, dMiddle/mMiddle2
                        // the successor's; for example 2 days at step 20 gives 40.
                        dStart = (float)((Task.Start.Ticks - mSDate.Ticks) / 8.64E+11 * mNgt);
                        dEnd = (float)((Task.Finish.Ticks - mSDate.Ticks) / 8.64E+11 * mNgt);
                        dMiddle = (float)((t.Start.Ticks - mSDate.Ticks) / 8.64E+11 * mNgt);
                        float mMiddle2 = (float)((t.Finish.Ticks - mSDate.Ticks) / 8.64E+11 * mNgt);


                        // With round bars on hour-or-finer units, link ends snap to the unit grid,
                        // PointD being the smaller of step and unit size. Ends at the default
                        // start time floor to a gridline and ends at the default end time ceil to
                        // one; for example dEnd 45 with PointD 20 ceils to 60. Zero-length bars
                        // and milestones collapse to a single snapped x.
                        if (mView.GLayout.RoundBars && mTimescale.BottomTier.Units >= TimescaleUnits.HOURS)
                        {
                            PointD = Math.Min(mNgt, GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, ZoomX));
                            if (dStart == dEnd || Task.Milestone)
                            {
                                if (Task.Start.Date.Hour == mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour
                                    && Task.Start.Date.Minute == mFile.DateTimeSettings.DefaultStartTimeAsDate.Minute)
                                {
                                    dStart = (int)(dStart / PointD) * PointD;
                                    dEnd = dStart;
                                }
                                else
                                {
                                    dEnd = (int)(dEnd / PointD) + (((int)(dEnd / PointD) == dEnd / PointD) ? (0) : (1));
                                    dEnd *= PointD;
                                    dStart = dEnd;
                                }
                            }
                            else
                            {
                                if (Task.Finish.Date.Hour == mFile.DateTimeSettings.DefaultEndTimeAsDate.Hour
                                    && Task.Finish.Date.Minute == mFile.DateTimeSettings.DefaultEndTimeAsDate.Minute)
                                {
                                    dEnd = ((int)(dEnd / PointD) + (((int)(dEnd / PointD) == dEnd / PointD) ? (0) : (1))) * PointD;
                                }
                                if (Task.Start.Date.Hour == mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour
                                    && Task.Start.Date.Minute == mFile.DateTimeSettings.DefaultStartTimeAsDate.Minute)
                                {
                                    dStart = (int)(dStart / PointD) * PointD;
                                }
                            }
                            if (dMiddle == mMiddle2 || t.Milestone)
                            {
                                if (t.Start.Date.Hour == mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour
                                    && t.Start.Date.Minute == mFile.DateTimeSettings.DefaultStartTimeAsDate.Minute)
                                {
                                    dMiddle = (int)(dMiddle / PointD) * PointD;
                                    mMiddle2 = dMiddle;
                                }
                                else
                                {
                                    mMiddle2 = (int)(mMiddle2 / PointD) +
                                        (((int)(mMiddle2 / PointD) == mMiddle2 / PointD) ? (0) : (1));
                                    mMiddle2 *= PointD;
                                    dMiddle = mMiddle2;
                                }
                            }
                            else
                            {
                                if (t.Finish.Date.Hour == mFile.DateTimeSettings.DefaultEndTimeAsDate.Hour
                                    && t.Finish.Date.Minute == mFile.DateTimeSettings.DefaultEndTimeAsDate.Minute)
                                {
                                    mMiddle2 = ((int)(mMiddle2 / PointD) + (((int)(mMiddle2 / PointD) == mMiddle2 / PointD) ? (0) : (1))) * PointD;
                                }
                                if (t.Start.Date.Hour == mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour
                                    && t.Start.Date.Minute == mFile.DateTimeSettings.DefaultStartTimeAsDate.Minute)
                                {
                                    dMiddle = (int)(dMiddle / PointD) * PointD;
                                }
                            }

                        }
                        // When the predecessor has neither a middle nor a finish shape, its finish
                        // is set one stub length past its start.
                        if (mMiddle == 0 && mEndVisible == 0)
                        {
                            dEnd = dStart + 1 * lineLength;
                        }//for milestones and zero duration tasks
                        if (mMidSummary == 0 && mEndSummary == 0)
                        {
                            mMiddle2 = dMiddle + 1 * lineLength;
                        }
                        // Start ends move left and finish ends move right by their shape counts
                        // times the stub length.
                        dStart += mStartVisible * lineLength * -1;
                        dEnd += mEndVisible * lineLength;
                        dMiddle += mStartSummary * lineLength * -1;
                        mMiddle2 += mEndSummary * lineLength;
                        // Positions are shifted onto the drawing origin only after all unit
                        // arithmetic.
                        dStart += mPoint.X;
                        dEnd += mPoint.X;
                        dMiddle += mPoint.X;
                        mMiddle2 += mPoint.X;
                        GraphicsPath Path = (GraphicsPath)Rel.RelRegion;
                        switch (Rel.Type)
                        {
                            // Finish-to-finish: right from the predecessor finish to one arrow
                            // length past the later finish, down or up to the successor's row,
                            // then left with the arrowhead pointing at the successor finish. For
                            // example finishes at 100 and 140 with arrow 10 put the turn at 150.
                            // Horizontal pieces are drawn only for on-screen ends; the vertical is
                            // always drawn and left to clipping.
                            case RelationEnum.FinishFinish:
                                yStart += mRowHeight / 2;
                                PointD = mMiddle2 > dEnd ? mMiddle2 : dEnd;
                                x2 = PointD + arrowLenth;
                                if (ScreenRow >= 0 && yStart <= VisibleHeightPixels + mPoint.Y)
                                {
                                    Path.AddLine(dEnd, yStart, x2, yStart);
                                    g.DrawLine(new Pen(lColor, ZoomY), dEnd, yStart, x2, yStart);
                                }
                                y2 = yFinish + mRowHeight / 2;
                                Path.AddLine(x2, yStart, x2, y2);
                                g.DrawLine(new Pen(lColor, ZoomY), x2, yStart, x2, y2);
                                if (yScreenRow >= 0 && yFinish <= VisibleHeightPixels + mPoint.Y)
                                {
                                    Path.AddLine(x2, y2, x2 - arrowLenth, y2);
                                    g.DrawLine(new Pen(lColor, ZoomY), x2, y2, x2 - arrowLenth, y2);
                                    // Arrowhead tip at x2 - arrowLenth, with its base
                                    // lrArrowHeight to the right and lrArrowWidth tall.
                                    p[0].X = x2 - arrowLenth + lrArrowHeight;
                                    p[0].Y = y2 - lrArrowWidth / 2;
                                    p[1].X = x2 - arrowLenth + lrArrowHeight;
                                    p[1].Y = y2 + lrArrowWidth / 2;
                                    p[2].X = x2 - arrowLenth;
                                    p[2].Y = y2;
                                    Path.AddPolygon(p);
                                    g.FillPolygon(new SolidBrush(lColor), p);
                                }
                                break;
                            // Finish-to-start with straight links draws a plain elbow when the
                            // successor starts more than two stubs right of the predecessor
                            // finish; for example finish 100, start 150 and stub 6 give 50 > 12.
                            // Otherwise it jogs half a row toward the successor before coming
                            // back.
                            case RelationEnum.FinishStart:
                                if (mView.GLayout.LinkType == LinkTypeEnum.STRAIGHT)
                                {
                                    if (dMiddle - dEnd > lineLength * 2)
                                    {
                                        yStart += mRowHeight / 2;
                                        PointD = dMiddle > dEnd ? dMiddle : dEnd;
                                        // Since dMiddle exceeds dEnd on this route, x2 is one
                                        // arrow length left of the successor start.
                                        x2 = PointD - arrowLenth;
                                        if (ScreenRow >= 0 && yStart <= VisibleHeightPixels + mPoint.Y)
                                        {
                                            g.DrawLine(new Pen(lColor, ZoomY), dEnd, yStart, x2, yStart);
                                        }
                                        g.DrawLine(new Pen(lColor, ZoomY), dMiddle - arrowLenth, yStart, dMiddle - arrowLenth, yFinish + mRowHeight / 2);
                                        if (yScreenRow >= 0 && yFinish <= VisibleHeightPixels + mPoint.Y)
                                        {
                                            g.DrawLine(new Pen(lColor, ZoomY), dMiddle - arrowLenth, yFinish + mRowHeight / 2, dMiddle, yFinish + mRowHeight / 2);
                                            x2 = dMiddle;
                                            y2 = yFinish + mRowHeight / 2;
                                            p[0].X = x2 - lrArrowHeight;
                                            p[0].Y = y2 - lrArrowWidth / 2;
                                            p[1].X = x2 - lrArrowHeight;
                                            p[1].Y = y2 + lrArrowWidth / 2;
                                            p[2].X = x2;
                                            p[2].Y = y2;
                                            g.FillPolygon(new SolidBrush(lColor), p);
                                        }
                                    }
                                    else
                                    {
                                        yStart += mRowHeight / 2;
                                        PointD = dMiddle > dEnd ? dMiddle : dEnd;
                                        // The jog turns half an arrow past the later of the two x
                                        // values.
                                        x2 = PointD + arrowLenth / 2;
                                        if (ScreenRow >= 0 && yStart <= VisibleHeightPixels + mPoint.Y)
                                        {
                                            g.DrawLine(new Pen(lColor, ZoomY), dEnd, yStart, x2, yStart);
                                        }
                                        // The jog direction is down when the successor lies lower
                                        // on screen and up otherwise.
                                        int direction = ScreenRow < yScreenRow ? 1 : -1;
                                        if (ScreenRow >= 0 && yStart <= VisibleHeightPixels + mPoint.Y)
                                        {
                                            g.DrawLine(new Pen(lColor, ZoomY), x2, yStart, x2, yStart + mRowHeight / 2 * direction);
                                            yStart = yStart + mRowHeight / 2 * direction;
                                            g.DrawLine(new Pen(lColor, ZoomY), dMiddle - arrowLenth, yStart, x2, yStart);
                                        }
                                        g.DrawLine(new Pen(lColor), dMiddle - arrowLenth, yStart, dMiddle - arrowLenth, yFinish + mRowHeight / 2);
                                        if (yScreenRow >= 0 && yFinish <= VisibleHeightPixels + mPoint.Y)
                                        {
                                            g.DrawLine(new Pen(lColor, ZoomY), dMiddle - arrowLenth, yFinish + mRowHeight / 2, dMiddle, yFinish + mRowHeight / 2);
                                            x2 = dMiddle;
                                            y2 = yFinish + mRowHeight / 2;
                                            p[0].X = x2 - lrArrowHeight;
                                            p[0].Y = y2 - lrArrowWidth / 2;
                                            p[1].X = x2 - lrArrowHeight;
                                            p[1].Y = y2 + lrArrowWidth / 2;
                                            p[2].X = x2;
                                            p[2].Y = y2;
                                            g.FillPolygon(new SolidBrush(lColor), p);
                                        }
                                    }
                                }
                                else
                                {
                                    // The default link style turns half an arrow past the later x
                                    // and drops straight onto the successor when it starts no more
                                    // than two stubs left of the predecessor finish, otherwise it
                                    // jogs like the straight style. For example finish 100, start
                                    // 95 and stub 6 give -5 > -12, so it drops straight.
                                    yStart += mRowHeight / 2;
                                    PointD = dMiddle > dEnd ? dMiddle : dEnd;
                                    x2 = PointD + arrowLenth / 2;
                                    if (ScreenRow >= 0 && yStart <= VisibleHeightPixels + mPoint.Y)
                                    {
                                        Path.AddLine(dEnd, yStart, x2, yStart);
                                        g.DrawLine(new Pen(lColor, ZoomY), dEnd, yStart, x2, yStart);
                                    }
                                    if (dMiddle - dEnd > lineLength * -2)
                                    {
                                        // The drop ends at the successor's top edge when going
                                        // down and at its bottom edge when going up.
                                        y2 = ScreenRow < yScreenRow ? yFinish : yFinish + mRowHeight;
                                        g.DrawLine(new Pen(lColor, ZoomY), x2, yStart, x2, y2);
                                        if (yScreenRow >= 0 && yFinish <= VisibleHeightPixels + mPoint.Y)
                                        {
                                            int direction = ScreenRow < yScreenRow ? 1 : -1;
                                            int shift = ScreenRow < yScreenRow ? 0 : -1;
                                            // A vertical arrowhead: at 100% its tip lies 2 pixels
                                            // past y2 and its base 4 pixels before y2 in the
                                            // travel direction, shifted up one pixel when pointing
                                            // up.
                                            p[0].X = x2 - lrArrowWidth / 2;
                                            p[0].Y = y2 + (lrArrowPoint - lrArrowHeight) * direction + shift;
                                            p[1].X = x2 + lrArrowWidth / 2;
                                            p[1].Y = y2 + (lrArrowPoint - lrArrowHeight) * direction + shift;
                                            p[2].X = x2;
                                            p[2].Y = y2 + lrArrowPoint * direction + shift;
                                            Path.AddPolygon(p);
                                            g.FillPolygon(new SolidBrush(lColor), p);
                                        }
                                    }
                                    else
                                    {
                                        int direction = ScreenRow < yScreenRow ? 1 : -1;
                                        if (ScreenRow >= 0 && yStart <= VisibleHeightPixels + mPoint.Y)
                                        {
                                            Path.AddLine(x2, yStart, x2, yStart + mRowHeight / 2 * direction);
                                            g.DrawLine(new Pen(lColor, ZoomY), x2, yStart, x2, yStart + mRowHeight / 2 * direction);
                                            yStart = yStart + mRowHeight / 2 * direction;
                                            Path.AddLine(dMiddle - arrowLenth, yStart, x2, yStart);
                                            g.DrawLine(new Pen(lColor, ZoomY), dMiddle - arrowLenth, yStart, x2, yStart);
                                        }
                                        Path.AddLine(dMiddle - arrowLenth, yStart, dMiddle - arrowLenth, yFinish + mRowHeight / 2);
                                        g.DrawLine(new Pen(lColor, ZoomY), dMiddle - arrowLenth, yStart, dMiddle - arrowLenth, yFinish + mRowHeight / 2);
                                        if (yScreenRow >= 0 && yFinish <= VisibleHeightPixels + mPoint.Y)
                                        {
                                            Path.AddLine(dMiddle - arrowLenth, yFinish + mRowHeight / 2, dMiddle, yFinish + mRowHeight / 2);
                                            g.DrawLine(new Pen(lColor, ZoomY), dMiddle - arrowLenth, yFinish + mRowHeight / 2, dMiddle, yFinish + mRowHeight / 2);
                                            x2 = dMiddle;
                                            y2 = yFinish + mRowHeight / 2;
                                            p[0].X = x2 - lrArrowHeight;
                                            p[0].Y = y2 - lrArrowWidth / 2;
                                            p[1].X = x2 - lrArrowHeight;
                                            p[1].Y = y2 + lrArrowWidth / 2;
                                            p[2].X = x2;
                                            p[2].Y = y2;
                                            Path.AddPolygon(p);
                                            g.FillPolygon(new SolidBrush(lColor), p);
                                        }
                                    }
                                }
                                break;
                            // Start-to-finish: left from the predecessor start by one arrow, half
                            // a row toward the successor, right to one arrow past the successor
                            // finish, vertical to its row, then left into its finish with the
                            // arrowhead.
                            case RelationEnum.StartFinish:
                                yStart += mRowHeight / 2;
                                x2 = dStart - arrowLenth;
                                if (ScreenRow >= 0 && yStart <= VisibleHeightPixels + mPoint.Y)
                                {
                                    Path.AddLine(dStart, yStart, x2, yStart);
                                    g.DrawLine(new Pen(lColor, ZoomY), dStart, yStart, x2, yStart);
                                    float yTurn = ScreenRow < yScreenRow ? yStart + mRowHeight / 2 : yStart - mRowHeight / 2;
                                    Path.AddLine(x2, yStart, x2, yTurn);
                                    g.DrawLine(new Pen(lColor, ZoomY), x2, yStart, x2, yTurn);
                                    Path.AddLine(x2, yTurn, mMiddle2 + arrowLenth, yTurn);
                                    g.DrawLine(new Pen(lColor, ZoomY), x2, yTurn, mMiddle2 + arrowLenth, yTurn);
                                }
                                // The turn y is applied even when the first segments were off
                                // screen, so the vertical still starts at the turn.
                                yStart = ScreenRow < yScreenRow ? yStart + mRowHeight / 2 : yStart - mRowHeight / 2;
                                x2 = mMiddle2 + arrowLenth;
                                y2 = yFinish + mRowHeight / 2;
                                Path.AddLine(x2, yStart, x2, y2);
                                g.DrawLine(new Pen(lColor, ZoomY), x2, yStart, x2, y2);
                                if (yScreenRow >= 0 && yFinish <= VisibleHeightPixels + mPoint.Y)
                                {
                                    Path.AddLine(x2, y2, x2 - arrowLenth, y2);
                                    g.DrawLine(new Pen(lColor, ZoomY), x2, y2, x2 - arrowLenth, y2);
                                    p[0].X = x2 - arrowLenth + lrArrowHeight;
                                    p[0].Y = y2 - lrArrowWidth / 2;
                                    p[1].X = x2 - arrowLenth + lrArrowHeight;
                                    p[1].Y = y2 + lrArrowWidth / 2;
                                    p[2].X = x2 - arrowLenth;
                                    p[2].Y = y2;
                                    Path.AddPolygon(p);
                                    g.FillPolygon(new SolidBrush(lColor), p);
                                }
                                break;
                            // Start-to-start: left to one arrow before the earlier start, vertical
                            // to the successor row, then right into the successor start with the
                            // arrowhead pointing right.
                            case RelationEnum.StartStart:
                                yStart += mRowHeight / 2;
                                PointD = dMiddle < dStart ? dMiddle : dStart;
                                x2 = PointD - arrowLenth;
                                if (ScreenRow >= 0 && yStart <= VisibleHeightPixels + mPoint.Y)
                                {
                                    Path.AddLine(dStart, yStart, x2, yStart);
                                    g.DrawLine(new Pen(lColor, ZoomY), dStart, yStart, x2, yStart);
                                }
                                y2 = yFinish + mRowHeight / 2;
                                Path.AddLine(x2, yStart, x2, y2);
                                g.DrawLine(new Pen(lColor, ZoomY), x2, yStart, x2, y2);
                                if (yScreenRow >= 0 && yFinish <= VisibleHeightPixels + mPoint.Y)
                                {
                                    Path.AddLine(x2, y2, dMiddle, y2);
                                    g.DrawLine(new Pen(lColor, ZoomY), x2, y2, dMiddle, y2);
                                    x2 = dMiddle - arrowLenth;
                                    p[0].X = x2 + arrowLenth - lrArrowHeight;
                                    p[0].Y = y2 - lrArrowWidth / 2;
                                    p[1].X = x2 + arrowLenth - lrArrowHeight;
                                    p[1].Y = y2 + lrArrowWidth / 2;
                                    p[2].X = x2 + arrowLenth;
                                    p[2].Y = y2;
                                    Path.AddPolygon(p);
                                    g.FillPolygon(new SolidBrush(lColor), p);
                                }
                                break;
                        }
                        // Every relation that passed the skip checks is listed, even if its ends
                        // were off screen or its type drew nothing.
                        allRelations.Add(Rel);
                    }
                }
            }
        }
        /// <summary>
        /// Calls the helper procedure to draw user defined drawings.
        /// </summary>
        /// <param name="g">Graphics context to draw in.</param>
        /// <param name="startPoint">X,Y coordinates of starting point.</param>
        /// <param name="size">The size of the drawing area.</param>
        /// <param name="Zoom">Zoom percentages for X and Y.</param>
        /// <param name="start">Start of the time line.</param>
        /// <param name="startTask">Index of the first visible task.</param>
        /// <param name="inFront">Helps determine if the drawings should be shown in front of the gantt or behind.</param>
        private void DrawDrawings(Graphics g, PointF startPoint, SizeF size, Point Zoom, DateTime start, int startTask, int inFront)
        {

            // Paints the view's user drawings whose ZOrder equals inFront (Draw passes 0 before
            // the bars and 1 after). Timescale-attached drawings are placed by date and a
            // scroll-adjusted vertical position; task-attached drawings follow their task's last
            // drawn bar.
            if (mView.Drawings == null)
            {
                return;
            }
            // Step at the current horizontal zoom, used to turn a drawing's date into pixels.
            float mUnitSize = GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count,
                (mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units) && (mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count), Zoom.X);

            foreach (Drawing Draw in mView.Drawings)
            {
                if (inFront == Draw.ZOrder)
                {
                    if (Draw.AttachedToTimescale)
                    {
                        PointF p = new PointF(0, 0);
                        // Days from the body start to the drawing's date times the step,
                        // truncated; for example 3 days at step 20 give 60.
                        p.X = startPoint.X + (int)(((Draw.Pos_Date_Tml.Ticks - start.Ticks) / 8.64E+11f - 0) * mUnitSize);
                        int mHeight = 0;
                        int Cnt = -1;
                        // Sums the heights of the expanded items before the first visible row,
                        // stopping at the first entry whose Index reaches startTask, so the
                        // drawing scrolls with the rows.
                        foreach (Task Task in AllTasks)
                        {
                            Cnt++;
                            if (mCollapsed[Cnt].Index >= startTask)
                            {
                                break;
                            }
                            if (mCollapsed[Cnt].Level == 0)
                            {
                                int rowHeight = Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);
                                int tr = 0;
                                int rows = mView.BarRows;
                                for (int i = 0; i < mView.BarRows; i++)
                                {
                                    rows += mView.TextTop[i] + mView.TextBottom[i];
                                }
                                if (Task.Styles.Contains(mView.Name))
                                {
                                    tr = (int)((Format)Task.Styles[mView.Name]).Rows;
                                }
                                int mMyRows2 = tr == 0 ? Math.Max(rows, mView.Table.RowHeight) : Math.Max(rows, tr);
                                // For example three one-row items at height 18 and 100% give 54,
                                // so a stored offset of 100 lands at 46 below the start point.
                                mHeight += mMyRows2 * rowHeight * Zoom.Y / 100;
                            }
                        }
                        p.Y = startPoint.Y + Draw.Pos_V_Tml - mHeight;
                        DrawDrawing.Draw(Draw, g, p, Zoom);
                    }
                    else
                    {
                        // Task-attached drawings look up their task by ID; an ID that finds no
                        // task draws nothing.
                        Task Task = (Task)mFile.TasksIDs[Draw.Pos_ID_Task];
                        if (Task != null)
                        {
                            PointF p = new PointF(0, 0);
                            p.X = Task.DrawOffset.X;
                            p.Y = Task.DrawOffset.Y;
                            // Attachment point 1 anchors at the bar start; any other value anchors
                            // at the bar finish.
                            if (Draw.AttachmentPoint == 1)
                            {
                                p.X += Task.DrawStart;
                            }
                            else
                            {
                                p.X += Task.DrawFinish;
                            }
                            p.X += Draw.Pos_H_Task + startPoint.X;
                            p.Y += Draw.Pos_V_Task + startPoint.Y;
                            // All-zero geometry means the task was not drawn in the last pass, so
                            // the drawing is skipped.
                            if ((Task.DrawFinish != 0 || Task.DrawOffset.X != 0 || Task.DrawOffset.Y != 0 || Task.DrawStart != 0))
                            {
                                DrawDrawing.Draw(Draw, g, p, Zoom);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The index of task with appropriate collapsed property.
        /// </summary>
        /// <param name="index">Task index in collapsed.</param>
        /// <returns>Task index or -1 if something wrong.</returns>
        public int RealIndexForCollapsedWithIndexField(int index)
        {
            // Linear search that returns the first list position with the given visible Index.
            // Hidden rows share the Index of the visible row above them, so that visible row is
            // found first; for example Levels [0,1,1,0] give Index [0,0,0,1], and 1 maps to 3.
            int i = -1;
            foreach (Collaps c in mCollapsed)
            {
                i++;
                if (c.Index == index)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Sets the number of rows of the task at the given index for the current view.
        /// </summary>
        /// <param name="RowRealIndex">Index of the task in the task list.</param>
        /// <param name="NewNumberOfRows">The new number of rows.</param>
        public void NumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows)
        {
            // Stores a per-task sub-row count for this view, which every drawing pass and the hit
            // test read as the task's row override. Only task lists are affected; a size mismatch
            // or an out-of-range index throws.
            if (!taskItems)
            {
                return;
            }
            if (AllTasks.Count != mCollapsed.Length)
            {
                throw new Exception("Gantt.NumberOfRowsForRowChanged: AllTasks.Count - mCollapsed.Length = " + (AllTasks.Count - mCollapsed.Length));
            }
            if (RowRealIndex < 0 || RowRealIndex >= mCollapsed.Length)
            {
                throw new Exception("Gantt.NumberOfRowsForRowChanged: RowRealIndex=" + RowRealIndex + "  mCollapsed.Length=" + mCollapsed.Length);
            }
            int i = RowRealIndex;
            if (i < 0 || i >= AllTasks.Count)
            {
                throw new Exception("Gantt.NumberOfRowsForRowChanged: index=" + i + "  mCollapsed.Length=" + mCollapsed.Length);
            }
            // An existing Format is updated in place; otherwise a new one holding only the row
            // count is added under the view name.
            Task task = (Task)AllTasks[i];
            if (task.Styles.Contains(ViewName))
            {
                ((Format)task.Styles[mView.Name]).Rows = NewNumberOfRows;
            }
            else
            {
                Format newFmt = new Format();
                newFmt.Rows = NewNumberOfRows;
                task.Styles[ViewName] = newFmt;
            }
        }
        /// <summary>
        /// This method expands a collapsed summary row, showing its child rows again.
        /// </summary>
        /// <param name="index">The index of the task to expand in the current view.</param>
        /// <param name="count">The number of child rows to show.</param>
        public void Expand(int index, int count)
        {
            // Decrements the Level of the count rows after index, so a row becomes visible only
            // when no collapsed ancestor remains. It then renumbers the visible Index of every row
            // from mDStart. Exceptions such as an out-of-range index are discarded, keeping any
            // Level changes already made.
            try
            {
                for (int i = 1; i <= count; i++)
                {
                    // The hidden project summary is skipped by the mDStart offset; for example
                    // mDStart 1, index 2 and count 2 touch entries 4 and 5.
                    mCollapsed[index + mDStart + i].Level--;
                }
                int j = -1;
                // Visible rows get consecutive indexes, and hidden rows repeat the last one (or -1
                // before any); entries below mDStart keep their Init values.
                for (int i = mDStart; i < mCollapsed.Length; i++)
                {
                    if (mCollapsed[i].Level == 0)
                    {
                        j++;
                    }
                    mCollapsed[i].Index = j;
                }

                // j is the last visible index, so the count is one more.
                mVisibleCount = j + 1;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method collapses a summary row, hiding its child rows.
        /// </summary>
        /// <param name="index">The index of the current task to collapse.</param>
        /// <param name="count">How many tasks to hide.</param>
        public void Collapse(int index, int count)
        {
            // Mirror of Expand: the Level of each of the count rows after index goes up by one, so
            // nested collapses stack. For example a child collapsed inside a collapsed parent
            // leaves its rows at Level 2, and expanding the parent alone returns them only to 1.
            // Exceptions are discarded in the same way.
            try
            {
                for (int i = 1; i <= count; i++)
                {
                    mCollapsed[index + mDStart + i].Level++;
                }
                int j = -1;

                // Renumbering is the same as in Expand, so the two calls can be made in any order.
                for (int i = mDStart; i < mCollapsed.Length; i++)
                {
                    if (mCollapsed[i].Level == 0)
                    {
                        j++;
                    }
                    mCollapsed[i].Index = j;
                }

                mVisibleCount = j + 1;
            }
            catch (Exception)
            {
            }
        }

        #region IDisposable Members
        /// <summary>
        /// This method releases the mCollapsed object so its memory can be reclaimed.
        /// </summary>
        public void Dispose()
        {
            // Only the collapse map is released; the view, file and item list references stay, and
            // drawing or collapsing afterwards fails inside their exception handlers.
            mCollapsed = null;
        }

        #endregion
    }//End of Gantt class
}//End of namespace
