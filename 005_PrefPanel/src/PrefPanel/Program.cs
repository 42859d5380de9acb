using System;
using System.Windows.Forms;

namespace PrefPanel
{
    internal static class Program
    {
        /// <summary>
        /// Opens the About/Advanced panel with its presenter.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainView view = new MainView();
            new MainPresenter(view);
            Application.Run(view);
        }
    }
}
