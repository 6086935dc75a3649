/*
 * An in-memory IDataStore over a Dictionary keyed by each item's Name. Adds, removals, item
 * changes and clears are reported through Changed. Items that implement INotifyPropertyChanged are
 * subscribed on Add and unsubscribed by Remove(TValue) and Clear, so their property changes arrive
 * as ItemChanged. Load and Refresh do nothing, Exists is true, and enumeration yields a snapshot
 * of the values. Inherited Dictionary members such as the indexer bypass the lock and raise no
 * events.
 */
namespace Alvovio.CCS.Common.DataStore
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Alvovio.CCS.Common.Collections.Generic;

    public class DictionaryDataStore<TValue>
        : Dictionary<string, TValue>
        , IDataStore<TValue>
        where TValue : INamedObject
    {
        public DictionaryDataStore()
            : base()
        {
        }

        public DictionaryDataStore(IDictionary<string, TValue> dictionary)
            : base(dictionary)
        {
        }

        public DictionaryDataStore(IEqualityComparer<string> comparer)
            : base(comparer)
        {
        }

        public DictionaryDataStore(int capacity)
            : base(capacity)
        {
        }

        public DictionaryDataStore(IDictionary<string, TValue> dictionary, IEqualityComparer<string> comparer)
            : base(dictionary, comparer)
        {
        }

        public DictionaryDataStore(int capacity, IEqualityComparer<string> comparer)
            : base(capacity, comparer)
        {
        }

        /// <summary>
        /// Taken only by members declared here; inherited members such as TryGetValue, Count and
        /// the indexer do not take it.
        /// </summary>
        private object _cs = new object();

        /// <summary>
        /// Starts with an empty delegate, so it can be raised without a null check. Add, Remove and
        /// Clear raise it after releasing the lock.
        /// </summary>
        public event DataStoreEventHandler<TValue> Changed = delegate { };

        private void OnChanged(DataStoreOperation operation, TValue obj)
        {
            this.Changed(this, new DataStoreEventArgs<TValue>(this, operation, obj.Name, obj));
        }

        private void OnChanged(DataStoreOperation operation, string name)
        {
            this.Changed(this, new DataStoreEventArgs<TValue>(this, operation, name));
        }

        /// <summary>
        /// Chooses the name to report: a TValue sender reports itself, another INamedObject reports
        /// its Name, and otherwise the property name or an empty string stands in as the object
        /// name.
        /// </summary>
        private void OnContainedItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is TValue)
            {
                this.OnChanged(DataStoreOperation.ItemChanged, (TValue)sender);
            }
            else if (sender is INamedObject)
            {
                this.OnChanged(DataStoreOperation.ItemChanged, ((INamedObject)sender).Name);
            }
            else if (e != null)
            {
                this.OnChanged(DataStoreOperation.ItemChanged, e.PropertyName);
            }
            else
            {
                this.OnChanged(DataStoreOperation.ItemChanged, "");
            }
        }

        public bool Contains(string dataStoreObjectName)
        {
            lock (this._cs)
            {
                return base.ContainsKey(dataStoreObjectName);
            }
        }

        /// <summary>
        /// Hides the inherited Keys and returns the live key collection, not a copy, so the lock
        /// covers only fetching it; NamedObjectCollection copies it.
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                lock (this._cs)
                {
                    return base.Keys;
                }
            }
        }

        private TValue _MetaData;
        public TValue MetaData
        {
            get
            {
                return this._MetaData;
            }
            set
            {
                this._MetaData = value;
            }
        }

        public void Load()
        {
            // Nothing to do for a volatile memory datastore.
        }

        public void Refresh()
        {
            // Nothing to do for a volatile memory datastore.
        }

        public bool Exists
        {
            get { return true; }
        }

        public Version Revision
        {
            // Always a new Version(), which is 0.0.
            get { return new Version(); }
        }

        #region ICollection<TValue> Members

        /// <summary>
        /// The key is Name, read once under the lock. Subscription follows base.Add, so a failed
        /// add is not subscribed, and ItemAdded is raised only after the lock is released.
        /// </summary>
        public void Add(TValue item)
        {
            try 
            {
                string itemName = string.Empty;
            
                lock (this._cs)
                {
                    itemName = item.Name;
                    base.Add(itemName, item);

                    INotifyPropertyChanged notify = item as INotifyPropertyChanged;
                    if (notify != null)
                    {
                        notify.PropertyChanged += new PropertyChangedEventHandler(this.OnContainedItemChanged);
                    }
                }

                this.OnChanged(DataStoreOperation.ItemAdded, item);
            }
            catch(ArgumentException argEx)
            {
                // ArgumentNullException derives from ArgumentException, so a null Name lands here,
                // as does a duplicate name; both are rethrown with the key and the item's text.
                throw new ArgumentException(string.Format("{0} Item key: {1}; Item ToString: {2}", 
                    argEx.Message, 
                    item.Name, 
                    item.ToString()), 
                    argEx.ParamName, 
                    argEx
                );
            }
            catch (Exception ex)
            {
                // A null item throws as soon as Name is read and ends up here; the message then
                // shows "[Null]".
                throw new ApplicationException(string.Format("{0} Item key: {1}; Item ToString: {2}",
                    ex.Message, 
                    item == null || item.Name == null ? "[Null]" : item.Name, 
                    item == null ? "[Null]" : item.ToString()),
                    ex);
            }
        }

        /// <summary>
        /// Clear unhooks item PropertyChanged handlers, so cleared items no longer raise
        /// ItemChanged.
        /// </summary>
        public void Clear()
        {
            lock (this._cs)
            {
                foreach (TValue item in base.Values)
                {
                    INotifyPropertyChanged notify = item as INotifyPropertyChanged;
                    if (notify != null)
                    {
                        // Removing a new delegate instance works because delegates are equal when
                        // their target and method match.
                        notify.PropertyChanged -= new PropertyChangedEventHandler(this.OnContainedItemChanged);
                    }
                }
                base.Clear();
            }

            // Reported as a single StoreChanged with an empty name.
            this.OnChanged(DataStoreOperation.StoreChanged, "");
        }

        public bool Contains(TValue item)
        {
            lock (this._cs)
            {
                return base.ContainsKey(item.Name);
            }
        }

        public void CopyTo(TValue[] array, int arrayIndex)
        {
            lock (this._cs)
            {
                base.Values.CopyTo(array, arrayIndex);
            }
        }

        public bool IsReadOnly
        {
            get { return ((IDictionary<string, TValue>)this).IsReadOnly; }
        }

        /// <summary>
        /// Removes whichever entry has the item's name; the handler is detached from the instance
        /// passed in, and that instance is the one reported as ItemRemoved.
        /// </summary>
        public bool Remove(TValue item)
        {
            bool retVal = false;
            string itemName = string.Empty;

            lock (this._cs)
            {
                itemName = item.Name;

                INotifyPropertyChanged notify = item as INotifyPropertyChanged;
                if (notify != null)
                {
                    notify.PropertyChanged -= new PropertyChangedEventHandler(this.OnContainedItemChanged);
                }

                retVal = base.Remove(itemName);
            }

            if (retVal)
            {
                this.OnChanged(DataStoreOperation.ItemRemoved, item);
            }

            return retVal;
        }

        #endregion

        /// <summary>
        /// removeChildren is ignored. Unlike Remove(TValue), this neither unsubscribes the item nor
        /// raises Changed.
        /// </summary>
        public bool Remove(string dataStoreObjectName, bool removeChildren)
        {
            lock (this._cs)
            {
                return base.Remove(dataStoreObjectName);
            }
        }

        #region IEnumerable<TValue> Members

        /// <summary>
        /// Hides Dictionary's enumerator, so foreach over this type yields values, while a
        /// reference typed as Dictionary yields key/value pairs. The snapshot is taken at the first
        /// MoveNext.
        /// </summary>
        public new IEnumerator<TValue> GetEnumerator()
        {
            List<TValue> snapShot = null;
            lock (this._cs)
            {
                snapShot = new List<TValue>(base.Values);
            }

            foreach (TValue val in snapShot)
            {
                yield return val;
            }
        }

        #endregion
    }
}
