/*
 * Gets a lock on the QueuedDelegateInvokerOnDispose stored under a queue name, supplying a
 * delegate that creates one. Without a name each thread uses its own queue; for example, thread 7
 * gets *7_TID_QueuedEvent.
 */
using System.Threading;

using Alvovio.CCS.Common.Threading;

namespace Alvovio.CCS.Common.Events {
	public static class TargetLockFactoryExtensions
	{
        public static QueuedEventTargetLock RequestEventQueueLock(this TargetLockFactory factory, string queueName) {
            if (string.IsNullOrEmpty(queueName))
                queueName = string.Format("*{0}_TID_QueuedEvent", Thread.CurrentThread.ManagedThreadId);
			return new QueuedEventTargetLock(factory.RequestGenericLock<QueuedDelegateInvokerOnDispose>(queueName, delegate {
				return new QueuedDelegateInvokerOnDispose();
			}));
		}

		public static QueuedEventTargetLock RequestEventQueueLock(this TargetLockFactory factory) {
			return RequestEventQueueLock(factory, null);
		}
	}
}
