/*
 * Removes installed applications for the current user. Each install is looked up by registry key
 * through WindowsProgramRegistry. UnInstall then strips its file type associations, ProgIds,
 * shortcuts, icon and files, and only then deletes the record and refreshes the shell. Shortcut
 * discovery relies on two static fields: a map from directories to scan to whether each scan
 * recurses, seeded lazily, and a cached list of the shortcuts found there.
 * AddPotentialShortcutDirectory changes the map and flushes the cache, so the next removal
 * rescans. Folders left empty by deleted shortcuts are pruned up to the start menu roots.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Dazzle.Model;
using Microsoft.Win32;
using StringComparison = System.StringComparison;

namespace Dazzle.Install
{
    public static class Uninstaller
    {
        /// <summary>
        /// Shortcuts found by the last scan; null means the next
        /// ListAllShortcutsForPotentialRemoval call rescans the directories.
        /// </summary>
        private static IList<IShortcut> cachedShortcutList;
        /// <summary>
        /// Directories to scan, each mapped to whether its scan recurses into subdirectories; null
        /// until first use.
        /// </summary>
        private static Dictionary<string, bool> shortcutDirectories;

        /// <summary>
        /// Each key is uninstalled in turn. The per-key results are discarded, and an exception
        /// stops the remaining keys.
        /// </summary>
        public static void UnInstall(IEnumerable<string> regkeys)
        {
            foreach (string key in regkeys)
            {
                UnInstall(key);
            }
        }


        /// <summary>
        /// Turns off an install's associations without removing the install. Associations are
        /// reverted and each ProgId is marked disabled rather than deleted, while shortcuts, files
        /// and the record stay. Returns false when regkey is not a known install.
        /// </summary>
        public static bool DisableFTA(string regkey)
        {
            using (Logger.Tracer.Install.Block("Disable {0}", regkey))
            {
                var programRegistry = new WindowsProgramRegistry();
                if (programRegistry.Exists(regkey))
                {
                    var installed = programRegistry.GetFromRegKey(regkey);
                    RemoveFileTypeAssociations(installed.FileTypes, installed.ProgIds);
                    foreach (var progId in installed.ProgIds)
                    {
                        ProgId.MarkDisabled(progId);
                    }
                    Uninstaller.NotifyShellOfUpdate(installed);
                    return true;
                }
                Logger.Tracer.Install.Trace("not found - exit");
                return false;
            }
        }

        public static bool UnInstall(string regkey)
        {
            using (Logger.Tracer.Install.Block("Uninstall {0}", regkey))
            {
                var programRegistry = new WindowsProgramRegistry();
                if (programRegistry.Exists(regkey))
                {
                    var installed = programRegistry.GetFromRegKey(regkey);
                    // Associations are reverted before the ProgIds are deleted, because
                    // RemoveFileTypeAssociation checks each extension's default handler against
                    // these ProgIds to decide whether to restore a backup.
                    RemoveFileTypeAssociations(installed.FileTypes, installed.ProgIds);
                    RemoveProgIds(installed.ProgIds);
                    // Shortcuts to the shared app picker all point at one executable, so only
                    // their arguments tell installs apart. Shortcuts to any other target are
                    // matched by target alone, which a null launchString requests.
                    string launchString;
                    if (installed.ShortcutTarget.Equals(Config.AppPickerProg, StringComparison.OrdinalIgnoreCase))
                    {
                        if (Config.LaunchViaRegKey)
                        {
                            // The expected arguments are rebuilt from the key itself, so shortcuts
                            // that launch through -launch -reg with this key are matched.
                            launchString = Utils.ToArgList(new[] { "-launch", "-reg", regkey });
                        }
                        else
                        {
                            launchString = installed.LaunchCommandLine;
                        }
                    }
                    else
                    {
                        launchString = null;
                    }
                    // InstalledFiles doubles as the list of icon paths to try when no shortcut
                    // matches by target.
                    RemoveShortcuts(installed.ShortcutTarget, launchString, installed.InstalledFiles);
                    RemoveIcon(installed.DisplayIcon);
                    RemoveFiles(installed.InstalledFiles, false);

                    // The record is deleted only after all earlier steps have returned; if one
                    // throws, the record remains and Exists still finds the install.
                    programRegistry.DeleteRegKey(regkey);
                    NotifyShellOfUpdate(installed);
                    return true;
                }
                Logger.Tracer.Install.Trace("not installed - exit");
                return false;
            }
        }

        /// <summary>
        /// Before uninstalling, registers where this resource's desktop shortcut may be, so the
        /// scan covers it. With a provider and no search-all setting, the path is the desktop plus
        /// DesktopRoot plus, when categories shape the path, the first published category. For
        /// example, DesktopRoot Apps and category Office give Desktop\Apps\Office. Otherwise the
        /// whole desktop is scanned recursively.
        /// </summary>
        public static bool UnInstall(IResource resource)
        {
            if (resource.Provider != null && !Config.SearchAllFolderOnDesktop) 
            {
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                desktopPath = String.IsNullOrEmpty(resource.Provider.Settings.DesktopRoot) ? desktopPath : Utils.CombinePaths(desktopPath, resource.Provider.Settings.DesktopRoot);

                // Without separate start menu and desktop paths, the start menu setting governs
                // the desktop too.
                bool useCategoryAsShortcutPath = resource.Provider.Settings.UseDifferentPathsforStartmenuAndDesktop ? resource.Provider.Settings.UseCategoryAsDesktopPath
                                                                                                                : resource.Provider.Settings.UseCategoryAsStartMenuPath;
                if (useCategoryAsShortcutPath)
                {
                    if (resource.PublishedCategories.Count > 0 && !String.IsNullOrEmpty((resource.PublishedCategories)[0]))
                    {
                        desktopPath = Utils.CombinePaths(desktopPath, (resource.PublishedCategories)[0]);
                    }
                }
                // Recursion follows the category setting, even when no category was found to add.
                AddPotentialShortcutDirectory(desktopPath, useCategoryAsShortcutPath);
            }
            else
            {
                AddPotentialShortcutDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), true);
            }


            return UnInstall(resource.LocalRegistryKey);
        }

        /// <summary>
        /// The shell refresh runs only for installs that registered file types.
        /// </summary>
        private static void NotifyShellOfUpdate(InstalledAppData appToRemove)
        {
            if (appToRemove.FileTypes != null && appToRemove.FileTypes.Count > 0)
            {
                Env.InstallUtils.Debounce_NotifyShellOfUpdate();
            }
        }

        /// <summary>
        /// Relative or empty paths are ignored, so only an icon given by a full path is deleted.
        /// </summary>
        public static void RemoveIcon(string p)
        {
            if ((Path.IsPathRooted(p)) && Env.File.Exists(p))
            {
                Env.File.Delete(p);
            }
        }

        /// <summary>
        /// With throwExceptions false, a file that fails is skipped and the rest are still tried.
        /// With true, the first failure propagates and later files are left in place.
        /// </summary>
        public static void RemoveFiles(IList<string> files, bool throwExceptions)
        {
            foreach (var file in files)
            {
                try
                {
                    if (Env.File.Exists(file)) Env.File.Delete(file);
                }
                catch (Exception)
                {
                    if (throwExceptions)
                    {
                        throw;
                    }
                }
            }
        }

        public static void RemoveFileTypeAssociations(IEnumerable<string> fileTypes, IEnumerable<string> progIds)
        {
            foreach (var fileType in fileTypes)
            {
                RemoveFileTypeAssociation(fileType, progIds);
            }
        }

        /// <summary>
        /// Both the active and the disabled form are deleted, so ProgIds that DisableFTA marked
        /// disabled are cleared too.
        /// </summary>
        public static void RemoveProgIds(IEnumerable<string> progIds)
        {
            foreach (var progId in progIds)
            {
                ProgId.Delete(progId);
                ProgId.DeleteDisabled(progId);
            }
        }

        /// <summary>
        /// Reverts one extension. The given ProgIds leave the backup list and the open-with list.
        /// If one of them was the default handler (compared case-insensitively), the most recent
        /// remaining backup becomes the default; a failed restore is logged and leaves the default
        /// unchanged. The backups are emptied once no prefixed open-with entry remains, and the
        /// backups are saved before the association.
        /// </summary>
        public static void RemoveFileTypeAssociation(string fta, IEnumerable<string> progIds)
        {
            var winFta = new DazzleFileTypeAssociation(fta);
            var backupList = new BackupFtaList(winFta.RegistryPath);
            // remove all progids
            foreach (var progId in progIds)
            {
                // Dropping the ProgId from the backups first keeps Pop below from restoring an id
                // that is being removed.
                backupList.Remove(progId);
                winFta.RemoveOpenWithApp(progId);

            }

            if (progIds.Contains(winFta.DefaultApp, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    winFta.DefaultApp = backupList.Pop();
                }
                catch (Exception e)
                {
                    Logger.Tracer.Install.Error(e, "Failed to revert fta for {0}", fta);
                }
            }

            if (!winFta.HasDazzleApps())
            {
                backupList.Clear();
            }
            backupList.Save();
            winFta.Save();
        }



        public static void FlushShortcutCache()
        {
            cachedShortcutList = null;
        }

        /// <summary>
        /// Seeds the map once. The start menu and Quick Launch are scanned recursively, the desktop
        /// at top level only; AddPotentialShortcutDirectory can later widen the desktop entry.
        /// </summary>
        private static void CheckShortcutDirctoryListIsInitialized()
        {
            if (shortcutDirectories == null)
            {
                shortcutDirectories = new Dictionary<string, bool>();

                // add default areas we want to search
                var startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                shortcutDirectories.Add(startMenuPath, true);

                string quickLaunch = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch");
                shortcutDirectories.Add(quickLaunch, true);

                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                shortcutDirectories.Add(desktopPath, false);
            }

        }

        public static IDictionary<string, bool> Test_GetShortcutDirectories()
        {
            return shortcutDirectories;
        }
        /// <summary>
        /// Adds dir unless an equal or wider scan already covers it. An absent dir is added, and a
        /// non-recursive entry is upgraded when recurse is true; a recursive entry is never
        /// downgraded. For example, adding the desktop with recurse true replaces its default
        /// top-level entry with a recursive one.
        /// </summary>
        public static void AddPotentialShortcutDirectory(string dir, bool recurse)
        {
            CheckShortcutDirctoryListIsInitialized();
            bool currentlySearchesRecursively;
            if (!shortcutDirectories.TryGetValue(dir, out currentlySearchesRecursively) || (!currentlySearchesRecursively && recurse != false))
            {
                // A recursive entry covers every entry whose path starts with dir, including dir's
                // own older entry, so those entries are dropped.
                if (recurse)
                {
                    // if we're searching recursively, remove subdirectories ...
                    IList<string> subdirs = new List<string>();
                    foreach (var entry in shortcutDirectories)
                    {
                        if (entry.Key.StartsWith(dir))
                        {
                            // this entry is inside the new entry, remove it
                            subdirs.Add(entry.Key);
                        }
                    }
                    foreach (var subdir in subdirs)
                    {
                        shortcutDirectories.Remove(subdir);
                    }
                }


                // Walks from dir itself up through its ancestors and returns without changes if
                // any level already scans recursively. For example, a folder under the start menu
                // is never added.
                string parentDir = dir;
                while (true)
                {
                    string newParent = String.Empty;
                    try
                    {
                        // GetDirectoryName throws ArgumentException on a malformed path; newParent
                        // then stays empty and the walk ends as if it had reached the root.
                        newParent = Path.GetDirectoryName(parentDir);
                    }
                    catch (ArgumentException)
                    {
                        Logger.Tracer.Misc.Trace("Error while getting directory name from path : " + parentDir );
                    }

                    if (newParent == parentDir || String.IsNullOrEmpty(newParent))
                    {
                        // we're at the root of the drive
                        break;
                    }

                    if (shortcutDirectories.TryGetValue(parentDir, out currentlySearchesRecursively))
                    {
                        if (currentlySearchesRecursively)
                        {
                            // a parent entry already searches recursively, skip
                            return;
                        }
                    }

                    parentDir = newParent;
                }


                // Any change to the map invalidates the cached shortcut list.
                shortcutDirectories[dir] = recurse;
                FlushShortcutCache();
            }
        }
        /// <summary>
        /// While the cache is set, every caller gets the same list object; after
        /// FlushShortcutCache, the next call rescans and caches the result.
        /// </summary>
        public static IList<IShortcut> ListAllShortcutsForPotentialRemoval()
        {
            if (cachedShortcutList != null)
            {
                return cachedShortcutList;
            }
            using (Logger.Tracer.Install.Block("Generate list of shortcuts"))
            {
                var ret = _ListAllShortcutsForPotentialRemoval().ToList();
                cachedShortcutList = ret;
                Logger.Tracer.Install.Trace("Found {0} shortcuts", ret.Count);
                return ret;
            }
        }
        /// <summary>
        /// Concatenates the shortcuts of every mapped directory, scanning recursively or at top
        /// level according to its flag. Concat is lazy, so the scan runs only when the result is
        /// enumerated, here forced by ToList in the caller.
        /// </summary>
        public static IEnumerable<IShortcut> _ListAllShortcutsForPotentialRemoval()
        {
            IEnumerable<IShortcut> ret = null;
            CheckShortcutDirctoryListIsInitialized();
            foreach (var shortcutDirectory in shortcutDirectories)
            {
                var profileFiles = Env.Shortcuts.GetShortcuts(shortcutDirectory.Key, shortcutDirectory.Value ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                if (ret == null)
                {
                    ret = profileFiles;
                }
                else
                {
                    ret = ret.Concat(profileFiles);
                }
            }
            return ret;
        }

        /// <summary>
        /// Matches by target, ignoring case. When args is given, a shortcut's arguments must equal
        /// args exactly or args plus a start menu or desktop suffix; for example, -launch -reg X
        /// also matches -launch -reg X -desktopShortcut. Only when nothing matches and
        /// potentialIconFiles is given are shortcuts matched by icon location instead.
        /// </summary>
        public static void RemoveShortcuts(string target, string args = null, IEnumerable<string> potentialIconFiles = null)
        {
            var shortcuts = ListAllShortcutsForPotentialRemoval();

            // Remove shortcuts which point at app regardless of where they are, 
            var matchingTarget = shortcuts.Where(shortcut => String.Equals(target, shortcut.TargetPath, StringComparison.OrdinalIgnoreCase)
                                                        && (args == null ||
                                                            String.Equals(args, shortcut.Arguments) ||
                                                            String.Equals(args + " -startmenuShortcut", shortcut.Arguments) ||
                                                            String.Equals(args + " -desktopShortcut", shortcut.Arguments))
                                   ).ToList();

            // if we failed to match by shortcut target, try by shortcut icon.
            // important for older version of dazzle or manually copy/pasted shortcuts
            if (potentialIconFiles != null && matchingTarget.Count() == 0)
            {
                Logger.Tracer.Install.Trace(Logger.TraceKind.Minor, "Failed to find shortcut by target {0} {1}. Match by icon", target, args);
                matchingTarget = shortcuts.Where(shortcut => potentialIconFiles.Contains(shortcut.IconLocation, StringComparer.OrdinalIgnoreCase)).ToList();
            }

            // The cache is not flushed after deleting, so later calls can see shortcuts already
            // gone; RemoveAppShortcuts checks that each file still exists before deleting it.
            RemoveAppShortcuts(matchingTarget);

            // The debounced refresh runs even when nothing matched.
            Env.InstallUtils.Debounce_NotifyShellOfUpdate();
        }

        /// <summary>
        /// Useful in a "remove everything from this machine"
        /// </summary>
        public static void RemoveShortcutsOnLogoffandExit()
        {
            var shortcuts = Uninstaller.ListAllShortcutsForPotentialRemoval();

            // Remove shortcuts which point at app regardless of where they are, 
            var matchingTarget = new List<IShortcut>();
            // A shortcut qualifies when its target, or its icon when it has no target, expands to
            // a file directly inside the common stub directory or the store directory. Only the
            // immediate directory is compared, so files in their subfolders do not match.
            foreach (var shortcut in shortcuts)
            {
                var testPath = shortcut.TargetPath;
                if (String.IsNullOrEmpty(testPath))
                {
                    testPath = shortcut.IconLocation;
                }
                if (String.IsNullOrEmpty(testPath))
                {
                    continue;
                }
                testPath = Utils.ExpandEnvironmentVariables(testPath);
                // A root path yields a null directory here, and such a shortcut is skipped.
                var testDir = Path.GetDirectoryName(testPath);
                if (testDir == null)
                {
                    continue;
                }
                if (testDir.Equals(Config.CommonStubDirectory, StringComparison.OrdinalIgnoreCase) ||
                    testDir.Equals(Config.AnthemStoreDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    matchingTarget.Add(shortcut);
                }
            }
            Uninstaller.RemoveAppShortcuts(matchingTarget);
        }

        /// <summary>
        /// Deletes each shortcut that still exists, then prunes the folders left empty above it,
        /// stopping at the all-users and current-user start menu and programs folders. Shortcuts
        /// whose location has no directory part are skipped.
        /// </summary>
        public static void RemoveAppShortcuts(IEnumerable<IShortcut> shortcuts)
        {
            var shortcutDirectories = new[]
			{
				Utils.GetAllUsersStartMenuDir(),
				Utils.GetAllUsersProgramsDir(),
				Utils.GetCurrentUserStartMenuDir(),
				Utils.GetCurrentUserProgramsDir()
			};

            foreach (var match in shortcuts)
            {
                var matchDir = Path.GetDirectoryName(match.Location);
                if (matchDir != null)
                {
                    if (File.Exists(match.Location))
                        Env.Shortcuts.Delete(match);
                    RemoveEmptyParentFoldersAbove(matchDir, shortcutDirectories);
                }
            }
        }

        /// <summary>
        /// Climbs toward the root, deleting each folder with no files and no subfolders. It stops
        /// at a stop directory (case-insensitive), at the first non-empty folder, or on any
        /// exception. A lone desktop.ini is deleted first so it does not keep a folder alive; for
        /// example, Programs\Vendor\App holding only desktop.ini loses the file and the folder,
        /// then Vendor is checked.
        /// </summary>
        public static void RemoveEmptyParentFoldersAbove(string directory, params string[] stopDirectories)
        {
            while (true)
            {
                try
                {
                    foreach (var stopDirectory in stopDirectories)
                        if (directory.Equals(stopDirectory, StringComparison.InvariantCultureIgnoreCase))
                            return; // don't remove shortcut directories
                    if (Env.Directory.GetFiles(directory).Length == 1)
                    {
                        var tempFiles = Env.Directory.GetFiles(directory);
                        var file = tempFiles[0] as string;
                        if (file.IndexOf("desktop.ini", StringComparison.OrdinalIgnoreCase) > 0)
                        {// delete desktop.ini file from the directory which is going to get deleted next.
                            File.Delete(tempFiles[0] as string);
                        }
                    }
                    if (Env.Directory.GetFiles(directory).Length == 0 && Env.Directory.GetDirectories(directory).Length == 0)
                    {
                        // The parent is read before the delete, while the directory still exists.
                        string parentDirectory = Env.Directory.GetParentDirectory(directory).FullName;
                        Env.Directory.Delete(directory);
                        directory = parentDirectory;
                        continue;
                    }
                }
                catch { } // just abort removing shortcuts
                break;
            }

        }

        /// <summary>
        /// Appends resourceId to the pendingUninstalls multi-string value. An existing value is
        /// kept whether it is stored as a multi-string or as a single string; a value of any other
        /// kind is replaced. An id already listed is appended again.
        /// </summary>
        public static void MarkResourceAsLocallyUninstalled(string resourceId)
        {
            Logger.Tracer.Install.Trace("Mark {0} as localally unsubscribed. Will remove on next sync", resourceId);

            // update registry entry
            using (var subkey = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle", true))
            {
                var pendingUninstalls = subkey.GetValue("pendingUninstalls", null);
                var updatedList = new List<string>();
                if (pendingUninstalls is string[])
                {
                    updatedList.AddRange((string[])(pendingUninstalls));
                }
                else if ((pendingUninstalls is string))
                {
                    updatedList.Add((string)pendingUninstalls);
                }

                updatedList.Add(resourceId);

                subkey.SetValue("pendingUninstalls", updatedList.ToArray(),RegistryValueKind.MultiString);
            }
        }
    }
}
