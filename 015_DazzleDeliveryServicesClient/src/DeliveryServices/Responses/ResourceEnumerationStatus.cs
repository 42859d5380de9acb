namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// status of the subscripbale tags enumeration request.
    /// </summary>
    public enum ResourceEnumerationStatus
    {
        // keep alignment with ResponseStatus
        Full = 0,
        /// <summary>
        /// Full is 0, so an unset status reads as a full enumeration.
        /// </summary>
        Partial,    
        Failed
    }
}
