using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using Newtonsoft.Json;

using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.BaseClassLibrary.IWS;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BrowserLauncher;
using Dazzle.CustomMessageBox;
using Dazzle.Install;
using Dazzle.Install.Env;
using Env = Dazzle.Install.Env;
using Dazzle.LaunchUtils;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Dazzle.AppMonitor.WpfUi;
using Dazzle.AppMonitor.WpfUi.Windows.EditFarms;
using Obrotro.Receiver.SelfService.ConfigMgr.Communication;
using Dazzle.AppMonitor.WpfUi.Windows;
using Dazzle.AppMonitor.WpfUi.Web;
using SentryCrashReportingHelper;
using System.Diagnostics;
using Toast = Microsoft.Toolkit.Uwp.Notifications.ToastNotificationManagerCompat;
using PreLaunch;

namespace Dazzle.AppMonitor.Control
{
	public static partial class Controller
	{
		internal static void CacheCurrentProviderResource(bool OverrideIfAlreadyExist)
		{
			using (Tracer.Misc.Block("Started caching the resource.")) {
				if(Config.DisableCacheOfResourceList == false){
					try {

						// The cache is kept for the current account only; other providers are not
						// written here.
						var p = State.Providers.FirstOrDefault (pp => pp.ID == Config.CurrentAccount);

						if (p == null) {
							 Tracer.Misc.AOLogImportantWarning ("Current provider is null while CacheCurrentProviderResource");
							return;
						}

						// Only a provider whose last refresh succeeded is cached, so a failed or
						// partial refresh never overwrites a good cache.
						if(p.LastRefreshStatus != LastRefreshStatus.LastOK)
						{
							return;
						}
						WriteToCacheFile (OverrideIfAlreadyExist, p);
					} catch (Exception ex) {
						Tracer.Misc.Error (ex, "Exception during CacheCurrentProviderResource");
					}
				}
			}
		}

		private static void WriteToCacheFile(bool OverrideIfAlreadyExist, IProvider p)
		{
			try{
				// Every resource owned by this provider is passed, even when the list is empty;
				// the override flag decides whether an existing cache is replaced.
				var cachedResource = State.Resources.Where(r => r.Provider == p).ToList();
				p.CacheResourceList(OverrideIfAlreadyExist, cachedResource);
			}
			catch (Exception ex) {
				Tracer.Misc.Error (ex, "Error caching resources for inside WriteToCacheFile {0}", p.ID);
			}
		}

		/// <summary>
		///     This method gets all configured stores urls as JSON string
		/// </summary>
		/// <returns></returns>
		public static string GetAllProviderConfigUrls()
		{
			var allProviders = getCurrentProviders();
			IList<string> srr = new List<string>();
			foreach (IProvider p in allProviders) {
				srr.Add(p.ConfigURL);
			}

			return JsonConvert.SerializeObject(srr);
		}

		/// <summary>
		///     Check if provider exists
		/// </summary>
		/// <param name="storeurl">the store url</param>
		/// <param name="curprovider">return pointer for the store we found and it has been enabled</param>
		/// <returns></returns>
		private static bool DoesProviderExist(string storeurl, ref IProvider curprovider)
		{
			var ret = false;
			// An empty store list or an empty URL returns false at once and leaves curprovider
			// unchanged.
			if (getCurrentProviders().Count == 0 || string.IsNullOrEmpty(storeurl)){
				return ret;
			}

			// Store URLs are compared as parsed absolute URIs, ignoring case, so differences in
			// case or escaping still match. A ConfigURL or storeurl that is not a valid absolute
			// URI makes the Uri constructor throw rather than return false.
			var provider = State.Providers.FirstOrDefault(p =>
				Uri.Compare(new Uri(p.ConfigURL), new Uri(storeurl), UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.CurrentCultureIgnoreCase) == 0);
			if (provider != null) {
				curprovider = provider;
				ret = true;
			}
			return ret;
		}


