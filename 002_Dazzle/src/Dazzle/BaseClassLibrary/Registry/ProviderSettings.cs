/*
 * Reads one store's settings from the Windows registry on every property access; nothing is cached
 * except a session override of IsMandatory. Each getter goes through ReadBool or Read, which look
 * first under HKEY_CURRENT_USER and then under HKEY_LOCAL_MACHINE, so a user value hides a machine
 * value of the same name. ReInit rebinds the instance to another key path and drops the override.
 */
using System;
using Microsoft.Win32;
using Dazzle.Model;

namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// A store's settings, read from the values of the same names under its service record's
    /// Properties key (HKEY_CURRENT_USER, else HKEY_LOCAL_MACHINE). Unbound, or with a value
    /// missing, each setting has its default.
    /// </summary>
    public class ProviderSettings : IProviderSettings
    {
        /// <summary>
        /// The defaults, bound to no store.
        /// </summary>
        public static readonly ProviderSettings Default = new ProviderSettings(null);

        /// <summary>
        /// Registry path below each hive. Null leaves the instance unbound: every read then returns
        /// null, so all settings fall back to their defaults.
        /// </summary>
        string _keyPath;
        /// <summary>
        /// Session value for IsMandatory; null means there is none, so the stored value is used.
        /// </summary>
        bool? _isMandatory;

        public ProviderSettings(string keyPath)
        {
            ReInit(keyPath);
        }

        public void ReInit(string keyPath)
        {
            _keyPath = keyPath;
            _isMandatory = null;
        }

        public bool IsLoaded
        {
            get { return _keyPath != null; }
        }

        object Read(string name)
        {
            if (_keyPath == null)
                return null;
            foreach (RegistryKey hive in new[] { Microsoft.Win32.Registry.CurrentUser, Microsoft.Win32.Registry.LocalMachine })
            {
                // OpenSubKey gives null when the path is absent under that hive; the
                // null-conditional call then yields null and the loop moves on to the next hive.
                using (RegistryKey key = hive.OpenSubKey(_keyPath))
                {
                    object v = key?.GetValue(name);
                    if (v != null)
                        return v;
                }
            }
            return null;
        }

        bool? ReadBool(string name)
        {
            object v = Read(name);
            // A DWORD comes back as an int, and any non-zero value, for example 2, counts as true.
            if (v is int)
                return (int)v != 0;
            bool b;
            // A string must parse as a bool ("True", "false"), so a string "1" or "yes" gives null
            // and the caller's default.
            return v != null && bool.TryParse(v.ToString(), out b) ? b : (bool?)null;
        }

        public bool HideStore { get { return ReadBool("HideStore") ?? false; } }
        public bool UnsubscribeOnUninstall { get { return ReadBool("UnsubscribeOnUninstall") ?? false; } }
        public bool AutoReinstallModifiedApps { get { return ReadBool("AutoReinstallModifiedApps") ?? false; } }
        public bool SilentlyUninstallRemovedResources { get { return ReadBool("SilentlyUninstallRemovedResources") ?? false; } }
        public bool DontWarnOfRemovedResources { get { return ReadBool("DontWarnOfRemovedResources") ?? false; } }
        public bool DontCreateAddRemoveEntry { get { return ReadBool("DontCreateAddRemoveEntry") ?? false; } }
        public bool TreatAsMandatory { get { return ReadBool("TreatAsMandatory") ?? false; } }
        public bool UseLegacyStore { get { return ReadBool("UseLegacyStore") ?? false; } }
        public bool ConnectionLeasingEnabled { get { return ReadBool("ConnectionLeasingEnabled") ?? false; } }
        public bool PutShortcutsInStartMenu { get { return ReadBool("PutShortcutsInStartMenu") ?? false; } }
        /// <summary>
        /// PutShortcutsOnDesktopNullable lets callers tell an unset value from an explicit false.
        /// </summary>
        public bool PutShortcutsOnDesktop { get { return PutShortcutsOnDesktopNullable ?? false; } }
        public bool? PutShortcutsOnDesktopNullable { get { return ReadBool("PutShortcutsOnDesktop"); } }
        public bool UseCategoryAsStartMenuPath { get { return ReadBool("UseCategoryAsStartMenuPath") ?? false; } }
        public bool UseCategoryAsDesktopPath { get { return ReadBool("UseCategoryAsDesktopPath") ?? false; } }
        public bool UseDifferentPathsforStartmenuAndDesktop { get { return ReadBool("UseDifferentPathsforStartmenuAndDesktop") ?? false; } }
        /// <summary>
        /// A value that is not a string, such as a DWORD, also yields the empty default.
        /// </summary>
        public string DesktopRoot { get { return Read("DesktopRoot") as string ?? ""; } }
        public string StartMenuRootUnderPrograms { get { return Read("StartMenuRootUnderPrograms") as string ?? ""; } }

        /// <summary>
        /// How long a launch keeps retrying; the value is in seconds, 180 when not set.
        /// </summary>
        public TimeSpan LaunchTimeout
        {
            get
            {
                int seconds;
                // A missing value becomes an empty string through Convert.ToString, fails to parse
                // and gives 180. A DWORD 60 or a string "60" gives one minute.
                return TimeSpan.FromSeconds(int.TryParse(Convert.ToString(Read("LaunchTimeout")), out seconds) ? seconds : 180);
            }
        }

        /// <summary>
        /// Set by the program for the session (a store making everything mandatory); otherwise
        /// the stored value.
        /// </summary>
        public bool IsMandatory
        {
            get { return _isMandatory ?? ReadBool("IsMandatory") ?? false; }
            set { _isMandatory = value; }
        }
    }
}
