// Stand-in for the managed wrapper over the session engine's native session control (CCM).
// Disconnect and logoff have nothing to act on here and answer Success. The number of active
// sessions is the number of "*.session" files in the folder where the session-engine stand-in
// records the sessions it runs: the folder named by the environment variable
// DAZZLE_SESSION_ENGINE_DIR. With no such variable or folder there are no sessions.
using System;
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

        public static int TerminateCLLaunch(string clSessionId)
        {
            return (int)ErrorCode.Success;
        }
    }
}
