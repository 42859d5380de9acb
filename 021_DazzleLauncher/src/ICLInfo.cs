namespace Dazzle.Launcher
{
    // interface to log sessionState if cl launch failure occurs.
    public interface ICLInfo
    {
        /// <summary>
        /// Source of the launch order used to pick the lease path or the session launch file path.
        /// </summary>
        LaunchPreference Preference { get; }
        string ResourceKey { get; }
        bool LeaseSupported { get; }
        string LeaseType { get; }
        double LeaseVersion { get; }
        string DisplayName { get; }
    }
}
