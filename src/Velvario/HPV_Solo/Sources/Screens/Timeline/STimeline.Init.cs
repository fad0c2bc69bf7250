using System;
using AlveTra;
using AlveTra.Gantt_Chart;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.HPV_Solo.Sources.Screens.Timeline
{
    public partial class STimeline
    {
        /// <summary>
        /// Takes the open project and the date range (the whole project until one is set), sorts the timeline's tasks in that
        /// range into bars and milestones, and gives the bars panel a Gantt of the bars and the milestones panel one of the
        /// milestones, on the view's timescale; the rows are laid out again at the next paint.
        /// </summary>
        private void Init()
        {
            // Without an open project there is nothing to chart, so the panels keep whatever
            // Gantts they already had.
            mFile = Global.app.mFile;
            if (mFile == null)
            {
                return;
            }

            // MinValue means no range has been picked yet, so a range chosen later is kept across
            // calls.
            if (startDate == DateTime.MinValue)
            {
                startDate = mFile.EarliestStart;
                finishDate = mFile.ProjectHeader.FinishDate;
            }
            dateFormat = "d";

            // The Gantts below get copies of the task lists, so the rows have to be worked out
            // first.
            CalculateRows();
            mainPanel.mGantt = new Gantt(mFile, View, mainPanel, new ArrayList(mainPanelTasks), this);
            milestonesPanel.mGantt = new Gantt(mFile, View, milestonesPanel, new ArrayList(milestonePanelTasks), this);
            mTimescale = mainPanel.mGantt.mTimescale;
            shouldRecalcultateRows = true;
        }
    }
}
