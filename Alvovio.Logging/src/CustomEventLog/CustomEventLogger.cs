/*
 * Each LogEvent overload takes the shared EventLog under a single lock and registers the caller's
 * source with the custom log when the log or the source is missing. It then points the shared
 * object at that source and writes one event instance. The instance carries the category and event
 * id, an optional entry type, optional raw bytes and the insertion strings. Registration looks for
 * the message resource DLL next to the running executable, then in the current directory, and
 * caches the chosen folder in ResourcePath for later registrations. Failures in registering or
 * writing are caught and reported through this library's own logger rather than thrown to the
 * caller.
 */
using System;
using System.IO;
using System.Threading;

#pragma warning disable 1591
namespace Alvovio.Logging.CustomEventLog
{
    /// <summary>
    /// Writes entries to the "Alvovio CCS" Windows event log, registering the source on first use;
    /// all writes share one lock and one EventLog object.
    /// </summary>
    public class CustomEventLogger
    {
        /// <summary>
        /// Without an entry type the EventInstance keeps its default type, Information. The lock
        /// matters because every call reuses one EventLog and changes its Source; without it
        /// another thread could switch the source between setup and write.
        /// </summary>
        public static void LogEvent(string source, uint categoryID, uint eventID, params object[] values)
        {
            lock (_cs) {
                System.Diagnostics.EventLog eventLog = EventLogSingleton.Instance;

                // When registration fails the event is dropped; _InitializeEventLog has already
                // logged why.
                if (true == _InitializeEventLog(eventLog, source)) {
                    try {

                        eventLog.WriteEvent(new System.Diagnostics.EventInstance(eventID, (int)categoryID), values);

                    } catch (Exception e) {
                        MyLogging.Log.Error(e, "Error Writing to Custom Event Log.");
                    }
                }
            }
        }

        /// <summary>
        /// Like the first overload, but rawData is stored as the event's binary data.
        /// </summary>
        public static void LogEvent(string source, uint categoryID, uint eventID, byte[] rawData, params object[] values)
        {
            lock (_cs) {
                System.Diagnostics.EventLog eventLog = EventLogSingleton.Instance;

                if (true == _InitializeEventLog(eventLog, source)) {
                    try {
                        eventLog.WriteEvent(new System.Diagnostics.EventInstance(eventID, (int)categoryID), rawData, values);
                    } catch (Exception e) {
                        MyLogging.Log.Error(e, "Error Writing to Custom Event Log.");
                    }
                }
            }
        }
        /// <summary>
        /// Lets the caller choose the entry type, such as Warning or Error, instead of the default.
        /// </summary>
        public static void LogEvent(string source, uint categoryID, uint eventID, System.Diagnostics.EventLogEntryType type, params object[] values)
        {
            lock (_cs) {
                System.Diagnostics.EventLog eventLog = EventLogSingleton.Instance;

                if (true == _InitializeEventLog(eventLog, source)) {
                    try {
                        eventLog.WriteEvent(new System.Diagnostics.EventInstance(eventID, (int)categoryID, type), values);
                    } catch (Exception e) {
                        MyLogging.Log.Error(e, "Error Writing to Custom Event Log.");
                    }
                }
            }
        }

