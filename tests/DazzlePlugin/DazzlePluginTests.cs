using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Dazzle;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Logger;
using DazzlePlugin;
using Microsoft.Win32;
using UpdaterServiceUtility;
using Xunit;

namespace Tests.DazzlePlugin
{
    /// <summary>
    /// The plug-in's hidden window, driven as the receiver tray drives it: window messages sent to the window the
    /// tray registered. The app picker is a script that records its arguments.
    /// </summary>
    [Collection("Plugin")]
    public class DazzlePluginTests : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "plugin-" + Guid.NewGuid().ToString("N"));
        private readonly string picked;
        private readonly string picker = Config.AppPickerProg;

        public DazzlePluginTests()
        {
            Directory.CreateDirectory(folder);
            picked = Path.Combine(folder, "args.txt");
            Config.AppPickerProg = Path.Combine(folder, "SelfService.exe");
            File.WriteAllText(Config.AppPickerProg, "#!/bin/sh\necho \"$*\" >> '" + picked + "'\n");
            Process.Start("chmod", "+x " + Config.AppPickerProg).WaitForExit();
            Config.LaunchSelfServiceOnStartup = true;
        }

        public void Dispose()
        {
            Config.LaunchSelfServiceOnStartup = false;
            Config.AppPickerProg = picker;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The picker's argument lines, sorted, once it was started count times (or after tries tenths of a second).
        /// </summary>
        private string[] Picked(int count, int tries = 100)
        {
            string[] lines = new string[0];
            for (int i = 0; i < tries && lines.Length < count; i++)
            {
                Thread.Sleep(100);
                lines = File.Exists(picked) ? File.ReadAllLines(picked) : new string[0];
            }
            return lines.OrderBy(l => l).ToArray();
        }

        private static void Tray(params int[] messageAndLParams)
        {
            for (int i = 0; i < messageAndLParams.Length; i += 2)
            {
                WinApi.SendMessage(AppReceiver.RegisteredWindow, messageAndLParams[i], 0, new IntPtr(messageAndLParams[i + 1]));
            }
        }

        private static void Pump(Func<bool> until)
        {
            for (int i = 0; i < 200 && !until(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// J014-01: a second start exits while the single-instance mutex is held; started as the system account
        /// (root under Mono), Main returns before tracing starts.
        /// </summary>
        [Fact]
        public void MainKeepsToOneInstanceAndRefusesTheSystemAccount()
        {
            MethodInfo main = typeof(ARForm).Assembly.GetType("Dazzle.DazzlePlugin.Program").GetMethod("Main", Any);
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var owner = new Thread(() =>
            {
                using (var mutex = new Mutex(false, "ObrotroSelfServicePluginStartupMutex"))
                {
                    mutex.WaitOne();
                    held.Set();
                    release.Wait();
                    mutex.ReleaseMutex();
                }
            });
            owner.Start();
            held.Wait();
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            main.Invoke(null, new object[] { new string[0] });
            Trace.Listeners.Remove(listener);
            release.Set();
            owner.Join();
            Assert.Contains("Self Service Plugin already running - exiting", trace.ToString());

            if (WindowsIdentity.GetCurrent().IsSystem)
            {
                main.Invoke(null, new object[] { new string[0] });
                Assert.NotEqual("SelfServicePlugin", TraceModule.AppName);
            }
        }

        /// <summary>
        /// J014-02: the hidden window registers with the receiver tray.
        /// </summary>
        [Fact]
        public void WindowRegistersWithTheTray()
        {
            using (var form = new ARForm(false))
            {
                Assert.Equal(form.Handle, AppReceiver.RegisteredWindow);
            }
        }

        /// <summary>
        /// J014-03: the tray's menu items start the picker with their switches; Exit also leaves the tray and closes.
        /// </summary>
        [Fact]
        public void MenuItemsStartThePicker()
        {
            var form = new ARForm(false);
            Tray(1125, 100, 1125, 102, 1125, 106, 1125, 107, 1125, 103);
            Assert.Equal(new[] { "-configureStores", "-deletePasswords", "-exit", "-ipoll", "-showMyApps" }, Picked(5));
            Assert.Equal(IntPtr.Zero, AppReceiver.RegisteredWindow);
            Assert.True(form.IsDisposed);
        }

        /// <summary>
        /// J014-04: a restarted tray gets the window registered again; the config-update and cancel-launch messages
        /// start nothing; the tray's ExitApp leaves the tray and closes. (Receiver exited, 1127, ends the process.)
        /// </summary>
        [Fact]
        public void TrayLifeCycle()
        {
            var form = new ARForm(false);
            AppReceiver.UnRegisterAppMonitor();
            WinApi.SendMessage(form.Handle, 1128, 0, IntPtr.Zero);
            Assert.Equal(form.Handle, AppReceiver.RegisteredWindow);
            Tray(1124, 0, 1130, 0, 1131, 7, 1129, 0);
            Assert.Empty(Picked(1, 10));
            Assert.Equal(IntPtr.Zero, AppReceiver.RegisteredWindow);
            Assert.True(form.IsDisposed);
        }

        /// <summary>
        /// J014-05: the tray's logon, logoff, network logoff and disconnect notices start the picker with their switches.
        /// </summary>
        [Fact]
        public void SessionNoticesStartThePicker()
        {
            using (new ARForm(false))
            {
                Tray(1133, 0, 1134, 0, 1135, 0, 1136, 0);
                Assert.Equal(new[] { "-disconnectapps", "-logoff", "-logon", "-networkLogoff" }, Picked(4));
            }
        }

        /// <summary>
        /// J014-06: with silent cloud sign-in, the first other message starts the picker with -logon, once.
        /// </summary>
        [Fact]
        public void SilentSignInStartsThePickerOnce()
        {
            using (new ARForm(false))
            {
                typeof(ARForm).GetProperty("IsLaunched", Any).SetValue(null, false);
                Config.EnableSilentAuthForCloudStore = true;
                Config.SelfServiceMode = false;
                Tray(1132, 0, 1132, 0);
                Config.EnableSilentAuthForCloudStore = false;
                Config.SelfServiceMode = true;
                Assert.Equal(new[] { "-logon" }, Picked(2, 15));
            }
        }

        /// <summary>
        /// J014-07: the first poll comes after a random delay between the two initial bounds, then every refresh interval.
        /// </summary>
        [Fact]
        public void PeriodicPollStartsThePicker()
        {
            Config.InitialRefreshIntervalMin = TimeSpan.FromMilliseconds(100);
            Config.InitialRefreshIntervalMax = TimeSpan.FromMilliseconds(200);
            using (var form = new ARForm(false))
            {
                form.Show();
                Pump(() => File.Exists(picked));
                Config.InitialRefreshIntervalMin = TimeSpan.FromMinutes(2);
                Config.InitialRefreshIntervalMax = TimeSpan.FromMinutes(30);
                Assert.Equal(new[] { "-periodicpoll" }, Picked(1));
                var timer = (System.Windows.Forms.Timer)typeof(ARForm).GetField("RefreshTimer", Any).GetValue(form);
                Assert.Equal((int)Config.RefreshInterval.TotalMilliseconds, timer.Interval);
            }
        }

        /// <summary>
        /// J014-08: with pre-launch on, the pre-launch timer starts the picker with -preLaunch.
        /// </summary>
        [Fact]
        public void PreLaunchTickStartsThePicker()
        {
            FieldInfo enabled = typeof(Config).GetField("EnablePrelaunch", Any);
            enabled.SetValue(null, true);
            using (var form = new ARForm(false))
            {
                form.Show();
                string[] started = Picked(1);
                enabled.SetValue(null, null);
                Assert.Equal(new[] { "-preLaunch" }, started);
            }
        }

        /// <summary>
        /// J014-09: lock disconnects (when disconnect-on-lock is set), unlock and resume reconnect.
        /// </summary>
        [Fact]
        public void LockUnlockAndResumeStartThePicker()
        {
            Config.LiveInDesktopDisconnectOnLock = true;
            SessionSwitch(SessionSwitchReason.SessionLock);
            SessionSwitch(SessionSwitchReason.SessionUnlock);
            Config.LiveInDesktopDisconnectOnLock = false;
            typeof(ARForm).GetMethod("OnPowerModeChanged", Any).Invoke(null, new object[] { null, new PowerModeChangedEventArgs(PowerModes.Resume) });
            Assert.Equal(new[] { "-disconnectapps", "-reconnectappsatstartup", "-reconnectappsatstartup" }, Picked(3));
        }

        /// <summary>
        /// Without disconnect-on-lock, unlock reconnects only when workspace control asks for it on Windows unlock.
        /// </summary>
        [Theory]
        [InlineData(WhenToReconnectEnum.WhenToReconnectOnWinUnlock, 1)]
        [InlineData(WhenToReconnectEnum.WhenToReconnectOnLogin, 0)]
        public void UnlockReconnectsByTheWorkspaceControlMode(WhenToReconnectEnum mode, int started)
        {
            Config.WorkspaceControlReconnectMode = mode;
            SessionSwitch(SessionSwitchReason.SessionUnlock);
            Config.WorkspaceControlReconnectMode = WhenToReconnectEnum.Default;
            Assert.Equal(started, Picked(1, started == 0 ? 10 : 100).Length);
        }

        private static void SessionSwitch(SessionSwitchReason reason)
        {
            typeof(ARForm).GetMethod("OnSessionSwitch", Any).Invoke(null, new object[] { null, new SessionSwitchEventArgs(reason) });
        }

        /// <summary>
        /// J014-10: at start the picker opens; under SuppressOpenOnNoApps, a first run with no store configured at
        /// install starts it with -exit instead.
        /// </summary>
        [Fact]
        public void StartOpensThePickerOrExitsItOnFirstRun()
        {
            Config.LaunchSelfServiceOnStartup = false;
            Config.SuppressOpenOnNoApps = false;
            using (var form = new ARForm(false))
            {
                form.Show();
            }
            Config.SuppressOpenOnNoApps = true;
            new DazzleUsageRecord(new Dazzle.BaseClassLibrary.Registry.LiveRegistry()).IsFirstRun = true;
            using (var form = new ARForm(false))
            {
                form.Show();
            }
            Assert.Equal(new[] { "", "-exit" }, Picked(2));
        }
    
        /// <summary>
        /// A store configured at install (HKCU Sites STORE0..9) keeps a first run from exiting the picker.
        /// </summary>
        [Fact]
        public void StoreConfiguredAtInstallKeepsThePickerRunning()
        {
            Config.LaunchSelfServiceOnStartup = false;
            Config.SuppressOpenOnNoApps = true;
            new DazzleUsageRecord(new Dazzle.BaseClassLibrary.Registry.LiveRegistry()).IsFirstRun = true;
            using (RegistryKey sites = Registry.CurrentUser.CreateSubKey(Config.RegistrySitesKey))
            {
                sites.SetValue("STORE3", "Store;http://127.0.0.1/discovery;On;");
            }
            using (var form = new ARForm(false))
            {
                form.Show();
            }
            Registry.CurrentUser.DeleteSubKeyTree(Config.RegistrySitesKey);
            Assert.Empty(Picked(1, 10));
        }

        /// <summary>
        /// A refresh interval the timer refuses (zero) falls back to the default, which is also written back.
        /// </summary>
        [Fact]
        public void ZeroRefreshIntervalFallsBackToTheDefault()
        {
            Config.RefreshInterval = TimeSpan.Zero;
            using (var form = new ARForm(false))
            {
                form.Show();
                typeof(ARForm).GetMethod("RefreshTimerTick", Any).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            Assert.Equal(Config.DefaultRefreshInterval, Config.RefreshInterval);
            Assert.Equal(new[] { "-periodicpoll" }, Picked(1));
        }
    }
}
