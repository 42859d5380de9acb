/*
 * Creates and tracks a WebView2 environment for the Edge browser. Initialize starts
 * InitEnvironmentAsync and continues on the caller's synchronization context with
 * OnInitEnvironmentCompleted, which reports a failure through onBrowserInitializationFailed at
 * most once. The async setup builds options from Config and picks a runtime folder through
 * GetBrowserExecutableFolder, whose result is cached in a static field shared by all instances. It
 * then creates the environment, wires the new-version and process-exit events, sets IsInitialized,
 * records the start time and raises OnInitialized. BrowserCrashed uses that start time with a
 * static counter to limit how often a restart is requested.
 */
using Dazzle;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using SentryCrashReportingHelper;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using Dazzle.Logger;

namespace Browsers
{
	class EdgeBrowserEnvironment : IBrowserEnvironment
	{
		private const string Microsoft_Edge_Dev = "{0D50BFEC-CD6A-4F9A-964C-C7416E3ACB10}";
		private const string Microsoft_Edge_Beta = "{2CD8A007-E189-409D-A2C8-9AF4EF3C72AA}";
		private const string Microsoft_Edge_Canary = "{65C35B14-6C1D-4122-AC46-7148CC9D6497}";

		/// <summary>
		/// Cached runtime folder, static and so shared across instances; cleared when a new browser
		/// version is announced so the next lookup reads the registry again.
		/// </summary>
		private static string _pathDetails;

		/// <summary>
		/// Time of the last successful initialization; AllowRestartWebUI measures crash age from
		/// it.
		/// </summary>
		private DateTime _dateTime;
		/// <summary>
		/// Static count of restarts granted within the current day window, shared by every
		/// instance.
		/// </summary>
		private static int _counter;
		/// <summary>
		/// Set on the first reported failure so onBrowserInitializationFailed fires at most once
		/// per instance; nothing shown resets it.
		/// </summary>
		private bool _IsBrowserExceptionRaised;

		public CoreWebView2Environment webView2Environment { get; set; }

		public event EventHandler onBrowserRestartRequested;
		public event EventHandler onBrowserProcessExited;
		public event EventHandler<InitializationError> onBrowserInitializationFailed;

		public bool IsInitialized { get; set; }
		public bool bAllowResartWebUI { get; set; }

		public event EventHandler OnInitialized;

		public EdgeBrowserEnvironment()
		{
		}

		public void Initialize()
		{
			// The continuation is scheduled on the current synchronization context, so
			// OnInitEnvironmentCompleted and its failure event run on the calling thread's
			// context.
			InitEnvironmentAsync().ContinueWith(OnInitEnvironmentCompleted, TaskScheduler.FromCurrentSynchronizationContext());
		}

