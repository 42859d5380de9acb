using Dazzle.Browsers;
using Dazzle.BaseClassLibrary;
using System;
using System.Collections.Generic;

namespace AuthmanLite
{
    //For all interactions related to AuthmanLite component (including Proxy Authentication) this is the go-to place.
    //A single instance of AuthmanLite would be shared across when user used different stores to identify itself
    public interface IAuthmanLiteController
    {
        /// <summary>
        /// This is the instance of the IGalretiaWebView(a.k.a GalretiaWebBrowser) webview which would be used to hold AuthmanLite's default login view
        /// </summary>
        IGalretiaWebBrowser AuthmanliteLoginView { get; set; }

        /// <summary>
        /// Store Hosting Window's visibility state so that it can be restored after the silent login flow is completed
        /// </summary>
        WindowVisibilityState StoredHostWindowVisibilityState { get; set; }

        /// <summary> Gets AuthmanLite Ready state. </summary>
        bool IsAuthmanLiteReady { get;  set; }

        /// <summary> An event which will be triggered when the AuthmanLite is fully initialized and java script is loaded on AML.html page. </summary>
        event EventHandler AuthmanLiteReadyEvent;

        /// <summary> An event which will be triggered when the refresh flow is triggered and the RF logout page is loaded. </summary>
        event EventHandler RefreshFlowTriggeredEvent;

        /// <summary> An event which will be triggered when the refresh flow successfully logs in the user. </summary>
        event EventHandler UserLoggedInEvent;

        /// <summary> Gets or sets the store reference uri. </summary>
        string referenceUri { get; set; }

        /// <summary>
        /// Gets a value indicating whether the silent login is in progress. Due to auth service limitations we cannot run this multiple times in parallel.
        ///  Now we queue the other request until the silent login flow is finished. Only use this to browser in/out for single thread use 
        /// </summary>
        bool IsSilentLoginInProgress { get; set; }

        /// <summary>
        /// Sends a call to AuthmanLite Asking it to Clear the State (Session, Cookies, Cookie Container of the webview..etc)
        /// </summary>
        void ClearState(IAMLRequestContext reqContext = null);

        /// <summary>
        /// Sends the call to AuthmanLite Asking it to call the signal refresh service to trigger a logoff.
        /// </summary>
        /// <param name="referenceUri"></param>
        /// <param name="reqContext"></param>
        void ClearStateForStore(string referenceUri, IAMLRequestContext reqContext = null);

        /// <summary>Hides the login window.</summary>
        /// <param name="action"></param>
        void HideLoginWindow(LoginPageAction action = LoginPageAction.None);

        /// <summary>
        /// Communication Controller Method: This sends a request to AuthmanLite with all the required details to generate the request, sign it send the request and wait for the response for a maximum of amount of time.
        /// </summary>
        /// <param name="requestParamsString"> The request parameters string. </param>
        /// <param name="body">        The body. </param>
        /// <param name="headers">             The headers to be sent along with the request. </param>
        /// <returns></returns>
        IAMLResponse SendReceive(string requestParamsString, string body, string headers, IAMLRequestContext context = null);

        /// <summary>
        /// Communication Controller Method: This sends a request to AuthmanLite with all the required details to generate the request, sign it send the request and wait for the response for a maximum of amount of time.
        /// </summary>
        /// <param name="requestParamsString"> The request parameters string. </param>
        /// <param name="body">        The body. </param>
        /// <param name="headers">             The headers to be sent along with the request. </param>
        /// <returns></returns>
        System.Threading.Tasks.Task<IAMLResponse> SendReceiveAsync(string requestParamsString, string body, string headers, IAMLRequestContext context = null);

        /// <summary>
        /// Communication Controller Method: This sends a request to AuthmanLite with all the required details to generate the request, sign it send the request and wait for the response for a maximum of amount of time.
        /// </summary>
        /// <param name="requestParamsString"> The request parameters string. </param>
        /// <param name="body">        The body. </param>
        /// <param name="headers">             The headers to be sent along with the request. </param>
        /// <returns></returns>
        System.Threading.Tasks.Task<IAMLResponse> SendReceiveAsyncWithToken(string requestParamsString, string body, string headers, IAMLRequestContext context = null);

        /// <summary>Shows the login window.</summary>
        /// <param name="param">The login params.</param>
        void ShowLoginWindow(string param);

