using System;
using System.Diagnostics;
using System.Text;
using BrandingHelper;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Credentials;
using Dazzle.Launcher;
using Dazzle.Logger;
using Dazzle.Model;
using Application = System.Windows.Forms.Application;

namespace Dazzle.AppMonitor.Helper
{
    /// <summary>
    /// Defines a Win32 message ID constant
    /// To add new message IDs to the 'self service UI' &lt;-&gt; Receiver.DLL interface:
    /// Define them here,
    /// ...and in ReceiverDLL.cpp
    /// </summary>
    /// <remarks>Cannot be an enum because we need to expose to C++</remarks>
    public class Receiver
    {
        // Matches windows definition of WM_USER
        static bool initted;
        /// <summary>
        /// The message IDs below are offsets from this base and must match the native side's values
        /// exactly, or commands are misrouted.
        /// </summary>
        public const int WM_USER = 0x0400;

        // Our specificly named message numbers
        public const int WM_Register_Menu = (WM_USER + 100);
        public const int WM_Execute_Menu = (WM_USER + 101);
        public const int WM_BubbleClick = (WM_USER + 102);
        public const int WM_AppReceiverExited = (WM_USER + 103);
        public const int WM_AppReceiverStarted = (WM_USER + 104);
        public const int WM_ExitApp = (WM_USER + 105);
        public const int WM_UpdateConfig = (WM_USER + 106);
        public const int WM_LaunchCancelled = (WM_USER + 107);
        /// <summary>
        /// Values 108 to 112 are skipped here; a new message must not reuse one the native side
        /// already handles.
        /// </summary>
        public const int WM_ConfigCRStatus = (WM_USER + 113); // configurecr status
        public const int WM_AccountInfo = (WM_USER + 114); // accountinfo status
        public const int WM_CertCommonName = (WM_USER + 115);

        // User data for the WM_Execute_Menu message
        public const int MenuItem_SelectApps = 100;
        public const int MenuItem_StreamingStatus = 101;
        public const int MenuItem_ConfigFarms = 102;
        public const int MenuItem_Exit = 103;
        public const int MenuItem_Pause = 104;
        public const int MenuItem_Resume = 105;
        public const int MenuItem_DeletePasswords = 106;
        public const int MenuItem_RefreshApps = 107;

        // alert the app UI that the launch was cancelled, i.e. CR chose not to run the launch
        // Called by the appReceiver

        #region Startup/registration and stuff connected to CR

        /// <summary>
        /// Call this to register with the receiver01
        /// </summary>
        /// <param name="windowHandle">The window that receives commands from the receiver</param>
        /// <returns>True if registeration completes successfully</returns>
        public static bool Register(IntPtr windowHandle)
        {
            // Menus are only requested outside dual-plugin mode; login/logoff callbacks are never
            // requested through this overload.
            return Register(windowHandle, true, false, !Config.DualPlugin);
        }

        private static void CheckInited()
        {
            if (!initted)
            {
                // Set before the probe, so a failing Noop is logged once and never retried; later
                // calls still go to the receiver and fail in their own catch.
                initted = true;
                try
                {
                    BaseClassLibrary.Shims.AppReceiver.Noop();
                }
                catch (Exception e)
                {
                    Logger.Tracer.Misc.Error(e, "Receiver DLL not callable");
                }
            }
        }

