/*
 * Event arguments carrying one value of type T. Two instances are equal when their carried values
 * are equal by that value's own Equals, and the hash code also comes from that value.
 */
using System;

namespace Alvovio.CCS.Common.Events {
    public class ObjectEventArgs<T> : EventArgs {
        T _Object;

        public ObjectEventArgs(T o) {
            _Object = o;
        }

        public T Object {
          [System.Diagnostics.DebuggerStepThrough]
          get { return _Object; }
        }

        public override bool Equals(object obj) {
            ObjectEventArgs<T> oEventArgs = obj as ObjectEventArgs<T>;
            if(oEventArgs != null)
                return Object.Equals(oEventArgs.Object);

            return false;
        }

        public override int GetHashCode() {
            return Object.GetHashCode();
        }
    }
    
}
