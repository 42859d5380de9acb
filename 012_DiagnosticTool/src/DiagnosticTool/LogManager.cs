/*
 * Reads and writes the registry switches that turn on extra logging for four areas: auto update,
 * self service, the authentication manager and verbose receiver tracing. Each area has a check
 * that reports whether its switch is fully on and a setter that writes it. Every method catches
 * all exceptions and returns false, so callers get a bool instead of an exception. Auto update
 * alone is read from both the machine and the current user hive and written to either one. The
 * other setters write only the machine hive and refuse without administrator rights.
 */
using Microsoft.Win32;
using Rem.BusinessLogic;
using System;

namespace DiagnosticTool
{
    /// <summary>
    /// Responsible for managing Receiver, and SelfService
    /// registry entries
    /// </summary>
    public static class LogManager
    {
        //For selfservice
        private const string SelfServicePath = @"SOFTWARE\Obrotro\Dazzle";
        /// <summary>
        /// The three switch values starting here are written as the strings True or False. The self
        /// service check requires all three to be present and true.
        /// </summary>
        private const string TracingKey = "Tracing";
        private const string AuxTracingKey = "AuxTracing";
        private const string AlwaysUseStubsKey = "AlwaysUseStubs";
        private const string DefaultTracingConfigurationKey = "DefaultTracingConfiguration";
        /// <summary>
        /// Written on every UpdateSelfServiceLogging call, including when logging is turned off.
        /// </summary>
        private const string DefaultTracingConfiguration = "global all -detail";

        // For AutoUpdate
        private const string AutoUpdatePath = @"SOFTWARE\Obrotro";
        /// <summary>
        /// Lives under the same key as the receiver value below; the two are read and written
        /// independently.
        /// </summary>
        private const string AutoUpdateTracingEnabledKey = "AutoUpdateTracingEnabled";

        // For AuthManager
        private const string AuthManagerPath = @"SOFTWARE\Obrotro\AuthManager";
        private const string TracingEnabledKey = "TracingEnabled";
        private const string SDKTracingEnabledKey = "SDKTracingEnabled";
        private const string LoggingModeKey = "LoggingMode";
        /// <summary>
        /// Written on enable and disable alike; only the two tracing values carry the on or off
        /// state.
        /// </summary>
        private const string LoggingMode = "Verbose";

        //For verbose mode
        private const string ReceiverPath = @"SOFTWARE\Obrotro";
        private const string ReceiverVerboseTracingEnabledKey = "ReceiverVerboseTracingEnabled";

