/*
 * Store settings: the object's FQN, key-value settings, and the settings of a nested store.
 */
using System.Collections.Generic;

namespace Alvovio.CCS.Common.DataStore
{
    public interface IDataStoreSettings
    {
        string ObjectFQN { get; }

        IDictionary<string, string> Settings { get; }

        IDataStoreSettings NestedDataStore { get; }
    }
}
