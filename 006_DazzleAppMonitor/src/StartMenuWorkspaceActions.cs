using Dazzle.AppMonitor.Control;
using Dazzle.Logger;
using Dazzle.Model;
using IWshRuntimeLibrary;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dazzle.AppMonitor
{
    /// <summary>
    /// One Start Menu action read from the "payload.actions" array; any field missing in the JSON
    /// is stored as an empty string, never null.
    /// </summary>
    public class WorkspaceActions
    {
        public string name { get; set; }
        public string id { get; set; }
        public string serviceName { get; set; }
        public string iconUrl { get; set; }
    }

    /// <summary>
    /// Builds Start Menu shortcuts for workspace actions under Programs, one subfolder per service
    /// name.
    /// </summary>
    public class StartMenuActions
    {
        public IWritableGlobalState GALRIZOState;

        public StartMenuActions()
        {
            // Failure to create the folder is only logged, so the object is still usable and
            // CreateShortCut creates the subfolders on demand.
            try
            {
                CreatePathIfDoesNotExist(StartMenuProgramsPathActions);
            }
            catch (Exception)
            {
                Tracer.StartmenuActions.Error("Creating StartmenuActions object failed Error");
            }
        }

        /// <summary>
        /// Create a new directory if it does not exist already.
        /// </summary>
        /// <param name="path">The path in which the new directory is to be created.</param>
        public void CreatePathIfDoesNotExist(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Delete directory to clear all the start menu shortcuts
        /// </summary>
        public static void Clear()
        {
            // Deletes the whole actions folder recursively, including every service subfolder;
            // errors such as locked files are logged and the folder may remain partly deleted.
            if (Directory.Exists(StartMenuProgramsPathActions))
            {
                try
                {
                    Directory.Delete(StartMenuProgramsPathActions, true);
                }
                catch (Exception ex)
                {
                    Tracer.StartmenuActions.Error("Failed to clear start menu actions : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Extract the list of actions from the json object
        /// </summary>
        /// <param name="jObject">The json object consisting of the list of applications running</param>
        /// <returns> list of actions</returns>

        public List<WorkspaceActions> SetAllActions(Newtonsoft.Json.Linq.JObject jObject)
        {
            try
            {
                // Throws if "payload" or "actions" is absent, which the catch turns into a null
                // return rather than an empty list.
                IList<Newtonsoft.Json.Linq.JObject> actionsList = jObject["payload"]["actions"].ToObject<IList<Newtonsoft.Json.Linq.JObject>>();
                List<WorkspaceActions> lstactions = new List<WorkspaceActions>();
                foreach (Newtonsoft.Json.Linq.JObject obj in actionsList)
                {
                    lstactions.Add(new WorkspaceActions
                    {
                        id = (obj["id"] ?? string.Empty).ToString(),
                        name = (obj["name"] ?? string.Empty).ToString(),
                        iconUrl = (obj["iconUrl"] ?? string.Empty).ToString(),
                        serviceName = (obj["serviceName"] ?? string.Empty).ToString()
                    });
                }
                return lstactions;
            }
            catch (Exception)
            {
                Tracer.StartmenuActions.Error("Creating Workspace Actions list failed");
                // Callers must handle null here; PopulateActions iterates the result directly.
                return null;
            }
        }

        /// <summary>
        /// Create Start Menu shortcuts for the list of actions
        /// </summary>
        /// <param name="jObject">The json object consisting of the list of actions</param>
        public void PopulateActions(Newtonsoft.Json.Linq.JObject jObject)
        {
            // Runs on a thread-pool task, so shortcut creation does not block the caller and its
            // exceptions outside the loop are not observed.
            System.Threading.Tasks.Task.Run(() =>
            {
                List<WorkspaceActions> lstactions = SetAllActions(jObject);
                // State must be captured before the loop because CreateArguments reads
                // GALRIZOState.CurrentProvider for every shortcut.
                UpdateGALRIZOState(Controller.State);
                foreach (WorkspaceActions app in lstactions)
                {
                    // Each shortcut is tried on its own so one bad name or icon does not stop the
                    // rest.
                    try
                    {
                        CreateShortCut(app.name, app.serviceName, app.id, app.iconUrl);
                    }
                    catch (Exception)
                    {
                        Tracer.StartmenuActions.Error($"Creating Workspace Actions shortcut failed name: {app.name} ");
                    }
                }
            });
        }

        public void UpdateGALRIZOState(IWritableGlobalState galrizoState)
        {
            GALRIZOState = galrizoState;
        }

        /// <summary>
        /// Creation of shortcut for each action,
        /// arguments used for launching each action with the start menu shortcut
        /// </summary>
        private void CreateShortCut(string name, string serviceName, string id, string iconUrl)
        {
            string serviceNamePath = System.IO.Path.Combine(StartMenuProgramsPathActions, serviceName);
            string shortcutLocation = System.IO.Path.Combine(serviceNamePath, name + ".lnk");
            // Names come from server JSON; a service name or action name containing ".." or a
            // rooted path could otherwise place the .lnk outside the actions folder.
            if (!IsWithinFolder(serviceNamePath, StartMenuProgramsPathActions) || !IsWithinFolder(shortcutLocation, serviceNamePath))
            {
                throw new ArgumentException("Shortcut location is outside the start menu actions folder.");
            }
            CreatePathIfDoesNotExist(serviceNamePath);
            WshShell shell = new WshShell();

            // Every shortcut starts the same program; only the arguments tell it which action to
            // open.
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);
            shortcut.TargetPath = Config.AppPickerProg;
            shortcut.IconLocation = GetIcon(iconUrl);
            shortcut.Arguments = CreateArguments(id);
            shortcut.Save();
        }

        /// <summary>
        /// Appending a separator to both sides stops a sibling such as "Actions2" from matching a
        /// folder "Actions"; the comparison ignores case because Windows paths do.
        /// </summary>
        private static bool IsWithinFolder(string path, string folder)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string fullFolder = Path.GetFullPath(folder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creation of arguments required for launching workspace action with 
        /// start menu shortcut
        /// </summary>
        private string CreateArguments(string id)
        {
            // For id "42" and provider "s1" this yields "-openRecentAction id 42 storeId s1"; an
            // id containing spaces is not quoted and would split into extra arguments.
            string result = "-openRecentAction " + "id " + id + " storeId " + GALRIZOState.CurrentProvider.ID;
            return result;
        }

        /// <summary>
        /// Downloading Icon for each action
        /// </summary>
        /// <returns>iconLocation</returns>
        private string GetIcon(string iconUrl)
        {
            try
            {
                return IconUtility.GetIcon(iconUrl, Constants.ACTIONS_ICON_EXT);
            }
            catch (Exception ex)
            {
                Tracer.StartmenuActions.Error($"Fetching start menu icon failed for iconUrl {iconUrl}: " + ex.Message);
            }

            // An empty icon location leaves the shortcut with the target program's default icon.
            return string.Empty;
        }

        public static readonly string StartMenuProgramsPathActions = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs" , AMResource.ObrotroWorkspaceActions);
    }
}
