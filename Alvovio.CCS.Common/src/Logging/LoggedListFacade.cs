/*
 * Wraps a caller-supplied IList<T> and forwards every member to it, writing a verbose entry before
 * most calls. The entry is written before the forwarded call runs, so a call the wrapped list
 * rejects is still logged. Entries name the wrapped list and the items by their hash codes, not by
 * their values.
 */
using System.Collections.Generic;
using System.Collections;


namespace Alvovio.CCS.Common.Logging
{
    /// <summary>
    /// An IList wrapper that logs each call to the wrapped list in its Debug category and then
    /// forwards it.
    /// </summary>
    public class LoggedListFacade<T> : IList<T>
    {
        private LogHelper              _Log;
        private IList<T>               _Collection;
                                       
        /// <summary>
        /// The list is kept by reference, not copied, so changes made to it directly are seen
        /// through this wrapper but never logged.
        /// </summary>
        public LoggedListFacade(string logCategory, IList<T> collection)
        {
            _Log = new LogHelper(logCategory);
            _Collection = collection;
        }


        public LogHelper Log { get { return _Log; } }

        public IList<T> Collection { get { return _Collection; } }


        #region IList<T> Members

        public int IndexOf(T item)
        {
            // Items and the list are identified by hash code; a null item is logged as 0.
            Log.Debug.Verbose("{1}::IndexOf ({0})", EqualityComparer<T>.Default.GetHashCode(item), _Collection.GetHashCode());
            return Collection.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            // With list hash 42, index 3 and item hash 7 the entry reads "42::Insert (3, 7)"; the
            // placeholders are numbered so that the list comes first.
            Log.Debug.Verbose("{2}::Insert ({0}, {1})", index, EqualityComparer<T>.Default.GetHashCode(item), _Collection.GetHashCode());
            Collection.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            // Only the index is logged, since the item is not read before it is removed.
            Log.Debug.Verbose("{1}::RemoveAt ({0})", index, _Collection.GetHashCode());
            Collection.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                Log.Debug.Verbose("{1}::return this[{0}]", index, _Collection.GetHashCode());
                return Collection[index];
            }
            set
            {
                // The new value's hash code is logged, not that of the item it replaces.
                Log.Debug.Verbose("{2}::this[{0}] = {1}", index, EqualityComparer<T>.Default.GetHashCode(value), _Collection.GetHashCode());
                Collection[index] = value;
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            Log.Debug.Verbose("{1}::Add ({0})", EqualityComparer<T>.Default.GetHashCode(item), _Collection.GetHashCode());
            Collection.Add(item);
        }

        public void Clear()
        {
            Log.Debug.Verbose("{0}::Clear ()", _Collection.GetHashCode());
            Collection.Clear();
        }

        public bool Contains(T item)
        {
            Log.Debug.Verbose("{1}::Contains ({0})", EqualityComparer<T>.Default.GetHashCode(item), _Collection.GetHashCode());
            return Collection.Contains(item);
        }

        /// <summary>
        /// CopyTo, IsReadOnly and enumeration are not logged.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            Collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get {
                // Logged on every read, so a loop that tests Count on each pass writes one entry
                // per pass.
                Log.Debug.Verbose("{0}::Count", _Collection.GetHashCode());
                return Collection.Count;
            }
        }

        public bool IsReadOnly { get { return Collection.IsReadOnly; } }

        public bool Remove(T item)
        {
            Log.Debug.Verbose("{1}::Remove ({0})", EqualityComparer<T>.Default.GetHashCode(item), _Collection.GetHashCode());
            // Logged whether or not the item is found; the entry does not show the result.
            return Collection.Remove(item);
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return Collection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Collection.GetEnumerator();
        }

        #endregion
    }
}