        public static bool Register(IntPtr windowHandle, bool wantConfig, bool wantLoginLogoffCallback, bool wantMenus)
        {
            CheckInited();
            // Every registration attempt clears the test-jig flag, so it never survives a
            // re-register.
            Debug_PretendNoAR = false; // Flag used by a're you launching without it' feature

            try
            {
                AppReceiver.RJH_GetStatus();

                string menu, config, exit, delPassword, refresh;
                // A null entry leaves that menu item off; with wantMenus false the plugin still
                // registers but shows no menus.
                if (wantMenus) // value of false will not show the menu but will set state to receiver
                {
                    // HideSSPLaunch swaps the launch entry for a refresh entry; exactly one of
                    // menu and refresh is non-null here.
                    if (Config.HideSSPLaunch)
                    {
                        menu = null;
                        refresh = AMResource.REFRESH;
                    }
                    else
                    {
                        menu = AMResource.cr_launchDazzle;
                        refresh = null;
                    }

                    if (Config.HideEditStoresDialog)
                        config = null;
                    else
                        config = AMResource.cr_Config;

                    exit = AMResource.cr_Exit;
                    delPassword = AMResource.cr_delPasswords;
                }
                else
                {
                    // Just register app monitor
                    menu = null;
                    config = null;
                    exit = null;
                    delPassword = null;
                    refresh = null;
                }

                // RegisteredWithReceiver holds whatever the receiver returns; the watchdog reads
                // it to decide whether the plugin may be considered idle.
                Config.RegisteredWithReceiver = AppReceiver.RegisterAppMonitor(
                    windowHandle,
                    AMResource.cr_pluginTitle,
                    wantConfig,
                    wantLoginLogoffCallback,
                    Config.SelfServiceMode,
                    menu,
                    config,
                    exit,
                    delPassword,
                    refresh);


                AppReceiver.RJH_GetStatus();
                Tracer.Misc.Trace("Reciever.Register status={0}", Config.RegisteredWithReceiver);
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "ReceiverDLL Register failed");
                // A throw anywhere in the try, including the status calls after registration,
                // leaves the plugin marked unregistered.
                Config.RegisteredWithReceiver = false;
            }
            return Config.RegisteredWithReceiver;
        }

        /// <summary>
        /// Call this to unregister from the receiver (remove the tray icon, rainbow mouse)
        /// </summary>
        public static void UnRegister()
        {
            CheckInited();

            Debug_PretendNoAR = false; // Flag used by a're you launching without it' feature

            try
            {
                // Windows will unregister you when you exit msie
                LaunchProgressUI.HideAll();
                // In dual-plugin mode the receiver keeps the registration, yet the local flag
                // below is cleared regardless.
                if (!Config.DualPlugin) // leave the reciver registration on exit (prevent flickering)
                {
                    AppReceiver.UnRegisterAppMonitor();
                }
            }
            catch(Exception e)
            {
                Logger.Tracer.Misc.Error(e, "ReceiverDLL UnRegister failed");
            }
            // Cleared even if the native call failed, so callers gated on registration stop
            // calling the receiver.
            Config.RegisteredWithReceiver = false;
        }

        /// <summary>
        /// Call this to configure Cloud Store from the Account Config Object
        /// </summary>
        /// <param name="roamingAccountsXML">The xml for the account</param> 
        /// <param name="roamingAccountsUrl">The url for the account</param> 
        /// <returns>True if completed successfully</returns>
        internal static bool ConfigureCloudStoreFromAccountConfig(string roamingAccountsXML, string roamingAccountsUrl)
        {
            try
            {
                // The third argument is always passed empty.
                return AppReceiver.ConfigureCloudStoreFromAccountConfig(roamingAccountsXML, roamingAccountsUrl, "");
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in ConfigureCloudStoreFromAccountConfig");
            }
            return false;
        }

        /// <summary>
        /// Call this to configure a custom portal from the Account Config Object
        /// </summary>
        /// <param name="storeUrl">The url for the account</param> 
        /// <returns>True if completed successfully</returns>
        internal static bool ConfigureCustomPortalFromAccountConfig(string storeUrl)
        {
            try
            {
                return AppReceiver.ConfigureCustomPortalFromAccountConfig(storeUrl);
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in ConfigureCustomPortalFromAccountConfig");
            }
            return false;
        }

        #endregion Startup/registration and stuff connected to CR


        #region Misc calls to Shim

        /// <summary>
        /// Call this to popup a 'you've got new apps' style message
        /// </summary>
        /// <param name="windowHandle">The plugin window, so you click it</param>
        /// <param name="message"></param>
        /// <returns>True if completed successfully</returns>
        public static bool PopupNewAppsBubble(IntPtr windowHandle, string message)
        {
            // An empty message throws ArgumentNullException too, before any receiver call; this is
            // the only method here that throws to its caller by design.
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException("message");

            CheckInited();
            try
            {
                return AppReceiver.PopupNewApps(windowHandle, BrandingHelper.BrandingHelper.BrandName, message);
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in CR popup");
            }

            return false;
        }

