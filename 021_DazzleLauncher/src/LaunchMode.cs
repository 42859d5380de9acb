/*
 * Starts a store resource in one of two ways and returns a LaunchResult for it: by handing a
 * connection-lease argument set to CLLaunchUtils, or by fetching an ICA file from the store and
 * passing it to an ICA launcher. Progress is shown through the static LaunchProgressUI box, which
 * is addressed by a launch id that the caller passes in. The ICA path first checks whether the
 * desktop is already open, using a window lookup and a named-pipe probe. Otherwise it downloads
 * the file, reports start and final analytics events, and then runs reconnect handling and the
 * actual launch in an order set by Config. Most failures become LaunchResult values rather than
 * exceptions.
 */
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.LaunchUtils;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Principal;
using UtilityDotNet;
using SessionLaunchEvent = Dazzle.BaseClassLibrary.SessionLaunchEvent;

namespace Dazzle.Launcher
{
	internal class LaunchMode : ILaunchMode
	{
		/// <summary>
		/// With CharSet.Unicode this binds to the wide-character FindWindowW export. Passing a null
		/// class name matches a window of any class, so only the title is compared.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		/// <summary>
		/// Expects clLaunchArgs to hold at least CL_CORRELATIONID, CL_CLSYNCFOLDER and
		/// CL_RESOURCEKEY. The telemetry branch also needs no progress box, while the normal branch
		/// needs CL_DISPLAYNAME and a non-null optResource. Returns SUCCEEDED once
		/// CLLaunchUtils.LaunchViaCLFile returns without throwing.
		/// </summary>
		public SessionLaunchEvent.LaunchResult LaunchViaConnectionLease(IProvider store, string obrotroId, Dictionary<string, string> clLaunchArgs, IGlobalState state, LaunchProgressUI launchProgressUI, uint launchId, IResource optResource)
		{
			// The dictionary indexer throws KeyNotFoundException for a missing key. This lookup
			// and the next ones sit before the try, so such an exception reaches the caller
			// instead of becoming FAILED_TO_START.
			string correlationId = clLaunchArgs["CL_CORRELATIONID"];
			if (string.IsNullOrEmpty(clLaunchArgs["CL_CLSYNCFOLDER"]))
			{
				Tracer.ConnectionLeasing.Error(correlationId + ": Not doing Connection lease Launch as ClSyncfolder:" + clLaunchArgs["CL_CLSYNCFOLDER"] + " is Empty");
				return SessionLaunchEvent.LaunchResult.FAILED_TO_START;
			}
			Tracer.ConnectionLeasing.Trace(string.Concat(new string[]
			{
				correlationId,
				":Launch Via CL File ResourceKey:",
				clLaunchArgs["CL_RESOURCEKEY"],
				" ClSyncFolder:",
				clLaunchArgs["CL_CLSYNCFOLDER"]
			}));
			try
			{
				// LaunchViaCLFile fills this through ref. In the normal branch it is then passed
				// to the progress handler.
				long sessionId = 0L;
				// Only the presence of the key matters here, not its value. A telemetry launch
				// skips every progress-box step and stamps a different registry value name.
				if (clLaunchArgs.ContainsKey("CL_TELEMETRY_LAUNCH"))
				{
					// Registry.SetValue creates the per-site key if it does not exist. The time is
					// written as a culture-dependent local DateTime string.
					Registry.SetValue("HKEY_CURRENT_USER\\Software\\Obrotro\\Dazzle\\Sites\\" + store.ID, "LastTelemetryLaunchTriggeredTime", DateTime.Now.ToString());
					CLLaunchUtils.LaunchViaCLFile(clLaunchArgs, ref sessionId);
					Tracer.ConnectionLeasing.Trace(correlationId + ":Successfully initiated Telemetry Launch");
				}
				else
				{
					// Because this is inside the try, a null optResource ends as FAILED_TO_START
					// through the catch below.
					if (optResource.ResourceType == ResourceType.Desktop)
					{
						LaunchProgressUI.UpdateLaunchBox(launchId, CommonResource.LaunchProgressUI_StartingDesktop, 0U, string.Format(CommonResource.LaunchProgressUI_Starting, clLaunchArgs["CL_DISPLAYNAME"]));
					}
					else
					{
						if (optResource.ResourceType == ResourceType.Application)
						{
							LaunchProgressUI.UpdateLaunchBox(launchId, CommonResource.LaunchProgressUI_OpeningApp, 0U, string.Format(CommonResource.LaunchProgressUI_Opening, clLaunchArgs["CL_DISPLAYNAME"]));
						}
						else
						{
							LaunchProgressUI.UpdateLaunchBox(launchId, CommonResource.LaunchProgressUI_OpeningResource, 0U, string.Format(CommonResource.LaunchProgressUI_Opening, clLaunchArgs["CL_DISPLAYNAME"]));
						}
					}
					Registry.SetValue("HKEY_CURRENT_USER\\Software\\Obrotro\\Dazzle\\Sites\\" + store.ID, "LastLeaseLaunchTriggeredTime", DateTime.Now.ToString());
					// The handler has to be registered before LaunchViaCLFile runs, so that
					// resolution events raised during the launch find it under this id.
					// HandleProgressUI returns the same id it was given.
					uint id = this.HandleProgressUI(obrotroId, clLaunchArgs["CL_DISPLAYNAME"], correlationId, launchId);
					// Passes the box id to the lease launch through the shared argument
					// dictionary, as text.
					clLaunchArgs["CL_LAUNCHBOXID"] = id.ToString();
					CLLaunchUtils.LaunchViaCLFile(clLaunchArgs, ref sessionId);
					// Can only run after LaunchViaCLFile, because the session id does not exist
					// until that call fills it.
					ProgressUIHandler.SetCLSessionId(id, sessionId);
					ICALaunchUtils.AllowSetForegroundWindowToWfcrun32();
					launchProgressUI.Dispose();
					Tracer.ConnectionLeasing.Trace(correlationId + ":Successfully initiated Connection lease Launch");
				}
			}
			catch (Exception ex)
			{
				Tracer.ConnectionLeasing.CallCompletedWithError(ex, correlationId + ":Error launching Connection lease Launch");
				return SessionLaunchEvent.LaunchResult.FAILED_TO_START;
			}
			return SessionLaunchEvent.LaunchResult.SUCCEEDED;
		}

