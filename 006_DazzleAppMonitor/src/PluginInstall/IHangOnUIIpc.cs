namespace Dazzle.AppMonitor.PluginInstall
{
    /// <summary>
    /// Holds the start-up until the plug-in updater has connected.
    /// </summary>
    public interface IHangOnUIIpc
    {
        void WaitForUpdaterToConnect();
    }
}
