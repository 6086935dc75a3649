/*
 * Sets child's Parent when child implements IDataStoreObjectName and leaves any other object, null
 * included, untouched.
 */
namespace Alvovio.CCS.Common.DataStore
{
    public class DataStoreHelper
    {
        public static void SetParent(IDataStoreObjectName parent, object child)
        {
            IDataStoreObjectName childAsIDataStoreObjectName = child as IDataStoreObjectName;
            if (childAsIDataStoreObjectName != null)
            {
                childAsIDataStoreObjectName.Parent= parent;
            }
        }
    }
}
