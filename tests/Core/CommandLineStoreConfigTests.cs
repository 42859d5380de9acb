/*
 * Checks parsing of a store given on the command line in the form name;url;enabled;description.
 * The parser must trim spaces around each field and drop a trailing slash from the URL.
 */
using Dazzle;
using Xunit;

namespace Tests.Core
{
    public class CommandLineStoreConfigTests
    {
        [Fact]
        public void StoreGivenOnTheCommandLineIsParsed()
        {
            var store = new CommandLineStoreConfig(" Sales ; https://store.example/Store/ ; off ; Sales apps ");
            Assert.True(store.IsValid);
            Assert.Equal("Sales", store.Name);
            Assert.Equal("https://store.example/Store", store.Url);
            Assert.False(store.Enabled);
            Assert.Equal("Sales apps", store.Description);
            // An empty enabled field counts as on.
            Assert.True(new CommandLineStoreConfig("Sales;https://store.example;;").Enabled);
        }

        /// <summary>
        /// Each case is invalid: too many fields, a blank name, no URL, or an enabled value such as
        /// maybe.
        /// </summary>
        [Theory]
        [InlineData("Sales;https://store.example;on;desc;extra")]
        [InlineData(" ;https://store.example")]
        [InlineData("Sales")]
        [InlineData("Sales;https://store.example;maybe")]
        public void MalformedStoreIsInvalid(string raw)
        {
            Assert.False(new CommandLineStoreConfig(raw).IsValid);
        }
    }
}
