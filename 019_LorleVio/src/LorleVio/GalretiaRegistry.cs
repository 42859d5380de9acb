/*
 * Reads and writes Windows registry values in two ways. The RegistryKey helpers open a subkey
 * under a key the caller already holds and perform one get, set, delete or subkey count. They log
 * exceptions to IncidentLog and report failure as null, false or -1. GetRegKey64 calls the Win32
 * API directly on one of three predefined hive handles with the 64-bit view flag, so the 64-bit
 * registry view is read even from a 32-bit process. It returns the data as a string, or null on
 * any failure.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using Logging;

using Microsoft.Win32;

namespace LorleVio
{
    public class GalretiaRegistry
    {
        /// <summary>
        /// These are the Windows predefined handle values for the three hives; GetRegKey64 accepts
        /// only these three.
        /// </summary>
        public static UIntPtr HKEY_CLASSES_ROOT = (UIntPtr)(0x80000000);
        public static UIntPtr HKEY_CURRENT_USER = (UIntPtr)(0x80000001);
        public static UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)(0x80000002);

        /// <summary>
        /// Access-right bits combined into the samDesired argument of RegOpenKeyEx; WOW64_64Key and
        /// WOW64_32Key choose which registry view the key is opened in.
        /// </summary>
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }
        #region DllImport

        [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx")]
        static extern UInt32 RegOpenKeyEx(UIntPtr hKey, string lpSubKey, UInt32 ulOptions, int samDesired, out UIntPtr phkResult);

        [DllImport("Advapi32.dll", EntryPoint = "RegCloseKey")]
        static extern UInt32 RegCloseKey(UIntPtr hKey);

        [DllImport("Advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        static extern UInt32 RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, ref RegistryValueKind lpType,
            System.Text.StringBuilder lpData, ref UInt32 lpcbData);

        #endregion DllImport

        /// <summary>
        /// Returns null when rk is null, the subkey does not exist, the value is absent or reading
        /// throws. Only the thrown case is logged.
        /// </summary>
        public static Object GetValue(RegistryKey rk, string subKeyName, string valueName)
        {
            Object retValue = null;
            if (rk != null)
            {
                RegistryKey probeKey = rk.OpenSubKey(subKeyName);
                if (probeKey != null)
                {
                    try
                    {
                        retValue = probeKey.GetValue(valueName);
                        probeKey.Close();
                    }
                    catch (Exception exp)
                    {
                        IncidentLog.AddException(MethodBase.GetCurrentMethod().Name, exp);
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Set value in sub key branch. Return true on success, false otherwise.
        /// </summary>
        public static bool SetValue(RegistryKey rk, string subKeyName, string valueName, object value, RegistryValueKind kind)
        {
            bool retValue = false;
            if (rk != null)
            {
                // Opening with writable set to true is required for the write. A missing subkey is
                // not created, so the method then returns false.
                RegistryKey probeKey = rk.OpenSubKey(subKeyName, true);
                if (probeKey != null)
                {
                    try
                    {
                        // Only exceptions from the write itself are logged and turned into false;
                        // the OpenSubKey call above is outside the try.
                        probeKey.SetValue(valueName, value, kind);
                        retValue = true;
                    }
                    catch (Exception exp)
                    {
                        IncidentLog.AddException(MethodBase.GetCurrentMethod().Name, exp);
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Delete a values from the registry. Returns true on Success.
        /// </summary>
        public static bool DeleteValue(RegistryKey rk, string subKeyName, string valueName)
        {
            bool retValue = false;
            if (rk != null)
            {
                RegistryKey probeKey = rk.OpenSubKey(subKeyName, true);
                if (probeKey != null)
                {
                    try
                    {
                        // The single-argument DeleteValue throws for a value that does not exist,
                        // so deleting a missing value is logged and returns false.
                        probeKey.DeleteValue(valueName);
                        retValue = true;
                    }
                    catch (Exception exp)
                    {
                        IncidentLog.AddException(MethodBase.GetCurrentMethod().Name, exp);
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Get the subkey items in the current subkey
        /// </summary>
        public static int GetSubKeyCount(RegistryKey rk, string subKeyName)
        {
            // -1 marks a null root or a missing subkey, which keeps it apart from a subkey that
            // exists with zero children.
            int retVal = -1;
            if (rk != null)
            {
                RegistryKey probeKey = rk.OpenSubKey(subKeyName);
                if (probeKey != null)
                {
                    retVal = probeKey.SubKeyCount;
                }
            }

            return retVal;
        }

        public static Object GetRegKey64(UIntPtr inHive, string subKeyName, string valueName)
        {
            // The public overload always reads through the 64-bit registry view.
            return GetRegKey64(inHive, subKeyName, RegSAM.WOW64_64Key, valueName);
        }

        static Object GetRegKey64(UIntPtr hive, String subKeyName, RegSAM in32or64key, string valueName)
        {
            UIntPtr hkey = UIntPtr.Zero;
            Object retValue = null;

            // Only handle values equal to the three constants pass. Anything else is logged and
            // yields null without touching the registry.
            if (hive != HKEY_LOCAL_MACHINE && hive != HKEY_CURRENT_USER && hive != HKEY_CLASSES_ROOT)
            {
                IncidentLog.AddError(MethodBase.GetCurrentMethod().Name, "Invalid Hive");
                return null;
            }

            try
            {
                // A return code of 0 (ERROR_SUCCESS) means the key opened. Any other code is
                // logged with its Win32 error number and null is returned.
                uint retCode = RegOpenKeyEx(hive, subKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out hkey);

                if (retCode != 0)
                {
                    IncidentLog.AddError(MethodBase.GetCurrentMethod().Name, "RegOpenKeyEx failed for subKey: {0}, ErrorCode: {1}",
                        subKeyName, retCode);
                    return null;
                }

                Microsoft.Win32.RegistryValueKind resultType = Microsoft.Win32.RegistryValueKind.Unknown;
                // datasize is in bytes and is updated by the call. 1024 bytes holds 512 UTF-16
                // characters; larger data makes the query fail, which is logged and yields null.
                UInt32 datasize = 1024;
                System.Text.StringBuilder sbResult = new System.Text.StringBuilder((int)datasize);

                retCode = RegQueryValueEx(hkey, valueName, 0, ref resultType, sbResult, ref datasize);
                if (retCode != 0)
                {
                    IncidentLog.AddError(MethodBase.GetCurrentMethod().Name, "RegQueryValueEx failed for property: {0}, ErrorCode: {1}",
                        valueName, retCode);
                    return null;
                }

                // The buffer is read back as text whatever type the stored value has.
                retValue = sbResult.ToString();
            }
            catch (Exception ex)
            {
                IncidentLog.AddException(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // The finally block also runs on the early returns inside the try, so an opened
                // handle is closed on every path.
                if (hkey != UIntPtr.Zero)
                    RegCloseKey(hkey);
            }

            return retValue;
        }
    }
}
