/*
 * Builds the list of calendar names shown in a picker and finds the current calendar's index in
 * it. Each named calendar adds one entry, the project calendar's with a suffix, and
 * SelectedCalendar is the matching entry's index, or 0 when none matches.
 */
using System;

using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.HPV_Solo.Screens.Calendar
{
    public class CalendarTimescale
    {
        public int SelectedCalendar;

        ArrayList calendars = new ArrayList();

        private string m_Cal_None = "None";

        private string m_Cal_Standard = "Standard";

        private string m_Cal_NightShift = "Night Shift";

        private string m_Cal_24Hours = "24 Hours";

        private string m_ProjCal = "Project Calendar";


        public CalendarTimescale(ArrayList Calendars, int ProjectCalendar, int CurrentCalendar)
        {
            string Name = "";
            int pos = 0;

            // Calendars with a null Name are skipped and do not advance pos, so SelectedCalendar
            // indexes the built list: names Standard, null, Night Shift with the current ID on the
            // third give 1.
            foreach (MPXCalendar _cal in Calendars)
            {
                if (_cal.Name != null)
                {
                    Name = _cal.Name.Trim();
                    // Known built-in names are replaced by the m_Cal_ fields; other names pass
                    // through trimmed.
                    if (Name == "None")
                    {
                        Name = m_Cal_None;
                    }
                    else if (Name == "Standard")
                    {
                        Name = m_Cal_Standard;
                    }
                    else if (Name == "Night Shift")
                    {
                        Name = m_Cal_NightShift;
                    }
                    else if (Name == "24 Hours")
                    {
                        Name = m_Cal_24Hours;
                    }
                    calendars.Add(Name + ((_cal.UniqueID == ProjectCalendar) ? " (" + m_ProjCal + ")" : ""));
                    if (_cal.UniqueID == CurrentCalendar)
                    {
                        SelectedCalendar = pos;
                    }
                    pos++;
                }
            }
        }
    }
}
