using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// Gives the resource tile under a right click a context menu with the picker's launch and
    /// remove commands, and takes it away again when the menu closes.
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
            menu.Items.Add(new MenuItem { Command = AppCommands.Launch, CommandParameter = resource });
            menu.Items.Add(new MenuItem { Command = AppCommands.UnSubscribe, CommandParameter = resource });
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
