/*
 * Keeps running statistics for one performance counter: the latest reading, the lowest and highest
 * seen, and a moving average over the most recent readings. Sample, called from
 * PerformanceMonitor's thread, reads the counter and updates all of them.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;


namespace Alvovio.CCS.Common.PerformanceMonitoring
{
    public sealed class PerformanceCounterStatistics
    {
        private PerformanceCounter _pc;
        private int _sampleCount;

        private List<double> _samples = new List<double>();
        private double _minValue = double.MaxValue;
        private double _maxValue = double.MinValue;
        private double _currentValue;

        public PerformanceCounterStatistics(PerformanceCounter pc,int movingAverageSampleCount)
        {
            _pc = pc;
            // Window size for the moving average; with 0 or less the window is emptied after every
            // sample, and the average reads 0.
            _sampleCount = movingAverageSampleCount;
        }

        public double CurrentValue
        {
            get { return _currentValue; }
        }

        public double MinValue
        {
            get { return _minValue; }
        }

        public double MaxValue
        {
            get { return _maxValue; }
        }

        public double MovingAverageValue
        {
            get
            {
                // Returns 0 before the first sample.
                double r = 0.0;
                lock(_samples)
                {
                    if (_samples.Count > 0)
                    {
                        foreach (double v in _samples)
                        {
                            r += v;
                        }

                        r = r / _samples.Count;
                    }
                }
                return r;
            }
        }

        internal void Sample()
        {
            double v = _pc.NextValue();

            Interlocked.Exchange(ref _currentValue, v);
            // The min and max start at the far ends of the range, so the first sample sets both.
            Interlocked.Exchange(ref _minValue, Math.Min(v, _minValue));
            Interlocked.Exchange(ref _maxValue, Math.Max(v, _maxValue));

            lock (_samples)
            {
                // Drops the oldest readings beyond the window; e.g. with a window of 3, readings
                // 2, 4, 6 and 8 leave 4, 6 and 8, and an average of 6.
                _samples.Add(v);
                while (_samples.Count > _sampleCount) _samples.RemoveAt(0);
            }
        }
    }
}
