/*
 * Thin static wrappers over the registry, files, folders and shell shortcuts, which give installer
 * code a single place for these calls. Registry hands out the root keys from LiveRegistry.Static,
 * and File and Directory pass straight through to System.IO. Shortcuts reads .lnk files through
 * the scripting shell into plain IShortcut objects, creates new ones through the same shell
 * object, and deletes them by the path recorded at load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dazzle.BaseClassLibrary.Registry;
using IWshRuntimeLibrary;

namespace Dazzle.Install.Env
{
    /// <summary>
    /// The registry the installers read and write.
    /// </summary>
    public static class Registry
    {
        public static IRegistryKey CurrentUser
        {
            get { return LiveRegistry.Static.CurrentUser; }
        }

        public static IRegistryKey LocalMachine
        {
            get { return LiveRegistry.Static.LocalMachine; }
        }
    }

    /// <summary>
    /// Exists and Delete behave exactly like System.IO.File, including its exceptions.
    /// </summary>
    public static class File
    {
        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public static void Delete(string path)
        {
            System.IO.File.Delete(path);
        }
    }

    public static class Directory
    {
        public static string[] GetFiles(string path)
        {
            return System.IO.Directory.GetFiles(path);
        }

        public static string[] GetDirectories(string path)
        {
            return System.IO.Directory.GetDirectories(path);
        }

        /// <summary>
        /// Returns null when path is a root such as C:\, which has no parent.
        /// </summary>
        public static DirectoryInfo GetParentDirectory(string path)
        {
            return System.IO.Directory.GetParent(path);
        }

        /// <summary>
        /// A non-recursive delete that throws if the folder still holds files or subfolders.
        /// </summary>
        public static void Delete(string path)
        {
            System.IO.Directory.Delete(path);
        }
    }

    /// <summary>
    /// Shortcut files (.lnk), read and written through the shell's shortcut object.
    /// </summary>
    public static class Shortcuts
    {
        /// <summary>
        /// A detached copy of a shortcut's values, so changing it never changes the file on disk.
        /// </summary>
        private class Shortcut : IShortcut
        {
            public string Location { get; set; }
            public string TargetPath { get; set; }
            public string Arguments { get; set; }
            public string IconLocation { get; set; }
        }

        /// <summary>
        /// The shortcuts in a folder; a folder that does not exist has none.
        /// </summary>
        public static IEnumerable<IShortcut> GetShortcuts(string directory, SearchOption searchOption)
        {
            if (string.IsNullOrEmpty(directory) || !System.IO.Directory.Exists(directory))
                return Enumerable.Empty<IShortcut>();
            // The folder check runs at call time, but Select is lazy, so each .lnk file is opened
            // only when the result is enumerated.
            return System.IO.Directory.EnumerateFiles(directory, "*.lnk", searchOption).Select(Load);
        }

        public static IShortcut Load(string path)
        {
            // The object is dynamic because its properties are read late-bound. For an existing
            // file, CreateShortcut loads that file's values.
            dynamic link = new WshShell().CreateShortcut(path);
            return new Shortcut { Location = path, TargetPath = link.TargetPath, Arguments = link.Arguments, IconLocation = link.IconLocation };
        }

        public static void Create(string path, string target, string arguments, string icon, string description)
        {
            // Creates the parent folder first, so Save does not fail when the folder is new.
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
            dynamic link = new WshShell().CreateShortcut(path);
            link.TargetPath = target;
            // Null arguments, icon and description are stored as empty strings.
            link.Arguments = arguments ?? "";
            link.IconLocation = icon ?? "";
            link.Description = description ?? "";
            link.Save();
        }

        public static void Delete(IShortcut shortcut)
        {
            System.IO.File.Delete(shortcut.Location);
        }
    }
}