		/// <summary>
		///     Get currently configured store resource details
		/// </summary>
		/// <param name="storeurl">the store url</param>
		/// <returns>string</returns>
		public static string GetResourceDetails(string storeurl)
		{
			try {
				IProvider provider = null;

				if (DoesProviderExist(storeurl, ref provider)) {
					// Store-browse runs before the first refresh: the store's resources are loaded from it first.
					RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, new List<IProvider> { provider }, UserIntent.Manual);
					var resources = State.Resources.Where(r => r.Provider == provider).ToList();
					var restList = new List<ResourceDetails>();
					foreach (var resource in resources) {

						var resDetails = new ResourceDetails {
							FriendlyName = resource.FriendlyName,
							LaunchCommandLine = resource.LaunchCommandLine,
							RID = resource.RID

						};
						restList.Add(resDetails);
					}
					return JsonConvert.SerializeObject(new StoreResourceDetails {StoreUrl = storeurl, resourceList = restList},
						Formatting.Indented);
				}
			} catch (Exception) {
				Tracer.Misc.Trace("Exception occur while getting the resources.");
			}
			// An empty string is returned both for an unknown store and on any exception, so
			// callers cannot tell the two apart.
			return string.Empty;
		}

		/// <summary>
		///     This method checks if a resource with discoveryUrl and resourceFriendlyName is present
		/// </summary>
		/// <param name="resourceFriendlyName">friendly name of the resource</param>
		/// <param name="discoveryUrl">url that points to the store</param>
		public static bool IsResourcePresent(string resourceFriendlyName, string discoveryUrl)
		{
			var state = false;
			// When GetResourceDetails returns an empty string, DeserializeObject yields null, so
			// the store is treated as having no resources rather than throwing.
			StoreResourceDetails storeresources = JsonConvert.DeserializeObject<StoreResourceDetails>(GetResourceDetails(discoveryUrl));
			if (storeresources != null) {
				foreach (var resource in storeresources.resourceList) {
					// The friendly name match is exact and case sensitive; the first match ends
					// the search.
					if (resource.FriendlyName == resourceFriendlyName) {
						state = true;
						break;
					}
				}
			}
			Tracer.StoreBrowse.Trace($"Resource Present {state}");
			return state;
		}

		/// <summary>
		///  We always want to save the display order info in the subscription registry to help with partial roaming
		/// </summary>
		/// <param name="resource"></param>
		internal static void SaveDisplayOrder(IResource resource)
		{
			// Display order is stored only for subscribed resources. The server copy is queued for
			// update only when the server-side value is not the same object as the local one.
			if (resource.State.IsLogicallySubscribed()) {
				Env.Installer.SetSortOrder_ByReg(resource.LocalRegistryKey, resource.DisplayOrder.ToString());
				if (resource.SupportsServerSideSubscription)
					if (!ReferenceEquals(resource.ServerSideDisplayOrder, resource.DisplayOrder))
						_backgroundJobList.AddToHighPriorityQueue("SetDisplayOrder", () => resource.SetServerDisplayOrder(true));
			}
		}


		/// <summary>
		/// Ensures that the plugin is setup as login task (if not there) 
		/// It may fail if the plugin is already running (would happen when SSP starts)
		/// If this is a resource launch and SSP is not running indialize
		/// </summary>
		public static void StartSelfServicePlugin()
		{
			// The mutex is created on the calling thread but waited on, released and closed only
			// inside the task, so it must not be used after this method returns.
			var mutex = new Mutex(false, "ObrotroSelfServicePluginStartupMutex");
			Task.Run(delegate
			{
				try {

					// WaitOne(0) only probes the startup mutex without blocking; if another
					// process holds it the plugin is taken as already running and nothing is
					// started.
					var released = mutex.WaitOne(0);
					if (!released) {
						Tracer.Misc.AOLogImportantWarning("Self Service Plugin already running");
						return; // plugin is already running in a separate thread
					}
					// The mutex is released at once so this process never keeps it; it serves only
					// as a presence check, and the started plugin is left to take it itself.
					mutex.ReleaseMutex();

					var programFilesDir = Path.Combine(Config.AnthemInstallDirectory, "SelfServicePlugin.exe");
					try {
						Process.Start(programFilesDir);
					} catch {
						Tracer.Misc.AOLogImportantError($"Failed to start: {programFilesDir}");
					}
				} finally {
					// Close runs on every path, including the early return, so the handle is never
					// leaked by the background task.
					mutex.Close();
				}
			});
		}

