namespace RaldaRia
{
    /// <summary>
    /// This will define the set of functions that can be used to upgarde the module
    /// </summary>
    public interface IMainPage
    {
        /// <summary>
        /// Trigger for UI upgarde
        /// </summary>
        /// <param name="bIsManualUpdate">This flag is needed to chekc if it is a silent upgarde </param>
        /// <returns></returns>
        bool VerifyAndCheckForUpdates(bool bIsManualUpdate, bool isCallFromSsp);

        /// <summary>
        /// This method will be triggered during restart to the check for any orthogonal upgarde
        /// </summary>
        void RunUpdaterWizard();

        /// <summary>
        /// This method will run when there are any pending upgardes and trigger comes when workspace installer gets invoked
        /// </summary>
        /// <param name="silentUpdateStatusWindowHandle">Silent status window handle returned by the .net code during initialization</param>
        /// <param name="silentUpdateStatus">Instance of a object which stores the silent download and install progress</param>
        void RunSilentUpdate(System.Action closeWindow,System.IntPtr silentUpdateStatusWindowHandle, SilentAutoUpdate.ISilentUpdateStatus silentUpdateStatus);

        /// <summary>
        /// Runs the Manual update wizard
        /// </summary>
        /// <param name="isDownloadReady">Flag to check if the files are already downloaded in local path. If they are downloaded, then there is no need for background download worker thread. </param>
        /// <param name="destroyWindow">Triggers the main window method to call the complete update step after install has finished</param>
        void RunManualUpdateWizard(bool isDownloadReady, System.Action destroyWindow,bool fromSystray, bool installNowFromSystray = false);

        /// <summary>
        /// This will show the update wizard page only, without installation and download. Called from System tray icon
        /// </summary>
        /// <param name="activeAppList">Active apps comma separated list</param>
        void ShowUpdaterWizard(string activeAppList = "");

        /// <summary>
        /// Sets the delegate to get the active app list
        /// </summary>
        /// <param name="sendActiveAppList">Windows forms show update wizard..</param>
        void SetDelegateToGetListofApps(System.Func<bool> sendActiveAppList);
        /// <summary>
        /// Availability checks for individual components, separate from the general update check
        /// above.
        /// </summary>
        bool IsZtnaUpdateAvailable();
        bool IsEpaUpdateAvailable();
    }
}
