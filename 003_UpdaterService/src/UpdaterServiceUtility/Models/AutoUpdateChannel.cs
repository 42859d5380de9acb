using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// An update channel; Id is its number in the channel setting (1 = the default channel).
    /// </summary>
    public class AutoUpdateChannel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// The update channels, at index Id - 1, as the client's channel setting numbers them; the panel that shows them
    /// gives their names and descriptions (its texts).
    /// </summary>
    public static class AutoUpdateChannelingConfig
    {
        public static readonly AutoUpdateChannel[] channels =
        {
            new AutoUpdateChannel { Id = 1 },
            new AutoUpdateChannel { Id = 2 },
            new AutoUpdateChannel { Id = 3 },
            new AutoUpdateChannel { Id = 4 }
        };
    }

    /// <summary>
    /// The user's update channel: HKCU Software\Obrotro\ICA Client\AutoUpdate, value GALRIZOAutoUpdateChannel
    /// (the channel number as text; none = 0).
    /// </summary>
    public class AutoUpdateConfigHelper
    {
        public const string ChannelKey = @"Software\Obrotro\ICA Client\AutoUpdate";
        public const string ChannelValue = "GALRIZOAutoUpdateChannel";

        public static AutoUpdateConfigHelper AutoUpdateConfig()
        {
            return new AutoUpdateConfigHelper();
        }

        public void GetAvailableChannels(out List<AutoUpdateChannel> channels)
        {
            channels = AutoUpdateChannelingConfig.channels.ToList();
        }

        public int GetConfiguredAutoUpdateChannel()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ChannelKey))
            {
                int channel;
                return int.TryParse(key?.GetValue(ChannelValue)?.ToString(), out channel) ? channel : 0;
            }
        }

        public void SaveAutoUpdateChannel(int channel)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ChannelKey))
            {
                key.SetValue(ChannelValue, channel.ToString(), RegistryValueKind.String);
            }
        }
    }
}
