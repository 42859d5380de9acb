namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// The answer to a discovery ping.
    /// </summary>
    public interface IPingResponse : IProcessedResponse
    {
    }
}
