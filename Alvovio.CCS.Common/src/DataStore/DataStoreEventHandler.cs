/*
 * Handler for IDataStore.Changed, carrying DataStoreEventArgs of the same value type.
 */
namespace Alvovio.CCS.Common.DataStore
{
    public delegate void DataStoreEventHandler<TValue>(object sender, DataStoreEventArgs<TValue> ea);
}
