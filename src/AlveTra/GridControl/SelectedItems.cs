/*
 * Keeps a set of selected objects without duplicates and remembers the first one added since the
 * last clear, which First returns. Enumeration follows hash set order, not the order items were
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;

namespace AlveTra.GridControl
{
    public class SelectedItems : IEnumerable<object>
    {

        private readonly HashSet<object> _items = new HashSet<object>();
        private object _firstCell;

        public void Add(object item)
        {
            // HashSet.Add returns false for a duplicate, so adding an item again never changes the
            // first cell; after Clear, the next new item becomes the first.
            if (_items.Add(item) && _firstCell == null)
            {
                _firstCell = item;
            }
        }

        public bool Contains(object item)
        {
            return _items.Contains(item);
        }

        public void Clear()
        {
            _firstCell = null;
            _items.Clear();
        }

        public int Count { get { return _items.Count; } }

        public IEnumerator<object> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public object First()
        {
            return _firstCell;
        }

        public ArrayList ToArrayList()
        {
            return new ArrayList(this);
        }

    }
}
