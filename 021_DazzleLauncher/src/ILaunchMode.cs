/*
 * Declares what a launch mode must offer: launching from an ICA file or a connection lease,
 * reconnecting to the workspace on CL expiry, and checking for missing software, each returning a
 * SessionLaunchEvent.LaunchResult.
 */
using Dazzle.BaseClassLibrary;
using Dazzle.Model;
using System;
using System.Collections.Generic;
using SessionLaunchEvent = Dazzle.BaseClassLibrary.SessionLaunchEvent;
namespace Dazzle.Launcher
{
    public interface ILaunchMode
    {
        /// <summary>
        /// Only iconPath is optional here, so callers can leave it out and it defaults to null.
        /// </summary>
        SessionLaunchEvent.LaunchResult LaunchViaICAFile(IProvider store, IGlobalState state
            , string resourceId, string obrotroId, string cmdline, Program.ReconnectAction icaReconnectAction, IResource optResource, bool isRequestForPreLaunch, 
            string strJasonLaunchParam, bool isVprefer, string transactionId, string resourceName,
            LaunchProgressUI launchProgressUI, uint launchId, bool isIcaFileTobeSaved, string iconPath = null);


        /// <summary>
        /// The postCLExpired callback takes an IProvider, the same type as store.
        /// </summary>
        SessionLaunchEvent.LaunchResult ReconnectToWorkspaceOnCLExpired(IProvider store, Action<IProvider> postCLExpired);

        SessionLaunchEvent.LaunchResult LaunchViaConnectionLease(IProvider store, string obrotroId, 
            Dictionary<string, string> clLaunchArgs, IGlobalState state, LaunchProgressUI launchProgressUI, uint launchId,
            IResource optResource);


        SessionLaunchEvent.LaunchResult CheckForMissingSoftware();
    }
}
