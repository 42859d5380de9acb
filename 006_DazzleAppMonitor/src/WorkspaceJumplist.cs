/*
 * Builds the application's Windows jump list from recent apps, desktops, files and actions, plus
 * an optional debugging entry. SetAllRecents parses a recents event payload, sorts entries by
 * category, caps each category and hands the lists to PopulateJumplist, which stores them and
 * calls BuildList. BuildList recreates the list through the IJumplist wrapper, fills one custom
 * category per kind with links that start Config.AppPickerProg with command-line options, and then
 * refreshes it. Launch links resolve recent IDs against the resources in GALRIZOState, so that
 * state must be set before building. Clear empties the shown list and the stored recents, briefly
 * showing the window in the taskbar.
 */
using Dazzle.AppMonitor.Control;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace Dazzle.AppMonitor
{
    public class WorkspaceJumplist
    {
        public List<RecentActions> RecentActions;
        public List<RecentApps> RecentApps;
        public List<RecentDesktops> RecentDesktops;
        public List<RecentFiles> RecentFiles;
        public IList<Dazzle.Model.IResource> Favourites;
        /// <summary>
        /// Holds at most one entry, added by the constructor when Config.EdgeInspectEnabled is set;
        /// BuildList shows it only under the same flag.
        /// </summary>
        private List<EdgeInspect> EdgeInspect = new List<EdgeInspect>();
        /// <summary>
        /// Source of the resources that recent app and desktop IDs are matched against, and of the
        /// provider ID put into file, action and view-all links.
        /// </summary>
        public IWritableGlobalState GALRIZOState;
        public IJumplist WinJumplistWrapper;
        /// <summary>
        /// Guards BuildList against being entered again while it runs; a call arriving meanwhile
        /// still stores its lists but skips the rebuild.
        /// </summary>
        private bool _IsInProgress;
        /// <summary>
        /// Controls the view-all actions link; SetShowAllActions sets it, and SetAllRecents resets
        /// it to false when the current provider changes.
        /// </summary>
        private bool _ShowAllActions;
        /// <summary>
        /// Provider seen at the last check, used to detect a provider switch between events.
        /// </summary>
        private IProvider _PreviousProvider;
        /// <summary>
        /// Used only by Clear, to toggle ShowInTaskbar.
        /// </summary>
        private Dazzle.BaseClassLibrary.IHostIndexControls _window;

        /// <summary>
        /// Passing a jump list wrapper lets a substitute be used; without one, JumplistImpl is
        /// created.
        /// </summary>
        public WorkspaceJumplist(Dazzle.BaseClassLibrary.IHostIndexControls windowWrapper, IJumplist winJumplistWrapper = null)
        {
            _window = windowWrapper;
            if (winJumplistWrapper == null)
            {
                WinJumplistWrapper = new JumplistImpl();
            }
            else
            {
                WinJumplistWrapper = winJumplistWrapper;
            }
            if (Config.EdgeInspectEnabled)
            {
                var otherJumplistItem = new OtherJumplistItems { name = "EdgeInspect" };
                EdgeInspect.Add(otherJumplistItem.ConvertToEdgeInspect());//only one default option.
            }
        }

        /// <summary>
        /// Lists are stored before building, and each setter keeps the stored list when given an
        /// empty one, so a partial update leaves the other categories as they were.
        /// </summary>
        public void PopulateJumplist(IWritableGlobalState galrizoState, List<RecentActions> RecentActionsList, List<RecentApps> RecentAppsList,
            List<RecentDesktops> RecentDesktopsList, List<RecentFiles> RecentFilesList)
        {
            UpdateGALRIZOState(galrizoState);
            SetRecentActions(RecentActionsList);
            SetRecentApps(RecentAppsList);
            SetRecentDesktops(RecentDesktopsList);
            SetRecentFiles(RecentFilesList);

            if (!_IsInProgress)
            {
                _IsInProgress = true;
                BuildList();
                _IsInProgress = false;
            }

        }

        public void UpdateGALRIZOState(IWritableGlobalState galrizoState)
        {
            GALRIZOState = galrizoState;
        }

        public void SetAllRecents(JObject eventJSON)
        {
            // Events without payload.recents are ignored and leave the jump list unchanged.
            if (!eventJSON.ContainsKey("payload") || eventJSON["payload"]["recents"] == null) { return; }
            IList<JObject> recents = eventJSON["payload"]["recents"].ToObject<IList<JObject>>();

            List<RecentActions> actionsList = new List<RecentActions>();
            List<RecentApps> appsList = new List<RecentApps>();
            List<RecentDesktops> desktopsList = new List<RecentDesktops>();
            List<RecentFiles> filesList = new List<RecentFiles>();

            foreach (JObject recent in recents)
            {
                // A missing property yields an empty string instead of a null token, so the later
                // ToString calls and string concatenations get text.
                var res = new Recents
                {
                    id = (recent["id"] ?? string.Empty).ToString(),
                    name = (recent["name"] ?? string.Empty).ToString(),
                    url = (recent["url"] ?? string.Empty).ToString(),
                    iconUrl = (recent["iconUrl"] ?? string.Empty).ToString(),
                    provider = (recent["provider"] ?? string.Empty).ToString()
                };

                string category = (recent["category"] ?? string.Empty).ToString();
                // Entries whose category is none of the four names are dropped.
                switch (category)
                {
                    case "apps":
                        appsList.Add(res.ConvertToRecentApps());
                        break;
                    case "desktops":
                        desktopsList.Add(res.ConvertToRecentDesktops());
                        break;
                    case "actions":
                        actionsList.Add(res.ConvertToRecentActions());
                        break;
                    case "files":
                        filesList.Add(res.ConvertToRecentFiles());
                        break;
                }
            }

            // A provider switch turns the view-all actions link off until SetShowAllActions is
            // called again.
            if (Controller.State.CurrentProvider != _PreviousProvider)
            {
                _ShowAllActions = false;
                _PreviousProvider = Controller.State.CurrentProvider;
            }
            // Actions are always emptied here, so SetRecentActions keeps whatever RecentActions
            // already held rather than taking actions from this event.
            if (actionsList.Count > 0)
            {
                actionsList.RemoveRange(0, actionsList.Count());
            }
            // Keeps the first three apps; for example, seven parsed apps become entries 0 to 2
            // after RemoveRange(3, 4).
            if (appsList.Count > 3)
            {
                appsList.RemoveRange(3, appsList.Count() - 3);
            }
            // Only the first desktop is kept; files below are capped at three, like apps.
            if (desktopsList.Count > 1)
            {
                desktopsList.RemoveRange(1, desktopsList.Count() - 1);
            }
            if (filesList.Count > 3)
            {
                filesList.RemoveRange(3, filesList.Count() - 3);
            }
            // Controller.State becomes GALRIZOState, the state used to resolve IDs while building.
            PopulateJumplist(Controller.State, actionsList, appsList, desktopsList, filesList);
        }

        /// <summary>
        /// Recording the provider here stops the next SetAllRecents for that same provider from
        /// resetting the flag; the event payload is not read, and the flag takes effect at the next
        /// build.
        /// </summary>
        public void SetShowAllActions(JObject eventJSON)
        {
            _ShowAllActions = true;
            if (Controller.State.CurrentProvider != _PreviousProvider)
            {
                _PreviousProvider = Controller.State.CurrentProvider;
            }
        }

        /// <summary>
        /// Returns an icon path, or an empty string when icon lookup throws, so one bad icon does
        /// not stop its link from being added.
        /// </summary>
        private string GetIcon(string iconUrl, string fileExtension = "")
        {
            try
            {
                // The whiteWorkspaceIcon token maps to the icon file in the install directory and
                // bypasses IconUtility.
                if (string.Equals(iconUrl, "whiteWorkspaceIcon"))
                {
                    return Path.Combine(Config.AnthemInstallDirectory, "whiteWorkspaceIcon.ico");
                }
                return IconUtility.GetIcon(iconUrl, fileExtension);
            }
            catch (Exception ex)
            {
                Tracer.Jumplist.Trace("Fetching jumplist icon failed for iconUrl " + iconUrl + ": " + ex.Message);
            }

            return string.Empty;
        }

        #region RecentResource Operations

        public void SetFavourites(IList<Dazzle.Model.IResource> favs)
        {
            Favourites = favs;
        }

        /// <summary>
        /// recentApps must not be null, since Any throws on null; an empty list keeps the stored
        /// apps, so an event with no apps leaves the previous three shown.
        /// </summary>
        public void SetRecentApps(List<RecentApps> recentApps)
        {
            if (RecentApps == null) { RecentApps = new List<RecentApps>(); }
            RecentApps = recentApps.Any() ? recentApps : RecentApps;
        }

        /// <summary>
        /// Same keep-on-empty rule as SetRecentApps, here and in the next two setters.
        /// </summary>
        public void SetRecentDesktops(List<RecentDesktops> recentDesktops)
        {
            if (RecentDesktops == null) { RecentDesktops = new List<RecentDesktops>(); }
            RecentDesktops = recentDesktops.Any() ? recentDesktops : RecentDesktops;
        }

        public void SetRecentFiles(List<RecentFiles> recentFiles)
        {
            if (RecentFiles == null) { RecentFiles = new List<RecentFiles>(); }
            RecentFiles = recentFiles.Any() ? recentFiles : RecentFiles;
        }

        public void SetRecentActions(List<RecentActions> recentActions)
        {
            if (RecentActions == null) { RecentActions = new List<RecentActions>(); }
            RecentActions = recentActions.Any() ? recentActions : RecentActions;
        }

        #endregion

        #region Jumplist creation methods: Favourites, Tasks, Recent Apps and Desktops

        /// <summary>
        /// Adds at most three favourites; the cap is taken before blank names are skipped, so a
        /// blank name among the first three shows fewer links. A null Favourites throws inside the
        /// try and is only traced.
        /// </summary>
        private void PopulateFavourites(IJumplist list)
        {
            try
            {
                list.CustomCategory("Favourites");
                int maxFavorites = Math.Min(3, Favourites.Count);
                for (int i = 0; i < maxFavorites; i++)
                {
                    var name = Favourites[i].FriendlyName;
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        Tracer.Jumplist.Trace("Favorites = " + name);
                        list.Link(Config.AppPickerProg, Favourites[i].FriendlyName, Favourites[i].LaunchCommandLine, null);
                    }
                }
                list.AddCustomCategories();
            }
            catch (Exception ex)
            {
                Tracer.Jumplist.Trace("Exception thrown while setting favorites = " + ex.Message);
            }
        } 

        /// <summary>
        /// Adds two fixed links: the Connection Centre executable from the ICA client path, and
        /// selfservice.exe with -moveToCurrentDisplay.
        /// </summary>
        private void PopulateTasks(IJumplist list)
        {
            try
            {
                list.CustomCategory("Tasks");
                list.Link(Path.Combine(ConfigUtils.GetIcaClientInstallPath(), "concentr.exe"), "Launch Connection Centre", null, null);
                list.Link(Path.Combine(Config.AnthemInstallDirectory, "selfservice.exe"), "Move To Current Display", null, "-moveToCurrentDisplay");
                list.AddCustomCategories();
            }
            catch (Exception ex)
            {
                Tracer.Jumplist.Trace("Exception thrown while setting tasks = " + ex.Message);
            }
        }

        /// <summary>
        /// Each app has its own try, so a failure skips only that app; the outer try covers the
        /// category header, the view-all link and adding the category.
        /// </summary>
        private void PopulateRecentApps(IJumplist list)
        {
            try
            {
                list.CustomCategory(AMResource.RecentApps);
                foreach (var app in RecentApps)
                {
                    try
                    {
                        Tracer.Jumplist.Trace("RecentApps = " + app.name);
                        // Matches case-insensitively by substring: the first resource whose RID
                        // contains the recent app's id is used, so several matching RIDs resolve
                        // to the earliest one in Resources.
                        var ResourceToLaunch = GALRIZOState.Resources.FirstOrDefault(res => res.RID.ToLower().Contains((app.id).ToLower()));
                        Tracer.Jumplist.Trace("ResourceToLaunch = " + ResourceToLaunch?.FriendlyName + " and app id =" + app.id);

                        // Apps with no matching resource or an empty friendly name are left out
                        // without an error.
                        if (ResourceToLaunch != null && !string.IsNullOrEmpty(ResourceToLaunch.FriendlyName))
                        {
                            // The launch arguments use the current provider from Controller.State.
                            // The "view all" link uses GALRIZOState, so the two may differ if the
                            // states diverge.
                            var options = $@"-jumplistapplaunch ""{Controller.State.CurrentProvider.ID}"" ""-launch"" ""-id"" ""{ResourceToLaunch.RID}""";
                            list.Link(Config.AppPickerProg, ResourceToLaunch.FriendlyName, GetIcon(app.iconUrl, ".png"), options);
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Jumplist.Trace("Exception thrown while linking a jumplist app = " + ex.Message);
                    }
                }
                // The view-all link is added even when no recent app was linked.
                list.Link(Config.AppPickerProg, AMResource.ViewAllApps, GetIcon("whiteWorkspaceIcon", ""), "-viewAllResources apps storeId " + GALRIZOState.CurrentProvider.ID);
                list.AddCustomCategories();
            }
            catch (Exception ex)
            {
                Tracer.Jumplist.Trace("Exception thrown while setting apps = " + ex.Message);
            }
        }

        private void PopulateRecentDesktops(IJumplist list)
        {
            try
            {
                list.CustomCategory(AMResource.RecentDesktops);
                foreach (var desktop in RecentDesktops)
                {
                    try
                    {
                        Tracer.Jumplist.Trace("RecentDesktops = " + desktop.name);
                        // Desktops are resolved the same way as apps, by case-insensitive RID
                        // substring.
                        var ResourceToLaunch = GALRIZOState.Resources.FirstOrDefault(res => res.RID.ToLower().Contains((desktop.id).ToLower()));
                        if (ResourceToLaunch != null && !string.IsNullOrEmpty(ResourceToLaunch.FriendlyName))
                        {

                            // For provider ID P1 and RID R1, the options read
                            // -jumplistdesktoplaunch "P1" "-launch" "-id" "R1".
                            var options = $@"-jumplistdesktoplaunch ""{Controller.State.CurrentProvider.ID}"" ""-launch"" ""-id"" ""{ResourceToLaunch.RID}""";
                            list.Link(Config.AppPickerProg, ResourceToLaunch.FriendlyName, GetIcon(desktop.iconUrl, ".png"), options);
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Jumplist.Trace("Exception thrown while linking a jumplist desktop = " + ex.Message);
                    }
                }
                list.Link(Config.AppPickerProg, AMResource.ViewAllDesktops, GetIcon("whiteWorkspaceIcon", ""), "-viewAllResources desktops storeId " + GALRIZOState.CurrentProvider.ID);
                list.AddCustomCategories();
            }
            catch (Exception ex)
            {
                Tracer.Jumplist.Trace("Exception thrown while setting desktops = " + ex.Message);
            }
        }

        private void PopulateRecentFiles(IJumplist list)
        {
            try
            {
                list.CustomCategory(AMResource.RecentFiles);
                // Files are not looked up in Resources; url and provider go straight into the
                // arguments. There is no per-item try, so an exception on one file skips the
                // remaining files and AddCustomCategories for this category.
                foreach (var file in RecentFiles)
                {
                    list.Link(Config.AppPickerProg, file.name, IconUtility.IconPathForRecentFiles(file.name), "-openRecentFile url " + file.url + " storeId " + GALRIZOState.CurrentProvider.ID + " provider " + file.provider);
                }
                list.AddCustomCategories();
            }
            catch (Exception ex)
            {
                Tracer.Jumplist.Trace("Exception thrown while setting files = " + ex.Message);
            }
        }

        private void PopulateActions(IJumplist list)
        {
            try
            {
                list.CustomCategory(AMResource.Actions);
                foreach (var act in RecentActions)
                {
                    list.Link(Config.AppPickerProg, act.name, GetIcon(act.iconUrl, ".svg"), "-openRecentAction id " + act.id + " storeId " + GALRIZOState.CurrentProvider.ID);
                }
                // Shown only after SetShowAllActions, and only until the provider changes.
                if (_ShowAllActions)
                {
                    list.Link(Config.AppPickerProg, AMResource.ViewAllActions, GetIcon("whiteWorkspaceIcon", ""), "-viewAllResources actions storeId " + GALRIZOState.CurrentProvider.ID);
                }
                list.AddCustomCategories();
            }
            catch (Exception ex)
            {
                Tracer.Jumplist.Trace("Exception thrown while setting actions = " + ex.Message);
            }
        }

        /// <summary>
        /// Failures here are logged at Error level, unlike the Trace used by the other categories.
        /// </summary>
        private void PopulateEdgeInspect(IJumplist list)
        {
            try
            {
                list.CustomCategory("Debugging");
                foreach (var act in EdgeInspect)
                {
                    list.Link(Config.AppPickerProg, act.name, null, "-edgeinspect");
                }
                list.AddCustomCategories();
            }
            catch (Exception ex)
            {
                Tracer.Jumplist.Error("Exception thrown while setting EdgeInspect debugging option = " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Does nothing if the wrapper fails to create a new list; otherwise the categories are
        /// added in this order and Refresh applies them.
        /// </summary>
        public void BuildList()
        {
            if (!WinJumplistWrapper.Create()) { return; }

            PopulateRecentApps(WinJumplistWrapper);
            PopulateRecentDesktops(WinJumplistWrapper);
            PopulateRecentFiles(WinJumplistWrapper);
            PopulateActions(WinJumplistWrapper);
            if (Config.EdgeInspectEnabled)
            {
                PopulateEdgeInspect(WinJumplistWrapper);
            }
            WinJumplistWrapper.Refresh();
        }

        public void Clear()
        {
            // Saved so that the window's taskbar setting is restored after clearing.
            var taskbarState = _window.ShowInTaskbar;
            if (!taskbarState)
            {
                //setting it to true to clear jumplist since it depends on taskbar for some reason.
                _window.ShowInTaskbar = true;
            }
            //Create empty list and refresh to clear jumplist.
            WinJumplistWrapper.Create();
            WinJumplistWrapper.Refresh();
            //Clear the jumplist lists after clear jumplist action.
            RecentApps?.Clear();
            // RecentActions is not cleared and survives Clear, while apps, desktops and files
            // start empty, so the next non-empty update replaces them.
            RecentDesktops?.Clear();
            RecentFiles?.Clear();
            _window.ShowInTaskbar = taskbarState;
        }
    }
}
