/*
 * Connects the native controller with the AuthmanLite JavaScript page in both directions. Calls
 * from the page are parsed where needed and handed to the controller. The controller's requests go
 * to the page as named script calls with string arguments through ICallsToJavascript, held until
 * the controller reports the page ready. Encrypt, Decrypt and DecryptV2 delegate to the injected
 * ICryptography and all pass in the fixed guid.
 */
using Dazzle;
using Dazzle.Browsers;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Dazzle.BaseClassLibrary.Net;

namespace AuthmanLite
{
    /// <summary>
    /// Exposed to COM with an automatically generated dual interface, which lets late-bound callers
    /// reach the public methods by name.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class AuthmanliteMainBridge : IAuthmanliteMainBridge
    {
        /// <summary>
        /// Channel for every call from native code into the page's JavaScript.
        /// </summary>
        protected ICallsToJavascript callsToJs;
        /// <summary>
        /// Receives parsed results from the page and owns the ready state that gates outgoing
        /// calls.
        /// </summary>
        private IAuthmanLiteController parent;
        // AML encryption guid aka Phrase - Changing this value is a breaking change as it will prevent users' saved accounts from sending saved credentials
        private static Guid guid = new Guid("{A40567CE-15E0-4000-85B7-89E22158F19C}");

        private ICryptography cryptography;



        public AuthmanliteMainBridge(IAuthmanLiteController parent, ICallsToJavascript callsToJavascript, ICryptography cryptography)
        {
            this.callsToJs = callsToJavascript;
            this.parent = parent;
            this.cryptography = cryptography;

            // Set the default title text before any authentication can start
            ProxyAuthManager.AuthDialogDescription = Config.AuthDialogDescription;
        }

        /// <summary>
        /// Runs the HTTP request described by inputJSON, then returns the serialized result to the
        /// page's fetchComplete function with callBackId so the page can match it to its pending
        /// request; this reply skips the ready check.
        /// </summary>
        public async void fetchWithCallback(string callBackId, string inputJSON)
        {
            Dictionary<string, object> response = await HTTPFetch.Fetch(inputJSON);
            InvokeScriptOnAML("fetchComplete", callBackId, JsonConvert.SerializeObject(response));
        }

        public void openLoginUrl(string param)
        {
            var loginWindowParams = JsonConvert.DeserializeObject<LoginWindowParams>(param);
            parent.ShowLoginWindow(param);
        }

        public void SetResponse(string amlResponseReceived)
        {
            var id = string.Empty;
            var amlResponse = ParseResponseFromAML(amlResponseReceived, ref id);
            parent.SetResponse(id, amlResponse);
        }

        /// <summary>
        /// A reply without a token field still reaches the controller, with Token unset and the
        /// error fields unread.
        /// </summary>
        public void SetResponseWithToken(string amlResponseReceived)
        {
            var id = string.Empty;
            var amlResponse = ParseResponseFromAML(amlResponseReceived, ref id, true);
            parent.SetResponse(id, amlResponse);
        }

        /// <summary>
        /// Fields are read in order id, URLResponse, token, errorCode, errorMessage; only the two
        /// error fields are optional, and a missing earlier field throws inside the try, is traced,
        /// and leaves only the fields read so far. For example, {"id":"7","URLResponse":"ok"} gives
        /// id 7 and Response ok with neither error field set; unparsable input leaves id as the
        /// caller's empty string.
        /// </summary>
        private static AMLResponse ParseResponseFromAML(string amlResponseReceived, ref string id, bool includeToken = false)
        {
            var amlResponse = new AMLResponse();
            try
            {
                var jsonResponse = JObject.Parse(amlResponseReceived);
                id = jsonResponse["id"].ToString();
                amlResponse.Response = jsonResponse["URLResponse"].ToString();
                if (includeToken)
                {
                    amlResponse.Token = jsonResponse["token"].ToString();
                }
                if (jsonResponse["errorCode"] != null)
                {
                    amlResponse.ErrorCode = jsonResponse["errorCode"].ToString();
                }
                if (jsonResponse["errorMessage"] != null)
                {
                    amlResponse.ErrorMsg = jsonResponse["errorMessage"].ToString();
                }
            }
            catch(Exception ex)
            {
                Tracer.AML.Trace("Exception occurred while parsing the JSON from AML: " + ex.ToString() + " ");
            }

            return amlResponse;
        }

        public void SetLoggedOffComplete(string id, string webLogoffUrl)
        {
            parent.SetLoggedOffComplete(id, webLogoffUrl);
        }

        /// <summary>
        /// The TryParse result is not checked, so an unrecognized kind name still writes the
        /// message to the AMLJS trace.
        /// </summary>
        public void WriteAMLTrace(string traceKind, string message)
        {
            try
            {
                var kind = TraceKind.Info;
                Enum.TryParse<TraceKind>(traceKind, out kind);
                Tracer.AMLJS.Trace(kind, message);
            }
            catch (Exception e)
            {
                Tracer.AMLJS.Trace($"Error writing AML trace for request with length : {message.Length} ; Error : {e.Message}");
            }
        }

        /// <summary>
        /// Entropy comes from the store config URL plus the fixed guid; Decrypt builds it the same
        /// way, so it needs the same store URL.
        /// </summary>
        public string Encrypt(string storeConfigUrl, string token)
        {
            return cryptography.Encrypt(token, cryptography.GenerateEntropy(storeConfigUrl, guid.ToString()));
        }

        public string Decrypt(string storeConfigUrl, string token)
        {
            return cryptography.Decrypt(token, cryptography.GenerateEntropy(storeConfigUrl, guid.ToString()));
        }

        /// <summary>
        /// Takes no store URL: the guid string and the page's parameter string go straight to
        /// DecryptV2.
        /// </summary>
        public string DecryptV2(string param)
        {
            return cryptography.DecryptV2(guid.ToString(), param);
        }

        public void SetLoggedOnState(string id, string response)
        {
            parent.SetLoggedOnState(id, response);
        }

        public void AuthmanLiteReady()
        {
            parent.AuthmanLiteReady();
        }

        public void RefreshTokenFlowTriggered(string referenceUri, string id)
        {
            parent.RefreshTokenFlowTriggered(referenceUri, id);
        }

        public void getCachedPrimaryTokenEntryComplete(string id, string response)
        {
            parent.getCachedPrimaryTokenEntryComplete(id, response);
        }

        public void getCachedOIDCTokensEntryComplete(string id, string response)
        {
            parent.getCachedOIDCTokensEntryComplete(id, response);
        }


        #region methods which forwards the call to AuthmanLite

        /// <summary>
        /// The page function for a plain request is authStart; arguments keep the order
        /// requestParams, body, headers, id.
        /// </summary>
        public void SendReceive(string requestParams, string body, string headers, string id)
        {
            SendtoAuthmanLite("authStart", requestParams, body, headers, id);
        }

        public void SendReceiveWithToken(string requestParams, string body, string headers, string id)
        {
            SendtoAuthmanLite("SendReceiveWithToken", requestParams, body, headers, id);
        }

        public void IsLoggedOnToAuthService(string tokenServiceUrl, string id)
        {
            // The script receives id before tokenServiceUrl, the reverse of this method's
            // parameter order.
            SendtoAuthmanLite("isLoggedOnToAMLService", id, tokenServiceUrl);
        }

        public void InformAMLAboutExit(string stateContext, string referenceUri, string webViewType)
        {
            SendtoAuthmanLite("ctxs_exit_webview", stateContext, referenceUri, webViewType);
        }

        public void ClearStorage(string id)
        {
            SendtoAuthmanLite("clearStorage", id);
        }

        public void LogOff(string id, string referenceUri)
        {
            SendtoAuthmanLite("handleLogOffForStore", id, referenceUri);
        }

        public void SetStoreConfiguration(string accountInfo)
        {
            SendtoAuthmanLite("setStoreConfiguration", accountInfo);
        }

        public void GetCachedPrimaryTokenEntry(string id, string tokenInputParams)
        {
            SendtoAuthmanLite("getCachedPrimaryTokenEntry", id, tokenInputParams);
        }
        
        public void getCachedOIDCTokensEntry(string id, string tokenInputParams)
        {
            SendtoAuthmanLite("getCachedOIDCTokensEntry", id, tokenInputParams);
        }

        public void storePrimaryTokenEntry(string id, string token)
        {
            SendtoAuthmanLite("storePrimaryTokenEntry", id, token);
        }

        public void storeOIDCTokensEntry(string id, string token)
        {
            SendtoAuthmanLite("storeOIDCTokensEntry", id, token);
        }

        /// <summary>
        /// Calls the page at once when the controller reports it ready; otherwise adds a
        /// ready-event handler that makes the same call, so calls made during startup run once the
        /// page is up.
        /// </summary>
        private void SendtoAuthmanLite(string name, params string[] args)
        {
            if (parent.IsAuthmanLiteReady)
            {
                InvokeScriptOnAML(name, args);
            }
            else
            {
                parent.AuthmanLiteReadyEvent += (sender1, e1) => { InvokeScriptOnAML(name, args); };
            }
        }

        /// <summary>
        /// Exceptions thrown by invokeScriptAsync itself go to the web trace instead of the caller;
        /// the call is not awaited, so its script result is not observed.
        /// </summary>
        private void InvokeScriptOnAML(string name, params string[] args)
        {
            try
            {
                callsToJs.invokeScriptAsync(name, args);
            }
            catch (Exception ex)
            {
                Tracer.Web.Error(ex, "Error calling web script Script Name: {name}");
            }
        }
        #endregion
    }
}
