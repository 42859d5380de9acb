/*
 * Reads the client's feature flags from the current user's registry into a case-insensitive
 * dictionary and answers on/off questions from that cached copy. The singleton fills the cache
 * lazily on its first query, or whenever Init is called. Every named accessor goes through
 * IsEnabled and isFeatureEnabled, so all flags follow the same value rules. The copy is not
 * refreshed by itself: a changed registry value is seen only after Init runs again or
 * isSilentAutoUpdateEnabled(true) is called.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace FeatureFlagDotNetHelper
{
    /// <summary>
    /// Feature flags of the client, as the feature-flag fetcher (RenreRel) writes them under
    /// HKCU\SOFTWARE\Obrotro\Receiver\Feature: a DWORD (non-zero is on) or a string ("true" is on).
    /// A flag that is not there is off.
    /// </summary>
    public class FeatureFlagDotNetHelper
    {
        /// <summary>
        /// Outcome of a lookup, set by isFeatureEnabled next to its boolean answer, so callers can
        /// tell an absent flag from a value of the wrong form; both answer false.
        /// </summary>
        public enum FEATURE_FLAG_STATUS
        {
            FLAG_FOUND,
            FLAG_NOT_FOUND,
            FLAG_READ_ERROR
        }

        public const string REGKEY_FEATURE = @"SOFTWARE\Obrotro\Receiver\Feature";

        /// <summary>
        /// Shared instance, made on first request by GetFeatureFlagHelper without locking.
        /// </summary>
        private static FeatureFlagDotNetHelper _instance;

        /// <summary>
        /// Snapshot of value name to raw registry value; null until the first Init, which is what
        /// triggers the lazy read in isFeatureEnabled.
        /// </summary>
        private Dictionary<string, object> _flags;

        private FeatureFlagDotNetHelper()
        {
        }

        public static FeatureFlagDotNetHelper GetFeatureFlagHelper()
        {
            if (_instance == null)
            {
                _instance = new FeatureFlagDotNetHelper();
            }
            return _instance;
        }

        /// <summary>
        /// Reads the flag values from the registry; each call reads them anew.
        /// </summary>
        public bool Init(string path)
        {
            // The comparer makes lookups ignore case, so "edgewebview" finds a value stored as
            // "EdgeWebview".
            var flags = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGKEY_FEATURE))
                {
                    // A missing key is not an error: the empty dictionary is kept and every flag
                    // then reads as not found.
                    if (key != null)
                    {
                        foreach (string name in key.GetValueNames())
                        {
                            flags[name] = key.GetValue(name);
                        }
                    }
                }
                _flags = flags;
                return true;
            }
            catch (Exception)
            {
                // If reading fails partway, the values gathered before the failure are kept as the
                // snapshot, and false tells the caller the set may be incomplete.
                _flags = flags;
                return false;
            }
        }

        /// <summary>
        /// A DWORD arrives as int and counts as on when non-zero. Any other value goes through its
        /// string form with surrounding double quotes stripped and is parsed as a boolean. For
        /// example, REG_SZ "\"True\"" gives FLAG_FOUND and true, DWORD 0 gives FLAG_FOUND and
        /// false, and REG_SZ "1" or "yes" gives FLAG_READ_ERROR and false.
        /// </summary>
        public bool isFeatureEnabled(string strFeatureKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus)
        {
            if (_flags == null)
            {
                Init(string.Empty);
            }
            object value;
            // A name that is present but holds null is treated as not found.
            if (!_flags.TryGetValue(strFeatureKey, out value) || value == null)
            {
                FeatureFlagStatus = FEATURE_FLAG_STATUS.FLAG_NOT_FOUND;
                return false;
            }
            bool enabled;
            if (value is int)
            {
                FeatureFlagStatus = FEATURE_FLAG_STATUS.FLAG_FOUND;
                return (int)value != 0;
            }
            // bool.TryParse ignores case, so "TRUE" and "false" both parse.
            if (bool.TryParse(value.ToString().Trim('"'), out enabled))
            {
                FeatureFlagStatus = FEATURE_FLAG_STATUS.FLAG_FOUND;
                return enabled;
            }
            FeatureFlagStatus = FEATURE_FLAG_STATUS.FLAG_READ_ERROR;
            return false;
        }

        /// <summary>
        /// The starting status is only a placeholder; every path through isFeatureEnabled
        /// overwrites it, and the status is discarded here.
        /// </summary>
        private bool IsEnabled(string key)
        {
            FEATURE_FLAG_STATUS status = FEATURE_FLAG_STATUS.FLAG_NOT_FOUND;
            return isFeatureEnabled(key, ref status);
        }

        /// <summary>
        /// refresh reads the registry again before answering.
        /// </summary>
        public bool isSilentAutoUpdateEnabled(bool refresh = false)
        {
            if (refresh)
            {
                // Re-reads the whole registry key, so every other flag also reflects the fresh
                // values after this call.
                Init(string.Empty);
            }
            return IsEnabled("SilentAutoUpdate");
        }

        /// <summary>
        /// Each accessor below answers from the current snapshot under the value name shown; a
        /// missing or unreadable value means off.
        /// </summary>
        public bool UseWorkspaceBrowserAsSystemBrowser() => IsEnabled("UseWorkspaceBrowserAsSystemBrowser");

        public bool isSoftwareRenderingEnabledforSelfService() => IsEnabled("SoftwareRenderingforSelfService");

        public bool isAccountMigrationEnabled() => IsEnabled("AccountMigration");

        public bool isAuthmanLiteEnabled() => IsEnabled("AuthmanLite");

        public bool isCompressedGroupsEnabled() => IsEnabled("CompressedGroups");

        public bool isConfigAccountFromSelfServiceEnabled() => IsEnabled("ConfigAccountFromSelfService");

        public bool isConnectionLeaseEnabled() => IsEnabled("ConnectionLease");

        public bool isDesktopShortcutsViaWSUIEnabled() => IsEnabled("DesktopShortcutsViaWSUI");

        public bool isEdgeWebviewEnabled() => IsEnabled("EdgeWebview");

        public bool isIcaFileInMemoryEnabled() => IsEnabled("IcaFileInMemory");

        public bool isJumpListSupportEnabled() => IsEnabled("JumpListSupport");

        public bool isLaunchCEBFromWSUIEnabled() => IsEnabled("LaunchCEBFromWSUI");

        public bool isLongLivedTokenEnabled() => IsEnabled("LongLivedToken");

        public bool isMakeWorkBrowserEnabled() => IsEnabled("MakeWorkBrowser");

        public bool isNewLaunchExpEnabled() => IsEnabled("NewLaunchExp");

        public bool isNewLaunchExperienceForSFEnabled() => IsEnabled("NewLaunchExperienceForSF");

        public bool isOpenCWBOutsideGALRIZOEnabled() => IsEnabled("OpenCWBOutsideGALRIZO");

        public bool isPerformanceInstrumentationEnabled() => IsEnabled("PerformanceInstrumentation");

        public bool isPolicyDocVerificationEnabled() => IsEnabled("PolicyDocVerification");

        public bool isQuickDesktopLaunchEnabled() => IsEnabled("QuickDesktopLaunch");

        public bool isReconnectionPromptEnabled() => IsEnabled("ReconnectionPrompt");

        public bool isSPAOnPremWithCEBEnabled() => IsEnabled("SPAOnPremWithCEB");

        public bool isStartMenuActionsSupportEnabled() => IsEnabled("StartMenuActionsSupport");

        public bool isTokenStoringEnabled() => IsEnabled("TokenStoring");

        public bool isUserAgentControllerEnabled() => IsEnabled("UserAgentController");

        public bool isWorkspaceBrowserGACSEnabled() => IsEnabled("WorkspaceBrowserGACS");

        public bool isWorkspaceBrowserSSOEnabled() => IsEnabled("WorkspaceBrowserSSO");
    }
}
