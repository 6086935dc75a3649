/*
 * Stores a boolean as an int so Interlocked.Exchange can swap it atomically.
 */
using System.Threading;

namespace Alvovio.CCS.Common.Threading
{
    public struct ThreadSafeBool
    {
        private int _data;

        public ThreadSafeBool(bool val)
        {
            // A struct's fields must be assigned before it can call its own methods.
            _data = 0;
            Set(val);
        }

        public bool Set(bool val)
        {
            // Returns the previous value, not the new one.
            return Interlocked.Exchange(ref _data, val == true ? 1 : 0) != 0;
        }

        public bool value
        {
            get
            {
                return _data != 0;
            }
            set
            {
                this.Set(value);
            }
        }
    }
}
