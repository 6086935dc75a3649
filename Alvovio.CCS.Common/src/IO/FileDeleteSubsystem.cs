/*
 * Queues file paths for deletion by one background thread, which the single static instance starts
 * in its constructor. Submit adds a path under the lock on the pending list and wakes that thread.
 * The thread takes the whole list as a batch and deletes the files outside the lock. Paths that
 * fail with an IO or access error go into the next batch after a wait, while any other failure is
 * logged and the path dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MyLogging = Alvovio.CCS.Common.Logging.MyLogging;

namespace Alvovio.CCS.Common.IO
{
    /// <summary>
    /// Deletes submitted files on a background thread. A file that cannot be deleted yet, such as
    /// one still held open, is tried again after RetryInterval.
    /// </summary>
    public sealed class FileDeleteSubsystem
    {
        /// <summary>
        /// Created once per process; its constructor starts the worker thread, which as a
        /// background thread does not keep the process alive.
        /// </summary>
        private static readonly FileDeleteSubsystem _instance = new FileDeleteSubsystem();

        /// <summary>
        /// Milliseconds between attempts on a file that could not be deleted.
        /// </summary>
        public const int RetryInterval = 500;

        private readonly List<string> _pending = new List<string>();

        private FileDeleteSubsystem()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = typeof(FileDeleteSubsystem).Name;
            thread.Start();
        }

        public static FileDeleteSubsystem Instance()
        {
            return _instance;
        }

        public void Submit(string path)
        {
            lock (_pending)
            {
                _pending.Add(path);
                Monitor.Pulse(_pending);
            }
        }

        private void Run()
        {
            List<string> retry = new List<string>();
            while (true)
            {
                List<string> batch;
                lock (_pending)
                {
                    // Paths that failed in the last pass rejoin the queue here, so whenever
                    // retries exist the count is above zero and the empty-queue wait below is
                    // skipped.
                    _pending.AddRange(retry);
                    while (_pending.Count == 0)
                    {
                        Monitor.Wait(_pending);
                    }
                    if (retry.Count > 0)
                    {
                        // Delays a retry pass by up to RetryInterval milliseconds; a Submit pulses
                        // the lock and ends this wait early, so the batch may run sooner.
                        Monitor.Wait(_pending, RetryInterval);
                    }
                    batch = new List<string>(_pending);
                    _pending.Clear();
                }

                retry.Clear();
                foreach (string path in batch)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        if (!(e is IOException || e is UnauthorizedAccessException))
                        {
                            MyLogging.Log.Error("FileDeleteSubsystem - cannot delete [{0}]: {1}", path, e.Message);
                            continue;
                        }
                        retry.Add(path);
                    }
                }
            }
        }
    }
}
