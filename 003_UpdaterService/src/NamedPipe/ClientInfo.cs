/*
 * Gathers process and network facts for the service: the process id behind a named pipe client
 * handle, and the session and executable path of a process. It also finds the session of the first
 * explorer process, checks whether an updater process runs from the update binaries folder, and
 * checks whether any connection reaches the internet. Every method except IsConnectedToInternet
 * catches its own errors and returns a neutral value instead: 0, null, false or an empty string.
 * Callers must therefore test those values rather than expect exceptions.
 */
using log4net;
using Microsoft.WindowsAPICodePack.Net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UpdaterServiceUtility;
using UpdaterServiceUtility.ProcessLaunch;

namespace UpdaterService.NamedPipe
{
    /// <summary>
    /// Contains methods to identify a valid named pipe client for Updater Service
    /// </summary>
    public class ClientInfo : IClientInfo
    {
        private readonly static ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Method which gets named pipe client process id using client handle
        /// </summary>
        /// <param name="clientHandle"> Named pipe client handle </param>
        /// <returns>Returns named pipe client process id on succesfull attempt</returns>
        public int GetClientProcessId(IntPtr clientHandle)
        {
            // Stays 0 when the native call fails or throws. The call's success flag is only
            // logged, so callers such as IsClientValid treat an id below 1 as failure.
            int clientProcessId = 0;

            try
            {
                bool isGetNamedPipeClientProcessIdSuccess = AppLaunchApis.GetNamedPipeClientProcessId(clientHandle, out clientProcessId);
                Log.Info($"Client process id retrieval successful: {isGetNamedPipeClientProcessIdSuccess}, client process id: {clientProcessId}");
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while retrieving client process id.", ex);
            }

            return clientProcessId;
        }

        /// <summary>
        /// Method which gets session id
        /// </summary>
        /// <param name="processId"> Process id </param>
        /// <returns>Returns session id on succesfull attempt</returns>
        public int? GetClientSessionId(
            int processId)
        {
            int? sessionId = null;

            try
            {
                // GetProcessById throws when no process has that id, which leaves the result null.
                var process = Process.GetProcessById(processId);
                sessionId = process.SessionId;
                Log.Info($"Client session id: {sessionId}");
            }
            catch (Exception ex)
            {
                Log.Error($"Error occurred while getting session id for process id: {processId}", ex);
            }

            return sessionId;
        }

        /// <summary>
        /// Method which checks if TorteZo/TrolleyExpress is running or not
        /// </summary>
        /// <returns>returns true/false</returns>
        public bool IsUpdaterProcessesRunning()
        {
            bool isUpdaterProcessRunning = false;

            try
            {
                List<string> processPaths = new List<string>();
                RegistryValues registryValues = new RegistryValues();
                // Every process on the machine is scanned and matched by either name,
                // case-insensitively, before any path is compared.
                foreach (Process p in Process.GetProcesses())
                {
                    if (p.ProcessName.Equals("TorteZo", StringComparison.OrdinalIgnoreCase) || p.ProcessName.Equals("TrolleyExpress", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Reading MainModule can throw for processes this service cannot
                            // inspect. Such a process is logged and skipped, and the scan goes on.
                            var path = p.MainModule.FileName;
                            if (path != null)
                            {
                                processPaths.Add(Path.GetFullPath(path));
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Error occurred while getting process file path for process with name: TorteZo.", ex);
                        }
                    }
                }
                // GetDirectoryName drops the last path segment. A registry value of C:\U\Bin\
                // gives C:\U\Bin, while C:\U\Bin gives C:\U, so the folder compared depends on the
                // trailing separator.
                string updateBinariesFolderPath = Path.GetFullPath(Path.GetDirectoryName(registryValues.GetUpdateBinariesFolderPath()));
                Log.Info("updater binaries path is : " + updateBinariesFolderPath);
                // The match is an ordinal, case-sensitive substring test, so a process started
                // from any path containing the folder counts. Any exception above leaves the
                // result false.
                isUpdaterProcessRunning = processPaths.Any(p => p.Contains(updateBinariesFolderPath));
            }
            catch (Exception ex)
            {
                Log.Error($"Error occurred while checking if TorteZo or TrolleyExpress is running ", ex);
            }
            return isUpdaterProcessRunning;
        }

        /// <summary>
        /// Method which gets process file path using process id
        /// </summary>
        /// <param name="processId"> Process id </param>
        /// <returns>Returns file path on succesfull attempt</returns>
        public string GetProcessFilePath(
            int processId)
        {
            try
            {
                var process = Process.GetProcessById(processId);
                string processFilePath = process.MainModule.FileName;
                Log.Info($"Process with process id {processId} is having file path: {processFilePath}");
                return processFilePath;
            }
            catch (Exception ex)
            {
                Log.Error($"Error occurred while getting process file path for process id: {processId}.", ex);
            }

            // Reached only after an exception, so an empty string means the path could not be
            // read.
            return string.Empty;
        }

        /// <summary>
        /// Method which fetches session id of user when explorer.exe is running in the particular session id 
        /// </summary>
        /// <returns>Returns int which stands for the session id of user</returns>
        public int? GetCurrentSessionId()
        {
            int? userSessionId = null;
            try
            {
                // Takes the first explorer process in enumeration order; with several users logged
                // in, which session is returned is not fixed.
                var process = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals("explorer", StringComparison.OrdinalIgnoreCase));

                // Null when no explorer process runs, for example before anyone logs on.
                if (process != null)
                {
                    userSessionId = Process.GetProcessById(process.Id).SessionId;
                }

                Log.Info($"Logged in user session id: {userSessionId}");
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while getting session id.", ex);
            }

            return userSessionId;
        }
        public bool IsConnectedToInternet()
        {
            // True when at least one connection reports both connected and internet access. There
            // is no catch here, so a failure of the network list call reaches the caller, where
            // UpdateCheck logs it.
            bool isConnectedToInternet = NetworkListManager.GetNetworkConnections().Any(n => n.Network.IsConnected && n.Network.IsConnectedToInternet);

            Log.Info($"Is connected to internet:{isConnectedToInternet}");
            return isConnectedToInternet;
        }
    }
}
