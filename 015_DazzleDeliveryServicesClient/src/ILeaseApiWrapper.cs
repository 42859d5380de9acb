/*
 * Contract for fetching lease properties and call-home responses for a store identified by
 * friendly name, store GUID and user ID.
 */
namespace Dazzle.DeliveryServicesClient
{
    using BaseClassLibrary;
    using DeliveryServicesClient.DeliveryServices.Requests;
    using DeliveryServicesClient.DeliveryServices.Responses;
    using Dazzle.Model;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    public interface ILeaseApiWrapper
    {
        /// <summary>
        /// The lower limit on fetch frequency is given in hours here and in minutes for call home,
        /// as the parameter names state.
        /// </summary>
        LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi,
                                                                        string friendlyName,
                                                                        string storeGuid,
                                                                        string userId,
                                                                        int minimumLeasePropertiesFrequencyInHours);
        /// <summary>
        /// isSilentLogin is optional and false when omitted; the JSON payload is passed through as
        /// a string.
        /// </summary>
        CallHomeResponseState GetCallHomeResponse(bool allowCredUi,
                                                        string friendlyName,
                                                        string storeGuid,
                                                        string userId,
                                                        string jsonPayload,
                                                        int minimumFrequencyInMinutes,
                                                        bool isSilentLogin = false);
    }
}
