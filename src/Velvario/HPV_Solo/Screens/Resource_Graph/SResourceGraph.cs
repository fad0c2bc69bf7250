using Velvario.HPV_Solo.Screens.Print;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;
using AlveTra;
using System;
using PrintUtility = AlveTra.PrintUtility;
using PseudoDrawing = AlveTra.PseudoDrawing;
using PseudoInteractions = AlveTra.PseudoInteractions;
using ScrollEventType = Velvario.HPV_Solo.Screens.Task_Usage.ScrollEventType;

namespace Velvario.HPV_Solo.Screens.Resource_Graph
{
    /// <summary>
    /// A control that shows the resource graph.
    /// </summary>
    public class SResourceGraph : AlveTra.Screens.ScreenControl, IDisposable, IPrintable
    {
        #region class members

        /// <summary>
        /// An integer between 0 and 7 showing pattern of Bin crosshatch used in filling each column in bar chart.
        /// </summary>
        private int Pattern = 0;

        /// <summary>
        /// Set by Fill and null until then; used for page-setup dates and the earliest start.
        /// </summary>
        private MPPFile mppFile;

        /// <summary>
        /// A class that deals with the resource graph
        /// </summary>
        public ResGraph resGraph;

        /// <summary>
        /// The left panel, the one with resource names in the resource graph
        /// </summary>
        public AlveTra.PseudoInteractions.Panel panelLeft;

        /// <summary>
        /// The object that deals with horizontal scrolling for the left resource name panel
        /// </summary>
        public AlveTra.PseudoInteractions.HScrollBarAdv hScrollBarLeft;

        /// <summary>
        /// The right panel, the one with numbers and bins in it
        /// </summary>
        public AlveTra.PseudoInteractions.Panel panelRight;

        /// <summary>
        /// The object that deals with horizontal scrolling for the right resource name panel
        /// </summary>
        public AlveTra.PseudoInteractions.HScrollBarAdv hScrollBarRight;

        /// <summary>
        /// The actual control that does the painting on the left
        /// </summary>
        public ResourceGraphControlLeft controlLeft;

        /// <summary>
        /// The actual control that does the painting on the right
        /// </summary>
        public ResourceGraphControlRight controlRight;

        private AlveTra.PseudoInteractions.Splitter splitter;

        /// <summary>
        /// A delegate showing the zoom dialog
        /// </summary>
        public Func<Unit, int, double, double> ShowZoomDialog;

        /// <summary>
        /// A delegate launched on timescale change
        /// </summary>
        public Action ShowResourceGraphTimescale;

        /// <summary>
        /// A delegate launched when the left scrollbar was changed
        /// </summary>
        public Action<int> LeftScrollWasChanged;

        /// <summary>
        /// A delegate launched when the right scrollbar was changed
        /// </summary>
        public Action<int> RightScrollWasChanged;

        /// <summary>
        /// A delegate for the Resource Information dialog
        /// </summary>
        public Action<Resource> ShowResourceInformation;

        /// <summary>
        /// A delegate for the Resource Notes dialog
        /// </summary>
        public Action<Resource> ShowResourceNotes;

        /// <summary>
        /// Null until ResourceGraphPrintComputations is first read.
        /// </summary>
        private ResourceGraphPrintComputations _ResourceGraphPrintComputations;

        #endregion class members

        #region constructor / destructor

        /// <summary>
        /// Creates a new control
        /// </summary>
        public SResourceGraph() : base()
        {
            //call the designer generated method
            InitializeComponent();
        }

        #endregion constructor / destructor

        #region method InitializeComponent

        /// <summary>
        /// Auto generated fail-safe implementation
        /// </summary>
        private void InitializeComponent()
        {
            // panelLeft
            this.panelLeft = new PseudoInteractions.Panel();
            this.panelLeft.Location = new PseudoDrawing.Point(0, 0);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new PseudoDrawing.Size(214, 352);
            this.controlLeft = new Resource_Graph.ResourceGraphControlLeft();
            this.controlLeft.Location = new PseudoDrawing.Point(0, 0);
            this.controlLeft.Size = new PseudoDrawing.Size(210, 332);
            this.hScrollBarLeft = new AlveTra.PseudoInteractions.HScrollBarAdv();
            this.hScrollBarLeft.Location = new PseudoDrawing.Point(0, 332);
            this.hScrollBarLeft.Name = "hScrollBarLeft";
            this.hScrollBarLeft.Size = new PseudoDrawing.Size(210, 16);
            this.hScrollBarLeft.SmallChange = 1;
            this.hScrollBarLeft.LargeChange = 1;
            this.hScrollBarLeft.Scroll += new AlveTra.PseudoInteractions.ScrollEventHandler(this.hScrollBarLeft_Scroll);
            this.hScrollBarLeft.ValueChanged += new EventHandler(this.hScrollBarLeft_ValueChanged);
            // splitter
            this.splitter = new AlveTra.PseudoInteractions.Splitter();
            this.splitter.Location = new PseudoDrawing.Point(214, 0);
            this.splitter.Name = "splitter";
            this.splitter.Size = new PseudoDrawing.Size(3, 352);
            this.splitter.SplitterMoved += new AlveTra.PseudoInteractions.SplitterEventHandler(this.splitter_SplitterMoved);
            // panelRight
            this.panelRight = new AlveTra.PseudoInteractions.Panel();
            this.panelRight.Location = new PseudoDrawing.Point(217, 0);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new PseudoDrawing.Size(127, 352);
            this.controlRight = new Resource_Graph.ResourceGraphControlRight();
            this.controlRight.Location = new PseudoDrawing.Point(0, 0);
            this.controlRight.Size = new PseudoDrawing.Size(123, 332);
            this.hScrollBarRight = new PseudoInteractions.HScrollBarAdv();
            this.hScrollBarRight.Location = new PseudoDrawing.Point(0, 332);
            this.hScrollBarRight.Name = "hScrollBarRight";
            this.hScrollBarRight.Size = new PseudoDrawing.Size(123, 16);
            this.hScrollBarRight.SmallChange = 1;
            this.hScrollBarRight.LargeChange = 1;
            this.hScrollBarRight.Scroll += new AlveTra.PseudoInteractions.ScrollEventHandler(this.hScrollBarRight_Scroll);
            // SResourceGraph
            this.Name = "SResourceGraph";
            this.Size = new PseudoDrawing.Size(344, 352);
        }

