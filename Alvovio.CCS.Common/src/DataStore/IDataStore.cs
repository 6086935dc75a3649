/*
 * Collection of values that can also be reached by object name through TryGetValue, the indexer,
 * Contains and Keys, with Remove optionally removing children. It reports whether the store exists
 * and its Version revision, holds MetaData, loads and refreshes, and raises Changed.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.CCS.Common.DataStore
{
    public interface IDataStore<TValue> : ICollection<TValue>
    {
        bool Exists { get; }

        Version Revision { get; }

        bool TryGetValue(string dataStoreObjectName, out TValue value);

        TValue this[string dataStoreObjectName] { get; set; }

        bool Contains(string dataStoreObjectName);

        ICollection<string> Keys { get; }

        bool Remove(string dataStoreObjectName, bool removeChildren);

        TValue MetaData { get; set; }

        void Load();

        void Refresh();

        event DataStoreEventHandler<TValue> Changed;
    }
}
