using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Dazzle;
using Dazzle.AppMonitor;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using Dazzle.DeliveryServicesClient;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Moq;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Xunit;

namespace Tests.AppMonitor
{
    /// <summary>
    /// The hidden main window as the program starts it: its command handling (the switches given at start) and its
    /// handler of the receiver's window messages, with a store on the store server stand-in.
    /// </summary>
    [Collection("AppMonitor")]
    public class MainFormTests : ControllerWithStoreServer
    {
        readonly MainForm _form;

        public MainFormTests()
        {
            typeof(Controller).GetField("_connStatusMonitor", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ConnectionStatusMonitor(Connection, (IWritableGlobalState)Controller.State));
            _form = new MainForm(new CommandLine(CommandLineAction.None));
        }

        public override void Dispose()
        {
            _form.Dispose();
            base.Dispose();
        }

        void Send(int msg, IntPtr lParam)
        {
            object[] args = { Message.Create(_form.Handle, msg, IntPtr.Zero, lParam) };
            typeof(MainForm).GetMethod("DefWndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, args);
        }

        void Run(params string[] args)
        {
            typeof(MainForm).GetMethod("ProcessCommandLine", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, new object[] { Program.ProcessCommandLine(args) });
        }

        bool OwnTrayIconShown
        {
            get { return ((NotifyIcon)typeof(MainForm).GetField("notifyIcon1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form)).Visible; }
        }

        // J006-09: -ipoll given at start refreshes the stores from the store.
        [Fact]
        public void InteractivePoll_RefreshesTheStoresResources()
        {
            Controller.AddNewProvider("Local Store", _server.BaseUrl + "/discovery", null, true, "False", "", "", false, false);
            Controller.RefreshProviderList();

            Run("-ipoll");

            for (int i = 0; i < 100 && Controller.State.Resources.Count == 0; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(Controller.State.Resources, r => r.Provider == Controller.State.Providers.Single());
        }

        // J006-11: -logoff given at start logs off the stores and then asks for the sign-in page.
        [Fact]
        public void Logoff_LogsOffTheStores_ThenAsksForSignIn()
        {
            var signIn = new ManualResetEventSlim();
            Action onSignIn = () => signIn.Set();
            Controller.ShowSignIn += onSignIn;
            try
            {
                Run("-logoff");

                Assert.True(signIn.Wait(10000));
            }
            finally
            {
                Controller.ShowSignIn -= onSignIn;
            }
        }

        // J006-09: a user-requested refresh (-ipoll) writes the state, with its stores and resources, to the trace.
        [Fact]
        public void InteractivePollRefresh_DumpsTheStateToTheTrace()
        {
            Controller.AddNewProvider("Local Store", _server.BaseUrl + "/discovery", null, true, "False", "", "", false, false);
            string dir = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid());
            var done = new ManualResetEventSlim();
            Dazzle.Logger.TraceModule.Init(dir, "none.conf", "DumpTest", new string[0], "Controller all");
            try
            {
                Controller.UserRequestedRefreshStart(null, done.Set);
                Assert.True(done.Wait(30000));
            }
            finally
            {
                Dazzle.Logger.TraceModule.Exit();
            }

            string log = File.ReadAllText(Path.Combine(dir, "DumpTest.txt"));
            Assert.Contains("State: <State><MainState>", log);
            Assert.Contains("<ConfigURL>" + _server.BaseUrl + "/discovery</ConfigURL>", log);
        }

        // J006-26: the receiver's exit shows the own tray icon; its quick-launch start hides it again; a snoozed balloon
        // waits the suppress period.
        [Fact]
        public void ReceiverExitAndQuickLaunch_SwitchTheOwnTrayIcon_AndBalloonSnoozes()
        {
            Send(1127, IntPtr.Zero);
            Assert.True(OwnTrayIconShown);
            Send(1128, IntPtr.Zero);
            Assert.False(OwnTrayIconShown);

            Send(1126, IntPtr.Zero);
            Assert.True((DateTime)typeof(MainForm).GetField("Suppress", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form) > DateTime.Now);
        }

        // J017-03, J021-11: the receiver's cancel of a launch (1131) with all stores shown (no current store)
        // cancels the launch box.
        [Fact]
        public void CancelLaunchFromTheReceiver_WithNoCurrentStore_CancelsTheLaunchBox()
        {
            var ui = new Dazzle.Launcher.LaunchProgressUI("store1\\Editor");
            uint box = ui.Show(Guid.NewGuid().ToString());

            Send(1131, (IntPtr)box);

            Assert.True(ui.Cancelled);
        }

        // J020-07: the program's shutdown aborts the sign-in page's pending requests.
        [Fact]
        public void Shutdown_AbortsPendingSignInRequests()
        {
            var aml = new Mock<global::AuthmanLite.IAuthmanLiteController>();
            FieldInfo instance = typeof(global::AuthmanLite.AuthmanLiteController).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            instance.SetValue(null, aml.Object);
            try
            {
                Controller.UnLoad();
            }
            finally
            {
                instance.SetValue(null, null);
            }
            aml.Verify(a => a.CleanExit());
        }

        // J006-27: the certificate common name the receiver sends (a string in the sender's memory) is kept for the
        // account configuration.
        [Fact]
        public void CertificateCommonNameFromTheReceiver_IsKept()
        {
            IntPtr name = Marshal.StringToHGlobalUni("store.example.test");
            try
            {
                Send(1139, name);
                Assert.Equal("store.example.test", AccountConfig.AccountConfigController.certCommonName);
            }
            finally
            {
                Marshal.FreeHGlobal(name);
            }
        }
    }
}
