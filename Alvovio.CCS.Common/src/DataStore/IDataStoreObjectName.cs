/*
 * Name of a stored object, linked to a settable Parent name, with a UriName and a Fragment.
 */
namespace Alvovio.CCS.Common.DataStore
{
    public interface IDataStoreObjectName
    {
        IDataStoreObjectName Parent { get; set; }

        string UriName { get; }

        string Fragment { get; }
    }
}
