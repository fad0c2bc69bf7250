// Stand-in for the maker's project-file library Velvario.MPPPCL: tables, their columns and the field titles.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A column of a table: the field it shows (a kMPP_Field id), its title, width (in characters) and alignment (1 left, 2 center, 3 right).
    /// </summary>
    public class Column
    {
        public int FieldType, Width, AlignTitle = 2, AlignData = 3;
        public string Title = "";
        public bool HeaderWrapping = true, ContentWrapping, IsExtra;
        public Table Parent;

        public Column(Table parent, int fieldType, int width, int alignData)
        {
            Parent = parent;
            FieldType = fieldType;
            Width = width;
            AlignData = alignData;
        }
    }

    /// <summary>
    /// A table: the columns a sheet shows, the first one fixed.
    /// </summary>
    public class Table
    {
        static readonly Dictionary<string, int[]> TaskTables = new Dictionary<string, int[]>
        {
            { "Entry", new[] { 23, 205, 14, 29, 35, 36, 47, 49 } },
            { "Usage", new[] { 23, 205, 14, 0, 29, 35, 36 } }
        };
        static readonly Dictionary<string, int[]> ResourceTables = new Dictionary<string, int[]>
        {
            { "Entry", new[] { 0, 86, 1, 2, 3, 4, 6, 5 } },
            { "Usage", new[] { 0, 86, 1, 13 } },
            { "Team Planner", new[] { 0, 1, 144 } } // 144: the resource's unscheduled tasks, which the team planners' grid draws as bars (the unassigned lane: cell 2)
        };

        public string Name;
        public bool ResourceFlag;
        public bool ShowInMenu = true;
        public bool LockFirstColumn = true;
        /// <summary>Rows per item.</summary>
        public int RowHeight = 1;
        /// <summary>Date format id of the table's dates; 255 is the application's default.</summary>
        public int DateFormat = 255;
        public ArrayList Columns = new ArrayList();

        /// <summary>
        /// The standard table of that name (Entry, Usage, Team Planner) for tasks or resources.
        /// </summary>
        public Table(string name, bool resourceFlag, Lang lang)
        {
            Name = name;
            ResourceFlag = resourceFlag;
            int[] fields;
            if (!(resourceFlag ? ResourceTables : TaskTables).TryGetValue(name, out fields))
                fields = (resourceFlag ? ResourceTables : TaskTables)["Entry"];
            foreach (int f in fields)
            {
                bool id = f == (resourceFlag ? 0 : 23), indicators = f == (resourceFlag ? 86 : 205), name_ = f == (resourceFlag ? 1 : 14);
                bool text = name_ || (resourceFlag ? f == 2 || f == 3 || f == 5 : f >= 47 && f <= 49); // names and lists: left
                Columns.Add(new Column(this, f, id ? 6 : indicators ? 4 : name_ ? 25 : 14, id || indicators ? 2 : text ? 1 : 3));
            }
        }

        /// <summary>Whether the table compares two versions of the project (such tables are read-only).</summary>
        public bool IsCompare()
        {
            return Name.StartsWith("Compare", StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// A field's title, with the custom name the project gives it.
    /// </summary>
    public class ColumnTitle
    {
        public int ID;
        public string Name, CustomName = "";

        public ColumnTitle(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public bool HasCustom { get { return !string.IsNullOrEmpty(CustomName); } }
    }

    /// <summary>
    /// The titles of the task and resource fields (kMPP_Field), by field id.
    /// </summary>
    public class ColumnTitles
    {
        static readonly string[] ResourceOnly = { "MaxUnits", "BaseCalendar", "StandardRate", "Overallocated", "PeakUnits", "EmailAddress", "RegularWork", "MaterialLabel" };

        public Dictionary<int, string> TASK_COLUMNS = new Dictionary<int, string>();
        public Dictionary<int, string> RESOURCE_COLUMNS = new Dictionary<int, string>();

        public ColumnTitles(Lang lang)
        {
            foreach (string n in Enum.GetNames(typeof(kMPP_Field)))
            {
                int id = (int)Enum.Parse(typeof(kMPP_Field), n);
                bool resource = (n.StartsWith("Resource", StringComparison.Ordinal) && n != "ResourceNames" && n != "ResourceInitials") || Array.IndexOf(ResourceOnly, n) >= 0;
                string plain = resource && n.StartsWith("Resource", StringComparison.Ordinal) && n.Length > 8 ? n.Substring(8) : n;
                if (plain.EndsWith("Field", StringComparison.Ordinal))
                    plain = plain.Substring(0, plain.Length - 5);
                string key = (resource ? "kResourceFieldColumn_" : "kTaskFieldColumn_") + plain;
                Dictionary<int, string> d = resource ? RESOURCE_COLUMNS : TASK_COLUMNS;
                if (id != (int)kMPP_Field.None && !d.ContainsKey(id))
                    d.Add(id, lang != null && lang.ValueForKey(key) != key ? lang.ValueForKey(key) : Regex.Replace(plain, "(?<=[a-z])(?=[A-Z])", " "));
            }
        }

        /// <summary>The field id of a title; -1 if no field has it.</summary>
        public int GetFieldIDByTitle(ClassType type, string title)
        {
            foreach (KeyValuePair<int, string> kv in type == ClassType.Resource ? RESOURCE_COLUMNS : TASK_COLUMNS)
                if (string.Equals(kv.Value, title, StringComparison.OrdinalIgnoreCase))
                    return kv.Key;
            return -1;
        }
    }
}
