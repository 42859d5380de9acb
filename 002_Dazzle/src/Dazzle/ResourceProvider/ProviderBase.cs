/*
 * Base class for resource providers. The constructor loads per-provider flags and timestamps from
 * a registry key, and most setters write them back under that key. It caches the resource list as
 * an XML file through overridable hooks. RefreshResources picks a source (network, cache, or the
 * in-memory list), merges it with the caller's current list, sets LastRefreshStatus, then hands
 * the merged list to RefreshResources_Continuation. That continuation updates the shared global
 * resource list and this provider's category list. Subclasses supply GetResources and the cache
 * hooks. Delete tears the provider down in a fixed order: global lists, credentials, registry,
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Microsoft.Win32;
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Logger;
using Dazzle.LaunchUtils;
using Dazzle.Model;
using Newtonsoft.Json.Linq;


namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Shared code for all IProvider implementors.
    /// </summary>
    public abstract class ProviderBase : ObservableBase, IProvider, IDisposable, IDbDump
    {
        /// <summary>
        /// Int-backed enum; by declaration order Active is 0, Disconnected is 1 and All is 2.
        /// </summary>
        public enum SessionState : int
        {
            SessionStateActive,
            SessionStateDisconnected,
            SessionStateAll
        }

        #region COMPARERS

        /// <summary>
        /// Nested comparer that hides System.StringComparer inside this class. It uses
        /// string.CompareTo, which compares by current culture and throws if x is null. It orders
        /// the category list in RefreshResources_Continuation.
        /// </summary>
        class StringComparer : IComparer<string>
        {
            #region IComparer<string> Members

            public int Compare(string x, string y)
            {
                return x.CompareTo(y);
            }

            #endregion
        }

        #endregion

        #region DATA

        /// <summary>
        /// Tracer passed by the subclass; used for error logging and the block tracing around
        /// RefreshResources.
        /// </summary>
        public readonly TraceModule TraceModule;
        /// <summary>
        /// Shared global state: the provider list, the global resource list, the dispatcher and the
        /// passthrough helper are all read through it.
        /// </summary>
        protected readonly IGlobalState mstate;
        /// <summary>
        /// Path of the provider's key relative to HKEY_CURRENT_USER, or null when there was no key
        /// or it lived elsewhere. When null, every persisting setter only changes memory,
        /// MayChangeNameOrConfig is false and RemoveFromRegistry does nothing.
        /// </summary>
        protected readonly string RegistryKeyUnderCU;
        /// <summary>
        /// Not readonly because MergeChanges can swap this object with the one held by a newer
        /// provider instance.
        /// </summary>
        protected IProviderSettings _config;
        /// <summary>
        /// Sorted, de-duplicated category paths, rebuilt from the merged resource list at the end
        /// of each refresh that has resources.
        /// </summary>
        private readonly ObservableCollection<string> _categories = new SmartObservableCollection<string>();

        #endregion

        #region ABSTRACT

        /// <summary>
        /// Subclass network enumeration. It may return null instead of throwing; RefreshResources
        /// then treats the result as an empty list, unless a callback error is pending, in which
        /// case that error is thrown.
        /// </summary>
        protected abstract IList<IResource> GetResources(bool allowCredUi);

        public abstract string ID { get; }

        public abstract string FriendlyName { get; set; }

        public abstract string Description { get; set; }

        public abstract string ServiceRecordId { get; set; }

        public abstract string UserName { get; set; }

        public abstract string UserGuid { get; set; }

        public abstract string StoreGuid { get; set; }

        public abstract string ConfigURL { get; set; }

        public abstract string SourceAddress { get; set; }

        public abstract bool IsDiscoveredByEmail { get; set; }

        public abstract bool EnabledByAdmin { get; set; }

        public abstract bool? EnabledUserOverride { get; set; }

        public abstract string ConfiguredByAdministator { get; set; }

        public abstract bool UserEnabledDesktopShortcuts { get; set; }

        public abstract void FlushCredentials(bool keepUsername);

        public abstract IProviderFactory Factory { get; }

        public abstract ReconnectStatus ReconnectUserSessions(bool allowCredUi, string appToLookFor,
            Func<string, string, string, string, bool?, uint> Show = null,
            Action<uint, string, uint, string> UpdateLaunchBox = null, bool isBackgroundSilentLaunch = false);

        public abstract void ShowReconnectionPrompt(int sessionCount);

        public abstract StoreConfigurationStatus StoreConfigurationStatus { get; set; }

        #endregion

        #region CTOR

        /// <summary>
        /// Wraps the raw registry key and defers to the IRegistryKey overload, so both constructors
        /// share one loading path.
        /// </summary>
        protected ProviderBase(IGlobalState mstate, RegistryKey key, TraceModule tracer) : this(mstate,
            LiveRegistryKey.Wrap(key), tracer)
        {
        }

        /// <summary>
        /// With a null key, every persisted flag keeps its default, the timestamps stay at
        /// default(DateTime), and RegistryKeyUnderCU stays null.
        /// </summary>
        protected ProviderBase(IGlobalState mstate, IRegistryKey key, TraceModule tracer)
        {
            TraceModule = tracer;
            this.mstate = mstate;
            if (key != null)
            {
               
                string keyName = key.Name;
                // Example: "HKEY_CURRENT_USER\Software\X\Store1" becomes "Software\X\Store1". A
                // key under any other hive gives null, so later setters cannot reopen it. The
                // prefix match is case-sensitive.
                RegistryKeyUnderCU = keyName.StartsWith(@"HKEY_CURRENT_USER\")
                    ? keyName.Substring(@"HKEY_CURRENT_USER\".Length)
                    : null;
                // An empty SubStoreOf value is turned into null. This matches the IsSubProviderOf
                // setter, which writes null as an empty string, so null round-trips.
                _IsSubProviderOf = (string)key.GetValue("SubStoreOf", null);
                if (string.IsNullOrEmpty( _IsSubProviderOf))
                    _IsSubProviderOf = null;

                 // The TryParse results are ignored: a missing or unparsable value leaves the out
                 // field false. The values are read as strings because the setters write them with
                 // RegistryValueKind.String.
                 Boolean.TryParse((string)key.GetValue("OfflineWeb", "false"),out _OfflineWebStoreReady);
                Boolean.TryParse((string)key.GetValue("ChangeInAuthDomainObserved", "false"),
                    out _changeInAuthDomainObserved);
                // The setters store timestamps with DateTime.ToString() and this parses them with
                // DateTime.TryParse, both in the current culture. An empty or unparsable value
                // becomes DateTime.MinValue.
                if (!DateTime.TryParse((string)key.GetValue("LastRefreshTime", ""), out _LastRefreshTime))
                    _LastRefreshTime = DateTime.MinValue;
                if (!DateTime.TryParse((string)key.GetValue("LastActiveTime", ""), out _LastActiveTime))
                    _LastActiveTime = DateTime.MinValue;
                Boolean.TryParse((string)key.GetValue("isPreviousLogoutExplicit", "false"),
                    out _isPreviousLogoutExplicit);
            }

            // Starts with settings not bound to a store path; ReInitSettings rebinds them once a
            // ServiceRecordId is known.
            _config = new ProviderSettings(null);
        }

        private bool _changeInAuthDomainObserved;
        /// <summary>
        /// Same pattern as the other persisted flags: the registry is written first (only when the
        /// key is under HKCU and still exists), then the field. The getter never rereads the
        /// registry.
        /// </summary>
        public bool ChangeInAuthDomainObserved
        {
            get { return _changeInAuthDomainObserved; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    // Opened writable and disposed by the using block. If the subkey has been
                    // deleted, OpenSubKey returns null and only memory changes.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("ChangeInAuthDomainObserved", value.ToString(),
                                RegistryValueKind.String);
                    }
                }

                _changeInAuthDomainObserved = value;
            }
        }

        private bool _OfflineWebStoreReady;
        /// <summary>
        /// Persisted under the value name "OfflineWeb", which is the name the constructor reads
        /// back; keep the two in step if either changes.
        /// </summary>
        public bool OfflineWebStoreReady
        {
            get { return _OfflineWebStoreReady; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("OfflineWeb", value.ToString(), RegistryValueKind.String);
                    }
                }

                _OfflineWebStoreReady = value;
            }
        }

        public Boolean TryOfflineClicked { get; set; }

        public Boolean IsTryOfflineVisible { get; set; }

        public NetworkLocation NetworkLocation { get; set; }

        public EventHandler InactivityLogOffInitiated { get; set; }

        /// <summary>
        /// Returns the current settings object. A reference held by a caller keeps pointing at the
        /// old object after MergeChanges swaps _config.
        /// </summary>
        public IProviderSettings Settings
        {
            get { return _config; }
        }

        public void ChangeDeliveryServiceSetForCloudStores()
        {
        }

        private DateTime _LastRefreshTime;
        /// <summary>
        /// Reset assigns MinValue through this setter, so clearing the refresh time is also
        /// persisted to the registry.
        /// </summary>
        public DateTime LastRefreshTime
        {
            get { return _LastRefreshTime; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("LastRefreshTime", value.ToString(), RegistryValueKind.String);
                    }
                }

                _LastRefreshTime = value;
            }
        }

        private DateTime _LastActiveTime;
        public DateTime LastActiveTime
        {
            get { return _LastActiveTime; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("LastActiveTime", value.ToString(), RegistryValueKind.String);
                    }
                }

                _LastActiveTime = value;
            }
        }

        /// <summary>
        /// With a ServiceRecordId of "abc", settings are reloaded from the
        /// "...\SR\Store\abc\Properties" subkey. With a null or empty id, ReInit receives null.
        /// </summary>
        protected virtual void ReInitSettings()
        {
            string srid = ServiceRecordId;
            if (!string.IsNullOrEmpty(srid))
                _config.ReInit($"Software\\Obrotro\\Receiver\\SR\\Store\\{srid}\\Properties");
            else
                _config.ReInit(null);
        }

        #endregion

        #region GENERAL

        /// <summary>
        /// Example output: "MyProvider(store1)" for a subclass named MyProvider with ID "store1".
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + "(" + ID + ")";
        }


        /// <summary>
        /// Equal only when the runtime types match exactly and the IDs are equal. Two different
        /// subclasses sharing an ID are unequal; two null IDs compare equal through String.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ProviderBase))
                return false;
            ProviderBase pb = obj as ProviderBase;
            return Object.Equals(this.GetType(), pb.GetType()) && String.Equals(this.ID, pb.ID);
        }

        /// <summary>
        /// Hashes only ID, which stays consistent with Equals because equal providers share an ID.
        /// A null ID throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }


        /// <summary>
        /// Standard dispose pattern; subclasses release resources in Dispose(bool). Delete calls
        /// this as its last step.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        #region IProvider
        public virtual ObservableCollection<string> Categories
        {
            get { return _categories; }
        }

        
        private LastRefreshStatus _lastRefreshStatus = LastRefreshStatus.Unknown;
        /// <summary>
        /// Raises PropertyChanged only on a real change. Reset writes the backing field directly,
        /// so a reset to Unknown raises no notification.
        /// </summary>
        public LastRefreshStatus LastRefreshStatus
        {
            get { return _lastRefreshStatus; }
            set
            {
                if (value != _lastRefreshStatus)
                {
                    _lastRefreshStatus = value;
                    NotifyPropertyChanged("LastRefreshStatus");
                }
            }
        }
        /// <summary>
        /// Held only in memory; unlike the neighbouring persisted properties, nothing is written to
        /// the registry.
        /// </summary>
        private double _lastLoginTimeForCloud;
        public double LastLoginTimeForCloud
        {
            get
            {
                return _lastLoginTimeForCloud;
            }
            set
            {
                _lastLoginTimeForCloud = value;
            }
        }
        /// <summary>
        /// Returning null turns off disk caching in CacheResourceList. The base returns null, so
        /// caching is off unless a subclass overrides this.
        /// </summary>
        protected virtual string CachingFileVersion()
        {
            return null;
        }

        /// <summary>
        /// Hook that lets a subclass add its own data to the cache document before the resource
        /// elements are written.
        /// </summary>
        protected virtual void CacheAttributes(XmlDocument doc)
        {
        }

        /// <summary>
        /// Counterpart of CacheAttributes; called after the partial and supportsSubscription flags
        /// have been restored.
        /// </summary>
        protected virtual void RestoreAttributes(XmlDocument doc)
        {
        }

        protected virtual void CacheResourceToXml(XmlElement parent, IResource r)
        {
        }

        /// <summary>
        /// A null return makes RestoreCachedResourceList throw, delete the cache file and return
        /// null. A subclass that enables caching must override this as well as CacheResourceToXml.
        /// </summary>
        protected virtual IResource RestoreResourceFromXml(XmlElement el)
        {
            return null;
        }

        /// <summary>
        /// Recomputed on each access. Example: ID "store1" gives
        /// "&lt;CacheDirectory&gt;\store1_Cache.xml".
        /// </summary>
        private string CacheFileName
        {
            get
            {
                return Path.Combine(Config.CacheDirectory,
                    ID + "_Cache.xml");
            }
        }

        /// <summary>
        /// Derived from settings on every read: HideStore true gives Hidden, otherwise Visible. A
        /// Visible store is the only kind for which RefreshResources_Continuation eagerly fetches
        /// icons.
        /// </summary>
        public virtual StoreType StoreType
        {
            get
            {
                if (!_config.HideStore)
                    return StoreType.Visible;
                else
                    return StoreType.Hidden;

            }
        }

        /// <summary>
        /// Clears the read-from-cache and read-from-network flags, so the next RefreshResources in
        /// Both mode goes to the network again and Local mode rereads the cache. The cache file is
        /// deleted only when clearPersistentCaches is true.
        /// </summary>
        public virtual void Reset(bool clearPersistentCaches)
        {
            _lastRefreshStatus = LastRefreshStatus.Unknown;

            _readFromCache = false;
            _readFromNetwork = false;

            LastEnemerationWasPartial = false;

            LastRefreshTime = DateTime.MinValue;
            if (clearPersistentCaches)
                InvalidateCacheFile();
        }

        /// <summary>
        /// Deletion errors are logged and swallowed, so callers such as RestoreCachedResourceList's
        /// catch block cannot fail again here.
        /// </summary>
        public virtual void InvalidateCacheFile()
        {
            try
            {
                if (File.Exists(CacheFileName))
                    File.Delete(CacheFileName);
            }
            catch (Exception e)
            {
                TraceModule.Error(e, "Error deleting cache file");
            }
        }

        /// <summary>
        /// Nothing is written when a file exists and overriding is not allowed, or when
        /// CachingFileVersion returns null. The root attributes partial and supportsSubscription
        /// are the ones RestoreCachedResourceList reads back. Any exception while building or
        /// saving is logged and not rethrown.
        /// </summary>
        public virtual void CacheResourceList(bool overrideIfAlreadyExists, IEnumerable<IResource> resources)
        {
            string cacheFilename = CacheFileName;
            if (!overrideIfAlreadyExists && File.Exists(cacheFilename))
                return;

            string cacheFileVersion = CachingFileVersion();
            if (cacheFileVersion == null)
                return;

            try
            {
                XmlDocument xdoc = new XmlDocument();
                XmlElement root = xdoc.CreateElement("resources");
                root.SetAttribute("version", cacheFileVersion);
                if (LastEnemerationWasPartial)
                    root.SetAttribute("partial", "true");
                // Written only when true; on restore a missing attribute means false.
                if ( SupportsSubscription )
                    root.SetAttribute("supportsSubscription", "true");
                xdoc.AppendChild(root);

                CacheAttributes(xdoc);

                Tracer.DServices.Trace("Caching all the Resources To xml");
                foreach (var item in resources)
                    CacheResourceToXml(root, item);

                // The existing file is removed and the directory ensured before saving. A failure
                // at any of these steps goes to the catch block and leaves no new cache file.
                File.Delete(cacheFilename);
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(CacheFileName));
                xdoc.Save(cacheFilename);
                Tracer.Misc.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": Store_Cached");
            }
            catch (Exception exc)
            {
                TraceModule.Error(exc, "Error caching resource list on disk");
            }
        }

        public virtual UserInfo GetUserInfo(bool allowCredUi)
        {
            return null;
        }

        public virtual string GetNgsCookieFromEndPoints(bool allowCredUi, string ngsEndPointUrl)
        {
            return string.Empty;
        }

        /// <summary>
        /// The base returns a null Task rather than a completed one. Callers must check for null
        /// before awaiting.
        /// </summary>
        public virtual Task<Dictionary<string, string>> SendAndReceiveAsync(bool allowCredUi, Uri requestUri, Dictionary<string, string> packedHeaders, string data, string method, string saveasfile)
        {
            return null;
        }

        public virtual Task<Dictionary<string, string>> SendAndReceiveAsyncWithToken(bool allowCredUi, Uri requestUri, Dictionary<string, string> packedHeaders, string data, string method, string saveasfile)
        {
            return null;
        }

        public virtual bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            return false;
        }

        public virtual string GetAnalyticsServiceTokenInfo(bool allowCredUi)
        {
            return null;
        }

        private bool _isPreviousLogoutExplicit;
        /// <summary>
        /// Round-trips through the "isPreviousLogoutExplicit" value that the constructor reads.
        /// </summary>
        public bool IsPreviousLogoutExplicit
        {
            get { return _isPreviousLogoutExplicit; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("isPreviousLogoutExplicit", value.ToString(), RegistryValueKind.String);
                    }
                }
                _isPreviousLogoutExplicit = value;
            }
        }


        private DateTime _lease_LastCallHomeTime;
        /// <summary>
        /// Written to the "leaseLastCallHomeTime" value. The constructor does not load it, so the
        /// field starts at DateTime's default in each new instance.
        /// </summary>
        public DateTime Lease_LastCallHomeTime
        {
            get { return _lease_LastCallHomeTime; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("leaseLastCallHomeTime", value.ToString(), RegistryValueKind.String);
                    }
                }
                _lease_LastCallHomeTime = value;
            }
        }

        private string _LastClSyncCycleCompletedStatus;
        /// <summary>
        /// Persisted with value.ToString() under a value name equal to the property name. The field
        /// itself is not loaded by the constructor.
        /// </summary>
        public string LastClSyncCycleCompletedStatus
        {
            get { return _LastClSyncCycleCompletedStatus; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("LastClSyncCycleCompletedStatus", value.ToString(), RegistryValueKind.String);
                    }
                }
                _LastClSyncCycleCompletedStatus = value;
            }
        }

        private string _lease_LastLeaseSyncStatus;
        /// <summary>
        /// Registry value name "leaseLastSyncStatus" differs from the property name; use that name
        /// when looking for it in the registry.
        /// </summary>
        public string Lease_LastLeaseSyncStatus
        {
            get { return _lease_LastLeaseSyncStatus; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("leaseLastSyncStatus", value.ToString(), RegistryValueKind.String);
                    }
                }
                _lease_LastLeaseSyncStatus = value;
            }
        }

        private string _lease_ToBeDownloadedInLastCLSync;
        /// <summary>
        /// Stored under "leaseToBeDownloadedInLastCLSync" and not loaded by the constructor.
        /// </summary>
        public string Lease_ToBeDownloadedInLastCLSync
        {
            get { return _lease_ToBeDownloadedInLastCLSync; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("leaseToBeDownloadedInLastCLSync", value.ToString(), RegistryValueKind.String);
                    }
                }
                _lease_ToBeDownloadedInLastCLSync = value;
            }
        }

        private string _lease_DownloadedInLastCLSync;
        /// <summary>
        /// Stored under "leaseDownloadedInLastCLSync" and not loaded by the constructor.
        /// </summary>
        public string Lease_DownloadedInLastCLSync
        {
            get { return _lease_DownloadedInLastCLSync; }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("leaseDownloadedInLastCLSync", value.ToString(), RegistryValueKind.String);
                    }
                }
                _lease_DownloadedInLastCLSync = value;
            }
        }

        public virtual CallHomeResponseState GetCallHomeResponse(bool allowCredUi, string jsonPayload, int minimumFrequencyInMinutes, bool isSilentLogin = false)
        {
            return null;
        }

        public virtual LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi, int minimumFrequencyInHours, bool cachedOnly = false)
        {
            return null;
        }


        public virtual void RefreshLeaseEndpoints(bool allowCredUi)
        {
            return;
        }
        /// <summary>
        /// Returns null in three cases: caching is disabled (the stale file is deleted first),
        /// there is no file, or the file cannot be parsed. Success also sets
        /// LastEnemerationWasPartial and SupportsSubscription from the root attributes, so
        /// restoring the cache changes provider state.
        /// </summary>
        protected virtual IList<IResource> RestoreCachedResourceList()
        {
            try
            {
                if (Config.DisableCacheOfResourceList)
                {
                    InvalidateCacheFile();
                    return null;
                }

                string cacheFilename = CacheFileName;
                if (!File.Exists(cacheFilename))
                    return null;

                Tracer.Misc.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": Store_Cached_Load_Start");

                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(cacheFilename);
                // CacheResourceList writes no XML declaration, so the root element is the first
                // child. Any other first node makes the cast fail and takes the catch path, which
                // deletes the file.
                XmlElement root = (XmlElement)xdoc.FirstChild;
                string cacheVersion = root.GetAttribute("version");

                // Compared case-insensitively. A missing attribute resets the flag to false rather
                // than leaving its previous value.
                if (root.HasAttribute("partial") &&
                    root.GetAttribute("partial")
                        .Equals("true", StringComparison.OrdinalIgnoreCase))
                    LastEnemerationWasPartial = true;
                else
                    LastEnemerationWasPartial = false;

                if (root.HasAttribute("supportsSubscription") &&
                    root.GetAttribute("supportsSubscription")
                        .Equals("true", StringComparison.OrdinalIgnoreCase))
                    SupportsSubscription = true;
                else
                    SupportsSubscription = false;

                RestoreAttributes(xdoc);

                IList<IResource> rv = new List<IResource>();
                Tracer.DServices.Trace("Refreshing resorces from cached XML");
                // Only element children become resources; whitespace or comment nodes are skipped.
                foreach (XmlNode cnode in root.ChildNodes)
                {
                    if (cnode is XmlElement)
                    {
                        IResource r = RestoreResourceFromXml((XmlElement)cnode);
                        // One unrestorable element discards the whole cache: the catch deletes the
                        // file and returns null instead of returning a partial list.
                        if (r == null)
                            throw new Exception("Null");
                        rv.Add(r);
                    }
                }

                return rv;
            }
            catch (Exception e)
            {
                InvalidateCacheFile();
                TraceModule.Error(e, "Exception occur while reading the cache file.");
                return null;
            }

        }


        /// <summary>
        /// Once set, these flags stay true until Reset. RefreshResources uses them so Both mode
        /// reaches the network only once, and so Cached or Local modes do not reread the file after
        /// any earlier successful read.
        /// </summary>
        private bool _readFromCache, _readFromNetwork;
        public bool HaveReadFromCacheOrNetwork
        {
            get { return _readFromCache || _readFromNetwork; }
        }

        /// <summary>
        /// With false, fetches from the network with credential UI allowed and overwrites the
        /// cache. With true, returns the cached list, or an empty list when there is none. Neither
        /// path touches the read flags or the global resource list.
        /// </summary>
        public IList<IResource> EnumRemoteResources(bool readCachedResources)
        {
            IList<IResource> local = new List<IResource>();
            if (!readCachedResources)
            {
                local = GetResources(true);
                CacheResourceList(true, local);
            }
            else
            {
                IList<IResource> cached = RestoreCachedResourceList();
                if (cached != null)
                    return cached;
                else
                    return local;
            }
            return local;
        }

        /// <summary>
        /// Returns true only after a successful network read, or when the provider starts deleting
        /// during the fetch. Network CommsErrors are kept, the fallback list is merged and
        /// published, and the error is then rethrown. Other exception types from GetResources
        /// propagate immediately, with nothing merged.
        /// </summary>
        public virtual bool RefreshResources(
            IList<IResource> local,
            RefreshMode networkMode,
            bool allowCredUi,
            Action actionOnNetwork,
            UserIntent intent)
        {
            // The mode is reduced through Source() once, and every later comparison uses the
            // reduced value.
            networkMode = networkMode.Source();
            using (TraceModule.Block(TraceKind.Verbose, "RefreshResources provider={0} net={1} cred={2}",
                this, networkMode, allowCredUi))
            {
                // Example: status Complete with an ordinary intent returns false at once. Complete
                // with intent ResourceRefreshAfterProviderAdd and mode Network goes on to refresh.
                // Complete with that intent in Both mode goes on only while nothing has been read
                // from the network yet. InProgress with a ServiceRecordId containing
                // Config.dummySRID always returns false.
                if (
                    ((StoreConfigurationStatus == StoreConfigurationStatus.Complete) &&
                        (((intent != UserIntent.ResourceRefreshAfterProviderAdd) &&
                            (intent != UserIntent.ResourceRefreshRetrying)) ||
                            ((networkMode != RefreshMode.Network) &&
                                ((networkMode != RefreshMode.Both) || _readFromNetwork)))) ||
                    ((StoreConfigurationStatus == StoreConfigurationStatus.InProgress) &&
                     ServiceRecordId.Contains(Config.dummySRID)))
                {
                    return false;
                }

                // Delete sets IsDeleting before removing anything, so a refresh arriving
                // afterwards marks Failed and touches nothing.
                if (IsDeleting)
                {
                    LastRefreshStatus = LastRefreshStatus.Failed;
                    return false;
                }

                // Holds the network error while the loop falls back to another source; it is
                // rethrown only after the fallback list has been merged.
                CommsError failed = null; // If not null, we have a failure to report
                bool refreshedFromNetwork = false;
                IList<IResource> network = new List<IResource>();
                // State machine over networkMode; every path ends in a break. Example: Cached with
                // no file goes to Network. A CommsError there goes to Local. Local finds no cache
                // and goes to None, which uses this provider's entries in the global list.
                while (true)
                {
                    if (networkMode == RefreshMode.Both)
                    {
                        // Both becomes None once the network has already been read, so it does not
                        // fetch again.
                        networkMode = _readFromNetwork ? RefreshMode.None : RefreshMode.Network;
                        continue;
                    }

                    if (networkMode == RefreshMode.Network)
                    {
                        try
                        {
                            // Give client opportunity to update their state before
                            // we get into subscription matrix stuff

                            CommsError currentCallbackError = null;
                            // Callback errors: a cancelled CommsError or an InvalidDomain
                            // credentials failure is rethrown and becomes failed through the outer
                            // catch. Other CommsErrors are only remembered. Non-CommsError
                            // exceptions are logged and ignored.
                            if(actionOnNetwork!=null)
                            {
                                try
                                {
                                    actionOnNetwork();
                                }
                            catch (CommsError cse)
                            {
                                if (cse.WasCancelled) // user pressed cancel, don't retry
                                    throw;
                                    
                                if (cse.CredentialsProblem == CredentialsFailure.InvalidDomain)
                                    throw cse;

                                TraceModule.NetworkError(cse, "Ignore error during callback - continue with refresh");
                                currentCallbackError = cse;
                            }
                            catch (Exception exc)
                            {
                                TraceModule.UninterestingError(exc,
                                    "Ignore error during callback - continue with refresh");
                            }
                            }

                            bool isCloudAccountOnline = false;

                            // The account counts as online cloud only when the config does not
                            // disable it and IsCloudAccount returns true; its null "unknown"
                            // result counts as not cloud.
                            if (!Config.DisableOnlineModeForCloudAccount)
                            {
                                isCloudAccountOnline = IsCloudAccount() != null && (bool)IsCloudAccount();
                            }

                            // An online cloud account whose intent is NetworkCycleStoreRefresh
                            // skips the fetch entirely. That path sets status Unknown and returns
                            // false without merging or rethrowing.
                            if (!isCloudAccountOnline || (isCloudAccountOnline && intent != UserIntent.NetworkCycleStoreRefresh))
                            {
                                
                                    network = GetResources(allowCredUi);
                                    // Disabled resources are removed before merging, so they end
                                    // up as local orphans or disappear from the list. The ToList
                                    // snapshot makes it possible to remove items while iterating.
                                    foreach (var kvp in (network ?? new List<IResource>()).Where(r => SubscriptionStateUtils.IsDisabled(r.State)).ToList())
                                    {
                                        network.Remove(kvp);
                                        TraceModule.Trace("Remove disabled app - {0} , from Resources list", kvp.FriendlyName);
                                    }

                                    // A null result with a pending callback error throws that
                                    // error, which leads to the Local fallback. A null result
                                    // without one counts as a successful read and is turned into
                                    // an empty list after the loop.
                                    if (network == null)
                                    {
                                        // This can happen if derived class handled error reporting and returned null
                                        // rather than raising an exception.
                                        if (currentCallbackError != null)
                                        {
                                            throw currentCallbackError;
                                        }
                                    }

                                    // Marked before echoing uninstalls, so an echo failure does
                                    // not undo the successful read.
                                    _readFromNetwork = true;
                                
                                    // Failures while reporting offline uninstalls are only logged;
                                    // they never fail the refresh.
                                    try
                                    {
                                        EchoOfflineUninstallsToServer(allowCredUi, network);
                                    }
                                    catch (Exception e2)
                                    {
                                        Tracer.DServices.Error(e2, "Error resolving offline uninstalls (ignore)");
                                    }
                            }
                            else if (isCloudAccountOnline && intent == UserIntent.NetworkCycleStoreRefresh)
                            {
                                LastRefreshStatus = LastRefreshStatus.Unknown;
                                return false;
                            }

                            // networkMode stays Network after the break. That value later enables
                            // Stage 3 and sets the LastOK status.
                            break;
                        }
                        catch (CommsError e)
                        {
                            // The error is kept and the loop retries in Local mode. Local never
                            // falls back to Network, so this cannot loop.
                            failed = e;
                            networkMode = RefreshMode.Local;
                        }
                        continue;
                    }

                    if (networkMode == RefreshMode.Cached || networkMode == RefreshMode.Local)
                    {
                        // After any earlier successful read, Cached or Local falls through to None
                        // instead of rereading the file.
                        if (_readFromNetwork || _readFromCache)
                        {
                            networkMode = RefreshMode.None;
                            continue;
                        }

                        network = RestoreCachedResourceList();

                        if (network == null)
                        {
                            // On a cache miss, Cached escalates to Network while Local gives up to
                            // None.
                            networkMode = 
                                networkMode == RefreshMode.Cached ?
                                RefreshMode.Network :
                                RefreshMode.None;

                            continue;
                        }
                        Tracer.Misc.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": Store_Obtained");
                        _readFromCache = true;
                        // Normalized to Local so the merge below treats a cache hit the same way
                        // in both modes.
                        networkMode = RefreshMode.Local;
                        break;
                    }

                    // None mode: this provider's current entries in the global list; if it has
                    // none, a copy of the caller's list.
                    network = mstate.Resources.Where(r => r.Provider == this).ToList();
                    if (network.Count == 0)
                        network = new List<IResource>(local);

                    break;
                }

                // Delete may have run during the fetch. This returns true without merging, so
                // nothing is added back to a deleted provider.
                if (IsDeleting)
                {
                    LastRefreshStatus = LastRefreshStatus.Failed;
                    return true;
                }
                // Covers GetResources returning null without a pending callback error.
                if (network == null)
                    network = new List<IResource>();

                // There are now network==refreshed RL, and local==current list
                // We need to merge them.
                // Devise approach:
                //  1. Local-only objects - in network but not matched to anything local - might be built-in, add+++ 
                //  2. Local objects that still exist - might be user subscribed built-in
                //  3. Local objects that no longer exist on network - let them go.
                //  4. Objects in network that are not local - if subscribed, they need to be added
                //      (they were filtered at enumeration)

                IList<IResource> localOrphans = new List<IResource>();

                // None mode skips merging because network is then already this provider's current
                // list.
                if (networkMode != RefreshMode.None)
                {
                    // Stage 1 + 2

                    foreach (IResource l in local)
                    {
                        // Matching is by RID, comparing each local item against the network list.
                        // On a match the local state is copied onto the network object, which
                        // replaces it.
                        string lrid = l.RID;
                        IResource match = network.FirstOrDefault(q => q.RID == lrid);
                        if (match != null)
                        {
                            MergeLocalResource(match, l);
                        }
                        else
                        {
                            TraceModule.Trace("LocalResource {0} has no match on network. mode={1} err={2} s={3} p={4}",
                                l, networkMode, failed, _lastRefreshStatus,
                                LastEnemerationWasPartial);

                            // Only a complete, error-free network enumeration may mark a vanished
                            // local resource ForceRefresh. With a failure, a partial enumeration
                            // or a cache source, the DisabledByAdmin flag follows Enabled instead.
                            // Either way the orphan is kept in the merged list.
                            if (failed == null && !LastEnemerationWasPartial && networkMode == RefreshMode.Network)
                            {
                                // Stage 3
                                ResourceSubscriptionStateUtils.SetFlag(l, SubscriptionState.ForceRefresh);
                            }
                            else
                            {
                                if (Enabled)
                                {
                                    ResourceSubscriptionStateUtils.ClearFlag(l, SubscriptionState.DisabledByAdmin);
                                }
                                else
                                {
                                    ResourceSubscriptionStateUtils.SetFlag(l, SubscriptionState.DisabledByAdmin);
                                }
                            }
                            localOrphans.Add(l);
                        }
                    }

                    // Stage 4 - add subscribed objects that we don't have a local copy of
                    foreach (IResource n in network.Where(q=>SubscriptionStateUtils.IsLogicallySubscribed(q.State)))
                    {
                        string nrid = n.RID;
                        if (local.FirstOrDefault(q => q.RID == nrid) == null)
                        {
                            if (ServerSubscriptionStateUtils.IsSubscribed(n.ServerState) && !_readFromNetwork
                                && _readFromCache && !n.HaveSuitableClient)
                            {
                                // Self-subscribe on cached network refresh - server knows about it
                                // but it was filtered locally.
                                n.DisplayOrder = n.ServerSideDisplayOrder;
                                ResourceSubscriptionStateUtils.SetFlag(n, SubscriptionState.Been_Subscribed_Server | SubscriptionState.Subscribed);
                            }
                            else
                            {
                                ResourceSubscriptionStateUtils.ClearFlag(n, SubscriptionState.Been_Subscribed_Local);
                            }
                                
                        }
                    }
                }

                // Depends on the read flags rather than on networkMode. It therefore also runs
                // when this call fell through to None after an earlier cache read.
                if(!_readFromNetwork && _readFromCache)
                
                {
                    //If network is not authorised
                    //either a) there is no network
                    // b) we are weaking credential dialog
                    //In that case we'll assure that newly subscribed resources
                    //doesn't go unnoticed check list it with the cache.
                        
                    foreach (var n in network.Where(q => ServerSubscriptionStateUtils.IsSubscribed(q.ServerState)))
                    {
                        string nrid = n.RID;
                        if (local.FirstOrDefault(q => q.RID == nrid) == null && ! n.HaveSuitableClient )
                        {
                            n.DisplayOrder = n.ServerSideDisplayOrder;
                            ResourceSubscriptionStateUtils.SetFlag(n, SubscriptionState.Been_Subscribed_Server | SubscriptionState.Subscribed);
                        }
                    }
                }
                    

                IList<IResource> merged;

                // Orphans are appended after the network items, so they keep their place behind
                // the refreshed resources.
                if (localOrphans.Count > 0)
                {
                    Trace_DumpLocalOrphans(network, localOrphans);
                    merged = network.Concat(localOrphans).ToList();
                }
                else
                    merged = network;

                // For a passthrough client, every resource whose RID ends with the published app
                // name is removed. The match looks only at the end of the RID, not at what comes
                // before it.
                if(mstate.PassthroughHelper.IsPassthroughClient)
                {
                    foreach(var resource in merged.Where(x => x.RID != null && x.RID.EndsWith(mstate.PassthroughHelper.PublishedAppName)).ToList())
                    {
                        merged.Remove(resource);
                    }
                }
                

                // Example: StaleCredentials with allowCredUi false gives AccessDenied, and with
                // true gives Failed. InvalidDomain also calls NotifyAboutAuthDomainChange.
                // Cancellation is checked first and wins over any credentials problem.
                if (failed != null)
                {
                    if (failed.WasCancelled)
                        LastRefreshStatus = LastRefreshStatus.Cancelled;
                    else if (failed.CredentialsProblem == CredentialsFailure.AccountRestricted)
                        LastRefreshStatus = LastRefreshStatus.AccessDenied;
                    else if (failed.CredentialsProblem ==
                             CredentialsFailure.StaleCredentials &&
                             allowCredUi == false)
                        LastRefreshStatus = LastRefreshStatus.AccessDenied;
                    else if (failed.CredentialsProblem == CredentialsFailure.InvalidDomain)
                    {
                        LastRefreshStatus = LastRefreshStatus.AccessDenied;
                        NotifyAboutAuthDomainChange();
                    }
                    else
                        LastRefreshStatus = LastRefreshStatus.Failed;
                }
                else
                {
                    // For opportunistic refreshes that succeed, set a flag so the caller
                    // can ignore this happy event.
                    if (networkMode == RefreshMode.Network)
                    {
                        LastRefreshStatus = LastRefreshStatus.LastOK;
                        refreshedFromNetwork = true;
                    }
                }

                // An empty merged list skips the continuation, so that call neither removes
                // resources from the global list nor rebuilds the categories.
                if (merged.Count > 0)
                {
                    Action merge = new Action(()=>RefreshResources_Continuation(merged));
                    // The continuation runs synchronously: through Dispatcher.Invoke when a
                    // dispatcher exists, otherwise inline on the calling thread.
                    if (mstate.Dispatcher == null)
                        merge();
                    else
                        mstate.Dispatcher.Invoke(merge);
                }

                if (failed != null)
                {
                    TraceModule.CallCompletedWithError(failed, "Refresh failed for {0}", ID);
                    // Rethrown after publishing, so the caller sees the error while the fallback
                    // list is already applied.
                    throw failed;
                }
                else
                {
                    if (LastEnemerationWasPartial)
                        TraceModule.CallCompletedWithError("Partial Enumeration");
                    else
                        ProblemReporter.CallComplete();
                }
                return refreshedFromNetwork;
            }
        }

        
        /// <summary>
        /// Processes the "pendingUninstalls" value, a multi-string or a single string of RIDs. For
        /// this provider's entries found on the network, the app is unsubscribed when settings ask
        /// and the entry is dropped. A failed unsubscribe keeps the entry. Entries missing from the
        /// network are dropped unless the enumeration was partial.
        /// </summary>
        private void EchoOfflineUninstallsToServer(bool allowCredUi, IList<IResource> network)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle", true))
            {
                object p = key.GetValue("pendingUninstalls", null);
                if (p != null)
                {
                    bool changed = false;
                    List<string> items = new List<string>();
                    if (p is string[])
                        items.AddRange((string[])p);
                    else if (p is string)
                        items.Add((string)p);

                    for (int i = 0; i < items.Count; i++)
                    {
                        // Entries owned by other providers are skipped and written back unchanged.
                        if (ResourceUtils.ProviderIdFromRID(items[i]) != this.ID)
                            continue;

                        using (Tracer.Install.Block("Echo local install to server for {0}", items[i]))
                        {
                            // FirstOrDefault runs the lambda at once, so capturing the loop
                            // variable i reads the current index.
                            IResource match = network.FirstOrDefault(n => n.RID == items[i]);
                            if (match != null)
                            {
                                Tracer.Install.Trace("Found resource");

                                try
                                {
                                    if(match.Provider.Settings.UnsubscribeOnUninstall)
                                        match.Unsubscribe(allowCredUi);

                                    Tracer.Install.Trace("Remove from uninstall list");

                                    changed = true;
                                    // The decrement offsets RemoveAt. Example: for [a,b], removing
                                    // a at index 0 makes i -1, the loop's i++ returns it to 0, and
                                    // b is processed next.
                                    items.RemoveAt(i--);
                                }
                                catch (Exception e)
                                {
                                    Tracer.DServices.Error(e, "(Sync) Failed to unsubscribe to {0}", match.RID);
                                }

                                continue;
                            }

                            if (LastEnemerationWasPartial)
                            {
                                // Don't remove entry becase we don't know about it yet.
                                Tracer.Install.Trace("Provider enumeration was partial, keep entry for later");
                                continue;
                            }

                            Tracer.Install.Trace("Resource was removed from provider");
                            Tracer.Install.Trace("Remove from uninstall list");

                            changed = true;
                            items.RemoveAt(i--);
                        }
                    }
                    // The registry is written only when an entry was removed; an emptied list
                    // deletes the value instead of storing an empty array.
                    if (changed)
                    {
                        if (items.Count == 0)
                            key.DeleteValue("pendingUninstalls");
                        else
                            key.SetValue("pendingUninstalls", items.ToArray(), RegistryValueKind.MultiString);
                    }
                }
            }
        }

        /// <summary>
        /// Writes both pre-merge lists into one XML trace note. Any exception, including a resource
        /// that does not implement IDbDump, is logged and ignored.
        /// </summary>
        private void Trace_DumpLocalOrphans(IEnumerable<IResource> network, IList<IResource> localOrphans)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                XmlElement top = xdoc.CreateElement("Dump");
                xdoc.AppendChild(top);
                XmlElement nets = xdoc.CreateElement("network");
                top.AppendChild(nets);
                foreach (IResource l in network)
                    (l as IDbDump).DbDumpChild(nets, "");

                XmlElement orphs = xdoc.CreateElement("localOrphans");
                top.AppendChild(orphs);
                foreach (IResource l in localOrphans)
                    (l as IDbDump).DbDumpChild(orphs, "");

                TraceModule.Trace(TraceKind.Note, xdoc, "PreMerge");

            }
            catch (Exception e)
            {
                TraceModule.Error(e, "Error generating dbdump");
            }
        }

        /// <summary>
        /// Set by subclasses and by cache restore. It decides the partial cache attribute, whether
        /// vanished resources get ForceRefresh, and whether unmatched pending uninstalls are kept.
        /// </summary>
        public bool LastEnemerationWasPartial { get; protected set; }

        /// <summary>
        /// Updates the global list by RID, limited to items whose Provider is this one, merging
        /// matches through ResourceMerge. It then fetches icons for this provider's resources
        /// (visible stores only, skipping pre-launch resources) and rebuilds the sorted category
        /// list.
        /// </summary>
        private void RefreshResources_Continuation(IList<IResource> rlist)
        {

            using (Tracer.Misc.Block("Refresh-Continuation provider={0}", this))
            {
                ListUtils.UpdateList(
                    mstate.Resources, rlist,
                    ResourceIDMatches, ProviderMatch, ResourceMerge);

                if (StoreType == StoreType.Visible && Config.EagerFetchIcons)
                {
                    foreach (IResource r in mstate.Resources)
                    {
                        ResourceImageCacheBase ri = r as ResourceImageCacheBase;
                        if (ri != null && r.Provider == this && !r.IsPreLaunchResource)
                        {
                            ri.LazyGetIcons();
                        }
                    }
                }

                List<string> categories = BuildCategoryList(rlist);

                // Categories are matched as plain strings; the existing entry is kept on a match
                // and ordering uses the culture comparer above.
                ListUtils.UpdateList(
                    _categories, categories,
                    ListUtils.MatchString, ListUtils.MisMatchAll<string>(), ListUtils.MergeOrig<string>(),
                    new StringComparer());
            }
        }

        /// <summary>
        /// Returns each distinct category plus every ancestor path, sorted. Example:
        /// "Office\Tools\Editors" adds itself, "Office" and "Office\Tools". Null categories and
        /// repeats are skipped.
        /// </summary>
        private static List<string> BuildCategoryList(IEnumerable<IResource> resourceList)
        {
            var x = resourceList.SelectMany(r => r.PublishedCategories, (r, c) => c);
            var flatCategories = new Dictionary<string, object>();

            foreach (string category in x)
            {
                if (category!=null && !flatCategories.ContainsKey(category))
                {
                    flatCategories[category] = null;
                    if (category.Contains(@"\"))
                    {
                        string[] pieces = category.Split('\\');
                        string r = pieces[0];
                        flatCategories[r] = null;
                        // Stops before the last piece because the full path was already added. For
                        // [Office, Tools, Editors] only i=1 runs, adding "Office\Tools".
                        for (int i = 1; i < pieces.Length - 1; i++)
                        {
                            r = r + '\\' + pieces[i];
                            flatCategories[r] = null;
                        }
                    }
                }

            }
            List<string> result = new List<string>(flatCategories.Keys);
            result.Sort();
            return result;

        }
        #endregion

        #region DELETE PROVIDER

        public bool IsDeleting { get; private set; }

        /// <summary>
        /// The order matters: the IsDeleting flag comes first so a concurrent refresh stops itself.
        /// Then the provider and its resources leave the global lists, credentials are flushed
        /// without keeping the username, the HKCU subtree is deleted, and Dispose runs last.
        /// </summary>
        public virtual void Delete()
        {
            IsDeleting = true;
            mstate.Providers.Remove(this);
            for (int i = 0; i < mstate.Resources.Count; i++)
            {
                if (mstate.Resources[i].Provider == this)
                {
                    mstate.Resources.RemoveAt(i);
                    // The decrement offsets RemoveAt so the element shifted into slot i is not
                    // skipped.
                    i--;
                }
            }
            FlushCredentials(false);
            RemoveFromRegistry();
            Dispose();
        }

        #endregion

        #region SMALL STUFF

        /// <summary>
        /// Deletes the whole HKCU subtree. Registry.DeleteSubKeyTree throws when the subkey does
        /// not exist, and nothing here catches it.
        /// </summary>
        private void RemoveFromRegistry()
        {
            if (RegistryKeyUnderCU != null)
            {
                Registry.CurrentUser.DeleteSubKeyTree(RegistryKeyUnderCU);
            }
        }

        /// <summary>
        /// Limits UpdateList to this provider's entries so other providers' resources in the global
        /// list stay untouched.
        /// </summary>
        private bool ProviderMatch(object a)
        {
            return ((IResource)a).Provider == this;
        }

        private static bool ResourceIDMatches(IResource a, IResource b)
        {
            return a.RID == b.RID;
        }

        /// <summary>
        /// Returns the object kept in the global list. When an existing LocalResource meets a new
        /// non-local resource, the local state is copied into the new one, which wins. When both
        /// are local or both non-local, the old object absorbs the newer data and stays.
        /// </summary>
        private IResource ResourceMerge(IResource oldRes, IResource newRes)
        {
            if (oldRes == newRes)
                return oldRes;


            bool oldIsLocal = oldRes is LocalResource;
            bool newIsLocal = newRes is LocalResource;

            if (oldIsLocal && !newIsLocal)
            {
                // State wins...
                LocalResource old = oldRes as LocalResource;
                MergeLocalResource(newRes, old);
                return newRes;

            }
            else if (!oldIsLocal && newIsLocal)
            {
                // Basically can't happen ...
                return newRes;
            }
            else
            {
                oldRes.MergeFromNewerVersion(newRes);
                return oldRes;
            }
        }

        /// <summary>
        /// Local DisplayOrder wins when set. Local subscription bits are ORed in only when the
        /// remote item is neither transitioning nor subscribed and the local item is subscribed, so
        /// subscription never goes backwards. The local thumbprint and registry key always win; a
        /// null remote command line is filled from the local one.
        /// </summary>
        protected virtual void MergeLocalResource(IResource rr, IResource ll)
        {
            if (ll.DisplayOrder != null)
                rr.DisplayOrder = ll.DisplayOrder;

            // Rules - don't let us go into parse state - check whether we're already in a transition state first
            // (if not, let them go on), if resource is already subscribed, don't let us go backwards,

            if (!SubscriptionStateUtils.IsATranssitionState(rr.State) && !SubscriptionStateUtils.IsLogicallySubscribed(rr.State) && SubscriptionStateUtils.IsLogicallySubscribed(ll.State))
                rr.State |= ll.State;
                
            rr.LocalThumbprint = ll.LocalThumbprint;
            rr.LocalRegistryKey = ll.LocalRegistryKey;
            rr.LaunchCommandLine = rr.LaunchCommandLine ?? ll.LaunchCommandLine;
        }

        /// <summary>
        /// Example: a user override of false beats an admin setting of true, giving false. With no
        /// override, the admin value applies.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (EnabledUserOverride != null)
                    return EnabledUserOverride.GetValueOrDefault();
                else
                    return EnabledByAdmin;
            }
        }

        #endregion

        #region MERGING
        /// <summary>
        /// True only for providers whose key lives under HKCU, the same condition that allows the
        /// setters to persist.
        /// </summary>
        public virtual bool MayChangeNameOrConfig
        {
            get { return RegistryKeyUnderCU != null; }
        }

        public virtual bool SupportsSubscription { get; protected set; }

        /// <summary>
        /// When this provider's settings are loaded and the newer instance's are not, the two
        /// settings objects are swapped, so the new provider keeps the loaded ones. The newer
        /// instance is returned in every case.
        /// </summary>
        public virtual IProvider MergeChanges(IProvider newVersion)
        {
            // Reload config on plugin upgrade...
            if (_config.IsLoaded && newVersion is ProviderBase && !((ProviderBase)newVersion)._config.IsLoaded)
            {
                ProviderBase np = newVersion as ProviderBase;
                IProviderSettings old = np._config;
                np._config = _config;
                _config = old;
            }
            return newVersion;
        }

        #endregion
        /// <summary>
        /// The native result code is only logged (0 means success); the method returns true
        /// whatever the code.
        /// </summary>
        public bool DisconnectAllUserSessions()
        {
            var result = CCM.DisconnectAllSessions(Config.ObrotroICAPath);
            if (result == 0)
                Tracer.Launch.Trace("DisconnectAllSessions complete");
            else
                Tracer.Launch.Error("DisconnectAllSessions error code: {0}", result);

            return true;
        }

        /// <summary>
        /// An empty username is recorded as code 1: the native call is skipped and an error is
        /// logged. The method returns true in every case.
        /// </summary>
        public bool DisconnectUserSessions(string username, string domain="")
        {
            int result = 0;
            if (String.IsNullOrEmpty(username))
            {
                Tracer.Launch.Trace("Unable to disconnect user sessions - no username provided.");
                result = 1;
            }

            if (result == 0)
                result = CCM.DisconnectUserSessions(Config.ObrotroICAPath, username, domain);

            if (result == 0)
                Tracer.Launch.Trace("DisconnectUserSessions complete");
            else
                Tracer.Launch.Error("DisconnectUserSessions error code: {0}", result);

            return true;
        }

        /// <summary>
        /// Logs the native result code and returns true whatever the code.
        /// </summary>
        public bool LogoffUserSessions()
        {
            var result = CCM.DisconnectAllSessions(Config.ObrotroICAPath);
            if (result == 0)
                Tracer.Launch.Trace("DisconnectAllSessions complete");
            else
                Tracer.Launch.Error("DisconnectAllSessions error code: {0}", result);

            return true;
        }

        /// <summary>
        /// Clears the caller's document string and reports no update.
        /// </summary>
        public virtual bool CheckForUpdatedDiscoveryDocument(ref string discoveryDoc,bool allowCredUi)
        {
            discoveryDoc = "";
            return false;
        }

        /// <summary>
        /// Wraps this provider's dump in a "Provider" element appended to the parent.
        /// </summary>
        public override void DbDumpChild(XmlElement parent, string options)
        {
            XmlElement e = Utils.AppendChild(parent, "Provider");
            DbDumpSelf(e, options);
        }

        /// <summary>
        /// Writes the class name, identity and configuration fields first, then the base class adds
        /// its own data to the same element.
        /// </summary>
        public override void DbDumpSelf(XmlElement e, string options)
        {
            Utils.AppendChild(e, "Class").InnerText = GetType().Name;
            Utils.AppendChild(e, "ID").InnerText = ID;
            Utils.AppendChild(e, "FriendlyName").InnerText = FriendlyName;
            Utils.AppendChild(e, "ConfigURL").InnerText = ConfigURL;
            Utils.AppendChild(e, "SupportsSubscription").InnerText = SupportsSubscription.ToString();
            base.DbDumpSelf(e, options);
        }
        /// <summary>
        /// Held only in memory and not persisted to the registry.
        /// </summary>
        private string _EndpointKeyId;
        public string EndpointKeyId
        {
            get { return _EndpointKeyId; }
            set { _EndpointKeyId = value; }
        }

        private string _IsSubProviderOf;
        /// <summary>
        /// Persisted under "SubStoreOf", where null is written as an empty string. The constructor
        /// turns an empty value back into null.
        /// </summary>
        public string IsSubProviderOf
        {
            get
            {
                return _IsSubProviderOf;
            }
            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                            key.SetValue("SubStoreOf", value ?? "", RegistryValueKind.String);
                    }
                }
                _IsSubProviderOf = value;
            }
        }

        public string OnlineStatus
        {
            get;
            set;
        }

        public virtual Uri GetStoreURL()
        {
            return null;
        }

        public virtual Uri GetAnalyticsStoreURL()
        {
            return null;
        }

        public virtual Uri GetNgsPolicyURL()
        {
            return null;
        }

        public virtual Uri GetNgsPolicyURLSecure()
        {
            return null;
        }
        public virtual Uri GetNgsPublicCertUrl()
        {
            return null;
        }

        public virtual Uri GetSecureBrowserPolicyUrl()
        {
            return null;
        }

        public virtual string GetMicroappsEndpointsService()
        {
            return string.Empty;
        }

        public virtual string GetZTNAEndpointsService()
        {
            return string.Empty;
        }

        /// <summary>
        /// Null means unknown; RefreshResources treats it as not an online cloud account.
        /// </summary>
        public virtual bool? IsCloudAccount()
        {
            return null;
        }

        public virtual bool GetWebCookies(bool allowCredUi)
        {
            return false;
        }

        public virtual void SendRecordLaunchUrlToServer(IResource resource, string transactionId)
        {}

        public virtual void SendShareFileInformation(ref STFMessage sfmsg)
        {
            sfmsg = null;
        }

        public virtual void SendLoggedInUserInformation(ref STFMessage sfmsg)
        {
            sfmsg = null;
        }
        public virtual void SendCemInformation(ref STFMessage sfmsg, string primaryStoreId,bool waitingUserLogin=false)
        {
            sfmsg = null;
        }

        public virtual void FillZTNAInformation(ref Obrotro.Workspace.Client.SDK.SsoIPCMessage sMsg)
        {
            sMsg = null;
        }
        public virtual void SendSaasContextInformation(ref CBMessage sfmsg, string storeId, bool allowCredUI)
        {
            sfmsg = null;
        }
        public virtual void SetSaasContextInformation(string authDomain, string ngsPolicyUrl, string storeId,string ssourl, string url)
        {}

        public virtual string GetAuthEndpointUrl()
        {
            return String.Empty;
        }

        public virtual string GetTokenServiceUrl()
        {
            return String.Empty;
        }

        public virtual string GetTrampolineEndpointUrl()
        {
            return String.Empty;
        }
        /// <summary>
        /// Called by RefreshResources when a refresh fails with an InvalidDomain credentials
        /// problem.
        /// </summary>
        public virtual void NotifyAboutAuthDomainChange(bool isAuthDomainChanged = true)
        {}

        public virtual void UpdateProviderConfiguration(IDictionary<string, string> discoveryJson, IDictionary<string, string> roamingAccountsJson, JToken idpClientConfig)
        { }

        public virtual string GetProperty(string name)
        {
            return string.Empty;
        }

        /// <summary>
        /// The base always reports QueryRequired and discards any assigned value.
        /// </summary>
        public virtual WSMigrationState WSMigrationStatus { get { return WSMigrationState.QueryRequired; } set { } }

        public virtual string GetNGSCookie(bool allowCredUI)
        {
            return null;
        }

        /// <summary>
        /// The base always reports zero and discards assignments.
        /// </summary>
        public virtual uint MigrationSkipCount { get { return 0; } set { } }

        public virtual string WSMigrationUrl { get; set; }


        public virtual EventHandler OnSuccessfulStoreDiscovery { get; set; }
        public virtual EventHandler<InActivityLogOffStoreArgs> InactivityLogOffOnStartCompleted { get; set; }
        public EventHandler<Dazzle.Model.CommsError> CommsErrorReceived { get; set; }
        public virtual void OnInActivityLogOffOnStartCompleted(InActivityLogOffStoreArgs e)
        {}

        public virtual HashSet<string> GetIdpDomains()
        {
            return null;
        }
        public virtual bool isPrimaryStore()
        {
            return false;
        }
    }



}
