#define TRACE
using System;
using System.IO;
using System.Text;
using System.Timers;
using System.Threading;
using Alvovio.Logging.Utility;
using System.Diagnostics;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using Alvovio.Core.Settings;

namespace Alvovio.Logging
{
	#region LogDelegateWrapper
	/// <summary>
	/// LogDelegateWrapper
	/// Base on the ILogWriter add/remove _LogWriter.Instance_OnMessage
	/// Used to add/remove all LogWriter OnMessage delegate for event IDispose
	/// </summary>
	/// 
	public class LogDelegateWrapper : IDisposable
	{
		/// <summary>
		/// Create warping instance of LogDelegateWrapper
		/// </summary>
		/// <param name="LogWriter">LogWriter</param>
		/// 
		public LogDelegateWrapper(ILogWriter LogWriter)
		{
			_LogWriter = LogWriter;
			if (_LogWriter != null) {
				LogSingleton.Instance.OnLogWriteEvent += new OnLogWriteHandler(_LogWriter.Instance_OnMessage);
			}
		}

		/// <summary>
		/// Get the LogWriter
		/// </summary>
		public ILogWriter LogWriter
		{
			get { return _LogWriter; }
		}
		/// <summary>
		/// IDisposable interface
		/// </summary>
		public void Dispose()
		{
			if (_LogWriter != null) {
				// Removing works because delegates compare equal when they have the same target
				// and method. A fresh delegate therefore matches the one added in the constructor.
				LogSingleton.Instance.OnLogWriteEvent -= new OnLogWriteHandler(_LogWriter.Instance_OnMessage);
				IDisposable DP = _LogWriter as IDisposable;
				if (DP != null) {
					DP.Dispose();
					DP = null;
				}
				// Clearing the field makes a second Dispose a no-op, so the handler is never
				// removed twice and the writer is never disposed twice.
				_LogWriter = null;
			}
		}
		/// <summary>
		/// LogWriter
		/// </summary>
		protected ILogWriter _LogWriter;
	}
	#endregion
	#region LogWriterImpl : Implement the basic ILogWriter functionalities
	/// <summary>
	/// LogWriterImpl : Implement the basic ILogWriter functionalities
	/// </summary>
	public abstract class LogWriterImpl : ILogWriter
	{
		/// <summary>
		/// Configuration key for the severity of the log
		/// </summary>
		protected const string CFG_SEVERITY = "Severity";

		/// <summary>
		/// Write a log message
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="ea">Log message</param>
		public abstract void Instance_OnMessage(object sender, ILogMessage ea);

		/// <summary>
		/// Severity levels
		/// </summary>
		public LogMessageLevels Severity
		{
			get { return (LogMessageLevels)_Severity; }
			// The threshold is stored as an int so Interlocked can swap it. Writers compare
			// (int)MessageType directly against this field.
			set { System.Threading.Interlocked.Exchange(ref _Severity, (int)value); }
		}
		/// <summary>
		/// Severity threshold
		/// </summary>
		protected int _Severity;


		/// <summary>
		/// Virtual functions schema changing
		/// </summary>
		public virtual string[] Fields
		{
			get
			{
				return null;
			}
			set
			{
				// NOOP
			}
		}
		/// <summary>
		/// Setup the logWriter log configuration 
		/// </summary>
		/// <param name="logConfiguration">logConfiguration</param>
		public virtual void SetupLogConfiguration(ILogConfiguration logConfiguration)
		{
			SetupLogSeverity(logConfiguration, CFG_SEVERITY);

			DebugLog("Severity : {0}", Severity.ToString());

		}

		/// <summary>
		/// Get the Log key from a Log.<Logging.Class.Name>.key
		/// </summary>
		/// <param name="key">key</param>
		/// <returns></returns>
		protected string LogKey(string key)
		{
			StringBuilder result = new StringBuilder();
			result.Append("Log.");
			result.Append(this.GetType().Name);
			result.Append(".");
			if (!string.IsNullOrEmpty(key))
			{
				result.Append(key);
			}

			return result.ToString();
		}

		/// <summary>
		/// Setup the  log severity from key
		/// 
		/// </summary>
		/// <returns>true, severity setup in the log sucessfully</returns>
		protected virtual bool SetupLogSeverity(ILogConfiguration logConfiguration, string key)
		{
			// The key is built from the concrete writer's type name. Example: TraceLogger with
			// "Severity" reads "Log.TraceLogger.Severity".
			string value = logConfiguration[LogKey(key)];
			if (!string.IsNullOrEmpty(value))
			{
				try
				{
					// Parsing ignores case and accepts either enum names or numeric strings. On
					// failure the previous Severity is kept and false is returned.
					this.Severity = (LogMessageLevels)Enum.Parse(typeof(LogMessageLevels), value, true);
					return true;
				}
				catch (System.Exception)
				{
					DebugLog("Logging configuration key \"{0}\" contains a value (\"{1}\") that cannot be parsed.", LogKey(key), value);
				}
			}
			else
			{
				DebugLog("Logging configuration key \"{0}\" is empty (or does not exist).", LogKey(key));
			}
			return false;
		}

		/// <summary>
		/// Virtual function that gets called when a new Product version info is set for the Log
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="productVersionInfo">New Product version info string</param>
		public virtual void Instance_OnProductVersionInfoChange(object sender, string productVersionInfo)
		{
			// NOOP
		}

		//helper method to get the config key number value
		protected int GetConfigInt(ILogConfiguration logConfiguration, string key, int defaultValue)
		{
			string strNumber = logConfiguration[LogKey(key)];
			if (string.IsNullOrEmpty(strNumber))
			{
				return defaultValue;
			}
			try
			{
				// A value that does not parse logs a debug line and returns defaultValue instead
				// of throwing.
				return System.Int32.Parse(strNumber);
			}
			catch (System.Exception)
			{
				DebugLog("Logging configuration key \"{0}\" contains a value (\"{1}\") that cannot be parsed; The default value of \"{2}\" will be used.", LogKey(key), strNumber, defaultValue);
				return defaultValue;
			}
		}