        #endregion method InitializeComponent

        #region method hScrollBarLeft_ValueChanged

        /// <summary>
        /// Changes the display offset of the bar scrollbar
        /// </summary>
        /// <param name="sender">originator of the event</param>
        /// <param name="e">the event data</param>
        public void hScrollBarLeft_ValueChanged(object sender, EventArgs e)
        {
            // Direct changes to Value are routed through the scroll path. Repeats of the same
            // value are dropped in BarLeftScrollHTo.
            this.hScrollBarLeft_Scroll(this.hScrollBarLeft, new PseudoInteractions.ScrollEventArgs(ScrollEventType.ThumbPosition, this.hScrollBarLeft.Value));
        }

        #endregion method hScrollBarLeft_ValueChanged

        #region method ProcessDialogKey

        /// <summary>
        /// Handles Left and Right for the resource bar, and Control+Left and Control+Right for the
        /// timescale bar, one step at a time.
        /// </summary>
        public bool ProcessDialogKey(AlveTra.PseudoInteractions.Keys keyData)
        {
            bool returnValue = true;

            switch (keyData)
            {
                case AlveTra.PseudoInteractions.Keys.Left:
                    if (this.hScrollBarLeft.Value > this.hScrollBarLeft.Minimum)
                    {
                        this.hScrollBarLeft.Value -= 1;
                        BarLeftScrollHTo(this.hScrollBarLeft.Value);
                    }
                    // The arrow combinations return false whether or not the bar moved; any other
                    // key returns true.
                    returnValue = false;
                    break;

                case AlveTra.PseudoInteractions.Keys.Right:
                    // With LargeChange 1 this limit equals Maximum.
                    if (this.hScrollBarLeft.Value < this.hScrollBarLeft.Maximum - this.hScrollBarLeft.LargeChange + 1)
                    {
                        this.hScrollBarLeft.Value += 1;
                        BarLeftScrollHTo(this.hScrollBarLeft.Value);
                    }
                    returnValue = false;
                    break;

                //for the right scrollbar
                case AlveTra.PseudoInteractions.Keys.Control | AlveTra.PseudoInteractions.Keys.Left:
                    if (this.hScrollBarRight.Value > this.hScrollBarRight.Minimum)
                    {
                        this.hScrollBarRight.Value -= 1;
                        // The scroll handler ignores its sender. It also syncs a split upper view
                        // and raises RightScrollWasChanged.
                        hScrollBarRight_Scroll(null, new PseudoInteractions.ScrollEventArgs(ScrollEventType.ThumbPosition, this.hScrollBarRight.Value));
                    }
                    returnValue = false;
                    break;

                case AlveTra.PseudoInteractions.Keys.Control | AlveTra.PseudoInteractions.Keys.Right:
                    if (this.hScrollBarRight.Value < this.hScrollBarRight.Maximum - this.hScrollBarRight.LargeChange + 1)
                    {
                        this.hScrollBarRight.Value += 1;
                        hScrollBarRight_Scroll(null, new PseudoInteractions.ScrollEventArgs(ScrollEventType.ThumbPosition, this.hScrollBarRight.Value));
                    }
                    returnValue = false;
                    break;
            }
            return returnValue;
        }

        #endregion method ProcessDialogKey

        #region method SetVisibleListItemsForLowerView

