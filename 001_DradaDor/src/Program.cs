/*
 * Entry point of the notification process. It sets up log4net, registers the toast click handler,
 * and, when launched with a payload argument, shows one toast. Before the payload is decoded, it
 * finds its own parent process by walking a Toolhelp process snapshot. It then has the native
 * ValidateSignature export check that parent's executable, and if the check fails it exits without
 * showing anything. A launch with no arguments, or with -ToastActivated, only registers the
 * handler and ends after the constructor's wait.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using UpdaterServiceUtility.ProcessLaunch;
using UtilityDotNet;

namespace DradaDor
{
    /// <summary>
    /// This is the main class of Notification application
    /// </summary>
    public class Program
    {
        #region Member Variables
        /// <summary>
        /// Used for application logging
        /// </summary>
        private static ILog Log;
        #endregion

        /// <summary>
        /// P/Invoke declarations for the Toolhelp API that GetParentProcessInfo uses to enumerate
        /// running processes.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);
       
        [DllImport("kernel32.dll")]
        static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);


        [DllImport("kernel32.dll")]
        static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        /// <summary>
        /// Native export called with a Unicode file path. Its boolean result alone decides whether
        /// the parent passes.
        /// </summary>
        [DllImport("TorteZoHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ValidateSignature")]
        static extern bool ValidateSignature(string filePath);
        
        /// <summary>
        /// Managed layout of the Toolhelp process entry. dwSize must be set to the marshalled size
        /// before the first call, and szExeFile is a fixed 260-character buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }

        // Error codes
        static int ERROR_ACCESS_DENIED = 5;

        // Constant and Structures needed for Process32First and Process32Next
        static uint TH32CS_SNAPPROCESS = 0x00000002;

        #region Program's Entry Method
        public static void Main(string[] args)
        {
            // Log stays null if InitializeLogging fails, so the catch below checks this flag
            // before using it.
            bool loggingInitialized = false;
            try
            {
                loggingInitialized = InitializeLogging();

                // The object is created before the argument check so that every launch registers
                // the click handler, including click relaunches. The constructor blocks for about
                // two seconds.
                AutoUpdateNotification autoUpdateNotification = new AutoUpdateNotification();

                // Show the notification only if the args is not null and if the toast is not activated via click.
                // This condition is enabled, If the DradaDor is activated due to a toast action.
                if (args.Any() && !args.Contains("-ToastActivated"))
                {
                    // Check parent process signature is valid or not.
                    if(!IsParentProcessValid())
                    {
                        // Validation runs before decoding, so a parent that fails the check never
                        // has its payload parsed.
                        Log.Error("Parent process signature is not valid, returning.");
                        return;
                    }
                    
                    Log.Debug("Successfully validated the parent process.");

                    // Notification data : First argument used for toast notification.
                    var notificationData = NotificationDataProcessing.DecodeNotificationData(args.First());

                    // Validate notification data is not null.
                    if (notificationData is not null)
                    {
                        //call showToastNotification method.
                        autoUpdateNotification.ShowToastNotification(notificationData);

                        // The decoded data is logged as JSON only after the toast call, which
                        // handles its own errors.
                        Log.Debug($"Notification data: {JsonConvert.SerializeObject(notificationData)}");
                    }
                    else
                    {
                        Log.Error($"Notification data is null or not in correct format.");
                    }
                }
            }
            catch (Exception e)
            {
                if (loggingInitialized)
                {
                    // Exceptions from parent validation, decoding or the handler setup all end
                    // here with the same message. If logging was never set up, they are swallowed
                    // and the process simply exits.
                    Log.Error($"Failed to decode notification data which came in arguments: {e}");
                }
            }
        }
        #endregion Program's Entry Method

        #region Application Private Methods



        /// <summary>
        /// Logging Initialize
        /// </summary>
        /// <returns>
        /// Logging Initialize Result
        /// </returns>
        private static bool InitializeLogging()
        {
            try
            {
                string logDirectoryPath;
                //Setting destination directory based on Privileged or Unprivileged user
                if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    //GetProgramFilesObrotroLocation API is to fetch the client installation location
                    GALRIZOHelper galrizoHelper = new GALRIZOHelper();
                    // Administrators log under the folder returned by
                    // GetProgramFilesObrotroLocation, while other users log under their own temp
                    // path, so log locations differ per user.
                    logDirectoryPath = galrizoHelper.GetProgramFilesObrotroLocation();
                }
                else
                {
                    logDirectoryPath = Path.GetTempPath();
                }
                // Either way the file lands in a Logs subfolder, for example <temp
                // path>\Logs\DradaDor.log.
                logDirectoryPath = Path.Combine(logDirectoryPath, "Logs");

                //Create log directory if it does not exist
                if (!Directory.Exists(logDirectoryPath))
                {
                    Directory.CreateDirectory(logDirectoryPath);
                }
                string logFile = Path.Combine(logDirectoryPath, "DradaDor.log");

                //Set the log file path to global context which will be used by log4net
                GlobalContext.Properties["LogFilePath"] = logFile;
                // LogFilePath is placed in the global context before Configure runs, so the
                // log4net configuration can refer to it when it sets up its appenders.
                XmlConfigurator.Configure();

                //Create the application logger
                Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

                Log.Debug("Logging initialized successfully.");

                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a directory that cannot be created, leaves Log null and
                // reports false to Main.
                return false;
            }
        }
        #endregion Application Private Methods

        /// <summary>
        /// Returns the Process whose ID is the parent PID recorded in this process's snapshot
        /// entry. It returns null when the snapshot or the first entry call fails, or when no entry
        /// yields a nonzero parent ID. GetProcessById throws if that parent has already exited, and
        /// the exception reaches IsParentProcessValid's catch.
        /// </summary>
        private static Process GetParentProcessInfo()
        {
            int ParentID = 0;
            IntPtr handle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            PROCESSENTRY32 procEntry = new PROCESSENTRY32();
            // Process32First fails unless dwSize holds the structure's marshalled size.
            procEntry.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));

            if (Process32First(handle, ref procEntry) == false)
            {
                return null;
            }

            // Enumerate the process list to find our process and get Parent PID
            do
            {
               
                // The loop ends as soon as ParentID becomes nonzero or Process32Next runs out of
                // entries. A recorded parent PID of 0 keeps the scan going and ends in null.
                if (Process.GetCurrentProcess().Id == procEntry.th32ProcessID)
                {
                    ParentID = (int)procEntry.th32ParentProcessID;
                }
            } while (ParentID == 0 && Process32Next(handle, ref procEntry));

            if (ParentID > 0)
            {
               return Process.GetProcessById(ParentID);
            }

            return null;
        }

        /// <summary>
        /// The method checks the parent process is valid or not.
        /// </summary>
        /// <returns>
        /// True: The parent process file has a valid signature.
        /// </returns>
        private static bool IsParentProcessValid()
        {
            // Starts false, so a missing parent or a failed signature check rejects the launch.
            bool validationResult = false;

            try
            {
                var parentProcess = GetParentProcessInfo();

                if (parentProcess is not null)
                {
                    // Reading MainModule can throw, for example when the parent runs with higher
                    // rights. That exception goes to the catch below.
                    string parentProcessFilePath = parentProcess.MainModule.FileName;

                    Log.Debug($"Parent process file path : {parentProcessFilePath}");

                    validationResult = ValidateSignature(parentProcessFilePath);


                }
            }
            catch (Exception ex)
            {
                // Only an access-denied last Win32 error turns the exception into a passing
                // result. Any other exception leaves the result false.
                if (ERROR_ACCESS_DENIED == Marshal.GetLastWin32Error())
                {
                    Log.Debug("Access denied Exception while enumerating the parent process : " + ex.ToString());
                    validationResult = true;
                }
            }
            return validationResult;
        }
    }
}
