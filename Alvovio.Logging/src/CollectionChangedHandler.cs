/*
 * Callback signature for collection changes, passing the sender and action.
 */
namespace Alvovio.Logging
{
    public delegate void CollectionChangedHadler(object sender, CollectionChangeAction action);

}