        /// <summary>
        /// Combines an explicit entry type with binary data.
        /// </summary>
        public static void LogEvent(string source, uint categoryID, uint eventID, System.Diagnostics.EventLogEntryType type, byte[] rawData, params object[] values)
        {
            lock (_cs) {
                System.Diagnostics.EventLog eventLog = EventLogSingleton.Instance;

                if (true == _InitializeEventLog(eventLog, source)) {
                    try {
                        eventLog.WriteEvent(new System.Diagnostics.EventInstance(eventID, (int)categoryID, type), rawData, values);
                    } catch (Exception e) {
                        MyLogging.Log.Error(e, "Error Writing to Custom Event Log.");
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////
        // INTERNAL METHODS
        ////////////////////////////////////////////////////////////

        private static bool _InitializeEventLog(System.Diagnostics.EventLog eventLog, string source)
        {
            // Becomes false only when an exception is caught. On success the shared object's
            // Source equals the caller's source, which the following write depends on.
            bool success = true;

            try {

                // Registration runs when the custom log does not exist yet or the source is not
                // registered at all. A source that exists while the log does not must belong to
                // some other log, so it is deleted and recreated under this one. When both exist,
                // only Source is set below.
                if (!System.Diagnostics.EventLog.Exists(EVENTLOG_LOGNAME) || !System.Diagnostics.EventLog.SourceExists(source)) {

                    if (System.Diagnostics.EventLog.SourceExists(source)) {
                        System.Diagnostics.EventLog.DeleteEventSource(source);
                    }

                    string resourcePath;

                    // The folder is worked out once and cached, and later registrations, for any
                    // source, reuse it without checking for the file again.
                    if (string.IsNullOrEmpty(ResourcePath))
                    {
                        // The first candidate is the folder of the running executable, taken from
                        // its full path.
                        ResourcePath = Path.GetDirectoryName(Path.GetFullPath(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName));

                        resourcePath = Path.Combine(ResourcePath, "EventLogResources.dll");

                        // The current directory is used only if the DLL actually exists there.
                        if (File.Exists(resourcePath) == false)
                        {
                            var currentEnvironmentPath = Environment.CurrentDirectory;
                            var otherResourcePath = Path.Combine(currentEnvironmentPath, "EventLogResources.dll");
                            MyLogging.Log.Verbose("Path [{0}] - file does not exist, testing Resource path [{1}], path [{2}]", resourcePath, currentEnvironmentPath, otherResourcePath);
                            if (File.Exists(otherResourcePath))
                            {
                                ResourcePath = currentEnvironmentPath;
                                resourcePath = otherResourcePath;
                            }
                        }
                    }
                    else
                    {
                        resourcePath = Path.Combine(ResourcePath, "EventLogResources.dll");
                    }
                    MyLogging.Log.Verbose("Resource path [{0}], path [{1}]", ResourcePath, resourcePath);
                    // One DLL serves as category, message and parameter resource, and
                    // CategoryCount tells the event log how many categories it defines.
                    System.Diagnostics.EventLog.CreateEventSource(new System.Diagnostics.EventSourceCreationData(source, EVENTLOG_LOGNAME) {
                        CategoryCount = EVENTLOG_CATEGORYCOUNT,
                        CategoryResourceFile = resourcePath,
                        MessageResourceFile = resourcePath,
                        ParameterResourceFile = resourcePath
                    });

                    eventLog.Log = EVENTLOG_LOGNAME;
                    // Reads the log's display name from the resource file by the given resource
                    // id.
                    eventLog.RegisterDisplayName(resourcePath, 5001);
                }
                // Set on every call, even when registration was skipped, because the single shared
                // EventLog may last have been used with a different source.
                eventLog.Source = source;

            } catch (Exception e) {
                MyLogging.Log.Error(e, "Error Initializing Custom Event Log.");
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Folder holding EventLogResources.dll. It is null until the first registration fills it,
        /// and a caller may set it beforehand to skip the search.
        /// </summary>
        public static string ResourcePath
        {
            get
            {
                return CustomEventLogger._ResourcePath;
            }

            set
            {
                Interlocked.Exchange(ref CustomEventLogger._ResourcePath, value);
            }
        }

        ////////////////////////////////////////////////////////////
        // FIELDS
        ////////////////////////////////////////////////////////////

        private const int EVENTLOG_CATEGORYCOUNT = 3;

        /// <summary>
        /// Windows log name that every source is registered under.
        /// </summary>
        private const string EVENTLOG_LOGNAME = "Alvovio CCS";

        /// <summary>
        /// Serializes all LogEvent calls, since they share one EventLog and its Source.
        /// </summary>
        private static object _cs = new object();

        private static string _ResourcePath = null;

        ////////////////////////////////////////////////////////////
        // SINGLETON
        ////////////////////////////////////////////////////////////

        private sealed class EventLogSingleton : System.Diagnostics.EventLog
        {
            internal static EventLogSingleton Instance
            {
                get
                {
                    return instance;
                }
            }

            /// <summary>
            /// The one EventLog that every LogEvent call writes through.
            /// </summary>
            private static readonly EventLogSingleton instance = new EventLogSingleton();

            private EventLogSingleton()
            { }

            /// <summary>
            /// An explicit static constructor makes the runtime initialise the instance at first
            /// use of the type rather than at an earlier point.
            /// </summary>
            static EventLogSingleton()
            { }
        }

        private sealed class MyLogging
        {
            internal static ILogger Log
            {
                get
                {
                    // Returns this library's logger for the fixed category below, used to report
                    // registration and write failures.
                    return LogSingleton.Instance[Category];
                }
            }

            internal const string Category = "CustomEventLogger";
        }
    }
}
#pragma warning restore 1591
