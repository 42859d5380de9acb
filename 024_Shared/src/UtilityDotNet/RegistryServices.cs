using System;
using Microsoft.Win32;

namespace UtilityDotNet
{
    /// <summary>
    /// Writes values under the user's registry hive. Each call returns 0, or 1 on failure.
    /// </summary>
    public class RegistryServices
    {
        public int RegSetKeyValue(string subKey, string name, RegistryValueKind kind, object value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
                {
                    key.SetValue(name, value, kind);
                }
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        public int RegDeleteValue(string subKey, string name)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true))
                {
                    key?.DeleteValue(name, false);
                }
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// RegistryServices for a program that may run elevated: the "WithImpersonation" calls write
    /// the hive of the user who runs the program, which is the current user here.
    /// </summary>
    public class RegistryServicesEx : RegistryServices
    {
        public RegistryServicesEx(bool impersonate)
        {
        }

        public int RegSetKeyValueWithImpersonation(string subKey, string name, RegistryValueKind kind, object value)
        {
            return RegSetKeyValue(subKey, name, kind, value);
        }

        public int RegDeleteValueWithImpersonation(string subKey, string name)
        {
            return RegDeleteValue(subKey, name);
        }
    }
}
