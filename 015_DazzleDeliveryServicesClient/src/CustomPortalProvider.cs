/*
 * Provider whose identity and admin settings (ID, friendly name, description, service record,
 * enabled flags, administrator) are read and written straight through the IProviderConfig held in
 * RegistryConfig, which CustomPortalProviderFactory builds over the provider's registry key. Most
 * provider operations are fixed no-ops: refresh reports success, resources come back null,
 * reconnect reports no sessions, session disconnects return false and credentials are not flushed.
 * MergeChanges is the only method with real logic; it keeps loaded settings alive when a provider
 * is replaced by a freshly built one.
 */
using System;
using System.Collections.Generic;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.DeliveryServicesClient
{
  public class CustomPortalProvider : ProviderBase
  {
    public override string ID { get { return this.RegistryConfig.ID; } } //set in ProviderFactorys Create
    public IProviderSettings Settings { get; private set; }
    public override IProviderFactory Factory { get; }
    public override string FriendlyName { get { return RegistryConfig.FriendlyName; } set { RegistryConfig.FriendlyName = value; } } //make public as it will be put through unchanged to IResource.ProviderFriendlyName
    public override string Description { get { return RegistryConfig.Description; } set { RegistryConfig.Description = value; } } //possibly from aggregator
    public override string ConfigURL { get; set; } //make public as it will be put through to IResource.IProvider.GetProperty(Config.propertyWebLoginPage)
    public override bool IsDiscoveredByEmail { get; set; }
    public override string SourceAddress { get; set; } = String.Empty;

    public override string ServiceRecordId { get { return RegistryConfig.ServiceRecordID; } set { RegistryConfig.ServiceRecordID = value; } } //set in ProviderFactory Create
    public override string UserName { get; set; }

    public override string StoreGuid { get; set; }
    public override string UserGuid { get; set; }
    /// <summary>
    /// The user override wins whenever it has a value; only a null override falls back to the admin
    /// flag, e.g. override false with admin true gives false, override null with admin true gives
    /// true.
    /// </summary>
    public bool Enabled { get { return EnabledUserOverride ?? EnabledByAdmin; } }
    public override bool EnabledByAdmin { get { return RegistryConfig.EnabledByAdmin; } set { RegistryConfig.EnabledByAdmin = value; } }
    public override bool? EnabledUserOverride { get { return RegistryConfig.EnabledUserOverride; } set { RegistryConfig.EnabledUserOverride = value; } }
    public override string ConfiguredByAdministator { get { return RegistryConfig.ConfiguredByAdministrator; } set { RegistryConfig.ConfiguredByAdministrator = value; } }
    /// <summary>
    /// Always false, and the setter discards whatever is assigned.
    /// </summary>
    public override bool UserEnabledDesktopShortcuts { get { return false; } set { } }
    
    public LastRefreshStatus LastRefreshStatus { get; set; }
    public NetworkLocation NetworkLocation { get; set; }

    public bool ChangeInAuthDomainObserved => false;
    public override StoreConfigurationStatus StoreConfigurationStatus { get; set; }

    /// <summary>
    /// Most overridden properties delegate to this field, so it must be set before they are read;
    /// the constructor assigns it right after the base call.
    /// </summary>
    public IProviderConfig RegistryConfig;

    public CustomPortalProvider(IGlobalState state, IRegistryKey key, string configUrl, IProviderConfig RegistryConfig)
      : base(state, key, Tracer.CustomPortal)
    {
      ConfigURL = configUrl;
      this.RegistryConfig = RegistryConfig;
      Settings = new ProviderSettings((string)null); //only used for this.Settings.IsLoaded so unnecessary to implement for this provider type
    }

    public bool DisconnectAllUserSessions()
    {
      return false;
    }

    public bool DisconnectUserSessions(string username, string domain = "")
    {
      return false;
    }

    public override void FlushCredentials(bool keepUsername)
    {
      //nothing
    }

    public override bool? IsCloudAccount()
    {
      return false;
    }

    /// <summary>
    /// When this instance has loaded settings and the replacement is a CustomPortalProvider whose
    /// settings are not loaded, the two swap Settings objects so the returned newVersion carries
    /// the loaded ones. In every case newVersion itself is returned; a replacement of another type
    /// passes through untouched.
    /// </summary>
    public override IProvider MergeChanges(IProvider newVersion)
    {
      if (Settings.IsLoaded && newVersion is CustomPortalProvider && !((CustomPortalProvider)newVersion).Settings.IsLoaded)
      {
        //protect our settings from overwrite if this is a long lived provider
        var theirs = (newVersion as CustomPortalProvider);
        // The replacement's settings are saved before being overwritten so this instance ends up
        // holding them, completing the swap rather than sharing one object.
        var old = theirs.Settings;
        theirs.Settings = Settings;
        this.Settings = old;
      }
      return newVersion;
    }

    /// <summary>
    /// Ignores all arguments, leaves the local list untouched and reports success.
    /// </summary>
    public override bool RefreshResources(IList<IResource> local, RefreshMode networkMode, bool allowCredUi, System.Action actionOnNetwork, UserIntent intent)
    {
      return true;
    }
    public override ReconnectStatus ReconnectUserSessions(bool allowCredUi, string internalAppToLookFor, Func<string, string, string, string, bool?, uint> Show = null, Action<uint, string, uint, string> UpdateLaunchBox = null, bool isBackgroundSilentLaunch = false)
    {
      return ReconnectStatus.SendFromAM___NoSessionsFound;
    }

    public override void ShowReconnectionPrompt(int sessionCount)
    {
    }

    /// <summary>
    /// Returns null rather than an empty list, so this provider supplies no resources of its own.
    /// </summary>
    protected override IList<IResource> GetResources(bool allowCredUi)
    {
      return null;
    }
  }
}
