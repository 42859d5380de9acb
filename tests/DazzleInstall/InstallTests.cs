/*
 * Checks installing and uninstalling a store resource for the current user. Install must write an
 * uninstall entry, a Start-menu shortcut and a file-type handler, and uninstall must remove them
 * and give the file type back to its earlier handler. A job whose client type no installer handles
 * must be passed on. Each test instance uses a new id, so extension, folder and key names never
 * clash between tests or runs, and each test removes its extension key and shortcut folder itself.
 */
using System;
using System.IO;
using Dazzle;
using Dazzle.Install;
using Dazzle.Model;
using Microsoft.Win32;
using Moq;
using Xunit;

namespace Tests.DazzleInstall
{
    /// <summary>
    /// Install tests do not run in parallel, because they share the user's registry and Start menu.
    /// </summary>
    [Collection("Install")]
    public class InstallTests
    {
        /// <summary>
        /// SetupAllProperties lets the installer set LocalRegistryKey and the test read it back,
        /// while the setups below fix the other properties.
        /// </summary>
        static Mock<IResource> Resource(string rid, string folder, string extension)
        {
            var resource = new Mock<IResource>();
            resource.SetupAllProperties();
            resource.Setup(r => r.RID).Returns(rid);
            resource.Setup(r => r.FriendlyName).Returns("Calculator");
            resource.Setup(r => r.ShowOnStartmenu).Returns(true);
            resource.Setup(r => r.StartmenuFolder).Returns(folder);
            resource.Setup(r => r.FileExtensions).Returns(new[] { extension });
            return resource;
        }

        static InstallerJob Job(IResource resource)
        {
            // The launch id is the value the installed command line must carry after -ica.
            var job = new InstallerJob { Resource = resource, GalretiaId = resource.RID, IDForICALaunch = "http://127.0.0.1/launch/ica" };
            // This is the only client type on the job. One test replaces it so that no installer
            // takes the job.
            job.ClientTypes.Add(XenAppInstaller.STR_ClientType_PNAIca30);
            return job;
        }

        readonly string id = Guid.NewGuid().ToString("N");
        /// <summary>
        /// A file extension unique to this test instance, made from the first eight hex digits of
        /// the id.
        /// </summary>
        string Extension { get { return ".t" + id.Substring(0, 8); } }

        /// <summary>
        /// Installs a resource with one file type, which had a handler before.
        /// </summary>
        Mock<IResource> Install()
        {
            // Registers an earlier handler for the extension, so the test can check that uninstall
            // gives the extension back to it.
            using (var fta = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + Extension))
                fta.SetValue("", "Earlier.Handler");
            var resource = Resource("store1\\" + id, "Tests" + id, Extension);
            Assert.Equal(InstallerJob.Status.Succeeded, InstallAPI.Install(Job(resource.Object)));
            return resource;
        }

        // Installing a resource writes its uninstall entry, Start-menu shortcut and file type.
        [Fact]
        public void InstallWritesEntryShortcutAndFileType()
        {
            var resource = Install();

            string regkey = resource.Object.LocalRegistryKey;
            // The entry name is the resource id with its backslash turned into an underscore:
            // store1\id becomes store1_id.
            Assert.Equal(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\store1_" + id, regkey);
            InstalledAppData app = InstallAPI.LoadAppFromRegKey(regkey);
            Assert.Equal("store1\\" + id, app.ObrotroId);
            Assert.Equal("Calculator", app.DisplayName);
            Assert.Contains("-ica http://127.0.0.1/launch/ica -cmdline", app.LaunchCommandLine);
            string shortcut = Assert.Single(app.InstalledFiles);
            // The shortcut file's text must launch the resource through its uninstall entry's
            // registry key.
            Assert.Contains("Arguments=-launch -reg " + regkey + " -startmenuShortcut", File.ReadAllText(shortcut));
            string progId = Assert.Single(app.ProgIds);
            // The extension's default value must now name the new prog id, and that prog id's open
            // command must pass the opened file as %1.
            Assert.Equal(progId, Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + Extension).GetValue(""));
            Assert.Contains("-cmdline \"%1\"", (string)Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + progId + @"\shell\open\command").GetValue(""));
            // Cleanup: uninstall the resource, then remove the extension key and the shortcut
            // folder, which must be empty for the non-recursive delete.
            InstallAPI.Uninstall(resource.Object);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + Extension);
            Directory.Delete(Path.GetDirectoryName(shortcut));
        }

        // Uninstalling removes the entry, the shortcut and the prog id, and gives the file type back to its
        // earlier handler.
        [Fact]
        public void UninstallRemovesEntryShortcutAndFileType()
        {
            var resource = Install();
            // Loads the installed data before uninstalling, because the entry is gone afterwards.
            InstalledAppData app = InstallAPI.LoadAppFromRegKey(resource.Object.LocalRegistryKey);

            Assert.True(InstallAPI.Uninstall(resource.Object));

            Assert.Null(Registry.CurrentUser.OpenSubKey(app.RegistryKey));
            Assert.False(File.Exists(app.InstalledFiles[0]));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + app.ProgIds[0]));
            Assert.Equal("Earlier.Handler", Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + Extension).GetValue(""));
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + Extension);
            Directory.Delete(Path.GetDirectoryName(app.InstalledFiles[0]));
        }

        // A client type no installer takes leaves the job untried and writes nothing.
        [Fact]
        public void UnknownClientTypeIsLeftToTheNextInstaller()
        {
            var resource = Resource("store1\\" + Guid.NewGuid().ToString("N"), null, ".none");
            var job = Job(resource.Object);
            // Replaces the only client type with one no installer takes.
            job.ClientTypes[0] = "rdp";

            Assert.Equal(InstallerJob.Status.InProgress_TryNextInstaller, InstallAPI.Install(job));
            // No registry key is recorded on the resource, which shows that nothing was installed.
            Assert.Null(resource.Object.LocalRegistryKey);
        }
    }
}
