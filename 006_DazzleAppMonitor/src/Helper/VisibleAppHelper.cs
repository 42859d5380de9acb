using System;
using System.Linq;
using Dazzle.AppMonitor.Control;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.AppMonitor.Helper
{
  internal static class VisibleAppHelper
  {
    const string STR_ClientType_OfflineRade = "radeOffline";
    const string STR_ClientType_OnlinePNARade = "radeOnline";

    /// <summary>
    /// If user's common properties specify a provider, then the resource must come from that provider
    /// Is resource subscribed or approved-pending?                                       LogOp / Store
    /// Then will be displayed, except if hidden in Options/Settings                   [HideMyAppsWithNoPlugin] 
    /// </summary>
    public static bool IsVisibleInMyAppsView( this IResource resource)
    {
      try
      {
        var mustBeFromThisProvider = Controller.State.CurrentProvider;
        if (mustBeFromThisProvider != null)
        {
          // A sub-provider counts as primary when its parent id matches the current provider's
          // ServiceRecordId; a top-level provider must equal the current provider itself.
          var isFromPrimarySite = resource.Provider.IsSubProviderOf == null ?
            mustBeFromThisProvider.Equals(resource.Provider) :
            resource.Provider.IsSubProviderOf == mustBeFromThisProvider.ServiceRecordId;

          if (!isFromPrimarySite)
          {
            // Remove apps from other lines in a subscription load.
            return false;
          }
        }
        
        // Subscribed, force-installed, on-desktop, or any approval state (pending, denied,
        // revoked, approved) qualifies; anything else is hidden.
        if (resource.State.HasAnyFlag(SubscriptionState.Subscribed | SubscriptionState.ForceInstall | SubscriptionState.OnDesktop)
          || resource.ServerState.IsApprovedPendingDeniedOrRevoked())
        {
          if (resource.IsPreLaunchResource)
            return false;

          if (Config.HideMyAppsWithNoPlugin && resource.State.HasNoPlugin())
            return false;

          // Wrapping in semicolons matches IsGotoAssist only as a whole keyword, e.g.
          // "A;IsGotoAssist" matches but "IsGotoAssistX" does not.
          if (resource.Keywords != null && (";" + resource.Keywords + ";").Contains(";IsGotoAssist;"))
            return false;

          return true;
        }
        else
          return false;
      }
      catch (Exception ex)
      {
        Tracer.UI.Error(ex, "Exception in IsVisibleInMyAppView r={0}", resource);
        return false;
      }
    }


    /// <summary>
    /// VisibleAppHelper Test
    /// If resource comes from other sites in subscription then do not display
    /// Is NOT a preLaunch Resource?                                                   LogOp / Store
    /// Do we have a suitable client OR show offline apps?                             LogOp
    ///       Then will be displayed                                                   LogOp / Store
    /// </summary>
    public static bool IsVisibleInStoreView( this IResource resource)
    {
      try
      {
        // Pre-launch resources are excluded before the provider check, unlike the My Apps view.
        if (resource.IsPreLaunchResource)
          return false;

        var mustBeFromThisProvider = Controller.State.CurrentProvider;
        if (mustBeFromThisProvider != null)
        {
          var isFromPrimarySite = resource.Provider.IsSubProviderOf == null ?
            mustBeFromThisProvider.Equals(resource.Provider) :
            resource.Provider.IsSubProviderOf == mustBeFromThisProvider.ServiceRecordId;
          if (!isFromPrimarySite)
          {
            // Remove apps from other lines in a subscription load.
            return false;
          }
        }

        if (resource.HaveSuitableClient)
        {
          if (resource.Keywords != null && (";" + resource.Keywords + ";").Contains(";IsGotoAssist;"))
            return false;

          return true;
        }

        // Without a suitable client, an app is shown only when offline apps are enabled and it
        // offers one of the two streaming client types.
        if (Config.ShowOfflineAppsInStoreWithoutPlugin)
        {
          var clientTypes = resource.ExtensionClientTypes;
          return clientTypes.Contains(STR_ClientType_OfflineRade) || clientTypes.Contains(STR_ClientType_OnlinePNARade);
        }
        return false;
      }
      catch (Exception ex)
      {
        Tracer.UI.Error(ex, "Exception in IsVisibleInMyStoreView r={0}", resource);
        return false;
      }
    }
  }
}
