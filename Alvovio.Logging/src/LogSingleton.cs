using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Security;

using Alvovio.Logging.Utility;

namespace Alvovio.Logging
{
    #region LogSingleton

    /// <summary>private implementation of ILogInstance - Contains the Core of the
    /// logging library, this class allows to configure the logging
    /// functions and has the responsibility of sending messages to
    /// a collection of ILogWriter instances. This class is designed
    /// as a singleton, use the Log object instance of NoCategoryLogger
    /// in order to interact with this class economically</summary>
    /// A class instance enforced to be a singleton</permission>
    
    public sealed class LogSingleton
    {
        /// <value>Flag to enable or disable the logger (atomic)</value>
        private int _Enabled = 1;

        /// <value>The minimum message type to send to any ILogWriter objects (atomic)</value>
        private int _Severity;

        /// <value>Internal serial queue object to control message orders</value>
        private ManualResetEvent _QueueEmpty = new ManualResetEvent(true);

        /// <value>Internal signaler for queue status</value>
        private AutoResetEvent _QueueSignaled = new AutoResetEvent(false);

        /// <value>Internal collection of LogMessage objects.
        /// The use of a lock inside this class with _MessageQueue instance to protect
        /// against Queue modification while in use</value>
        private Queue<ILogMessage> _MessageQueue = new Queue<ILogMessage>();

        /// <value>The maximum size of the queue before a mandatory flush is trigered</value>
        private int _MaxQueueSize = DefaultMaxQueueSize;

        /// <value>Indent setting after which cleanup message is sent to loggers</value>
        private int _IndentAutoCleanup = DefaultIndentAutoCleanup;

        /// <value>Indent state of the logger output</value>
        private LogIndent _Indent = new LogIndent();

        
        /// <value>Singleton instance of LogSingleton</value>
        private static LogSingleton _Instance = null;

        /// <value>Dictionary collection of all defined ILogWriter objects</value>
        private Dictionary<string, ILogWriter> _LogWriters = new Dictionary<string, ILogWriter>();

        /// <value>Thread that execute message pumping</value>
        Thread _WriterThread = null;

        /// <value>Shutdown flag</value>
        int _Shutdown = 0;

        /// <value>LogSingleton is represented as a singleton object</value>
        /// <returns>An LogSingleton that represents the unique instance of LogSingleton</returns>
        public static LogSingleton Instance
        {
            // Double-checked lock: the unlocked null test keeps the common path lock-free, and the
            // second test inside the lock makes sure only one thread builds the instance. The
            // constructor already starts the writer thread, so the instance is live before the
            // default writers are set up.
            get
            {
                if (_Instance == null)
                {
                    lock (typeof(LogSingleton))
                    {
                        if (_Instance == null)
                        {
                            Interlocked.Exchange(ref _Instance, new LogSingleton());
                            // This runs inside the lock on purpose. A second caller is held back
                            // until the default writers and the default configuration are in
                            // place. Callers that see a non-null _Instance in the unlocked test
                            // may still get the instance before this line has finished.
                            _Instance.SetupDefaultLogWriters();
                        }
                    }
                }
                return _Instance;
            }
        }

        /// <value>Critical Section for _LogWriters</value>
        private Object _cs = new Object();
        private Object _csVersionInfo = new Object();
        private Object _debugLogCS = new Object();

        /// <value>internal product version information string (atomic)</value>
        private string _productVersionInfo = null;

        /// <value>internal debug class name for debug logs</value>
        private string _debugClassName = null;


        /// <summary>private constructor to prevent default constructor, assure singleton by internal mechanics</summary>
        /// <permission></permission>
        /// A class instance cannot be constructed by external classes</permission>
        private LogSingleton()
        {
            // we will register two message factories by default
            LogMessage.RegisterMessageFactory(new StringLogMessageFactory());
            LogMessage.RegisterMessageFactory(new ExceptionLogMessageFactory());

            // Set ourselves to listen to filter changes
            _FilteredCategories.CollectionChanged += new CollectionChangedHadler(FilterChanged);
            // The handlers are attached before Start() and before any configuration is applied, so
            // the category loggers see the first filter setup.
            _FilteredCategoryExpressions.CollectionChanged += new CollectionChangedHadler(FilterChanged);
            _EnabledCategories.CollectionChanged += new CollectionChangedHadler(FilterChanged);
            _EnabledCategoryExpressions.CollectionChanged += new CollectionChangedHadler(FilterChanged);
            _FilteredTypes.CollectionChanged += new CollectionChangedHadler(FilterChanged);
            Start();
        }


        /// <value>Logger object to send category independent messages to</value>
        /// <returns>NoCategoryLogger object instance which is connected to the core logger library</returns>
        public static NoCategoryLogger Log = new NoCategoryLogger();

        /// <value>default maximum queue size</value>
        public static readonly int DefaultMaxQueueSize = 1000;

        /// <value>default indent auto cleanup</value>
        public static readonly int DefaultIndentAutoCleanup = 100;

		public static ILogSettings LogSettings = new Logging.Internal.LogSettings();

        /// <value>this event is fired every time a new message has arrived to the logger</value>
        /// <returns>LogMessageEventArgs object that represent the details of the new arrival of
        /// ththe log message</returns>
        /// @deprecated Obsolete event.
		/// Event Obsoleted as all custom WriteMessage handlers have
		/// been removed from LogWriter objects. 
		/// All LogWriters implement WriteMessage. Hence this handling is not required.
		/// This will be removed in Next Major verion
        [Obsolete("Event Obsoleted, will be removed in future. All custom WriteMessage handlers have been removed from LogWriter objects. " +
		"All LogWriters implement WriteMessage. Hence this handling is not required. This will be removed in Next Major verion")]
        public event OnLogWriteHandler OnLogWriteEvent;


        #region Base Properties, Queue and LogWriters
        /// <value>Controls the status of Logging.Library</value>
        /// <returns>A bool status of Logging.Library</return>
        public bool Enabled
        {
            get
            {
                // The flag is an int and is changed with Interlocked, so that it can be read
                // without locking.
                if (_Enabled == 0)
                    return false;
                else
                    return true;
            }
            set
            {
                // Interlocked keeps the write atomic and visible to the worker and to producer
                // threads.
                Interlocked.Exchange(ref _Enabled, (value == true) ? 1 : 0);
            }
        }

