namespace Dazzle.Model
{
    /// <summary>
    /// A store that hands out launch files for sessions.
    /// </summary>
    public interface IICAProvider
    {
        string GetICAFile(string launchUrl, string retryUrl, bool allowCredUi, out string url, bool isRequestForPreLaunch, string transactionId);
        bool SetLaunchParam(string strJasonLaunchParam);
    }

    /// <summary>
    /// A store that hands out streamed-app launch files.
    /// </summary>
    public interface IRADProvider
    {
        string GetRadFile(string launchUrl, bool allowCredUi);
        string GetRadFile(IResource resource, bool allowCredUi);
    }

    /// <summary>
    /// Set when this client runs inside a published session (pass-through).
    /// </summary>
    public interface IPassthroughClientHelper
    {
        bool IsPassthroughClient { get; }
        string PublishedAppName { get; }
        bool IsAppLaunchAllowed(string appName);
        bool IsConnectionToResourceAllowed(IResource resource);
    }
}
