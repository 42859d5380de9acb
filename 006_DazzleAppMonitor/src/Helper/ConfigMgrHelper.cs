using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Install;
using Dazzle.Logger;
using Dazzle.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.AppMonitor.Helper
{
  public static class ConfigMgrHelper
  {
    public static bool IsMarkedAsConfigMgrApplication(IResource application)
    {
      if (application.Keywords == null)
        return false;

      // Exact, case-sensitive match on a whole keyword; "configmgr" or "ConfigMgrX" do not count.
      return (application.Keywords.Split(new[] { ';' })).ToList().Contains("ConfigMgr");
    }

    /// <summary>
    /// Determine whether a resource is "configmgrable":
    ///    - Must be tagged as a ConfigMgr app in the Keywords of the resource (ddf=IsMarkedAsConfigMgrApplication)
    ///    - Must be either
    ///      - Locally managed
    ///      - Configured to report subscribed apps as installed by ConfigMgr (dazzle.json=ReportSubscribedAppsAsConfigMgrInstalled==true) 
    ///    </summary>
    public static bool IsLocalResourceForConfigMgr(IResource application)
    {
      // Matches installed apps by ObrotroId against the resource RID; no installed match means not
      // local, whatever the config says.
      var localApp = InstallAPI.InstalledApps.FirstOrDefault(a => a.ObrotroId == application.RID);

      if (localApp == null)
        return false;

      // Locally managed
      if (InstallAPI.IsInstalledByConfigMgr(localApp))
      {
        return true;
      }

      // An installed app not installed by ConfigMgr is still reported when the config flag is set.
      return Config.ReportSubscribedAppsAsConfigMgrInstalled;
    }

    /// <summary>
    /// Return all of the provided resources that are local and marked as being "configmgrable" that are either:
    ///    - Locally managed
    ///    - Configured to report subscribed apps as installed by ConfigMgr (dazzle.json=ReportSubscribedAppsAsConfigMgrInstalled==true)
    ///      and subscribed (by definition of being local).
    ///      Logic to define which resources are suitable for reporting to ConfigMgr
    ///      This matches the logic given in the design if anyone understands it
    /// </summary>
    public static IEnumerable<IResource> FilterLocallyInstalledConfigMgrApplications(IEnumerable<IResource> allResources)
    {
      return allResources
        .Where(IsMarkedAsConfigMgrApplication)
        .Where(IsLocalResourceForConfigMgr)
        .ToList();
    }

    public static IList<IResource> FilterForConfigMgrApplicationsFromStore(IEnumerable<IResource> applications)
    {
      return applications.Where(IsApplicationSuitableForReportingToConfigMgr).ToList();
    }

    /// <summary>
    /// Return the applications suitable for reporting to configMgr by ignoring subscribed Applications.
    /// The requirements are:
    ///    - The resource must not already be locally installed (it is probabably a subscribed resource)
    ///    - Has to be tagged as a ConfigMgr resource
    ///    - It must be an ICA application (ica30)
    ///    - It must have a suitable plugin
    ///    </summary>
    public static bool IsApplicationSuitableForReportingToConfigMgr(IResource candidateApp)
    {
      // Local check comes first, so any resource already installed and reportable is excluded even
      // if it would pass the others.
      if (IsLocalResourceForConfigMgr(candidateApp))
        return false;

      if (!IsMarkedAsConfigMgrApplication(candidateApp))
        return false;

      if (!candidateApp.ExtensionClientTypes.Contains("ica30"))
        return false;

      if (!candidateApp.HaveSuitableClient)
        return false;

      return true;
    }
  }
}
