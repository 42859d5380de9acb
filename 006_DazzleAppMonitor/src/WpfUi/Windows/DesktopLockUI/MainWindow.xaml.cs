using System.Windows;

namespace Dazzle.DesktopLockUI
{
    /// <summary>
    /// The full-screen status window of the live-in-desktop (kiosk) mode: it shows what the
    /// controller is doing while the first desktop is launched and until the user logs off.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static MainWindow _instance;

        public static MainWindow DesktopLockUIInstance
        {
            get { return _instance ?? (_instance = new MainWindow()); }
        }

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the message; the progress bar runs until the desktop is connected.
        /// </summary>
        public void setConnectionStatus(string message, bool connected)
        {
            StatusText.Text = message;
            Progress.Visibility = connected ? Visibility.Collapsed : Visibility.Visible;
            if (!IsVisible)
            {
                Show();
            }
        }
    }
}
