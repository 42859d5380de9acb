/*
 * The tests feed BrowserMessageHandler JSON messages as UTF-8 bytes through ProcessMessage, with
 * mocked providers, global state and cookie transporter, and check what it sends or keeps. The
 * message's messageId picks the action: 4 asks for a store's NGS cookie, and 9 hands over the
 * browser's cookies for a domain. Cookies read from the client are serialized through
 * SendIDPCookiesToBrowserMessage and checked as JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using BrowserLauncher.WorkspaceBrowser;
using BrowserLauncherHelper;
using Dazzle;
using Dazzle.Launcher.WorkspaceBrowser;
using Dazzle.Model;
using Moq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Cookie = Dazzle.BaseClassLibrary.Net.Cookie;

namespace Tests.BrowserLauncher
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, not in parallel with each other.
    /// </summary>
    [Collection("WorkspaceBrowser")]
    public class BrowserMessageHandlerTests
    {
        [Fact]
        public void NgsCookieRequestIsAnsweredFromTheCloudStoresEndpoint()
        {
            var provider = new Mock<IProvider>();
            // The store URL differs in case from the message's storeURL, so the test passes only
            // if the handler matches stores ignoring case.
            provider.Setup(p => p.ConfigURL).Returns("https://Store.example/");
            provider.Setup(p => p.IsCloudAccount()).Returns(true);
            provider.Setup(p => p.GetProperty(Config.propertyAuthDomain)).Returns("auth.example");
            provider.Setup(p => p.GetProperty(Config.propertyCustomerId)).Returns("cust1");
            // The mock answers only this endpoint, made of the auth domain and the customer id, so
            // any other URL gives no cookie.
            provider.Setup(p => p.GetNgsCookieFromEndPoints(true, "https://auth.example/cust1/ngs/cookie")).Returns("ngs=1");
            var state = new Mock<IGlobalState>();
            state.Setup(s => s.Providers).Returns(new ObservableCollection<IProvider> { provider.Object });
            var sent = new List<string>();
            // The dispatcher records each cookie instead of sending it, and returning true reports
            // the send as done.
            var handler = new BrowserMessageHandler { State = state.Object, CookieDispatcher = cookie => { sent.Add(cookie); return true; } };

            // With messageId 4 the handler finds the cloud store named by storeURL and dispatches
            // its cookie.
            handler.ProcessMessage(Encoding.UTF8.GetBytes("{\"messageId\":4,\"storeURL\":\"https://store.example/\"}"));

            Assert.Equal(new[] { "ngs=1" }, sent);
        }

        /// <summary>
        /// The client's sign-in cookies go to the browser per identity provider with Unix-second
        /// expiry (none for session cookies) and the address they were read for.
        /// </summary>
        [Fact]
        public void IdpCookiesFromTheClientBecomeTheBrowsersCookieMap()
        {
            var transporter = new Mock<IIDPCookieTransporter>();
            // The handler must ask for the https address of the bare host name passed below, or
            // the mock returns no cookies.
            transporter.Setup(t => t.GetWebViewCookies(new List<string> { "https://idp.example" })).Returns(new Dictionary<string, List<Cookie>>
            {
                ["https://idp.example"] = new List<Cookie>
                {
                    new Cookie { Name = "sid", Value = "v1", Domain = "idp.example", Path = "/", IsSecure = true, Expires = new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc).AddMilliseconds(900) },
                    new Cookie { Name = "tmp", Value = "v2", Domain = "idp.example", IsSession = true },
                }
            });
            var handler = new BrowserMessageHandler();
            handler.SetCookieTransporter(transporter.Object);

            SSOIdentityProvidersCookies cookies = handler.GetIDPCookiesFromClient(new HashSet<string> { "idp.example" });

            JObject json = JObject.Parse(JsonConvert.SerializeObject(new SendIDPCookiesToBrowserMessage(cookies)));
            // 10 is the messageId of the message that sends the client's cookies to the browser.
            Assert.Equal(10, (int)json["messageId"]);
            Assert.True((bool)json["ssoIdentityProvidersCookies"]["ssoIdentityProvidersAvailable"]);
            JToken pair = Assert.Single(json["ssoIdentityProvidersCookies"]["identityProvidersCookiesMap"]);
            Assert.Equal("https://idp.example", (string)pair["domain"]);
            // An expiry of 1 s plus 900 ms after the epoch becomes 1, so fractions of a second are
            // dropped, not rounded up.
            Assert.Equal(1, (long)pair["cookies"][0]["expirationDate"]);
            Assert.Equal("https://idp.example", (string)pair["cookies"][0]["url"]);
            // A session cookie gets no expirationDate at all.
            Assert.Null(pair["cookies"][1]["expirationDate"]);
            Assert.Null(pair["cookies"][0]["session"]);
        }

        /// <summary>
        /// The browser's cookies are kept for the client under the page's address, a persistent one with its
        /// Unix-second expiry as that UTC time, so that it goes back to the browser unchanged in any time zone.
        /// </summary>
        [Fact]
        public void BrowserCookiesAreKeptWithTheirUtcExpiry()
        {
            Dictionary<string, List<Cookie>> kept = null;
            var transporter = new Mock<IIDPCookieTransporter>();
            // The callback keeps the dictionary the handler passes, for the checks below.
            transporter.Setup(t => t.SetWebViewCookies(It.IsAny<Dictionary<string, List<Cookie>>>())).Callback<Dictionary<string, List<Cookie>>>(c => kept = c);
            var handler = new BrowserMessageHandler();
            handler.SetCookieTransporter(transporter.Object);

            handler.ProcessMessage(Encoding.UTF8.GetBytes("{\"messageId\":9,\"domain\":\"https://idp.example\",\"cookies\":[{\"name\":\"sid\","
                + "\"value\":\"v1\",\"domain\":\"idp.example\",\"expirationDate\":1700000000}]}"));

            Cookie cookie = Assert.Single(kept["https://idp.example"]);
            // A UTC kind means the time converts back to the same Unix second on a machine in any
            // time zone.
            Assert.Equal(DateTimeKind.Utc, cookie.Expires.Kind);
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), cookie.Expires);
        }
    }
}
