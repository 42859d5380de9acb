/*
 * Major, minor and patch numbers exchanged in the hello messages, serialized as majorVersion,
 * minorVersion and patchVersion. The only constructor takes all three, so Json.NET builds
 * instances through it and matches its parameter names to those keys.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class ComponentVersion
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "majorVersion")]
        public int MajorVersion { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "minorVersion")]
        public int MinorVersion { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "patchVersion")]
        public int PatchVersion { get; set; }

        public ComponentVersion(int majorVersion, int minorVersion, int patchVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            PatchVersion = patchVersion;
        }
    }
}
