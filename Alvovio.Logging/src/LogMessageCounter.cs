/*
 * Counts messages by level as they arrive and exposes snapshots of the tallies. The constructor
 * seeds every enum value with zero, because ++ on a missing dictionary key would throw
 * KeyNotFoundException. Updates, snapshots and resets all lock the same dictionary, so a snapshot
 * is consistent.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Logging
{
    public class LogMessageCounter : LogWriterImpl
    {
        private IDictionary<LogMessageLevels, int> _MessageCounts = new Dictionary<LogMessageLevels, int>();

        public LogMessageCounter()
        {
            var LogMessageTypes = Enum.GetValues(typeof(LogMessageLevels)) as LogMessageLevels[];
            foreach (LogMessageLevels m in LogMessageTypes)
                _MessageCounts.Add(new KeyValuePair<LogMessageLevels, int>(m, 0));
        }

        public override void Instance_OnMessage(object sender, ILogMessage ea)
        {
            // A null message is ignored and counts nothing.
            if (ea != null)
            {
                lock (_MessageCounts)
                {
                    _MessageCounts[ea.MessageType]++;
                }
            }
        }

        public IDictionary<LogMessageLevels, int> MessageCounts
        {
            get
            {
                // Returns a copy, so callers cannot change the live counts and later messages do
                // not alter what they hold.
                IDictionary<LogMessageLevels, int> replicated = new Dictionary<LogMessageLevels, int>();
                lock (_MessageCounts)
                {
                    foreach (var kvp in _MessageCounts)
                    {
                        replicated.Add(new KeyValuePair<LogMessageLevels, int>(kvp.Key, kvp.Value));
                    }
                }
                return replicated;
            }

        }

        public void Reset()
        {
            lock (_MessageCounts)
            {
                // Resets keys in place rather than clearing the dictionary, so every level stays
                // present.
                var LogMessageTypes = Enum.GetValues(typeof(LogMessageLevels)) as LogMessageLevels[];
                foreach (LogMessageLevels m in LogMessageTypes)
                    _MessageCounts[m] = 0;             // reset each Message count to zero
            }
        }
    }
}
