// Stand-in for the maker's project-file library Velvario.MPPPCL: a view's gridlines, layout, legend and page-setup kinds.
namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// One kind of gridline: its colour and line type (0 none, 1 solid, 2 dotted, 3 small dashes, 4 dashes),
    /// and the colour and type drawn every SInterval lines instead.
    /// </summary>
    public class Gridline
    {
        public int Color, Type, SColor, SType, SInterval;

        public Gridline(int color, int type)
        {
            Color = color;
            Type = type;
        }
    }

    /// <summary>
    /// The gridlines of a view. Colours are palette indexes unless ColorRGB.
    /// </summary>
    public class Gridlines
    {
        public bool ColorRGB;
        public Gridline TitleVertical = new Gridline(15, 1), TitleHorizontal = new Gridline(15, 1);
        public Gridline SheetRows = new Gridline(15, 1), SheetColumns = new Gridline(15, 1);
        public Gridline GanttRows = new Gridline(0, 0), BarRows = new Gridline(0, 0);
        public Gridline TopTierColumn = new Gridline(0, 0), MiddleTierColumn = new Gridline(0, 0), BottomTierColumn = new Gridline(0, 0);
        public Gridline CurrentDate = new Gridline(5, 2), StatusDate = new Gridline(0, 0);
        public Gridline ProjectStart = new Gridline(0, 0), ProjectFinish = new Gridline(0, 0), PageBreaks = new Gridline(5, 0);
    }

    /// <summary>How links are drawn between bars.</summary>
    public enum LinkTypeEnum
    {
        NONE,
        STRAIGHT
    }

    /// <summary>
    /// The bar layout of a Gantt chart.
    /// </summary>
    public class GanttLayout
    {
        public int BarHeight = 12;
        public bool RoundBars = true;
        public bool AlwaysRollup, HideRollup;
        public bool ShowDrawings = true;
        public LinkTypeEnum LinkType = LinkTypeEnum.STRAIGHT;
        /// <summary>Date format id of bar texts; 255 means the application's default.</summary>
        public int DateFormatType = 255;
    }

    /// <summary>
    /// The bar layout of a team planner.
    /// </summary>
    public class TeamPlannerLayout
    {
        public int BarHeightTeamPlanner = 30;
        /// <summary>Outline level tasks roll up to; 0 shows every task.</summary>
        public int Rollup;
        public int Textlines = 2;
    }

    /// <summary>Where and how a view's legend prints.</summary>
    public enum LegendType
    {
        None,
        OnEachPage, IncludeOnSamePage = OnEachPage, LegendInSameBoundingBox = OnEachPage, Bottom = OnEachPage,
        Pages, Legend_Pages = Pages, SEPARETE = Pages, SeparatePage_OnlyOnFirstPage = Pages, INDIVIDUAL = Pages,
        LegendBelow,
        Font, Pattern, FontAndPattern
    }

    /// <summary>Which dates a timescale view prints: the whole project (the dates of the items the view shows), or a range of dates.</summary>
    public enum PageSetupTimescaleType
    {
        Entire, EntireProject = Entire, DurationOfTheProject = Entire, PAGE_SETUP_TIMESCALE_IS_ALL_TASKS_PROJECT = Entire, ProjectMinMaxDates = Entire,
        VisibleItems = Entire, VISIBLE_DATE_WHEN_PRESSING_PRINT_BUTTON = Entire,
        DateRange
    }

    public enum BordersType
    {
        SinglePage,
        AllPages
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }
}
