using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Newtonsoft.Json;

namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// Launches from a cached connection lease: the session engine gets the lease launch arguments.
    /// </summary>
    public static class CLLaunchUtils
    {
        /// <summary>The session engine's exit codes for a lease launch that failed and for a lease that has expired.</summary>
        public const int LeaseFailedExitCode = 1, LeaseExpiredExitCode = 3;

        /// <summary>
        /// Writes the arguments (CL_* keys) as "&lt;guid&gt;.cllaunch" JSON in the launch-file cache folder
        /// and starts the session engine with "-lease &lt;file&gt;"; the session id is the engine's process id.
        /// </summary>
        public static void LaunchViaCLFile(Dictionary<string, string> clLaunchArgs, ref long sessionId)
        {
            string engine = Config.ObrotroICAPath;
            if (string.IsNullOrEmpty(engine))
                throw new InvalidOperationException("No session engine is installed");
            string folder = Config.GetIcaFileCacheDirectory();
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Guid.NewGuid() + ".cllaunch");
            File.WriteAllText(file, JsonConvert.SerializeObject(clLaunchArgs), new UTF8Encoding(false));
            Process engineProcess = Process.Start(new ProcessStartInfo(engine.Replace('\\', Path.DirectorySeparatorChar), "-lease \"" + file + "\"") { UseShellExecute = false });
            sessionId = engineProcess.Id;
            // The result is raised once, whether the engine ends before or after its exit is watched.
            int raised = 0;
            EventHandler ended = (sender, e) =>
            {
                if (Interlocked.Exchange(ref raised, 1) == 0)
                {
                    RaiseLaunchResult(clLaunchArgs, engineProcess.ExitCode);
                }
            };
            engineProcess.EnableRaisingEvents = true;
            engineProcess.Exited += ended;
            if (engineProcess.HasExited)
            {
                ended(engineProcess, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hands how the engine's run ended to the callbacks registered for the resource: a telemetry launch reports
        /// success or failure; a failed lease launch goes on with a launch file, or reconnects to the store when the
        /// lease has expired. An engine ended otherwise (a cancelled launch ends it) raises nothing.
        /// </summary>
        private static void RaiseLaunchResult(Dictionary<string, string> clLaunchArgs, int exitCode)
        {
            LaunchHandler handler = LaunchHandler.Get(clLaunchArgs["CL_RESOURCEID"]);
            if (handler == null)
            {
                return;
            }
            if (clLaunchArgs.ContainsKey("CL_TELEMETRY_LAUNCH"))
            {
                handler.RaiseTelemetryLaunchResult(exitCode == 0);
            }
            else if (exitCode == LeaseExpiredExitCode)
            {
                handler.RaiseCLExpired();
            }
            else if (exitCode == LeaseFailedExitCode)
            {
                handler.RaiseResumeIcaLaunch();
            }
        }
    }
}
