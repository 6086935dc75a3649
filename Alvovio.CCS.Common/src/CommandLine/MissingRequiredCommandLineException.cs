/*
 * Exception that CommandLine.Validate throws when a parameter of type Required has no value, with
 * a message naming it as /Name; its constructors only pass their arguments to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Alvovio.CCS.Common.CommandLine
{
	[Serializable]
	public class MissingRequiredCommandLineException
		: Exception
	{
		public MissingRequiredCommandLineException()
			: base()
		{ }

		public MissingRequiredCommandLineException(string message)
			: base(message)
		{ }

		public MissingRequiredCommandLineException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		protected MissingRequiredCommandLineException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
