using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Model;
using Microsoft.Win32;

namespace Dazzle.Install.Env
{
    /// <summary>
    /// Puts a resource on this machine from an installer job: its per-user uninstall entry (HKCU
    /// ...\Uninstall\&lt;resource id&gt;, every value the job and the resource give, and the uninstall command), its Start-menu and
    /// desktop shortcuts to the launcher, and its file types, and reads the entries back.
    /// </summary>
    public class Installer
    {
        public const string UninstallRoot = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        public static List<InstalledAppData> InstalledApps
        {
            get
            {
                var apps = new List<InstalledAppData>();
                using (IRegistryKey root = Registry.CurrentUser.OpenSubKey(UninstallRoot))
                {
                    if (root == null)
                        return apps;
                    foreach (string name in root.GetSubKeyNames())
                    {
                        var app = LoadAppFromRegKey(UninstallRoot + @"\" + name);
                        if (app != null)
                            apps.Add(app);
                    }
                }
                return apps;
            }
        }

        /// <summary>
        /// Null unless the key exists and carries a ObrotroID (other products' entries are not ours).
        /// </summary>
        public static InstalledAppData LoadAppFromRegKey(string regkey)
        {
            using (IRegistryKey key = Registry.CurrentUser.OpenSubKey(regkey))
            {
                string id = key == null ? null : key.GetValue("ObrotroID") as string;
                if (id == null)
                    return null;
                double leaseVersion;
                double.TryParse(key.GetValue("LeaseVersion", "0") as string, NumberStyles.Number, CultureInfo.InvariantCulture, out leaseVersion);
                return new InstalledAppData
                {
                    ObrotroId = id,
                    RegistryKey = regkey,
                    DisplayName = key.GetValue("DisplayName") as string,
                    Description = key.GetValue("Description", "") as string,
                    DisplayIcon = key.GetValue("DisplayIcon") as string,
                    DisplayOrder = key.GetValue("DisplayOrder") as string,
                    Keywords = key.GetValue("Keywords") as string,
                    ShortcutTarget = key.GetValue("Shortcut", "") as string,
                    LaunchCommandLine = key.GetValue("LaunchString") as string,
                    ShowOnDesktop = Utils.SafeParseBool(key.GetValue("ShowOnDesktop") as string, false),
                    ShowOnStartmenu = Utils.SafeParseBool(key.GetValue("ShowOnStartmenu") as string, false),
                    StartmenuFolder = key.GetValue("StartmenuFolder") as string,
                    Thumbprint = key.GetValue("Thumbprint") as string,
                    ResourceKey = key.GetValue("ResourceKey") as string,
                    LaunchPreference = key.GetValue("LaunchPreference") as string,
                    LeaseSupported = Utils.SafeParseBool(key.GetValue("LeaseSupported") as string, false),
                    LeaseType = key.GetValue("LeaseType") as string,
                    LeaseVersion = leaseVersion,
                    Vprefer = Utils.SafeParseBool(key.GetValue("Vprefer") as string, false),
                    InstalledFiles = (key.GetValue("InstalledFiles") as string[]) ?? new string[0],
                    FileTypes = (key.GetValue("FileTypes") as string[]) ?? new string[0],
                    ProgIds = (key.GetValue("ProgIds") as string[]) ?? new string[0],
                };
            }
        }

        public static InstallerJob.Status Install(InstallerJob job)
        {
            IResource resource = job.Resource;
            string regkey = job.AddRemoveProgramsRegistryKey ?? UninstallRoot + @"\" + job.GalretiaId.Replace('\\', '_');
            string launchString = Utils.ToArgList(job.LauncherProgramArgs);
            // Shortcuts to the app picker start it by the registry key (the launch string is read
            // from there), as uninstall expects when it looks for them.
            string shortcutArgs = Config.LaunchViaRegKey && job.LauncherProgram == Config.AppPickerProg
                ? Utils.ToArgList(new[] { "-launch", "-reg", regkey }) : launchString;
            var files = new List<string>();

            // The icon is copied beside the store's files; uninstall deletes it.
            string icon = null;
            if (System.IO.File.Exists(resource.ImageFile32))
            {
                icon = Path.Combine(Config.AnthemStoreDirectory, Utils.IdFromName(job.GalretiaId) + Path.GetExtension(resource.ImageFile32));
                System.IO.Directory.CreateDirectory(Config.AnthemStoreDirectory);
                System.IO.File.Copy(resource.ImageFile32, icon, true);
            }

            // Shortcuts go in the user's Start menu (Programs, under the resource's folder) and on the desktop. A
            // reinstall keeps the names its own entry records and removes its recorded files it no longer makes; a name
            // another entry's shortcut already has gets the store's name too, so each entry's files are its own.
            string startMenuShortcut = null, desktopShortcut = null;
            IList<string> own = new string[0];
            var taken = new List<string>();
            foreach (InstalledAppData app in InstalledApps)
            {
                if (app.RegistryKey.Equals(regkey, StringComparison.OrdinalIgnoreCase))
                    own = app.InstalledFiles;
                else
                    taken.AddRange(app.InstalledFiles);
            }
            if (resource.ShowOnStartmenu)
            {
                startMenuShortcut = ShortcutPath(Path.Combine(StartMenuProgramsDir(), resource.StartmenuFolder ?? ""), resource, own, taken);
                Shortcuts.Create(startMenuShortcut, job.LauncherProgram, shortcutArgs + " -startmenuShortcut", icon, resource.Description);
                files.Add(startMenuShortcut);
            }
            if (resource.ShowOnDesktop)
            {
                desktopShortcut = ShortcutPath(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), resource, own, taken);
                Shortcuts.Create(desktopShortcut, job.LauncherProgram, shortcutArgs + " -desktopShortcut", icon, resource.Description);
                files.Add(desktopShortcut);
            }
            Uninstaller.RemoveFiles(own.Except(files, StringComparer.OrdinalIgnoreCase).ToList(), false);

            var fileTypes = new List<string>();
            var progIds = new List<string>();
            foreach (string extension in resource.FileExtensions ?? Enumerable.Empty<string>())
            {
                ProgId progId = ProgId.CreateNew("Dazzle." + Utils.IdFromName(resource.FriendlyName));
                progId.FriendlyName = resource.FriendlyName;
                progId.InfoTip = resource.Description;
                progId.Icon = icon;
                progId.SetTarget(job.LauncherProgram, launchString + @" ""%1""");
                progId.Save();
                Associate(extension, progId.Id);
                fileTypes.Add(extension);
                progIds.Add(progId.Id);
            }

            using (IRegistryKey key = Registry.CurrentUser.CreateSubKey(regkey))
            {
                key.SetValue("ObrotroID", job.GalretiaId);
                key.SetValue("DisplayName", resource.FriendlyName);
                key.SetOrDeleteValue("Description", resource.Description);
                key.SetOrDeleteValue("DisplayIcon", icon);
                key.SetOrDeleteValue("DisplayOrder", resource.DisplayOrder == null ? null : resource.DisplayOrder.ToString());
                key.SetOrDeleteValue("Keywords", resource.Keywords);
                key.SetValue("Shortcut", job.LauncherProgram);
                key.SetValue("LaunchString", launchString);
                key.SetOrDeleteValue("StartMenuShortcut", startMenuShortcut);
                key.SetOrDeleteValue("DesktopShortcut", desktopShortcut);
                key.SetValue("ShowOnStartmenu", resource.ShowOnStartmenu.ToString());
                key.SetValue("ShowOnDesktop", resource.ShowOnDesktop.ToString());
                key.SetOrDeleteValue("StartmenuFolder", resource.StartmenuFolder);
                key.SetOrDeleteValue("ResourceKey", resource.ResourceKey);
                key.SetOrDeleteValue("LaunchPreference", resource.LaunchPreference);
                key.SetValue("LeaseSupported", resource.LeaseSupported.ToString());
                key.SetOrDeleteValue("LeaseType", resource.LeaseType);
                key.SetValue("LeaseVersion", resource.LeaseVersion.ToString(CultureInfo.InvariantCulture));
                key.SetValue("Vprefer", resource.VPrefer.ToString());
                key.SetValue("InstalledFiles", files.ToArray(), RegistryValueKind.MultiString);
                key.SetValue("FileTypes", fileTypes.ToArray(), RegistryValueKind.MultiString);
                key.SetValue("ProgIds", progIds.ToArray(), RegistryValueKind.MultiString);
                // Add/Remove Programs lists the app with its uninstall command unless its store is mandatory or creates no
                // such entries; the sync reads this value to see how the app was registered.
                IProviderSettings settings = resource.Provider?.Settings;
                key.SetOrDeleteValue("UninstallString", settings == null || settings.IsMandatory || settings.DontCreateAddRemoveEntry
                    ? null : Utils.ToArgList(new[] { Config.AnthemUninstallProg, job.GalretiaId }));
                foreach (var property in job.RegPropertiesToAdd)
                    key.SetValue(property.Key, property.Value);
            }
            if (job.regLauncherKey != null)
            {
                using (IRegistryKey key = Registry.CurrentUser.CreateSubKey(job.regLauncherKey))
                    key.SetValue(job.regLauncherValue, job.LauncherProgram);
            }

            job.AddRemoveProgramsRegistryKey = regkey;
            resource.LocalRegistryKey = regkey;
            if (fileTypes.Count > 0)
                InstallUtils.Debounce_NotifyShellOfUpdate();
            return InstallerJob.Status.Succeeded;
        }

