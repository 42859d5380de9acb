using System.Windows;

namespace Dazzle.CustomMessageBox
{
    /// <summary>
    /// Shows a message box in place of the WPF one (MessageBoxProvider.ProviderImpl).
    /// </summary>
    public interface IMessageBoxProvider
    {
        MessageBoxResult Show(Window window, string title, string message, string acceptButtonText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage, string customIconPath, bool topMost);
    }
}
