/*
 * Holds a start date and a week count, set once in the constructor and only read back through two
 * getters.
 */
using System;

namespace Velvario.HPV_Solo.Screens.Calendar
{
    public class CalendarZoomModel
    {
        private DateTime _startDate;

        private int _weeks;

        public CalendarZoomModel(DateTime startDate, int weeks)
        {
            _startDate = startDate;
            _weeks = weeks;
        }

        public DateTime GetStartDate()
        {
            return _startDate;
        }

        public int GetWeeks()
        {
            return _weeks;
        }
    }
}
