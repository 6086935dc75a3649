/*
 * Predicate used by INamedObjectCollection.Where to test each item.
 */
namespace Alvovio.CCS.Common.Collections.Generic
{
    public delegate bool CollectionFilterDelegate<T>(T item);
}
