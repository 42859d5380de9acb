/*
 * Tests AuthmanliteMainBridge with a mocked controller and a mocked script caller. It checks that
 * a request is forwarded to the page's script and that the page's answer returns to the controller
 * under the request id. It also checks that calls are held until the controller raises its ready
 * event.
 */
using System.Collections.Generic;
using AuthmanLite;
using Dazzle.BaseClassLibrary;
using Dazzle.Browsers;
using Moq;
using Xunit;

namespace Tests.AuthmanLite
{
    /// <summary>
    /// The request envelope between the controller and the sign-in page, through the main bridge
    /// (the controller itself needs a WPF host window, which Mono lacks).
    /// </summary>
    public class AuthmanliteMainBridgeTests
    {
        [Fact]
        public void StoreRequestGoesToThePageAsAuthStartAndThePagesAnswerReturnsUnderItsId()
        {
            var calls = new List<(string Name, object[] Args)>();
            var js = new Mock<ICallsToJavascript>();
            // Records every script call by name and arguments, so the test can check that exactly
            // one call was made.
            js.Setup(j => j.invokeScriptAsync(It.IsAny<string>(), It.IsAny<object[]>())).Callback<string, object[]>((name, args) => calls.Add((name, args)));
            var controller = new Mock<IAuthmanLiteController>();
            controller.Setup(c => c.IsAuthmanLiteReady).Returns(true);
            IAMLResponse answer = null;
            // Only an answer for id-1 is captured; an answer routed under any other id leaves
            // answer null, and the last assertion fails.
            controller.Setup(c => c.SetResponse("id-1", It.IsAny<IAMLResponse>())).Callback<string, IAMLResponse>((id, response) => answer = response);
            var bridge = new AuthmanliteMainBridge(controller.Object, js.Object, Mock.Of<ICryptography>());

            bridge.SendReceive("{\"url\":\"https://store.example/r\"}", "body", "{\"Accept\":\"*/*\"}", "id-1");
            bridge.SetResponse("{\"id\":\"id-1\",\"URLResponse\":\"ok\",\"errorCode\":\"46\"}");

            var (name, args) = Assert.Single(calls);
            Assert.Equal("authStart", name);
            Assert.Equal(new object[] { "{\"url\":\"https://store.example/r\"}", "body", "{\"Accept\":\"*/*\"}", "id-1" }, args);
            // ErrorMsg stays null because the page's answer JSON carries no error message.
            Assert.Equal(("ok", "46", null), (answer.Response, answer.ErrorCode, answer.ErrorMsg));
        }

        /// <summary>
        /// Calls made before the page reports ready wait for its ready event.
        /// </summary>
        [Fact]
        public void CallsBeforeThePageIsReadyAreSentWhenItIsReady()
        {
            var js = new Mock<ICallsToJavascript>();
            var controller = new Mock<IAuthmanLiteController>();
            var bridge = new AuthmanliteMainBridge(controller.Object, js.Object, Mock.Of<ICryptography>());

            // IsAuthmanLiteReady is not set up, so the loose mock reports false and the bridge
            // must hold this call.
            bridge.IsLoggedOnToAuthService("https://auth.example/token", "id-2");
            js.Verify(j => j.invokeScriptAsync(It.IsAny<string>(), It.IsAny<object[]>()), Times.Never);
            controller.Raise(c => c.AuthmanLiteReadyEvent += null, controller.Object, System.EventArgs.Empty);

            // The page script takes the id first and the URL second, the reverse of the bridge
            // method's order.
            js.Verify(j => j.invokeScriptAsync("isLoggedOnToAMLService", new object[] { "id-2", "https://auth.example/token" }));
        }
    }
}
