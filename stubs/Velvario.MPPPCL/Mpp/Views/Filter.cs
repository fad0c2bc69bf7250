// Stand-in for the maker's project-file library Velvario.MPPPCL: filters, auto-filters and the tests they share.
using System;
using System.Collections.Generic;
using System.Globalization;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>How a filter row or a format rule compares a field's text.</summary>
    public enum FormatTestType
    {
        EqualText, NotEqualText, Contains, IsBetween, IsGreaterThan, IsLessThan
    }

    /// <summary>
    /// Field values of tasks, resources and assignments as text and as comparable values.
    /// </summary>
    internal static class FieldValues
    {
        /// <summary>Date pattern MM/dd/yyyy, which reads back exactly.</summary>
        const int SortableDates = 2;

        internal static string Text(object item, int field, Lang lang)
        {
            if (item is Task)
                return ((Task)item).GetTaskFieldText(field, SortableDates, lang) ?? "";
            if (item is Resource)
                return ((Resource)item).GetResourceFieldText(field, SortableDates, lang) ?? "";
            if (item is ResourceAssignment)
            {
                ResourceAssignment ra = (ResourceAssignment)item;
                return ra.GetAssignmentFieldText(field, ra, ClassType.Resource, SortableDates, lang) ?? "";
            }
            return "";
        }

        /// <summary>A number, a date (as ticks) or null for plain text: "3 days" is 3, "45%" is 45.</summary>
        internal static double? Number(string text)
        {
            DateTime d;
            if (DateTime.TryParseExact(text, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d.Ticks;
            int i = 0;
            while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.' || (i == 0 && text[i] == '-')))
                i++;
            double v;
            return i > 0 && double.TryParse(text.Substring(0, i), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : (double?)null;
        }

        /// <summary>As numbers when both texts are numbers ("100%" equals "100"), else as text.</summary>
        internal static int Compare(string a, string b)
        {
            double? x = Number(a), y = Number(b);
            return x.HasValue && y.HasValue ? x.Value.CompareTo(y.Value) : string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
        }

        internal static bool Test(string text, FormatTestType test, string value1, string value2)
        {
            switch (test)
            {
                case FormatTestType.EqualText: return Compare(text, value1) == 0;
                case FormatTestType.NotEqualText: return Compare(text, value1) != 0;
                case FormatTestType.Contains: return text.IndexOf(value1 ?? "", StringComparison.CurrentCultureIgnoreCase) >= 0;
                case FormatTestType.IsGreaterThan: return Compare(text, value1) > 0;
                case FormatTestType.IsLessThan: return Compare(text, value1) < 0;
                default: return Compare(text, value1) >= 0 && Compare(text, value2) <= 0;
            }
        }
    }

    /// <summary>
    /// A filter: items pass when every row's test holds on their field. A filter with no rows passes everything.
    /// </summary>
    public class Filter
    {
        public class Row
        {
            public int FieldID;
            public FormatTestType Test;
            public string Value1, Value2;
        }

        public string Name, EnglishName;
        public bool ResourceFlag;
        /// <summary>Whether the summary tasks of passing tasks stay in the list.</summary>
        public bool ShowRelatedSummaryRows = true;
        public List<Row> Rows = new List<Row>();
        public Lang Lang;

        public Filter(string name, bool resourceFlag, Lang lang, params Row[] rows)
        {
            Name = EnglishName = name;
            ResourceFlag = resourceFlag;
            Lang = lang;
            Rows.AddRange(rows);
        }

        public bool Passes(object item)
        {
            foreach (Row r in Rows)
                if (!FieldValues.Test(FieldValues.Text(item, r.FieldID, Lang), r.Test, r.Value1, r.Value2))
                    return false;
            return true;
        }

        /// <summary>
        /// The items of the list that pass. With highlight the caller shows every item and highlights these.
        /// </summary>
        public ArrayList FilterList(ArrayList items, bool highlight, string viewName)
        {
            ArrayList result = new ArrayList();
            foreach (object item in items)
                if (Passes(item))
                    result.Add(item);
            return result;
        }
    }

    /// <summary>
    /// One column's auto-filter: the field texts it lets through (all when Values is null).
    /// </summary>
    public class ColumnAutoFilter
    {
        public int FieldType;
        public ClassType ItemsType;
        public HashSet<string> Values;
        MPPFile mFile;

        public ColumnAutoFilter(MPPFile file, int informationType, int fieldType, ClassType itemsType, ScreenTypes screenType)
        {
            mFile = file;
            FieldType = fieldType;
            ItemsType = itemsType;
        }

        public bool IsActive { get { return Values != null; } }

        public bool Passes(object item)
        {
            return !IsActive || Values.Contains(FieldValues.Text(item, FieldType, mFile == null ? null : mFile.Lang));
        }
    }

    /// <summary>
    /// The outline filter of the auto-filter: fields filtered on the outline tree.
    /// </summary>
    public class TreeFilter
    {
        public HashSet<int> Fields = new HashSet<int>();

        public bool IsFilterOn(int field)
        {
            return Fields.Contains(field);
        }
    }

    /// <summary>
    /// The auto-filters of a view's columns, by field id.
    /// </summary>
    public class AutoFilter
    {
        public MPPFile mFile;
        public Hashtable Columns = new Hashtable();
        public TreeFilter TreeFilterInstance = new TreeFilter();

        public void AddColumn(int fieldType, ColumnAutoFilter column)
        {
            if (Columns[fieldType] == null)
                Columns[fieldType] = column;
        }

        public bool Passes(object item)
        {
            foreach (ColumnAutoFilter c in Columns.Values)
                if (!c.Passes(item))
                    return false;
            return true;
        }

        public bool Passes(object item, string viewName)
        {
            return Passes(item);
        }

        /// <summary>Clears the active auto-filters' choices that would hide the item.</summary>
        public void PassesByDefault(Resource item)
        {
            foreach (ColumnAutoFilter c in Columns.Values)
                if (!c.Passes(item))
                    c.Values = null;
        }

        public ArrayList AutoFilterList(ArrayList items, string viewName)
        {
            ArrayList result = new ArrayList();
            foreach (object item in items)
                if (Passes(item))
                    result.Add(item);
            return result;
        }
    }
}
