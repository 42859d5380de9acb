/*
 * Plain data shapes for a plug-in install record read or written with Json.NET: a list of
 * Installer entries plus a reboot flag. Because of the StringEnumConverter attribute,
 * InstallStatus is written as its member name rather than a number.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Analytics.Helpers
{
    /// <summary>
    /// Result of one plug-in install, as written to ObrotroPluginInstallInfo.json.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum InstallStatus
    {
        FAILED,
        INSTALLED_IN_USER_CONTEXT,
        UNKNOWN
    }

    public class Installer
    {
        public string Id { get; set; }
        public string InstallerVersion { get; set; }
        public DateTime InstallTime { get; set; }
        public string NameInCatalog { get; set; }
        public InstallStatus InstallStatus { get; set; }
        public string NameInAppConfig { get; set; }
    }

    public class PluginInstallInfo
    {
        /// <summary>
        /// This property has no initializer, so it stays null when the JSON has no list.
        /// </summary>
        public List<Installer> Installers { get; set; }
        public bool RebootRequired { get; set; }
    }
}
