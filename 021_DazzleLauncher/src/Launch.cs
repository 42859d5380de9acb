/*
 * Turns launch command-line arguments into an ordered list of launch attempts, runs them in order,
 * and reports the result to the user. Launch keeps a shared counter, read by IsLaunching, around
 * LaunchImpl. LaunchImpl calls ProcessCommandLine to build IcaLaunchInfo and ContentLaunchInfo
 * attempts, checks for a revoked resource, and may run the file-type switcher and the drive-path
 * adjustment. It may also wait for a network location and start a VPN before it calls each
 * attempt's DoLaunch. Every attempt's result goes into one list. Later Contains checks on that
 * list pick the returned status and any error dialog or in-progress notification.
 */
namespace Dazzle.Launcher
{
    using Dazzle.BaseClassLibrary;
    using Dazzle.BaseClassLibrary.Utility;
    using Dazzle.BaseClassLibrary.SessionAnalyticsEvent;
    using SessionLaunchEvent = Dazzle.BaseClassLibrary.SessionLaunchEvent;
    using Dazzle.BaseClassLibrary.Shims;
    using Dazzle.BrowserLauncher;
    using Dazzle.CustomMessageBox;
    using Dazzle.DeliveryServicesClient;
    using Dazzle.DeliveryServicesClient.DeliveryServices;
    using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
    using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
    using Dazzle.LaunchUtils;
    using Dazzle.Logger;
    using Dazzle.Model;
    using Dazzle.Model.Authentication;
    using Dazzle.ResourceProvider;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Analytics;
    using AuthmanLite;
    using Obrotro.DeliveryServices.Clients.AuthManager;

    public static class Program
    {
        /// <summary>
        /// Name of a registry value under HKCU Software\Classes\&lt;extension&gt;. It holds the
        /// time, as a FILETIME string, when the "Open with" switcher was last started. FTASwitch
        /// writes it before showing the switcher. The next call reads and deletes it, so a file
        /// reopened from the switcher is not sent back into the switcher.
        /// </summary>
        private const string STR_DazzleFTAChoiceTime = "DazzleFTAChoice";
        /// <summary>
        /// Win32 predefined handle for HKEY_LOCAL_MACHINE, used as the root key for the
        /// RegOpenKeyEx probes in ISUNCFetureEnabled and IsNativeMappingEnabled.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);

        /// <summary>
        /// Values for one launch attempt. LaunchImpl builds a new instance for each entry in the
        /// launch loop and passes it to DoLaunch. IcaLaunchInfo copies its fields into
        /// ICARunner.Launch, and ContentLaunchInfo reads the id and transaction id from it.
        /// </summary>
        public class LaunchContext
        {
            /// <summary>
            /// The three flags start false, so an attempt built without them takes the plain path:
            /// no VPrefer, not cloud-offline, no .ica file saved.
            /// </summary>
            public LaunchContext()
            {
                this.Vprefer = false;
                this.IsCloudOffline = false;
                this.IsIcaFileTobeSaved = false;
            }
            public string ObrotroId { get; set; }
            public string AppCommandLine { get; set; }
            public string StrJasonLaunchParam { get; set; }
            public string TransactionId { get; set; }
            public bool Vprefer { get; set; }
            public bool IsCloudOffline { get; set; }
            public bool IsIcaFileTobeSaved { get; set; }
        }

        /// <summary>
        /// One launch attempt. LaunchImpl always calls the longer DoLaunch overload. By default
        /// that overload drops the mode, the reconnect action and the expiry callback and calls the
        /// abstract short one. So a subclass that overrides only the short overload, such as
        /// ContentLaunchInfo, never sees those three arguments.
        /// </summary>
        public abstract class LaunchInfo
        {
            internal abstract SessionLaunchEvent.LaunchResult DoLaunch(
                    IProvider store,
                    IGlobalState state,
                    LaunchContext launchContext,
                    IResource optResource,
                    LaunchProgressUI launchProgressUI,
                    UInt32 launchId,
                    ICLInfo clInfo = null,
                    string iconPath = null,
                    string storeBrowseCmd = "");

            /// <summary>
            /// Base version of the long overload. It forwards to the short overload with the shared
            /// arguments unchanged.
            /// </summary>
            internal virtual SessionLaunchEvent.LaunchResult DoLaunch(
                    IProvider store,
                    IGlobalState state,
                    ILaunchMode mode,
                    LaunchContext launchContext,
                    ReconnectAction icaReconnectAction,
                    Action<IProvider> postCLExpired,
                    IResource optResource,
                    LaunchProgressUI launchProgressUI,
                    UInt32 launchId,
                    ICLInfo clInfo = null,
                    string iconPath = null,
                    string storeBrowseCmd = "")
            {
                return this.DoLaunch(store, state, launchContext, optResource, launchProgressUI, launchId, clInfo, iconPath, storeBrowseCmd);
            }
        }

        /// <summary>
        /// An ICA session attempt. Id comes from the argument after -ica, or is "IcaUrl" when
        /// ProcessCommandLine adds an attempt for a resource from the web cache.
        /// </summary>
        public class IcaLaunchInfo : LaunchInfo
        {
            public string Id { get; set; }
            public bool IsPreLaunch { get; set; }
            public string DisplayName { get; set; }

            public string ResourceKey { get; set; }

            public string LaunchMode { get; set; }

            /// <summary>
            /// Short overload. It supplies a new LaunchMode and null reconnect and expiry
            /// callbacks, then uses the same long path that LaunchImpl calls.
            /// </summary>
            internal override SessionLaunchEvent.LaunchResult DoLaunch(
                    IProvider store,
                    IGlobalState state,
                    LaunchContext launchContext,
                    IResource optResource,
                    LaunchProgressUI launchProgressUI,
                    UInt32 launchId,
                    ICLInfo clInfo = null,
                    string iconPath = null,
                    string storeBrowseCmd = "")
            {
                // With no store there is nothing to launch against. FAILED_APPURL_NOTFOUND later
                // selects the store-not-found message.
                if (store == null)
                {
                    return SessionLaunchEvent.LaunchResult.FAILED_APPURL_NOTFOUND;
                }
                return this.DoLaunch(
                        store,
                        state,
                        new LaunchMode(),
                        launchContext,
                        null,
                        null,
                        optResource,
                        launchProgressUI,
                        launchId,
                        clInfo,
                        iconPath,
                        storeBrowseCmd);
            }

            internal override SessionLaunchEvent.LaunchResult DoLaunch(
                    IProvider store,
                    IGlobalState state,
                    ILaunchMode mode,
                    LaunchContext launchContext,
                    ReconnectAction icaReconnectAction,
                    Action<IProvider> postCLExpired,
                    IResource optResource,
                    LaunchProgressUI launchProgressUI,
                    UInt32 launchId,
                    ICLInfo clInfo = null,
                    string iconPath = null,
                    string storeBrowseCmd = "")
            {
                if (store == null)
                {
                    return SessionLaunchEvent.LaunchResult.FAILED_APPURL_NOTFOUND;
                }
                // Id and IsPreLaunch come from this attempt. The id, command line, JSON parameter,
                // transaction id and flags come from the per-attempt LaunchContext. The result is
                // returned unchanged into the loop's result list.
                return ICARunner.Launch(
                        store,
                        state,
                        mode,
                        this.Id,
                        launchContext.ObrotroId,
                        launchContext.AppCommandLine,
                        icaReconnectAction,
                        postCLExpired,
                        optResource,
                        this.IsPreLaunch,
                        launchContext.StrJasonLaunchParam,
                        launchContext.TransactionId,
                        launchContext.Vprefer,
                        clInfo,
                        launchProgressUI,
                        launchId,
                        launchContext.IsCloudOffline,
                        launchContext.IsIcaFileTobeSaved,
                        iconPath,
                        storeBrowseCmd);
            }
        }

        /// <summary>
        /// A content attempt. Url comes from the -content argument. SSOUrl is set only when -ssoUrl
        /// follows that -content argument directly in ProcessCommandLine.
        /// </summary>
        public class ContentLaunchInfo : LaunchInfo
        {
            public string Url { get; set; }
            public string SSOUrl { get; set; }
            /// <summary>
            /// Starts empty and is replaced by the cookie taken from the SSO response headers. It
            /// is then passed to the browser helper with the URL.
            /// </summary>
            public string NgsCookie { get; set; } = string.Empty;

