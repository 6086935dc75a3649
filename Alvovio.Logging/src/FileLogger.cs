/*
 * Writes log messages as comma-separated rows into files whose default extension is .csv. The
 * constructor installs a default field list and a map from field names to short column headers.
 * Each new file first gets a header row, then a product version row when version info is set.
 * Every data row passes each field's rendered text through SafeColumnString, which truncates to
 * MaxFieldLength and applies CSV quoting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Alvovio.Logging {
    public class FileLogger : BaseFileLogger, IDisposable {
        protected const string CFG_MAXFIELDLENGTH = "MaxFieldLength";
        protected int _maxFieldLength;
        /// <summary>
        /// Any of these characters in a value forces the value into double quotes.
        /// </summary>
        protected readonly char[] _needsQuoteChars = new char[] { ',', '"', '\r', '\n' };
        /// <summary>
        /// Case-insensitive, so a field named "datetime" still maps to the LOCAL header; fields
        /// without an entry use their own name.
        /// </summary>
        protected Dictionary<string, string> _columnHeaderMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public FileLogger()
            : base() {
            this.InitializeFields();
        }

        public FileLogger(string baseFilename)
            : this() {
            this.BaseFilename = baseFilename;
        }

        protected void InitializeFields() {
            // The order here is the column order of both the header row and every data row.
            var fields = new string[] { "DateTime_UTC", "DateTime", "Hostname", "MessageType_Unbounded", "Category_Unbounded", "AppName_Unbounded", "ProcessID", "ThreadName_Unbounded", "ManagedThreadId_Unbounded", "MethodName", "FileName", "LineNumber", "IndentLevel", "Message" };
            this.Fields = fields;

            this._columnHeaderMap["DateTime"] = "local";
            this._columnHeaderMap["DateTime_UTC"] = "utc";
            this._columnHeaderMap["Hostname"] = "hostname";
            this._columnHeaderMap["MessageType_Unbounded"] = "severity";
            this._columnHeaderMap["Category_Unbounded"] = "category";
            this._columnHeaderMap["AppName_Unbounded"] = "pname";
            this._columnHeaderMap["ProcessID"] = "pid";
            this._columnHeaderMap["ThreadName_Unbounded"] = "mtname";
            this._columnHeaderMap["ManagedThreadId_Unbounded"] = "mtid";
            this._columnHeaderMap["MethodName"] = "method";
            this._columnHeaderMap["FileName"] = "srcfile";
            this._columnHeaderMap["LineNumber"] = "srcline";
            this._columnHeaderMap["IndentLevel"] = "indent";
        }

        protected override string DefaultLogfileExtension
        {
            get
            {
                return ".csv";
            }
        }

        public virtual int MaxFieldLength {
            get {
                lock (this._cs) {
                    // Any positive setting is raised to at least 255, while zero or a negative
                    // value reads as 0, meaning no truncation; for example a stored 100 reads as
                    // 255 and 4000 stays 4000.
                    return this._maxFieldLength > 0 ? Math.Max(this._maxFieldLength, 255) : 0;
                }
            }
            set {
                lock (this._cs) {
                    this._maxFieldLength = value;
                }
            }
        }

        protected override int DefaultMaxLogfileRecords { get { return 65534; } }
        public virtual int DefaultMaxFieldLength { get { return 31744; } }

        protected override StreamWriter CreateWriter(string fqLogFilename) {
            var sw = base.CreateWriter(fqLogFilename);
            if (sw != null) {
                // Any exception while writing the header or version line is ignored and the writer
                // is still returned.
                try {
                    sw.WriteLine(this.RenderHeaderRecord());
                    if (this._productVersionInfo != null) {
                        // Rendered with the CSV RenderMessage override, so it has the same columns
                        // as the header.
                        sw.WriteLine(this.RenderMessage(this.CreateProductVersionMessage(this._productVersionInfo)));
                    }
                }
                catch (Exception) {
                }
            }
            return sw;
        }

        /// <summary>
        /// Render the message as a line to add to the logfile.  Makes sure all special characters are escaped/quoted
        /// according to CSV rules.
        /// </summary>
        protected override string RenderMessage(ILogMessage message) {
            StringBuilder sb = new StringBuilder();
            var fields = this.Fields;
            bool first = true;
            // Read once, so one row uses a single limit even if the setting changes meanwhile.
            int maxFieldLength = this.MaxFieldLength;
            foreach (var f in fields) {
                if (first) {
                    first = false;
                }
                else {
                    sb.Append(',');
                }
                sb.Append(this.SafeColumnString(LogFieldRenderers.Field(f)(message), maxFieldLength));
            }
            return sb.ToString();
        }

        public override void SetupLogConfiguration(ILogConfiguration config) {
            base.SetupLogConfiguration(config);
            // Runs after the base setup; the config key MaxFieldLength is read with
            // DefaultMaxFieldLength, 31744, passed as the default.
            this.MaxFieldLength = this.GetConfigInt(config, CFG_MAXFIELDLENGTH, this.DefaultMaxFieldLength);
            this.DebugLog("MaxFieldLength : {0}", this.MaxFieldLength);
        }

        /// <summary>
        /// Render the record of field names
        /// </summary>
        protected string RenderHeaderRecord() {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (var fn in this.Fields) {
                if (first) {
                    first = false;
                }
                else {
                    sb.Append(',');
                }
                sb.Append(this.RenderHeaderFieldName(fn));
            }
            return sb.ToString();
        }

        protected string RenderHeaderFieldName(string fieldName) {
            string mappedName;
            if (!this._columnHeaderMap.TryGetValue(fieldName, out mappedName)) {
                mappedName = fieldName;
            }
            // Example: DateTime_UTC maps to utc and becomes UTC; passing 0 below means header
            // names are never truncated.
            mappedName = mappedName.ToUpperInvariant();
            return this.SafeColumnString(mappedName, 0);
        }

        protected string SafeColumnString(string columnData, int maxFieldLength) {
            // Null and empty values are returned as they are, so a null renders as an empty
            // column.
            if (string.IsNullOrEmpty(columnData)) {
                return columnData;
            }
            if (columnData.IndexOfAny(this._needsQuoteChars) >= 0) {
                string val;
                // Truncation happens before quotes are doubled, so the quoted output can be longer
                // than the limit; for example a"b,c becomes "a""b,c".
                if (maxFieldLength > 0 && columnData.Length > maxFieldLength) {
                    val = columnData.Substring(0, maxFieldLength);
                }
                else {
                    val = columnData;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append('"');
                sb.Append(val.Replace("\"", "\"\""));
                sb.Append('"');
                return sb.ToString();
            }
            // Values without special characters are only truncated, never quoted.
            if (maxFieldLength > 0 && columnData.Length > maxFieldLength) {
                return columnData.Substring(0, maxFieldLength);
            }
            return columnData;
        }
    }
}