        /// <summary>
        /// Call this to force the menu to be registered agai...
        /// </summary>
        internal static void RegisterMenu()
        {
            // Silently does nothing when not registered; a menu can only be re-added to an
            // existing registration.
            if (Config.RegisteredWithReceiver)
            {
                try
                {
                    AppReceiver.RegisterMenu((int)BaseClassLibrary.MenuItemType.LaunchSelfService);
                }
                catch (Exception e)
                {
                    Logger.Tracer.Misc.Error(e, "Error in CR register menu");
                }
            }
        }

        /// <summary>
        /// Use a native toastnotification which is credsignored
        /// </summary>
        /// <param name="title">title</param>
        /// <param name="text">contents</param>
        internal static void ShowInfomationBubble(string title, string text)
        {
            CheckInited();
            try
            {
                AppReceiver.Bubble(title, text);
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in CR popup");
            }
        }

        /// <summary>
        /// Registers a servicerecord with AppMonitor plugin / AppReceiver / Credmanager - so UI can be constructed for entitlements
        /// from multiple stores. Very magical. Tell CR as well.
        /// </summary>
        /// <param name="serviceRecord"></param>
        internal static void ServiceRecordUpdate(string serviceRecord)
        {
            // Updates are dropped, not queued, while unregistered; they are not replayed when
            // registration returns.
            if (Config.RegisteredWithReceiver)
            {
                try
                {
                    AppReceiver.ServiceRecordUpdate(serviceRecord);
                }
                catch (Exception e)
                {
                    Logger.Tracer.Misc.Error(e, "Error in CR ServiceRecordUpdate");
                }
            }
        }

