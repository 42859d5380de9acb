/*
 * Parses a semicolon-separated store setting in the order name;url;enabled;description into
 * read-only properties, with IsValid reporting whether parsing succeeded. Name and url are
 * required and trailing slashes are removed from the url. The enabled field accepts on, off,
 * empty, or the on/off resource words of any culture whose folder sits next to the assembly. The
 * description is optional.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Globalization;

using Dazzle.Logger;

namespace Dazzle
{
    public class CommandLineStoreConfig
    {
        public bool IsValid { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Url { get; private set; }
        public bool Enabled { get; private set; }

        /// <summary>
        /// Never throws to the caller. On failure IsValid is false and the properties hold whatever
        /// was parsed before the failure.
        /// </summary>
        public CommandLineStoreConfig(string rawCommandLineConfig)
        {
            string name;
            string url;
            string description;
            bool enabled;
            bool isValid = ParseStoreConfigString(rawCommandLineConfig, out name, out url, out enabled, out description);

            Name = name;
            Description = description;
            Url = url;
            Enabled = enabled;
            IsValid = isValid;

        }


        /// <summary>
        /// Example: " Store ; base/ ;OFF" gives name Store, url base, enabled false and an empty
        /// description, and returns true. Five fields such as "a;b;c;d;e" return false at once, and
        /// "Store" alone fails because url is empty.
        /// </summary>
        static private bool ParseStoreConfigString(string storeConfigStr, out string name, out string url, out bool enabled, out string description)
        {
            // defaults
            name = "";
            url = "";
            enabled = true;
            description = "";

            try
            {
                // A null input throws here; the outer catch logs it and returns false.
                string[] configParams = storeConfigStr.Split(';');
                if (configParams.Length > 4)
                    return false; // too many params

                if (configParams.Length > 0)
                    name = configParams[0].Trim();

                if (configParams.Length > 1)
                    url = configParams[1].Trim().TrimEnd('/');

                if (configParams.Length > 2)
                {
                    // Lowercased with the current culture before the fixed on/off cases and the
                    // resource comparisons.
                    string enabledChoice = configParams[2].Trim().ToLower();

                    bool found = true;
                    switch (enabledChoice)
                    {
                    case "off":
                        enabled = false;
                        break;
                    case "on":
                        enabled = true;
                        break;
                    case "":
                        enabled = true;
                        break;
                    default:
                        found = false;
                        break;
                    }

                    if (!found)
                    {
                        // The directory comes from the assembly's CodeBase URI. It is cut to start
                        // one character before the last colon, so the drive letter is kept; with
                        // no colon, or a colon at index 0, it is used unchanged.
                        string currentAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                        int uriSegCounter = currentAssemblyPath.LastIndexOf(":");
                        if (uriSegCounter > 0)
                        {
                            currentAssemblyPath = currentAssemblyPath.Substring(uriSegCounter - 1);
                        }

                        // Each subdirectory name is tried as a culture name. Names that are not
                        // cultures throw, and the catch logs them and moves on to the next
                        // directory.
                        string[] langList =
                            Directory.GetDirectories(currentAssemblyPath);
                        foreach (string directory in langList)
                        {
                            try
                            {

                                var cinfo = CultureInfo.GetCultureInfo (new DirectoryInfo(directory).Name);

                                // Comparison is case-insensitive, and the first culture whose on
                                // or off word matches decides the value.
                                string onResStr = CommonResource.ResourceManager.GetString("SitesEnabledSettingOn", cinfo);
                                string offResStr = CommonResource.ResourceManager.GetString("SitesEnabledSettingOff", cinfo);

                                //resource match will be case insensitive 
                                if (String.Compare(onResStr, enabledChoice, true) == 0)
                                {
                                    enabled = true;
                                    found = true;
                                    break;
                                }
                                else if (String.Compare(offResStr, enabledChoice, true) == 0)
                                {
                                    enabled = false;
                                    found = true;
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Tracer.Misc.Error(ex, "Error - ignore");
                            }
                        }
                        if (!found)
                            return false; // invalid enabled arg
                    }
                }

                if (configParams.Length > 3)
                    description = configParams[3].Trim();

                // Checked after every field has been read, so a missing name or url fails even
                // when the enabled field was valid.
                if (name == "" || url == "")
                    return false; // need name and url

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error(ex, "ParseStoreConfigString {0}", storeConfigStr);
                return false;
            }
        }
    }
}
