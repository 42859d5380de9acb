// Stands in for the managed wrapper of the native updater helper (TorteZoHelper.dll). The update server is the local
// catalogue folder named by OBROTRO_UPDATE_CATALOGUE: catalogue.json lists the updates
// ([{"Id":1,"Name":"…","Guid":"…","Version":"…","Description":"…","File":"…","RebootRequired":false}]) beside their
// files. A component is offered while its installed version (HKLM Software\Obrotro\AutoUpdate\Installed,
// value <Guid>) differs from the catalogue's; "installing" records that version. Results reach the caller's window as
// WM_COPYDATA, as the native helper sends them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using UpdaterServiceUtility.Models;

namespace UpdaterServiceUtility
{
    public static class NativeUpdaterHelper
    {
        public const int WM_COPYDATA = 0x004A;
        /// <summary>COPYDATASTRUCT.dwData of the download and install results; lpData is an UpdateProgress.</summary>
        public const int DownloadProgressData = 0x10;
        public const int InstallProgressData = 0x20;
        public const int RETURN_SUCCESS = 0;
        public const int RETURN_FAILURE = 1;
        public const string InstalledKey = @"Software\Obrotro\AutoUpdate\Installed";

        public static bool isCallFromSsp = false;

        [StructLayout(LayoutKind.Sequential)]
        public struct UpdateProgress
        {
            public int status;       // DOWNLOAD_STATUS / INSTALL_STATUS
            public int successMask;  // updater ids that succeeded
            public int rebootRequired;
        }

        public enum MessageFilterInfo : uint
        {
            None = 0,
            AlreadyAllowed = 1,
            AlreadyDisAllowed = 2,
            AllowedHigher = 3
        }

        public enum ChangeWindowMessageFilterExAction : uint
        {
            Reset = 0,
            Allow = 1,
            DisAllow = 2
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CHANGEFILTERSTRUCT
        {
            public uint size;
            public MessageFilterInfo info;
        }

        /// <summary>
        /// The native layout of one entry of the list of available updates (AVAILABLE_UPDATES of its callers).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct AvailableUpdate
        {
            public int iUpdaterId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string strInstallerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string strInstallerGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string strVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string strOldVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strShortDescription;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bIsInstallRequired;
        }

        private struct UpdaterCheckInfo
        {
            public int updaterCheckStatus;
            public int dwResult;
            public IntPtr hEvent;
        }

        private class CatalogueEntry
        {
            public int Id;
            public string Name;
            public string Guid;
            public string Version;
            public string Description;
            public string File;
            public bool RebootRequired;
        }

        private static readonly Dictionary<IntPtr, ManualResetEvent> events = new Dictionary<IntPtr, ManualResetEvent>();
        private static int lastEvent = 0;
        private static volatile bool checkCancelled;
        private static List<CatalogueEntry> lastCheck = new List<CatalogueEntry>();

        [DllImport("TorteZoHelper.dll", EntryPoint = "GetAutoUpdateState", CallingConvention = CallingConvention.StdCall)]
        private static extern AUTOUPDATE_STATE NativeGetAutoUpdateState(IntPtr policyInfo);

        [DllImport("TorteZoHelper.dll", EntryPoint = "ValidateSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ValidateSignature(string filePath);

        public static string CataloguePath
        {
            get { return Environment.GetEnvironmentVariable("OBROTRO_UPDATE_CATALOGUE"); }
        }

        public static string DownloadFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "ObrotroAutoUpdate", "Downloads"); }
        }

