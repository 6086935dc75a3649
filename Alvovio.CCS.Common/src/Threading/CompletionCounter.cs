using System;
using System.Threading;
using Alvovio.Logging.Utility;
using MyLogging = Alvovio.CCS.Common.Logging.MyLogging;

namespace Alvovio.CCS.Common.Threading
{
    /// <summary>
    /// this class is used to wait for final task completion after all tasks for a certain target have been initiated.
    /// to use this class, create static object for each target category (i.e. scans/dats/scanners/etc.), do not construct this class directly
    /// use the Increment() when scheduling an API task, and Decrement() when task is completed.
    /// in the monitoring thread (single for each target), loop until Count == 0 && DoneEvent.WaitOne(timeout) returns true.
    /// </summary>
    public class CompletionCounter : IDisposable
    {
        // Instance Members
        object _cs = new object(); // critical sections object
        /// <summary>
        /// Only the constructor assigns _log, and nothing else in this class uses it.
        /// </summary>
        ClassLogger _log;
        string _context;
        EventWaitHandle _doneEvent;
        int _count;
        /// <summary>
        /// This is an int rather than a bool so Interlocked.Exchange can set it. Once set it never
        /// returns to 0.
        /// </summary>
        int _DoneAdding;

        public bool DoneAdding
        {
            get
            {
                return _DoneAdding != 0;
            }

            // The value passed in is ignored: assigning either true or false marks adding as
            // finished.
            set
            {
                Interlocked.Exchange(ref _DoneAdding, 1);
                // This covers the case where every task finished before DoneAdding was set.
                // Otherwise no Decrement would ever hit zero with the flag on, and the event would
                // never be signalled.
                if (_count == 0)
                {
                    _doneEvent.Set();
                }
            }
        }

        /// <summary>
        /// Constructor using (already set before this call) the logging configuration
        /// </summary>
        /// <param name="context"></param>
        public CompletionCounter(string context)
            : this(new AutoResetEvent(false), context)
        {
        }

        /// <summary>
        /// The caller's handle is taken over and closed by Dispose. With an AutoResetEvent, a
        /// signal releases one WaitOne and then resets.
        /// </summary>
        public CompletionCounter(EventWaitHandle doneEvent, string context)
        {
            // save context and leave context in a safe state in case not presented
            _context = (string.IsNullOrEmpty(context))?"<context>":context;

            _log = new ClassLogger(MyLogging.Log, this,
                    delegate
                    {
                        return string.Format("[{0}]", _context);
                    }
                );

            _doneEvent = doneEvent;
            _count = 0;
            _DoneAdding = 0;
        }

        /// <summary>
        /// Increment is refused once DoneAdding is set, so the zero-count signal can't fire while
        /// new work is still being added.
        /// </summary>
        public int Increment()
        {
            if (DoneAdding)
            {
                throw new InvalidOperationException("CompletionCounter.Increment() - called after DoneAdding");
            }

            return Interlocked.Increment(ref _count);
        }

        public int Decrement()
        {
            int ret = Interlocked.Decrement(ref _count);
            // Set happens before the negative check, so an extra Decrement that passes zero still
            // signals. This relies on DoneAdding having been set.
            if (ret == 0 && DoneAdding) 
            {
                _doneEvent.Set();
            }

            // Count has already gone negative when this throws, and it is not restored.
            if (ret < 0)
            {
                throw new InvalidOperationException("CompletionCounter.Decrement() - negative count");
            }

            return ret;
        }

        public int Count
        {
            get { return _count; }
        }

        public bool HasOutstanding
        {
            get { return Count > 0; }
        }

        public EventWaitHandle DoneEvent
        {
            get { return _doneEvent; }
        }

        /// <summary>
        /// A timeout returns false. Outstanding work is not checked first, so with nothing left to
        /// wait on, this still waits for a signal.
        /// </summary>
        public bool WaitForOustanding(int timeoutInMilliseconds)
        {
            return WaitForOustanding(TimeSpan.FromMilliseconds(timeoutInMilliseconds));
        }

        public bool WaitForOustanding(TimeSpan timeout)
        {
            return _doneEvent.WaitOne(timeout, false);
        }

        #region IDISPOSABLE PATTERN

        /// <summary>
        /// Implements the IDisposable interface to correctly clean up non-managed resources
        /// </summary>
        public void Dispose()
        {
            if (_doneEvent != null)
            {
                // The using and the Close release the same handle. Disposing twice is harmless
                // because the field is nulled, but later Waits or Sets then hit a null reference.
                using (_doneEvent)
                {
                    _doneEvent.Close();
                }

                _doneEvent = null;
            }
        }
        #endregion
    }
}
