/*
 * Copies an existing request through the base copy constructor, then points it at an absolute URL
 * given as a string.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class UriTranslatedRequest : DSWebRequest
    {
        public UriTranslatedRequest(DSWebRequest request, string authUrl)
            :base(request)
        {
            this.Uri = new Uri(authUrl);
        }
    }
} 
