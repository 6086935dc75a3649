/*
 * Runs a delegate in one of four ways. Synchronous calls it at once on the calling thread.
 * Asynchronous hands it to a shared PCThreadPool as ScheduledDelegateCommand objects. The two
 * queued styles store it in a per-name QueuedDelegateInvokerOnDispose, which runs the stored calls
 * when it is disposed. Exceptions from pool work are kept in LastException rather than rethrown.
 */
using System;
using System.Reflection;
using System.Threading;

using Alvovio.CCS.Common.Threading;

namespace Alvovio.CCS.Common.Events
{
    public static class DelegateInvoker {
        /// <summary>
        /// Held as an int because Interlocked.Exchange has no bool overload; nonzero means true.
        /// </summary>
        static int _SplitMultiCastDelegates;

        static DelegateInvoker() {
            SplitMultiCastDelegates = true;

            // The handler records each exception from pool work in LastException, replacing any
            // earlier one.
            CommandQueue = new PCThreadPool(1, 5, delegate(object sender, ICommand commandThatThrew, Exception e) { LastException = e; }, typeof(DelegateInvoker).Name);
        }

        private static PCThreadPool CommandQueue { get; set; }

        static Exception _LastException;
        /// <summary>
        /// Interlocked.Exchange publishes a value set from a pool thread atomically.
        /// </summary>
        public static Exception LastException { get { return _LastException; } set { Interlocked.Exchange(ref _LastException, value); } }

        public static void Invoke(Delegate target, params object[] args) { Invoke(DelegateExecutionStyle.Synchronous, target, args); }

        public static bool SplitMultiCastDelegates
        {
            get
            {
                return _SplitMultiCastDelegates != 0;
            }
            set
            {
                Interlocked.Exchange(ref _SplitMultiCastDelegates, value ? 1 : 0);
            }
        }

        public static void Invoke(DelegateExecutionStyle executionStyle, Delegate target, params object[] args)
        {
            try
            {
                switch (executionStyle)
                {
                    case DelegateExecutionStyle.Synchronous:
                        if (target != null)
                        {
                            target.DynamicInvoke(args);
                        }
                        break;

                    case DelegateExecutionStyle.Asynchronous:
                        // Splitting gives each handler of a multicast delegate its own command, so
                        // one handler throwing does not stop the rest. A null target fails the
                        // cast and is enqueued as it is; its command then does nothing.
                        var multiCastDel = target as MulticastDelegate;
                        if (multiCastDel != null && SplitMultiCastDelegates)
                        {
                            foreach (var del in multiCastDel.GetInvocationList()) {
                                if (del != null)
                                    CommandQueue.Enqueue(new ScheduledDelegateCommand(del, args));
                            }
                        }
                        else
                        {
                            CommandQueue.Enqueue(new ScheduledDelegateCommand(target, args));
                        }
                        break;

                    case DelegateExecutionStyle.QueuedSynchronous:
                        // A null queue name selects the calling thread's own queue in
                        // RequestEventQueueLock.
                        QueuedInvoke(null, DelegateExecutionStyle.Synchronous, target, args);
                        break;

                    case DelegateExecutionStyle.QueuedAsynchronous:
                        QueuedInvoke(null, DelegateExecutionStyle.Asynchronous, target, args);
                        break;
                }
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the innermost cause. The throw resets that exception's stack trace.
                throw CoreUtilities.SkipTargetInvocationException(e);
            }
        }

        static QueuedDelegateInvokerOnDispose MyAllocator()
        {
            return new QueuedDelegateInvokerOnDispose();
        }

        public static void QueuedInvoke(string queueName, DelegateExecutionStyle executionStyle, Delegate target, params object[] args)
        {
            // Storing a plain style is needed here: if a queued style were stored, draining the
            // queue would call QueuedInvoke again and re-enqueue the delegate instead of running
            // it.
            if (executionStyle == DelegateExecutionStyle.QueuedSynchronous)
                executionStyle = DelegateExecutionStyle.Synchronous;
            else if (executionStyle == DelegateExecutionStyle.QueuedAsynchronous)
                executionStyle = DelegateExecutionStyle.Asynchronous;

            using (var l = TargetLockFactory.Instance.RequestEventQueueLock(queueName)) {
                l.LockObject.Enqueue(executionStyle, target, args);
            }
        }
    }
}
