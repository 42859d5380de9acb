using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.Model;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The store protocol of version 1 (resources at ".../v1/..."). The documents of that version are
    /// read as they are: requests and answers pass through unchanged.
    /// </summary>
    public static class DeliveryServicesV1Handler
    {
        public static bool IsV1Request(Uri uri)
        {
            return uri != null && uri.AbsolutePath.IndexOf("/v1/", StringComparison.OrdinalIgnoreCase) >= 0
                && uri.AbsolutePath.IndexOf("/resources/", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static byte[] ConvertEnumerationResponse(byte[] content) => content;

        public static byte[] ConvertLegacySubscriptionResponseifNecessary(byte[] content, Uri uri) => content;

        public static void ConvertSubscriptionRequestIfNecessary(SubscriptionUpdateRequest request)
        {
        }
    }

    /// <summary>
    /// The server's subscription status as the client's server subscription state; no status is Unknown.
    /// </summary>
    public static class ServerSubscriptionStateConverter
    {
        public static ServerSubscriptionState FromDto(SubscriptionStatusDto? status, WorkflowTypes workflow = WorkflowTypes.NoneOrImmediate)
        {
            switch (status)
            {
                case SubscriptionStatusDto.Subscribed:
                    return ServerSubscriptionState.Subscribed;
                case SubscriptionStatusDto.Unsubscribed:
                    return ServerSubscriptionState.Unsubscribed;
                default:
                    return ServerSubscriptionState.Unknown;
            }
        }
    }
}
