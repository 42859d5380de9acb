/*
 * Removes what the client has put on the user's machine: shortcuts, file type associations,
 * uninstall registry entries and their apps, playlist folders, cache directories, configuration
 * values and local user files. Each internal method is a separate cleanup step for callers to
 * combine. Most steps wrap each sub-action in its own try/catch and log failures through Tracer,
 * so one failed deletion does not stop the rest. CleanPrograms is the broadest pass. It registers
 * desktop roots with Uninstaller, collects uninstall entries that carry the client's ID value and
 * passes them to Uninstaller.UnInstall, then removes legacy picker shortcuts and the playlist
 * directories found by GetPlaylistDirectories. TryScrubDir and CleanEmptyDir walk directory trees
 * recursively, and closeBrowserWindows signals a named event instead of deleting anything.
 */
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Install;
using Dazzle.Install.Env;
using Dazzle.Logger;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Env = Dazzle.Install.Env;
using IO = System.IO;
using Registry = Microsoft.Win32.Registry;

namespace Dazzle.AppMonitor.Helper
{
    /// <summary>
    /// Has no mutable fields; the only fields are the two constants below, and all other state is
    /// read from or changed through Config, ProviderSettings, Uninstaller and InstallUtils.
    /// </summary>
    static class Cleanup
    {
         /// <summary>
         /// Base name of the legacy picker executable; CleanLegacyGetMoreApps appends .exe and uses
         /// the result under Config.BatchFileDir, both to find shortcuts that point at it and to
         /// delete the file itself.
         /// </summary>
         const String ExecutableName_NoDotExe = "OpenReceiver";
         /// <summary>
         /// Value under the client's per-user registry key that CleanLegacyGetMoreApps removes
         /// together with the picker shortcuts.
         /// </summary>
         const String AppPickerShortcutCreatedValueName = "AppPickerShortcutCreated";

