/*
 * Reconciles the stores announced in a service-record XML document with the providers the
 * controller already holds, and then refreshes and selects a provider. ProcessConfigUpdate sends
 * service-record XML to ProcessServiceRecord and any other configuration to the
 * merchandising-server handler. ProcessServiceRecord first waits for DeleteMarkedGPOStores to
 * remove the stores listed under a per-user registry key. Its continuation then parses the store
 * services and matches them to existing providers in four passes: by SRID, by URL, by full FTU URL
 * and by FTU host. Matched stores are patched through UpdateStore, unmatched old stores are
 * deleted and unmatched new ones go through AddStore. Any changed stores are passed to
 * RefreshNewStoresAndChangeCurrentProvider, which picks the provider to switch to with
 * SelectProviderToChange.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.WpfUi;
using Dazzle.AppMonitor.WpfUi.Windows.EditFarms;
using Dazzle.CustomMessageBox;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.DeliveryServicesClient;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using SentryCrashReportingHelper;
using Dazzle.AppMonitor.WpfUi.WpfUtils;

namespace Dazzle.AppMonitor.Helper
{
    /// <summary>
    /// Static helper, so the two stub fields below are shared by every caller in the process.
    /// </summary>
    public static class StoreConfig
    {
        /// <summary>
        /// Supplies the app-config-service site list and the active-app-config check used during
        /// reconciliation and provider selection; SetConfigUtilsStub swaps it for every later call.
        /// </summary>
        private static IConfigUtilsStub _configUtilsStub = new ConfigUtilsStub();
        /// <summary>
        /// Performs the actual provider creation inside AddStore; SetControllerStub swaps it for
        /// every later call.
        /// </summary>
        private static IControllerStub _controllerStub = new ControllerStub();

        /// <summary>
        /// Replaces the shared config-utils stub; it takes effect for all later calls, including a
        /// ProcessServiceRecord continuation that has not yet reached the point where it reads the
        /// stub.
        /// </summary>
        public static void SetConfigUtilsStub(IConfigUtilsStub configUtilsStub)
        {
            _configUtilsStub = configUtilsStub;
        }

        /// <summary>
        /// Replaces the shared controller stub that AddStore uses to create providers.
        /// </summary>
        public static void SetControllerStub(IControllerStub controllerStub)
        {
            _controllerStub = controllerStub;
        }

        /// <summary>
        /// Entry point for an incoming configuration string; postUpdate is handed only to the
        /// service-record path, and is not run for a merchandising-server update.
        /// </summary>
        internal static void ProcessConfigUpdate(string configStr, Action postUpdate)
        {
            using (Tracer.Receiver.Block("ProcessConfigUpdate: {0}", configStr))
            {
                // IsServiceRecord returns false on unparsable XML, so malformed input always falls
                // to the merchandising-server branch.
                if (IsServiceRecord(configStr))
                {
                    // Returns as soon as the reconciliation task is scheduled; the actual work and
                    // postUpdate run later, in a continuation.
                    ProcessServiceRecord(configStr, postUpdate);
                }
                else
                {
                    // Anything that is not a service record is treated as a merchandising-server
                    // configuration, with the flag passed as true.
                    MerchServerConfig.ProcessMerchandisingServerConfigUpdate(configStr, true);
                }
            }
        }

        /// <summary>
        /// verify if config update is from service record
        /// </summary>
        /// <param name="configString"></param>
        /// <returns></returns>
        internal static bool IsServiceRecord(string configString)
        {
            // Stays false unless parsing succeeds and a Services element is found, so empty or
            // malformed input yields false.
            bool returnValue = false;
            try
            {
                // Setting XmlResolver to null stops the document from loading external entities or
                // DTDs while it is parsed.
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(configString);

                var xmlns = new XmlNamespaceManager(doc.NameTable);
                // The "sr" prefix must be bound to the service-record namespace, or the XPath
                // below would not match namespaced elements.
                xmlns.AddNamespace(@"sr", @"http://www.obrotro.com/ServiceRecord");
                var servicesNode = doc.SelectNodes(@"//sr:Services", xmlns);
                // A Services element anywhere in the document, at any depth, is enough for the
                // string to count as a service record.
                if (servicesNode != null && servicesNode.Count > 0)
                {
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                // Parse errors are only logged, so the caller gets false rather than an exception.
                Tracer.Receiver.Error(ex, "An error occured while checking config for a Service Record");
            }
            return returnValue;
        }

        /// <summary>
        /// Finds the first app-config-service entry whose value string contains the store's
        /// identifying URL or host. Cloud accounts match on ConfigUrl, and on-prem stores match on
        /// the FTU URL or default logon point read from the registry under the store's SRID. When
        /// nothing matches, the default pair with a null key and value is returned; the caller
        /// checks for this.
        /// </summary>
        public static KeyValuePair<string, string> GetAppConfigStoreWithSameUrl(Dictionary<string, string> appConfigStores, ConfigUiStore srStore)
        {
            // Default pair means "no match"; it is returned unchanged when no branch finds an
            // entry.
            KeyValuePair<string, string> foundAcStore = new KeyValuePair<string, string>();

            if (srStore.IsCloudAccount)
            {
                // Plain substring test: an entry whose value holds the ConfigUrl anywhere, for
                // example with extra text after a ';', still matches.
                foundAcStore = appConfigStores.FirstOrDefault(s => s.Value.Contains(srStore.ConfigUrl));
            }
            else // On-prem logon point will be compared with the host-name, from FTUURL or Default Logon Point
            {
                try
                {
                    // The FTU URL takes precedence; the default logon point is tried only when no
                    // FTU URL is stored for this SRID.
                    string ftuUrl = ConfigUtils.GetFtuUrlBySrIdFromRegistry(srStore.ServiceRecordID);
                    if (!string.IsNullOrWhiteSpace(ftuUrl))
                    {
                        Tracer.Receiver.Trace("Filtering app config store by ftuUrl = {0}", ftuUrl);
                        foundAcStore = appConfigStores.FirstOrDefault(s => s.Value.Contains(ftuUrl));
                    }
                    else
                    {
                        // Fallback used only when the FTU URL is missing or whitespace; if this is
                        // empty too, no entry is matched.
                        string logonPoint = ConfigUtils.GetDefaultLogonPointBySrIdFromRegistry(srStore.ServiceRecordID);
                        if (!string.IsNullOrWhiteSpace(logonPoint))
                        {
                            Tracer.Receiver.Trace("Filtering app config store by logonPoint = {0}", logonPoint);
                            foundAcStore = appConfigStores.FirstOrDefault(s => s.Value.Contains(logonPoint));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Registry failures only leave the result at its default (no match); they are
                    // not rethrown.
                    Tracer.Misc.Error(ex, "Failed to get sites from registry");
                }
            }

            // A Key that is null or whitespace means "not found" to the caller in
            // ProcessServiceRecord.
            return foundAcStore;
        }

        /// <summary>
        /// Reconciles providers against the given service record on a continuation task, so the
        /// call returns before any store is added, updated or deleted. postUpdateAction runs only
        /// when the whole continuation completes without an exception. Any failure inside, such as
        /// a malformed URL or XML, ends processing at the outer catch and leaves later passes
        /// undone.
        /// </summary>
        public static void ProcessServiceRecord(string serviceRecordStr, Action postUpdateAction)
        {
            using (Tracer.Receiver.Block("ProcessServiceRecord Block Started"))
            {
                // DeleteMarkedGPOStores fills this list with the URLs of stores it deleted, and
                // the continuation later drops those URLs from the incoming service-record stores.
                List<string> GPOStoresMarkedBySSP = new List<string>();
                // The continuation runs whether the deletion task succeeded or faulted; a fault is
                // only logged, and reconciliation proceeds with whatever URLs were collected
                // before it.
                DeleteMarkedGPOStores(GPOStoresMarkedBySSP).ContinueWith(task =>
                {
                    // Only the inner exception's message and stack are logged, and a
                    // crash-reporting breadcrumb is added carrying the task status.
                    if (task.IsFaulted)
                    {
                        Tracer.Misc.Error(String.Format("DeleteMarkedGPOStores task completion failed with TaskStatus: {0}, Exception Msg: {1}, Stack: {2}",
                            task.Status,
                            task.Exception?.InnerException?.Message,
                            task.Exception?.InnerException?.StackTrace));
                        SentryCrashReporting.AddBreadCrumb(string.Format("DeleteMarkedGPOStores task completion failed with TaskStatus: {0}", task.Status));
                    }
                    // Everything from XML parsing to the final refresh is in this one try, so a
                    // throw at any step skips all later steps and postUpdateAction.
                    try
                    {
                        var currentAccount = Config.CurrentAccount;
                        List<ConfigUiStore> srStores = new List<ConfigUiStore>();
                        var doc = new XmlDocument { XmlResolver = null };
                        doc.LoadXml(serviceRecordStr);

                        var xmlns = new XmlNamespaceManager(doc.NameTable);
                        xmlns.AddNamespace(@"sr", @"http://www.obrotro.com/ServiceRecord");

                        string parent = null;
                        // Services of type "store" become ordinary stores; missing SRID, Name or
                        // Address children leave those fields as empty strings.
                        foreach (XmlElement srStore in doc.SelectNodes("//sr:Service[@type=\"store\"]", xmlns))
                        {
                            var srIDNode = srStore["SRID"];
                            var srNameNode = srStore["Name"];
                            var srStoreUrlNode = srStore["Address"];
                            var srIsCloudAccountNode = srStore["IsCloudAccount"];
                            var srID = "";
                            if (srIDNode != null)
                            {
                                srID = srIDNode.InnerText;
                            }

                            var srName = "";
                            if (srNameNode != null)
                            {
                                srName = srNameNode.InnerText;
                            }

                            var srStoreUrl = "";
                            if (srStoreUrlNode != null)
                            {
                                srStoreUrl = srStoreUrlNode.InnerText;
                            }

                            // Only the text "True", in any letter case, marks a cloud account; a
                            // missing or other value gives false.
                            var srIsCloudAccountStr = srIsCloudAccountNode != null ? srIsCloudAccountNode.InnerText : string.Empty;
                            Tracer.Receiver.Trace("iscloudaccountstr from configdoc : " + srIsCloudAccountStr);

                            var currentCulture = CultureInfo.CurrentCulture;
                            // The description is chosen by the two-letter language of the current
                            // culture. For example, en-US gives the path
                            // sr:Description[@lang="en"], and when no element for that language
                            // exists the description stays "".
                            var desriptionPath = string.Format("sr:Description[@lang=\"{0}\"]", currentCulture.TwoLetterISOLanguageName);

                            var description = "";
                            var localisedServiceDescriptions = srStore["LocalisedServiceDescriptions"];
                            if (localisedServiceDescriptions != null)
                            {
                                var n = localisedServiceDescriptions.SelectSingleNode(desriptionPath, xmlns);
                                if (n != null) description = n.InnerText;
                            }

                            // Every store from the service record is marked enabled by the
                            // administrator; parent is always null here, so IsSubStoreOf is null
                            // for all parsed stores.
                            var newConfigUiStore = new ConfigUiStore(srName)
                            {
                                ConfigUrl = srStoreUrl,
                                EnabledByAdmin = true,
                                Description = description,
                                ServiceRecordID = srID,
                                IsSubStoreOf = parent,
                                IsCloudAccount = srIsCloudAccountStr.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase)
                            };
                            srStores.Add(newConfigUiStore);
                        }

                        // Services of type "PNA" are parsed like store services, except that
                        // IsCloudAccount is not set from the XML.
                        foreach (XmlElement externalStore in doc.SelectNodes("//sr:Service[@type=\"PNA\"]", xmlns))
                        {
                            var srIDNode = externalStore["SRID"];
                            var srNameNode = externalStore["Name"];
                            var srStoreUrlNode = externalStore["Address"];
                            var srID = "";
                            if (srIDNode != null)
                            {
                                srID = srIDNode.InnerText;
                            }

                            var srName = "";
                            if (srNameNode != null)
                            {
                                srName = srNameNode.InnerText;
                            }

                            var srStoreUrl = "";
                            if (srStoreUrlNode != null)
                            {
                                srStoreUrl = srStoreUrlNode.InnerText;
                            }
                            var currentCulture = CultureInfo.CurrentCulture;
                            var desriptionPath = string.Format("sr:Description[@lang=\"{0}\"]", currentCulture.TwoLetterISOLanguageName);

                            var description = "";
                            var localisedServiceDescriptions = externalStore["LocalisedServiceDescriptions"];
                            if (localisedServiceDescriptions != null)
                            {
                                var n = localisedServiceDescriptions.SelectSingleNode(desriptionPath, xmlns);
                                if (n != null) description = n.InnerText;
                            }

                            var newConfigUiStore = new ConfigUiStore(srName)
                            {
                                ConfigUrl = srStoreUrl,
                                EnabledByAdmin = true,
                                Description = description,
                                ServiceRecordID = srID,
                                IsSubStoreOf = parent
                            };
                            srStores.Add(newConfigUiStore);
                        }

                        // Custom portal services are kept only when they pass the SRID and
                        // absolute-URL check below; the others are silently skipped.
                        foreach (XmlElement customPortalStore in doc.SelectNodes("//sr:Service[@type=\"CustomPortalUrl\"]", xmlns))
                        {
                            var srIDNode = customPortalStore["SRID"];
                            var srNameNode = customPortalStore["Name"];
                            var srStoreUrlNode = customPortalStore["Address"];

                            // Custom portal services are taken only when they carry an SRID
                            // element and an absolute Address.
                            if (srIDNode != null && Uri.TryCreate(srStoreUrlNode?.InnerText, UriKind.Absolute, out _))
                            {
                                var srID = "";
                                if (srIDNode != null)
                                {
                                    srID = srIDNode.InnerText;
                                }

                                var srName = "";
                                if (srNameNode != null)
                                {
                                    srName = srNameNode.InnerText;
                                }

                                var srStoreUrl = "";
                                if (srStoreUrlNode != null)
                                {
                                    srStoreUrl = srStoreUrlNode.InnerText;
                                }

                                var newConfigUiStore = new ConfigUiStore(srName)
                                {
                                    isCustomPortal = true,
                                    ConfigUrl = srStoreUrl,
                                    EnabledByAdmin = true,
                                    Description = "",
                                    ServiceRecordID = srID,
                                    IsCloudAccount = false,
                                    StoreName = (new Uri(srStoreUrl)).Host
                                };
                                srStores.Add(newConfigUiStore);
                            }
                        }

                         // DeleteMarkedGPOStores opens or creates this key before this point, so
                         // its deletion here ends the marked-store list once it has been handled;
                         // a failure is only traced.
                         try
                        {
                            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Dazzle\\GPOStoresMarkedBySSP");
                            Tracer.Misc.Trace("Deleting the registry key : {0} after handling deleted GPO stores",  @"Software\Obrotro\Dazzle\\GPOStoresMarkedBySSP");
                        }
                        catch (Exception ex)
                        {
                            Tracer.Misc.Trace("Exception occured while deleting the registry key : " + @"Software\Obrotro\Dazzle\\GPOStoresMarkedBySSP : " + ex.ToString());
                        }

                        // Update Store Name and Description for Legacy AG stores deployed via GPO
                        foreach (var srStore in srStores)
                        {
                            // Only the first parsed store whose name equals the configured AG
                            // store name gets its name and description from the machine policy
                            // Sites key, and only if that key exists.
                            if (String.Equals(Config.AGStoreName, srStore.StoreName, StringComparison.OrdinalIgnoreCase))
                            {
                                using (var receiverRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Obrotro\Receiver\Sites"))
                                {
                                    if (receiverRegistryKey != null)
                                    {
                                        // The value is expected as four ';'-separated fields. For
                                        // example, "a;b;c;d" sets the store name to "a" and the
                                        // description to "d", and any other field count leaves the
                                        // store unchanged.
                                        string storeValue = (string)receiverRegistryKey.GetValue("store1", "");
                                        char[] delimiterChar = new char[] { ';' };
                                        string[] storeValueSplitted = storeValue.Split(delimiterChar);
                                        if (storeValueSplitted.Count() == 4)
                                        {
                                            srStore.StoreName = storeValueSplitted[0];
                                            srStore.Description = storeValueSplitted[3];
                                        }
                                        receiverRegistryKey.Close();
                                        // The break is reached only when the key exists, so a
                                        // missing key lets the loop go on and check later stores
                                        // with the same name.
                                        break;
                                    }
                                }
                            }
                        }
                        //Update the Store Name and Description for CLI AG stores deployed via CWACLI/SSPCLI
                        foreach (var srStore in srStores)
                        {
                            // Same rule as the loop above, for stores deployed by command line:
                            // name and description come from the store0 value under the machine
                            // Sites key.
                            if (String.Equals(Config.AGStoreNameCLI, srStore.StoreName, StringComparison.OrdinalIgnoreCase))
                            {
                                using (var receiverRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\Dazzle\Sites"))
                                {
                                    if (receiverRegistryKey != null)
                                    {
                                        string storeValue = (string)receiverRegistryKey.GetValue("store0", "");
                                        char[] delimiterChar = new char[] { ';' };
                                        string[] storeValueSplitted = storeValue.Split(delimiterChar);
                                        if (storeValueSplitted.Count() == 4)
                                        {
                                            srStore.StoreName = storeValueSplitted[0];
                                            srStore.Description = storeValueSplitted[3];
                                        }
                                        receiverRegistryKey.Close();
                                        break;
                                    }
                                }
                            }
                        }

                        // Working copy of the current providers; each reconciliation pass removes
                        // the ones it matches, so whatever remains at the end had no counterpart
                        // in the service record.
                        var preExistingStores = new List<IProvider>(ResourceUtils.GetProviders(Controller.State, true, true));
                        var allStoresAfterUpdate = new List<IProvider>();
                        Tracer.Receiver.Trace("Processing service records(s) {0} SR stores. {1} current stores. Look for matches", srStores.Count, preExistingStores.Count);
                        // Collects providers whose settings changed or were newly added; only
                        // these are refreshed at the end.
                        var storesToRefresh = new List<IProvider>();

                        //So we have no store list from SR or an existing one. Lets go through an reconcile.
                        //All incoming URL's that do not have support match.
                        //Process exact matches first for ease
                        for (var i = 0; i < srStores.Count; i++)
                        {
                            // Each pass removes the matched entry from srStores and steps i back
                            // by one, so the element that shifts into slot i is not skipped.
                            var suppliedSRStore = srStores[i];
                            if (!string.IsNullOrEmpty(suppliedSRStore.ServiceRecordID))
                                //Find match by service record ID first.
                            {
                                var matchbySRID = preExistingStores.FirstOrDefault(store => store.ServiceRecordId == suppliedSRStore.ServiceRecordID);
                                if (matchbySRID != null)
                                {
                                    Tracer.Receiver.Trace("Found a match by SR for {0}", matchbySRID.ServiceRecordId);
                                    // An enable/disable choice the user already made on the
                                    // existing provider is carried over unless the incoming store
                                    // sets its own, so UpdateStore does not see it as a change.
                                    if (!suppliedSRStore.EnabledUserOverride.HasValue)
                                    {
                                        suppliedSRStore.EnabledUserOverride = matchbySRID.EnabledUserOverride;
                                    }
                                    // Moving the match out of preExistingStores keeps it from
                                    // being matched again by a later pass and keeps it out of the
                                    // deletion step.
                                    preExistingStores.Remove(matchbySRID);
                                    allStoresAfterUpdate.Add(matchbySRID);
                                    srStores.RemoveAt(i);
                                    i--;

                                    // UpdateStore returns null when nothing changed; otherwise it
                                    // returns the provider to refresh, which replaces the original
                                    // in allStoresAfterUpdate.
                                    var updatedStore = UpdateStore(suppliedSRStore, matchbySRID);
                                    if (updatedStore != null)
                                    {
                                        Tracer.Receiver.Trace(" store was updated, add to refresh list");
                                        allStoresAfterUpdate[allStoresAfterUpdate.IndexOf(matchbySRID)] = updatedStore;
                                        storesToRefresh.Add(updatedStore);
                                    }
                                }
                            }
                        }

                        //If old style SR with no SRIDs, then match by URL.
                        for (var i = 0; i < srStores.Count; i++)
                        {
                            // Second pass, for stores that had no SRID match, including stores
                            // with an empty SRID.
                            var suppliedSRStore = srStores[i];
                            var matchbyURL = preExistingStores.FirstOrDefault(store => Uri.Compare(new Uri(store.ConfigURL.TrimEnd('/')), new Uri(suppliedSRStore.ConfigUrl.TrimEnd('/')), UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.CurrentCultureIgnoreCase) == 0);
                            if (matchbyURL != null)
                            {
                                Tracer.Receiver.Trace("Found a match by URL for {0}", matchbyURL.ServiceRecordId);
                                if (!suppliedSRStore.EnabledUserOverride.HasValue)
                                {
                                    suppliedSRStore.EnabledUserOverride = matchbyURL.EnabledUserOverride;
                                }
                                preExistingStores.Remove(matchbyURL);
                                allStoresAfterUpdate.Add(matchbyURL);
                                srStores.RemoveAt(i);
                                i--;

                                var updatedStore = UpdateStore(suppliedSRStore, matchbyURL);
                                if (updatedStore != null)
                                {
                                    allStoresAfterUpdate[allStoresAfterUpdate.IndexOf(matchbyURL)] = updatedStore;
                                    storesToRefresh.Add(updatedStore);
                                }
                            }
                        }

                        //Process matches using FTU URL complete path which contains the port numbers
                        for (var i = 0; i < srStores.Count; i++)
                        {
                            // Third pass: compares each remaining provider URL with the full FTU
                            // URL stored in the registry for this store's lowercased SRID,
                            // including any port and path.
                            var suppliedSRStore = srStores[i];
                            // ServiceRecordID is never null here, since parsing defaults it to "".
                            var ftuURL = FetchFullPathFtuUrl(suppliedSRStore.ServiceRecordID.ToLower());

                            var matchbyFTUURL = preExistingStores.FirstOrDefault(store => !string.IsNullOrWhiteSpace(ftuURL) && Uri.Compare(new Uri(store.ConfigURL.TrimEnd('/')), new Uri(ftuURL.TrimEnd('/')), UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.CurrentCultureIgnoreCase) == 0);
                            if (matchbyFTUURL != null)
                            {
                                Tracer.Receiver.Trace("Found a match by complete FTU URL for {0}", matchbyFTUURL.ServiceRecordId);
                                if (!suppliedSRStore.EnabledUserOverride.HasValue)
                                {
                                    suppliedSRStore.EnabledUserOverride = matchbyFTUURL.EnabledUserOverride;
                                }

                                preExistingStores.Remove(matchbyFTUURL);
                                allStoresAfterUpdate.Add(matchbyFTUURL);
                                srStores.RemoveAt(i);
                                i--;

                                var updatedStore = UpdateStore(suppliedSRStore, matchbyFTUURL);
                                if (updatedStore != null)
                                {
                                    Tracer.Receiver.Trace(" store was updated by matching complete FTU URL, add to refresh list");
                                    allStoresAfterUpdate[allStoresAfterUpdate.IndexOf(matchbyFTUURL)] = updatedStore;
                                    storesToRefresh.Add(updatedStore);
                                }
                            }
                        }

                        //Extra support to match FTU with end points ending with /. or /Obrotro
                        for (var i = 0; i < srStores.Count; i++)
                        {
                            // Fourth pass: a provider matches when its URL is an AG URL and its
                            // lowercased form contains the host of the FTU URL.
                            var suppliedSRStore = srStores[i];
                            // FetchFtuUrl returns "FTUURLNOTFOUND" when no usable FTU URL exists;
                            // that value contains uppercase letters, so it can never occur in the
                            // lowercased ConfigURL, and such stores find no match here.
                            var ftuURL = FetchFtuUrl(suppliedSRStore.ServiceRecordID.ToLower());

                            // Because FetchFtuUrl never returns an empty string, the whitespace
                            // check only guards the case a null would reach it.
                            var matchbyHostnameOfFTUURL = preExistingStores.FirstOrDefault(store => (!string.IsNullOrWhiteSpace(ftuURL) && RegistryProviderConfig.IsAGUrl(store.ConfigURL) && store.ConfigURL.ToLower().Contains(ftuURL)));
                            if (matchbyHostnameOfFTUURL != null)
                            {
                                Tracer.Receiver.Trace("Found a match by FTUURL host name for {0}", matchbyHostnameOfFTUURL.ServiceRecordId);
                                if (!suppliedSRStore.EnabledUserOverride.HasValue)
                                {
                                    suppliedSRStore.EnabledUserOverride = matchbyHostnameOfFTUURL.EnabledUserOverride;
                                }

                                preExistingStores.Remove(matchbyHostnameOfFTUURL);
                                allStoresAfterUpdate.Add(matchbyHostnameOfFTUURL);
                                srStores.RemoveAt(i);
                                i--;

                                var updatedStore = UpdateStore(suppliedSRStore, matchbyHostnameOfFTUURL);
                                if (updatedStore != null)
                                {
                                    Tracer.Receiver.Trace("Store was updated by matching FTUURL host name, add to refresh list");
                                    allStoresAfterUpdate[allStoresAfterUpdate.IndexOf(matchbyHostnameOfFTUURL)] = updatedStore;
                                    storesToRefresh.Add(updatedStore);
                                }
                            }
                        }

                        // Stores deleted at startup from the marked registry list are not
                        // re-added, even though the service record still lists them; one incoming
                        // store is removed for each marked URL that matches.
                        foreach(string storeURL in GPOStoresMarkedBySSP)
                        {
                            var match = srStores.FirstOrDefault(store => Uri.Compare(new Uri(store.ConfigUrl), new Uri(storeURL), UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.CurrentCultureIgnoreCase) == 0);
                            if(match != null)
                            {
                                Tracer.Misc.Trace("Removing the store : " + match.ConfigUrl + " from SRStores as it was deleted from GPO before GALRIZO launch");
                                // Removes the first store whose URL matches the marked URL, using
                                // the same whole-URI comparison as the search above.
                                srStores.Remove(srStores.FirstOrDefault(store => Uri.Compare(new Uri(store.ConfigUrl), new Uri(storeURL), UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.CurrentCultureIgnoreCase) == 0));
                            }
                        }

                        //Ok so now all the remaining stores in store1 are ones that we want to delete, as none of their current URLs were matched.
                        if (preExistingStores.Count > 0)
                        {
                            // Among unmatched old providers, custom portals are kept and
                            // refreshed. Any provider whose configured-by value is not "false" is
                            // refreshed and taken off the deletion list, but is not added to
                            // allStoresAfterUpdate.
                            for (int i = 0; i < preExistingStores.Count; i++)
                            {
                                // Custom portal providers survive even without a counterpart in
                                // the service record.
                                if (preExistingStores[i] is CustomPortalProvider)
                                {
                                    storesToRefresh.Add(preExistingStores[i]);
                                    allStoresAfterUpdate.Add(preExistingStores[i]);
                                    preExistingStores.RemoveAt(i);
                                    i--;
                                }
                                else if (string.Equals(preExistingStores[i].ConfiguredByAdministator, "false",
                                    StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    // Anything configured by an administrator, under any value
                                    // other than "false", is kept rather than deleted.
                                    Tracer.Receiver.Trace("Store Config URL: {0} Configuredby: {1}", preExistingStores[i].ConfigURL, preExistingStores[i].ConfiguredByAdministator);
                                    storesToRefresh.Add(preExistingStores[i]);
                                    preExistingStores.RemoveAt(i);
                                    i--;
                                }
                            }
                        }

                        // What remains here are providers with configured-by "false" and no match;
                        // those whose configuration is pending are left alone, and the others are
                        // deleted.
                        for (int i = 0; i < preExistingStores.Count; i++)
                        {
                            if (!(preExistingStores[i] is CustomPortalProvider))
                            {
                                // A provider still in the Pending configuration state is never
                                // deleted by a service-record update.
                                if (preExistingStores[i].StoreConfigurationStatus != StoreConfigurationStatus.Pending)
                                {
                                    Tracer.Receiver.Trace("No match for previous store SRID={0} URL={1}. Delete it", preExistingStores[i].ServiceRecordId, preExistingStores[i].ConfigURL);
                                    DeleteStore(preExistingStores[i]);
                                }
                            }
                        }

                        //Ok now everything else needs to be added, stores_fromSR is the list to be added.
                        var serviceRecordConfigUrls = _configUtilsStub.GetSitesFromAppConfigSvc();
                        // The app-config-service site list is fetched once through the stub before
                        // the loop and reused for every new store.
                        for (int i = 0; i < srStores.Count; i++)
                        {
                            // An incoming store is skipped when its URL equals that of a provider
                            // still in preExistingStores, meaning the user-added ones just deleted
                            // or kept as pending. This stops a second provider with the same URL
                            // from being added.
                            var previouslyProcessedProvider = preExistingStores.FirstOrDefault(store => Uri.Compare(new Uri(store.ConfigURL), new Uri(srStores[i].ConfigUrl), UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.CurrentCultureIgnoreCase) == 0);
                            if (previouslyProcessedProvider != null)
                            {
                                Tracer.Receiver.Trace("Store from Receiver SRID={0} URL={1} has the same URL as another store (SRID={2}) Ignore this entry", srStores[i].ServiceRecordID, srStores[i].ConfigUrl, previouslyProcessedProvider.ServiceRecordId);
                                continue;
                            }

                            // With an empty app-config-service list, new stores keep the name and
                            // description from the service record.
                            if (serviceRecordConfigUrls.Count > 0)
                            {
                                var storeWithSameUrl = GetAppConfigStoreWithSameUrl(serviceRecordConfigUrls, srStores[i]);
                                // A match counts only when the pair is not the default and its key
                                // has text; the key then becomes the store name.
                                if (!storeWithSameUrl.Equals(new KeyValuePair<string, string>()) && !string.IsNullOrWhiteSpace(storeWithSameUrl.Key))
                                {
                                    srStores[i].StoreName = storeWithSameUrl.Key;
                                    // The description is taken from the app-config-service value
                                    // relative to its last ';', and the trace below records the
                                    // resulting name and description.
                                    srStores[i].Description = Utils.SubStringAfterLast(storeWithSameUrl.Value, ';');
                                    Tracer.Receiver.Trace("Getting store properties from app config service, store URL = {0}, name = {1}, description = {2}", srStores[i].ConfigUrl, srStores[i].StoreName, srStores[i].Description);
                                }
                            }

                            Tracer.Receiver.Trace("No match for new store SRID={0} URL={1} ISCloud : {2}. Add it", srStores[i].ServiceRecordID, srStores[i].ConfigUrl, srStores[i].IsCloudAccount);
                            // AddStore returns null after showing a warning; that store is left out.
                            var newProvider = AddStore(srStores[i]);
                            if (newProvider == null)
                            {
                                continue;
                            }
                            storesToRefresh.Add(newProvider);
                            allStoresAfterUpdate.Add(newProvider);

                            // A count of exactly 1 means this is the first provider in the updated
                            // set, so an account-change notification is sent once, not for each
                            // later addition.
                            if (allStoresAfterUpdate.Count == 1)
                            {
                                SSOController.SendAccountChangeNotification();
                                Tracer.Receiver.Trace("Account Change Notification is called from  ProcessServiceRecord. ");
                            }
                        }

                        // When no provider remains or was added, the current account and the
                        // current provider are cleared.
                        if (allStoresAfterUpdate.Count == 0)
                        {
                            Tracer.Misc.Trace("No account to refresh currently : allStoresAfterUpdate is empty. ");
                            Config.CurrentAccount = null;
                            Controller.ChangeProvider(null);
                        }

                        // Nothing is refreshed or selected, and no loading window is shown, when
                        // no store changed or was added.
                        if (storesToRefresh.Count > 0)
                        {
                            // Multi-store FTU behaviour needs both configuration-manager checks to
                            // be true; the same value drives the loading window and the provider
                            // selection.
                            bool allowMultiStoresFTU = ConfigUtils.IsGALRIZOConfigManagerAdsLdFeatureFlagEnabled() && ConfigUtils.IsGALRIZOConfigManagerGPOEnabled();
                            // The loading window is a WPF window, so it is shown through the
                            // dispatcher, while the refresh below runs from the continuation.
                            Controller.SafeWpfDispatcherInvoke(() =>
                            {
                                ShowFTULoadingWindowIfNeeded(storesToRefresh, allowMultiStoresFTU);
                            });

                            // Starts the refresh of the changed stores; the provider switch itself
                            // happens in the refresh's completion callback.
                            RefreshNewStoresAndChangeCurrentProvider(storesToRefresh, allowMultiStoresFTU);
                        }

                        // Runs only if no exception occurred above, after the refresh has been
                        // started but not necessarily finished.
                        postUpdateAction?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        // Any failure during reconciliation is logged and swallowed; providers
                        // already updated, added or deleted before the failure stay that way.
                        Tracer.Receiver.Error(ex, "Exception handling service records");
                    }
                });
            }
        }

        /// <summary>
        /// Extracts FTU url hostname from either https://FTUHostname/Obrotro/ObrotroWeb/config.xml
        /// or from a http url redirects like http://FTUHosntname/Obrotro
        /// </summary>
        /// <param name="serviceRecordId"> ftuurl="http://FTUHosntname/Obrotro" scheme="storefront" </param>
        /// <returns></returns>
        private static string FetchFtuUrl(string serviceRecordId)
        {
            string ftuUrl = ConfigUtils.GetFtuUrlBySrIdFromRegistry(serviceRecordId);
            try
            {
                // A null or non-absolute FTU URL makes the Uri constructor throw, and the catch
                // below turns that into the sentinel.
                Uri ftuUri = new Uri(ftuUrl);
                return ftuUri.Host;
            }
            catch (Exception)
            {
            }

            // A fixed sentinel rather than null or empty, so callers never get an empty host; it
            // can still reach case-insensitive comparisons elsewhere.
            return "FTUURLNOTFOUND";
        }
        /// <summary>
        /// Extracts exact FTU url from either https://FTUHostname/Obrotro/ObrotroWeb/config.xml
        /// or from a http url redirects like http://FTUHosntname/Obrotro
        /// </summary>
        /// <param name="serviceRecordId"> ftuurl="http://FTUHosntname/Obrotro" scheme="storefront" </param>
        /// <returns></returns>
        private static string FetchFullPathFtuUrl(string serviceRecordId)
        {
            // Returns the registry value as-is, possibly null, which the callers handle with
            // null-tolerant checks.
            string ftuUrl = ConfigUtils.GetFullPathFtuUrlBySrIdFromRegistry(serviceRecordId);
            return ftuUrl;
        }

        /// <summary>
        /// Narrows the changed stores to the controller's own provider instances, picks one to
        /// switch to and starts the refresh. The switch happens in a post-refresh callback, which
        /// also releases a waiter blocked until a service record has been handled.
        /// </summary>
        private static void RefreshNewStoresAndChangeCurrentProvider(List<IProvider> storesToRefresh, bool allowMultiStoresFTU)
        {
            // A copy of the list taken before narrowing, so the self-service fallback can still
            // see Initiated providers that are not in the controller state.
            var allProviders = storesToRefresh.ToList();
            // Replaces the passed objects with equal-ID instances from Controller.State.Providers;
            // stores not present in the state are dropped from the refresh.
            storesToRefresh = GetEquivalentStateProviders(storesToRefresh);
            // May return null; outside self-service mode a null provider is still passed on to
            // ChangeProvider after the refresh.
            var selectedProvider = SelectProviderToChange(allowMultiStoresFTU, storesToRefresh);
            // In self-service mode a null selection triggers a fallback, and if that also fails
            // the method returns without starting any refresh.
            if (Config.ConfigAccountFromSelfService && selectedProvider == null)
            {
                //In this case we were unable to find the appropriate provider that may be present in store1 registry so do a fallback .. pick the one in configInititiated state
                //so that the provider will be refreshed and will show up
                //which will allow to show the store when user tries launching the app.
                var providerThatMayBeInInit = allProviders.FirstOrDefault(q => q.Enabled && q.StoreConfigurationStatus == StoreConfigurationStatus.Initiated);
                // The fallback is used only when the Initiated provider does not carry the dummy
                // SRID and an equal-SRID provider exists in the narrowed list.
                if (providerThatMayBeInInit != null && !providerThatMayBeInInit.ServiceRecordId.Contains(Config.dummySRID) && storesToRefresh.Any(p => p.ServiceRecordId == providerThatMayBeInInit.ServiceRecordId))
                {
                    selectedProvider = storesToRefresh.FirstOrDefault(p => p.ServiceRecordId == providerThatMayBeInInit.ServiceRecordId);
                }
                if (selectedProvider == null) return;
            }

            Tracer.Misc.Trace("Selected provider " + selectedProvider?.ConfigURL);
            // Runs after the refresh: switches the current provider, then signals the waiter once
            // and closes it; setting it to null stops a second refresh from signalling it again.
            Action postRefreshAction = () =>
            {
                Tracer.Misc.Trace("PostRefresh selectedProvider " + selectedProvider?.ConfigURL);
                Controller.ChangeProvider(selectedProvider);
                if (Program.waitForSRfromReceiver != null)
                {
                    Tracer.Receiver.Trace("waitForSRfromReceiver event");
                    Program.waitForSRfromReceiver.Set();
                    Program.waitForSRfromReceiver.Close();
                    Program.waitForSRfromReceiver = null;
                }
            };

            // This branch only traces; the same condition picks the credential mode passed to the
            // refresh below.
            if (Program.AgIgnoreCmdLine && ((Config.SelfServiceFlags & 1) != 0))
            {
                Tracer.Receiver.Trace("Don't prompt credential for if we got periodicpoll or preLaunch, set to disallow");
            }

            // Credential prompts are disallowed when the command line is ignored and bit 0 of
            // SelfServiceFlags is set; otherwise the user may be prompted.
            Controller.RefreshSomeProviders(
                RefreshMode.IncludeNonNetscaler,
                (Program.AgIgnoreCmdLine && ((Config.SelfServiceFlags & 1) != 0)) ? CredUIMode.Disallow : CredUIMode.Prompt,
                postRefreshAction,
                storesToRefresh,
                UserIntent.Automatic);
        }

        //Manually Added state of Provider should not be considered if account
        //is added Via SR or Magic sign-in. This is needed basically to fetch the accounts added via SR in Ongoing launch scenarios
        //not via AccountChangeNotification.
        private static List<IProvider> GetEquivalentStateProviders(List<IProvider> storesToRefresh)
        {
            // Uses the case-insensitive ID comparison below, and keeps the order and instances of
            // Controller.State.Providers, not those of storesToRefresh.
            IEqualityComparer<IProvider> idComparer = new IDComparer();
            return Controller.State.Providers.Intersect(storesToRefresh, idComparer).ToList();
        }

        /// <summary>
        /// Treats two providers as equal when their IDs match ignoring case.
        /// </summary>
        public class IDComparer : IEqualityComparer<IProvider>
        {
            /// <summary>
            /// Throws if either provider or its ID is null, since ID.Equals is called on x
            /// directly.
            /// </summary>
            public bool Equals(IProvider x, IProvider y)
            {
                return x.ID.Equals(y.ID, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// A constant hash puts every provider in the same bucket, so Intersect decides by
            /// Equals alone, which keeps hashing consistent with the case-insensitive ID match.
            /// </summary>
            public int GetHashCode(IProvider obj)
            {
                return 0;
            }
        }

        /// <summary>
        /// Shows the loading window for the first-time-use flow. It never shows in self-service
        /// mode, when SSP launch is hidden, or while the app picker is open.
        /// </summary>
        private static void ShowFTULoadingWindowIfNeeded(List<IProvider> storesToRefresh, bool allowMultiStoresFTU)
        {
            // Any of these three conditions suppresses the window regardless of store counts.
            if (Config.ConfigAccountFromSelfService || Config.HideSSPLaunch || Controller.State.IsAppPickerOpen)
                return;
            // && binds tighter than ||, so this holds in two cases. The first is one changed store
            // and exactly one provider whose configured-by value is none of ADM, CLI, SSPCLI or
            // GPFX. The second is multi-store FTU allowed with two or more changed stores, for
            // example 3 with the flag on.
            if (storesToRefresh.Count == 1 && Controller.State.Providers.Count == 1 &&
                    !Controller.State.Providers[0].ConfiguredByAdministator.Equals("ADM", StringComparison.OrdinalIgnoreCase) &&
                    !Controller.State.Providers[0].ConfiguredByAdministator.Equals("CLI", StringComparison.OrdinalIgnoreCase) &&
                    !Controller.State.Providers[0].ConfiguredByAdministator.Equals("SSPCLI", StringComparison.OrdinalIgnoreCase) &&
                    !Controller.State.Providers[0].ConfiguredByAdministator.Equals("GPFX", StringComparison.OrdinalIgnoreCase) ||
                    (allowMultiStoresFTU && storesToRefresh.Count > 1))
            {
                ShowFTULoadingWindow();
            }
        }

        /// <summary>
        /// Deletes, one at a time, each store named under the per-user marked-stores key, and
        /// records each store's URL in the passed list. ProcessServiceRecord later uses that list
        /// to drop those stores from the service record.
        /// </summary>
        private static async Task DeleteMarkedGPOStores(List<string> GPOStoresMarkedBySSP)
        {
            // CreateSubKey opens the key or creates it when missing, so an empty key simply yields
            // no deletions.
            using (var del_key = Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\Dazzle\\GPOStoresMarkedBySSP", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (del_key != null)
                {
                    // Each value name is a store name, and its data is that store's URL.
                    var storenames = del_key.GetValueNames();
                    using (var HKCUDazzleSite_regkey = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Sites", true))
                    {
                        foreach (var storename in storenames)
                        {
                            // A fresh completion source for each store; the deletion logic
                            // completes it, and the await below waits on it before the next store
                            // is handled.
                            Controller.deleteProviderTaskCompletionSource = new TaskCompletionSource<bool>();
                            var storeUrlToDelete = del_key.GetValue(storename);
                            Tracer.Receiver.Trace("Deleting the provider for store : " + storename + " : " + storeUrlToDelete?.ToString() + " as marked in registry");
                            GPOStoresMarkedBySSP.Add(storeUrlToDelete.ToString());
                            // Deletion runs on the WPF dispatcher while this method waits
                            // asynchronously, so deletions happen strictly in sequence.
                            Controller.SafeWpfDispatcherInvoke(() =>
                            {
                                DBController.DeleteProvider(storename, true);
                            });
                            // If the completion source is never completed, this await never
                            // finishes and the service-record continuation never runs.
                            await Controller.deleteProviderTaskCompletionSource.Task;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the provider to switch to after a refresh. With multi-store FTU it prefers an
        /// active app-config store. In self-service mode it follows Initiated, all-pending,
        /// admin-template and user-added rules in that order. Otherwise it picks the single
        /// provider if there is exactly one and it is enabled, and null in every other case.
        /// </summary>
        private static IProvider SelectProviderToChange(bool allowMultiStoresFTU, List<IProvider> providers)
        {
            // When no provider is an active app-config store, selection falls through to the rules
            // below, not to the first provider.
            if (allowMultiStoresFTU)
            {
                foreach (var provider in providers)
                {
                    try
                    {
                        Tracer.Receiver.Trace("provider.ConfigURL: " + provider.ConfigURL);
                        Uri uri = new Uri(provider.ConfigURL);
                        var appConfigFqdn = string.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);

                        if (_configUtilsStub.IsActiveAppConfigStore(appConfigFqdn))
                        {
                            Tracer.Receiver.Trace("Found an app config stores, url: " + provider.ConfigURL +" switch to it now");
                            return provider;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Receiver.Error(ex, "Exception handling IsActiveAppConfigStore");
                    }
                }

                Tracer.Receiver.Trace("No app config stores are found, switch to the first store");
            }
            // Self-service mode always returns from this block, possibly with null.
            if (Config.ConfigAccountFromSelfService)
            {
                Tracer.Misc.Trace("New FTU Flag Enabled check for configInit Providers");
                // An enabled provider still in the Initiated configuration state wins first.
                var selectedProvider = providers.FirstOrDefault(q => q.Enabled && q.StoreConfigurationStatus == StoreConfigurationStatus.Initiated);
                if (selectedProvider == null)
                {
                    Tracer.Misc.Trace("No store with configInitiated found");
                    // When no provider in the controller state is past Pending, the first enabled
                    // candidate is taken.
                    if (Controller.State.Providers.Where(p => p.StoreConfigurationStatus != StoreConfigurationStatus.Pending).Count() == 0)
                    {
                        selectedProvider = providers.FirstOrDefault(q => q.Enabled);
                        Tracer.Receiver.Trace("all stores have config pending, picking the first store : " + selectedProvider?.ConfigURL);
                    }
                    else if (Config.NewAdminTemplateFoundAtStartup)
                    {
                        // After a new admin template at startup, the first enabled store whose
                        // configured-by value is neither "false" nor "SSPCLI" is taken as the
                        // admin store.
                        selectedProvider = providers.FirstOrDefault(q => q.Enabled && (string.Equals(q.ConfiguredByAdministator, "false", StringComparison.OrdinalIgnoreCase) == false && string.Equals(q.ConfiguredByAdministator, "SSPCLI", StringComparison.OrdinalIgnoreCase) == false));
                        Tracer.Receiver.Trace("new admintemplate found at startup, so picking admin store : " + selectedProvider?.ConfigURL);
                    }
                    else
                    {
                        // Otherwise the first enabled store with configured-by "false" or "SSPCLI"
                        // is preferred as user-added.
                        selectedProvider = providers.FirstOrDefault(q => q.Enabled && (string.Equals(q.ConfiguredByAdministator, "false", StringComparison.OrdinalIgnoreCase) ||string.Equals(q.ConfiguredByAdministator, "SSPCLI", StringComparison.OrdinalIgnoreCase)));
                        Tracer.Receiver.Trace("no new template found at startup, picking user added store: " + selectedProvider?.ConfigURL);
                    }
                }

                // The startup admin-template flag is reset after its first use here, so only the
                // first selection after startup favours admin stores.
                if(Config.NewAdminTemplateFoundAtStartup)
                {
                    Config.NewAdminTemplateFoundAtStartup = false;
                }
                return selectedProvider;
            }
            // Outside self-service mode, a single enabled provider is the only case that yields a
            // selection when multi-store FTU finds nothing.
            if (providers.Count == 1 && providers[0].Enabled)
            {
                return providers[0];
            }

            return null;
        }

        /// <summary>
        /// Public wrapper that always takes the multi-store FTU path first.
        /// </summary>
        public static IProvider SelectProviderToChange_Exposed(List<IProvider> providers)
        {
            return SelectProviderToChange(true, providers);
        }

        /// <summary>
        /// Reuses the shared loading window if it has not yet been shown, creates it if absent, and
        /// does nothing if it already exists in another load state.
        /// </summary>
        private static void ShowFTULoadingWindow()
        {
            // Only an existing window in the Unshown state is shown again; one already marked
            // Shown is left untouched.
            if (WpfAppPicker.LoadIntermediateWindow != null && WpfAppPicker.LoadIntermediateWindow.LoadState == LoadUIState.Unshown)
            {
                ResizeAndShowLoadWindow();
            }
            else if (WpfAppPicker.LoadIntermediateWindow == null)
            {
                WpfAppPicker.LoadIntermediateWindow = new LoadingWindow();
                ResizeAndShowLoadWindow();
            }
        }

        /// <summary>
        /// Fits the loading window to the screen, shows and activates it, then records it as Shown
        /// so later calls of ShowFTULoadingWindow skip it.
        /// </summary>
        private static void ResizeAndShowLoadWindow()
        {
            WPFWindowsUtilHelper.ResizeToFitOnScreen(WpfAppPicker.LoadIntermediateWindow, false);
            WpfAppPicker.LoadIntermediateWindow.Show();
            WpfAppPicker.LoadIntermediateWindow.Activate();
            // Setting Shown keeps the window from being shown twice.
            WpfAppPicker.LoadIntermediateWindow.LoadState = LoadUIState.Shown;
            Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: FTULoadingPage_Render");
        }

        /// <summary>
        /// Logs the store's SRID and URL, then asks the controller to delete the provider.
        /// </summary>
        internal static void DeleteStore(IProvider store)
        {
            Tracer.Receiver.Trace("Delete provider SRID={0} url={1}", store.ServiceRecordId, store.ConfigURL);
            Controller.DeleteProvider(store);
        }

        /// <summary>
        /// Creates a provider through the controller stub. On failure it logs, shows a warning box
        /// naming the store and returns null, which callers treat as "not added".
        /// </summary>
        internal static IProvider AddStore(ConfigUiStore storeInfo)
        {
            Tracer.Receiver.Trace("Did not find match, Add new store");
            // The configured-by argument is false.ToString(), that is "False".
            var sp = _controllerStub.AddNewProvider(storeInfo.StoreName, storeInfo.ConfigUrl, storeInfo.EnabledUserOverride, storeInfo.EnabledByAdmin, false.ToString(), storeInfo.Description, storeInfo.ServiceRecordID, storeInfo.IsCloudAccount, storeInfo.isCustomPortal);
            // The parent link is set only on a successfully created provider.
            if (sp != null)
            {
                sp.IsSubProviderOf = storeInfo.IsSubStoreOf;
                return sp;
            }

            // The same format string is used for the log and for the user-facing warning, with the
            // store name as its argument.
            Tracer.Receiver.Error(AMResource.InvalidStoreConfiguration, storeInfo.StoreName);
            MessageBoxProvider.Show(string.Format(AMResource.InvalidStoreConfiguration, storeInfo.StoreName), MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }

        /// <summary>
        /// Applies new store settings to a provider and returns it when a refresh is needed, or
        /// null when nothing changed. With no provider given, it uses
        /// updatedStoreInfo.SourceProvider and allows the user-visible name, description and URL to
        /// be edited; service-record reconciliation always passes a provider and so never rewrites
        /// them. A URL the provider's factory rejects causes a delete and re-add instead.
        /// </summary>
        internal static IProvider UpdateStore(ConfigUiStore updatedStoreInfo, IProvider storeToUpdate = null)
        {
            // True only for the settings-window path; it gates name, description and final URL
            // writes below.
            bool retainUserConfiguredInfo = false;
            if (storeToUpdate == null)
            {
                Tracer.Receiver.Trace("Setting variable bRetainUserConfiguredInfo to true.");
                retainUserConfiguredInfo = true;
                storeToUpdate = updatedStoreInfo.SourceProvider;
            }

            // When the URL changes to one this provider's factory does not accept, the provider is
            // replaced: it is deleted and AddStore's result, possibly null, is returned.
            if (!string.Equals(storeToUpdate.ConfigURL, updatedStoreInfo.ConfigUrl, StringComparison.OrdinalIgnoreCase) && !storeToUpdate.Factory.ValidateURLFormat(updatedStoreInfo.ConfigUrl))
            {
                Tracer.Receiver.Trace("Will update by creation as URL is changed to different provider");
                DeleteStore(storeToUpdate);
                return AddStore(updatedStoreInfo);
            }
            
            // Credentials are flushed only when the URL really differs as a URI; a flush failure
            // is logged and does not stop the update.
            if (Uri.Compare(new Uri(storeToUpdate.ConfigURL), new Uri(updatedStoreInfo.ConfigUrl), UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                try
                {
                    storeToUpdate.FlushCredentials(false);
                }
                catch (Exception ex)
                {
                    Tracer.Receiver.Error(ex, "An error occured while flushing credentials");
                }
            }

            // Name and description count as a change only when they differ and this is the
            // settings-window path. For example, FriendlyName "A" with incoming name "B" from a
            // service record gives false.
            var allowUpdateDescAndName = storeToUpdate.FriendlyName != updatedStoreInfo.StoreName || storeToUpdate.Description != updatedStoreInfo.Description;
            if (allowUpdateDescAndName)
            {
                allowUpdateDescAndName = retainUserConfiguredInfo;
            }

            // With bit 0 of SelfServiceFlags set, stores added by ADM, CLI or SSPCLI never take a
            // new name or description.
            if ((Config.SelfServiceFlags & 0x01) != 0)
            {
                if (storeToUpdate.ConfiguredByAdministator == "ADM" || storeToUpdate.ConfiguredByAdministator == "CLI" || storeToUpdate.ConfiguredByAdministator == "SSPCLI")
                {
                    allowUpdateDescAndName = false;
                    Tracer.Receiver.Trace("Ignoring Friendlyname and Description for the stores added by admin using {0}. Url: {1}",
                                            storeToUpdate.ConfiguredByAdministator, storeToUpdate.ConfigURL);
                }
            }

            // Any difference in URL, admin enablement, user override, parent or SRID forces an
            // update, independent of the name and description rule.
            var providerAttributesDiffer =
                    string.Equals(storeToUpdate.ConfigURL, updatedStoreInfo.ConfigUrl, StringComparison.OrdinalIgnoreCase) == false ||
                    storeToUpdate.EnabledByAdmin != updatedStoreInfo.EnabledByAdmin ||
                    storeToUpdate.EnabledUserOverride != updatedStoreInfo.EnabledUserOverride ||
                    storeToUpdate.IsSubProviderOf != updatedStoreInfo.IsSubStoreOf ||
                    storeToUpdate.ServiceRecordId != updatedStoreInfo.ServiceRecordID;

            // When neither condition holds the provider is left untouched and null is returned, so
            // it is not refreshed.
            if (providerAttributesDiffer || allowUpdateDescAndName)
            {
                Tracer.Receiver.Trace("UpdateStore:Some changes " +
                                       "storeToUpdate.FriendlyName: {0}  updatedStoreInfo.StoreName: {1}\\n\r\n" +
                                       "                                       storeToUpdate.EnabledByAdmin: {2} updatedStoreInfo.EnabledByAdmin: {3} \\n\r\n" +
                                       "                                       storeToUpdate.EnabledUserOverride: {4} updatedStoreInfo.EnabledUserOverride: {5} \\n\r\n" +
                                       "                                       storeToUpdate.Description: {6} updatedStoreInfo.Description: {7} \\n\r\n" +
                                       "                                       storeToUpdate.IsSubProviderOf: {8} updatedStoreInfo.IsSubStoreOf: {9} \\n\r\n" +
                                       "                                       storeToUpdate.ServiceRecordId: {10} updatedStoreInfo.ServiceRecordID: {11} \\n\r\n" +
                                       "                                       storeToUpdate.ConfigURL: {12} updatedStoreInfo.ConfigUrl: {13}\\n",
                                         storeToUpdate.FriendlyName, updatedStoreInfo.StoreName,
                                         storeToUpdate.EnabledByAdmin, updatedStoreInfo.EnabledByAdmin,
                                         storeToUpdate.EnabledUserOverride, updatedStoreInfo.EnabledUserOverride,
                                         storeToUpdate.Description, updatedStoreInfo.Description,
                                         storeToUpdate.IsSubProviderOf, updatedStoreInfo.IsSubStoreOf,
                                         storeToUpdate.ServiceRecordId, updatedStoreInfo.ServiceRecordID,
                                         storeToUpdate.ConfigURL, updatedStoreInfo.ConfigUrl
                                         );

                // In provisioning scenarios, don't update store with IDs and configURL from admin template.
                // IDs in ADM template are correct, the configURL in admin template has been altered by WPPS.
                if (!Config.ConfigAccountFromSelfService || storeToUpdate.StoreConfigurationStatus == StoreConfigurationStatus.Initiated || (storeToUpdate is CustomPortalProvider))
                {
                    // Both FTU values are looked up with the incoming SRID as given, without
                    // lowercasing.
                    var fullPathFTUUrl = FetchFullPathFtuUrl(updatedStoreInfo.ServiceRecordID);
                    var ftuurl = FetchFtuUrl(updatedStoreInfo.ServiceRecordID);
                    // Finds the controller-state provider for this store by URL ignoring a
                    // trailing slash, then by full FTU URL, then by FTU host on AG URLs. The first
                    // hit gets the new SRID and URL.
                    var provider = Controller.State.Providers.FirstOrDefault(p => string.Equals(p.ConfigURL.TrimEnd('/'), storeToUpdate.ConfigURL.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
                    if (provider == null)
                    {
                        provider = Controller.State.Providers.FirstOrDefault(p => string.Equals(p.ConfigURL.TrimEnd('/'), fullPathFTUUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
                    }
                    if (provider == null)
                    {
                        provider = Controller.State.Providers.FirstOrDefault(p => (RegistryProviderConfig.IsAGUrl(p.ConfigURL)) && !string.IsNullOrEmpty(ftuurl) && p.ConfigURL.ToLower().Contains(ftuurl));
                    }
                    // With no state provider found, only storeToUpdate itself receives the new URL
                    // and SRID.
                    if (provider != null)
                    {
                        provider.ServiceRecordId = updatedStoreInfo.ServiceRecordID;
                        provider.ConfigURL = updatedStoreInfo.ConfigUrl;
                        Tracer.Receiver.Trace("ConfigURL is " + provider.ConfigURL + " and Service Record Id is " + provider.ServiceRecordId);

                        // A custom portal's name and description are changed only on the
                        // settings-window path.
                        if ((provider is CustomPortalProvider) && retainUserConfiguredInfo)
                        {
                            provider.FriendlyName = updatedStoreInfo.StoreName;
                            provider.Description = updatedStoreInfo.Description;
                        }
                    }
                    // storeToUpdate always receives the new URL and SRID on this branch, whether
                    // or not a state provider was found.
                    storeToUpdate.ConfigURL = updatedStoreInfo.ConfigUrl;
                    storeToUpdate.ServiceRecordId = updatedStoreInfo.ServiceRecordID;
                }
                else if (string.Equals(storeToUpdate.ConfiguredByAdministator, "false", StringComparison.OrdinalIgnoreCase))
                {
                    if (retainUserConfiguredInfo)
                    {
                        storeToUpdate.FriendlyName = updatedStoreInfo.StoreName;
                        storeToUpdate.Description = updatedStoreInfo.Description;
                    }

                    // A user-added store takes its configured-by value from the source provider
                    // when there is one, and stays "false" otherwise.
                    storeToUpdate.ConfiguredByAdministator = updatedStoreInfo.SourceProvider == null ? "false" : updatedStoreInfo.SourceProvider.ConfiguredByAdministator;
                    storeToUpdate.ServiceRecordId = updatedStoreInfo.ServiceRecordID;
                }

                storeToUpdate.IsSubProviderOf = updatedStoreInfo.IsSubStoreOf;
                // The parent is always written. The URL is written here only for an edit in the
                // settings window: a service record's URL is kept out where the branch above does.
                if (retainUserConfiguredInfo)
                    storeToUpdate.ConfigURL = updatedStoreInfo.ConfigUrl;

                // Non-null means the caller must refresh this provider.
                return storeToUpdate; // refresh
            }

            // No relevant attribute differed, so there is nothing to refresh.
            return null;
        }
    }
}
