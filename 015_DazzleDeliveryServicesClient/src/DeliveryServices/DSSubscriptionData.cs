/*
 * Converts subscription properties between the service's DTO list and the ISubscriptionData model,
 * one entry per property key with its list of values.
 */
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Dazzle.Model;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public static class DSSubscriptionData
    {
        public static ISubscriptionData FromDto(IEnumerable<SubscriptionPropertyDto> subscriptionPropertiesDto)
        {
            var subscriptionDictionary = new SubscriptionData();

            // A null list gives an empty SubscriptionData, and null entries are skipped rather
            // than raising an error.
            if (subscriptionPropertiesDto != null)
            {
                foreach (var item in subscriptionPropertiesDto)
                {
                    if (item != null)
                    {
                        subscriptionDictionary.SetList(item.PropertyKey, item.Values);
                    }
                }
            }

            return subscriptionDictionary;
        }

        public static SubscriptionPropertiesDto ToDto(ISubscriptionData data)
        {
            var dto = new SubscriptionPropertiesDto();
            dto.Properties = new List<SubscriptionPropertyDto>();

            if (data != null)
            {
                foreach (var subscription in data.Items)
                {
                    // A key whose value list is null is sent with an empty list, so each property
                    // added here carries a non-null Values list.
                    dto.Properties.Add(new SubscriptionPropertyDto(subscription.Key, subscription.Value != null ? subscription.Value.ToList() : new List<string>()));
                }
            }

            return dto;
        }
    }
}
