/*
 * Routes install, uninstall and lookup requests across an ordered list of installers, and the
 * first installer that accepts a job or returns a result decides the outcome. The installer list,
 * the resources marked for ConfigMgr installs and the resource ids pending deletion are static, so
 * every caller shares them. When Config.ConfigMgrSupportEnabled is set, Install and Uninstall
 * first read a ConfigManagerState value under the app's current-user registry key and compare it
 * with "c" and "cr". Depending on that value they may only change the registry value instead of
 * calling the installers. RegisterPendingDeletion hides an app from InstalledApps until an
 * uninstall path unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Model;

namespace Dazzle.Install
{
    public static class InstallAPI
    {
        /// <summary>
        /// Order matters because every loop stops at the first installer that answers, so earlier
        /// entries take priority.
        /// </summary>
        static readonly IList<IAppInstaller> installers = new List<IAppInstaller>();
        /// <summary>
        /// Membership is tested with List.Contains, so two resources match only if the IResource
        /// implementation treats them as equal.
        /// </summary>
        static readonly IList<Dazzle.Model.IResource> ConfigMgrResourcesToInstall = new List<Model.IResource>();

        // The moment a resource is marked to be uninstalled, add it to this list.
        static readonly List<string> resourcesPendingDeletion = new List<string> { };
        /// <summary>
        /// Sets the default installer order: web-page launch, then content, then the two client
        /// installers.
        /// </summary>
        static InstallAPI()
        {
            installers.Add(new LaunchWebPageInstaller());
            installers.Add(new ContentInstaller());
            installers.Add(new XenClientInstaller());
            installers.Add(new XenAppInstaller());
        }

        public static void AddInstaller(IAppInstaller installer)
        {
            // A duplicate instance is ignored. A new installer goes to index 0, ahead of the
            // built-in ones.
            if (!installers.Contains(installer))
                installers.Insert(0, installer);
        }

        public static void SetKioskMode()
        {
            // Clearing also removes any installers added through AddInstaller, so only the two
            // kiosk installers remain for all later calls.
            installers.Clear();
            installers.Add(new LaunchWebPageInstaller());
            installers.Add(KioskMode.Instance);
        }

        public static List<InstalledAppData> InstalledApps
        {
            get
            {
                // Rebuilt on every read, so each caller gets a fresh list and each read repeats
                // every installer's lookup.
                List<InstalledAppData> installedApps = new List<InstalledAppData>();
                foreach (var installer in installers)
                {
                    var installables = installer.GetInstalledAppData();
                    // An installer returning null has nothing to report and is skipped.
                    if (installables != null)
                        foreach (var app in installables)
                        {
                            // Apps whose ObrotroId is registered as pending deletion are hidden.
                            // With an empty pending list, All returns true and every app is kept.
                            if (resourcesPendingDeletion.All(resourceId => app.ObrotroId != resourceId))
                                installedApps.Add(app);
                        }
                }

                return installedApps;
            }
        }

        static string GetConfigMgrState(string registryKey)
        {
            // A null key is reported as the empty string, the same as a missing key or a missing
            // value.
            if (registryKey == null)
                return "";

            using (var appData = Env.Registry.CurrentUser.OpenSubKey(registryKey))
            {
                return appData == null ? "" : appData.GetValue("ConfigManagerState", "").ToString();
            }
        }

        static string GetConfigMgrState(InstalledAppData app)
        {
            return GetConfigMgrState(app.RegistryKey);
        }

        public static bool IsInstalledOnlyByConfigMgr(InstalledAppData app)
        {
            // Only an exact "c" counts here, while IsInstalledByConfigMgr also accepts "cr".
            return GetConfigMgrState(app) == "c";
        }

        public static bool IsInstalledByConfigMgr(InstalledAppData app)
        {
            string state = GetConfigMgrState(app);
            return state == "c" || state == "cr";
        }

        public static void MarkConfigManagerInstall(IResource resource)
        {
            // When ConfigMgr support is off, marking does nothing, and IsConfigManagerInstall
            // returns false while support stays off.
            if (Config.ConfigMgrSupportEnabled)
            {
                if (!ConfigMgrResourcesToInstall.Contains(resource))
                    ConfigMgrResourcesToInstall.Add(resource);
            }
        }
        public static void UnMarkConfigManagerInstall(IResource resource)
        {
            if (Config.ConfigMgrSupportEnabled)
                ConfigMgrResourcesToInstall.Remove(resource);
        }
        public static bool IsConfigManagerInstall(IResource resource)
        {
            if (Config.ConfigMgrSupportEnabled)
                return ConfigMgrResourcesToInstall.Contains(resource);
            else
                return false;
        }

        public static InstallerJob.Status Install(InstallerJob job)
        {
            // With ConfigMgr support off, the already-installed check is skipped and the
            // installers run directly.
            if (!Config.ConfigMgrSupportEnabled)
                return _Install(job);
            else
                return Install(job, IsConfigManagerInstall(job.Resource));
        }

        static InstallerJob.Status Install(InstallerJob job, bool isConfigMangaerInstall)
        {
            // Already installed?
            InstalledAppData app = null;
            // Scans the installers in order and takes the first app whose ObrotroId equals the
            // job's GalretiaId. The pending-deletion list is not consulted here.
            foreach (var installer in InstallAPI.installers)
            {
                var installables = installer.GetInstalledAppData();
                if (installables != null)
                {
                    app = installables.FirstOrDefault(a => a.ObrotroId == job.GalretiaId);
                    if (app != null)
                        break;
                }
            }
            // Resource.State is later set from this saved value, which replaces any change the
            // installers made to it during _Install.
            var previousState = job.Resource.State;
            if (app == null)
            {
                InstallerJob.Status installStatus = _Install(job);
                // Only a successful install requested through ConfigMgr records "c" under the
                // job's AddRemoveProgramsRegistryKey. That key is also copied to the resource as
                // its LocalRegistryKey.
                if (isConfigMangaerInstall && installStatus == InstallerJob.Status.Succeeded)
                {
                    job.Resource.State = previousState & ~SubscriptionState.ConfigMgr_AlreadyInstalled;
                    job.Resource.LocalRegistryKey = job.AddRemoveProgramsRegistryKey;
                    using (var reg = Env.Registry.CurrentUser.OpenSubKey(job.Resource.LocalRegistryKey, true))
                        reg.SetValue("ConfigManagerState", "c");
                }
                return installStatus;
            }
            else
            {
                // When the app is already installed, no installer runs: the job takes the
                // resource's existing key and the result is always Succeeded.
                job.AddRemoveProgramsRegistryKey = job.Resource.LocalRegistryKey;
                using (var reg = job.Resource.LocalRegistryKey == null ? null : Env.Registry.CurrentUser.OpenSubKey(job.Resource.LocalRegistryKey, true))
                {
                    var currentCmState = reg == null ? "" : reg.GetValue("ConfigManagerState", "").ToString();
                    if (isConfigMangaerInstall)
                    {
                        job.Resource.State = previousState & ~SubscriptionState.ConfigMgr_AlreadyInstalled;
                        // A ConfigMgr request for an app with an empty state changes it to "cr".
                        // An existing "c" or "cr" is left alone.
                        if (reg != null && currentCmState == "")
                            reg.SetValue("ConfigManagerState", "cr");
                    }
                    else
                    {
                        // A non-ConfigMgr request on an app recorded as "c" changes it to "cr".
                        // Example: a user install followed by a ConfigMgr install gives "cr", and
                        // a ConfigMgr install followed by a user install also gives "cr".
                        if (reg != null && currentCmState == "c")
                            reg.SetValue("ConfigManagerState", "cr");
                    }
                }
                return InstallerJob.Status.Succeeded;
            }
        }
        static InstallerJob.Status _Install(InstallerJob job)
        {
            // Each pass offers the job to every installer; installers that return
            // InProgress_TryNextInstaller hand it to the next. Example: with [radeOffline, ica30],
            // if no installer accepts radeOffline it is dropped and the next pass tries ica30. An
            // empty list returns InProgress_TryNextInstaller.
            while (job.ClientTypes.Count > 0)
            {
                foreach (var installer in installers)
                {
                    var status = installer.Install(job);
                    if (status != InstallerJob.Status.InProgress_TryNextInstaller)
                        return status;
                }

                // This changes the caller's job: on return, ClientTypes has lost every leading
                // type that no installer accepted.
                job.ClientTypes.RemoveAt(0);
            }
            return InstallerJob.Status.InProgress_TryNextInstaller;
        }
        public static bool HaveSuitableClient(IResource resource, IList<string> clientTypes)
        {
            //Primary installers
            foreach (var installer in installers)
            {
                // One installer accepting the resource is enough.
                if (installer.CanInstall(resource, clientTypes))
                    return true;
            }

            //Extensions
            if (InstallerExtensionManager.Instance.SearchForExtensions())
            {
                // Rechecks the same list only when SearchForExtensions returns true. The second
                // pass can only give a different answer if that search changed the installers or
                // what they accept.
                foreach (var installer in installers)
                {
                    if (installer.CanInstall(resource, clientTypes))
                        return true;
                }
            }
            return false;
        }
        public static void DisableFTA(IResource resource)
        {
            // Works from the resource's LocalRegistryKey, as EnableFTA does.
            Dazzle.Install.Uninstaller.DisableFTA(resource.LocalRegistryKey);
        }

        // When a resource is set into the 'IsSelected' state, we need to remove the flag that disables the FTAs
        // Earlier this function operated on the appId. It was changed to use the
        // regkey after the task to disable FTA was moved into the manager process. 
        // The appId stored in the RSSMap may not be correct when the Disable FTA
        // operation is delegated to the agent process
        public static void EnableFTA(IResource resource)
        {
            string localAppKey = resource.LocalRegistryKey;
            Env.Installer.EnableFTA(localAppKey);
        }

        public static string ImpliedClientTypeFromKeywords(IEnumerable<string> keywords)
        {
            foreach (var installer in installers)
            {
                // The first installer returning a non-null client type decides. If every installer
                // returns null, no type is implied.
                string clientType = installer.ImpliedClientTypeFromKeywords(keywords);
                if (clientType != null)
                    return clientType;
            }
            return null;
        }

        public static bool Uninstall(IResource resource)
        {
            // With ConfigMgr support on, a plain uninstall is treated as a non-ConfigMgr action,
            // which may only change the registry state instead of removing the app.
            if (Config.ConfigMgrSupportEnabled)
                return Uninstall(resource, false);
            else
                return _Uninstall(resource);
        }

        public static bool Uninstall(IResource resource, bool configManagerAction)
        {
            // A resource without a local key skips the state checks and goes straight to
            // _Uninstall.
            if ((resource.LocalRegistryKey != null))
            {
                // Save the state here. This is done because calling Config manager action stuff
                // will modify the state and calling _Uninstall will remove flags from the state cluttering the this
                var originalState = resource.State;
                using (var localAppRegKey = Env.Registry.CurrentUser.OpenSubKey(resource.LocalRegistryKey, true))
                {
                    string configMgrState = "";
                    if (localAppRegKey != null)
                        configMgrState = localAppRegKey.GetValue("ConfigManagerState", "").ToString();

                    if (configManagerAction)
                    {
                        // ConfigMgr action: "c" runs a full uninstall, and "cr" removes the
                        // ConfigMgr value and keeps the app. Any other state, including empty,
                        // changes nothing and returns false.
                        if (configMgrState == "c")
                        {
                            return _Uninstall(resource);
                        }
                        else if (configMgrState == "cr")
                        {
                            if (localAppRegKey != null)
                                localAppRegKey.DeleteValue("ConfigManagerState", false);
                            // NeedsUninstall is cleared from the saved state and the pending entry
                            // is removed, so the app shows again in InstalledApps.
                            resource.State = originalState & ~SubscriptionState.NeedsUninstall;
                            UnregisterPendingDeletion(resource.RID);
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        // User action: "c" is refused with false, and "cr" becomes "c". Any other
                        // value falls through to the full uninstall below.
                        if (configMgrState == "c")
                        {
                            return false;
                        }
                        else if (configMgrState == "cr")
                        {
                            if (localAppRegKey != null)
                                localAppRegKey.SetValue("ConfigManagerState", "c");
                            resource.State = originalState & ~SubscriptionState.NeedsUninstall;
                            UnregisterPendingDeletion(resource.RID);
                            return true;
                        }
                    }
                }
            }
            
            // Reached when there is no LocalRegistryKey, or for a non-ConfigMgr action whose state
            // is neither "c" nor "cr".
            return _Uninstall(resource);
        }

        static bool _Uninstall(IResource resource)
        {
            bool uninstalled = false;
            // Stops at the first installer that reports success.
            foreach (var installer in installers)
            {
                if (installer.Uninstall(resource))
                {
                    uninstalled = true;
                    break;
                }
            }

            // On success the resource is also deselected. On failure only NeedsUninstall is
            // cleared, so the resource stays selected.
            if (uninstalled)
                ResourceSubscriptionStateUtils.ClearFlag(resource, SubscriptionState.IsSelected | SubscriptionState.NeedsUninstall);
            else
                ResourceSubscriptionStateUtils.ClearFlag(resource, SubscriptionState.NeedsUninstall);

            // The pending entry is removed whether or not an installer succeeded, so an app that
            // is still installed shows again in InstalledApps.
            UnregisterPendingDeletion(resource.RID);

            return uninstalled;
        }

        public static void RegisterPendingDeletion(string rid)
        {
            // Duplicates are kept. UnregisterPendingDeletion removes one occurrence per call, so
            // an id registered twice needs two removals before it shows again.
            resourcesPendingDeletion.Add(rid);
        }
        public static void UnregisterPendingDeletion(string rid)
        {
            resourcesPendingDeletion.Remove(rid);
        }
        public static InstalledAppData LoadAppFromRegKey(string regkey)
        {
            foreach (var installer in installers)
            {
                // The first installer returning a non-null app wins.
                var app = installer.LoadAppFromRegKey(regkey);
                if (app != null)
                    return app;
            }
            return null;
        }
    }
}
