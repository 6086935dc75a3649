/*
 * Stored object with a Uri, a string Revision, and a get-only Data dictionary.
 */
using System.Collections.Generic;

namespace Alvovio.CCS.Common.DataStore
{
    public interface IDataStoreObject
    {
        string Uri { get; set; }

        string Revision { get; set; }

        IDictionary<string, string> Data { get; }
    }
}
