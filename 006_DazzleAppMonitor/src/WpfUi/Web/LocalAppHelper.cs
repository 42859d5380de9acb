using Dazzle.Logger;
using Dazzle.BaseClassLibrary.IO;
using IWshRuntimeLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using File = System.IO.File;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    public class LocalAppHelper
    {
        private const string LinkFilePattern = @"*.lnk";
        private const string MscFileExtension = ".msc";
        private const string MscIconXPath = "MMC_ConsoleFile/VisualAttributes/Icon";
        private const string MscIconFileAttribute = "File";
        private const string MscIconIndexAttribute = "Index";
        private const string ProgramW6432 = "ProgramW6432";
        private const int DefaultIconIndex = 11;
        protected readonly IScriptHostRegistryConfig scriptHostRegistryConfig;

        [DllImport("Shell32.dll")]
        public static extern int SHDefExtractIcon(string iconFile, int iconIndex, uint flags, out IntPtr hiconLarge, IntPtr hiconSmall, uint iconSize);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Executables installed with the OS outside the Windows folder, whose signatures are checked in the system catalog.
        /// </summary>
        private readonly string[] OsInstalledApps = new[]
        {
            @"Windows NT\Accessories\wordpad.exe",
            @"Windows Media Player\wmplayer.exe",
            @"Common Files\Microsoft Shared\Ink\mip.exe"
        };

        private static readonly string DefaultIconPath = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\System32\IMAGERES.dll");
        private readonly string[] IncludedFileNamePatterns = new[]
        {
            @"*.exe",
            @"*.cpl",
            @"*.msc"
        };
        private readonly string[] ExcludedFileNamePatterns = new[]
        {
            @"SelfService.exe",
            @"SelfServicePlugin.exe",
            @"msiexec.exe",
            @"unins*.exe",
        };

        private static readonly string SysnativePath = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Sysnative");
        private static readonly string WhitelistProgramsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
        ) + @"\Obrotro\Whitelist Programs";
        /// <summary>
        /// This static field is set when the type is first used, and it reads DefaultIconPath.
        /// Static fields start in the order they are written, so DefaultIconPath must stay declared
        /// above this line or the path will still be null here.
        /// </summary>
        public static readonly string DefaultIconString = GetDefaultIconString();
        private static readonly ManagementScope Scope = new ManagementScope(@"\\.\ROOT\cimv2");

        public LocalAppHelper(IScriptHostRegistryConfig scriptHostRegistryConfig)
        {
            this.scriptHostRegistryConfig = scriptHostRegistryConfig;
        }

        public List<LocalApp> GetLocalAppList()
        {
            var localAppList = new ConcurrentBag<LocalApp>();
            // Discover local apps only if end users are allowed to add local apps. Otherwise discover the whitelist programs.
            var searchFolders = scriptHostRegistryConfig.IsEnableUserManageLocalApps() ?
                new[]
                {
                    GetFilesFromPath(WhitelistProgramsFolder),
                    GetFilesFromSpecialFolder(Environment.SpecialFolder.StartMenu),
                    GetFilesFromSpecialFolder(Environment.SpecialFolder.DesktopDirectory),
                    GetFilesFromSpecialFolder(Environment.SpecialFolder.CommonStartMenu),
                    GetFilesFromSpecialFolder(Environment.SpecialFolder.CommonDesktopDirectory),
                }
                :
                new[]
                {
                    GetFilesFromPath(WhitelistProgramsFolder),
                };
            var shell = new WshShell();
            var includedFileNamePatternList = GetIncludedFileNamePatternList();
            var excludedFileNamePatternList = GetExcludedFileNamePatternList();

            // Shortcuts are read in parallel, so results go into the ConcurrentBag. Any failure
            // for one shortcut is caught inside the body so the rest still run.
            Parallel.ForEach(source: searchFolders.SelectMany(x => x).ToList(), body: shortcut =>
            {
                string targetPath = string.Empty;
                string arguments = string.Empty;
                string iconString = String.Empty;
                Tracer.Web.Trace($"{Task.CurrentId} Discovering local app {shortcut.FullName}");
                try
                {
                    var shortcutScript = (IWshShortcut)shell.CreateShortcut(shortcut.FullName);
                    targetPath = GetValidTargetPath(shortcutScript.TargetPath);
                    // worse the targetPath could be empty: get it from wmi
                    if (!File.Exists(targetPath))
                    {
                        var wmiTargetPath = GetTargetPathByWMI(shortcut.FullName);
                        if (!string.IsNullOrWhiteSpace(wmiTargetPath))
                        {
                            targetPath = wmiTargetPath;
                        }
                    }
                    arguments = shortcutScript.Arguments;
                    // Check included and excluded file names, filter out the valid apps
                    if (!IsValidApp(targetPath, includedFileNamePatternList, excludedFileNamePatternList))
                    {
                        return;
                    }
                    // Get the icon of this app.
                    try
                    {
                        var (iconPath, iconIndex) = GetIconPathAndIndex(shortcutScript.IconLocation, targetPath);
                        Tracer.Web.Trace($"{Task.CurrentId} Getting icon from {iconPath}, {iconIndex}");
                        iconString = GetIconStringFromPath(iconPath, iconIndex);
                    }
                    catch (Exception e)
                    {
                        Tracer.Web.Error($"{Task.CurrentId} Failed to get icon from {targetPath}, will use default icon. Error {e.Message}");
                        iconString = DefaultIconString;
                    }
                }
                catch (Exception e)
                {
                    Tracer.Web.Error($"{Task.CurrentId} Failed to get local app {shortcut.FullName} with error {e.Message}");
                    return;
                }
                var app = new LocalApp
                {
                    TargetPath = targetPath,
                    ShortcutPath = shortcut.FullName,
                    Arguments = arguments,
                    Icon = iconString,
                    Name = Path.GetFileNameWithoutExtension(shortcut.Name)
                };
                Tracer.Web.Trace($"{Task.CurrentId} A valid local app is discovered: {app.ShortcutPath} ({app.TargetPath} {app.Arguments})");
                localAppList.Add(app);
            });
            // Shortcuts from the whitelist programs folder are sorted to the front so that
            // Distinct, which keeps the first of each equal group, keeps the whitelist entry over
            // a duplicate found in the start menu or on the desktop. This also gives a stable
            // result, because the ConcurrentBag filled in parallel has no defined order.
            return localAppList
                .OrderByDescending(app => app.ShortcutPath.StartsWith(WhitelistProgramsFolder))
                .Distinct(new LocalAppComparer())
                .ToList();
        }

        private FileInfo[] GetFilesFromSpecialFolder(Environment.SpecialFolder specialFolder)
        {
            var searchPath = Environment.GetFolderPath(specialFolder);
            return GetFilesFromPath(searchPath);
        }

        private FileInfo[] GetFilesFromPath(string path)
        {
            if (!Directory.Exists(path))
            {
                // A missing folder gives an empty array, so one absent location does not stop
                // discovery.
                return new FileInfo[0];
            }
            Tracer.Web.Trace($"Discovery path: {path}");
            var di = new DirectoryInfo(path);
            // The search is recursive, so shortcuts in start menu subfolders are included.
            return di.GetFiles(LinkFilePattern, SearchOption.AllDirectories);
        }

        /// <summary>
        /// App whose file name matches one pattern in this list will be counted as a valid app to be used.
        /// This list is the registry setting LocalAppDiscoveryIncludedFileNamePatterns, or
        /// the default included file name list IncludedFileNamePatterns if that setting is missing.
        /// </summary>
        /// <returns>List of included file name patterns.</returns>
        private IEnumerable<WildcardPattern> GetIncludedFileNamePatternList()
        {
            // A registry list, when present, replaces the default included patterns completely.
            var includedPatterns = scriptHostRegistryConfig.GetLocalAppDiscoveryIncludedFileNamePatterns() ?? IncludedFileNamePatterns;
            Tracer.Web.Trace($"Included file name patterns: {string.Join(";", includedPatterns)}");
            // Blank entries are skipped. If no pattern is left, All over an empty list is true, so
            // every app is rejected.
            return from p in includedPatterns where !string.IsNullOrWhiteSpace(p) select new WildcardPattern(p, WildcardOptions.IgnoreCase);
        }

        /// <summary>
        /// App whose file name matches one pattern in this list will be excluded and not counted as a valid app to be used.
        /// This list includes the default excluded file name list ExcludedFileNamePatterns and
        /// the registry setting LocalAppDiscoveryExcludedFileNamePatterns.
        /// </summary>
        /// <returns>List of excluded file name patterns.</returns>
        private IEnumerable<WildcardPattern> GetExcludedFileNamePatternList()
        {
            var includedPatterns = scriptHostRegistryConfig.GetLocalAppDiscoveryExcludedFileNamePatterns() ?? new string[] { };
            Tracer.Web.Trace($"Excluded file name patterns: {string.Join(";", includedPatterns)}");
            // The registry list is added to the built-in exclusions, so the default exclusions
            // always apply. Union also removes duplicate entries.
            return from p in includedPatterns.Union(ExcludedFileNamePatterns) where !string.IsNullOrWhiteSpace(p) select new WildcardPattern(p, WildcardOptions.IgnoreCase);
        }

        /// <summary>
        /// An app is valid if: 1) the target path of its shortcut exists,
        /// 2) the file name is correct, including matching included patterns and not matching excluded patterns.
        /// 3) its file has an authentication signature.
        /// </summary>
        /// <param name="targetPath"> This argument should be a nornmalized path by GetValidTargetPath(). </param>
        /// <param name="includedFileNamePatternList"> A file name which matches an element of this list will be considered as a valid app. </param>
        /// <param name="excludedFileNamePatternList"> A file name which matches an element of this list will not considered as a valid app. </param>
        /// <returns>If this app is a valid app.</returns>
        private bool IsValidApp(string targetPath, IEnumerable<WildcardPattern> includedFileNamePatternList, IEnumerable<WildcardPattern> excludedFileNamePatternList)
        {
            // Target path not existing, return false.
            if (!File.Exists(targetPath))
            {
                Tracer.Web.Trace($"{Task.CurrentId} Invalid app. Its target path {targetPath} does not exist");
                return false;
            }
            var targetFileName = new FileInfo(targetPath).Name;
            // If no included pattern matches the name, then this app is invalid.
            if (includedFileNamePatternList.All(pattern => !pattern.IsMatch(targetFileName)))
            {
                Tracer.Web.Trace($"{Task.CurrentId} Invalid app. Its target path {targetFileName} does not match the included file name patterns");
                return false;
            }
            // If one excluded pattern matches the name, then this app is invalid.
            if (excludedFileNamePatternList.Any(pattern => pattern.IsMatch(targetFileName)))
            {
                Tracer.Web.Trace($"{Task.CurrentId} Invalid app. Its target path {targetFileName} matches the excluded file name patterns");
                return false;
            }
            // If the file is not signed, then this app is invalid.
            if (!VerifyAuthenticodeSignature(targetPath))
            {
                Tracer.Web.Trace("Invalid app. Its target path " + targetFileName + " does not have the authenticode signature");
                return false;
            }
            return true;
        }

        private bool VerifyAuthenticodeSignature(string filePath)
        {
            // OS files carry no embedded signature, so they are checked against the system
            // catalog. Everything else must be signed on its own.
            if (IsOsInstalledApp(filePath))
            {
                return Dazzle.BaseClassLibrary.IO.SignatureVerifier.WinTrust.VerifyCatalogSignature(filePath);
            }
            else
            {
                return Dazzle.BaseClassLibrary.IO.SignatureVerifier.WinTrust.VerifyEmbeddedSignature(filePath);
            }
        }

        private bool IsOsInstalledApp(string filePath)
        {
            // GetFullPath gives the Windows folder the same form that GetValidTargetPath gives
            // target paths, so the prefix test compares like with like.
            var windowsPath = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            return filePath.StartsWith(windowsPath, StringComparison.OrdinalIgnoreCase)
                   || OsInstalledApps.Any(o => filePath.EndsWith(o));
        }

        /// <summary>
        /// Get the file and index of the icon of an app from the icon location of its shortcut.
        /// </summary>
        /// <param name="iconLocation"> The icon location of the shortcut, as "path,index". </param>
        /// <param name="targetPath"> The path of the app, used when the icon location has no usable file. </param>
        /// <returns>The path of the file holding the icon and the index of the icon in it.</returns>
        private (string, int) GetIconPathAndIndex(string iconLocation, string targetPath)
        {
            // The icon location comes as "path,index". For example, "%SystemRoot%\a.dll,3" gives
            // the expanded path with index 3. With no comma the index stays 0.
            var split = iconLocation.Trim().Split(',');
            var path = string.IsNullOrWhiteSpace(split[0]) ? targetPath : GetValidTargetPath(split[0]);
            var index = 0;
            // When the icon file is missing, the target is used with index 0, and any index given
            // is ignored because it belonged to the other file.
            if (!File.Exists(path))
            {
                // The file could not found, use the target path to extract icon.
                path = targetPath;
            }
            else if (split.Length > 1)
            {
                // Icon index will be 0 as default if failed to parse index.
                int.TryParse(split[1], out index);
            }
            // .msc file does not have icon so we need to extract it from the msc xml.
            if (path.EndsWith(MscFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // An .msc file is XML, and its icon is named by the File and Index attributes of
                // the Icon node. If this fails, the .msc path and index found so far are kept.
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(path);
                    var iconNode = doc.SelectSingleNode(MscIconXPath);
                    if (iconNode != null && iconNode.Attributes != null && iconNode.Attributes.Count > 0)
                    {
                        var iconPath = iconNode.Attributes[MscIconFileAttribute]?.Value;
                        var iconIndex = iconNode.Attributes[MscIconIndexAttribute]?.Value;
                        path = GetValidTargetPath(iconPath);
                        int.TryParse(iconIndex, out index);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Web.Error($"{Task.CurrentId} Failed to get icon path from {path} with error {e.Message}");
                }
            }
            return (path, index);
        }

        private static string GetDefaultIconString()
        {
            return GetIconStringFromPath(DefaultIconPath, DefaultIconIndex, 48);
        }

        /// <summary>
        /// Extract the icon at the given index from the given file, and return it in the given size as
        /// a PNG image wrapped by base64.
        /// </summary>
        /// <param name="path">The path which is used to find the icon resource.</param>
        /// <param name="index">The index of the icon in the file.</param>
        /// <param name="iconSize">The size of the icon in pixels.</param>
        /// <returns>The png image from the given file path as base64.</returns>

        private static string GetIconStringFromPath(string path, int index = 0, uint iconSize = 48)
        {
            IntPtr iconHandle;
            // The result of the call is not checked. A bad path or index surfaces as an exception
            // from Icon.FromHandle or ToBitmap, and callers catch it and use the default icon.
            SHDefExtractIcon(path, index, 0, out iconHandle, IntPtr.Zero, iconSize);
            var icon = Icon.FromHandle(iconHandle);
            using (var memoryStream = new MemoryStream())
            {
                icon.ToBitmap().Save(memoryStream, ImageFormat.Png);
                // The handle is destroyed only after ToBitmap has copied the image, because the
                // Icon made by FromHandle does not own the handle.
                DestroyIcon(iconHandle);
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Check if a path is valid for the current OS and process. Returns the validated path.
        /// </summary>
        /// <param name="targetPath"> The path of the app we are checking. </param>
        /// <returns>This function returns targetPath if this path does not need to adjust due to OS/process differences.
        /// it returns the adjusted path if this path will cause an error due to OS/process differences.</returns>
        private static string GetValidTargetPath(string targetPath)
        {
            var validPath = Environment.ExpandEnvironmentVariables(targetPath);
            // The change applies only to a 32-bit process on a 64-bit OS. In every other case the
            // expanded path is returned as is, and that includes an empty or whitespace result.
            if (!string.IsNullOrWhiteSpace(validPath) && Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                // guaranteeing the path is a full path for the path simplification in .net framework
                validPath = Path.GetFullPath(validPath);
                var system32Path = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.System));
                var programFilesPath = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
                // if the given local app is under system32, it should be Sysnative. so the script changes the value to access 64bit system32
                if (validPath.StartsWith(system32Path, StringComparison.OrdinalIgnoreCase))
                {
                    // A 32-bit process on a 64-bit OS is redirected from System32 to SysWOW64, so
                    // files that exist only in the 64-bit System32 would look missing. Sysnative
                    // reaches the real System32 from such a process. For example,
                    // C:\Windows\System32\mmc.exe becomes C:\Windows\Sysnative\mmc.exe.
                    validPath = Environment.ExpandEnvironmentVariables(SysnativePath) + validPath.Substring(system32Path.Length);
                    Tracer.Web.Trace($"targetPath {targetPath} is transformed to: " + validPath);
                }
                else if (!File.Exists(validPath) && validPath.StartsWith(programFilesPath, StringComparison.OrdinalIgnoreCase))
                {
                    var programFiles64 = Environment.GetEnvironmentVariable(ProgramW6432);
                    if (!string.IsNullOrWhiteSpace(programFiles64))
                    {
                        // This step runs only when the file is not found under Program Files
                        // (x86), so a real 32-bit install keeps its path. For example, C:\Program
                        // Files (x86)\App\a.exe becomes C:\Program Files\App\a.exe when
                        // ProgramW6432 is C:\Program Files.
                        validPath = Path.GetFullPath(programFiles64) + validPath.Substring(programFilesPath.Length);
                        Tracer.Web.Trace($"targetPath {targetPath} is transformed to: " + validPath);
                    }
                }
            }
            return validPath;
        }


        /// <summary>
        /// get  Target Path by WMI, when the path of a lnk file has some characters have been trans code,
        /// unlike Unicode characters. it will cause Retrieve the Target Path fail
        /// </summary>
        /// <param name="lnkPath">path of .lnk file</param>
        /// <returns></returns>
        private static string GetTargetPathByWMI(string lnkPath)
        {
            var targetPath = String.Empty;
            try
            {
                // Backslashes must be doubled inside a WQL string literal. For example, C:\a.lnk
                // becomes C:\\a.lnk.
                var path = lnkPath.Replace(@"\", @"\\");
                var query = new ObjectQuery("SELECT * FROM Win32_ShortcutFile Where Name=\"" + path + "\"");
                using (var searcher = new ManagementObjectSearcher(Scope, query))
                {
                    // When no match is found, FirstOrDefault gives null. The indexer below then
                    // throws, which is caught, and an empty string is returned.
                    using (var queryResults = searcher.Get().Cast<ManagementObject>().FirstOrDefault())
                    {
                        targetPath = queryResults["Target"].ToString();
                        Tracer.Web.Trace($"{Task.CurrentId} GetTargetPathByWMI {targetPath} from {lnkPath}");
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Web.Error(e, $"{Task.CurrentId} GetTargetPathByWMI {lnkPath}");
            }
            return targetPath;
        }

        public List<LocalApp> GetLocalAppWhitelist()
        {
            // First: get the JSON format JSON from registry,
            var localAppList = new List<LocalApp>();
            var localAppWhitelistString = scriptHostRegistryConfig.GetLocalAppWhitelist();
            Tracer.Web.Trace($"Get local app whitelist: {localAppWhitelistString}");
            List<WhitelistApp> whitelistAppList = null;
            try
            {
                var settings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
                whitelistAppList = (List<WhitelistApp>)JsonConvert.DeserializeObject(localAppWhitelistString, typeof(List<WhitelistApp>), settings);
            }
            catch (Exception e)
            {
                Tracer.Web.Error("Exception in parsing localAppWhitelistString " + localAppWhitelistString + ", exception: " + e.Message);
            }
            // Clean up the previously generated whitelist app shortcuts.
            if (Directory.Exists(WhitelistProgramsFolder))
            {
                Tracer.Web.Trace($"Removing old whitelist apps under {WhitelistProgramsFolder}");
                foreach (var file in new DirectoryInfo(WhitelistProgramsFolder).EnumerateFiles())
                {
                    file.Delete();
                }
            }
            // The list is null when the JSON could not be parsed and also when the setting holds
            // no JSON.
            if (whitelistAppList == null || whitelistAppList.Count == 0)
            {
                return localAppList;
            }
            var targetPath = string.Empty;
            var iconString = string.Empty;
            // Second: discover the whitelist apps from registry
            foreach (var whitelistApp in whitelistAppList)
            {
                LocalApp localApp;
                try
                {
                    Tracer.Web.Trace($"Discovering whitelist app: {whitelistApp.Path}");
                    targetPath = GetValidTargetPath(whitelistApp.Path);
                    // Verify if this whitelist app is actually installed.
                    if (!File.Exists(targetPath))
                    {
                        Tracer.Web.Trace($"App is not installed: {targetPath}");
                        continue;
                    }
                    // Get the icon of this whitelist app.
                    try
                    {
                        iconString = GetIconStringFromPath(targetPath);
                    }
                    catch (Exception e)
                    {
                        Tracer.Web.Error("Failed to get icon from " + targetPath + ", will use default icon. Error " + e.Message);
                        iconString = DefaultIconString;
                    }
                }
                catch (Exception e)
                {
                    Tracer.Web.Error(e, "Failed to get whitelist app " + whitelistApp.Path);
                    continue;
                }
                localApp = new LocalApp
                {
                    TargetPath = targetPath,
                    ShortcutPath = Path.Combine(WhitelistProgramsFolder, $"{whitelistApp.Name}.lnk"),
                    Arguments = whitelistApp.Arguments,
                    Icon = iconString,
                    Name = whitelistApp.Name,
                };
                Tracer.Web.Trace($"A valid whitelist app is discovered: {whitelistApp.Name} {whitelistApp.Path} ({whitelistApp.Arguments})");
                localAppList.Add(localApp);
            }
            // The folder is created only when the list is not empty, and it is created before any
            // shortcut is saved into it.
            if (!Directory.Exists(WhitelistProgramsFolder))
            {
                // Create the folder where the shortcuts of the whitelist apps are stored.
                Directory.CreateDirectory(WhitelistProgramsFolder);
            }
            // Third: Create a shortcut for each of them and store it in the whitelist programs folder.
            var shell = new WshShell();
            foreach (var whitelistApp in localAppList)
            {
                try
                {
                    var shortcut = (IWshShortcut)shell.CreateShortcut(whitelistApp.ShortcutPath);
                    shortcut.TargetPath = whitelistApp.TargetPath;
                    shortcut.Arguments = whitelistApp.Arguments;
                    // With no index given, the first icon of the target file is used, which
                    // matches what GetIconStringFromPath extracted above.
                    shortcut.IconLocation = whitelistApp.TargetPath;
                    shortcut.Save();
                    Tracer.Web.Trace($"Created whitelist app {whitelistApp.ShortcutPath}");
                }
                catch (Exception e)
                {
                    // If one shortcut fails to save, it is logged and the app is still returned in
                    // the list.
                    Tracer.Web.Trace($"Exception in creating whitelist app {whitelistApp.ShortcutPath}, exception {e.Message}");
                }
            }
            return localAppList;
        }
    }
}
