/*
 * An object with a settable string Name, which INamedObjectCollection requires of its items.
 */
namespace Alvovio.CCS.Common.Collections.Generic
{
    public interface INamedObject
    {
        string Name { get; set; }
    }
}
