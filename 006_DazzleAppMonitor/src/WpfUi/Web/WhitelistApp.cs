/*
 * Plain data holder for an app's name, path and launch arguments.
 */
namespace Dazzle.AppMonitor.WpfUi.Web
{
    public class WhitelistApp
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Arguments { get; set; }
    }
}
