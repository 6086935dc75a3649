/*
 * The read-only data one log entry carries: its origin (process, assembly, file, line, method,
 * type, thread, host and user), its time, level, category and text, its indentation depth and an
 * optional attachment.
 */
using System;

namespace Alvovio.Logging
{
    public interface ILogMessage
    {
        String AppName
        {
            get;
        }

        Int32 ProcessID
        {
            get;
        }

        string AssemblyName
        {
            get;
        }

        string FileName
        {
            get;
        }

        string HostName
        {
            get;
        }

        Int32 LineNumber
        {
            get;
        }

        /// <summary>
        /// The console writer shows the category name in brackets only when it is non-empty.
        /// </summary>
        ILogMessageCategory Category
        {
            get;
        }

        String Message
        {
            get;
        }

        LogMessageLevels MessageType
        {
            get;
        }

        string MethodName
        {
            get;
        }

        string RunningType
        {
            get;
        }

        string ThreadName
        {
            get;
        }

        Int32 ManagedThreadId
        {
            get;
        }

        DateTime Time
        {
            get;
        }

        string TypeName
        {
            get;
        }

        string UserName
        {
            get;
        }

        /// <summary>
        /// The console writer indents a message by three spaces per level.
        /// </summary>
        Int32 IndentLevel
        {
            get;
        }

        string AttachmentName
        {
            get;
        }

        bool TakeOwnershipOfAttachments
        {
            get;
        }
    }
}
