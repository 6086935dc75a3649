using System.Diagnostics;


namespace Alvovio.Logging
{
	public class EventLogger : LogWriterImpl
	{
		public override void Instance_OnMessage(object sender, ILogMessage ea)
		{
			if (ea != null)
			{
				//We check for message type before making a call to WriteRecord. On Multi-CPU machines
				//it is observed that the through put of the product is very badly hit if we check the message
				//type inside the individual methods like WriteRecord() and WriteAttachment().
				//This improves overall product throughput by
				//more than 50% in the case of multiple threads being logged on a multi-CPU machine.
				//This was not so apparent when all catgoires have the same type and hence Severity is a queried from
				//the lower level now instead of doing it in the upper layer.
				if((int)ea.MessageType >= _Severity)
				{
					// Each record is written using the message's AppName as the event source, and
					// event log write failures propagate to the caller.
					EventLog.WriteEntry(ea.AppName, ea.Message, EventLogType(ea.MessageType));
				}
			}
			else
			{
				// Ignore flush requests
			}
		}

 		/// <summary>
 		/// Verbose and any unknown level map to Information; Critical shares the Error entry type.
 		/// </summary>
 		private EventLogEntryType EventLogType(LogMessageLevels msgType)
		{
			EventLogEntryType eventLogType = EventLogEntryType.Information;

			switch (msgType)
			{
				case (LogMessageLevels.Error):
				case (LogMessageLevels.Critical):
					eventLogType = EventLogEntryType.Error;
					break;

				case (LogMessageLevels.Warning):
					eventLogType = EventLogEntryType.Warning;
					break;

				case (LogMessageLevels.Information):
					eventLogType = EventLogEntryType.Information;
					break;

				case (LogMessageLevels.Verbose):
				default:
					eventLogType = EventLogEntryType.Information;
					break;
			}

			return eventLogType;
		}

		public override void SetupLogConfiguration(ILogConfiguration logConfiguration)
		{
			base.SetupLogConfiguration(logConfiguration);
		}
	}
}
