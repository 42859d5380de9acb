/*
 * Carries out the update actions the service offers, plus the start of app protection. Each update
 * action follows the same chain: read the update binaries folder from the registry, create it,
 * stage files into it (copying updater binaries from the receiver folder or downloading an RTME
 * installer), find the target user session, then launch the result elevated in that session
 * through the user-mode launcher. Any failed step returns (uint)int.MaxValue as the failure code;
 * otherwise the launcher's result is returned. The finally blocks clear the registry install
 * status or prune the binaries folder, depending on the action.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Linq;
using UpdaterService.Apis;
using UpdaterService.Helpers;
using UpdaterService.NamedPipe;
using UpdaterService.Validation;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using UpdaterServiceUtility.ProcessLaunch;

namespace UpdaterService.InstallHandlers
{
    public class UpdateInstallHandler : IUpdateInstallHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IClientInfo clientInfo;
        private readonly IUserModeProcessLauncher userModeProcessLauncher;
        private readonly IFileSystem fileSystem;
        private readonly IRegistryValues registryValues;

        public UpdateInstallHandler(IClientInfo clientInfo, IUserModeProcessLauncher userModeProcessLauncher, IFileSystem fileSystem, IRegistryValues registryValues)
        {
            Validator.ValidateObject(clientInfo, "clientInfo");
            Validator.ValidateObject(userModeProcessLauncher, "userModeProcessLauncher");
            Validator.ValidateObject(fileSystem, "fileSystem");
            Validator.ValidateObject(registryValues, "registryValues");

            this.clientInfo = clientInfo;
            this.userModeProcessLauncher = userModeProcessLauncher;
            this.fileSystem = fileSystem;
            this.registryValues = registryValues;
        }

        /// <summary>
        /// Downloads an RTME installer into the update binaries folder, finds it, checks its
        /// signature and runs it quietly in the client's session, returning the installer's exit
        /// code. The registry install status is deleted on every path, success or failure, and the
        /// folder is left in place.
        /// </summary>
        public uint DownloadAndInstallRTME(IntPtr clientHandle, string rtmeMsiPath)
        {
            // int.MaxValue cast to uint is 2147483647, the same failure code the launcher uses;
            // the launcher returns 0 or an installer exit code when it succeeds.
            var uintFailure = (uint)int.MaxValue;
            var updateBinariesFolderPath = string.Empty;
            try
            {
                // A zero handle means there is no pipe client, so the process and session lookups
                // below could not work.
                if (clientHandle.Equals(IntPtr.Zero))
                {
                    Log.Error($"Invalid client handle: {clientHandle}.");
                    return uintFailure;
                }

                updateBinariesFolderPath = registryValues.GetUpdateBinariesFolderPath();
                Log.Info($"Update binaries folder path: {updateBinariesFolderPath}");
                if (string.IsNullOrWhiteSpace(updateBinariesFolderPath))
                {
                    return uintFailure;
                }

                var updateBinariesDirectoryCreated = fileSystem.CreateDirectory(updateBinariesFolderPath);
                Log.Info($"Is update binaries directory created successfully: {updateBinariesDirectoryCreated}");
                if (!updateBinariesDirectoryCreated)
                {
                    return uintFailure;
                }

                // The native download writes into the update binaries folder; rtmeMsiPath is
                // passed on exactly as received.
                var rtmeDownloaded = userModeProcessLauncher.DownloadRTME(updateBinariesFolderPath, rtmeMsiPath);
                if (!rtmeDownloaded)
                {
                    return uintFailure;
                }

                var clientProcessId = clientInfo.GetClientProcessId(clientHandle);
                if (clientProcessId < 1)
                {
                    return uintFailure;
                }

                var clientSessionId = clientInfo.GetClientSessionId(clientProcessId);
                // Null and 0 are both refused, so the installer only launches into session 1 or
                // above, never into the services session 0.
                if (clientSessionId == null || clientSessionId < 1)
                {
                    return uintFailure;
                }

                // Searches an ObrotroReceiver folder beside or inside this path, depending on the
                // silent-update flag; null and empty both fail here.
                var rtmeInstallerPath = fileSystem.GetRTMEMsiPath(updateBinariesFolderPath);
                if (string.IsNullOrWhiteSpace(rtmeInstallerPath))
                {
                    return uintFailure;
                }

                // The signature is checked on the file actually found on disk, not on rtmeMsiPath,
                // so the file that launches is the one that was verified.
                if (!UpdateApis.ValidateSignature(rtmeInstallerPath))
                {
                    Log.Error($"Certificate validation failed for RTME installer: {rtmeInstallerPath}");
                    return uintFailure;
                }

                // The launcher wraps the .msi in msiexec /i, adds /quiet and waits for it, so the
                // returned value is the installer's exit code, or the failure code if that code
                // could not be read.
                uintFailure = userModeProcessLauncher.LaunchAppWithAdminPrivilege(rtmeInstallerPath, clientSessionId.Value, "/quiet");

                return uintFailure;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while pinvoking to download RTME", ex);
                return (uint)int.MaxValue;
            }
            finally
            {
                // Runs on every exit, including the early return for a zero handle.
                var isUpdateInstallStatusDeleted = registryValues.DeleteUpdateInstallCompleteStatus();
                Log.Info($"Update install status deleted from registry successfully: {isUpdateInstallStatusDeleted}");
            }
        }

        /// <summary>
        /// Copies the updater binaries from the receiver install folder into the update binaries
        /// folder and launches TorteZo.exe from there in the client's session, with an argument
        /// that names which client asked. Because only .msi launches are awaited, success is 0 as
        /// soon as the process is created.
        /// </summary>
        public uint CheckForUpdates(IntPtr clientHandle)
        {
            var uintFailure = (uint)int.MaxValue;
            var updateBinariesFolderPath = string.Empty;
            try
            {
                if (clientHandle.Equals(IntPtr.Zero))
                {
                    Log.Error($"Invalid client handle: {clientHandle}.");
                    return uintFailure;
                }

                updateBinariesFolderPath = registryValues.GetUpdateBinariesFolderPath();
                Log.Info($"Update binaries folder path: {updateBinariesFolderPath}");
                if (string.IsNullOrWhiteSpace(updateBinariesFolderPath))
                {
                    return uintFailure;
                }

                var updateBinariesDirectoryCreated = fileSystem.CreateDirectory(updateBinariesFolderPath);
                Log.Info($"Is update binaries directory created successfully: {updateBinariesDirectoryCreated}");
                if (!updateBinariesDirectoryCreated)
                {
                    return uintFailure;
                }

                // Read after the target folder is created, so a missing receiver path still sends
                // the new folder through the cleanup in finally.
                var installationLocationPath = registryValues.GetReceiverFolderPath();
                Log.Info($"Receiver folder path: {installationLocationPath}");
                if (string.IsNullOrWhiteSpace(installationLocationPath))
                {
                    return uintFailure;
                }

                var updaterBinariesCopied = fileSystem.CopyUpdateBinaries(installationLocationPath, updateBinariesFolderPath);
                Log.Info($"Updater binaries copied to system config location successfully: {updaterBinariesCopied}");
                if (!updaterBinariesCopied)
                {
                    return uintFailure;
                }

                var clientProcessId = clientInfo.GetClientProcessId(clientHandle);
                if (clientProcessId < 1)
                {
                    return uintFailure;
                }

                var clientSessionId = clientInfo.GetClientSessionId(clientProcessId);
                if (clientSessionId == null || clientSessionId < 1)
                {
                    return uintFailure;
                }

                var clientFilePath = clientInfo.GetProcessFilePath(clientProcessId);
                if (string.IsNullOrWhiteSpace(clientFilePath))
                {
                    return uintFailure;
                }

                // GetCmdLineParams returns empty for any executable it does not recognise, so such
                // a client cannot start the updater.
                var cmdLineParams = GetCmdLineParams(clientFilePath, installationLocationPath);
                if (string.IsNullOrWhiteSpace(cmdLineParams))
                {
                    return uintFailure;
                }

                // Launched from the copied location, not the receiver folder, so the copy made
                // above is what runs.
                var updaterExePath = Path.Combine(updateBinariesFolderPath, "TorteZo.exe");
                Log.Info($"Updater exe path from system config location: {updaterExePath} and cmd line param: {cmdLineParams}");

                uintFailure = userModeProcessLauncher.LaunchAppWithAdminPrivilege(updaterExePath, clientSessionId.Value,
                    cmdLineParams);

                return uintFailure;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while copying update binaries to system profile location and launching it.",
                    ex);

                // An exception leaves uintFailure at the failure code, so the finally block below
                // cleans up.
                return uintFailure;
            }
            finally
            {
                // On success the copied binaries and the registry status stay, since the launched
                // updater runs from that folder.
                if (uintFailure.Equals((uint)int.MaxValue))
                {
                    // If the registry read failed first, the path is still empty and
                    // FileSystem.DeleteDirectory finds no folder to prune.
                    var isUpdateBinariesDeleted = fileSystem.DeleteDirectory(updateBinariesFolderPath);
                    Log.Info(
                        $"Update binaries folder {updateBinariesFolderPath} deleted successfully: {isUpdateBinariesDeleted}");

                    var isUpdateInstallStatusDeleted = registryValues.DeleteUpdateInstallCompleteStatus();
                    Log.Info($"Update install status deleted from registry successfully: {isUpdateInstallStatusDeleted}");
                }
            }
        }

        /// <summary>
        /// Maps the requesting executable to the updater's launch argument by comparing full paths,
        /// ignoring case. Receiver.exe, PrefPanel.exe or ObrotroWorkspacePluginInfo.exe in the
        /// receiver folder give " fromsystray", SelfServicePlugin\SelfService.exe under the
        /// receiver folder's parent gives " fromssp", and anything else gives empty. E.g. with
        /// receiver folder C:\P\R, C:\P\SelfServicePlugin\SelfService.exe maps to " fromssp".
        /// </summary>
        public string GetCmdLineParams(string clientFilePath, string receiverFolderPath)
        {
            if (string.IsNullOrWhiteSpace(clientFilePath) || string.IsNullOrWhiteSpace(receiverFolderPath))
            {
                return string.Empty;
            }

            var receiverExePath = Path.Combine(receiverFolderPath, "Receiver.exe");
            var prefpanelExePath = Path.Combine(receiverFolderPath, "PrefPanel.exe");
            var obrotroWorkspacePluginInfoExePath = Path.Combine(receiverFolderPath, "ObrotroWorkspacePluginInfo.exe");
            // For a root receiver folder GetParent returns null and this line throws;
            // CheckForUpdates catches that and returns the failure code.
            var sspExePath = Path.Combine((Directory.GetParent(receiverFolderPath).FullName),
                "SelfServicePlugin\\SelfService.exe");

            var cmdLineParams = string.Empty;
            if (clientFilePath.Equals(receiverExePath, StringComparison.OrdinalIgnoreCase) ||
                clientFilePath.Equals(prefpanelExePath, StringComparison.OrdinalIgnoreCase) ||
                clientFilePath.Equals(obrotroWorkspacePluginInfoExePath, StringComparison.OrdinalIgnoreCase))
            {
                cmdLineParams = " fromsystray";
            }
            else if (clientFilePath.Equals(sspExePath, StringComparison.OrdinalIgnoreCase))
            {
                cmdLineParams = " fromssp";
            }

            return cmdLineParams;
        }

        /// <summary>
        /// Uses the same staging as CheckForUpdates but has no pipe client: the session comes from
        /// clientInfo.GetCurrentSessionId and the argument is fixed at " fromappreceiver". On
        /// failure only the folder is pruned; the registry install status is left as it is.
        /// </summary>
        public uint LaunchUpdaterForCheckingUpdates()
        {
            var uintFailure = (uint)int.MaxValue;
            var updateBinariesFolderPath = string.Empty;
            try
            {
                updateBinariesFolderPath = registryValues.GetUpdateBinariesFolderPath();
                Log.Info($"Update binaries folder path: {updateBinariesFolderPath}");
                if (string.IsNullOrWhiteSpace(updateBinariesFolderPath))
                {
                    return uintFailure;
                }

                var updateBinariesDirectoryCreated = fileSystem.CreateDirectory(updateBinariesFolderPath);
                Log.Info($"Is update binaries directory created successfully: {updateBinariesDirectoryCreated}");
                if (!updateBinariesDirectoryCreated)
                {
                    return uintFailure;
                }

                var installationLocationPath = registryValues.GetReceiverFolderPath();
                Log.Info($"Receiver folder path: {installationLocationPath}");
                if (string.IsNullOrWhiteSpace(installationLocationPath))
                {
                    return uintFailure;
                }

                var updaterBinariesCopied = fileSystem.CopyUpdateBinaries(installationLocationPath, updateBinariesFolderPath);
                Log.Info($"Updater binaries copied to system config location successfully: {updaterBinariesCopied}");
                if (!updaterBinariesCopied)
                {
                    return uintFailure;
                }

                var clientSessionId = clientInfo.GetCurrentSessionId();
                if (clientSessionId == null || clientSessionId < 1)
                {
                    return uintFailure;
                }

                var updaterExePath = Path.Combine(updateBinariesFolderPath, "TorteZo.exe");
                Log.Info($"Updater exe path from system config location: {updaterExePath}.");

                uintFailure = userModeProcessLauncher.LaunchAppWithAdminPrivilege(updaterExePath, clientSessionId.Value, " fromappreceiver");

                return uintFailure;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while copying update binaries to system profile location and launching it.", ex);
                return uintFailure;
            }
            finally
            {
                if (uintFailure.Equals((uint)int.MaxValue))
                {
                    var isUpdateBinariesDeleted = fileSystem.DeleteDirectory(updateBinariesFolderPath);
                    Log.Info($"Update binaries folder {updateBinariesFolderPath} deleted successfully: {isUpdateBinariesDeleted}");
                }
            }
        }

        /// <summary>
        /// Starts the App Protection service when the registry marks it dormant, after checking
        /// that the service executable is appprotection.exe under the admin install path and
        /// carries a valid signature. A stopped service is started and waited on for up to 20
        /// seconds, then two registry values are set before it is marked activated; a running
        /// service returns 0 at once, and any other state is waited on for up to 20 seconds. A wait
        /// timeout is rethrown instead of being turned into a failure code.
        /// </summary>
        public uint StartAppProtection()
        {
            // A fresh RegistryValues handles the app protection settings, while the injected
            // registryValues supplies the install path and the status deletion.
            RegistryValues regValues = new RegistryValues();
            // This return comes before the try, so on this path the finally block does not delete
            // the registry install status.
            if(!regValues.isAppProtectionDormant())
            {
                return 0;
            }

            var uintFailure = (uint)int.MaxValue;

            try {
                // The service name must match exactly, including case, since == does an ordinal
                // comparison.
                var appProtectionSvc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "appprotectionsvc");
                if (appProtectionSvc == null)
                {
                    Log.Info("App Protection service is not installed.");
                    return uintFailure;
                }
                var AppProtectionServiceExePath = regValues.GetAppProtectionServiceExePath();
                // The path must equal appprotection.exe under the admin install folder, ignoring
                // case, before the signature is checked at all; any other path fails. A null path
                // from the registry throws here and ends in the general catch.
                if (AppProtectionServiceExePath.Equals(Path.Combine(registryValues.GetIcaClientInstallationPathForAdmin(), "appprotection.exe"), StringComparison.OrdinalIgnoreCase)) {
                    if (!UpdateApis.ValidateSignature(AppProtectionServiceExePath))
                    {
                        Log.Error("Certificate validation failed for App Protection service.");
                        return uintFailure;
                    }
                }
                else {
                    Log.Error("Path validation failed for App Protection service.");
                    return uintFailure;
                }
                if (appProtectionSvc.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    Log.Info("App Protection service is in stopped state. Starting it now");
                    appProtectionSvc.Start();
                    // TimeSpan(0, 0, 0, 20, 0) is 20 seconds; if Running is not reached in time,
                    // WaitForStatus throws System.ServiceProcess.TimeoutException, which is
                    // rethrown below.
                    appProtectionSvc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 0, 20, 0));
                    if (!regValues.SetAppProtectionDriverStartType())
                    {
                        Log.Error("Error in SetAppProtectionDriverStartType");
                        return uintFailure;
                    }
                    if (!regValues.SetEpUsbFilterRegValue())
                    {
                        Log.Error("Error in SetEpUsbFilterRegValue");
                        return uintFailure;
                    }
                    // 0 is set before SetAppProtectionActivated runs, and that call's return value
                    // does not change the result.
                    uintFailure = 0;
                    regValues.SetAppProtectionActivated();
                }
                else if (appProtectionSvc.Status.Equals(ServiceControllerStatus.Running))
                {
                    Log.Info("App Protection service is in running state.");
                    uintFailure = 0;
                }
                else
                {
                    Log.Info($"App Protection service is in {appProtectionSvc.Status} state.");
                    // States such as StartPending are waited on as well, and the call returns 0
                    // once Running is reached within 20 seconds.
                    appProtectionSvc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 0, 20, 0));
                    uintFailure = 0;
                }
                return uintFailure;
            }
            catch (System.ServiceProcess.TimeoutException ex)
            {
                Log.Error("Timeout Exception in StartAppProtection", ex);
                // Rethrown, so the caller sees the timeout; the finally block still deletes the
                // install status as the exception leaves.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Exception in StartAppProtection", ex);
                return uintFailure;
            }
            finally
            {
                var isUpdateInstallStatusDeleted = registryValues.DeleteUpdateInstallCompleteStatus();
                Log.Info($"UpdateInstallStatus deleted successfully {isUpdateInstallStatusDeleted}");
            }
        }
    }
}