        /// <summary>
        /// The desktop is registered as a search directory before listing, so desktop shortcuts are
        /// among the candidates. The filter then keeps only shortcuts whose TargetPath contains
        /// PNAgent.exe at an index above zero, compared case-insensitively, and only those are
        /// removed.
        /// </summary>
        internal static void DeletePNAgentShortcuts()
        {
            Uninstaller.AddPotentialShortcutDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), true);
            Uninstaller.RemoveAppShortcuts(Uninstaller.ListAllShortcutsForPotentialRemoval().Where(shortcut => shortcut.TargetPath.IndexOf("PNAgent.exe", StringComparison.OrdinalIgnoreCase) > 0).ToList());
        }

        /// <summary>
        /// Works in two passes that both set any. The first removes each ProgID reported by
        /// ScanRegistryForDefaultFTAs, one at a time, so a failure is logged and the loop moves on.
        /// The second deletes every HKCU Software\Classes subkey whose name starts with the fixed
        /// prefix. The shell is notified only if at least one removal or deletion succeeded, so a
        /// run with nothing to remove sends no notification.
        /// </summary>
        internal static void CleanDefaultFTA()
        {
            bool any = false;
            foreach (String progID in InstallUtils.ScanRegistryForDefaultFTAs())
            {
                try
                {
                    InstallUtils.RemoveDefaultFileTypeAssociation(progID);
                    any = true;
                }
                catch (Exception ex)
                {
                    Tracer.Install.Error(ex, "failed to remove default fta for : {0}", progID);
                }
            }

            using (Tracer.Install.Block("Scan Registry for Default FTA handler progid"))
            {
                try
                {
                    // The key is opened writable because subkeys are deleted through it. If
                    // opening or enumerating throws, the catch below logs the error and the
                    // remaining subkeys in this pass are not visited.
                    using (IRegistryKey KeyClasses = Env.Registry.CurrentUser.OpenSubKey("Software\\Classes", true))
                    {
                        foreach (String key in KeyClasses.GetSubKeyNames())
                        {
                            if (key.StartsWith("DazzleDefaultFTA", StringComparison.OrdinalIgnoreCase))
                            {
                                KeyClasses.DeleteSubKeyTree(key);
                                any = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Install.Error(ex, "Error - ignore");
                }
            }
            if (any)
            {
                InstallUtils.NotifyShellOfUpdate();
            }
        }

        /// <summary>
        /// Runs the full pass, the same as CleanPrograms(false): subscription backups and playlist
        /// directories are removed along with every tagged uninstall entry.
        /// </summary>
        internal static void CleanPrograms()
        {
            CleanPrograms(false);
        }

        
        /// <summary>
        /// Deletes the entry named after the brand from the Startup folder, passing a path relative
        /// to the start menu to DeleteStartMenuShortcut.
        /// </summary>
        internal static void CleanCurrentUserStartupGroup()
        {
            InstallUtils.DeleteStartMenuShortcut("Startup\\" + BrandingHelper.BrandingHelper.BrandName);
        }

        /// <summary>
        /// Deletes files in Config.AnthemStoreDirectory whose names start with Backup- and end with
        /// .xml, both compared case-insensitively. For example, Backup-1.XML is deleted, while
        /// backup.xml and Backup-1.xml.bak are kept. Nothing is caught here, so any exception goes
        /// to the caller, which logs it.
        /// </summary>
        static void SubscriptionBackupProvider_DeleteAllBackups()
        {
            foreach (String eachfile in Env.Directory.GetFiles(Config.AnthemStoreDirectory))
            {
                String fileOnly = IO.Path.GetFileName(eachfile);
                if (fileOnly.StartsWith("Backup-", StringComparison.OrdinalIgnoreCase) &&
                    fileOnly.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    Env.File.Delete(eachfile);
                }
            }
        }

        /// <summary>
        /// TechPreviewOnly narrows the pass. Backups and playlist directories are left alone, and
        /// only uninstall entries that also have a Shortcut value are removed. The whole body sits
        /// in one try block, so an exception that the inner catches do not handle ends the pass at
        /// that point. For example, an exception from UnInstall skips the legacy picker cleanup,
        /// the playlist cleanup and StartMenuActions.Clear.
        /// </summary>
        internal static void CleanPrograms(bool TechPreviewOnly)
        {
            try
            {
                using (Tracer.Install.Block("CleanPrograms tp={0}", TechPreviewOnly))
                {
                    using (Tracer.Install.Block("Ensure we have all relevant shortcut directories"))
                    {
                        // A provider can place its desktop shortcuts in a subfolder named by
                        // Settings.DesktopRoot. A DesktopRoot of Apps adds <desktop>\Apps, and an
                        // empty value falls back to the desktop itself. These directories are
                        // registered here, before the UnInstall call below.
                        foreach (var resource in ResourceUtils.GetProviders(Control.Controller.State, true))
                        {
                            String desktopRoot = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                            if (!String.IsNullOrEmpty(resource.Settings.DesktopRoot))
                                desktopRoot = IO.Path.Combine(desktopRoot, resource.Settings.DesktopRoot);
                            Uninstaller.AddPotentialShortcutDirectory(desktopRoot, true);
                        }
                    }

                    if (!TechPreviewOnly)
                    {
                        using (Tracer.Install.Block("Delete all subscription backup files"))
                        {
                            try
                            {
                                SubscriptionBackupProvider_DeleteAllBackups();
                            }
                            catch (Exception ex)
                            {
                                Tracer.Install.Error(ex, "Error during cleanup");
                            }
                        }
                    }

                    // first we make list of the resources to remove
                    IList<String> assocPrograms = new List<String>();
                    IList<String> MSRegPrograms = new List<String>();
                    // Opens the standard per-user Uninstall key. If the key does not exist,
                    // OpenSubKey returns null and both lists stay empty, so UnInstall receives an
                    // empty list.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                    {
                        if (key != null)
                        {
                            // step through the subkeys looking for ObrotroIDs
                            foreach (string keyName in key.GetSubKeyNames())
                            {
                                using (RegistryKey keyApp = key.OpenSubKey(keyName))
                                {
                                    // Only uninstall entries that carry a ObrotroID value belong
                                    // to this client. Other products' entries are skipped.
                                    String assocID = (String)keyApp.GetValue("ObrotroID");
                                    if (assocID != null)
                                    {
                                        Tracer.Install.Trace("Found app {0}", assocID);
                                        // A full pass takes every tagged entry; a tech preview
                                        // pass takes only tagged entries that also carry a
                                        // Shortcut value.
                                        if ((!TechPreviewOnly)||(keyApp.GetValue("Shortcut",null)!=null))
                                        {
                                            Tracer.Install.Trace(" add to cleanup list");
                                            assocPrograms.Add(keyApp.Name);
                                            // Removes the HKEY_CURRENT_USER root name and the
                                            // separator after it from the full key name.
                                            // HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\App1
                                            // becomes
                                            // Software\Microsoft\Windows\CurrentVersion\Uninstall\App1,
                                            // the relative path that UnInstall receives.
                                            MSRegPrograms.Add(keyApp.Name.Substring(Registry.CurrentUser.Name.Length + 1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Uninstaller.UnInstall(MSRegPrograms);
                }

                // Runs in both kinds of pass, after the uninstall trace block has closed.
                CleanLegacyGetMoreApps();

                if (!TechPreviewOnly)
                {
                    foreach (String eachdir in GetPlaylistDirectories())
                    {
                        // An empty name would combine to the playlist, start menu and desktop
                        // roots themselves, so such entries, which GetPlaylistDirectories adds
                        // when a default root setting is empty, are skipped.
                        if (eachdir != "") DeletePlayListDirectoryLocally_Internal(eachdir);
                    }
                }
                StartMenuActions.Clear();
            }
            catch (Exception ex)
            {
                Tracer.Install.Error(ex, "Error during cleanup");
            }
        }

        /// <summary>
        /// Removes the traces of one playlist in three independent steps, each with its own catch
        /// so a failure still lets the next step run. First it deletes the two watermark files
        /// inside Config.PlayListBase\name, then the start menu shortcut directory of that name,
        /// then the desktop shortcut directory of that name.
        /// </summary>
        internal static void DeletePlayListDirectoryLocally_Internal(String name)
        {
            // delete watermark file
            try
            {
                String watermarkFile = IO.Path.Combine(IO.Path.Combine(Config.PlayListBase, name), "dazzle");
                if (IO.File.Exists(watermarkFile))
                {
                    IO.File.Delete(watermarkFile);
                }
                //begin CXR-916 : changing watermark file names
                watermarkFile = IO.Path.Combine(IO.Path.Combine(Config.PlayListBase, name), "receiver");
                if (IO.File.Exists(watermarkFile))
                {
                    IO.File.Delete(watermarkFile);
                }
                //end CXR-916 : changing watermark file names
            }
            catch (Exception ex)
            {
                Tracer.Controller.Error(ex, "error white deleting watermark");
            }

            // remove start menu shortcuts
            try
            {
                InstallUtils.DeleteStartMenuShortcutDirectory(name);
            }
            catch (Exception ex)
            {
                Tracer.Controller.UninterestingError(ex, "Exception deleting sm dir {0}", name);
            }

            // remove desktop overrides
            try
            {
                InstallUtils.DeleteDesktopShortcutDirectory(name);
            }
            catch (Exception ex2)
            {
                Tracer.Controller.UninterestingError(ex2, "Exception deleting Desktop dir {0}", name);
            }
        }

        /// <summary>
        /// A subdirectory of Config.PlayListBase counts as a playlist only if it holds a file named
        /// receiver that is zero bytes long and hidden; a visible or non-empty receiver file
        /// excludes it. The folder name is returned, not the full path. A listing error is logged
        /// and the names gathered so far are kept, and the two default roots are appended after the
        /// scan in either case.
        /// </summary>
        internal static List<String> GetPlaylistDirectories()
        {
            List<String> retval = new List<string>();

            try
            {
                if (IO.Directory.Exists(Config.PlayListBase))
                {
                    foreach (String dir in IO.Directory.GetDirectories(Config.PlayListBase))
                    {
                        IO.FileInfo dazzleFile = new IO.FileInfo(IO.Path.Combine(dir, "receiver")); //CXR-916 changing receiver watermark to drive-cd
                        if ((dazzleFile.Exists) && (dazzleFile.Length == 0))
                        {
                            if ((dazzleFile.Attributes & IO.FileAttributes.Hidden) == IO.FileAttributes.Hidden)
                            {
                                retval.Add(IO.Path.GetFileName(dir));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Controller.Error(ex, "Error listing playlists. PLB={0}", Config.PlayListBase);
            }

            // since some dirs may not exist - add them into the clean list just in case
            if (!retval.Any(d => d.Equals(ProviderSettings.Default.StartMenuRootUnderPrograms, StringComparison.OrdinalIgnoreCase)))
                retval.Add(ProviderSettings.Default.StartMenuRootUnderPrograms);

            if (!retval.Any(d => d.Equals(ProviderSettings.Default.DesktopRoot, StringComparison.OrdinalIgnoreCase)))
                retval.Add(ProviderSettings.Default.DesktopRoot);

            return retval;
        }

        /// <summary>
        /// Runs four independent steps, each logged and ignored on failure. It removes shortcuts
        /// that point at the picker executable, deletes the picker's .lnk from the start menu root
        /// and from the desktop root, deletes the executable itself, and removes the marker value
        /// from the client's registry key. No step depends on the result of another.
        /// </summary>
        private static void CleanLegacyGetMoreApps()
        {
            try
            {
                Uninstaller.RemoveShortcuts(IO.Path.Combine(Config.BatchFileDir, ExecutableName_NoDotExe + ".exe"), null, null);
            }
            catch (Exception ex)
            {
                Tracer.Install.Error(ex, "Error - ignore");
            }

            try
            {
                // Builds <Programs
                // folder>\<StartMenuRootUnderPrograms>\<AMResource.SelectMoreApps>.lnk. The next
                // pair of lines does the same under the desktop with DesktopRoot.
                String shortcutFilename = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), IO.Path.Combine(ProviderSettings.Default.StartMenuRootUnderPrograms, AMResource.SelectMoreApps + ".lnk"));
                if (IO.File.Exists(shortcutFilename)) IO.File.Delete(shortcutFilename);

                shortcutFilename = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), IO.Path.Combine(ProviderSettings.Default.DesktopRoot, AMResource.SelectMoreApps + ".lnk"));
                if (IO.File.Exists(shortcutFilename)) IO.File.Delete(shortcutFilename);
            }
            catch (Exception ex)
            {
                Tracer.Install.Error(ex, "Error - ignore");
            }

            try
            {
                // File.Delete does not throw for a missing file when its directory exists, so this
                // logs only when the file cannot be deleted or its directory is missing.
                IO.File.Delete(IO.Path.Combine(Config.BatchFileDir, ExecutableName_NoDotExe + ".exe"));
            }
            catch (Exception ex)
            {
                Tracer.Install.Error(ex, "Error - ignore");
            }

            try
            {
                // A missing key means there is nothing to clear, so a null key is skipped; passing
                // false to DeleteValue makes a missing value harmless too.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle", true))
                {
                    if (key != null)
                        key.DeleteValue(AppPickerShortcutCreatedValueName, false);
                }
            }
            catch (Exception ex)
            {
                Tracer.Install.Error(ex, "Error - ignore");
            }
        }

        /// <summary>
        /// Each cache directory gets its own TryScrubDir call, and TryScrubDir logs its own
        /// failures, so a problem with the raw cache still lets the image cache be scrubbed.
        /// </summary>
        internal static void CleanDirs()
        {
            TryScrubDir(Config.RawCacheDir);
            TryScrubDir(Config.ImageCacheDir);
        }

        /// <summary>
        /// Clears the client's per-user registry key but keeps the key itself and its installed
        /// value. Every other value is deleted, then every subkey tree. Any exception is logged and
        /// the remaining deletions are skipped. Config.ReInit runs afterwards either way, so Config
        /// is reinitialized whether or not the registry cleanup finished.
        /// </summary>
        internal static void CleanConfig()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle", true))
                {
                    foreach (String value in key.GetValueNames())
                    {
                        // The comparison is ordinal and case-sensitive, so only a value named
                        // exactly installed survives.
                        if (value != "installed") key.DeleteValue(value);
                    }
                    foreach (String subkey in key.GetSubKeyNames())
                    {
                        key.DeleteSubKeyTree(subkey);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Install.Error(ex, "Error - ignore");
            }
            Config.ReInit();
        }

        /// <summary>
        /// Both local-file methods exit the trace module before deleting; they differ only in
        /// deleting for all users or for the current user.
        /// </summary>
        internal static void CleanAllLocalUserFiles()
        {
            TraceModule.Exit(); //temporarily close our log so we can close it
            SelfServiceLocalAppData.DeletForAllUsers();
        }

        internal static void CleanCurrentLocalUserFiles()
        {
            TraceModule.Exit(); //temporarily close our log so we can close it
            SelfServiceLocalAppData.DeleteForCurrentUser();
        }

        /// <summary>
        /// First tries one recursive delete and returns if it succeeds. If that fails, it falls
        /// back to a slow pass. The slow pass returns if the directory is already gone. Otherwise
        /// it clears the read-only flag on each file and deletes it, recurses into each
        /// subdirectory, clears the directory's own read-only flag and tries the recursive delete
        /// again. Each step logs and swallows its own exception, so whatever cannot be removed is
        /// left behind; for example, a locked file survives while the files next to it are deleted.
        /// </summary>
        static void TryScrubDir(String dir)
        {
            using (Tracer.Misc.Block("TryScrubDir {0}", dir))
            {
                try
                {
                    IO.Directory.Delete(dir, true);
                    return;
                }
                catch (Exception ex)
                {
                    Tracer.Misc.Error(ex, "Fast Scrub failed- do slow ");
                    try
                    {
                        if (!IO.Directory.Exists(dir)) return;
                    }
                    catch (Exception ex2)
                    {
                        Tracer.Misc.Error(ex2, "Scrub2");
                    }

                    try
                    {
                        foreach (String eachfile in IO.Directory.GetFiles(dir))
                        {
                            try
                            {
                                // A read-only file makes File.Delete and the recursive
                                // Directory.Delete fail, so the flag is cleared first while the
                                // other attributes are kept.
                                IO.File.SetAttributes(eachfile, IO.File.GetAttributes(eachfile) & (~IO.FileAttributes.ReadOnly));
                                IO.File.Delete(eachfile);
                            }
                            catch (Exception ex3)
                            {
                                Tracer.Misc.Error(ex3, "Scrub3");
                            }
                        }
                    }
                    catch (Exception ex4)
                    {
                        Tracer.Misc.Error(ex4, "Scrub4");
                    }

                    try
                    {
                        foreach (String subdir in IO.Directory.GetDirectories(dir))
                        {
                            // Each subdirectory gets the same fast-then-slow treatment, so the
                            // slow pass goes deeper only where the fast delete fails.
                            TryScrubDir(subdir);
                        }
                    }
                    catch (Exception ex5)
                    {
                        Tracer.Misc.Error(ex5, "Scrub5");
                    }

                    try
                    {
                        IO.File.SetAttributes(dir, IO.File.GetAttributes(dir) & (~IO.FileAttributes.ReadOnly));
                    }
                    catch (Exception ex6)
                    {
                        Tracer.Misc.Error(ex6, "Scrub6");
                    }

                    try
                    {
                        // Last attempt, made after read-only files and subtrees have been handled;
                        // a failure leaves the rest in place.
                        IO.Directory.Delete(dir, true);
                    }
                    catch (Exception ex7)
                    {
                        Tracer.Misc.Error(ex7, "Scrub7");
                    }

                    Tracer.Misc.Trace("Scrub done");
                }
            }
        }

        /// <summary>
        /// Returns true when dir is missing or was deleted, and false when something kept it.
        /// Subdirectories are handled first, depth first, and if any of them survives, this
        /// directory is kept. Otherwise the directory is deleted only when all its files are
        /// hidden. For a tree a\b where b holds only hidden files and a holds one visible file, b
        /// is deleted, a is kept and the call returns false. Exceptions from Exists, GetDirectories
        /// or GetFiles are not caught.
        /// </summary>
        internal static Boolean CleanEmptyDir(String dir)
        {
            if (!IO.Directory.Exists(dir)) return true;
            Boolean retval = true;
            foreach (String subdir in IO.Directory.GetDirectories(dir))
            {
                if (!CleanEmptyDir(subdir)) retval = false;
            }
            if (retval)
            {
                foreach (String file in IO.Directory.GetFiles(dir))
                {
                    IO.FileInfo f = new IO.FileInfo(file);
                    if ((f.Attributes & IO.FileAttributes.Hidden) != IO.FileAttributes.Hidden)
                    {
                        return false;
                    }
                }
                try
                {
                    IO.Directory.Delete(dir, true);
                    return true;
                }
                catch (Exception ex)
                {
                    Tracer.Install.Error(ex, "Error - ignore");
                }
            }
            return false;
        }

        /// <summary>
        /// CreateEvent with manual reset and an unsignaled initial state either creates the named
        /// event or opens it if another process already created it. SetEvent then signals it, and
        /// the handle is closed right away. True means the signal was set, not that any listener
        /// acted on it. False means the event could not be created, and the Win32 error code is
        /// traced.
        /// </summary>
        internal static Boolean closeBrowserWindows()
        {
            IntPtr hEvent = NativeMethods.CreateEvent(IntPtr.Zero, true, false, "Local\\ReceiverExitEvent-B767-DF18E1E5244E");
            if (hEvent == IntPtr.Zero)
            {
                Tracer.Misc.Trace("Failed to create event:Local\\ReceiverExitEvent-B767-DF18E1E5244E with error:{0}", 
                                    Marshal.GetLastWin32Error());
                return false;
            }
            NativeMethods.SetEvent(hEvent);
            NativeMethods.CloseHandle(hEvent);
            return true;
        }
    }
}
