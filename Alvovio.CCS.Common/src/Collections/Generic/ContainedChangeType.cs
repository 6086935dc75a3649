/*
 * Kinds of change to a contained item: added, removed, or changed.
 */
namespace Alvovio.CCS.Common.Collections.Generic
{
    public enum ContainedChangeType
    {
        ItemAdded = 0,
        ItemRemoved = 1,
        ItemChanged = 2,
    }
}
