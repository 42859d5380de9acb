/*
 * Turns store-window, local-app and sign-in facts into analytics events on a caller-supplied
 * IGalretiaAnalytics. Each helper chooses a category, an action, a label and a value, and then
 * calls LogEvent or LogEventWithProperties. The sign-in helpers either send the store facts as
 * per-event properties or pass the sign-in to CASEventService. Each helper treats a return of 0 as
 * success. Some helpers also set custom dimensions, which stay on the analytics object and affect
 * later events.
 */
using System.Collections.Generic;
using System.Linq;
using Analytics;
using Dazzle.BaseClassLibrary.SessionAnalyticsEvent;

namespace Dazzle.BaseClassLibrary.Analytics
{
    /// <summary>
    /// The store and sign-in facts reported after a user signs in.
    /// </summary>
    public class StoreProperties
    {
        /// <summary>
        /// Each bool is sent as "True" or "False", through bool.ToString, in
        /// SendUserLoginSuccessEventsToAnalytics.
        /// </summary>
        public bool IsCloudAccount { get; set; }
        public string ConfigUrl { get; set; }
        public bool AppProtectionActive { get; set; }
        public bool AuthmanLiteSupported { get; set; }
        public bool StoreAuthenticationTokens { get; set; }
        public bool AntiKeyLoggingEnabled { get; set; }
        public bool AntiScreenCaptureEnabled { get; set; }
        public bool ConnectionLeaseEnabled { get; set; }
    }

    /// <summary>
    /// The analytics events of the store window, local apps and sign-in. Each Send returns
    /// whether the analytics service took the event.
    /// </summary>
    public static class GAEvents
    {
        /// <summary>
        /// The member name itself becomes the event label through ToString, so renaming a member
        /// changes the reported text.
        /// </summary>
        public enum OfflineBannerReason
        {
            NotSet,
            Timeout,
            ClickedTry,
            UserCancelled,
            AuthDomainChange,
            PRESENTER,
            Disconnected
        }

        public const string CATEGORY_STORE = "store";
        public const string CATEGORY_LOCAL_APPS = "local_apps";
        public const string CATEGORY_LOGIN = "login";

        public static bool LogOfflineBannerReasonGAEvent(IGalretiaAnalytics analytics, OfflineBannerReason reason)
        {
            // For example, reason Timeout is logged as store/offline_banner with the label
            // "Timeout" and the value 1.
            return analytics.LogEvent(CATEGORY_STORE, "offline_banner", reason.ToString(), 1) == 0;
        }

        public static bool SendGetLocalAppCountEvent(IGalretiaAnalytics analytics, int count)
        {
            // No label is sent. The count travels as the numeric value.
            return analytics.LogEvent(CATEGORY_LOCAL_APPS, "count", null, count) == 0;
        }

        public static bool SendLaunchLocalAppEvent(IGalretiaAnalytics analytics, string path)
        {
            // Only the file name is sent. A path of C:\apps\tool.exe gives the label "tool.exe".
            return analytics.LogEvent(CATEGORY_LOCAL_APPS, "launch", System.IO.Path.GetFileName(path), 1) == 0;
        }

        public static bool SendGetLocalAppWhitelistEvent(IGalretiaAnalytics analytics, IEnumerable<string> paths)
        {
            // The paths are enumerated twice, once for the names and once for Count, so a lazy
            // sequence runs twice. For the paths C:\x\a.exe and D:\b.exe, the label is
            // "a.exe;b.exe" and the value is 2. A null paths argument throws.
            return analytics.LogEvent(CATEGORY_LOCAL_APPS, "whitelist", string.Join(";", paths.Select(System.IO.Path.GetFileName)), paths.Count()) == 0;
        }

        public static bool SendSilentLaunchInitiationEventtoGA(IGalretiaAnalytics analytics, string storeUrl)
        {
            // Setting this dimension leaves config_url attached to every later event on this
            // analytics object, not only to this one.
            analytics.SetCustomDimension(CtxAnalyticsConst.CUSTOM_DIMENSION_CONFIG_URL, storeUrl);
            return analytics.LogEvent(CtxAnalyticsConst.CATEGORY_HDX_SESSION, "silent_launch", null, 1) == 0;
        }

        public static bool SendUserLoginSuccessEventsToAnalytics(IGalretiaAnalytics analytics, StoreProperties store)
        {
            // The values come from the store object, and a null store throws here.
            var properties = new[]
            {
                new AnalyticsProperty { propertyName = CtxAnalyticsConst.CUSTOM_DIMENSION_CONFIG_URL, propertyValue = store.ConfigUrl },
                new AnalyticsProperty { propertyName = "cloud_account", propertyValue = store.IsCloudAccount.ToString() },
                new AnalyticsProperty { propertyName = "app_protection", propertyValue = store.AppProtectionActive.ToString() },
                new AnalyticsProperty { propertyName = "anti_key_logging", propertyValue = store.AntiKeyLoggingEnabled.ToString() },
                new AnalyticsProperty { propertyName = "anti_screen_capture", propertyValue = store.AntiScreenCaptureEnabled.ToString() },
                new AnalyticsProperty { propertyName = "authman_lite", propertyValue = store.AuthmanLiteSupported.ToString() },
                new AnalyticsProperty { propertyName = "store_tokens", propertyValue = store.StoreAuthenticationTokens.ToString() },
                new AnalyticsProperty { propertyName = "connection_lease", propertyValue = store.ConnectionLeaseEnabled.ToString() }
            };
            // If config_url was set earlier as a custom dimension, CtxAnalytics lists it twice:
            // once from the dimensions and once from these properties.
            return analytics.LogEventWithProperties(CATEGORY_LOGIN, "success", null, 1, properties, properties.Length, true) == 0;
        }

        public static bool SendUserLoginSuccessEventsToCAS(IGalretiaAnalytics analytics, string storeUrl, string serviceRecordId, string userName)
        {
            // A new CASEventService is built for each call with the analytics host enabled, so the
            // event is sent. The user name serves both as the service's default and as the event's
            // user.
            return new CASEventService(analytics, storeUrl, serviceRecordId, userName, true).SendCASEvent(CASEventCode.LOGON, userName, null, null, "Success");
        }
    }
}