		public async Task InitEnvironmentAsync()
		{
			// Reset first so the environment reads as not initialized while creation is pending or
			// after it fails.
			IsInitialized = false;
			CoreWebView2EnvironmentOptions coreWebView2EnvironmentOptions = new CoreWebView2EnvironmentOptions(null, null, null, false);
			if (!string.IsNullOrEmpty(Config.RemoteDebuggingPort))
			{
				// For example, port "9222" gives the argument "--remote-debugging-port=9222".
				coreWebView2EnvironmentOptions.AdditionalBrowserArguments = "--remote-debugging-port=" + Config.RemoteDebuggingPort;
			}
			coreWebView2EnvironmentOptions.AllowSingleSignOnUsingOSPrimaryAccount = Config.AllowSSOForEdgeWebview;

			// A null folder selects the installed evergreen runtime. ConfigureAwait(true) resumes
			// on the captured context, so the event wiring and OnInitialized run there.
			CoreWebView2Environment candidate = await CoreWebView2Environment.CreateAsync(GetBrowserExecutableFolder(), Path.Combine(Config.SelfServiceAppDataFolder, Config.PWACacheDirectoryName), coreWebView2EnvironmentOptions).ConfigureAwait(true);
			webView2Environment = candidate;
			Tracer.Browsers.Trace("Invoked Browser version is : " + webView2Environment.BrowserVersionString);

			SentryCrashReporting.AddBreadCrumb("Edge browser version : " + webView2Environment.BrowserVersionString, "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);

			webView2Environment.NewBrowserVersionAvailable += delegate (object s, object e)
			{
				Tracer.Browsers.Trace("NewBrowserVersionAvailable event fired");
				SentryCrashReporting.AddBreadCrumb("NewBrowserVersionAvailable event fired", "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);

				// Clearing the cache makes the next initialization re-read the registry and pick
				// up the new version's folder before the restart is requested.
				_pathDetails = null;
				onBrowserRestartRequested?.Invoke(null, null);
			};

			// A failed subscription is only logged and reported; initialization still completes.
			try
			{
				webView2Environment.BrowserProcessExited += delegate (object s, CoreWebView2BrowserProcessExitedEventArgs e)
				{
					Tracer.Browsers.Trace("BrowserProcessExited event fired object details " + s.ToString() + ", having exit kind " + e.BrowserProcessExitKind.ToString()
						+ " and process Id as " + e.BrowserProcessId.ToString());

					SentryCrashReporting.AddBreadCrumb("BrowserProcessExited event fired, exit kind " + e.BrowserProcessExitKind.ToString(), "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);

					onBrowserProcessExited?.Invoke(null, null);
				};
			}
			catch(Exception ex)
			{
				Tracer.Browsers.Error("Edge BrowserProcessExited event subscription failed : "+ ex.ToString());
				SentryCrashReporting.CaptureException(ex);
			}

			// Reached only when CreateAsync succeeded; a throw there skips this and surfaces in
			// OnInitEnvironmentCompleted.
			IsInitialized = true;
			_dateTime = DateTime.Now;
			OnInitialized?.Invoke(null, null);
		}

		/// <summary>
		/// It retrieves the Browser executable folder path from Registry Editor.
		/// Reference link: https://learn.microsoft.com/en-us/microsoft-edge/webview2/concepts/distribution#details-about-the-fixed-version-runtime-option
		/// </summary>
		/// <returns> Folder path of available Browser</returns>
		string GetBrowserExecutableFolder()
		{
			try
			{
				var location = string.Empty;
				var version = string.Empty;
				var appId = string.Empty;

				// A cached path is returned without consulting Config again.
				if (!String.IsNullOrEmpty(_pathDetails))
				{
					return _pathDetails;
				}

				// The Default runtime returns null without touching the cache.
				if (Config.edgeRunTime == Config.PreferredEdgeRunTime.Default)
				{
					// Evergreen Webview2 runs on system's installed browser
					return null;
				}
				else if (Config.edgeRunTime == Config.PreferredEdgeRunTime.Beta)
				{
					appId = Microsoft_Edge_Beta;
				}
				else if (Config.edgeRunTime == Config.PreferredEdgeRunTime.Dev)
				{
					appId = Microsoft_Edge_Dev;
				}
				else if (Config.edgeRunTime == Config.PreferredEdgeRunTime.Canary)
				{
					appId = Microsoft_Edge_Canary;
				}

				// For Beta this yields SOFTWARE\Microsoft\EdgeUpdate\Clients\ followed by the
				// Microsoft_Edge_Beta constant.
				var registryAddress = string.Format(@"{0}{1}{2}", "SOFTWARE\\Microsoft\\EdgeUpdate\\Clients", "\\", appId);
				// Beta and Dev are looked up under LocalMachine, Canary under CurrentUser.
				if (Config.edgeRunTime == Config.PreferredEdgeRunTime.Beta || Config.edgeRunTime == Config.PreferredEdgeRunTime.Dev)
				{
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryAddress, false))
					{
						if (key != null)
						{
							location = key.GetValue("location")?.ToString();
							version = key.GetValue("pv")?.ToString();
						}
					}
				}
				else if (Config.edgeRunTime == Config.PreferredEdgeRunTime.Canary)
				{
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryAddress, false))
					{
						if (key != null)
						{
							location = key.GetValue("location")?.ToString();
							version = key.GetValue("pv")?.ToString();
						}
					}
				}

				// If the key is absent, both parts stay empty, the combined path is empty and
				// Directory.Exists fails. A missing value makes a part null, and Path.Combine
				// throws into the catch below.
				_pathDetails = Path.Combine(location, version);

				// For example, location C:\Edge and pv 1.2.3 give C:\Edge\1.2.3; only an existing
				// folder stays cached.
				if (Directory.Exists(_pathDetails))
				{
					return _pathDetails;
				}

				_pathDetails = null;
				return null;
			}
			catch (Exception ex)
			{
				// Any registry or path error falls back to null, which means the evergreen
				// runtime.
				Tracer.Browsers.Error("Exception occur inside:" + ex.ToString());
				return null;
			}

		}

