/*
 * A plain data holder for one installed resource's registry entry, with no behaviour of its own.
 * The bool and double fields start at false and 0 until they are set.
 */
using System.Collections.Generic;

namespace Dazzle.Install
{
    /// <summary>
    /// An installed resource as its registry entry records it.
    /// </summary>
    public class InstalledAppData
    {
        public string ObrotroId { get; set; }
        public string RegistryKey { get; set; }
        public string DisplayName { get; set; }
        public string GALRETIA_DisplayName { get; set; }
        public string Description { get; set; }
        public string DisplayIcon { get; set; }
        public string DisplayOrder { get; set; }
        public string Keywords { get; set; }
        public string ShortcutTarget { get; set; }
        public string LaunchCommandLine { get; set; }
        public bool ShowOnDesktop { get; set; }
        public bool ShowOnStartmenu { get; set; }
        public string StartmenuFolder { get; set; }
        public string Thumbprint { get; set; }
        public string ResourceKey { get; set; }
        public string LaunchPreference { get; set; }
        public bool LeaseSupported { get; set; }
        public string LeaseType { get; set; }
        public double LeaseVersion { get; set; }
        public bool Vprefer { get; set; }
        /// <summary>
        /// The three lists start empty, so a new instance can be filled with Add without a null
        /// check, although the setters still accept a replacement list or null.
        /// </summary>
        public IList<string> InstalledFiles { get; set; } = new List<string>();
        public IList<string> FileTypes { get; set; } = new List<string>();
        public IList<string> ProgIds { get; set; } = new List<string>();
    }
}