        /// <summary>
        /// A list of integers used for table row corrections when the Lower View control interlocks with a master control.
        /// </summary>
        public override void SetVisibleListItemsForLowerView(ArrayList visibleItems)
        {
            // The left bar is rebuilt for the new visible list, using the same range rule as Fill.
            this.resGraph.SetVisibleResources(visibleItems);
            this.hScrollBarLeft.Minimum = 0;
            if (resGraph.isEmpty)
                this.hScrollBarLeft.Maximum = this.hScrollBarLeft.LargeChange - 1;
            else
                this.hScrollBarLeft.Maximum = visibleItems.Count - 1 + (this.hScrollBarLeft.LargeChange - 1) - resGraph.resStart;
            // Value and hScrollLeft are reset together so the change check in BarLeftScrollHTo
            // stays aligned.
            this.hScrollBarLeft.Value = 0;
            this.resGraph.hScrollLeft = 0;
            this.resGraph.Generate(this.controlRight.panel.ClientSize.Width, this.controlRight.panel.ClientSize.Height, true);
            // invalidates both panels
            this.controlLeft.Invalidate(true);
            this.controlRight.Invalidate(true);
            this.Invalidate(true); // invalidates also the horizontal scrolling bars
        }

        #endregion method SetVisibleListItemsForLowerView

        #region method GetSelectedItems

        /// <summary>
        /// This function returns a list of items that are to be withdrawn from this control and be used by a master control in order to maintain a common list of selected items subject to calculations.
        /// </summary>
        public override ArrayList GetSelectedItems()
        {
            //the resource graph has single selection only
            return this.resGraph.selectedItems;
        }

        #endregion method GetSelectedItems

        #region method Fill

        /// <summary>
        /// Fills the control with data
        /// </summary>
        public override void Fill(MPPFile mFile, string ViewName)
        {
            // Without a file the control keeps its current state.
            if (mFile == null)
                return;

            //check resource values; need
            //to call before Fill so we get updates to the graph with new resource values
            mFile.reprocessResourceData();

            base.Fill(mFile, ViewName);

            // Filled is only set afterwards, so this block runs on the first fill only.
            if (!Filled && this.View.AdvancedPrintSettings != null)
            {
                PageSettings p = new PageSettings(((AdvancedPrintSettings)View.AdvancedPrintSettings).GetPrinterSettings());
                p.Landscape = true;
            }
            Filled = true;
            this.mppFile = mFile;

            // The graph is created once and reused on every later fill.
            if (this.resGraph == null)
                this.resGraph = new ResGraph(mFile, View, this);

            this.controlLeft.panel.resGraph = resGraph;
            this.controlRight.panel.resGraph = resGraph;
            //prepare for left painting
            this.hScrollBarLeft.Minimum = 0;
            // With no resources, Maximum is LargeChange - 1, so 0 is the only reachable value.
            if (resGraph.isEmpty)
                this.hScrollBarLeft.Maximum = this.hScrollBarLeft.LargeChange - 1;
            else
                this.hScrollBarLeft.Maximum = View.AllResources.Count - 1 + (this.hScrollBarLeft.LargeChange - 1) - resGraph.resStart;
            this.hScrollBarLeft.Value = 0;
            this.resGraph.hScrollLeft = 0;

            //prepare bottom part and generate it
            this.resGraph.hScroll = -2;
            this.resGraph.unit.ChangeDate(this.resGraph.hScroll);

            // A temporary wide range lets Value take -2 before Generate has produced the real step
            // count. Maximum is replaced below.
            this.hScrollBarRight.Minimum = -5;
            this.hScrollBarRight.Maximum = 100;
            this.hScrollBarRight.Value = this.resGraph.hScroll;

            this.resGraph.Generate(this.controlRight.panel.ClientSize.Width, this.controlRight.panel.ClientSize.Height, true);

            // The top reachable value equals GetHSteps. For example, 40 steps and LargeChange 1
            // give Maximum 40, so the thumb can reach 40.
            this.hScrollBarRight.Maximum = this.resGraph.GetHSteps(this.controlRight.panel.ClientSize.Width) + this.hScrollBarRight.LargeChange - 1;
            // invalidates both panels
            this.controlLeft.Invalidate(true);
            this.controlRight.Invalidate(true);

            this.SetOptions();

            // The graph is generated again once resourceList holds every resource of the view.
            this.resGraph.resourceList = View.AllResources;
            this.resGraph.Generate(this.controlRight.panel.ClientSize.Width, this.controlRight.panel.ClientSize.Height, true);

            this.Invalidate(true); // invalidates also the horizontal scrolling bars

            this.Focus();
        }

        #endregion method Fill

        #region methods ZoomIn

        /// <summary>
        /// Can the zoom in
        /// </summary>
        protected override bool ZoomInState()
        {
            return this.resGraph.zoom.IsLastIn();
        }

        /// <summary>
        /// Can zoom out
        /// </summary>
        protected override bool ZoomOutState()
        {
            return this.resGraph.zoom.IsLastOut();
        }

        /// <summary>
        /// Zooms in to the timescale
        /// </summary>
        public override void ZoomIn()
        {
            this.resGraph.zoom.Decrease();
            this.resGraph.hScroll = -2;
            // The start is rebuilt from the project's earliest start, with Kind Unspecified, and
            // then shifted by the same -2 held in hScroll.
            this.resGraph.unit.hDate = new DateTime(this.mppFile.EarliestStart.Ticks);
            this.resGraph.unit.ChangeDate(this.resGraph.hScroll);
            this.resGraph.Generate(this.controlRight.panel.ClientSize.Width, this.controlRight.panel.ClientSize.Height, false);
            this.hScrollBarRight.Maximum = this.resGraph.GetHSteps(this.controlRight.panel.ClientSize.Width) + this.hScrollBarRight.LargeChange - 1;
            this.controlRight.Invalidate(true);
            this.controlLeft.Invalidate(true);
        }