            /// <summary>
            /// Without an SSO URL, the given Url goes straight to the scheme check. With one, a
            /// POST to the SSO URL first returns a replacement URL, plus headers and a cookie for
            /// the browser. Http and https URLs need PublishSafeContent and open through the
            /// browser helper. Any other URL needs PublishUnsafeContent and opens through the
            /// shell. Each return path sends an analytics event that matches its result.
            /// </summary>
            internal override SessionLaunchEvent.LaunchResult DoLaunch(
                    IProvider store,
                    IGlobalState state,
                    LaunchContext launchContext,
                    IResource optResource,
                    LaunchProgressUI launchProgressUI,
                    UInt32 launchId,
                    ICLInfo clInfo = null,
                    string iconPath = null,
                    string storeBrowseCmd = "")
            {
                string url = Url;
                IEnumerable<String> headerArray = null;
                string authDomain = "";

                // Without an SSO URL, headerArray stays null and authDomain stays empty for the
                // browser call below.
                if (!string.IsNullOrEmpty(SSOUrl))
                {
                    Tracer.Launch.Trace(TraceKind.AdvInfo, "Content SSO URL provided: " + SSOUrl);
                    try
                    {
                        // The auth domain is the rest of the SSO URL after the "prelaunch?AD="
                        // tag, or empty if the tag is absent.
                        authDomain = Program.GetAuthDomainValue(SSOUrl);

                        // Modifying HTTP request to get proper user workspace content.
                        DSWebRequest request = new DSWebRequest(new Uri(SSOUrl));
                        // The content URL is the POST body. On success the response body is read
                        // back below as the URL to open.
                        request.Method = HttpMethod.POST;
                        request.Content = url;
                        request.Headers.Add("X-Obrotro-GALRIZO-Caps", "clipboard_v1,printing_v1,toolbar_v1,download_v1,watermark_v1,proxytraffic_v1,keylogging_v1,screencapture_v1,upload_v1");
                        // The store gets the SaaS context (auth domain, policy URL, resource id,
                        // SSO URL and content URL) before the request is sent.
                        store.SetSaasContextInformation(authDomain, store.GetNgsPolicyURL().ToString(), launchContext.ObrotroId, SSOUrl.ToString(), url);

                        // Legacy authentication for cloud accounts is deprecated.
                        // Authman-lite will be used.
                        DSWebResponse response;
                        IAuthenticatingDeliveryWebService webService;
                        // IsCloudAccount returns a nullable bool. Only an explicit true, with
                        // Authman-lite supported in Config, picks the AML service. Null or false
                        // uses an AuthManager connection.
                        if (Config.AuthmanLiteSupported && store.IsCloudAccount() != null && store.IsCloudAccount() == true)
                        {
                            webService = new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService());
                        }
                        else
                        {
                            IAuthManagerConnection authManager = AuthManager.CreateConnection();
                            BasicAuthManDeliveryWebService bawsam = new BasicAuthManDeliveryWebService();
                            webService = new AuthenticatingAuthManDeliveryWebService(authManager, bawsam);
                        }

                        // The same transaction id goes with every analytics event sent for this
                        // attempt.
                        request.Headers.Add("Obrotro-TransactionId", launchContext.TransactionId);
                        response = webService.SendAndReceive(request, true, "Content SSO", store.ConfigURL, false);

                        // Only 200 OK counts as success. Every other status goes to the failure
                        // branch, which maps it to CANCELLED, AUTH_PROTOCOL_ERROR or
                        // FAILED_RESOURCE_NOT_FOUND.
                        if (response.Status == System.Net.HttpStatusCode.OK)
                        {
                            string contentType = response.ContentType.ToString();

                            headerArray = response.GetAllHeaders();
                            NgsCookie = CookieHandler.ExtractNgsCookie(headerArray);
                            Tracer.Launch.Trace(TraceKind.Verbose, "Header count :  {0}", headerArray == null ? 0 : headerArray.Count());

                            // Uses the charset from the Content-Type header, or UTF-8 if there is
                            // none.
                            Encoding encoding = GetEncodingFromContentType(contentType);

                            // The whole decoded body becomes the URL. From here on it replaces Url
                            // for the scheme check and the launch.
                            url = new StreamReader(new MemoryStream(response.Content), encoding).ReadToEnd();

                            Tracer.Launch.Trace(TraceKind.AdvInfo, "Content SSO replacement url is: " + url);

                            // Cloud Accounts authentication is handled by Authman-lite.
                            // Generate Trampoline URL is no longer required.
                            // Skip the generate trampoline url process.
                            if (store.IsCloudAccount() == null || store.IsCloudAccount() == false)
                            {
                                try
                                {
                                    string trampURL = url;
                                    webService.GenerateTrampolineUrlForAuth(url, true, store.ConfigURL, ref trampURL);
                                    url = trampURL;
                                    Tracer.Launch.Trace(TraceKind.AdvInfo, "Trampoline url from AuthMan received");

                                }
                                catch (Exception error)
                                {
                                    Tracer.Launch.Trace(TraceKind.AdvInfo,
                                        "Call to GenerateTrampolineUrlForAuth returned exception, api may not be supported "
                                        + "Error:" + error.Message);
                                }
                            }
                        }
                        else
                        {
                            // Failure mapping: a cancelled request gives CANCELLED, a changed auth
                            // domain gives AUTH_PROTOCOL_ERROR, and anything else gives
                            // FAILED_RESOURCE_NOT_FOUND. SendCASEvent turns these into a cancel or
                            // launch-failure event.
                            SessionLaunchEvent.LaunchResult result = SessionLaunchEvent.LaunchResult.FAILED_RESOURCE_NOT_FOUND;
                            if (response.WasCancelled)
                            {
                                Tracer.Launch.Trace(TraceKind.AdvError, "Launch cancelled " + response.Status);
                                result = SessionLaunchEvent.LaunchResult.CANCELLED;
                            }
                            // if there was a failure due to router session change, show end user explicitly
                            else if (response.AuthDomainChangedError)
                            {
                                Tracer.Launch.Trace(TraceKind.AdvError, "Authentication error occurred while connecting to store" + response.Status);
                                result = SessionLaunchEvent.LaunchResult.AUTH_PROTOCOL_ERROR;
                            }
                            else
                            {
                                Tracer.Launch.Trace(TraceKind.AdvError, "Content SSO failed server returned " + response.Status);
                                result = SessionLaunchEvent.LaunchResult.FAILED_RESOURCE_NOT_FOUND;
                            }
                            SendCASEvent(store, result, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                            return result;
                        }
                    }
                    catch (Exception error)
                    {
                        // Any exception in the SSO block ends the attempt as
                        // FAILED_RESOURCE_NOT_FOUND. That includes a URI that cannot be parsed, a
                        // send failure and an unknown charset name.
                        Tracer.Launch.Error(error, "Content SSO failed, abort");
                        SendCASEvent(store, SessionLaunchEvent.LaunchResult.FAILED_RESOURCE_NOT_FOUND, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                        return SessionLaunchEvent.LaunchResult.FAILED_RESOURCE_NOT_FOUND;
                    }
                }

                // The scheme decides which Config switch must be on: PublishSafeContent for http
                // and https, PublishUnsafeContent for everything else.
                if (CheckSchemaForUri(url))
                {
                    Tracer.Launch.Trace(TraceKind.AdvInfo, "URL is http or https.");
                    if (Config.PublishSafeContent)
                    {
                        Tracer.Launch.Trace(TraceKind.AdvInfo, "PublishSafeContent is set.");
                        // Only LaunchStatus.Failure counts as a failure. Every other status,
                        // including launches in the enterprise browser, counts as success.
                        Dazzle.BrowserLauncher.LaunchStatus lStatus =
                            CtxBrowserHelper.LaunchWithBrowser(store, state, launchContext.ObrotroId, optResource, url, headerArray, authDomain, NgsCookie, launchContext.TransactionId);
                        SessionLaunchEvent.LaunchResult result =
                            (lStatus == Dazzle.BrowserLauncher.LaunchStatus.Failure) ? SessionLaunchEvent.LaunchResult.FAILED_TO_START : SessionLaunchEvent.LaunchResult.SUCCEEDED;

                        if (result != SessionLaunchEvent.LaunchResult.SUCCEEDED)
                        {
                            SendCASEvent(store, result, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                            return result;
                        }

                        // The launch is recorded on the server only when the store is a
                        // ProviderBase. Other providers skip this step without error.
                        var providerBase = store as ProviderBase;
                        if (providerBase != null)
                            providerBase.SendRecordLaunchUrlToServer(optResource, launchContext.TransactionId);

                        // Need to Call recordlaunchurl so that CEB resource is registered as recently used resource.
                        if (Config.IsLaunchCEBFromWSUIEnabled)
                        {
                            try
                            {
                                if ((lStatus == Dazzle.BrowserLauncher.LaunchStatus.LaunchedWithEnterpriseBrowser) || (lStatus == Dazzle.BrowserLauncher.LaunchStatus.LaunchedWithAlreadyRunningEnterpriseBrowser))
                                {
                                    if (optResource.ObrotroBrowserResourceID != null)
                                    {
                                        IResource ceb = state.Resources.FirstOrDefault(r => r.RID.Contains(optResource.ObrotroBrowserResourceID));
                                        if (ceb != null)
                                        {
                                            if (providerBase != null)
                                                providerBase.SendRecordLaunchUrlToServer(ceb, launchContext.TransactionId);
                                        }
                                        else
                                        {
                                            Tracer.Launch.Trace("No CEB resource found to record launch");
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error while recording sends a FAILED_TO_START event but does
                                // not change the result. Execution goes on to the success event
                                // and return below.
                                SendCASEvent(store, SessionLaunchEvent.LaunchResult.FAILED_TO_START, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                                Tracer.Launch.Error(ex, "Recordlaunch failed, abort with transactionid : {0}", launchContext.TransactionId);
                            }
                        }
                    }
                    else
                    {
                        // Content is blocked: the user sees the URL in a message, and the attempt
                        // returns CANCELLED. In LaunchImpl, CANCELLED suppresses the final error
                        // dialog.
                        Tracer.Launch.Trace(TraceKind.AdvInfo, "PublishSafeContent is not set.");
                        SendCASEvent(store, SessionLaunchEvent.LaunchResult.CANCELLED, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                        MessageBox.Show(string.Format(CommonResource.DisabledPublishedContent, url), BrandingHelper.BrandingHelper.BrandName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return SessionLaunchEvent.LaunchResult.CANCELLED;
                    }
                }
                else
                {
                    Tracer.Launch.Trace(TraceKind.AdvInfo, "URL is not http or https.");
                    if (Config.PublishUnsafeContent)
                    {
                        Tracer.Launch.Trace(TraceKind.AdvInfo, "PublishUnSafeContent is set. New process is started with URL.");
                        // The shell opens the URL or path with whatever handler is registered for
                        // it. An exception from Process.Start is not caught here. It reaches
                        // LaunchImpl's per-attempt catch and becomes FAILED_TO_START.
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    }
                    else
                    {
                        Tracer.Launch.Trace(TraceKind.AdvInfo, "PublishUnSafeContent is not set.");
                        SendCASEvent(store, SessionLaunchEvent.LaunchResult.CANCELLED, launchContext.TransactionId, optResource.FriendlyName, "Failure");
                        MessageBox.Show(string.Format(CommonResource.DisabledPublishedContent, url), BrandingHelper.BrandingHelper.BrandName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return SessionLaunchEvent.LaunchResult.CANCELLED;
                    }
                }
                // Both the browser branch and the shell branch end here with a success event.
                SendCASEvent(store, SessionLaunchEvent.LaunchResult.SUCCEEDED, launchContext.TransactionId, optResource.FriendlyName, "Success");
                return SessionLaunchEvent.LaunchResult.SUCCEEDED;
            }
            #region Private functions

            public static bool CheckSchemaForUri(string url)
            {
                bool status = false;
                Uri uri;
                if (Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                {
                    status = true;
                }
                else
                {
                    Tracer.Launch.Trace(TraceKind.AdvInfo, "URL is not http or https");
                }
                return status;
            }

            /// <summary>
            /// Maps a launch result to an analytics event code. SUCCEEDED gives LAUNCH.
            /// Resource-not-found and failed-to-start give LAUNCH_FAILURE. Cancelled and
            /// auth-protocol errors give CANCEL_STARTING_HDX_SESSION. Any other result, such as
            /// FAILED_APPURL_NOTFOUND, maps to UNDEFINED and sends nothing. A new event service is
            /// built on every call. It uses the analytics host only when the store reports an
            /// analytics URL.
            /// </summary>
            private void SendCASEvent(IProvider store, SessionLaunchEvent.LaunchResult launchResult, string transactionId, string saasAppName, string statusString)
            {
                CtxAnalytics Analytics = CtxAnalytics.GetAnalytics();
                bool SaasUseAnalyticsHost = store.GetAnalyticsStoreURL() != null;
                CASEventService CASEventSvc = new CASEventService(Analytics, store.ConfigURL, store.ServiceRecordId, store.UserName, SaasUseAnalyticsHost);
                CASEventCode CASEvent = CASEventCode.UNDEFINED;
                switch (launchResult)
                {
                    case SessionLaunchEvent.LaunchResult.SUCCEEDED:
                        CASEvent = CASEventCode.LAUNCH;
                        break;
                    case SessionLaunchEvent.LaunchResult.FAILED_RESOURCE_NOT_FOUND:
                    case SessionLaunchEvent.LaunchResult.FAILED_TO_START:
                        CASEvent = CASEventCode.LAUNCH_FAILURE;
                        break;
                    case SessionLaunchEvent.LaunchResult.CANCELLED:
                    case SessionLaunchEvent.LaunchResult.AUTH_PROTOCOL_ERROR:
                        CASEvent = CASEventCode.CANCEL_STARTING_HDX_SESSION;
                        break;
                    default:
                        CASEvent = CASEventCode.UNDEFINED;
                        break;
                }
                if (CASEvent != CASEventCode.UNDEFINED)
                {
                    CASEventSvc.SendCASEvent(CASEvent, store.UserName, transactionId, saasAppName, statusString);
                }
            }
            #endregion
        }

        /// <summary>
        /// Callback passed unchanged from Launch to ICARunner.Launch for reconnects. Show and
        /// UpdateLaunchBox are optional and may be null.
        /// </summary>
        public delegate ReconnectStatus ReconnectAction(
            IProvider store,
            string internalName,
            Func<string, string, string, string, bool?, uint> Show = null,
            Action<uint, string, uint, string> UpdateLaunchBox = null);

        /// <summary>
        /// Opens an HKLM subkey with an explicit access mask, so a caller can pick the 64-bit or
        /// 32-bit registry view. Returns 0 on success.
        /// </summary>
        [DllImport("Advapi32.dll")]
        static extern uint RegOpenKeyEx(
            UIntPtr hKey,
            string lpSubKey,
            uint ulOptions,
            int samDesired,
            out UIntPtr phkResult);

        [DllImport("Advapi32.dll")]
        static extern uint RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Uses default ANSI marshalling and a StringBuilder buffer. It reads the string value in
        /// IsNativeMappingEnabled, where lpcbData is the buffer size in bytes.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx")]
        public static extern int RegQueryValueStr(
            UIntPtr hKey,
            string lpValueName,
            int lpReserved,
            ref UInt32 lpType,
            StringBuilder lpData,
            ref UInt32 lpcbData);

        /// <summary>
        /// Unicode version that reads raw bytes. ISUNCFetureEnabled uses it to read a DWORD value
        /// and its type.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode)]
        static extern int RegQueryValueEx(
            UIntPtr hKey,
            [In] String lpValueName,
            IntPtr lpReserved,
            out Int32 lpType,
            [Out] Byte[] lpData,
            ref Int32 lpcbData);

        /// <summary>
        /// Returns 4 (DRIVE_REMOTE) for network drives. CdmGetOriginalDrive only inspects drives
        /// that return 4.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetDriveType(string lpRootPathName);

        /// <summary>
        /// Turns a local drive name such as "Z:" into the remote name it is connected to. Returns 0
        /// on success. length is the buffer size in characters.
        /// </summary>
        [DllImport("mpr.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int WNetGetConnection(
                [MarshalAs(UnmanagedType.LPTStr)] string localName,
                [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
                ref int length);

        /// <summary>
        /// Win32 registry access masks. Read is KEY_READ (0x20019). The WOW64 flags pick the 64-bit
        /// or 32-bit view of the registry.
        /// </summary>
        public enum Reg
        {
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            WOW64_64Key = 0x0100,
            WOW64_32Key = 0x0200,
            WOW64_Res = 0x0300,
            Read = 131097,
            Write = 131078,
            Execute = 131097,
            AllAccess = 983103
        }

        /// <summary>
        /// Returns true unless the 64-bit HKLM UncLinks key holds UNCEnabled as a REG_DWORD equal
        /// to 0. A missing key, a missing value or any other value type leaves the feature enabled.
        /// </summary>
        static bool ISUNCFetureEnabled()
        {
            bool fIsUNCEnabled = true;
            UIntPtr regKey = UIntPtr.Zero;
            try
            {
                uint retcode = 0;

                retcode = RegOpenKeyEx(
                    Program.HKEY_LOCAL_MACHINE,
                    "Software\\Obrotro\\UncLinks",
                    0,
                    (int)Reg.QueryValue | (int)Reg.WOW64_64Key,
                    out regKey);

                // If the key cannot be opened, the default true is returned. The finally block
                // still runs but has no handle to close.
                if (retcode != 0)
                    return fIsUNCEnabled;

                Int32 type = 0;
                Int32 space = 5;
                Byte[] ucBuf = new Byte[5];
                retcode = (uint)RegQueryValueEx(regKey, "UNCEnabled", IntPtr.Zero, out type, ucBuf, ref space);

                // The return code of the query is not checked, so only the reported type decides.
                // For a REG_DWORD the first four bytes form a little-endian Int32. Any nonzero
                // value means enabled.
                if (type == 4)//4=REG_DWORD
                {
                    fIsUNCEnabled = BitConverter.ToInt32(ucBuf, 0) == 0 ? false : true;
                }
            }
            finally
            {
                if (regKey != UIntPtr.Zero)
                    RegCloseKey(regKey);
            }

            Tracer.Launch.Trace("ISUNCFetureEnabled {0}", fIsUNCEnabled);

            return fIsUNCEnabled;

        }

        /// <summary>
        /// Returns true only if the ClientDrive key in the 32-bit HKLM view holds
        /// NativeDriveMapping equal to "True", in any letter case. A missing key or value, or any
        /// other text, gives false.
        /// </summary>
        static bool IsNativeMappingEnabled()
        {
            bool fIsNativeMappingEnabled = false;
            UIntPtr regKey = UIntPtr.Zero;
            try
            {
                uint retcode = 0;

                retcode = RegOpenKeyEx(
                    Program.HKEY_LOCAL_MACHINE,
                    "Software\\Obrotro\\ICA Client\\Engine\\Configuration\\Advanced\\Modules\\ClientDrive",
                    0,
                    (int)Reg.QueryValue | (int)Reg.WOW64_32Key,
                    out regKey);

                if (retcode != 0)
                    return fIsNativeMappingEnabled;

                uint type = 0;
                // The space argument is a byte count, while the StringBuilder capacity is 1024
                // characters.
                uint space = 1024;
                var sb = new StringBuilder(1024);

                RegQueryValueStr(regKey, "NativeDriveMapping", 0, ref type, sb, ref space);

                if (String.Equals(sb.ToString(), "True", StringComparison.OrdinalIgnoreCase))
                    fIsNativeMappingEnabled = true;
            }
            finally
            {
                if (regKey != UIntPtr.Zero)
                    RegCloseKey(regKey);
            }

            Tracer.Launch.Trace("IsNativeMappingEnabled {0}", fIsNativeMappingEnabled);

            return fIsNativeMappingEnabled;

        }

        /// <summary>
        /// Returns the client drive letter behind a mapped remote drive, or '0' to mean "not a
        /// client-mapped drive". Example: Z: connected to \\Client\C$ returns 'C'. A local drive,
        /// or a share with any other prefix, returns '0'.
        /// </summary>
        private static char CdmGetOriginalDrive(char DriveLetter)
        {
            char localDrive = '0';
            String osDrive = String.Concat(DriveLetter.ToString(), ":");

            // The drive is passed as "Z:", without a trailing backslash.
            if (GetDriveType(osDrive) != 4)//if not a remote drive
                return localDrive;

            //check if this is a CDM mapped drive
            var sbRemoteName = new StringBuilder(513);
            var nRemNameLen = sbRemoteName.Capacity;
            // The length check makes sure at least one character follows the \\Client\ prefix
            // before that character is read as the drive letter.
            if ((WNetGetConnection(osDrive, sbRemoteName, ref nRemNameLen) == 0) &&
                (sbRemoteName.Length > @"\\Client\".Length) &&
                sbRemoteName.ToString().StartsWith(@"\\Client\", StringComparison.Ordinal))
            {
                localDrive = sbRemoteName[@"\\Client\".Length];
            }

            return localDrive;
        }

        /// <summary>
        /// Replaces the first character of the path with the client drive letter when there is one.
        /// Example: "Z:\docs\a.txt" with Z mapped to \\Client\C$ becomes "C:\docs\a.txt". The
        /// caller makes sure the path has at least one character, because filePath[0] would throw
        /// on an empty string.
        /// </summary>
        static void CheckAndAdjustCDMPath(ref string filePath)
        {
            Tracer.Launch.Trace("CheckAndAdjustCDMPath  path {0} ", filePath);

            char localDrive = CdmGetOriginalDrive(filePath[0]);
            if (localDrive != '0')
            {
                filePath = localDrive.ToString() + filePath.Substring(1);
            }
        }

        /// <summary>
        /// Closes the progress box at once. Logging the cancellation runs on the thread pool and is
        /// not awaited, so this method returns before logging is done.
        /// </summary>
        public static void CancelLaunch(uint launchBoxId, string serviceRecordId, string configURL, string userName)
        {
            LaunchProgressUI.Cancel(launchBoxId, true);
            Task.Run(() => CASHelper.LogSessionCancellation(serviceRecordId, configURL, userName));
        }

        /// <summary>
        /// file extension switcher
        /// </summary>
        /// <param name="file"></param>
        /// <returns>return true if xclconf is shown</returns>
        internal static bool FTASwitch(string file)
        {
            // Runs four checks in order, and any of them can return false, which means launch
            // normally. Step 1: the switcher ran recently (loop prevention). Step 2: this app is
            // not the current HKCU handler. Step 3: no other handler is registered. Step 4: the
            // user already chose a handler in Explorer. If all pass, it records a timestamp and
            // opens the shell "Open with" dialog for the file.
            using (Tracer.FTA.Block("FTASwitch for {0}", file))
            {
            try
            {
                // Only the first token of the command line is used. It gives the extension and is
                // the file later passed to the shell.
                file = Utils.Tokenize(file)[0];
                string fileExtension = "";
                int dotIdx = file.LastIndexOf('.');

				// A name with no dot has no extension to switch, so the launch goes ahead.
				if (dotIdx != -1)
				{
					fileExtension = file.Substring(dotIdx);
				}else
				{
					return false;
				}
				#region step1: check recursive launch

				// The key is opened writable because step 1 deletes the timestamp and step 4
				// writes it.
				using (RegistryKey dazzleFTAKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + fileExtension, true))
				{
					if (dazzleFTAKey == null)
					{
						Tracer.FTA.Trace("Cannot find HKCU\\...\\{0} abort fta switch", fileExtension);
						return false;
					}

					// The timestamp is deleted as soon as it is found, so it guards only the next
					// call. Example: with a prevention time of 30 seconds and a stamp 10 seconds
					// old, this call returns false and the next one checks again in full.
					string lastXclConfTime = (string)dazzleFTAKey.GetValue(STR_DazzleFTAChoiceTime, null);
					if (lastXclConfTime != null)
					{
						Tracer.FTA.Trace("Found {0} = {1}", STR_DazzleFTAChoiceTime, lastXclConfTime);
						dazzleFTAKey.DeleteValue(STR_DazzleFTAChoiceTime, false);
						// A value that is not a number makes long.Parse throw. The outer catch
						// then returns false and the launch proceeds.
						DateTime dt = DateTime.FromFileTime(long.Parse(lastXclConfTime));
						Tracer.FTA.Trace("FTA choice dialog shown at {0}", dt);
						if (DateTime.Now - dt < Config.FTALoopPreventionTime)
						{
							Tracer.FTA.Trace("Abort FTA choice (loop prevention)");
							return false;
						}
					}

					#endregion

					#region step2: Check if we are the current default handler

					// The default value of the HKCU class key is the current ProgID. This app
					// counts as the handler only when the ProgID starts with "Dazzle." in any
					// letter case.
					string ourProgId = (string)dazzleFTAKey.GetValue("", null);
					if (!(ourProgId?.StartsWith("Dazzle.", StringComparison.OrdinalIgnoreCase) ?? false))//started with Dazzle.
					{
						Tracer.FTA.Trace("Not default handler => don't show FTA switch");
						return false;
					}

					#endregion

					#region step 3: check if we are the only available handler
					//why we check only 2 registry key and not the HKCR\.ext key
					/*
					http://support.microsoft.com/kb/961227?wa=wsignin1.0#bookmark-usr
					If the HKCU entries and the HKCR entries are different (that is, if a user makes any change to the default application for a file type), HKCU becomes the authoritative source for any query about file type associations. That is, HKCU is used whenever a program such as Windows Explorer, Shellexecute, or ShellExecuteEx must determine where to search for the handler for specific file type. Therefore, no changes made to HKCR after a user's personal changes are made will have any affect. This includes situations in which backup and restore functions such as RegDel are used. The entries that start with {GUID} in the HKCU subkey are left over from previous actions.
					*/
					bool fAreWeTheAlone = true;
					// Another handler exists if OpenWithProgIds has any subkey or named value
					// other than this ProgID or a DazzleDefaultFTA-prefixed name. The unnamed
					// default value is ignored.
					using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey(fileExtension + @"\OpenWithProgIds", false))
					{
						if (rk != null)
						{
							foreach (String sName in rk.GetSubKeyNames())
							{
								if (!sName.StartsWith("DazzleDefaultFTA") &&
									!sName.Equals(ourProgId, StringComparison.OrdinalIgnoreCase))
								{
									Tracer.FTA.Trace("Not sole handler. Also found PROGID.Key {0}", sName);
									fAreWeTheAlone = false;
									break;
								}
							}

							foreach (String sName in rk.GetValueNames())
							{
								if (!sName.StartsWith("DazzleDefaultFTA") &&
									!sName.Equals(ourProgId, StringComparison.OrdinalIgnoreCase) &&
									!String.IsNullOrEmpty(sName))
								{
									Tracer.FTA.Trace("Not sole handler. Also found PROGID.Value {0}", sName);
									fAreWeTheAlone = false;
									break;
								}
							}
						}
					}

					if (fAreWeTheAlone)
					{
						//http://msdn.microsoft.com/en-us/library/windows/desktop/cc144175.aspx

						using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey(fileExtension + @"\OpenWithList", false))
						{
							// Any subkey under OpenWithList counts as another handler.
							if (rk != null && rk.SubKeyCount > 0)
							{
								Tracer.FTA.Trace("Not sole handler. Also found entry under OpenWithList");
								fAreWeTheAlone = false;
							}
						}
					}

					if (fAreWeTheAlone)
					{
						// An HKCR default ProgID that belongs to someone else counts only when its
						// own class key exists. A leftover name with no class key is ignored.
						using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey(fileExtension, false))
						{
							if (rk != null)
							{
								var prog = rk.GetValue(null) as string;
								if (prog != null && !prog.StartsWith("DazzleDefaultFTA") &&
										 !prog.Equals(ourProgId, StringComparison.OrdinalIgnoreCase))
								{
									using (RegistryKey rk2 = Registry.ClassesRoot.OpenSubKey(prog, false))
									{
										if (rk2 != null)
										{
											Tracer.FTA.Trace("Not sole handler. Also found default value");
											fAreWeTheAlone = false;
										}
									}
								}
							}
						}
					}

					// With only this app registered, there is nothing to choose from, so the
					// launch proceeds.
					if (fAreWeTheAlone)
						return false; //nothing to choose from

					#endregion

					#region Step 4. check if user had made a choice

					//For graceful management of the default programs configured by file type, each program should check whether the user made a choice of his own rather than the current setting in HKCR. Adding the following registry key can be used to determine whether the user has made a previous selection:
					//HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.ext\UserChoice
					//Refer http://msdn.microsoft.com/en-us/library/windows/desktop/cc144175.aspx

					bool fHasUserMadeChoice = false;
					// A UserChoice subkey, or a ProgId value under Explorer's FileExts entry for
					// the extension, means the user already picked a handler, so the switcher is
					// not shown.
					using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + fileExtension, false))
					{
						if (rk != null)
						{
							using (RegistryKey rk2 = rk.OpenSubKey("UserChoice"))
							{
								if (rk2 != null)
									fHasUserMadeChoice = true;
							}

							if (!fHasUserMadeChoice && rk.GetValue("ProgId") != null)
								fHasUserMadeChoice = true;
						}
					}

					Tracer.FTA.Trace("User choice from Explorer\\FileExt = {0}", fHasUserMadeChoice);

					if (fHasUserMadeChoice)
					{
						Tracer.FTA.Trace("User has made choice -> run app");
						return false;
					}
					else
					{
						Tracer.FTA.Trace("User has not made choice -> show switcher");
						Tracer.FTA.Trace("Set {0} key to {1}", STR_DazzleFTAChoiceTime, DateTime.Now);
						// The timestamp is written before the dialog opens. If the user picks this
						// app again, the relaunch finds the stamp in step 1 and runs normally.
						dazzleFTAKey.SetValue(STR_DazzleFTAChoiceTime, (DateTime.Now.ToFileTime()).ToString());
					}

					#endregion
				}

                // The rundll32 entry point shell32.dll,OpenAs_RunDLL opens the Windows "Open with"
                // dialog for the given file.
                string execArgument =
                    "shell32.dll,OpenAs_RunDLL " + file;

                Tracer.FTA.Trace("Reopen file using shell Arguments={0}", execArgument);

                // With default associations enabled, this app's association is removed first, so
                // the dialog offers a real choice. It is restored from FTAShortcut afterwards.
                if (Config.EnabledDefaultFTAs)
                {
                    // Registry key must be removed since shell32 evaluated fta answer with other hkcu keys. What gets removed is up to interpretation. 
                    Dazzle.Install.Env.InstallUtils.RemoveDefaultFileTypeAssociation(fileExtension);
                }

                var p = Process.Start(new ProcessStartInfo("rundll32.exe") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, Arguments = execArgument });

                if (Config.EnabledDefaultFTAs)
                {
                    // Waits at most 5 seconds for the dialog process. Then the association is
                    // restored even if the dialog is still open.
                    if (p != null)
                    {
                        // Must wait for process to exit whilst making sure registry values stay around
                        p.WaitForExit(5000);
                    }
                    // This solution has problems when trying to switch the option back again. Does not affect general function though. 
                    // Entries are transferred to Explorer\FileExts\ext\UserChoice without deleting original ones.
                    // String checks in order to not setting something invalid
                    using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\Dazzle"))
                    {
                        if (rk != null)
                        {
                            // The association is recreated only if an FTAShortcut value exists
                            // under the app's HKCU key. Without it, the association stays removed.
                            string previousDefaultApp = (string)rk.GetValue("FTAShortcut", null);
                            if (previousDefaultApp != null)
                            {
                                Dazzle.Install.Env.InstallUtils.CreateDefaultFileTypeAssociation(fileExtension, previousDefaultApp);
                            }
                        }
                    }
                }

				// true tells LaunchImpl that the switcher took over the file. LaunchImpl then
				// clears IsLaunching and returns Failed without showing a dialog.
				return true;
			}
			catch (Exception ex)
			{
				// Any exception here is logged and the method returns false, so a registry or
				// parsing problem never blocks the launch.
				Tracer.FTA.Error(ex, "Error on  FTA check");
			}

			return false;
            }
		}

		/// <summary>
		/// Looks up the resource by id and sets IsLaunching on it. Returns the resource, or null if
		/// the state, the id or the lookup result is null. The caller uses the returned value as
		/// its resource for the rest of the launch.
		/// </summary>
		private static IResource MarkResourceAsLaunching(IGlobalState state, string obrotroId)
		{
			if (state != null && obrotroId != null)
			{
				var result = state.GetResourceById(obrotroId);

				if (result != null) result.IsLaunching = true;

				return result;
			}

			return null;
		}

		/// <summary>
		/// Overall result of Launch. FailedRemoveResource is returned only after the user agrees to
		/// remove an unavailable resource. AuthProtocolError is returned without any dialog in this
		/// file.
		/// </summary>
		public enum LaunchStatus
		{
			Failed,
			Succeeded,
			FailedRemoveResource,
			AuthProtocolError
		}

		/// <summary>
		/// The counter stays raised for the whole of LaunchImpl, including any modal dialogs. It
		/// goes down in finally, so an exception cannot leave it raised. Interlocked operations
		/// keep the count right when launches run at the same time on several threads.
		/// </summary>
		public static LaunchStatus Launch(IGlobalState state, IList<string> args, bool silent, IResource optResource, ReconnectAction icaReconnectAction, Action postLaunchAction, Action<IProvider> postCLExpired, string transactionId, string strJasonLaunchParam = "", bool isCloudOffline = false, string iconPath = null, string storeBrowseCmd = "")
		{
			try
			{
				Interlocked.Increment(ref launchCount);
				return LaunchImpl(state, args, silent, optResource, icaReconnectAction, postLaunchAction, postCLExpired, transactionId, strJasonLaunchParam, isCloudOffline, iconPath, storeBrowseCmd);
			}
			finally
			{
				Interlocked.Decrement(ref launchCount);
			}
		}

		/// <summary>
		/// True while at least one Launch call on any thread has not returned yet.
		/// </summary>
		public static bool IsLaunching { get { return Thread.VolatileRead(ref launchCount) > 0; } }

		private static string GetAuthDomainValue(string url)
		{
			string authDomainTag1 = "prelaunch?AD=";
			string authDomain = "";
			int authDomainIndex = url.IndexOf(authDomainTag1);

			if (authDomainIndex != -1)
			{
				authDomain = url.Substring(authDomainIndex + authDomainTag1.Length);
			}
			return authDomain;
		}

		/// <summary>
		/// Splits the header on ';' and then each part on '='. Example: "text/html;
		/// charset=iso-8859-1" finds "charset" and returns Encoding.GetEncoding("iso-8859-1"). A
		/// part with no '=' or with more than one is skipped, and UTF-8 is the default. An unknown
		/// charset name makes GetEncoding throw.
		/// </summary>
		private static Encoding GetEncodingFromContentType(string _strToParse)
		{
			Encoding encoding = Encoding.UTF8;
			foreach (var item in _strToParse.Split(';'))
			{
				string[] arr = item.Split('=');
				if (arr.Length == 2)
				{
					if (arr[0].Trim().ToLower() == "charset")
					{
						encoding = Encoding.GetEncoding(arr[1].Trim());
						break;
					}
				}
			}
			return encoding;
		}

		/// <summary>
		/// Parses the arguments, runs the pre-launch checks, and may bring up the VPN. Then it
		/// tries each launch attempt and collects every result in one list. The list decides the
		/// IsLaunching cleanup, the problem-reporter calls, any dialog, and the returned status.
		/// </summary>
		private static LaunchStatus LaunchImpl(IGlobalState state, IList<string> args, bool silent, IResource optResource, ReconnectAction icaReconnectAction, Action postLaunchAction, Action<IProvider> postCLExpired, string transactionId, string strJasonLaunchParam, bool isCloudOffline = false, string iconPath = null, string storeBrowseCmd = "")
        {
			Tracer.Launch.Trace(Logger.TraceKind.AdvInfo, "Launch args={0}, state={1} silent={2} res={3} isCloudOffline={4}",
				Utils.DumpList(args), state, silent, optResource, isCloudOffline);

			// Installed components are checked before parsing, so the attempts below see current
			// component state.
			Config.CheckForInstalledComponentsWhenNeeded();

			string appCommandLine;
			string obrotroId;
			string vpnLaunchHint;
			IList<LaunchInfo> launchInfos;
			IProvider store;
			bool isIcaFileTobeSaved;

            // Parsing failed: ProcessCommandLine has already shown a usage error unless silent.
            // Only the resource's launching flag is reset here.
            if (!ProcessCommandLine(state, args, silent, optResource != null && optResource.IsFromWebCache, out appCommandLine, out launchInfos, out store, out obrotroId, out vpnLaunchHint, out isIcaFileTobeSaved))
			{
				if (optResource != null)
				{
					optResource.IsLaunching = false;
				}
				return LaunchStatus.Failed;
			}

			// A resource passed in by the caller takes priority over any store named with -s.
			if (optResource != null)
			{
				store = optResource.Provider;
			}

			// A revoked resource stops the launch here. CheckAndWarnForRevokedApp has already
			// shown the warning and cleared IsLaunching.
			if (CheckAndWarnForRevokedApp(state, optResource, obrotroId))
				return LaunchStatus.Failed;

			if (appCommandLine != null)
				Tracer.Launch.Trace("CommandLine Aguments:{0}", appCommandLine);

            // The switcher runs only when the feature is on and a file or command line was given.
            // The drive-letter adjustment below sits inside the same condition, so it also depends
            // on this feature.
            if (Config.EnableFTACheckOnFirstUse && !string.IsNullOrEmpty(appCommandLine))
            {
                if (FTASwitch(appCommandLine))
                {
                    if (optResource != null)
                    {
                        optResource.IsLaunching = false;
                    }
                    return LaunchStatus.Failed;
                }

                // The path is rewritten to the client drive only when both the UNC feature and
                // native drive mapping are off.
                if (appCommandLine != null && !ISUNCFetureEnabled() && !IsNativeMappingEnabled() && (appCommandLine.Length >= 1))// we have the drive letter - CDM mapped
                {
                    CheckAndAdjustCDMPath(ref appCommandLine);

                    Tracer.Launch.Trace("New Path {0}", appCommandLine);
                }
            }

			// With no resource from the caller, it is looked up by the -ObrotroID value and marked
			// as launching.
			if (optResource == null)
			{
				optResource = MarkResourceAsLaunching(state, obrotroId);
			}

            // CLInfo is built only when a resource exists. Otherwise each attempt receives null.
            ICLInfo clInfo = optResource == null ? null : new CLInfo(optResource.ResourceKey, optResource.LaunchPreference, optResource.LeaseSupported, optResource.LeaseType, optResource.LeaseVersion, optResource.FriendlyName);

			bool fAbortLaunch = false;
			SessionLaunchEvent.LaunchResult lastResult = SessionLaunchEvent.LaunchResult.FAILED_APPURL_NOTFOUND;
			// Polls the network location at most 20 times. The loop runs while --times is still 0
			// or more, so times goes 19 to 0. Each UNKNOWN result waits 2 seconds, about 40
			// seconds in the worst case. An exception stops polling and keeps the location found
			// so far.
			if (!String.IsNullOrEmpty(vpnLaunchHint))
			{
				Tracer.Launch.Trace(TraceKind.AdvInfo, "VPN Launch hint: URL=\"" + vpnLaunchHint + "\"");

				NetworkLocation elocation;
				int times = 20;
				elocation = NetworkLocation.UNKNOWN;
				while (--times >= 0)
                {
                    try
                    {
                        UInt32 vpnlocation = 0;
                        if (AppReceiver.GetNetworkLocationForStore(vpnLaunchHint, ref vpnlocation))
						{
							elocation = (NetworkLocation)vpnlocation;
						}

						if (elocation == NetworkLocation.UNKNOWN)
						{
							//If the network location cannot be found, retry.
							Tracer.Launch.Trace(TraceKind.AdvInfo, "Network location deciding. retry ({0} togo)", times);
							Thread.Sleep(2000);
						}
						else
						{
							Tracer.Launch.Trace(TraceKind.AdvInfo, "VPN Launch hint: Current Network detected as {0}", elocation);
							break;
						}
					}
					catch (Exception ex)
					{
                        Tracer.Launch.Trace(TraceKind.AdvInfo, "VPN Launch hint: GetNetworkLocationForStore exception");
                        Tracer.Launch.Error(ex, "VPN Launch hint: GetNetworkLocationForStore exception");
						break;
					}
				}
				// A VPN is attempted only for REMOTE and HOMEBASE locations. Every other location,
				// including a location still unknown after polling, launches without one.
				switch (elocation)
				{
					case NetworkLocation.UNKNOWN:
					case NetworkLocation.UNMANAGED:
					case NetworkLocation.LOCAL:
					case NetworkLocation.WAN:
						Tracer.Launch.Trace(TraceKind.AdvInfo, "VPN Launch hint: Skipping VPN Launch attempt");
						break;
					case NetworkLocation.REMOTE:
					case NetworkLocation.HOMEBASE:
						Tracer.Launch.Trace(TraceKind.AdvInfo, "VPN Launch hint: Attempting to start VPN");
						try
						{
                            VPNStatus livStatus = (VPNStatus)AppReceiver.ConnectivityCheck(true);
                            switch (livStatus)
							{
								case VPNStatus.AR_STATUS_SUCCESS:
								case VPNStatus.AR_STATUS_VPN_STARTED:
								case VPNStatus.AR_STATUS_VPN_CONNECTED:
								case VPNStatus.AR_STATUS_VPN_ALREADY_CONNECTED:
								case VPNStatus.AR_STATUS_VPN_LAUNCHED:
									{
										Tracer.Launch.Trace(TraceKind.AdvInfo, "VPN Launch hint: VPN Launch attempt successful");
										break;
									}
                                // Missing credentials count as a user cancel. CANCELLED in the
                                // result list later suppresses the error dialog.
                                case VPNStatus.AR_STATUS_VPN_NO_CREDENTIALS:
                                    {
                                        Tracer.Launch.Trace(TraceKind.AdvError, "VPN Launch hint: ConnectivityCheck() returned user aborted.");
                                        fAbortLaunch = true;
                                        lastResult = SessionLaunchEvent.LaunchResult.CANCELLED;
                                        break;
                                    }
                                case VPNStatus.AR_STATUS_VPN_NOT_CONFIGURED:
                                case VPNStatus.AR_STATUS_VPN_DISCONNECTED:
								case VPNStatus.AR_STATUS_VPN_ERROR:
								default:
									{
										Tracer.Launch.Trace(TraceKind.AdvError, "VPN Launch hint: ConnectivityCheck() returned failure.");
										fAbortLaunch = true;
										lastResult = SessionLaunchEvent.LaunchResult.FAILED_TO_START;
										break;
									}
							}
						}
						catch (Exception ex)
						{
							// lastResult keeps its first value, FAILED_APPURL_NOTFOUND. For cloud
							// or new-experience launches, that later selects the store-not-found
							// message.
							fAbortLaunch = true;
							Tracer.Launch.Trace(TraceKind.AdvInfo, "VPN launch hint: AppReceiver.ConnectivityCheck() exception");
							Tracer.Launch.Error(ex, "VPN Launch hint: AppReceiver.ConnectivityCheck() exception");
						}
						break;
				}
			}

            // Holds the result of every attempt, successes included. Each later decision uses
            // Contains on this list.
            var failedLaunchResults = new List<SessionLaunchEvent.LaunchResult>(launchInfos.Count);

			// When the VPN step aborts, no attempt runs and the list holds only that single
			// result.
			if (fAbortLaunch)
			{
				failedLaunchResults.Insert(0, lastResult);
				if (optResource != null)
				{
					optResource.IsLaunching = false;
				}
			}
			else
			{
				// Attempts run in command-line order, with a web-cache ICA attempt first.
				// SUCCEEDED stops the loop. CANCELLED stops it only for cloud accounts or when the
				// new launch experience is on. Other results go on to the next attempt.
				for (var i = 0; i < launchInfos.Count; i++)
				{
					var launchInfo = launchInfos[i];
					Tracer.Launch.Trace(TraceKind.AdvInfo, "Try launch type {0} of {1} = {2}", i, launchInfos.Count, launchInfo.GetType().Name);

					// Problem reporting is suppressed for each attempt. It is turned back on after
					// the catch, so a throwing attempt also turns it back on. CallComplete runs
					// once after all attempts.
					ProblemReporter.SuppressCallComplete();
					try
					{
						// Local launch is preferred only when the resource asks for it and its
						// last local launch succeeded.
						var vPrefer = optResource.VPrefer && optResource.IsLocalLaunchSuccessfull;
						var mode = new LaunchMode();
						var launchCtx = new LaunchContext()
						{
							ObrotroId = obrotroId,
							AppCommandLine = appCommandLine,
							IsCloudOffline = isCloudOffline,
							IsIcaFileTobeSaved = isIcaFileTobeSaved,
							StrJasonLaunchParam = strJasonLaunchParam,
							TransactionId = transactionId,
							Vprefer = vPrefer
						};

						// Each attempt gets its own progress UI, which is disposed as soon as
						// DoLaunch returns.
						using (var lpui = new LaunchProgressUI(obrotroId))
						{
							uint launchId = 0;
							// The attempt type is compared by class name. Content attempts,
							// prelaunch resources and saved .ica files get no launch box, and
							// their launchId stays 0.
							if (!launchInfo.GetType().Name.Equals("ContentLaunchInfo"))
							{
								if (optResource.IsPreLaunchResource || isIcaFileTobeSaved)
								{
									Tracer.Launch.Trace(TraceKind.AdvInfo, "Skip Showing launch box for ica prelaunch & .ica file");
								}
								else
								{
									launchId = lpui.Show(transactionId, iconPath, optResource == null ? String.Empty : optResource.FriendlyName, store.IsCloudAccount());
									// The launching flag is cleared once the progress box is
									// visible, because the box now shows progress.
									optResource.IsLaunching = false;
									LaunchProgressUI.UpdateLaunchBox(launchId, CommonResource.LaunchProgressUI_FetchingInfo, 0, CommonResource.LaunchProgressUI_FindingResourceUrl);
								}
							}

                            lastResult = launchInfo.DoLaunch(store, state, mode, launchCtx, icaReconnectAction, postCLExpired, optResource, lpui, launchId, clInfo, iconPath, storeBrowseCmd);
						}
					}
					catch (Exception error)
					{
						Tracer.Launch.Trace(TraceKind.AdvError, "Launch (sub)attempt failed {0}", error.Message);
						Tracer.Launch.Error(error, "Exception detail");
						// An exception from one attempt becomes FAILED_TO_START, and the loop
						// moves on to the next attempt.
						lastResult = SessionLaunchEvent.LaunchResult.FAILED_TO_START;
					}
					ProblemReporter.EnableCallComplete();
					// At this point the list holds exactly i entries, so inserting at i adds to
					// the end.
					failedLaunchResults.Insert(i, lastResult);
					if (lastResult == SessionLaunchEvent.LaunchResult.SUCCEEDED)
					{
						break;
					}

					if (lastResult == SessionLaunchEvent.LaunchResult.CANCELLED)
					{
                        if ((store != null && (store.IsCloudAccount() ?? false)) || Config.IsNewLaunchExperienceForSFEnabled)
                        {
                            // In the new launch experience, a cancel from a non-content first
                            // attempt is reported through the progress UI. The message comes from
                            // the other results, or is the generic launch-failed text.
                            if (Config.IsNewLaunchExperienceForSFEnabled && (launchInfos[0].GetType().Name != "ContentLaunchInfo"))
                                DisplayLaunchError(failedLaunchResults, transactionId, optResource, store);
                            break;
                        }
                        
                    }
                }

				// The loop stops on success, so lastResult is SUCCEEDED only when the final
				// attempt succeeded.
				if (postLaunchAction != null && lastResult == SessionLaunchEvent.LaunchResult.SUCCEEDED)
					postLaunchAction();

				if (optResource != null)
				{
					// After a success, the launching flag is cleared on the dispatcher after 3
					// seconds. After failure, it is cleared at once.
					if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.SUCCEEDED))
					{
						ResourceUtils.ClearLaunchAfterDelay(
								optResource,
								state.Dispatcher.DispatcherObject,
								TimeSpan.FromSeconds(3));
					}
					else
					{
						optResource.IsLaunching = false;
					}
				}
			}

			// The problem reporter records an error whenever no attempt succeeded, even if the
			// failure was a cancel or the launch was silent.
			if (!failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.SUCCEEDED))
			{
				ProblemReporter.NoteError();
			}

			ProblemReporter.CallComplete();

            // Messages appear only when not silent, with no success and no cancel in the list.
            // Each later branch is tested in order, and the first matching result wins.
            if (!silent && !failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.SUCCEEDED) && !failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.CANCELLED))
			{
				string moreinfo = Environment.NewLine + Environment.NewLine +
								  CommonResource.TransactionID + transactionId;

				// An auth protocol error returns its own status before any message is chosen.
				if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.AUTH_PROTOCOL_ERROR))
				{
					return LaunchStatus.AuthProtocolError;
				}
				if ((optResource != null && optResource.State.IsRemovedFromProvider()) ||
					failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_SUBSCRIPTION_INACTIVE))
				{
					// In ask mode the user confirms removal. Yes returns FailedRemoveResource,
					// while No falls through and returns Failed. This prompt ends with the bare
					// transaction id instead of the formatted moreinfo block.
					if (Config.AskToRemoveResourcesOnLaunch)
					{
						if (TaskDialogBox.Show(
								String.Format(CommonResource.LaunchFailedAppUnavailableRemove, optResource.FriendlyName) + transactionId,
								TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No) == TaskDialogResult.Yes)
						{
							return LaunchStatus.FailedRemoveResource;
						}
					}
					else
					{
						TaskDialogBox.Show(String.Format(CommonResource.LaunchFailedAppUnavailable, optResource.FriendlyName) + moreinfo, TaskDialogStandardButtons.Ok);
					}
				}
				else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_CLIENT_NOT_FOUND))
				{
					// No client for the resource: the warning lists the client types the resource
					// accepts, if there is a resource.
					Dazzle.LaunchUtils.Extensions.WarnNoClient(false, optResource != null ? optResource.ExtensionClientTypes : null);
                }
                else if ((store != null && (store.IsCloudAccount() ?? false)) || Config.IsNewLaunchExperienceForSFEnabled)
                {
                    // For a non-content first attempt, the new experience uses the progress-UI
                    // notification with the same priority as DisplayLaunchError. Otherwise task
                    // dialogs are used.
                    if(Config.IsNewLaunchExperienceForSFEnabled && launchInfos[0].GetType().Name != "ContentLaunchInfo")
                        DisplayLaunchError(failedLaunchResults, transactionId, optResource, store);
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_NO_CREDENTIAL))
                    {
                        //CASCII-3888
                        TaskDialogBox.Show(
                            CommonResource.NoCredentialsSupplied + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_RESOURCE_NOT_FOUND)
                            && (store != null))
                    {
                        //CASCII-3889
                        TaskDialogBox.Show(
                            CommonResource.CouldNotStartApp + String.Format(CommonResource.FarmUnReachable, store.FriendlyName) + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_APPURL_NOTFOUND))
                    {
                        TaskDialogBox.Show(
                            CommonResource.StoreNotFound + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_NO_VDA) && failedLaunchResults.Count == 1)
                    {
                        // special case where launch failed because of no client buisness error and made it out to this level
                        // this can be removed when launcher is rewritten to a far saner state. Until then, don't want to break stuff
                        TaskDialogBox.Show(
                            CommonResource.NotDownloaded + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_X509_CERTIFICATE))
                    {
                        TaskDialogBox.Show(
                            CommonResource.LaunchFailedCertificate + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_CURRENTDESKTOP))
                    {
                        TaskDialogBox.Show(
                            String.Format(CommonResource.LaunchCurrentDesktop, optResource.FriendlyName) + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_DESKTOPHASCHANGED))
                    {
                        TaskDialogBox.Show(
                            CommonResource.UnavailableDesktop + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_DESKTOPNOTLICENSED))
                    {
                        TaskDialogBox.Show(
                            CommonResource.NotLicensed + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_SERVERNOTAVAILABLE))
                    {
                        TaskDialogBox.Show(
                            CommonResource.CouldNotConnectToWorkstation + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_SERVERDRAINED))
                    {
                        TaskDialogBox.Show(
                            CommonResource.WorkstationInMaintenance + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else if (failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_SERVERSESSIONLIMIT))
                    {
                        TaskDialogBox.Show(
                                CommonResource.SessionExceeded + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                    else
                    {
                        TaskDialogBox.Show(CommonResource.LaunchFailed + moreinfo, TaskDialogStandardButtons.Ok);
                    }
                }
			}

			// Succeeded whenever any attempt succeeded, otherwise Failed. The dialogs above never
			// change this value, except for the two early returns.
			return failedLaunchResults.Contains(SessionLaunchEvent.LaunchResult.SUCCEEDED) ? LaunchStatus.Succeeded : LaunchStatus.Failed;
		}

