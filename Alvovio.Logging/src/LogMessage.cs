/*
 * Builds one log record and records where it came from. Each constructor captures a stack trace,
 * picks the first frame outside this assembly, records app name, process, thread and the logger's
 * current indent level, and then formats the text; the exception constructor takes the trace from
 * the exception instead. The static New entry point looks up an ILogMessageFactory in a shared,
 * locked registry by the runtime type of the first argument, and otherwise uses that argument's
 * text. Factories must be registered through RegisterMessageFactory before New can route to them.
 * Location properties read the chosen frame when asked, and ToString lays the fields out in
 * fixed-width columns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Alvovio.Logging
{
    public class LogMessage : ILogMessage
    {
        string _AppName = "";
        string _AssemblyName = "";
        private bool _ownsAttachment = false;
        private string _attachment = string.Empty;
        /// <summary>
        /// Identity of the logging assembly itself, used by Init to skip frames that belong to it;
        /// frames without file info are compared by Location instead of full name.
        /// </summary>
        private static string thisAssemblyName = Assembly.GetExecutingAssembly().FullName;
        private static string thisAssemblyLocation = Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// The frame the record is attributed to; every location property reads it. The
        /// constructors swallow exceptions, so it stays null if capture fails before Init assigns
        /// it.
        /// </summary>
        private StackFrame _Frame;
        string _Message = "";
        /// <summary>
        /// Keyed by each factory's KeyType and shared by all threads, so every read and write locks
        /// it.
        /// </summary>
        private static Dictionary<Type, ILogMessageFactory> _Factories = new Dictionary<Type, ILogMessageFactory>();
        private int _ProcessID;
        private ILogMessageCategory _Category;
        private LogMessageLevels _MessageType;
        private int _ManagedThreadId;
        string _ThreadName = "";
        int _IndentLevel;
        DateTime _Time = DateTime.Now;

        /// <summary>
        /// An exact type match wins. Otherwise an Exception subclass falls back to the factory
        /// registered for Exception itself, with no search of intermediate base types. For example,
        /// an ArgumentNullException with only an Exception factory registered gets that factory.
        /// Returns null when nothing matches.
        /// </summary>
        static ILogMessageFactory GetMessageFactory(Type msgType)
        {
            ILogMessageFactory factory = null;
            lock (_Factories)
            {
                if (!_Factories.TryGetValue(msgType, out factory))
                {
                    if (msgType.IsSubclassOf(typeof(Exception)))
                        _Factories.TryGetValue(typeof(Exception), out factory);
                }
            }
            return factory;
        }
        public static void RegisterMessageFactory(ILogMessageFactory factory)
        {
            lock (_Factories)
            {
                // Indexer assignment, so registering a second factory for the same KeyType
                // replaces the first.
                _Factories[factory.KeyType] = factory;
            }
        }
        public static ILogMessage New(LogMessageLevels type, ILogMessageCategory category, params object[] args)
        {
            if (args.GetLength(0) == 0)
                return new LogMessage(type, category);

            // A null first argument is replaced in the args array by an ArgumentNullException, so
            // it is routed to the exception factory, which receives that substitute object.
            var factory = GetMessageFactory(args[0] != null ? args[0].GetType() : GetMessageType(args));
            if (factory != null)
            {
                return factory.New(type, category, args);
            }

            // With no factory, the first argument's ToString becomes the text verbatim and the
            // other arguments are dropped; because the argument array is empty, FormatToString
            // does not format, so "{0}" stays literal.
            return new LogMessage(type, category, args[0].ToString(), new object[] { });

        }
        /// <summary>
        /// Writes into args[0] as a side effect, which New relies on.
        /// </summary>
        private static Type GetMessageType(object[] args)
        {
            args[0] = new ArgumentNullException("exception", "Logging: Null exception object passed to logger !!!");
            return args[0].GetType();
        }

        public static ILogMessage NewAttachmentMessage(LogMessageLevels type, ILogMessageCategory category, string attachment, bool takePossession)
        {
            // The text stays empty; this class only stores the attachment name and ownership flag
            // for whatever consumes them.
            return new LogMessage(type, category) { AttachmentName = attachment, TakeOwnershipOfAttachments = takePossession };
        }
        private void InitThreadName()
        {
            String threadName = Thread.CurrentThread.Name;
            // Thread.Name is null for unnamed threads; it is stored as an empty string instead.
            if (string.IsNullOrEmpty(threadName))
                _ThreadName = String.Empty;
            else
                _ThreadName = threadName;
        }

        private void Init(LogMessageLevels type, ILogMessageCategory category, StackTrace st)
        {
            _Message = "";
            _Category = category;
            _MessageType = type;
            // The default when every frame belongs to this assembly is frame 0, which for a fresh
            // trace is the constructor and for an exception trace is the throwing method.
            _Frame = st.GetFrame(0);
            // Walks outward and stops at the first frame whose method's ReflectedType lives in
            // another assembly, which is the caller of the logging API. Frames with file info
            // compare assembly full names, and frames without it compare assembly locations.
            for (int i = 0; i < st.FrameCount; i++)
            {
                StackFrame sf = st.GetFrame(i);

                if (sf.GetFileName() != null)
                {

                    if (sf.GetMethod().ReflectedType.Assembly.FullName != thisAssemblyName)
                    {
                        _Frame = sf;
                        break;
                    }
                }
                else
                {
                    if (sf.GetMethod().ReflectedType.Assembly.Location != thisAssemblyLocation)
                    {
                        _Frame = sf;
                        break;
                    }
                }
            }

            var process = Process.GetCurrentProcess();
            var entryAssembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null, for example when the process did not start from
            // managed code; the process name is used then.
            if (entryAssembly != null)
            {
                _AppName = entryAssembly.GetName().Name;
            }
            else
            {
                _AppName = process.ProcessName;
            }
            _ProcessID = process.Id;
            _ManagedThreadId = Thread.CurrentThread.ManagedThreadId;
            InitThreadName();
            // Snapshot of the shared indent at creation time, used by ToString; later Indent or
            // Outdent calls do not change an existing message.
            _IndentLevel = LogSingleton.Instance.IndentLevel;
        }

        private void Init(LogMessageLevels type, ILogMessageCategory category, StackTrace st, string format, params object[] args)
        {
            Init(type, category, st);
            // A null or empty format leaves the message empty, as set by the first Init.
            if (format != null && format.Length > 0)
            {
                _Message = FormatToString(format, args);
            }
        }

        public LogMessage(LogMessageLevels type, ILogMessageCategory category)
        {
            // Any failure during capture is swallowed so the constructor does not throw into the
            // caller; fields not yet assigned keep their defaults.
            try
            {
                var st = new StackTrace(true);
                Init(type, category, st);
            }
            catch (Exception)
            {
            }
        }
        public LogMessage(LogMessageLevels type, ILogMessageCategory category, string format, params object[] args)
        {
            try
            {
                var st = new StackTrace(true);
                Init(type, category, st, format, args);
            }
            catch (Exception)
            {
            }
        }
        public LogMessage(LogMessageLevels type, ILogMessageCategory category, Exception e, string format, params object[] args)
        {
            try
            {
                // Reflection wraps the real error in TargetInvocationException, so unwrapping
                // reports the inner error. For example, a TargetInvocationException wrapping an
                // IOException leaves e as the IOException.
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }

                // Uses the trace of the innermost exception, so the record points at where the
                // error was first thrown.
                var st = new StackTrace(e.GetBaseException(), true);
                // An exception that was never thrown has no frames, so the current call stack is
                // used instead.
                if (st.GetFrame(0) == null)
                {
                    st = new StackTrace(true);
                }

                Init(type, category, st);

                var messageBuilder = new StringBuilder();
                if (format != null && format.Length > 0)
                {
                    // Example: format "load {0}" with args {5} gives "load 5 : " followed by the
                    // full exception text. Text given without arguments is kept as it is.
                    messageBuilder.Append(FormatToString(format, args));
                    messageBuilder.Append(" : ");
                }
                // Appends e.ToString(), which gives the type, message and stack trace of the
                // unwrapped exception.
                messageBuilder.Append(e);

                _Message = messageBuilder.ToString();
            }
            catch (Exception)
            {
            }
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // Three spaces per indent level; for example, level 2 gives six spaces, which {2}{1}
            // places before the message.
            str.Append(' ', IndentLevel * 3);
            // The columns are: local time to milliseconds, app name padded to 20, thread name
            // cropped and padded to 20, and level padded to 11. Then come the indented message,
            // and after tabs assembly:type-method and file:line.
            return string.Format("{0:MM'/'dd'/'yyyy' 'HH':'mm':'ss.fff} {3,-20} {4,-20} {5,-11} {2}{1}\t{6}:{7}-{8}\t{9}:{10}",
                            Time, Message, str.ToString(),
                            AppName,
                            LogFieldRenderers.CropString(ThreadName, 20),
                            MessageType,
                            AssemblyName,
                            TypeName,
                            MethodName,
                            FileName,
                            LineNumber);
        }

        public string AppName
        {
            get { return _AppName; }
            set { _AppName = value; }
        }

        public int ProcessID
        {
            get { return _ProcessID; }
            set { _ProcessID = value; }
        }

        public string AssemblyName
        {
            get
            {
                // Short name of the assembly that declares the frame's method.
                return _Frame.GetMethod().DeclaringType.Assembly.GetName().Name;
            }
            set { _AssemblyName = value; }
        }

        public string FileName
        {
            // Null when the frame has no debug symbols; LineNumber is then 0.
            get { return _Frame.GetFileName(); }
        }

        public string HostName
        {
            // Read from the environment on every call rather than captured with the record.
            get { return Environment.MachineName; }
        }

        public int LineNumber
        {
            get { return _Frame.GetFileLineNumber(); }
        }

        public ILogMessageCategory Category
        {
            get { return _Category; }
            set { _Category = value; }
        }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        public string MethodName
        {
            get
            {
                return _Frame.GetMethod().Name;
            }
        }

        public string RunningType
        {
            get { return _Frame.GetMethod().ReflectedType.FullName; }
        }

        public LogMessageLevels MessageType
        {
            get { return _MessageType; }
            set { _MessageType = value; }
        }

        public string ThreadName
        {
            get { return _ThreadName; }
            set { _ThreadName = value; }
        }

        public int ManagedThreadId
        {
            get { return _ManagedThreadId; }
            set { _ManagedThreadId = value; }
        }


        public DateTime Time
        {
            get { return _Time; }
            set { _Time = value; }
        }

        public String TypeName
        {
            get
            {
                return _Frame.GetMethod().DeclaringType.FullName;
            }
        }

        public String UserName
        {
            get { return Environment.UserName; }
        }

        public int IndentLevel
        {
            get { return _IndentLevel; }
            set { _IndentLevel = value; }
        }

        public string AttachmentName
        {
            get { return _attachment; }
            set { _attachment = value; }
        }

        public bool TakeOwnershipOfAttachments
        {
            get
            {
                return _ownsAttachment;
            }
            set
            {
                _ownsAttachment = value;
            }
        }

        /// <summary>
        /// Formats only when arguments are present. For example, ("{0} rows", 3) gives "3 rows",
        /// and ("{0} rows") with no arguments returns the text unchanged. ("{1}", "a") throws
        /// FormatException, which is caught and returned as "Logger - format [{1}] exception [...]"
        /// so a bad pattern does not throw.
        /// </summary>
        internal static string FormatToString(string format, params object[] args)
        {
            string message;
            try
            {
                message = (args != null && args.Length > 0) ? string.Format(format, args) : format;
            }
            catch (Exception formatEx)
            {
                message = string.Format("Logger - format [{0}] exception [{1}]", format, formatEx.Message);
            }
            return message;
        }
    }
}
