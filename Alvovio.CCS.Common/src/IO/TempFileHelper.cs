/*
 * Hands out unique temp file names from numbered subdirectories under a root folder in the system
 * temp path, named from a hash of the process name and user name. The static constructor purges a
 * root left by an earlier run, or resumes numbering after its highest subdirectory, then opens the
 * first subdirectory. GetTempFileNameEx asks Windows GetTempFileName for a new file there; when
 * Windows reports that the file exists, it moves to the next numbered subdirectory and tries
 * again, all under one lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Collections.Generic;
using Alvovio.CCS.Common.Logging;


namespace Alvovio.CCS.Common.IO
{
    public class TempFileHelper
    {
        private static string _currentTempDir;
        private static string _rootTempDir;
        private static object lockObject = new object();
        /// <summary>
        /// Number of the current subdirectory; it is -1 before the first one, so the first
        /// subdirectory made is "0".
        /// </summary>
        private static long directorySeq = -1L;

        static TempFileHelper()
        {
            string userName = WindowsIdentity.GetCurrent().Name;
            // Combining process name and user name lets different process and user pairs normally
            // get different root folders, written as the hash in hex.
            int hashCode = (Process.GetCurrentProcess().ProcessName + userName).GetHashCode();
            _rootTempDir = Path.Combine(Path.GetTempPath(), "SYVENOR-CCS." + hashCode.ToString("x"));

            MyLogging.Log.Message("TempFileHelper() - root temp directory [{0}]", _rootTempDir);

            if (Directory.Exists(_rootTempDir))
            {
                MyLogging.Log.Message("TempFileHelper() - purging temp directory [{0}]", _rootTempDir);
                _purgeEntireDir();
            }

            // CreateDirectory does nothing if the root is still there after a skipped or failed
            // purge.
            Directory.CreateDirectory(_rootTempDir);
            _createAndChangeTempDir();
        }

        public static string GetTempFileNameEx()
        {
            new FileIOPermission(FileIOPermissionAccess.Write, _currentTempDir).Demand();
            // 260 characters is the Windows MAX_PATH buffer that the native call writes the full
            // file name into.
            StringBuilder lpBuffer = new StringBuilder(260);
            lock (lockObject)
            {
                while (true)
                {
                    try
                    {
                        // With a unique value of 0, GetTempFileName makes the name itself, creates
                        // an empty file, and returns 0 on failure.
                        if (0 == Win32Native.GetTempFileName(_currentTempDir, "tmp", 0, lpBuffer))
                        {
                            Win32Native.WinIOError(_currentTempDir);
                        }

                        return lpBuffer.ToString();
                    }
                    catch (FileAlreadyExistException)
                    {
                        // On a file-exists error the next numbered subdirectory becomes current
                        // and the loop retries; if none can be made, the exception goes to the
                        // caller.
                        if (_createAndChangeTempDir())
                        {
                            continue;
                        }

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Moves _currentTempDir to the next number that has no folder yet and creates it; existing
        /// folders, and numbers whose creation throws, are skipped.
        /// </summary>
        private static bool _createAndChangeTempDir()
        {
            // The post-increment compares the old value, so the number tried is always one past
            // the last one used; from -1 the first number tried is 0.
            while (directorySeq++ < 0xffff)
            {
                try
                {
                    _currentTempDir = Path.Combine(_rootTempDir, directorySeq.ToString());
                    MyLogging.Log.Message("TempFileHelper() - changing current temp directory [{0}]", _currentTempDir);

                    if (!Directory.Exists(_currentTempDir))
                    {
                        MyLogging.Log.Message("TempFileHelper() - new current temp directory [{0}]", _currentTempDir);
                        Directory.CreateDirectory(_currentTempDir);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    MyLogging.Log.Error(ex, "_createAndChangeTempDir() - current temp directory [{0}]", _currentTempDir);
                }
            }

            // A number of 0xffff or more counts as failure, including a loop that ran out and left
            // directorySeq at 0x10000.
            if (directorySeq >= 0xffff)
            {
                MyLogging.Log.Error("TempFileHelper() - the number of sub-directories is too big [{0}]", directorySeq);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the whole root only when this is the single running process with its name, since
        /// another process with that name may be using the folder. When that check fails, or the
        /// delete fails, numbering resumes after the existing subdirectories instead.
        /// </summary>
        private static void _purgeEntireDir()
        {
            try
            {
                string curProcessName = Process.GetCurrentProcess().ProcessName;
                Process[] processesByName = Process.GetProcessesByName(curProcessName);
                if (processesByName.Length > 1)
                {
                    MyLogging.Log.Error("More than one process [{0}] exits with the same name [{1}], skiping the purging", processesByName.Length, curProcessName);
                    SetupDirectorySeq();                    
                }
                else
                {
                    Directory.Delete(_rootTempDir, true);
                }
            }
            catch (Exception ex)
            {
                MyLogging.Log.Error(ex, "_purgeEntireDir() - purging directory [{0}]", _rootTempDir);
                SetupDirectorySeq();
            }
        }

        /// <summary>
        /// Sets directorySeq to the largest numeric subdirectory name, so the next folder made is
        /// one higher; e.g. folders "0", "3" and "7" give 7, and the next folder is "8".
        /// Non-numeric names are ignored, and if none is numeric the value stays as it was.
        /// </summary>
        private static void SetupDirectorySeq()
        {
            string[] directories = Directory.GetDirectories(_rootTempDir, "*.*", System.IO.SearchOption.TopDirectoryOnly);
            List<long> dirIds = new List<long>();
            foreach(var d in directories)
            {
                long directoryId;
                if (long.TryParse(d.Substring(d.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar }) + 1), out directoryId))
                {
                    dirIds.Add(directoryId);
                }
            }
            dirIds.Sort(delegate(long x, long y) { return y == x ? 0 : (y > x ? 1 : -1); });
            if(dirIds.Count > 0)
            {
                directorySeq = dirIds[0];
            }
            MyLogging.Log.Message("SetupDirectorySeq() - directory sequence number [{0}], the number of existing directories [{1}]", directorySeq, dirIds.Count);
        }       

        private class Win32Native
        {
            [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
            internal static extern uint GetTempFileName(string tmpPath, string prefix, uint uniqueIdOrZero, StringBuilder tmpFileName);

            [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            internal static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, IntPtr va_list_arguments);
            
            internal static void WinIOError(string path)
            {
                WinIOError(Marshal.GetLastWin32Error(), path);
            }

            internal static void WinIOError(int errorCode, string maybeFullPath)
            {
                // Error 80 becomes FileAlreadyExistException, the one case GetTempFileNameEx
                // handles by changing subdirectory; every other code becomes an IOException.
                if (errorCode == 80)
                {
                    throw new FileAlreadyExistException(string.Format("The file exists. path - {0}", maybeFullPath));
                }

                throw new IOException(GetMessage(errorCode) + "File path - " + maybeFullPath, MakeHRFromErrorCode(errorCode));
            }

            private static int MakeHRFromErrorCode(int errorCode)
            {
                // Sets the high bits of 0x80070000 over the code; e.g. code 5 gives 0x80070005.
                return (-2147024896 | errorCode);
            }

            internal static string GetMessage(int errorCode)
            {
                StringBuilder buffer = new StringBuilder(0x200);
                IntPtr lpSource = new IntPtr(0);
                // FormatMessage writes the system text for the code into buffer and returns 0 on
                // failure, in which case a generic text with the number is used.
                if (FormatMessage(0x3200, lpSource, errorCode, 0, buffer, buffer.Capacity, lpSource) != 0)
                {
                    return buffer.ToString();
                }
                return string.Format("UnknownError_Num {0}", errorCode);
            }
        }

        [SerializableAttribute]
        [ComVisibleAttribute(true)]
        public class FileAlreadyExistException : IOException
        {
            public FileAlreadyExistException() : base() { }

            public FileAlreadyExistException(string message) : base(message) { }

            protected FileAlreadyExistException(SerializationInfo info, StreamingContext context)
                : base(info, context) { }

            public FileAlreadyExistException(string message, Exception innerException) :
                base(message, innerException) { }

            public FileAlreadyExistException(string message, int hresult)
                : base(message, hresult) { }
        }
    }
}
