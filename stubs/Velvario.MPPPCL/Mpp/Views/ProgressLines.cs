// Stand-in for the maker's project-file library Velvario.MPPPCL: the progress lines of a Gantt chart.
using System;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>One progress line: its date, title and where it is drawn.</summary>
    public class ProgressLineDataItem
    {
        public enum ProgressLineType
        {
            PROGRESS_LINE_AS_OF_DATE,
            PROGRESS_LINE_AT_DATE
        }

        public DateTime Data;
        public ProgressLineType Type;
        public bool Visible = true;
        /// <summary>The x of the line, set as the chart draws it.</summary>
        public float Left;

        public ProgressLineDataItem(DateTime date, ProgressLineType type)
        {
            Data = date;
            Type = type;
        }

        public string Title { get { return Data.ToString("M/d"); } }
    }

    /// <summary>Whether progress lines follow actual or baseline dates.</summary>
    public class ProgressLinesRelationTo
    {
        public enum ValueEnum
        {
            ACTUAL,
            BASELINE
        }

        public ValueEnum Value;
    }

    /// <summary>How the points of the progress lines are joined.</summary>
    public class ProgressLinesType
    {
        public enum TypeEnum
        {
            CONNECT_EACH_WITH_LINE,
            CONNECT_FIRST_TO_EACH_WITH_LINE,
            CONNECT_EACH_TO_EACH,
            CONNECT_EACH_TO_LAST
        }

        public TypeEnum Type;
    }

    /// <summary>Line and point styles of the current and of the other progress lines; colours are palette indexes unless ColorRGB.</summary>
    public class ProgressLinesLineStyle
    {
        public bool ColorRGB;
        public int LineColorCurrent = 1, LineTypeCurrent = 1, LinePointShapeCurrent = 3, LinePointColorCurrent = 1;
        public int LineColorAllOther = 5, LinePointShapeAllOther = 3, LinePointColorAllOther = 5;

        public static MPPColor GetColor(int color, bool rgb)
        {
            return MPPColor.FromArgb(TextStyle.ToArgb(color, rgb));
        }
    }

    /// <summary>Whether dates are shown above the lines, and their font.</summary>
    public class ProgressLinesDateDisplay
    {
        public bool Show;
        public MPPFont Label = new TextStyle().CellFont;
    }

    /// <summary>
    /// The progress lines of a view, by date.
    /// </summary>
    public class ProgressLines
    {
        public SortedList ProgressLineDates = new SortedList();
        public ProgressLinesRelationTo ProgressLinesRelationTo = new ProgressLinesRelationTo();
        public ProgressLinesType ProgressLinesType = new ProgressLinesType();
        public ProgressLinesLineStyle ProgressLinesLineStyle = new ProgressLinesLineStyle();
        public ProgressLinesDateDisplay ProgressLinesDateDisplay = new ProgressLinesDateDisplay();
    }
}
