/*
 * Keeps INamedObject items in a DictionaryDataStore keyed by name, guards each store call with one
 * private lock, and raises ContainerChanged after adds, removals and clears. The lock covers only
 * the store calls. The watch hooks and the events run outside it, so handlers can call back into
 * the collection. Enumeration copies the items under the lock and yields from that copy, which
 * lets Clear, Where and callers iterate while the store changes. Dispose detaches handlers, clears
 * the items and nulls the store; most members then reach the store without a null check, so they
 * must not be called after Dispose.
 */
namespace Alvovio.CCS.Common.Collections.Generic
{
    using System.Collections.Generic;
    using Alvovio.CCS.Common.DataStore;
    using System;
    using Alvovio.CCS.Common.Events;

    public class NamedObjectCollection<T>
        : INamedObjectCollection<T>
        , INotifyContainerChanged
        , IDisposable
        where T : INamedObject
    {
        /// <summary>
        /// Always a DictionaryDataStore until Dispose sets it to null; GetEnumerator checks for
        /// null and then yields nothing.
        /// </summary>
        private IDataStore<T> _DataStore;

        /// <summary>
        /// Chains to the main constructor with synchronous notification.
        /// </summary>
        public NamedObjectCollection()
            : this(DelegateExecutionStyle.Synchronous)
        {
        }

        /// <summary>
        /// Starts with an empty delegate, so OnContainerChanged has a target even with no
        /// subscribers.
        /// </summary>
        public event ContainerChangedEventHandler ContainerChanged = delegate { };

        public NamedObjectCollection(DelegateExecutionStyle eventNotificationStyle)
        {
            // Names compare with InvariantCultureIgnoreCase, so "Alpha" and "ALPHA" share one
            // entry and adding the second throws from the store's Add.
            this._DataStore = new DictionaryDataStore<T>(StringComparer.InvariantCultureIgnoreCase);
            this.EventNotificationStyle = eventNotificationStyle;
        }

        public DelegateExecutionStyle EventNotificationStyle
        {
            get;
            private set;
        }

        /// <summary>
        /// Guards only this collection's store calls; the DictionaryDataStore takes its own
        /// separate lock as well.
        /// </summary>
        private object _ReadWriteLock = new object();

        #region IDisposable Members

        public virtual void Dispose()
        {
            lock (this._ReadWriteLock)
            {
                // A second Dispose finds the store already null and does nothing.
                if (this._DataStore != null)
                {
                    this.ContainerChanged = null;

                    // Clear takes this same lock again on the same thread, which Monitor permits
                    // because it is reentrant.
                    this.Clear();

                    this._DataStore = null;
                }
            }
        }

        #endregion

        #region INamedObjectCollection Members

        /// <summary>
        /// If the store throws, for example on a duplicate name, the item is not watched and no
        /// ItemAdded event is raised.
        /// </summary>
        public virtual void Add(T item)
        {
            lock (this._ReadWriteLock)
            {
                this._DataStore.Add(item);
            }

            this.StartWatchingObjectForChanged(item);
            this.OnContainerChanged(this.ConstructChangedEventArgs(ContainedChangeType.ItemAdded, item));
        }

        /// <summary>
        /// Removes by Name alone, so any stored item with the same name, ignoring case, is removed;
        /// a null item throws before any lock is taken.
        /// </summary>
        public virtual bool Remove(T item)
        {
            return this.Remove(item.Name);
        }

        public virtual bool Contains(T item)
        {
            return this.Contains(item.Name);
        }

        protected virtual ContainerChangedEventArgs ConstructChangedEventArgs(ContainedChangeType changeType, T item)
        {
            // A null item yields an empty name; Clear relies on this when it passes default(T).
            return new ContainerChangedEventArgs(changeType, item == null ? "" : item.Name);
        }

        /// <summary>
        /// The lookup comes first so the item can stop being watched and be reported. If the key is
        /// absent, item stays default, the store returns false and no event is raised.
        /// </summary>
        public virtual bool Remove(string key)
        {
            bool retVal;
            T item;

            if (this.TryGetValue(key, out item))
            {
                this.StopWatchingObjectForChanges(item);
            }
            lock (this._ReadWriteLock)
            {
                // Passes false for removeChildren, which DictionaryDataStore ignores.
                retVal = this._DataStore.Remove(key, false);
            }

            if (retVal == true)
            {
                this.OnContainerChanged(this.ConstructChangedEventArgs(ContainedChangeType.ItemRemoved, item));
            }
            return retVal;
        }

        public virtual bool Contains(string key)
        {
            lock (this._ReadWriteLock)
            {
                return this._DataStore.Contains(key);
            }
        }

        public virtual bool TryGetValue(string key, out T value)
        {
            lock (this._ReadWriteLock)
            {
                return this._DataStore.TryGetValue(key, out value);
            }
        }

        public virtual void Clear()
        {
            // This will return a copy of the dictionary values
            // so we don't have to lock.
            foreach (T item in this)
            {
                this.StopWatchingObjectForChanges(item);
            }

            lock (this._ReadWriteLock)
            {
                this._DataStore.Clear();
            }

            // Raises one ItemRemoved with an empty name for the whole clear, not one event per
            // item.
            this.OnContainerChanged(this.ConstructChangedEventArgs(ContainedChangeType.ItemRemoved, default(T)));
        }

        /// <summary>
        /// The setter calls neither watch hook and raises no ContainerChanged event.
        /// </summary>
        public virtual T this[string key]
        {
            get
            {
                lock (this._ReadWriteLock)
                {
                    return this._DataStore[key];
                }
            }
            set
            {
                lock (this._ReadWriteLock)
                {
                    this._DataStore[key] = value;
                }
            }
        }

        public virtual int Count
        {
            get
            {
                lock (this._ReadWriteLock)
                {
                    return this._DataStore.Count;
                }
            }
        }

        /// <summary>
        /// Each item goes through Add with its own event; if one fails, the items added before it
        /// stay in the collection.
        /// </summary>
        public virtual void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                this.Add(item);
            }
        }

        public virtual IEnumerable<string> Keys
        {
            get
            {
                IEnumerable<string> retVal;

                lock (this._ReadWriteLock)
                {
                    // Copies the keys while the lock is held, so callers can enumerate them after
                    // the lock is released.
                    retVal = new List<string>(this._DataStore.Keys);
                }

                return retVal;
            }
        }
        #endregion

        /// <summary>
        /// Empty hooks for subclasses. Start runs after a successful add and Stop before a removal,
        /// both outside the lock.
        /// </summary>
        public virtual void StartWatchingObjectForChanged(T item)
        {
        }

        public virtual void StopWatchingObjectForChanges(T item)
        {
        }



        #region IEnumerable<T> Members

        /// <summary>
        /// An iterator, so the lock and the snapshot happen at the first MoveNext, not when
        /// GetEnumerator is called.
        /// </summary>
        public virtual IEnumerator<T> GetEnumerator()
        {
            List<T> snapShot;

            lock (this._ReadWriteLock)
            {
                if (this._DataStore != null)
                {
                    snapShot = new List<T>();
                    foreach (T val in this._DataStore)
                    {
                        snapShot.Add(val);
                    }
                }
                else
                {
                    snapShot = new List<T>();
                }
            }

            if (snapShot != null)
            {
                foreach (T val in snapShot)
                {
                    yield return val;
                }
            }
        }


        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion


        /// <summary>
        /// Filters lazily over a snapshot; filter runs for each item during enumeration.
        /// </summary>
        public virtual IEnumerable<T> Where(CollectionFilterDelegate<T> filter)
        {
            foreach (T item in this)
            {
                // The filter is called only while the caller enumerates, once per item.
                if (filter(item))
                {
                    yield return item;
                }
            }
        }

        #region INotifyContainerChanged Members

        /// <summary>
        /// EventNotificationStyle, fixed at construction, decides how handlers are invoked.
        /// </summary>
        protected internal virtual void OnContainerChanged(ContainerChangedEventArgs ea)
        {
            this.ContainerChanged.InvokeWithStyle(this.EventNotificationStyle, this, ea);
        }

        #endregion
    }
}
