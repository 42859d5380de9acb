using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// Gives the resource tile under a right click a context menu with the picker's commands for
    /// it (launch, remove, the download commands), and takes it away again when the menu closes.
    /// </summary>
    public static class ResourceContextMenuHelper
    {
        public static void AttachContextMenu(Style itemStyle, MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            var resource = element?.DataContext as IResource;
            if (resource == null)
            {
                return;
            }
            var menu = new ContextMenu { ItemContainerStyle = itemStyle };
            foreach (var command in new[] { AppCommands.Launch, AppCommands.UnSubscribe, AppCommands.DownloadUpdate, AppCommands.DownloadPlugin,
                AppCommands.CancelDownload, AppCommands.DownloadErrorRetry, AppCommands.DownloadErrorCancel })
            {
                menu.Items.Add(new MenuItem { Command = command, CommandParameter = resource });
            }
            element.ContextMenu = menu;
        }

        public static void RemoveContextMenu(ContextMenuEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                element.ContextMenu = null;
            }
        }
    }
}
