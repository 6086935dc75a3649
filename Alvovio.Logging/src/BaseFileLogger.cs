using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;


namespace Alvovio.Logging
{
	/// <summary>
	///	Base file logger implentation; The file logger will write log records to
	/// a disk file. Log records are appended to the end of the file, until the
	/// file reaches the maximum allowable size.
	/// 
	///	The BaseFileLogger must be subclassed to provide assistance in 
	/// custom-formatting the log records.
	///
	/// The BaseFileLogger also provides support for handling a log file history
	/// by purging (via a purge thread) files when the historical files exceed a 
	/// configurable maximum count and/or total size.
	/// 
	///	<newpara><b>File Location Policy</b><br>
	/// Generally speaking, the location of the logging files is located
	/// via the process environment variable SYM_CCS_BASELOGDIRECTORY.
	/// On Windows, this would typically be something like:
	///
	///                C:\ProgramData\Alvovio\ALVOVIO CLOUD SECURITY CLIENT\Logs
	///
	/// If the environment variable does not exist, does not contain a value, or
	/// contains an invalid value, the base logging directory falls back to a
	/// value defined at run-time. This value is typically similar to what would 
	/// be found in the environment variable, but different types of agents can
	/// influence the default.
	///	<newpara><b>Configuration Options</b><br>
	/// <ul>
	/// <li>CFG_BASEFILENAME</li>
	///	<li>CFG_LOGDIRECTORY : The LogDirectory value can either be an absolute or a 
	/// relative value (relative to the base logging directory).</li>
	/// <li>CFG_LOGFILEEXTENSION</li>
	/// <li>CFG_MAXLOGFILESIZE_MB</li>
	/// <li>CFG_MAXLOGFILERECORDS</li>
	/// <li>CFG_MAXHISTORICALLOGFILECOUNT</li>
	/// <li>CFG_MAXHISTORICALLOGFILESIZE_MB</li>
	/// <li>CFG_MAXRECORDSBETWEENFLUSHES</li>
	/// <li>CFG_MAXATTACHLOGFILECOUNT</li>
	/// <li>CFG_MAXATTACHLOGFILESIZE_MB</li>
	/// <li>CFG_DisableLogFileAttachments</li>
	/// </ul>
	///
	///	The base file logger supports being set via environment variables and 
	///	application configuration variables from the abstract LogWriterImpl
	/// base class:
	/// <ul>
	/// <li>CFG_LOGLEVEL: $logwriter_name$.$sublogwriter_name$.CFG_LOGLEVEL</li>
	/// <li>CFG_LOGENABLED: $logwriter_name$.$sublogwriter_name$.CFG_LOGENABLED</li>
	/// </ul>
	///	Where 
	///<ul>
	/// <li>logwriter_name = a SubLogWriterSink variation with a matching instance name.</li>
	/// <li>sublogwriter_name = One of XMLFileLogger, ApplicationLogger</li>
	/// </ul>
	/// </summary>
	public abstract class BaseFileLogger : FieldLogWriter, IDisposable
	{
		/// <summary>
		/// Upper bound on records held in _recordQueue while the writer is unavailable; once the
		/// count passes this, new records are dropped rather than queued.
		/// </summary>
		protected const int     _maxQueueSize = 2000;					// 2K enties is a LOT of log messages
		/// <summary>
		///	The environment variable used to define the base logging directory
		/// </summary>
		protected const string  ENV_BASELOGDIRECTORY			= "SYM_CCS_BASELOGDIRECTORY";

		// Configuration values
		/// <summary>
		/// Configuration key: The BaseFilename value indicates what the log file's
		/// name (minus the extension) will be. The final name of the logfiles will include
		/// a timestamp, PID, sequence, and extension.
		/// </summary>
		protected const string  CFG_BASEFILENAME		        		= "BaseFilename";
		/// <summary>
		/// Configuration key: The LogDirectory value can either be an absolute
		/// or a relative value (relative to the base logging directory).
		/// </summary>
		protected const string  CFG_LOGDIRECTORY				        = "LogDirectory";
		/// <summary>
		/// Configuration key: The LogfileExtension value indicates what the file
		/// extension of the log files will be.
		/// </summary>
		protected const string  CFG_LOGFILEEXTENSION	                = "LogfileExtension";
		/// <summary>
		/// Configuration key: The MaxLogfileSize_MB value indicates how big a log
		/// file can get before a new log file is started.
		/// </summary>
		protected const string  CFG_MAXLOGFILESIZE_MB	                = "MaxLogfileSize_MB";
		/// <summary>
		/// Configuration key: The MaxLogfileRecords value indicates the count
		/// of records that can be stored in a log file before a new log file
		/// is started.
		/// </summary>
		protected const string  CFG_MAXLOGFILERECORDS	                = "MaxLogfileRecords";
		/// <summary>
		/// Configuration key: The MaxHistoricalLogfileCount value indicates how many historical log
		/// files are saved before the oldest log files start to be deleted.
		/// </summary>
		protected const string  CFG_MAXHISTORICALLOGFILECOUNT	        = "MaxHistoricalLogfileCount";
		/// <summary>
		/// Configuration key: The MaxHistoricalLogfileSize_MB value indicates what is the
		/// maximum total size of halted log files before the oldest files are deleted.
		/// </summary>
		protected const string  CFG_MAXHISTORICALLOGFILESIZE_MB	        = "MaxHistoricalLogfileSize_MB";
		/// <summary>
		/// Configuration key: The MaxRecordsBetweenFlushes value indicates how many
		/// log records must be written prior to flushing the log file to disk.
		/// </summary>
		protected const string  CFG_MAXRECORDSBETWEENFLUSHES	        = "MaxRecordsBetweenFlushes";
		/// <summary>
		/// Configuration key: The MaxLogfileAttachmentCount value indicates how many
		/// log attachments are saved before the oldest log attachments start to be deleted.
		/// </summary>
		protected const string  CFG_MAXATTACHLOGFILECOUNT	        	=  "MaxLogfileAttachmentCount";
		/// <summary>
		/// Configuration key: The MaxLogfileAttachmentSize_MB value indicates what is the
		/// maximum total size of log attachment files before the oldest files are deleted.
		/// </summary>
		protected const string  CFG_MAXATTACHLOGFILESIZE_MB         	=  "MaxLogfileAttachmentSize_MB";
		/// <summary>
		/// Configuration key: The DisableLogFileAttachments value indicates if the logger
		/// should ignore the writing of log attachment files.
		/// </summary>
		protected const string  CFG_DisableLogFileAttachments	        =  "DisableLogfileAttachments";

