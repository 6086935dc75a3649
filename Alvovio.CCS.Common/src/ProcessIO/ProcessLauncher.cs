/*
 * Runs a program to completion and returns its exit code, with its standard output collected line
 * by line. By default the program is wrapped in a cmd.exe call that merges stderr into stdout.
 * Output is read asynchronously into an OutputHandler while the caller's thread polls for exit,
 * and the process is killed if CancelProcess was called from another thread.
 */
using System;
using System.Diagnostics;
using System.Text;
using Alvovio.CCS.Common.Logging;


namespace Alvovio.CCS.Common.ProcessIO
{
    class ProcessLauncher
    {
        // Methods

        public ProcessLauncher ()
        {
            // Uses the "Process" category, so verbose traces go to the "Process_Debug" logger.
            Log = new LogHelper("Process");
            ManuallyRedirectStdErrToStdOut = true;
        }

        public void
        CancelProcess ()
        {
            CancelRequested = true;
        }

        public int
        RunProgram (string exe, string cmdline, string workingdir, out StringBuilder output)
        {
            int exitCode = 0;
            // A cancel applies to one run; each run starts uncancelled.
            CancelRequested = false;

            using(new Alvovio.Logging.ScopeLogger())
            {
                if(ManuallyRedirectStdErrToStdOut)
                {
                    Log.Debug.Verbose("Invoking process using cmd.exe shell so that stderr can be redirected to stdout");
                    // E.g. exe C:\t\a.exe with cmdline "-x 1" becomes cmd.exe /c ""C:\t\a.exe" -x
                    // 1" 2>&1: the inner quotes keep a path with spaces whole, the outer pair
                    // wraps the whole command for cmd, and 2>&1 sends stderr into the captured
                    // stdout.
                    cmdline = string.Format("/c \"\"{0}\" {1}\" 2>&1", exe, cmdline);
                    exe = "cmd.exe";
                }

                using (Process p = new Process())
                {
                    OutputHandler oh = new OutputHandler();

                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    // Stderr is not captured here; it reaches the output only through the cmd.exe
                    // merge above.
                    p.StartInfo.RedirectStandardError = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.FileName = exe;
                    p.StartInfo.Arguments = cmdline;
                    p.StartInfo.WorkingDirectory = workingdir;
                    p.OutputDataReceived += new DataReceivedEventHandler(oh.OnOutputDataReceived);

                    Log.Debug.Verbose("Process.StartInfo.FileName         = {0}", p.StartInfo.FileName);
                    Log.Debug.Verbose("Process.StartInfo.Arguments        = {0}", p.StartInfo.Arguments);
                    Log.Debug.Verbose("Process.StartInfo.WorkingDirectory = {0}", p.StartInfo.WorkingDirectory);

                    Log.Debug.Verbose("Starting process");
                    p.Start();
                    Log.Debug.Verbose("Process started");

                    Log.Debug.Verbose("Begining asynchronous output read");
                    // Reading starts after Start and before the wait loop, so the program is not
                    // left blocked on a full output pipe.
                    p.BeginOutputReadLine();

                    Log.Debug.Verbose("Waiting for process to exit");
                    // Cancellation is checked every 2 seconds, so a kill can come up to that long
                    // after CancelProcess.
                    int timeout = 2000; // 2 seconds
                    do
                    {
                        if(CancelRequested)
                        {
                            // Kill is repeated on each poll until the wait sees the process exit.
                            p.Kill();
                        }
                    }
                    while(!p.WaitForExit(timeout));
                    // The untimed wait also waits for the asynchronous reader to reach the end of
                    // the output, so the last lines are not lost.
                    p.WaitForExit();
                    Log.Debug.Verbose("Process exited");

                    exitCode = p.ExitCode;

                    // Each line of the program's output ends with a line break.
                    output = oh.Data;
                }//using process
            }

            return exitCode;
        }//RunProgram


        // Properties

        public LogHelper Log { get; set; }
        /// <summary>
        /// When false, the program runs directly and only stdout is collected.
        /// </summary>
        public bool ManuallyRedirectStdErrToStdOut { get; set; }

        public bool CancelRequested { get; private set; }


        // Inner classes

        private class OutputHandler
        {
            public OutputHandler()
            {
                Data = new StringBuilder();
            }


            // Properties

            public StringBuilder Data { get; set; }


            // Methods

            public void
            OnOutputDataReceived (object sender, DataReceivedEventArgs e)
            {
                // The end of the output comes as null and adds nothing.
                if (e.Data != null)
                {
                    Data.AppendLine(e.Data);
                }
            }//OnOutputDataReceived
        }///class OutputHandler
    }//class ProcessLauncher

}//namespace Alvovio.CCS.Common.ProcessIO