        /// <summary>
        /// Zooms out of the timescale
        /// </summary>
        public override void ZoomOut()
        {
            this.resGraph.zoom.Increase();
            this.resGraph.hScroll = -2;
            // Same rebasing as in ZoomIn.
            this.resGraph.unit.hDate = new DateTime(this.mppFile.EarliestStart.Ticks);
            this.resGraph.unit.ChangeDate(this.resGraph.hScroll);
            this.resGraph.Generate(this.controlRight.panel.ClientSize.Width, this.controlRight.panel.ClientSize.Height, false);
            this.hScrollBarRight.Maximum = this.resGraph.GetHSteps(this.controlRight.panel.ClientSize.Width) + this.hScrollBarRight.LargeChange - 1;
            this.controlRight.Invalidate(true);
            this.controlLeft.Invalidate(true);
        }

        #endregion methods ZoomIn

        #region method ShowZoom

        /// <summary>
        /// Shows the timescale options dialog
        /// </summary>
        public override void ShowZoom()
        {
            if (this.resGraph != null)
            {
                this.resGraph.zoom.viewSize = controlRight.panel.ClientSize.Width;
                this.resGraph.zoom.currentLevel = (this.ShowZoomDialog?.Invoke(this.resGraph.unit, this.resGraph.zoom.viewSize, this.resGraph.zoom.currentLevel)).Value;
                this.resGraph.hScroll = -2;
                this.resGraph.unit.hDate = new DateTime(this.mppFile.EarliestStart.Ticks);
                this.resGraph.unit.ChangeDate(this.resGraph.hScroll);
                // The value is clamped to the bar's current range, because Maximum is only
                // recomputed after Generate.
                this.hScrollBarRight.Value = Math.Min(Math.Max(this.resGraph.hScroll, this.hScrollBarRight.Minimum), this.hScrollBarRight.Maximum);
                this.resGraph.Generate(this.controlRight.panel.ClientSize.Width, this.controlRight.panel.ClientSize.Height, false);
                this.hScrollBarRight.Maximum = this.resGraph.GetHSteps(this.controlRight.panel.ClientSize.Width) + this.hScrollBarRight.LargeChange - 1;
                this.controlRight.Invalidate(true);
                this.controlLeft.Invalidate(true);
            }
        }

        #endregion method ShowZoom

        #region method SetOptions

        /// <summary>
        /// Sets the command options for the Resource Graph Control
        /// </summary>
        protected override void SetOptions()
        {
            CanGoTo = true;
            HasTimescale = true;
            HasZoom = true;
            HasSort = true;
            CanFilter = true;
            CanAutoFilter = false;

            CanPrint = true;
            // Here task information and task notes show the selected resource's information and
            // notes.
            CanViewTaskInformation = true;
            CanViewTaskNotes = true;

            HasSplitter = true;
        }

        #endregion method SetOptions

        #region method ShowTimescale

        /// <summary>
        /// Shows a dialog to change the timescale options
        /// </summary>
        public override void ShowTimescale()
        {
            // The unit's settings are copied into mTimescale for the dialog and read back after it
            // closes.
            this.resGraph.unit.ToTimescale(this.resGraph.mTimescale);
            this.ShowResourceGraphTimescale?.Invoke();
            this.resGraph.unit.FromTimescale(this.resGraph.mTimescale);

            // The temporary range from -5 to 1 lets Value take -5 before the new step count is
            // known.
            this.hScrollBarRight.Minimum = -5;
            this.hScrollBarRight.Maximum = 1;
            // After a timescale change the view starts over from the project's earliest start,
            // shifted by -5 steps.
            this.resGraph.hScroll = -5;
            this.resGraph.unit.hDate = new DateTime(this.mppFile.EarliestStart.Ticks);
            this.resGraph.unit.ChangeDate(this.resGraph.hScroll);
            this.hScrollBarRight.Value = this.resGraph.hScroll;

            // The zoom levels are realigned with the unit indexes picked in the dialog.
            this.resGraph.zoom.Update(this.resGraph.unit.topUnitsIndex, this.resGraph.unit.bottomUnitsIndex, this.resGraph.unit.sizeIndex);
            this.resGraph.Generate(this.controlRight.panel.ClientSize.Width, this.controlRight.panel.ClientSize.Height, false);
            // The floor keeps Maximum - LargeChange + 1 at or above Minimum. For example, Minimum
            // -5 and LargeChange 1 turn a result of -8 into -5.
            int veryMaxH = this.resGraph.GetHSteps(this.controlRight.panel.ClientSize.Width) + this.hScrollBarRight.LargeChange - 1;
            if (veryMaxH < this.hScrollBarRight.Minimum + this.hScrollBarRight.LargeChange)
                veryMaxH = this.hScrollBarRight.Minimum + this.hScrollBarRight.LargeChange - 1;
            this.hScrollBarRight.Maximum = veryMaxH;
            this.controlRight.Invalidate(true);
            this.controlLeft.Invalidate(true);
        }

