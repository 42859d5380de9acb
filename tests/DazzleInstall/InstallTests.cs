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
    [Collection("Install")]
    public class InstallTests
    {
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
            var job = new InstallerJob { Resource = resource, GalretiaId = resource.RID, IDForICALaunch = "http://127.0.0.1/launch/ica" };
            job.ClientTypes.Add(XenAppInstaller.STR_ClientType_PNAIca30);
            return job;
        }

        // Issue 9: installing a resource writes its uninstall entry, Start-menu shortcut and file type; uninstalling removes
        // them and gives the file type back to its earlier handler.
        [Fact]
        public void InstallWritesEntryShortcutAndFileTypeAndUninstallRemovesThem()
        {
            string id = Guid.NewGuid().ToString("N");
            string extension = ".t" + id.Substring(0, 8);
            using (var fta = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + extension))
                fta.SetValue("", "Earlier.Handler");
            var resource = Resource("store1\\" + id, "Tests" + id, extension);

            Assert.Equal(InstallerJob.Status.Succeeded, InstallAPI.Install(Job(resource.Object)));

            string regkey = resource.Object.LocalRegistryKey;
            Assert.Equal(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\store1_" + id, regkey);
            InstalledAppData app = InstallAPI.LoadAppFromRegKey(regkey);
            Assert.Equal("store1\\" + id, app.ObrotroId);
            Assert.Equal("Calculator", app.DisplayName);
            Assert.Contains("-ica http://127.0.0.1/launch/ica -cmdline", app.LaunchCommandLine);
            string shortcut = Assert.Single(app.InstalledFiles);
            Assert.Contains("Arguments=-launch -reg " + regkey + " -startmenuShortcut", File.ReadAllText(shortcut));
            string progId = Assert.Single(app.ProgIds);
            Assert.Equal(progId, Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + extension).GetValue(""));
            Assert.Contains("-cmdline \"%1\"", (string)Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + progId + @"\shell\open\command").GetValue(""));

            Assert.True(InstallAPI.Uninstall(resource.Object));

            Assert.Null(Registry.CurrentUser.OpenSubKey(regkey));
            Assert.False(File.Exists(shortcut));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + progId));
            Assert.Equal("Earlier.Handler", Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + extension).GetValue(""));
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + extension);
            Directory.Delete(Path.GetDirectoryName(shortcut));
        }

        // A client type no installer takes leaves the job untried and writes nothing.
        [Fact]
        public void UnknownClientTypeIsLeftToTheNextInstaller()
        {
            var resource = Resource("store1\\" + Guid.NewGuid().ToString("N"), null, ".none");
            var job = Job(resource.Object);
            job.ClientTypes[0] = "rdp";

            Assert.Equal(InstallerJob.Status.InProgress_TryNextInstaller, InstallAPI.Install(job));
            Assert.Null(resource.Object.LocalRegistryKey);
        }
    }
}
