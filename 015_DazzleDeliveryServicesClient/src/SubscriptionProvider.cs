/*
 * Sends subscription changes for a resource to the store and mirrors the result locally. Every
 * request goes through Check, which turns a failed response into an exception before any local
 * state changes. A resource's server state and flags therefore change only after the store
 * accepted the request.
 */
using System.Collections.Generic;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Subscribes to and unsubscribes from a store's resources and saves their order on the store.
    /// The resource's server state follows the store's answer.
    /// </summary>
    public class SubscriptionProvider : ISubscriptionProvider
    {
        private readonly DeliveryServicesSet services;
        private readonly string logPrefix;
        private readonly Provider provider;

        public SubscriptionProvider(DeliveryServicesSet services, string logPrefix, Provider provider)
        {
            this.services = services;
            this.logPrefix = logPrefix;
            this.provider = provider;
        }

        public ISubscriptionData Subscribe(IDeliveryServicesResource resource, ISubscriptionData subscriptionData, bool allowCredUi)
        {
            ISubscriptionResponse response = Check(services.AddSubscription(allowCredUi, provider.FriendlyName, resource.SubscriptionUrl, subscriptionData));
            // The store's resource state is copied first, then the subscribed flag is set.
            resource.ServerState = response.ResourceState;
            resource.SetFlag(SubscriptionState.Subscribed);
            return response.SubscriptionData;
        }

        public void Unsubscribe(IDeliveryServicesResource resource, bool allowCredUi)
        {
            // Unsubscribing sends no subscription data.
            ISubscriptionResponse response = Check(services.DeleteSubscription(allowCredUi, provider.FriendlyName, resource.SubscriptionUrl, null));
            resource.ServerState = response.ResourceState;
            ResourceSubscriptionStateUtils.MarkNotSubscribed(resource);
        }

        public void SetDisplayOrder(IDeliveryServicesResource resource, bool allowCredUi)
        {
            // The display order travels as subscription data; a resource without an order sends an
            // empty position.
            Check(services.UpdateSubscriptionData(allowCredUi, provider.FriendlyName, resource.SubscriptionUrl, new PositionData(resource.DisplayOrder?.ToString())));
        }

        private ISubscriptionResponse Check(ISubscriptionResponse response)
        {
            // CommsErrorConverter decides from the response whether it failed. A non-null
            // exception is traced with the status and thrown, so callers never get a failed
            // response back.
            if (CommsErrorConverter.Convert(response, provider) is { } exception)
            {
                Tracer.DServices.Error("{0}: subscription request failed: {1}", logPrefix, response.Status);
                throw exception;
            }
            return response;
        }

        /// <summary>
        /// The subscription data that carries a resource's display position.
        /// </summary>
        private class PositionData : ISubscriptionData
        {
            private readonly string position;

            public PositionData(string position)
            {
                this.position = position;
            }

            public IEnumerable<KeyValuePair<string, IEnumerable<string>>> Items
            {
                // Yields one item keyed "dazzle:position" whose only value is the position text,
                // or an empty string when there is none.
                get { yield return new KeyValuePair<string, IEnumerable<string>>("dazzle:position", new[] { position ?? "" }); }
            }
        }
    }
}
