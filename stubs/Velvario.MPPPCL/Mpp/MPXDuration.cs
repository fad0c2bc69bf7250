// Stand-in for the maker's project-file library Velvario.MPPPCL: a duration with its time unit.
using System;
using System.Globalization;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A duration in a unit of UnitsTypes (a day is 8 hours, a week 5 days, a month 20 days).
    /// </summary>
    public class MPXDuration
    {
        static readonly double[] Minutes = { 1, 60, 480, 2400, 4800, 9600, 28800, 57600, 115200 };
        static readonly string[] Units = { "Minute", "Hour", "Day", "Week", "Week", "Month", "Month", "Month", "Month" };

        public double Duration;
        public int Type;
        public bool Overallocated;
        public string ResourceMaterialLabel = string.Empty;

        public MPXDuration(double duration, int type)
        {
            Duration = duration;
            Type = type;
        }

        /// <summary>The duration in minutes of working time.</summary>
        public double TotalMinutes
        {
            get { return Duration * Minutes[Type]; }
        }

        public void convertToUnits(int units)
        {
            Duration = TotalMinutes / Minutes[units];
            Type = units;
        }

        /// <summary>Reads "5d", "3 days", "2.5 hrs", "1w", "0 day?"; a bare number is days.</summary>
        public static MPXDuration Parse(string text)
        {
            string t = text.Trim().TrimEnd('?').Trim().ToLowerInvariant();
            int i = 0;
            while (i < t.Length && (char.IsDigit(t[i]) || t[i] == '.' || t[i] == ',' || t[i] == '-'))
                i++;
            double value = double.Parse(t.Substring(0, i).Replace(',', '.'), CultureInfo.InvariantCulture);
            string unit = t.Substring(i).Trim();
            int type = unit == "" || unit.StartsWith("d") ? 2 : unit.StartsWith("mo") ? 5 : unit.StartsWith("m") ? 0
                : unit.StartsWith("h") ? 1 : unit.StartsWith("w") ? 3 : -1;
            if (type < 0)
                throw new FormatException("Not a duration: " + text);
            return new MPXDuration(value, type);
        }

        /// <summary>The short form Parse reads back: "5d", "2.5h", "1w", "2mo", "30m".</summary>
        public override string ToString()
        {
            int u = Type == 4 ? 2 : Math.Min(Type, 5);
            return Math.Round(TotalMinutes / Minutes[u], 2).ToString(CultureInfo.InvariantCulture) + new[] { "m", "h", "d", "w", "", "mo" }[u];
        }

        public string ToString(Lang lang)
        {
            string unit = lang.ValueForKey("kUnit_" + Units[Type]);
            return Math.Round(Duration, 2).ToString(CultureInfo.InvariantCulture) + " " + unit + (Duration == 1 ? "" : "s");
        }
    }
}
