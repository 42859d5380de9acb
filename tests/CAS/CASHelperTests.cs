/*
 * Tests that the analytics token helper fetches a ticket for a store only when none is saved. It
 * must save the ticket encrypted through the token protector and hand the endpoint and token to
 * the sender, and it must delete the saved file on request. A failed ticket response must leave no
 * token and no file. Each test builds a mocked store with a fixed record id and ticket text,
 * deletes any file left from an earlier run, then runs the helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Interop;
using Dazzle.Model;
using Moq;
using Xunit;

namespace Tests.CAS
{
    public class CASHelperTests
    {
        /// <summary>
        /// Builds a mocked store whose ticket call with false returns the given text. Tests count
        /// calls to that method to prove whether a fetch took place.
        /// </summary>
        private static Mock<IProvider> Store(string srid, string ticket)
        {
            var p = new Mock<IProvider>();
            p.SetupGet(x => x.ServiceRecordId).Returns(srid);
            p.SetupGet(x => x.ConfigURL).Returns("http://127.0.0.1/Obrotro/Store/discovery");
            p.SetupGet(x => x.UserName).Returns("alice");
            p.Setup(x => x.GetAnalyticsServiceTokenInfo(false)).Returns(ticket);
            return p;
        }

        // J017-01: a missing token is fetched, saved encrypted and passed to the event-hub sender;
        // a saved one that is not about to expire is not fetched again.
        [Fact]
        public void MissingTokenIsFetchedSavedAndPassedOnOnce()
        {
            var protector = new TokenProtector(new Cryptography(ProtectionMode.CurrentUser));
            var sender = new AnalyticsSrv();
            // The expiry is three days ahead, so the test expects the second refresh to treat the
            // saved token as still valid rather than about to expire.
            long expiry = DateTimeOffset.Now.ToUnixTimeSeconds() + 3 * 86400;
            var store = Store("cas-test", $"<ticketresponse status=\"success\"><eventHubEndpoint>sb://hub</eventHubEndpoint><eventHubToken>tok</eventHubToken><expiry>{expiry}</expiry></ticketresponse>");
            // Deletes any file from an earlier run, so the first refresh starts with no saved
            // token and has to fetch one.
            File.Delete(protector.GetFilePath("cas-test"));

            var helper = new CASHelper(protector, sender);
            helper.RefreshTokens(new List<IProvider> { store.Object });
            helper.RefreshTokens(new List<IProvider> { store.Object });

            // One call across two refreshes shows that the second refresh used the saved token.
            store.Verify(x => x.GetAnalyticsServiceTokenInfo(false), Times.Once());
            Assert.Equal(new KeyValuePair<string, string>("sb://hub", "tok"), sender.Tokens["cas-test"]);
            Assert.Contains("\"tok\"", protector.Retrieve(store.Object.ConfigURL, "cas-test"));
            // The file on disk must not contain the plain token, while Retrieve must return text
            // that holds it.
            Assert.DoesNotContain("tok", File.ReadAllText(protector.GetFilePath("cas-test")));

            // J017-02: the store's token file is deleted.
            helper.DeleteToken(store.Object);
            Assert.False(File.Exists(protector.GetFilePath("cas-test")));
        }

        [Fact]
        public void FailedTicketResponseSavesNothing()
        {
            var protector = new TokenProtector(new Cryptography(ProtectionMode.CurrentUser));
            var sender = new AnalyticsSrv();
            File.Delete(protector.GetFilePath("cas-fail"));
            // A ticket response with status failure must leave the sender with no tokens and must
            // write no file.
            new CASHelper(protector, sender).RefreshTokens(new List<IProvider> { Store("cas-fail", "<ticketresponse status=\"failure\"/>").Object });
            Assert.Empty(sender.Tokens);
            Assert.False(File.Exists(protector.GetFilePath("cas-fail")));
        }
    }
}
