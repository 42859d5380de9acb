/*
 * Declares the bridge's calls in two groups: methods the page invokes on native code to deliver
 * results, traces and crypto requests, and methods native code uses to forward requests to the
 * page. Results of forwarded requests come back later through the first group, matched by the id
 * passed along, not as return values; only the three crypto methods return data directly.
 */
namespace AuthmanLite
{
    public interface IAuthmanliteMainBridge
    {
        #region methods AML exposed to Native

        void fetchWithCallback(string callBackId, string inputJSON);
        void openLoginUrl(string jsonParams);
        void SetResponse(string amlResponseReceived);
        void SetResponseWithToken(string amlResponseReceived);
        void SetLoggedOffComplete(string id, string webLogoffUrl);
        void WriteAMLTrace(string traceKind, string message);
        string Encrypt(string storeConfigUrl, string token);
        string Decrypt(string storeConfigUrl, string token);
        /// <summary>
        /// Takes one parameter string, unlike Encrypt and Decrypt, which also take the store URL.
        /// </summary>
        string DecryptV2(string jsonParams);
        void SetLoggedOnState(string id, string response);
        void AuthmanLiteReady();
        void RefreshTokenFlowTriggered(string referenceUri, string id);
        void getCachedPrimaryTokenEntryComplete(string id, string token);
        void getCachedOIDCTokensEntryComplete(string id, string token);

        #endregion

        #region methods which forwards the call to AuthmanLite

        void IsLoggedOnToAuthService(string tokenServiceUrl, string id);
        void InformAMLAboutExit(string stateContext, string referenceUri, string webViewType);
        void ClearStorage(string id);
        void LogOff(string id, string referenceUri);
        void SendReceiveWithToken(string requestParams, string body, string headers, string id);
        void SendReceive(string requestParams, string body, string headers, string id);
        void SetStoreConfiguration(string accountInfo);
        void GetCachedPrimaryTokenEntry(string id, string tokenInputParams);
        void getCachedOIDCTokensEntry(string id, string tokenInputParams);
        void storePrimaryTokenEntry(string id, string token);
        void storeOIDCTokensEntry(string id, string token);

        #endregion
    }
}
