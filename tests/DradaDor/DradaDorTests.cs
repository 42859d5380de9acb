/*
 * Runs the toast notifier executable as a separate process and checks only its outside effects:
 * the toast file it writes, the shutdown log, and a marker file written by a SelfService.exe shell
 * script. Each test owns a Catalogue whose folder holds every file the notifier touches, and
 * disposing that Catalogue ends the test's filesystem state. Arguments reach the notifier in one
 * of two forms: encoded notification data, or a -ToastActivated action line naming the action a
 * clicked button carries.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Tests.UpdaterService;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using UpdaterServiceUtility.ProcessLaunch;
using Xunit;

namespace Tests.DradaDor
{
    /// <summary>
    /// Shares the xUnit collection of the other updater test classes, so these tests run one at a
    /// time and never alongside tests that touch the same registry values and catalogue.
    /// </summary>
    [Collection("Updaters")]
    public class DradaDorTests
    {
        /// <summary>
        /// Resolved once for the class, and every test launches this same executable.
        /// </summary>
        private static readonly string Notifier = Catalogue.Program("001_DradaDor", "DradaDor.exe");

        /// <summary>
        /// Where the notifier is expected to write the toast it shows; whether this file exists is
        /// the test's only sign that a toast was produced.
        /// </summary>
        private static string Toast(Catalogue catalogue)
        {
            return Path.Combine(catalogue.Folder, "Toasts", "DradaDor.toast");
        }

        /// <summary>
        /// J001-01, J001-02, J022-07: the updater's toast data is shown when the notifier's parent is signed, with its
        /// buttons carrying the actions the notifier handles; an unsigned parent gets nothing shown.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ToastIsShownOnlyForASignedParent(bool parentSigned)
        {
            using (var catalogue = new Catalogue())
            {
                if (parentSigned)
                {
                    // Signing the test host's own executable makes the notifier's parent, this
                    // process, count as signed; the unsigned case leaves it as it is.
                    catalogue.Sign(Process.GetCurrentProcess().MainModule.FileName);
                }
                // Two buttons are encoded, each label paired with an action, so the toast text can
                // be checked for both pairings below.
                string data = NotificationDataProcessing.EncodeNotificationData("title", "text", "reboot", ButtonAction.OkOpenGalrizoReboot, false, true, "more", ButtonAction.KnowMorePluginInfo);

                using (var notifier = catalogue.Start(Notifier, data))
                {
                    // The unsigned run passes 0 rather than 60, since no toast is expected there
                    // and its absence is checked once the notifier has exited.
                    string toast = Catalogue.WaitFor(Toast(catalogue), "more", parentSigned ? 60 : 0);
                    // Waiting for exit before File.Exists makes a missing toast final rather than
                    // not yet written.
                    Assert.True(notifier.WaitForExit(60000));
                    Assert.Equal(parentSigned, File.Exists(Toast(catalogue)));
                    if (parentSigned)
                    {
                        Assert.Contains("button: reboot -> action=OkOpenGalrizoReboot", toast);
                        Assert.Contains("button: more -> action=KnowMorePluginInfo", toast);
                    }
                }
            }
        }

        /// <summary>
        /// J001-03: a click on the reboot button asks the machine's shutdown command for a reboot (its stand-in records it).
        /// </summary>
        [Fact]
        public void ClickAsksForAReboot()
        {
            using (var catalogue = new Catalogue())
            {
                // Launched directly instead of through Catalogue.Start so its environment can be
                // set; TMPDIR points at the catalogue folder, which is where shutdown.log is read
                // from below.
                var info = new ProcessStartInfo("mono", "\"" + Notifier + "\" -ToastActivated action=OkOpenGalrizoReboot") { UseShellExecute = false };
                info.EnvironmentVariables["TMPDIR"] = catalogue.Folder;
                // Putting the stubs/Shutdown folder, three levels above the notifier's folder,
                // first on PATH makes the notifier's shutdown call find the command there; ':' is
                // the Unix PATH separator.
                info.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Notifier), "..", "..", "..", "stubs", "Shutdown")) + ":" + info.EnvironmentVariables["PATH"];
                using (var notifier = Process.Start(info))
                {
                    Assert.True(notifier.WaitForExit(60000));
                }
                // /r /t 0 are the Windows shutdown switches for a reboot with no delay.
                Assert.Contains("/r /t 0", Catalogue.WaitFor(Path.Combine(catalogue.Folder, "shutdown.log"), "/r /t 0", 10));
            }
        }

        /// <summary>
        /// J001-03: a click on the Self-Service button starts SelfService.exe with -showAppPicker.
        /// </summary>
        [Fact]
        public void ClickOpensTheStorePicker()
        {
            using (var catalogue = new Catalogue())
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryValues.InstallKey))
            {
                // The notifier should find SelfServicePlugin/SelfService.exe under the install
                // folder set below; here that file is a shell script that writes its arguments to
                // the marker file.
                string selfService = Path.Combine(catalogue.Folder, "SelfServicePlugin", "SelfService.exe");
                string marker = Path.Combine(catalogue.Folder, "started");
                Directory.CreateDirectory(Path.GetDirectoryName(selfService));
                File.WriteAllText(selfService, "#!/bin/sh\necho \"$@\" > '" + marker + "'\n");
                // Without the execute bit the script could not be started.
                Process.Start("chmod", "+x \"" + selfService + "\"").WaitForExit();
                key.SetValue("InstallFolder", catalogue.Folder);
                // Flushing writes the value out before the notifier, a separate process, reads it.
                key.Flush();
                try
                {
                    using (var notifier = catalogue.Start(Notifier, "-ToastActivated action=OkSSP"))
                    {
                        Assert.True(notifier.WaitForExit(60000));
                    }
                    Assert.Contains("-showAppPicker", Catalogue.WaitFor(marker, "-showAppPicker", 10));
                }
                finally
                {
                    // Only the value is removed, and throwOnMissingValue is false so a missing
                    // value does not throw; the key itself stays.
                    key.DeleteValue("InstallFolder", false);
                }
            }
        }
    }
}
