/*
 * Turns a configuration message from the merchandising server into store (provider) changes.
 * ProcessMerchandisingServerConfigUpdate calls ProcessRawMSConfig to parse the XML into global
 * key/value settings and a list of supplied stores. Unless server config is to be ignored, it
 * writes the settings under the current user's registry. It then matches the supplied stores
 * against existing providers, first by URL and then by name, and builds a merged list that also
 * keeps leftover user-created stores. For a silent update that list goes to
 * UpdateStoresAndRefresh, which calls UpdateStores to edit, add or delete providers in
 * Controller.State, then refreshes them and picks a current provider once the refresh finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Dazzle;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.WpfUi.Windows.EditFarms;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using System.Xml;
using Dazzle.AppMonitor.WpfUi.Windows;

namespace Dazzle.AppMonitor.Helper
{
    /// <summary>
    /// Knows how to deal with merchandizing server configuration
    /// </summary>
    static class MerchServerConfig
    {
        // Helper function to enumerate, create, and update new or changed stores
        internal static List<ConfigUiStore> ProcessMerchandisingServerConfigUpdate(string configStr, bool silentupdate)
        {
            using (Tracer.Receiver.Block("ProcessMerchandisingServerConfigUpdate: {0}", configStr))
            {
                // Result list; it is returned at the end even when an exception is caught below,
                // so it may then be empty or only partly filled.
                List<ConfigUiStore> stores = new List<ConfigUiStore>();
                try
                {
                    // This only writes a trace line; the update goes ahead either way.
                    if (!Config.ConfiguredByMerchandisingServer)
                    {
                        Tracer.Receiver.Trace("Note got update from Merchandizing server but not configured by MS. Will ignore lockdown rules");
                    }

                    List<ConfigUiStore> supplied;
                    IEnumerable<KeyValuePair<string, string>> settings;

                    // Malformed XML makes this throw; the exception reaches the outer catch, so no
                    // settings or stores are applied and an empty list is returned.
                    ProcessRawMSConfig(configStr, out settings, out supplied);
                    
                    // If allowed, process any settings sent over from Merchandising server
                    try
                    {
                        // Settings and stores are handled independently: ignoring server settings
                        // still lets the store list below be processed.
                        if (Config.IgnoreConfigFromMS)
                        {
                            Tracer.Receiver.Trace("Ignore config settings from MS");
                        }
                        else
                        {
                            bool changedUI = false;
                            // The key is opened for writing, and the using block disposes it once
                            // every setting has been written.
                            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle", true))
                            {
                                foreach (var keyVal in settings)
                                {
                                    // The |= keeps changedUI true once any one setting reports a
                                    // change, so later false results cannot clear it.
                                    changedUI |= ConfigUtils.SetConfigValue(key, keyVal.Key, keyVal.Value);
                                }
                            }

                            // Force Config to reload new settings if changed
                            if (changedUI)
                            {
                                // Config is reloaded once after all writes rather than once per
                                // setting.
                                Config.ReInit();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A settings failure is logged and swallowed so that the store processing
                        // below still runs.
                        Tracer.Receiver.Error(e, "Error processing config from MS (ignore)");
                    }

                    // This snapshot of current providers is taken before matching;
                    // noProvidersExist later becomes forceRefresh, so a first-ever configuration
                    // refreshes every provider.
                    IList<IProvider> existingProvidersList = ResourceUtils.GetProviders(Controller.State, true, true);
                    bool noProvidersExist = (existingProvidersList.Count == 0);

                    // Save existing providers in a list
                    List<ConfigUiStore> existingProviders = new List<ConfigUiStore>();
                    foreach (IProvider iProvider in existingProvidersList)
                    {
                        // Each provider is wrapped as a ConfigUiStore so its fields can be
                        // compared with the supplied stores and the wrapper itself can be
                        // returned.
                        existingProviders.Add(new ConfigUiStore(iProvider));
                    }

                    // Find new providers in the incoming list 
                    foreach (ConfigUiStore suppliedStore in supplied)
                    {
                        Tracer.Receiver.Trace("Got MS store {0}. Look for match", suppliedStore.StoreName);
                        ConfigUiStore matchingStore = existingProviders.FirstOrDefault(store => store.ConfigUrl.Equals((suppliedStore.ConfigUrl).TrimEnd(new char[] { '/' }), StringComparison.InvariantCultureIgnoreCase));
                        // A name match only counts for stores already owned by an administrator
                        // ('true') or by the server ('MS'), so a user store with the same name but
                        // another URL is left alone and the supplied store is added as new.
                        if (matchingStore == null)
                        {
                            Tracer.Receiver.Trace("URL match failed, look by name");
                            // search by name as well, but use the source provider supplied
                            // configuredByAdmin property (as the one on the matching ConfigUIStore could be "False" if the MS
                            // had created the store the first time)
                            matchingStore = existingProviders.FirstOrDefault(store => (store.StoreName.Equals(suppliedStore.StoreName, StringComparison.InvariantCultureIgnoreCase)
                            && (store.SourceProvider.ConfiguredByAdministator.Equals("true", StringComparison.InvariantCultureIgnoreCase)
                                || store.SourceProvider.ConfiguredByAdministator.Equals("MS", StringComparison.InvariantCultureIgnoreCase))));
                        }
                        else
                        {
                            Tracer.Receiver.Trace("URL match succeeded");
                            if (String.Compare(matchingStore.SourceProvider.ConfiguredByAdministator, "false", true) == 0)
                            {
                                // user application has stolen the URL so pretend it's now from the MS:
                                Tracer.Receiver.Trace("Stealing user store and treating as from MS: {0}", matchingStore.ConfigUrl);
                                // Re-tagging the store as 'MS' means that if the server later
                                // drops this URL, the leftover filter below no longer treats it as
                                // a user store, so it is deleted rather than kept.
                                matchingStore.SourceProvider.ConfiguredByAdministator = "MS";
                            }
                        }

                        if (matchingStore != null)
                        {
                            Tracer.Receiver.Trace("Match found. update properties");
                            // A matching store was found - update certain fields with the latest values                               
                            matchingStore.StoreName = suppliedStore.StoreName;
                            matchingStore.ConfigUrl = suppliedStore.ConfigUrl;
                            matchingStore.EnabledByAdmin = suppliedStore.EnabledByAdmin;
                            matchingStore.Description = suppliedStore.Description;
                            // The existing wrapper, built from a provider, is added instead of
                            // suppliedStore so that UpdateStores can match it back to that
                            // provider by Id.
                            stores.Add(matchingStore);

                            // Remove the store from the list of existing stores - at the end the remaining stores in this list
                            // can be removed as they have not been defined in the incoming list
                            existingProviders.Remove(matchingStore);
                        }
                        else
                        {
                            Tracer.Receiver.Trace("No match found. Treat as new store");
                            // New store - add it to the kept list ready to create
                            stores.Add(suppliedStore);
                        }
                    }

                    // Go through the remaining existing providers deleting the entries created by MS, and keeping any ones
                    // that were created by a user.
                    var existingUserProviders = existingProviders.Where(store => (!store.SourceProvider.ConfiguredByAdministator.Equals("True", StringComparison.InvariantCultureIgnoreCase))
                        && !store.SourceProvider.ConfiguredByAdministator.Equals("MS", StringComparison.InvariantCultureIgnoreCase));

                    // Keep any user stores that were not defined in the incoming list
                    stores.AddRange(existingUserProviders);

                    // Without silentupdate, the merged list is only returned and applying it is
                    // left to the caller; with it, all store changes are applied now as an admin
                    // update.
                    if (silentupdate)
                    {
                        // forceRefresh is true only when no providers existed before this update,
                        // which makes UpdateStoresAndRefresh refresh everything and then select
                        // the last provider in the list.
                        UpdateStoresAndRefresh(stores, true, true, noProvidersExist); // Update all
                    }

                }
                catch (Exception ex)
                {
                    // Any failure, including the one rethrown by ProcessRawMSConfig, is logged
                    // here and not passed on to the caller.
                    Tracer.Receiver.Error(ex, "An error occured while processing a configuration update from the server");
                }

                return stores;
            }
        }

        // Parse raw string data from MS into stores. Returned settings are 
        // global settings to be applied after store property processing.
        private static void ProcessRawMSConfig(string configStr, out IEnumerable<KeyValuePair<string, string>> settings, out List<ConfigUiStore> stores)
        {
            // On any failure the whole raw message is logged and the exception is rethrown, so the
            // caller never reads the out parameters in that case.
            try
            {

                // Settings are collected in this order: string elements, then bool elements, then
                // the derived reconnect mode, then int elements.
                IList<KeyValuePair<string, string>> kvSettings = new List<KeyValuePair<string, string>>();

                // Load entire result into XML doc
                var doc = new XmlDocument() { XmlResolver = null };
                // With XmlResolver set to null, external resources referenced by the document are
                // not fetched while it loads.
                doc.LoadXml((string)configStr);

                // Find any "string" elements - these are our config settings
                // We convert these to a kv collection for later processing - process stores later since they need to validate against the whole collection
                foreach (XmlElement elem in doc.SelectNodes("//string"))
                {
                    var name = elem.GetAttribute("name");
                    var value = elem.InnerText;
                    kvSettings.Add(new KeyValuePair<string, string>(name, value));
                }

                // Bool values are passed on as text too; the reconnect pass below is the only
                // place any of them are interpreted.
                foreach (XmlElement elem in doc.SelectNodes("//bool"))
                {
                    var name = elem.GetAttribute("name");
                    var value = elem.InnerText;
                    kvSettings.Add(new KeyValuePair<string, string>(name, value));
                }

                // The pass starts from the currently configured mode, so flags not mentioned in
                // this message are kept.
                WhenToReconnectEnum mode = Config.WorkspaceControlReconnectMode;
                bool changed = false;
                foreach (KeyValuePair<string, string> kv in kvSettings)
                {
                    // The login setting toggles a single bit; ToLower makes 'True' and 'TRUE'
                    // count as true, and any other text clears the bit.
                    if (kv.Key == "WSCReconnectLogin")
                    {
                        if (kv.Value.ToLower() == "true")
                        {
                            mode = mode | WhenToReconnectEnum.WhenToReconnectOnLogin;
                        }
                        else
                        {
                            mode = mode & (~WhenToReconnectEnum.WhenToReconnectOnLogin);
                        }
                        // changed is set for either value, so even an explicit false produces a
                        // WSCReconnectMode entry.
                        changed = true;
                    }
                    // One setting drives two bits: 'true' sets both OnLaunch and OnRefresh,
                    // 'false' clears both, and OnLogin is left as it was.
                    if (kv.Key == "WSCReconnectRefreshLaunch")
                    {
                        if (kv.Value.ToLower() == "true")
                        {
                            mode = mode | WhenToReconnectEnum.WhenToReconnectOnLaunch | WhenToReconnectEnum.WhenToReconnectOnRefresh;
                        }
                        else
                        {
                            mode = mode & (~(WhenToReconnectEnum.WhenToReconnectOnLaunch | WhenToReconnectEnum.WhenToReconnectOnRefresh));
                        }
                        changed = true;
                    }
                }
                // The separate flag settings are replaced by one combined WSCReconnectMode entry
                // that holds the enum's integer value as text.
                if (changed)
                {
                    var newSetting = new KeyValuePair<string, string>("WSCReconnectMode", ((int)mode).ToString());
                    kvSettings.Add(newSetting);
                    // Remove matches whole pairs by value equality, so both lowercase values are
                    // listed for each key.
                    kvSettings.Remove(new KeyValuePair<string, string>("WSCReconnectLogin", "true"));
                    kvSettings.Remove(new KeyValuePair<string, string>("WSCReconnectLogin", "false"));
                    kvSettings.Remove(new KeyValuePair<string, string>("WSCReconnectRefreshLaunch", "true"));
                    kvSettings.Remove(new KeyValuePair<string, string>("WSCReconnectRefreshLaunch", "false"));
                }

                // Int elements are added after the reconnect pass, so a WSCReconnectMode sent
                // directly as an int comes later in the list than the derived one and is written
                // after it by the caller's loop.
                foreach (XmlElement elem in doc.SelectNodes("//int"))
                {
                    var name = elem.GetAttribute("name");
                    var value = elem.InnerText;
                    kvSettings.Add(new KeyValuePair<string, string>(name, value));
                }
                settings = kvSettings;

                // Find any Store entries
                // for each one, parse the string and look for name, url, enabled and description fields
                var storeElements = doc.SelectSingleNode("//list[@name='StoreConfigs']").SelectNodes("//entry");

                // This point is reached only if a StoreConfigs list exists; without one, the
                // lookup above returns null and the chained SelectNodes throws into the catch
                // below. stores is assigned before the empty check so that a successful parse
                // always yields a list.
                stores = new List<ConfigUiStore>();
                if (storeElements == null || storeElements.Count == 0)
                {
                    Tracer.Receiver.Trace("No stores were specified");
                }
                else
                {
                    // tmpCategory is shared across iterations and passed by ref, so it receives
                    // the validated and possibly adjusted URL of the current store.
                    string tmpCategory = null;
                    foreach (var elem in storeElements)
                    {
                        var storeConfigStr = ((XmlNode)elem).InnerText;
                        // CommandLineStoreConfig parses the entry's text; only entries it reports
                        // as valid become stores.
                        var store = new CommandLineStoreConfig(storeConfigStr);

                        if (store.IsValid)
                        {
                            Tracer.Receiver.Trace("MS supplied store name='{0}' url='{1}' enabled='{2}' description='{3}'", store.Name, store.Url, store.Enabled, store.Description);

                            // Validate and ajdust URL (adjusted copy is in tmpCategory)
                            if (ResourceUtils.ValidateURLForProvider(store.Url, ref tmpCategory, false) == ValidateURLStatus.OK)
                            {
                                // This only traces the adjustment; the adjusted URL is used either
                                // way.
                                if (tmpCategory != store.Url)
                                {
                                    Tracer.Receiver.Trace("Adjusted url to:{0}", tmpCategory);
                                }
                            }
                            else
                            {
                                // Continue any way to see what happens, may stil be viable, especially in a proxy environment
                                tmpCategory = store.Url;
                            }

                            //Ignore serviceRecordID for now if it is passed over
                            stores.Add(new ConfigUiStore(store.Name) { ConfigUrl = tmpCategory, EnabledByAdmin = store.Enabled, Description = store.Description, ServiceRecordID = "" });

                        }
                        else
                        {
                            // Log and ignore invalid store configs
                            LogInvalidConfigUpdate(storeConfigStr);
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Here the entire message is logged, not a single store entry, before the
                // exception is rethrown to the caller's catch.
                LogInvalidConfigUpdate(configStr);
                throw;
            }
        }
        /// <summary>
        /// Shared by rejected store entries and failed whole messages; it only writes a trace line.
        /// </summary>
        private static void LogInvalidConfigUpdate(string storeConfigStr)
        {
            Tracer.Receiver.Trace("Invalid store config received from MS: '{0}'", storeConfigStr);
        }
        /// <summary>
        /// Updates the stores, creating them if necessary, and refreshing the stores list.
        /// Returns true if any list updates occur
        /// </summary>
        internal static bool UpdateStoresAndRefresh(IEnumerable<ConfigUiStore> stores, bool adminUpdate, bool silentOnErrors, bool forceRefresh)
        {
            // UpdateStores is called with silentOnErrors and incInvalid both true, so invalid
            // store definitions are logged rather than shown in a message box.
            IList<string> changedStoreIDs = UpdateStores(stores, adminUpdate, true, true, false);

            // When nothing changed and no refresh is forced, the else branch may still select and
            // refresh an admin-enabled store that has no service record ID.
            if (forceRefresh || changedStoreIDs.Count > 0)
            {
                // Refresh non-diabled providers
                IList<IProvider> providersToUpdate = null; // refresh all providers if null
                // Only an unforced refresh narrows the set to the changed IDs.
                if (!forceRefresh)
                {
                    providersToUpdate = new List<IProvider>();
                    foreach (string id in changedStoreIDs)
                    {
                        // UpdateStores also records IDs of deleted providers; an ID with no
                        // provider makes the whole list null, so every provider is refreshed.
                        IProvider p = Controller.State.GetProviderById(id);
                        if (p != null)
                        {
                            providersToUpdate.Add(p);
                        }
                        else
                        {
                            providersToUpdate = null; // not found so refresh all
                            break;
                        }
                    }
                }
                Action onFin = null;

                // The callback selects the last provider in Controller.State.Providers as it
                // stands when the callback runs.
                if (forceRefresh && Controller.State.Providers.Count > 0)
                {
                    // Provider was added for the first time? we need to set the new provider as the current provider since there was no provider
                    // before and we need to load resourses of the new provider.
                    onFin = () =>
                        {
                            Tracer.Receiver.Trace("Provider added for first time {0}", Controller.State.Providers[Controller.State.Providers.Count - 1].ID);
                            // MS has been configured to only have 1 store so just set that to be the current provider
                            // as it has the most chance of being useful.
                            Controller.ChangeProvider(Controller.State.Providers[Controller.State.Providers.Count - 1]);
                            // The wait handle is set, closed and cleared in that order, so it is
                            // signalled once and the else branch below sees null and creates a
                            // fresh one next time.
                            if (Program.waitForSRfromReceiver != null)
                            {
                                Tracer.Receiver.Trace("UpdateStoresAndRefresh: Current provider is set, setting  waitForSRfromReceiver event");
                                Program.waitForSRfromReceiver.Set();
                                Program.waitForSRfromReceiver.Close();
                                Program.waitForSRfromReceiver = null;
                            }
                        };
                }
                else if (providersToUpdate != null && providersToUpdate.Count > 0)
                {
                    // Provider was added/changed - We need to set the new provider as the current provider since IPC's CLI_CREATED_PROVIDERS message requires
                    // it to do so. 
                    onFin = () =>
                    {
                        Tracer.Receiver.Trace("Provider added/changed {0}", providersToUpdate[providersToUpdate.Count - 1].ID);
                        // The last changed provider becomes current; with several changes, the
                        // earlier ones are refreshed but not selected.
                        Controller.ChangeProvider(providersToUpdate[providersToUpdate.Count - 1]);
                    };
                }

                // onFin can be null, for example on a forced refresh with no providers left, and
                // then nothing is selected after the refresh.
                Controller.RefreshSomeProviders(RefreshMode.RefreshAll, CredUIMode.Silent, onFin, providersToUpdate, UserIntent.Automatic);
            }
            else
            {
                // Nothing changed here; a provider is still refreshed and selected if it is
                // enabled by admin and has no service record ID yet.
                IProvider currentProvider = null;
                if (Controller.State.CurrentProvider != null)
                {
                    if (Controller.State.CurrentProvider.EnabledByAdmin)
                    {
                        // check None/Empty here because if we are here, it means the store has either been created or pre-existing and not updated
                        if (string.IsNullOrEmpty(Controller.State.CurrentProvider.ServiceRecordId))
                        {
                            Tracer.Receiver.Trace("Store is configured by Admin, but we have current provider");
                            currentProvider = Controller.State.CurrentProvider;
                        }
                    }
                }
                else if (Controller.State.Providers != null && Controller.State.Providers.Count > 0)
                {
                    // With no current provider, only the first provider is checked; if it does not
                    // qualify, nothing is refreshed.
                    if (Controller.State.Providers[0].EnabledByAdmin)
                    {
                        if (string.IsNullOrEmpty(Controller.State.Providers[0].ServiceRecordId))
                        {
                            // The event is created here so that it exists for onFin2 to signal
                            // after the provider has been selected; an existing event is reused.
                            if (Program.waitForSRfromReceiver == null)
                            {
                                Program.waitForSRfromReceiver = new ManualResetEvent(false);
                            }
                            Tracer.Receiver.Trace("Store is configured by Admin, but we don't have current provider, pick first from provider list");
                            currentProvider = Controller.State.Providers[0];
                        }
                    }
                }
                if (currentProvider != null)
                {
                    Action onFin2 = () =>
                    {
                        Tracer.Receiver.Trace("Provider config by Admin {0}", currentProvider.ID);
                        // MS has been configured to only have 1 store so just set that to be the current provider
                        // as it has the most chance of being useful.
                        Controller.ChangeProvider(currentProvider);
                        if (Program.waitForSRfromReceiver != null)
                        {
                            Tracer.Receiver.Trace("ByAdmin, UpdateStoresAndRefresh: Current provider is set, setting  waitForSRfromReceiver event");
                            Program.waitForSRfromReceiver.Set();
                            Program.waitForSRfromReceiver.Close();
                            Program.waitForSRfromReceiver = null;
                        }
                    };
                    // Only the chosen provider is refreshed, not the whole list.
                    IList<IProvider> providersToRefresh = new List<IProvider>();
                    providersToRefresh.Add(currentProvider);
                    Controller.RefreshSomeProviders(RefreshMode.RefreshAll, CredUIMode.Silent, onFin2, providersToRefresh, UserIntent.Automatic);
                }
            }
            // The return value reflects only UpdateStores' changes, not whether the else branch
            // refreshed anything.
            return changedStoreIDs.Count > 0;
        }

        /// <summary>
        /// Updates the stores, creating them if necessary
        /// </summary>
        internal static IList<string> UpdateStores(IEnumerable<ConfigUiStore> stores, bool adminUpdate, bool silentOnErrors, bool incInvalid, bool uiUpdate)
        {
            using (Tracer.Receiver.Block("UpdateStoresHelper adminUpdate={0}", adminUpdate))
            {
                // changedStores collects the IDs of providers that were updated, added or deleted,
                // with each ID added at most once through the Contains checks.
                IList<string> changedStores = FixStoreNameClashes(stores, adminUpdate, uiUpdate);
                IList<IProvider> providers = ResourceUtils.GetProviders(Controller.State, true, incInvalid);
                // keepProvider[i] marks providers[i] as claimed by some store; any left false
                // after the loop are deleted.
                bool[] keepProvider = new bool[providers.Count];

                foreach (ConfigUiStore uiStore in stores)
                {
                    bool found = false;
                    bool changeProvider = false;
                    IProvider provider = null;
                    Tracer.Receiver.Trace("Process config for: {0} {1} {2}", uiStore.Id, uiStore.ConfigUrl, uiStore.ServiceRecordID);
                    for (int pIdx = 0; pIdx < providers.Count; pIdx++)
                    {
                        // Skipping providers that are already kept means two stores with the same
                        // Id cannot both claim one provider, so the second one is added as new.
                        if ((pIdx >= keepProvider.Length) || (!keepProvider[pIdx]))
                        {
                            provider = providers[pIdx];
                            if (provider.ID == uiStore.Id)
                            {
                                Tracer.Receiver.Trace("Found match for {0}", provider.ID);
                                // A URL change counts as a different provider only when this
                                // provider's factory rejects the new URL's format; the old
                                // provider then stays unkept and is deleted later, and a new one
                                // is created.
                                if (!string.Equals(provider.ConfigURL, uiStore.ConfigUrl, StringComparison.OrdinalIgnoreCase) &&
                                    !provider.Factory.ValidateURLFormat(uiStore.ConfigUrl))
                                {
                                    changeProvider = true;
                                    Tracer.Receiver.Trace("Will update by creation as URL is changed to different provider");
                                    break;
                                }
                                keepProvider[pIdx] = true;
                                found = true;

                                // If url changed to another store, flush credentials but do not delete the provider from client state,
                                // this is to avoid changes to user state around favorites/subscriptions                                
                                if (!String.Equals(provider.ConfigURL, uiStore.ConfigUrl, StringComparison.OrdinalIgnoreCase))
                                {
                                    try
                                    {
                                        // A failure to flush credentials is logged and the update
                                        // continues.
                                        provider.FlushCredentials(false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Tracer.Receiver.Error(ex, "An error occured while flushing credentials");
                                    }
                                }

                                // Fields are written only when a compared field differs, so an
                                // unchanged store adds no ID and no event log entry;
                                // ConfiguredByAdministator is not among the compared fields.
                                if (!(String.Equals(provider.ConfigURL, uiStore.ConfigUrl, StringComparison.OrdinalIgnoreCase)
                                    && (provider.FriendlyName == uiStore.StoreName)
                                    && (provider.EnabledByAdmin == uiStore.EnabledByAdmin)
                                    && (provider.EnabledUserOverride == uiStore.EnabledUserOverride)
                                    && (provider.Description == uiStore.Description)
                                    && (provider.IsSubProviderOf == uiStore.IsSubStoreOf)
                                    && (provider.ServiceRecordId == uiStore.ServiceRecordID)))
                                {
                                    Tracer.Receiver.Trace("UpdateStores:Some changes provider.FriendlyName: {0} uiStore.StoreName: {1}\\n \r\n" +
                                                            "                                                            provider.EnabledByAdmin: {2} uiStore.EnabledByAdmin: {3} \\n\r\n" +
                                                            "                                                            provider.EnabledUserOverride: {4} uiStore.EnabledUserOverride: {5} \\n\r\n" +
                                                            "                                                            provider.Description: {6} uiStore.Description: {7} \\n\r\n" +
                                                            "                                                            provider.IsSubProviderOf: {8} uiStore.IsSubStoreOf: {9} \\n\r\n" +
                                                            "                                                            provider.ServiceRecordId: {10} uiStore.ServiceRecordID: {11} \\n\r\n" +
                                                            "                                                            provider.ConfigURL: {12} uiStore.ConfigUrl: {13}\\n",
                                                            provider.FriendlyName, uiStore.StoreName,
                                                            provider.EnabledByAdmin, uiStore.EnabledByAdmin,
                                                            provider.EnabledUserOverride, uiStore.EnabledUserOverride,
                                                            provider.Description, uiStore.Description,
                                                            provider.IsSubProviderOf, uiStore.IsSubStoreOf,
                                                            provider.ServiceRecordId, uiStore.ServiceRecordID,
                                                            provider.ConfigURL, uiStore.ConfigUrl);
                                    // Update properties while validating provider URL
                                    provider.FriendlyName = uiStore.StoreName;
                                    // At this point the URL either matches ignoring case or has
                                    // passed ValidateURLFormat on this provider's factory.
                                    provider.ConfigURL = uiStore.ConfigUrl;
                                    provider.EnabledUserOverride = uiStore.EnabledUserOverride;
                                    provider.EnabledByAdmin = uiStore.EnabledByAdmin;
                                    provider.Description = uiStore.Description;
                                    provider.ConfiguredByAdministator = uiStore.SourceProvider.ConfiguredByAdministator;
                                    provider.IsSubProviderOf = uiStore.IsSubStoreOf;
                                    provider.ServiceRecordId = uiStore.ServiceRecordID;                                    

                                    if (!changedStores.Contains(provider.ID))
                                    {
                                        changedStores.Add(provider.ID);
                                    }

                                    if (adminUpdate)
                                    {

                                        // Non-admin updates are recorded only by the trace above.
                                        Log.Write(EventLogEntryType.Information, CommonResource.LogMsgMSUpdateStoreAltered,
                                            provider.FriendlyName, provider.ID, provider.ConfigURL.ToString(),
                                            provider.EnabledByAdmin, provider.Description);
                                    }
                                }
                                // The search stops at the first Id match, whether or not anything
                                // changed.
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        IProvider p;
                        // A replacement keeps the old provider's ConfiguredByAdministator value,
                        // while a plain new store gets adminUpdate as text, that is 'True' or
                        // 'False'.
                        if (changeProvider)
                        {
                            Tracer.Receiver.Trace("Found match, but need to add new store to replace existing store");
                            // Add new store replaces other store
                            p = Controller.AddNewProvider(uiStore.StoreName,
                                                              uiStore.ConfigUrl,
                                                              uiStore.EnabledUserOverride,
                                                              uiStore.EnabledByAdmin,
                                                              provider.ConfiguredByAdministator,
                                                              uiStore.Description,
                                                              uiStore.ServiceRecordID,
                                                              uiStore.IsCloudAccount,
                                                              uiStore.isCustomPortal,
                                                              false,
                                                              "");
                        }
                        else
                        {
                            Tracer.Receiver.Trace("Did not find match, Add new store");
                            // Add new store                            
                            p = Controller.AddNewProvider(uiStore.StoreName,
                                                              uiStore.ConfigUrl,
                                                              uiStore.EnabledUserOverride,
                                                              uiStore.EnabledByAdmin,
                                                              adminUpdate.ToString(), //configuredByLsiGPO
                                                              uiStore.Description,
                                                              uiStore.ServiceRecordID,
                                                              uiStore.IsCloudAccount,
                                                              uiStore.isCustomPortal,
                                                              false,
                                                              "");
                        }
                        // A null result is treated as an invalid store configuration.
                        if (p != null)
                        {
                            // IsSubProviderOf is set after creation because the AddNewProvider
                            // call takes no such argument.
                            p.IsSubProviderOf = uiStore.IsSubStoreOf;

                            if (!changedStores.Contains(p.ID))
                            {
                                changedStores.Add(p.ID);
                            }

                            if (adminUpdate)
                            {
                                // Log the action to Windows Event Viewer
                                Log.Write(EventLogEntryType.Information, CommonResource.LogMsgMSUpdateStoreAdded, p.FriendlyName,
                                    p.ID, p.ConfigURL.ToString(), p.EnabledByAdmin, p.Description);
                            }
                        }
                        else
                        {
                            // Invalid URL
                            Tracer.Receiver.Error(AMResource.InvalidStoreConfiguration, uiStore.StoreName);
                            // Admin or silent updates only log a warning; otherwise the user is
                            // shown a message box.
                            if (adminUpdate || silentOnErrors)
                            {
                                Log.Write(EventLogEntryType.Warning, CommonResource.LogMsgMSInvalidStoreConfig, uiStore.StoreName, uiStore.ConfigUrl,
                        uiStore.EnabledByAdmin, uiStore.Description);
                            }

                            else
                            {                                
                                CustomMessageBox.MessageBoxProvider.Show(String.Format(AMResource.InvalidStoreConfiguration, uiStore.StoreName), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                    }
                }

                // Delete providers that were deleted
                for (int i = keepProvider.Length - 1; i >= 0; i--)
                {
                    // The loop walks backwards, deleting each provider no store claimed and
                    // recording its ID; for example, with three providers where only index 1 was
                    // kept, index 2 is deleted and then index 0.
                    if (!keepProvider[i])
                    {
                        if (!changedStores.Contains(providers[i].ID))
                        {
                            changedStores.Add(providers[i].ID);
                        }
                        Tracer.Receiver.Trace("Delete provider {0} url={1}", i, providers[i].ConfigURL);
                        Controller.DeleteProvider(providers[i],null);
                        if (adminUpdate)
                        {
                            Log.Write(EventLogEntryType.Information, CommonResource.LogMsgMSUpdateStoreDeleted, providers[i].FriendlyName,
                                providers[i].ID, providers[i].ConfigURL.ToString(), providers[i].EnabledByAdmin, providers[i].Description);
                        }
                    }
                }
                return changedStores;
            }
        }
               

        // Name clash resolution is not performed; no store IDs are reported as changed.
        private static IList<string> FixStoreNameClashes(IEnumerable<ConfigUiStore> stores, bool adminUpdate, bool uiUpdate)
        {
               return new List<string>();
        }       
    }
}
