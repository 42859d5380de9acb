/*
 * Runs a named-pipe server that answers single sign-on requests from local client processes and
 * pushes logoff and account-change notices to clients that registered for them. A dedicated thread
 * keeps creating a CtxServerPipe and waits in Listen for a client, then hands the connection to
 * the thread pool, which checks the signature of the client's executable before
 * ProcessIPCMessageFunc reads and answers its message. Replies are built from the current
 * providers filtered to the primary store, whose id comes from Receiver and whose entitlements are
 * read from the per-user registry. Pipes that sent the register message are kept in SsoPipeDict
 * under syncSsoPipeDict so later broadcasts can reach them. EventBroadcaster passes remote logoff
 * and wipe requests on to subscribed listeners.
 */
using Dazzle.AppMonitor.Helper;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Obrotro.Workspace.Client.SDK;
using System.Web;
using Dazzle.BaseClassLibrary.IO.SignatureVerifier;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// Keeps listeners in a list and calls Update on each, in subscription order, when Notify runs;
    /// a listener subscribed twice is stored twice and updated twice, and UnSubscribe removes only
    /// its first occurrence.
    /// </summary>
    public class EventBroadcaster : IEventBroadcaster
    {
        private List<IEventListener> listeners = new List<IEventListener>();

        public void Subscribe(IEventListener eventListener)
        {
            listeners.Add(eventListener);
        }

        public void UnSubscribe(IEventListener eventListener)
        {
            listeners.Remove(eventListener);
        }

        public void UnSubscribeAll()
        {
            listeners.Clear();
        }

        /// <summary>
        /// Notifies all subscribed listeners.
        /// </summary>
        public void Notify()
        {
            // If an Update throws, ForEach stops and the exception reaches the caller, so
            // listeners after it in the list are not called for that Notify.
            listeners.ForEach(x => x.Update());
        }
    }
     /// <summary>
     /// Static state here is shared by the accept thread, the pool callbacks and the broadcast
     /// methods; SsoPipeDict is always touched under syncSsoPipeDict, and ctxServerPipes lets
     /// StopSSOPipeListner dispose pipes that are still open.
     /// </summary>
     internal static class SSOController
     {

        /// <summary>
        /// Registry value name under a store's Properties key; CheckServiceEntitlement does a
        /// case-insensitive substring test of a service name against its text.
        /// </summary>
        private const string StoreProducts = "products";
        private const string ShareFile = "ShareFile";
        public const string XenMobile = "XenMobile";

        /// <summary>
        /// Maps a pipe to the message it registered with; only the register-notification case adds
        /// entries, and both broadcast methods clear the whole map after sending.
        /// </summary>
        private static Dictionary<CtxServerPipe, string> SsoPipeDict = new Dictionary<CtxServerPipe, string>();
        private static object syncSsoPipeDict = new object();
        private static List<CtxServerPipe> ctxServerPipes = new List<CtxServerPipe>();

        /// <summary>
        /// Loop flag for the accept thread; StopSSOPipeListner clears it, and the loop checks it
        /// again only after the current iteration ends.
        /// </summary>
        private static bool bRunSsoServerPipeListner = true;
        /// <summary>
        /// Shared fan-out for remote logoff and wipe requests; listeners join it through
        /// SubscribeToLogoff.
        /// </summary>
        private static IEventBroadcaster ssoLogoffEventBroadCaster = new EventBroadcaster();
        /// <summary>
        /// Split characters for the prefixed token request in the default case, whose store id is
        /// the second field: "prefix:store1" splits into "prefix" and "store1", so index 1 gives
        /// "store1".
        /// </summary>
        private static Char[] delimiterChars = { ';', ':' };
        /// <summary>
        /// Starts the SSO pipe listner.
        /// </summary>
        public static void StartSSOPipeListner()
        {
            Dazzle.Logger.Tracer.Misc.Trace("Information: Server for SSO is schedule and starting.");

            // The accept loop runs on its own thread, so each connection gets a fresh pipe
            // instance while earlier clients are still being served on the pool.
            new Thread(() => {
                while (bRunSsoServerPipeListner)
                {
                    try
                    {
                        var ctxPipe = new CtxServerPipe();
                        ctxServerPipes.Add(ctxPipe);
                        // Blocks until a client connects; any exception here is traced by the
                        // outer catch, and the loop then checks the flag again.
                        ctxPipe.Listen();

                        // The client is served on the thread pool so the loop can open the next
                        // pipe straight away; ctxPipe is declared inside the loop, so each
                        // callback captures its own pipe.
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            try
                            {
                                // Verify signature before sending the data
                                IntPtr process_handle = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, ctxPipe.GetClientConnectedPId());
                                // 1024 is the buffer capacity in characters;
                                // QueryFullProcessImageName writes back the number of characters
                                // it copied into size, so ToString(0, size) below keeps only the
                                // path.
                                Int32 size = 1024;
                                StringBuilder name = new StringBuilder(size);
                                NativeMethods.QueryFullProcessImageName(process_handle, 0, name, ref size);
                                // The process handle is closed as soon as the path has been read,
                                // and a zero handle from OpenProcess is skipped.
                                if (process_handle != IntPtr.Zero)
                                {
                                    NativeMethods.CloseHandle(process_handle);
                                }
                                string proc_name = name.ToString(0, size);
                                // The message is read only when the verifier accepts the signature
                                // of the client image; otherwise no reply is sent, and the pipe is
                                // taken out of the tracking list and disposed.
                                if (FileSignatureVerifier.GetFileSignatureVerifier(proc_name, SignatureVerificationEntity.Both).IsObrotroOrMicrosoftSigned())
                                {
                                    // ProcessIPCMessageFunc is passed in as the handler for the
                                    // text the client sends.
                                    ctxPipe.RcvData(ProcessIPCMessageFunc);
                                }
                                else {
                                    Dazzle.Logger.Tracer.Misc.Error("Signature is not valid, rejecting the connection: {0}", proc_name);
                                    // Removing the pipe from the list before disposing it keeps
                                    // StopSSOPipeListner from disposing it a second time.
                                    ctxServerPipes.Remove(ctxPipe);
                                    ctxPipe.Dispose();
                                    
                                }
                           
                            }
                            catch (Exception exception)
                            {
                                // A failure while serving one client is only traced and does not
                                // stop the accept loop.
                                Dazzle.Logger.Tracer.Misc.Error("{0}", exception);
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        Dazzle.Logger.Tracer.Misc.Trace("SSO Server pipe is closing {0} value for bRunSsoServerPipeListner is {1} ", e.Message.ToString(), bRunSsoServerPipeListner);
                    }
                }
            }).Start();
        }

        /// <summary>
        /// Stops the SSO server listener operation and clears the SSO pipe dictionary.
        /// </summary>
        public static void StopSSOPipeListner()
        {
            // The flag is cleared first so that the accept loop stops opening new pipes once its
            // current wait ends.
            bRunSsoServerPipeListner = false;
            // Each pipe is disposed in its own try, so one Dispose that throws does not leave the
            // rest open.
            foreach (var ctxServerPipe in ctxServerPipes)
            {
                try
                {
                    ctxServerPipe.Dispose();
                }
                catch (Exception exp)
                {
                    Dazzle.Logger.Tracer.Misc.Error(exp, "Failed ");
                }
            }
            ctxServerPipes.Clear();

            // Registered notification pipes are forgotten under the same lock the broadcast
            // methods use.
            lock (syncSsoPipeDict)
            {
                SsoPipeDict.Clear();
            }
        }

        /// <summary>
        /// Dispatches one request by its exact text and writes either one reply per matching
        /// provider or one error reply; each write helper disposes the pipe afterwards, so only the
        /// register-notification and remote logoff or wipe cases leave the pipe open. Every
        /// exception is caught and traced.
        /// </summary>
        public static void ProcessIPCMessageFunc(CtxServerPipe pipe, string msg)
        {
            try
            {
                Dazzle.Logger.Tracer.Misc.Trace("Received message from Service plugin {0}", msg);
                switch (msg)
                {
                    case "SF2SSP_OBROTRO_RECEIVER_GET_TOKEN":
                    case "CEM2SSP_OBROTRO_RECEIVER_GET_TOKEN":
                        {
                            // Providers come from Controller; a null or empty list leads to the
                            // not-configured error reply.
                            var workspaces = Controller.getCurrentProviders();
                            SFMessage sfMsg = new SFMessage();

                            if (workspaces != null && workspaces.Count > 0)
                            {
                                string primaryStoreId;
                                // Resolves the primary store id, waiting for a refresh if it is
                                // empty, and checks that store's entitlement for the service the
                                // request names.
                                if (CheckStatusforSSOData(out primaryStoreId, msg))
                                {
                                    // Send data if the service is enabled and active - check CEM and ShareFile services
                                    var primaryWorkspace = workspaces.Where(x => x.ServiceRecordId == primaryStoreId);

                                    // Refresh the app state to get the token
                                    if (msg == "SF2SSP_OBROTRO_RECEIVER_GET_TOKEN")
                                    {
                                        // The deferred Where query is enumerated once by this loop
                                        // and again by the next one.
                                        foreach (var currentProvider in primaryWorkspace)
                                        {
                                            STFMessage stfmsg = new STFMessage();
                                            currentProvider.SendLoggedInUserInformation(ref stfmsg);
                                            if (string.IsNullOrEmpty(stfmsg.ShareFileData)) // Refresh the state only when ShareFile data is missing
                                            { 
                                                // The refresh runs synchronously on this thread, so
                                                // the token lookup below sees refreshed state; it
                                                // runs once for each matching provider that has no
                                                // file data.
                                                Controller.RefreshInCurrentThread(RefreshMode.OnlyWeb, true, UserIntent.PasswordLess);                                               
                                            }
                                        }
                                    }

                                    // The reply type depends on the request: each of the two
                                    // get-token requests gets its own send-token type and provider
                                    // call.
                                    foreach (var currentProvider in primaryWorkspace)
                                    {
                                        STFMessage stfMsg = new STFMessage();
                                        switch (msg)
                                        {
                                            case "SF2SSP_OBROTRO_RECEIVER_GET_TOKEN":
                                                sfMsg.Type = "SSP2SF_OBROTRO_RECEIVER_SEND_TOKEN";
                                                currentProvider.SendShareFileInformation(ref stfMsg);
                                                break;
                                            case "CEM2SSP_OBROTRO_RECEIVER_GET_TOKEN":
                                                sfMsg.Type = "SSP2CEM_OBROTRO_RECEIVER_SEND_TOKEN";
                                                currentProvider.SendCemInformation(ref stfMsg, primaryStoreId, false);
                                                break;
                                        }
                                        // The same sfMsg is reused for every provider, so these
                                        // fields are overwritten from each provider's STFMessage
                                        // before it is written.
                                        sfMsg.UserName = stfMsg.UserName;
                                        sfMsg.DisplayName = stfMsg.DisplayName;
                                        sfMsg.SecondaryToken = stfMsg.SecondaryToken;
                                        sfMsg.ShareFileData = stfMsg.ShareFileData;
                                        sfMsg.Address = stfMsg.Address;
                                        sfMsg.ErrorMessage = stfMsg.ErrMsg;
                                        sfMsg.ErrorCode = stfMsg.ErrCode;
                                        sfMsg.IsPrimary = true;
                                        WriteDatatoPipe(pipe, sfMsg);
                                    }
                                }
                                else
                                {
                                    // Show error if the service is not enabled or active
                                    sfMsg.ErrorMessage = msg == "SF2SSP_OBROTRO_RECEIVER_GET_TOKEN" ? "Share file not entitle" : "Obrotro Endpoint Management not entitle";
                                    // The error text and code depend on the request: the first
                                    // get-token request maps to ShareFilenotconfigured, and the
                                    // other request in this case maps to CEMNotConfigured.
                                    sfMsg.ErrorCode = msg == "SF2SSP_OBROTRO_RECEIVER_GET_TOKEN" ? (int)SSPError.ShareFilenotconfigured : (int)SSPError.CEMNotConfigured;
                                    WriteDatatoPipe(pipe, sfMsg);
                                    // This break leaves the switch at once and skips the break at
                                    // the end of the case; the outcome is the same.
                                    break;
                                }
                            }
                            else
                            {
                                // Primary account not configured
                                sfMsg.ErrorMessage = "Primary account not configured";
                                // The error reply carries no Type, because Type is set only on the
                                // success path.
                                sfMsg.ErrorCode = (int)SSPError.primaryaccountnotconfigured;
                                WriteDatatoPipe(pipe, sfMsg);
                                Dazzle.Logger.Tracer.Misc.Trace(sfMsg.ErrorMessage);
                            }
                            break;
                        }

                    case "SPA_TO_GALRIZO_GET_SECONDARY_TOKEN":
                        {
                            var workspaces = Controller.getCurrentProviders();

                            // This request uses SsoIPCMessage and GenericWriteDatatoPipe instead
                            // of SFMessage.
                            SsoIPCMessage sfMsg = new SsoIPCMessage();

                            if (workspaces != null && workspaces.Count > 0)
                            {
                                string primaryStoreId;
                                // For this message the check passes when any provider of the
                                // primary store has a ZTNA endpoints service.
                                if (CheckStatusforSSOData(out primaryStoreId, msg))
                                {
                                    // Send data if the service is enabled and active - check ZTNA services
                                    var primaryWorkspace = workspaces.Where(x => x.ServiceRecordId == primaryStoreId);
                                    foreach (var currentProvider in primaryWorkspace)
                                    {
                                        sfMsg.Type = "GALRIZO_TO_SPA_SEND_SECONDARY_TOKEN";
                                        // FillZTNAInformation fills the reply in place through ref
                                        // before it is written.
                                        currentProvider.FillZTNAInformation(ref sfMsg);
                                        GenericWriteDatatoPipe(pipe, sfMsg);
                                    }
                                }
                                else
                                {
                                    // Show error if the service is not enabled or active
                                    sfMsg.ErrorMessage = "ZTNA service not entitled";
                                    sfMsg.ErrorCode = (int)SSPError.ZtnaserviceNotEntitled;
                                    GenericWriteDatatoPipe(pipe, sfMsg);
                                    break;
                                }
                            }
                            else
                            {
                                // Primary account not configured
                                sfMsg.ErrorMessage = "Primary account not configured";
                                sfMsg.ErrorCode = (int)SSPError.primaryaccountnotconfigured;
                                GenericWriteDatatoPipe(pipe, sfMsg);
                                Dazzle.Logger.Tracer.Misc.Trace(sfMsg.ErrorMessage);
                            }
                            break;
                        }

                    case "SF2SSP_OBROTRO_RECEIVER_REGISTER_NOTIFICATION":
                        {
                            // A separate thread waits on the cleanup event so this handler returns
                            // at once; when Wait returns true, every registered pipe gets the
                            // logoff notice and the event is closed. Each register message starts
                            // another such thread.
                            new Thread(() =>
                            {
                                if (CleanupEventHelper.GetInstance().Wait())
                                {
                                    BroadcastLogoffMessageToCF();
                                    CleanupEventHelper.GetInstance().Close();
                                }
                            }).Start();

                            lock (syncSsoPipeDict)
                            {
                                // The indexer overwrites an existing entry instead of throwing, so
                                // a pipe that registers twice keeps one entry. The pipe is not
                                // disposed here, so the broadcast methods can write to it later.
                                SsoPipeDict[pipe] = msg;
                            }

                            break;
                        }

                    case "SF2SSP_REMOTELOGOFF":
                        {
                            // Remote logoff and remote wipe both notify the same listeners, and
                            // neither sends a reply on the pipe.
                            ssoLogoffEventBroadCaster.Notify();
                            break;
                        }

                    case "SF2SSP_REMOTEWIPE":
                        {
                            ssoLogoffEventBroadCaster.Notify();
                            break;
                        }                    


                    case "SF2SSP_LOGGEDIN_USER":
                        {
                            var workspaces = Controller.getCurrentProviders();

                            SFMessage sfMsg = new SFMessage();
                            // Unlike the get-token path, Type is set before any check, so the
                            // error replies for this request carry it too.
                            sfMsg.Type = "SSP2SF_LOGGED_USER";
                            if (workspaces != null && workspaces.Count > 0)
                            {
                                // Check if this StoreID is subscribed to WS for SF
                                string primaryStoreId = GetPrimaryStoreID();
                                // The primary store id is read directly, without the refresh wait
                                // in CheckStatusforSSOData, and only the entitlement for the
                                // ShareFile service name is tested.
                                if (CheckServiceEntitlement(primaryStoreId, ShareFile))
                                {
                                    // When several providers match, each overwrites sfMsg, so the
                                    // single reply written afterwards holds the last provider's
                                    // values; when none match, the reply carries only its Type.
                                    for (var currentProvider = workspaces.Where(x => x.ServiceRecordId == primaryStoreId).GetEnumerator(); currentProvider.MoveNext();)
                                    {
                                        STFMessage stfMsg = new STFMessage();
                                        currentProvider.Current.SendLoggedInUserInformation(ref stfMsg);
                                        sfMsg.UserName = stfMsg.UserName;
                                        sfMsg.ShareFileData = stfMsg.ShareFileData;
                                        sfMsg.ErrorMessage = stfMsg.ErrMsg;
                                        sfMsg.ErrorCode = stfMsg.ErrCode;
                                    }
                                    WriteDatatoPipe(pipe, sfMsg);
                                }
                                else
                                {
                                    sfMsg.UserName = "";
                                    sfMsg.ErrorMessage = "Share file not entitle";
                                    sfMsg.ErrorCode = (int)SSPError.ShareFilenotconfigured;
                                    WriteDatatoPipe(pipe, sfMsg);
                                }


                            }
                            else
                            {
                                sfMsg.UserName = "";
                                sfMsg.ErrorMessage = "Primary account not configured";
                                sfMsg.ErrorCode = (int)SSPError.primaryaccountnotconfigured;
                                WriteDatatoPipe(pipe, sfMsg);
                            }
                            break;
                        }
                    default:
                        {
                            // Text that matched no case falls here; a prefix match is treated as a
                            // token request that carries a store id. With no ';' or ':' in the
                            // text, Split returns a single element, so index 1 throws and the
                            // outer catch traces it.
                            if (msg.StartsWith("CB2SSP_OBROTRO_RECEIVER_GET_TOKEN"))
                            {
                                var storeId = msg.Split(delimiterChars)[1];

                                // Providers are filtered by the store id taken from the message,
                                // not by the primary store.
                                var workspaces = Controller.getCurrentProviders().Where(x => x.ServiceRecordId == storeId);

                                foreach (var workspace in workspaces)
                                {
                                    CBMessage cbMessage = new CBMessage();
                                    // Each matching provider fills its own CBMessage, which is
                                    // serialized as JSON, unlike the XML replies elsewhere in this
                                    // method.
                                    workspace.SendSaasContextInformation(ref cbMessage, storeId, true);                                   

                                    string cbmsg = JsonConvert.SerializeObject(cbMessage);
                                    WriteDatatoPipe(pipe, cbmsg);
                                }
                                // Any enumerates the deferred query again; when nothing matched, a
                                // JSON error with code 10 and a null cookie is sent instead.
                                if (!workspaces.Any())
                                {
                                    string cbmsg = JsonConvert.SerializeObject(new CBMessage() { ErrCode = 10, ErrMsg = "Obrotro Browser AAAC cookie not available", NgsCookie = null });
                                    WriteDatatoPipe(pipe, cbmsg);
                                }
                            }
                            else
                            {
                                SFMessage sfMsg = new SFMessage();
                                // Any other text gets an unsupported-operation reply.
                                sfMsg.ErrorMessage = "Unsupported operation";
                                sfMsg.ErrorCode = (int)SSPError.unsupportedoperation;
                                WriteDatatoPipe(pipe, sfMsg);
                            }
                            break;
                        }
                }}
            catch (Exception ex) {
                // Only the exception message is traced here, not the stack.
                Dazzle.Logger.Tracer.Misc.Error(ex.Message);
            }

        }

        /// <summary>
        /// Sends the primary-store-changed notice to each registered pipe and then clears the map,
        /// so a registration receives at most one notice from this method or
        /// BroadcastLogoffMessageToCF.
        /// </summary>
        public static void SendAccountChangeNotification()
        {
            try
            {
                lock (syncSsoPipeDict)
                {
                    foreach (KeyValuePair<CtxServerPipe, string> entry in SsoPipeDict)
                    {
                        // Entries are stored only by the register case, so every entry in the map
                        // carries this text.
                        if (entry.Value == "SF2SSP_OBROTRO_RECEIVER_REGISTER_NOTIFICATION")
                        {
                            SFMessage sfMsg = new SFMessage();
                            sfMsg.Type = "SSP2SF_PRIMARY_STORE_CHANGED";
                            sfMsg.IsPrimary = true;
                            // WriteDatatoPipe disposes each pipe after writing, so none of these
                            // entries can be used again once the map is cleared below.
                            WriteDatatoPipe(entry.Key, sfMsg);
                        }
                    }
                    SsoPipeDict.Clear();
                }
            }
            catch (Exception ex)
            {
                Dazzle.Logger.Tracer.Misc.Trace("Exception occur while sending Account change Information {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Follows the same flow as SendAccountChangeNotification but sends the logoff type; the
        /// cleanup-event thread started by the register message calls it.
        /// </summary>
        public static void BroadcastLogoffMessageToCF()
        {
            try
            {
                lock (syncSsoPipeDict)
                {
                    foreach (KeyValuePair<CtxServerPipe, string> entry in SsoPipeDict)
                    {
                        if (entry.Value == "SF2SSP_OBROTRO_RECEIVER_REGISTER_NOTIFICATION")
                        {
                            SFMessage sfMsg = new SFMessage();
                            sfMsg.Type = "SSP2SF_LOGOFF_RECEIVER";
                            sfMsg.IsPrimary = true;
                            WriteDatatoPipe(entry.Key, sfMsg);
                        }
                    }
                    SsoPipeDict.Clear();
                }
            }
            catch (Exception ex)
            {
                Dazzle.Logger.Tracer.Misc.Trace("Exception occur while sending Logoff information. {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Adds a listener that is notified when a remote logoff or wipe request arrives.
        /// </summary>
        public static void SubscribeToLogoff(IEventListener eventListener)
        {
            ssoLogoffEventBroadCaster.Subscribe(eventListener);
        }
         /// <summary>
         /// Fills a 256-character buffer through Receiver and returns its text, without the refresh
         /// wait used in CheckStatusforSSOData.
         /// </summary>
         private static string GetPrimaryStoreID()
         {
             StringBuilder primaryStorePath = new StringBuilder(256);
             Receiver.GetPrimaryStore(primaryStorePath, 256);
             return primaryStorePath.ToString();
         }
         /// <summary>
         /// Serializes the reply with SFMessage.ToXml and writes it, then disposes the pipe even if
         /// the write failed, so every reply ends the connection.
         /// </summary>
         private static void WriteDatatoPipe(CtxServerPipe pipe, SFMessage sfMsg)
         {
            try
            {
                pipe.WriteData(SFMessage.ToXml(sfMsg));
            }
            catch (Exception ex)
            {
                Dazzle.Logger.Tracer.Misc.Trace("{0}", ex);
            }
             //Closing the IPC after sending the SFMessage 
             pipe.Dispose();
        }

        /// <summary>
        /// String overload used for the JSON replies; it follows the same write-then-dispose rule.
        /// </summary>
        private static void WriteDatatoPipe(CtxServerPipe pipe, string data)
        {
            try
            {
                pipe.WriteData(data);
            }
            catch (Exception ex)
            {
                Dazzle.Logger.Tracer.Misc.Trace("{0}", ex);
            }
            //Closing the IPC after sending the SFMessage 
            pipe.Dispose();
        }
        /// <summary>
        /// Overload for SsoIPCMessage, which serializes itself; it also disposes the pipe after the
        /// write.
        /// </summary>
        private static void GenericWriteDatatoPipe(CtxServerPipe pipe, SsoIPCMessage sfMsg)
        {
            try
            {
                pipe.WriteData(sfMsg.ToXml());
            }
            catch (Exception ex)
            {
                Dazzle.Logger.Tracer.Misc.Trace("{0}", ex);
            }
            //Closing the IPC after sending the SFMessage 
            pipe.Dispose();
        }
        /// <summary>
        /// Returns the primary store id through the out parameter, and true only when the service
        /// the message names is available for that store; any message outside the three cases
        /// returns false.
        /// </summary>
        public static bool CheckStatusforSSOData(out string primaryStoreId, string message)
        {
            bool bStoreSecondaryToken = false;

            StringBuilder primaryStorePath = new StringBuilder(256);
            Receiver.GetPrimaryStore(primaryStorePath, 256);
            primaryStoreId = primaryStorePath.ToString();

            // When the id is empty, this blocks on Controller.RefreshHandler until it is signaled
            // and then reads the id once more; the second result is used even if it is still
            // empty.
            if (string.IsNullOrEmpty(primaryStoreId.ToString()))
            {
                Controller.RefreshHandler.WaitOne();

                primaryStorePath = new StringBuilder(256);
                Receiver.GetPrimaryStore(primaryStorePath, 256);

                primaryStoreId = primaryStorePath.ToString();
            }

            Dazzle.Logger.Tracer.Misc.Error("primary store ID is {0}", primaryStoreId.ToString());

            switch (message)
            {
                case "SF2SSP_OBROTRO_RECEIVER_GET_TOKEN":
                    {
                        bStoreSecondaryToken = CheckServiceEntitlement(primaryStoreId, ShareFile);
                        break;
                    }

                case "CEM2SSP_OBROTRO_RECEIVER_GET_TOKEN":
                    {
                        bStoreSecondaryToken = CheckServiceEntitlement(primaryStoreId, XenMobile);
                        break;
                    }

                case "SPA_TO_GALRIZO_GET_SECONDARY_TOKEN":
                    {
                        string storeId = primaryStoreId;
                        var workspaces = Controller.getCurrentProviders().Where(x => x.ServiceRecordId == storeId);

                        // The check stops at the first provider of the store whose endpoints
                        // service is not null.
                        foreach (var currentProvider in workspaces)
                        {
                            // Check micro-services connected
                            if (currentProvider.GetZTNAEndpointsService() != null)
                            {
                                bStoreSecondaryToken = true;
                                break;
                            }
                        }
                        break;
                    }
            }
            return bStoreSecondaryToken;
        }
         /// <summary>
         /// Opens the store's Properties key under the current user and tests whether the products
         /// text contains the service name, ignoring case. For example, a products text of
         /// "Alpha;Beta" with the name "beta" lowers to "alpha;beta", which contains "beta", so the
         /// result is true. A missing key gives false; a missing value makes ToString throw, which
         /// is caught and also returns false.
         /// </summary>
         private static bool CheckServiceEntitlement(string primaryStoreId, string serviceName)
         {
             bool bStoreSecondaryToken = false;
             try
             {
                 var storePropertyPath = String.Format(@"Software\Obrotro\Receiver\SR\Store\{0}\Properties", primaryStoreId);
                 using (RegistryKey regKey1 = Registry.CurrentUser.OpenSubKey(storePropertyPath))     
                     if (regKey1 != null && regKey1.GetValue(StoreProducts).ToString().ToLower().Contains(serviceName.ToLower()))
                         bStoreSecondaryToken = true;
                 return bStoreSecondaryToken;
             }
             catch (Exception ex) {
                 Dazzle.Logger.Tracer.Misc.Error("Exception Occur while Reading the Registry {0}", ex.ToString());
                 return bStoreSecondaryToken;
             }
        }     
    }


     /// <summary>
     /// Listener added through SubscribeToLogoff; when notified, it logs off the main form if one
     /// exists.
     /// </summary>
     internal class WebControlShareFileLogoffEventListener : IEventListener
     {

         public void Update()
         {
             if (Program.mainForm != null)
             {
                 Program.mainForm.LogOff();
             }
         }
     }
}
