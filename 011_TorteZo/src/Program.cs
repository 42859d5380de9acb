/*
 * Runs the updater executable, one instance at a time through a named mutex, and never while an
 * installer holds its own mutex. An administrator who passes key=value arguments gets them
 * validated and stored as command-line auto-update policy under HKEY_LOCAL_MACHINE, and the run
 * then ends. Otherwise a launch with fromsystray, fromappreceiver or fromssp checks for updates.
 * With silent update enabled it runs SilentUpdate inside a blocking IpcWindow message loop;
 * without it, the update wizard opens. The update path ends with UpdaterCleanUp before the
 * single-instance mutex is closed.
 */
using FeatureFlagDotNetHelper;
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using RaldaRia;
using RaldaRia.Helpers;
using UtilityDotNet;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using Analytics;

namespace TorteZo
{
    class Program
    {
        public const int MAX_PATH = 256;

        /// <summary>
        /// Written under HKEY_LOCAL_MACHINE by writeCmdLineParamToReg when an administrator passes
        /// key=value arguments.
        /// </summary>
        public const string REGISTRY_AUTOUPDATE_COMMANDLINE_POLICY = @"Software\Obrotro\ICA Client\AutoUpdate\Commandline Policy";
        /// <summary>
        /// Per-user policy key; Main writes it through RegistryServicesEx with impersonation when
        /// the policy pop-up is answered Yes.
        /// </summary>
        public const string REGISTRY_AUTOUPDATE_USER_POLICY = @"Software\Obrotro\ICA Client\AutoUpdate\User Policy";

        // This optiopn is to provide command line option to manually check for updates.
        public const string CommandLineParameter_AutoUpdateCheck = "autoupdatecheck";
        /// <summary>
        /// Each of these four names is a key in key=value arguments. Main lowercases arguments
        /// before lookup, so these must stay lowercase to match.
        /// </summary>
        public const string CommandLineParameter_AutoUpdateStream = "autoupdatestream";
        public const string CommandLineParamter_AutoUpdateDeferUpdateCount = "deferupdatecount";
        public const string CommandLineParameter_AutoUpdateRolloutPriority = "aurolloutpriority";
        /// <summary>
        /// Shared by every method here for logging, privilege checks, policy checks and cleanup.
        /// </summary>
        public static IUpdaterHelper nativeUpdateHelper = new UpdaterHelper();
        public static FeatureFlagDotNetHelper.FeatureFlagDotNetHelper ldFeatureFlagHelper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.GetFeatureFlagHelper();

        /// <summary>
        /// Trhead function to bring UI for updater
        /// </summary>
        public static void CheckForUpdateUIThread()
        {
            // Run the UI thread
            CheckingForUpdates checkForUpdate = new CheckingForUpdates();
            if (checkForUpdate != null)
            {
                // ShowDialog blocks the calling thread until the dialog closes.
                checkForUpdate.ShowDialog();
            }
        }

