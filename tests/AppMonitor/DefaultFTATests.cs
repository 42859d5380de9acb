using System.Collections.ObjectModel;
using Dazzle.AppMonitor.Helper;
using Dazzle.Install.Env;
using Dazzle.Model;
using Moq;
using Xunit;

namespace Tests.AppMonitor
{
    /// <summary>
    /// The client's default file types, as the refresh of the stores sets them.
    /// </summary>
    [Collection("AppMonitor")]
    public class DefaultFTATests
    {
        // J006-43: the client becomes the default program of its stores' file types; a type that no store has any more
        // is given back, and taken again when a store has it again.
        [Fact]
        public void DefaultFileTypes_FollowTheStoresResources()
        {
            var provider = new Mock<IProvider>();
            provider.Setup(p => p.LastRefreshStatus).Returns(LastRefreshStatus.LastOK);
            var resource = new Mock<IResource>();
            resource.Setup(r => r.Provider).Returns(provider.Object);
            resource.Setup(r => r.FileExtensions).Returns(new[] { ".dfta" });
            var resources = new ObservableCollection<IResource> { resource.Object };
            var state = new Mock<IGlobalState>();
            state.Setup(s => s.Resources).Returns(resources);
            state.Setup(s => s.Providers).Returns(new ObservableCollection<IProvider> { provider.Object });

            DefaultFTAHelper.CreateDefaultFTAEntries(state.Object);
            Assert.True(InstallUtils.DefaultFTAIsDazzle(".dfta"));

            resources.Clear();
            DefaultFTAHelper.CreateDefaultFTAEntries(state.Object);
            Assert.False(InstallUtils.DefaultFTAIsDazzle(".dfta"));

            resources.Add(resource.Object);
            DefaultFTAHelper.CreateDefaultFTAEntries(state.Object);
            Assert.True(InstallUtils.DefaultFTAIsDazzle(".dfta"));
        }
    }
}
