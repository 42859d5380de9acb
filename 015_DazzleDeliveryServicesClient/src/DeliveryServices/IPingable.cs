/*
 * Contract for types that can be pinged at a given URI.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public interface IPingable
    {
        IPingResponse Ping(Uri uri);
    }
}
