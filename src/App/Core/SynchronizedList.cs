/*
 * List whose members each take a monitor on one private object before touching the wrapped IList,
 * so each single call is atomic across threads. Enumeration holds that same monitor from
 * GetEnumerator until the enumerator is disposed, which blocks other threads for the whole loop
 * while the same thread can still re-enter. The non-generic IList members cast to T and forward to
 * the generic ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace App.Core
{
	[Serializable]
	internal class SynchronizedList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IList, ICollection, IEnumerable where T : class
	{
		protected IList<T> items;

		private object syncRoot;

		/// <summary>
		/// This constructor leaves items unset; only the two-argument constructor or a subclass
		/// assigns it.
		/// </summary>
		public SynchronizedList()
		{
			this.SetSyncRoot(new object());
		}

		public SynchronizedList(IEnumerable<T> source, bool useCollection) : this()
		{
			// Either branch copies the source, through ToList or through the List constructor, so
			// later changes to the source don't show in this list.
			if (useCollection)
			{
				this.items = new global::System.Collections.ObjectModel.Collection<T>(Enumerable.ToList<T>(source));
			}
			else
			{
				this.items = new List<T>(source);
			}
		}

		public object SyncRoot
		{
			get
			{
				return this.syncRoot;
			}
		}

		private void SetSyncRoot(object value)
		{
			this.syncRoot = value;
		}

		public int Count
		{
			get
			{
				int result;
				lock (this.SyncRoot)
				{
					result = this.items.Count;
				}
				return result;
			}
		}

		public virtual bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public T this[int index]
		{
			get
			{
				T result;
				lock (this.SyncRoot)
				{
					result = this.items[index];
				}
				return result;
			}
			set
			{
				lock (this.SyncRoot)
				{
					this.items[index] = value;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator()
		{
			IEnumerator<T> result;
			lock (this.SyncRoot)
			{
				// The enumerator's own Monitor.Enter re-enters this lock, so after this block
				// exits the enumerator still holds the monitor once, until Dispose.
				result = new LockedEnumerable<T>(this.items, this.SyncRoot).GetEnumerator();
			}
			return result;
		}

		public void Add(T item)
		{
			lock (this.SyncRoot)
			{
				this.items.Add(item);
			}
		}

		public void Clear()
		{
			lock (this.SyncRoot)
			{
				this.items.Clear();
			}
		}

		public bool Contains(T item)
		{
			bool result;
			lock (this.SyncRoot)
			{
				result = this.items.Contains(item);
			}
			return result;
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			lock (this.SyncRoot)
			{
				this.items.CopyTo(array, arrayIndex);
			}
		}

		public int IndexOf(T item)
		{
			int result;
			lock (this.SyncRoot)
			{
				result = this.items.IndexOf(item);
			}
			return result;
		}

		public void Insert(int index, T item)
		{
			lock (this.SyncRoot)
			{
				this.items.Insert(index, item);
			}
		}

		public bool Remove(T item)
		{
			bool result;
			lock (this.SyncRoot)
			{
				result = this.items.Remove(item);
			}
			return result;
		}

		public void RemoveAt(int index)
		{
			lock (this.SyncRoot)
			{
				this.items.RemoveAt(index);
			}
		}

		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				// A value that isn't a T throws InvalidCastException, while null passes because T
				// is a reference type.
				this[index] = (T)value;
			}
		}

		public virtual bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Adds under the lock and returns the index of the item just added.
		/// </summary>
		public int Add(object value)
		{
			lock (this.SyncRoot)
			{
				this.items.Add((T)value);
				return this.items.Count - 1;
			}
		}

		public bool Contains(object value)
		{
			return this.Contains((T)value);
		}

		public int IndexOf(object value)
		{
			return this.IndexOf((T)value);
		}

		public void Insert(int index, object value)
		{
			this.Insert(index, (T)value);
		}

		public void Remove(object value)
		{
			this.Remove((T)value);
		}

		public bool IsSynchronized
		{
			get
			{
				return true;
			}
		}

		public void CopyTo(Array array, int arrayIndex)
		{
			// Only arrays whose runtime type converts to T[] pass this cast; for example, an
			// object[] fails for any T other than object.
			this.CopyTo((T[])((object)array), arrayIndex);
		}

		public override string ToString()
		{
			return string.Format("Count: {0}", this.items.Count);
		}
	}
}
