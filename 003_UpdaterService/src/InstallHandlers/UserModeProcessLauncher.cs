/*
 * Starts a program in a chosen user session using the service's own token. It impersonates itself,
 * opens the thread's token, duplicates it as a primary token, moves that token into the requested
 * session, and calls CreateProcessAsUser; .msi files are run through msiexec /i, and the call
 * waits for their exit code. The finally block closes every handle and reverts impersonation.
 * DownloadRTME forwards to the native helper and turns exceptions into false.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using UpdaterService.Apis;
using UpdaterServiceUtility;
using UpdaterServiceUtility.ProcessLaunch;

namespace UpdaterService.InstallHandlers
{
    public class UserModeProcessLauncher :IUserModeProcessLauncher
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returns 0 once a non-.msi process is created, msiexec's exit code for an .msi, or
        /// (uint)int.MaxValue on any failure.
        /// </summary>
        public uint LaunchAppWithAdminPrivilege(string path, int clientSessionId, string cmdLineArguments = "")
        {
            var userToken = IntPtr.Zero;
            var duplicateToken = IntPtr.Zero;
            var currentThread = IntPtr.Zero;
            var processInfo = new ProcessInformation();
            var impersonatedSelf = false;
            var uintFailure = (uint)int.MaxValue;

            try
            {
                Log.Info("Launching application with admin privilege: " + path);
                var fileExists = File.Exists(path);
                if (!fileExists)
                {
                   return uintFailure;
                }

                // ImpersonateSelf gives this thread a token copied from the process's security
                // context, which OpenThreadToken below then opens.
                impersonatedSelf = AppLaunchApis.ImpersonateSelf(SecurityImpersonationLevel.SecurityImpersonation);
                Log.Info($"ImpersonateSelf successful: {impersonatedSelf}");
                if (!impersonatedSelf)
                {
                    return uintFailure;
                }

                currentThread = AppLaunchApis.GetCurrentThread();
                var desiredAccess = TokenAccess.GetAllTokenAccess();
                // OpenAsSelf is true, so the access check uses the process's context rather than
                // the impersonated thread's.
                var tokenOpened = AppLaunchApis.OpenThreadToken(currentThread, desiredAccess, true, ref userToken);
                Log.Info($"OpenProcessToken successful: {tokenOpened}, current thread token handle: {userToken}");
                if (!tokenOpened || userToken == IntPtr.Zero)
                {
                    return uintFailure;
                }

                var securityAttributes = new SecurityAttributes
                {
                    inheritHandle = false,
                    securityDescriptor = IntPtr.Zero
                };
                // Win32 requires the length field to hold the structure's size.
                securityAttributes.length = Marshal.SizeOf(securityAttributes);

                // Converts the impersonation token into a primary token, the kind
                // CreateProcessAsUser takes.
                var tokenDuplicated = AppLaunchApis.DuplicateTokenEx(userToken, desiredAccess, ref securityAttributes,
                    SecurityImpersonationLevel.SecurityImpersonation, TokenType.TokenPrimary, ref duplicateToken);
                Log.Info(
                    $"DuplicateToken successful: {tokenDuplicated}, duplicate token handle: {duplicateToken}");
                if (!tokenDuplicated || duplicateToken == IntPtr.Zero)
                {
                    return uintFailure;
                }

                var userSessionId = (uint)clientSessionId;
                // Setting TokenSessionId makes the new process start in the client's session, e.g.
                // session 2, while it keeps the service's privileges.
                AppLaunchApis.SetTokenInformation(duplicateToken, TokenInformationClass.TokenSessionid, ref userSessionId, sizeof(uint));

                // The working directory is the file's own folder; it is taken before path may be
                // replaced by msiexec.exe below.
                var dirPath = Path.GetDirectoryName(path);
                var startupInfo = new StartupInfo();
                startupInfo.wShowWindow = (ushort)ProcessShow.ShowNormal;
                startupInfo.cb = Marshal.SizeOf(startupInfo);

                var isMsiExtension = Path.GetExtension(path).Equals(".msi", StringComparison.OrdinalIgnoreCase);
                if (isMsiExtension)
                {
                    // For C:\B\r.msi with "/quiet" the arguments become  /i "C:\B\r.msi" /quiet,
                    // and the program to start becomes msiexec.exe.
                    cmdLineArguments = " /i \"" + path + "\" " + cmdLineArguments;
                    path = "msiexec.exe";
                }
                // Handles are not inherited and the creation flags are 0; one attributes struct
                // serves for both the process and the thread.
                var processCreated = AppLaunchApis.CreateProcessAsUser(
                    duplicateToken,
                    path,
                    cmdLineArguments,
                    ref securityAttributes,
                    ref securityAttributes,
                    false,
                    0,
                    IntPtr.Zero,
                    dirPath,
                    ref startupInfo,
                    ref processInfo);
                Log.Info($"For file: {path}, arguments: {cmdLineArguments}, CreateProcessAsUser successful: {processCreated}");
                if (!processCreated)
                {
                    Log.Error($"Error occurred while creating process, error code: {Marshal.GetLastWin32Error()}");                   
                    return uintFailure;
                }
              
                // For an executable, 0 only means the process was created; the call does not wait
                // for its outcome.
                uintFailure = 0;

                //For msi case, wait for completion
                if (isMsiExtension)
                {
                    // 0xFFFFFFFF is INFINITE, so the calling thread blocks until msiexec exits.
                    AppLaunchApis.WaitForSingleObject(processInfo.hProcess, (uint)0xFFFFFFFF);

                    // The exit code is written straight into uintFailure, so msiexec's result
                    // becomes the return value.
                    var exitCodeRetrieved = AppLaunchApis.GetExitCodeProcess(processInfo.hProcess, ref uintFailure);
                    if (!exitCodeRetrieved)
                    {
                        uintFailure = (uint)int.MaxValue;
                    }
                    Log.Info($"For {path}, get exit code successful: {exitCodeRetrieved}, exit code: {uintFailure}");
                }

                return uintFailure;
            }
            catch (Exception ex)
            {
                Log.Error("Exception thrown while launching app with admin privilege: " + path, ex);
                return (uint)int.MaxValue;
            }
            finally
            {
                // Runs on every path; handles that were never opened are still IntPtr.Zero when
                // they reach CloseHandle.
                AppLaunchApis.CloseHandle(userToken);
                AppLaunchApis.CloseHandle(duplicateToken);
                AppLaunchApis.CloseHandle(currentThread);
                AppLaunchApis.CloseHandle(processInfo.hProcess);
                AppLaunchApis.CloseHandle(processInfo.hThread);
                // RevertToSelf runs only if ImpersonateSelf succeeded, and it ends the thread's
                // impersonation after the handles are closed.
                if (impersonatedSelf)
                {
                    AppLaunchApis.RevertToSelf();
                }
            }
        }

        /// <summary>
        /// Exceptions from the native call, such as a missing TorteZoHelper.dll, are logged and
        /// turned into false.
        /// </summary>
        public bool DownloadRTME(string folderPath, string rtmeMsiPath)
        {
            try
            {
                var isDownloadSucceeded = UpdateApis.DownloadRTME(folderPath, rtmeMsiPath);
                Log.Info($"Is RTME download succesful: {isDownloadSucceeded}");

                return isDownloadSucceeded;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while pinvoke to download RTME.", ex);
                return false;
            }
        }
    }
}
