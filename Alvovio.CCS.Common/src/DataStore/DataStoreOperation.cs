/*
 * Kinds of data store change: item added, removed, or changed, or the store changed.
 */
namespace Alvovio.CCS.Common.DataStore
{
    public enum DataStoreOperation
    {
        ItemAdded = 0,
        ItemRemoved = 1,
        ItemChanged = 2,
        StoreChanged = 3,
    }
}
