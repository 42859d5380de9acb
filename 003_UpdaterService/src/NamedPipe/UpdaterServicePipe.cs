/*
 * Serves the updater over a local named pipe, one server instance per client. A background loop
 * creates an instance and waits for a client. If the registry says an update is already running,
 * it rejects the client with a fixed reply. Otherwise it records the session in the registry and
 * hands the connection to a thread-pool worker before creating the next instance. The worker
 * checks the client's process through ClientInfo and the update validator. It then reads JSON
 * lines, passes each to ProcessNewClientMessage and writes back the reply, until the client
 * disconnects, sends UpdaterDisconnect or the service stops. At the end the registry status is
 * deleted and the instance disposed.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using UpdaterService.Helpers;
using UpdaterService.InstallHandlers;
using UpdaterService.Validation;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;

namespace UpdaterService.NamedPipe
{
    /// <summary>
    /// Named pipe through which the UpdaterService communicates with the Updater
    /// </summary>
    public class UpdaterServicePipe : IUpdaterServicePipe
    {
        private readonly static ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Fixed name shared by every server instance; clients must open exactly this name.
        /// </summary>
        private const string UpdaterServicePipeName = "UpdaterServicePipe-800fad42-1d0f-4f66-8e18-8a0938cdc721";
        /// <summary>
        /// Must be true before CommunicateOverNamedPipeAsync runs, or the accept loop ends at once.
        /// The service sets it on start and clears it on stop.
        /// </summary>
        internal bool IsUpdaterServiceAlive = false;
        private readonly IUpdateValidator updateValidator;
        private readonly IClientInfo clientInfo;
        private readonly IUpdateInstallHandler updateInstallHandler;

        public UpdaterServicePipe(IUpdateValidator updateValidator, IClientInfo clientInfo, IUpdateInstallHandler updateInstallHandler)
        {
            Validator.ValidateObject(updateValidator, nameof(updateValidator));
            Validator.ValidateObject(clientInfo, nameof(clientInfo));
            Validator.ValidateObject(updateInstallHandler, nameof(updateInstallHandler));

            this.updateValidator = updateValidator;
            this.clientInfo = clientInfo;
            this.updateInstallHandler = updateInstallHandler;
        }

        /// <summary>
        /// Allows the named pipe client to communicate over the named pipe.
        /// </summary>
        /// <returns>Returns true on succesfull execution</returns>
        internal async Task<bool> CommunicateOverNamedPipeAsync()
        {
            // Used as both the in and out buffer size of each server instance.
            int defaultBufferSize = 1024;

            PipeSecurity pipeSecurity = new PipeSecurity();
            RegistryValues registryValues = new RegistryValues();
            // Network logons are denied full control, which keeps callers coming over the network
            // from opening the pipe.
            PipeAccessRule networkRuleDeny = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, AccessControlType.Deny);
            // Authenticated local users may read, write and read or change attributes, but cannot
            // change permissions or take ownership.
            PipeAccessRule networkClientRuleAllow = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions, AccessControlType.Allow);
            // LocalSystem, the account the installer gives the service, keeps full control.
            PipeAccessRule serviceRuleAllow = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow);

            pipeSecurity.AddAccessRule(networkClientRuleAllow);
            pipeSecurity.AddAccessRule(serviceRuleAllow);
            pipeSecurity.AddAccessRule(networkRuleDeny);
            

            try
            {
                // The loop runs on one thread-pool thread, and this await completes only when the
                // loop exits. The true below is therefore returned when the service stops, not
                // when it starts.
                await Task.Run(() =>
                {
                    // The flag is tested before each new instance, so clearing it ends the loop
                    // only after the pending WaitForConnection returns.
                    while (IsUpdaterServiceAlive)
                    {
                        Log.Info($"Creating named pipe server with pipe name: {UpdaterServicePipeName}");

                        // Mono has neither message-mode pipes nor pipe access rules: there the pipe is a byte-mode one
                        // without an ACL, and the JSON lines are read the same way.
                        var server = Type.GetType("Mono.Runtime") == null
                            ? new NamedPipeServerStream(UpdaterServicePipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message, PipeOptions.Asynchronous, defaultBufferSize, defaultBufferSize, pipeSecurity)
                            : new NamedPipeServerStream(UpdaterServicePipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, defaultBufferSize, defaultBufferSize);

                        // Blocks until a client connects. MaxAllowedServerInstances lets earlier
                        // instances keep serving their clients while this one waits.
                        server?.WaitForConnection();

                        // The registry flag acts as a one-session lock across instances: while a
                        // worker holds it, each new client gets the reply below and is dropped,
                        // before any validation.
                        if (registryValues.IsUpdateInProgress())
                        {
                            // Disposing the writer also closes the pipe stream. The client
                            // therefore reads one JSON line with type StartAppProtection and exit
                            // code 1618, then sees the pipe close.
                            using (StreamWriter writer = new StreamWriter(server))
                            {
                                var installationMessage = new InstallationMessage
                                {
                                    MessageType = MessageType.StartAppProtection,
                                    ExitCode = 1618
                                };
                                writer.WriteLine(JsonConvert.SerializeObject(installationMessage));
                            }
                            server.Dispose();

                            Log.Error($"Already an update is in progress, so rejecting the current request.");
                            // No worker starts and no registry status is written or deleted for a
                            // rejected client.
                            continue;
                        }
                        // If the status cannot be written, the connection is dropped before any
                        // worker starts. Once it is written, the worker's finally block always
                        // deletes it again.
                        bool updateInstallStatus = registryValues.SetUpdateInstallCompleteStatus(updateInProgress: false);
                        Log.Info($"Update install status marked as InProgress: {updateInstallStatus}");
                        if (!updateInstallStatus)
                        {
                            server.Dispose();

                            Log.Error($"Failed to mark update InProgress, so rejecting the current request.");
                            continue;
                        }

                        // The lambda captures this iteration's server variable, so each worker
                        // owns and disposes its own instance while the loop moves on to a new one.
                        ThreadPool.QueueUserWorkItem(async _ =>
                    {
                        try
                        {
                            // The raw handle is used for the process id lookup and the install
                            // calls; it stays valid only until server is disposed in finally.
                            var NamedPipeClientHandle = server.SafePipeHandle.DangerousGetHandle();
                            
                            Log.Info($"New named pipe client connected, client handle: {NamedPipeClientHandle}");

                            // The reader and writer are never disposed themselves; the pipe they
                            // wrap is disposed in finally.
                            var reader = new StreamReader(server);
                            var writer = new StreamWriter(server);

                            // An invalid client gets no reply. Returning here still runs finally,
                            // which deletes the status and disposes the instance.
                            if (!IsClientValid(NamedPipeClientHandle))
                            {
                                registryValues.DeleteUpdateInstallCompleteStatus();
                                Log.Info($"Invalid client, no processing needed, disposing off the server instance.");
                                return;
                            }

                            //Keep reading from stream until there are no more messages available from the stream or updater closes the stream.
                            while (IsUpdaterServiceAlive)
                            {
                                // ReadLineAsync returns null when the client closes its end; null,
                                // empty and whitespace-only lines all end the session the same
                                // way.
                                string requestLine = await reader.ReadLineAsync();
                                if (string.IsNullOrWhiteSpace(requestLine))
                                {
                                    //Updater closed the stream
                                    Log.Info($"Updater has crashed or got disconnected, no processing needed, disposing off the server instance.");
                                    return;
                                }

                                // Requests are handled one at a time: the next line is read only
                                // after this reply has been written.
                                string response = ProcessNewClientMessage(NamedPipeClientHandle, requestLine);
                                Log.Info($"Updater message processed response: {response}");

                                // ProcessNewClientMessage returns the bare enum name instead of
                                // JSON for a disconnect. This comparison catches it, so nothing is
                                // written back before closing.
                                if(response.Equals(MessageType.UpdaterDisconnect.ToString()))
                                {
                                    Log.Info($"Processing of message finished, disconnecting now.");
                                    return;
                                }

                                // Flushing after every line pushes the reply out of the writer's
                                // buffer at once. Without it the updater could wait on a reply
                                // still held in memory.
                                await writer.WriteLineAsync(response);
                                await writer.FlushAsync();
                                Log.Info($"Response to Updater after processing message sent successfully: {response}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Read, write and processing errors all end the session here. They
                            // never reach the outer catch, which covers only the accept loop
                            // itself.
                            Log.Error($"Error occurred while processing connection request for pipe - {UpdaterServicePipeName}: {ex}");
                        }
                        finally
                        {
                            // The session is over: the service takes the next client.
                            registryValues.DeleteUpdateInstallCompleteStatus();
                            server?.Dispose();
                            Log.Info($"Updater Service named pipe server instance disposed off successfully.");
                        }
                    });
                    }
                });

                return true;
            }
            catch (Exception ex)
            {
                // Reached when creating or waiting on a server instance throws. The accept loop
                // has then ended, and no further clients are served.
                Log.Error($"Failed to create named pipe server: {UpdaterServicePipeName}.", ex);
                return false;
            }
        }

        /// <summary>
        /// Method to check if named pipe client is valid or not
        /// </summary>
        /// <param name="namedPipeClientHandle">Named pipe client handle</param>
        /// <returns>Returns true if the client is valid</returns>
        public bool IsClientValid(IntPtr namedPipeClientHandle)
        {
            // GetClientProcessId returns 0 when the lookup fails, so any id below 1 rejects the
            // client without calling the validator.
            int clientProcessId = clientInfo.GetClientProcessId(namedPipeClientHandle);
            if (clientProcessId < 1)
            {
                return false;
            }

            bool isClientValid = updateValidator.ValidateClient(clientProcessId);
            Log.Info($"Client valid: {isClientValid}");
            return isClientValid;
        }

        /// <summary>
        /// Method to process message received from named pipe client
        /// </summary>
        /// <param name="namedPipeClientHandle">Named pipe client handle</param>
        /// <param name="clientMessage">Incoming client message from named pipe</param>
        /// <returns>A json wrapped response string</returns>
        public string ProcessNewClientMessage(IntPtr namedPipeClientHandle, string clientMessage)
        {
            Log.Info($"New client message: {clientMessage}");

            try
            {
                // The line is first read as a NamedPipeMessage only to learn its type. A line that
                // is the JSON literal null yields null here, and the resulting exception returns
                // the error response.
                NamedPipeMessage requestMessageType = JsonConvert.DeserializeObject<NamedPipeMessage>(clientMessage);
                MessageType messageType = requestMessageType.MessageType;

                switch (messageType)
                {
                    case MessageType.FindUpdate:
                        uint launchCode = updateInstallHandler.CheckForUpdates(namedPipeClientHandle);
                        Log.Info($"Updater launch code: {launchCode}");
                        var checkForUpdatesResponse = new InstallationMessage
                        {
                            MessageType = MessageType.UpdateInstallationFinished, //Not triggering install but notifying via existing named pipe with UpdateInstallationFinished type
                            ExitCode = launchCode
                        };
                        return JsonConvert.SerializeObject(checkForUpdatesResponse);

                    case MessageType.UpdatesFound:
                        // Now download and install RTME
                        Log.Info($"Start RTME download and installation.");
                        // The same line is read again as an UpdateMessage to obtain its
                        // UpdateFilePath.
                        var updateMessage = JsonConvert.DeserializeObject<UpdateMessage>(clientMessage);
                        string newUpdateFilePath = updateMessage.UpdateFilePath;
                        Log.Info($"Rtme msi path: {newUpdateFilePath}");

                        // Runs on the worker thread, so the updater gets its reply only after the
                        // download and install call returns.
                        uint exitCode = updateInstallHandler.DownloadAndInstallRTME(namedPipeClientHandle, newUpdateFilePath);

                        Log.Info($"RTME installation exit code: {exitCode}");

                        var response = new InstallationMessage
                        {
                            MessageType = MessageType.UpdateInstallationFinished,
                            ExitCode = exitCode
                        };

                        return JsonConvert.SerializeObject(response);

                    case MessageType.UpdaterDisconnect:
                        // Not JSON: the pipe worker compares this exact string to end the session
                        // without replying.
                        return MessageType.UpdaterDisconnect.ToString();
                    case MessageType.StartAppProtection:
                        Log.Info($"Starting App Protection.");
                        uint appProtectionExitCode = updateInstallHandler.StartAppProtection();

                        var appProtectionResponse = new InstallationMessage
                        {
                            MessageType = MessageType.StartAppProtection,
                            ExitCode = appProtectionExitCode
                        };

                        return JsonConvert.SerializeObject(appProtectionResponse);
                    default:
                        // Any other type, including None, gets the error reply rather than an
                        // exception.
                        return GetErrorResponse();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while processing incoming message from the named pipe.", ex);
                return GetErrorResponse();
            }
        }

        /// <summary>
        /// Method to get error response
        /// </summary>
        /// <returns>A message properly wrapped in json containing error response</returns>
        private string GetErrorResponse()
        {
            // The same reply is sent for an unknown message type and for an exception during
            // processing.
            return JsonConvert.SerializeObject(new NamedPipeMessage
            {
                MessageType = MessageType.None // Default error message type
            });
        }
    }
}
