/*
 * Finds the JSON policy file and reads single named settings from it. GetConfigValue checks that
 * the file exists, then reads and parses it again on every call. It looks the setting up by name,
 * ignoring case. It returns the type's default when the file, the parse or the key is missing.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dazzle.Logger;

namespace Dazzle
{
    public static class ShieldConfig
    {
        public static string GetPolicyFile()
        {
            string policyFile = "";
            string policyFileName = "Shield_policy.json";
            // The machine-wide key wins. The per-user key is read only when the machine key is
            // absent, not when its value is empty.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Dazzle"))
            {
                if (key != null)
                {
                    policyFile = key.GetValue("ShieldPolicyFile", "").ToString();
                    key.Close();
                }
                else
                {
                    using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle"))
                    {
                        if (userKey != null)
                        {
                            policyFile = userKey.GetValue("ShieldPolicyFile", "").ToString();
                            userKey.Close();
                        }
                    }
                }
            }
            // With no registry value, the file name is joined to the process's current directory,
            // so the result depends on where the process runs.
            if (String.IsNullOrEmpty(policyFile))
            {
                policyFile = Directory.GetCurrentDirectory();
                policyFile = Path.Combine(policyFile, policyFileName);
            }
            return policyFile;
        }

        public static bool IsPolicyFilePresent()
        {
            if (File.Exists(ShieldConfig.GetPolicyFile()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static JObject ParseJsonFile(string filePath)
        {
            string json = "";
            JObject parsedJson = null;
            using (StreamReader r = new StreamReader(filePath))
            {
                json = r.ReadToEnd();
            }

            // If any exceptions during json parsing, parsedJson variable returns as NULL.
            try
            {
                // Only the parse is guarded. A failure to open or read the file throws from the
                // StreamReader to the caller.
                parsedJson = JObject.Parse(json);
            }
            catch (JsonReaderException ex)
            {
                Tracer.ConnectionLeasing.Trace("Json Read Exception {0}", ex);
            }
            catch (Exception ex)
            {
                Tracer.ConnectionLeasing.Trace("Generic Exception {0}", ex);
            }
            return parsedJson;
        }

        public static T GetConfigValue<T>(string ConfigParam)
        {
            if (ShieldConfig.IsPolicyFilePresent())
            {
                var data = ParseJsonFile(ShieldConfig.GetPolicyFile());

                // If any exceptions occured during read file, parsedJson object returns as NULL.
                if (data != null)
                {
                    data.TryGetValue(ConfigParam, StringComparison.OrdinalIgnoreCase, out JToken value);

                    if (value != null)
                    {
                        // Converts the token to T. A token that cannot be converted throws to the
                        // caller instead of returning the default.
                        return value.ToObject<T>();
                    }
                }
            }
            return default(T);
        }
    }
}
