/*
 * Context values; IsPredefined, equal to 1, is the only member.
 */
namespace Alvovio.CCS.Common.GenericData
{
    public enum Context
    {
        IsPredefined = 1,
    }
}
