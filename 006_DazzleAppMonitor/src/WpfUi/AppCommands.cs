/*
 * Declares the window's routed commands as shared static instances, so markup, key gestures and
 * code-behind all refer to the same command objects. A RoutedCommand runs no logic of its own.
 * When it is raised, WPF routes it up the element tree from the focused element until a
 * CommandBinding for that exact instance handles it. If nothing binds a command, it stays disabled
 * and does nothing.
 */
using System.Windows.Input;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// The commands of the picker window; WpfAppPicker binds each to its handler, the command
    /// parameter being the resource acted on.
    /// </summary>
    public static class AppCommands
    {
        /// <summary>
        /// Each name repeats its field name and every owner type is AppCommands, so the pair names
        /// the command uniquely when it is inspected or serialized.
        /// </summary>
        public static readonly RoutedCommand Request = new RoutedCommand("Request", typeof(AppCommands));
        public static readonly RoutedCommand CancelRequest = new RoutedCommand("CancelRequest", typeof(AppCommands));
        public static readonly RoutedCommand Subscribe = new RoutedCommand("Subscribe", typeof(AppCommands));
        public static readonly RoutedCommand UnSubscribe = new RoutedCommand("UnSubscribe", typeof(AppCommands));
        public static readonly RoutedCommand CancelDownload = new RoutedCommand("CancelDownload", typeof(AppCommands));
        public static readonly RoutedCommand Refresh = new RoutedCommand("Refresh", typeof(AppCommands));
        /// <summary>
        /// DownloadErrorCancel and DownloadErrorRetry are the two answers offered once a download
        /// has failed, separate from CancelDownload, which acts on a download still running.
        /// </summary>
        public static readonly RoutedCommand DownloadErrorCancel = new RoutedCommand("DownloadErrorCancel", typeof(AppCommands));
        public static readonly RoutedCommand DownloadErrorRetry = new RoutedCommand("DownloadErrorRetry", typeof(AppCommands));
        public static readonly RoutedCommand ClearSearch = new RoutedCommand("ClearSearch", typeof(AppCommands));
        public static readonly RoutedCommand ManageStores = new RoutedCommand("ManageStores", typeof(AppCommands));
        public static readonly RoutedCommand DownloadUpdate = new RoutedCommand("DownloadUpdate", typeof(AppCommands));
        public static readonly RoutedCommand DownloadPlugin = new RoutedCommand("DownloadPlugin", typeof(AppCommands));
        public static readonly RoutedCommand Reconnect = new RoutedCommand("Reconnect", typeof(AppCommands));
        public static readonly RoutedCommand Disconnect = new RoutedCommand("Disconnect", typeof(AppCommands));
        public static readonly RoutedCommand LogOff = new RoutedCommand("LogOff", typeof(AppCommands));
        public static readonly RoutedCommand LogOn = new RoutedCommand("LogOn", typeof(AppCommands));
        public static readonly RoutedCommand Launch = new RoutedCommand("Launch", typeof(AppCommands));
        /// <summary>
        /// Declared last but treated like the others, because a command's place in this list has no
        /// effect on routing or binding.
        /// </summary>
        public static readonly RoutedCommand SelectAllStores = new RoutedCommand("SelectAllStores", typeof(AppCommands));
    }
}
