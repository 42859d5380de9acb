using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// None is 0 and is the default, meaning the subscription call reported no conflict.
    /// </summary>
    public enum SubscriptionConflictStatus
    {
        None = 0,
        InvalidResourceState,
        Workflow
    }

    /// <summary>
    /// represents a very specific response to a subscription request. 
    /// </summary>
    public interface ISubscriptionResponse : IProcessedResponse
    {
        /// <summary>
        /// the resource state as communicated by the service in the subscription call return.
        /// </summary>
        ServerSubscriptionState ResourceState { get; }

        /// <summary>
        /// the subscription data as be returned by the server in a successful Subscription call response
        /// </summary>
        ISubscriptionData SubscriptionData { get; }
        /// <summary>
        /// Reports why a subscription was rejected; None means there was no conflict.
        /// </summary>
        SubscriptionConflictStatus Conflict { get; }
    }
}