		public void Dispose()
		{
			// Only the flag is cleared; event subscriptions remain.
			IsInitialized = false;
		}

		public void BrowserCrashed()
		{
			// Each crash consumes one of the allowed restarts, and the decision is also kept in a
			// public property.
			bAllowResartWebUI = AllowRestartWebUI();

			if (bAllowResartWebUI)
				onBrowserRestartRequested?.Invoke(null, null);
		}

		public void BrowserInitializationFailed(string msg)
		{
			if (!_IsBrowserExceptionRaised)
			{
				_IsBrowserExceptionRaised = true;
				Tracer.Browsers.Trace("Handling exception which got created while Initilization of Edge Webview2.");

				InitializationError ex = new InitializationError(msg);

				onBrowserInitializationFailed?.Invoke(null, ex);
			}
		}

		/// <summary>
		/// Within the first day after _dateTime, up to three restarts are allowed: crashes at 1h,
		/// 2h and 3h raise the counter to 1, 2 and 3, and a fourth crash at 4h is refused. Once a
		/// day or more has passed, the counter resets to 0 and the restart is allowed. The log
		/// shows only the Minutes component of the span.
		/// </summary>
		private bool AllowRestartWebUI()
		{
			bool allowBrowesr = false;
			TimeSpan dateDifference = DateTime.Now - _dateTime;

			if (dateDifference.Days == 0 && _counter < 3)
			{
				_counter = _counter + 1;
				allowBrowesr = true;
			}
			else if (dateDifference.Days >= 1)
			{
				_counter = 0;
				allowBrowesr = true;
			}
			Tracer.Browsers.Trace(String.Format("Allow browser to Reload :{0}, Time span for browser process failed :{1}, current counter value is: {2}", allowBrowesr, dateDifference.Minutes, _counter));

			return allowBrowesr;
		}

		/// <summary>
		/// Callback function to handle the result of environment initialization.
		/// </summary>
		/// <param name="t">Task context of initialization</param>
		private void OnInitEnvironmentCompleted(Task t) // handle the result of environment initialization
		{
			// Faulted and canceled tasks are both treated as initialization failures.
			if (t.IsFaulted || t.IsCanceled)
			{
				var ex = t.Exception;

				#region Addition of Breadcrumb.
				var innerException = t.Exception?.InnerExceptions?.FirstOrDefault();
				SentryCrashReporting.AddBreadCrumb("Exception occurred while initializing edge environment. Inner exception if any : " + innerException?.Message,
					"SelfService", SentryCrashReporting.BreadcrumbLevel.Debug);
				#endregion

				Tracer.Browsers.FatalError(ex, "Exception occurred inside Edge InitEnvironmentAsync function");
				// The first inner exception's message is preferred over the AggregateException
				// wrapper's message.
				BrowserInitializationFailed((innerException ?? ex).Message);
				return;

			}

			Tracer.Browsers.Trace("Edge browser environment initialized successfully");
		}
	}
}
