/*
 * Adds IsSuccess to ResponseStatus; it is true only for Success, so NoContent and every error
 * status return false.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public static class ResponseStatusExtensions
    {
        public static bool IsSuccess(this ResponseStatus responseStatus)
        {
            return responseStatus == ResponseStatus.Success;
        }
    }
}
