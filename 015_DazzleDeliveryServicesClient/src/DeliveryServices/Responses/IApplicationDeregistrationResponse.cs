/*
 * Deregistration result: the processed status, plus a failure reason and bad-request details.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public interface IApplicationDeregistrationResponse : IProcessedResponse
    {
        string AuthenticationFailureReason { get; set; }
        BadRequestResponse badReqResponse { get; set; }
    }
}
