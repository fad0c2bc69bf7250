/*
 * Shows a project's resources as team members in a planner screen made of a grid control and a
 * planner control. Fill reprocesses resource data, adjusts row height and rollup, wraps every
 * resource in a TeamMemberItem, hands the file, view and items to both controls, then scrolls to a
 * start date. The planner control reports user actions through three delegates set in the
 * constructor, and they are routed to the actions listener or to a full refill. Zooming steps each
 * timescale tier one unit up or down, then redraws the planner and scrolls it back to its current
 * date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using AlveTra.Gantt_Chart;
using AlveTra.GridControl;
using AlveTra.PMO.TeamMembersPlanner.Models;
using AlveTra.Screens;
using AlveTra.PseudoDrawing;

namespace AlveTra.PMO.TeamMembersPlanner
{
	public class STeamMembersPlanner : ScreenControl, IPrintable
	{
		public readonly GridControl.GridControl GridControl;
		public readonly TeamMembersPlannerControl TeamMembersPlannerControl;

		/// <summary>
		/// Starts as an empty array so readers never see null before the first Fill.
		/// </summary>
		public IReadOnlyList<TeamMemberItem> Items { get; private set; } = new TeamMemberItem[0];

		/// <summary>
		/// Receives dialog and scroll requests from this screen; most calls use ?. and are skipped
		/// when it is null.
		/// </summary>
		private ITeamMembersPlannerControlActionsListener m_PlannerControlActionsListener;

		public STeamMembersPlanner(
			GridControl.GridControl gridControl, 
			TeamMembersPlannerControl teamMembersPlannerControl,
			ITeamMembersPlannerControlActionsListener plannerControlActionsListener)
		{
			GridControl = gridControl;
			TeamMembersPlannerControl = teamMembersPlannerControl;
			m_PlannerControlActionsListener = plannerControlActionsListener;

			// Wiring these delegates here means the control's dialog and refresh requests reach
			// this screen from construction on.
			TeamMembersPlannerControl.ShowTimescaleDialog = TeamMembersPlannerControl_ShowTimescaleDialog;
			TeamMembersPlannerControl.ShowTaskInformationDialog = TeamMembersPlannerControl_ShowTaskInformationDialog;
			TeamMembersPlannerControl.RefreshScreenController = TeamMembersPlannerControl_RefreshScreenController;

		}

		public override void ScrollVTo(int index)
		{
			m_PlannerControlActionsListener?.SetVerticalScrollValue(index);
		}

		/// <summary>
		/// The current date is read before Fill because Fill ends by calling GoToDate with the
		/// view's scroll date or the status date, which would move the planner away from where the
		/// user was.
		/// </summary>
		private void TeamMembersPlannerControl_RefreshScreenController(bool newItems, bool preserveScroll)
		{
			var currentDate = TeamMembersPlannerControl.CurrentDate;

			Global.app.SwitchFill = true;
			Fill(View.mFile, View.Name);

			if (preserveScroll)
			{
				TeamMembersPlannerControl.ScrollToDate(currentDate);
			}

			this.Invalidate(true);
		}

		private void TeamMembersPlannerControl_ShowTaskInformationDialog(Task task)
		{
			// Null tasks are ignored so the listener is only asked to show a real task.
			if (task == null) return;

			m_PlannerControlActionsListener?.ShowTaskInformationDialog(task);
		}

		private void TeamMembersPlannerControl_ShowTimescaleDialog()
		{
			m_PlannerControlActionsListener?.ShowTimescaleDialog();
		}


		public bool HasDataToPrint { get; }

		public int NumberOfPages { get; }

		public int NumberOfRows { get; }

		public int NumberOfColumns { get; }

		PageSettings IPrintable.PageSettings { get; }

		public bool IsPageBlank(int index)
		{
			return true;
		}

		public void PrintEnd()
		{
		}

		public void PrintPage(PrintPageEventArgs e, int index)
		{
		}

		public void PrintStart(RectangleF UsefullPageSize)
		{
		}

		public void ResetPagesCounters()
		{
		}

		public void SetPageIsBlank(int index)
		{
		}

		/// <summary>
		/// Marks this screen as both the application's active and upper view.
		/// </summary>
		public void Draw(Graphics g)
		{
			Global.app.activeView = this;
			Global.app.upperView = this;
		}

		private void SetItems()
		{
			// Builds one TeamMemberItem per resource in View.AllResources; with no view the list
			// is empty.
			Items = View?.AllResources.Cast<Resource>().Select(resource => new TeamMemberItem(resource)).ToArray() ??
			        new TeamMemberItem[0];
		}

		public override void Fill(MPPFile mFile, string ViewName)
		{
			if (mFile == null) return;
			mFile.reprocessResourceData();

			// Only raises the row height to the team planner bar height, never lowers it, so a bar
			// always fits its row.
			if (View != null && View.MinRowHeight < View.TPLayout.BarHeightTeamPlanner)
			{
				View.MinRowHeight = View.TPLayout.BarHeightTeamPlanner;
			}

			foreach (Resource item in View.GetAllResources(true))
			{
				item.RollupLevel = View.TPLayout.Rollup;
			}

			// Base filling runs after resource data and rollup levels are set, and items are built
			// only afterwards, so the controls are initialised from that prepared view.
			base.Fill(mFile, ViewName);
			Filled = true;

			SetItems();

			GridControl?.Init(mFile, View);
			TeamMembersPlannerControl?.Init(View, Items);

			SetOptions();

			var g_Activedate = View.ScrollDate;
			// With no saved scroll date, the status date is used when it differs from the finish
			// date or when the finish date is on or after the current date; otherwise the date
			// stays DateTime.MinValue.
			if (g_Activedate == DateTime.MinValue)
			{
				if (DateTime.Compare(mFile.ProjectHeader.DateStatus.Date, mFile.ProjectHeader.FinishDate.Date) != 0 ||
				    DateTime.Compare(mFile.ProjectHeader.FinishDate.Date, mFile.ProjectHeader.CurrentDate.Date) >= 0)
				{
					g_Activedate = mFile.ProjectHeader.DateStatus;
				}
			}

			GoToDate(g_Activedate);

			this.Invalidate(true);
		}

		public override void Fill(bool keepScroll, MPPFile mFile, string ViewName)
		{
			base.Fill(keepScroll, mFile, ViewName);
		}

		protected override void SetOptions()
		{
			CanCollapse = true;
			CanExpand = false;
			CanIndent = false;
			CanOutdent = false;
			HasTimescale = true;
			HasZoom = true;
			CanInsert = false;
			CanSelectAll = false;
			CanFind = false;
			CanGoTo = false;
			CanFilter = false;
			CanAutoFilter = false;
			CanProgressLines = false;
			HasSort = false;
			CanCopy = false;
			CanExport = false;
			CanViewTaskInformation = true;
			CanChangeTable = false;
			CanPrint = false;
			CanScrollToTask = false;
			CanViewTaskNotes = true;
			HasLayout = false;
			HasGridlines = true;
			CanGroup = false;
			CanFillControlsAgain = true;
			HasSplitter = true;
			CanInsertNewTask = false;
		}

		protected override bool ZoomInState()
		{
			// Zooming in stays available until the middle tier reaches Minutes.
			return (View.Timescale.MiddleTier.Units != UnitsTypes.Minutes);
		}

		protected override bool ZoomOutState()
		{
			// Zooming out stays available until the bottom tier reaches QuarterYear.
			return !(View.Timescale.BottomTier.Units == UnitsTypes.QuarterYear);
		}

		public override void ZoomIn()
		{
			Timescale timescale = View.Timescale;
			// Steps rely on the UnitsTypes integer order, with Minutes at the low end. The top
			// tier is compared with the middle tier before the middle one changes, so a tier never
			// steps while it equals the tier below; if top and middle share a unit, top stays and
			// middle and bottom each step down.
			if (timescale.TopTier.Units != timescale.MiddleTier.Units)
			{
				timescale.TopTier.Units = (UnitsTypes) ((int) timescale.TopTier.Units - 1);
				// The first argument picks the tier for the default label: 3 top, 2 middle, 1
				// bottom.
				timescale.TopTier.Label = View.mFile.DatePattern.GetTimescaleDefaultID(3, timescale.TopTier.Units);
			}

			if (timescale.MiddleTier.Units != timescale.BottomTier.Units)
			{
				timescale.MiddleTier.Units = (UnitsTypes) ((int) timescale.MiddleTier.Units - 1);
				timescale.MiddleTier.Label = View.mFile.DatePattern.GetTimescaleDefaultID(2, timescale.MiddleTier.Units);
			}

			if (timescale.BottomTier.Units != UnitsTypes.Minutes)
			{
				timescale.BottomTier.Units = (UnitsTypes) ((int) timescale.BottomTier.Units - 1);
				timescale.BottomTier.Label = View.mFile.DatePattern.GetTimescaleDefaultID(1, timescale.BottomTier.Units);
			}

			// When GanttUnit.Compare reports false for the bottom and middle unit and count pairs,
			// the bottom count is copied from the middle tier.
			if (!GanttUnit.Compare(timescale.BottomTier.Units, timescale.BottomTier.Count, timescale.MiddleTier.Units,
				timescale.MiddleTier.Count))
			{
				timescale.BottomTier.Count = timescale.MiddleTier.Count;
			}


			TeamMembersPlannerControl.RedrawWindowToAccommodateTimescaleChanges(false);
			TeamMembersPlannerControl.ScrollToDate(TeamMembersPlannerControl.CurrentDate);

			this.Invalidate(true);
		}

		public override void ZoomOut()
		{
			Timescale timescale = View.Timescale;
			// Mirrors ZoomIn from the bottom up: the bottom tier moves only while it differs from
			// the middle tier, and the middle and top tiers stop at QuarterYear.
			if (timescale.BottomTier.Units != timescale.MiddleTier.Units)
			{
				timescale.BottomTier.Units = (UnitsTypes) ((int) timescale.BottomTier.Units + 1);
				timescale.BottomTier.Label = View.mFile.DatePattern.GetTimescaleDefaultID(1, timescale.BottomTier.Units);
			}

			if (timescale.MiddleTier.Units != UnitsTypes.QuarterYear)
			{
				timescale.MiddleTier.Units = (UnitsTypes) ((int) timescale.MiddleTier.Units + 1);
				timescale.MiddleTier.Label = View.mFile.DatePattern.GetTimescaleDefaultID(2, timescale.MiddleTier.Units);
			}

			if (timescale.TopTier.Units != UnitsTypes.QuarterYear)
			{
				timescale.TopTier.Units = (UnitsTypes) ((int) timescale.TopTier.Units + 1);
				timescale.TopTier.Label = View.mFile.DatePattern.GetTimescaleDefaultID(3, timescale.TopTier.Units);
			}

			if (!GanttUnit.Compare(timescale.BottomTier.Units, timescale.BottomTier.Count, timescale.MiddleTier.Units,
				timescale.MiddleTier.Count))
			{
				timescale.BottomTier.Count = timescale.MiddleTier.Count;
			}

			TeamMembersPlannerControl.RedrawWindowToAccommodateTimescaleChanges(false);
			TeamMembersPlannerControl.ScrollToDate(TeamMembersPlannerControl.CurrentDate);

			this.Invalidate(true);
		}

		public override void ShowZoom()
		{
			m_PlannerControlActionsListener.ShowZoomDialog();
		}

		public override void GoToDate(DateTime mDate)
		{
			TeamMembersPlannerControl.ScrollToDate(mDate);

			TeamMembersPlannerControl.Invalidate(true);
		}
	}
}
