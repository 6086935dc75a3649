/*
 * Describes one data store change: the store, the operation, the object name and, optionally, the
 * object. DictionaryDataStore raises these through Changed. Two instances are equal when they have
 * the same store instance, the same operation and names equal ignoring case; the object is not
 * compared.
 */
namespace Alvovio.CCS.Common.DataStore
{
    using System;

    public class DataStoreEventArgs<TValue> : EventArgs
    {
        private IDataStore<TValue> _Store;
        private DataStoreOperation _Operation;
        private string _ObjectName;
        private TValue _Object;

        /// <summary>
        /// Leaves Object at default(TValue); used for notices that carry only a name, such as
        /// StoreChanged.
        /// </summary>
        public DataStoreEventArgs(IDataStore<TValue> store, DataStoreOperation operation, string objName)
            : base()
        {
            this._Store = store;
            this._Operation = operation;
            this._ObjectName = objName;
        }

        public DataStoreEventArgs(IDataStore<TValue> store, DataStoreOperation operation, string objName, TValue obj)
            : base()
        {
            this._Store = store;
            this._Operation = operation;
            this._ObjectName = objName;
            this._Object = obj;
        }

        public IDataStore<TValue> Store
        {
            get
            {
                return this._Store;
            }
        }

        public DataStoreOperation Operation
        {
            get
            {
                return this._Operation;
            }
        }

        public string ObjectName
        {
            get
            {
                return this._ObjectName;
            }
        }

        public TValue Object
        {
            get
            {
                return this._Object;
            }
        }



        public override bool Equals(object obj)
        {
            DataStoreEventArgs<TValue> dsObj = obj as DataStoreEventArgs<TValue>;

            if (dsObj == null)
            {
                return false;
            }
            else
            {
                // Object is not compared, so two notices for the same name with different objects
                // are equal.
                return (
                    (object.ReferenceEquals(dsObj.Store, this.Store)) &&
                (dsObj.Operation.Equals(this.Operation)) &&
                (dsObj.ObjectName.Equals(this.ObjectName, StringComparison.InvariantCultureIgnoreCase))
                );
            }
        }

        /// <summary>
        /// Hash comes from ToString, taken case-insensitively as Equals compares the name.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.ToString());
        }

        /// <summary>
        /// Example: "DataStoreEventArgs`1:DictionaryDataStore`1[12345]:ItemAdded:Alpha". Equal
        /// instances differ here at most in the case of the name, so the case-insensitive hash
        /// stays equal.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}[{2}]:{3}:{4}", this.GetType().Name, this.Store.GetType().Name, this.Store.GetHashCode(), this.Operation, this.ObjectName);
        }
    }
}
