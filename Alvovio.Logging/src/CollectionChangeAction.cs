/*
 * The three kinds of change a collection notification can report.
 */
namespace Alvovio.Logging
{
    public enum CollectionChangeAction
    {
        Clear = 0x0,
        Add = 0x1,
        Remove = 0x2
    }
}
