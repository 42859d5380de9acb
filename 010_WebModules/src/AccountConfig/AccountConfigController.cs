using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Browsers;
using Dazzle.Logger;
using Newtonsoft.Json;

namespace AccountConfig
{
    /// <summary>
    /// Native side of the account-configuration module: tells the page which view to show and
    /// passes the receiver's answers to it; the page calls back through the host object
    /// "accountConfigNative" to add an account or read the account list.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AccountConfigController : IAccountConfigController
    {
        /// <summary>
        /// Common name of the client certificate the receiver reported for the store being added.
        /// </summary>
        public static string certCommonName;

        /// <summary>
        /// Gives the page the account list; set by the app, which owns the stores.
        /// </summary>
        public static Func<AccountConfigCallbackResponse> GetAccountDetails;

        /// <summary>
        /// Asks the receiver to add a store (url, option, window handle, request id); set by the
        /// app, which holds the receiver. The receiver answers with WM_ConfigCRStatus.
        /// </summary>
        public static Func<string, int, int, string, bool> ConfigureCR;

        private readonly ICallsToJavascript _callsToJs;

        private readonly IHostIndexControls _hostIndexControl;

        private readonly AccountMigration _accountMigration;

        public IGalretiaWebBrowser AccountConfigView { get; private set; }

        public AccountConfigController(IHostIndexControls wpfRoot, IGalretiaWebBrowser view, ICallsToJavascript callsToJs)
        {
            Tracer.AccountConfig.Trace("Initializing account config module...");
            _hostIndexControl = wpfRoot;
            AccountConfigView = view;
            _callsToJs = callsToJs;
            _accountMigration = new AccountMigration(callsToJs);
            AccountConfigView.SetJavaScriptObjectRepository(this, "accountConfigNative");
        }

        /// <summary>
        /// Adds a store to the receiver with no page shown.
        /// </summary>
        public static bool ConfigureNewAccountWithoutUI(string configUrl, bool isDiscoveredByEmail, string sourceAddress, string configuredByAdmin = "false")
        {
            Tracer.AccountConfig.Trace("Configuring account {0} without UI (by email: {1}, source: {2}, by admin: {3})", configUrl, isDiscoveredByEmail, sourceAddress, configuredByAdmin);
            return ConfigureCR?.Invoke(configUrl, 0, 0, string.Empty) ?? false;
        }

        /// <summary>
        /// Answers "get the discovery document again" for a cloud store as the module does (status, payload): the
        /// endpoints named in the store's discovery document and its endpoint lists, and the account's roaming accounts
        /// document; status 1 with the error when the store does not answer.
        /// </summary>
        public static string RefreshDiscoveryDoc(string discoveryUrl)
        {
            Tracer.AccountConfig.Trace("Getting the discovery document of {0} for its account configuration", discoveryUrl);
            var endpoints = new Dictionary<string, string> { [Config.discoveryDocument] = discoveryUrl };
            var discovery = HTTPFetch.SendSimpleRequest(discoveryUrl);
            if (string.IsNullOrEmpty(discovery))
            {
                return JsonConvert.SerializeObject(new { status = "1", payload = new { errorCode = "1", errorDescription = discoveryUrl } });
            }
            var document = XDocument.Parse(discovery);
            foreach (var element in document.Root.Elements())
            {
                if (element.Name.LocalName == "EndpointsService")
                {
                    endpoints[(string)element.Attribute("name")] = element.Value;
                    continue;
                }
                if (element.Name.LocalName == "AuthEnd-point")
                {
                    endpoints[Config.authEndpointUrl] = element.Value;
                }
                // The store's and the auth endpoint lists name their endpoints by id.
                if (element.Name.LocalName.EndsWith("End-point", StringComparison.Ordinal))
                {
                    foreach (var endpoint in XDocument.Parse(HTTPFetch.SendSimpleRequest(element.Value) ?? "<endpoints/>").Root.Elements())
                    {
                        endpoints[(string)endpoint.Attribute("id")] = (string)endpoint.Element(endpoint.Name.Namespace + "url");
                    }
                }
            }
            endpoints[Config.serviceRecordId] = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "SRID")?.Value;
            var payload = new
            {
                endpointsInfo = endpoints,
                parsedAccountsXML = new Dictionary<string, string> { ["discoveryURL"] = discoveryUrl },
                rawAccountsXML = HTTPFetch.SendSimpleRequest("https://" + new Uri(discoveryUrl).Host + "/Obrotro/Roaming/Accounts"),
                digest = string.Empty
            };
            return JsonConvert.SerializeObject(new { status = "0", payload });
        }

        public Dictionary<string, string> GetAccountConfigInitData()
        {
            return new Dictionary<string, string>
            {
                ["configAccountFromSelfService"] = Config.ConfigAccountFromSelfService.ToString(),
                ["accountMigrationEnabled"] = Config.AccountMigrationEnabled.ToString(),
                ["certCommonName"] = certCommonName ?? string.Empty
            };
        }

        public void SwitchView(string viewName)
        {
            _callsToJs.invokeScriptAsync("switchView", viewName);
        }

        public void StartAddAccountFlow()
        {
            _callsToJs.invokeScriptAsync("startAddAccountFlow");
        }

        public void HandleConfigCRResponse(int result, string preservedRequestId)
        {
            _callsToJs.invokeScriptAsync("handleConfigCRResponse", result, preservedRequestId);
        }

        public void ProcessAccountInfoFromReceiver(string accountInfo)
        {
            _callsToJs.invokeScriptAsync("processAccountInfo", accountInfo);
        }

        public AccountMigration GetAccountMigrationInstance()
        {
            return _accountMigration;
        }

        #region Called by the page

        /// <summary>
        /// Adds the store the user typed; the receiver's answer comes back with the request id.
        /// </summary>
        public bool configureAccount(string storeUrl, string requestId)
        {
            return ConfigureCR?.Invoke(storeUrl, 0, (int)_hostIndexControl.SspHandle, requestId) ?? false;
        }

        public string getAccounts()
        {
            return JsonConvert.SerializeObject(GetAccountDetails?.Invoke()
                ?? AccountConfigCallbackResponse.GenerateFailureCallbackPayload(103, "No account source", string.Empty));
        }

        #endregion

        public void Dispose()
        {
            Tracer.AccountConfig.Trace("Closing account config module");
            AccountConfigView = null;
        }
    }
}
