/*
 * Launches a resource either from a downloaded ICA file or through a connection lease, depending
 * on the lease support and preference in an ICLInfo. Launch builds a dictionary of CL_ arguments,
 * writes it to launch.json for a -launch store-browse command, then calls the ILaunchMode launch
 * methods. Before a lease launch it registers a LaunchHandler under the resource id. That
 * handler's events call back into ResumeIcaLaunch or ReconnectToWorkspaceOnCLExpired, using the
 * arguments captured in the lambdas. GetICAFileRetryLoop fetches the ICA file and retries on timed
 * waits. One static TelemetryLaunch is shared by every launch and may arm a delayed lease launch
 * after an ICA launch.
 */
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.LaunchUtils;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Dazzle.Launcher
{
    public static class ICARunner
    {
        /// <summary>
        /// Inserted as its own line just before InitialProgram when the ICA file is fetched for a
        /// pre-launch request.
        /// </summary>
        const string ICA_PARAMETER_HIDE_STATUS_INDICATOR = "HideStatusIndicator=1";
        const string ICA_PARAMETER_INITIAL_PROGRAM = "InitialProgram";
        private const string RETRY_REASON_POWERING_ON = "powering-on";
        private const string RETRY_REASON_AWAITING_REGISTRATION = "awaiting-registration";
        /// <summary>
        /// The ResourceUnavailable counter starts at 1, so this limit allows five requests that
        /// fail this way, with RESOURCE_UNAVAILABLE_RETRY_WAIT_SECONDS between them.
        /// </summary>
        private const int RESOURCE_UNAVAILABLE_MAX_ATTEMPTS = 5;
        private const int RESOURCE_UNAVAILABLE_RETRY_WAIT_SECONDS = 2;

        /// <summary>
        /// Static, so all launches in the process share one telemetry object and its single timer.
        /// </summary>
        public static TelemetryLaunch telemetryLaunch = new TelemetryLaunch();

        /// <summary>
        /// Raised when CL Fail happens after Launch attempt.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public static void ResumeIcaLaunch(object sender, EventArgs e, ILaunchMode mode, IProvider store,
            IGlobalState state, string resourceId, string obrotroId, string cmdline,
            Program.ReconnectAction icaReconnectAction, IResource optResource, bool isRequestForPreLaunch,
            string strJasonLaunchParam, bool isVprefer, string transactionId, string resourceName)
        {
            // Resume Launch Immediately.
            Tracer.ConnectionLeasing.Trace(TraceKind.Info, "Resuming the ICA Launch");
            // Repeats the ICA file launch with the captured arguments, but with a new progress UI
            // for obrotroId, launch id 0 and ICA file saving turned off.
            var result = mode.LaunchViaICAFile(store, state, resourceId, obrotroId, cmdline, icaReconnectAction, optResource, isRequestForPreLaunch, strJasonLaunchParam, isVprefer, transactionId, resourceName, new LaunchProgressUI(obrotroId), 0, false);
        }

        /// <summary>
        /// Raised when Reconnecect to Store Web on CL Verification failure
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public static void ReconnectToWorkspaceOnCLExpired(object sender, EventArgs e, ILaunchMode mode, IProvider store, Action<IProvider> postCLExpired)
        {
            Tracer.ConnectionLeasing.Trace(TraceKind.Info, "Reconnecting to Obrotro Workspace on CL expired or Invalid");
            mode.ReconnectToWorkspaceOnCLExpired(store, postCLExpired);
        }

        /// <summary>
        /// Process Receiver/Workspace App/StoreBrowse commands with -launch option
        /// </summary>
        /// <param name="storeBrowseCmd">Command received from Store Browser</param>
        /// <param name="fileLocation">File Location received from Receiver args</param>
        /// <param name="clLaunchArgs">CL Launch Arguments</param>
        /// <returns>boolean</returns>
        public static bool ProcessStoreBrowseCmd(string storeBrowseCmd, string fileLocation, Dictionary<string, string> clLaunchArgs)
        {
            // Any command other than -launch (compared case-insensitively) writes nothing and
            // reports success.
            bool isSuccess = true;

            if (string.Equals(storeBrowseCmd, "-launch", StringComparison.OrdinalIgnoreCase))
            {
                // A failure while serializing, creating the directory or writing the file is
                // logged and makes the method return false; nothing is thrown.
                try
                {
                    // Serialize clLaunchArgs to json
                    string json = JsonConvert.SerializeObject(clLaunchArgs);

                    // Create the cache directory if it doesnt exist and save to ICACache dir or icaFileDownloadLocation received from args
                    string cacheDir = string.Empty;

                    // A non-empty location is used as given; otherwise the configured ICA cache
                    // directory is used. Launch passes its cmdline argument in this position.
                    if (!string.IsNullOrEmpty(fileLocation))
                    {
                        cacheDir = fileLocation;
                    }
                    else
                    {
                        cacheDir = Config.GetIcaFileCacheDirectory();
                    }

                    if (!Directory.Exists(cacheDir))
                    {
                        Directory.CreateDirectory(cacheDir);
                    }

                    // Overwrites any earlier launch.json in that directory, so only the newest
                    // argument set remains.
                    File.WriteAllText(Path.Combine(cacheDir, "launch.json"), json);

                }
                catch (Exception ex)
                {
                    Tracer.StoreBrowse.Error("Failed to process Storebrowse Option. {0}", ex);
                    isSuccess = false;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns the result of the last launch method called. With lease support, the preference
        /// decides whether the ICA path, the lease path or both are tried.
        /// </summary>
        public static LaunchResult Launch(IProvider store, IGlobalState state, ILaunchMode mode, string resourceId, string obrotroId, string cmdline, Program.ReconnectAction icaReconnectAction, Action<IProvider> postCLExpired, IResource optResource, bool isRequestForPreLaunch, string jsonLaunchParam, string transactionId, bool isVprefer, ICLInfo clinfo, LaunchProgressUI launchProgressUI, uint launchId, bool cloudOffline = false, bool isIcaFileTobeSaved = false, string iconPath = null, string storeBrowseCmd = "")
        {
            // Returned unchanged when the preference matches none of the cases below.
            LaunchResult launchResultFinal = LaunchResult.FAILED_RESOURCE_NOT_FOUND;

            // A missing client stops the launch before any logging or lease setup. Any other
            // result of this check is ignored.
            if (mode.CheckForMissingSoftware() == LaunchResult.FAILED_CLIENT_NOT_FOUND)
            {
                return LaunchResult.FAILED_CLIENT_NOT_FOUND;
            }

            string gnspGuid = transactionId;
            string displayName = clinfo.DisplayName;
            // Both are plain text: the enum name, such as LeaseOnly, and True or False.
            string leasePref = $"{clinfo.Preference}";
            string isOnlineCloudOffline = $"{cloudOffline}";
            Tracer.ConnectionLeasing.Trace($"{gnspGuid}:Launching Resource - {displayName}" +
                $" with Launch Preference - {clinfo.Preference}" +
                $"CloudOffline={isOnlineCloudOffline}");

            // Without lease support the preference is ignored and only the ICA file launch runs.
            if (clinfo.LeaseSupported)
            {
                // Empty string when the lease folder does not exist, so CL_CLSYNCFOLDER is then
                // empty.
                var clatrophyFolderPath = GetClSyncPath(store.UserGuid, store.StoreGuid);
                // This same dictionary goes to every lease launch below. If telemetry is armed,
                // the timer captures it and SetTelemetryLaunchTimer adds CL_TELEMETRY_LAUNCH to
                // it.
                var launchArgs = new Dictionary<string, string>()
                {
                    {"CL_RESOURCEKEY", clinfo.ResourceKey},
                    {"CL_CLSYNCFOLDER", clatrophyFolderPath},
                    {"CL_RESOURCEID", resourceId},
                    {"CL_USERNAME", store.UserName},
                    {"CL_CORRELATIONID",gnspGuid},
                    {"CL_LAUNCHPREF",leasePref},
                    {"CL_CLOUD_OFFLINE",isOnlineCloudOffline},
                    {"CL_DISPLAYNAME",displayName},
                    {"CL_STORE_URL",store.ConfigURL},
                    {"CL_SERVICERECORD_ID",store.ServiceRecordId},
                    {"CL_LAUNCHER","SSP"}
                };

                if (Config.IsNewLaunchExpEnabled)
                {
                    // True only when IsCloudAccount returns a non-null true; a null result is
                    // written as False.
                    launchArgs.Add("CL_ISCLOUDSTORE", (null != store.IsCloudAccount() && (bool)store.IsCloudAccount()).ToString());
                }

                // Writes these arguments to launch.json only when storeBrowseCmd is -launch.
                ProcessStoreBrowseCmd(storeBrowseCmd, cmdline, launchArgs);

                switch (clinfo.Preference)
                {
                    case LaunchPreference.IcaOnly:
                        Tracer.ConnectionLeasing.Trace(TraceKind.Info, "Preference is ICAOnly, Launching through ICA File");
                        launchResultFinal=mode.LaunchViaICAFile(store, state, resourceId, obrotroId, cmdline, icaReconnectAction, optResource, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, displayName, launchProgressUI, launchId, isIcaFileTobeSaved, iconPath);
                        break;
                    case LaunchPreference.LeaseOnly:
                        Tracer.ConnectionLeasing.Trace($"{gnspGuid}:Preference is Lease Only, Initiating Connection Lease Based Launch");
                        launchResultFinal=mode.LaunchViaConnectionLease(store, obrotroId, launchArgs, state, launchProgressUI, launchId, optResource);
                        break;
                    case LaunchPreference.IcaFallbackToLease:
                        // When the cloud is offline, the ICA attempt is skipped and the lease
                        // launch runs first. The handlers registered here can still resume the ICA
                        // path.
                        if (cloudOffline)
                        {
                            Tracer.ConnectionLeasing.Trace($"{gnspGuid}:Preference is IcaFallbackToLease but Cloud is Offline - Initiating Connection Lease based launchas a optimization");
                            var callbackHandler = new LaunchHandler();

                            // displayName is passed as the resourceName of the resumed ICA launch.
                            callbackHandler.OnRaiseResumeIcaLaunch += (sender, e) => ResumeIcaLaunch(sender, e, mode, store, state, resourceId, obrotroId, cmdline, icaReconnectAction, optResource, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, displayName);

                            callbackHandler.OnRaiseCLExpired += (sender, e) => ReconnectToWorkspaceOnCLExpired(sender, e, mode, store, postCLExpired);

                            // Registered before the lease launch starts, so the events it raises
                            // during that launch reach these callbacks.
                            LaunchHandler.Add(resourceId, callbackHandler);

                            launchResultFinal=mode.LaunchViaConnectionLease(store, obrotroId, launchArgs, state, launchProgressUI, launchId, optResource);
                        }
                        else
                        {
                            Tracer.ConnectionLeasing.Trace($"{gnspGuid}:Preference is IcaFallbackToLease, Launching through ICA File");
                            var result = mode.LaunchViaICAFile(store, state, resourceId, obrotroId, cmdline, icaReconnectAction, optResource, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, displayName, launchProgressUI, launchId, isIcaFileTobeSaved, iconPath);

                            launchResultFinal = result;

                            // If the ICA Launch failed - Fallbackto CL
                            if (result != LaunchResult.SUCCEEDED && LaunchResult.CANCELLED != result )
                            {
                                Tracer.ConnectionLeasing.Trace($"{gnspGuid}:Preference is IcaFallbackToLease, But ICA File Launch Failed with Error {result.ToString()}" + "Initiating Connection Lease Based Launch");

                                var leaseCallbackHandler = new LaunchHandler();
                                leaseCallbackHandler.OnRaiseResumeIcaLaunch += (sender, e) => ResumeIcaLaunch(sender, e, mode, store, state, resourceId, obrotroId, cmdline, icaReconnectAction, optResource, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, displayName);

                                leaseCallbackHandler.OnRaiseCLExpired += (sender, e) => ReconnectToWorkspaceOnCLExpired(sender, e, mode, store, postCLExpired);

                                LaunchHandler.Add(resourceId, leaseCallbackHandler);

                                launchResultFinal=mode.LaunchViaConnectionLease(store, obrotroId, launchArgs, state, launchProgressUI, launchId, optResource);
                            }
                            // otherwise start telemetry launch timer
                            // Conditions to start telemetry timer - 1. Telemetry launch should not already in process. 2. Resource is leasible. 3. Telemetry launch properties satisfy.
                            else if(true == telemetryLaunch.DoTelemetryLaunch(store,mode, obrotroId, launchArgs,optResource))
                            {
                                var telemetryCallbackHandler = new LaunchHandler();
                                // Both handlers record the time of the outcome in the store's
                                // registry key.
                                telemetryCallbackHandler.OnSuccessfulTelemetryLaunch += (sender, e) => telemetryLaunch.OnSuccessfulTelemetryLaunch(sender, e, store);
                                telemetryCallbackHandler.OnFailedTelemetryLaunch += (sender, e) => telemetryLaunch.OnFailedTelemetryLaunch(sender, e, store);
                                LaunchHandler.Add(resourceId, telemetryCallbackHandler);
                            }
                        }
                        break;
                    // Starts with the lease launch and registers a handler whose resume event can
                    // run the ICA file launch instead.
                    case LaunchPreference.LeaseFallbackToIca:
                        Tracer.ConnectionLeasing.Trace($"{gnspGuid}:Preference is LeaseFallbackToIca, Initiating Connection Lease based launch");
                        var callbackHandler1 = new LaunchHandler();

                        callbackHandler1.OnRaiseResumeIcaLaunch += (sender, e) => ResumeIcaLaunch(sender, e, mode, store, state, resourceId, obrotroId, cmdline, icaReconnectAction, optResource, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, displayName);

                        callbackHandler1.OnRaiseCLExpired += (sender, e) => ReconnectToWorkspaceOnCLExpired(sender, e, mode, store, postCLExpired);
                        LaunchHandler.Add(resourceId, callbackHandler1);

                        launchResultFinal=mode.LaunchViaConnectionLease(store, obrotroId, launchArgs, state, launchProgressUI, launchId, optResource);
                        break;

                    default:
                        break;
                }
            }
            else
            {
                Tracer.ConnectionLeasing.Trace($"Connection Lease launch is not supported for the Resource {displayName}, Launching through ICA File");
                launchResultFinal=mode.LaunchViaICAFile(store, state, resourceId, obrotroId, cmdline, icaReconnectAction, optResource, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, displayName, launchProgressUI, launchId, isIcaFileTobeSaved, iconPath);
            }
            return launchResultFinal;
        }

        /// <summary>
        /// Fetches the ICA file until it succeeds, LaunchTimeout runs out or the user cancels. A
        /// RetryException is retried after the wait it carries, reusing its retry key. A
        /// ResourceUnavailable CommsError is retried up to the attempt limit, and any other
        /// CommsError is rethrown.
        /// </summary>
        public static string GetICAFileRetryLoop(IICAProvider icastore, string resourceId, LaunchProgressUI launchProgressUI, out string url,
            bool isRequestForPreLaunch, string strJasonLaunchParam, TimeSpan LaunchTimeout, string transactionId, uint id = 0)
        {
            DateTime dwExpiry = DateTime.Now + LaunchTimeout; // Retries must stop after this point
            int resourceUnavailableAttempts = 1;
            // A zero wait and a null key make the first request go out at once, without a retry
            // key.
            RetryException extra = new RetryException { retryKey = null, retrySpan = TimeSpan.Zero, retryReason = null };

            // The loop ends once the next wait would pass the deadline. For example, a 30 s server
            // wait with 20 s left ends in the timeout error without sleeping.
            while ((DateTime.Now + extra.retrySpan) < dwExpiry)
            {
                Thread.Sleep(extra.retrySpan);
                // Bail out if the user cancelled their launch
                if (launchProgressUI.Cancelled)
                {
                    throw new CommsError(icastore, "Launch cancelled");
                }

                try
                {
                    icastore.SetLaunchParam(strJasonLaunchParam);

                    // retryKey comes from the latest RetryException, or is null on the first try
                    // and after a ResourceUnavailable retry.
                    string lResourceContent = icastore.GetICAFile(resourceId, extra.retryKey, true, out url, isRequestForPreLaunch, transactionId);
                    lResourceContent = ICALaunchUtils.GetChangedIcaFileWithEndIFDCD(lResourceContent);

                    // Injecting HideStatusIndicator to ICA file when IFDC optimization is enabled
                    if (isRequestForPreLaunch)
                    {
                        int StatusIndicatorPosition = -1;
                        if ((StatusIndicatorPosition = lResourceContent.IndexOf(ICA_PARAMETER_INITIAL_PROGRAM)) != -1)
                        {
                            StringBuilder sbICAFileContent = new StringBuilder();
                            // Keeps the text before the character just ahead of InitialProgram,
                            // adds a line break and the new line, then the rest from
                            // InitialProgram on. For example, "A\nInitialProgram=x" becomes
                            // "A\nHideStatusIndicator=1\nInitialProgram=x".
                            sbICAFileContent.Append(lResourceContent.Substring(0, StatusIndicatorPosition - 1)).Append("\n");
                            sbICAFileContent.Append(ICA_PARAMETER_HIDE_STATUS_INDICATOR).Append("\n");
                            sbICAFileContent.Append(lResourceContent.Substring(StatusIndicatorPosition, lResourceContent.Length - StatusIndicatorPosition));

                            return sbICAFileContent.ToString();
                        }
                    }

                    return lResourceContent;
                }
                catch (RetryException ex)
                {
                    // The exception supplies the next wait and retry key. Its reason only selects
                    // the progress message: awaiting registration, or powering on for any other
                    // reason, including null.
                    extra = ex;

                    if (extra.retryReason != null && extra.retryReason.Equals(ICARunner.RETRY_REASON_AWAITING_REGISTRATION,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        LaunchProgressUI.UpdateLaunchBox(id, CommonResource.LaunchProgressUI_SettingUp, 0, CommonResource.LaunchProgressUI_AwaitingRegistration);
                    }
                    else
                    {
                        LaunchProgressUI.UpdateLaunchBox(id, CommonResource.LaunchProgressUI_SettingUp, 0, CommonResource.LaunchProgressUI_PoweringOnDesktop);
                    }
                }
                catch (CommsError ex)
                {
                    // Any other CommsError is rethrown at once. For ResourceUnavailable the
                    // counter goes 1, 2, 3, 4, 5 across retries, so the fifth such failure is
                    // logged and rethrown.
                    if (ex.ErrorId != "ResourceUnavailable" || resourceUnavailableAttempts >= ICARunner.RESOURCE_UNAVAILABLE_MAX_ATTEMPTS)
                    {
                        if (resourceUnavailableAttempts >= ICARunner.RESOURCE_UNAVAILABLE_MAX_ATTEMPTS)
                        {
                            // Write the error to the event log
                            Log.Write(EventLogEntryType.Error, "Application launch failed due ResourceUnavailable error. Exceeded max attempts. Application id: {0}", resourceId);
                        }

                        throw;
                    }
                    else
                    {
                        // Log the error and continue retrying if we're not at the max attempt count and still have time
                        resourceUnavailableAttempts += 1;
                        // The new RetryException has a 2-second wait and no key or reason, so the
                        // next request goes out without a retry key.
                        Tracer.Launch.Trace(TraceKind.Error, "GetICAFileRetryLoop: retrying due to possible bogus ResourceUnavailable error");

                        // Write the error to the event log
                        Log.Write(EventLogEntryType.Warning, "Retrying application launch due to possible transient ResourceUnavailable error. Attempt {0} of {1}. Application id: {2}", resourceUnavailableAttempts, ICARunner.RESOURCE_UNAVAILABLE_MAX_ATTEMPTS, resourceId);

                        // Wait just a couple seconds incase the error was transient
                        extra = new RetryException { retrySpan = TimeSpan.FromSeconds(ICARunner.RESOURCE_UNAVAILABLE_RETRY_WAIT_SECONDS) };
                    }
                }

                Tracer.Launch.Trace(TraceKind.Error, "GetICAFileRetryLoop: retrying in {0}", extra.retrySpan);
            }

            Tracer.Launch.Trace(TraceKind.Error, "GetICAFileRetryLoop timed out after {0}", LaunchTimeout);
            // Marked as a timeout and as a user abort, for callers that check CredentialsProblem
            // and CausedByUserAbort.
            throw new CommsError(icastore, "Timed out") { CredentialsProblem = CredentialsFailure.TimedOut, CausedByUserAbort = true };
        }

        private static string GetClSyncPath(string userGuid, string storeGuid)
        {
            // Builds the path as the lease root folder, then storeGuid, then userGuid.
            var clatrophyFolder = Path.Combine(ConfigUtils.GetConnectionLeaseRootFolder(), storeGuid, userGuid);
            Tracer.ConnectionLeasing.Trace("Connection Lease Folder Path " + clatrophyFolder);
            if (Directory.Exists(clatrophyFolder))
            {
                Tracer.ConnectionLeasing.Trace("Valid Connection Leases folder Path");
                return clatrophyFolder;
            }
            Tracer.ConnectionLeasing.Error("Invalid Connection Leases folder Path");
            return string.Empty;
        }

        
    }
}
