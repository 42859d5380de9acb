using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace AccountConfig
{
    /// <summary>
    /// The receiver's answer to a configure request (WM_ConfigCRStatus), read from the message's
    /// LParam.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ConfigCRStatusParams
    {
        public int result;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string preservedRequestID;
    }

    /// <summary>
    /// One store in the account list the module shows.
    /// </summary>
    public class AccountDetails
    {
        public string storeName;
        public string storeID;
        public string storeURL;
        public string ctxAccountId;
        public bool enabled;
        public bool isCurrentStore;
        public bool allAccounts;

        /// <summary>
        /// Account id per service record id, from the receiver's stores (HKCU
        /// Software\Obrotro\Dazzle\Sites\&lt;store&gt; values SRID and AccountId).
        /// </summary>
        public static Dictionary<string, string> GetCtxAccountIds()
        {
            var accountIds = new Dictionary<string, string>();
            using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Sites"))
            {
                foreach (string name in sites?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey site = sites.OpenSubKey(name))
                    {
                        if (site?.GetValue("SRID") is string srId && site.GetValue("AccountId") is string accountId)
                        {
                            accountIds[srId] = accountId;
                        }
                    }
                }
            }
            return accountIds;
        }
    }

    public class GetAccountsCallbackPayload
    {
        public List<AccountDetails> accounts;
    }

    /// <summary>
    /// Answer to a page request: a payload on success, or an error code and message.
    /// </summary>
    public class AccountConfigCallbackResponse
    {
        public bool success;
        public object payload;
        public int errorCode;
        public string errorMessage;
        public string errorDetails;

        public static AccountConfigCallbackResponse GenerateSuccessCallbackPayload(object payload)
        {
            return new AccountConfigCallbackResponse { success = true, payload = payload };
        }

        public static AccountConfigCallbackResponse GenerateFailureCallbackPayload(int errorCode, string errorMessage, string errorDetails)
        {
            return new AccountConfigCallbackResponse { errorCode = errorCode, errorMessage = errorMessage, errorDetails = errorDetails };
        }
    }

    /// <summary>
    /// The account information the receiver sends (WM_AccountInfo): JSON with the accounts it
    /// knows and which one the user chose.
    /// </summary>
    public class AccountInfo
    {
        private JObject _accountInfo;

        public void ClearAccountInfo()
        {
            _accountInfo = null;
        }

        public void HandleAccountInfo(string accountInfo)
        {
            _accountInfo = JObject.Parse(accountInfo);
        }

        public string GetSelectedAccountId()
        {
            return (string)_accountInfo?["accounts"]?.FirstOrDefault(account => (bool?)account["selected"] == true)?["accountId"];
        }
    }
}
