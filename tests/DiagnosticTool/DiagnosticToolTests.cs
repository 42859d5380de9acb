/*
 * Drives the diagnostic tool end to end: it clicks through its window, flips component logging
 * switches in the registry and opens the zip packages that the shared Tracing singleton builds,
 * checking their entries. The static constructor sets up the tool's own log and the incident log
 * once, before any test runs, because packages include that log. The tests share process-wide
 * state: the Tracing instance, the trace listeners and registry keys. Each test therefore ends by
 * setting the trace status to SAVED or by deleting the registry values it wrote.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dazzle.BaseClassLibrary.AoLogProxy;
using DiagnosticTool;
using Ionic.Zip;
using Logging;
using Microsoft.Win32;
using Rem.BusinessLogic;
using Rem.Common;
using Tests.PrefPanel;
using Xunit;

namespace Tests.DiagnosticTool
{
    /// <summary>
    /// xUnit runs classes in one named collection one after another, not in parallel, so the shared
    /// singleton and registry keys are not raced.
    /// </summary>
    [Collection("Updaters")]
    public class DiagnosticToolTests
    {
        /// <summary>
        /// The LocalMachine switch test and the CurrentUser registry-export probe both use this
        /// path.
        /// </summary>
        private const string SelfServiceKey = @"SOFTWARE\Obrotro\Dazzle";

        static DiagnosticToolTests()
        {
            // As Program.Main: the tool's own log, which every package holds, written from the incident log's start.
            Directory.CreateDirectory(StaticMethods.RootPath);
            Trace.Listeners.Add(new TextWriterTraceListener(StaticMethods.LogFilePath));
            IncidentLog.Start();
        }

        /// <summary>
        /// Reads a whole package entry as text so that assertions can search it with Contains.
        /// </summary>
        private static string Read(ZipFile zip, string name)
        {
            using (var reader = new StreamReader(zip[name].OpenReader()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// J012-01, J012-02: the window starts a trace, and stopping it collects a package holding what was traced.
        /// </summary>
        [Fact]
        public void TraceStartedAndStoppedInTheWindowEndsInAPackage()
        {
            using (DiagnosticToolForm form = new DiagnosticToolForm())
            {
                form.Show();
                Button start = PrefPanelTests.Get<Button>(form, "StartTracingButton");
                // The same button toggles tracing: this click starts it, and the second click
                // stops it and starts collection.
                start.PerformClick();
                Assert.Equal(EnumClass.TraceStatusEnum.IN_PROGRESS, Tracing.Instance.TraceStatus);
                Trace.WriteLine("traced while running");
                start.PerformClick();
                // Polls until the Save button shows, which is the window's sign that collection
                // has finished.
                PrefPanelTests.Until(() => PrefPanelTests.Get<Button>(form, "SaveLogButton").Visible);
                Assert.True(Tracing.Instance.IsPackageReady);
                Tracing.Instance.TraceStatus = EnumClass.TraceStatusEnum.SAVED;
            }
            using (ZipFile zip = ZipFile.Read(Tracing.Instance.PackagePath))
            {
                // Text written through Trace while tracing runs must end up in the packaged trace
                // file.
                Assert.Contains("traced while running", Read(zip, "CDFTrace/RcvrLogs.etl"));
            }
        }

        /// <summary>
        /// J012-02: closing the window while a trace runs asks first; Yes stops the trace.
        /// </summary>
        [Fact]
        public void ClosingWhileTracingAsksAndStopsTheTrace()
        {
            DiagnosticToolForm form = new DiagnosticToolForm();
            form.Show();
            // Starts tracing directly, without the button, so that closing the window meets a
            // running trace.
            Assert.True(Tracing.Instance.StartStopLogging(null));
            // form.Close blocks on a modal message box, but a WinForms Timer still ticks inside
            // that dialog's message loop. It answers Yes by setting DialogResult on every open
            // MessageBoxForm.
            Timer answer = new Timer { Interval = 200 };
            answer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList().ForEach(f => f.DialogResult = DialogResult.Yes);
            answer.Start();
            form.Close();
            answer.Dispose();
            // Yes lets the close go ahead, and stopping the trace removes its named listener.
            Assert.True(form.IsDisposed);
            Assert.DoesNotContain(Trace.Listeners.Cast<TraceListener>(), l => l.Name == "Obrotro-Receiver-Log");
            Tracing.Instance.TraceStatus = EnumClass.TraceStatusEnum.SAVED;
        }

        /// <summary>
        /// J012-03: a component's logging switch writes its settings (the SelfService trace configuration with a plain
        /// hyphen) and reads back; a missing key reports failure.
        /// </summary>
        [Fact]
        public void LoggingSwitchWritesTheComponentsSettings()
        {
            // Deleting the key, with no exception if it is absent, makes the AuthManager switch
            // report false.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Obrotro\AuthManager", false);
            Assert.False(LogManager.UpdateAuthManagerLogging(true));
            // Only the key is needed, because the switch writes its own values into it.
            Registry.LocalMachine.CreateSubKey(SelfServiceKey).Dispose();
            Assert.True(LogManager.UpdateSelfServiceLogging(true));
            Assert.True(LogManager.IsSelfServiceLoggingEnabled());
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SelfServiceKey))
            {
                // The string is compared exactly, plain hyphen included.
                Assert.Equal("global all -detail", key.GetValue("DefaultTracingConfiguration"));
            }
            Assert.True(LogManager.UpdateSelfServiceLogging(false));
            Assert.False(LogManager.IsSelfServiceLoggingEnabled());
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SelfServiceKey, true))
            {
                // DeleteValue throws on a missing name, so this cleanup also requires that all
                // four values were written.
                foreach (string name in new[] { "Tracing", "AuxTracing", "AlwaysUseStubs", "DefaultTracingConfiguration" })
                {
                    key.DeleteValue(name);
                }
            }
        }

        /// <summary>
        /// J012-04, J012-05: collecting exports system information (masked) and the client's registry, and packages
        /// them with the always-on logs, the manifest, the packing list and the tool's log; the Windows-only sources fail
        /// on their own.
        /// </summary>
        [Fact]
        public void CollectionIsPackagedWithManifestAndPackingList()
        {
            // A known value that must reappear in the exported registry CSV.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SelfServiceKey))
            {
                key.SetValue("DiagnosticsProbe", "probe");
            }
            // Starts this process's log so that the package holds an .aolog named after the
            // process.
            AoLog.CtxAoLogStart();
            Tracing.Instance.CollectUpload();
            Assert.True(Tracing.Instance.IsPackageReady);
            using (ZipFile zip = ZipFile.Read(Tracing.Instance.PackagePath))
            {
                // The machine name is exported as asterisks, not its real value.
                Assert.Contains("\"MachineName\",\"*****\"", Read(zip, "System/SystemInfo.csv"));
                Assert.Contains("DiagnosticsProbe,String,\"probe\"", Read(zip, "System/Registry.csv"));
                Assert.Contains("<Source>DiagnosticsPage</Source>", Read(zip, "Manifest.xml"));
                Assert.Contains("\"System Information\"", Read(zip, "PackingList.csv"));
                // System Event Log is listed, yet no EventLog/System entry exists, so that source
                // failed without stopping the collection.
                Assert.Contains("System Event Log", Read(zip, "PackingList.csv"));
                Assert.NotNull(zip[Path.GetFileName(StaticMethods.LogFilePath)]);
                Assert.DoesNotContain(zip.EntryFileNames, n => n.StartsWith("EventLog/System"));
                Assert.Contains("AoLogs/" + Process.GetCurrentProcess().ProcessName + ".aolog", zip.EntryFileNames);
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SelfServiceKey, true))
            {
                key.DeleteValue("DiagnosticsProbe");
            }
        }
    }
}
