/*
 * A COM-visible object lets script in the hosted web page call managed code. The lowercase methods
 * serve requests from the page: each forwards to the parent's file storage or web control, then
 * answers by invoking a named "_complete" script function with the caller's callback id. StartSync
 * and StopSync go the other way, calling into the page's sync module. notifyCLSyncStatus takes the
 * page's sync report and turns it into trace lines and analytics. It also writes the metadata for
 * that store and updates the provider's lease fields. ready passes the page's readiness on to the
 * parent.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using Analytics;
using Obrotro.Receiver.SelfService.ConfigMgr.Communication;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.WpfUi.Web;
using Dazzle.Browsers;
using Dazzle.Logger;
using Microsoft.Win32;
using Newtonsoft.Json;
using SentryCrashReportingHelper;

namespace Dazzle.AppMonitor.CLSync
{
    /// <summary>
    /// Javascript call into managed code.
    ///
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CLSyncBridge
    {
        /// <summary>
        /// The channel used to run functions in the page's script.
        /// </summary>
        protected ICallsToJavascript callsToJs;
        /// <summary>
        /// Supplies the web control, the file storage and the handlers for readiness and call
        /// status.
        /// </summary>
        private readonly CLSyncController parent;
        /// <summary>
        /// Prefix for the script functions that start and stop the sync.
        /// </summary>
        private readonly string moduleNamespace = "CtxWeb.CLSyncEngine";

        public CLSyncBridge(CLSyncController parent, ICallsToJavascript callsToJs)
        {
            this.callsToJs = callsToJs;
            this.parent = parent;
        }

        /// <summary>
        /// Arguments are passed through unchanged, and the script call is made asynchronously.
        /// </summary>
        public void StartSync(params object[] args)
        {
            callsToJs.invokeScriptAsync(moduleNamespace + ".startCLSync", args);
        }

        public void StopSync(params object[] args)
        {
            callsToJs.invokeScriptAsync(moduleNamespace + ".stopCLSync", args);
        }

        /// <summary>
        /// Reports the given status as its numeric code, such as 403, to the same "ajax_complete"
        /// callback, with an empty body.
        /// </summary>
        public void ajaxFail(string callbackid, HttpStatusCode forbidden)
        {
            callsToJs.invokeScript("ajax_complete", callbackid, (int)forbidden, "");
        }

        /// <summary>
        /// Besides answering the script, this records "status;local time" on the parent. The
        /// headers are not forwarded.
        /// </summary>
        public void ajaxSuccess(string callbackid, HttpStatusCode statusCode, string response, string headers)
        {
            callsToJs.invokeScript("ajax_complete", callbackid, (int)statusCode, response);
            parent.SetClSyncCallStatus($"{statusCode.ToString()};{DateTime.Now.ToString()}");
        }

        /// <summary>
        /// The request is built and sent on the WPF dispatcher. Its result comes back through
        /// ajaxSuccess or ajaxFail. If the web control is null, nothing is sent and no callback
        /// fires.
        /// </summary>
        public void ajax(string method, string url, string packedheaders, string data, string saveasfile,
            string userId, string storeGuid, string callbackid)
        {
            /* We need StoreURI from the main controller */

            CurrentStoreInfo p = new CurrentStoreInfo(parent.GetWebControl);
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                bool authorizationRequired = false;
                // A relative url is resolved against the current store's URI.
                Uri u = new Uri(p.StoreUri, url);
                parent.GetWebControl?.ProcessAjaxRequest(p, method, u, packedheaders, data, saveasfile,
                    authorizationRequired, callbackid, ajaxSuccess, ajaxFail);
            });
        }

        /// <summary>
        /// now is read as milliseconds and shown as a time of day. For example, 3723004 becomes
        /// "01:02:03:004". Whole days in the span are not shown.
        /// </summary>
        public void writeTraceMessage(string message, double now, string userId = null, string storeGuid = null)
        {
            message = TimeSpan.FromMilliseconds(now).ToString(@"hh\:mm\:ss\:fff") + ": "+ message;
            if (!string.IsNullOrEmpty(userId))
            {
                message += " User: " + userId;
            }
            if (!string.IsNullOrEmpty(storeGuid))
            {
                message += " Store: " + storeGuid;
            }
            Tracer.CLSyncWeb.Trace(message);
        }

        public void writeErrorMessage(string message, double now, string userId, string storeGuid)
        {
            message = TimeSpan.FromMilliseconds(now).ToString(@"hh\:mm\:ss\:fff") + ": " + message;
            if (!string.IsNullOrEmpty(userId))
            {
                message += " User: " + userId;
            }
            if (!string.IsNullOrEmpty(storeGuid))
            {
                message += " Store: " + storeGuid;
            }
            Tracer.CLSyncWeb.Error(message);
            // Error messages also leave a Sentry breadcrumb at error level, so they appear with
            // any later crash report.
            SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("error message received: " + message, "connectionleasing",
                SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Error);
        }

        public void notifyCLSyncStatus(string status)
        {
            SyncStatus syncStatus = JsonConvert.DeserializeObject<SyncStatus>(status);
            // When the registry key is absent, null comes back, which is why null is checked
            // below.
            string userName = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Obrotro\ICA Client", "ShieldKid", string.Empty);
            if (userName != null && userName.Length >= "CtxEndpointKey-".Length)
            {
                // Only when the value is at least as long as the prefix, that many leading
                // characters are dropped. The rest is sent to analytics as the device id.
                userName = userName.Substring("CtxEndpointKey-".Length);
            }
            // The provider may be null for an unknown store guid. configUrl is then null as well.
            var provider = ((Dazzle.Model.IGlobalState)Control.Controller.State).GetProviderByGuid(syncStatus.storeGuid);
            string configUrl = provider?.ConfigURL;

            SyncStatistics clSyncStats = syncStatus.syncStats;

            string msg = $"Sync statistics: Files to be downloaded - {clSyncStats.totalNoOfFiles}, Files downloaded - {clSyncStats.filesDownloaded.Length}, Files deleted - {clSyncStats.filesDeleted.Length}";
            msg += $"\nFailed to download {clSyncStats.filesFailedToDownload.Length} files - {string.Join<string>("\n", clSyncStats.filesFailedToDownload)}";
            // Seconds here keep their fraction (2500 gives 2.5), unlike the whole seconds sent to
            // analytics.
            msg += $"\nAverage API Response Time - {clSyncStats.avgAPIResponseTime} ms, Total Time for Sync - {clSyncStats.syncTimeTaken / 1000.0} sec";

            Tracer.CLSyncWeb.Trace(msg);

            if (syncStatus.syncStatus != CtxAnalyticsConst.ACTION_CLSYNC_FAIL)
            {
                // The report's timestamp is read as Unix milliseconds, with a zero offset.
                var syncTimeStamp = DateTimeOffset.FromUnixTimeMilliseconds(syncStatus.timestamp).DateTime;
                Tracer.CLSyncWeb.Trace("File sync completed successfully for customer:{0}, user:{1}, store:{2} at {3}", syncStatus.customerId, syncStatus.userId, syncStatus.storeGuid, syncTimeStamp);
            }
            else
            {
                Tracer.CLSyncWeb.Trace("File sync failed for customer: {0} user:{1} store: {2}. Reason: {3}", syncStatus.customerId, syncStatus.userId, syncStatus.storeGuid, syncStatus.reason);
            }

            var analyticsInstance = CtxAnalytics.GetAnalytics();

            // Log download/sync statistics to GA
            CLSyncAnalyticsEvents.LogClSyncStatsGAEvent(syncStatus, analyticsInstance, userName, configUrl);

            // Saving and deleting metadata through CLStorageHelperShim only changes its in-memory
            // cache. This call is what writes this user's and store's metadata to disk after each
            // reported sync.
            parent.fileStorage.DumpMetadata(syncStatus.userId, syncStatus.storeGuid);

            if (provider != null)
            {
                provider.Lease_ToBeDownloadedInLastCLSync = clSyncStats.totalNoOfFiles.ToString();
                provider.Lease_DownloadedInLastCLSync = clSyncStats.filesDownloaded.Length.ToString();
                // The status counts as success only if the sync did not fail and every expected
                // file was downloaded. A total of 10 with 9 downloaded gives "Failed".
                provider.LastClSyncCycleCompletedStatus = (syncStatus.syncStatus != CtxAnalyticsConst.ACTION_CLSYNC_FAIL &&
                                                            clSyncStats.totalNoOfFiles == clSyncStats.filesDownloaded.Length) ? "Succeeded" : "Failed";
            }
        }

        public void getFile(string userId, string storeGuid, string key, string callbackid)
        {
            // The value can be null when the read fails, and it goes to the script as is.
            var value = parent.fileStorage.GetFile(userId, storeGuid, key);
            callsToJs.invokeScript("getFile_complete", callbackid, value);
        }

        public void getAllFiles(string userId, string storeGuid, string key, string callbackid)
        {
            var value = parent.fileStorage.GetAllFiles(userId, storeGuid, key);
            // The names go to the script as a JSON array, such as ["a","b"].
            callsToJs.invokeScript("getAllFiles_complete", callbackid, JsonConvert.SerializeObject(value));
        }

        public void saveFile(string userId, string storeGuid, string key, string file, string callbackid)
        {
            var value = parent.fileStorage.SaveFile(userId, storeGuid, key, file);
            callsToJs.invokeScript("saveFile_complete", callbackid, value);
        }

        public void deleteFile(string userId, string storeGuid, string key, string callbackid)
        {
            var value = parent.fileStorage.DeleteFile(userId, storeGuid, key);
            callsToJs.invokeScript("deleteFile_complete", callbackid, value);
        }

        public void deleteFolder(string userId, string storeGuid, string key, string callbackid)
        {
            var value = parent.fileStorage.DeleteFolder(userId, storeGuid, key);
            callsToJs.invokeScript("deleteFolder_complete", callbackid, value);
        }

        public void saveMetadata(string userId, string storeGuid, string key, string value, string callbackid)
        {
            // The page sends metadata as JSON. It is parsed into GetMetadataReplyV1 before it is
            // stored.
            var result = parent.fileStorage.SaveMetadata(userId, storeGuid, key, JsonConvert.DeserializeObject<GetMetadataReplyV1>(value));
            callsToJs.invokeScript("saveMetadata_complete", callbackid, result);
        }

        public void getMetadata(string userId, string storeGuid, string key, string callbackid)
        {
            var value = parent.fileStorage.GetMetadata(userId, storeGuid, key);
            // A missing entry serializes to the text "null".
            callsToJs.invokeScript("getMetadata_complete", callbackid, JsonConvert.SerializeObject(value));
        }

        public void deleteMetadata(string userId, string storeGuid, string key, string callbackid)
        {
            var result = parent.fileStorage.DeleteMetadata(userId, storeGuid, key);
            callsToJs.invokeScript("deleteMetadata_complete", callbackid, result);
        }

        /// <summary>
        /// Exceptions from the parent's ready handling are logged and not passed back to the
        /// script.
        /// </summary>
        public void ready()
        {
            try
            {
                Tracer.CLSyncWeb.Trace("CL Sync module has sent ready signal");
                parent.CLSyncReady();
            }
            catch (Exception reason)
            {
                Tracer.CLSyncWeb.Error("Error in receiving ready signal from CL Sync", reason);
            }
        }
    }
}
