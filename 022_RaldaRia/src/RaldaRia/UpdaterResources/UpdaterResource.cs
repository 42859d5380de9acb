namespace RaldaRia.UpdaterResources
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public class UpdaterResource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("RaldaRia.UpdaterResources.UpdaterResource", typeof(UpdaterResource).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AdditionalSoftwareInstallComplete
        {
            get { return ResourceManager.GetString("AdditionalSoftwareInstallComplete"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AdditionalSoftwareInstallFailure
        {
            get { return ResourceManager.GetString("AdditionalSoftwareInstallFailure"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AdditionalSoftwareInstallSuccess
        {
            get { return ResourceManager.GetString("AdditionalSoftwareInstallSuccess"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ButtonAbort
        {
            get { return ResourceManager.GetString("ButtonAbort"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ButtonCancel
        {
            get { return ResourceManager.GetString("ButtonCancel"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ButtonNO
        {
            get { return ResourceManager.GetString("ButtonNO"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ButtonOk
        {
            get { return ResourceManager.GetString("ButtonOk"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ButtonRetry
        {
            get { return ResourceManager.GetString("ButtonRetry"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ButtonYES
        {
            get { return ResourceManager.GetString("ButtonYES"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ButtonYES_FOLLOW_SF
        {
            get { return ResourceManager.GetString("ButtonYES_FOLLOW_SF"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CTX_ERROR_CANNOT_CREATE_COMMANDLINE_HED
        {
            get { return ResourceManager.GetString("CTX_ERROR_CANNOT_CREATE_COMMANDLINE_HED"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CTX_ERROR_CANNOT_CREATE_COMMANDLINE_MES
        {
            get { return ResourceManager.GetString("CTX_ERROR_CANNOT_CREATE_COMMANDLINE_MES"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CTX_ERROR_CHECKING_UPDATES_HED
        {
            get { return ResourceManager.GetString("CTX_ERROR_CHECKING_UPDATES_HED"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CTX_ERROR_CHECKING_UPDATES_MES
        {
            get { return ResourceManager.GetString("CTX_ERROR_CHECKING_UPDATES_MES"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CTX_ERROR_INSTALLATION_ALREADY_RUNNING
        {
            get { return ResourceManager.GetString("CTX_ERROR_INSTALLATION_ALREADY_RUNNING"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CTX_SERVER_NOT_REACHABLE_DES
        {
            get { return ResourceManager.GetString("CTX_SERVER_NOT_REACHABLE_DES"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CTX_SERVER_NOT_REACHABLE_HED
        {
            get { return ResourceManager.GetString("CTX_SERVER_NOT_REACHABLE_HED"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CTX_UPDATER_SOFTWARE_UPTODATE_HED
        {
            get { return ResourceManager.GetString("CTX_UPDATER_SOFTWARE_UPTODATE_HED"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CTX_UPDATER_SOFTWARE_UPTODATE_MES
        {
            get { return ResourceManager.GetString("CTX_UPDATER_SOFTWARE_UPTODATE_MES"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CheckingForUpdates
        {
            get { return ResourceManager.GetString("CheckingForUpdates"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CloseAndUpdate
        {
            get { return ResourceManager.GetString("CloseAndUpdate"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CloseSessionsAndUpdate
        {
            get { return ResourceManager.GetString("CloseSessionsAndUpdate"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DialogHeading
        {
            get { return ResourceManager.GetString("DialogHeading"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DownloadingUpdates
        {
            get { return ResourceManager.GetString("DownloadingUpdates"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string InstallingUpdates
        {
            get { return ResourceManager.GetString("InstallingUpdates"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string InstallationFailed
        {
            get { return ResourceManager.GetString("InstallationFailed"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string InstallationSucceeded
        {
            get { return ResourceManager.GetString("InstallationSucceeded"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string KnowMore
        {
            get { return ResourceManager.GetString("KnowMore"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string OpenWorkspace
        {
            get { return ResourceManager.GetString("OpenWorkspace"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ReadyToInstall
        {
            get { return ResourceManager.GetString("ReadyToInstall"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string Reboot
        {
            get { return ResourceManager.GetString("Reboot"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string UpdateNow
        {
            get { return ResourceManager.GetString("UpdateNow"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string UpdatesAvailable
        {
            get { return ResourceManager.GetString("UpdatesAvailable"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string UseStoreFrontPolicyDescription
        {
            get { return ResourceManager.GetString("UseStoreFrontPolicyDescription"); }
        }

        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string UseStoreFrontPolicyText
        {
            get { return ResourceManager.GetString("UseStoreFrontPolicyText"); }
        }
    }
}
