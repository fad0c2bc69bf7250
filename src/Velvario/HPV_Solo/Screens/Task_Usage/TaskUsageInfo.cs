/*
 * Keeps per-row display state for a task usage chart, together with a typed list of those rows.
 * TaskUsageInfo stores the row's outline level, collapse and visibility flags, the object and
 * assignment it shows, its font, and a vertical offset that is copied into the location of each of
 * its Days entries. TaskUsageInfoCollection is a growable array list that counts every change in a
 * version number, and its enumerator throws if that number changes while enumerating. Synchronized
 * and ReadOnly return wrapper subclasses that keep no storage of their own and forward each call
 * to the wrapped list, either under a lock or throwing on changes.
 */
using System;
using System.Collections;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;

namespace Velvario.HPV_Solo.Screens.Task_Usage
{
    public class TaskUsageInfo
    {
		/// <summary>
		/// Read and written through isResource, whose setter also restyles the font.
		/// </summary>
		private bool _isResource;
		private Font _font;

		public int OutlineLevel;
		public bool Collapsed;
		public object objUsage;
		public ResourceAssignment ResAssign;
		/// <summary>
		/// Starts at -1, and nothing in this class changes it.
		/// </summary>
		public float YCoordinateLastTimeDrawing = -1;
		private int _YOffset;

		public int levelCollapsed;
		public bool isVisible;
		public bool isInactive;
		public TaskUsageInfo Parent;
		public TaskUsageDaysCollection Days;

		/// <summary>
		/// A new row is visible, has no parent or usage object, and uses 8-point Arial in regular
		/// style.
		/// </summary>
		public TaskUsageInfo()
		{
			_YOffset = 0;
			objUsage = null;
			Parent = null;
			_isResource = false;
			Days = new TaskUsageDaysCollection();
			isVisible = true;
			_font = new Font("Arial", 8, FontStyle.Regular, GraphicsUnit.Point);
		}

		public int YOffset
		{
			get{ return _YOffset;}
			// Copies the new Y into every day's location while keeping each day's X, so the row's
			// day cells move together with the row.
			set
			{
				_YOffset = value;	
				for ( int i=0; i < Days.Count; i++)
					Days.GetByIndex(i).location = new Point(Days.GetByIndex(i).location.X, _YOffset);
			}
		}

		public Font font 
		{ 
			get {return _font;} 
			set { _font = value;}
		}

		public bool isResource
		{
			get{ return _isResource;}
			// Rebuilds the font with the same name and size, italic for a resource row and regular
			// otherwise, so any other style previously set through font is replaced.
			set
			{
				_isResource = value; 
				if (_isResource) 
               
					_font = new Font(_font.Name, _font.Size, FontStyle.Italic, GraphicsUnit.Point);
				else 
					_font = new Font(_font.Name, _font.Size, FontStyle.Regular, GraphicsUnit.Point);
			}
		}
	}
    

    /// <summary>
    /// Items occupy m_array[0..m_count-1]; the array grows by doubling, and m_version changes on
    /// every mutation so that live enumerators can detect changes.
    /// </summary>
    public class TaskUsageInfoCollection : ICollection, IList, Velvario.MPPPCL.Support.Collections.ICloneable
	{
		private const int DEFAULT_CAPACITY = 16;
		/// <summary>
		/// Used only to select the protected constructor for the wrapper subclasses.
		/// </summary>
		protected enum Tag
		{
			Default
		}

		public interface ITaskUsageInfoCollectionEnumerator
		{
			TaskUsageInfo Current
			{
				get;
			}
			bool MoveNext();
			void Reset();
		}

		/// <summary>
		/// Every call on the returned wrapper locks the SyncRoot of the list, that is, the backing
		/// array the list had when the wrapper was created.
		/// </summary>
		public static TaskUsageInfoCollection Synchronized(TaskUsageInfoCollection list)
		{
			if (list == null)
			{
                throw new System.ArgumentNullException("list");
			}
			return new SyncTaskUsageInfoCollection(list);
		}
	
		/// <summary>
		/// The returned view shows later changes made to list, but throws NotSupportedException
		/// from every member that would change it.
		/// </summary>
		public static TaskUsageInfoCollection ReadOnly(TaskUsageInfoCollection list)
		{
			if (list == null)
			{
                throw new System.ArgumentNullException("list");
			}
			return new ReadOnlyTaskUsageInfoCollection(list);
		}

