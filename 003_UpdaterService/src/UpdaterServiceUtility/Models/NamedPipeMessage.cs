namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// Kinds of messages on the updater service pipe; Newtonsoft writes them as numbers, so the order is the wire format.
    /// </summary>
    public enum MessageType
    {
        None = 0,
        FindUpdate = 1,
        UpdatesFound = 2,
        UpdateInstallationFinished = 3,
        UpdaterDisconnect = 4,
        StartAppProtection = 5
    }

    /// <summary>
    /// One JSON line on the updater service pipe.
    /// </summary>
    public class NamedPipeMessage
    {
        public MessageType MessageType { get; set; }
    }

    /// <summary>
    /// UpdatesFound request: the RTME installer the service is to download and install.
    /// </summary>
    public class UpdateMessage : NamedPipeMessage
    {
        public string UpdateFilePath { get; set; }
    }

    /// <summary>
    /// The service's answer: 0 or an installer exit code, int.MaxValue on failure.
    /// </summary>
    public class InstallationMessage : NamedPipeMessage
    {
        public uint ExitCode { get; set; }
    }
}