		/// <summary>
		/// Invokes postCLExpired only when the store is not logged on to its token service. The
		/// result is FAILED_TO_START whether or not the callback ran.
		/// </summary>
		public SessionLaunchEvent.LaunchResult ReconnectToWorkspaceOnCLExpired(IProvider store, Action<IProvider> postCLExpired)
		{
			SessionLaunchEvent.LaunchResult result = SessionLaunchEvent.LaunchResult.FAILED_TO_START;
			if (!store.IsLoggedOnToAuthService(store.GetTokenServiceUrl()))
			{
				postCLExpired(store);
			}
			return result;
		}

		/// <summary>
		/// The control flow runs in this order: instant-desktop shortcut, ICA file download with
		/// analytics, cancellation check, reconnect and launch, final progress text, dispose. Each
		/// early exit returns its own LaunchResult.
		/// </summary>
		public SessionLaunchEvent.LaunchResult LaunchViaICAFile(IProvider store, IGlobalState state, string resourceId, string obrotroId, string cmdline, Program.ReconnectAction icaReconnectAction, IResource optResource, bool isRequestForPreLaunch, string strJasonLaunchParam, bool isVprefer, string transactionId, string resourceName, LaunchProgressUI launchProgressUI, uint launchId, bool isIcaFileTobeSaved = false, string iconPath = null)
		{
			Tracer.Launch.Trace(Logger.TraceKind.Information, "Launch " + resourceName + " Via ICA File");
			IICAProvider storeICAProvider = store as IICAProvider;
			if (storeICAProvider == null)
			{
				Tracer.Launch.CallCompletedWithError("Provider is not an ICA Provider");
				return SessionLaunchEvent.LaunchResult.FAILED_TO_START;
			}
			// Milliseconds since the Unix epoch, rounded to a whole number by the "0" format. For
			// example, a TotalMilliseconds of 1700.6 becomes "1701".
			string launchTime = string.Format("{0:0}", (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds);
			string content;
			string launchedFrom = string.Empty;
			// Stays SUCCEEDED unless a catch below replaces it. The finally block reads it to
			// choose the Succeeded or Failed analytics event.
			SessionLaunchEvent.LaunchResult launchResult = SessionLaunchEvent.LaunchResult.SUCCEEDED;
			Analytics.IGalretiaAnalytics ctxAnalytics = Analytics.CtxAnalytics.GetAnalytics();
			// Thanks to short-circuit evaluation, the pipe is probed only when a window with the
			// desktop's title already exists. Both checks must succeed to skip the download.
			if (this.IsDesktopAlreadyLaunched(resourceName) && this.ConnectToNamePipeServerAndShowDesktop(store.ServiceRecordId, resourceName))
			{
				if (ctxAnalytics != null)
				{
					ctxAnalytics.LogEvent(Analytics.CtxAnalyticsConst.CATEGORY_HDX_SESSION, Analytics.CtxAnalyticsConst.ACTION_QUICK_LAUNCH, Analytics.CtxAnalyticsConst.LABEL_SILENT_SESSION_CONNECTED, 1);
				}
				if (Config.IsNewLaunchExpEnabled)
				{
					LaunchProgressUI.CloseLaunchBox(launchId, transactionId);
				}
				Tracer.Launch.Trace("Instant Desktop Launch Succeded");
				return launchResult;
			}
			// A non-null analytics URL is the only condition that enables the two ICA-download
			// events below.
			bool isStoreCASEnabled = store.GetAnalyticsStoreURL() != null;
			Tracer.Launch.Trace(string.Format("Is store CAS enabled: {0}", isStoreCASEnabled));
			SessionLaunchEvent.SessionLaunchEvent sessionLaunchCasEvent = new SessionLaunchEvent.SessionLaunchEvent(ctxAnalytics, store.ConfigURL, store.ServiceRecordId, store.UserName, isStoreCASEnabled);
			GALRIZOHelper galrizoHelper = new GALRIZOHelper();
			SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = new SessionLaunchAnalyticsProperties
			{
				TransactionId = transactionId,
				UserSAMAccountName = store.UserName,
				ResourceId = obrotroId,
				ResourceName = resourceName,
				GalrizoVersion = galrizoHelper.GetAppVersionForWindows(),
				WindowsVersion = galrizoHelper.GetOSTypeForWindows()
			};
			// A null user info is only logged. The launch goes on with the three user fields left
			// unset in the analytics properties.
			UserInfo userInfo = store.GetUserInfo(false);
			if (userInfo != null)
			{
				sessionLaunchAnalyticsProperties.UserId = userInfo.UserOid;
				sessionLaunchAnalyticsProperties.UserUPN = userInfo.UserUPN;
				sessionLaunchAnalyticsProperties.UserSID = userInfo.UserSID;
			}
			else
			{
				Tracer.Launch.Error("Failed to fetch user info (UserOid, UserUPN & UserSID).");
			}
			try
			{
				if (isStoreCASEnabled)
				{
					sessionLaunchAnalyticsProperties.EventType = SessionLaunchEvent.EventType.Started;
					sessionLaunchAnalyticsProperties.LaunchResult = SessionLaunchEvent.LaunchResult.IcaDownloadStarted;
					bool sendSucceeded = sessionLaunchCasEvent.SendIcaDownloadStatusCasEvent(sessionLaunchAnalyticsProperties);
					Tracer.Launch.Trace("Ica file download start event for transactionId: " + transactionId + " sent to Obrotro Analytics Service" + string.Format(" successfully: {0}", sendSucceeded));
				}
				LaunchProgressUI.UpdateLaunchBox(launchId, CommonResource.LaunchProgressUI_FetchingInfo, 0U, CommonResource.LaunchProgressUI_RetrievingICAFile);
				Tracer.Launch.Trace(Logger.TraceKind.Information, "Get ica file for '{0}' within timeout {1}", new object[]
				{
					obrotroId,
					store.Settings.LaunchTimeout
				});
				// content is assigned only here. Both catches return, so content is definitely
				// assigned after the try.
				content = ICARunner.GetICAFileRetryLoop(storeICAProvider, resourceId, launchProgressUI, out launchedFrom, isRequestForPreLaunch, strJasonLaunchParam, store.Settings.LaunchTimeout, transactionId, launchId);
			}
			catch (CommsError ce)
			{
				// For example, a CommsError whose FailureType is Unauthorized yields Unauthorized
				// here. The finally block then sends a Failed event carrying that same result.
				launchResult = LaunchMode.CommsErrorToLaunchResult(launchProgressUI, ce);
				return launchResult;
			}
			catch (Exception exception)
			{
				launchResult = SessionLaunchEvent.LaunchResult.FAILED_TO_START;
				Tracer.Launch.CallCompletedWithError(exception, "Failed to get ICA file");
				return launchResult;
			}
			finally
			{
				// Runs after either catch has returned as well as after a successful download, so
				// every started event gets a matching final event.
				if (isStoreCASEnabled)
				{
					SessionLaunchEvent.EventType eventType = launchResult.Equals(SessionLaunchEvent.LaunchResult.SUCCEEDED) ? SessionLaunchEvent.EventType.Succeeded : SessionLaunchEvent.EventType.Failed;
					sessionLaunchAnalyticsProperties.EventType = eventType;
					sessionLaunchAnalyticsProperties.LaunchResult = launchResult;
					bool sendSucceeded2 = sessionLaunchCasEvent.SendIcaDownloadStatusCasEvent(sessionLaunchAnalyticsProperties);
					Tracer.Launch.Trace(string.Concat(new string[]
					{
						"Ica file download status: ",
						launchResult.ToString(),
						" for transactionId: ",
						transactionId,
						" sent to",
						string.Format(" Obrotro Analytics Service successfully: {0}", sendSucceeded2)
					}));
				}
			}
			// The user may cancel the box during the download. Checking here keeps a cancelled
			// launch from going on to reconnect or launch.
			if (launchProgressUI.Cancelled)
			{
				Tracer.Launch.Trace("Launch cancelled by user");
				return SessionLaunchEvent.LaunchResult.CANCELLED;
			}
			LaunchProgressUI.UpdateLaunchBox(launchId, CommonResource.LaunchProgressUI_SettingUp, 0U, CommonResource.LaunchProgressUI_CheckingDisconnectedSessions);
			// When the prompt is enabled, the file is launched first and reconnect handling runs
			// afterwards. The value returned comes from the reconnect step, and its shouldReturn
			// output is not checked.
			if (Config.WSCReconnectionPromptEnabled)
			{
				launchResult = this.LaunchAppOrDesktop(isVprefer, cmdline, isIcaFileTobeSaved, content, store, launchTime, launchedFrom, transactionId);
				if (launchProgressUI.Cancelled)
				{
					Tracer.Launch.Trace("Launch cancelled by user");
					return SessionLaunchEvent.LaunchResult.CANCELLED;
				}
				bool shouldReturn = false;
				launchResult = this.ReconnectAppOrDesktop(icaReconnectAction, content, state, isVprefer, store, out shouldReturn, new Func<string, string, string, string, bool?, uint>(LaunchProgressUI.CreateAndShow), new Action<uint, string, uint, string>(LaunchProgressUI.UpdateLaunchBox));
			}
			else
			{
				// In this order, reconnect runs first. An abort or cancel from it returns before
				// any launch, and a cancel in the box is checked again before LaunchAppOrDesktop.
				bool shouldReturn2 = false;
				launchResult = this.ReconnectAppOrDesktop(icaReconnectAction, content, state, isVprefer, store, out shouldReturn2, new Func<string, string, string, string, bool?, uint>(LaunchProgressUI.CreateAndShow), new Action<uint, string, uint, string>(LaunchProgressUI.UpdateLaunchBox));
				if (shouldReturn2)
				{
					return launchResult;
				}
				if (launchProgressUI.Cancelled)
				{
					Tracer.Launch.Trace("Launch cancelled by user");
					return SessionLaunchEvent.LaunchResult.CANCELLED;
				}
				launchResult = this.LaunchAppOrDesktop(isVprefer, cmdline, isIcaFileTobeSaved, content, store, launchTime, launchedFrom, transactionId);
			}
			// optResource is dereferenced outside any try here, so this path requires a non-null
			// resource.
			if (optResource.ResourceType == ResourceType.Desktop)
			{
				LaunchProgressUI.UpdateLaunchBox(launchId, CommonResource.LaunchProgressUI_StartingDesktop, 0U, string.Format(CommonResource.LaunchProgressUI_Starting, resourceName));
			}
			else
			{
				if (optResource.ResourceType == ResourceType.Application)
				{
					LaunchProgressUI.UpdateLaunchBox(launchId, CommonResource.LaunchProgressUI_OpeningApp, 0U, string.Format(CommonResource.LaunchProgressUI_Opening, resourceName));
				}
				else
				{
					LaunchProgressUI.UpdateLaunchBox(launchId, CommonResource.LaunchProgressUI_OpeningResource, 0U, string.Format(CommonResource.LaunchProgressUI_Opening, resourceName));
				}
			}
			launchProgressUI.Dispose();
			return launchResult;
		}

		/// <summary>
		/// With isVprefer set, the method returns SUCCEEDED without preparing or starting anything.
		/// Any exception from choosing, preparing or starting the launcher becomes FAILED_TO_START.
		/// </summary>
		private SessionLaunchEvent.LaunchResult LaunchAppOrDesktop(bool isVprefer, string cmdline, bool isIcaFileTobeSaved, string icacontent, IProvider store, string launchTime, string launchedFrom, string transactionId)
		{
			SessionLaunchEvent.LaunchResult launchResult = SessionLaunchEvent.LaunchResult.SUCCEEDED;
			if (isVprefer)
			{
				Tracer.Launch.Trace("VPrefer is set as true so not launching server file");
				return launchResult;
			}
			try
			{
				// This becomes the ICA cache directory when cmdline is empty, or cmdline itself
				// when it names an existing directory. Any other cmdline leaves it as an empty
				// string.
				string text = string.Empty;
				if (string.IsNullOrEmpty(cmdline))
				{
					text = Config.GetIcaFileCacheDirectory();
				}
				else if (Directory.Exists(cmdline))
				{
					text = cmdline;
				}
				// When the file is to be saved, the file handler is chosen and only PrepareICA
				// runs. Otherwise the client handler is chosen, and Launch is called after
				// preparation.
				ICALauncherFactory.ICALauncherType launcherType = isIcaFileTobeSaved ? ICALauncherFactory.ICALauncherType.IcaFileHandler : ICALauncherFactory.ICALauncherType.IcaClientHandler;
				IICALauncher icalauncher = ICALauncherFactory.GetICALauncher(launcherType);
				LauncherContext context = new LauncherContext
				{
					Content = icacontent,
					CmdLine = cmdline,
					StoreURL = store.ConfigURL,
					StoreSR = store.ServiceRecordId,
					Username = store.UserName,
					LaunchTime = launchTime,
					FileLocation = text,
					IsCloudStore = (store.IsCloudAccount() ?? new bool?(false)).ToString()
				};
				icalauncher.PrepareICA(context);
				if (!isIcaFileTobeSaved)
				{
					icalauncher.Launch(launchedFrom, transactionId);
				}
				ICALaunchUtils.AllowSetForegroundWindowToWfcrun32();
			}
			catch (Exception exception)
			{
				Tracer.Launch.CallCompletedWithError(exception, "Error launching the ICA file");
				return SessionLaunchEvent.LaunchResult.FAILED_TO_START;
			}
			return launchResult;
		}

		/// <summary>
		/// If icaReconnectAction is null, the result is SUCCEEDED and shouldReturn is false. Only
		/// FirstReconnectChoiceChecked and NewLaunchCanceled set shouldReturn, and only when
		/// isVprefer is false.
		/// </summary>
		private SessionLaunchEvent.LaunchResult ReconnectAppOrDesktop(Program.ReconnectAction icaReconnectAction, string icacontent, IGlobalState state, bool isVprefer, IProvider store, out bool shouldReturn, Func<string, string, string, string, bool?, uint> Show = null, Action<uint, string, uint, string> UpdateLaunchBox = null)
		{
			SessionLaunchEvent.LaunchResult launchResult = SessionLaunchEvent.LaunchResult.SUCCEEDED;
			shouldReturn = false;
			if (icaReconnectAction != null)
			{
				// The internal name read from the ICA content is used for both the passthrough
				// check and the reconnect callback.
				string internalNameFromICAFileContent = ICALaunchUtils.GetInternalNameFromICAFileContent(icacontent);
				if (!state.PassthroughHelper.IsAppLaunchAllowed(internalNameFromICAFileContent))
				{
					string msg = string.Format("Connection to {0} has been aborted because it a connection to the current session.", internalNameFromICAFileContent);
					Tracer.Launch.Trace(msg);
					launchResult = SessionLaunchEvent.LaunchResult.CannotMoveToCurrentSession;
				}
				if (!isVprefer)
				{
					ReconnectStatus reconnectStatus;
					try
					{
						// Show and UpdateLaunchBox are passed through so the callback can open and
						// update its own progress boxes.
						reconnectStatus = icaReconnectAction(store, internalNameFromICAFileContent, Show, UpdateLaunchBox);
					}
					catch (Exception ex)
					{
						Tracer.Launch.Trace(Logger.TraceKind.Error, "Reconnect Launch failed {0}", new object[]
						{
							ex.Message
						});
						Tracer.Launch.Error(ex, "Exception detail");
						// An exception from the callback is handled like a NoWindow result, so the
						// reconnection flag is cleared below.
						reconnectStatus = ReconnectStatus.NoWindow;
					}
					if (reconnectStatus == ReconnectStatus.FirstReconnectChoiceChecked)
					{
						Tracer.Launch.Trace("Reconnect triggered abort");
						shouldReturn = true;
						launchResult = SessionLaunchEvent.LaunchResult.FAILED_TO_START;
					}
					else if (reconnectStatus == ReconnectStatus.NewLaunchCanceled)
					{
						Tracer.Launch.Trace("Reconnect triggered abort");
						shouldReturn = true;
						ICALaunchUtils.ReconnectionInProgress = false;
						launchResult = SessionLaunchEvent.LaunchResult.CANCELLED;
					}
					else if (reconnectStatus == ReconnectStatus.NewLaunchExistingAppFoundHandled)
					{
						Tracer.Launch.Trace("Reconnect found app. abort launch but treat as success");
						launchResult = SessionLaunchEvent.LaunchResult.SUCCEEDED;
					}
					// Both NoWindow and NewLaunchCanceled clear the static ReconnectionInProgress
					// flag. The other statuses leave it as it was.
					if (reconnectStatus == ReconnectStatus.NoWindow)
					{
						ICALaunchUtils.ReconnectionInProgress = false;
					}
				}
				else
				{
					Tracer.Launch.Trace("VPrefer is set as true so not reconnecting to server and launching it");
				}
			}
			return launchResult;
		}

		/// <summary>
		/// The checks run in a fixed order, and the first match wins. A cancel in the box or in the
		/// error comes before everything else, then certificate errors, then the could-not-contact
		/// flag, and only then FailureType. For example, a cancelled error that also has
		/// WasCertificateError set maps to CANCELLED.
		/// </summary>
		private static SessionLaunchEvent.LaunchResult CommsErrorToLaunchResult(LaunchProgressUI launchProgressUI, CommsError ce)
		{
			Tracer.Launch.CallCompletedWithError(ce, "Got Comms Error");
			SessionLaunchEvent.LaunchResult result;
			if (launchProgressUI.Cancelled || ce.WasCancelled)
			{
				Tracer.Launch.Trace("Launch cancelled by user");
				result = SessionLaunchEvent.LaunchResult.CANCELLED;
			}
			else if (ce.WasCertificateError)
			{
				result = SessionLaunchEvent.LaunchResult.FAILED_X509_CERTIFICATE;
			}
			else if (ce.ShowAsCouldNotContactStore)
			{
				result = SessionLaunchEvent.LaunchResult.CouldNotContactStore;
			}
			else if (ErrorType.Unauthorized == ce.FailureType)
			{
				result = SessionLaunchEvent.LaunchResult.Unauthorized;
			}
			else if (ErrorType.Malformed == ce.FailureType)
			{
				result = SessionLaunchEvent.LaunchResult.MalformedDesktopFile;
			}
			else if (ce.FailureType == ErrorType.NotFound)
			{
				result = SessionLaunchEvent.LaunchResult.FAILED_RESOURCE_NOT_FOUND;
			}
			else if (ErrorType.PolicyRestricted == ce.FailureType)
			{
				result = SessionLaunchEvent.LaunchResult.PolicyRestricted;
			}
			else if (ErrorType.Busy == ce.FailureType)
			{
				result = SessionLaunchEvent.LaunchResult.StoreServerBusy;
			}
			else if (ErrorType.LossOfAuthentication == ce.FailureType)
			{
				result = SessionLaunchEvent.LaunchResult.LossOfAuthentication;
			}
			else
			{
				// Any FailureType not listed above, including values added later, maps to
				// FAILED_TO_START.
				result = SessionLaunchEvent.LaunchResult.FAILED_TO_START;
			}
			return result;
		}

		public SessionLaunchEvent.LaunchResult CheckForMissingSoftware()
		{
			// Reports missing software either when the launch method is StartObrotroICA or when
			// the client executable is absent.
			if (Config.ICALaunchMethod == ICALaunchMethod.StartObrotroICA || !File.Exists(Config.ObrotroICAPath))
			{
				Tracer.Launch.CallCompletedWithError("ICAClient not avaiable");
				return SessionLaunchEvent.LaunchResult.FAILED_CLIENT_NOT_FOUND;
			}
			return SessionLaunchEvent.LaunchResult.SUCCEEDED;
		}

		/// <summary>
		/// Success and Failure both close the box and remove the handler registered under id. Any
		/// other state updates the box, with the resource name as status text and the try count in
		/// the position where other callers pass 0.
		/// </summary>
		private void HandleLaunchBoxStatus(object sender, CLResolutionEventArgs e, uint id, string resourceName, uint progressCount)
		{
			Tracer.Launch.Trace("Handling the LaunchBox Status for " + resourceName + " with " + id.ToString());
			if (e.state == CLResolutionEventArgs.CLResolutionState.Success || e.state == CLResolutionEventArgs.CLResolutionState.Failure)
			{
				Tracer.Launch.Trace("Cancelling the LaunchBox Status of Id - " + id.ToString());
				LaunchProgressUI.Cancel(id, false);
				ProgressUIHandler.Remove(id);
				return;
			}
			Tracer.Launch.Trace("Updating the LaunchBox Status of Id - " + id.ToString());
			LaunchProgressUI.UpdateLaunchBox(id, resourceName, progressCount, "");
		}

		/// <summary>
		/// The handler is stored in ProgressUIHandler's static table under id. The closure captures
		/// id, displayName and the handler itself, so each event reports that handler's current
		/// resolution try count.
		/// </summary>
		private uint HandleProgressUI(string obrotroId, string displayName, string transactionId, uint id)
		{
			ProgressUIHandler progressUIHandler = new ProgressUIHandler(Config.ProgressUIDisplayTimeout);
			progressUIHandler.OnCLResolutionEvent += delegate(object sender, CLResolutionEventArgs e)
			{
				this.HandleLaunchBoxStatus(sender, e, id, displayName, progressUIHandler.GetCLResolutionTryCount());
			};
			ProgressUIHandler.Add(id, progressUIHandler);
			return id;
		}

		/// <summary>
		/// Matches only a top-level window whose whole title equals the display name, a " - "
		/// separator and the configured viewer name. For example, a resource named "Finance" with a
		/// viewer name "Viewer" matches the title "Finance - Viewer".
		/// </summary>
		private bool IsDesktopAlreadyLaunched(string displayName)
		{
			return LaunchMode.FindWindow(null, displayName + " - " + Config.DesktopViewerWindowName) != IntPtr.Zero;
		}

		/// <summary>
		/// Success is judged only by whether the connection could be made within 100 ms. Nothing is
		/// written or read, and the stream is disposed in every case.
		/// </summary>
		private bool ConnectToNamePipeServerAndShowDesktop(string serviceRecordId, string resourceName)
		{
			NamedPipeClientStream namedPipeClientStream = null;
			bool result;
			try
			{
				string str = "QuickDesktopLaunch-28f001fa-bd64-48cf-a570-ffb9e439d714";
				// Forms the pipe name as the fixed prefix, the service record id and the resource
				// name, each separated by "/". The pipe server must have created this exact name
				// for the probe to connect.
				string pipeName = str + "/" + serviceRecordId.ToString() + "/" + resourceName;
				// The Identification level lets the server identify the client but not impersonate
				// it. The "." server name means the local machine.
				namedPipeClientStream = new NamedPipeClientStream(".", pipeName, PipeAccessRights.ReadData | PipeAccessRights.WriteData, PipeOptions.None, TokenImpersonationLevel.Identification, HandleInheritability.None);
				// If no server is listening within 100 ms, Connect throws TimeoutException, and
				// the catch below turns that into false.
				namedPipeClientStream.Connect(100);
				result = namedPipeClientStream.IsConnected;
				return result;
			}
			catch (Exception ex)
			{
				Tracer.Launch.Trace(string.Format("Exception in connecting to the named pipe - {0}", ex));
				result = false;
				return result;
			}
			finally
			{
				if (namedPipeClientStream != null)
				{
					namedPipeClientStream.Dispose();
				}
			}
		}

		public const string QuickDesktopLaunchPipeName = "QuickDesktopLaunch-28f001fa-bd64-48cf-a570-ffb9e439d714";

		private static readonly TimeSpan LAUNCH_DIALOG_DELAY = TimeSpan.FromSeconds(3.0);
	}
}