		/// <summary>
		///     Detects if stores have been configured and creates/deletes shortcut to SelfServicePlugin startup
		///     and creates/deletes shortcut to SelfService startup. They are mutually exclusive.
		///     Needs an admin process to detect configuration for machine wide stores. Can run synchronously quickly
		///     as we don't do anything other than 2 queries.
		///     This method checks which of them should normally be in service. If not it removes the extra
		///     It has no effect if not being run in admin mode.
		/// </summary>
		public static void ConfigureStartupProcess()
		{
			// only one of LaunchSelfService... or ConfigureSelfServicePlugin... method will be executed dending on this flag values
			if (!Config.LaunchSelfServiceOnStartup) {
				// The two startup modes exclude each other: the plugin shortcut depends on stores
				// being configured, while the SelfService shortcut is added whatever the store
				// count.
				ConfigureSelfServicePluginOnStartup();
			} else {
				ConfigureSelfServiceOnStartup();
			}
		}
		/// <summary>
		///     Checks for presence of stores to configure the auto-launch of the SelfServicePlugin.
		///     If there are stores configured, creates the shortcut and ensures that the Self-Service Plugin is started
		///     If there are no stores configured, deletes the shortcut if present.
		/// </summary>
		private static void ConfigureSelfServicePluginOnStartup()
		{
			Tracer.Misc.Trace("ConfigureSelfServicePluginStartup: entered");

			var programFilesDir = Path.Combine(Config.AnthemInstallDirectory, "SelfServicePlugin.exe");

			var existingSssShortcutPaths = InstallUtils.FindShortcutsByTarget(programFilesDir, null);
			var currentProviders = ResourceUtils.GetProviders(State, false);
			if (currentProviders.Count > 0) {
				// A shortcut is added and the plugin started only when none exists yet, so running
				// this again does not stack shortcuts or launches.
				if (existingSssShortcutPaths.Count == 0) {
					Tracer.Misc.AOLogImportantInfo("Adding SSP shortcut to Startup group and Launch SSP");
					InstallUtils.AddStartMenuShortcut(@"Startup", BrandingHelper.BrandingHelper.BrandName, programFilesDir, null, programFilesDir,
						AMResource.PluginShortcutDescription);
					StartSelfServicePlugin();
				}
			} else if (existingSssShortcutPaths.Count > 0) {
				Tracer.Misc.Trace("Removing SSP shortcut from Startup group");
				// The shortcut is deleted by its branded name, while it was found by target path;
				// a shortcut with the same target but another name is found yet not removed.
				InstallUtils.DeleteStartMenuShortcut(@"Startup\" + AMResource.StartMenuShortcutName);
			}
		}

		/// <summary>
		///     Checks for presence of stores to configure the auto-launch of the selfservice.
		///     If there are stores configured, creates the shortcut and ensures that the Self-Service is started
		///     If there are no stores configured, deletes the shortcut if present.
		/// </summary>
		private static void ConfigureSelfServiceOnStartup()
		{
			var selfserviceExeTarget = Path.Combine(Config.AnthemInstallDirectory, "SelfService.exe");

			var existingSsShortcutPaths = InstallUtils.FindShortcutsByTarget(selfserviceExeTarget, null);

			if (existingSsShortcutPaths.Count == 0)
			{
				Tracer.Misc.AOLogImportantInfo("Adding selfservice shortcut to Startup group and Launch the plugin");
				// "-silent" is passed so that SelfService starts at logon without showing its
				// window.
				InstallUtils.AddStartMenuShortcut(@"Startup", BrandingHelper.BrandingHelper.BrandName, selfserviceExeTarget, "-silent", selfserviceExeTarget, AMResource.PluginShortcutDescription);
                StartSelfServicePlugin();
			}
		}

		//to configure ReconnectAtWindowsLogon when new options are either true or false 
		public static void ConfigureReconnectAtWindowsLogon()
		{
			// Providers marked for deletion do not count, so removing the last store also removes
			// the logon entry.
			var providers = ResourceUtils.GetProviders(State, false).Where(p => !IsProviderMarkedforDeletion(p)).ToList();
			Tracer.Misc.Trace($"There are {providers.Count} providers");
			// The Run entry exists only when there is at least one store, workspace control is on,
			// and the reconnect-at-logon flag is set; in any other case it is removed.
			if (providers.Count > 0 && Config.SupportWorkspaceControl && (Config.WorkspaceControlReconnectMode & WhenToReconnectEnum.WhenToReconnectOnLogin) == WhenToReconnectEnum.WhenToReconnectOnLogin) {
				try {
					var rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RunKey, true);
					using (rkey)
					{
						// An existing value is never overwritten, and if the Run key cannot be
						// opened nothing is written.
						if (rkey != null && rkey.GetValue(RunValueName) == null) {
							Tracer.Misc.Trace("Setting Windows Run registry value for reconnect at Windows Logon");
							var s = System.Windows.Forms.Application.ExecutablePath + " -logonreconnectapps";
							rkey.SetValue(RunValueName, s);
						}
					}
				} catch {
					Tracer.Misc.Trace("Failed to create Self Service Windows run key");
				}
			} else{
				DeleteReconnectAtLogonKeyForCurrentUser();
			}
		}

