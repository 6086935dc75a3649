/*
 * Samples a set of named counter statistics on a background thread at a fixed interval until an
 * external event is signalled. The thread starts in the constructor, so counters added later are
 * picked up on the next round. Adding, removing, looking up and sampling all lock the same
 * dictionary, so a change waits for any round in progress.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Alvovio.CCS.Common.Logging;


namespace Alvovio.CCS.Common.PerformanceMonitoring
{
    public sealed class PerformanceMonitor
    {
        private Dictionary<string, PerformanceCounterStatistics> _counters = new Dictionary<string, PerformanceCounterStatistics>();

        private TimeSpan _updateFrequency;
        private EventWaitHandle _externalShutdownEvent;
        private Thread _monitorThread;

        public PerformanceMonitor(EventWaitHandle shutdownEvent, TimeSpan updateFrequency)
        {
            _externalShutdownEvent = shutdownEvent;
            _updateFrequency = updateFrequency;

            StartMonitorThread();
        }

        public void AddCounter(string symbolicCounterName, PerformanceCounterStatistics counterToWatch)
        {
            lock (_counters)
            {
                try
                {
                    _counters.Add(symbolicCounterName, counterToWatch);
                }
                catch(ArgumentException ex)
                {
                    MyLogging.Log.Error(ex, "Duplicate counter name [{0}]", symbolicCounterName);
                    // A name already in use is logged and reported as an ArgumentException that
                    // names the parameter; the existing counter stays.
                    throw new ArgumentException("Duplicate counter name", "symbolicCounterName", ex);
                }
            }
        }

        public bool RemoveCounter(string symbolicCounterName)
        {
            lock (_counters)
            {
                return _counters.Remove(symbolicCounterName);
            }
        }

        public PerformanceCounterStatistics GetCounter(string symbolicCounterName)
        {
            lock (_counters)
            {
                PerformanceCounterStatistics cs;
                // Returns null for an unknown name.
                if (_counters.TryGetValue(symbolicCounterName, out cs)) return cs;
                else return null;
            }
        }

        private void StartMonitorThread()
        {
            _monitorThread = new Thread(MonitorThreadMain);
            // A background thread does not keep the process alive on its own.
            _monitorThread.IsBackground = true;
            _monitorThread.Name = "PerformanceMonitor.MonitorThread";
            _monitorThread.Start();
        }

        private void MonitorThreadMain()
        {
            bool run = true;
            while (run)
            {
                try
                {
                    // WaitOne returns true when the shutdown event is signalled, which ends the
                    // loop; a timeout after _updateFrequency means it is time to sample.
                    if (_externalShutdownEvent.WaitOne(_updateFrequency))
                    {
                        run = false;
                        continue;
                    }

                    lock (_counters)
                    {
                        foreach (PerformanceCounterStatistics pc in _counters.Values)
                        {
                            // An exception from one counter ends this round for the rest; it is
                            // logged below, and sampling resumes after the next wait.
                            pc.Sample();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MyLogging.Log.Error(ex, "MonitorThreadMain()" );
                }
            }

            MyLogging.Log.Message("MonitorThreadMain() exits.");
        }
    }
}
