// Stand-in for the maker's project-file library Velvario.MPPPCL: sorts of views.
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A sort: up to three field criteria (65535 = none), each ascending or not. With KeepOutlineStructure
    /// tasks are sorted among their siblings and stay under their summary task.
    /// </summary>
    public class Sort
    {
        public int[] Fields = { 65535, 65535, 65535 };
        public bool[] Ascending = { true, true, true };
        public bool KeepOutlineStructure = true;

        public Sort(int field)
        {
            Fields[0] = field;
        }

        internal int Compare(object a, object b, Lang lang)
        {
            for (int i = 0; i < Fields.Length; i++)
            {
                if (Fields[i] == 65535)
                    continue;
                int c = FieldValues.Compare(FieldValues.Text(a, Fields[i], lang), FieldValues.Text(b, Fields[i], lang));
                if (c != 0)
                    return Ascending[i] ? c : -c;
            }
            return 0;
        }

        /// <summary>
        /// The items in sort order. parentOf gives an item's parent in the list (null for none) when the outline is kept.
        /// </summary>
        internal ArrayList Apply(ArrayList items, Lang lang, System.Func<object, object> parentOf)
        {
            List<object> list = items.Cast<object>().ToList();
            if (!KeepOutlineStructure || parentOf == null)
                return new ArrayList(list.OrderBy(x => x, Comparer<object>.Create((a, b) => Compare(a, b, lang))).ToList());
            HashSet<object> present = new HashSet<object>(list);
            Dictionary<object, List<object>> children = new Dictionary<object, List<object>>();
            List<object> roots = new List<object>();
            foreach (object item in list)
            {
                object p = parentOf(item);
                while (p != null && !present.Contains(p))
                    p = parentOf(p);
                if (p == null)
                    roots.Add(item);
                else
                {
                    if (!children.ContainsKey(p))
                        children[p] = new List<object>();
                    children[p].Add(item);
                }
            }
            ArrayList result = new ArrayList();
            AddSorted(roots, children, result, lang);
            return result;
        }

        void AddSorted(List<object> level, Dictionary<object, List<object>> children, ArrayList result, Lang lang)
        {
            foreach (object item in level.OrderBy(x => x, Comparer<object>.Create((a, b) => Compare(a, b, lang))).ToList())
            {
                result.Add(item);
                if (children.ContainsKey(item))
                    AddSorted(children[item], children, result, lang);
            }
        }
    }

    /// <summary>
    /// Sorts the items of a view by its sort.
    /// </summary>
    public class SortFunctions
    {
        ClassType mType;
        MPPFile mFile;

        public SortFunctions(ClassType type, MPPFile file)
        {
            mType = type;
            mFile = file;
        }

        /// <summary>Sorts the view's resources into AllItemsSorted (its tasks into m_allTasksViewsSortFilter).</summary>
        public void Sort(ViewData view)
        {
            if (mType == ClassType.Resource)
                view.AllItemsSorted = view.Sort.Apply(view.AllResources, mFile.Lang, null);
            else
                view.SortAllTasks();
        }

        /// <summary>Unassigned assignments in the order of their tasks' ids.</summary>
        public ArrayList SortUnassignedAssignments(ViewData view, ArrayList assignments)
        {
            return new ArrayList(assignments.Cast<ResourceAssignment>().OrderBy(a => a.Task.ID).ToList());
        }
    }
}
