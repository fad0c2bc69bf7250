// Stand-in for the maker's project-file library Velvario.MPPPCL: bar and box styles of views.
namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A bar style of a Gantt chart: which tasks it is for, the dates it spans (task field ids),
    /// its start, middle and end shapes, and the fields shown around it.
    /// </summary>
    public class BarStyleGanttChart
    {
        public const int ShowNormal = 1, ShowMilestone = 2, ShowSummary = 4, ShowCritical = 8, ShowNoncritical = 16, ShowProjectSummary = 32,
            ShowMarked = 64, ShowSplit = 128, ShowExternal = 256, ShowInProgress = 512, ShowFinished = 1024, ShowNotStarted = 2048, ShowManual = 4096;

        public string Style_Name;
        public int Bar_Type;
        /// <summary>Bits of the Show* constants a task must have / must not have.</summary>
        public int Style_ShowForTasks, Style_HideForTasks;
        /// <summary>Task field ids of the bar's start and end (35 Start, 36 Finish).</summary>
        public int Style_From = 35, Style_To = 36;
        /// <summary>Bar row, 0..3.</summary>
        public int Style_Row;
        public int Start_Shape, Start_Type, Start_Color;
        /// <summary>Middle shape 1 full height, 3 thin centre, 5 thin top; pattern 1 solid.</summary>
        public int Middle_Shape = 1, Middle_Pattern = 1, Middle_Color = 5;
        public int End_Shape, End_Type, End_Color;
        public bool Color_RGB;
        /// <summary>Task field ids shown beside the bar; 65535 (kMPP_Field.None) none.</summary>
        public int Bar_Left = 65535, Bar_Right = 65535, Bar_Top = 65535, Bar_Bottom = 65535, Bar_Inside = 65535;

        public BarStyleGanttChart(string name, int type, int show, int hide, int from, int to)
        {
            Style_Name = name;
            Bar_Type = type;
            Style_ShowForTasks = show;
            Style_HideForTasks = hide;
            Style_From = from;
            Style_To = to;
        }
    }

    /// <summary>
    /// The bar style set on one task: which view bar style it replaces (Bar_Type) and its texts.
    /// </summary>
    public class BarStyleGanttChartEx
    {
        public int Bar_Type;
        public int Bar_Left = 65535, Bar_Right = 65535, Bar_Top = 65535, Bar_Bottom = 65535, Bar_Inside = 65535;
    }

    /// <summary>
    /// A team planner bar style. Bar_Type: 1 scheduled, 2 actual work, 3 overallocation, 4 external,
    /// 5 past, 6 manually scheduled, 7 auto scheduled. Colours are ARGB. The print legend reads it as a Gantt bar style
    /// without a name, which it leaves out.
    /// </summary>
    public class BarStyleTeamPlanner : BarStyleGanttChart
    {
        public int Fill_Color, Border_Color;

        public BarStyleTeamPlanner() : base("", 0, 0, 0, 35, 36)
        {
        }
    }

    public class BarStyleTeamPlannerEx : BarStyleTeamPlanner
    {
        public BarStyleTeamPlannerEx(int fillColor, int borderColor)
        {
            Fill_Color = fillColor;
            Border_Color = borderColor;
        }
    }

    /// <summary>A timeline bar style. Colours are ARGB.</summary>
    public class BarStyleTimeline
    {
        public int Fill_Color, Percent_Fill_Color, Text_Color;
        public string FontName = "Arial";
        public float FontSize = 8;
        public bool IsBold, IsItalic, IsUnderline, IsStrikeout;
    }

    /// <summary>A calendar bar style; Color is a palette index.</summary>
    public class BarStyleCalendar
    {
        public int Color;
    }

    /// <summary>A network diagram box style; colours are palette indexes.</summary>
    public class BoxStyleNetworkDiagram
    {
        public int Color, BackgroundColor = 7;
    }
}
