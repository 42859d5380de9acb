/*
 * Contract for fetching store cookies from a URI, optionally allowing credential UI.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public interface IStoreService
    {
        GetCookiesResponse GetStoreCookies(bool allowCredUi, string displayName, Uri getStoreUri);
    }
}