        /// <value>Controls the global filtering severity for the parent Logger</value>
		/// <remarks>The loggers under this will log msgs only if their LogLevel
		/// are the greater than or equal to Severity</remarks>
        public LogMessageLevels Severity
        {
            get
            {
                return (LogMessageLevels)_Severity;
            }
            set
            {
                Interlocked.Exchange(ref _Severity, (int)value);
            }
        }

        /// <value>Maximum Size of the message queue, if this is set to zero the reatime mode is on.
        /// In realtime mode every LOG will compute the message and forward it to the log writers</value>
        public int MaxQueueSize
        {
            get { return _MaxQueueSize; }
            // The new size applies from the next enqueue. Lowering it below the current queue
            // count makes the next producer flush.
            set { Interlocked.Exchange(ref _MaxQueueSize, value); }
        }

        /// <value>Adds an ILogWriter compatible instance to the internal collection of
        /// call out objects, this collection gets all message so that user can write
        /// the impementation of logging routines in objects that implement interface
        /// ILogWriter and they will be automatically called through this mechanism,
        /// note that each add simple sets the global handler OnLogWrite to call this function</value>
        /// <summary>Adds new log writer</summary>
        /// <param name="Name">the name of the new log writer instance to be added</param>
        /// <param name="Writer">the ILogWriter instance to add, this instance can
        /// refuse to be added by throwing an exception</param>
        /// <returns></returns>
        public void AddLogWriter(string Name, ILogWriter Writer)
        {
            if (Name != null && Writer != null)
            {
                lock (_cs)
                {
                    // The indexer replaces any writer already registered under this name without
                    // disposing it. A null name or writer is ignored.
                    _LogWriters[Name] = Writer;
                }
            }
        }

        /// <value>Adds an ILogWriter compatible instance to the internal collection of
        /// call out objects, this collection gets all message so that user can write
        /// the impementation of logging routines in objects that implement interface
        /// ILogWriter and they will be automatically called through this mechanism,
        /// note that each add simple sets the global handler OnLogWrite to call this function</value>
        /// <summary>Adds new log writer</summary>
        /// <param name="Name">the name of the new log writer instance to be added</param>
        /// <param name="Writer">the ILogWriter instance to add, this instance can refuse to
        /// be added by throwing an exception</param>
        /// <returns></returns>
        public void AddLogWriter(ILogWriter Writer)
        {
            // The key is the writer's short type name, so adding a second writer of the same type
            // replaces the first.
            AddLogWriter(Writer.GetType().Name, Writer);
        }

        /// <value>Accesses a log writer instance by a given name with the option to remove
        /// the added log writer object from the internal collection of ILogWriter objects,
        /// if the name writer doesn't exist a KeyNotFoundException is thrown, the developer must
        /// check the existance of the required ILogWriter object before executing this function</value>
        /// <summary>Accesses a defined log writer instance by name</summary>
        /// <param name="Name">the name of the log writer instance to access</param>
        /// <returns>ILogWriter object if it exists, null otherwise</returns>
        public ILogWriter GetLogWriter(string Name)
        {
            ILogWriter W = null;
            lock (_cs)
            {
                // A missing name returns null rather than throwing. A null name does throw,
                // because Dictionary rejects null keys.
                _LogWriters.TryGetValue(Name, out W);
                return W;
            }
        }

        /// <value>retrieves all the names of the log writers used</value>
        /// <summary>Gets the names of all ILogWriter objects</summary>
        /// <returns>String contains a name of each ILogWriter object</returns>
        public string[] GetLogWriterNames()
        {
            lock (_cs)
            {
                string[] arString = new string[_LogWriters.Keys.Count];
                _LogWriters.Keys.CopyTo(arString, 0);
                return arString;
            }
        }

        /// <value>Finds and removes an instance of ILogWriter with the given name</value>
        /// <summary>Accesses a log writer instance by a given name with the option
        /// to remove the added log writer from the internal collection of Writers</summary>
        /// <param name="Name">the name of the log writer instance to find</param>
        /// <returns>will return the specified instance of ILogWriter if it exists,
        /// will return null otherwise</returns>
        public ILogWriter RemoveLogWriter(string Name)
        {
            ILogWriter W = null;
            if (Name != null)
            {
                lock (_cs)
                {
                    if (_LogWriters.TryGetValue(Name, out W))
                    {
                        _LogWriters.Remove(Name);
                    }
                }
            }
            return W;
        }

        /// <value>Clears the ILogWriter objects from internal stored collection,
        /// if the DisposeWriter flag is set to true the writer will be disposed</value>
        /// <summary>Clears the ILogWriter objects from the internal stored collection objects</summary>
		/// <param name="DisposeWriter">When true, the ILogWriter objects in the internal collection are disposed</param>
        public void ClearLogWriters(bool DisposeWriter)
        {
            lock (_cs)
            {
                if (DisposeWriter)
                {
                    // Disposal happens under _cs, so no message can be in flight to a writer while
                    // it is being disposed.
                    foreach (ILogWriter writer in _LogWriters.Values)
                    {
                        if (writer is IDisposable)
                            (writer as IDisposable).Dispose();
                    }
                }
                _LogWriters.Clear();
            }
        }

        /// <summary>Setups default log writers for the library avaialble to clients by default</summary>
        /// <returns>void</returns>
        public void SetupDefaultLogWriters()
        {
            // Monitor locks are re-entrant, so the nested lock on _cs taken by ClearLogWriters and
            // AddLogWriter is acquired again by the same thread and does not deadlock.
            lock (_cs)
            {
                // clear (and dispose) previously registered log writers
                ClearLogWriters(true);

                // Create a file log by default for back-compat
#pragma warning disable 0618
                ILogWriter FileWriter = new FileLogger();
                // A level of None keeps the writer silent until its own SetupLogConfiguration,
                // called at the end of this method, assigns a real level.
                FileWriter.Severity = LogMessageLevels.None; // set to None until LogConfiguration is applied
                AddLogWriter(FileWriter);
#pragma warning restore 0618

                ILogWriter EvtWriter = new EventLogger();
                EvtWriter.Severity = LogMessageLevels.None; // set to None until LogConfiguration is applied

#pragma warning disable 0618
                AddLogWriter(EvtWriter);
#pragma warning restore 0618

                ILogWriter TrcWriter = new TraceLogger();
                TrcWriter.Severity = LogMessageLevels.None; // set to None until LogConfiguration is applied
                AddLogWriter(TrcWriter);

                // This runs after the writers are added, so they receive the default configuration
                // as well.
                SetupLogConfiguration(new LogConfiguration());
            }
        }
        #endregion

