/*
 * Exception for report export failures; the constructor that takes only an inner exception gives
 * it an empty message.
 */
using System;

namespace Alvovio.CCS.Common.Exceptions
{
    public class ExportReportException
        :Exception
    {
        public ExportReportException()
            : base()
        {}

        public ExportReportException(System.Exception innerException)
            :base(String.Empty,innerException)
        {}

        public ExportReportException(System.String message)
            : base(message)
        {}
    }
}
