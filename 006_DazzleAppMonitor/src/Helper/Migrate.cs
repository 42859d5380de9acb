using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Dazzle.AppMonitor.Control;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.AppMonitor.Helper
{
  /// <summary>
  /// Migrate subscriptions between instantiations
  /// </summary>
  internal static class Migrate
  {
    [Flags]
    public enum MigrateToNewStoresOptions
    {
      /// <summary>
      /// Flags combine; the string form accepts names separated by pipe, space, comma or semicolon,
      /// matched case-insensitively.
      /// </summary>
      None            = 0x0,

      PNAToDS         = 0x1, // Master@Dept - PNA To DS    - Master@Dept - Same Provider
      LooseFarmNameMatch = 0x2,// Master@CSS-Dept - PNA To DS  - Master@Dept - First part of Xml farm anything after a . or : exactly matches the end of RID after .
      AnyFarmName     = 0x4, // GhostName@CSS-Dept - Any PNA To DS - Master@Dept - Osmething after last . or : exactly matches RID after .
      FriendlyName    = 0x8, // Master@Dept - Any PNA To DS - am - Friendly name of resource exactly matches

      All             = 0xf  // All
    };

    internal static IList<IResource> // modified list of deleted resources
      MigrateToNewStores(IList<IResource> deletedResources, string optionString, bool showProgressUI)
    {
      try
      {
        // An unknown option name throws, is logged, and leaves the list unchanged.
        if (deletedResources.Count > 0 && !string.IsNullOrEmpty(optionString))
        {
          var options = optionString.Split('|', ' ', ',', ';');

          MigrateToNewStoresOptions options2 = MigrateToNewStoresOptions.None;
          foreach (var o in options)
          {
            if (!string.IsNullOrEmpty(o))
              options2 |= (Migrate.MigrateToNewStoresOptions)Enum.Parse(typeof(MigrateToNewStoresOptions), o, true);
          }
          return MigrateToNewStores(deletedResources, options2, showProgressUI);

        }
      }
      catch (Exception ex)
      {
        Tracer.Misc.Error(ex, "Error handling upgrade of PNA to DS resources (ignore)");
      }
      return deletedResources;
    }

    internal static IList<IResource> // modified list of deleted resources
      MigrateToNewStores(IList<IResource> deletedResources,MigrateToNewStoresOptions options, bool showProgressUI)
    {
      uint? progressNotification = null;
      try
      {
        // No options means nothing is migrated and the same list is returned.
        if ((int)options == 0)
          return deletedResources;

        // A copy is edited so the loop can keep iterating the original list.
        var unmorphed = new List<IResource>(deletedResources);
        foreach (var delr in deletedResources)
        {
          try
          {
            // Only resources whose provider no longer exists are candidates for migration.
            if (delr.Provider == null)
            {
              var idWithinProvider = ResourceUtils.IdWithinProviderFromRID(delr.RID);
              var partialId = idWithinProvider;

              List<string> Possibles = new List<string>();
              // Candidates are tried in order and the first hit wins, so the exact match outranks
              // the looser forms.
              Possibles.Add("@@" + partialId); // Always try an exact match first.

              var fixFarmName = (options & MigrateToNewStoresOptions.PNAToDS) == MigrateToNewStoresOptions.PNAToDS;
              if (fixFarmName)
              {
                int c1 = partialId.IndexOf(':');
                if (c1 != -1 && c1 != (partialId.Length - 1))
                {
                  // 6.5.         Farm Name can contain letters and numbers, hyphens, underscores.  A space is not allowed
                  partialId = partialId.Substring(0, c1) + "." + partialId.Substring(c1 + 1);
                }

                Possibles.Add("@@Obrotro.MPS.App." + partialId);
                Possibles.Add("@@Obrotro.MPS.Desktop." + partialId);
                Possibles.Add("@@Obrotro.MPS.Doc." + partialId);

                // Case 39 - Workaround for PNA bug of stupid farm name removed
                bool perFormLooseMatch = (options & MigrateToNewStoresOptions.LooseFarmNameMatch) == MigrateToNewStoresOptions.LooseFarmNameMatch;
                if (perFormLooseMatch)
                {
                  // Inserts a space after every "Farm", e.g. "Farm1.Word" becomes "Farm 1.Word".
                  partialId = partialId.Replace("Farm", "Farm ");

                  Possibles.Add("@@Obrotro.MPS.App." + partialId);
                  Possibles.Add("@@Obrotro.MPS.Desktop." + partialId);
                  Possibles.Add("@@Obrotro.MPS.Doc." + partialId);
                }
              }

              bool performLooseMatch = (options & MigrateToNewStoresOptions.AnyFarmName) == MigrateToNewStoresOptions.AnyFarmName;
              if (performLooseMatch)
              {
                // Takes the text after the first colon, or else after the last dot, e.g.
                // "X.Y.Word" gives ".Word".
                var c1 = idWithinProvider.IndexOf(':');
                if (c1 == -1)
                  c1 = idWithinProvider.LastIndexOf('.');
                if (c1 == -1)
                  Possibles.Add("." + idWithinProvider);
                else
                  Possibles.Add("." + idWithinProvider.Substring(c1 + 1));

              }

              bool looseMatchOnFriendlyName = (options & MigrateToNewStoresOptions.FriendlyName) == MigrateToNewStoresOptions.FriendlyName;
              if (looseMatchOnFriendlyName)
                Possibles.Add("");

              foreach (var possibility in Possibles)
              {
                IResource morphedResource;

                if (possibility == "")
                  morphedResource = Controller.State.Resources.FirstOrDefault(r => r.FriendlyName == delr.FriendlyName && r.Provider != null && (r.State.IsLogicallySubscribed() || r.ServerState != ServerSubscriptionState.Approved));
                else
                  morphedResource = Controller.State.Resources.FirstOrDefault(r => r.RID.EndsWith(possibility) && r.Provider != null && (r.State.IsLogicallySubscribed() || r.ServerState != ServerSubscriptionState.Approved));

                if (morphedResource != null)
                {
                  if (!progressNotification.HasValue && showProgressUI)
                    progressNotification = AppReceiver.ShowProgressNotification("Migrating apps...", "", "", "", "", -1);

                  unmorphed.Remove(delr);

                  Controller.Unsubscribe(delr);
                  // Already subscribed targets only need the old subscription dropped.
                  if (morphedResource.State.IsLogicallySubscribed())
                    break;

                  // We don't set the logical state here, as the Subscribe will cause us to fail if we
                  // don't actually need to subscribe
                  Controller.Subscribe(morphedResource);
                  break;
                }
              }
            }
          }

          catch (Exception ex)
          {
            Tracer.Misc.Error(ex, "Error handling upgrade of PNA to DS r={0} (ignore)", delr);
          }
          finally
          {
            // Runs after every resource, so the notification shown for one match is closed at that
            // resource's end, and a later match opens a new one.
            if (progressNotification.HasValue)
              AppReceiver.CloseProgressNotification(progressNotification.Value, "");
          }
        }

        return unmorphed;

      }
      catch (Exception ex)
      {
        Tracer.Misc.Error(ex, "Error handling upgrade of PNA to DS resources (ignore)");
      }

      return deletedResources;
    }
  }
}
