/*
 * Supplies lease properties and call-home responses for a provider, combining a Base64-encoded
 * JSON cache kept in IProviderConfig with network calls through DeliveryServicesSet.
 * GetLeasePropertiesResponse returns the cache when it is fresh, otherwise asks the cloud, whose
 * successful answers overwrite the cache, and falls back to stale cache and then to built-in
 * defaults. GetCachedLeasePropertiesOrDefault never touches the network. GetCallHomeResponse wraps
 * the call-home status and bytes, logging but never throwing on failure.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;

namespace Dazzle.DeliveryServicesClient
{
  public class LeaseApiWrapper : ILeaseApiWrapper
  {
    private IProviderConfig _config;
    private DeliveryServicesSet services;

    public LeaseApiWrapper(DeliveryServicesSet services,IProviderConfig providerConfig)
    {
      this.services = services;
      _config = providerConfig;
    }

    /// <summary>
    /// Precedence: fresh cache with properties, then cloud, then whatever cache was read however
    /// old, then defaults; exceptions while reading the cache are traced and fall through to the
    /// cloud call.
    /// </summary>
    public LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi, string friendlyName, string storeGuid, string userId,int minimumLeasePropertiesFrequencyInHours)
    {
      LeasePropertiesResponseModel response = null;
      try
      {
        response = GetLeasePropertiesFromCache();
        if(response != null)
        {
          var lastUpdateTime = _config.Lease_CachedPropertiesLastUpdated;
          Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse Checking lastUpdateTime: {0}", lastUpdateTime);
          // A timestamp in the future is distrusted and DateTime.MinValue counts as never set;
          // both skip the cache and go to the cloud.
          if(lastUpdateTime > DateTime.Now)
          {
            Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse invalid cacheLastUpdated timestamp");
          }
          else if(lastUpdateTime > DateTime.MinValue)
          {
            // Example: with 24 hours, an update 10 hours ago returns the cache and one 30 hours
            // ago goes to the cloud; a frequency of 0 can never pass, so every call goes to the
            // cloud.
            if ((DateTime.Now - Convert.ToDateTime(lastUpdateTime)) < TimeSpan.FromHours(minimumLeasePropertiesFrequencyInHours))
            {
              Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse Reading from Cache");
              // A cached response without properties is not returned here and falls through to the
              // cloud call.
              if (response?.properties != null)
              {
                return response;
              }
            }
            else
              Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse Cache expired, lastUpdateTime: {0}", lastUpdateTime);
          }
          else
          {
            Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse LastUpdatedTime missing");
          }
        }
      }
      catch (Exception e)
      {
        Tracer.ConnectionLeasing.Error("Provider:GetLeasePropertiesResponse Exception {0}", e);
      }

      var newResponse = GetLeasePropertiesFromCloud(allowCredUi, friendlyName, storeGuid, userId);
      // If the cloud gives nothing, an expired cache still beats the defaults, e.g. cache 30 hours
      // old with the cloud unreachable returns that cache.
      return newResponse ?? response ?? GetDefaultProperties();
    }

    //This function will be used to fetch Cached properties in case of Offline-Mode.
    public LeasePropertiesResponseModel GetCachedLeasePropertiesOrDefault()
    {
      //Casheld properties or Default properties will be returned. Network call is not done.
      return GetLeasePropertiesFromCache() ?? GetDefaultProperties();
    }

    /// <summary>
    /// Returns null when nothing is cached; decoding and JSON errors are not caught here and reach
    /// the caller.
    /// </summary>
    private LeasePropertiesResponseModel GetLeasePropertiesFromCache()
    {
      //Caching - Properties or Default will be returned.
      //Reading from the cache only. Network call will not be done.
      LeasePropertiesResponseModel response = null;
      Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCache Checking Cache {0}", _config.Lease_CachedProperties);
      if(!String.IsNullOrEmpty(_config.Lease_CachedProperties))
      {
        // Reverses the encoding done in GetLeasePropertiesFromCloud: Base64 text to UTF-8 bytes to
        // JSON.
        var cachedRespJson = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(_config.Lease_CachedProperties));
        if(!String.IsNullOrEmpty(cachedRespJson))
        {
          response = JsonConvert.DeserializeObject<LeasePropertiesResponseModel>(cachedRespJson);
        }
      }
      else
      {
        Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCache CachedProperties missing");
      }
      return response;
    }

    /// <summary>
    /// A new object each call with leasing and telemetry off, leases deleted on logoff and every
    /// period set to 0.
    /// </summary>
    private LeasePropertiesResponseModel GetDefaultProperties()
    {
      Tracer.ConnectionLeasing.Trace("Provider -- GetDefaultProperties");
      return new LeasePropertiesResponseModel
      {
        properties = new LeasePropertiesModel
        {
          // Default not set
          alwaysBypassAuthForCachedResources = false,
          bypassAuthForCachedResources = false,
          resourceLeasingEnabled = false,
          deleteResourceLeasesOnLogOff = true,
          resourceLeaseValidityPeriodInDays = 0,
          telemetryHeadlessLaunchEnabled = false,
          telemetryLaunchShadowDelayMins = 0,
          telemetryLaunchMinTimeIntervalMins = 0
        }
      };
    }

    /// <summary>
    /// Returns null when no URL is configured, the response has no properties, or any exception
    /// occurs; only responses with properties are cached.
    /// </summary>
    internal LeasePropertiesResponseModel GetLeasePropertiesFromCloud(bool allowCredUi, string friendlyName, string storeGuid, string userId)
    {
      try
      {
        Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCloud Enter:");
        var url = _config.Lease_PropertiesUrl;
        var _customerId = _config.CustomerId;

        if (String.IsNullOrEmpty(url) )
        {
          Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCloud Could not find leasePropertiesUrl");
          return null;
        }
        var response = services.GetLeasePropertiesResponse(allowCredUi, friendlyName, new Uri(url), _customerId, storeGuid, userId);

        if (response?.Properties.properties != null)
        {
          // Cache it
          var jsonResponse = JsonConvert.SerializeObject(response.Properties);
          Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCloud caching the response {0}", jsonResponse);
          // The Properties model is what gets serialized, matching the type
          // GetLeasePropertiesFromCache deserializes.
          _config.Lease_CachedProperties = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonResponse)); // Store Base64-encoded instead of plaintext
          return response.Properties;
        }
      }
      catch (Exception ex)
      {
        Tracer.DServices.Error("GetLeasePropertiesFromCloud: Exception - {0}", ex);
      }

      return null; // No response
    }

    /// <summary>
    /// Returns null when no call-home URL is set, the cloud returns nothing, or an exception
    /// occurs; otherwise a state with the raw bytes and the status text, whether or not the status
    /// counts as success.
    /// </summary>
    public CallHomeResponseState GetCallHomeResponse(bool allowCredUi, string friendlyName, string storeGuid, string userId, string jsonPayload, int minimumFrequencyInMinutes, bool isSilentLogin = false)
    {
      CallHomeResponseState response = null;
      try
      {
        var telemetryCallHomeUrl = _config.Lease_CallHomeURL;
        var customerId = _config.CustomerId;
        if (!String.IsNullOrWhiteSpace(telemetryCallHomeUrl))
        {
            var cloudResponse = services.GetCallHomeResponse(allowCredUi, friendlyName, new Uri(telemetryCallHomeUrl), jsonPayload, customerId, storeGuid, userId, isSilentLogin);
            if (cloudResponse != null)
            {
              response = new CallHomeResponseState()
              {
                ResponseBytes =  cloudResponse.ResponseBytes,
                ResponseStatus = cloudResponse.Status.ToString()
              };

              // Success only picks the trace level; the same response object is returned either
              // way.
              if (response.IsSuccessfulResponse())
              {
                Tracer.DServices.Trace("Provider -- GetCallHomeResponseFromCloud : responseStatus: {0} Updating lastCallHomeTime", cloudResponse?.Status);
              }
              else
              {
                Tracer.DServices.Error("Provider -- GetCallHomeResponseFromCloud : responseStatus: {0}", cloudResponse?.Status);
              }
            }
            else
            {
              Tracer.DServices.Error("Provider -- GetCallHomeResponseFromCloud : reveived null response from CallHome");
            }
            
          
        }
        else
        {
          Tracer.DServices.Trace("Provider -- GetCallHomeResponseFromCloud : No endpoint for CallHome.");
        }
      }
      catch (Exception ex)
      {
        //Callhome actions are tried for once per day or once per configured callhomeFrequency. 
        //If there is an exception the action can be tried after a day only. Skipping the failure.
        Tracer.DServices.Error("GetCallHomeResponseFromCloud: Exception while trying to get the response from callhome. Ignore... {0}", ex.Message);
      }
      // Still null here when the call was skipped or failed, so callers must handle a missing
      // response.
      return response; //No response
    }
    
  }
}
