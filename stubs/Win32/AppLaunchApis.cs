// Stands in for the Win32 token and process calls the updater service makes (advapi32, kernel32): there are no
// tokens or sessions here, so a process is started as the calling user, and a pipe client's pid comes from the
// peer credentials of the pipe's Unix socket.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace UpdaterServiceUtility.ProcessLaunch
{
    public enum SecurityImpersonationLevel
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    public enum TokenType
    {
        TokenPrimary = 1,
        TokenImpersonation
    }

    public enum TokenInformationClass
    {
        TokenSessionid = 12
    }

    public enum ProcessShow
    {
        ShowNormal = 1
    }

    public static class TokenAccess
    {
        public static uint GetAllTokenAccess()
        {
            return 0xF01FF;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SecurityAttributes
    {
        public int length;
        public IntPtr securityDescriptor;
        public bool inheritHandle;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct StartupInfo
    {
        public int cb;
        public ushort wShowWindow;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ProcessInformation
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int dwProcessId;
        public int dwThreadId;
    }

    public static class AppLaunchApis
    {
        private static readonly Dictionary<IntPtr, Process> processes = new Dictionary<IntPtr, Process>();
        private static int lastHandle = 0x100;

        [DllImport("libc", EntryPoint = "getsockopt", SetLastError = true)]
        private static extern int GetSockOpt(int socket, int level, int option, int[] value, ref int length);

        public static bool ImpersonateSelf(SecurityImpersonationLevel level)
        {
            return true;
        }

        public static bool RevertToSelf()
        {
            return true;
        }

        public static IntPtr GetCurrentThread()
        {
            return new IntPtr(-2);
        }

        public static bool OpenThreadToken(IntPtr thread, uint desiredAccess, bool openAsSelf, ref IntPtr token)
        {
            token = new IntPtr(1);
            return true;
        }

        public static bool DuplicateTokenEx(IntPtr token, uint desiredAccess, ref SecurityAttributes attributes,
            SecurityImpersonationLevel level, TokenType type, ref IntPtr newToken)
        {
            newToken = token;
            return token != IntPtr.Zero;
        }

        public static bool SetTokenInformation(IntPtr token, TokenInformationClass infoClass, ref uint info, uint length)
        {
            return true;
        }

        /// <summary>
        /// Starts the program with the command line's arguments (a leading space is the empty argv[0] of Windows).
        /// </summary>
        public static bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            ref SecurityAttributes processAttributes, ref SecurityAttributes threadAttributes, bool inheritHandles,
            uint creationFlags, IntPtr environment, string currentDirectory, ref StartupInfo startupInfo,
            ref ProcessInformation processInformation)
        {
            try
            {
                var process = Process.Start(new ProcessStartInfo(applicationName, commandLine ?? string.Empty)
                {
                    UseShellExecute = false,
                    WorkingDirectory = currentDirectory ?? string.Empty
                });
                lock (processes)
                {
                    processInformation.hProcess = new IntPtr(++lastHandle);
                    processes[processInformation.hProcess] = process;
                }
                processInformation.dwProcessId = process.Id;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static uint WaitForSingleObject(IntPtr handle, uint milliseconds)
        {
            Process process = Find(handle);
            if (process == null)
            {
                return 0xFFFFFFFF;
            }
            return process.WaitForExit(milliseconds == 0xFFFFFFFF ? -1 : (int)milliseconds) ? 0u : 0x102u;
        }

        public static bool GetExitCodeProcess(IntPtr handle, ref uint exitCode)
        {
            Process process = Find(handle);
            if (process == null)
            {
                return false;
            }
            exitCode = process.HasExited ? (uint)process.ExitCode : 259;
            return true;
        }

        public static bool CloseHandle(IntPtr handle)
        {
            lock (processes)
            {
                Process process = Find(handle);
                process?.Dispose();
                return processes.Remove(handle);
            }
        }

        /// <summary>
        /// The handle is the server end's socket: SO_PEERCRED gives the pid of the process at the other end.
        /// </summary>
        public static bool GetNamedPipeClientProcessId(IntPtr pipe, out int clientProcessId)
        {
            int[] credentials = new int[3];
            int length = 12;
            clientProcessId = 0;
            if (GetSockOpt(pipe.ToInt32(), 1, 17, credentials, ref length) != 0)
            {
                return false;
            }
            clientProcessId = credentials[0];
            return true;
        }

        private static Process Find(IntPtr handle)
        {
            lock (processes)
            {
                Process process;
                return processes.TryGetValue(handle, out process) ? process : null;
            }
        }
    }

    /// <summary>
    /// Starts a program in the logged-in user's session (here, that is the calling user) and waits for it to end, as
    /// a launch into a user session does here (003's CreateProcessAsUser, then WaitForSingleObject), so the program
    /// still finds its caller.
    /// </summary>
    public static class LaunchProcess
    {
        public static bool LaunchProcessInLoggedInUserContext(string path, string arguments)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false }).WaitForExit();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
