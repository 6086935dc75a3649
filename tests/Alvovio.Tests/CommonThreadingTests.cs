/*
 * Checks the threading helpers: named locks from the TargetLockFactory singleton, shared by key
 * and released with their last holder; DelegateInvoker running delegates inline, on the pool or
 * held in a named queue; and the counters that signal when outstanding work reaches zero. The
 * tests drive real threads and wait with timeouts rather than fixed sleeps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Alvovio.CCS.Common.Events;
using Alvovio.CCS.Common.Threading;
using Xunit;

namespace Alvovio.Tests
{
    public class CommonThreadingTests
    {
        /// <summary>
        /// Counts Dispose calls so the test can see that the shared object is disposed exactly
        /// once.
        /// </summary>
        class Tracked : IDisposable
        {
            public int Disposed;
            public void Dispose() { Disposed++; }
        }

        [Fact]
        public void NamedLocksAreSharedByKeyAndReleasedWithTheLastHolder()
        {
            TargetLockFactory factory = TargetLockFactory.Instance;
            Tracked tracked = new Tracked();
            int before = factory.LocksCounter;
            // The two keys differ only in case yet name one lock, so the second factory function
            // goes unused and both holders share the first object.
            using (GenericTargetLock<Tracked> first = factory.RequestGenericLock("HostA", () => tracked))
            using (GenericTargetLock<Tracked> second = factory.RequestGenericLock<Tracked>("hosta", () => new Tracked()))
            {
                Assert.Same(first.LockObject, second.LockObject);
                Assert.Equal(3, first.ReferenceCounter);
                // Two holders of one key add a single entry to the factory's count.
                Assert.Equal(before + 1, factory.LocksCounter);
                // The key is already held as a generic lock, so asking for a plain lock on it
                // throws.
                Assert.Throws<ApplicationException>(() => factory.RequestLock("HostA"));
            }
            // Releasing the last holder disposes the shared object once and removes the entry.
            Assert.Equal(1, tracked.Disposed);
            Assert.Equal(before, factory.LocksCounter);

            TargetLock plain = factory.RequestLock("HostB");
            plain.Dispose();
            plain.Dispose();
            // Each Dispose decrements the counter, so two of them on one request leave -1.
            Assert.Equal(-1, plain.ReferenceCounter);

            // Four threads each take the "Turns" lock 20000 times. If two requests ever returned
            // different objects, two threads could be inside at once and overlaps would rise above
            // 0.
            int inside = 0, overlaps = 0;
            Thread[] threads = new Thread[4];
            for (int t = 0; t < threads.Length; t++)
            {
                threads[t] = new Thread(() =>
                {
                    for (int turn = 0; turn < 20000; turn++)
                    {
                        using (TargetLock turnLock = factory.RequestLock("Turns"))
                        lock (turnLock.LockObject)
                        {
                            if (Interlocked.Increment(ref inside) > 1)
                            {
                                Interlocked.Increment(ref overlaps);
                            }
                            Interlocked.Decrement(ref inside);
                        }
                    }
                });
                threads[t].Start();
            }
            Array.ForEach(threads, thread => thread.Join());
            Assert.Equal(0, overlaps);
        }

        [Fact]
        public void DelegatesRunSynchronouslyOnThePoolOrQueued()
        {
            List<string> calls = new List<string>();
            Action<string> record = s => { lock (calls) calls.Add(s); };

            // The synchronous style runs the delegate on the calling thread before returning, so
            // the call is already recorded, and an exception thrown by the delegate reaches the
            // caller.
            DelegateInvoker.Invoke(record, "sync");
            Assert.Equal(new[] { "sync" }, calls);
            Assert.Throws<InvalidOperationException>(() => DelegateInvoker.Invoke(new Action(() => { throw new InvalidOperationException(); })));

            using (CountdownEvent done = new CountdownEvent(2))
            {
                // One multicast delegate holds three handlers, and the middle one throws. The
                // countdown of 2 completes only if the handler after the throwing one still runs.
                Action<string> both = s => { record(s); done.Signal(); };
                both += s => { throw new InvalidOperationException("pool"); };
                both += s => { record(s + "2"); done.Signal(); };
                DelegateInvoker.Invoke(DelegateExecutionStyle.Asynchronous, both, "async");
                Assert.True(done.Wait(5000));
            }
            // The failure on the pool is kept in LastException, wrapping the original
            // InvalidOperationException.
            TestSupport.WaitFor(() => DelegateInvoker.LastException != null && DelegateInvoker.LastException.InnerException is InvalidOperationException);

            using (TargetLockFactory.Instance.RequestEventQueueLock("queue"))
            {
                // While the queue's lock is held, the queued call does not run; it has run by the
                // time the lock is released.
                DelegateInvoker.QueuedInvoke("queue", DelegateExecutionStyle.QueuedSynchronous, record, "queued");
                Assert.DoesNotContain("queued", calls);
            }
            Assert.Contains("queued", calls);
        }

        [Fact]
        public void CountersSignalWhenTheLastItemCompletes()
        {
            using (CompletionCounter counter = new CompletionCounter("test"))
            {
                counter.Increment();
                counter.Increment();
                // Once DoneAdding is set, further increments throw.
                counter.DoneAdding = true;
                Assert.Throws<InvalidOperationException>(() => counter.Increment());
                counter.Decrement();
                // One item is still outstanding, so the short wait fails. The decrement on the
                // pool then brings the count to zero.
                Assert.False(counter.WaitForOustanding(10));
                ThreadPool.QueueUserWorkItem(_ => counter.Decrement());
                Assert.True(counter.WaitForOustanding(5000));
                // Decrementing past zero throws.
                Assert.Throws<InvalidOperationException>(() => counter.Decrement());
            }

            using (InstanceCounter instances = new InstanceCounter("test"))
            {
                instances.Increment();
                Assert.True(instances.HasOutstanding);
                Assert.False(instances.WaitForOustanding(10));
                ThreadPool.QueueUserWorkItem(_ => instances.Decrement());
                Assert.True(instances.WaitForOustanding(5000));
                Assert.Equal(0, instances.Count);
            }
        }
    }
}