		private TaskUsageInfo[] m_array;
		private int m_count;
		/// <summary>
		/// Enumerators copy this value when they are created and compare it on each MoveNext.
		/// </summary>
		private int m_version;
  
		public TaskUsageInfoCollection()
		{
			m_array = new TaskUsageInfo[DEFAULT_CAPACITY];
		}

		/// <summary>
		/// Capacity 0 is allowed: on the first Add, EnsureCapacity sees a zero-length array and
		/// moves to DEFAULT_CAPACITY.
		/// </summary>
		public TaskUsageInfoCollection(int capacity)
		{
			m_array = new TaskUsageInfo[capacity];
		}

		/// <summary>
		/// Sizes the array to c.Count, but AddRange grows whenever the result reaches the array
		/// length. A 3-item source therefore ends with capacity 6, and an empty source with 16.
		/// </summary>
		public TaskUsageInfoCollection(TaskUsageInfoCollection c)
		{
			m_array = new TaskUsageInfo[c.Count];
			AddRange(c);
		}
		public TaskUsageInfoCollection(TaskUsageInfo[] a)
		{
			m_array = new TaskUsageInfo[a.Length];
			AddRange(a);
		}
  
		/// <summary>
		/// Wrappers keep no array, because they forward every overridden member to the collection
		/// they wrap.
		/// </summary>
		protected TaskUsageInfoCollection(Tag t)
		{
			m_array= null; // We don't want to do anything when tag is used.
		}
  
		public virtual int Count
		{
			get
			{
				return m_count;
			}
		}
		public virtual void CopyTo(TaskUsageInfo[] array)
		{
			CopyTo(array, 0);
		}
		/// <summary>
		/// Throws unless the destination has m_count slots from start onward; for example, with a
		/// length-10 array, start 8 and 3 items, 3 &gt; 2 and it throws.
		/// </summary>
		public virtual void CopyTo(TaskUsageInfo[] array, int start)
		{
			if (m_count > array.GetUpperBound(0) + 1 - start)
			{
                throw new System.ArgumentException("Destination array was not long enough.");
			}
			System.Array.Copy(m_array, 0, array, start, m_count);
		}
  
		public virtual bool IsSynchronized
		{
			get
			{
				return false;
			}
		}
		public virtual object SyncRoot
		{
			get
			{
				return m_array;
			}
		}

		/// <summary>
		/// Valid indices run from 0 to Count-1; the setter also changes the version, which breaks
		/// any running enumeration.
		/// </summary>
		public virtual TaskUsageInfo this[int index]
		{
			get 
			{ 
				ValidateIndex(index); 
				return m_array[index];
			}
			set 
			{ 
				ValidateIndex(index); 
				++m_version; 
				m_array[index] = value; 
			}
		}
  
		/// <summary>
		/// Returns the index of the new item, which is its old count. When full, the array doubles;
		/// for example, a 16-slot list holding 16 items grows to 32.
		/// </summary>
		public virtual int Add(TaskUsageInfo item)
		{
			if (m_count == m_array.Length) 
			{
				EnsureCapacity(m_count + 1); 
			}
			m_array[m_count] = item; 
			m_version++;
			
			return m_count++;
		}
  
		/// <summary>
		/// Replaces the array with a new 16-slot one instead of clearing it, so any larger capacity
		/// is given up.
		/// </summary>
		public virtual void Clear()
		{
			++m_version;
			m_array = new TaskUsageInfo[DEFAULT_CAPACITY];
			m_count = 0;
		}
  
		/// <summary>
		/// Shallow copy: the clone holds the same TaskUsageInfo objects, gets capacity exactly
		/// m_count, and copies the version number.
		/// </summary>
		public virtual object Clone()
		{
			TaskUsageInfoCollection n = new TaskUsageInfoCollection(m_count);
			System.Array.Copy(m_array, 0, n.m_array, 0, m_count);
			n.m_count = m_count;
			n.m_version = m_version;
			
			return n;
		}
  