		protected long GetConfigLong(ILogConfiguration logConfiguration, string key, long defaultValue)
		{
			string strNumber = logConfiguration[LogKey(key)];
			if (string.IsNullOrEmpty(strNumber))
			{
				return defaultValue;
			}
			try
			{
				return System.Int64.Parse(strNumber);
			}
			catch (System.Exception)
			{
				DebugLog("Logging configuration key \"{0}\" contains a value (\"{1}\") that cannot be parsed; The default value of \"{2}\" will be used.", LogKey(key), strNumber, defaultValue);
				return defaultValue;
			}
		}

		//helper method to get the config key string value
		protected string GetConfigString(ILogConfiguration logConfiguration, string key, string defaultValue)
		{
			string strValue = logConfiguration[LogKey(key)];
			if (string.IsNullOrEmpty(strValue))
			{
				return defaultValue;
			}
			return strValue;
		}

		protected void DebugLog(string format, params object[] args)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(DebugClassName);
				sb.Append(" - ");

				// With no args the format is written verbatim, so braces in it are not treated as
				// placeholders.
				if (args != null && args.Length > 0)
				{
					try
					{
						sb.AppendFormat(format, args);
					}
					catch (Exception ex)
					{
						// A format failure still produces a line that includes the raw format and
						// the exception, rather than losing the message.
						System.Diagnostics.Trace.WriteLine("DebugLog Exception: Formatting log debug string \"" + (string.IsNullOrEmpty(format) ? "<null>" : format) + "\"; " + ex.ToString());
                        sb.Append("DebugLog Format Exception: Format String = \"");
                        sb.Append(format);
                        sb.Append("\"; Exception = ");
                        sb.Append(ex.ToString());
                    }
				}
				else
				{
					sb.Append(format);
				}

