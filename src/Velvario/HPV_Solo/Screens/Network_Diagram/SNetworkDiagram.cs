/*
 * Shows a project's tasks as a zoomable, scrollable network of blocks, handles mouse editing on
 * that network, and prints it. Fill builds a NetworkDiagram over the file and hands it to
 * panelNetwork, which draws it. The two scroll bars feed networkDiagram.Offset, and mouse handlers
 * hit-test blocks by turning each task's position into pixels with that offset and the zoom.
 * Collapse, expand, zoom and selection changes recalculate positions and then reset scroll ranges,
 * in that order. Printing keeps the diagram's own zoom and offset, which PrintStart saves and
 * PrintEnd restores, and a lazily built NetworkPrintComputations holds the page layout.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;
using Task = Velvario.MPPPCL.Mpp.Task;
using Velvario.HPV_Solo;
using Velvario.HPV_Solo.Screens.Print;
using AlveTra.Screens;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Point = AlveTra.PseudoDrawing.Point;

using PointF = AlveTra.PseudoDrawing.PointF;
using RectangleF = AlveTra.RectangleF;
using FontFamily = AlveTra.PseudoDrawing.FontFamily;
using Size = AlveTra.PseudoDrawing.Size;
using Font = AlveTra.PseudoDrawing.Font;
using Rectangle = AlveTra.Rectangle;
using AlveTra;

namespace Velvario.HPV_Solo.Screens.Network_Diagram
{
	/// <summary>
	/// Screen control for the network view; it also implements IPrintable, which the print engine
	/// drives through a page-count and page-index protocol alongside the older PrintPageEventArgs
	/// path.
	/// </summary>
	public class SNetworkDiagram : ScreenControl, IDisposable, IPrintable
	{		
		/// <summary>
		/// Checked before every editing action in this class: starting a block drag, linking or
		/// creating tasks on mouse-up, and refilling or clearing relations after the dependency
		/// dialog.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return !Global.HPPMode || IsLower || true;
			}
		}
		
		/// <summary>
		/// Cached page layout for IPrintable printing; built on first read of the
		/// NetworkPrintComputations property and dropped by ResetPagesCounters.
		/// </summary>
		private Velvario.HPV_Solo.Screens.Print.NetworkPrintComputations _NetworkPrintComputations = null;
		
		/// <summary>
		/// Set from outside; the mouse handlers read KeyControl and KeyShift to choose between
		/// toggle, extend-by-successors and single selection.
		/// </summary>
		public bool KeyControl = false;
		public bool KeyShift = false;
		
		/// <summary>
		/// Opens the zoom dialog and returns the chosen zoom percentage; ShowZoom applies the value
		/// only when the result is not null.
		/// </summary>
		public Func<PanelNetwork , NetworkDiagram , MPPFile, int> ShowZoomNetworkDiagram = null;
		
		/// <summary>
		/// Dialog callbacks invoked with the null-conditional operator, so an unset callback makes
		/// the matching command do nothing.
		/// </summary>
		public Action<MPPPCL.Mpp.Task , Object> ShowTaskInfoDialog= null;
		public Action<MPPPCL.Mpp.Task> ShowReccuringTaskInfoDialog = null;
		public Action<MPPFile, MPPPCL.Mpp.Task, MPPPCL.Mpp.Task> ShowTaskDependencyDialog = null;
		
		public Action ShowTaskContextMenu = null;
		public Action ShowContextMenuForScreen = null;

		#region Underlaying controls
		/// <summary>
		/// Child controls created in InitializeComponent; panelNetwork does the drawing and the two
		/// scroll bars drive the diagram offset.
		/// </summary>
		private AlveTra.PseudoInteractions.Panel panelScroll;
		private AlveTra.PseudoInteractions.Panel panel;
		public AlveTra.PseudoInteractions.VScrollBarAdv vScrollBarNetwork;
		public  PanelNetwork panelNetwork;
		public AlveTra.PseudoInteractions.HScrollBarAdv hScrollBarNetwork;
		#endregion

		#region Private variables
		/// <summary>
		/// Built anew on every Fill; most members dereference it without checking for null, so they
		/// assume Fill has run.
		/// </summary>
		private NetworkDiagram networkDiagram;
        private MPPFile mppFile;
		#endregion
		#region Instantiation pattern - in order to make the behavior consistent with that of other screens
		/// <summary>
		/// SetOptions runs here and again at the end of Fill, so the capability flags exist before
		/// the screen has data.
		/// </summary>
		public SNetworkDiagram()
		{
			InitializeComponent();

            SetOptions();

			SetLanguage(false);
        }

        /// <summary>
        /// Lays out a 376x328 control: a 360x312 drawing panel, a 16-pixel vertical bar on its
        /// right, a 360x16 horizontal bar below it and a 16x16 corner panel. Both bars'
        /// ValueChanged events are wired here, and they are what copy scroll values into the
        /// diagram offset.
        /// </summary>
        void InitializeComponent()
        {
            this.panelScroll = new AlveTra.PseudoInteractions.Panel();
            this.vScrollBarNetwork = new AlveTra.PseudoInteractions.VScrollBarAdv();
            this.panel = new AlveTra.PseudoInteractions.Panel();
            this.hScrollBarNetwork = new AlveTra.PseudoInteractions.HScrollBarAdv();
            this.panelNetwork = new PanelNetwork();
            this.panelScroll.Location = new AlveTra.PseudoDrawing.Point(360, 0);
            this.panelScroll.Name = "panelScroll";
            this.panelScroll.Size = new AlveTra.PseudoDrawing.Size(16, 328);
            this.vScrollBarNetwork.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.vScrollBarNetwork.Name = "vScrollBarNetwork";
            this.vScrollBarNetwork.Size = new AlveTra.PseudoDrawing.Size(16, 312);
            this.vScrollBarNetwork.ValueChanged += new System.EventHandler(this.vScrollBarNetwork_ValueChanged);
            this.panel.Location = new AlveTra.PseudoDrawing.Point(0, 312);
            this.panel.Name = "panel";
            this.panel.Size = new AlveTra.PseudoDrawing.Size(16, 16);
            this.hScrollBarNetwork.Location = new AlveTra.PseudoDrawing.Point(0, 312);
            this.hScrollBarNetwork.Name = "hScrollBarNetwork";
            this.hScrollBarNetwork.Size = new AlveTra.PseudoDrawing.Size(360, 16);
            this.hScrollBarNetwork.ValueChanged += new System.EventHandler(this.hScrollBarNetwork_ValueChanged);
            this.panelNetwork.Location = new AlveTra.PseudoDrawing.Point(0, 0);
            this.panelNetwork.Name = "panelNetwork";
            this.panelNetwork.Size = new AlveTra.PseudoDrawing.Size(360, 312);
            this.Name = "SNetworkDiagram";
            this.Size = new AlveTra.PseudoDrawing.Size(376, 328);
        }
		#endregion
		#region Overriden properties
		/// <summary>
		/// Replaces the diagram's task list with the items the lower view shows, then refills so
		/// block positions match the new list before repainting.
		/// </summary>
		public override void SetVisibleListItemsForLowerView(ArrayList visibleItems)
		{
            networkDiagram.allTasks = visibleItems;
            networkDiagram.Fill();
            panelNetwork.networkDiagram = networkDiagram;
			panelNetwork.Invalidate(true);
			
			Invalidate(true);
		}

        public override ArrayList GetSelectedItems()
        {
            // Returns the diagram's own selection list rather than a copy.
            return networkDiagram.SelectedMPPTasks;
        }

        public override void SetAllTasks()
        {
			this.AllTasks=View.GetAllTasks();
        }

        public override void RefreshScreen(bool newItems , bool preserveFocus = false)
        {
            Invalidate(newItems);
        }
		#endregion

		#region XP screen methods
		#region Public methods
		/// <summary>
		/// Filled is set before SetAllTasks and before the scroll-range methods because those
		/// methods only size the bars from the diagram when Filled is true. The progress handler is
		/// attached before networkDiagram.Fill so fill progress reaches OnLoadProgressChanged.
		/// </summary>
		public override void Fill(MPPFile mFile , String ViewName)
		{
            base.Fill(mFile , ViewName);
			
			Filled = true;
			
			SetAllTasks();

            // The screen always opens at 100 percent zoom, whatever zoom was set before the
            // refill.
            panelNetwork.Zoom = 100;
            panelNetwork.Parent = this;

			networkDiagram = new NetworkDiagram(mFile, panelNetwork);
			
			networkDiagram.FillProgressChanged += new MPPFile.LoadProgressChangedDelegate(networkDiagram_FillProgressChanged);
			networkDiagram.Fill();
			
            panelNetwork.networkDiagram = networkDiagram;
			panelNetwork.Invalidate(true);
			mppFile = mFile;
			
			// Scroll ranges are computed after the diagram is filled and attached, since they
			// depend on its pixel size and the panel size.
			NetworkSetHScrollMax();
			NetworkSetVScrollMax();
			NetworkScrollToZero();
			SetOptions();
			
			// [FOCUSED_TASK_FIX]
			//select the focused task if any:
			if ((mppFile.FocusedTask != null) && (mppFile.FocusedTask.IsNull == false))
			{
				//find NetworkDiagram.NetworkTask corresponding to this task:
                foreach (NetworkDiagram.NetworkTask nTask in networkDiagram.Tasks)
				{
					// Compares by reference, so only the same Task instance as the file's focused
					// task matches.
					if (nTask.MppTask == mppFile.FocusedTask)
					{
						//select the task:
						networkDiagram.SelectBlock(nTask);
						
						//now try to reveal the task if it is invisible:
						PointF offset = new PointF(-networkDiagram.Offset.X, -networkDiagram.Offset.Y);
						// Turns the block's diagram position into panel pixels; the offset is
						// negated so a positive scroll moves content left and up.
						PointF pp = nTask.PositionPixels(offset, networkDiagram.Zoom);
						SizeF sp = nTask.SizePixels(networkDiagram.Zoom); 
						
						// Steps the bar by SmallChange until the block's right edge plus a
						// 10-pixel margin is inside the panel. For example, with a 360-pixel panel
						// and a block ending at 500, Value grows 0, 20, ... up to 160, because 160
						// + 360 = 520 is the first sum not below 510.
						while (hScrollBarNetwork.Value + panelNetwork.Width < pp.X+sp.Width + 10)
						{
							hScrollBarNetwork.Value += hScrollBarNetwork.SmallChange;
						}
						// Calls the Scroll handler directly so Offset.X follows the new bar value
						// even if ValueChanged did not fire.
						hScrollBarNetwork_Scroll(this, new AlveTra.PseudoInteractions.ScrollEventArgs(hScrollBarNetwork.Value));
						
						while (vScrollBarNetwork.Value+panelNetwork.Height < pp.Y+sp.Height + 10)
						{
							vScrollBarNetwork.Value += vScrollBarNetwork.SmallChange;
						}
						vScrollBarNetwork_Scroll(this, new AlveTra.PseudoInteractions.ScrollEventArgs(vScrollBarNetwork.Value));
					}
				}
			}
			else
			{
				// With no focused task the first block is selected, so the screen opens with a
				// selection whenever the diagram has tasks.
				if (networkDiagram.Tasks.Count > 0)
				{
					networkDiagram.SelectBlock((NetworkDiagram.NetworkTask)networkDiagram.Tasks[0]);
				}
			}
			// [/FOCUSED_TASK_FIX]
			
			Invalidate(true);
			panelNetwork.Invalidate(true);
		}
		#endregion
		#region Private methods
		/// <summary>
		/// Horizontal range is the width the diagram overflows the panel, at least 10, plus 100
		/// spare pixels. A 1000-pixel diagram in a 360-pixel panel gives Max(10, 640) + 100 = 740,
		/// and a 200-pixel diagram gives 110. Any exception while setting the bar is swallowed,
		/// leaving the previous range.
		/// </summary>
		private void NetworkSetHScrollMax()
		{
            try
            {
                hScrollBarNetwork.Minimum = 0;
                if (Filled && (networkDiagram != null))
                {
                    hScrollBarNetwork.SmallChange = 20;
                    hScrollBarNetwork.LargeChange = 60;
                    // Recomputes the cached pixel size so the range reflects the current zoom and
                    // collapse state.
                    networkDiagram.SizePixelsReset();
                    hScrollBarNetwork.Maximum = Math.Max(10, (int)(networkDiagram.SizePixels.Width) - panelNetwork.Width) + 100;
                }
                else
                {
                    // Before Fill, a fixed 0..100 range at position 0 keeps the bar usable.
                    hScrollBarNetwork.Maximum = 100;
                    hScrollBarNetwork.Value = 0;
                }
            }
            catch (Exception)
            { }
		}
		
		/// <summary>
		/// Same rule as the horizontal range, applied to height: Max(10, diagramHeight -
		/// panelHeight) + 100.
		/// </summary>
		private void NetworkSetVScrollMax()
		{
            try
            {
                vScrollBarNetwork.Minimum = 0;
                if (Filled && (networkDiagram != null))
                {
                    vScrollBarNetwork.SmallChange = 20;
                    vScrollBarNetwork.LargeChange = 60;
                    networkDiagram.SizePixelsReset();
                    vScrollBarNetwork.Maximum = Math.Max(10, (int)networkDiagram.SizePixels.Height - panelNetwork.Height) + 100;
                }
                else
                {
                    vScrollBarNetwork.Maximum = 100;
                    vScrollBarNetwork.Value = 0;
                }
            }
            catch (Exception)
            { }
		}
		
		/// <summary>
		/// Puts both offsets and both bar values back to 0 together, so the diagram and the bars
		/// stay in step after zoom changes.
		/// </summary>
		public void NetworkScrollToZero()
		{
			if ((networkDiagram != null) && (vScrollBarNetwork != null))
			{
				networkDiagram.Offset.X = networkDiagram.Offset.Y = 0;
				vScrollBarNetwork.Value = 0;
                hScrollBarNetwork.Value = 0;
			}
		}
		
		/// <summary>
		/// Resize handlers recompute the range because it depends on the panel size, then repaint.
		/// </summary>
		public void vScrollBarNetwork_Resize(object sender, EventArgs e)
		{
			NetworkSetVScrollMax();
			panelNetwork.Invalidate(true);
		}
		
		public void hScrollBarNetwork_Resize(object sender, EventArgs e)
		{
			NetworkSetHScrollMax();
			panelNetwork.Invalidate(true);
		}
		
		/// <summary>
		/// The Scroll handlers and the ValueChanged handlers do the same job from different
		/// sources: the event's NewValue or the bar's Value. Each first closes any in-place field
		/// editor, then updates the offset and repaints only when the value has changed.
		/// </summary>
		public void vScrollBarNetwork_Scroll(object sender, AlveTra.PseudoInteractions.ScrollEventArgs e)
		{
			if (networkDiagram != null)
			{
				panelNetwork.HideEditControl();
				if (e.NewValue - networkDiagram.Offset.Y != 0)
				{
					networkDiagram.Offset.Y = e.NewValue;
					panelNetwork.Invalidate(true);
				}
			}
		}
		
		public void vScrollBarNetwork_ValueChanged(object sender, EventArgs e)
		{
			if (networkDiagram != null)
			{
				panelNetwork.HideEditControl();
				if (vScrollBarNetwork.Value - networkDiagram.Offset.Y != 0)
				{
					networkDiagram.Offset.Y = vScrollBarNetwork.Value;
					panelNetwork.Invalidate(true);
				}
			}
		}
		
		public void hScrollBarNetwork_Scroll(object sender, AlveTra.PseudoInteractions.ScrollEventArgs e)
		{
			if (networkDiagram != null)
			{
				panelNetwork.HideEditControl();
				if (e.NewValue - networkDiagram.Offset.X != 0)
				{
					networkDiagram.Offset.X = e.NewValue;
					panelNetwork.Invalidate(true);
				}
			}
		}

		public void hScrollBarNetwork_ValueChanged(object sender, EventArgs e)
		{
			if (networkDiagram != null)
			{
				panelNetwork.HideEditControl();
				if (hScrollBarNetwork.Value - networkDiagram.Offset.X != 0)
				{
					networkDiagram.Offset.X = hScrollBarNetwork.Value;
					panelNetwork.Invalidate(true);
				}
			}
		}
		
		/// <summary>
		/// Moves the vertical offset straight by the wheel delta, without touching the scroll bar
		/// or clamping.
		/// </summary>
		private void NetworkMouseWheel(object sender, AlveTra.PseudoInteractions.MouseEventArgs e)
		{
			panelNetwork.HideEditControl();
			networkDiagram.Offset.Y += e.Delta;
			panelNetwork.Invalidate(true);
		}
		#endregion
		#region Public override methods
		/// <summary>
		/// The diagram creates and places the new task itself; here only the repaint is triggered.
		/// </summary>
		public override void InsertNewItem() 
		{
			networkDiagram.AddNewTask();
			panelNetwork.Invalidate(true);
		}

		/// <summary>
		/// The offset is reset before zooming so the panel does not zoom around a scroll position
		/// meant for the old scale. It is reset again after the ranges are rebuilt, since the old
		/// bar values may exceed the new maximum.
		/// </summary>
		public override void ZoomIn()
		{
			NetworkScrollToZero();
			
			panelNetwork.ZoomIn();

            NetworkSetHScrollMax();
            NetworkSetVScrollMax();
            NetworkScrollToZero();
			
			panelNetwork.Invalidate(true);
        }
		
		/// <summary>
		/// Mirrors ZoomIn: reset, zoom, rebuild ranges, reset, repaint.
		/// </summary>
		public override void ZoomOut()
		{
			NetworkScrollToZero();
			
			panelNetwork.ZoomOut();

            NetworkSetHScrollMax();
            NetworkSetVScrollMax();
            NetworkScrollToZero();
			
			panelNetwork.Invalidate(true);
		}
		
		protected override bool ZoomInState()
		{
		    return this.panelNetwork.ZoomInState();
		}
		
		protected override bool ZoomOutState()
		{
		    return this.panelNetwork.ZoomOutState();
		}
		
		/// <summary>
		/// A null result, from an unset callback or from the dialog, leaves zoom and scrolling
		/// unchanged. Otherwise the zoom is applied, the ranges are rebuilt for the new size, and
		/// the view returns to the origin.
		/// </summary>
		public override void ShowZoom()
		{
            int? value = ShowZoomNetworkDiagram?.Invoke(panelNetwork , networkDiagram , mppFile);
            if(value != null)
            {
                panelNetwork.ChangeZoom((int)value);
                NetworkSetHScrollMax();
                NetworkSetVScrollMax();
                panelNetwork.Invalidate(true);
                NetworkScrollToZero();
            }
        }
        #endregion
		#region Options
        /// <summary>
        /// Capability flags read by the shell to enable commands; inserting tasks is offered only
        /// when the screen is not ReadOnly.
        /// </summary>
        protected override void SetOptions()
        {
            CanGoTo = true;
            HasZoom = true;
            CanFilter = true;
            CanAutoFilter = false;
            HasSort = false;
            CanPrint = true;
            RaisesLoadProgressChanged = true;
            CanExpand = true;
            CanCollapse = true;
            CanViewTaskInformation = true;
            CanViewTaskNotes = true;
			
			if (!ReadOnly)
            	CanInsertNewTask = true;
		}
        
        /// <summary>
        /// Applying options means a full Fill from the application's current file and active view;
        /// it is skipped until the screen has been filled once.
        /// </summary>
        public override void ApplyOptions()
        {
            if (Filled)
            	Fill(Global.app.mFile, Global.app.activeView.View.Name);
        }
		#endregion
		#region Expand/Collapse
		/// <summary>
		/// Does nothing without a focused, non-null task. Recurring tasks with a RecurringTask
		/// object get the recurring dialog; every other task gets the normal info dialog with a
		/// null page argument.
		/// </summary>
		public override void TaskInformation()
		{
			if ((networkDiagram.FocusedTask == null) || (networkDiagram.FocusedTask.MppTask.IsNull))
				return;
				
			Task mppTask = networkDiagram.FocusedTask.MppTask;
			
			// Recurring is compared with true after a null check, so a missing flag counts as not
			// recurring.
			if (mppTask.Recurring != null && mppTask.Recurring == true && mppTask.RecurringTask != null) 
            	ShowReccuringTaskInfoDialog?.Invoke(mppTask);
            	
            else 
            	ShowTaskInfoDialog?.Invoke(mppTask ,  null);
		}
		
		/// <summary>
		/// Opens the same info dialog as TaskInformation, but passes "Notes" so the callback can
		/// pick that page.
		/// </summary>
		public override void TaskNotes()
		{
			if ((networkDiagram.FocusedTask == null) || (networkDiagram.FocusedTask.MppTask.IsNull))
				return;
				
			ShowTaskInfoDialog?.Invoke(networkDiagram.FocusedTask.MppTask , "Notes");
        }
		#endregion
		#region Expand/Collapse
		public override void ActionsAfterActivated()
		{
			base.ActionsAfterActivated();
			panelNetwork.Focus();
		}
        /// <summary>
        /// Reapplying options refills the diagram, so a screen that gets a new parent after being
        /// filled is rebuilt against the current file and view.
        /// </summary>
        protected void OnParentChanged(EventArgs e)
        {
        	if ((Parent != null) && Filled && (mppFile != null))
        	{
        		ApplyOptions();
        	}
        }
		#endregion

		/// <summary>
		/// Subproject tasks are expanded only when their subproject is loaded; others keep their
		/// collapsed flag. Positions are recalculated before the scroll ranges because the ranges
		/// read the recalculated size.
		/// </summary>
		public override void ExpandSelected()
		{
			foreach (NetworkDiagram.NetworkTask nTask in networkDiagram.SelectedTasks)
			{
				if ((!nTask.MppTask.IsSubproject) || (nTask.MppTask.IsSubprojectLoaded))
				{
					nTask.MppTask.Collapsed = false;
				}
			}

			networkDiagram.RecalculatePosition();
			
			NetworkSetHScrollMax();
            NetworkSetVScrollMax();
            
			Invalidate(true);
		}

        /// <summary>
        /// Returns early on an empty selection. Otherwise it collapses every selected task and then
        /// makes sure a visible block ends up selected.
        /// </summary>
        public override void CollapseSelected()
		{
			if ((networkDiagram.SelectedTasks == null) || (networkDiagram.SelectedTasks.Count == 0))
				return;

			foreach (NetworkDiagram.NetworkTask nTask in networkDiagram.SelectedTasks)
			{
				nTask.MppTask.Collapsed = true;	
			}
			
			networkDiagram.RecalculatePosition();
			
			NetworkSetHScrollMax();
            NetworkSetVScrollMax();
			
			// If the focused block is still visible it is reselected, which collapses the
			// selection to that single block.
			if (networkDiagram.FocusedTask.Visible)
			{
				networkDiagram.SelectBlock(networkDiagram.FocusedTask);
			}
			else
			{
				//try to find other visible task to mark selected:
				
				//1 - gather all visible tasks:
				NetworkDiagram.NetworkTask nTaskToMark = null;
				// Starts the best distance at the task count and keeps the visible selected task
				// with the smallest ManhattanDistance to the focused one. A strict comparison
				// means the first of equally near tasks wins, and nothing is selected when no
				// selected task stays visible.
				int currentDistance = networkDiagram.Tasks.Count;
				foreach (NetworkDiagram.NetworkTask nTask in networkDiagram.SelectedTasks)
				{
					if (nTask.Visible)
					{
						//2 - compare distance to the focused:
						if (currentDistance > NetworkDiagram.ManhattanDistance(nTask, networkDiagram.FocusedTask))
						{
							nTaskToMark = nTask;
							currentDistance = NetworkDiagram.ManhattanDistance(nTask, networkDiagram.FocusedTask);
						}
					}
				}
				if (nTaskToMark != null)
				{
					networkDiagram.SelectBlock(nTaskToMark);
				}
			}

            Invalidate(true);
		}

        /// <summary>
        /// Tasks above the given outline depth are expanded and the rest collapsed. With level 2,
        /// outline-level-1 tasks are expanded, and tasks at level 2 or deeper are collapsed, which
        /// hides anything below them.
        /// </summary>
        public override void ShowLevel(int level)
        {
            foreach (NetworkDiagram.NetworkTask nTask in networkDiagram.Tasks)
            {
                if (nTask.MppTask.OutlineLevel < level)
                    nTask.MppTask.Collapsed = false;
                else
                    nTask.MppTask.Collapsed = true;
            }

            networkDiagram.RecalculatePosition();

            NetworkSetHScrollMax();
            NetworkSetVScrollMax();

            Invalidate(true);
        }

		/// <summary>
		/// Clears the collapsed flag on every task, subprojects included, unlike ExpandSelected,
		/// then rebuilds positions and ranges.
		/// </summary>
		public override void ExpandAll()
		{
            foreach (NetworkDiagram.NetworkTask nTask in networkDiagram.Tasks)
            {
                nTask.MppTask.Collapsed = false;
            }

			networkDiagram.RecalculatePosition();
			
			NetworkSetHScrollMax();
            NetworkSetVScrollMax();
            
			Invalidate(true);
		}

        /// <summary>
        /// Both return values only report whether the action is allowed; no linking happens here.
        /// UnlinkTasks refuses when ReadOnly.
        /// </summary>
        public override bool LinkTasks()
        {
        	return true;
		}

        public override bool UnlinkTasks()
        {
			if (ReadOnly)
				return false;

            return true;
		}

        /// <summary>
        /// Checks the active view's task list, not this diagram's tasks; HasDataToPrint below
        /// checks the diagram instead.
        /// </summary>
        public override bool HasPrintData()
		{
            return Global.app.activeView.View.AllTasks.Count > 0;
		}

        /// <summary>
        /// Saves the diagram's zoom and offset before printing changes them; PrintEnd restores
        /// them. Stage 2 is the diagram-drawing stage that Print starts from.
        /// </summary>
        public override void PrintStart(Object sender, PrintEventArgs e)
		{
			networkDiagram.SaveSettings();

            base.PrintStart(sender, e);

            PrintData.LegendHeight = 130;
            PrintData.HeaderHeight = 30;
            PrintData.FooterHeight = 30;
            PrintData.Stage = 2;
		}

        /// <summary>
        /// The outer do-while renders and throws away pages while a page range is set and the
        /// running page count is still below FromPage. This advances PrintData's counters until the
        /// first requested page is reached.
        /// </summary>
        public override void Print(Object sender, PrintPageEventArgs e)
		{
			do
			{
                e.Graphics.Clear(Color.White);

				// Zoom is chosen once, on the first page, before any page has been counted; later
				// pages reuse it and the recorded SizeInPixels.
				if (PrintData.TotalPages == 0)
				{
					//Scaling type is setup in the print dialog
					switch (PageSettings.Scaling)
					{
						case ScalingType.Default:
							networkDiagram.SaveSettings();

              				networkDiagram.Zoom = 100;
						    break;
						case ScalingType.Adjust:
							networkDiagram.SaveSettings();
							
							networkDiagram.Zoom = PageSettings.AdjustTo;
						    break;

						// The usable height excludes the legend, header and footer bands. The
						// target size is the page area times the FitTo page counts; for example,
						// FitTo 2x1 on a 700x500 area gives 1400x500.
						case ScalingType.Fit:

							RectangleF printableArea = new RectangleF(e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, e.MarginBounds.Height - PrintData.LegendHeight - PrintData.HeaderHeight - PrintData.FooterHeight);
							
							networkDiagram.SaveSettings();
							float width = PageSettings.FitTo.Width * printableArea.Width;
							float height = PageSettings.FitTo.Height * printableArea.Height;
							
							// Starts at 101 so the first decrement tests 100 percent. Zoom then
							// drops one step at a time until the diagram fits the target or zoom
							// reaches 10.
							networkDiagram.Zoom = 101;
							do
							{
								--networkDiagram.Zoom;
								networkDiagram.SizePixelsReset();
							}
							while (networkDiagram.Zoom > 10 && (networkDiagram.SizePixels.Width > width || networkDiagram.SizePixels.Height > height));

							// Clamps the result to 10..100 and records it in AdjustTo, so the
							// settings show the zoom the fit produced.
							networkDiagram.Zoom = Math.Max(Math.Min(networkDiagram.Zoom, 100), 10);
						    networkDiagram.SizePixelsReset();
							PageSettings.AdjustTo = networkDiagram.Zoom;
						    break;
					}
					
					PrintData.SizeInPixels = networkDiagram.SizePixels;
				}
				
				//Print out the area on this page
				RectangleF printArea;
				PrintData.StartNewPage(e, out printArea);
				Rectangle oldClip = e.Graphics.Clip;
				e.Graphics.SetClip(printArea);
				
				//Depending on the PrintStage (graph, legend etc.) draw this page accordingly
				switch (PrintData.Stage)
				{
					case 2:
						// Shifts the diagram so this page's tile lands inside printArea. For page
						// column 2 with a 700-pixel width and a left edge of 50, Offset.X = -50 +
						// 700 = 650.
						networkDiagram.Offset = new PointF(-printArea.Left + (PrintData.PageColumn - 1)*printArea.Width, -printArea.Top + (PrintData.PageRow - 1)*printArea.Height);

						//Set offset so that the block will be draw in the good place
						networkDiagram.Draw(e.Graphics, networkDiagram.Zoom);
					    break;
						
					case AditionalPrintData.LEGEND_PAGE: //Legend Page
						PrintLegendPage(null, e);
					    break;
						
					case AditionalPrintData.BLANK_PAGE: //Fix for a bug in printing on a column that is not full.
						// On the blank stage, more pages are requested only while the page count
						// does not fill the last column.
						e.HasMorePages = (PrintData.TotalPages % PrintData.PageColumns) != 0;
					    break;
				}

                // The frame pen width scales with zoom: 50 percent zoom draws a 0.5-wide border.
                var zoomF = networkDiagram.Zoom / 100f;
			    e.Graphics.DrawRectangle(new Pen(Color.Black, zoomF), printArea.Left, printArea.Top, printArea.Width - 1, printArea.Height - 1);
				
				if (PrintData.Stage == 2)
				{//If there are more pages left to print.
					// More diagram pages remain while the rows or columns printed so far do not
					// yet cover the diagram's pixel height or width. When they do and legend pages
					// are chosen, one more page is forced for the legend stage.
					e.HasMorePages = (PrintData.PageRow * printArea.Height < PrintData.SizeInPixels.Height || PrintData.PageColumn * printArea.Width < PrintData.SizeInPixels.Width);
					if (e.HasMorePages == false && PageSettings.PrintLegend == LegendType.Legend_Pages)
					{
						PrintData.Stage = AditionalPrintData.LEGEND_PAGE;
						e.HasMorePages = true;
					}
				}
				else
				{//Not PrintData.Stage == 2
					if (PrintData.Legend && PageSettings.PrintLegend == LegendType.Legend_Pages)
					{//We only have one page to print, limit how many pages are printed.
							e.HasMorePages = false;
					}
				}
				
				// In print preview with many page rows, a page count that leaves the last column
				// partly filled triggers one extra blank page.
				if (PrintData.PrintPreview && (e.HasMorePages == false) && (PrintData.Stage != AditionalPrintData.BLANK_PAGE) && ((PrintData.TotalPages % PrintData.PageColumns) != 0) && PrintData.PageRows > AditionalPrintData.MAX_PRINTPREVIEW_PAGEROWS)
				{
					PrintData.Stage = AditionalPrintData.BLANK_PAGE;
					e.HasMorePages = true;
				}
				
				//Printing a specific range, no need to print more pages if we have printed the last page in the range.
				if (!(PrintData.PrintPreview) && e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages >= e.PageSettings.PrinterSettings.ToPage)
					e.HasMorePages = false;
				
				e.Graphics.SetClip(oldClip, AlveTra.PseudoDrawing.CombineMode.Replace);
			}
			while (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages < e.PageSettings.PrinterSettings.FromPage);

			if (!(e.HasMorePages))
			{
				// When the last page of one copy is done and copies remain, the counter drops and
				// PrintStart re-runs so the next copy starts again from stage 2.
				if (--AditionalPrintData.Copies > 0)
				{
					e.HasMorePages = true;
					PrintStart(sender, new PrintEventArgs());
				}
			}
		}

        public override void PrintLegend(PrintPageEventArgs e, RectangleF Where)
        {
            PrintUtility.DrawNetworkLegend(e.Graphics, Where, View, Global.HPPMode);
        }

        /// <summary>
        /// Puts the legend in a LegendHeight-tall band at the bottom of the margin area, just above
        /// the footer.
        /// </summary>
        public override void PrintLegendPage(Object sender, PrintPageEventArgs e)
		{
			Rectangle where = new Rectangle(e.MarginBounds.Left , e.MarginBounds.Bottom - PrintData.FooterHeight - PrintData.LegendHeight , e.MarginBounds.Width , PrintData.LegendHeight);
			PrintUtility.DrawNetworkLegend(e.Graphics, (RectangleF)where, View, Global.HPPMode);
		}

		public override void PrintEnd(Object sender, PrintEventArgs e)
		{
			base.PrintEnd(sender, e);
			networkDiagram.RestoreSettings();
		}
		
		/// <summary>
		/// Opens task information for every visible block under the pointer, then looks for a
		/// dependency line near the same point.
		/// </summary>
		public void panelNetwork_DoubleClick(Object sender, EventArgs e , Point mousePosition)
		{
			if (Filled && networkDiagram != null)
			{
				networkDiagram.MouseSelection = false;
				
				Point mouseLocation = mousePosition;
				PointF offset = new PointF(0, 0);
                offset.X = -networkDiagram.Offset.X;
                offset.Y =  -networkDiagram.Offset.Y;
				
                foreach (NetworkDiagram.NetworkTask nTask in networkDiagram.Tasks)
				{
					if (nTask.Visible)
					{
						PointF position = nTask.PositionPixels(offset, networkDiagram.Zoom);
						SizeF size = nTask.SizePixels(networkDiagram.Zoom);
						if (mouseLocation.X >= position.X && mouseLocation.X <= position.X + size.Width
						    && mouseLocation.Y >= position.Y && mouseLocation.Y <= position.Y + size.Height)
						{
							TaskInformation();
						}
					}
				}


				#region Dependencies double click
				//1 - get mouse position:
				var me = ((AlveTra.PseudoInteractions.MouseEventArgs)(object)(e));
				// Relation hits use the coordinates from the event arguments; block hits above use
				// the mousePosition parameter.
				int mouseX = me.X;
				int mouseY = me.Y;
				
				//2 - find relations that are close:
				var col = new ArrayList();
				// A path point counts only when its DistancePow value is below this starting
				// value, so a click far from every line selects no relation.
				var shortestDist = 100f;   //larger than the possibly shortest distance returned by DistancePow
				var nearestRelation = -1; //index of the relation nearest to the mouse 
				var selectionRegion = new RectangleF();
				
				// First pass: keep the indexes of relations whose region bounding box contains the
				// click. This is cheap and narrows the point-by-point search that follows.
				for (var i = 0; i < NetworkDiagram.allRelations.Count; i++)
				{
					selectionRegion = ((GraphicsPath) (object) (((MPPRelation)NetworkDiagram.allRelations[i]).RelRegion)).GetBounds();
					if (selectionRegion.Contains(mouseX, mouseY))
						col.Add(i); //pre-selecting possible targets
				}

				if (col.Count == 0)
					return;
				
				// Second pass: over the kept relations' path points, find the single point with
				// the smallest DistancePow to the click and keep its relation index.
				for (var j = 0; j < col.Count; j++)
				{
					var p = ((GraphicsPath) (object) ((MPPRelation)NetworkDiagram.allRelations[(int)col[j]]).RelRegion).PathPoints;
					for (var k = 0; k < p.Length; k++)
					{
						var d = AlveTra.Gantt_Chart.GanttControl.DistancePow(p[k].X, p[k].Y, mouseX, mouseY);
						if (d < shortestDist)
						{
							shortestDist = d;
							nearestRelation = (int)col[j];
						}
					}
				}
				//select task, related to the dependency:

				if (nearestRelation == -1)
				    return;

			    // The relation's RelTask becomes the dialog's last argument. The task whose
			    // Successors list holds this exact relation object becomes the middle argument.
			    var beginTask = ((MPPRelation)NetworkDiagram.allRelations[nearestRelation]).RelTask;
				Task endTask = null;
				
				// The break only ends the scan of one task's successors; the outer loop goes on,
				// so if several tasks held the relation, the last one found is used.
				for (var i = 0; i < mppFile.AllTasks.Count; i++)
				{
					var task = (Task)mppFile.AllTasks[i];
					if (task.Successors != null) 
					{
						for (var j = 0; j < task.Successors.Count; j++) 
						{
							if (task.Successors[j] == NetworkDiagram.allRelations[nearestRelation]) 
							{
								endTask = task;
								break;
							}
						}
					}
				}


                //after this - create dialog for targeted task
				if (endTask != null)
				{
                    ShowTaskDependencyDialog?.Invoke(mppFile , endTask , beginTask);
                    
					// After the dialog, the diagram is refilled and the shared relation list
					// cleared, so regions rebuild from the possibly edited dependencies; both
					// steps are skipped in ReadOnly mode.
					if (!ReadOnly)
					{
						networkDiagram.Fill();
					}
				}
				
				if (!ReadOnly)
					NetworkDiagram.allRelations.Clear();
				#endregion
			}
		}
		
		public void panelNetwork_Click(Object sender, System.EventArgs e)
		{
			Focus();
			panelNetwork.Focus();
		}
		
		/// <summary>
		/// Hit-tests visible blocks in task order and acts on the first one containing the pointer.
		/// If none is hit, it checks each block's plus/minus button; a miss on everything becomes a
		/// canvas click.
		/// </summary>
		public void panelNetwork_MouseDown(Object sender, MouseEventArgs e , Point mousePosition)
		{
			this.Focus();
			panelNetwork.Focus();
			if (this.Filled && this.networkDiagram != null)
			{
                Point mouseLocation = mousePosition;
				PointF offset = new PointF(0, 0);
                offset.X = -this.networkDiagram.Offset.X;
                offset.Y = -this.networkDiagram.Offset.Y;
                
                NetworkDiagram.NetworkTask.SelectedField field = this.networkDiagram.SelectedField;
				
				foreach (NetworkDiagram.NetworkTask nTask in this.networkDiagram.Tasks)
				{
					if (nTask.Visible)
					{
						PointF position = nTask.PositionPixels(offset, this.networkDiagram.Zoom);
						SizeF size = nTask.SizePixels(this.networkDiagram.Zoom);
						if (mouseLocation.X >= position.X && mouseLocation.X <= position.X + size.Width
						    && mouseLocation.Y >= position.Y && mouseLocation.Y <= position.Y + size.Height)
						{//Task selected
							// A right click first selects the block, so the context menu acts on
							// it.
							if (e.Button == MouseButtons.Right)
							{
								this.networkDiagram.SelectBlock(nTask);
								Invalidate(true);
								
								ShowTaskContextMenu?.Invoke();
								return;
							}
							else if (this.KeyControl)
							{//Control + LeftClick => Extend the selection
								// A Control-click on a selected block removes it from the
								// selection, unless it is the only selected block.
								if (nTask.Selected)
								{
									if (this.networkDiagram.SelectedTasks.Count > 1)
										this.networkDiagram.ShrinkSelection(nTask);
								}
								else
								{
									this.networkDiagram.ExtendSelection(nTask);
									
									this.networkDiagram.SelectedField = nTask.getSelectedField(mouseLocation);
									if (this.networkDiagram.SelectedField != null)
										this.networkDiagram.SelectedField.ctrl.Focus();
								}
							}
							else if (this.KeyShift)
							{//Shift + Leftclick => Select this task and all of its successors
								// Shift selects the children of a summary task, or the successors
								// of any other task, and adds the clicked block itself.
								if (nTask.MppTask.Summary.Bool)
									this.networkDiagram.SelectAllChildren(nTask);
								else
									this.networkDiagram.SelectAllSuccessors(nTask);
								this.networkDiagram.ExtendSelection(nTask);
								
								this.networkDiagram.SelectedField = nTask.getSelectedField(mouseLocation);
								if (this.networkDiagram.SelectedField != null)
									this.networkDiagram.SelectedField.ctrl.Focus();
							}
							else
							{//Simple left click => only this task
								// A plain click selects only this block and records the drag
								// anchor and start point that MouseUp uses to link or create
								// successors. MouseDrag is set only when the screen is editable.
								this.networkDiagram.SelectBlock(nTask);
								
								if (!this.ReadOnly)
									this.networkDiagram.MouseDrag = true;
								this.networkDiagram.MouseDownLocation = mouseLocation;
								this.networkDiagram.DragAnchor = nTask;
								Cursor = AlveTra.PseudoInteractions.CustomCursors.CursorCross;
								
								// Finds which field inside the block was clicked and focuses its
								// edit control, if the block has one there.
								this.networkDiagram.SelectedField = nTask.getSelectedField(mouseLocation);
								if (this.networkDiagram.SelectedField != null)
									this.networkDiagram.SelectedField.ctrl.Focus();
							}
							
							Invalidate(true);
							return;
						}
						else if (e.Button == MouseButtons.Left && nTask.HasPlusMinus)
						{
							// The plus/minus button sits one tenth of the block width in from its
							// left edge and 12 pixels above its top, and is the size of the first
							// plus/minus image.
							float x = position.X + size.Width/10;
							float y = position.Y - 12;
							float X = x + AlveTra.PseudoDrawing.PlusMinus.PlusMinusImages.Images[0].Width;
							float Y = y + AlveTra.PseudoDrawing.PlusMinus.PlusMinusImages.Images[0].Height;
							if (mouseLocation.X >= x && mouseLocation.X <= X
							    && mouseLocation.Y >= y && mouseLocation.Y <= Y)
							{//Button [+]/[-]
								this.networkDiagram.SelectBlock(nTask);
								
								var currentID = nTask.MppTask.ID;

								if (nTask.Collapsed)
								{
									if ((!nTask.MppTask.IsSubproject) || (nTask.MppTask.IsSubprojectLoaded))
									{
										nTask.MppTask.Collapsed = false;

										//Child tasks may not be in the list yet
										if (nTask.Children.Count != mppFile.NumberOfChildrenForTaskByOutlineLevel(nTask.MppTask))
										{
											mppFile.RemoveChildTasksFromTheList(nTask.MppTask, networkDiagram.allTasks);
											mppFile.AddChildTasksToTheList(nTask.MppTask, networkDiagram.allTasks, View);
											networkDiagram.Fill();
											
											// After the refill the task is found again by ID
											// rather than through nTask, and its block is
											// reselected.
											foreach (NetworkDiagram.NetworkTask findNTask in networkDiagram.Tasks)
											{
												if (findNTask.MppTask.ID == currentID)
												{
													networkDiagram.SelectBlock(findNTask);
													break;
												}
											}
										}
									}
								}
								else
								{
									nTask.MppTask.Collapsed = true;
								}
								
								networkDiagram.RecalculatePosition();
								
								NetworkSetHScrollMax();
            					NetworkSetVScrollMax();
            					
			            		Invalidate(true);
			            		return;
							}
						}
					}
				}
				
				// A click on empty canvas: the right button shows the screen menu; the left button
				// starts a rubber-band selection from this point.
				if (e.Button == MouseButtons.Right)
				{
					ShowContextMenuForScreen?.Invoke();
				}
				else
				{	//No block selected - (second click on the canvas)
					//mouse drag selection
					this.networkDiagram.MouseDownLocation = mouseLocation;
					this.networkDiagram.MouseSelection = true;
					Cursor = AlveTra.PseudoInteractions.CustomCursors.CursorCross;
				}

				Invalidate(true);
			}
		}

        /// <summary>
        /// Ends whichever gesture MouseDown started. The cursor is reset first, even when no
        /// gesture is active.
        /// </summary>
        public void panelNetwork_MouseUp(Object sender, AlveTra.PseudoInteractions.MouseEventArgs e, AlveTra.PseudoDrawing.Point mousePosition)
		{
			Cursor = AlveTra.PseudoInteractions.Cursors.Default;
			
			if (!this.networkDiagram.MouseSelection && !this.networkDiagram.MouseDrag)
				return;
			
			    Point mouseLocation = mousePosition;
				PointF offset = new PointF(0, 0);
                offset.X = -this.networkDiagram.Offset.X;
                offset.Y = -this.networkDiagram.Offset.Y;

				Point oldLocation = this.networkDiagram.MouseDownLocation;
				Point newLocation = mouseLocation;
				if (this.networkDiagram.MouseSelection)
				{//Rubberband selection
					// Swaps corners so the rectangle always runs from top-left to bottom-right. A
					// drag from (200,150) to (50,80) becomes (50,80) to (200,150).
					if (oldLocation.X > newLocation.X)
					{//Selection dragged from right to left
						int temp = oldLocation.X;
						oldLocation.X = newLocation.X;
						newLocation.X = temp;
					}
					if (oldLocation.Y > newLocation.Y)
					{//Selection dragged from bottom to top
						int temp = oldLocation.Y;
						oldLocation.Y = newLocation.Y;
						newLocation.Y = temp;
					}
					
					bool firstTimeBig = true;
					bool noTasks = false;
					
					foreach (NetworkDiagram.NetworkTask nTask in this.networkDiagram.Tasks)
					{
						if (nTask.Visible)
						{
							PointF position = nTask.PositionPixels(offset, this.networkDiagram.Zoom);
							SizeF size = nTask.SizePixels(this.networkDiagram.Zoom);
							var nTaskRectangleF = new RectangleF(position, size);
							var selectionRectangleF = new RectangleF(oldLocation.X, oldLocation.Y, newLocation.X - oldLocation.X, newLocation.Y - oldLocation.Y);
							if (!RectangleF.Intersect(nTaskRectangleF, selectionRectangleF).IsEmpty)
							{
								// The first block hit clears the old selection, unless Control or
								// Shift is held; every block hit is then added.
								if (firstTimeBig)
								{
									if (!this.KeyControl && !this.KeyShift)
										networkDiagram.ClearSelection();
									firstTimeBig = false;
								}
								this.networkDiagram.ExtendSelection(nTask);
								// noTasks becomes true once any block intersects the rectangle.
								noTasks = true;
							}
						}
					}
					
					// A rectangle touching no block creates a new task when editing is allowed and
					// it is wider or taller than 10 pixels; a small stray drag does nothing.
					if (!noTasks && !ReadOnly)
					{//No tasks, not read-only => implies a new tasks creation
						Rectangle selection = new Rectangle(oldLocation.X , oldLocation.Y , newLocation.X - oldLocation.X , newLocation.Y - oldLocation.Y);
						if (selection.Width > 10 || selection.Height > 10)
						{//This rectangle is big enough to be a new task => dragged in area is big enough to be considered new task
							networkDiagram.AddNewTask();
							Filled = true;
						}
					}
					this.networkDiagram.MouseSelection = false;
				}
				else
				{//Block dragging
                    // Dropping on another block links it to the anchor. Dropping back on the
                    // anchor does nothing. Dropping on empty canvas adds a successor task. The
                    // early returns skip the final repaint.
                    this.networkDiagram.MouseDrag = false;
					if (ReadOnly)
						return;

					foreach (NetworkDiagram.NetworkTask nTask in this.networkDiagram.Tasks)
					{
						if (nTask.Visible)
						{
							PointF position = nTask.PositionPixels(offset, networkDiagram.Zoom);
							SizeF size = nTask.SizePixels(networkDiagram.Zoom);
							var nTaskRectF = new AlveTra.RectangleF(position, size);
							if (nTaskRectF.Contains(new PointF(mouseLocation.X, mouseLocation.Y)))
							{
								if (nTask != networkDiagram.DragAnchor)
								{
									networkDiagram.LinkTasks(nTask);
								}
								
								return;
							}
						}
					}
					
					networkDiagram.AddNewSuccessorTask();
					Filled = true;
				}

				panelNetwork.Invalidate(true);
		}

		/// <summary>
		/// Stores the pointer position in the diagram, which IsOverTask and drawing use. The cursor
		/// changes only when no selection or drag is running, and every move repaints so a rubber
		/// band or drag can follow the pointer.
		/// </summary>
		public void panelNetwork_MouseMove(Object sender, AlveTra.PseudoInteractions.MouseEventArgs e, AlveTra.PseudoDrawing.Point mousePosition)
		{
			Point newLocation = mousePosition;
			
			networkDiagram.MouseLocation = newLocation;
			
			if (!networkDiagram.MouseSelection && !networkDiagram.MouseDrag)
			{//Simple mouse move
				if (networkDiagram.IsOverTask())
				{
					Cursor = AlveTra.PseudoInteractions.CustomCursors.CursorCross;
				}
				else
				{
					Cursor = AlveTra.PseudoInteractions.Cursors.Default;
				}
			}

			Invalidate(true);
		}
		
		/// <summary>
		/// Wheel delta is negated, so rolling forward scrolls up. The result is clamped to the bar
		/// range: Value 40 with Delta 120 gives -80, clamped to 0. The Scroll handler is then
		/// called so Offset.Y follows.
		/// </summary>
		private void panelNetwork_MouseWheel(object sender, AlveTra.PseudoInteractions.MouseEventArgs e)
		{
			int value = -e.Delta;
            int newValue = vScrollBarNetwork.Value + value;
            vScrollBarNetwork.Value = Math.Min(Math.Max(vScrollBarNetwork.Minimum, newValue), vScrollBarNetwork.Maximum);
            vScrollBarNetwork_Scroll(vScrollBarNetwork, new AlveTra.PseudoInteractions.ScrollEventArgs(vScrollBarNetwork.Value));
            this.Invalidate(true);
		}
		private void SNetworkDiagram_GotFocus(object sender, EventArgs e)
		{
			panelNetwork.Focus();
		}
		
		public void SNetworkDiagram_MouseWheel(Object sender, AlveTra.PseudoInteractions.MouseEventArgs e)
		{
			panelNetwork_MouseWheel(sender, e);
		}
		#endregion

        /// <summary>
        /// Only the diagram is disposed here; the cached print computations are released through
        /// ResetPagesCounters.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (networkDiagram != null)
                networkDiagram.Dispose();
        }

        /// <summary>
        /// Forwards the diagram's fill progress as this screen's load progress, which SetOptions
        /// advertises through RaisesLoadProgressChanged.
        /// </summary>
        private void networkDiagram_FillProgressChanged(int _NewValue)
        {
            OnLoadProgressChanged(_NewValue);
        }

        /// <summary>
        /// Lazily builds the page layout for the chosen scaling: Default uses 100 percent, Adjust
        /// uses AdjustTo, and Fit searches for a zoom. Every later read returns the cache until it
        /// is reset.
        /// </summary>
        public NetworkPrintComputations NetworkPrintComputations
        {
            get
            {
                if (_NetworkPrintComputations == null) //If the NetworkPrintComputations are not calculated, calculate them
                {
                    var printerSettings = PageSettings.GetPrinterSettings();
                    var UsefullSize = PrintEngine.GetUsefulAreaOfThePage(printerSettings.DefaultPageSettings).Size;
                    PrintStart(this, ref UsefullSize);

                    switch (this.PageSettings.Scaling)
                    {
                        case ScalingType.Default: //Calculate _NetworkPrintComputations with zoom = 100
                            _NetworkPrintComputations = new NetworkPrintComputations(networkDiagram, this.PageSettings, 100, UsefullSize);
                            _NetworkPrintComputations.Compute();
                            break;

                        case ScalingType.Adjust: //Calculate _NetworkPrintComputations with zoom = PrintSettings.Adjust
                            _NetworkPrintComputations = new NetworkPrintComputations(networkDiagram, this.PageSettings, this.PageSettings.AdjustTo, UsefullSize);
                            _NetworkPrintComputations.Compute();
                            break;

                        case ScalingType.Fit:
                            // Fit estimates a starting zoom from the 100-percent size. With FitTo
                            // width 1, a usable width of 700 and a diagram 1400 wide, the width
                            // term is 50; the height term is computed the same way, the smaller
                            // one wins, and the result is clamped to 10..100.
                            int zoom1;
				
                            Cursor = AlveTra.PseudoInteractions.Cursors.WaitCursor;
				
                            //Temporarily set zoom = 100 in order to hold correct sizes
                            networkDiagram.SaveSettings();
                            networkDiagram.Zoom = 100;
                            networkDiagram.SizePixelsReset();
				
                            //Calculate first accepted zoom
                            zoom1 = (int) (this.PageSettings.FitTo.Width*UsefullSize.Width*100/networkDiagram.SizePixels.Width);
                            zoom1 = Math.Min((int) (this.PageSettings.FitTo.Height*UsefullSize.Height*100/networkDiagram.SizePixels.Height), zoom1);
                            zoom1 = Math.Max(Math.Min(100, zoom1), 10);
				
                            // Settings are restored before the page loop, so the temporary
                            // 100-percent zoom does not stay on the screen's diagram.
                            networkDiagram.RestoreSettings();

                            //Calculate NetworkPrintComputations with descending zoom until pages fit in the this.PageSettings.FitTo
                            for (int i = zoom1; i >= 10; --i)
                            {
                                _NetworkPrintComputations = new NetworkPrintComputations(networkDiagram, this.PageSettings, i, UsefullSize);
                                _NetworkPrintComputations.Compute(true);
                                if (_NetworkPrintComputations.NumberOfColumns <= this.PageSettings.FitTo.Width && _NetworkPrintComputations.NumberOfRowsWithTasks <= this.PageSettings.FitTo.Height)
                                    break;
                                if (i > 10) _NetworkPrintComputations.Dispose();
                            }
                            // The loop used a quicker Compute(true); this call computes every page
                            // of the chosen layout.
                            _NetworkPrintComputations.Compute(); //Calculates all pages
				
                            //Restore cursor
                            Cursor = AlveTra.PseudoInteractions.Cursors.Default;
                            break;
                    }
                } //End if (_NetworkPrintComputations == null)

                return _NetworkPrintComputations;
            }
            // Disposes the old layout before replacing it; assigning null is how
            // ResetPagesCounters forces a rebuild.
            set
            {
                if (_NetworkPrintComputations != null)
                {
                    _NetworkPrintComputations.Dispose();
                }
                _NetworkPrintComputations = value;
            }
        }

        /// <summary>
        /// Resets the layout, then sets the shared block font to a quarter of a block's height at
        /// the print zoom. Reading NetworkPrintComputations here rebuilds the layout, and Tasks[0]
        /// requires at least one task.
        /// </summary>
        void IPrintable.PrintStart(RectangleF UsefullPageSize)
        {
            ResetPagesCounters();

            using (var tempBitmap = new Bitmap(1, 1))
            {
        		var MeasureGr = Measurement.Graphics;
				var firstTask = (NetworkDiagram.NetworkTask)networkDiagram.Tasks[0]; //This is a kluge since we don't have an idea about the height and everything does not fit correctly
				NetworkDiagram.NetworkTask.font = NetworkDiagram.FontForHeight(MeasureGr, firstTask.SizePixels(NetworkPrintComputations.Zoom).Height / 4, NetworkPrintComputations.Zoom, false);
				MeasureGr.Dispose();
            }
        }

        /// <summary>
        /// Dropping the layout at the end means the next print job recomputes it from fresh
        /// settings.
        /// </summary>
        void IPrintable.PrintEnd()
        {
            ResetPagesCounters();
        }

        /// <summary>
        /// These counts all read the lazy layout, so the first one asked for builds it.
        /// </summary>
        public int NumberOfColumns
        {
            get { return NetworkPrintComputations.NumberOfColumns; }
        }

        public bool HasDataToPrint
        {
            get { return networkDiagram.Tasks.Count > 0; }
        }

        public int NumberOfRows
        {
            get { return NetworkPrintComputations.NumberOfRows; }
        }

        public void ResetPagesCounters()
        {
            NetworkPrintComputations = null;
        }

        string IPrintable.Name
        {
            get { return mppFile.ProjectHeader.ProjectTab; }
        }
		
		/// <summary>
		/// Draws the page frame through the base helper, clips to the margins, then draws either a
		/// diagram tile or a notes page, depending on the type of that page's entry.
		/// </summary>
		public void PrintPage(PrintPageEventArgs e, int index)
		{
			PrintPage(this, ref e, this, index);
            e.Graphics.SetClip(e.MarginBounds);

            object _PageInfo = NetworkPrintComputations.PagesInfo[index];

            if (_PageInfo is PageInfoNetwork)
            {
                PageInfoNetwork pageInfo = (PageInfoNetwork)_PageInfo;
                NetworkPrintComputations.PrintPage(e, pageInfo);
            }

            if (_PageInfo is PageInfoNotes)
            {
                PageInfoNotes pageInfo = (PageInfoNotes)_PageInfo;
                NotesPrintComputations.PrintPage(e , pageInfo.Lines, pageInfo.Zoom);
            }
		}

        /// <summary>
        /// The blank flag comes from the computed page list; SetPageIsBlank does not change it.
        /// </summary>
        public bool IsPageBlank(int index)
        {
            return ((PageInfoBase)NetworkPrintComputations.PagesInfo[index]).IsBlank;
        }

        public void SetPageIsBlank(int index)
        {

        }

        /// <summary>
        /// Returns the printer's default page settings rather than the screen's own PageSettings
        /// object.
        /// </summary>
        PageSettings IPrintable.PageSettings
        {
            get { return PageSettings.GetPrinterSettings().DefaultPageSettings; }
        }

        public int NumberOfPages
        {
            get { return NetworkPrintComputations.PagesInfo.Count; }
        }

#region _Localized_I_Messages
		private void menuContextTaskInformation_Click(object sender , EventArgs e)
		{
			TaskInformation();
        }
		
		private void menuContextTaskNotes_Click(object sender , EventArgs e)
		{
			TaskNotes();
		}
		
		private void menuContextSplit_Click(object sender , EventArgs e)
		{

		}

        private void menuContextZoom_Click(object sender , EventArgs e)
        {
        	ShowZoom();
		}
		
		private void NetworkContextMenu_Popup(object sender , EventArgs e)
		{

		}
		
		/// <summary>
		/// The hyperlink menu handlers act on the focused block's task and assume a focused block
		/// exists.
		/// </summary>
		private void menuContextHyperlinkOpen_Click(object sender , EventArgs e)
		{
			OpenHyperlink(networkDiagram.FocusedTask.MppTask);
		}
		
		private void menuContextHyperlinkOpenNewWnd_Click(object sender , EventArgs e)
		{
			OpenHyperlink(networkDiagram.FocusedTask.MppTask);
		}
		
		private void menuContextHyperlinkCopy_Click(object sender , EventArgs e)
		{
			CopyHyperlink(networkDiagram.FocusedTask.MppTask);
		}
		
		private void menuContextHyperlinkAddFav_Click(object sender , EventArgs e)
		{
			AddHyperlinkToFavourites(networkDiagram.FocusedTask.MppTask);
        }
		
        public void SetLanguage(bool ByPass)
		{

		}
#endregion
		
		/// <summary>
		/// Selects the task with that ID, raises a selection change, and scrolls so the block is
		/// near the view's center.
		/// </summary>
		public override void GoToID(Object mObject, int mID)
        {
            NetworkDiagram.NetworkTask fTask = this.networkDiagram.TaskWithID(mID);
            if (fTask != null)
            {
                // Both bars get RaiseEvents before their Value is set below; the ValueChanged
                // handlers wired in InitializeComponent copy the value into the diagram offset.
                vScrollBarNetwork.RaiseEvents = true;
                hScrollBarNetwork.RaiseEvents = true;

                this.networkDiagram.SelectBlock(fTask);
                this.RaiseSelectionChanged(this, this.networkDiagram.SelectedTasks);

                SizeF size = fTask.SizePixels(networkDiagram.Zoom);
                // Position is scaled by 1.4 times the block size to give a pixel point. With
                // Position.X 3 and width 100 that is 420; in a 360-pixel panel, hValue = 420 - 180
                // + 100 = 340.
                PointF mPoint = new PointF(fTask.Position.X, fTask.Position.Y);
                mPoint.X *= size.Width * 1.4F;
                mPoint.Y *= size.Height * 1.4F;

                float hValue = mPoint.X - panelNetwork.Width / 2 < 0 ? mPoint.X : mPoint.X - panelNetwork.Width / 2 + size.Width;
                float vValue = mPoint.Y - panelNetwork.Height / 2 < 0 ? mPoint.Y - size.Height : mPoint.Y - panelNetwork.Height / 2 + size.Height;

                // Values beyond the bar's Maximum are clamped to it.
                this.hScrollBarNetwork.Value = (int)(hValue > hScrollBarNetwork.Maximum ? hScrollBarNetwork.Maximum : hValue);
                this.vScrollBarNetwork.Value = (int)(vValue > vScrollBarNetwork.Maximum ? vScrollBarNetwork.Maximum : vValue);
            }


        }

        public override void GoToDate(DateTime mDate)
        {
        }

        public override void showAssignResources()
        {
        }
    }
}