        /// <summary>
        /// Gets the status of the AutoUpdate Logging
        /// </summary>
        /// <returns>true if enabled in either HKLM or HKCU, else false</returns>
        public static bool IsAutoUpdateLoggingEnabled()
        {
            // The machine hive is checked first, then the user hive, and a true value in either
            // gives true. A missing key or value falls through to the next check. A value
            // Convert.ToBoolean cannot read, such as a string other than True or False, throws,
            // and the catch returns false without consulting the remaining hive.
            try
            {
                // Checking if enabled in HKLM.
                using (var machineKey = Registry.LocalMachine.OpenSubKey(AutoUpdatePath))
                {
                    var tracingEnabledValue = machineKey?.GetValue(AutoUpdateTracingEnabledKey);
                    if (tracingEnabledValue != null)
                    {
                        if (Convert.ToBoolean(tracingEnabledValue))
                        {
                            return true;
                        }
                    }
                }
                // Checking if enabled in HKCU.
                using (var userKey = Registry.CurrentUser.OpenSubKey(AutoUpdatePath))
                {
                    var tracingEnabledValue = userKey?.GetValue(AutoUpdateTracingEnabledKey);
                    if (tracingEnabledValue != null)
                    {
                        if (Convert.ToBoolean(tracingEnabledValue))
                        {
                            return true;
                        }
                    }
                }
                // Reached when neither hive holds a value that reads as true, including when both
                // keys are absent.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Update the AutoUpdateLogging
        /// </summary>
        /// <param name="enableAutoUpdateLogging">Enable/Disable</param>
        public static bool UpdateAutoUpdateLogging(bool enableAutoUpdateLogging)
        {
            // Administrators write the machine hive and everyone else the user hive. The bool is
            // stored as a DWORD of 1 or 0. The key is opened, not created: if it is absent,
            // OpenSubKey gives null, the write throws, and the method returns false.
            try
            {
                if (RemUtility.IsAdministrator())
                {
                    using (var localMachineKey = Registry.LocalMachine.OpenSubKey(AutoUpdatePath, true))
                    {
                        localMachineKey.SetValue(AutoUpdateTracingEnabledKey, enableAutoUpdateLogging, RegistryValueKind.DWord);
                    }
                }
                else
                {
                    using (var currentUserSubKey = Registry.CurrentUser.OpenSubKey(AutoUpdatePath, true))
                    {
                        currentUserSubKey.SetValue(AutoUpdateTracingEnabledKey, enableAutoUpdateLogging, RegistryValueKind.DWord);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the status of the SelfService Logging
        /// </summary>
        /// <returns>true if enabled, else false</returns>
        public static bool IsSelfServiceLoggingEnabled()
        {
            // All three values must exist and read as true; a missing key leaves every value null,
            // giving false. Strings are parsed without regard to case, so the True written by
            // UpdateSelfServiceLogging reads back as true, and a DWORD counts as true when
            // nonzero.
            try
            {
                using (var localMachineKey = Registry.LocalMachine.OpenSubKey(SelfServicePath))
                {
                    var tracingValue = localMachineKey?.GetValue(TracingKey);
                    var auxTracingValue = localMachineKey?.GetValue(AuxTracingKey);
                    var alwaysUseStubsValue = localMachineKey?.GetValue(AlwaysUseStubsKey);
                    return tracingValue != null
                            && auxTracingValue != null
                            && alwaysUseStubsValue != null
                            && Convert.ToBoolean(tracingValue)
                            && Convert.ToBoolean(auxTracingValue)
                            && Convert.ToBoolean(alwaysUseStubsValue);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Update the SelfServiceLogging
        /// </summary>
        /// <param name="enableSelfServiceLogging">Enable/Disable</param>
        public static bool UpdateSelfServiceLogging(bool enableSelfServiceLogging)
        {
            // Without administrator rights nothing is written and false is returned. The flag is
            // stored in its string form so IsSelfServiceLoggingEnabled can parse it back. An
            // absent key makes the first write throw, so the method returns false.
            try
            {
                if (!RemUtility.IsAdministrator())
                {
                    return false;
                }

                using (var localMachineKey = Registry.LocalMachine.OpenSubKey(SelfServicePath, true))
                {
                    localMachineKey.SetValue(TracingKey, enableSelfServiceLogging.ToString(), RegistryValueKind.String);
                    localMachineKey.SetValue(AuxTracingKey, enableSelfServiceLogging.ToString(), RegistryValueKind.String);
                    localMachineKey.SetValue(AlwaysUseStubsKey, enableSelfServiceLogging.ToString(), RegistryValueKind.String);
                    // Rewritten with the same fixed string on every call, so disabling does not
                    // restore any earlier configuration.
                    localMachineKey.SetValue(DefaultTracingConfigurationKey, DefaultTracingConfiguration, RegistryValueKind.String);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the status of the AuthManager Logging
        /// </summary>
        /// <returns>true if enabled, else false</returns>
        public static bool IsAuthManagerLoggingEnabled()
        {
            // Both values must be present and read as true; the logging mode value plays no part
            // in the result.
            try
            {
                using (var localMachineKey = Registry.LocalMachine.OpenSubKey(AuthManagerPath))
                {
                    var tracingEnabledValue = localMachineKey?.GetValue(TracingEnabledKey);
                    var sdkTracingEnabledValue = localMachineKey?.GetValue(SDKTracingEnabledKey);
                    return tracingEnabledValue != null
                            && sdkTracingEnabledValue != null
                            && Convert.ToBoolean(tracingEnabledValue)
                            && Convert.ToBoolean(sdkTracingEnabledValue);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Update the AuthMannager Logging
        /// </summary>
        /// <param name="enableAuthManagerLogging">Enable/Disable</param>
        public static bool UpdateAuthManagerLogging(bool enableAuthManagerLogging)
        {
            // Same pattern as the self service setter: administrator only, string values, and
            // false for an absent key.
            try
            {
                if (!RemUtility.IsAdministrator())
                {
                    return false;
                }

                using (var machineKey = Registry.LocalMachine.OpenSubKey(AuthManagerPath, true))
                {
                    machineKey.SetValue(TracingEnabledKey, enableAuthManagerLogging.ToString(), RegistryValueKind.String);
                    machineKey.SetValue(SDKTracingEnabledKey, enableAuthManagerLogging.ToString(), RegistryValueKind.String);
                    machineKey.SetValue(LoggingModeKey, LoggingMode, RegistryValueKind.String);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the status of the Receiver Logging
        /// </summary>
        /// <returns>true if enabled, else false</returns>
        public static bool IsReceiverLoggingEnabled()
        {
            // Reads only the machine hive, unlike the auto update check that shares this key.
            try
            {
                using (var machineKey = Registry.LocalMachine.OpenSubKey(ReceiverPath))
                {
                    var verboseLoggingEnabled = machineKey?.GetValue(ReceiverVerboseTracingEnabledKey);
                    return verboseLoggingEnabled != null && Convert.ToBoolean(verboseLoggingEnabled);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Update the Receiver Logging
        /// </summary>
        /// <param name="enableReceiverLogging">Enable/Disable</param>
        public static bool UpdateReceiverLogging(bool enableReceiverLogging)
        {
            // Administrator only. The DWORD of 1 or 0 is what IsReceiverLoggingEnabled reads back,
            // with Convert.ToBoolean treating nonzero as true.
            try
            {
                if (!RemUtility.IsAdministrator())
                {
                    return false;
                }

                using (var localMachineKey = Registry.LocalMachine.OpenSubKey(ReceiverPath, true))
                {
                    localMachineKey.SetValue(ReceiverVerboseTracingEnabledKey, enableReceiverLogging, RegistryValueKind.DWord);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
