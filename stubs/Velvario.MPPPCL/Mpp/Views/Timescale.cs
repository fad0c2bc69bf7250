// Stand-in for the maker's project-file library Velvario.MPPPCL: a view's timescale.
using System;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// One tier of a timescale: its unit, how many units one label spans, the label format and alignment.
    /// </summary>
    public class TimescaleTier
    {
        public UnitsTypes Units;
        public int Count = 1;
        /// <summary>Label format id, as MPPDatePattern.GetTimescaleText reads it.</summary>
        public int Label;
        /// <summary>0 left, 1 center, 2 right (StringAlignment order).</summary>
        public int Align = 1;
        public bool TickLines = true;

        public TimescaleTier(UnitsTypes units, int count, int label)
        {
            Units = units;
            Count = count;
            Label = label;
        }

        internal TimescaleTier Copy()
        {
            return (TimescaleTier)MemberwiseClone();
        }
    }

    /// <summary>
    /// Timescale units by the names the code compares tiers with.
    /// </summary>
    public static class TimescaleUnits
    {
        public const UnitsTypes Hours = UnitsTypes.Hour, HOURS = UnitsTypes.Hour, Days = UnitsTypes.Day;
    }

    /// <summary>
    /// The timescale of a view: up to three tiers, the unit width and how nonworking time is shown.
    /// </summary>
    public class Timescale
    {
        const int TierHeight = 17;
        public static int GANTT_DEFAULT_SIZE = 100;
        public static int USAGE_DEFAULT_SIZE = 150;

        public TimescaleTier TopTier = new TimescaleTier(UnitsTypes.Month, 1, 7);
        public TimescaleTier MiddleTier = new TimescaleTier(UnitsTypes.Week, 1, 14);
        public TimescaleTier BottomTier = new TimescaleTier(UnitsTypes.Day, 1, 25);
        /// <summary>Number of tiers shown: 1 middle only, 2 middle and bottom, 3 all.</summary>
        public int Show = 2;
        /// <summary>Unit width in percent.</summary>
        public int Size = 100;
        public int MinSize = GANTT_DEFAULT_SIZE;
        public bool Same;
        public bool ScaleSeparator = true;
        public int TopYearStartMonth = 1, MiddleYearStartMonth = 1, BottomYearStartMonth = 1;
        /// <summary>First day of the week, 0 = Sunday.</summary>
        public int WeekStart;

        #region Nonworking time
        /// <summary>0 behind tasks, 1 in front of tasks, 2 not drawn.</summary>
        public int Draw;
        public int Color = 15;
        public bool ColorRGB;
        public int Pattern = 1;
        /// <summary>Unique id of the calendar whose nonworking time is shown.</summary>
        public int Calendar = 1;
        public string CalendarName = "";
        #endregion

        public int YearStart { get { return BottomYearStartMonth; } }
        public bool ShowTopTier { get { return Show >= 3; } }
        public bool ShowMiddleTier { get { return Show >= 1; } }
        public bool ShowBottomTier { get { return Show >= 2; } }

        #region Tier bands (y of each shown tier's top and bottom)
        public int TopTopTier { get { return 0; } }
        public int BottomTopTier { get { return ShowTopTier ? TierHeight : 0; } }
        public int TopMiddleTier { get { return BottomTopTier; } }
        public int BottomMiddleTier { get { return TopMiddleTier + (ShowMiddleTier ? TierHeight : 0); } }
        public int TopBottomTier { get { return BottomMiddleTier; } }
        public int BottomBottomTier { get { return TopBottomTier + (ShowBottomTier ? TierHeight : 0); } }
        public int Height { get { return BottomBottomTier; } }
        #endregion

        public Timescale Clone()
        {
            Timescale t = (Timescale)MemberwiseClone();
            t.TopTier = TopTier.Copy();
            t.MiddleTier = MiddleTier.Copy();
            t.BottomTier = BottomTier.Copy();
            return t;
        }
    }
}