        #region Writing Logs

        /// <value>Evaluate the level filters to determine if the log
        /// should be formatted and output</value>
        /// <returns>true if we should process the log and pass
        /// it to the Log Writers, false if the log should be discarded</returns>
        public bool IsEnabled(ILogger logger, LogMessageLevels logLevel)
        {
            // Note - _Severity is an atomic property (IE there are no thread
            // contention issues reading it) so we do not lock on
            // this property
            return (logger.Enabled && ((int)logLevel >= _Severity));
        }


        /// <value>forwards a ready to process message to log writers</value>
        /// <summary>Forwards a Log Attachment ready to process message to a collection
        /// of log writers</summary>
        /// <param name="category">log category for this message</param>
        /// <param name="type">Current Logging.MessageType</param>
        /// <param name="attachment">Log attachment</param>
        /// <param name="takePossession">Allow LogSingleton to take possession of the
        /// attachment file specified by &quot;attachment&quot;</param>
        public void WriteAttachment(ILogMessageCategory category, LogMessageLevels type, String attachment, bool takePossession)
        {
            // The severity check is repeated here, so attachments below the global Severity are
            // never created.
            if (Enabled && (int)type >= _Severity)
            {
                Fire_OnMessage(LogMessage.NewAttachmentMessage(type, category, attachment, takePossession));
            }
        }

        /// <value>forwards a ready to process message to log writers</value>
        /// <summary>Forwards a ready to process message to a collection of log writers</summary>
        /// <param name="type">Current Logging.MessageType</param>
        /// <param name="format">format message to write</param>
        /// <param name="args">an array of objects, any objects (like your class) can be passed</param>
        /// <returns>void</returns>
        public void Write(ILogMessageCategory category, LogMessageLevels type, string format, params object[] args)
        {
            if (Enabled && (int)type >= _Severity)
            {
                // add the format as the first parameter format argument
                ArrayList parameters = new ArrayList(args);
                // The format string becomes element 0 of the argument array. For example,
                // ("x={0}", 5) gives the array ["x={0}", 5].
                parameters.Insert(0, format);
                // new message
                Fire_OnMessage(LogMessage.New(type, category, parameters.ToArray()));
            }
        }

        /// <value>forwards a ready to process message to log writers</value>
        /// <summary>Forwards a ready to process message to a collection of log writers</summary>
        /// <param name="type">Current Logging.LogMessageType</param>
        /// <param name="args">an array of objects, any objects (like your class) can be passed</param>
        /// <returns>void</returns>
        public void Write(ILogMessageCategory category, LogMessageLevels type, params object[] args)
        {
            if (Enabled && (int)type >= _Severity)
            {
                Fire_OnMessage(LogMessage.New(type, category, args));
            }
        }

        #endregion

        #region Application Version Information

        /// <summary>Attempts to set the product version information string for this logging writer,
        /// using the attributes of the calling module</summary>
        /// <returns>void</returns>
        public void SetProductVersionInfo()
        {
            SetProductVersionInfo(false);
        }

        /// <summary>Attempts to set the product version information string for this logging writer,
        /// using the attributes of the calling module</summary>
        /// <param name="useFileVersion">Flag: True to set ProductVersionInfo from FileVersion, False to
        /// set ProductVersionInfo from ProductVersion</param>
        /// <returns>void</returns>
        public void SetProductVersionInfo(bool useFileVersion)
        {
            try
            {
                // Reading MainModule can fail, for example when access is denied. Any failure
                // falls back to the placeholder version string.
                ProcessModule module = Process.GetCurrentProcess().MainModule;
                SetProductVersionInfo(module, useFileVersion);
            }
            catch (Exception)
            {
                SetProductVersionInfo((string)null, (string)null);
            }
        }

        /// <summary>Attempts to set the product version information string for this logging writer,
        /// using the attributes of the specified module,
        /// the product version info will be used to generate a suffix to the log configuration
        /// output file name
        /// </summary>
        /// <returns>void</returns>
        public void SetProductVersionInfo(System.Diagnostics.ProcessModule module)
        {
            SetProductVersionInfo(module, false);
        }

        /// <summary>Attempts to set the product version information string for this logging writer,
        /// using the attributes of the specified module</summary>
        /// <param name="module">ProcessModule whose information should be used as the basis of the product version information</param>
        /// <param name="useFileVersion">Flag: True to set ProductVersionInfo from FileVersion, False to
        /// set ProductVersionInfo from ProductVersion</param>
        /// <returns>void</returns>
        public void SetProductVersionInfo(System.Diagnostics.ProcessModule module, bool useFileVersion)
        {
            if (module != null)
            {
                try
                {
                    SetProductVersionInfo(module.ModuleName, module.FileVersionInfo, useFileVersion);
                }
                catch (System.Exception)
                {
                    SetProductVersionInfo((string)null, (string)null);
                }
            }
            else
            {
                SetProductVersionInfo((string)null, (string)null);
            }

        }

        /// <summary>Sets the product version information string for this logging writer from a specified file version information</summary>
        /// <param name="applicationName">Name of the application/process from which the logging library is being loaded; This is embedded in the generated name, e.g. &lt;applicationName&gt;[&lt;productversion&gt;]</param>
        /// <param name="version">FileVersionInfo from which version information is extracted</param>
        /// <returns>void</returns>
        public void SetProductVersionInfo(string applicationName, FileVersionInfo version)
        {
            SetProductVersionInfo(applicationName, version, false);
        }

        /// <summary>Sets the product version information string for this logging writer from a specified file version information</summary>
        /// <param name="applicationName">Name of the application/process from which the logging library is being loaded; This is embedded in the generated name, e.g. &lt;applicationName&gt;[&lt;productversion&gt;]</param>
        /// <param name="version">FileVersionInfo from which version information is extracted</param>
        /// <param name="useFileVersion">Flag: True to set ProductVersionInfo from FileVersion, False to
        /// set ProductVersionInfo from ProductVersion</param>
        /// <returns>void</returns>
        public void SetProductVersionInfo(string applicationName, FileVersionInfo version, bool useFileVersion)
        {
            if (version != null)
            {
                SetProductVersionInfo(applicationName, (useFileVersion ? version.FileVersion : version.ProductVersion));
            }
            else
            {
                SetProductVersionInfo(applicationName, (string)null);
            }
        }

