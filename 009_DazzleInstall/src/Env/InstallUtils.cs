using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Dazzle.BaseClassLibrary.Registry;

namespace Dazzle.Install.Env
{
    /// <summary>
    /// Shell notifications, the default file-type handlers ("DazzleDefaultFTA" prog ids) that send
    /// files of a type to this client, and the client's own Start-menu shortcuts.
    /// </summary>
    public static class InstallUtils
    {
        private const string DefaultFtaPrefix = "DazzleDefaultFTA";
        private const string ClassesPath = @"Software\Classes\";
        private const int SHCNE_UPDATEDIR = 0x00001000;
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_PATHW = 0x0005;

        private static Timer notifyTimer;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, string dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Tells the shell that file associations changed.
        /// </summary>
        public static void NotifyShellOfUpdate()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, 0, null, IntPtr.Zero);
        }

        /// <summary>
        /// Tells the shell that the folder's contents (icons) changed.
        /// </summary>
        public static void NotifyShellOfUpdateRebrand(string folder)
        {
            SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_PATHW, folder, IntPtr.Zero);
        }

        /// <summary>
        /// Many changes in a row end in one notification, half a second after the last.
        /// </summary>
        public static void Debounce_NotifyShellOfUpdate()
        {
            lock (typeof(InstallUtils))
            {
                if (notifyTimer == null)
                    notifyTimer = new Timer(_ => NotifyShellOfUpdate());
                notifyTimer.Change(500, Timeout.Infinite);
            }
        }

        /// <summary>
        /// The file types whose default handler is a DazzleDefaultFTA prog id.
        /// </summary>
        public static List<string> ScanRegistryForDefaultFTAs()
        {
            var extensions = new List<string>();
            using (IRegistryKey classes = Registry.CurrentUser.OpenSubKey(ClassesPath))
            {
                if (classes != null)
                    extensions.AddRange(classes.GetSubKeyNames().Where(name => name.StartsWith(".") && DefaultFTAIsDazzle(name)));
            }
            return extensions;
        }

        public static bool DefaultFTAIsDazzle(string extension)
        {
            string defaultApp = new WinFileTypeAssociation(extension).DefaultApp;
            return defaultApp != null && defaultApp.StartsWith(DefaultFtaPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes the program the file type's default handler through a DazzleDefaultFTA prog id.
        /// </summary>
        public static void CreateDefaultFileTypeAssociation(string extension, string program)
        {
            string progId = DefaultFtaPrefix + extension;
            using (IRegistryKey command = Registry.CurrentUser.CreateSubKey(ClassesPath + progId + @"\shell\open\command"))
            {
                command.SetValue("", Utils.QuoteStringIfUnquoted(program) + @" ""%1""");
            }
            var fta = new DazzleFileTypeAssociation(extension);
            fta.RemoveOpenWithApp(progId);
            fta.AddOpenWithApp(progId);
            fta.DefaultApp = progId;
            fta.Save();
        }

        public static void RemoveDefaultFileTypeAssociation(string extension)
        {
            var fta = new DazzleFileTypeAssociation(extension);
            if (DefaultFTAIsDazzle(extension))
                fta.DefaultApp = null;
            fta.RemoveDazzleDefaultHandler();
        }

        /// <summary>
        /// The Start-menu shortcuts that start the target (with these arguments, when given).
        /// </summary>
        public static IList<string> FindShortcutsByTarget(string target, string arguments)
        {
            return Shortcuts.GetShortcuts(Installer.StartMenuProgramsDir(), SearchOption.AllDirectories)
                .Where(s => string.Equals(s.TargetPath, target, StringComparison.OrdinalIgnoreCase) && (arguments == null || s.Arguments == arguments))
                .Select(s => s.Location).ToList();
        }

        public static void AddStartMenuShortcut(string folder, string name, string target, string arguments, string icon, string description)
        {
            Shortcuts.Create(Path.Combine(Installer.StartMenuProgramsDir(), folder, name + ".lnk"), target, arguments, icon, description);
        }

        /// <summary>
        /// Deletes the store's folder of Start-menu shortcuts.
        /// </summary>
        public static void DeleteStartMenuShortcutDirectory(string name)
        {
            string path = Path.Combine(Installer.StartMenuProgramsDir(), name);
            if (System.IO.Directory.Exists(path))
                System.IO.Directory.Delete(path, true);
        }

        /// <summary>
        /// Deletes the store's folder of desktop shortcuts.
        /// </summary>
        public static void DeleteDesktopShortcutDirectory(string name)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name);
            if (System.IO.Directory.Exists(path))
                System.IO.Directory.Delete(path, true);
        }

        public static void DeleteStartMenuShortcut(string relativePath)
        {
            string path = Path.Combine(Installer.StartMenuProgramsDir(), relativePath + ".lnk");
            if (System.IO.File.Exists(path))
                System.IO.File.Delete(path);
        }
    }
}
