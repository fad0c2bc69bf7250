// Stand-in for the maker's project-file library Velvario.MPPPCL: groups of views.
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A group: items are gathered by the text of the group fields, groups in ascending order.
    /// A group with no fields ("No Group") keeps the list as it is.
    /// </summary>
    public class Group
    {
        /// <summary>The look of a group's header rows.</summary>
        public class GroupBy
        {
            public TextStyle Style = new TextStyle("Arial", 8, 0, 15, 1, true, false, false);
            public int CellBackground = 15, Pattern = 1;
            public bool ColorRGB;
        }

        public string Name, EnglishName;
        public bool ResourceFlag;
        public List<int> Fields = new List<int>();
        public GroupBy Style = new GroupBy();
        /// <summary>Whether assignments are grouped under the items' groups too.</summary>
        public bool GroupAssignments;

        public Group(string name, bool resourceFlag, params int[] fields)
        {
            Name = EnglishName = name;
            ResourceFlag = resourceFlag;
            Fields.AddRange(fields);
        }

        public bool IsNoGroup { get { return Fields.Count == 0; } }

        /// <summary>The items gathered by group, each group in the list's order.</summary>
        public ArrayList GroupList(ArrayList items, MPPFile file, string viewName)
        {
            if (IsNoGroup)
                return (ArrayList)items.Clone();
            Lang lang = file == null ? null : file.Lang;
            IEnumerable<object> ordered = items.Cast<object>()
                .OrderBy(item => string.Join("\t", Fields.Select(f => FieldValues.Text(item, f, lang))), Comparer<string>.Create(FieldValues.Compare)); // a stable sort: the list's order within a group
            return new ArrayList(ordered.ToList());
        }
    }

    /// <summary>Graphical indicators of a field: an image per value instead of its text.</summary>
    public class GraphicalIndicators
    {
        public bool ShowValues;
        public List<FormatRule> Criteria = new List<FormatRule>();

        /// <summary>The index of the first criterion the item matches; -1 for none.</summary>
        public int GetImageID(object item)
        {
            Task t = item as Task;
            return t == null ? -1 : Criteria.FindIndex(c => c.Matches(t));
        }
    }
}