        internal static void SetTokenServiceURL(string accountId, string url)
        {
            try
            {
                AppReceiver.SetTokenServiceURL(accountId, url);
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, string.Format("Error in updating token service url for provider id: {0}", accountId));
            }
        }

        /// <summary>
        /// Removes a service record from the receiver registration.
        /// </summary>
        /// <param name="serviceRecordId"></param>
        internal static void ServiceRecordRemove(string serviceRecordId)
        {
            if (Config.RegisteredWithReceiver)
            {
                try
                {
                    // The record id is written into the trace.
                    Tracer.Misc.Trace("Removing Service Record: " + serviceRecordId);
                    AppReceiver.ServiceRecordRemove(serviceRecordId);
                }
                catch (Exception e)
                {
                    Logger.Tracer.Misc.Error(e, "Error in CR ServiceRecordUpdate");
                }
            }
        }

        // Couple of APIs for runtimes/installer to discover network location and current gateway

        internal static bool GetNetworkLocationForStore(string store, ref NetworkLocation location)
        {
            bool success = false;
            try
            {
                // If the native call throws, location keeps the caller's value and false is
                // returned.
                uint returnVal = 0;
                success = AppReceiver.GetNetworkLocationForStore(store, ref returnVal);
                // The raw uint is cast unchecked, so a value outside NetworkLocation's members
                // still passes through.
                location = (NetworkLocation)returnVal;
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in GetNetworkLocationForStore");
            }
            return success;
        }

        /// <summary>
        /// returns the current gateway used by Obrotro Receiver
        /// </summary>
        /// <param name="gatewayURL">String builder into which the gateway URL is returned</param>
        /// <returns></returns>
        internal static bool GetCurrentGatewayForStore(string store, StringBuilder gatewayURL)
        {
            // No catch here: any exception from the receiver goes to the caller, unlike the
            // wrappers around it.
            return AppReceiver.GetCurrentGatewayforStore(store, gatewayURL);

        }

        /// <summary>
        /// Returns false both when the receiver refuses and when the call throws; callers cannot
        /// tell which.
        /// </summary>
        internal static bool EnableAccount(string id, bool option)
        {
            bool success = false;
            try
            {
                success = AppReceiver.EnableAccount(id, option);
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in GetNetworkLocationForStore");
            }
            return success;
        }

        /// <summary>
        /// Get the primary store 
        /// </summary>
        public static void GetPrimaryStore(StringBuilder primaryStoreID, int size)
        {
            // When unregistered the buffer is left untouched, so the caller must test it for
            // content rather than trust it was filled.
            if (Config.RegisteredWithReceiver)
            {
                try
                {
                    AppReceiver.GetPrimaryStore(primaryStoreID, size);
                }
                catch (Exception e)
                {
                    // Logged through System.Diagnostics.Trace, not the plugin's tracer, so it
                    // lands in a different output.
                    Trace.WriteLine(e, "Error in AppShims SSP GetPrimaryStore");
                }
            }
        }

        /// <summary>
        /// turn on appreceiver login/logout menu C API call
        /// </summary>

        internal static bool AppReceiverLogonMenu(bool logon)
        {
            bool success = false;
            try
            {
                success = AppReceiver.AppReceiverLogonMenu(logon);
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in logon menu call");
            }
            return success;
        }

        internal static bool SyncWebSaasAppEntitlementStatus(bool isWebSaasAppEntitlement)
        {
            bool success = false;
            try
            {
                success = AppReceiver.SyncWebSaasAppEntitlementStatus(isWebSaasAppEntitlement);
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in browser status menu call");
            }
            return success;
        }

        /// <summary>
        /// A failed call reads as "not using legacy VPN".
        /// </summary>
        internal static bool IsUsingLegacyVpn()
        {
            bool success = false;
            try
            {
                success = AppReceiver.IsUsingLegacyVpn();
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in checking if legacy vpn is used");
            }
            return success;
        }

        // Useful test jig
        public static bool Debug_PretendNoAR;

        #endregion Misc calls to Shim

        #region Internet Options

        /// <summary>
        /// Set the root store url in CR stored prefs
        /// </summary>
        /// <param name="url"> store url</param>
        /// <returns>bool success</returns>
        public static bool ConfigureCR(string URL, int option, int windowHandle = 0, string preservedRequestID = "")
        {
            // The ConfigureCR, GetUrlZone, IsJavaScriptEnabledInZone and IsIEESCEnabled wrappers
            // do no init check or catch; receiver exceptions reach the caller.
            return AppReceiver.ConfigureCR(URL, option, windowHandle, preservedRequestID);
        }

        /// <summary>
        /// Call this to get Zone of a url
        /// </summary>
        /// <param name="Url"> URL</param>
        /// <returns>URL zone 0-4</returns>
        public static Int32 GetUrlZone(string Url)
        {
            // Documented range is 0 to 4; the value is returned unvalidated.
            return AppReceiver.GetUrlZone(Url);
        }

        /// <summary>
        /// Call this to check if javascript in Zone is enabled
        /// </summary>
        /// <param name="dwZone"> dwZone</param>
        /// <returns>java script is enabled or not in dwZone</returns>
        public static bool IsJavaScriptEnabledInZone(UInt32 dwZone)
        {
            return AppReceiver.IsJavaScriptEnabledInZone(dwZone);
        }

        /// <summary>
        /// Call this to check if IE ESC is enabled
        /// </summary>
        /// <param name="bUserAdmin"> Check for Admin or User</param>
        /// <returns>IE ESC is enabled or not</returns>
        public static bool IsIEESCEnabled(bool bUserAdmin)
        {
            return AppReceiver.IsIEESCEnabled(bUserAdmin);
        }

        #endregion Internet options

        #region dual plugin mode



        /// <summary>
        /// Failures are only logged; the caller is not told whether the trust decision reached the
        /// receiver.
        /// </summary>
        internal static void TrustAccount(string accId, bool accept)
        {
            try
            {
                AppReceiver.TrustAccount(accId, accept);
            }
            catch(Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error sending request to trust account");
            }
        }

        internal static void SendNotificationToClients()
        {
            try
            {
                AppReceiver.SendNotificationToClients();
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error sending notification to clients");
            }
        }
        #endregion dual plugin mode
    }
}
