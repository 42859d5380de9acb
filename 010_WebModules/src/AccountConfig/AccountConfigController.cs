using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dazzle;
using Dazzle.BaseClassLibrary;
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
