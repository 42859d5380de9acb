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
            // Mono's layout docks no panes in a form that sizes itself (AutoSize); there the panel keeps the sizes it sets.
            view.AutoSize = Type.GetType("Mono.Runtime") == null;
            new MainPresenter(view);
            Application.Run(view);
        }
    }
}