		// Storage
		protected string                        _baseFilename;
		protected string                        _logfileExtension;
		protected string                        _logDirectory;
		protected int                       	_maxLogFileSize;				//e.g 10MB
		protected int                       	_maxLogFileRecords;				//e.g 5000 records
		protected int                       	_maxHistoricalLogfileCount;		//e.g 10 files
		protected long                      	_maxHistoricalLogfileSize;		//e.g 100MB files
		protected int               		    _maxHistoricalLogfileAttachmentCount;	// # of files
		protected long               		    _maxLogfileAttachmentSize;				// Max total size
		protected int                    	    _maxLogfileRecordsBetweenFlushes;		// Forces a flush to disk more often
		protected int						    _disableLogFileAttachments;
		protected Thread                 	    _purgeThread;                           // background thread to enforce file purges
		/// <summary>
		/// Signalled whenever a new log file or attachment is created; auto-reset, so several
		/// signals raised before the purge thread wakes produce a single purge pass.
		/// </summary>
		protected AutoResetEvent        	    _purgeNowEvent = new AutoResetEvent(false);
		/// <summary>
		/// Signalled by Dispose so the purge thread leaves its wait loop; the thread runs as a
		/// background thread, so it does not keep the process alive on its own.
		/// </summary>
		protected AutoResetEvent        	    _disposingEvent = new AutoResetEvent(false);
		protected string                 	    _pid;

		/// <summary>
		/// Single lock guarding the writer, the record queue, the counters and every configuration
		/// value; properties and write paths all take it, and nested acquisition is fine because
		/// Monitor is re-entrant.
		/// </summary>
		protected object                    	_cs = new object();
		protected StreamWriter              	_writer;
		protected Queue<string>			        _recordQueue = new Queue<string>();
		protected bool                      	_needNewWriter;
		protected int                       	_logFileSequenceNumber;
		protected int                       	_logRecordsWritten;
		protected int                       	_logRecordsSinceLastFlush;
		/// <summary>
		/// Never set to true in this class, so the "queue is full" debug message can repeat on
		/// every dropped record.
		/// </summary>
		protected bool                      	_recordQueueErrorLoggedFlag;
		protected LogfileTimestamp          	_currentTimestamp = new LogfileTimestamp();
		protected ProductVersionInfoCategory    _productVersionCategory = new ProductVersionInfoCategory();
		protected string                    	_productVersionInfo;
		protected string                    	_logfileBaseDirectory;
		
		
                /// <summary>
        /// Default constructor
        /// 
        /// The subclass behavior can be controlled by the subclass
        /// providing overrides for the Default properties (e.g. 
        /// DefaultLogfileBaseDirectory , DefaultBaseFilename, etc)
        /// </summary>
		public BaseFileLogger()
		{
			// Initialize important instance variables via the default properties specified by the
			// logger instance
			_baseFilename							        = DefaultBaseFilename;
			// The defaults are virtual properties read from the base constructor, so subclass
			// overrides run before the subclass constructor body; they must not depend on subclass
			// fields.
			_logDirectory							        = DefaultLogDirectory;
			_logfileExtension						        = DefaultLogfileExtension;
			_maxLogFileSize							        = DefaultMaxLogfileSize;
			_maxLogFileRecords						        = DefaultMaxLogfileRecords;
			_maxHistoricalLogfileSize				        = DefaultMaxHistoricalLogfileSize;
			_maxHistoricalLogfileCount				        = DefaultMaxHistoricalLogfileCount;
			_maxLogfileRecordsBetweenFlushes			    = DefaultMaxRecordsBetweenFlushes;
			_maxHistoricalLogfileAttachmentCount			= DefaultMaxLogfileAttachmentCount;
			_maxLogfileAttachmentSize						= DefaultMaxLogfileAttachmentSize;

			// Start purge thread
			StartPurgeThread();

			DebugLog("Initialized");
			DebugLog("BaseFilename : {0}", BaseFilename);
			DebugLog("LogDirectory: {0}", LogDirectory);
		}

		public string LogfileExtension
		{
			get { lock (_cs) { return _logfileExtension; } }
			// This setter takes no lock, unlike the other property setters; SetupLogConfiguration
			// assigns it while holding _cs. A value without a leading dot gets one, so "txt"
			// becomes ".txt"; null or empty falls back to the default.
			set
			{
				if (!String.IsNullOrEmpty(value))
				{
					if (value[0] != '.')
					{
						_logfileExtension = "." + value;
					}
					else
					{
						_logfileExtension = value;
					}
				}
				else
				{
					_logfileExtension = DefaultLogfileExtension;
				}

			}
		}

		public string BaseFilename
		{
			// The base filename is part of a generated file name, but the file is not
			// structured; A string is passed through. THere cannot be any path info, only the filename specified here.
			// THe base filename will typically be quit dynamic due to the logging agent(s) present in the user's
			// Run-time environment.
			//			
			// If a path is used, the attempted name is rejected; This could cause a disk creation flood if an agent 
			// inadvertently messed up the config value, and the log writer attempted to validate and create the directory
			// for each log record that attempted to be written. This is the lesser of 2 evils.
			get { lock (_cs) { if (_baseFilename == null) _baseFilename = DefaultBaseFilename; return _baseFilename; } }
			set
			{
				lock (_cs)
				{
					String tmp;
					if (!String.IsNullOrEmpty(value))
					{
						// Path.GetFileName keeps only the final segment, so "logs\app" becomes
						// "app"; this keeps writes from landing outside LogDirectory.
						tmp = Path.GetFileName(value);
					}
					else
					{
						tmp = DefaultBaseFilename;
					}
					// Only an actual change, compared case-insensitively, closes the current
					// writer, which keeps reapplying the same configuration from forcing a new log
					// file each time.
					if (StringComparer.CurrentCultureIgnoreCase.Compare(_baseFilename, tmp) != 0)
					{
						_baseFilename = tmp;

						// Let the next write re-establish the name, if need be
						DisposeWriter();

						DebugLog("BaseFilename is now \"{0}\"", _baseFilename);
					}
				}
			}
		}

