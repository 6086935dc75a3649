/*
 * Creates a stream on a fresh random name in the system temp folder through a caller-supplied
 * factory. On Dispose it releases the stream through Core.Dispose and hands the file to
 * FileDeleteSubsystem. The factory decides how the file is opened; this class only picks the name,
 * keeps the stream and cleans up.
 */
using System;
using System.IO;
using Alvovio.CCS.Common.Logging;
using Alvovio.CCS.Common.Threading;


namespace Alvovio.CCS.Common.IO
{
    public class AutoCleanupTempStream<T>
        : IDisposable where T : class, IDisposable
    {
        // Types

        public delegate U CreateFileStream<U> (string fileName) where U : IDisposable;


        // Data

        protected string _filename;
        protected T      _stream;


        // Methods

        public AutoCleanupTempStream (CreateFileStream<T> createFunc)
        {
            // Retries with a new random name while the name is taken; a factory that throws ends
            // the constructor with its exception.
            while(true)
            {
                // GetRandomFileName gives a new name on each pass, and an existing file with that
                // name sends the loop round again.
                _filename = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

                try
                {
                    if(!File.Exists(_filename))
                    {
                        _stream = createFunc(_filename);
                        break;
                    }
                }
                catch(Exception ex)
                {
                    MyLogging.Log.Error(ex, "AutoCleanupTempStream() - Failed to create stream [{0}]", _filename);
                    throw;
                }
            }//while(true)
        }


        public string Filename { get { return _filename; } }

        public T Stream { get { return _stream; } }

        public void
        DisposeStream ()
        {
            Core.Dispose(ref _stream, MyLogging.Log, "AutoCleanupTempStream() - disposing stream");
        }

        public void
        Dispose ()
        {
            // The stream is released through DisposeStream before the file is submitted for
            // deletion.
            DisposeStream();

            if(_filename != null && File.Exists(_filename))
            {
                FileDeleteSubsystem.Instance().Submit(_filename);
            }
        }
    }
}