        /// <summary>
        /// Removes the file type's prog ids that start with the prefix, restoring the handler they
        /// replaced.
        /// </summary>
        public void RemoveFileTypeAssociationByPrefix(string fta, string prefix)
        {
            Uninstaller.RemoveFileTypeAssociation(fta, new DazzleFileTypeAssociation(fta).ProgIdsStartingWith(prefix));
        }

        /// <summary>
        /// The shortcut in dir: the name with the store's name when the entry's own files record that, or when
        /// they don't record the plain name and another entry's files do; else the plain name.
        /// </summary>
        private static string ShortcutPath(string dir, IResource resource, IList<string> own, List<string> taken)
        {
            string plain = Path.Combine(dir, resource.FriendlyName + ".lnk");
            string withStore = Path.Combine(dir, resource.FriendlyName + " (" + resource.Provider?.FriendlyName + ").lnk");
            var names = StringComparer.OrdinalIgnoreCase;
            if (own.Contains(withStore, names) || (!own.Contains(plain, names) && taken.Contains(plain, names)))
                return withStore;
            return plain;
        }

        /// <summary>
        /// Gives the app's file types back to it after DisableFTA: its prog ids are enabled again
        /// and become the types' default handlers.
        /// </summary>
        public static void EnableFTA(string regkey)
        {
            InstalledAppData app = regkey == null ? null : LoadAppFromRegKey(regkey);
            if (app == null)
                return;
            for (int i = 0; i < app.FileTypes.Count && i < app.ProgIds.Count; i++)
            {
                ProgId.MarkEnabled(app.ProgIds[i]);
                Associate(app.FileTypes[i], app.ProgIds[i]);
            }
            if (app.FileTypes.Count > 0)
                InstallUtils.Debounce_NotifyShellOfUpdate();
        }

