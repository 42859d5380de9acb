using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// What a launch file is launched with: the store it came from, the user, when, and where to put the file.
    /// </summary>
    public class LauncherContext
    {
        public string Content { get; set; }
        public string CmdLine { get; set; }
        public string StoreURL { get; set; }
        public string StoreSR { get; set; }
        public string Username { get; set; }
        /// <summary>Milliseconds since 1970 UTC, without decimals.</summary>
        public string LaunchTime { get; set; }
        /// <summary>The folder the file is written to; empty means the launch-file cache folder.</summary>
        public string FileLocation { get; set; }
        public string IsCloudStore { get; set; }
        public bool IsBackgroundSilentLaunch { get; set; }
    }

    public interface IICALauncher
    {
        /// <summary>
        /// Writes the launch file.
        /// </summary>
        void PrepareICA(LauncherContext context);

        /// <summary>
        /// Hands the written file to the session engine.
        /// </summary>
        void Launch(string launchedFrom, string transactionId);
    }

    public static class ICALauncherFactory
    {
        public enum ICALauncherType
        {
            /// <summary>The file is only saved.</summary>
            IcaFileHandler,
            /// <summary>The file is saved and the session engine started with it.</summary>
            IcaClientHandler,
            /// <summary>As IcaClientHandler, for the reconnect of an open session.</summary>
            Reconnect
        }

        public static IICALauncher GetICALauncher(ICALauncherType type)
        {
            return new IcaLauncher(type);
        }

        /// <summary>
        /// Writes the file as "&lt;guid&gt;.ica" and starts the session engine (Config.ObrotroICAPath)
        /// with its path, as the file's shell association would.
        /// </summary>
        private class IcaLauncher : IICALauncher
        {
            private readonly ICALauncherType type;

            public IcaLauncher(ICALauncherType type)
            {
                this.type = type;
            }

            public string FilePath { get; private set; }

            public void PrepareICA(LauncherContext context)
            {
                string folder = string.IsNullOrEmpty(context.FileLocation) ? Config.GetIcaFileCacheDirectory() : context.FileLocation;
                Directory.CreateDirectory(folder);
                FilePath = Path.Combine(folder, Guid.NewGuid() + ".ica");
                File.WriteAllText(FilePath, context.Content, new UTF8Encoding(false));
                Logger.Tracer.Launch.Trace("Launch file written to {0}", FilePath);
            }

            public void Launch(string launchedFrom, string transactionId)
            {
                if (type == ICALauncherType.IcaFileHandler)
                    return;
                string engine = Config.ObrotroICAPath;
                if (string.IsNullOrEmpty(engine))
                    throw new InvalidOperationException("No session engine is installed");
                Logger.Tracer.Launch.Trace("Start {0} with {1} (from {2}, transaction {3})", engine, FilePath, launchedFrom, transactionId);
                Process.Start(new ProcessStartInfo(engine.Replace('\\', Path.DirectorySeparatorChar), "\"" + FilePath + "\"") { UseShellExecute = false });
            }
        }
    }
}
