using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Alvovio.CCS.Common.Threading 
{
    /// <summary>
    /// this class implements a mechanism to store the current thread priority, change it, and restore it when the scope ends
    /// </summary>
    public class ScopedThreadPriority : IDisposable
    {
        public enum PriorityChangeFlag
        {
            Always = 0,
            MultiCore = 1,
            /// <summary>
            /// MultiCore applies the change only when there are 2 or more processors, SingleCore
            /// only when there is exactly 1, and Always applies it in every case.
            /// </summary>
            SingleCore = 2,
        }
        
        private ThreadPriority _oldPriority;
        private PriorityChangeFlag _changeFlag;


        public ScopedThreadPriority(ThreadPriority priority, PriorityChangeFlag changeFlag)
        {
            _changeFlag = changeFlag;
            // The old priority is recorded even when no change is made, so Dispose resets whatever
            // priority the thread has when it runs.
            _oldPriority = Thread.CurrentThread.Priority;

            int processorCount = Environment.ProcessorCount; // moderately expensive operation is moderately fast

            if (_changeFlag == PriorityChangeFlag.MultiCore && processorCount < 2)
            {
                return;
            }

            if (_changeFlag == PriorityChangeFlag.SingleCore && processorCount > 1)
            {
                return;
            }

            // Set the priority using the thread.CurrentThread... property so we
            // are not dependent on call order
            if (Thread.CurrentThread.Priority != priority)
            {
                Thread.CurrentThread.Priority = priority;
            }
        }

        /// <summary>
        /// Run this on the same thread as the constructor, because it acts on the current thread.
        /// </summary>
        public void Dispose()
        {
            if (Thread.CurrentThread.Priority != _oldPriority)
            {
                Thread.CurrentThread.Priority = _oldPriority;
            }
        }
    }
}
