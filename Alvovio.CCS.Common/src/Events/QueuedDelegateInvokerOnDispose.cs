/*
 * Collects delegate calls under a lock and, when Dispose is called, runs them in the order they
 * were added, each through DelegateInvoker.Invoke with its stored style. QueuedEventTargetLock
 * wraps a GenericTargetLock of this type and is what TargetLockFactoryExtensions hands to
 * DelegateInvoker.QueuedInvoke.
 */
using System;
using System.Collections.Generic;
using Alvovio.CCS.Common.Threading;

namespace Alvovio.CCS.Common.Events {
    public sealed class QueuedDelegateInvokerOnDispose : IDisposableSharableObject {
        readonly object _cs = new object();

        class QueuedItem {
            public DelegateExecutionStyle ExecutionStyle { get; set; }
            public Delegate Target { get; set; }
            public object[] Args { get; set; }
        }

        bool _AllowThrowOnDisposal = true;
        public QueuedDelegateInvokerOnDispose() {
            QueuedItems = new Queue<QueuedItem>();
        }

        public void Enqueue(DelegateExecutionStyle executionStyle, Delegate target, params object[] args) {
            lock (_cs) {
                QueuedItems.Enqueue( new QueuedItem {ExecutionStyle = executionStyle, Target = target, Args = args});
            }
        }

        Queue<QueuedItem> QueuedItems { get; set; }

        public void Dispose() {
            Queue<QueuedItem> events = null;
            lock (_cs) {
                // The queue is copied and cleared under the lock and the calls run outside it, so
                // other threads are not held up while handlers run. Calls added during the run
                // stay queued for the next Dispose.
                events = new Queue<QueuedItem>(QueuedItems);
                QueuedItems.Clear();
            }

            foreach (var qi in events) {
                // If one call throws, the loop ends and the rest of the copied items do not run,
                // because they were already cleared from the queue.
                DelegateInvoker.Invoke(qi.ExecutionStyle, qi.Target, qi.Args);
            }
        }

        public bool IsShared()
        {
            return false;
        }

        public bool AllowThrowOnDisposal
        {
            get
            {
                return _AllowThrowOnDisposal;
            }
            set
            {
                _AllowThrowOnDisposal = value;
            }
        }
    }

    public class QueuedEventTargetLock : GenericTargetLock<QueuedDelegateInvokerOnDispose> {
        public QueuedEventTargetLock(string targetKey, CountedAutoDispose<QueuedDelegateInvokerOnDispose> apObj) : base(targetKey, apObj) {
        }

        protected internal QueuedEventTargetLock(GenericTargetLock<QueuedDelegateInvokerOnDispose> copyFrom) : base(copyFrom) {
        }
    }
}
