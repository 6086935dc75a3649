using System;
using System.Diagnostics.CodeAnalysis;


namespace Alvovio.CCS.Common.Threading
{
    /// <summary>
    /// this class provides syntax sugar to create methods 
    /// which make the compiler treat the method as a critical section 
    /// without the need for writing both the critical section object and the lock as a separate statement 
    /// </summary>
    public class ThreadSafe
    {
        public delegate TResult Func<TResult>();

        public delegate void Func();

        /// <summary>
        /// Runs copyFunc under the lock and gives back its result. Any exception it throws
        /// propagates after the lock is released.
        /// </summary>
        public static T Copy<T>(object criticalSection, Func<T> copyFunc)
        {
            T retVal = default(T);

            lock (criticalSection)
            {
                retVal = copyFunc();
            }

            return retVal;
        }

        public static void Execute(object criticalSection, Func method)
        {
            lock (criticalSection)
            {
                method();
            }
        }

        public static void ConditionalAllocate(
            object criticalSection,
            Func<bool> condition,
            Func allocator
        )
        {
            // The first, unlocked check skips the lock in the common case. The condition must be
            // safe to run without the lock and at least twice.
            if (condition() == true)
            {
                // we need to test again after we obtain the lock
                lock (criticalSection)
                {
                    if (condition() == true)
                    {
                        allocator();
                    }
                }
            }
        }

    }
}
