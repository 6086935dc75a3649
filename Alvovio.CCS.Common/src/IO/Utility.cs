/*
 * Static file helpers: the shared application-data folder, a buffered stream copy, a free
 * temporary file name, the executing assembly's folder, and a logger created on first use for the
 * errors that the last helper reports.
 */
using System;
using Alvovio.CCS.Common.Uri;
using Alvovio.Logging.Utility;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Alvovio.CCS.Common.IO
{
	public class Utility
    {
        static ClassLogger _log;

        /// <summary>
        /// Returns CommonApplicationData\Alvovio\CCS. The folder is created only when
        /// createIfNecessary is true.
        /// </summary>
        public static string GetCCSCommonAppDataDirectory(bool createIfNecessary)
        {
            string path = Path.Combine(Path.Combine(
                                           Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                           "Alvovio"), "CCS");
            if (createIfNecessary && !Directory.Exists(path))
            {
                // CreateDirectory also creates the Alvovio level when it is missing.
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static void CopyStream(Stream streamIn, Stream streamOut)
        {
            const int bufferSize = 10240;
            byte[] buffer = new byte[bufferSize];
            int bytesRead = 0;
            // Copies from each stream's current position until Read returns 0. Neither stream is
            // flushed, rewound or closed.
            while ((bytesRead = streamIn.Read(buffer, 0, bufferSize)) > 0)
            {
                streamOut.Write(buffer, 0, bytesRead);
            }
        }

        public static string GetTempFilename()
        {
            string path;
            // Only checks that the random name is not taken; no file is created, so the caller
            // must create it.
            do
            {
                path = Path.Combine(System.IO.Path.GetTempPath(), Path.GetRandomFileName());
            } while (File.Exists(path));

            return path;
        }

        /// <summary>
        /// Returns a path to the currently executing assembly (including assembly name)
        /// </summary>
        /// <returns>the path of the currently executing assembly (including assembly name) or null if not found</returns>
        public static string GetExecutingAssemblyPath()
        {
            try
            {
                string assemblyPath = UriHelper.RemoveUriPrefix(Assembly.GetExecutingAssembly().CodeBase);
                // Leading separators are trimmed after the URI prefix is removed, so
                // /C:/app/lib.dll becomes C:/app/lib.dll.
                assemblyPath = assemblyPath.TrimStart(new char[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar});

                // A relative path, a missing folder or any exception is logged and gives null.
                if (Path.IsPathRooted(assemblyPath)) {
                    // Returns the directory that contains the assembly, not the assembly file
                    // itself.
                    assemblyPath = Path.GetDirectoryName(assemblyPath);
                    if (Directory.Exists(assemblyPath)) {
                        return assemblyPath;
                    } else {
                        Log.Error("GetExecutingAssemblyPath - Assembly path \"{0}\" does not exist", assemblyPath);
                    }
                } else {
                    Log.Error("GetExecutingAssemblyPath - Assembly path \"{0}\" is not an absolute path", assemblyPath);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Retreiving currently-executing assembly path");
            }
            return null;
        }

        static ClassLogger Log
        {
            get
            {
                // Checking twice, with a lock on the type in between, makes concurrent first calls
                // share one logger. Interlocked.Exchange publishes the logger fully built.
                if (_log == null)
                {
                    lock(typeof(Utility))
                    {
                        if (_log == null)
                        {
                            Interlocked.Exchange(ref _log, new ClassLogger(Alvovio.CCS.Common.Logging.MyLogging.Log, "IO.Utility"));
                        }
                    }
                }
                return _log;
            }
        }
	}
}
