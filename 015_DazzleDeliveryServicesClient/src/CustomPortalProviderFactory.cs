/*
 * Creates and reloads CustomPortalProvider instances persisted as registry subkeys tagged with a
 * "type" value of PROVIDER_TYPE. Create derives a unique subkey name from the store name, writes
 * the tag and the config values, and returns a provider over that key; Load recognises such
 * subkeys by the tag and rebuilds the provider from the stored config URL. Static holds a shared
 * instance that exists only after InitStaticReference runs. The URL validation methods accept any
 * input without checking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;

namespace Dazzle.DeliveryServicesClient
{
  public class CustomPortalProviderFactory : IProviderFactory
  {
    public const string PROVIDER_TYPE = "CustomPortal";
    public static CustomPortalProviderFactory Static { get; private set;}

    public static void InitStaticReference()
    {
      Static = new CustomPortalProviderFactory();
    }

    /// <summary>
    /// Compares against existing subkey names case-insensitively and appends a growing counter to
    /// the base (not to the previous try), e.g. base "Store" with "store" and "Store1" present
    /// yields "Store2".
    /// </summary>
    public static string MakeUniqueId(string baseid, IRegistryKey parentKey)
    {
      string tryid = baseid;
      int count = 0;
      IList<string> existingKeys = parentKey.GetSubKeyNames();
      while (existingKeys.Contains(tryid, StringComparer.OrdinalIgnoreCase))
      {
        count++;
        tryid = baseid + count.ToString();
      }
      return tryid;
    }

    public IProvider Create(IGlobalState state, RegistryKey parentKey, string name, string configURL, string fromAdmin,
      bool isCloudAccount = false, bool isCustomPortal = true, bool isDiscoveredByEmail = false, string email = "")
    {
      // Only custom portals are handled; the remaining flags and email are ignored, and any other
      // request gets null.
      if (isCustomPortal)
        return Create(state, LiveRegistry.Static, LiveRegistryKey.Wrap(parentKey), name, configURL, fromAdmin);
      else
        return null;
    }

    private IProvider Create(IGlobalState state, IRegistry registry, IRegistryKey parentKey, string name,
      string configURL, string fromAdmin)
    {
      // A malformed or relative configURL makes the Uri constructor throw; a well-formed non-https
      // URL returns null before any registry key is created.
      var uri = new Uri(configURL);
      if (uri.Scheme.ToLower() != "https")
        return null;
      string id = MakeUniqueId(Utils.StoreIdFromStoreName(name), parentKey);

      using (IRegistryKey key = parentKey.CreateSubKey(id))
      {
        // The type tag is what Load checks later, so without it the subkey would never be reloaded
        // as this provider.
        key.SetValue("type", PROVIDER_TYPE);
        var config = new ProviderRegistryConfig(registry, key);
        config.FriendlyName = name;
        config.ConfigUrl = configURL;
        config.ConfiguredByAdministrator = fromAdmin;
        config.IsCloudAccount = false;
        return new CustomPortalProvider(state, key, configURL, config);
      }
    }

    public IProvider Load(IGlobalState state, RegistryKey key)
    {
      return Load(state, LiveRegistry.Static, LiveRegistryKey.Wrap(key));
    }

    public IProvider Load(IGlobalState state, IRegistry registry, IRegistryKey key)
    {
      if (key == null)
        return null;
      object type = key.GetValue("type", null);
      // Null key, missing tag, a non-string tag or a different provider type all return null.
      if (type != null && type is string && (string)type == PROVIDER_TYPE)
      {
        var config = new ProviderRegistryConfig(registry, key);
        return new CustomPortalProvider(state, key, config.ConfigUrl, config);
      }
      return null;
    }
    
    public ValidateURLStatus ValidateURLEnteredByUser(string configURL, out string actualURLValidated,
      bool useNetwork)
    {
      // Echoes the input back and reports OK without any check or network call.
      actualURLValidated = configURL;
      var result = ValidateURLStatus.OK;
      return result;
    }

    // Only validate the URL format, do not make any network calls.
    public bool ValidateURLFormat(string configURL)
    {
      return true;
    }
  }
}
