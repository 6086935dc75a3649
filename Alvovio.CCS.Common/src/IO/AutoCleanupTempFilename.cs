/*
 * Gives the caller a temporary file name and, on Dispose, hands that file to FileDeleteSubsystem
 * if it exists; if no file was ever made under the name, disposal does nothing.
 */
using System;
using System.IO;

namespace Alvovio.CCS.Common.IO
{
    public class AutoCleanupTempFilename : IDisposable
    {
        private string _filename;

        public AutoCleanupTempFilename()
        {
            _filename = Utility.GetTempFilename();
        }

        public string Filename
        {
            get
            {
                return _filename;
            }
        }

        public void Dispose()
        {
            if (_filename != null && File.Exists(_filename))
            {
                FileDeleteSubsystem.Instance().Submit(_filename);
            }
        }
    }
}
