/*
 * Object that the login page script reaches as "external". An exit call from the page is forwarded
 * to the controller as a successful login. A device id request is answered by calling the script
 * function "ctxs_getDeviceId_complete" with the caller's callbackId, so the page can match the
 * reply. saveDeviceId stores the supplied device id through the helper and sends no reply.
 */
using System.Runtime.InteropServices;
using Browsers;
using Dazzle.BaseClassLibrary;
using Dazzle.Browsers;
using Dazzle.Logger;
using Dazzle.Model;

namespace AuthmanLite
{
    [ComVisibleAttribute(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AuthmanliteLoginBridge : IAuthmanLiteLoginBridge
    {
        private IAuthmanLiteController _parent;
        private ICallsToJavascript _authmanliteView_comms;

        private Dazzle.BaseClassLibrary.Utility.IDeviceIdHelper _deviceIdHelper;

        public AuthmanliteLoginBridge(IAuthmanLiteController parent, ICallsToJavascript authmanliteView_comms, Dazzle.BaseClassLibrary.Utility.IDeviceIdHelper deviceIdHelper)
        {
            _parent = parent;
            this._authmanliteView_comms = authmanliteView_comms;
            this._deviceIdHelper = deviceIdHelper;
        }

        /// <summary>
        /// Always reports AuthSuccess, which makes the controller inform AML and then hide the
        /// login window.
        /// </summary>
        public void obrotroExitWebview(string stateContext)
        {
            _parent.ExitLoginPage(stateContext, LoginPageAction.AuthSuccess);
        }

        public void getDeviceId(ulong callbackId)
        {
            string deviceId = _deviceIdHelper.FetchDeviceIdJson();            
            _authmanliteView_comms.invokeScriptAsync("ctxs_getDeviceId_complete", callbackId, deviceId);
        }

        public void saveDeviceId(ulong callbackId, string deviceId)
        {
            _deviceIdHelper.StoreDeviceIdJson(deviceId);
        }
    }
}
