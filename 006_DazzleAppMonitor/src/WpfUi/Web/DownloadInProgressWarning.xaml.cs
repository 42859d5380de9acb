/*
 * Shows a warning window while a download is in progress. The constructor fills the title, message
 * and button captions from AMResource strings and puts focus on Cancel. Each button handler stores
 * the user's choice in ChoosedOption and then closes the window, so a caller can read that field
 * after the window has closed.
 */
using System.Windows;



namespace Dazzle.AppMonitor.WpfUi.Web
{
    public partial class DownloadInProgressWarning : Window
    {
        /// <summary>
        /// Starts as Cancel, so closing the window without pressing a button still reports Cancel.
        /// </summary>
        public CancelOptions ChoosedOption = CancelOptions.Cancel;

        public DownloadInProgressWarning()
        {
            this.InitializeComponent(); 
            this.Tb_DwnInP_Title.Text = AMResource.DwnInProgress_Warning_Title.ToString();
            this.Tb_DwnInP_Message.Text = AMResource.DwnInProgress_Message.ToString();
            this.Btn_Close_Window.Content = AMResource.DwnCloseWindow.ToString();
            this.Btn_Cancel.Content = AMResource.DwnCancel.ToString();
            this.Btn_Cancel.Focus();
        }

        private void Close_Window_Click(object sender, RoutedEventArgs e)
        {
            // This is the only handler that reports CloseWindow; the other two both report Cancel.
            this.ChoosedOption = CancelOptions.CloseWindow;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.ChoosedOption = CancelOptions.Cancel;
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.ChoosedOption = CancelOptions.Cancel;
            this.Close();
        }
    }
}
