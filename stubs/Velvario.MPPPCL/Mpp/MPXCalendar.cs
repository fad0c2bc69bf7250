// Stand-in for the maker's project-file library Velvario.MPPPCL: a working-time calendar.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// Working days and hours of the week, with exceptions for date ranges, and the working-time arithmetic
    /// the schedule and the views ask of them.
    /// </summary>
    public class MPXCalendar
    {
        public class CalendarException
        {
            public DateTime From, To;
            public bool Working;
            public TimeSpan[] Hours = new TimeSpan[0];
        }

        MPPFile mFile;
        public string Name = "Standard";
        public int UniqueID = 1;
        /// <summary>Per day of the week (Sunday = 0): 1 working, 0 non-working.</summary>
        public int[] Days = new int[7];
        /// <summary>Per day of the week: the working ranges as from/to pairs of times of day.</summary>
        public TimeSpan[][] Hours = new TimeSpan[7][];
        public List<CalendarException> Exceptions = new List<CalendarException>();

        public MPXCalendar(MPPFile file)
        {
            mFile = file;
            for (int i = 0; i < 7; i++)
                Hours[i] = new TimeSpan[0];
        }

        /// <summary>Monday to Friday, 8:00-12:00 and 13:00-17:00.</summary>
        public void SetStandard()
        {
            TimeSpan[] day = { TimeSpan.FromHours(8), TimeSpan.FromHours(12), TimeSpan.FromHours(13), TimeSpan.FromHours(17) };
            for (int i = 0; i < 7; i++)
            {
                Days[i] = i == 0 || i == 6 ? 0 : 1;
                Hours[i] = Days[i] == 1 ? day : new TimeSpan[0];
            }
            Exceptions.Clear();
        }

        public bool SameCalendar(MPXCalendar other)
        {
            for (int i = 0; i < 7; i++)
                if (Days[i] != other.Days[i] || !Hours[i].SequenceEqual(other.Hours[i]))
                    return false;
            return Exceptions.Count == 0 && other.Exceptions.Count == 0;
        }

        /// <summary>The working ranges of a day, as from/to times of day.</summary>
        TimeSpan[] DayHours(DateTime date)
        {
            CalendarException e = Exceptions.LastOrDefault(x => date.Date >= x.From.Date && date.Date <= x.To.Date);
            if (e != null)
                return e.Working ? e.Hours : new TimeSpan[0];
            int d = (int)date.DayOfWeek;
            return Days[d] > 0 ? Hours[d] : new TimeSpan[0];
        }

        public bool isWorkingDate(DateTime date)
        {
            return DayHours(date).Length > 0;
        }

        /// <summary>Minutes of working time between two moments.</summary>
        public double GetWork(DateTime from, DateTime to)
        {
            double minutes = 0;
            for (DateTime day = from.Date; day < to; day = day.AddDays(1))
            {
                TimeSpan[] h = DayHours(day);
                for (int i = 0; i + 1 < h.Length; i += 2)
                {
                    DateTime s = day + h[i], f = day + h[i + 1];
                    if (s < from) s = from;
                    if (f > to) f = to;
                    if (f > s) minutes += (f - s).TotalMinutes;
                }
            }
            return minutes;
        }

        /// <summary>The working time between two moments, in minutes.</summary>
        public MPXDuration getDurationInMinutes(DateTime from, DateTime to)
        {
            return new MPXDuration(GetWork(from, to), (int)UnitsTypes.Minute);
        }

        public bool isWorkingRange(DateTime from, DateTime to)
        {
            return GetWork(from, to) > 0;
        }

        /// <summary>The moment reached after the given minutes of working time from start (the end of a working range when exact).</summary>
        public DateTime AddWork(DateTime start, double minutes)
        {
            DateTime day = start.Date;
            for (int n = 0; n < 3660; n++, day = day.AddDays(1))
            {
                TimeSpan[] h = DayHours(day);
                for (int i = 0; i + 1 < h.Length; i += 2)
                {
                    DateTime s = day + h[i], f = day + h[i + 1];
                    if (s < start) s = start;
                    if (f <= s) continue;
                    if (minutes <= (f - s).TotalMinutes)
                        return minutes <= 0 ? s : s.AddMinutes(minutes);
                    minutes -= (f - s).TotalMinutes;
                }
            }
            return start.AddMinutes(minutes);
        }

        /// <summary>The first working moment at or after the given one.</summary>
        public DateTime getNextWorkingDate(DateTime date)
        {
            return AddWork(date, 0);
        }

        /// <summary>Days from start to finish, a working day's part counted by its working hours passed.</summary>
        public double getDistance(DateTime start, DateTime finish)
        {
            return Position(finish) - Position(start);
        }

        double Position(DateTime date)
        {
            double dayWork = GetWork(date.Date, date.Date.AddDays(1));
            double part = dayWork > 0 ? GetWork(date.Date, date) / dayWork : date.TimeOfDay.TotalDays;
            return (date.Date - DateTime.MinValue).Days + part;
        }
    }
}