		public string LogDirectory
		{
			/** 
			 * The LogDirectory value can either be an absolute
			 * or a relative value (relative to the base logging directory).
			 */
			get
			{
				lock (_cs)
				{
					if (_logDirectory == null)
						_logDirectory = DefaultLogDirectory;
					return _logDirectory;
				}
			}

			set
			{
				lock (_cs)
				{
					String tmp;
					if (!String.IsNullOrEmpty(value))
					{
						try
						{
							if (Path.IsPathRooted(value))
							{
								tmp = value;
							}
							else
							{
								// Relative values are joined to LogfileBaseDirectory; Path.Combine
								// throws on invalid path characters, and that throw leads to the
								// default directory below.
								tmp = ResolveNonRootedLogDirectory(value);
							}
						}
						catch (Exception ex)
						{
							DebugLog("LogDirectory[set] - Path root check failed: {0}", ex.Message);
							tmp = DefaultLogDirectory;
						}
					}
					else
                    					tmp = DefaultLogDirectory;

					if (StringComparer.CurrentCultureIgnoreCase.Compare(_logDirectory, tmp) != 0)
					{
						// This setter creates the directory as well as checking it. If that fails,
						// the directory falls back to the default, and the default is not
						// validated here; GetWriter validates again before opening a file.
						if (ValidateLoggingDirectory(tmp))
						{
							// Command log directories are OK.
							_logDirectory = tmp;
							DebugLog("LogDirectory is now \"{0}\"", _logDirectory);
							DisposeWriter();		// let writer get recreated in appropriate directory
						}
						else
						{
							// A bad user value has been specified, so abandon it and go with a good one.
							_logDirectory = DefaultLogDirectory;
							DebugLog("LogDirectory is now \"{0}\"", _logDirectory);
							DisposeWriter();		// let writer get recreated in appropriate directory
						}
					}
				}
			}
		}

		public int MaxLogfileSize
		{
			// A positive value below 1 MB is raised to 1048576, so the file is never rotated by
			// size at less than 1 MB; zero or a negative value turns size rotation off. The same
			// pattern is used for the limits below: a positive value is raised to a minimum, and
			// zero or negative means no limit.
			get { lock (_cs) { return (_maxLogFileSize > 0) ? Math.Max(_maxLogFileSize, 1048576) : 0; } }
			set { lock (_cs) { _maxLogFileSize = value; } }
		}

		public int MaxLogfileRecords
		{
			get { lock (_cs) { return (_maxLogFileRecords > 0) ? Math.Max(_maxLogFileRecords, 100) : 0; } }
			set { lock (_cs) { _maxLogFileRecords = value; } }
		}

		public int MaxLogfileAttachmentCount
		{
			get { lock (_cs) { return (_maxHistoricalLogfileAttachmentCount > 0) ? Math.Max(_maxHistoricalLogfileAttachmentCount, 5) : 0; } }
			set { lock (_cs) { _maxHistoricalLogfileAttachmentCount = value; } }
		}

		public long MaxLogfileAttachmentSize
		{
			get { lock (_cs) { return (_maxLogfileAttachmentSize > 0) ? Math.Max(_maxLogfileAttachmentSize, 5242880) : 0; } }
			set { lock (_cs) { _maxLogfileAttachmentSize = value; } }
		}

		public int MaxHistoricalLogfileCount
		{
			get { lock (_cs) { return (_maxHistoricalLogfileCount>0) ? Math.Max(_maxHistoricalLogfileCount, 5) : 0; } }
			set { lock (_cs) { _maxHistoricalLogfileCount = value; } }
		}

		public long MaxHistoricalLogfileSize
		{
			// The historical total is at least twice the single-file limit; with the 10 MB file
			// default, a configured 5 MB becomes 20 MB.
			get { lock (_cs) { return (_maxHistoricalLogfileSize>0) ? Math.Max(_maxHistoricalLogfileSize, MaxLogfileSize * 2L) : 0; } }
			set { lock (_cs) { _maxHistoricalLogfileSize = value; } }
		}

		public bool DisableLogFileAttachments
		{
			get { return (_disableLogFileAttachments > 0); }
			set { Interlocked.Exchange(ref _disableLogFileAttachments, (value) ? 1 : 0); }
		}

		public int MaxRecordsBetweenFlushes
		{
			// A value of 0 is returned when flushing is disabled; GetWriter then checks the file
			// size on every record instead of dividing by it.
			get { lock (_cs) { return (_maxLogfileRecordsBetweenFlushes > 0) ? Math.Max(_maxLogfileRecordsBetweenFlushes, 10) : 0; } }
			set { lock (_cs) { _maxLogfileRecordsBetweenFlushes = value; } }
		}

        /// <summary>
        /// Log message writer (via interface implementation). This message generates
        /// a log record that will be written by the associated sub-class.
        /// </summary>
        /// <param name="message">The log record to write; If this is null, the log writer
        /// is requesting a flush be performed.</param>
		public override void Instance_OnMessage(object sender, ILogMessage message)
		{
			if (message != null)
			{
				//We check for message type before making a call to WriteRecord. On Multi-CPU machines
				//it is observed that the through put of the product is very badly hit if we check the message
				//type inside the individual methods like WriteRecord() and WriteAttachment().
				//This improves overall product throughput by
				//more than 50% in the case of multiple threads being logged on a multi-CPU machine.
				//This was not so apparent when all catgoires have the same type and hence Severity is a queried from
				//the lower level now instead of doing it in the upper layer.
				if((int)message.MessageType >= _Severity){
					// Any message with an attachment name is treated only as an attachment; its
					// Message text is not written as a record.
					if (!String.IsNullOrEmpty(message.AttachmentName))
					{
						WriteAttachment(message);
					}
					else
					{
						WriteRecord(message);
					}
				}
			}
			else
			{
				// A null message is the flush request from the log writer hub.
				FlushWriter();
			}
		}

