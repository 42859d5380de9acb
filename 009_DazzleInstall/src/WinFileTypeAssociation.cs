/*
 * Models one file extension's entry under the current user's SOFTWARE\Classes key: its default
 * handler and the value names under OpenWithProgIds. The constructor loads both into memory,
 * callers edit DefaultApp and the open-with list, and Save writes the differences back. On save, a
 * default equal to the machine-wide one is removed, and keys left empty are deleted.
 * DazzleFileTypeAssociation falls back to the machine-wide default when loading and adds prefix
 * queries; Uninstaller uses it to revert associations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.Registry;
using StringComparer = System.StringComparer;

namespace Dazzle.Install
{
    public class WinFileTypeAssociation
    {
        /// <summary>
        /// This path is relative to a hive: it is opened under HKCU for reading and writing, and
        /// under HKLM for the machine-wide default.
        /// </summary>
        private string ClassesPath = @"SOFTWARE\Classes\";
        private const string STR_OpenWithProgIds = "OpenWithProgIds";

        private string extension;
        protected List<string> OpenWithList;
        
        /// <summary>
        /// The extension gets a leading dot, so txt and .txt both map to SOFTWARE\Classes\.txt. If
        /// the HKCU key is missing, the list stays empty and DefaultApp stays null.
        /// </summary>
        public WinFileTypeAssociation(string extension)
        {
            this.extension = extension.StartsWith(".") ? extension : "." + extension;
            OpenWithList = new List<string>();
            using (IRegistryKey key = Env.Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                if (key != null)
                {
                    if (key.GetSubKeyNames().Contains(STR_OpenWithProgIds, StringComparer.InvariantCultureIgnoreCase))
                    {
                        using (IRegistryKey openWithKey = key.OpenSubKey(STR_OpenWithProgIds))
                        {
                            if (openWithKey != null)
                            {
                                // Only value names are read; each ProgId is one name.
                                OpenWithList.AddRange(openWithKey.GetValueNames());
                            }
                        }
                    }
                    
                    DefaultApp = (string)key.GetValue("");
                }
            }

        }



        public string DefaultApp { get; set; }

        public void AddOpenWithApp(string progId)
        {
            OpenWithList.Add(progId);
        }

        public void Save()
        {
            using (IRegistryKey key = Env.Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                SaveTo(key);
            }
        }

        /// <summary>
        /// The default is written first, then the open-with subkey. If that leaves the extension
        /// key with no values and no subkeys, the whole HKCU key is deleted so the machine-wide
        /// entry applies unchanged.
        /// </summary>
        protected virtual void SaveTo(IRegistryKey key)
        {

            // set default app 
            SaveDefaultApp(key);

            // openWithProgId is only written if it exists or will be written
            SaveOpenWithList(key);
        
            if (key.SubKeyCount == 0 && key.ValueCount == 0)
            {
                Env.Registry.CurrentUser.DeleteSubKey(RegistryPath);
            }
        }

        /// <summary>
        /// Names no longer listed are deleted and new names are added with empty data; unchanged
        /// names are left alone. The subkey is not created for an empty list, and it is deleted
        /// when it ends up empty.
        /// </summary>
        private void SaveOpenWithList(IRegistryKey parentKey)
        {
            if (OpenWithList.Count == 0 && !parentKey.GetSubKeyNames().Contains(STR_OpenWithProgIds, StringComparer.InvariantCultureIgnoreCase))
            {
                // don't create a subkey if we don't need it (avoids useless disk access)
                return;
            }

            bool shouldDeleteKey = false;
            using (IRegistryKey key = parentKey.CreateSubKey(STR_OpenWithProgIds))
            {
                // delete all non-listed values
                var oldValues = key.GetValueNames();
                foreach (var existingOpenHandler in oldValues.Except(OpenWithList))
                {
                    key.DeleteValue(existingOpenHandler);
                }

                // add/update all new values
                foreach (var newApp in OpenWithList.Except(oldValues))
                {
                    key.SetValue(newApp, "");
                }

                shouldDeleteKey = key.SubKeyCount == 0 && key.ValueCount == 0;
            }

            if (shouldDeleteKey)
            {
                parentKey.DeleteSubKey(STR_OpenWithProgIds);
            }
        }

        /// <summary>
        /// Compares DefaultApp with HKLM's default. When they are equal, including both null, the
        /// per-user default is removed so the machine value applies; for example, HKLM txtfile and
        /// DefaultApp txtfile leave no HKCU default. Otherwise a null DefaultApp removes the
        /// per-user value, and any other value is written.
        /// </summary>
        private void SaveDefaultApp(IRegistryKey key)
        {
            string hklmDefault = null; // value to use if null
            using (IRegistryKey hklmKey = Env.Registry.LocalMachine.OpenSubKey(RegistryPath))
            {
                if (hklmKey != null)
                {
                    hklmDefault = (string)hklmKey.GetValue("");
                }
            }

            // if we're setting it back to default, just delete
            if (DefaultApp == hklmDefault)
            {
                if (key.GetValue("") != null) // don't delete just to re-create fta. Makes things slower.
                    key.DeleteValue("");
            }
            else if (DefaultApp == null)
            {
                key.DeleteValue("");
            }
            else
            {
                key.SetValue("", DefaultApp);
            }
        }

        public string RegistryPath
        {
            get { return ClassesPath + extension; }
        }

        /// <summary>
        /// Removes the first case-sensitive match from the in-memory list; the registry changes
        /// only on Save.
        /// </summary>
        internal void RemoveOpenWithApp(string progId)
        {
            OpenWithList.Remove(progId); 
        }

        /// <summary>
        /// Reads the registry rather than the loaded list. Returns true when an HKCU open-with
        /// ProgId starts with the fixed prefix followed by friendlyname, ignoring case.
        /// </summary>
        public bool IsFTAReinstall(string friendlyname)
        {
            using (IRegistryKey key = Env.Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                if (key != null)
                {
                    if (key.GetSubKeyNames().Contains(STR_OpenWithProgIds))
                    {
                        using (IRegistryKey openWithProgidsKey = key.OpenSubKey(STR_OpenWithProgIds))
                        {
                            foreach (var value in openWithProgidsKey.GetValueNames())
                            {
                                if (value.StartsWith("Dazzle." + friendlyname, StringComparison.OrdinalIgnoreCase))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }

    public class DazzleFileTypeAssociation : WinFileTypeAssociation
    {
        /// <summary>
        /// When HKCU has no default handler, HKLM's default is copied in, so DefaultApp shows the
        /// handler actually in effect. Since SaveDefaultApp removes a per-user default equal to
        /// HKLM's, saving this unchanged writes no per-user default.
        /// </summary>
        public DazzleFileTypeAssociation(string extension)
            : base(extension)
        {
            using (Env.Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                if (String.IsNullOrEmpty(DefaultApp))
                {
                    using (IRegistryKey hklmKey = Env.Registry.LocalMachine.OpenSubKey(RegistryPath))
                    {
                        if (hklmKey != null)
                        {
                            DefaultApp = (string)hklmKey.GetValue("");
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a separate list of the entries whose prefix matches, ignoring case.
        /// </summary>
        internal List<string> ProgIdsStartingWith(string prefix)
        {
            return OpenWithList.Where(p => p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// True when any open-with ProgId carries the app prefix, ignoring case; Uninstaller clears
        /// the backup list when none remain.
        /// </summary>
        internal bool HasDazzleApps()
        {
            bool hasDazzleApps = false;
            foreach (string value in OpenWithList)
            {
                if (value.StartsWith("Dazzle.", StringComparison.OrdinalIgnoreCase))
                {
                    hasDazzleApps = true;
                    break;
                }
            }
            return hasDazzleApps;
        }

        public void RemoveDazzleDefaultHandler()
        {
            // The index advances only when nothing was removed, because removing entry i shifts
            // the next entry into position i. Each match is deleted in both its active and
            // disabled forms, and Save then writes the shortened list.
            for (int i = 0; i < OpenWithList.Count; )
            {
                var openWith = OpenWithList[i];
                if (openWith.StartsWith("DazzleDefaultFTA", StringComparison.OrdinalIgnoreCase))
                {
                    RemoveOpenWithApp(openWith);

                    ProgId.Delete(openWith);
                    ProgId.DeleteDisabled(openWith);
                }
                else
                {
                    i++;
                }
            }
            Save();
        }

    }
}
