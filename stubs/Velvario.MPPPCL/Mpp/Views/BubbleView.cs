// Stand-in for the maker's project-file library Velvario.MPPPCL: the bubble view's stored data and format rules.
using System.Collections.Generic;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A bubble format rule: tasks whose field passes the test take its colours (#rrggbb).
    /// </summary>
    public class FormatRule
    {
        public int Field;
        public FormatTestType Test;
        public string Value1, Value2;
        public string BackgroundColor, TextColor, BorderColor;

        public bool Matches(Task task)
        {
            return FieldValues.Test(FieldValues.Text(task, Field, task.ParentFile.Lang), Test, Value1, Value2);
        }

        /// <summary>The rule as the legend shows it, e.g. "Critical = Yes".</summary>
        public string ToViewLegendText(MPPFile file)
        {
            string title;
            file.Column_Titles.TASK_COLUMNS.TryGetValue(Field, out title);
            return (title ?? Field.ToString()) + (Test == FormatTestType.IsBetween ? " " + Value1 + " - " + Value2 : " = " + Value1);
        }
    }

    /// <summary>Format rules for every grouping, and per grouping (by its unique id).</summary>
    public class FormattingRules
    {
        public List<FormatRule> General = new List<FormatRule>();
        public Dictionary<string, List<FormatRule>> ByGroup = new Dictionary<string, List<FormatRule>>();
    }

    /// <summary>What the bubble view keeps in the project: its filter, grouping, rules and collapsed groups.</summary>
    public class BubbleViewData
    {
        public string FilterName = "All Tasks";
        public string GroupUniqueId;
        public bool IsFirstTime = true;
        public FormattingRules FormattingRules;
        public Dictionary<int, bool> CollapsedFlags;
    }
}