        /// <summary>
        /// Reads the new-launch-experience flag from the feature-flag helper, which is initialised
        /// with an empty string first.
        /// </summary>
        private static bool IsNewLaunchExperienceEnabled()
        {
            FeatureFlagDotNetHelper.FeatureFlagDotNetHelper helper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.GetFeatureFlagHelper();
            helper.Init("");
            if (helper.isNewLaunchExpEnabled())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sends one error text to the progress UI for the transaction. It checks results in the
        /// same order as the task dialogs in LaunchImpl, and the first match wins. With no match it
        /// uses the generic launch-failed text.
        /// </summary>
        private static void DisplayLaunchError(List<SessionLaunchEvent.LaunchResult> launchResults, string transactionId, IResource optResource, IProvider store)
        {
            if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_NO_CREDENTIAL))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.NoCredentialsSupplied);
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_RESOURCE_NOT_FOUND)
                    && (store != null))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.CouldNotStartApp + String.Format(CommonResource.FarmUnReachable, store.FriendlyName));
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_APPURL_NOTFOUND))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.StoreNotFound);
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_NO_VDA) && launchResults.Count == 1)
            {
                // special case where launch failed because of no client buisness error and made it out to this level
                // this can be removed when launcher is rewritten to a far saner state. Until then, don't want to break stuff
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.NotDownloaded);
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_X509_CERTIFICATE))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.LaunchFailedCertificate);
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_CURRENTDESKTOP))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, String.Format(CommonResource.LaunchCurrentDesktop, optResource.FriendlyName));
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_DESKTOPHASCHANGED))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.UnavailableDesktop);
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_DESKTOPNOTLICENSED))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.NotLicensed);
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_SERVERNOTAVAILABLE))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.CouldNotConnectToWorkstation);
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_SERVERDRAINED))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.WorkstationInMaintenance);
            }
            else if (launchResults.Contains(SessionLaunchEvent.LaunchResult.FAILED_SERVERSESSIONLIMIT))
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.SessionExceeded);
            }
            else
            {
                LaunchProgressUI.NotifyLaunchError(transactionId, CommonResource.LaunchFailed);
            }
        }

        /// <summary>
        /// Looks up the resource by id when none was passed; the lookup affects only this method. A
        /// revoked resource clears its launching flag, shows a topmost warning and returns true,
        /// and the caller then stops.
        /// </summary>
        private static bool CheckAndWarnForRevokedApp(IGlobalState state, IResource optResource, string obrotroId)
        {
            if (optResource == null && state != null && obrotroId != null)
            {
                optResource = state.GetResourceById(obrotroId);
            }

            if (optResource != null && optResource.ServerState == ServerSubscriptionState.Revoked)
            {
                optResource.IsLaunching = false;

                CustomMessageBox.MessageBoxProvider.ShowTopMost(
                    CommonResource.Launch_AppIsRevoked, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return true;
            }
            return false;
        }

		private static bool ProcessCommandLine(IGlobalState state, IList<string> args, bool silent, bool isFromWebCache, out string appCommandLine, out IList<LaunchInfo> launchOrder, out IProvider store, out string obrotroId, out string vpnLaunchHint, out bool isIcaFileTobeSaved)
		{
			string storeId = null;
			launchOrder = new List<LaunchInfo>();

			appCommandLine = null;
			store = null;
			obrotroId = null;
            vpnLaunchHint = null;
			isIcaFileTobeSaved = false;
			// A resource served from the web cache always gets an ICA attempt first, with Id
			// "IcaUrl".
			if (isFromWebCache)
				launchOrder.Add(new IcaLaunchInfo() { Id = "IcaUrl" });

			// Quick fix to handle storebrowse.exe args
			isIcaFileTobeSaved = args.Contains("-isIcaFileTobeSaved");
			args.Remove("-isIcaFileTobeSaved");

            ContentLaunchInfo current = null;
			for (var i = 0; i < args.Count; i++)
			{
				if (args[i] == "-s")
				{
					i++;
					storeId = args[i];
				}
				else if (args[i] == "-ica")
				{
					i++;
					bool isPreLaunch = false;
					// The prelaunch marker must come right after -ica, as in "-ica -preLaunch A1".
					// The id then comes from the next argument.
					if (args[i] == "-preLaunch") //hidden feature flag to prelaunch Ica Session
					{
						Tracer.Launch.Trace("ProcessCommandLine: Commandline has prelaunch tag");
						isPreLaunch = true;
						i++;
					}
                    launchOrder.Add(new IcaLaunchInfo() { Id = args[i], IsPreLaunch = isPreLaunch });
				}
				else if (args[i] == "-content")
				{
					i++;
					current = new ContentLaunchInfo() { Url = args[i] };
					launchOrder.Add(current);
				}
				else if (args[i] == "-ssoUrl")
				{
					i++;
					// An SSO URL attaches only to the latest -content argument that does not have
					// one yet. Otherwise its value is skipped.
					if (current != null)
					{
						current.SSOUrl = args[i];
						current = null;
					}
				}
				else if ((args[i] == "-file") || (args[i] == "-f"))
				{
					i++;
					appCommandLine = args[i];
				}
				else if (args[i] == "-ObrotroID")
				{
					i++;
					obrotroId = args[i];
				}
				else if (args[i] == "-cmdline")
				{
                    // If -cmdline is the last param passed or the next param is empty , bail out
                    if ((i + 1 >= args.Count) || String.IsNullOrEmpty(args[i + 1])  || 
                        String.Equals( args[i+1], "storebrowse", StringComparison.OrdinalIgnoreCase))
                        break;
                    appCommandLine = Utils.ToArgList(args, i + 1);
					break;
				}
                else if ((args[i] == "-vpn"))
                {
                    i++;
                    vpnLaunchHint = args[i];
                }
                else if (!silent)
				{
					ShowUsageErrorMessage(args[i]);
					return false;
				}
			}

			// The store is looked up only when -s was given, so state is used only in that case.
			if (storeId != null)
			{
				store = state.GetProviderById(storeId);
			}

			// A launch needs at least one attempt. Without one the call fails, and a usage error
			// is shown unless silent.
			if (launchOrder.Count == 0)
			{
				if (!silent) ShowUsageErrorMessage(null);
				return false;
			}

			return true;
		}

        /// <summary>
        /// Logs the bad argument, or null when there were no attempts at all. The user sees only
        /// the generic internal-error message.
        /// </summary>
        private static void ShowUsageErrorMessage(string p)
        {
            Tracer.Launch.Error("A usage error occured when launching this app. The issue was with parameter {0}", p);

            CustomMessageBox.MessageBoxProvider.ShowTopMost(
                CommonResource.LaunchFailedInternalError,
                MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        #region reference counting

        /// <summary>
        /// Number of Launch calls still running. It is shared by all threads and changed only
        /// through Interlocked in Launch.
        /// </summary>
        static int launchCount = 0;

        #endregion
    }
}
