/*
 * Implements IGalretiaSettingsStub on the registry storages that CtxSettings opens. Single-value
 * reads such as GetBoolean and the three-argument GetString go through CtxSettings.Read, which
 * falls back from user to local values. Sub-path queries and the four-argument GetString open only
 * the one storage picked by their mask. Every write goes through Write, which creates the key path
 * when it is missing and turns any exception into FAILED. A mask with the User bit set selects
 * HKCU; any other mask selects HKLM.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace Settings
{
    /// <summary>
    /// IGalretiaSettingsStub over the registry storages of CtxSettings. Every call returns
    /// GalretiaSettingsConst.SUCCESS, NOT_FOUND or FAILED.
    /// </summary>
    public class CtxSettingsStub : IGalretiaSettingsStub
    {
        public bool Init(String path = "")
        {
            return CtxSettings.GetSettings().Init(path);
        }

        /// <summary>
        /// SetBoolean stores 1 or 0 as a DWORD, which reads back here as an int. A string such as
        /// "True" is parsed, while a string such as "1" gives FAILED.
        /// </summary>
        public ValueTuple<int, bool> GetBoolean(UInt32 category, String path, String name)
        {
            object value = CtxSettings.Read(path, name);
            if (value == null)
            {
                return (GalretiaSettingsConst.NOT_FOUND, false);
            }
            bool result;
            if (value is int)
            {
                return (GalretiaSettingsConst.SUCCESS, (int)value != 0);
            }
            return bool.TryParse(value.ToString(), out result) ? (GalretiaSettingsConst.SUCCESS, result) : (GalretiaSettingsConst.FAILED, false);
        }

        public Int32 SetBoolean(UInt32 storage, UInt32 category, String path, String name, Boolean value)
        {
            return Write(storage, path, key => key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord));
        }

        public Int32 RemoveBoolean(UInt32 storage, UInt32 category, String path, String name)
        {
            // A missing value does not throw, so removal still returns SUCCESS. Because Write
            // opens the key with CreateSubKey, the key path is created if it is absent.
            return Write(storage, path, key => key.DeleteValue(name, false));
        }

        public Int32 RemoveBlocks(UInt32 storage, String url)
        {
            // With a null path, Write opens the settings root itself, so this deletes the subtree
            // named by url directly under it; a missing subtree is not an error.
            return Write(storage, null, key => key.DeleteSubKeyTree(url, false));
        }

        public ValueTuple<int, Int32> GetSubPathCount(UInt32 category, String path)
        {
            // Counts only the one storage chosen by the mask, with no user-to-local fallback, so
            // the count can differ from what Read would find.
            using (RegistryKey key = CtxSettings.OpenStorage(category, path, false))
            {
                return key == null ? (GalretiaSettingsConst.NOT_FOUND, 0) : (GalretiaSettingsConst.SUCCESS, key.SubKeyCount);
            }
        }

        public ValueTuple<int, String> GetSubPath(UInt32 category, String path, Int32 index)
        {
            using (RegistryKey key = CtxSettings.OpenStorage(category, path, false))
            {
                // Names are sorted so that an index picks the same subkey on every call while the
                // set of subkeys is unchanged; valid indexes run from 0 to GetSubPathCount minus
                // one.
                string[] names = key?.GetSubKeyNames().OrderBy(n => n).ToArray();
                return names == null || index < 0 || index >= names.Length ? (GalretiaSettingsConst.NOT_FOUND, null) : (GalretiaSettingsConst.SUCCESS, names[index]);
            }
        }

        public ValueTuple<int, String> GetString(UInt32 category, String path, String name)
        {
            object value = CtxSettings.Read(path, name);
            return value == null ? (GalretiaSettingsConst.NOT_FOUND, null) : (GalretiaSettingsConst.SUCCESS, value.ToString());
        }

        public (int err, String value) GetString(UInt32 firstFlagMask, String path, String name, UInt32 readFromGpo)
        {
            // readFromGpo selects the single storage to read, with no fallback; for example, 4
            // reads HKCU only.
            using (RegistryKey key = CtxSettings.OpenStorage(readFromGpo, path, false))
            {
                object value = key?.GetValue(name);
                return value == null ? (GalretiaSettingsConst.NOT_FOUND, null) : (GalretiaSettingsConst.SUCCESS, value.ToString());
            }
        }

        public Int32 SetString(UInt32 storage, UInt32 category, String path, String name, String value)
        {
            return Write(storage, path, key => key.SetValue(name, value, RegistryValueKind.String));
        }

        public Int32 SetNumeric(UInt32 storage, UInt32 category, String path, String name, Int32 value)
        {
            return Write(storage, path, key => key.SetValue(name, value, RegistryValueKind.DWord));
        }

        public Int32 ResetStorage(UInt32 storage)
        {
            try
            {
                RegistryKey root = (storage & (uint)CtxSettings.Hive.User) != 0 ? Registry.CurrentUser : Registry.LocalMachine;
                // Deletes every setting in that hive's settings root; a root that is already gone
                // still gives SUCCESS, and a failed delete gives FAILED.
                root.DeleteSubKeyTree(CtxSettings.SettingsRoot, false);
                return GalretiaSettingsConst.SUCCESS;
            }
            catch (Exception)
            {
                return GalretiaSettingsConst.FAILED;
            }
        }

        public ValueTuple<int, String> GetPathMapping(UInt32 storage, UInt32 category)
        {
            RegistryKey root = (storage & (uint)CtxSettings.Hive.User) != 0 ? Registry.CurrentUser : Registry.LocalMachine;
            // Gives the full key name, for example "HKEY_CURRENT_USER\Software\Obrotro\Settings"
            // when the User bit is set; it is always SUCCESS because nothing is opened.
            return (GalretiaSettingsConst.SUCCESS, root.Name + "\\" + CtxSettings.SettingsRoot);
        }

        /// <summary>
        /// A policy value "Permission" on the path grants or denies changes; NOT_FOUND when no
        /// policy is set.
        /// </summary>
        public ValueTuple<int, Boolean> GetPermission(UInt32 category, String path)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CtxSettings.PolicyRoot + "\\" + path))
            {
                object value = key?.GetValue("Permission");
                // When no policy is set, true is returned together with NOT_FOUND, so a caller
                // that reads only the boolean allows the change. A stored 0 gives SUCCESS and
                // false.
                return value == null ? (GalretiaSettingsConst.NOT_FOUND, true) : (GalretiaSettingsConst.SUCCESS, Convert.ToInt32(value) != 0);
            }
        }

        private static int Write(uint storage, string path, Action<RegistryKey> action)
        {
            try
            {
                // The key is opened writable through CreateSubKey, so a write to a new path
                // creates it. An exception raised while opening, for example when access to HKLM
                // is denied, or raised by the action, ends up as FAILED.
                using (RegistryKey key = CtxSettings.OpenStorage(storage, path, true))
                {
                    action(key);
                }
                return GalretiaSettingsConst.SUCCESS;
            }
            catch (Exception)
            {
                return GalretiaSettingsConst.FAILED;
            }
        }
    }
}
