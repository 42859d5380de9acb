using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using BrowserLauncherHelper;
using Dazzle;
using Dazzle.BrowserLauncher;
using Dazzle.Model;
using Microsoft.Win32;
using Moq;
using Newtonsoft.Json.Linq;
using Xunit;
using Cookie = Dazzle.BaseClassLibrary.Net.Cookie;

namespace Tests.BrowserLauncher
{
    /// <summary>
    /// CtxBrowserHelper reads the workspace browser settings once, at its first use, so they are
    /// written before any test of the collection runs and shared by all of them.
    /// </summary>
    public class WorkspaceBrowserSettings : IDisposable
    {
        private const string BrowserKey = @"SOFTWARE\Obrotro\ObrotroEnterpriseBrowser";

        private static readonly string BrowserPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "stubs", "WorkspaceBrowser", "bin", "Debug", "ObrotroEnterpriseBrowser"));

        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "wsb-" + Guid.NewGuid().ToString("N"));

        public static readonly string Log = Path.Combine(Dir, "received.log"), Requests = Path.Combine(Dir, "requests.txt");

        public WorkspaceBrowserSettings()
        {
            Directory.CreateDirectory(Dir);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(BrowserKey))
            {
                key.SetValue("ObrotroEnterpriseBrowserInstallPath", BrowserPath);
                key.SetValue("ObrotroEnterpriseBrowserCmdLineArgs", "--log " + Log + " --send " + Requests);
                key.SetValue("ConnectionTimeoutSecs", 10, RegistryValueKind.DWord);
            }
        }

        public void Dispose()
        {
            // With false, the delete does not throw if the key is already gone; the folder is then
            // removed together with its files.
            Registry.CurrentUser.DeleteSubKeyTree(BrowserKey, false);
            Directory.Delete(Dir, true);
        }
    }

    [CollectionDefinition("WorkspaceBrowser")]
    public class WorkspaceBrowserCollection : ICollectionFixture<WorkspaceBrowserSettings>
    {
    }

    /// <summary>
    /// Launches through CtxBrowserHelper against the workspace browser stand-in
    /// (stubs/WorkspaceBrowser), which logs what it receives and sends the requests it is given.
    /// </summary>
    [Collection("WorkspaceBrowser")]
    public class WorkspaceBrowserTests
    {
        private static readonly string Log = WorkspaceBrowserSettings.Log, Requests = WorkspaceBrowserSettings.Requests;

        public WorkspaceBrowserTests()
        {
            File.Delete(Log);
            File.WriteAllText(Requests, string.Empty);
        }

        private static Mock<IProvider> Store()
        {
            var provider = new Mock<IProvider>();
            provider.Setup(p => p.ConfigURL).Returns("https://127.0.0.1/");
            provider.Setup(p => p.UserName).Returns("user1");
            provider.Setup(p => p.ServiceRecordId).Returns("sr1");
            provider.Setup(p => p.IsCloudAccount()).Returns(true);
            provider.Setup(p => p.GetProperty(Config.propertyCustomerId)).Returns("cust1");
            return provider;
        }

        private static IGlobalState State(IProvider provider)
        {
            var state = new Mock<IGlobalState>();
            state.Setup(s => s.Providers).Returns(new ObservableCollection<IProvider> { provider });
            return state.Object;
        }

        private static void ExitAndWait()
        {
            CtxBrowserHelper.ExitBrowser();
            // Exit must reach the browser as message 2 with reason logoff, and the process must be
            // gone within 5 s, before the next test launches a fresh one.
            Assert.Equal("logoff", (string)WaitFor(Log, m => m.Any(x => (int)x["messageId"] == 2)).Last()["reason"]);
            Assert.True(SpinWait.SpinUntil(() => !CtxBrowserHelper.IsBrowserRunning(), 5000));
        }

        // J004-09: the store's reachability is the receiver's network location of it (127.0.0.1: local, so internal).
        [Fact]
        public void LaunchStartsTheBrowserHandshakesSendsTheStoreAndTheUrlAndAnswersItsRequests()
        {
            File.WriteAllLines(Requests, new[]
            {
                "{\"messageId\":18,\"storeUrl\":\"https://127.0.0.1/\"}",
                "{\"messageId\":16}",
                "{\"messageId\":9,\"domain\":\"https://idp.example\",\"cookies\":[{\"domain\":\"idp.example\",\"expirationDate\":1700000000,\"httpOnly\":true,\"name\":\"sid\",\"path\":\"/\",\"sameSite\":\"lax\",\"secure\":true,\"value\":\"v1\"}]}",
            });
            var provider = Store();
            var resource = new Mock<IResource>();
            resource.Setup(r => r.FriendlyName).Returns("Mail");
            var received = new BlockingCollection<Dictionary<string, List<Cookie>>>();
            var transporter = new Mock<IIDPCookieTransporter>();
            // Queues each cookie map the helper hands to the transporter, for the test thread to
            // take.
            transporter.Setup(t => t.SetWebViewCookies(It.IsAny<Dictionary<string, List<Cookie>>>())).Callback<Dictionary<string, List<Cookie>>>(received.Add);
            CtxBrowserHelper.SetCookieTransporter(transporter.Object);

            LaunchStatus status = CtxBrowserHelper.LaunchWithBrowser(provider.Object, State(provider.Object), "rid1", resource.Object, "https://mail.example/", null,
                "auth.example", "ngs-cookie", "tx-1");

            Assert.Equal(LaunchStatus.LaunchedWithEnterpriseBrowser, status);
            // Waits until both a 17 and a 19 appear in the log, the last messages this test
            // expects.
            List<JObject> messages = WaitFor(Log, m => m.Count(x => (int)x["messageId"] == 17 || (int)x["messageId"] == 19) == 2);
            Assert.StartsWith("args: --log " + Log + " --send " + Requests + " --launched-from=galrizo", File.ReadLines(Log).First());
            // Handshake messages 12 and 14 come before initialize (0) and launch (1), so
            // messages[2] and messages[3] below are those two.
            Assert.Equal(new[] { 12, 14, 0, 1 }, messages.Select(m => (int)m["messageId"]).Take(4));
            JObject initialize = messages[2], launch = messages[3];
            Assert.Equal("user1", (string)initialize["username"]);
            Assert.Equal("https://127.0.0.1/", (string)initialize["storeUrl"]);
            Assert.Equal("cust1", (string)initialize["customerId"]);
            Assert.Equal("ngs-cookie", (string)initialize["accessControlServiceConfig"]["NGSCookie"]);
            Assert.Equal("auth.example", (string)initialize["accessControlServiceConfig"]["authDomain"]);
            Assert.True((bool)initialize["isCloudAccount"]);
            Assert.Equal(1, (int)initialize["reachabilityMode"]);
            Assert.Equal("https://mail.example/", (string)launch["url"]);
            Assert.Equal("Mail", (string)launch["appName"]);
            Assert.Equal("tx-1", (string)launch["transactionId"]);
            Assert.Equal(1, (int)messages.Single(m => (int)m["messageId"] == 19)["reachabilityMode"]);
            Assert.False((bool)messages.Single(m => (int)m["messageId"] == 17)["AppPRunning"]);
            // The cookies come on the pipe's reader thread.
            Assert.True(received.TryTake(out Dictionary<string, List<Cookie>> cookies, 5000));
            Cookie cookie = cookies["https://idp.example"].Single();
            Assert.Equal(("sid", "v1", "idp.example", true, true, false), (cookie.Name, cookie.Value, cookie.Domain, cookie.IsSecure, cookie.IsHttpOnly, cookie.IsSession));
            // expirationDate is in Unix seconds; DateTime equality compares only ticks, so the
            // Kind of Expires does not matter here.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), cookie.Expires);
            Assert.True(CtxBrowserHelper.IsBrowserRunning());

            ExitAndWait();
        }

        /// <summary>
        /// A browser the user opens gets the active store's data over the pipe; a second open only
        /// brings it to the front.
        /// </summary>
        [Fact]
        public void StandaloneBrowserIsStartedOnceAndGetsTheStoreInStandaloneMode()
        {
            var provider = Store();

            // A standalone launch starts the process with no resource; the store data is sent
            // separately by IPCForStandAloneBrowserLaunch once the process is running.
            Assert.Equal(LaunchStatus.LaunchedWithEnterpriseBrowser, CtxBrowserHelper.LaunchBrowserInStandaloneMode());
            Assert.True(SpinWait.SpinUntil(CtxBrowserHelper.IsBrowserRunning, 5000));
            CtxBrowserHelper.IPCForStandAloneBrowserLaunch(provider.Object, State(provider.Object), "auth.example", "cust1");

            // Exactly three messages arrive: in standalone mode no launch message 1 follows
            // initialize, and initialize carries launchMode 1.
            List<JObject> messages = WaitFor(Log, m => m.Count == 3);
            Assert.Equal(new[] { 12, 14, 0 }, messages.Select(m => (int)m["messageId"]));
            Assert.Equal(1, (int)messages[2]["launchMode"]);
            Assert.DoesNotContain("--launched-from", File.ReadLines(Log).First());
            // The second call finds the process running and reports that instead of starting
            // another.
            Assert.Equal(LaunchStatus.LaunchedWithAlreadyRunningEnterpriseBrowser, CtxBrowserHelper.LaunchBrowserInStandaloneMode());
            ExitAndWait();
        }

        /// <summary>
        /// Polls the log for up to 15 s and parses only lines that start with {, so the args line
        /// is skipped. The timeout result is ignored and the last read is returned, so a message
        /// that never comes shows up as a failed assertion in the caller.
        /// </summary>
        private static List<JObject> WaitFor(string log, Func<List<JObject>, bool> done)
        {
            List<JObject> messages = null;
            SpinWait.SpinUntil(() =>
            {
                messages = File.Exists(log) ? File.ReadAllLines(log).Where(l => l.StartsWith("{")).Select(JObject.Parse).ToList() : new List<JObject>();
                return done(messages);
            }, 15000);
            return messages;
        }
    }
}