        #endregion method ShowTimescale

        #region method ApplyOptions

        /// <summary>
        /// Regenerates the table with the new options
        /// </summary>
        public override void ApplyOptions()
        {
            // Refills from the application's current file and active view, and only after a first
            // fill.
            if (Filled)
                Fill(Global.app.mFile, Global.app.activeView.View.Name);
        }

        #endregion method ApplyOptions

        #region method OnParentChanged

        /// <summary>
        /// Regenerates the resource graph
        /// </summary>
        protected void OnParentChanged(EventArgs e)
        {
            // A regeneration only happens once the control has a parent and has been filled with a
            // file.
            if (this.Parent != null && Filled && this.mppFile != null)
                this.ApplyOptions();
        }

        #endregion method OnParentChanged

        #region method splitter

        /// <summary>
        /// Changes the position of the splitter
        /// </summary>
        public override void UpdateSplitterPosition(int newSplitPosition)
        {
            // Assignment only when the position differs. If setting it raises SplitterMoved, this
            // check ends the exchange between the two views once they agree.
            if (splitter.SplitPosition != newSplitPosition)
            {
                this.splitter.SplitPosition = newSplitPosition;
            }
        }

        /// <summary>
        /// Querries the control about the position of the splitter
        /// </summary>
        public override int GetSplitPosition()
        {
            return this.splitter.SplitPosition;
        }

        #endregion method splitter

        #region methods about manipulating the horizontal scroll bar from the lower view (part of ILowerView)

        /// <summary>
        /// Hides the timescale scroll bar
        /// </summary>
        public override void HideTimescaleScrollBar()
        {
            // it has its own area and it does not need to be hidden
        }

        /// <summary>
        /// Shows the timescale scroll bar
        /// </summary>
        public override void UnhideTimescaleScrollBar()
        {
            // it has its own area and it does not need to be hidden
        }

        /// <summary>
        /// Returns what is the value of the timescale scroll bar
        /// </summary>
        public override int GetTimescaleScrollBarValue()
        {
            return hScrollBarRight.Value;
        }

        /// <summary>
        /// Scrolls the timescale to the specified value
        /// </summary>
        /// <param name="hScroll">the new scroll value</param>
        public override void ScrollTimescaleTo(int hScroll)
        {
            // Positions outside the reachable range are ignored. The top reachable value is
            // Maximum - LargeChange + 1.
            if (hScroll < this.hScrollBarRight.Minimum || hScroll > this.hScrollBarRight.Maximum - this.hScrollBarRight.LargeChange + 1)
                return;
            // The graph is moved first, then only the bar's Value is set. That assignment does not
            // go through hScrollBarRight_Scroll, so a call coming from the other view is not
            // forwarded back to it.
            this.BarRightScrollHTo(hScroll);
            this.hScrollBarRight.Value = hScroll;
        }

        /// <summary>
        /// Sets the new maximum value for the timescale
        /// </summary>
        public override void SetScrollBarMaximumValue(int maxValue)
        {
            this.hScrollBarRight.Maximum = maxValue;
        }

        /// <summary>
        /// Returns the maximum value of the timescale
        /// </summary>
        public override int GetScrollBarMaximumValue()
        {
            return this.hScrollBarRight.Maximum;
        }

        /// <summary>
        /// recalculates the maximum value and stores it in the timescale
        /// </summary>
        public override void ResetScrollBarMaximumValueToDefault()
        {
            this.hScrollBarRight.Maximum = this.resGraph.GetHSteps(this.controlRight.panel.ClientSize.Width) + this.hScrollBarRight.LargeChange - 1;
        }

        #endregion methods about manipulating the horizontal scroll bar from the lower view (part of ILowerView)

        #region method hScrollBarLeft_Scroll

        /// <summary>
        /// Scrolls the control as specified by the user on the horizontal scroll bar
        /// </summary>
        public void hScrollBarLeft_Scroll(object sender, AlveTra.PseudoInteractions.ScrollEventArgs e)
        {
            BarLeftScrollHTo(e.NewValue);
        }

        /// <summary>
        /// Scrolls the control to the specified value on the horizontal scroll bar
        /// </summary>
        private void BarLeftScrollHTo(int NewValue)
        {
            // Nothing happens before the graph exists or when the position is unchanged. This also
            // absorbs the repeat call from ValueChanged.
            if (resGraph != null && NewValue - resGraph.hScrollLeft != 0)
            {
                this.resGraph.hScrollLeft = NewValue;
                resGraph.Generate(controlRight.panel.ClientSize.Width, controlRight.panel.ClientSize.Height, true);

                this.controlLeft.Invalidate(true);
                this.controlRight.Invalidate(true);

                // Scrolling re-raises the current selection so the master control's common list is
                // refreshed.
                RaiseSelectionChanged(this, resGraph.selectedItems);

                this.LeftScrollWasChanged?.Invoke(NewValue);
            }
        }

