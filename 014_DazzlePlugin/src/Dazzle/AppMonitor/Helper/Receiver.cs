using System;
using System.Linq;

using System.Runtime.CompilerServices;


using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Shims;

// Built into 015; the plug-in calls RegisterMenu.
[assembly: InternalsVisibleTo("SelfServicePlugin")]

namespace Dazzle.AppMonitor.Helper
{
	/// <summary>
	/// Thin wrapper around the various BaseClassLibrary shims for backward 
	/// compatibility. It also initalises the shims and holds the menu constants.
	/// </summary>
	public class Receiver
	{
		/// <summary>
		/// Message ids are offsets from WM_USER so they stay clear of system messages; the receiver
		/// must use the same values, so changing an offset breaks the exchange.
		/// </summary>
		public const int WM_USER = 0x400;
		public const int WM_Register_Menu = WM_USER + 100;
		public const int WM_Execute_Menu = WM_USER + 101;
		public const int WM_BubbleClick = WM_USER + 102;
		public const int WM_AppReceiverExited = WM_USER + 103;
		public const int WM_AppReceiverStarted = WM_USER + 104;
		public const int WM_ExitApp = WM_USER + 105;
		public const int WM_UpdateConfig = WM_USER + 106;
		public const int WM_LaunchCancelled = WM_USER + 107;
		public const int WM_AppReceiverLoginRequest = WM_USER + 109;
		public const int WM_AppReceiverLogoffRequest = WM_USER + 110;
		public const int WM_AppReceiverLogoffNetwork = WM_USER + 111;
		public const int WM_AppReceiverDisconnectSessions = WM_USER + 112;

		// Menu item ids
		public const int MenuItem_SelectApps = 100;
		public const int MenuItem_StreamingStatus = 101;
		public const int MenuItem_ConfigFarms = 102;
		public const int MenuItem_Exit = 103;
		public const int MenuItem_Pause = 104;
		public const int MenuItem_Resume = 105;
		public const int MenuItem_DeletePasswords = 106;
		public const int MenuItem_RefreshApps = 107;

		private static bool initted;

		static void CheckInited()
		{
			// The flag is set before the call so that a failed init is logged once and never
			// retried.
			if (!initted)
			{
				initted = true;
				// Ensure shims initted
				try
				{
					// Touching the shim type forces its initialisation; failures are logged and
					// swallowed.
					BaseClassLibrary.Shims.AppReceiver.Noop();
				}
				catch (Exception e)
				{
					Logger.Tracer.Misc.Error(e, "ReceiverDLL init failed");
				}
			}
		}


		/// <summary>
		/// Register self as an application monitor. This will be called from a component that implements the appl receiver COM interface and is exposed to GALRIZO
		/// </summary>
		/// <returns>bool true if successful</returns>
		public static bool Register(IntPtr windowHandle, bool wantConfig, bool wantLoginLogoffCallback, bool wantMenus)
		{
			CheckInited();
			bool ret = false;
			try
			{

				string bubbleTitle, configMenuText, launchMenuText, exitMenuText, delPwdMenuText;
				if (wantMenus)
				{
					// Exactly one of bubbleTitle and launchMenuText is set: hiding the launch
					// bubble swaps it for a Refresh menu entry.
					if (Config.HideSSPLaunch)
					{
						bubbleTitle = null;
						launchMenuText = AMResource.cr_Refresh;
					}
					else
					{
						bubbleTitle = AMResource.cr_launchDazzle;
						launchMenuText = null;
					}

					// Some of the menu items are controlled by policy.
					if (Config.HideEditStoresDialog)
					{
						configMenuText = null;
					}
					else
					{
						configMenuText = AMResource.cr_Config;
					}
					// Exit and delete-passwords entries are always offered when menus are wanted;
					// only config and launch depend on policy.
					exitMenuText = AMResource.cr_Exit;
					delPwdMenuText = AMResource.cr_delPassword;
				}
				else
				{
					// Only register for login/logoff events. No menu.
					bubbleTitle = null;
                    configMenuText = null;
					exitMenuText = null;
					delPwdMenuText = null;
					launchMenuText = null;
				}
				// Any exception, including from Config or resource lookups, makes Register return
				// false rather than throw.
				ret = BaseClassLibrary.Shims.AppReceiver.RegisterAppMonitor(windowHandle, AMResource.cr_pluginTitle,
					wantConfig, wantLoginLogoffCallback,
					Config.SelfServiceMode, bubbleTitle, configMenuText, exitMenuText, delPwdMenuText, launchMenuText);
				Logger.Tracer.Misc.AOLogImportantInfo("Receiver.Register returned {0}", ret);
			}
			catch (Exception e)
			{
				Logger.Tracer.Misc.Error(e, "ReceiverDLL Register failed");
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Unregister as an application monitor
		/// </summary>
		public static void UnRegister()
		{
			Logger.Tracer.Misc.Trace("AppReceiver.UnRegister");
			// UnRegister never throws; failures only reach the log.
			CheckInited();
			try
			{
				BaseClassLibrary.Shims.AppReceiver.UnRegisterAppMonitor();
			}
			catch (Exception e)
			{
				Logger.Tracer.Misc.Error(e, "ReceiverDLL UnRegister failed");
			}
		}

        internal static void RegisterMenu()
        {
            try
            {
                // Unlike Register, this does not call CheckInited first.
                BaseClassLibrary.Shims.AppReceiver.RegisterMenu(1);
            }
            catch (Exception e)
            {
                Logger.Tracer.Misc.Error(e, "Error in CR register menu");
            }

        }

        /// <summary>
        /// Tell the receiver that we have either logged on (logon = true) or are about to log off (logon == false)
        /// </summary>
        /// <param name="logon"></param>
        /// <returns></returns>
        public static bool AppReceiverLogonMenu(bool logon)
		{
			bool ret = false;
			try
			{
				// Returns false on any exception, so callers cannot tell a failure from a refusal.
				ret = BaseClassLibrary.Shims.AppReceiver.AppReceiverLogonMenu(logon);
			}
			catch (Exception e)
			{
				Logger.Tracer.Misc.Error(e, "Error in logon menu call");
				ret = false;
			}

			return ret;
		}
	}
}