		private void WriteAttachment(ILogMessage message)
		{
			if (DisableLogFileAttachments)
			{
				return;
			}

			try
			{
				// Build a path for the attachments, where an attachment directory is named
				// after a base filename. The directory is relative to the logging directory
				String attachmentDirectory = Path.Combine(LogDirectory, BaseFilename + "_attachments");
				if (!Directory.Exists(attachmentDirectory))
				{
					Directory.CreateDirectory(attachmentDirectory);
				}

				// Build a fully-qualified filename (based upon the original name, with the full path),
				// but located in the attachments directory
				String targetName = Path.Combine(attachmentDirectory, Path.GetFileName(message.AttachmentName));

				// Do the file copy/move-rename
				if (File.Exists(message.AttachmentName))
				{
					// An existing attachment with the same file name is replaced. Both Move and
					// Copy fail if the target exists, so the delete has to come first.
					if (File.Exists(targetName))
					{
						File.Delete(targetName);
					}

					// With ownership, the source file is moved and no longer exists at its
					// original path; without it, the caller's file is left in place.
					if( message.TakeOwnershipOfAttachments )
						File.Move(message.AttachmentName, targetName);
                    else
					    File.Copy(message.AttachmentName, targetName);


					// Allow for the purge thread to notice a new attachment is written
					_purgeNowEvent.Set();
				}
				else
				{
					LogMessageCategory category = new LogMessageCategory("AttachmentError");

					LogMessage exceptionMessage = new LogMessage(
						LogMessageLevels.Information,
						category);

					exceptionMessage.Message = String.Format("Attempted to attach {0}, but file did not exist.", message.AttachmentName);

					// A missing source file is logged as an ordinary record instead of throwing,
					// so the caller sees nothing fail.
					WriteRecord(exceptionMessage);					
				}
			}
			catch (Exception ex)
			{
				LogMessageCategory category = new LogMessageCategory("AttachmentError");

				LogMessage exceptionMessage = new LogMessage(
					LogMessageLevels.Information,
					category);

				exceptionMessage.Message = String.Format("Log Error: Exception encountered: {0}", ex);

				WriteRecord(exceptionMessage);
			}
		}

		// The product version message record is written once per log session; The product version information is
		// only sent by the log writer hub when file loggers are enabled; It is not constantly sent over IPC to all
		// file loggers, but rather to the original logger.
		public override void Instance_OnProductVersionInfoChange(object sender, string productVersionInfo)
		{
			lock (_cs)
			{
				_productVersionInfo = productVersionInfo;

				// Test the _Severity member to see if product version messages are needed.
				if ((_Severity < (int)LogMessageLevels.None) && (_writer != null))
				{
					WriteRecord(CreateProductVersionMessage(_productVersionInfo));
				}
			}
		}

		protected virtual ILogMessage CreateProductVersionMessage(string productVersionInfo)
		{
			return new LogMessage(LogMessageLevels.Information, _productVersionCategory)
					{ Message = productVersionInfo  };
		}

		protected virtual void WriteRecord(ILogMessage message)
		{
			String logRecord = null;

			// Format the record
			try
			{
				logRecord = RenderMessage(message);
			}
			catch (NullReferenceException)
			{
				StringBuilder buffer = new StringBuilder();

				buffer.Append("Log Error: NullReferenceException encountered");

				if (message == null)
				{
					buffer.Append("; Message object is null");
				}
				else if (message.MethodName != null)
				{
					buffer.AppendFormat("; Method: \"{0}\"", message.MethodName);
				}

				logRecord = buffer.ToString();
			}
			catch (Exception ex)
			{
				logRecord = String.Format("Log Error: Exception encountered: {0}", ex);
			}
			
			WriteRecord(logRecord);
		}

		protected virtual void WriteRecord(string message)
		{
			lock (_cs)
			{
				// GetWriter may rotate to a new file here, before the current record is written.
				StreamWriter sw = GetWriter();
				if (sw != null)
				{
					try
					{
						// Check for any queued records; This will happen if a transient
						// I/O error occurred in previous log writes. Write out anything
						// in the queue.
						if (_recordQueue.Count > 0)
						{
							// Queued records are written ahead of the current one, which keeps the
							// order of records intact. They count toward the per-file record limit
							// only after this write, so a large backlog can push a file past
							// MaxLogfileRecords. A record leaves the queue only once it is written.
							while (_recordQueue.Count > 0)
							{
								sw.WriteLine(_recordQueue.Peek());
								_recordQueue.Dequeue();
								_logRecordsSinceLastFlush++;
								_logRecordsWritten++;
							}

							DebugLog("WriteRecords - Queued records were committed successfully");
						}

						// Write out the current record
						sw.WriteLine(message);
						_logRecordsSinceLastFlush++;
						_logRecordsWritten++;

						if (MaxRecordsBetweenFlushes > 0 && _logRecordsSinceLastFlush >= MaxRecordsBetweenFlushes)
						{
							FlushWriter();
						}
					}
					catch (IOException ex)
					{
						DebugLog("WriteRecord - I/O errors are causing records to be queued: {0}", ex.Message);

						// Queue the current log record in case the disk I/O issue was transient
						if (_recordQueue.Count <= _maxQueueSize)
						{
							_recordQueue.Enqueue(message);
						}
						else
						{
							if (!_recordQueueErrorLoggedFlag)
							{
								DebugLog("WriteRecord - I/O error record queue is full - records are being lost!: {0}", ex.Message);
							}
						}
					}
				}
				else
				{
					DebugLog("WriteRecord - I/O errors are causing records to be queued: Writer creation failed");
					if (_recordQueue.Count <= _maxQueueSize)
					{
						_recordQueue.Enqueue(message);
					}
					else
					{
						if (!_recordQueueErrorLoggedFlag)
						{
							DebugLog("WriteRecord - I/O error record queue is full - records are being lost!: Writer creation failed");
						}
					}
				}
			}
		}