		/// <summary>
		/// Compares with each stored item's Equals; TaskUsageInfo as shown does not override it, so
		/// the match is by reference.
		/// </summary>
		public virtual bool Contains(TaskUsageInfo item)
		{
			for (int i=0; i != m_count; ++i)
				if (m_array[i].Equals(item))
					return true;
			return false;
		}
  
		/// <summary>
		/// Returns the first matching position, or -1 when there is none.
		/// </summary>
		public virtual int IndexOf(TaskUsageInfo item)
		{
			for (int i=0; i != m_count; ++i)
				if (m_array[i].Equals(item))
					return i;
			return -1;
		}
  
		/// <summary>
		/// index may equal Count, which appends; otherwise the items from index onward shift right
		/// by one.
		/// </summary>
		public virtual void Insert(int index, TaskUsageInfo item)
		{
			ValidateIndex(index, true); // Allow us to insert past end of array.
			if (m_count == m_array.Length) 
			{ 
				EnsureCapacity(m_count + 1); 
			}
    
			if (index < m_count) 
			{
				System.Array.Copy(m_array, index, m_array, index + 1, m_count - index); 
			}
    
			m_array[index] = item; 
			m_count++; 
			m_version++;
		}
  
		/// <summary>
		/// Throws ArgumentException when the item is absent; otherwise removes its first
		/// occurrence.
		/// </summary>
		public virtual void Remove(TaskUsageInfo item)
		{
			int i = IndexOf(item);
			if (i < 0)
			{
                throw new System.ArgumentException("Cannot remove the specified item because it was not found in the specified Collection.");
			}
			++m_version;
			RemoveAt(i);
		}
  
		/// <summary>
		/// Shifts later items left and nulls the freed last slot. For example, removing index 1
		/// from 4 items copies items 2 and 3 to slots 1 and 2 and clears slot 3.
		/// </summary>
		public virtual void RemoveAt(int index)
		{
			ValidateIndex(index); 
			m_count--;
    
			if (index < m_count) 
			{
				System.Array.Copy(m_array, index + 1, m_array, index, m_count - index); 
			}
			// The one-element array supplies a null value to write into the slot.
			System.Array.Copy(new TaskUsageInfo[1], 0, m_array, m_count, 1);
			m_version++;
		}
  
		public virtual bool IsFixedSize
		{
			get
			{
				return false;
			}
		}
		public virtual bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public virtual ITaskUsageInfoCollectionEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		/// <summary>
		/// Starts before the first item. Current goes through the indexer, so reading it before
		/// MoveNext or after the end throws ArgumentOutOfRangeException. Reset does not refresh the
		/// saved version.
		/// </summary>
		private class Enumerator : System.Collections.IEnumerator, ITaskUsageInfoCollectionEnumerator
		{
			private TaskUsageInfoCollection m_collection;
			private int m_index;
			private int m_version;
			internal Enumerator(TaskUsageInfoCollection tc)
			{
				m_collection = tc;
				m_index = -1;
				m_version = tc.m_version;
			}
			public TaskUsageInfo Current
			{
				get
				{
					return m_collection[m_index];
				}
			}
			public bool MoveNext()
			{
				if (m_version != m_collection.m_version)
				{
					throw new System.InvalidOperationException("Collection was modified; enumeration operation may not execute.");
				}
				++m_index;
				return (m_index < m_collection.Count) ? true : false;
			}
			public void Reset()
			{
				m_index = -1;
			}    
			object System.Collections.IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}       
		}
  
