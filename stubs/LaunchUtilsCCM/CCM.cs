// Stand-in for the managed wrapper over the session engine's native session control (CCM).
// Disconnect and logoff have nothing to act on here and answer Success. The number of active
// sessions is the number of "*.session" files in the folder where the session-engine stand-in
// records the sessions it runs: the folder named by the environment variable
// DAZZLE_SESSION_ENGINE_DIR. With no such variable or folder there are no sessions. A lease launch
// is ended by ending the session engine process that runs it.
using System;
using System.Diagnostics;
using System.IO;

namespace Dazzle.LaunchUtils
{
    public static class CCM
    {
        public enum ErrorCode
        {
            Success = 0
        }

        public const string SessionFolderVariable = "DAZZLE_SESSION_ENGINE_DIR";

        public static int DisconnectAllSessions(string icaPath)
        {
            return (int)ErrorCode.Success;
        }

        public static int DisconnectUserSessions(string icaPath, string username, string domain)
        {
            return (int)ErrorCode.Success;
        }

        public static int LogoffAllSessions(string icaPath)
        {
            return (int)ErrorCode.Success;
        }

        public static int GetNumberOfActiveSessions(string icaPath)
        {
            string folder = Environment.GetEnvironmentVariable(SessionFolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return 0;
            return Directory.GetFiles(folder, "*.session").Length;
        }

        /// <summary>
        /// Ends a lease launch: the session id is the process id of the session engine running it.
        /// </summary>
        public static int TerminateCLLaunch(long clSessionId)
        {
            try
            {
                Process.GetProcessById((int)clSessionId).Kill();
            }
            catch (ArgumentException)
            {
                // the launch has already ended
            }
            return (int)ErrorCode.Success;
        }
    }
}
