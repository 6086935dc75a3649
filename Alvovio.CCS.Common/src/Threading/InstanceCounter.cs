using System;
using System.Threading;
using Alvovio.Logging.Utility;
using MyLogging = Alvovio.CCS.Common.Logging.MyLogging;

namespace Alvovio.CCS.Common.Threading 
{
    /// <summary>
    /// this class is used to wait for final task completion after all tasks for a certain target have been initiated.
    /// to use this class, create static object for each target category (i.e. threads), do not construct this class directly
    /// use the Increment() when scheduling an API task, and Decrement() when task is completed.
    /// use the increment / decrement in notifications already registered with
    ///   in the monitoring thread (single for each target), loop until Count == 0 && DoneEvent.WaitOne(timeout) returns true.
    /// </summary>
    public class InstanceCounter : IDisposable
    {
        // Instance Members
        ClassLogger _log;
        string _context;
        EventWaitHandle _doneEvent;
        int _count;
        /// <summary>
        /// A nonzero value while a WaitForOustanding is in progress. Decrement signals only then.
        /// </summary>
        int _waitingFlag;

        /// <summary>
        /// Constructor using (already set before this call) the logging configuration
        /// </summary>
        /// <param name="context"></param>
        public InstanceCounter(string context)
        {
            // save context and leave context in a safe state in case not presented
            _context = (string.IsNullOrEmpty(context)) ? "<context>" : context;

            _log = new ClassLogger(MyLogging.Log, this,
                    delegate
                    {
                        return string.Format("[{0}]", _context);
                    }
                );

            // Auto-reset: a single Set wakes one waiter and then clears itself.
            _doneEvent = new AutoResetEvent(false);
            _count = 0;
            _waitingFlag = 0;
        }

        public int Increment()
        {
            return Interlocked.Increment(ref _count);
        }

        public int Decrement()
        {
            int ret = Interlocked.Decrement(ref _count);
            // Decrements with no waiter don't signal. This keeps a stale signal from releasing
            // some later wait early.
            if ((ret == 0) && IsWaiting)
            {
                _doneEvent.Set();
            }

            // The count stays negative after this throws. Later waits see _count > 0 as false and
            // return true at once.
            if (ret < 0)
            {
                throw new InvalidOperationException("InstanceCounter.Decrement() - negative count");
            }

            return ret;
        }

        public bool IsWaiting
        {
            get
            {
                return (_waitingFlag > 0);
            }
        }

        public int Count
        {
            get { return _count; }
        }

        public bool HasOutstanding
        {
            get { return Count > 0; }
        }

        public bool WaitForOustanding(int timeoutInMilliseconds)
        {
            return WaitForOustanding(TimeSpan.FromMilliseconds(timeoutInMilliseconds));
        }

        public bool WaitForOustanding(TimeSpan timeout)
        {
            bool retVal = false;

            // The flag is raised before _count is read. A Decrement to zero that comes after the
            // read still finds the flag set and signals. A signal left over from an earlier wait
            // that found the count already at zero is cleared first.
            Interlocked.Exchange(ref _waitingFlag, 1);
            try
            {
                _doneEvent.Reset();
                // With zero outstanding, this returns true without touching the event.
                if (_count > 0)
                {
                    retVal = _doneEvent.WaitOne(timeout, false);
                }
                else
                {
                    retVal = true;
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and become false. A Dispose that runs in parallel ends up
                // here.
                _log.Error("WaitForOustanding - Unexpected exception caught: {0}", ex);
            }
            finally
            {
                Interlocked.Exchange(ref _waitingFlag, 0);
            }

            return retVal;
        }

        #region IDISPOSABLE PATTERN

        /// <summary>
        /// Implements the IDisposable interface to correctly clean up non-managed resources
        /// </summary>
        public void Dispose()
        {
            if (_doneEvent != null)
            {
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
