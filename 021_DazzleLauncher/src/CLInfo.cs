/*
 * Holds a resource's connection-lease details and turns the lease preference text into a
 * LaunchPreference, keeping lease support only when it can be used.
 */
using System;

namespace Dazzle.Launcher
{
    public class CLInfo: ICLInfo
    {
        public CLInfo(string resourceKey, string leasePreference,
            bool leaseSupported,
            string leaseType,
            double leaseVersion,
            string displayName)
        {
            ResourceKey = resourceKey;
            LeaseSupported = leaseSupported;
            LeaseType = leaseType;
            LeaseVersion = leaseVersion;
            DisplayName = displayName;
            // The parse ignores case. If it fails, Preference gets the enum's default value and
            // result stays false.
            var result = Enum.TryParse(leasePreference, true, out LaunchPreference lPrefOut);
            Preference = lPrefOut;
            // Lease support is switched off when the resource key is null, empty or whitespace, or
            // when the preference text did not parse.
            if (LeaseSupported)
            {
                if (string.IsNullOrWhiteSpace(resourceKey) || !result)
                {
                    LeaseSupported = false;
                }
            }
        }

        public string ResourceKey { get; }

        public bool LeaseSupported { get; }

        public string LeaseType { get; }

        public double LeaseVersion { get; }

        public LaunchPreference Preference { get; }

        public string DisplayName { get; }
    }
}