		public static bool StartConfigWizard()
		{
			return AppReceiver.StartConfigWizard();
		}

		/// <summary>
		/// Remove registry key from RunKey from the current users HKCU
		/// </summary>
		public static void DeleteReconnectAtLogonKeyForCurrentUser()
		{
			try {
				var rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RunKey, true);
				using (rkey){
					if (rkey != null) {
						Tracer.Misc.Trace("Removing Windows Run registry value for reconnect at Windows Logon");
						// The false argument makes deleting a value that is absent a no-op rather
						// than an exception.
						rkey.DeleteValue(RunValueName, false);
					}
				}
			} catch {
				Tracer.Misc.Error("Failed to delete Self Service Windows run key");
			}
		}

		internal static void DownloadPluginForResource(IResource resource)
		{
			Extensions.DownloadClient(resource.ExtensionClientTypes);
		}

		/// <summary>
		///     Callback for when a given provider finishes logoff
		/// </summary>
		public static void OnProvidersInactivityLogOffCompletedOnStart(object sender, InActivityLogOffStoreArgs e)
		{
			var configUrl = e.ConfigUrl;

			// The provider may be gone, for example when the store was disabled on first launch,
			// so null is allowed here.
			var currentProvider = State.Providers.Where(prov => prov.ConfigURL.Equals(configUrl, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
			//probnably we have disabled the store on 1st launch
			if (currentProvider != null)
				currentProvider.InactivityLogOffOnStartCompleted = null;
			if (ProvidersToLogOffOnStart.Count > 0) {
				ProvidersToLogOffOnStart.RemoveAll(p1 => p1.ConfigURL.Equals(configUrl, StringComparison.CurrentCultureIgnoreCase));
			}
            // The completion event fires once, when the last pending store has logged off, and the
            // handler list is then cleared so it cannot fire a second time.
            if (ProvidersToLogOffOnStart.Count == 0)
            {
                ProvidersLogOffOnStartCompleted?.Invoke(null, EventArgs.Empty);
                ProvidersLogOffOnStartCompleted = null;
            }
        }

        private static bool VerifyTraceConfigMgrInstalled()
		{
			var ok = _ConfigMgr != null && _ConfigMgr.IsConfigMgrInstalled;
			if (!ok)
				Tracer.Controller.AssertFailed("The ConfigMgr client does not appear to be installed.");
			return ok;
		}

		public static void QueueConfigMgrApplicationEnumeration()
		{
			_backgroundJobList.AddToHighPriorityQueue("ConfigMgr Application Enumeration", RefreshAndEnumerateConfigMgrAppsInCurrentThread, null, true);
		}

		/// <summary>
		/// Issuing a refresh with reason "ConfigMgr Install" prevents the next refresh from also
		/// regenerating ConfigMgr app list
		/// </summary>
		private static void RefreshAndEnumerateConfigMgrAppsInCurrentThread()
		{
			if (!VerifyTraceConfigMgrInstalled())
				return;

			// The refresh runs in this thread and must finish before enumeration so that the app
			// list reflects current store state; its intent tag stops the next refresh from
			// regenerating the ConfigMgr list again.
			RefreshInCurrentThread(RefreshMode.NoAccountRefresh, false, null, null, UserIntent.RefreshConfigMgrApps);

			_ConfigMgr.EnumerateAvailableAndInstalledApplications();

			Tracer.Controller.Trace(TraceKind.CBO | TraceKind.Misc, "Done refresh for ConfigMgr app enumeration. state={0}", State.CurrentUiState);
		}
		public static void QueueConfigMgrApplicationsInstall()
		{
			if (Config.ConfigMgrSupportEnabled)
				_backgroundJobList.AddToHighPriorityQueue("ConfigMgr Application Install", RefreshAndInstallConfigMgrApplications);
		}

		/// <summary>
		/// Issuing a refresh with reason "ConfigMgr Install" prevents the next refresh from also
		/// regenerating ConfigMgr app list
		/// </summary>
		private static void RefreshAndInstallConfigMgrApplications()
		{
			// Support is checked again when the job runs because the setting may have changed
			// since it was queued.
			if (!Config.ConfigMgrSupportEnabled || !VerifyTraceConfigMgrInstalled())
				return;

			RefreshInCurrentThread(RefreshMode.NoAccountRefresh, false, null, null, UserIntent.ConfigMgrInstall);

			_ConfigMgr.InstallApplications();

			Tracer.Controller.Trace(TraceKind.CBO | TraceKind.Misc, "Completed install for ConfigMgr applications. state={0}", State.CurrentUiState);
		}

		public static void QueueConfigMgrApplicationsUninstall()
		{
			if (Config.ConfigMgrSupportEnabled)
				_backgroundJobList.AddToHighPriorityQueue("ConfigMgr Application Uninstall", RefreshAndUninstallConfigMgrApplications);
		}

		/// <summary>
		/// Issuing a refresh with reason "ConfigMgr Install" prevents the next refresh from also
		/// regenerating ConfigMgr app list
		/// </summary>
		private static void RefreshAndUninstallConfigMgrApplications()
		{
			if (!Config.ConfigMgrSupportEnabled || !VerifyTraceConfigMgrInstalled())
				return;

			RefreshInCurrentThread(RefreshMode.NoAccountRefresh, false, null, null, UserIntent.ConfigMgrUninstall);

			_ConfigMgr.UninstallApplications();

			Tracer.Controller.Trace(TraceKind.CBO | TraceKind.Misc, "Completed uninstall for ConfigMgr applications. state={0}", State.CurrentUiState);
		}


		/// <summary>
		///     Deletes and recreates the desktop and start menu shortcuts if needed
		/// </summary>
		private static void RefreshLocalShortcuts(IProvider provider, IList<IResource> localResources)
		{
			using (Tracer.Misc.Block("SSP-Inside RefreshLocalShortcuts")) {
				var putShortcutsInStartMenu = provider.Settings.PutShortcutsInStartMenu;
				var putShortcutsOnDesktop = provider.Settings.PutShortcutsOnDesktop || provider.UserEnabledDesktopShortcuts;
				

				var startMenuPath = Utils.GetCurrentUserProgramsDir();
				var desktopPath = Utils.GetCurrentUserDesktopDir();


				foreach (var res in localResources) {
					var isNative = false;
					var badShortcuts = false;

					if (res.LocalRegistryKey != null) {
						// Native resources keep their shortcut paths under "CreatedP" and
						// "CreatedD" instead of the usual shortcut value names.
						if (res.LocalRegistryKey.Contains(@"Software\Obrotro\Dazzle\Native\")) {
							Tracer.Misc.Trace("This is a native resource");
							isNative = true;
						}
						using (var lkey = Env.Registry.CurrentUser.OpenSubKey(res.LocalRegistryKey)) {
							if (putShortcutsInStartMenu || res.ShowOnStartmenu) {
								string lnkPath;

								if (isNative) {
									lnkPath = (string) lkey.GetValue("CreatedP");
								} else
									lnkPath = (string)lkey.GetValue("StartMenuShortcut");
								if (lnkPath != null) {
									var lnkTarget = Utils.CombinePaths(startMenuPath, lnkPath);
									var iconLocation = (string)lkey.GetValue(DisplayIcon);
									// A missing "created successfully" value defaults to true, so
									// older entries without it are judged only on the shortcut
									// file and icon.
									var shortcutCreated = Convert.ToBoolean(lkey.GetValue("StartMenuShortcutCreatedSuccessfully", Boolean.TrueString) as String);

									if (!ShortcutHandler.CheckShortcutIsProper(lnkTarget, iconLocation, shortcutCreated)) {
										badShortcuts = true;
									}
								}
							}

							if (putShortcutsOnDesktop || res.ShowOnDesktop) {
								string lnkPath;
								if (isNative) {
									lnkPath = (string) lkey.GetValue("CreatedD");
								} else {
									lnkPath = (string)lkey.GetValue("DesktopShortcut");
								}
								if (lnkPath != null) {
									var lnkTarget = Utils.CombinePaths(desktopPath, lnkPath);
									var iconLocation = (string)lkey.GetValue(DisplayIcon);
									var shortcutCreated = Convert.ToBoolean(lkey.GetValue("DesktopShortcutCreatedSuccessfully", Boolean.TrueString) as String);

									if (!ShortcutHandler.CheckShortcutIsProper(lnkTarget, iconLocation, shortcutCreated)) {
										badShortcuts = true;
									}
								}
							}
						}

						// Overwriting the thumbprint in the registry and in memory makes the
						// stored and server thumbprints differ, so the next install pass
						// reinstalls the resource and recreates its shortcuts.
						if (badShortcuts) {
							Tracer.Misc.Trace("Force reinstall of {0} by tweaking thumbprint", res);
							var fakeShortcuts = "reinstall-to-recreate-shortucts";
							using (var lkey = Env.Registry.CurrentUser.OpenSubKey(res.LocalRegistryKey, true)) {
								lkey.SetValue("Thumbprint", fakeShortcuts);
							}
							res.LocalThumbprint = fakeShortcuts;
						}
					}
				}
			}
		}

		public static void EnableFTA(IResource res)
		{
			InstallAPI.EnableFTA(res);
		}

		public static void DisableFTA(IResource res)
		{
			InstallAPI.DisableFTA(res);
		}

		public static IEnumerable<ConfigUiStore> getAllStores(bool includeDisabledStores) {
            
			IList < IProvider > allprovider =null;
			// Without a loaded provider list, providers are read through ResourceUtils; otherwise
			// the in-memory list is filtered by Enabled.
			if (State.Providers == null)
            {
				allprovider = ResourceUtils.GetProviders(State,includeDisabledStores);
            }
			else if(includeDisabledStores)
				allprovider = State.Providers;
			else
				allprovider = State.Providers.Where(p => p.Enabled == true).ToList();
			var sb = new StringBuilder(256);
			// The primary store ID is read into a 256-character buffer; an empty result clears
			// PrimaryStoreConfigRegistryKey.
			AppReceiver.GetPrimaryStore(sb, 256);

			//  Config.PrimaryStoreConfigRegistryKey should be setup whatever is gotten from AppReceiver
			var primaryStoreID = sb.ToString();
			// This runs only when the sequence is first enumerated, since the method is an
			// iterator; the config update happens lazily, and again on each enumeration.
			Config.PrimaryStoreConfigRegistryKey = string.IsNullOrEmpty(primaryStoreID) ? null : @"Software\Obrotro\Receiver\SR\Store\" + primaryStoreID + @"\Properties";
			foreach (var provider in allprovider)
			{
				var subsetProvider = new ConfigUiStore(provider);
				// At most the store whose ServiceRecordID equals the primary ID is marked primary;
				// a store with no ID is never primary.
				if (!string.IsNullOrEmpty(subsetProvider.ServiceRecordID) && subsetProvider.ServiceRecordID.Equals(primaryStoreID))
				{
					subsetProvider.IsPrimary = true;
				}
				{
				yield return subsetProvider;
				}
			}
		}
		public static IEnumerable<ConfigUiStore> getAllStores()
		{
			return getAllStores(true);
		}

      
        public static void LegacyLogOff(bool promptUser, string callbackId="", Action<string,string> attemptLogOffComplete = null)
        {
	        // Pending jobs are cleared and resource state reset before logoff is queued, so the
	        // logoff is not queued behind stale work.
	        ClearPendingJobsAndResetResourceState();
            _backgroundJobList.AddToHighPriorityQueue("Logoff", () => PerformLegacyLogoff(promptUser, callbackId, attemptLogOffComplete), null, true);
        }

		public static void InitiateLogOff(bool promptUser, string callbackId)
		{
			// Continuing with logoff while the browser is open requires the user to confirm with
			// OK; the browser is closed first.
			if (CtxBrowserHelper.IsBrowserRunning())
			{
				if (MessageBoxProvider.Show(AMResource.BrowserCloseOnLogoffWarningTitle, AMResource.BrowserCloseOnLogoffWarningMessage,
						MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) {
					return;
				}
				CtxBrowserHelper.ExitBrowser();
			}
			if (Config.IsNewLogOffFlowEnabled) {
				NewLogoffFlowInitiatedFromNative(promptUser, callbackId);
			}else {
				LegacyLogOff(promptUser, callbackId);
			}
		}

        public static void NewLogoffFlowInitiatedFromNative(bool promptUser, string callbackId)
        {
	        Task.Run(() => CanLogOffActiveSessions(promptUser,callbackId))
		        .ContinueWith(task =>
	        {
		        // Logoff goes ahead only when CanLogOffActiveSessions returns true. Native logoff
		        // is requested when a handler and a current provider both exist; otherwise jobs
		        // and auth tokens are cleared here.
		        if (task.IsCompleted && task.Result) {
			        if (RequestNativeLogoff != null && State.CurrentProvider != null)
			        {
				        var reason = JSONHelper.JO(null,
					        JSONHelper.JS("reason", "nativeLogoff", true)).ToString();
				        RequestNativeLogoff.Invoke(reason, callbackId);
			        }
			        else
			        {
				        ClearJobsAndAuthTokens();
					}
		        }

	        });
        }

        /// <summary>
        ///The part of Per user Logoff which should be called as preLogoff() for the Sessions.
        ///Clears the pending jobs of the workItemQueue and also the Resource States to false
        /// </summary>
        public static void ClearPendingJobsAndResetResourceState()
        {
	        SSOController.BroadcastLogoffMessageToCF();
	        _backgroundJobList.ClearPendingJobs();
	        _backgroundJobList.AddToHighPriorityQueue("Reset Resource State", () =>
	        {
		        PreLaunchConfig.ResetAllPreLaunchExecutedState();
		        foreach (var resource in State.Resources)
		        {
			        if (resource.IsPreLaunchResource)
			        {
				        resource.IsLaunching = false;
			        }

			        if (resource.State.IsATranssitionState())
			        {
				        Tracer.Controller.Trace("Clear Transition state for {0}", resource);
				        resource.MarkNotAddingOrRemoving();
			        }
		        }
	        });
        }

        internal static void LogoffSessionsAndLogoff(Action showSignIn)
        {
            Tracer.Controller.Trace("LogoffSessionsAndLogoff() called");
	        _backgroundJobList.ClearPendingJobs();
	        _backgroundJobList.AddToHighPriorityQueue("Reset Resource State", () =>
	        {
		        PreLaunchConfig.ResetAllPreLaunchExecutedState();
		        foreach (var resource in State.Resources)
		        {
			        if (resource.IsPreLaunchResource)
			        {
				        resource.IsLaunching = false;
			        }

			        if (resource.State.IsATranssitionState())
			        {
				        Tracer.Controller.Trace("Clear Transition state for {0}", resource);
				        resource.MarkNotAddingOrRemoving();
			        }
		        }
	        });
			// Jobs on the high-priority queue run in the order added: state reset, then session
			// logoff, then store logoff.
			_backgroundJobList.AddToHighPriorityQueue("LogoffSessions", () => PerformLogoffSessions(false), null, true);
			_backgroundJobList.AddToHighPriorityQueue("Logoff", () => PerformLegacyLogoff(false, Guid.NewGuid().ToString()), null, true); 
        }

        /// <summary>
        /// Log off the sessions
        /// Additional feature use, companion feature, LaunchChecker method
        /// Clears job queue, adjust resource status, logoff sessions,
        /// </summary>
        /// <param name="promptUser"></param>
        internal static void LogOffSessions(bool promptUser)
        {
            Tracer.Controller.Trace("LogoffSessions() called");
            _backgroundJobList.ClearPendingJobs();
            _backgroundJobList.AddToHighPriorityQueue("Reset Resource State", () =>
            {
                PreLaunchConfig.ResetAllPreLaunchExecutedState();
                foreach (var resource in State.Resources)
                {
                    if (resource.IsPreLaunchResource)
                    {
                        resource.IsLaunching = false;
                    }

                    if (resource.State.IsATranssitionState())
                    {
                        Tracer.Controller.Trace("Clear Transition state for {0}", resource);
                        resource.MarkNotAddingOrRemoving();
                    }
                }
            });
            
			_backgroundJobList.AddToHighPriorityQueue("LogoffSessions", () => PerformLogoffSessions(promptUser), null, true); 
        }

        private static void PerformLegacyLogoff(bool promptUser, string callbackId="", Action<string,string> attemptLogOffComplete = null)
        {
			SentryCrashReporting.AddBreadCrumb("Entering PerformLegacyLogoff", "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);
			var reason = JSONHelper.JO(null, JSONHelper.JS("result", "succeeded", true)).ToString();

			using (Tracer.Controller.Block("PerformLogoff promptuser={0}", promptUser)){
                var numConnections = CCM.GetNumberOfActiveSessions(Config.ObrotroICAPath);
                // The user is prompted only when ICA sessions are active. Forced logoff is used
                // only when a completion callback was given and no prompt was asked for.
                if (numConnections > 0)
                {
                    if (promptUser){
                        Tracer.Controller.Trace("Calling AppReceiverLogoff");
                        if (!AppReceiver.AppReceiverLogoff())
                        { // returns false if the user cancels the logoff operation
	                        Tracer.Controller.Trace("abort logoff");
                            // do not log off and return if the user cancels the logoff         
                            if (attemptLogOffComplete != null)
                            {
	                            Tracer.Controller.Trace("abort logoff");
	                            reason = JSONHelper.JO(null, JSONHelper.JS("result", "canceled", true)).ToString();
								attemptLogOffComplete(callbackId, reason);
	                            
                            }
                                // Logoff is abandoned when the user cancels, so stores remain
                                // connected and sign-in is not shown.
                                return;
                        }
                    }
                    else if (attemptLogOffComplete!= null){
	                    Tracer.Controller.Trace("Calling AppReceiverForceLogoff");
	                    AppReceiver.AppReceiverForceLogoff();
                    }
                }
                if (Config.LeaveAppsRuningOnLogoff == false){
				    Tracer.Controller.Trace("Remove app sessions");
					// With workspace control, sessions are disconnected rather than logged off so
					// that they can be reconnected later.
					if (Config.SupportWorkspaceControl == true)
					{
						DisconnectProvidersSessions();
					}else {
						LogOffProvidersSessions();
					}
                }
                Tracer.Controller.Trace("post remove app sessions");
                DisconnectFromProviders();

                //remove if any apps are running outside the broker after logoff.
                RemoveAppsOnLogoffOrExit(true);

                // A failure to clear notifications is only logged so that the remaining logoff
                // steps still run.
                try{
                    Toast.History.Clear();
                    GALRIZOPushNotificationCommunication.Disconnect();
                }
                catch (Exception ex){
                    Tracer.Controller.Error("exception occured while clearing Toast Notification history " + ex.ToString() + " ");
                }

                if (attemptLogOffComplete != null)
                {
	                attemptLogOffComplete(callbackId, reason);
                }
                    
                // ShowSignIn is raised on the WPF dispatcher because this runs on a background job
                // thread.
                SafeWpfDispatcherInvoke(() =>  { ShowSignIn?.Invoke(); });
            }
        }
	}
}
