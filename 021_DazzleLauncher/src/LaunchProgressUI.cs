/*
 * Tracks the progress notifications shown while an app launches, and routes requests to show,
 * update and close them to AppReceiver. Each LaunchProgressUI instance owns at most one box id at
 * a time. Show or ShowLaunchBox obtains that id and registers the instance and its transaction id
 * in two static maps keyed by it. The static update, error, close, cancel and hide-all methods
 * then consult those maps. Every method that takes both locks takes launchUIMap before
 * LaunchUITransactionIdMap, and hiding clears the id and both map entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Install;
using Dazzle.LaunchUtils;
using Dazzle.Logger;
using Env = Dazzle.Install.Env;

namespace Dazzle.Launcher
{
    public class LaunchProgressUI : IDisposable
    {
        /// <summary>
        /// Registry of live instances by box id, so static callers that hold only an id can reach
        /// the instance that opened it.
        /// </summary>
        static Dictionary<uint, LaunchProgressUI> launchUIMap = new Dictionary<uint, LaunchProgressUI>();
        /// <summary>
        /// Transaction id for each box id; NotifyLaunchError and CloseLaunchBox also search it by
        /// value to find the box id for a transaction.
        /// </summary>
        static Dictionary<uint, string> LaunchUITransactionIdMap = new Dictionary<uint, string>();

        private string displayName;
        private string displayIcon;
        private uint launchBoxId = 0;
        public bool Cancelled { get; set; }
        public TimeSpan Delay { get; set; }
        /// <summary>
        /// displayName and displayIcon are set only when exactly one installed app has this id.
        /// With zero or several matches they stay null, and string.Format in Show then inserts an
        /// empty string for the name.
        /// </summary>
        public LaunchProgressUI(string obrotroId)
        {
            // Default wait that HideDelayed applies before closing the box.
            Delay = TimeSpan.FromSeconds(1.5);
            var matches = Env.Installer.InstalledApps.Where(app => app.ObrotroId == obrotroId);
            if (matches.Count() == 1)
            {
                var app = matches.First();
                displayName = app.DisplayName;
                displayIcon = app.DisplayIcon;
            }
        }

        //need this so we can keep a record in the global map
        public uint Show(string transactionId = "", string iconPath = "", string title = "", bool? isCloudAccount = null)
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    // A non-zero id means a box is already open, so a repeat call returns that id
                    // unchanged. A cancelled instance never opens a box.
                    if (launchBoxId == 0 && !Cancelled)
                    {
                        try
                        {
                            // The nullable flag is passed as 1 for true, 0 for false and -1 when
                            // not given.
                            launchBoxId = AppReceiver.ShowProgressNotification(CommonResource.LaunchProgressUI_Show_Contacting_store,
                                string.Format(CommonResource.LaunchBoxMoreInfo, displayName), transactionId, iconPath, title,
                                isCloudAccount.HasValue ? (isCloudAccount.Value ? 1 : 0) : -1);

                        }
                        catch (Exception ex)
                        {
                            Tracer.Launch.Error(ex, "AppReceiver.ShowLaunchBox exception");
                        }
                        // Zero means no box was created, either because the call returned 0 or
                        // because it threw. Nothing is registered in that case, and 0 is returned
                        // to the caller.
                        if (launchBoxId != 0)
                        {
                            launchUIMap[launchBoxId] = this;
                            LaunchUITransactionIdMap[launchBoxId] = transactionId;
                        }
                    }
                }
            }

            return launchBoxId;
        }

        public static uint CreateAndShow(string obrotroId, string transactionId = "", string iconPath = "", string title = "",
            bool? isCloudAccount = null)
        {
            var progressUI = new LaunchProgressUI(obrotroId);
            return progressUI.Show(transactionId, iconPath, title, isCloudAccount);
        }

        /// <summary>
        /// Same open-once and registration rules as Show, but the box is created from a resource
        /// name instead of the app's display text.
        /// </summary>
        public uint ShowLaunchBox(string resourceName, string transactionId)
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    if (launchBoxId == 0 && !Cancelled)
                    {
                        try
                        {
                            launchBoxId = AppReceiver.ShowLaunchBox(resourceName, CommonResource.LaunchProgressUI_Show_Contacting_store, transactionId);
                        }
                        catch (Exception ex)
                        {
                            Tracer.Launch.Error(ex, "AppReceiver.ShowLaunchBox exception");
                        }
                        if (launchBoxId != 0)
                        {
                            launchUIMap[launchBoxId] = this;
                            LaunchUITransactionIdMap[launchBoxId] = transactionId;
                        }
                    }
                }
            }

            return launchBoxId;
        }

        public static void UpdateLaunchBox(uint id, string message, uint progressCount, string messageDetails = "")
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    // Ids not registered by Show or ShowLaunchBox, or already removed by a hide,
                    // are ignored.
                    if (launchUIMap.ContainsKey(id) && LaunchUITransactionIdMap.ContainsKey(id))
                    {
                        try
                        {
                            // An empty messageDetails is replaced by the connection lease
                            // resolution text. A null value passes through unchanged, since only
                            // string.Empty is tested.
                            AppReceiver.UpdateLaunchBox(id, progressCount, message,
                                messageDetails != string.Empty ? messageDetails : CommonResource.LaunchProgressUI_ConnectionLeaseResolution,
                                LaunchUITransactionIdMap[id]);
                        }
                        catch (Exception ex)
                        {
                            Tracer.Launch.Error(ex, "AppReceiver.UpdateLaunchBox exception");
                        }
                    }

                }
            }


        }

        public void HideDelayed()
        {
            // A Delay under one second closes the box synchronously. HideNow then zeroes
            // launchBoxId, so the background branch below is skipped. For example, a Delay of 0.5
            // s hides at once, while the default 1.5 s waits on a background task.
            if (Delay.TotalSeconds < 1)
            {
                HideNow();
            }

            if (launchBoxId != 0)
            {
                // Runs in the background so the caller does not wait for Delay. launchBoxId is
                // read from the field after the sleep, not captured before it.
                Utils.FireAndForget(() =>
                {
                    Thread.Sleep(Delay);
                    try
                    {
                        AppReceiver.CloseProgressNotification(launchBoxId, "");
                        lock (launchUIMap)
                        {
                            lock (launchUIMap)
                            {
                                lock (LaunchUITransactionIdMap)
                                {
                                    AppReceiver.CloseProgressNotification(launchBoxId,
                                        LaunchUITransactionIdMap.ContainsKey(launchBoxId)
                                            ? LaunchUITransactionIdMap[launchBoxId]
                                            : String.Empty);
                                    // Entries are removed and the id is reset inside the locks, so
                                    // static lookups stop finding this box.
                                    launchUIMap.Remove(launchBoxId);
                                    LaunchUITransactionIdMap.Remove(launchBoxId);
                                    launchBoxId = 0;
                                }
                            }
                        }

                        launchBoxId = 0;
                    }
                    catch (Exception ex)
                    {
                        Tracer.Launch.Error(ex, "AppReceiver.CloseLaunchBox exception");
                    }
                });
            }
        }

        public void HideNow()
        {
            // The map entries and the id are cleared even when the close call throws. The instance
            // can therefore open a new box afterward, unless it is Cancelled.
            lock (launchUIMap)
            {
                if (launchBoxId != 0)
                {
                    lock (LaunchUITransactionIdMap)
                    {
                        try
                        {
                            AppReceiver.CloseProgressNotification(launchBoxId,
                                LaunchUITransactionIdMap.ContainsKey(launchBoxId) ? LaunchUITransactionIdMap[launchBoxId] : String.Empty);
                        }
                        catch (Exception ex)
                        {
                            Tracer.Launch.Error(ex, "AppReceiverDLL.CloseLaunchBox exception");
                        }
                        launchUIMap.Remove(launchBoxId);
                        LaunchUITransactionIdMap.Remove(launchBoxId);
                        launchBoxId = 0;
                    }
                }
            }
        }

        public static void NotifyLaunchError(string transactionId, string errorMessage)
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    try
                    {
                        AppReceiver.NotifyLaunchError(transactionId, errorMessage);
                        // The error notification is sent before this lookup. If no registered box
                        // carries the transaction id, First throws, the exception is logged and
                        // nothing is removed. If several boxes share the transaction id, only the
                        // first one enumerated is removed.
                        var id = LaunchUITransactionIdMap.First(x => x.Value.Equals(transactionId)).Key;
                        LaunchUITransactionIdMap.Remove(id);
                        launchUIMap.Remove(id);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Launch.Error(ex, "AppReceiver.NotifyLaunchError exception");
                    }
                }
            }
        }

        public static void CloseLaunchBox(uint id, string transactionId)
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    try
                    {
                        AppReceiver.CloseLaunchBox(id, transactionId);
                        // The id argument goes only to AppReceiver. The entry removed is whichever
                        // box id First finds for transactionId, which may differ from id. As in
                        // NotifyLaunchError, a missing match throws, is logged and removes
                        // nothing.
                        var id1 = LaunchUITransactionIdMap.First(x => x.Value.Equals(transactionId)).Key;
                        LaunchUITransactionIdMap.Remove(id1);
                        launchUIMap.Remove(id1);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Launch.Error(ex, "AppReceiver.NotifyLaunchComplete exception");
                    }
                }
            }
        }

        public static void Cancel(uint launchBoxId, bool userClick = true)
        {
            // Only launchUIMap is locked here. HideNow takes LaunchUITransactionIdMap inside it,
            // which keeps the usual lock order.
            lock (launchUIMap)
            {
                if (launchUIMap.ContainsKey(launchBoxId))
                {
                    var ui = launchUIMap[launchBoxId];
                    // Setting Cancelled before hiding stops later Show or ShowLaunchBox calls on
                    // this instance from reopening a box.
                    ui.Cancelled = true;
                    ui.HideNow();
                    // Only user-initiated cancels end the connection lease session linked to this
                    // box, and only when ProgressUIHandler holds one for the id.
                    if (userClick)
                    {
                        if (ProgressUIHandler.Contains(launchBoxId))
                        {
                            var clSessionId = ProgressUIHandler.GetCLSessionId(launchBoxId);
                            Tracer.UI.Trace($"Terminating Connection Lease Session for CLSession id - {clSessionId}");
                            CCM.TerminateCLLaunch(clSessionId);
                        }
                    }
                }
            }
        }

        public static void HideAll()
        {
            using (Tracer.UI.Block("LaunchProgressUI HideAll"))
            {
                lock (launchUIMap)
                {
                    // The values are copied first because HideNow removes entries from
                    // launchUIMap, and changing a dictionary during a foreach over it throws.
                    foreach (var ui in new List<LaunchProgressUI>(launchUIMap.Values))
                    {
                        ui.HideNow();
                    }
                }
            }
        }

        public void Dispose()
        {
            // Disposing starts a delayed hide, so a box shown inside a using block stays visible
            // for Delay after the block ends, unless Delay is under one second.
            HideDelayed();
        }
    }
}
