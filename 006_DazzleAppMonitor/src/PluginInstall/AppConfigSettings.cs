/*
 * Decides whether a plugin auto-update must run. It reads a JSON list of plugin settings from the
 * settings store and checks each first-time-use plugin's detect rule. A rule is either an MSI
 * upgrade code, checked through msi.dll, or a registry key and value name, checked under HKLM then
 * HKCU. Any such plugin found missing makes the update necessary, and a missing plugin marked
 * blocking also sets IsBlocking.
 */
using Dazzle.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using Settings;

namespace Dazzle.AppMonitor.PluginInstall
{
    public class AppConfigSettings
    {
        private readonly IGalretiaSettingsStub galretiaSettingsStub;

        private const string UpgradeCodeText = "UpgradeCode";
        private const string RegKeyText = "RegKey";

        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern UInt32 MsiEnumRelatedProducts(string strUpgradeCode, int reserved, int iIndex, StringBuilder sbProductCode);

        public AppConfigSettings(IGalretiaSettingsStub galretiaSettingsStub)
        {
            // The null check ensures every later call can use the settings stub without checking
            // it again.
            this.galretiaSettingsStub = galretiaSettingsStub?? throw new ArgumentNullException("App config settings object is null.");
        }

        public List<AutoUpdatePluginSettings> FetchAutoUpdatePluginSettings()
        {
            try
            {
                var settingValue = galretiaSettingsStub.GetString(firstFlagMask: 1,
                            path: "AutoUpdate",
                            name: "AutoUpdatePluginsSettings",
                            readFromGpo: GalretiaSettingsConst.SettingsFromStorage.APP_PREF_FILE);
                var getErrorCode = settingValue.err;
                var auPluginStr = settingValue.value;

                // A non-zero err means the setting could not be read. Null, rather than an empty
                // list, tells NecessaryToRunAutoUpdate to skip the update.
                if (getErrorCode != 0)
                {
                    Tracer.Controller.Trace("Auto update plugin settings not found in app config settings.");
                    return null;
                }
                
                return JsonConvert.DeserializeObject<List<AutoUpdatePluginSettings>>(auPluginStr);
            }
            catch(Exception ex)
            {
                // Malformed JSON, or a null value reaching the deserializer, ends here and also
                // returns null.
                Tracer.Controller.Trace("Exception while parsing json {0}", ex.ToString());
                return null;
            }
        }

        private bool GalretiaPluginInstalled(string MsiUpgradeCode)
        {
            bool IsGalretiaPluginInstalled = false;
            if (!string.IsNullOrEmpty(MsiUpgradeCode))
            {
                StringBuilder ProductCode = new StringBuilder(39); // 38 chars for ProductCode + 1 for terminating null
                // Asks only for the first related product (index 0). A return of 0 means at least
                // one product with this upgrade code is registered; any other code, including "no
                // more items", counts as not installed.
                IsGalretiaPluginInstalled = (MsiEnumRelatedProducts(MsiUpgradeCode, 0, 0, ProductCode) == 0);
            }

            return IsGalretiaPluginInstalled;
        }

        public bool NecessaryToRunAutoUpdate(out bool IsBlocking)
        {
            IsBlocking = false;            
            bool necessaryToRunAutoUpdate = false;
            try
            {
                var autoUpdatePluginSettings = FetchAutoUpdatePluginSettings();
                if (autoUpdatePluginSettings == null) 
                    return necessaryToRunAutoUpdate; // do not install if we cannot fetch auto update settings

                // Logs name:id pairs joined by commas, for example "A:1,B:2", before any checks
                // run.
                string checkPlugins = string.Join(",", autoUpdatePluginSettings.Select(au => au.PluginName + ":" + au.PluginId));
                Tracer.Controller.Trace("Plugin info from GACS: " + checkPlugins + ".");

                foreach (var autoUpdatePlugin in autoUpdatePluginSettings)
                {
                    // Once some plugin is both missing and blocking, neither output can change
                    // further, so the remaining plugins are skipped.
                    if (necessaryToRunAutoUpdate && IsBlocking)
                        break;  // One plugin is blocking and necessaryToRunAutoUpdate

                    // Plugins not marked FTU never affect the result. A plugin entry without
                    // pluginSettings throws here, and the catch returns false with IsBlocking
                    // false.
                    if (autoUpdatePlugin.PluginSettings.IsFTU)
                    {
                        //Check if the FTU plugins are already installed
                        var detectRule = autoUpdatePlugin.PluginSettings.DetectRule;
                        if (detectRule != null)
                        {
                            char[] deliminator = { ':', '\"', '\'' };
                            // Splitting on colon and both quote kinds, with empty parts dropped,
                            // turns UpgradeCode:'X' into ["UpgradeCode", "X"]. A rule matching
                            // neither form leaves the plugin treated as installed.
                            string[] deliminatedString = detectRule.Split(deliminator, StringSplitOptions.RemoveEmptyEntries);

                            if (deliminatedString.Length >= 2
                                && String.Compare(deliminatedString[0], UpgradeCodeText, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                if (!GalretiaPluginInstalled(deliminatedString[1]))
                                {
                                    if (autoUpdatePlugin.PluginSettings.IsBlocking)
                                        IsBlocking = true;
                                    necessaryToRunAutoUpdate = true;
                                }
                            }
                            else if (deliminatedString.Length >= 4
                                && String.Compare(deliminatedString[0], RegKeyText, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                bool FTUPluginInstalled = false;
                                // For RegKey rules, token 1 is the subkey path and token 3 the
                                // value name; token 2 is not read. The value only needs to exist,
                                // whatever its content.
                                using (RegistryKey localKey = Registry.LocalMachine.OpenSubKey(deliminatedString[1]))
                                {
                                    if (localKey != null)
                                    {
                                        object localValue = localKey.GetValue(deliminatedString[3]);
                                        if (localValue != null)
                                            FTUPluginInstalled = true;
                                        localKey.Close();
                                    }
                                }

                                if (!FTUPluginInstalled)
                                {
                                    // Checked only when the machine-wide hive lacks the value, so
                                    // a per-user install also counts as installed.
                                    using (RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(deliminatedString[1]))
                                    {
                                        if (currentUserKey != null)
                                        {
                                            object currentUserValue = currentUserKey.GetValue(deliminatedString[3]);
                                            if (currentUserValue != null)
                                                FTUPluginInstalled = true;
                                            currentUserKey.Close();
                                        }
                                    }
                                }

                                if (!FTUPluginInstalled)
                                {
                                    if (autoUpdatePlugin.PluginSettings.IsBlocking)
                                        IsBlocking = true;
                                    necessaryToRunAutoUpdate = true;
                                }
                            }
                        }
                    }                    
                }
            }
            catch(Exception ex)
            {
                Tracer.Controller.Error($"Error occured while checking installed FTU plugins: {ex}");
                // Both outputs are reset so a failure partway through never reports an update or a
                // blocking state.
                necessaryToRunAutoUpdate = false;
                IsBlocking = false;
            }
            return necessaryToRunAutoUpdate;
        }
    }
}