        /// <summary>Sets the product version information string for this logging writer from a specified version structure</summary>
        /// <param name="applicationName">Name of the application/process from which the logging library is being loaded; This is embedded in the generated name, e.g. &lt;applicationName&gt;[&lt;productversion&gt;]</param>
        /// <param name="version">Version from which version information is extracted</param>
        /// <returns>void</returns>
        public void SetProductVersionInfo(string applicationName, Version version)
        {
            SetProductVersionInfo(applicationName, (version != null ? version.ToString() : null));
        }

        /// <summary>Sets the version information string for this logging writer from a specified version information string</summary>
        /// <param name="applicationName">Name of the application/process from which the logging library is being loaded; This is embedded in the generated name, e.g. &lt;applicationName&gt;[&lt;productversion&gt;]</param>
        /// <param name="versionString">Version information string</param>
        /// <returns>void</returns>
        void SetProductVersionInfo(string applicationName, string versionString)
        {
            // For example, ("app.exe", "1.2.3") gives "app.exe [1.2.3]". A null or empty part
            // becomes a placeholder, so the result is never empty.
            string productVersionString = String.Format("{0} [{1}]", (String.IsNullOrEmpty(applicationName) ? "<unknown application>" : applicationName), (String.IsNullOrEmpty(versionString) ? "<unknown version>" : versionString));
            ProductVersionInfo = productVersionString;
        }

        /// <summary>Gets or sets the product version information</summary>
        /// <returns>string</returns>
        public string ProductVersionInfo
        {
            get
            {
                lock (_csVersionInfo)
                {
                    return ((_productVersionInfo != null) ? _productVersionInfo : String.Empty);
                }
            }
            set
            {
                string logMessage = null;
                // Only a non-null value that differs from the stored one is saved and broadcast.
                // Assigning null or an equal string does nothing.
                lock (_csVersionInfo)
                {
                    if ((value != null) && (value.CompareTo(ProductVersionInfo) != 0))
                    {
                        _productVersionInfo = value;
                        logMessage = _productVersionInfo;
                    }
                }

                // Writers are notified outside _csVersionInfo. Their handlers may read
                // ProductVersionInfo, and the version lock is not held while _cs is taken.
                if (logMessage != null)
                {
                    UpdateProductVersionInfo(logMessage);
                }
            }
        }