        /// <summary>
        /// Sets the aml response.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="amlResponse">The aml response.</param>
        void SetResponse(string id, IAMLResponse amlResponse);

        /// <summary>
        /// When user came to know that authentication is completed the login page send the notification back to AuthmanLite asking the native app to exit the webview.
        /// </summary>
        /// <param name="stateContext"></param>
        /// <param name="action"></param>
        void ExitLoginPage(string stateContext, LoginPageAction action);

        /// <summary>
        /// Sends the log off url response. This triggers complete logoff and refresh tokens got revoked.
        /// </summary>
        /// <param name="id">      The identifier.</param>
        /// <param name="webLogoffUrl">The web logoff url.</param>
        void SetLoggedOffComplete(string id, string webLogoffUrl);


        /// <summary>
        /// Sends the login complete if the user came to know about the refresh flow login complete.
        /// </summary>
        /// <param name="id">      The identifier.</param>
        /// <param name="response">The web logoff url.</param>
        void SetLoggedOnState(string id, string response);

        /// <summary>
        /// Gets the Logged On State from the service
        /// </summary>
        /// <param name="tokenServiceUrl"></param>
        /// <param name="reqContext"></param>
        /// <returns></returns>
        bool IsLoggedOnToAuthService(string tokenServiceUrl, IAMLRequestContext reqContext = null);

        /// <summary>
        /// Called when the native app aslking AML to exit.
        /// </summary>
        void CleanExit();

        /// <summary>
        /// Called by the native app, when the hosting app is closed prior the exit webview call
        /// </summary>
        /// <param name="stateContext"></param>
        void HostWindowClosed(string stateContext);

        /// <summary>
        /// Called when AuthmanLite is ready. Now AuthmanLite can call services and perform tasks
        /// </summary>
        void AuthmanLiteReady();

        /// <summary>
        /// Called by the AuthmanLite to announce that refreh flow is triggered. The user will be seeing the RF logout page if triggered.
        /// </summary>
        /// <param name="referenceUri">The Store Reference Uri</param>
        /// <param name="id"></param>
        void RefreshTokenFlowTriggered(string referenceUri, string id);

        /// <summary>
        /// Sets the store configuration.
        /// </summary>
        /// <param name="accountInfo">The account information.</param>
        void SetStoreConfiguration(string accountInfo, IAMLRequestContext reqContext = null);

        /// <summary>
        /// Gets the initialize data. This is called while loading the aml.html page. page waits till this method call completes
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetAMLInitData();

        /// <summary>
        /// Releases the resources held by the controller.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Loads the web logoff url.
        /// </summary>
        void LoadWebLogoffUrl();

        /// <summary>
        /// Method called by the authmanlite Web Session Manager to inform native app to call exit
        /// </summary>
        /// <param name="stateContext"></param>
        void InformAMLAboutExit(string stateContext);

        /// <summary>
        /// Sends the response to AML which it requested for fetching the cached primary token using the uuid entry URI.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="response"></param>
        void getCachedPrimaryTokenEntryComplete(string id, string response);

        /// <summary>
        /// Requests the AML to give us the primary token for the given UUID returns the Response Received on another call.
        /// </summary>
        /// <param name="tokenMessage"></param>
        /// <param name="reqContext"></param>
        string getCachedPrimaryTokenEntry(string tokenMessage, IAMLRequestContext reqContext = null);
        
        /// <summary>
        /// Sends the response to AML which it requested for fetching the cached tokens using the uuid entry URI.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="response"></param>
        void getCachedOIDCTokensEntryComplete(string id, string response);

        /// <summary>
        /// Requests the AML to give us the cached oidc tokenfor the given UUID returns the Response Received on another call.
        /// </summary>
        /// <param name="tokenMessage"></param>
        /// <param name="reqContext"></param>
        string getCachedOIDCTokensEntry(string tokenMessage, IAMLRequestContext reqContext = null);

        /// <summary>
        /// Sends the primary token to AML so it knows to cache this token and send it back to the local system for caching
        /// </summary>
        /// <param name="token"></param>
        void StorePrimaryTokenInAML(string token, IAMLRequestContext reqContext = null);

        /// <summary>
        /// Sends the OIDC token to AML so it knows to cache this token and send it back to the local system for caching
        /// </summary>
        /// <param name="token"></param>
        void StoreOIDCTokenInAML(string token, IAMLRequestContext reqContext = null);
    }
}
