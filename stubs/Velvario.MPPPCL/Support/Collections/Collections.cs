// Stand-in for the maker's project-file library Velvario.MPPPCL: its PCL-era collections (ArrayList, Hashtable, SortedList).
using System;
using System.Collections.Generic;

namespace Velvario.MPPPCL.Support.Collections
{
    public interface ICollection : System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface ICloneable
    {
        object Clone();
    }

    /// <summary>
    /// A list of objects, as the non-generic ArrayList of the full framework.
    /// </summary>
    public class ArrayList : List<object>, ICollection, ICloneable
    {
        public ArrayList()
        {
        }

        public ArrayList(int capacity) : base(capacity)
        {
        }

        public ArrayList(System.Collections.IEnumerable items)
        {
            foreach (object o in items)
                base.Add(o);
        }

        public new int Add(object value)
        {
            base.Add(value);
            return Count - 1;
        }

        public void AddRange(System.Collections.IEnumerable items)
        {
            foreach (object o in items)
                base.Add(o);
        }

        public virtual ArrayList Clone()
        {
            return new ArrayList(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    /// <summary>
    /// A table of keys and values; a missing key reads as null.
    /// </summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; return key != null && TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        public bool Contains(object key)
        {
            return ContainsKey(key);
        }
    }

    /// <summary>
    /// A table kept sorted by its keys (which compare with each other); a missing key reads as null.
    /// </summary>
    public class SortedList : SortedList<object, object>, ICloneable
    {
        public SortedList() : base(Comparer<object>.Default)
        {
        }

        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        public bool Contains(object key)
        {
            return ContainsKey(key);
        }

        public object GetByIndex(int index)
        {
            return Values[index];
        }

        public SortedList Clone()
        {
            SortedList copy = new SortedList();
            foreach (KeyValuePair<object, object> kv in this)
                copy.Add(kv.Key, kv.Value);
            return copy;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