        #endregion method hScrollBarLeft_Scroll

        #region method hScrollBarRight_Scroll

        /// <summary>
        /// Scrolls the control as specified by the user on the horizontal scroll bar
        /// </summary>
        public void hScrollBarRight_Scroll(object sender, AlveTra.PseudoInteractions.ScrollEventArgs e)
        {
            BarRightScrollHTo(e.NewValue);

            // In a split window the upper view's timescale follows this one.
            if (Global.app.IsWindowSplit)
            {
                Global.app.upperView.ScrollTimescaleTo(e.NewValue);
            }

            this.RightScrollWasChanged?.Invoke(e.NewValue);
        }

        /// <summary>
        /// Scrolls the control to the specified value on the horizontal scroll bar
        /// </summary>
        private void BarRightScrollHTo(int NewValue)
        {
            // The date moves by the difference between the new and old position, so ChangeDate
            // must run before hScroll is overwritten. This keeps the unit's date and hScroll in
            // step.
            if (resGraph != null && NewValue - resGraph.hScroll != 0)
            {
                resGraph.unit.ChangeDate(NewValue - resGraph.hScroll);
                resGraph.hScroll = NewValue;
                resGraph.Generate(controlRight.panel.ClientSize.Width, controlRight.panel.ClientSize.Height, false);
                this.controlRight.Invalidate(true);
                this.controlLeft.Invalidate(true);
            }
        }

        #endregion method hScrollBarRight_Scroll

        #region method controlLeft_Resize

        /// <summary>
        /// Upon left resize, just repaints the left part of the resource graph table
        /// </summary>
        private void controlLeft_Resize(object sender, EventArgs e)
        {
            if (resGraph != null && resGraph.ok)
            {
                controlLeft.Invalidate(true);
            }
        }

        #endregion method controlLeft_Resize

        #region method controlRight_Resize

        /// <summary>
        /// The control has been resized, so the interface elements must be modified
        /// </summary>
        private void controlRight_Resize(object sender, EventArgs e)
        {
            if (resGraph != null && resGraph.ok)
            {
                // A wider panel can reduce the number of steps below the current position, so the
                // position is pulled back.
                int veryMaxH = this.resGraph.GetHSteps(controlRight.panel.ClientSize.Width);
                if (veryMaxH < resGraph.hScroll)
                {
                    resGraph.hScroll = veryMaxH;
                    // A failing assignment is ignored; Maximum is set again after Generate.
                    try
                    {
                        this.hScrollBarRight.Value = resGraph.hScroll;
                    }
                    catch
                    {
                    }
                }
                this.resGraph.Generate(controlRight.panel.ClientSize.Width, controlRight.panel.ClientSize.Height, false);
                this.hScrollBarRight.Maximum = this.resGraph.GetHSteps(controlRight.panel.ClientSize.Width) + this.hScrollBarRight.LargeChange - 1;

                this.controlLeft.Invalidate(true);
                this.controlRight.Invalidate(true);
            }
        }

        #endregion method controlRight_Resize

        #region method SResourceGraph_Load

        /// <summary>
        /// Sets the focus to this control, because the control can process navigation with Tab keys inside the PanelTable control
        /// </summary>
        private void SResourceGraph_Load(object sender, EventArgs e)
        {
            this.Focus();
        }

        #endregion method SResourceGraph_Load

        #region method SResourceGraph_VisibleChanged

        /// <summary>
        /// Sets the focus to this control, because the control can process navigation with Tab keys inside the PanelTable control
        /// </summary>
        private void SResourceGraph_VisibleChanged(object sender, EventArgs e)
        {
            this.Focus();
        }

        #endregion method SResourceGraph_VisibleChanged

        #region method splitter_SplitterMoved

        /// <summary>
        /// Updates the splitter positions
        /// </summary>
        private void splitter_SplitterMoved(object sender, EventArgs e)
        {
            // the upper view was moved and the window is split and the lower view possesses a splitter - synchronize the lower view's splitter with the position of the upper splitter
            if (this == Global.app.upperView && Global.app.IsWindowSplit &&
                Global.app.lowerView.HasSplitter)
            {
                // Only the view that moved pushes its position to the other one.
                Global.app.lowerView.UpdateSplitterPosition(this.splitter.SplitPosition);
            }
            // the lower view was moved and the window is split and the upper view possesses a splitter - synchronize the upper view's splitter with the position of the lower splitter
            if (this == Global.app.lowerView && Global.app.IsWindowSplit && Global.app.upperView.HasSplitter)
            {
                Global.app.upperView.UpdateSplitterPosition(this.splitter.SplitPosition);
            }
        }

        #endregion method splitter_SplitterMoved

        #region method TaskInformation

        /// <summary>
        /// Shows the resource information for the selected resource
        /// </summary>
        public override void TaskInformation()
        {
            // Does nothing when no resource is selected.
            if (resGraph.res != null)
            {
                Resource res = resGraph.res;
                ShowResourceInformation?.Invoke(res);
            }
        }

