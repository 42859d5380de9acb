using System;
using Microsoft.Win32;

namespace Settings
{
    /// <summary>
    /// The client's settings store, kept in the registry: user values under HKCU, local values
    /// under HKLM, both at Software\Obrotro\Settings\&lt;path&gt;; policy permissions under
    /// HKLM\Software\Policies\Obrotro\Settings\&lt;path&gt;. A read looks at the user values first.
    /// </summary>
    public sealed class CtxSettings
    {
        /// <summary>
        /// The storages a setter can write to.
        /// </summary>
        public enum Hive : uint
        {
            Local = 1,
            Policy = 2,
            User = 4
        }

        public const string SettingsRoot = "Software\\Obrotro\\Settings";
        public const string PolicyRoot = "Software\\Policies\\Obrotro\\Settings";

        private static CtxSettings _instance;

        private string _path;

        private CtxSettings()
        {
        }

        public static CtxSettings GetSettings()
        {
            if (_instance == null)
            {
                _instance = new CtxSettings();
            }
            return _instance;
        }

        /// <summary>
        /// The folder the caller runs from; the first call sets it, later calls keep it.
        /// </summary>
        public string Path
        {
            get { return _path; }
        }

        public bool Init(string path = "", uint hive = (uint)Hive.Local)
        {
            if (_path == null)
            {
                _path = path ?? string.Empty;
            }
            return true;
        }

        /// <summary>
        /// An analytics service is on only when the setting Analytics\&lt;name&gt; says so.
        /// </summary>
        public bool IsAnalyticsEnabled(string name)
        {
            var (result, value) = new CtxSettingsStub().GetBoolean((uint)Hive.Local, GalretiaSettingsConst.Analytics.PATH, name);
            return result == 0 && value;
        }

        internal static RegistryKey OpenStorage(uint storage, string path, bool writable)
        {
            string subKey = SettingsRoot + (string.IsNullOrEmpty(path) ? "" : "\\" + path);
            RegistryKey root = (storage & (uint)Hive.User) != 0 ? Registry.CurrentUser : Registry.LocalMachine;
            return writable ? root.CreateSubKey(subKey) : root.OpenSubKey(subKey);
        }

        /// <summary>
        /// Reads a value from the user storage, then the local one; null when neither has it.
        /// </summary>
        internal static object Read(string path, string name)
        {
            foreach (uint storage in new[] { (uint)Hive.User, (uint)Hive.Local })
            {
                using (RegistryKey key = OpenStorage(storage, path, false))
                {
                    object value = key?.GetValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }
            return null;
        }
    }
}
