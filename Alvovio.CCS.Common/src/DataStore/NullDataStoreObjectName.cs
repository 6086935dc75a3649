/*
 * A null object for IDataStoreObjectName: UriName and Fragment are empty, Parent assignments are
 * ignored, and reading Parent throws, so DataStoreHelper.SetParent on it has no effect.
 */
namespace Alvovio.CCS.Common.DataStore
{
    using System;

    public class NullDataStoreObjectName : IDataStoreObjectName
    {

        #region IDataStoreObjectName Members

        public IDataStoreObjectName Parent
        {
            get
            {
                throw new InvalidOperationException("Parent is not a valid operation for a NullDataStoreObjectName" );
            }
            // The value is discarded, so reading Parent still throws after an assignment.
            set
            {
                // Do nothing
            }
        }

        public string UriName
        {
            get { return string.Empty; }
        }

        public string Fragment
        {
            get { return string.Empty; }
        }

        #endregion
    }
}
