/*
 * Connects this process to the browser. It loads the registry configuration once, optionally
 * starts the browser process, connects a named pipe scoped to the current Windows session, and
 * runs a background loop that reads length-prefixed messages and passes each one to the injected
 * IBrowserMessageHandler. Initialize must succeed before SendMessage has a pipe client.
 * OnBrowserClosed clears the state and disposes the pipe when the reader sees end of stream or an
 * error, so a later Initialize can reconnect. The standalone launch methods bypass the pipe and
 * only start or focus a browser process.
 */
using BrowserLauncher.WorkspaceBrowser;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.BrowserLauncher;
using Dazzle.Logger;
using Dazzle.Model;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dazzle.Launcher.WorkspaceBrowser
{
    public class WorkspaceBrowserManager
    {
        /// <summary>
        /// Provides the NamedPipeClient for ThinBrowser to communicate with ThinBrowser via Named pipes.
        /// </summary>
        NamedPipeClient _pipeClient;

        /// <summary>
        /// Indicates if the browser is initialized
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Indicates if the browser has been started and communication has been established
        /// </summary>
        private bool _browserRunning = false;

        /// <summary>
        /// Indicates if the config values from registry has been loaded
        /// </summary>
        private bool _browserConfigLoaded = false;

        /// <summary>
        /// Guards config loading, Initialize, OnBrowserClosed and SendMessage. Monitor locks are
        /// re-entrant, so Initialize can call BrowserInstalled while it already holds this lock.
        /// </summary>
        private object _browserLock = new object();

        private BrowserConfig _browserConfig = new BrowserConfig();

        // Additional command line parameter that is appended
        private string _browserLaunchCmdLineParam = " --launched-from=galrizo";

        /// <summary>
        /// Set once by the constructor and never replaced. Incoming messages, the cookie
        /// transporter and the handler's state all go through it.
        /// </summary>
        private IBrowserMessageHandler _browserMessageHandler;

        /// <summary>
        /// <c>ProcessHelper.ProcessHelper</c> is a class that contains
        /// various helper methods used for process management.
        /// </summary>
        private ProcessHelper processHelper = new ProcessHelper();

        /// <summary>
        /// Only StartBrowser sets this, so it stays 0 until the first resource launch. The
        /// standalone launch methods never update it.
        /// </summary>
        private int _processId;

        /// <summary>
        /// Do we need to send  cookies after workspaceinit message.
        /// </summary>
        public Boolean SendCookieOnInit
        {
            get; set;
        }

        /// <summary>
        /// Reports the pipe-connection flag, not whether a process exists; IsBrowserRunning checks
        /// the process list instead. The flag is read without taking the lock.
        /// </summary>
        public bool BrowserRunning()
        {
            return _browserRunning;
        }

        public int ProcessId()
        {
            return _processId;
        }

        /// <summary>
        /// Checks whether the enterprise browser is running or not.
        /// </summary>
        /// <returns></returns>
        public bool IsBrowserRunning()
        {
            // Matches processes by their fixed executable name anywhere on the local machine, so a
            // browser started outside this class also counts as running.
            Process[] obrotroEnterpriseBrowserProcess = Process.GetProcessesByName("ObrotroEnterpriseBrowser");

            if (obrotroEnterpriseBrowserProcess.Length == 0)
                return false;
            return true;
        }

        public BrowserLauncherHelper.IIDPCookieTransporter CookieTransporter()
        {
            // Delegates directly to the handler; nothing is cached here.
            return _browserMessageHandler.GetCookieTransporter();
        }

        public string BrowserExePath()
        {
            // Null unless the registry subkey was found and contained the path value.
            return _browserConfig.BrowserExePath;
        }

        /// <param name="messageHandler">The message handler to use.</param>
        public WorkspaceBrowserManager(IBrowserMessageHandler messageHandler)
        {
            _browserMessageHandler = messageHandler;
            // Loads the registry configuration eagerly. The return value is discarded, and later
            // BrowserInstalled calls reuse the loaded result.
            BrowserInstalled();
        }

        public void InitializeMessageHandler(IGlobalState state)
        {
            // The first call wins: once the handler is marked Initialized, later calls with a
            // different state are ignored.
            if (!_browserMessageHandler.Initialized)
            {
                _browserMessageHandler.State = state;
                _browserMessageHandler.Initialized = true;
                Tracer.Launch.Trace("Browser message handler initalized");
            }
        }

        /// <summary>
        /// Checks whether the WorkspaceBrowser feature is enabled or not.
        /// </summary>
        /// <returns></returns>
        public bool BrowserInstalled()
        {
            lock (_browserLock)
            {
                // The flag is set even when Load swallowed an exception, so each manager loads its
                // configuration at most once.
                if (!_browserConfigLoaded)
                {
                    _browserConfig.Load();
                    _browserConfigLoaded = true;
                }
            }
            // Read outside the lock. The status cannot change after the single load, so repeated
            // calls give the same answer.
            return _browserConfig.IsBrowserEnabled();
        }

        /// <summary>
        /// Used to start/create the browser window after user clicked on the browser icon.
        /// </summary>
        /// <returns></returns>
        private Process StartBrowser()
        {
            // The configured arguments come first, followed by the fixed launched-from switch with
            // its leading space. A null configured value concatenates as empty, which leaves just
            // that switch.
            string browserCmdLineArgs = _browserConfig.BrowserCmdLineArgs + _browserLaunchCmdLineParam;
            Process startedProcess = Process.Start(new ProcessStartInfo(_browserConfig.BrowserExePath, browserCmdLineArgs));
            // Kept so ProcessId can report the started browser.
            _processId = startedProcess.Id;
            return startedProcess;
        }

        /// <summary>
        /// Closes the specified process
        /// </summary>
        /// <param name="process">Process to close</param>
        void CloseBrowser(Process process)
        {
            if (process != null && !process.HasExited)
            {
                bool closed = false;
                // CloseMainWindow returns false when there is no main window. In that case the
                // wait is skipped and the process is killed at once.
                if (process.CloseMainWindow())
                {
                    // Allows up to 10000 ms, that is 10 seconds, for a graceful exit before
                    // falling back to Kill.
                    closed = process.WaitForExit(10000);
                }

                if (!closed)
                {
                    process.Kill();
                }

                // Close releases the Process handle in both the graceful case and the killed case.
                process.Close();
            }
        }

        /// <summary>
        /// Initializes communication with the Browser application using named pipes
        /// </summary>
        /// <returns>Returns true if communication with browser has established</returns>
        public bool Initialize(bool isResourceLaunch)
        {
            lock (_browserLock)
            {
                // Both conditions must hold. A manager that is already initialized, or a
                // configuration that is not enabled, goes to the trace branch and returns the
                // current _initialized value unchanged.
                if (!_initialized && BrowserInstalled())
                {
                    //Initialize the Pipe client to ThinBrowser
                    String pipeName = String.Format("{0}-{1}", "Galretia-NMH-77D05AFD-4E48-4B77-A681-861374026AC9", Process.GetCurrentProcess().SessionId);
                    // The pipe name joins a fixed prefix to this process's Windows session id, so
                    // launchers in different sessions connect to different pipes.
                    _pipeClient = new NamedPipeClient(pipeName);

                    // Launch the browser
                    if (InitializeNativeMessagingHost(isResourceLaunch))
                    {
                        // Set only after the pipe has connected and the reader loop has a read
                        // pending.
                        _initialized = true;
                    }
                    else
                    {
                        // On failure the new client is disposed and cleared, so the next
                        // Initialize creates a fresh one, and _initialized stays false.
                        _pipeClient.Dispose();
                        _pipeClient = null;
                    }
                }
                else
                {
                    // The nested BrowserInstalled call takes the lock again, which Monitor allows
                    // on the thread that already holds it.
                    Tracer.Launch.Trace("Browser is already initialized and SSP is connected to browser: Initialized = {0}, BrowserInstalled = {1}", _initialized, BrowserInstalled());
                }
            }
            return _initialized;
        }

        /// <summary>
        /// Launches the Browser (if required) and initializes communication with the Browser.
        /// </summary>
        /// <returns></returns>
        bool InitializeNativeMessagingHost(bool isResourceLaunch)
        {
            bool communicatedWithBrowser = false;
            if (!_browserRunning)  // If the browser is not already running, then
            {
                Process browserProcess = null;
                // For a resource launch this method starts the browser itself. Otherwise it only
                // tries to connect to a browser that is already running, and a timeout simply
                // returns false.
                if (isResourceLaunch) // Only on resource launch, we want to start the browser.
                {
                    browserProcess = StartBrowser();
                }

                // The configured seconds, 30 by default, are handed to the pipe client before
                // Connect is attempted.
                _pipeClient.SetConnectTimeOut(_browserConfig.ConnectionTimeoutSecs);
                if (_pipeClient.Connect())
                {
                    // _browserRunning must be true before the reader loop starts, because the loop
                    // runs only while the flag stays true.
                    _browserRunning = true;
                    communicatedWithBrowser = true;
                    InitMessageReaderLoop();
                    if (isResourceLaunch)
                    {
                        Tracer.Launch.Trace("StandAloneBrowser : Initialized IPC for browser resource launch");
                    }
                    else
                    {
                        Tracer.Launch.Trace("StandAloneBrowser : Initialized IPC for browser standalone launch");
                    }
                }
                else if (isResourceLaunch) // Only on resource launch, we want to close the browser on failure to communicate.
                {
                    // The browser started above is shut down so that a failed connection does not
                    // leave behind a browser process that no pipe reaches.
                    CloseBrowser(browserProcess);
                }
            }
            else
            {
                Tracer.Launch.Trace("Browser is already running and SSP has established communition with browser");
            }
            return communicatedWithBrowser;
        }

        /// <summary>
        /// Starts the loop for reading messages from the browser which continues till the browser is connected.
        /// </summary>
        void InitMessageReaderLoop()
        {
            // Blocks the caller, which holds _browserLock, until the reader task has issued its
            // first read, so Initialize returns only after a read is pending on the pipe. The
            // event is disposed when this using block ends, which is why the task drops its
            // reference right after signaling it.
            using (ManualResetEvent readyEvent = new ManualResetEvent(false))
            {
                Task.Run(() => ReadMessageAsync(readyEvent));
                readyEvent.WaitOne();
            }
        }

        /// <summary>
        /// Asynchronously reads messages from Browser and calls OnMessageReceived
        /// </summary>
        /// <param name="readyEvent">The event that needs to be signaled when the Task has started executing</param>
        async Task ReadMessageAsync(ManualResetEvent readyEvent)
        {
            Tracer.Launch.Trace("ReadMessage loop started");
            // True until the first read is issued. The event is signaled exactly once and then
            // cleared, so the disposed event is never touched afterwards.
            bool checkForReadyEvent = true;

            try
            {
                while (_browserRunning)
                {
                    // Each message starts with a 4-byte length prefix in BitConverter's byte
                    // order, which is little-endian on x86 and x64. For example, the bytes 05 00
                    // 00 00 announce a 5-byte body.
                    int messageLength = sizeof(Int32);
                    byte[] messagePrefixLength = new byte[messageLength];
                    Task<int> readLengthTask = _pipeClient.ReadAsync(messagePrefixLength);
                    // Signaled after ReadAsync has been called but before it is awaited, so the
                    // waiting Initialize can return while the read is still outstanding.
                    if (checkForReadyEvent)
                    {
                        readyEvent.Set();
                        readyEvent = null;
                        checkForReadyEvent = false;
                    }
                    int bytesRead = await readLengthTask;

                    // Zero bytes read means the browser closed its end. OnBrowserClosed clears
                    // _browserRunning, which ends the while loop after this iteration.
                    if (bytesRead == 0)
                    {
                        Tracer.Launch.Trace("Browser has been closed, Will reset communication status with browser");
                        OnBrowserClosed();
                    }
                    else
                    {
                        int length = BitConverter.ToInt32(messagePrefixLength, 0);
                        // The buffer is sized exactly from the prefix, and the body is read into
                        // it with a single ReadAsync.
                        byte[] message = new byte[length];
                        bytesRead = await _pipeClient.ReadAsync(message);

                        if (bytesRead == 0)
                        {
                            Tracer.Launch.Trace("Browser has been closed, Will reset communication status with browser");
                            OnBrowserClosed();
                        }
                        else
                        {
                            // Each body is handed to the message handler on this background task,
                            // not on the thread that called Initialize.
                            OnMessageReceived(message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading or from the handler ends the loop and resets the
                // connection state, just as a closed pipe does.
                Tracer.Launch.Error(ex, "exception caught in ReadMessageAsync");
                OnBrowserClosed();
            }
        }

        /// <summary>
        /// Called when the message from browser is read
        /// </summary>
        /// <param name="messageInBytes">The message in the form of byte array</param>
        void OnMessageReceived(byte[] messageInBytes)
        {
            _browserMessageHandler.ProcessMessage(messageInBytes);
        }

        /// <summary>
        /// Called when the browser is closed
        /// </summary>
        void OnBrowserClosed()
        {
            Tracer.Launch.Trace("OnBrowserClosed. Communication channel is closed");
            lock (_browserLock)
            {
                // The running flag, the pipe client and _initialized are reset together under the
                // lock, so a later Initialize starts over and builds a new pipe client.
                _browserRunning = false;
                _pipeClient?.Dispose();
                _pipeClient = null;
                _initialized = false;
            }
        }

        /// <summary>
        /// Sends the message to browser
        /// </summary>
        /// <param name="message">Message to be sent</param>
        /// <returns>Returns status of send to browser</returns>
        public bool SendMessage(string message)
        {
            // The lock orders each write against other senders and against OnBrowserClosed
            // disposing the client.
            lock (_browserLock)
            {
                // Uses the same framing as the reader: a UTF-8 body after a 4-byte length from
                // BitConverter. For "{}" the body is 7B 7D, and the bytes written are 02 00 00 00
                // 7B 7D.
                var messageBytes = System.Text.Encoding.UTF8.GetBytes(message);
                var length = BitConverter.GetBytes(messageBytes.Length);
                // The prefix and body are joined into one array, so a single Write call sends the
                // whole message.
                var messageInBytes = length.Concat(messageBytes).ToArray();
                
                return _pipeClient.Write(messageInBytes);
            }
        }

        /// <summary>
        /// Wraps the url in quotes so that it is passed to the browser as a single argument
        /// </summary>
        /// <param name="url">url to be quoted</param>
        private static string QuoteUrlArgument(string url)
        {
            // Null and empty pass through unchanged, so an empty url leaves only the configured
            // arguments after a leading space.
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            // Embedded double quotes become %22, so a quote inside the URL cannot end the quoted
            // argument early.
            string escaped = url.Replace("\"", "%22");
            // Trailing backslashes are counted and doubled, because under Windows argument
            // splitting a backslash directly before the closing quote would escape it. For
            // example, a\b\ has one trailing backslash and becomes "a\b\\".
            int trailingBackslashes = escaped.Length - escaped.TrimEnd('\\').Length;
            return "\"" + escaped + new string('\\', trailingBackslashes) + "\"";
        }

        /// <summary>
        /// Launch the provided url with the configured browser executable
        /// </summary>
        /// <param name="url">url to be launched</param>
        public bool LaunchURLInStandaloneMode(string url,string transactionId)
        {
            Tracer.Launch.Trace("LaunchURLInStandaloneMode URL: {0} with TransactionId: {1}", url, transactionId);
            bool LaunchStatus = false;

            try
            {
                // Unlike LaunchBrowserInStandaloneMode, this method checks the configuration first
                // and never brings an existing window forward; every call starts a new process.
                if (BrowserInstalled())
                {
                    // The URL comes first and the configured arguments follow. The launched-from
                    // switch that StartBrowser appends is not passed here.
                    string urlString = string.Format("{0} {1}", QuoteUrlArgument(url), _browserConfig.BrowserCmdLineArgs);
                    // The started process is not tracked: neither _processId nor the pipe is
                    // touched.
                    Process.Start(new ProcessStartInfo(_browserConfig.BrowserExePath, urlString));

                    LaunchStatus = true;
                }
            }
            catch (Exception e)
            {
                // Any failure to start, such as a missing executable, is logged with the
                // transaction id and reported as false.
                Tracer.Launch.Error(e, "LaunchURLInStandaloneMode failed with transactionId = {0}", transactionId);
            }
            return LaunchStatus;
        }

        /// <summary>
        /// Checks if the browser is already running (in the background) and handles the launch accordingly.
        /// </summary>
        /// <returns></returns>
        public LaunchStatus LaunchBrowserInStandaloneMode(string url = "", string transactionId = "")
        {
            Tracer.Launch.Trace("LaunchBrowserInStandaloneMode URL: {0} with TransactionId: {1}", url, transactionId);
            try
            {
                //Checks if the enterprise browser is already running.
                if (IsBrowserRunning())
                {
                    // The check uses the process list by name rather than _browserRunning, so a
                    // browser started outside this class is reused too. The url is not passed to
                    // the running instance.
                    Tracer.Launch.Trace("LaunchBrowserInStandaloneMode: Bringing the existing browser window to foreground");
                    processHelper.BringWindowToForeground("ObrotroEnterpriseBrowser");
                    return LaunchStatus.LaunchedWithAlreadyRunningEnterpriseBrowser;
                }
                else
                {
                    // This branch does not call BrowserInstalled. If no path is configured,
                    // Process.Start throws, and the catch returns Failure.
                    string urlString = string.Format("{0} {1}", QuoteUrlArgument(url), _browserConfig.BrowserCmdLineArgs);
                    Process browserProcess = Process.Start(new ProcessStartInfo(_browserConfig.BrowserExePath, urlString));
                    Tracer.Launch.Trace("LaunchBrowserInStandaloneMode: Creating a new browser instance with Process ID: {0}", browserProcess.Id);
                    return LaunchStatus.LaunchedWithEnterpriseBrowser;
                }

            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "LaunchBrowserInStandaloneMode failed with transactionId = {0}", transactionId);
                return LaunchStatus.Failure;
            }
        }
    }
}
