/*
 * Starts an update check in one of two ways, and CheckForUpdatesUtil picks which. When the native
 * helper reports a previous per-machine install, the check asks the updater service over a named
 * pipe. Otherwise it copies the updater's binaries to a temporary folder and starts the updater
 * executable from there. On the pipe, one FindUpdate line goes out, one reply line is read, and an
 * UpdaterDisconnect line follows before the pipe closes. Failures on either path are logged
 * through the native helper and returned as a value instead of thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;

namespace NativeReceiverUpdaterHelper
{
    public interface IAutoUpdateHelper
    {
        uint CheckForUpdates();
        bool AdminCheckForUpdates(string updaterFolderPath);
        void CheckForUpdatesUtil();
    }

    /// <summary>
    /// Starts an update check for the preferences panel: through the updater service's pipe (FindUpdate) for a per-machine
    /// install, else by running the updater from a copy of its binaries.
    /// </summary>
    public class AutoUpdateHelper : IAutoUpdateHelper
    {
        public const string UpdaterServicePipeName = "UpdaterServicePipe-800fad42-1d0f-4f66-8e18-8a0938cdc721";

        /// <summary>
        /// Sends FindUpdate and returns the service's exit code; int.MaxValue when the service does not answer.
        /// </summary>
        public uint CheckForUpdates()
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", UpdaterServicePipeName, PipeDirection.InOut))
                {
                    // Waits at most 5000 ms for the service; a timeout throws and ends in the
                    // catch below with int.MaxValue.
                    client.Connect(5000);
                    // AutoFlush puts each WriteLine on the pipe at once, so the service has the
                    // request before ReadLine blocks for the reply.
                    var writer = new StreamWriter(client) { AutoFlush = true };
                    var reader = new StreamReader(client);
                    writer.WriteLine(JsonConvert.SerializeObject(new NamedPipeMessage { MessageType = MessageType.FindUpdate }));
                    string answer = reader.ReadLine();
                    // The disconnect goes out after the answer is read and before the using block
                    // disposes the pipe, so the service learns the session is over.
                    writer.WriteLine(JsonConvert.SerializeObject(new NamedPipeMessage { MessageType = MessageType.UpdaterDisconnect }));
                    // A null line means the pipe closed without a reply, which is reported like
                    // any failure, as int.MaxValue (2147483647 as a uint).
                    return answer == null ? (uint)int.MaxValue : JsonConvert.DeserializeObject<InstallationMessage>(answer).ExitCode;
                }
            }
            catch (Exception e)
            {
                NativeUpdaterHelper.WriteUILog("Update check through the updater service failed: " + e.Message);
                return (uint)int.MaxValue;
            }
        }

        public bool AdminCheckForUpdates(string updaterFolderPath)
        {
            try
            {
                // The method reports only whether the process started, not what the update check
                // found.
                Process.Start(new ProcessStartInfo(Path.Combine(updaterFolderPath, "TorteZo.exe"), "fromsystray") { UseShellExecute = false });
                return true;
            }
            catch (Exception e)
            {
                NativeUpdaterHelper.WriteUILog("Starting the updater failed: " + e.Message);
                return false;
            }
        }

        public void CheckForUpdatesUtil()
        {
            INativeUpdaterHelperStub nativeUpdaterHelperStub = new NativeUpdaterHelperStub();
            if (nativeUpdaterHelperStub.IsPreviousAdminInstall())
            {
                // The exit code is dropped here; failures were already logged inside
                // CheckForUpdates.
                CheckForUpdates();
            }
            else
            {
                // CopyAUBinariesToTempLoc appends the temporary folder's path to this empty
                // buffer, and AdminCheckForUpdates then runs the updater from that folder.
                var tempPath = new StringBuilder(260);
                nativeUpdaterHelperStub.CopyAUBinariesToTempLoc(tempPath);
                AdminCheckForUpdates(tempPath.ToString());
            }
        }
    }
}
