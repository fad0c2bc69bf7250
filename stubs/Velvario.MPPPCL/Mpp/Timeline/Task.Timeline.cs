// Stand-in for the maker's project-file library Velvario.MPPPCL: where a span of dates lies on a timeline view.
using System;

namespace Velvario.MPPPCL.Mpp
{
    public partial class Task
    {
        /// <summary>
        /// The x of a span's ends on a view whose bars start at the view's StartDate: days from it times mStep. With day or
        /// longer units a start at or before the default start time counts from midnight, a finish at or after the default
        /// end time to the next midnight (the view's StartDate likewise).
        /// </summary>
        public void SetDrawStartFinish(out double mStart, out double mFinish, DateTime StartDate, DateTime FinishDate, float mStep, ViewData mView)
        {
            DateTime origin = mView.StartDate;
            if (mView.Timescale.BottomTier.Units >= TimescaleUnits.Days)
            {
                TimeSpan dayStart = ParentFile.DateTimeSettings.DefaultStartTimeAsDate.TimeOfDay;
                TimeSpan dayEnd = ParentFile.DateTimeSettings.DefaultEndTimeAsDate.TimeOfDay;
                origin = origin.TimeOfDay <= dayStart ? origin.Date : origin;
                StartDate = StartDate.TimeOfDay <= dayStart ? StartDate.Date : StartDate;
                FinishDate = FinishDate.TimeOfDay >= dayEnd ? FinishDate.Date.AddDays(1) : FinishDate;
            }
            mStart = (StartDate - origin).TotalDays * mStep;
            mFinish = (FinishDate - origin).TotalDays * mStep;
        }
    }
}