        void UpdateProductVersionInfo(string productVersionInfo)
        {
            try
            {
                lock (_cs)
                {
                    foreach (ILogWriter logWriter in _LogWriters.Values)
                    {
                        try
                        {
                            // A writer that throws is reported, and the remaining writers still
                            // receive the new version.
                            logWriter.Instance_OnProductVersionInfoChange(this, productVersionInfo);
                        }
                        catch (System.Exception e)
                        {
                            DebugLog("Exception calling Instance_OnProductVersionInfoChange; Exception: {0}", e);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                DebugLog("UpdateProductVersionInfo - Unexpected exception: {0}", e);
            }
        }
        #endregion

        #region Indent Support
        /// <value>Gets the indent level</value>
        /// <returns>integer</returns>
        public int IndentLevel
        {
			get
			{
				return _Indent.IndentLevel;
			}
        }

        /// <value>Creates an indent in the logger output</value>
        public void Indent()
        {
			_Indent.Indent();
        }

        /// <value>Outdents the logger output</value>
        public void Outdent()
        {
			_Indent.Outdent();
        }

        public void IndentCleanup()
        {
            _Indent.Cleanup();
        }
        #endregion

        #region Category Enablement/Disablement Support
        /// <value>Category property access</value>
        /// <returns>CategoryLoggerCollection object reference</returns>
        public CategoryLoggerCollection Category 
        {
            get { return _CategoryLoggers; }
        }

        /// <value>Allows for getting any collection item directly by key</value>
        /// <returns>CategoryLogger object reference</returns>
        /// <summary>Accessor to CategoryLoggerCollection foe direct access to elements</summary></permission>
        public CategoryLogger this[string key]
        {
            get { return _CategoryLoggers[key]; }
        }

        // _CategoryLoggers should be created before we do SetupLogConfiguration,
        // because its constructor would destroy what would have been set up in SetupLogConfiguration.
        private CategoryLoggerCollection _CategoryLoggers = new CategoryLoggerCollection();
        #endregion

        #region Logging Control Support

        public void SetupLogConfiguration(ILogConfiguration LogConfig)
        {
            lock (_cs)
            {
                string LogDisabled = LogConfig["Log.Disable"];

                // Logging stays enabled unless Log.Disable reads as true. This is set before the
                // filters, whose reset refreshes every category logger's enabled state.
                Enabled = (!BooleanString.StringToBool(LogDisabled)) ? true : false;

                // Each setter parses only when its string has changed. A missing key passes
                // through unchanged, which is whatever LogConfig returns for it.
                CategoryEnabledString = LogConfig["Log.CategoryEnabled"];
                CategoryFilterString = LogConfig["Log.CategoryFilter"];
                ResetFilteredTypes(LogConfig["Log.TypeFilter"]);

                string LogSeverityKey = "Log.Severity";
                string LogSeverity = LogConfig[LogSeverityKey];

                string LogMaxQueueSize = LogConfig["Log.MaxQueueSize"];

                if (!string.IsNullOrEmpty(LogSeverity))
                {
                    try
                    {
                        // The level name is parsed case-insensitively. An unparsable value is only
                        // reported, and the previous Severity is kept.
                        Severity = (LogMessageLevels)Enum.Parse(typeof(LogMessageLevels), LogSeverity, true);
                    }
                    catch (Exception)
                    {
                        DebugLog("Logging configuration key \"{0}\" contains a value (\"{1}\") that cannot be parsed.", LogSeverityKey, LogSeverity);
                    }
                }

                int qInt = 0;
                // A missing or non-numeric value keeps the current MaxQueueSize. "0" or "1"
                // switches to realtime mode.
                if (!String.IsNullOrEmpty(LogMaxQueueSize) && Int32.TryParse(LogMaxQueueSize, out qInt))
                {
                    MaxQueueSize = qInt;
                }

                // Each writer receives the same configuration. A writer that fails is reported and
                // does not stop the others.
                foreach (ILogWriter logWriter in _LogWriters.Values)
                {
                    try
                    {
                        logWriter.SetupLogConfiguration(LogConfig);
                    }
                    catch (Exception e)
                    {
                        DebugLog("SetupLogConfiguration() failed for log writer {0}, Reason: {1}", logWriter.GetType().FullName, e.ToString());
                    }
                }
            }
        }
        #endregion

        #region Filter Support
        // _EnabledCategories/_EnabledCategoryExpressions correspond to explicit category enablement
        // _FilteredCategories/_FilteredCategoryExpressions correspond to category disablement

        // _FilteredCategories/_FilteredCategoryExpressions don't matter in terms of whether a category is
        // enabled if _EnabledCategories/_EnabledCategoryExpressions are not empty.
        // Note that _EnabledCategories/_EnabledCategoryExpressions being empty also indicates that all categories
        // are enabled, if the logging system is enabled.

        public bool IsCategoryEnabled(string categoryName)
        {
            // When the whole logger is disabled, every category is off. A null or empty name is
            // not checked against the filters at all and follows Enabled.
            bool result = Enabled;

            if (result && (!string.IsNullOrEmpty(categoryName)))
            {
                // A non-empty enable list acts as an allow list: a category must match it and must
                // also not match the filter list. With no enable list, every category not in the
                // filter list is on.
                if (ExplicitEnableDefined)
                {
                    result = IsCategoryEnabledExplicit(categoryName);
                    if (result)
                    {
                        result = !IsCategoryFiltered(categoryName);
                    }
                }
                else
                {
                    result = !IsCategoryFiltered(categoryName);
                }
            }

            return result;
        }

        // syntax for filters is same for both filters and enablement
        // syntax:
        // do_mod_a;do_mod_b;/do_mod_.*";/^dont_log_this_s*/ will match
        // assuming we pass in obj <do_mod_a>	- exact string match
        // assuming we pass in obj <do_mod_b>	- exact string match
        // assuming we pass in obj <do_mod_c>	- match with regular expression
        // assuming we pass in obj <do_mod_r>	- match with regular expression
        // assuming we pass in obj <dont_log_this>	- match with regular expression
        // assuming we pass in obj <dont_log_this_abc>	- match with regular expression
        // assuming we pass in obj <dont_log_this_abc_def/etc..>	- match with regular expression

        // escaping:
        // do_mod_a;do_mod_b;/\/elephants\/;\/\\giraffes\\/;/^dont_log_this_s*/ will match
        // assuming we pass in obj <do_mod_a>	- exact string match
        // assuming we pass in obj <do_mod_b>	- exact string match
        // assuming we do not pass in obj <do_mod_c>	- match with regular expression
        // assuming we pass in obj <do_mod_c>	- match with regular expression
        // assuming we pass in obj </do_mod_r>	- match with regular expression
        // assuming we pass in obj <\do_mod_r\>	- match with regular expression
        // assuming we pass in obj <dont_log_this>	- match with regular expression
        // assuming we pass in obj <dont_log_this_abc>	- match with regular expression
        // assuming we pass in obj <dont_log_this_abc_def/etc..>	- match with regular expression

        // any number of filters are allowed
        // filters should not be placed between strings and filters
        // filters cannot be used in the flags field
        private string _CategoryFilterString = "";
        private SyncSet<string> _FilteredCategories = new SyncSet<string>();
        private SyncSet<string> _FilteredCategoryExpressions = new SyncSet<string>();
        public string CategoryFilterString
        {
            // _cs also guards the parse and the stored string, so readers never see a string that
            // does not match the rebuilt sets.
            get { lock (_cs) { return _CategoryFilterString; } }
            set
            {
                lock (_cs)
                {
                    // The sets are rebuilt before the stored string changes. If parsing throws,
                    // the old string stays, and the next assignment is compared against it.
                    SetupFilters(value, _CategoryFilterString, _FilteredCategories, _FilteredCategoryExpressions);
                    _CategoryFilterString = value;
                }
            }
        }

        public SyncSet<string> FilteredCategories
        {
            get { return _FilteredCategories; }
        }

        public SyncSet<string> FilteredCategoryExpressions
        {
            get { return _FilteredCategoryExpressions; }
        }

        // syntax for filters is same for both filters and enablement

        // do_mod_a;do_mod_b;/do_mod_.*";/^dont_log_this_s*/ will match
        // assuming we pass in obj <do_mod_a>	- exact string match
        // assuming we pass in obj <do_mod_b>	- exact string match
        // assuming we pass in obj <do_mod_c>	- match with regular expression
        // assuming we pass in obj <do_mod_r>	- match with regular expression
        // assuming we pass in obj <dont_log_this>	- match with regular expression
        // assuming we pass in obj <dont_log_this_abc>	- match with regular expression
        // assuming we pass in obj <dont_log_this_abc_def/etc..>	- match with regular expression

        // any number of filters are allowed
        // filters should not be placed between strings and filters
        // filters cannot be used in the flags field
        public bool IsCategoryFiltered(string categoryName)
        {
            lock (_cs)
            {
                return CheckFilters(categoryName, _FilteredCategories, _FilteredCategoryExpressions);
            }
        }

        private string _CategoryEnabledString = "";
        private SyncSet<string> _EnabledCategories = new SyncSet<string>();
        private SyncSet<string> _EnabledCategoryExpressions = new SyncSet<string>();

        public string CategoryEnabledString
        {
            get { lock (_cs) { return _CategoryEnabledString; } }
            set
            {
                lock (_cs)
                {
                    SetupFilters(value, _CategoryEnabledString, _EnabledCategories, _EnabledCategoryExpressions);
                    _CategoryEnabledString = value;
                }
            }
        }

        public SyncSet<string> EnabledCategories
        {
            get { return _EnabledCategories; }
        }

        public SyncSet<string> EnabledCategoryExpressions
        {
            get { return _EnabledCategoryExpressions; }
        }

        public bool ExplicitEnableDefined
        {
            // This reads the two set counts without _cs, so a concurrent rebuild in SetupFilters
            // can briefly show both sets as empty.
            get { return ((_EnabledCategories.Count > 0) || (_EnabledCategoryExpressions.Count > 0)); }
        }

        // do_mod_a;do_mod_b;/do_mod_.*";/^dont_log_this_s*/ will match
        // assuming we pass in obj <do_mod_a>	- exact string match
        // assuming we pass in obj <do_mod_b>	- exact string match
        // assuming we pass in obj <do_mod_c>	- match with regular expression
        // assuming we pass in obj <do_mod_r>	- match with regular expression
        // assuming we pass in obj <dont_log_this>	- match with regular expression
        // assuming we pass in obj <dont_log_this_abc>	- match with regular expression
        // assuming we pass in obj <dont_log_this_abc_def/etc..>	- match with regular expression

        // any number of filters are allowed
        // filters should not be placed between strings and filters
        // filters cannot be used in the flags field
        public bool IsCategoryEnabledExplicit(string categoryName)
        {
            lock (_cs)
            {
                return CheckFilters(categoryName, _EnabledCategories, _EnabledCategoryExpressions);
            }
        }

        static bool CheckFilters(string name, SyncSet<string> exactMatch, SyncSet<string> RegExpMatch)
        {
            // most common case first
            bool match = exactMatch.Contains(name);
            if (!match)
            {
                // The set is copied to an array so that another thread changing it cannot break
                // the enumeration. Each pattern is compiled on every call and unanchored, so "mod"
                // matches "my_module". An invalid pattern is traced and skipped.
                foreach (string expression in RegExpMatch.ToArray())
                {
                    try
                    {
                        Regex regex = new Regex(expression);
                        match = regex.Match(name).Success;
                        if (match)
                            break;
                    }
                    catch (System.ArgumentException e)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message);
                    }
                }
            }
            return match;
        }
        internal enum FilterParseState
        {
            Normal,
            Normal_Escape,
            Expression,
            Expression_Escape,
            Post_Expression
        };

        internal void SetupFilters(string newFilterString, string existingFilterString, SyncSet<string> exactMatch, SyncSet<string> regexMatch)
        {
            if (string.Compare(newFilterString, existingFilterString) != 0)
            {
                exactMatch.Clear();
                regexMatch.Clear();

                FilterParseState state = FilterParseState.Normal;
                StringBuilder expressionAccumulator = new StringBuilder();

                // A null newFilterString throws here when it differs from the existing string, and
                // the caller then keeps its old string.
                foreach (char ch in newFilterString)
                {
                    switch (state)
                    {
                        case FilterParseState.Normal:
                            switch (ch)
                            {
                                case ';':
                                    expressionAccumulator = CommitExactExpression(exactMatch, expressionAccumulator);
                                    break;
                                // An opening '/' discards any plain text collected since the last
                                // ';'. For example, "ab/x/" keeps only the regex "x".
                                case '/':
                                    // don't place the delimiter in the filter
                                    expressionAccumulator = new StringBuilder();
                                    state = FilterParseState.Expression;
                                    break;
                                // A backslash makes the next character literal. For example,
                                // "a\;b" is the single exact name "a;b", not two names.
                                case '\\':
                                    state = FilterParseState.Normal_Escape;
                                    break;
                                default:
                                    expressionAccumulator.Append(ch);
                                    break;
                            }
                            break;
                        case FilterParseState.Normal_Escape:
                            {
                                expressionAccumulator.Append(ch);
                                state = FilterParseState.Normal;
                            }
                            break;
                        case FilterParseState.Expression:
                            switch (ch)
                            {
                                // The closing '/' commits the expression. Anything that follows it
                                // up to the next ';' is ignored, so "/x/junk;y" gives regex "x"
                                // and exact "y".
                                case '/':
                                    expressionAccumulator = CommitRegularExpression(regexMatch, expressionAccumulator);
                                    state = FilterParseState.Post_Expression;
                                    break;
                                // Inside an expression, "\/" yields a literal '/'. Any other
                                // escaped character is kept without its backslash, so "\." reaches
                                // Regex as a bare '.'.
                                case '\\':
                                    state = FilterParseState.Expression_Escape;
                                    break;
                                default:
                                    expressionAccumulator.Append(ch);
                                    break;
                            }
                            break;
                        case FilterParseState.Expression_Escape:
                            {
                                expressionAccumulator.Append
                                (ch);
                                state = FilterParseState.Expression;
                            }
                            break;
                        case FilterParseState.Post_Expression:
                            if (ch == ';')
                            {
                                state = FilterParseState.Normal;
                            }
                            break;
                    }
                }

                // End of input commits whatever is still pending. An unterminated expression such
                // as "/abc" is still committed as the regex "abc", with a warning.
                switch (state)
                {
                    case FilterParseState.Normal:
                    case FilterParseState.Normal_Escape:
                        if (state == FilterParseState.Normal_Escape)
                        {
                            DebugLog("Warning - Category filter string \"{0}\" contained an unterminated escape sequence", newFilterString);
                        }
                        expressionAccumulator = CommitExactExpression(exactMatch, expressionAccumulator);
                        break;
                    case FilterParseState.Expression:
                    case FilterParseState.Expression_Escape:
                    case FilterParseState.Post_Expression:
                        if ((state == FilterParseState.Expression) || (state == FilterParseState.Expression_Escape))
                        {
                            DebugLog("Warning - Category filter string \"{0}\" contained an unterminated expression or escape sequence", newFilterString);
                        }
                        expressionAccumulator = CommitRegularExpression(regexMatch, expressionAccumulator);
                        break;

                }
            }
        }

        StringBuilder CommitRegularExpression(SyncSet<string> regexMatch, StringBuilder expressionAccumulator)
        {
            // Empty text, as in "//", is skipped. Patterns that do not compile are logged and
            // dropped, so a bad pattern cannot make CheckFilters fail later.
            if (expressionAccumulator.Length > 0)
            {
                if (ValidateRegex(expressionAccumulator.ToString()))
                {
                    try
                    {
                        regexMatch.Add(expressionAccumulator.ToString());
                    }
                    catch (Exception e)
                    {
                        DebugLog("Warning - Failed to add regex match \"{0}\" to category filter; Reason: {1}", expressionAccumulator.ToString(), e.Message);
                    }
                }
                expressionAccumulator = new StringBuilder();
            }
            return expressionAccumulator;
        }

        StringBuilder CommitExactExpression(SyncSet<string> exactMatch, StringBuilder expressionAccumulator)
        {
            if (expressionAccumulator.Length > 0)
            {
                string s = expressionAccumulator.ToString();

                // Exact names are trimmed, so "a ; b" matches "a" and "b". Names that are only
                // whitespace are skipped.
                s = s.Trim();

                if (s.Length > 0)
                {
                    // By allowing exact matches we speed up the filtering
                    // justly significantly
                    try
                    {
                        exactMatch.Add(s);
                    }
                    catch (Exception e)
                    {
                        DebugLog("Warning - Failed to add exact match \"{0}\" to category filter; Reason: {1}", s, e.Message);
                    }
                }
                expressionAccumulator = new StringBuilder();
            }
            return expressionAccumulator;
        }

        bool ValidateRegex(string expression)
        {
            try
            {
                Regex regex = new Regex(expression);
                return true;
            }
            catch (Exception e)
            {
                DebugLog("Warning - Category filter expression \"{0}\" is invalid; Expression will be ignored; Reason: {1}", String.IsNullOrEmpty(expression) ? "<null_or_empty>" : expression, e.Message);
            }
            return false;
        }
        private SyncSet<LogMessageLevels> _FilteredTypes = new SyncSet<LogMessageLevels>();
        public SyncSet<LogMessageLevels> FilteredTypes
        {
            get { return _FilteredTypes; }
        }

        public void ResetFilteredTypes(string typeFilter)
        {
            // exit gracefully in case of an invalid string
            _FilteredTypes.Clear();
            // The set is cleared first, so an empty or null filter removes all type filters.
            if (!String.IsNullOrEmpty(typeFilter))
            {
                try
                {
                    // regexp for <levels> item1 | item2 | item3 | etc...
                    // used is <levels> item1, item2, item3, etc...
                    Regex Regexp = new Regex(@"(?<category>[^, |;]*)");

                    // match it
                    Match M = Regexp.Match(typeFilter);
                    while (M.Success)
                    {
                        int max = M.Groups.Count;

                        for (int i = 1; i < max; i++)
                        {
                            Group grp = M.Groups[i];
                            if (grp.Success && !String.IsNullOrEmpty(grp.Value))
                            {
                                // Enum.Parse here is case-sensitive. An unknown name throws and
                                // ends parsing, so the names parsed before it stay in the set and
                                // the rest are lost.
                                _FilteredTypes.Add((LogMessageLevels)Enum.Parse(typeof(LogMessageLevels), grp.Value));
                            }
                        }
                        M = M.NextMatch();
                    }
                }
                catch (System.ArgumentException e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Any change to a filter set makes every category logger recompute its enabled state. A
        /// single SetupFilters call can therefore trigger many of these refreshes.
        /// </summary>
        private void FilterChanged(object sender, CollectionChangeAction action)
        {
            foreach (CategoryLogger catLogger in _CategoryLoggers.CategoryLoggers())
            {
                catLogger.UpdateEnabled();
            }
        }
        #endregion

        #region Fire/Send message

        /// <summary>Sends the message to each log writer and calls the log handler</summary>
        /// <param name="ea">LogMessage object of the total information and the other parameters passed in</param>
        /// <returns>void</returns>
        void Fire_OnMessage(ILogMessage ea)
        {
            // Once _Shutdown is set, by Shutdown() or by the worker thread exiting, new messages
            // are dropped without notice.
            if (_Shutdown == 0)
            {
                // A MaxQueueSize of 0 or 1 selects realtime mode. The message is handed to the
                // writers on the caller's thread, and the queue and the worker thread are
                // bypassed. Negative values also take this path.
                if (_MaxQueueSize > 1)
                {
                    // Flush() holds the same lock while it waits. Producers that arrive during a
                    // flush therefore block until the queue has drained, which stops a flood of
                    // messages from keeping it from ever completing.
                    lock (_QueueEmpty)
                    {
                        bool flushneeded = false;
                        // always add to the queue; access to the
                        // internal queue is protected by locking it
                        lock (_MessageQueue)
                        {
                            _MessageQueue.Enqueue(ea);
                            // _QueueEmpty must be reset before the worker is signalled. If it were
                            // not, a Flush() could see the event still set from the last drain and
                            // return while this message is still queued.
                            _QueueEmpty.Reset();
                            _QueueSignaled.Set();
                            // For example, with the default MaxQueueSize of 1000, the producer
                            // that enqueues the 1000th pending message waits here until the worker
                            // has emptied the queue.
                            flushneeded = (_MessageQueue.Count >= _MaxQueueSize);
                        }

                        if (flushneeded)
                            Flush();
                    }
                }
                else
                {
                    CallWriters(ea);
                }
            }
        }
        #endregion
        #region Queue Control
        /// <summary>Waits for the queue to be flushed</summary>
        public void Flush()
        {
            // The shared lock is taken before waiting, so a producer that reaches its flush
            // threshold while this wait is in progress queues behind it instead of interleaving.
            lock (_QueueEmpty)
            {
                // This blocks until the worker sets _QueueEmpty after draining, or until
                // Shutdown() or a worker exit sets it. It returns at once when nothing is pending.
                _QueueEmpty.WaitOne();
                // Indentation is reset once the queue has drained, so a flush also returns output
                // to column zero.
                _Indent.Cleanup();
            }
        }

        public void Shutdown()
        {
            // The flag is set before either event is raised, so the woken worker sees it and
            // returns. Setting _QueueEmpty also releases any thread blocked in Flush().
            Interlocked.Exchange(ref _Shutdown, 1);
            _QueueSignaled.Set();
            _QueueEmpty.Set();
        }

        private void Start()
        {
            // This is a background thread so that it never keeps the process alive. Messages still
            // queued at process exit may not be written.
            _WriterThread = new Thread(new ThreadStart(Execute));
            _WriterThread.IsBackground = true;
            _WriterThread.Start();
        }

        /// <summary>Restores internal queue state before any error to prevent lock out</summary>
        /// <returns>count of queued objects, 0 if the queue is empty</returns>
        private int RestoreStateMachine()
        {
            // We need to be able to resume our operation if something totally unpredictable happens
            int i = 0;
            // Holding the queue lock keeps the count consistent with the event chosen. When items
            // are pending the worker is re-signalled; otherwise waiters in Flush() are released.
            lock (_MessageQueue)
            {
                i = _MessageQueue.Count;
                // if unprocessed messages exists
                if (i > 0)
                    _QueueSignaled.Set();
                else
                    _QueueEmpty.Set();
            }
            return i;
        }

        private void CallWriters(ILogMessage msg)
        {

            try
            {
                // to enforce a serial message forward to all ILogWriters we lock
                // access to the collection, this is useful when another thread comes on
                // and adds another ILogWriter
                lock (_cs)
                {
                    foreach (ILogWriter writer in _LogWriters.Values)
                    {
                        // Each writer is isolated, so one throwing writer does not stop the
                        // message from reaching the rest.
                        try
                        {
                            writer.Instance_OnMessage(this, msg);
                        }
                        catch(Exception ex)
                        {
							System.Diagnostics.Trace.WriteLine(string.Format("LogSingleton.CallWriters failed for LogWriter [{0}] : {1}", writer.GetType().Name, ex));	
                        }
                    }
                }

                // The delegate is copied to a local so that an unsubscribe on another thread
                // between the null test and the call cannot cause a null invocation.
                OnLogWriteHandler handler = OnLogWriteEvent;

                // call the global callback
                if (handler != null)
                {
                    handler(this, msg);
                }
            }
            catch (Exception e)
            {
                string.Format("LogSingleton.CallWriters failed for LogWriters: {0}", e);
                Trace.WriteLine(e);
            }
        }

        /// <summary>Called by the worker thread to process messages that are ready to be written</summary>
        /// <returns>void</returns>
        private void Execute()
        {
            try
            {
                for (; ; )
                {
                    try
                    {
                        // Because this is an AutoResetEvent, several Set() calls made before the
                        // worker wakes collapse into one wake-up. That is sufficient because the
                        // inner loop drains every queued message, not just one.
                        _QueueSignaled.WaitOne();

                        if (_Shutdown != 0)
                            return;

                        ILogMessage msg;
                        // The loop drains until GetQueueMessage returns null, which happens only
                        // once the queue is empty. Messages enqueued meanwhile are picked up in
                        // the same pass.
                        do
                        {
                            msg = GetQueueMessage();
                            if (_Shutdown != 0)
                                break;

                            CallWriters(msg);
                        }
                        while (msg != null);

                        // This is signalled only after the writers have returned for every drained
                        // message, so Flush() callers see the output completed and not merely
                        // dequeued. A message queued since the last dequeue keeps it reset, and
                        // the worker is signalled again for it.
                        RestoreStateMachine();

                        // cleanup
                        if (_Indent.Count >= _IndentAutoCleanup)
                            _Indent.Cleanup();

                    }
                    catch (Exception e)
                    {
                        // A failure in one pass must not kill the worker. The state is repaired
                        // and the loop waits again.
                        Trace.WriteLine(e.Message);
                        RestoreStateMachine();
                    }
                }
            }
            finally
            {
                // If the worker ever leaves its loop, later messages are refused and Flush()
                // callers are released. Without this, they would wait on an event that nobody sets
                // any more.
                Interlocked.Exchange(ref _Shutdown, 1);
                _QueueEmpty.Set();
            }
        }
        #endregion

        #region Get Queue Message

        /// <summary>Accesses the internal queue and extracts the message</summary>
        /// <returns>a LogMessage object or null if the queue is empty</returns>
        private ILogMessage GetQueueMessage()
        {
            ILogMessage msg = null;

            lock (_MessageQueue)
            {
                if (_MessageQueue.Count > 0)
                {
                    // Dequeue happens under the queue lock, matching the enqueue in
                    // Fire_OnMessage.
                    msg = _MessageQueue.Dequeue();
                }
            }
            return msg;
        }
        /// <value>Message queue count property</value>
        /// <returns>integer value that represent the number of messages in the message queue</return>
        public int QueueSize
        {
            get
            {
                int ret = 0;
                lock (_MessageQueue)
                {
                    ret = _MessageQueue.Count;
                }
                return ret;
            }
        }
        #endregion

        #region DebugLog
        /// <summary>
        /// Thin wrapper around Trace for generating internal debug logs
        /// wrapped with a default output string to indicate the source and generic error condition
        /// </summary>
        /// <param name="format">Format string for the message body</param>
        /// <param name="args">A parameter list for the text being built with the format string</param>
        private void DebugLog(string format, params object[] args)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DebugClassName);
                sb.Append(" - ");
                // Without arguments, the format is appended literally, so braces in a plain
                // message are not treated as placeholders.
                if ((args != null) && (args.Length > 0))
                {
                    try
                    {
                        sb.AppendFormat(format, args);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("DebugLog Exception: Formatting log debug string \"" + (String.IsNullOrEmpty(format) ? "<null>" : format) + "\"; " + e.ToString());
                        // ok within the format/parse operation we caught this exception, just
                        // format the output as best we can.
                        sb.Append("DebugLog Format Exception: Format String = \"");
                        sb.Append(format);
                        sb.Append("\"; Exception = ");
                        sb.Append(e.ToString());
                    }
                }
                else
                {
                    sb.Append(format);
                }
                Trace.WriteLine(sb.ToString());
            }
            catch (Exception e)
            {
                try
                {
                    Trace.WriteLine(String.Format("LogSingleton - Encountered exception while attempting to write debug message: {0}", e.ToString()));
                }
                catch (Exception)
                {
                    Trace.WriteLine("LogSingleton - Encountered exception while attempting to write debug message.");
                }
            }
        }

        // Get the short name of the object we're debug logging
        // Lazy initialize
        private string DebugClassName
        {
            get
            {
                // Lazy double-checked initialisation. A concurrent reader may at worst compute
                // nothing and wait on the lock once.
                if (_debugClassName == null)
                {
                    lock (_debugLogCS)
                    {
                        if (_debugClassName == null)
                        {
                            try
                            {
                                _debugClassName =  ClassLogger.ShortTypeName(this);
                            }
                            catch (System.Exception)
                            {
                                _debugClassName = "<unknown>";
                            }
                        }
                    }
                }
                return _debugClassName;
            }
        }

        #endregion
    }

    #endregion
}