        /// <summary>
        /// Makes the prog id the default handler of the file type; the handler it replaces is kept
        /// in the type's backup list, which uninstall restores from.
        /// </summary>
        private static void Associate(string extension, string progId)
        {
            var fta = new DazzleFileTypeAssociation(extension);
            var backupList = new BackupFtaList(fta.RegistryPath);
            if (!string.IsNullOrEmpty(fta.DefaultApp) && fta.DefaultApp != progId)
                backupList.Push(fta.DefaultApp);
            fta.RemoveOpenWithApp(progId);
            fta.AddOpenWithApp(progId);
            fta.DefaultApp = progId;
            backupList.Save();
            fta.Save();
        }

        /// <summary>
        /// The user's Start-menu Programs folder; where the runtime names none (Mono), the folder
        /// Windows keeps it in under the roaming application data.
        /// </summary>
        public static string StartMenuProgramsDir()
        {
            string programs = Utils.GetCurrentUserProgramsDir();
            return string.IsNullOrEmpty(programs)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs")
                : programs;
        }

        public static bool GetRadeDeployApp_ByReg(string regkey)
        {
            return GetValue_ByReg(regkey, "RadeDeployApp") == "true";
        }

        public static string GetDownloadError_ByReg(string regkey)
        {
            return GetValue_ByReg(regkey, "DownloadError");
        }

        public static void SetSortOrder_ByReg(string regkey, string sortOrder)
        {
            using (IRegistryKey key = regkey == null ? null : Registry.CurrentUser.OpenSubKey(regkey, true))
            {
                if (key != null)
                    key.SetValue("DisplayOrder", sortOrder);
            }
        }

        private static string GetValue_ByReg(string regkey, string name)
        {
            using (IRegistryKey key = regkey == null ? null : Registry.CurrentUser.OpenSubKey(regkey))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }
    }
}
