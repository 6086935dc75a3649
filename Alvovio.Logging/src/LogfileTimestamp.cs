/*
 * Captures the current UTC time on the first ToString and returns it as a 14-digit yyyyMMddHHmmss
 * string until Reset clears it.
 */
using System;

namespace Alvovio.Logging {
    public class LogfileTimestamp {
        protected DateTime _timestamp = DateTime.MinValue;

        public LogfileTimestamp() { }
        public void Reset() {
            this._timestamp = DateTime.MinValue;
        }
        public override string ToString() {
            if (this._timestamp == DateTime.MinValue) {
                this._timestamp = DateTime.UtcNow;
            }
            return this._timestamp.ToString("yyyyMMddHHmmss");
        }
    }
}
