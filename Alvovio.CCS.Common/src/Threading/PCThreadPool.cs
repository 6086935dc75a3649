/*
 * Runs queued commands on a growing set of background threads that share one lock on the queue.
 * Enqueue adds a command, starts a thread only when none is idle and the count is below the
 * maximum, and pulses one waiter. Each thread dequeues in arrival order, runs the command, passes
 * any exception to the optional handler and disposes the command. Threads never leave their loop,
 * so the count only grows, up to the maximum.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Alvovio.CCS.Common.Threading
{
    /// <summary>
    /// Reports an exception thrown by a command of a PCThreadPool.
    /// </summary>
    public delegate void PCThreadPoolExceptionHandler(object sender, ICommand commandThatThrew, Exception e);

    /// <summary>
    /// Producer/consumer pool: commands are queued and run in order of arrival on background
    /// threads, between min and max of them, then disposed.
    /// </summary>
    public class PCThreadPool : IShutdownState
    {
        private readonly Queue<ICommand> _queue = new Queue<ICommand>();
        private readonly PCThreadPoolExceptionHandler _exceptionHandler;
        private readonly int _maxThreads;
        private readonly string _name;
        private int _threads;
        /// <summary>
        /// Counts threads blocked in Monitor.Wait; Enqueue reads it to decide whether a new thread
        /// is needed.
        /// </summary>
        private int _idleThreads;

        public PCThreadPool(int minThreads, int maxThreads, PCThreadPoolExceptionHandler exceptionHandler, string name)
        {
            // A maximum below 1 becomes 1, and minThreads is capped by it: min 4 with max 2 starts
            // 2 threads.
            _maxThreads = Math.Max(1, maxThreads);
            _exceptionHandler = exceptionHandler;
            _name = name;
            lock (_queue)
            {
                while (_threads < minThreads && _threads < _maxThreads)
                {
                    StartThread();
                }
            }
        }

        public void Enqueue(ICommand command)
        {
            lock (_queue)
            {
                _queue.Enqueue(command);
                if (_idleThreads == 0 && _threads < _maxThreads)
                {
                    StartThread();
                }
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// Must be called inside the lock.
        /// </summary>
        private void StartThread()
        {
            _threads++;
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            // The number is the thread count after the increment, so names run #1, #2 and so on.
            thread.Name = string.Format("{0} #{1}", _name, _threads);
            thread.Start();
        }

        private void Run()
        {
            while (true)
            {
                ICommand command;
                lock (_queue)
                {
                    while (_queue.Count == 0)
                    {
                        _idleThreads++;
                        Monitor.Wait(_queue);
                        _idleThreads--;
                    }
                    command = _queue.Dequeue();
                }

                try
                {
                    // The returned exit context is not kept.
                    command.Execute(this);
                }
                catch (Exception e)
                {
                    if (_exceptionHandler != null)
                    {
                        _exceptionHandler(this, command, e);
                    }
                }
                finally
                {
                    // Runs whether or not Execute threw, after the handler has been called.
                    command.Dispose();
                }
            }
        }
    }
}
