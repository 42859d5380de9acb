using System.IO;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// Checks the shortcuts made for installed resources.
    /// </summary>
    public static class ShortcutHandler
    {
        /// <summary>
        /// A shortcut is proper when it was made, its file is there and so is its icon file (the
        /// icon location is "file,index").
        /// </summary>
        public static bool CheckShortcutIsProper(string shortcutPath, string iconLocation, bool shortcutCreated)
        {
            if (!shortcutCreated || !File.Exists(shortcutPath))
            {
                return false;
            }
            string iconFile = iconLocation?.Split(',')[0].Trim('"');
            return string.IsNullOrEmpty(iconFile) || File.Exists(iconFile);
        }
    }
}