        public static void WriteUILog(string log)
        {
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), "Logs");
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "UIObrotroAutoUpdate.log"), DateTime.Now.ToString("s") + " W4W_UI_ ::: " + log + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        public static bool IsPreviousAdminInstall()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Install\ICA Client"))
            {
                return key?.GetValue("InstallFolder") != null;
            }
        }

        public static AUTOUPDATE_STATE GetAutoUpdateState(IntPtr policyInfo)
        {
            return NativeGetAutoUpdateState(policyInfo);
        }

        /// <summary>
        /// Checks the catalogue on a worker thread and sends the result to the window as WM_COPYDATA carrying an
        /// _UpdaterCheckInfo; the window answers through SetUpdaterCheckStatus and SetEvent.
        /// </summary>
        public static uint BootstrapUpdaterValidation(IntPtr handleToWindow)
        {
            checkCancelled = false;
            new Thread(() =>
            {
                int result = BootstrapUpdaterValidationImpl();
                int status = checkCancelled ? 2 : result == 0 ? 0 : 1;
                var info = new UpdaterCheckInfo { updaterCheckStatus = status };
                ManualResetEvent done = new ManualResetEvent(false);
                lock (events)
                {
                    info.hEvent = new IntPtr(++lastEvent);
                    events[info.hEvent] = done;
                }
                Send(handleToWindow, IntPtr.Zero, info);
                done.WaitOne();
                lock (events)
                {
                    events.Remove(info.hEvent);
                }
            }) { IsBackground = true }.Start();
            return 0;
        }

        /// <summary>
        /// Reads the catalogue and keeps its updates not installed yet: 0 when it could be read, else 1 (no update server).
        /// </summary>
        public static int BootstrapUpdaterValidationImpl()
        {
            try
            {
                string catalogue = Path.Combine(CataloguePath ?? string.Empty, "catalogue.json");
                var entries = File.Exists(catalogue) ? JsonConvert.DeserializeObject<List<CatalogueEntry>>(File.ReadAllText(catalogue)) : null;
                lastCheck = (entries ?? new List<CatalogueEntry>()).Where(e => InstalledVersion(e.Guid) != e.Version).ToList();
                WriteUILog("Update catalogue read: " + (entries != null) + ", entries: " + lastCheck.Count);
                return entries != null ? RETURN_SUCCESS : RETURN_FAILURE;
            }
            catch (Exception e)
            {
                WriteUILog("Update catalogue unreadable: " + e.Message);
                lastCheck = new List<CatalogueEntry>();
                return RETURN_FAILURE;
            }
        }

        public static int IsUpdateAvailable(ref int count, bool isCallFromSsp)
        {
            count = lastCheck.Count;
            return RETURN_SUCCESS;
        }

        /// <summary>
        /// Fills the caller's buffer with one AvailableUpdate per catalogue entry.
        /// </summary>
        public static int GetAvailableUpdates(ref IntPtr updates)
        {
            int size = Marshal.SizeOf(typeof(AvailableUpdate));
            for (int i = 0; i < lastCheck.Count; i++)
            {
                CatalogueEntry entry = lastCheck[i];
                string installed = InstalledVersion(entry.Guid);
                Marshal.StructureToPtr(new AvailableUpdate
                {
                    iUpdaterId = entry.Id,
                    strInstallerName = entry.Name,
                    strInstallerGuid = entry.Guid,
                    strVersion = entry.Version,
                    strOldVersion = installed,
                    strShortDescription = entry.Description,
                    bIsInstallRequired = installed != entry.Version
                }, updates + size * i, false);
            }
            return RETURN_SUCCESS;
        }

        /// <summary>
        /// Copies the files of the updates in the mask into the download folder and keeps those that are signed.
        /// </summary>
        public static int DownloadUpdate(int updaterMask, IntPtr handleToWindow)
        {
            Run(handleToWindow, DownloadProgressData, updaterMask, entry =>
            {
                string source = Path.Combine(CataloguePath ?? string.Empty, entry.File ?? string.Empty);
                string target = Path.Combine(DownloadFolder, Path.GetFileName(source));
                Directory.CreateDirectory(DownloadFolder);
                File.Copy(source, target, true);
                return ValidateSignature(target);
            }, 3, 6);
            return RETURN_SUCCESS;
        }

        /// <summary>
        /// Installs the downloaded updates in the mask: each signed download records its version as installed.
        /// </summary>
        public static int InstallUpdates(int updaterMask, IntPtr handleToWindow)
        {
            Run(handleToWindow, InstallProgressData, updaterMask, entry =>
            {
                string file = Path.Combine(DownloadFolder, Path.GetFileName(entry.File ?? string.Empty));
                if (!File.Exists(file) || !ValidateSignature(file))
                {
                    return false;
                }
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstalledKey))
                {
                    key.SetValue(entry.Guid, entry.Version);
                }
                return true;
            }, 2, 4);
            return RETURN_SUCCESS;
        }

        public static void InitiateUpdaterCheckCancellation()
        {
            checkCancelled = true;
        }

        public static void SetUpdaterCheckStatus(uint status)
        {
            WriteUILog("Updater check status: " + status);
        }

        public static bool SetEvent(IntPtr hEvent)
        {
            lock (events)
            {
                ManualResetEvent e;
                return events.TryGetValue(hEvent, out e) && e.Set();
            }
        }

        public static void SetUpdaterCheckTimeAsCurrentTime()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\AutoUpdate"))
            {
                key.SetValue("LastUpdateCheckTime", DateTime.Now.ToString("s"));
            }
        }

        public static void LockAutoUpdateTempFiles()
        {
        }

        /// <summary>
        /// The primary store (configUrl and id): 0 when there is one.
        /// </summary>
        public static int GetPrimaryStorefrontInfo(StringBuilder storeUrl, int urlLength, StringBuilder accountId, int accountIdLength)
        {
            using (RegistryKey key = OpenPrimarySite(out string site))
            {
                if (key == null)
                {
                    return RETURN_FAILURE;
                }
                storeUrl.Append(key.GetValue("configUrl") as string);
                accountId.Append(site);
                return RETURN_SUCCESS;
            }
        }

        /// <summary>
        /// The primary store's key under HKCU Software\Obrotro\Dazzle\Sites: the store the client records as its account
        /// (CurrentAccount) when it names a store, else the first store, as the client loads them.
        /// </summary>
        private static RegistryKey OpenPrimarySite(out string site)
        {
            using (RegistryKey dazzle = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle"))
            {
                string[] sites = dazzle?.OpenSubKey("Sites")?.GetSubKeyNames() ?? new string[0];
                site = dazzle?.GetValue("CurrentAccount") as string;
                site = sites.Contains(site, StringComparer.OrdinalIgnoreCase) ? site : sites.FirstOrDefault();
                return site == null ? null : dazzle.OpenSubKey(@"Sites\" + site);
            }
        }

        /// <summary>
        /// The apps open in sessions, ';'-separated: those the session-engine stand-in runs, recorded as
        /// "&lt;application&gt;.session" in the folder named by DAZZLE_SESSION_ENGINE_DIR.
        /// </summary>
        public static string GetActiveAppList()
        {
            return string.Join(";", Dazzle.LaunchUtils.CCM.Sessions().Select(Path.GetFileNameWithoutExtension));
        }

        /// <summary>
        /// Whether the primary store publishes an auto-update policy: its value AutoUpdatePolicy beside configUrl.
        /// </summary>
        public static bool IsStorefrontPolicyPublished()
        {
            using (RegistryKey key = OpenPrimarySite(out _))
            {
                return !string.IsNullOrEmpty(key?.GetValue("AutoUpdatePolicy") as string);
            }
        }

        /// <summary>
        /// Compares the installed version of the first catalogue entry with the catalogue's: -1, 0 or 1.
        /// </summary>
        public static int CompareSelectedChannelVersion(StringBuilder installedVersion, int installedLength, StringBuilder toBeInstalledVersion, int toBeInstalledLength)
        {
            CatalogueEntry entry = lastCheck.FirstOrDefault();
            Version installed, available;
            installedVersion.Append(entry == null ? string.Empty : InstalledVersion(entry.Guid));
            toBeInstalledVersion.Append(entry?.Version);
            if (!Version.TryParse(installedVersion.ToString(), out installed) || !Version.TryParse(toBeInstalledVersion.ToString(), out available))
            {
                return -1;
            }
            return installed.CompareTo(available);
        }

        public static IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, IntPtr lParam)
        {
            return WinApi.SendMessage(hWnd, (int)msg, wParam, lParam);
        }

        /// <summary>
        /// This returns true without changing the window's message filter and leaves filter.info as
        /// passed, unlike the Win32 ChangeWindowMessageFilterEx, which modifies the filter and
        /// reports the prior state in info.
        /// </summary>
        public static bool ChangeWindowMessageFilterEx(IntPtr hWnd, int msg, ChangeWindowMessageFilterExAction action, ref CHANGEFILTERSTRUCT filter)
        {
            return true;
        }

        private static string InstalledVersion(string guid)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstalledKey))
            {
                return key?.GetValue(guid ?? string.Empty) as string ?? string.Empty;
            }
        }

        private static void Run(IntPtr window, int progressData, int mask, Func<CatalogueEntry, bool> step, int doneStatus, int failedStatus)
        {
            List<CatalogueEntry> entries = lastCheck.Where(e => (e.Id & mask) != 0).ToList();
            new Thread(() =>
            {
                var progress = new UpdateProgress();
                foreach (CatalogueEntry entry in entries)
                {
                    bool ok;
                    try
                    {
                        ok = step(entry);
                    }
                    catch (Exception e)
                    {
                        WriteUILog("Update step failed for " + entry.Name + ": " + e.Message);
                        ok = false;
                    }
                    if (ok)
                    {
                        progress.successMask |= entry.Id;
                        progress.rebootRequired |= entry.RebootRequired ? 1 : 0;
                    }
                }
                progress.status = entries.Count > 0 && entries.All(e => (e.Id & progress.successMask) != 0) ? doneStatus : failedStatus;
                Send(window, new IntPtr(progressData), progress);
            }) { IsBackground = true }.Start();
        }

        private static void Send<T>(IntPtr window, IntPtr data, T payload) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            IntPtr copyData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinApi.COPYDATASTRUCT)));
            try
            {
                Marshal.StructureToPtr(payload, buffer, false);
                Marshal.StructureToPtr(new WinApi.COPYDATASTRUCT { dwData = data, cbData = size, lpData = buffer }, copyData, false);
                WinApi.SendMessage(window, WM_COPYDATA, 0, copyData);
            }
            finally
            {
                Marshal.FreeHGlobal(copyData);
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
