/*
 * Writes each message whose level is at or above _Severity as one rendered line to the supplied
 * TextWriter, using the field list set in the constructor. A null message flushes the writer
 * instead. Dispose disposes the writer, so the logger takes ownership of it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Alvovio.Logging
{
    public class TextWriterLogger : FieldLogWriter, IDisposable
    {
        TextWriter _Writer;

        public TextWriterLogger(TextWriter writer)
        {
            _Writer = writer;

            this._Fields.AddRange(new string[] { "DateTime", "AppName", "ThreadName", "MessageType", "Category", "Indent", "Message" });
        }

        public override void Instance_OnMessage(object sender, ILogMessage ea)
        {
            if (ea == null)
            {
                _Writer.Flush();
                return;
            }
            // Compares the level's integer value, so every level numbered at or above the
            // threshold is written.
            if ((int)ea.MessageType >= _Severity)
            {
                this.Writer.WriteLine(this.RenderMessage(ea));
            }
        }

        public TextWriter Writer
        {
            get { return _Writer; }
            set { _Writer = value; }
        }


        public void Dispose()
        {
            if (_Writer != null)
            {
                _Writer.Dispose();
            }
        }
    }
}
