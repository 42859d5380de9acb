// Stand-in for the managed wrapper over the session engine's native session control (CCM).
// The active sessions are the "*.session" files in the folder where the session-engine stand-in
// records the sessions it runs: the folder named by the environment variable
// DAZZLE_SESSION_ENGINE_DIR. With no such variable or folder there are no sessions. Disconnecting
// or logging off ends the sessions (one user here, so a user's sessions are all of them): their
// records are removed, and the answer is Failed when one could not be. A lease launch is ended by
// ending the session engine process that runs it.
using System;
using System.Diagnostics;
using System.IO;

namespace Dazzle.LaunchUtils
{
    public static class CCM
    {
        public enum ErrorCode
        {
            Success = 0,
            Failed = 1
        }

        public const string SessionFolderVariable = "DAZZLE_SESSION_ENGINE_DIR";

        public static int DisconnectAllSessions(string icaPath)
        {
            return EndSessions();
        }

        public static int DisconnectUserSessions(string icaPath, string username, string domain)
        {
            return EndSessions();
        }

        public static int LogoffAllSessions(string icaPath)
        {
            return EndSessions();
        }

        public static int GetNumberOfActiveSessions(string icaPath)
        {
            return Sessions().Length;
        }

        /// <summary>
        /// The session-engine stand-in's records of the sessions it runs ("&lt;application&gt;.session"); also the running
        /// apps the updater's helper stand-in lists.
        /// </summary>
        public static string[] Sessions()
        {
            string folder = Environment.GetEnvironmentVariable(SessionFolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return new string[0];
            return Directory.GetFiles(folder, "*.session");
        }

        private static int EndSessions()
        {
            var result = ErrorCode.Success;
            foreach (string session in Sessions())
            {
                try
                {
                    File.Delete(session);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    result = ErrorCode.Failed;
                }
            }
            return (int)result;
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
