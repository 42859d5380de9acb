/*
 * Registers this desktop with a device management service, later deregisters the application, and
 * keeps the device ID the service assigns. updateUserIdAndRegister stores the user ID and
 * connection token, and both RegisterDevice and DeregisterApplication send them, so it must run
 * first. The ID is read lazily from local storage through DeviceID. Whenever the service returns a
 * different ID, it is written back on a background thread. Request results are turned into
 * booleans, and failures are traced rather than thrown.
 */
using Dazzle.BaseClassLibrary.IWS;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Dazzle.DeliveryServicesClient.IWS
{
    public class IWSDeviceManagement : IDeviceMgmtFunctions
    {
        private const string applicationIdentifier = "com.obrotro.intelligent_workspace";
        private const string type = "desktop";
        private const string deliveryType = "RealTime";

        /// <summary>
        /// Connection token sent in the registration payload; it stays empty until
        /// updateUserIdAndRegister sets it.
        /// </summary>
        private string token;
        private string _id;
        private string ObrotroUserId { get; set; }
        public IDeliveryServicesProvider Provider { get; }
        private string Name { get; set; }
        private string Id
        {
            get
            {
                // While the ID is blank, every access reads storage again, so the first
                // registration may send no ID at all.
                if (string.IsNullOrWhiteSpace(_id))
                {
                    _id = fetchDeviceIdIfPresent();
                }
                return _id;
            }

            set
            { 
                // Setting the ID it already holds writes nothing; any other value is persisted and
                // cached.
                if ((string.IsNullOrWhiteSpace(this._id) && !string.IsNullOrWhiteSpace(value)) || !value.Equals(this._id))
                {
                    Action AsyncIDStoreAction = () =>
                    {
                        // A blank message from storage is taken to mean the ID was already stored
                        // there.
                        string message = WriteToDeviceIdFile(value);
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            Tracer.IWS.Trace("Device ID stored in the device : " + message);
                        }else
                        {
                            Tracer.IWS.Trace("Device ID " + value + " already existed on the disk, not rewriting it");
                        }
                    };
                    // The write runs on a thread-pool thread and is not awaited, so _id changes at
                    // once while the stored copy may lag; passing EndInvoke as the callback
                    // completes the asynchronous call.
                    AsyncIDStoreAction.BeginInvoke(AsyncIDStoreAction.EndInvoke, null);
                    this._id = value;
                }
            }
        }
        public string WriteToDeviceIdFile(string deviceId)
        {
            return DeviceID.StoreDeviceId(deviceId);
        }
        private bool bDeviceRegistered;
        /// <summary>
        /// Operating system type placed in the payload; the version beside it is fixed as "10".
        /// </summary>
        String os = "windows";

        public IWSDeviceManagement(IDeliveryServicesProvider provider)
        {
            // Name becomes the machine name plus "-desktop", for example "PC01-desktop".
            SetDefaultValues();
            Provider = provider;
        }

        private void SetDefaultValues()
        {
            Name = getPersonalDeviceName();
            token = "";
        }

        private String getPersonalDeviceName()
        {
            return fetchMachineName() + "-desktop";
        }

        private String fetchMachineName()
        {
            return Environment.MachineName;
        }

        public String fetchDeviceIdIfPresent()
        {
            return DeviceID.FetchDeviceId();
        }

        public bool updateUserIdAndRegister(String userId, String DeviceManagementUrl, String ConnectionId)
        {
            try
            {
                // The trace only reports the connection ID as present or missing; its value is not
                // printed.
                if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(ConnectionId) || !Uri.IsWellFormedUriString(DeviceManagementUrl, UriKind.Absolute))
                {
                    Tracer.IWS.Trace("Failed to register device : Uri " + DeviceManagementUrl + " ; UserId : " + userId + " ; ConnectionID : " + (string.IsNullOrWhiteSpace(ConnectionId) ? "missing" : "present"));
                    return false;
                }

                // These are stored before the request is sent, so they stay set even if
                // registration fails, and deregistration later reuses ObrotroUserId.
                ObrotroUserId = userId;
                token = ConnectionId;
                return RegisterDevice(DeviceManagementUrl);
            }
            catch (Exception ex)
            {
                // Any exception from building or sending the request is traced and turned into
                // false.
                Tracer.IWS.Trace("Device Registration for IWS failed with error : " + ex.Message);
            }

            return false;
        }
        private bool RegisterDevice(string deviceManagementEndpoint)
        {

            string payload = null;
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
            // Null fields are left out of the JSON, so when no device ID is known yet, the "id"
            // key is omitted rather than sent as null; the empty token string is still sent.
            jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;

            // Produces an object with the keys deliveryType, id, type, name, token, application,
            // os and properties, for example os {"type":"windows","version":"10"} and properties
            // {"language":"en-US"}.
            payload = JsonConvert.SerializeObject(new DeviceRegistrationPayload()
            {
                deliveryType = deliveryType,
                type = type,
                Id = Id,
                name = Name,
                token = token,

                os = new OS()
                {
                    type = os,
                    version = "10",
                },
                application = new Application()
                {
                    applicationIdentifier = applicationIdentifier,
                },
                properties = new Properties()
                {
                    language = CultureInfo.CurrentUICulture.ToString()
                }

            }, jsonSerializerSettings);

            // Customer ID and store GUID are read from provider properties on every call.
            IDeviceManagementResponse manageDeviceResponse = Provider.GetServices<DeliveryServices.IIWSDiscoveryAndDeviceManagement>().IWSManageDevice(false, new Uri(deviceManagementEndpoint), Provider.GetProperty(Config.propertyCustomerId), Provider.GetProperty(Config.propertyStoreGuid), ObrotroUserId, payload);
            if (manageDeviceResponse != null)
            {
                return ProcessDeviceManagementResponse(manageDeviceResponse);
            }
            else
            {
                Tracer.IWS.Trace("Request to register device on endpoint URI " + deviceManagementEndpoint + " failed and returned null response");
            }

            return false;
        }

        private bool ProcessDeviceManagementResponse(IDeviceManagementResponse response)
        {
            bool bRegisterationSucceeded = false;
            // Success adopts the returned ID through the Id setter, which persists it; NoContent
            // counts as registered but keeps the current ID. Other statuses are traced and return
            // false without clearing an earlier registered flag, and statuses not listed return
            // false silently.
            switch (response.Status)
            {
                case ResponseStatus.Success:
                    {
                        Id = response.Id;
                        bDeviceRegistered = true;
                        bRegisterationSucceeded = true;
                    }
                    break;

                case ResponseStatus.NoContent:
                    {
                        bDeviceRegistered = true;
                        bRegisterationSucceeded = true;
                    }
                    break;

                case ResponseStatus.BadRequest:
                    {
                        Tracer.IWS.Trace("Bad request while device registration/deregistration request, Detail :" + response.badReqResponse.detail + ", type : " + response.badReqResponse.type + " , parameters : property : " + string.Join(",", response.badReqResponse.parameters));
                    }
                    break;

                case ResponseStatus.CredentialsError:
                    {
                        Tracer.IWS.Trace("Unauthorized request while device registration/deregistration request, WWW-Authenticate : " + response.AuthenticationFailureReason);
                    }
                    break;

                case ResponseStatus.GeneralError:
                    {
                        Tracer.IWS.Trace("Invalid Endpoint uri while registration/deregistration request " + response.AuthenticationFailureReason);
                    }
                    break;
            }
            return bRegisterationSucceeded;
        }

        public bool DeregisterApplicationIfRegistered(string ApplicationDeregistrationUrl)
        {
            bool appDeregisterSuccess = false;
            try
            {
                // Reading Id here may load it from storage. Without an ID there is nothing to
                // deregister, and the method returns false. The check uses the ID, not
                // bDeviceRegistered, so an ID left in storage by an earlier run still allows the
                // request.
                if (!string.IsNullOrEmpty(Id))
                {
                    appDeregisterSuccess = DeregisterApplication(ApplicationDeregistrationUrl);
                }
            }
            catch (Exception ex)
            {
                Tracer.IWS.Trace("Deregistration of GALRIZO app for IWS failed with error : " + ex.Message);
            }
            return appDeregisterSuccess;
        }

        private bool DeregisterApplication(string ApplicationDeregistrationUrl)
        {
            // Sends the application identifier and current device ID, along with the user ID saved
            // by updateUserIdAndRegister; that user ID stays null if no valid registration call
            // was made.
            IApplicationDeregistrationResponse response = Provider.GetServices<DeliveryServices.IIWSDiscoveryAndDeviceManagement>().IWSDeregisterApplication(false, new Uri(ApplicationDeregistrationUrl), Provider.GetProperty(Config.propertyCustomerId), Provider.GetProperty(Config.propertyStoreGuid), ObrotroUserId, applicationIdentifier, Id);
            if (response != null)
            {
                return ProcessApplicationDeregistrationResponse(response);
            }
            else
            {
                Tracer.IWS.Trace("Request to deregister device on endpoint URI " + ApplicationDeregistrationUrl + " failed and returned null response");
            }
            return false;
        }

        private bool ProcessApplicationDeregistrationResponse(IApplicationDeregistrationResponse response)
        {
            bool appDeregSucceeded = false;
            switch (response.Status)
            {
                // Both success statuses clear the registered flag but keep the device ID, both
                // here and in storage.
                case ResponseStatus.Success:
                case ResponseStatus.NoContent:
                    bDeviceRegistered = false;
                    appDeregSucceeded = true;
                    break;
                case ResponseStatus.BadRequest:
                    {
                        Tracer.IWS.Trace("Bad request while application deregistration request, Detail :" + response.badReqResponse.detail + ", type : " + response.badReqResponse.type + " , parameters : property : " + string.Join(",", response.badReqResponse.parameters));
                    }
                    break;
                case ResponseStatus.CredentialsError:
                    {
                        Tracer.IWS.Trace("Unauthorized request while application deregistration request, WWW-Authenticate : " + response.AuthenticationFailureReason);
                    }
                    break;
                case ResponseStatus.GeneralError:
                    {
                        Tracer.IWS.Trace("Invalid Endpoint uri while application deregistration request " + response.AuthenticationFailureReason);
                    }
                    break;
            }

            return appDeregSucceeded;
        }

        /// <summary>
        /// Reading this property may trigger a storage read through the lazy Id getter.
        /// </summary>
        public String GetDeviceId
        {
            get 
            {
                return Id;
            }
        }
        /// <summary>
        /// True only after a successful registration in this instance and until a successful
        /// deregistration; it is never read from storage.
        /// </summary>
        public bool isDeviceRegistered()
        {
            return bDeviceRegistered;
        }
    }

    /// <summary>
    /// Wire shape of the registration body; JsonProperty fixes the key names, and the nested
    /// classes below are serialized under their field names.
    /// </summary>
    class DeviceRegistrationPayload
    {
        [JsonProperty(PropertyName = "deliveryType")]
        public string deliveryType;
        [JsonProperty(PropertyName = "id")]
        public string Id;
        [JsonProperty(PropertyName = "type")]
        public string type;
        [JsonProperty(PropertyName = "name")]
        public string name;
        [JsonProperty(PropertyName = "token")]
        public string token;
        [JsonProperty(PropertyName = "application")]
        public Application application;
        [JsonProperty(PropertyName = "os")]
        public OS os;
        [JsonProperty(PropertyName = "properties")]
        public Properties properties;

    }

    class Application
    {
        public string applicationIdentifier;
    }
    class OS
    {
        public string type;
        public string version;

    }
    class Properties
    {
        public string language;
    }
}