        #endregion method TaskInformation

        #region IPrintable Implementation

        /// <summary>
        /// Returns whether the resource graph has data to print
        /// </summary>
        public override bool HasPrintData()
        {
            return !resGraph.isEmpty;
        }

        /// <summary>
        /// Prepares the print data
        /// </summary>
        public override void PrintStart(object sender, PrintEventArgs e)
        {
            base.PrintStart(sender, e);
            // Header and footer take 30 each and no legend is reserved.
            PrintData.FooterHeight = 30;
            PrintData.HeaderHeight = 30;
            PrintData.LegendHeight = 0;
            // -1 makes the graph start printing again from its first line.
            resGraph.prevLine = -1;
        }

        /// <summary>
        /// Prints the data
        /// </summary>
        /// <param name="sender">the form requesting a print action</param>
        /// <param name="e">data associated with the action</param>
        public override void Print(object sender, PrintPageEventArgs e)
        {
            // Pages before FromPage are rendered and discarded in this loop until the first
            // requested page is reached.
            do
            {
                // clear the printing surface
                e.Graphics.Clear(PseudoDrawing.Color.White);
                PrintData.PrintDirection = PrintUtility.PrintDirection.Horizontal;
                PrintData.StartNewPage(e, out RectangleF printableArea);
                // An all-tasks page setup prints from the project's earliest start to its finish
                // date; otherwise the page-setup date range is used.
                if (resGraph.Print(e.Graphics, mppFile.PageSetupTimescaleType == PageSetupTimescaleType.PAGE_SETUP_TIMESCALE_IS_ALL_TASKS_PROJECT ? Global.app.mFile.EarliestStart : mppFile.PageSetupTimescaleDateRangeStart,
                                   mppFile.PageSetupTimescaleType == PageSetupTimescaleType.PAGE_SETUP_TIMESCALE_IS_ALL_TASKS_PROJECT ? Global.app.mFile.ProjectHeader.FinishDate : mppFile.PageSetupTimescaleDateRangeFinish, printableArea.Location,
                                   printableArea.Width, printableArea.Height, 100, out bool blankPage))
                {
                    e.HasMorePages = true;
                }
                else
                {
                    e.HasMorePages = false;
                }

                // Subtracting 1 keeps the right and bottom border lines inside the printable area.
                e.Graphics.DrawRectangle(PseudoDrawing.Pens.Black, printableArea.Left, printableArea.Top, printableArea.Width - 1, printableArea.Height - 1);
                // Printing stops once the last page of a SomePages range has been produced.
                if (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages >= e.PageSettings.PrinterSettings.ToPage)
                {
                    e.HasMorePages = false;
                }
            }
            while (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages < e.PageSettings.PrinterSettings.FromPage);

            if (e.HasMorePages == false)
            {
                // Every finished copy decrements the counter. While copies remain, printing
                // restarts from the first page with a reset line cursor.
                if (--AditionalPrintData.Copies > 0)
                {
                    e.HasMorePages = true;
                    this.PrintStart(sender, new PrintEventArgs());
                }
            }
        }

        /// <summary>
        /// Ends the printing
        /// </summary>
        public override void PrintEnd(object sender, PrintEventArgs e)
        {
            base.PrintEnd(sender, e);
        }

        #endregion IPrintable Implementation

        #region method TaskNotes

        /// <summary>
        /// Shows the notes for the selected resource
        /// </summary>
        public override void TaskNotes()
        {
            // Does nothing when no resource is selected.
            if (resGraph.res != null)
            {
                Resource mResource = resGraph.res;
                ShowResourceNotes?.Invoke(mResource);
            }
        }

        #endregion method TaskNotes

        #region method IDisposable.Dispose

        /// <summary>
        /// Disposes the object upon destruction
        /// </summary>
        void IDisposable.Dispose()
        {
            // Only the graph is disposed here.
            if (resGraph != null)
                resGraph.Dispose();
        }

        #endregion method IDisposable.Dispose

        #region IPrintable

        #region Properties

        public ResourceGraphPrintComputations ResourceGraphPrintComputations
        {
            get
            {
                // The computations are built on first read and cached until the property is set to
                // null.
                if (_ResourceGraphPrintComputations == null)
                {
                    PseudoDrawing.SizeF pageSize = PrintEngine.GetUsefulAreaOfThePage(PageSettings.PrinterSettings.DefaultPageSettings).Size;
                    PrintStart(this, ref pageSize);
                    DateTime startDate = (mppFile.PageSetupTimescaleType == PageSetupTimescaleType.PAGE_SETUP_TIMESCALE_IS_ALL_TASKS_PROJECT) ? mppFile.EarliestStart : mppFile.PageSetupTimescaleDateRangeStart;
                    DateTime endDate = (mppFile.PageSetupTimescaleType == PageSetupTimescaleType.PAGE_SETUP_TIMESCALE_IS_ALL_TASKS_PROJECT) ? mppFile.ProjectHeader.FinishDate : mppFile.PageSetupTimescaleDateRangeFinish;
                    _ResourceGraphPrintComputations = new ResourceGraphPrintComputations(this, pageSize, startDate, endDate);
                    _ResourceGraphPrintComputations.Compute();
                }
                return _ResourceGraphPrintComputations;
            }
            set
            {
                // Replacing the cache disposes the previous instance.
                if (_ResourceGraphPrintComputations != null)
                    _ResourceGraphPrintComputations.Dispose();
                _ResourceGraphPrintComputations = value;
            }
        }

