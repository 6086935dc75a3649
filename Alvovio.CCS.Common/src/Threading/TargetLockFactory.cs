using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using MyLogging = Alvovio.CCS.Common.Logging.MyLogging;

namespace Alvovio.CCS.Common.Threading
{
    /// <summary>
    /// factory for TagetLock objects.
    /// 
    /// first request for a lock for a given target will return a new lock.
    /// ref count is 1.
    /// while this lock exists (lock is acquired and not released)
    /// other requests for a lock for the same target will result in the same lock object (no new objects are created)
    /// the ref count will be incremented accordingly.
    /// if ref count is > 1 then ReleaseLock(target) method will do nothing except for decrementing the counter.
    /// after last lock is released, ref count reaches 0.
    /// when ReleaseLock is called on a lock with ref counter of 0 (and ONLY then),
    /// the lock will be removed from the dictionary and will be destroyed due to GC.
    /// </summary>
    public class TargetLockFactory
    {
        Dictionary<string, IDisposableSharableObject> _locks;

        static TargetLockFactory _Instance;

        TargetLockFactory()
        {
            // Keys ignore case, so "HostA" and "hosta" share one lock entry.
            _locks = new Dictionary<string, IDisposableSharableObject>(System.StringComparer.InvariantCultureIgnoreCase);
        }

        public static TargetLockFactory Instance
        {
            get
            {
                if (_Instance == null)
                {
                    // Locking on a Type object can be reached by any code in the process. The
                    // check is repeated inside the lock, so only one instance is ever created.
                    lock (typeof(TargetLockFactory))
                    {
                        if (_Instance == null)
                        {
                            Interlocked.Exchange(ref _Instance, new TargetLockFactory());
                        }
                    }
                }
                return _Instance;
            }
        }

        /// <summary>
        /// get or create a lock object for the given target name
        /// 
        /// the target name is a case insensitive name for target 
        /// which should be agreed between myself and caller,
        /// multiple calls with the same name will always sync with each other
        /// </summary>
        /// <param name="targetKey"></param>
        /// <returns></returns>
        public TargetLock RequestLock(string targetKey)
        {
            // All callers using the same key get handles to the same LockObj. These calls don't
            // block, so any exclusion has to come from locking LockObject.
            return new TargetLock(
                                    RequestGenericLock<LockObj>(
                                            targetKey,
                                            delegate()
                                            {
                                                return new LockObj();
                                            }
                                    )
                                );
        }

        public int LocksCounter
        {
            get
            {
                // Read without taking _locks, so the count may be stale while other threads change
                // the map.
                return _locks.Count;
            }
        }

        // delegate type used to call a factory method that returns a new lock object
        public delegate T LockObjectFactoryMethod<T>()
            where T : IDisposable;

        /// <summary>
        /// get or create a generic lock object for the given target name
        /// 
        /// the target name is a case insensitive name for target 
        /// which should be agreed between myself and caller,
        /// multiple calls with the same name will always sync with each other
        /// </summary>
        /// <param name="targetKey"></param>
        /// <returns></returns>
        public GenericTargetLock<T> RequestGenericLock<T>(string targetKey, LockObjectFactoryMethod<T> methodToCreateLockObject)
            where T : IDisposable
        {
            IDisposableSharableObject o;
            CountedAutoDispose<T> lockObj;

            lock (_locks)
            {
                // The factory delegate runs inside the dictionary lock, so it must not request
                // other locks from this factory.
                if (!_locks.TryGetValue(targetKey, out o))
                {
                    // newly added key 
                    lockObj = new CountedAutoDispose<T>(methodToCreateLockObject());
                    _locks[targetKey] = lockObj;
                }
                else
                {
                    // extract lock to work on
                    lockObj = o as CountedAutoDispose<T>;
                }
                // The caller's reference is taken under the lock, so a ReleaseLock in between
                // can't remove and dispose the entry first.
                if (lockObj != null)
                {
                    lockObj = lockObj.clone();
                }
            }

            // One key cannot be reused with a different T. A second type on the same key throws
            // here.
            if (lockObj == null)
            {
                // requested lock object type does not match existing lock object type
                // (exception raised in this function will be caught by calling code and will be sent to server as BLException)
                string errorDesc = string.Format(
                                            "Requested lock object is not of the generic type specified: {0}. It is actually of type: {1}",
                                             typeof(CountedAutoDispose<T>).FullName,
                                             o.GetType().FullName
                                            );

                MyLogging.Log.Error("TargetLockFactory.RequestLock - target [{0}], [{1}]", targetKey, errorDesc);
                throw new System.ApplicationException(errorDesc);
            }


            // extracted lock object ROCKS - return the lock
            return new GenericTargetLock<T>(targetKey, lockObj);
        }

        public bool ReleaseLock(string targetKey)
        {
            bool releaseTargetLock = false;
            IDisposableSharableObject resource = null;

            lock (_locks)
            {
                // An entry is removed and disposed only when nobody shares it. If it is still
                // shared, this returns false and the entry stays.
                if (_locks.TryGetValue(targetKey, out resource) && !resource.IsShared())
                {
                    releaseTargetLock = true;
                    _locks.Remove(targetKey);
                }
            }

            if (resource != null && releaseTargetLock)
            {
                // Disposal runs outside _locks, so a slow Dispose can't hold up other targets.
                Core.Dispose(ref resource, MyLogging.Log, "ReleaseLock", resource.AllowThrowOnDisposal);
            }

            return releaseTargetLock;
        }
    }
}
