using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Dazzle.AppMonitor;
using Dazzle.AppMonitor.Control;
using Dazzle.Model;
using Moq;
using Xunit;

namespace Tests.AppMonitor
{
    /// <summary>
    /// The store-browse switches, through StoreBrowseWrapper (StoreBrowser's public face).
    /// </summary>
    [Collection("AppMonitor")]
    public class StoreBrowseTests
    {
        // J006-24: "-launch" becomes a launch command with the rest of the line, the save flag and "storebrowse".
        [Fact]
        public void LaunchSwitchGivesALaunchOfTheRestOfTheLineForStoreBrowse()
        {
            IList<string> args = new List<string> { "-s", "Store", "-launch", "-ObrotroID", "rid" };
            int i = 2;

            CommandLine command = new StoreBrowseWrapper().ProcessStoreBrowseCommandLine(ref args, ref i);

            Assert.Equal(CommandLineAction.Launch, command.Action);
            Assert.Equal(new[] { "-launch", "-ObrotroID", "rid", "-isIcaFileTobeSaved", "storebrowse" }, command.moreArgs);
        }

        // J006-23: "-liststore <folder>" writes the stores' addresses as JSON to storedetails.json there.
        [Fact]
        public void ListStoreWritesTheStoreAddressesToTheGivenFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "storebrowse-" + System.Guid.NewGuid());
            var state = new Mock<IWritableGlobalState>();
            state.Setup(s => s.Providers).Returns(new ObservableCollection<IProvider>());
            var stateProperty = typeof(Controller).GetProperty("State");
            object before = stateProperty.GetValue(null);
            stateProperty.SetValue(null, state.Object);
            try
            {
                IList<string> args = new List<string> { "-liststore", folder };
                int i = 0;

                CommandLine command = new StoreBrowseWrapper().ProcessStoreBrowseCommandLine(ref args, ref i);

                Assert.Equal(CommandLineAction.None, command.Action);
                Assert.Equal(1, i);
                Assert.Equal("[]", File.ReadAllText(Path.Combine(folder, "storedetails.json")));
            }
            finally
            {
                stateProperty.SetValue(null, before);
                Directory.Delete(folder, true);
            }
        }

        // A switch without its value is caught and yields no command.
        [Fact]
        public void QuickLaunchWithoutItsValuesYieldsNoCommand()
        {
            IList<string> args = new List<string> { "-q" };
            int i = 0;

            Assert.Equal(CommandLineAction.None, new StoreBrowseWrapper().ProcessStoreBrowseCommandLine(ref args, ref i).Action);
        }
    }
}