		/// <summary>
		/// Each forwarded member takes the lock on m_root for that single call only.
		/// </summary>
		private class SyncTaskUsageInfoCollection : TaskUsageInfoCollection
		{
			private TaskUsageInfoCollection m_collection;
			private object m_root;
			internal SyncTaskUsageInfoCollection(TaskUsageInfoCollection list) : base(Tag.Default)
			{
				m_root = list.SyncRoot;
				m_collection = list;
			}
			public override void CopyTo(TaskUsageInfo[] array)
			{
				lock(m_root)           
					m_collection.CopyTo(array);
			}
			public override void CopyTo(TaskUsageInfo[] array, int start)
			{
				lock(m_root) 
					m_collection.CopyTo(array, start);
			}
			public override int Count
			{
				get
				{
					lock(m_root) 
						return m_collection.Count;
				}
			}
			public override bool IsSynchronized
			{
				get
				{
					return true;
				}
			}
			public override object SyncRoot
			{
				get
				{
					return m_root;
				}
			}
			public override TaskUsageInfo this[int i]
			{
				get
				{
					lock(m_root) 
						return m_collection[i];
				}
				set
				{
					lock(m_root) 
						m_collection[i] = value;
				}
			}
			public override int Add(TaskUsageInfo x)
			{
				lock(m_root)
					return m_collection.Add(x);
			}
			public override void Clear()
			{
				lock(m_root) 
					m_collection.Clear();
			}
			public override bool Contains(TaskUsageInfo x)
			{
				lock(m_root) 
					return m_collection.Contains(x);
			}
			public override int IndexOf(TaskUsageInfo x)
			{
				lock(m_root) 
					return m_collection.IndexOf(x);
			}
			public override void Insert(int pos, TaskUsageInfo x)
			{
				lock(m_root) 
					m_collection.Insert(pos, x);
			}
			public override void Remove(TaskUsageInfo x)
			{
				lock(m_root) 
					m_collection.Remove(x);
			}
			public override void RemoveAt(int pos)
			{
				lock(m_root)
					m_collection.RemoveAt(pos);
			}
			public override bool IsFixedSize
			{
				get
				{
					return m_collection.IsFixedSize;
				}
			}
			public override bool IsReadOnly
			{
				get
				{
					return m_collection.IsReadOnly;
				}
			}
			/// <summary>
			/// Only the creation of the enumerator is locked; a caller who enumerates must hold
			/// SyncRoot for the whole loop to keep other writers out.
			/// </summary>
			public override ITaskUsageInfoCollectionEnumerator GetEnumerator()
			{
				lock(m_root)          
					return m_collection.GetEnumerator();
			}
			public override int Capacity
			{
				get
				{
					lock(m_root) 
						return m_collection.Capacity;
				}
				set
				{
					lock(m_root) 
						m_collection.Capacity = value;
				}
			}
			public override int AddRange(TaskUsageInfoCollection x)
			{
				lock(m_root)
					return m_collection.AddRange(x);
			}
			public override int AddRange(TaskUsageInfo[] x)
			{
				lock(m_root) 
					return m_collection.AddRange(x);
			}
		}
  
