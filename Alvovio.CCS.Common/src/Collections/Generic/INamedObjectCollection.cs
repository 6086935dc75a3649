/*
 * Collection of INamedObject items that can be reached both by reference and by a string key.
 * String overloads of Remove, Contains and TryGetValue, the indexer and Keys all work by key. It
 * also starts and stops change watching per item and filters items with a
 * CollectionFilterDelegate.
 */
using System.Collections.Generic;

namespace Alvovio.CCS.Common.Collections.Generic
{
    public interface INamedObjectCollection<T> : IEnumerable<T> where T : INamedObject
    {
        void Add(T item);

        bool Remove(T item);

        bool Contains(T item);

        bool Remove(string item);

        bool Contains(string item);

        bool TryGetValue(string key, out T value);

        void Clear();

        T this[string key] { get; set; }

        int Count { get; }

        void AddRange(IEnumerable<T> items);

        IEnumerable<string> Keys { get; }

        void StartWatchingObjectForChanged(T item);

        void StopWatchingObjectForChanges(T item);

        IEnumerable<T> Where(CollectionFilterDelegate<T> filter);
    }
}
