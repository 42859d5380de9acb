using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// Launches from a cached connection lease: the session engine gets the lease launch arguments.
    /// </summary>
    public static class CLLaunchUtils
    {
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
        }
    }
}
