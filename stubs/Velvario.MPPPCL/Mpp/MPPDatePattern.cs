// Stand-in for the maker's project-file library Velvario.MPPPCL: date patterns of fields and timescale labels.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// The date formats of fields (ids 0..20, 255 = the project's default) and the label formats of timescale tiers.
    /// </summary>
    public class MPPDatePattern
    {
        static readonly string[] DateFormats =
        {
            "M/d/yy h:mm tt", "M/d/yy", "MM/dd/yyyy", "MMMM d, yyyy h:mm tt", "MMMM d, yyyy", "MMM d h:mm tt", "MMM d ''yy",
            "MMMM d", "MMM d", "ddd M/d/yy h:mm tt", "ddd M/d/yy", "ddd MMM d, ''yy", "ddd h:mm tt", "M/d", "%d", "h:mm tt",
            "ddd MMM d", "ddd M/d", "ddd d", "W{w}/{d}", "W{w}/{d}/yy h:mm tt"
        };

        // label id -> format; {h} half, {q} quarter, {m} month initial, {a} weekday initial, {w} week of year
        static readonly Dictionary<int, string> Labels = new Dictionary<int, string>
        {
            { 0, "yyyy" }, { 1, "''yy" }, { 3, "H{h}" }, { 4, "H{h} yyyy" }, { 124, "H{h} ''yy" }, { 5, "Q{q}" }, { 6, "Q{q} yyyy" },
            { 7, "MMMM yyyy" }, { 8, "MMM ''yy" }, { 9, "MMMM" }, { 10, "MMM" }, { 11, "{m}" }, { 13, "MMMM d, yyyy" },
            { 14, "MMM d, ''yy" }, { 16, "MMM d" }, { 17, "M/d" }, { 23, "ddd MMM d" }, { 24, "ddd M/d" }, { 25, "{a}" },
            { 26, "%d" }, { 28, "ddd h tt" }, { 30, "h tt" }, { 33, "mm" }
        };

        // default label id per unit (Minute..Year) for the bottom tier and for the upper tiers
        static readonly int[] BottomLabels = { 33, 30, 25, 16, 16, 10, 5, 3, 0 };
        static readonly int[] UpperLabels = { 30, 28, 23, 14, 14, 8, 6, 124, 0 };

        public MPPDatePattern(Lang lang)
        {
        }

        /// <summary>A date in one of the field date formats.</summary>
        public static string Format(DateTime date, int pattern)
        {
            if (pattern < 0 || pattern >= DateFormats.Length)
                pattern = 10;
            string f = DateFormats[pattern];
            if (f.Contains("{w}"))
                f = f.Replace("{w}", ISOWeek.GetWeekOfYear(date).ToString()).Replace("{d}", ((int)date.DayOfWeek).ToString());
            return date.ToString(f, CultureInfo.InvariantCulture);
        }

        public int GetTimescaleDefaultID(int tier, UnitsTypes units)
        {
            int u = Math.Max(0, Math.Min(8, (int)units));
            return tier <= 1 ? BottomLabels[u] : tier == 3 && units == UnitsTypes.Month ? 7 : UpperLabels[u];
        }

        /// <summary>The text of a timescale label for the unit starting at date.</summary>
        public string GetTimescaleText(int id, DateTime date, DateTime projectStart, DateTime projectFinish)
        {
            string f;
            if (!Labels.TryGetValue(id, out f))
                f = "M/d/yy";
            f = f.Replace("{h}", (date.Month <= 6 ? 1 : 2).ToString()).Replace("{q}", ((date.Month + 2) / 3).ToString())
                .Replace("{w}", ISOWeek.GetWeekOfYear(date).ToString())
                .Replace("{m}", "\"" + CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(date.Month).Substring(0, 1) + "\"")
                .Replace("{a}", "\"" + date.DayOfWeek.ToString().Substring(0, 1) + "\"");
            return date.ToString(f, CultureInfo.InvariantCulture);
        }

        /// <summary>The width in pixels a label of this id needs (its longest text, about 7 pixels a character).</summary>
        public int GetIDSize(int id)
        {
            string text = GetTimescaleText(id, new DateTime(2002, 9, 28, 22, 30, 0), DateTime.MinValue, DateTime.MinValue);
            return Math.Max(20, text.Length * 7 + 6);
        }

        public int GetSize(Timescale timescale)
        {
            return GetIDSize(timescale.BottomTier.Label);
        }
    }

    /// <summary>The project's date display options (View options).</summary>
    public class OptionsViewDate
    {
        /// <summary>The default date pattern (one of MPPDatePattern's ids).</summary>
        public int Default = 10;
        /// <summary>Order of the date parts: 0=MDY, 1=DMY, 2=DYM, 3=MYD, 4=YMD, 5=YDM.</summary>
        public int Order = 0;
        public string Separator = "/";

        public string GetShortDate(DateTime date)
        {
            return MPPDatePattern.Format(date, 1);
        }

        public string GetDefaultDate(DateTime date, MPPFile file)
        {
            return MPPDatePattern.Format(date, Default);
        }
    }
}