		/// <summary>
		/// Create a stream writer; This will always create a new file, or
		/// overwrite an existing one. This implies that depending upon the
		/// generated filename, there will be no collision with any existing
		/// files.
		/// </summary>
		/// <param name="fqLogFilename"></param>
		/// <returns></returns>
		protected virtual StreamWriter CreateWriter(String fqLogFilename)
		{
			try
			{
				// append is false, so an existing file would be truncated; GetWriter has already
				// made sure the name is unused.
				StreamWriter sw = new StreamWriter(fqLogFilename, false, Encoding.UTF8);
				return sw;
			}
			catch (Exception ex)
			{
				DebugLog("CreateWriter - Writer creation failed: {0}", ex.Message);
			}

			return null;
		}

		protected virtual StreamWriter GetWriter()
		{
			lock (_cs)
			{
				bool needNewWriter = false;

                        	if (_writer != null)
                        	{
	                            // Record rotation is checked on every call. Size is checked only
	                            // when the count since the last flush is a multiple of
	                            // MaxRecordsBetweenFlushes, because reading the stream length is
	                            // expensive. That count is reset by FlushWriter, which WriteRecord
	                            // calls every MaxRecordsBetweenFlushes records, so with the default
	                            // of 100 the size is checked once every 100 records. With flushing
	                            // disabled (0) it is checked on every call.
	                            if (MaxLogfileRecords > 0 && _logRecordsWritten >= MaxLogfileRecords)
	                            {
	                                needNewWriter = true;
	                            }
	                            else if (MaxLogfileSize > 0 && (MaxRecordsBetweenFlushes == 0 || (_logRecordsSinceLastFlush % MaxRecordsBetweenFlushes) == 0))
	                            {
	                                // Determine how much we wrote since it is expensive to check file lengths
	                                try
	                                {
	                                    if (_writer.BaseStream.Length >= MaxLogfileSize)
	                                    {
	                                        needNewWriter = true;
	                                    }
	                                }
	                                catch (Exception ex)
	                                {
	                                    DebugLog("GetWriter - Stream length check failed: {0}", ex.Message);
	                                }
	                            }

	                            if (needNewWriter)
	                            {
	                                DisposeWriter();
	                            }
				}

				if (_writer == null) 
				{
					// Ensure the logging directory exists
					if (ValidateLoggingDirectory(LogDirectory))
					{
						// Compute the base filename; Validate that this filename is
						// not already taken by any other process (PID collisions?)
						String logFilename;

						// The sequence number is advanced until no file with that name exists. If
						// ComputeLogFilename returns an empty string, Path.Combine gives the
						// directory itself, and File.Exists is false for a directory, so the loop
						// ends.
						while (true)
						{
							logFilename = ComputeLogFilename();
							String fqLogFilename = Path.Combine(LogDirectory, logFilename);

							if (!File.Exists(fqLogFilename))
							{
								break; // name is available
							}

							_logFileSequenceNumber++;
						}

						// A log file name is available; Splat in a log stream writer
						String fqLogFilename2 = Path.Combine(LogDirectory, logFilename);
						StreamWriter sw = CreateWriter(fqLogFilename2);
						if (sw != null)
						{
							_writer = sw;
							// The sequence number is advanced again after success, so the next
							// file always gets a new number even if this one is deleted.
							_logFileSequenceNumber++;
							_logRecordsSinceLastFlush = 0;
							_logRecordsWritten = 0;

							// Since the new log file name may have changed, ask the purge thread
							// to chew on the historical log files
							_purgeNowEvent.Set();
						}
					}
				}

				return _writer;
			}
		}

		protected virtual void FlushWriter()
		{
			lock (_cs)
			{
				if (_writer != null)
				{
					try
					{
						_writer.Flush();
					}
					catch (Exception ex)
					{
						DebugLog("FlushWriter - Flush failed: {0}", ex.Message);
					}

					_logRecordsSinceLastFlush = 0;
				}
			}
		}

		protected virtual void DisposeWriter()
		{
			lock (_cs)
			{
				if (_writer != null)
				{
					try
					{
						// Close and the using-dispose both release the stream; _writer is cleared
						// in finally so that a failed close still lets the next write open a new
						// file.
						using (_writer) 
						{
							// Stream disposal
							_writer.Close();
						}
					}
					catch (Exception ex)
					{
						DebugLog("DisposeWriter - Writer disposal failed: {0}", ex.Message);
					}
					finally
					{
						_writer = null;
					}
				}
			}
		}

		// Customization points for subclasses to define a default base filename, logfile directory, and log level
		protected virtual string DefaultBaseFilename
		{
			get
			{
				try
				{
					// The process name is the default base file name, and "__logfile__" is used if
					// it cannot be read.
					return Path.GetFileName(Process.GetCurrentProcess().ProcessName);
				}
				catch (Exception ex)
				{
					DebugLog("DefaultBaseFilename - Failed to retrieve process name: {0}", ex.Message);
				}
			   
				return "__logfile__";
			}
		}

		protected virtual string DefaultLogDirectory
		{
			//The default log directory is the logfile base directory.
			get { return LogfileBaseDirectory; }
		}

		protected virtual string DefaultLogfileExtension
		{
			//The default value includes the dot(.) between BaseFilename and LogFileExtension.
			get { return ".log"; }
		}

		protected virtual int DefaultMaxLogfileSize
		{
			get { return (1024*1024)*10; }
		}

		protected virtual int DefaultMaxLogfileRecords
		{
			get { return 0; }
		}
		
		protected virtual int DefaultMaxHistoricalLogfileCount
		{
			get { return 0; }
		}

		protected virtual int DefaultMaxLogfileAttachmentCount
		{
			get { return 100; }
		}

		protected virtual int DefaultMaxLogfileAttachmentSize
		{
			// This is 200 MB, which fits in an int.
			get { return 1024 * 1024 * 200; }
		}

		protected virtual long DefaultMaxHistoricalLogfileSize
		{
			get { return (1024 * 1024) * 100; }
		}

		protected virtual int DefaultMaxRecordsBetweenFlushes			// 100 records between flush
		{
			get { return 100; }
		}

		protected virtual LogMessageLevels DefaultLogLevel
		{
			get { return LogMessageLevels.Error; }
		}

