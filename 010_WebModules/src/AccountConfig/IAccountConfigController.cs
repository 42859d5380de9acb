using System.Collections.Generic;
using Dazzle.Browsers;

namespace AccountConfig
{
    /// <summary>
    /// The account-configuration web module (add account, account list, views of the app window),
    /// running in the web-modules browser next to the sign-in library.
    /// </summary>
    public interface IAccountConfigController
    {
        IGalretiaWebBrowser AccountConfigView { get; }

        Dictionary<string, string> GetAccountConfigInitData();

        void SwitchView(string viewName);

        void StartAddAccountFlow();

        void HandleConfigCRResponse(int result, string preservedRequestId);

        void ProcessAccountInfoFromReceiver(string accountInfo);

        AccountMigration GetAccountMigrationInstance();

        void Dispose();
    }
}
