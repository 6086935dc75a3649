/*
 * Keeps a lock-guarded list of field names and renders a message by concatenating, in list order,
 * each named field renderer's text for it. A null message renders as empty; an empty field list
 * falls back to ToString.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Alvovio.Logging {
    public abstract class FieldLogWriter : LogWriterImpl {
        protected List<string> _Fields = new List<string>();

        public override string[] Fields {
            get {
                // Returns a copy, so callers iterate a snapshot that later setter calls cannot
                // change.
                lock (this._Fields) {
                    return this._Fields.ToArray();
                }
            }
            set {
                lock (this._Fields) {
                    this._Fields.Clear();
                    this._Fields.AddRange(value);
                }
            }
        }

        protected virtual string RenderMessage(ILogMessage ea) {
            string ls;
            if (ea != null) {
                var fields = this.Fields;
                if (fields.Length > 0) {
                    var sb = new StringBuilder();
                    foreach (var f in fields) {
                        // Outputs are joined with no separator between fields.
                        sb.Append(LogFieldRenderers.Field(f)(ea));
                    }
                    ls = sb.ToString();
                }
                else {
                    ls = ea.ToString();
                }
            }
            else {
                ls = "";
            }
            return ls;
        }
    }
}
