using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// declares the well known subscription service functions.
    /// implementations may add the NameValuPairs at a level above the service.
    /// </summary>
    public interface ISubscriptionService
    {
        /// <summary>
        /// adds a subscription to the service. sends PUT to the subscriptions URL.
        /// the return would appropriately be updated in the Response object - see below.
        /// </summary>
        /// <param name="allowCredUi">whether credential UI should be displayed if no credentials were given (s EInvalidCredentials).</param>
        /// <param name="subscriptionUri">the Uri where to post the subscription data to</param>
        /// <param name="subscriptionData">the caller-formed subscription data object</param>
        /// <returns></returns>
        ISubscriptionResponse AddSubscription(bool allowCredUi, String displayName, Uri subscriptionUri, ISubscriptionData subscriptionData);

        /// <summary>
        /// deletes a subscription token to the service. sends DELETE to the subscriptions URL
        /// the return would appropriately be updated in the Response object - see below.
        /// </summary>
        /// <param name="allowCredUi">whether credential UI should be displayed if no credentials were given (s EInvalidCredentials).</param>
        /// <param name="subscriptionUri">the Uri where to post the subscription data token to</param>
        /// <param name="subscriptionData">the caller-formed subscription data token</param>
        /// <returns></returns>
        ISubscriptionResponse DeleteSubscription(bool allowCredUi, String displayName, Uri subscriptionUri, ISubscriptionData subscriptionData);
        /// <summary>
        /// changes the subscription to the passed in subscription data. sends POST to the subscriptions URL
        /// the return would appropriately be updated in the Response object - see below.
        /// </summary>
        /// <param name="allowCredUi">whether credential UI should be displayed if no credentials were given (s EInvalidCredentials).</param>
        /// <param name="subscriptionUri">the Uri where to post the subscription data to</param>
        /// <param name="subscriptionData">the desired subscription data</param>
        ISubscriptionResponse UpdateSubscriptionData(bool allowCredUi, String displayName, Uri subscriptionUri, ISubscriptionData subscriptionData);
    }
}