        #endregion Properties

        #region Methods

        private void PrintStart(Rectangle UsefullPageSize)
        {
            ResetPagesCounters();
        }

        private void PrintEnd()
        {
            // Dropping the cache disposes the page computations of the finished print.
            ResourceGraphPrintComputations = null;
        }

        public int NumberOfColumns
        {
            get
            {
                return ResourceGraphPrintComputations.NumberOfColumns;
            }
        }

        public bool HasDataToPrint
        {
            // This counts every resource of the view, while HasPrintData goes by resGraph.isEmpty.
            get { return View.AllResources.Count > 0; }
        }

        public int NumberOfRows
        {
            get
            {
                return ResourceGraphPrintComputations.NumberOfRows;
            }
        }

        public void ResetPagesCounters()
        {
            // Setting null disposes the old computations, and the discarded read rebuilds them
            // right away.
            ResourceGraphPrintComputations = null;
            _ = ResourceGraphPrintComputations;
        }

        /// <summary>
        /// Assignments are discarded; reads always return the project tab from the header.
        /// </summary>
        private string Name
        {
            get
            {
                return mppFile.ProjectHeader.ProjectTab;
            }
            set
            {
            }
        }

        public void PrintPage(PrintPageEventArgs e, int index)
        {
            // The shared page routine runs first, then the computations draw page index.
            PrintPage(this, ref e, this, index);
            ResourceGraphPrintComputations.PrintPage(e, index);
        }

        public bool IsPageBlank(int index)
        {
            // index must be a valid entry in PagesInfo.
            return ((PageInfoResourceGraph)ResourceGraphPrintComputations.PagesInfo[index]).IsBlank;
        }

        public void SetPageIsBlank(int index)
        {
            // not used at this time
        }

        private PageSettings PageSettings
        {
            get { return base.PageSettings.GetPrinterSettings().DefaultPageSettings; }
        }

        public int NumberOfPages
        {
            get
            {
                return ResourceGraphPrintComputations.NumberOfPages;
            }
        }

        /// <summary>
        /// Both this and the private PageSettings return the printer's default page settings.
        /// </summary>
        PageSettings IPrintable.PageSettings => base.PageSettings.GetPrinterSettings().DefaultPageSettings;

        #endregion Methods

        #endregion IPrintable

        #region method GoToID

        /// <summary>
        /// Goes to a specified resource
        /// </summary>
        /// <param name="mObject">The Source Object calling</param>
        /// <param name="mID">The Resource ID</param>
        public override void GoToID(object mObject, int mID)
        {
            // i is the position in resourceList. There is no break, so with duplicate IDs the last
            // match decides the bar position.
            int i = 0;
            foreach (Resource row in controlLeft.panel.resGraph.resourceList)
            {
                if (row.ID == mID)
                {
                    // Math.Max keeps the value at or above the bar's Minimum.
                    this.hScrollBarLeft.Value = Math.Max(this.hScrollBarLeft.Minimum, i);
                    this.resGraph.hScrollLeft = hScrollBarLeft.Value;
                    resGraph.Generate(controlRight.panel.Width, controlRight.panel.Height, true);

                    this.LeftScrollWasChanged?.Invoke(this.hScrollBarLeft.Value);

                    this.Invalidate(true); // invalidates also the horizontal scrolling bars
                }
                i++;
            }
        }

        #endregion method GoToID

        #region method GoToDate

        /// <summary>
        /// Goes to a specific date
        /// </summary>
        public override void GoToDate(DateTime mDate)
        {
            // The date part comes from mDate and the time of day from the project's earliest
            // start. hScroll and the bar value are left as they were.
            this.controlRight.panel.resGraph.unit.hDate = mDate.Date.Add(this.mppFile.EarliestStart.TimeOfDay);
            this.resGraph.Generate(this.controlRight.panel.ClientSize.Width, this.controlRight.panel.ClientSize.Height, false);
            this.controlRight.panel.Refresh();
            // Listeners receive the unchanged bar value.
            this.RightScrollWasChanged?.Invoke(this.hScrollBarRight.Value);
            this.Invalidate(true);
        }

        #endregion method GoToDate

        #region IPrintable implementation
        void IPrintable.PrintStart(RectangleF UsefullPageSize)
        {
            // The page size is not used; the call only resets the page counters.
            PrintStart(new Rectangle(UsefullPageSize.X, UsefullPageSize.Y, UsefullPageSize.Width, UsefullPageSize.Height));
        }

        void IPrintable.PrintEnd()
        {
            PrintEnd();
        }
        #endregion
    }
}
