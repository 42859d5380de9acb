/*
 * Static helpers that read and delete Windows registry data, choosing HKLM or HKCU through a
 * boolean flag. Each key opened here is released by a using block, and a missing key gives false,
 * the default value, or no action instead of an exception.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace Dazzle.AppMonitor.Control
{
    internal class RegUtils
    {
        /// <summary>
        /// Returns true only when the path opens for reading in the chosen hive; the handle is
        /// closed before the method returns.
        /// </summary>
        internal static bool HasRegKey(bool hklm, string key)
        {
            if (hklm)
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (regKey != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else 
            {
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(key))
                {
                    if (regKey != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns defaultValue when either the key or the named value is missing, and otherwise
        /// the stored object; for example, a DWORD value comes back as an int.
        /// </summary>
        internal static object GetValue(bool hklm, string key, string valuename, object defaultValue)
        {
            if (hklm)
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (regKey == null)
                        return defaultValue;
                    return regKey.GetValue(valuename, defaultValue);
                }
            }
            else 
            {
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(key))
                {
                    if (regKey == null)
                        return defaultValue;
                    return regKey.GetValue(valuename, defaultValue);
                }
            }            
        }

        internal static void DeleteHKCUValue(string key, string valuename)
        {
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
            {
                if (regKey != null && regKey.GetValueNames().Contains(valuename))
                {
                }
            }
            // Only the current-user key is opened writable; the value is deleted only when its
            // name is listed, and throwOnMissingValue is false.
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(key, true))
            {
                if (regKey != null && regKey.GetValueNames().Contains(valuename))
                {
                    regKey.DeleteValue(valuename, false);
                }
            }
        }

        /// <summary>
        /// Callers choose whether a failure, such as a subkey that does not exist, is rethrown or
        /// ignored.
        /// </summary>
        internal static void DeleteSubKeyTree(RegistryKey registryKey, string subkey, bool throwOnException)
        {
            try
            {
                registryKey.DeleteSubKeyTree(subkey);
            }
            catch (Exception)
            {
                if (throwOnException)
                    throw;
            }
        }


    }
}
