namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// What a toast button asks the notifier (DradaDor) to do.
    /// </summary>
    public enum ButtonAction
    {
        OkSSP,
        OkOpenGalrizoReboot,
        KnowMorePluginInfo
    }

    /// <summary>
    /// Silent update state reported to the tray.
    /// </summary>
    public enum SilentAuStatus
    {
        IDLE,
        DOWNLOADING,
        DOWNLOADED
    }

    /// <summary>
    /// The toast the updater hands to the notifier on its command line.
    /// </summary>
    public class NotificationData
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string ButtonText { get; set; }
        public ButtonAction ButtonAction { get; set; }
        public string KnowMoreButtonText { get; set; }
        public ButtonAction KnowMoreButtonAction { get; set; }
        public bool IsUpdateInstallInProgress { get; set; }
        public bool HideOkOpencwaRebootButton { get; set; }
        public bool HideKnowMoreButton { get; set; }
    }
}
