/*
 * Plain data holder for a local application's name, icon, target, shortcut path and arguments.
 */
namespace Dazzle.AppMonitor.WpfUi.Web
{
    public class LocalApp
    {
        public string Name { get; set; }

        public string Icon { get; set; }

        public string TargetPath { get; set; }

        public string ShortcutPath { get; set; }

        public string Arguments { get; set; }
    }
}
