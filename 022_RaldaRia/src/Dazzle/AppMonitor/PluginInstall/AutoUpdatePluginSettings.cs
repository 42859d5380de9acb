/*
 * Describes a plugin's auto-update configuration as Newtonsoft.Json binds it. The outer object
 * carries the plugin's name and id plus a nested settings object, whose fields set upgrade policy,
 * version bounds, deployment stream and detection. Every member is a plain property, so nothing is
 * validated here.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dazzle.AppMonitor.PluginInstall
{
    public class AutoUpdatePluginSettings
    {
        [JsonProperty("pluginSettings")]
        public PluginSettings PluginSettings { get; set; }

        [JsonProperty("pluginName")]
        public String PluginName { get; set; }

        [JsonProperty("pluginId")]
        public String PluginId { get; set; }
    }

    public class PluginSettings
    {
        [JsonProperty("upgradeToLatest")]
        public Boolean UpgradeToLatest { get; set; }

        [JsonProperty("deploymentMode")]
        public String DeploymentMode { get; set; }

        [JsonProperty("stream")]
        public String Stream { get; set; }

        [JsonProperty("maximumAllowedVersion")]
        public String MaximumAllowedVersion { get; set; }

        [JsonProperty("minimumAllowedVersion")]
        public String MinimumAllowedVersion { get; set; }

        [JsonProperty("delayGroup")]
        public String DelayGroup { get; set; }

        /// <summary>
        /// Bound to the uppercase JSON key FTU; like the other Boolean flags, it stays false when
        /// the key is absent.
        /// </summary>
        [JsonProperty("FTU")]
        public Boolean IsFTU { get; set; }

        [JsonProperty("blocking")]
        public Boolean IsBlocking { get; set; }

        [JsonProperty("detectRule")]
        public String DetectRule { get; set; }
    }
}
