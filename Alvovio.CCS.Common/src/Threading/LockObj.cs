using System;

namespace Alvovio.CCS.Common.Threading 
{
    /// <summary>
    /// an empty and harmless object that supports IDisposable
    /// used by TargetLock class to implement the target based mutual exclusion lock
    /// </summary>
    public class LockObj : IDisposable
    {
        /// <summary>
        /// Never does anything. The lock comes from sharing the instance by key, not from this
        /// object.
        /// </summary>
        public void Dispose()
        {
            // empty and harmless
        }
    }
}