		/// <summary>
		///	Setup the internal, easily buffered logging configuration
		///	variables; This ensures that within a locked block, the
		///	values are isolated from concurrent calls.
		/// </summary>
		/// <param name="config"></param>
		public override void SetupLogConfiguration(ILogConfiguration config)
		{
			lock (_cs)
			{
				base.SetupLogConfiguration(config);

				BaseFilename = GetConfigString(config, CFG_BASEFILENAME, DefaultBaseFilename);
				LogDirectory = GetConfigString(config, CFG_LOGDIRECTORY, string.Empty);
				LogfileExtension = GetConfigString(config, CFG_LOGFILEEXTENSION, string.Empty);

				MaxLogfileRecords = GetConfigInt(config, CFG_MAXLOGFILERECORDS, DefaultMaxLogfileRecords);
				MaxHistoricalLogfileCount = GetConfigInt(config, CFG_MAXHISTORICALLOGFILECOUNT, DefaultMaxHistoricalLogfileCount);
				MaxLogfileAttachmentCount = GetConfigInt(config, CFG_MAXATTACHLOGFILECOUNT, DefaultMaxLogfileAttachmentCount);
				MaxRecordsBetweenFlushes = GetConfigInt(config, CFG_MAXRECORDSBETWEENFLUSHES, DefaultMaxRecordsBetweenFlushes);
				
				long maxSz = GetConfigInt(config, CFG_MAXLOGFILESIZE_MB, -1);
				// The size is configured in MB. A value of -1 means unset, which selects the
				// default; 0 disables size rotation. The int cast overflows at 2048 MB and above,
				// and a negative result also disables rotation.
				MaxLogfileSize = (int)((maxSz >= 0) ? maxSz * (1024 * 1024) : DefaultMaxLogfileSize);

				maxSz = GetConfigLong(config, CFG_MAXHISTORICALLOGFILESIZE_MB, -1);
				MaxHistoricalLogfileSize = (maxSz >= 0) ? maxSz * (1024 * 1024) : DefaultMaxHistoricalLogfileSize;

				maxSz = GetConfigLong(config, CFG_MAXATTACHLOGFILESIZE_MB, -1);
				MaxLogfileAttachmentSize = (maxSz >= 0) ? maxSz * (1024 * 1024) : DefaultMaxLogfileAttachmentSize;

				DisableLogFileAttachments = BooleanString.StringToBool(
					GetConfigString(config, CFG_DisableLogFileAttachments, "false"));

				DebugLog("BaseFilename : {0}", BaseFilename);
				DebugLog("LogDirectory : {0}", LogDirectory);
				DebugLog("LogfileExtension : {0}", LogfileExtension);
				DebugLog("MaxLogfileRecords : {0}", MaxLogfileRecords);
				DebugLog("MaxLogfileSize : {0}", MaxLogfileSize);
				DebugLog("MaxHistoricalLogfileCount : {0}", MaxHistoricalLogfileCount);
				DebugLog("MaxHistoricalLogfileSize : {0}", MaxHistoricalLogfileSize);
				DebugLog("MaxRecordsBetweenFlushes : {0}", MaxRecordsBetweenFlushes);
				DebugLog("DisableLogfileAttachments : {0}", DisableLogFileAttachments);
			}
		}

		/// <summary>
		/// Define the default log level; The log levels for log writers will extend
		/// from LogMessageLevel.None to LogMessageLevel.Verbose, but for file loggers,
		/// the log writers will extend from LogMessageLevel.None to LogMessageLevel.Error.
		/// </summary>
		/// <returns></returns>
		protected override bool SetupLogSeverity(ILogConfiguration logConfiguration, string key)
		{
			if (!base.SetupLogSeverity(logConfiguration, key))
			{
				// The specified configuration was not found, revert to default
				DebugLog("Using default value of \"{0}\" for logging configuration key \"{1}\".",
					 DefaultLogLevel.ToString(),
					 LogKey(key));
				Severity = DefaultLogLevel;
			}

			// This always returns true; a missing key falls back to DefaultLogLevel, which is
			// Error.
			return true;
		}

