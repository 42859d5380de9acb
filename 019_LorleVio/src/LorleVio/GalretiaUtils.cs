/*
 * Process-level helpers for reporting the Windows version, checking whether the current user is in
 * the Administrators role, starting an external program and copying one stream into another.
 * LaunchProcess signals success with an empty string and failure with error text. It waits for the
 * child and inspects the exit code only when asked. CopyStream rewinds its input and reports
 * success only if a number of bytes equal to the input's length was written.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Principal;

namespace LorleVio
{
    public class GalretiaUtils
    {
        public static OperatingSystem GetOS()
        {
            return Environment.OSVersion;
        }

        public static bool IsWinVistaOrHigher()
        {
            // Major version 5 covers Windows XP and Server 2003, and 6 begins with Vista, so 6.1
            // gives true and 5.1 false.
            return (GetOS().Version.Major > 5);
        }

        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // Under UAC, a non-elevated token of an administrator reports false here.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static string LaunchProcess(string processName, string args, bool bWaitForExit = false, bool bRunAs = false)
        {
            string retVal = string.Empty;
            int exitCode = -1;
            try
            {
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = processName;
                proc.StartInfo.Arguments = args;
                proc.StartInfo.CreateNoWindow = true;

                // Elevation through the runas verb requires UseShellExecute, which rules out
                // redirected output, so this branch never captures the child's text.
                if (bRunAs)
                {
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    // set verb option for running as administrator
                    proc.StartInfo.Verb = "runas";
                }
                else
                {
                    proc.StartInfo.RedirectStandardError = true;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.UseShellExecute = false;
                }

                // When not waiting, success means only that Start returned true; the child's exit
                // code is never read.
                bool bRC = proc.Start();

                if (bWaitForExit)
                {
                    // Standard error is drained asynchronously while standard output is read
                    // synchronously. This way a child that fills one pipe cannot block while this
                    // process waits on the other.
                    var stdErrTask = bRunAs ? null : proc.StandardError.ReadToEndAsync();
                    string stdOutText = bRunAs ? null : proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                    exitCode = proc.ExitCode;
                    // A zero exit code leaves retVal empty, which the caller reads as success.
                    if( exitCode != 0 )
                    {
                        if( bRunAs)
                        {   // We cannot read stdout and stderr at the same time for the process started as Administrator
                            retVal = "Unknown Error";
                        }
                        else
                        {
                            // Output is reported only for a nonzero exit code. Error text comes before
                            // standard output in the result.
                            using (StreamReader stdErrReader = proc.StandardError)
                            {
                                using (StreamReader stdOutReader = proc.StandardOutput)
                                {
                                    retVal += stdErrTask.Result;
									retVal += stdOutText;
                                }
                            }
                            retVal = string.IsNullOrEmpty(retVal) ? "Unknown Error" : retVal;
                        }
                    }
                }
                else
                    retVal = bRC ? string.Empty : "Unknown Error";
            }
            catch (Exception exp)
            {
                // Any exception, such as a missing executable or a declined elevation prompt,
                // becomes the returned text.
                retVal = exp.Message;
            }

            return retVal;
        }

        /// <summary>
        /// This method can be used for copying a file from the source to destination.
        /// </summary>
        /// <param name="inputStream">This refers to the InputStream for the original source file.</param>
        /// <param name="outputStream">This refers to the OutputStream for the destination file.</param>
        /// <returns>TRUE - On success and FALSE - On Failure</returns>
        public static bool CopyStream(Stream inputStream, Stream outputStream)
        {
            // The buffer is at most 4096 bytes and shrinks to the input length for short input, so
            // a 10000-byte input is copied as 4096, 4096 and 1808 bytes. An empty input gets a
            // zero-length buffer, the first Read returns 0, and the method returns true.
            long bufferSize = inputStream.Length < 4096 ? inputStream.Length : 4096;
            byte[] buffer = new byte[bufferSize];

            int bytesWritten = 0;
            long totalBytesWritten = 0;
            // The input must be seekable with a known Length, and copying always starts from its
            // beginning, not from the current position.
            inputStream.Seek(0, SeekOrigin.Begin);
            while ((bytesWritten = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                try
                {
                    outputStream.Write(buffer, 0, bytesWritten);
                    totalBytesWritten += bytesWritten;
                }
                catch (Exception ex)
                {
                    Logging.IncidentLog.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                    break;
                }
            }

            if (totalBytesWritten != inputStream.Length)
                return false;

            return true;
        }
    }
}
