namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Possible HTTP methods to be used to communicate with V-IWS.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// Members are numbered from 0 in this order, so inserting a member shifts every later
        /// value.
        /// </summary>
        GET,
        POST,
        DELETE,
        PUT,
        HEAD,
        OPTIONS,
        CONNECT,
        TRACE,
        PATCH,
    }

}