        /// <summary>
        /// Returns false if any known key has a value outside its allowed set; every check runs, so
        /// each bad value is logged. Unknown keys are ignored, and an empty dictionary passes.
        /// Values must already be lowercase, as Main makes them.
        /// </summary>
        private static bool validCmdLineParamCheck(Dictionary<string, string> cmdParamValue)
        {
            bool bReturn = true;
            nativeUpdateHelper.WriteUILog("Validating Command line parameters");

            string curCmdLineParamValue;
            // validate auto update check parameter
            if (cmdParamValue.ContainsKey(CommandLineParameter_AutoUpdateCheck))
            {
                nativeUpdateHelper.WriteUILog("Found Auto Check Parameter");
                curCmdLineParamValue = cmdParamValue[CommandLineParameter_AutoUpdateCheck];
                if (curCmdLineParamValue != "auto" && curCmdLineParamValue != "manual" && curCmdLineParamValue != "disabled")
                {
                    nativeUpdateHelper.WriteUILog("Invalid AutoCheck Parameter");
                    bReturn = false;
                }
            }

            // validate auto update stream parameter
            if (cmdParamValue.ContainsKey(CommandLineParameter_AutoUpdateStream))
            {
                nativeUpdateHelper.WriteUILog("Found Auto Update Stream paramter");
                curCmdLineParamValue = cmdParamValue[CommandLineParameter_AutoUpdateStream];
                if (curCmdLineParamValue != "ltsr" && curCmdLineParamValue != "current")
                {
                    nativeUpdateHelper.WriteUILog("Invalid stream provided");
                    bReturn = false;
                }
            }

            // validate defer update count parameter
            if (cmdParamValue.ContainsKey(CommandLineParamter_AutoUpdateDeferUpdateCount))
            {
                nativeUpdateHelper.WriteUILog("Found Defer update count parameter");
                curCmdLineParamValue = cmdParamValue[CommandLineParamter_AutoUpdateDeferUpdateCount];
                int deferCount;
                // Accepts whole numbers from -1 to 30: "-1" and "30" pass, while "31", "-2" or
                // "two" fail.
                if (!int.TryParse(curCmdLineParamValue, out deferCount) || deferCount < -1 || deferCount > 30)
                {
                    nativeUpdateHelper.WriteUILog("Invalid defer update count provided");
                    bReturn = false;
                }
            }

            // validate auto update roll out priority parameter
            if (cmdParamValue.ContainsKey(CommandLineParameter_AutoUpdateRolloutPriority))
            {
                nativeUpdateHelper.WriteUILog("Found Roll out priority parameter");
                curCmdLineParamValue = cmdParamValue[CommandLineParameter_AutoUpdateRolloutPriority];
                if (curCmdLineParamValue != "auto" && curCmdLineParamValue != "fast" && curCmdLineParamValue != "medium" && curCmdLineParamValue != "slow" )
                {
                    nativeUpdateHelper.WriteUILog("Invalid roll out priority found");
                    bReturn = false;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Turns validated parameters into string values under the command-line policy key, relying
        /// on validCmdLineParamCheck having run first. For a value with no mapping the target
        /// string stays empty, and an empty string is written. Any exception, such as lacking write
        /// access to HKLM, is logged and makes it return false; values already written stay in
        /// place.
        /// </summary>
        private static bool writeCmdLineParamToReg(Dictionary<string, string> cmdParamValue)
        {
            bool bReturn = true;
            // required commandline policy registry key values
            String autoupdateEnabled = String.Empty;
            String ltsrOnly = String.Empty;
            String bannedFromAutoupdate = String.Empty;
            String deferUpdateCount = String.Empty;
            String bucketID = String.Empty;

            // required reg key path
            String hKey = "HKEY_LOCAL_MACHINE";
            String regName = REGISTRY_AUTOUPDATE_COMMANDLINE_POLICY;
            String regKey = String.Empty;

            // registry local machine alias
            RegistryKey HKey = Microsoft.Win32.Registry.LocalMachine;


            try
            {
                // build HKLM reg entry for AutoUpdate policy under command line arguments
                regKey = hKey + @"\" + regName;

                // validate auto update check parameter
                if (cmdParamValue.ContainsKey(CommandLineParameter_AutoUpdateCheck))
                {
                    String autoUpdateCheck_curCmdLineParamValue = cmdParamValue[CommandLineParameter_AutoUpdateCheck];
                    nativeUpdateHelper.WriteUILog("Setting AutoUpdater check policy : " + autoUpdateCheck_curCmdLineParamValue);
                    // auto sets Enable to "true"; manual and disabled both set it to "false", and
                    // only disabled also sets Banned to "true".
                    switch (autoUpdateCheck_curCmdLineParamValue)
                    {
                        case "auto":
                            autoupdateEnabled = "true";
                            break;
                        case "manual":
                            autoupdateEnabled = "false";
                            break;
                        case "disabled":
                            autoupdateEnabled = "false";
                            bannedFromAutoupdate = "true";
                            break;
                    }
                    // Switching back to auto or manual clears any Banned value left by an earlier
                    // disabled run.
                    if (autoUpdateCheck_curCmdLineParamValue == "auto" || autoUpdateCheck_curCmdLineParamValue == "manual")
                    {
                        try
                        {
                            // Opened writable because DeleteValue needs write access. If the key
                            // or the Banned value is missing, or access is refused, the empty
                            // catch makes this a silent no-op.
                            RegistryKey HKEY_LOCAL_MACHINE_BANNEDAT = HKey.OpenSubKey(regName, true);
                            if (HKEY_LOCAL_MACHINE_BANNEDAT != null)
                            {
                                nativeUpdateHelper.WriteUILog("Deleting Banned key");
                                HKEY_LOCAL_MACHINE_BANNEDAT.DeleteValue("Banned");
                                HKEY_LOCAL_MACHINE_BANNEDAT.Close();
                            }
                        }
                        catch { }
                    }
                    // Registry.SetValue creates the key if it is missing, so the first policy
                    // write needs no separate key creation.
                    Microsoft.Win32.Registry.SetValue(regKey, "Enable", autoupdateEnabled, RegistryValueKind.String);
                    if (bannedFromAutoupdate != String.Empty)
                    {
                        nativeUpdateHelper.WriteUILog("Setting Banned key");
                        Microsoft.Win32.Registry.SetValue(regKey, "Banned", bannedFromAutoupdate, RegistryValueKind.String);
                    }
                }

                // validate auto update stream parameter
                if (cmdParamValue.ContainsKey(CommandLineParameter_AutoUpdateStream))
                {
                    String autoUpdateStream_curCmdLineParamValue = cmdParamValue[CommandLineParameter_AutoUpdateStream];
                    nativeUpdateHelper.WriteUILog("Setting AutoUpdate Stream : " + autoUpdateStream_curCmdLineParamValue);
                    // ltsr stores LTSROnly "true" and current stores "false".
                    if (autoUpdateStream_curCmdLineParamValue == "ltsr")
                    {
                        nativeUpdateHelper.WriteUILog("Setting Stream as LTSR");
                        ltsrOnly = "true";
                    }
                    else if (autoUpdateStream_curCmdLineParamValue == "current")
                    {
                        nativeUpdateHelper.WriteUILog("Setting Stream for Current Release");
                        ltsrOnly = "false";
                    }
                    Microsoft.Win32.Registry.SetValue(regKey, "LTSROnly", ltsrOnly, RegistryValueKind.String);
                }

                // validate defer update count parameter
                if (cmdParamValue.ContainsKey(CommandLineParamter_AutoUpdateDeferUpdateCount))
                {
                    String deferUpdateCount_curCmdLineParamValue = cmdParamValue[CommandLineParamter_AutoUpdateDeferUpdateCount];
                    nativeUpdateHelper.WriteUILog("Setting Deffer Update Count : " + deferUpdateCount_curCmdLineParamValue);
                        // The count is stored verbatim as text: deferupdatecount=5 writes "5". Its
                        // range was already checked in validCmdLineParamCheck.
                        deferUpdateCount = deferUpdateCount_curCmdLineParamValue;
                    Microsoft.Win32.Registry.SetValue(regKey, "DeferUpdate-Count", deferUpdateCount, RegistryValueKind.String);
                }

                // validate auto update roll out priority parameter
                if (cmdParamValue.ContainsKey(CommandLineParameter_AutoUpdateRolloutPriority))
                {
                    String rolloutPriority_curCmdLineParamValue = cmdParamValue[CommandLineParameter_AutoUpdateRolloutPriority];
                    nativeUpdateHelper.WriteUILog("Setting AutoUpdate Roll out priority : " + rolloutPriority_curCmdLineParamValue);
                    // Each priority maps to a BucketId: auto -1, fast 0, medium 4, slow 9.
                    switch (rolloutPriority_curCmdLineParamValue)
                    {
                        case "auto":
                            bucketID = "-1";
                            break;
                        case "fast":
                            bucketID = "0";
                            break;
                        case "medium":
                            bucketID = "4";
                            break;
                        case "slow":
                            bucketID = "9";
                            break;
                    }
                    Microsoft.Win32.Registry.SetValue(regKey, "BucketId", bucketID, RegistryValueKind.String);
                }

            }
            catch (Exception ex)
            {
                nativeUpdateHelper.WriteUILog("Exception occured writing to registry. "+ ex.Message.ToString());
                bReturn = false;
            }
            return bReturn;
        }


        /// <summary>
        /// Entry point for the Updater wizard
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // Initialised first, because isSilentAutoUpdateEnabled is read from it a few lines
            // below.
            ldFeatureFlagHelper.Init("");
            // Just call enable visual styles
            Application.EnableVisualStyles();
            bool createdNew = false;

            // These entry flags are matched against the raw arguments before any lowercasing, so
            // only the exact lowercase spelling, such as fromsystray, is recognised. They decide
            // below whether an update check runs at all.
            bool isEntryFromSystray = Array.IndexOf(args, "fromsystray") >= 0;
            bool isEntryFromAppReceiver = Array.IndexOf(args, "fromappreceiver") >= 0;
            bool isEntryFromStoreFront = Array.IndexOf(args, "fromssp") >= 0;
            bool isSilentAuEnabled = ldFeatureFlagHelper.isSilentAutoUpdateEnabled(true);
            nativeUpdateHelper.SetIsCallFromSsp(isEntryFromStoreFront);

            // The named mutex allows one updater at a time. If another process already created it,
            // createdNew is false and this run only logs and exits. Leaving the using block
            // disposes it on every return path.
            using (Mutex UpdateMutex = new Mutex(true, "TorteZo", out createdNew))
            {
                try
                {
                    if (createdNew)
                    {
                        CtxAnalytics.GetAnalytics().Init(string.Empty);
                        nativeUpdateHelper.WriteUILog("Entering into Main thread of UI.");
                        createdNew = false;

                        //Note:
                        //This will try to Aquire the mutex for WA if found already aquired
                        //It would mean installation is in progress.
                        //WA mutex is aquired once we click on install button of Workspace[Standalone/StoreFront] installation page
                        //This WA mutex is aquire for installation[till the reboot/restart page] is completed

                        bool GalretiaPluginInstallMutex_Acquired = false;
                        // Requests ownership of the installer's named mutex. If another process
                        // already created it, an installation is running and the updater gives up.
                        // Otherwise this run created the mutex and closes it straight away.
                        Mutex GalretiaPluginInstallMutex = new Mutex(true, "GalretiaPluginInstallMutex", out GalretiaPluginInstallMutex_Acquired);
                        if (GalretiaPluginInstallMutex != null)
                        {
                            if (!GalretiaPluginInstallMutex_Acquired)
                            {
                                //Its already aquired so it mean plugin installation is in progress.
                                //So can't proceed with the Updater.
                                nativeUpdateHelper.WriteUILog("Another Workspace installation is already in progress.");
                                // Only a systray launch shows the error dialog; other entries exit
                                // silently after cleanup.
                                if (isEntryFromSystray)
                                {
                                    //Show the Error message
                                    ErrorDialog dialog = new ErrorDialog(ERROR_TYPE.GALRETIA_ERROR_INSTALLATION_ALREADY_RUNNING, ERROR_DIAG_BUTTON_TYPE.NONE, ERROR_DIAG_BUTTON_TYPE.OK);
                                    dialog.ShowDialog();
                                }

                                GalretiaPluginInstallMutex.Close();
                                //Cleanup and exit
                                nativeUpdateHelper.UpdaterCleanUp();
                                return;
                            }
                            else
                            {
                                //its not aquired currently so no installation is going on. So can check for update.
                                // Close the mutex here.
                                nativeUpdateHelper.WriteUILog("proceed with Check for update. There is no GALRIZO installation going on.");
                                // Closing the handle at once keeps this run from holding the
                                // installer mutex while it updates.
                                GalretiaPluginInstallMutex.Close();
                            }
                        }

                        //Simple variable at first to check the arguments
                        string[] str;
                        //Look at the argument to see if UI execution is expected
                        Dictionary<string, string> dictCmdLineParam = new Dictionary<string, string>();

                        // check for SFPolicy publish and ask user if he wants to use policy or defaults
                        if (nativeUpdateHelper.IsShowSFPolicyPopUp())
                        {
                            ErrorDialog policyUpdateRequest = new ErrorDialog(ERROR_TYPE.GALRETIA_SHOW_USING_STORE_FRONT_POLICY, ERROR_DIAG_BUTTON_TYPE.NO, ERROR_DIAG_BUTTON_TYPE.YES_FOLLOW_SF);
                            DialogResult dialogResult = policyUpdateRequest.ShowDialog();
                            nativeUpdateHelper.WriteUILog("Showing the dialog for using Store Front Policy");
                            RegistryServicesEx objReg = new RegistryServicesEx(true);
                            if (DialogResult.Yes == dialogResult)
                            {
                                try
                                {
                                    int sRet = objReg.RegSetKeyValueWithImpersonation(REGISTRY_AUTOUPDATE_USER_POLICY, "UseAdmin", RegistryValueKind.String, "True");
                                    if (sRet != 0)
                                    {
                                        nativeUpdateHelper.WriteUILog("Error setting the UseAdmin Registry value");
                                    }
                                    sRet = objReg.RegDeleteValueWithImpersonation(REGISTRY_AUTOUPDATE_USER_POLICY, "Enable");
                                    if (sRet != 0)
                                    {
                                        nativeUpdateHelper.WriteUILog("Error deleting the Registry value");
                                    }
                                }
                                catch
                                {
                                    nativeUpdateHelper.WriteUILog("Exception while doing Registry operation");
                                }
                            }
                        }

                        // Only administrators can set policy through arguments. For other users,
                        // key=value arguments are ignored, though the entry flags still apply.
                        if (nativeUpdateHelper.IsUserAdmin())
                        {
                            nativeUpdateHelper.WriteUILog("Saving Command line paramters for admin users");
                            for (int indx = 0; indx < args.Length; indx++)
                            {
                                // Lowercasing in place makes both keys and values
                                // case-insensitive.
                                args[indx] = args[indx].ToLower();
                                // Trim strips slashes at both ends: "/AutoUpdateCheck=Manual"
                                // becomes "autoupdatecheck=manual", giving key autoupdatecheck and
                                // value manual. Arguments without '=', such as fromsystray, are
                                // skipped.
                                String tempStr = args[indx].Trim(('/'));
                                if (tempStr.Contains("="))
                                {
                                    str = tempStr.Split('=');
                                    // Only the first two pieces of the split are used: "a=b=c"
                                    // stores b under a. A repeated key keeps its last value.
                                    dictCmdLineParam[str[0]] = str[1];
                                    nativeUpdateHelper.WriteUILog("Command line parameter " + str[0] + " : " + str[1] );
                                }
                            }

                            // Perform command line validation and Registry write
                            nativeUpdateHelper.WriteUILog("Validate the Commandline line paramter if any");
                            // Any invalid value ends the whole run after the error dialog, so
                            // nothing is written to the registry.
                            if (!validCmdLineParamCheck(dictCmdLineParam))
                            {
                                // Show the UI dialog
                                ErrorDialog dialog = new ErrorDialog(ERROR_TYPE.GALRETIA_ERROR_CANNOT_CREATE_COMMANDLINE, ERROR_DIAG_BUTTON_TYPE.NONE, ERROR_DIAG_BUTTON_TYPE.OK);
                                dialog.ShowDialog();
                                nativeUpdateHelper.WriteUILog("Error in validating the command line parameter");
                                return;
                            }
          
                            // A run with any key=value argument, even one with an unknown key,
                            // only writes policy and returns without checking for updates.
                            if (dictCmdLineParam.Count > 0)
                            {
                                nativeUpdateHelper.WriteUILog("Writting the command line parameter in registry");
                                writeCmdLineParamToReg(dictCmdLineParam);
                                return;
                            }

                        }
                        else
                        {
                            nativeUpdateHelper.WriteUILog("Non admin users are not allowed to provide command line arguments.");
                        }

                        // Proceed binary execution path if no command line parameter is provided
                        // execute binary should run when for manual + silent update mode {Entry from SSP is manual scenario}
                        if ((isEntryFromAppReceiver || isEntryFromSystray || isEntryFromStoreFront))
                        {
                            nativeUpdateHelper.WriteUILog("Entered for binary execution.");

                            Utility utility = new Utility();

                            // Broadcasts the IDLE status through the shared observer list before
                            // the check starts.
                            GlobalObservers.Get().Notify(SilentAuStatus.IDLE);

                            //Step1: Check for Update. If there is a silent setting configured, do silent update.
                            //       No need to show UI to the user.
                            IMainPage imp = new MainPage();
                            // The result becomes SilentUpdate's checkForUpdates flag, or decides
                            // whether the wizard opens when silent update is off.
                            bool updateAvailable = imp.VerifyAndCheckForUpdates(isEntryFromSystray, isEntryFromStoreFront);
                            nativeUpdateHelper.WriteUILog("Check For Updates = " + updateAvailable + " Silent Update Enabled = " + isSilentAuEnabled);
                            if (isSilentAuEnabled)
                            {
                                // App-receiver and fromssp launches take the APPRECEIVER path, and
                                // a systray-only launch takes MANUAL. With both fromsystray and
                                // fromssp present, APPRECEIVER wins.
                                UPDATE_TYPE updateType = (isEntryFromAppReceiver || isEntryFromStoreFront) ? UPDATE_TYPE.APPRECEIVER : UPDATE_TYPE.MANUAL;
                                ISilentUpdate silentUpdate = new SilentUpdate(imp, nativeUpdateHelper, utility, new RaldaRia.SilentAutoUpdate.SilentUpdateStatus(), updateAvailable, updateType);
                                IpcWindow window = new IpcWindow("TorteZo", "TorteZo", silentUpdate);
                                // Create blocks in the window's message loop until the silent flow
                                // destroys the window. If class registration or window creation
                                // fails, it returns false at once and the run moves on to cleanup.
                                window.Create();
                            }
                            else if (updateAvailable)
                            {
                                // Without silent update, the wizard runs only when an update was
                                // found.
                                imp.RunUpdaterWizard();
                            }
                        }

                        nativeUpdateHelper.WriteUILog("Cleaning the updater binaries and registries.");
                        nativeUpdateHelper.UpdaterCleanUp();
                        // Keeps the mutex object reachable until the update path has finished, so
                        // the single-instance lock lasts the whole run.
                        GC.KeepAlive(UpdateMutex);
                        UpdateMutex.Close();
                    }
                    else
                    {
                        nativeUpdateHelper.WriteUILog("Already another instance of updater is running.");
                    }
                }
                catch (Exception e)
                {
                    string taskFailedString = e.Message.ToString();
                    MessageBox.Show(taskFailedString);
                    nativeUpdateHelper.WriteUILog("Exception occured with message :" + taskFailedString);
                    nativeUpdateHelper.UpdaterCleanUp();
                    UpdateMutex.Close();
                }
            }
        }
    }
}
