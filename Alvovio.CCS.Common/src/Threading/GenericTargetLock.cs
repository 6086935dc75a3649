using System;

namespace Alvovio.CCS.Common.Threading 
{
    /// <summary>
    /// represents the mutual exclusive access that a TargetLock provides for a target
    /// used via TargetLockFactory.RequestLock method
    /// used to release the lock when done processing
    /// </summary>
    /// <example>
    /// using (TargetLock targetLock = TargetLockFactory.Instance.RequestLock("SomeTargetName"))
    /// {
    ///     // critical section statements
    /// }
    /// //lock has been released by this point
    /// </example>
    public class GenericTargetLock<T> : IDisposable
        where T : IDisposable
    {
        // instance members
        protected string _targetKey;
        /// <summary>
        /// Counted handle on the shared lock object. A null value marks this lock as already
        /// released.
        /// </summary>
        protected CountedAutoDispose<T> _apObj;

        public GenericTargetLock(string targetKey, CountedAutoDispose<T> apObj)
        {
            _targetKey = targetKey;
            _apObj = apObj;
        }

        /// <summary>
        /// Copies the key and the same counted handle without adding a reference. Only one of the
        /// two copies should be disposed.
        /// </summary>
        protected GenericTargetLock(GenericTargetLock<T> copyFrom)
        {
           _targetKey = copyFrom._targetKey;
           _apObj = copyFrom._apObj;
        }

        public T LockObject
        {
            get
            {
                // After Dispose this gives default(T), so don't cache the lock object beyond the
                // using scope.
                return (_apObj == null)
                             ? default(T)
                             : _apObj.get();
            }
        }


        /// <summary>
        ///  Dispose Implementation of IDisposable pattern to initiate releasing of the lock on the target 
        /// </summary>
        public virtual void Dispose()
        {
            // The handle's reference is dropped before the factory is asked to release.
            // ReleaseLock only removes the entry once nothing shares it any more. The finally
            // still releases if disposing the handle throws.
            if (_apObj != null)
            {
                try
                {
                    _apObj.Dispose();
                    // Nulling the field makes a second Dispose do nothing, so it can't release the
                    // factory entry twice.
                    _apObj = null;
                }
                finally
                {
                    TargetLockFactory.Instance.ReleaseLock(_targetKey);
                }
            }
        }

        public string TargetKey
        {
            get { return _targetKey; }
        }

        public int ReferenceCounter
        {
            get
            {
                // -1 means this lock has already been disposed.
                return (_apObj == null)
                       ? -1
                       : _apObj.ReferenceCounter;
            }
        }

        internal CountedAutoDispose<T> CounterObj
        {
            get { return _apObj; }
        }
    }
}
