/*
 * Holds the app monitor's shared, observable state: the provider, resource and playlist-directory
 * collections, UI-state flags, download and refresh status, and primary-account details. Most
 * setters raise change notifications only when the value actually changes, either through the base
 * SetProperty or an explicit compare-then-notify, so bound UI stays in step. The constructor
 * subscribes to named events that switch the first-time-use flow flag on and off. Query methods
 * filter Resources into snapshots, and GetSyncableResourcesExceptRevoked lazily yields resources
 * needing a sync, consulting the current user's Uninstall registry keys. DbDump writes selected
 * sections into an XML diagnostic tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Xml;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BaseClassLibrary;
using Dazzle.Install;
using Env = Dazzle.Install.Env;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Launcher;
using AuthmanLite;

namespace Dazzle.AppMonitor
{
    /// <summary>
    /// Implements IWritableGlobalState and IDbDump; ObservableBase supplies the
    /// NotifyPropertyChanged, SetProperty and DbDumpSelf members used throughout.
    /// </summary>
    public class MainState : ObservableBase, IWritableGlobalState, IDbDump
    {
        /// <summary>
        /// The collections are readonly and created once as SmartObservableCollection, so bindings
        /// to them stay valid; callers change their contents, never the instances.
        /// </summary>
        readonly System.Collections.ObjectModel.ObservableCollection<IProvider> _providers = new SmartObservableCollection<IProvider>();
        readonly System.Collections.ObjectModel.ObservableCollection<IResource> _resources = new SmartObservableCollection<IResource>();
        readonly System.Collections.ObjectModel.ObservableCollection<string> _playListsDirectories = new SmartObservableCollection<string>();
        /// <summary>
        /// Nesting counter for prompt overrides: two StartOverrideAllowUIPrompts calls followed by
        /// one Stop still leave it at 1, so prompts stay allowed until each Start is matched by a
        /// Stop.
        /// </summary>
        int _allowUIPrompts;
        string _initialSearch;
        bool _startInStore;
        /// <summary>
        /// Downloads begin paused until something sets DownloadPaused to false.
        /// </summary>
        bool _downloadPaused = true;
        bool _hasDownloads;
        Dazzle.Model.RefreshInProgress _isRefreshInProgress;
        bool _Busy;
        bool _SecondaryDialogOpen;

        const string STR_SoftwareicrosoftindowsurrentVersionninstallNoSlash = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// The trailing backslash lets a resource ID be appended directly to form one per-app
        /// subkey path.
        /// </summary>
        const string STR_SoftwareicrosoftindowsurrentVersionninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        bool _initializing = true;
        /// <summary>
        /// Starts as the shared null-object progress, so GlobalProgress is non-null before any real
        /// progress is assigned.
        /// </summary>
        IProgressInfo _globalProgress = NullProgressInfo.Singleton;
        Model.UIState _currentUiState;
        int _DialogsVisible;
        bool _hasPrimaryAccount;
        bool _isPrimaryLoggedOn;
        bool _isAtLeastOneAccountLoggedOn;
        /// <summary>
        /// Plain lists, not observable: adding or removing entries raises no change notification.
        /// </summary>
        IList<IResource> _InformedUpdates = new List<IResource>();
        IList<IResource> _InformedApprovals = new List<IResource>();
        IList<IResource> _InformedDenied = new List<IResource>();
        IList<IResource> _InformedDeletedOrRemoved = new List<IResource>();
        string _primaryStoreName = string.Empty;
        string _loggedOnUser = string.Empty;
        IPassthroughClientHelper _passthroughHelper;
        IProvider currentProvider;
        bool editStoreDialogClosed;
        bool _IsFTUFlowInProgress;
        public Window MainWindow { get; set; }
        public IDispatcher Dispatcher { get; set; }

        /// <summary>
        /// Wires the IsFTUFlowInProgress flag to the event manager: either start event sets it
        /// true, and a login failure or loaded workspace sets it false.
        /// </summary>
        public MainState()
        {
            var eventsStarted = new List<string>() {
                "AddAccountFlowStarted", 
                "AddAccountWindowDisplayed" 
            };

            var eventsEnded = new List<string>();
            eventsEnded.Add("LoginFailed");
            eventsEnded.Add("WorkspaceLoaded");

            Shared.EventManager.Register(eventsStarted, (s, e) =>
            {
                this.IsFTUFlowInProgress = true;
            });

            Shared.EventManager.Register(eventsEnded, (s, e) =>
            {
                this.IsFTUFlowInProgress = false;
            });

        }

        /// <summary>
        /// True during app start or while the app picker is open, or whenever at least one override
        /// is active. It is computed on each read and no change notification is raised for it, even
        /// when CurrentUiState or the counter changes.
        /// </summary>
        public bool AllowUIPrompts
        {
            get
            {
                return (CurrentUiState == Model.UIState.StartingApp
                    || CurrentUiState == Model.UIState.OpenAppPicker
                    || _allowUIPrompts > 0);
            }
        }

        public void StartOverrideAllowUIPrompts()
        {
            ++_allowUIPrompts;
        }

        public void StopOverrideAllowUIPrompts()
        {
            --_allowUIPrompts;
        }

        public string InitialSearch
        {
            get { return _initialSearch; }
            set
            {
                if (_initialSearch != value)
                {
                    _initialSearch = value;
                    NotifyPropertyChanged("InitialSearch");
                }
            }
        }

        public bool StartInStore
        {
            get { return _startInStore; }
            set
            {
                if (_startInStore != value)
                {
                    _startInStore = value;
                    NotifyPropertyChanged("StartInStore");
                }
            }
        }


        /// <summary>
        /// Each section is written unless options contains its exclusion token. For example,
        /// options "!providers !playlists" yields MainState, Resources and InterestingResources,
        /// then the base state. Any exception, including a null options string, stops the dump:
        /// sections already appended remain, followed by an Exception element holding the message.
        /// </summary>
        public void DbDump(XmlElement parent, string options)
        {
            XmlElement state = Utils.AppendChild(parent, "State");

            try
            {
                if (options.IndexOf("!mainstate") == -1)
                {
                    XmlElement mainState = Utils.AppendChild(state, "MainState");
                    Utils.AppendChild(mainState, "IsRefreshInProgress").InnerText = IsRefreshInProgress.ToString();
                    Utils.AppendChild(mainState, "CurrentUiState").InnerText = CurrentUiState.ToString();
                    Utils.AppendChild(mainState, "DialogsVisible").InnerText = DialogsVisible.ToString();
                }

                if (options.IndexOf("!providers") == -1)
                {
                    XmlElement providers = Utils.AppendChild(state, "Providers");

                    // Every provider is cast to IDbDump, so a provider not implementing it throws
                    // here and ends the dump through the catch below.
                    foreach (IProvider provider in Providers) { ((IDbDump)provider).DbDumpChild(providers, options); }
                    // The collection object itself is dumped only when it implements IDbDump.
                    if (Providers is IDbDump) { ((IDbDump)Providers).DbDumpSelf(providers, options); }
                }

                if (options.IndexOf("!resources") == -1)
                {
                    XmlElement resources = Utils.AppendChild(state, "Resources");

                    foreach (IResource resource in Resources) { ((IDbDump)resource).DbDumpChild(resources, options); }
                    if (Resources is IDbDump) { ((IDbDump)Resources).DbDumpSelf(resources, options); }
                }

                if (options.IndexOf("!interestingresources") == -1)
                {
                    XmlElement resources = Utils.AppendChild(state, "InterestingResources");

                    foreach (IResource resource in Resources)
                    {
                        // Because && binds tighter than ||, a resource is included when it has any
                        // subscription state, or when its server state is neither Unknown nor
                        // RecommendedButNotSubscribed. For example, State None with ServerState
                        // Approved is included, while State None with ServerState Unknown is
                        // skipped.
                        if (resource.State != SubscriptionState.None
                            || resource.ServerState != ServerSubscriptionState.Unknown
                            && resource.ServerState != ServerSubscriptionState.RecommendedButNotSubscribed)
                        {
                            ((IDbDump)resource).DbDumpChild(resources, options);
                        }
                    }
                }

                if (options.IndexOf("!playlists") == -1)
                {
                    XmlElement playlists = Utils.AppendChild(state, "PlaylistDirectories");

                    foreach (string s in PlayListsDirectories)
                    {
                        Utils.AppendChild(playlists, "PlayList").InnerText = s;
                    }
                    if (PlayListsDirectories is IDbDump) { ((IDbDump)PlayListsDirectories).DbDumpSelf(playlists, options); }
                }

                // Base-class state is appended last, under the same State element.
                base.DbDumpSelf(state, options);
            }
            catch (Exception ex)
            {
                Utils.AppendChild(state, "Exception").InnerText = ex.Message;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<IProvider> Providers
        {
            get { return _providers; }
        }
        public System.Collections.ObjectModel.ObservableCollection<IResource> Resources
        {
            get { return _resources; }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> PlayListsDirectories
        {
            get { return _playListsDirectories; }
        }


        public bool DownloadPaused
        {
            get { return _downloadPaused; }
            set { SetProperty(ref _downloadPaused, value, "DownloadPaused"); }
        }

        public bool HasDownloads
        {
            get { return _hasDownloads; }
            set { SetProperty(ref _hasDownloads, value, "HasDownloads"); }
        }

        public Dazzle.Model.RefreshInProgress IsRefreshInProgress
        {
            get { return _isRefreshInProgress; }
            set { SetProperty(ref _isRefreshInProgress, value, "IsRefreshInProgress"); }
        }

        public bool Busy
        {
            get { return _Busy; }
            set { SetProperty(ref _Busy, value, "Busy"); }
        }


        public bool Initializing
        {
            get { return _initializing; }
            set { SetProperty(ref _initializing, value, "Initializing"); }
        }

        public bool SecondaryDialogOpen
        {
            get { return _SecondaryDialogOpen; }
            set { SetProperty(ref _SecondaryDialogOpen, value, "SecondaryDialogOpen"); }
        }

        public IProgressInfo GlobalProgress
        {
            get { return _globalProgress; }
            set
            {
                if (_globalProgress != value)
                {
                    _globalProgress = value;
                    NotifyPropertyChanged("GlobalProgress");
                }
            }
        }

        /// <summary>
        /// IsAppPickerOpen and AllowUIPrompts derive from this value but receive no notification of
        /// their own when it changes.
        /// </summary>
        public Dazzle.Model.UIState CurrentUiState
        {
            get { return _currentUiState; }
            set
            {
                if (value == _currentUiState) { return; }
                _currentUiState = value;
                NotifyPropertyChanged("CurrentUiState");
            }
        }


        /// <summary>
        /// A count rather than a flag; DbDump records its current value.
        /// </summary>
        public int DialogsVisible
        {
            get
            {
                return _DialogsVisible;
            }

            set
            {
                if (value != _DialogsVisible)
                {
                    _DialogsVisible = value;
                    NotifyPropertyChanged("DialogsVisible");
                }
            }
        }

        public bool IsAppPickerOpen
        {
            get { return CurrentUiState == Model.UIState.OpenAppPicker; }
        }

        /// <summary>
        /// Returns the live list, so callers record informed resources by mutating it directly.
        /// </summary>
        public IList<IResource> InformedUpdates
        {
            get
            {
                return _InformedUpdates;
            }
        }

        public IList<IResource> InformedApprovals
        {
            get
            {
                return _InformedApprovals;
            }
        }

        public IList<IResource> InformedDenied
        {
            get
            {
                return _InformedDenied;
            }
        }

        public IList<IResource> InformedDeletedOrRevoked
        {
            get
            {
                return _InformedDeletedOrRemoved;
            }
        }

        public bool HasPrimaryAccount
        {
            get { return _hasPrimaryAccount; }
            set { SetProperty(ref _hasPrimaryAccount, value, "HasPrimaryAccount"); }
        }

        public bool IsPrimaryAccountLoggedOn
        {
            get { return _isPrimaryLoggedOn; }
            set { SetProperty(ref _isPrimaryLoggedOn, value, "IsPrimaryAccountLoggedOn"); }
        }

        public string PrimaryStoreName
        {
            get { return _primaryStoreName; }
            set { SetProperty(ref _primaryStoreName, value, "PrimaryStoreName"); }
        }

        public string LoggedOnUser
        {
            get { return _loggedOnUser; }
            set { SetProperty(ref _loggedOnUser, value, "LoggedOnUser"); }
        }

        public bool IsAtLeastOneAccountLoggedOn
        {
            get { return _isAtLeastOneAccountLoggedOn; }
            set { SetProperty(ref _isAtLeastOneAccountLoggedOn, value, "IsAtLeastOneAccountLoggedOn"); }
        }

        public IList<IResource> GetResourcesSubscribedButRemovedFromProvider()
        {
            // ToList builds a new snapshot, so later changes to Resources do not affect the
            // returned list. The other Get methods below work the same way.
            return Resources.Where(resource => resource.State.IsLogicallySubscribedAndRemovedFromProvider()).ToList();
        }
        
        public IList<IResource> GetResourcesWithUpdatesAvailable()
        {
            return Resources.Where(resource => resource.State.UpdateAvailable()).ToList();
        }

        public IList<IResource> GetApprovedResources()
        {
            return Resources.Where(resource => resource.ServerState == ServerSubscriptionState.Approved).ToList();
        }

        public IList<IResource> GetDeniedResources()
        {
            return Resources.Where(resource => resource.ServerState == ServerSubscriptionState.Denied).ToList();
        }
        public IList<IResource> GetRevokedResources()
        {
            return Resources.Where(resource => resource.ServerState == ServerSubscriptionState.Revoked).ToList();
        }

        /// <summary>
        /// Iterator: nothing runs until enumeration starts, and each enumeration rereads Resources
        /// and the registry. Changing Resources while enumerating makes the enumerator throw.
        /// Checks run in order: reinstall needed, then server-side subscription state, then
        /// mandatory recommendation, then the registry.
        /// </summary>
        public IEnumerable<IResource> GetSyncableResourcesExceptRevoked()
        {
            foreach (var resource in this.Resources)
            {
                if (resource == null)
                {
                    Tracer.Misc.Trace("GetSyncableResourcesExceptRevoked, resource null");
                    continue;
                }

                //for mandatory apps, update the resource if it has been changed from non-mandatory to mandatory or vice versa.
                bool isSyncable = false;
                // Resources without a provider, or whose provider is disabled, are never yielded.
                if (resource.Provider != null &&
                    resource.Provider.Enabled == true)
                {
                    isSyncable = true;
                }

                if (isSyncable == true)
                {
                    bool checkRegistry = false;
                    if (resource.RequiresReinstall() == true)
                    {
                        yield return resource;
                    }
                    else if (resource.SupportsServerSideSubscription
                        && resource.Provider.LastRefreshStatus == LastRefreshStatus.LastOK
                        && resource.ServerState != ServerSubscriptionState.Revoked)
                    {
                        if (resource.IsStateOutOfSync() == true)
                        {
                            yield return resource;
                        }
                        else if (resource.DisplayOrder != null &&
                                 !resource.DisplayOrder.Equals(resource.ServerSideDisplayOrder) &&
                                 resource.State.IsLogicallySubscribedOrSubscribing())
                        {
                            yield return resource;
                        }
                        else
                        {
                            checkRegistry = true;
                        }
                    }
                    //Sync apps with recommended=mandatory.
                    else if (resource.Recommended == RecommendedMode.Mandatory && resource.State.IsLogicallySubscribed() == false)
                    {
                        yield return resource;
                    }
                    else
                    {
                        checkRegistry = true;
                    }

                    if (checkRegistry)
                    {
                        string rid = resource.RID;
                        // A RID such as "store\app" becomes "...\Uninstall\store_app"; replacing
                        // backslashes keeps the ID from being read as nested subkeys.
                        string uninstallRegAppKeyPath = string.Format("{0}{1}", STR_SoftwareicrosoftindowsurrentVersionninstall, rid.Replace('\\', '_'));
                        // A null key is treated as "no entry" by every check below, so a resource
                        // with no Uninstall key is never yielded by the registry path; using also
                        // accepts null.
                        using (IRegistryKey appKey = Env.Registry.CurrentUser.OpenSubKey(uninstallRegAppKeyPath))
                        {
                            // For a mandatory provider, an UninstallString left over from a
                            // non-mandatory install means the entry must be redone.
                            if (resource.Provider.Settings.IsMandatory == true)
                            {
                                Tracer.Misc.Trace("Resource {0} is mandatory. Checking if it needs to be updated", resource.FriendlyName);
                                if (appKey != null && appKey.GetValueNames().Contains("UninstallString"))
                                {
                                    Tracer.Misc.Trace("Resource {0} has been changed from non-mandatory to mandatory since last sync. Adding it to list of syncable resources", resource.FriendlyName);
                                    yield return resource;
                                }
                            }
                            else
                            {
                                // For a non-mandatory provider that wants Add/Remove entries, a
                                // key present without UninstallString means the resource was last
                                // synced as mandatory.
                                if (appKey != null && !appKey.GetValueNames().Contains("UninstallString") && resource.Provider.Settings.DontCreateAddRemoveEntry == false)
                                {
                                    Tracer.Misc.Trace("Resource {0} has been changed from mandatory to non-mandatory since last sync. Adding it to list of syncable resources", resource.FriendlyName);
                                    yield return resource;
                                }
                                else if (resource.Provider.Settings.DontCreateAddRemoveEntry == true)
                                {
                                    Tracer.Misc.Trace("DontCreateAddRemoveEntry has been set for Resource {0}. Checking if it needs to be updated", resource.FriendlyName);
                                    if (appKey != null && appKey.GetValueNames().Contains("UninstallString"))
                                    {
                                        Tracer.Misc.Trace("DontCreateAddRemoveEntry has been set newly. Adding it to list of syncable resources", resource.FriendlyName);
                                        yield return resource;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// FirstOrDefault returns null when nothing matches and the first match when IDs repeat;
        /// the two lookups below behave the same way.
        /// </summary>
        public IProvider GetProviderById(string pid)
        {
            return Providers.FirstOrDefault(p => p.ID == pid);
        }

        public Model.IProvider GetProviderByGuid(string guid)
        {
            return Providers.FirstOrDefault(p => p.StoreGuid == guid);
        }

        public IResource GetResourceById(string rid)
        {
            return Resources.FirstOrDefault(r => r.RID == rid);
        }

        /// <summary>
        /// Every provider is cast to IDisposable and disposed; the collections themselves are left
        /// populated.
        /// </summary>
        public void Dispose()
        {
            foreach (IProvider provider in Providers) { ((IDisposable)provider).Dispose(); }

            MainWindow = null;
        }

        /// <summary>
        /// Created on first read; assigning null makes the next read create a fresh helper.
        /// </summary>
        public IPassthroughClientHelper PassthroughHelper
        {
            get
            {
                if (_passthroughHelper == null)
                {
                    _passthroughHelper = PassthroughClientHelper.GetPassthroughClientHelper();
                }
                return _passthroughHelper;
            }
            set
            {
                _passthroughHelper = value;
            }
        }


        /// <summary>
        /// Change detection uses Utils.SafeEquals. On a change, the account choice is persisted
        /// first, with the new provider ID (or null) and the count from Controller.State.Providers,
        /// before the field is updated and notification is raised.
        /// </summary>
        public IProvider CurrentProvider
        {
            get { return currentProvider; }
            set
            {
                if (Utils.SafeEquals(currentProvider, value) == false)
                {
                    Config.SetCurrentAccount(value == null ? null : value.ID, Dazzle.AppMonitor.Control.Controller.State.Providers.Count);
                    this.currentProvider = value;

                    // Notifies directly when there is no dispatcher or the caller is already on
                    // its thread; otherwise the notification is marshalled through
                    // Dispatcher.Invoke.
                    if (Dispatcher == null || Dispatcher.Thread == Thread.CurrentThread)
                    {
                        NotifyPropertyChanged("CurrentProvider");
                    }
                    else
                    {
                        Action action = () => { NotifyPropertyChanged("CurrentProvider"); };
                        Dispatcher.Invoke(action);
                    }
                }

                // Runs on every assignment, changed or not, so clearing the provider always
                // selects the all-accounts view when AuthmanLite is supported.
                if (Config.AuthmanLiteSupported && value == null)
                {
                    AuthmanLiteController.isCurrentProviderAllAccounts = true;
                }

            }
        }

        /// <summary>
        /// Unlike the other properties, this one notifies on every assignment, even with an
        /// unchanged value, and always through Dispatcher.Invoke, so Dispatcher must be set first.
        /// </summary>
        public bool EditStoreDialogClosed
        {
            get { return editStoreDialogClosed; }
            set
            {
                editStoreDialogClosed = value;
                Action action = () => { NotifyPropertyChanged("EditStoreDialogClosed"); };
                Dispatcher.Invoke(action);
            }
        }
        /// <summary>
        /// Set by the event handlers registered in the constructor.
        /// </summary>
        public bool IsFTUFlowInProgress
        {
            get { return _IsFTUFlowInProgress; }
            set { SetProperty(ref _IsFTUFlowInProgress, value, "IsFTUFlowInProgress"); }
        }
    }

}
