namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// Response to a RADE file request; the file content comes back as text.
    /// </summary>
    public interface IRadFileResponse : IProcessedResponse
    {
        // the actual RAD file.
        string RadFile { get; }
    }
}
