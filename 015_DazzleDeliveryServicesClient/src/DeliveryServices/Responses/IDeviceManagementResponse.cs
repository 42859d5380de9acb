namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// represents a very specific response to a device management request. 
    /// </summary>
    public interface IDeviceManagementResponse : IProcessedResponse
    {
        // if we get an okay response to the device management request, we should have the guid in the 
        // Id field. 
        // if we get a huh!? response (for example, if we get HTTP 400), then AuthFailureReason is set.
        string AuthenticationFailureReason { get; set; }
        /// <summary>
        /// Holds the parsed body of a bad request, alongside AuthenticationFailureReason.
        /// </summary>
        BadRequestResponse badReqResponse { get; set; }
        /// <summary>
        /// Holds the device guid on a successful response.
        /// </summary>
        string Id { get; set; }
    }

}
