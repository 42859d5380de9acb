using System;
using Settings;

namespace SentryCrashReportingHelper
{
    /// <summary>
    /// Crash reporting over the Sentry SDK. It stays off until InitCrashReporting finds a DSN in
    /// the setting Analytics\SentryDsn; until then breadcrumbs and captures go nowhere.
    /// </summary>
    public class SentryCrashReporting
    {
        public const string SENTRY_DSN = "SentryDsn";

        public enum BreadcrumbLevel
        {
            Debug,
            Info,
            Warning,
            Error,
            Critical
        }

        private static IDisposable _sentry;

        private static string Dsn
        {
            get
            {
                var (result, dsn) = new CtxSettingsStub().GetString((uint)CtxSettings.Hive.Local, GalretiaSettingsConst.Analytics.PATH, SENTRY_DSN);
                return result == GalretiaSettingsConst.SUCCESS ? dsn : null;
            }
        }

        /// <summary>
        /// True when no DSN is set, so crash reports cannot be sent.
        /// </summary>
        public bool IsSentryFlagDisabled()
        {
            return string.IsNullOrEmpty(Dsn);
        }

        public void InitCrashReporting()
        {
            string dsn = Dsn;
            if (_sentry == null && !string.IsNullOrEmpty(dsn))
            {
                _sentry = Sentry.SentrySdk.Init(options => options.Dsn = dsn);
            }
        }

        public static void AddBreadCrumb(string message, string category = null, BreadcrumbLevel level = BreadcrumbLevel.Info)
        {
            Sentry.SentrySdk.AddBreadcrumb(message, category, level: (Sentry.BreadcrumbLevel)Enum.Parse(typeof(Sentry.BreadcrumbLevel), level.ToString()));
        }

        public static void CaptureException(Exception ex)
        {
            Sentry.SentrySdk.CaptureException(ex);
        }

        public static void CaptureExceptionWithScope(Exception ex, string details)
        {
            Sentry.SentrySdk.CaptureException(ex, scope => scope.SetExtra("details", details));
        }

        public static void CaptureMessage(string message)
        {
            Sentry.SentrySdk.CaptureMessage(message);
        }
    }
}
