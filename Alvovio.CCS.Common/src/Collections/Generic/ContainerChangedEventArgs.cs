/*
 * Describes one change to a named container: what kind of change happened, which item's name it
 * concerns and, for an item change, the event that caused it. Values are set only by the
 * constructors and exposed read-only, so an instance never changes after it is created. Equality
 * and hashing depend only on the change type and the name.
 */
namespace Alvovio.CCS.Common.Collections.Generic
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Second constructor always yields ItemChanged and wraps the event that caused it.
    /// </summary>
    public class ContainerChangedEventArgs : EventArgs
    {
        [DebuggerStepThrough]
        public ContainerChangedEventArgs(ContainedChangeType changeType, string itemName)
            : base()
        {
            this._ChangeType = changeType;
            this._ItemName = itemName;
        }

        [DebuggerStepThrough]
        public ContainerChangedEventArgs(string itemName, EventArgs innerEventArgs)
            : base()
        {
            this._ChangeType = ContainedChangeType.ItemChanged;
            this._ItemName = itemName;
            this._InnerEventArgs = innerEventArgs;
        }

        private ContainedChangeType _ChangeType;
        private string _ItemName;
        /// <summary>
        /// Stays null when the first constructor is used.
        /// </summary>
        private EventArgs _InnerEventArgs;

        public ContainedChangeType ChangeType
        {
            get
            {
                return this._ChangeType;
            }
        }

        public string ItemName
        {
            [DebuggerStepThrough]
            get
            {
                return this._ItemName;
            }
        }

        public EventArgs InnerEventArgs
        {
            get
            {
                return this._InnerEventArgs;
            }
        }

        #region Object overrides

        /// <summary>
        /// Equality compares change type and name case-insensitively and ignores InnerEventArgs; a
        /// null ItemName on the other instance throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            ContainerChangedEventArgs ccArgs = obj as ContainerChangedEventArgs;

            if (ccArgs == null)
            {
                return false;
            }
            else
            {
                // For example, ItemAdded with "Foo" equals ItemAdded with "FOO".
                return
                    (
                        (ccArgs.ChangeType.Equals(this.ChangeType)) &&
                        (ccArgs.ItemName.Equals(this.ItemName, StringComparison.InvariantCultureIgnoreCase))
                    );
            }
        }

        public override int GetHashCode()
        {
            // Case-insensitive, as Equals compares the name.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.ToString());
        }

        public override string ToString()
        {
            // An instance of this exact type with ItemAdded and "Foo" gives
            // "ContainerChangedEventArgs:ItemAdded:Foo". A null ItemName formats as empty text,
            // and the hash code is taken from this string.
            return string.Format("{0}:{1}:{2}", this.GetType().Name, this.ChangeType, this.ItemName);
        }

        #endregion
    }
}
