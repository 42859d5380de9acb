// Stand-in for the managed shim over the native receiver (the tray program's DLL): registration of the
// self-service window, menus, service records, token-service URLs, progress and launch boxes, VPN and
// zone queries. There is no receiver here: the shim keeps what it is told in this process, so later
// queries answer from it. The primary store is the service-record id of the first store record it was
// given (the SRID element of a discovery document, or the id after ';' of a "PNA..." record). Like the receiver,
// it writes a store record's GUID (here its service-record id) to the record's Properties key, where the
// store client reads "storeGuid".
// A store's network location is worked out from its address (local or private network, else remote); zone 0 (local machine).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Shims
{
    public static class AppReceiver
    {
        private static readonly object Lock = new object();
        private static readonly List<KeyValuePair<string, string>> ServiceRecords = new List<KeyValuePair<string, string>>();
        private static readonly Dictionary<string, string> TokenServiceUrls = new Dictionary<string, string>();
        private static readonly Dictionary<string, bool> Accounts = new Dictionary<string, bool>();
        private static readonly Dictionary<uint, string> Boxes = new Dictionary<uint, string>();
        private static uint lastBoxId;

        public static IntPtr RegisteredWindow { get; private set; }
        public static bool LoggedOn { get; private set; }

        public static void Noop()
        {
        }

        public static int RJH_GetStatus()
        {
            return RegisteredWindow == IntPtr.Zero ? 0 : 1;
        }

        public static bool RegisterAppMonitor(IntPtr windowHandle, string title, bool wantConfig, bool wantLoginLogoffCallback,
            bool selfServiceMode, string launchMenu, string configMenu, string exitMenu, string deletePasswordsMenu, string refreshMenu)
        {
            RegisteredWindow = windowHandle;
            return windowHandle != IntPtr.Zero;
        }

        public static void UnRegisterAppMonitor()
        {
            RegisteredWindow = IntPtr.Zero;
        }

        public static void RegisterMenu(int menuItem)
        {
        }

        public static bool AppReceiverLogonMenu(bool logon)
        {
            LoggedOn = logon;
            return RegisteredWindow != IntPtr.Zero;
        }

        public static void ServiceRecordUpdate(string serviceRecord)
        {
            string id = ServiceRecordId(serviceRecord);
            lock (Lock)
            {
                int i = ServiceRecords.FindIndex(r => r.Key == id);
                if (i >= 0)
                    ServiceRecords[i] = new KeyValuePair<string, string>(id, serviceRecord);
                else
                    ServiceRecords.Add(new KeyValuePair<string, string>(id, serviceRecord));
            }
            if (id.Length > 0 && !serviceRecord.StartsWith("PNA"))
            {
                using (RegistryKey properties = Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\Receiver\SR\Store\" + id + @"\Properties"))
                {
                    if (properties.GetValue("storeGuid") == null)
                        properties.SetValue("storeGuid", id);
                }
            }
        }

        public static void ServiceRecordRemove(string serviceRecordId)
        {
            lock (Lock)
            {
                ServiceRecords.RemoveAll(r => r.Key == serviceRecordId);
                TokenServiceUrls.Remove(serviceRecordId ?? "");
            }
        }

        public static void SetTokenServiceURL(string accountId, string url)
        {
            lock (Lock)
                TokenServiceUrls[accountId ?? ""] = url;
        }

        public static void GetPrimaryStore(StringBuilder primaryStoreID, int size)
        {
            string id;
            lock (Lock)
                id = ServiceRecords.Select(r => r.Key).FirstOrDefault(k => !string.IsNullOrEmpty(k)) ?? "";
            primaryStoreID.Clear();
            primaryStoreID.Append(id.Length < size ? id : id.Substring(0, Math.Max(0, size - 1)));
        }

        private static string ServiceRecordId(string serviceRecord)
        {
            if (string.IsNullOrEmpty(serviceRecord))
                return "";
            if (serviceRecord.StartsWith("PNA"))
                return serviceRecord.Substring(serviceRecord.LastIndexOf(';') + 1);
            Match m = Regex.Match(serviceRecord, @"<(?:\w+:)?SRID>\s*([^<]*?)\s*</(?:\w+:)?SRID>");
            return m.Success ? m.Groups[1].Value : "";
        }

        public static bool ConfigureCloudStoreFromAccountConfig(string roamingAccountsXML, string roamingAccountsUrl, string digest)
        {
            return !string.IsNullOrEmpty(roamingAccountsXML) && Uri.IsWellFormedUriString(roamingAccountsUrl, UriKind.Absolute);
        }

        public static bool ConfigureCustomPortalFromAccountConfig(string storeUrl)
        {
            return Uri.IsWellFormedUriString(storeUrl, UriKind.Absolute);
        }

        public static bool ConfigureCR(string url, int option, int windowHandle, string preservedRequestID)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        public static bool StartConfigWizard()
        {
            return RegisteredWindow != IntPtr.Zero;
        }

        public static bool EnableAccount(string id, bool option)
        {
            lock (Lock)
            {
                if (!ServiceRecords.Any(r => r.Key == id))
                    return false;
                Accounts[id] = option;
                return true;
            }
        }

        public static void TrustAccount(string accId, bool accept)
        {
            lock (Lock)
                Accounts[accId ?? ""] = accept;
        }

        public static void SendNotificationToClients()
        {
        }

        public static bool PopupNewApps(IntPtr windowHandle, string title, string message)
        {
            return RegisteredWindow != IntPtr.Zero;
        }

        public static void Bubble(string title, string text)
        {
        }

        public static bool SyncWebSaasAppEntitlementStatus(bool isWebSaasAppEntitlement)
        {
            return RegisteredWindow != IntPtr.Zero;
        }

        public static bool IsUsingLegacyVpn()
        {
            return false;
        }

        /// <summary>
        /// Where a store is, from its address: on this machine or a private network = LOCAL (1), elsewhere = REMOTE (4);
        /// an address that does not resolve is not located (false, 0).
        /// </summary>
        public static bool GetNetworkLocationForStore(string store, ref uint location)
        {
            location = 0;
            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(Uri.TryCreate(store, UriKind.Absolute, out Uri uri) ? uri.Host : store);
            }
            catch (Exception)
            {
                return false;
            }
            if (addresses.Length == 0)
            {
                return false;
            }
            byte[] a = addresses[0].MapToIPv4().GetAddressBytes();
            bool local = IPAddress.IsLoopback(addresses[0]) || a[0] == 10 || (a[0] == 172 && (a[1] & 0xF0) == 16) || (a[0] == 192 && a[1] == 168);
            location = local ? 1u : 4u;
            return true;
        }

        public static bool GetCurrentGatewayforStore(string store, StringBuilder gatewayURL)
        {
            return false;
        }

        /// <summary>VPN start: no VPN plug-in is installed here, so the answer is "not configured" (-1).</summary>
        public static int ConnectivityCheck(bool startVpn)
        {
            return -1;
        }

        public static int GetUrlZone(string url)
        {
            return 0;
        }

        public static bool IsJavaScriptEnabledInZone(uint zone)
        {
            return true;
        }

        public static bool IsIEESCEnabled(bool userAdmin)
        {
            return false;
        }

        /// <summary>Log-off with a prompt: no receiver UI to ask, so the log-off goes ahead.</summary>
        public static bool AppReceiverLogoff()
        {
            LoggedOn = false;
            return true;
        }

        public static void AppReceiverForceLogoff()
        {
            LoggedOn = false;
        }

        public static void AppReceiverLogoffVPN()
        {
        }

        public static IntPtr SafeWindow_FindWindow(string className, string windowName)
        {
            return IntPtr.Zero;
        }

        public static uint ShowProgressNotification(string message, string details, string transactionId, string iconPath, string title, int isCloudAccount)
        {
            return OpenBox(transactionId);
        }

        public static uint ShowLaunchBox(string resourceName, string message, string transactionId)
        {
            return OpenBox(transactionId);
        }

        public static void UpdateLaunchBox(uint id, uint progressCount, string message, string details, string transactionId)
        {
        }

        public static void CloseProgressNotification(uint id, string transactionId)
        {
            lock (Lock)
                Boxes.Remove(id);
        }

        public static void CloseLaunchBox(uint id, string transactionId)
        {
            CloseProgressNotification(id, transactionId);
        }

        public static void NotifyLaunchError(string transactionId, string errorMessage)
        {
            lock (Lock)
                foreach (uint id in Boxes.Where(b => b.Value == transactionId).Select(b => b.Key).ToList())
                    Boxes.Remove(id);
        }

        private static uint OpenBox(string transactionId)
        {
            lock (Lock)
            {
                Boxes[++lastBoxId] = transactionId ?? "";
                return lastBoxId;
            }
        }
    }
}
