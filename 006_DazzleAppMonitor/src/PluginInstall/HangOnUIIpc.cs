/*
 * Blocks the calling thread until an updater process connects to a per-session named pipe, or
 * until 60 seconds pass. The timeout is implemented by a timer that disposes the pipe server,
 * which makes WaitForConnection throw; that exception, like any other, is logged rather than
 * propagated. Either way the pipe and the timer are disposed before returning.
 */
using Dazzle.Logger;
using System;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Timers;

namespace Dazzle.AppMonitor.PluginInstall
{
    public class HangOnUIIpc : IHangOnUIIpc
    {
        private const int Timeout = 60000;
        private const string PipeName = "HangOnUIPipe-4d203f78-0c96-4161-aafb-571a0ff313b5";

        public void WaitForUpdaterToConnect()
        {
            NamedPipeServerStream namedServer = null;
            var timer = new Timer(Timeout);

            try
            {
                // Disposing the server from the timer thread is what ends a wait that has no
                // connection after Timeout milliseconds.
                timer.Elapsed += (s, e) => namedServer?.Dispose();

                int size = 1024;

                PipeSecurity ps = new PipeSecurity();
                // The deny rule for the network SID blocks remote clients; the allow rule gives
                // the current user read/write access. Deny entries take precedence when Windows
                // evaluates the ACL.
                PipeAccessRule par = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, AccessControlType.Deny);
                PipeAccessRule par1 =
                                    new PipeAccessRule(UserPrincipal.Current.Sid, PipeAccessRights.ReadWrite
                                    , AccessControlType.Allow);
                ps.AddAccessRule(par1);
                ps.AddAccessRule(par);
                


                // The session id suffix gives each logon session its own pipe name, so the updater
                // must build the name the same way.
                string pipeName = $"{PipeName}{Process.GetCurrentProcess().SessionId}";
                // -1 allows the maximum number of server instances. Message mode and 1024-byte
                // buffers apply to both directions.
                namedServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, -1, 
                                                        PipeTransmissionMode.Message, PipeOptions.Asynchronous, 
                                                        size, size, ps);   

                Tracer.Controller.Trace("SelfService waiting for Updater.exe to connect.");

                timer.Start();
                namedServer.WaitForConnection();
                Tracer.Controller.Trace("Updater connected, remove Hang On UI and move to Login page.");

            }
            catch (Exception namedPipeException)
            {
                Tracer.Controller.Error($"Error or timeout of {Timeout} milliseconds occurred" +
                                        $" while waiting for Updater to connect via named pipe: {namedPipeException}");
            }
            finally
            {
                namedServer?.Dispose();
                timer.Stop();
                timer.Dispose();
            }
        }
    }
}