		/// <summary>
		/// Check for the existence of the logging directory; If the directory cannot
		/// be created, flag as error.
		/// </summary>
		/// <param name="fqLoggingDirectory"></param>
		/// <returns></returns>
		protected virtual bool ValidateLoggingDirectory(string fqLoggingDirectory)
		{
			try
			{
				if (!Directory.Exists(fqLoggingDirectory))
				{
					try
					{
						Directory.CreateDirectory(fqLoggingDirectory);
						DebugLog("Log directory \"{0}\" successfully created",
							String.IsNullOrEmpty(fqLoggingDirectory) ? "<null>" : fqLoggingDirectory);
						return true;
					}
					catch (Exception ex)
					{
						DebugLog("Failed to create log directory \"{0}\" : {1}",
							String.IsNullOrEmpty(fqLoggingDirectory) ? "<null>" : fqLoggingDirectory, ex.Message);
						return false;
					}

				}
				else
				{
					DebugLog("Log directory \"{0}\" already exists",
						String.IsNullOrEmpty(fqLoggingDirectory) ? "<null>" : fqLoggingDirectory);
					return true;
				}
			}
			catch (Exception ex)
			{
				DebugLog("Log directory existence check failed; Log directory = \"{0}\" : {1}",
					String.IsNullOrEmpty(fqLoggingDirectory) ? "<null>" : fqLoggingDirectory,
					ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Define the logfile base directory via the environment variable or,
		/// failing that, the default logfile base directory
		/// </summary>
		/// <returns></returns>
		protected virtual String LogfileBaseDirectory
		{
			get
			{
				// Double-checked lazy initialisation; the unlocked first read avoids taking _cs on
				// every call.
				if (_logfileBaseDirectory == null)
				{
					lock (_cs)
					{
						// Repeat the null test within a locked block to avoid concurrency problem
						if (_logfileBaseDirectory == null)
						{
							_logfileBaseDirectory = ComputeLogfileBaseDirectory();
						}

					}
				}

				return _logfileBaseDirectory;
			}
		}

		protected virtual String ComputeLogfileBaseDirectory()
		{
			String logBaseDir = null;

			// Try to detect a user-imposed base logging directory
			try
			{
				logBaseDir = Environment.GetEnvironmentVariable(ENV_BASELOGDIRECTORY, EnvironmentVariableTarget.Process);
			}
			catch (Exception ex)
			{
				DebugLog("Unable to retrieve environment variable \"{0}\"; Using default base logging directory; Reason: {1}",
						ENV_BASELOGDIRECTORY, ex.Message);
				return DefaultLogfileBaseDirectory;
			}

			if (!String.IsNullOrEmpty(logBaseDir))
			{
				// A user specified directory name exists; verify it appears to be valid
				if (ValidateLoggingDirectory(logBaseDir))
				{
					// Perform a "write probe"
					string writeProbeDir = Path.Combine(logBaseDir, Path.GetRandomFileName());

					try
					{
						Directory.CreateDirectory(writeProbeDir);
						return logBaseDir;
					}
					catch (Exception ex)
					{
						DebugLog("Insufficient permission to use \"{0}\" as base logging directory; Reverting to default logging directory; Reason: {1}",
							logBaseDir, ex.Message);
						return DefaultLogfileBaseDirectory;
					}
					finally
					{
						// Test Directory disposal
						try { Directory.Delete(writeProbeDir); }
						catch (Exception)
						{
							// Eat mosquitos
						}

					}
				}
				else
				{
					// User-specified directory is bogus; revert to default logging directory
					DebugLog("Unable to use user-specified base logging directory \"{0}\"; Reverting to default base logging directory.", logBaseDir);
					return DefaultLogfileBaseDirectory;
				}
			}

			// There is no value user-imposed directory name; Use the platform default for the root driver directory
			return DefaultLogfileBaseDirectory;
		}


		/// <summary>
		///	Define the default directory name (fully-qualified directory) name
		/// for log files, located under the common application data folder.
		/// </summary>
		protected virtual string DefaultLogfileBaseDirectory
		{
			get
			{
				try
				{
					return Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
						// ProgramData
						Path.Combine(
							"Alvovio.CSM",
							"Logs"                                    // "Logs"
						)
					);
				}
				catch (Exception ex)
				{
					DebugLog("DefaultLogfileBaseDirectory - Unable to retrieve base logging directory: {0}", ex.Message);
				}
				return ".";
			}
		}

		/// <summary>
		/// Resolve a validated log directory name; If the log directory specifed 
		/// by the caller is a non-rooted (relative) directory name, the resolve
		/// the default paths for the log directory; Otherwise, a fully-qualified
		/// directory path has been specified. 
		/// </summary>
		/// <param name="nonRootedLogDirectory"></param>
		/// <returns></returns>
		protected virtual string ResolveNonRootedLogDirectory(string nonRootedLogDirectory)
		{
			try
			{
				return Path.Combine(LogfileBaseDirectory, nonRootedLogDirectory);
			}
			catch (Exception ex)
			{
				DebugLog("ResolveNonRootedLogDirectory - Path combine failed: {0}", ex.Message);
				return DefaultLogDirectory;
			}
		}

		/// <summary>
		///	Compute a file name to use (a <b>candidate</b>, that must be verified as 
		/// nonexistent) via the PID-suffix and the timestamp, using the LogfileExtension as the
		/// filename extension.
		/// </summary>
		/// <returns>The filename to create; The GetWriter() method takes this 
		/// value and generates a verifiably unique fully-qualified path/filename.
		/// Evidently, the extension is important here, since the assumption is
		/// made that the file has an extension.</returns>
		protected virtual string ComputeLogFilename()
		{
			// Generate a name with the unique PID/Timestamp
			try
			{
				// The name takes the form base.timestamp.pid.sequence.ext, with the sequence
				// padded to 5 digits; for example app.<ts>.1234.00003.log. ComputeLogWildcard must
				// match exactly this layout.
				return String.Format("{0}.{1}.{2}.{3:D5}{4}",
					BaseFilename, _currentTimestamp, PID, _logFileSequenceNumber, LogfileExtension);
			}
			catch (Exception ex)
			{
				DebugLog("ComputeLogFilename - Failed to format filename: {0}", ex.Message);
				return String.Empty;
			}
		}


		/// <summary>
		///	Compute a filename wildcard so that all log files, historical log files,
		///	and log file attachments can be examined easily
		/// </summary>
		/// <returns>A log filename wildcard used to locate a broad scope of
		/// file names.
		/// </returns>
		protected virtual string ComputeLogWildcard()
		{
			try
			{
				// This matches the three dot-separated middle fields of ComputeLogFilename, for
				// example app.*.*.*.log.
				return String.Format("{0}.*.*.*{1}", BaseFilename, LogfileExtension);
			}
			catch (Exception ex)
			{
				DebugLog("ComputeLogWildcard - Failed to format wildcard: {0}", ex.Message);
				return String.Empty;
			}
		}

		public virtual void Dispose()
		{
			// The purge thread is signalled before the writer closes. The wait handles themselves
			// are not disposed here.
			_disposingEvent.Set();
			DisposeWriter();
		}

		protected string PID
		{
			get
			{
				if (_pid == null)
				{
					try
					{
						_pid = String.Format("{0:D4}", Process.GetCurrentProcess().Id);
					}
					catch (Exception ex)
					{
						DebugLog("PID - Unable to retreve current PID: {0}", ex.Message);
						_pid = "_pid_";
					}
				}

				return _pid;
			}
		}

		protected void StartPurgeThread()
		{
			// Create and start background thread
			try
			{
				_purgeThread = new Thread(new ThreadStart(this.PurgeThread));
				_purgeThread.IsBackground = true;
				_purgeThread.Name = "FileLoggerPurgeThread";
				_purgeThread.Start();
			}
			catch (Exception ex)
			{
				DebugLog("StartPurgeThread - Failed to start purge thread: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Thread to perform purges when woken up because a new logfile
		///	or new logfile attachement is produced
		/// </summary>
		protected void PurgeThread()
		{
			try
			{
				WaitHandle[] handles = new WaitHandle[] { _purgeNowEvent, _disposingEvent };

				bool terminateThread = false;
				while (!terminateThread)
				{
					// WaitAny returns the lowest signalled index, so a pending purge runs before a
					// pending termination.
					switch (WaitHandle.WaitAny(handles))
					{
						case 0:     // _purgeNowEvent
							try
							{
								PurgeHistoricalLogfiles();
							}
							catch (Exception ex)
							{
								DebugLog("PurgeThread - PurgeHistoricalLogfiles threw an exception: {0}", ex);
							}
							break;

						case 1:     //	_disposingEvent
							{
								terminateThread = true;
							}
							break;
					}
				}
			}
			catch (ThreadAbortException)
			{
				DebugLog("PurgeThread - Aborting");
			}
			catch (Exception ex)
			{
				DebugLog("PurgeThread - Unexpected fatal exception: {0}", ex);
			}
		}

		protected virtual void DeleteFilesOverSizeOrCount(List<FileEntry> logfiles, int maxCount, long maxSize, string type)
		{
			List<FileEntry> purgeList = new List<FileEntry>();
			bool doPurge = false;
			long sizeofAllHistoricalLogsInBytes = 0;
			int historicalLogFileCount = 0;

			// With fewer than two files nothing is ever deleted, so a single file larger than
			// maxSize is kept.
			if (logfiles.Count > 1)
			{
				foreach (FileEntry file in logfiles)
				{
					// The list arrives sorted newest first. Files are counted until one limit is
					// exceeded, and that file and every older one are deleted; for example, with
					// maxCount 5, the sixth-newest file onward. The file currently being written
					// is normally the newest, so it survives. The count and size logged afterwards
					// stop at the first file over the limit.
					if (!doPurge)
					{
						historicalLogFileCount++;
						sizeofAllHistoricalLogsInBytes += file._Size;

						if ((maxCount > 0) && (historicalLogFileCount > maxCount))
						{
							doPurge = true;
						}
						else if ((maxSize > 0) && (sizeofAllHistoricalLogsInBytes > maxSize))
						{
							doPurge = true;
						}
					}

					if (doPurge)
					{
						purgeList.Add(file);
					}
				}

				DebugLog("PurgeHistoricalLogfiles() - {2} log files count {0}, total size {1}",
					historicalLogFileCount, sizeofAllHistoricalLogsInBytes, type);

				foreach (FileEntry file in purgeList)
				{
					try
					{
						DebugLog("PurgeHistoricalLogfiles() - deleting {1} file {0}", file._Filename, type);
						File.Delete(file._Filename);
					}
					catch (Exception ex)
					{
						DebugLog("PurgeHistoricalLogfiles() - Unexpected file {0} delete exception: {1}", file._Filename, ex);
					}
				}
			}
		}

		protected virtual void PurgeHistoricalLogfiles()
		{
			// Do a fast snap of the state so as not to compute (over and over within the loop)
			string logDirectory;
			string logWildcard;
			long maxHLSz;
			int maxHLC;
			int maxLAC;
			long maxLAS;

			lock (_cs)
			{
				logDirectory = LogDirectory;
				logWildcard = ComputeLogWildcard();
				maxHLSz = MaxHistoricalLogfileSize;
				maxHLC = MaxHistoricalLogfileCount;
				maxLAC = MaxLogfileAttachmentCount;
				maxLAS = MaxLogfileAttachmentSize;
			}
			try
			{
				List<FileEntry> logfiles = EnumerateLogfiles(logDirectory, logWildcard);
				DeleteFilesOverSizeOrCount(logfiles, maxHLC, maxHLSz, "historical");

				// Attachments: Do a purge
				String attachedDir = Path.Combine(LogDirectory, BaseFilename + "_attachments");
				if (Directory.Exists(attachedDir))
				{
					logfiles = EnumerateLogfiles(attachedDir, "*.*");
					DeleteFilesOverSizeOrCount(logfiles, maxLAC, maxLAS, "attached");
				}
			}
			catch (Exception ex)
			{
				DebugLog("PurgeHistoricalLogfiles() - Unexpected exception: {0}", ex);
			}
		}

		protected struct FileEntry
		{
			public FileEntry(string filename, DateTime creationTime, long size)
			{
				_Filename = filename;
				_CreationTime = creationTime;
				_Size = size;
			}
			public string _Filename;
			public DateTime _CreationTime;
			public long _Size;
		}

		protected virtual List<FileEntry> EnumerateLogfiles(string path, string wildcard)
		{
			List<FileEntry> logfiles = new List<FileEntry>();

			try
			{
				// TopDirectoryOnly keeps the attachments subdirectory out of the historical log
				// enumeration.
				string[] sortedfilesNames = Directory.GetFiles(path, wildcard, SearchOption.TopDirectoryOnly);

				foreach (string filename in sortedfilesNames)
				{
					FileEntry fe = GetFileEntry(filename);
					logfiles.Add(fe);
				}
			}
			catch (Exception ex)
			{
				DebugLog("PurgeThread - Unexpected exception in EnumerateLogfiles: {0}", ex);
			}

			// We actually want to purge the OLDEST files first, but the oldest files
			// will typically correspond to the larger PID #'s (generally) since
			// the PID eventually rolls over to 0000.  
			if (logfiles.Count > 1)
			{
				logfiles.Sort(new OldestToNewestDateTimeFileEntryComparer());
			}

			return logfiles;
		}

		protected FileEntry GetFileEntry(string fqFilename)
		{
			long sz = 0;
			// A file whose information cannot be read gets MinValue and size 0, so it sorts as the
			// oldest and is the first to be deleted.
			DateTime tm = DateTime.MinValue;
			try
			{
				FileInfo fi = new FileInfo(fqFilename);
				tm = fi.CreationTimeUtc;
				sz = fi.Length;
			}
			catch (Exception ex)
			{
				DebugLog("GetFileEntry() - file {0}, unexpected exception {1}", fqFilename, ex);
			}

			return new FileEntry(fqFilename, tm, sz);
		}

		protected class OldestToNewestDateTimeFileEntryComparer : IComparer<FileEntry>
		{
			public int Compare(FileEntry x, FileEntry y)
			{
				// We actually want to sort from oldest to the newest, so reverse the src and dst rather than
				// specifying a direction, which is tricky given that the sort is typically quicksort, which
				// isn't a stable sort method.
				return y._CreationTime.CompareTo(x._CreationTime);
			}
		}
	}
}