				System.Diagnostics.Trace.WriteLine(sb.ToString());
			}
			catch (Exception ex)
			{
				// DebugLog must never throw into the caller. The inner fallback writes a fixed
				// string in case formatting the exception fails too.
				try
				{
					System.Diagnostics.Trace.WriteLine(string.Format("LogWriterImpl - Encountered exception while attempting to write debug message: {0}", ex));
				}
				catch (Exception)
				{
					System.Diagnostics.Trace.WriteLine("LogWriterImpl - Encountered exception while attempting to write debug message.");
				}
			}
		}

		protected object _debugLogCS = new object();
		protected string DebugClassName
		{
			get
			{
				// Double-checked lazy init. The worst case without the lock is only a repeated
				// name computation, and the lock avoids even that.
				if (_debugClassName == null)
				{
					lock (_debugLogCS)
					{
						if (_debugClassName == null)
						{
							try
							{
								_debugClassName = ClassLogger.ShortTypeName(this);
							}
							catch (Exception)
							{
								// A placeholder name is used if the short type name cannot be
								// computed, so later debug lines still carry a prefix.
								_debugClassName = "<unknown>";
							}
						}
					}
				}
				return _debugClassName;
			}
		}

		protected string _debugClassName;
	}
	#endregion
	/// <summary>
	/// Trace Logger  - Write to Trace device
	/// To use it, add the into the Log.Writers in Config file.
	/// Refer the schema at the log.config
	/// </summary>
	public class TraceLogger : LogWriterImpl
	{
		/// <summary>
		/// Trace Logger function
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="ea"></param>
		public override void Instance_OnMessage(object sender, ILogMessage ea)
		{
			// Messages at or above the threshold pass. A null message is ignored.
			if (ea != null && (int)ea.MessageType >= _Severity)
			{
				Trace.WriteLine(ea.Message, ea.AppName);
			}
		}
	}

	#region BooleanString
	/// <summary>
	/// BooleanString
	/// </summary>
	public class BooleanString
	{
		/// <summary>
		/// String to Boolean map
		/// </summary>
		static private System.Collections.Generic.Dictionary<string, bool> _BooleanValues;
		/// <summary>
		///  Static initialization of the String-to-Boolean mapping
		/// </summary>
		static BooleanString()
		{
			_BooleanValues = new System.Collections.Generic.Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
			_BooleanValues["true"] = true;
			_BooleanValues["false"] = false;
			_BooleanValues["yes"] = true;
			_BooleanValues["no"] = false;
			_BooleanValues["1"] = true;
			_BooleanValues["0"] = false;
		}

		/// <summary>
		/// Map a string value to a bool
		/// </summary>
		/// <param name="strBoolean"></param>
		/// <returns></returns>
		static public bool StringToBool(string strBoolean)
		{
			bool val = false;
			if (strBoolean != null && strBoolean.Length > 0)
			{
				// Lookup is case-insensitive. Unknown strings leave val false, so "maybe" maps to
				// false.
				_BooleanValues.TryGetValue(strBoolean, out val);
			}
			return val;
		}

		/// <summary>
		/// StringValue  cache allowed to set the value
		/// </summary>
		private string _StringValue = "False";

		/// <summary>
		/// BooleanString constructor
		/// </summary>
		public BooleanString() { }
		/// <summary>
		/// Create from string value
		/// </summary>
		/// <param name="stringValue"></param>
		public BooleanString(string stringValue)
		{
			_StringValue = stringValue;
		}
		/// <summary>
		/// Create from bool value
		/// </summary>
		/// <param name="boolValue"></param>
		public BooleanString(bool boolValue)
		{
			this.BooleanValue = boolValue;
		}
		/// <summary>
		/// Get or setup the String Value
		/// </summary>
		public string StringValue
		{
			get
			{
				return _StringValue;
			}
			set
			{
				_StringValue = value;
			}
		}
		/// <summary>
		/// Get or setup BooleanValue which reflected in the m_StrgingValue
		/// </summary>
		public bool BooleanValue
		{
			get
			{
				return StringToBool(this.StringValue);
			}
			set
			{
				// bool.ToString yields "True" or "False", which the case-insensitive map reads
				// back correctly.
				_StringValue = value.ToString();
			}
		}
		/// <summary>
		/// Implicit conversion to string
		/// </summary>
		/// <param name="bs"></param>
		/// <returns></returns>
		public static implicit operator string(BooleanString bs)
		{
			// A null BooleanString throws here instead of converting to null.
			return bs.StringValue;
		}
		/// <summary>
		/// Implicit conversion to bool
		/// </summary>
		/// <param name="bs"></param>
		/// <returns></returns>
		public static implicit operator bool(BooleanString bs)
		{
			return bs.BooleanValue;
		}
	}

	#endregion
	#region LoggerImpl base helper for implemenation of ICategoryLogger/ILogger
	/// <summary>
	/// Base Helper for implementing ICategoryLogger a.k.a ILogger(ICategoryLogger as of Compliance Log logging behavior)
	/// </summary>
	public abstract class LoggerImpl : ICategoryLogger, ILogger
	{
		/// <summary>
		/// Push the Category into LogMessageCategoryStack
		/// </summary>
		public void Push()
		{
			LogMessageCategoryStack.Instance.Push(Category);
		}
		/// <summary>
		/// Pop  the Category out of the LogMessageCategoryStack
		/// </summary>
		public void Pop()
		{
			LogMessageCategoryStack.Instance.Pop();
		}

		/// <summary>
		/// Implementation of ILogger interface
		/// </summary>
		public abstract ILogMessageCategory Category { get; set; }
		/// <summary>
		/// Virtual function for ILogger
		/// </summary>
		public virtual bool IsEnabled(LogMessageLevels logLevel)
		{
			return LogSingleton.Instance.IsEnabled(this, logLevel);
		}
		/// <summary>
		/// Post Critical information msgs
		/// </summary>
		/// <param name="e"></param>
		/// <param name="args"></param>
		public void Critical(System.Exception e, params object[] args)
		{
			LogMessageLevels msgLevel = LogMessageLevels.Critical;
			if (IsEnabled(msgLevel))
			{
				LogSingleton.Instance.Write(Category, msgLevel, e, args);
			}
		}
		/// <summary>
		/// Post critical error messages
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public void Critical(string format, params object[] args)
		{
			LogMessageLevels msgLevel = LogMessageLevels.Critical;
			if (IsEnabled(msgLevel))
			{
				LogSingleton.Instance.Write(Category, msgLevel, format, args);
			}
		}
		/// <summary>
		/// Post Error information msgs
		/// </summary>
		/// <param name="e"></param>
		/// <param name="args"></param>
		public void Error(System.Exception e, params object[] args)
		{
			LogMessageLevels msgLevel = LogMessageLevels.Error;
			if (IsEnabled(msgLevel))
			{
				LogSingleton.Instance.Write(Category, msgLevel, e, args);
			}
		}
		/// <summary>
		/// Post Error messages
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public void Error(string format, params object[] args)
		{
			LogMessageLevels msgLevel = LogMessageLevels.Error;
			if (IsEnabled(msgLevel))
			{
				LogSingleton.Instance.Write(Category, msgLevel, format, args);
			}
		}

		/// <summary>
		/// Post Info messages
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public void Message(string format, params object[] args)
		{
			LogMessageLevels msgLevel = LogMessageLevels.Information;
			if (IsEnabled(msgLevel))
			{
				LogSingleton.Instance.Write(Category, msgLevel, format, args);
			}
		}
		/// <summary>
		/// Post the attachment in the file to the attachment msg queue
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="takePossession"></param>
		public void Attach(string fileName, bool takePossession)
		{
			LogMessageLevels msgLevel = LogMessageLevels.Verbose;
			if (IsEnabled(msgLevel))
			{
				// The attachment is only written when Verbose is enabled. A follow-up Verbose line
				// records just the file name, not the full path.
				LogSingleton.Instance.WriteAttachment(Category, msgLevel, fileName, takePossession);
				Verbose("Attachment written: {0}", Path.GetFileName(fileName));
			}
		}
		/// <summary>
		/// Post Verbose message
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public void Verbose(string format, params object[] args)
		{
			LogMessageLevels msgLevel = LogMessageLevels.Verbose;
			if (IsEnabled(msgLevel))
			{
				LogSingleton.Instance.Write(Category, msgLevel, format, args);
			}
		}
		/// <summary>
		/// Post Warning information messages
		/// </summary>
		/// <param name="e"></param>
		/// <param name="args"></param>
		public void Warning(System.Exception e, params object[] args)
		{
			LogMessageLevels msgLevel = LogMessageLevels.Warning;
			if (IsEnabled(msgLevel))
			{
				LogSingleton.Instance.Write(Category, msgLevel, e, args);
			}
		}
		/// <summary>
		/// Post Warning messages
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public void Warning(string format, params object[] args)
		{
			LogMessageLevels msgLevel = LogMessageLevels.Warning;
			if (IsEnabled(msgLevel))
			{
				LogSingleton.Instance.Write(Category, msgLevel, format, args);
			}
		}
		/// <summary>
		/// Indent the Log output indentation
		/// </summary>
		public void Indent()
		{
			// Indentation is gated on Enabled rather than on a level, so a disabled logger leaves
			// the shared indent untouched.
			if (this.Enabled)
			{
				LogSingleton.Instance.Indent();
			}
		}
		/// <summary>
		/// Outdent the log output indentation level
		/// </summary>
		public void Outdent()
		{
			if (this.Enabled)
			{
				LogSingleton.Instance.Outdent();
			}
		}
		/// <summary>
		/// Standard assert system
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="messageFormat"></param>
		/// <param name="args"></param>
		public void Assert(bool condition, string messageFormat, params object[] args)
		{
			if (!condition)
			{
				// The failure is logged as an Error before being thrown, so it is recorded even if
				// the caller swallows it.
				Exception e = new ApplicationException(LogMessage.FormatToString(messageFormat, args));
				this.Error(e);
				throw e;
			}
		}
		/// <summary>
		/// Write to Log output
		/// </summary>
		/// <param name="logLevel">Log level to be posted</param>
		/// <param name="format">Log format string</param>
		/// <param name="args">Log Args</param>
		public void Write(LogMessageLevels logLevel, string format, params object[] args)
		{
			if (IsEnabled(logLevel))
			{
				LogSingleton.Instance.Write(Category, logLevel, format, args);
			}
		}
		/// <summary>
		/// Enabled or not Enabled
		/// </summary>
		public abstract bool Enabled { get; set; }
	}
	#endregion
	#region NoCategoryLogger
	/// <summary>
	/// NoCategoryLogger - turn off the logging at any level 
	/// </summary>
	public class NoCategoryLogger : LoggerImpl
	{
		/// <summary>
		/// Implementation of LoggerImpl 's function
		/// </summary>
		public override ILogMessageCategory Category
		{
			get
			{
				// A new category object is returned on every read, so Push and Pop never share a
				// category instance.
				return LogMessageCategory.New();
			}
			set { }
		}
		/// <summary>
		/// Implementation of LoggerImpl 's function
		/// </summary>
		public override bool Enabled
		{
			get
			{
				return LogSingleton.Instance.Enabled;
			}
			set
			{
				LogSingleton.Instance.Enabled = value;
			}
		}
	}

	#endregion


	/// <summary>
	/// CategoryLogger is the Category specific logging utility.
	/// CategoryLoggers are created with a Category name.  Category
	/// names are case sensitive strings where "." separates levels of the Category 
	/// tree.  So, creating a CategoryLogger to "Category.SubCategory" bears one level of
	/// NEST to the "Category" CategoryLogger.  Category loggers can then be enabled or 
	/// disabled (e.g. lg.Enabled = false) making it easy to turn on and off debugging to specific
	/// areas of the app (e.g based on configuration settings).
	/// CategoryLogger provides a constant collecion of logging functions that lets
	/// you write your messages based on a set of standard "log levels" or severities.
	/// For example, you can write a message with the function call lg.Error("Error exe 
	/// setting the filter at t = {0}", time);, this will write a
	/// message with severity of LogMessageLevels.Error through LogSingleton.Instance.Write()
	/// </summary>
	public class CategoryLogger : LoggerImpl
	{
		#region ICategoryLogger Implementation
		/// <summary>
		/// Initializes a new instance of the CategoryLogger class
		/// </summary>
		public CategoryLogger() : this(LogMessageCategory.New())
		{
		}
		/// <summary>
		/// Initializes a new instance of the CategoryLogger class with
		/// a specified Category name.
		/// </summary>
		/// <param name="category">The Category</param>
		public CategoryLogger(string category) : this(new LogMessageCategory(category))
		{
		}
		/// <summary>
		/// Initializes a new instance of the CategoryLogger class with a category
		/// </summary>
		/// <param name="category">The category reference</param>
		public CategoryLogger(ILogMessageCategory category)
		{
			_Category = category;
			// The enabled flag is a snapshot taken at construction. It changes later only through
			// UpdateEnabled, SetEnabled or the Category setter.
			SetEnabled(category.Name);
		}

		/// <summary>
		/// Updates the enabled status of this instance
		/// </summary>
		internal void UpdateEnabled()
		{
			SetEnabled(_Category.Name);
		}

		/// <summary>
		/// Update the enable status of this instance given an explicit
		/// category name
		/// </summary>
		/// <param name="CategoryName">Current category of the instance</param>
		internal void SetEnabled(string CategoryName)
		{
			SetEnabled(LogSingleton.Instance.IsCategoryEnabled(CategoryName));
		}
		/// <summary>
		/// Given an explicit state of enabled, this function
		/// applies the state to the current instance
		/// </summary>
		/// <param name="val">True/false to enable or disable logging</param>
		internal void SetEnabled(bool val)
		{
			System.Threading.Interlocked.Exchange(ref _Enabled, val ? 1 : 0);
		}

		/// <summary>
		/// Assigns a new category to this instance
		/// </summary>
		public override ILogMessageCategory Category
		{
			get { return _Category; }
			set
			{
				_Category = value;
				// Reassigning the category re-evaluates enabled state against the new name.
				SetEnabled(value.Name);
			}
		}

		public override bool Enabled
		{
			get { return (_Enabled != 0) ? true : false; }
			set
			{ //this is work around to make the global for the category logger
				// This sets the global switch, not a per-category one, and then refreshes only
				// this instance. Other cached loggers keep their old flag until updated.
				LogSingleton.Instance.Enabled = value;
				UpdateEnabled();
			}
		}
		/// <summary>
		/// Current categroy name of the logger
		/// </summary>
		private ILogMessageCategory _Category;
		/// <summary>
		/// Enabled or not Enabled
		/// </summary>
		private int _Enabled = 0;
		#endregion
	}
	/// <summary>
	/// CategoryLoggerCollection - CategoryLogger instance collection
	/// </summary>
	public class CategoryLoggerCollection
	{
		/// <summary>
		/// Create CategoryLoggerCollection instance
		/// </summary>
		public CategoryLoggerCollection()
		{
		}
		/// <summary>
		/// CategoryLoggergKey-Value map
		/// </summary>
		private Dictionary<string, CategoryLogger> _CategoryLoggers
			= new Dictionary<string, CategoryLogger>();

		/// <summary>
		/// Add <key, CategoryLogger> to the CategoryLoggerCollection
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Add(string key, CategoryLogger value)
		{
			lock (_CategoryLoggers)
			{
				// Dictionary.Add throws on a duplicate key. The indexer setter below overwrites
				// instead.
				_CategoryLoggers.Add(key, value);
			}
		}
		/// <summary>
		/// THe collection contains key or not
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool ContainsKey(string key)
		{
			lock (_CategoryLoggers)
			{
                return _CategoryLoggers.ContainsKey(key);
			}
		}
		/// <summary>
		/// Get the value if key exist in the collection, other out is null
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool TryGetValue(string key, out CategoryLogger value)
		{
			lock (_CategoryLoggers)
			{
				return _CategoryLoggers.TryGetValue(key, out value);
			}
		}
		/// <summary>
		/// Indexer to get the CategoryLogger from the cache
		/// </summary>
		public CategoryLogger this[string key]
		{
			get
			{
				CategoryLogger value = null;
				lock (_CategoryLoggers)
				{
					// Get-or-create happens under one lock, so concurrent readers of the same key
					// share a single CategoryLogger.
					if (!_CategoryLoggers.TryGetValue(key, out value))
					{
						value = new CategoryLogger(key);
						_CategoryLoggers[key] = value;
					}
				}
				return value;
			}
			set
			{
				lock (_CategoryLoggers)
				{
					_CategoryLoggers[key] = value;
				}
			}
		}

		/// <summary>
		/// Keys in the destionary
		/// </summary>
		/// <returns></returns>
		public string[] Keys()
		{
			string[] keys;
			lock (_CategoryLoggers)
			{
				Dictionary<string, CategoryLogger>.KeyCollection col
					= _CategoryLoggers.Keys;
				keys = new string[col.Count];
				// A copy is returned so callers can enumerate without holding the lock while other
				// threads modify the map.
				col.CopyTo(keys, 0);
			}
			return keys;
		}

		/// <summary>
		/// Get all hte CategoryLoggers from teh dictionary
		/// </summary>
		/// <returns></returns>
		public CategoryLogger[] CategoryLoggers()
		{
			CategoryLogger[] loggers;
			lock (_CategoryLoggers)
			{
				Dictionary<string, CategoryLogger>.ValueCollection col
					= _CategoryLoggers.Values;
				loggers = new CategoryLogger[col.Count];
				col.CopyTo(loggers, 0);
			}
			return loggers;
		}

		public void Add(KeyValuePair<string, CategoryLogger> item)
		{
			lock (_CategoryLoggers)
			{
				_CategoryLoggers.Add(item.Key, item.Value);
			}
		}

		public void Clear()
		{
			lock (_CategoryLoggers)
			{
				_CategoryLoggers.Clear();
			}
		}

		public bool Contains(KeyValuePair<string, CategoryLogger> item)
		{
			lock (_CategoryLoggers)
			{
				// Only the key is compared; the logger in item is ignored.
				return _CategoryLoggers.ContainsKey(item.Key);
			}
		}

		public int Count
		{
			get
			{
				lock (_CategoryLoggers)
				{
					return _CategoryLoggers.Count;
				}
			}
		}

		public bool Remove(string key)
		{
			lock (_CategoryLoggers)
			{
				return _CategoryLoggers.Remove(key);
			}
		}

		public bool Remove(KeyValuePair<string, CategoryLogger> item)
		{
			lock (_CategoryLoggers)
			{
				// Removes by key, even if the stored logger differs from item.Value.
				return _CategoryLoggers.Remove(item.Key);
			}
		}
	}


	/// <summary>
	/// Console Logger - Write to console device
	/// To use it, add the into the Log.Writers in Config file.
	/// Refer the schema at the log.config
	/// </summary>
	public class ConsoleLogger : FieldLogWriter, IDisposable
	{
		/// <summary>
		/// Console Logger constructor
		/// </summary>
		public ConsoleLogger()
		{
			// Field order here is the column order RenderMessage uses for each console line.
			_Fields.AddRange(new string[]{
												"DateTime",
												"AppName",
												"ThreadName",
												"MessageType",
												"Category",
												"Indent",
												"Message"});

		}

		#region FieldWriter Implementation
		/// <summary>
		/// Output message to Screen
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="ea">Message log</param>
		public override void Instance_OnMessage(object sender, ILogMessage ea)
		{
			if (ea != null && (int)ea.MessageType >= _Severity)
			{
				Console.WriteLine(RenderMessage(ea));
			}
		}

		public void Dispose()
		{
			
			Console.WriteLine("Console logger stopped");
		}

		#endregion
	}
	#region ExceptionLogMessageFactory: Special Log Factory for Expcetion Message
	/// <summary>
	/// ExceptionLogMessageFactory 
	/// </summary>
	public class ExceptionLogMessageFactory : ILogMessageFactory
	{
		/// <summary>
		/// Create ExceptionLogMessageFactory instance
		/// </summary>
		public ExceptionLogMessageFactory() { }

		/// <summary>
		/// Return the KeyType for the factory instance
		/// </summary>
		public Type KeyType
		{
			get
			{
				return typeof(Exception);
			}
		}
		/// <summary>
		/// Create LogMessage instance specialzed to Exception type
		/// </summary>
		/// <param name="type">LogMessageLevels type</param>
		/// <param name="category">Log Categroy</param>
		/// <param name="args">LogMessage Args</param>
		/// <returns>A log Message</returns>
		public ILogMessage New(LogMessageLevels type, ILogMessageCategory category, params object[] args)
		{
			LogMessage logMessage = null;
			// With no args there is no exception to attach, so a bare message is built.
			if (args.Length == 0)
			{
				logMessage = new LogMessage(type, category);
			}
			else
			{
				if (args.Length > 1)
				{
					// Handles a params array forwarded as a single object[] in args[1]. Its first
					// element is taken as the format and the rest as the format arguments.
					object[] otherArgs = args[1] as object[];
					if (otherArgs != null && otherArgs.Length > 0)
					{
						ArrayList argList = new ArrayList(otherArgs);
						argList.RemoveAt(0);
						logMessage = new LogMessage(type, category, args[0] as Exception, otherArgs[0] as string, argList.ToArray());
					}
					else if (args[1] is string)
					{
						// Here args lays out as exception, format, args..., so the first two
						// entries are dropped to leave only the format arguments.
						ArrayList argList = new ArrayList(args);
						argList.RemoveRange(0, 2);
						logMessage = new LogMessage(type, category, args[0] as Exception, args[1] as string, argList.ToArray());
					}
				}
				// Falls back to an exception-only message when no usable format was found: only
				// one arg, an empty nested array, or a non-string second arg.
				if (logMessage == null)
				{
					logMessage = new LogMessage(type, category, args[0] as Exception, null);
				}
			}

			return logMessage;
		}
	}
	#endregion
	#region LogFieldRenderers
	/// <summary>
	/// Common Log field Renderer mapping
	/// </summary>
	public class LogFieldRenderers
	{
		/// <summary>
		/// Render for a given field name
		///  usage e.g 
		/// <code>
		/// 	LogFieldRenderers.MessageFieldRendererDelegate rendererDelegate 
		/// 		= LogFieldRenderers.Field("AppName");
		/// 	string appName = rendererDelegate(message);
		/// </code>
		/// </summary>
		/// <param name="name">Field name</param>
		/// <returns></returns>
		public static MessageFieldRendererDelegate Field(string name)
		{
			return _Renderers[name];
		}

		/// <summary>
		/// Get field delegate by name, if not exist return null
		/// </summary>
		/// <param name="name">Field name</param>
		/// <param name="rendererDelegate">MessageFieldRendererDelegate</param>
		/// <returns></returns>
		public static bool TryGetField(string name, out MessageFieldRendererDelegate rendererDelegate)
		{
			return _Renderers.TryGetValue(name, out rendererDelegate);
		}

		/// <summary>
		/// Crop the string in input Str
		/// </summary>
		/// <param name="str">Input string</param>
		/// <param name="width">Crop width</param>
		/// <returns></returns>
		static public string CropString(string str, int width)
		{
			if (str != null)
			{
				if (width >= 0 && str.Length > width)
				{
					// Below 9 characters there is too little room for head, marker and tail, so
					// plain truncation is used instead.
					if (str.Length >= 9 && width >= 9)
					{
						// The width is split between a head and a tail, keeping room for the "..."
						// marker. Example: width 20 gives a head of 9, "..." and a tail of 8,
						// which is 20 characters in all.
						int spaceLen = width / 2;
						int secondLen = width - spaceLen;
						spaceLen -= 1;
						secondLen -= 2;
						StringBuilder sb = new StringBuilder();
						sb.Append(str.Substring(0, spaceLen));
						sb.Append("...");
						sb.Append(str.Substring(str.Length - secondLen, secondLen));
						return sb.ToString();
					}
					else
					{
						return str.Substring(0, width);
					}
				}
				return str;
			}
			return "";
		}

		/// <summary>
		/// Get the last width of chars
		/// </summary>
		/// <param name="str">Input string</param>
		/// <param name="width">The widht to get</param>
		/// <returns></returns>
		static public string EndString(string str, int width)
		{
			if (str != null)
			{
				if (width >= 0 && str.Length > width)
				{
					if (str.Length >= 9 && width >= 9)
					{
						// Keeps the tail of the string behind a "..." prefix, so the output is
						// exactly width characters. Example: width 50 keeps the last 47
						// characters.
						int secondLen = width - 3;
						StringBuilder sb = new StringBuilder();
						sb.Append("...");
						sb.Append(str.Substring(str.Length - secondLen, secondLen));
						return sb.ToString();
					}
					else
					{
						// Short widths fall back to the head of the string rather than its tail.
						return str.Substring(0, width);
					}
				}
				return str;
			}
			return "";
		}

		/// <summary>
		/// MessageFieldRendererDelegate for rendering the common Message Fields
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public delegate string MessageFieldRendererDelegate(ILogMessage message);
		/// <summary>
		/// Standard #define format for yyyy'-'MM'-'dd HH':'mm':'ss'.'fff
		/// </summary>
		const string TS_FORMAT = @"yyyy'-'MM'-'dd HH':'mm':'ss'.'fff";

		/// <summary>
		/// Static initialization for the Renderers mapping
		/// </summary>
		static LogFieldRenderers()
		{
			// Field names are matched case-insensitively. Field throws KeyNotFoundException for
			// unknown names, while TryGetField returns false.
			_Renderers = new Dictionary<string, MessageFieldRendererDelegate>(StringComparer.InvariantCultureIgnoreCase);
			//
			// Default field renderer: Message.ToString()
			//
			_Renderers["Default"] = delegate (ILogMessage message)
			{
				try
				{
					return message.ToString();
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// DateTime field renderer: LogMessage.Time.ToString(@"yyyy'-'MM'-'dd HH':'mm':'ss'.'fff")
			//
			_Renderers["DateTime"] = delegate (ILogMessage message)
			{
				try
				{
					DateTime dateTime = message.Time;
					return dateTime.ToString(TS_FORMAT);
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};

            //
            // DateTime_UTC field renderer: LogMessage.Time.ToUniversalTime().ToString(@"yyyy'-'MM'-'dd HH':'mm':'ss'.'fff")
            //
            _Renderers["DateTime_UTC"] = delegate (ILogMessage message)
            {
                try
                {
                    // Kind Unspecified is treated as local time by ToUniversalTime.
                    return message.Time.ToUniversalTime().ToString(TS_FORMAT);
                }
                catch (Exception ex)
                {
                    return ReportException(ex);
                }
            };

            //
			// AppName field renderer: "AppName:ProcessID"
			//
			_Renderers["AppName"] = delegate (ILogMessage message)
			{
				try
				{
					// Example: app "svc" with pid 42 renders "svc:42" padded to 20 columns plus a
					// space. Longer values are cropped to 20.
					return string.Format("{0,-20} ", CropString(string.Format("{0}:{1}", message.AppName, message.ProcessID), 20));
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// AppName unbounded field renderer: "AppName"
			//
			_Renderers["AppName_Unbounded"] = delegate (ILogMessage message)
			{
				// The unbounded renderers have no try/catch, so a throwing property escapes to the
				// caller instead of being rendered as text.
				return message.AppName;
			};
			//
			// ProcessID field renderer: "ProcessID"
			//
			_Renderers["ProcessID"] = delegate (ILogMessage message)
			{
				try
				{
					return message.ProcessID.ToString();
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// ThreadName field renderer: "ThreadName:ManagedThreadId"
			//
			_Renderers["ThreadName"] = delegate (ILogMessage message)
			{
				try
				{
					// An empty thread name is shown as "<TID>" so the id column still carries a
					// label.
					return string.Format("{0,-20} ", CropString(string.Format("{0}:{1}", (string.IsNullOrEmpty(message.ThreadName)) ? "<TID>" : message.ThreadName, message.ManagedThreadId), 20));
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// ThreadName unbounded field renderer: "ThreadName"
			//
			_Renderers["ThreadName_Unbounded"] = delegate (ILogMessage message)
			{
				return message.ThreadName;
			};
			//
			// ManagedThreadId field renderer: "ManagedThreadId"
			//
			_Renderers["ManagedThreadId"] = delegate (ILogMessage message)
			{
				try
				{
					return string.Format("{0,-6} ", message.ManagedThreadId);
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// ManagedThreadId unbounded field renderer: "ManagedThreadId"
			//
			_Renderers["ManagedThreadId_Unbounded"] = delegate (ILogMessage message)
			{
				return Convert.ToString(message.ManagedThreadId);
			};
			//
			// MessageType field renderer: "MessageType"
			//
			_Renderers["MessageType"] = delegate (ILogMessage message)
			{
				try
				{
                    return string.Format("{0,-11} ", CropString(message.MessageType.ToString(), 11));
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// MessageType unbounded field renderer: "MessageType"
			//
			_Renderers["MessageType_Unbounded"] = delegate (ILogMessage message)
			{
				return message.MessageType.ToString();
			};
			//
			// Category field renderer: "Category"
			//
			_Renderers["Category"] = delegate (ILogMessage message)
			{
				try
				{
					return string.Format("{0,-30} ", CropString(message.Category.Name, 30));
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// Category unbounded field renderer: "Category"
			//
			_Renderers["Category_Unbounded"] = delegate (ILogMessage message)
			{
				return message.Category.Name;
			};
			//
			// FileName field renderer: "FileName"
			//
			_Renderers["FileName"] = delegate (ILogMessage message)
			{
				try
				{
					return EndString(message.FileName, 50);
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// Column field renderer: ":"
			//
			_Renderers["Column"] = delegate (ILogMessage message)
			{
				return ":";
			};
			//
			// Space field renderer: " "
			//
			_Renderers["Space"] = delegate (ILogMessage message)
			{
				return " ";
			};
			//
			// LineNumber field renderer: "LineNumber"
			//
			_Renderers["LineNumber"] = delegate (ILogMessage message)
			{
				return Convert.ToString(message.LineNumber);
			};
			//
			// Indent field renderer:
			//
			_Renderers["Indent"] = delegate (ILogMessage message)
			{
				try
				{
					// Three spaces are rendered per indent level. Example: level 2 gives 6 spaces.
					return new String(' ', message.IndentLevel * 3);
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// IndentLevel field renderer: "IndentLevel"
			//
			_Renderers["IndentLevel"] = delegate (ILogMessage message)
			{
				try
				{
					return string.Format("{0:D}", message.IndentLevel);
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// MethodName field renderer: "MethodName"
			//
			_Renderers["MethodName"] = delegate (ILogMessage message)
			{
				try
				{
					return message.MethodName;
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// Message field renderer: "Message"
			//
			_Renderers["Message"] = delegate (ILogMessage message)
			{
				try
				{
					return message.Message;
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// FormatMessage field renderer: "Message" with appropriate "{" and "}" characters escaped, ie "{{" and "}}"
			//
			_Renderers["FormatMessage"] = delegate (ILogMessage message)
			{
				try
				{
					StringBuilder formattedStr = new StringBuilder(message.Message);
					// Doubled braces are parked under placeholders first, so the single-brace
					// escape below does not double them again. Example: "{0} {{x}}" becomes "{{0}}
					// {{x}}", not "{{0}} {{{{x}}}}".
					formattedStr.Replace("{{", "||LeftCurly||").Replace("}}", "||RightCurly||");
					formattedStr.Replace("{", "{{").Replace("}", "}}");
					// The parked pairs come back as "{{" and "}}", so braces that were already
					// escaped stay escaped exactly once.
					formattedStr.Replace("||LeftCurly||", "{{").Replace("||RightCurly||", "}}");
					return formattedStr.ToString();
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
			//
			// Hostname field renderer: "Hostname"
			//
			_Renderers["Hostname"] = delegate (ILogMessage message)
			{
				try
				{
					return message.HostName;
				}
				catch (Exception ex)
				{
					return ReportException(ex);
				}
			};
		}

		/// <summary>
		/// Report Exception
		/// </summary>
		/// <param name="ex">Check the Excepton</param>
		/// <returns>Exception as a string</returns>
		private static string ReportException(Exception ex)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("[");
			// Renderer failures are embedded in the output in brackets instead of aborting the
			// whole line.
			sb.Append(ex.ToString());
			sb.Append("]");
			return sb.ToString();
		}
		/// <summary>
		/// Map the fiedl name to dispatched logger function
		/// </summary>
		private static Dictionary<string, MessageFieldRendererDelegate> _Renderers;
	}
	#endregion


	#region LogConfiguration
	/// <summary>
	/// Primary configuration interface for the logging system
	/// </summary>
	public class LogConfiguration : ILogConfiguration
	{
		/// <summary>
		/// Index the configuration in the system: environment, Configuration.AppSettings
		/// </summary>
		public string this[string key]
		{
			get
			{
				// The environment variable takes precedence over AppSettings for the same key.
				string value = Environment.GetEnvironmentVariable(key);

				if (value == null)
					value = ConfigurationManager.AppSettings[key];

				// Callers get "" rather than null for a missing key. The config helpers treat ""
				// as absent through IsNullOrEmpty.
				if (value == null)
					value = "";

				return value;
			}
		}
    }
    #endregion config

    /// <summary>
    /// LogIndent  with Ident(ion) level as a stack
    /// </summary>
    class LogIndent
	{
		/// <summary>
		/// Locate the thread in the indent level stack,create one for not found
		/// Must be called inside the lock
		/// </summary>
		/// <returns></returns>
		private int ProvisionThreadIndentLevel()
		{
			// Indents are tracked per OS thread id, not per managed thread id. Cleanup compares
			// these same OS ids against the process thread list.
			int threadId = System.AppDomain.GetCurrentThreadId();
			if (!_IndentLevel.ContainsKey(threadId))
			{
				_IndentLevel.Add(threadId, 0);
			}
			return threadId;
		}

		/// <summary>
		/// Get the Indent level of the current thread
		/// </summary>
		public int IndentLevel
		{
			get
			{
				lock (_cs)
				{
					int threadId = ProvisionThreadIndentLevel();
					return _IndentLevel[threadId];
				}
			}
		}

		/// <summary>
		/// Indent 
		/// </summary>
		public void Indent()
		{
			lock (_cs)
			{
				int threadId = ProvisionThreadIndentLevel();
				_IndentLevel[threadId]++;
			}
		}
		/// <summary>
		/// Outdent
		/// </summary>
		public void Outdent()
		{
			lock (_cs)
			{
				int threadId = ProvisionThreadIndentLevel();
				// The indent level never drops below zero, so an unmatched Outdent leaves it at 0.
				if (_IndentLevel[threadId] > 0)
				{
					_IndentLevel[threadId]--;
				}
			}
		}
		/// <summary>
		/// Thread counts
		/// </summary>
		public int Count
		{
			get
			{
				lock (_cs)
				{
					return _IndentLevel.Count;
				}
			}
		}
		/// <summary>
		/// Cleanup the dictionary 
		/// </summary>
		public void Cleanup()
		{
			Dictionary<int, int> threads = new Dictionary<int, int>();
			// The live thread ids are snapshotted before taking the lock, so the process query
			// does not run while the lock is held.
			foreach (ProcessThread pt in System.Diagnostics.Process.GetCurrentProcess().Threads)
			{
				if (pt != null)	// Mono lists null entries
				{
					threads.Add(pt.Id, 0);	// The "0" value is bogus
				}
			}
			if (threads.Count == 0)
			{
				return;	// No live thread id could be read, so no level is known to be stale
			}

			Dictionary<int, int> indentLevel = new Dictionary<int, int>();
			lock (_cs)
			{
				foreach (KeyValuePair<int, int> e in _IndentLevel)
				{
					if (threads.ContainsKey(e.Key))
					{
						indentLevel.Add(e.Key, e.Value);
					}
				}
				// The dictionary is replaced rather than edited in place, because entries cannot
				// be removed from a Dictionary while enumerating it.
				_IndentLevel = indentLevel;			// Variable switch is inside the lock
			}
		}

		/// <summary>
		/// CS for Thread safe 
		/// </summary>
		private object _cs = new object();
		/// <summary>
		/// ThreadId-to-IndentLevel keyed stack
		/// </summary>
		private Dictionary<int, int> _IndentLevel = new Dictionary<int, int>();
	}
	#region SyncSet
	/// <summary>
	/// Thread Safe Set collection
	///
	/// </summary>
	/// <typeparam name="T">WeaK Key type</typeparam>
	public class SyncSet<T>
	{
		#region Collection Change Notification
		/// <summary>
		/// Collection Change event
		/// </summary>
		public event CollectionChangedHadler CollectionChanged;
		/// <summary>
		/// Notify Excceptor
		/// </summary>
		/// <param name="action">Touched Change actions</param>
		private void Notify(CollectionChangeAction action)
		{
			// Handlers run on the calling thread. An exception thrown by a handler propagates back
			// to the caller of the mutating method.
			if (CollectionChanged != null)
			{
				CollectionChanged(this, action);
			}
		}
		#endregion
		/// <summary>
		/// Create instance of SyncSet
		/// </summary>
		public SyncSet() { }
		/// <summary>
		/// Clear the set
		/// </summary>
		public void Clear()
		{
			lock (_set)
			{
				_set.Clear();
			}
			Notify(CollectionChangeAction.Clear);
		}

		/// <summary>
		/// Contains or not
		/// </summary>
		/// <param name="key">Key</param>
		/// <returns></returns>
		public bool Contains(T key)
		{
			lock (_set)
			{
				return _set.ContainsKey(key);
			}
		}

		/// <summary>
		/// Cast to a T array
		/// </summary>
		/// <returns>T array</returns>
		public T[] ToArray()
		{
			lock (_set)
			{
				T[] array = new T[_set.Count];
				_set.Keys.CopyTo(array, 0);
				return array;
			}
		}
		/// <summary>
		/// Add a set of displatchees
		/// </summary>
		/// <param name="values">The T dispatches</param>
		public void Add(T[] values)
		{
			lock (_set)
			{
				foreach (T value in values)
				{
					// Dictionary.Add throws on a duplicate. Values added before the duplicate
					// remain in the set, and no notification is sent.
					_set.Add(value, 0);
				}
				// Here the notification fires while the lock is held, unlike the single-item Add,
				// which notifies after releasing it.
				Notify(CollectionChangeAction.Add);
			}
		}
		/// <summary>
		/// Add onle dispatcheee
		/// </summary>
		/// <param name="val">The T disptach</param>
		public void Add(T val)
		{
			lock (_set)
			{
				_set.Add(val, 0);
			}
			Notify(CollectionChangeAction.Add);
		}
		/// <summary>
		/// Remove a T dispatch
		/// </summary>
		/// <param name="key">T</param>
		/// <returns></returns>
		public bool Remove(T key)
		{
			bool status;

			lock (_set)
			{
				status = _set.Remove(key);
			}
			// A Remove notification is sent even when the key was not present and status is false.
			Notify(CollectionChangeAction.Remove);
			return status;
		}
		/// <summary>
		/// Touched count
		/// </summary>
		public int Count
		{
			get
			{
				lock (_set)
				{
					return _set.Count;
				}
			}
		}
		/// <summary>
		/// Dispatches cachte
		/// </summary>
		private Dictionary<T, int> _set = new Dictionary<T, int>();

	}
	#endregion
}
