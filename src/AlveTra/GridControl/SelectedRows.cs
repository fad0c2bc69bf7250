/*
 * Keeps the selected rows in an ArrayList for order and index access, mirrored by a HashSet so
 * Contains does not scan the list. Add, Remove and Clear update both collections. The implicit
 * conversion hands out the inner list itself, while Clone returns the result of the list's own
 * Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;

namespace AlveTra.GridControl
{
    public class SelectedRows : IEnumerable<object>
    {
        private readonly ArrayList _arrayList = new ArrayList();
        private readonly HashSet<object> _hashSet = new HashSet<object>();
        public IEnumerator<object> GetEnumerator()
        {
            return ((List<object>)_arrayList).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(object item)
        {
            return _hashSet.Contains(item);
        }

        public int Add(object item)
        {
            _hashSet.Add(item);
            return _arrayList.Add(item);
        }

        public bool Remove(object item)
        {
            _hashSet.Remove(item);
            return ((List<object>)_arrayList).Remove(item);
        }

        public void Clear()
        {
            _hashSet.Clear();
            ((List<object>)_arrayList).Clear();
        }

        /// <summary>
        /// Access is read-only and follows the order of the inner list.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return ((List<object>)_arrayList)[index];
            }
        }

        public int Count
        {
            get
            {
                return ((List<object>)_arrayList).Count;
            }
        }

        public ArrayList Clone()
        {
            return (ArrayList)_arrayList.Clone();
        }

        /// <summary>
        /// Returns the live inner list, not a copy, so callers see later changes to the selection.
        /// </summary>
        public static implicit operator ArrayList(SelectedRows rows)
        {
            return rows._arrayList;
        }
    }
}
