using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace Dazzle.Model
{
    /// <summary>
    /// Values of the VPrefer setting (Config.VpreferEnable): read local-app data for every client,
    /// or only for pass-through clients.
    /// </summary>
    public enum VerifyPassthroughClient
    {
        Reg = 1,
        VerifyAndReg = 2
    }

    /// <summary>
    /// Tells whether this client runs inside a published session (the Windows session name starts
    /// with "ICA" and the session's key names the published app or desktop), so the client does not
    /// connect to the session it runs in.
    /// </summary>
    public class PassthroughClientHelper : IPassthroughClientHelper
    {
        private const string SessionKeyPattern = "SOFTWARE\\Obrotro\\Ica\\Session\\{0}\\Connection";
        private static PassthroughClientHelper _instance;

        public static PassthroughClientHelper GetPassthroughClientHelper()
        {
            return _instance ?? (_instance = new PassthroughClientHelper());
        }

        private PassthroughClientHelper()
        {
            string sessionName = Environment.GetEnvironmentVariable("SESSIONNAME");
            if (sessionName != null && sessionName.StartsWith("ICA", StringComparison.OrdinalIgnoreCase))
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(SessionKeyPattern, Process.GetCurrentProcess().SessionId)))
                {
                    PublishedAppName = key?.GetValue("PublishedName") as string;
                }
            }
            // Without the published name there is nothing to keep away from.
            IsPassthroughClient = !string.IsNullOrEmpty(PublishedAppName);
        }

        public bool IsPassthroughClient { get; private set; }

        public string PublishedAppName { get; private set; }

        public bool IsAppLaunchAllowed(string appName)
        {
            return !IsPassthroughClient || appName == null || !appName.EndsWith(PublishedAppName, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsConnectionToResourceAllowed(IResource resource)
        {
            return IsAppLaunchAllowed(resource?.RID);
        }
    }
}
