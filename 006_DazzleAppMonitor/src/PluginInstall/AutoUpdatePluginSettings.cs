using Newtonsoft.Json;

namespace Dazzle.AppMonitor.PluginInstall
{
    /// <summary>
    /// Maps one plugin entry of the auto-update settings JSON. Most names match their properties,
    /// but "FTU" and "blocking" map to IsFTU and IsBlocking. NecessaryToRunAutoUpdate reads only
    /// PluginName, PluginId, IsFTU, IsBlocking and DetectRule.
    /// </summary>
    public class AutoUpdatePluginSettings
    {
        [JsonProperty("pluginSettings")]
        public PluginSettings PluginSettings { get; set; }
        [JsonProperty("pluginName")]
        public string PluginName { get; set; }
        [JsonProperty("pluginId")]
        public string PluginId { get; set; }
    }

    public class PluginSettings
    {
        [JsonProperty("upgradeToLatest")]
        public bool UpgradeToLatest { get; set; }
        [JsonProperty("deploymentMode")]
        public string DeploymentMode { get; set; }
        [JsonProperty("stream")]
        public string Stream { get; set; }
        [JsonProperty("maximumAllowedVersion")]
        public string MaximumAllowedVersion { get; set; }
        [JsonProperty("minimumAllowedVersion")]
        public string MinimumAllowedVersion { get; set; }
        [JsonProperty("delayGroup")]
        public string DelayGroup { get; set; }
        [JsonProperty("FTU")]
        public bool IsFTU { get; set; }
        [JsonProperty("blocking")]
        public bool IsBlocking { get; set; }
        [JsonProperty("detectRule")]
        public string DetectRule { get; set; }
    }
}
