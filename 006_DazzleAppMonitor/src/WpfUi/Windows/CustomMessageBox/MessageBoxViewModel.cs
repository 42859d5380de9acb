using System.Windows;
using System.Windows.Input;

namespace Dazzle.AppMonitor.WpfUi.Windows.CustomMessageBox
{
    /// <summary>
    /// The icon a message box shows.
    /// </summary>
    public enum MessageBoxIconType
    {
        Information,
        Warning,
        Error
    }

    public static class MessageBoxIconTypeExtensions
    {
        /// <summary>
        /// The image source of the icon, for the message box's Image binding.
        /// </summary>
        public static string GetSourceString(this MessageBoxIconType iconType)
        {
            return "pack://application:,,,/SelfService;component/WpfUi/Images/" + iconType.ToString().ToLowerInvariant() + ".png";
        }
    }

    /// <summary>
    /// What a message box shows, its two commands, and the answer given.
    /// </summary>
    public class MessageBoxViewModel
    {
        public string TitleMessage { get; set; }
        public string Message { get; set; }
        public MessageBoxIconType MessageIconType { get; set; }
        public string CustomIconPath { get; set; }
        public string AcceptButtonText { get; set; }
        public string CancelButtonText { get; set; }
        public Visibility CancelButtonVisibility { get; set; }
        public string RejectButtonText { get; set; }
        public Visibility RejectButtonVisibility { get; set; }
        public bool RejectIsCancel { get; set; }
        public ICommand AcceptCommand { get; set; }
        public ICommand RejectCommand { get; set; }
        public MessageBoxResult Result { get; private set; }

        public void SetResult(MessageBoxResult result)
        {
            Result = result;
        }
    }
}
