// Stands in for the always-on log proxy (Dazzle.BaseClassLibrary.AoLogProxy.AoLog), the managed wrapper of the
// product's native always-on log session. Here the session is a file, <local app data>/Obrotro/AoLogs/<program>.aolog,
// that records the session's start, the providers enabled in it and its stop.
using System;
using System.Diagnostics;
using System.IO;

namespace Dazzle.BaseClassLibrary.AoLogProxy
{
    public static class AoLog
    {
        /// <summary>
        /// The Win32 code returned when no session was started.
        /// </summary>
        public const int ERROR_INVALID_HANDLE = 6;

        private static readonly object sync = new object();
        private static StreamWriter session;

        /// <summary>
        /// The folder of the session files.
        /// </summary>
        public static string Directory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "AoLogs"); }
        }

        public static int CtxAoLogStart()
        {
            lock (sync)
            {
                if (session == null)
                {
                    System.IO.Directory.CreateDirectory(Directory);
                    string path = Path.Combine(Directory, Process.GetCurrentProcess().ProcessName + ".aolog");
                    session = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                }
                return Record("start pid " + Process.GetCurrentProcess().Id);
            }
        }

        public static int CtxAoLogEnableProvider(Guid provider)
        {
            lock (sync)
            {
                return Record("provider " + provider.ToString("B"));
            }
        }

        public static int CtxAoLogStop()
        {
            lock (sync)
            {
                int ret = Record("stop");
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }
                return ret;
            }
        }

        private static int Record(string line)
        {
            if (session == null)
            {
                return ERROR_INVALID_HANDLE;
            }
            session.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, line);
            return 0;
        }
    }
}