		/// <summary>
		/// Reads are passed through to the wrapped list, and every change throws
		/// NotSupportedException.
		/// </summary>
		private class ReadOnlyTaskUsageInfoCollection : TaskUsageInfoCollection
		{
			private TaskUsageInfoCollection m_collection;
			internal ReadOnlyTaskUsageInfoCollection(TaskUsageInfoCollection list) : base(Tag.Default)
			{
				m_collection = list;
			}
			public override void CopyTo(TaskUsageInfo[] array)
			{
				m_collection.CopyTo(array);
			}
			public override void CopyTo(TaskUsageInfo[] array, int start)
			{
				m_collection.CopyTo(array, start);
			}
			public override int Count
			{
				get
				{
					return m_collection.Count;
				}
			}
			public override bool IsSynchronized
			{
				get
				{
					return m_collection.IsSynchronized;
				}
			}
			public override object SyncRoot
			{
				get
				{
					return m_collection.SyncRoot;
				}
			}
			public override TaskUsageInfo this[int i]
			{
				get
				{
					return m_collection[i];
				}
				set
				{ 
					throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
				}
			}
			public override int Add(TaskUsageInfo x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override void Clear()
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override bool Contains(TaskUsageInfo x)
			{
				return m_collection.Contains(x);
			}
			public override int IndexOf(TaskUsageInfo x)
			{
				return m_collection.IndexOf(x);
			}
			public override void Insert(int pos, TaskUsageInfo x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override void Remove(TaskUsageInfo x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override void RemoveAt(int pos)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override bool IsFixedSize
			{
				get
				{
					return true;
				}
			}
			public override bool IsReadOnly
			{
				get
				{
					return true;
				}
			}
			public override ITaskUsageInfoCollectionEnumerator GetEnumerator()
			{
				return m_collection.GetEnumerator();
			}
			public override int Capacity
			{
				get
				{
					return m_collection.Capacity;
				}
				set
				{
					throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
				}
			}
			public override int AddRange(TaskUsageInfoCollection x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
			public override int AddRange(TaskUsageInfo[] x)
			{
				throw new System.NotSupportedException("This is a Read Only Collection and can not be modified");
			}
		}
  
		/// <summary>
		/// The setter never goes below Count. A resulting value of 0 gives a new 16-slot array, so
		/// TrimToSize on an empty list leaves capacity 16.
		/// </summary>
		public virtual int Capacity
		{
			get
			{
				return m_array.Length;
			}
			set
			{
				if (value < m_count)
				{
					value = m_count;
				}
    
				if (value != m_array.Length) 
				{
					if (value > 0) 
					{
						TaskUsageInfo[] newarray = new TaskUsageInfo[value];
						System.Array.Copy(m_array, newarray, m_count);
						m_array = newarray;
					}
					else
					{
						m_array = new TaskUsageInfo[DEFAULT_CAPACITY];
					}
				}
			}
		}
  
		/// <summary>
		/// Grows even when the range would exactly fill the array, because the test is &gt;=.
		/// Returns the new count, not an index.
		/// </summary>
		public virtual int AddRange(TaskUsageInfoCollection x)
		{
			if (m_count + x.Count >= m_array.Length)
				EnsureCapacity(m_count + x.Count);
			System.Array.Copy(x.m_array, 0, m_array, m_count, x.Count);
			m_count += x.Count;
			m_version++;
 
			return m_count;
		}
  
		public virtual int AddRange(TaskUsageInfo[] x)
		{
			if (m_count + x.Length >= m_array.Length)
				EnsureCapacity(m_count + x.Length);
			System.Array.Copy(x, 0, m_array, m_count, x.Length);
			m_count += x.Length;
			m_version++;
			return m_count;
		}
  
		public virtual void TrimToSize()
		{
			Capacity = m_count;
		}  
  
		private void ValidateIndex(int i)
		{
			ValidateIndex(i, false);
		}

		/// <summary>
		/// With allowEqualEnd, Count itself is also accepted, which Insert needs in order to
		/// append.
		/// </summary>
		private void ValidateIndex(int i, bool allowEqualEnd)
		{
			int max = (allowEqualEnd) ? (m_count) : (m_count-1);
			if (i < 0 || i > max)
				throw new System.ArgumentOutOfRangeException("Index was out of range.  Must be non-negative and less than the size of the collection.", (object)i, "Specified argument was out of the range of valid values.");
		}

		/// <summary>
		/// Doubles the current length, or uses DEFAULT_CAPACITY for a zero-length array, and raises
		/// the result to min when doubling is not enough.
		/// </summary>
		private void EnsureCapacity(int min)
		{
			int newCapacity = ((m_array.Length == 0) ? DEFAULT_CAPACITY : m_array.Length * 2);
			if (newCapacity < min) 
			{
				newCapacity = min;
			}
			Capacity = newCapacity;
		}
  
		/// <summary>
		/// Has no size check of its own, so a short or wrongly typed destination fails inside
		/// Array.Copy.
		/// </summary>
		void System.Collections.ICollection.CopyTo(System.Array array, int start)
		{
			System.Array.Copy(m_array, 0, array, start, m_count);
		}
		/// <summary>
		/// Casting to TaskUsageInfo makes a value of another type throw InvalidCastException.
		/// </summary>
		object System.Collections.IList.this[int i] 
		{
			get { return (object)this[i];}
			set { this[i] = (TaskUsageInfo)value;}
		}
		int System.Collections.IList.Add(object x)
		{
			return Add((TaskUsageInfo)x);
		}
		bool System.Collections.IList.Contains(object x)
		{
			return Contains((TaskUsageInfo)x);
		}
		int System.Collections.IList.IndexOf(object x)
		{
			return IndexOf((TaskUsageInfo)x);
		}
		void System.Collections.IList.Insert(int pos, object x)
		{
			Insert(pos, (TaskUsageInfo)x);
		}
		void System.Collections.IList.Remove(object x)
		{
			Remove((TaskUsageInfo)x);
		}
		void System.Collections.IList.RemoveAt(int pos)
		{
			RemoveAt(pos);
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() 
		{
			return (System.Collections.IEnumerator)(this.GetEnumerator());
		}
	}
}
