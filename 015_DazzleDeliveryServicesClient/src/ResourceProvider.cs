using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Reads a store's resources: the whole list, one resource again, the sign-in cookies, and
    /// records launches. Failed answers become the CommsError exceptions of CommsErrorConverter.
    /// </summary>
    public class ResourceProvider
    {
        private readonly DeliveryServicesSet services;
        private readonly string logPrefix;
        private readonly Provider provider;

        public ResourceEnumerationStatus LastEnumerationStatus { get; private set; }

        public ResourceProvider(DeliveryServicesSet services, string logPrefix, Provider provider)
        {
            this.services = services;
            this.logPrefix = logPrefix;
            this.provider = provider;
        }

        public IList<IResource> EnumerateResources(bool allowCredUi, Uri resourcesUri)
        {
            ResourceEnumerationResponse response = services.EnumerateResources(allowCredUi, provider.FriendlyName, resourcesUri);
            if (CommsErrorConverter.Convert(response, provider) is { } exception)
            {
                Tracer.DServices.Error("{0}: resource enumeration failed: {1}", logPrefix, response.Status);
                throw exception;
            }
            LastEnumerationStatus = response.EnumerationStatus;
            var resources = new List<IResource>();
            foreach (Resource resource in response.Resources ?? Enumerable.Empty<Resource>())
            {
                ((IWriteableDeliveryServicesResource)resource).Provider = provider;
                resources.Add(resource);
            }
            return resources;
        }

        /// <summary>
        /// Reads the resource again from its own link and merges the answer into it.
        /// </summary>
        public void RefreshResource(bool allowCredUi, IDeliveryServicesResource resource)
        {
            SingleResourceResponse response = services.GetResource(allowCredUi, provider.FriendlyName, resource.ResourceUrl);
            if (CommsErrorConverter.Convert(response, provider) is { } exception)
            {
                throw exception;
            }
            ((IWriteableDeliveryServicesResource)response.Resource).Provider = provider;
            resource.MergeFromServerVersion(response.Resource);
        }

        public IList<string> GetWebCookies(bool allowCredUi, Uri getCookiesUri)
        {
            return services.GetStoreCookies(allowCredUi, provider.FriendlyName, getCookiesUri).Cookies;
        }

        /// <summary>
        /// Tells the store a resource was launched, when the store gave the resource a record-launch link.
        /// </summary>
        public void SendRecordLaunchUrlToServer(IResource resource, string transactionId)
        {
            if (resource is IWriteableDeliveryServicesResource dsResource && dsResource.RecordLaunchUrl != null)
            {
                RecordLaunchResponse response = services.SendRecordLaunchUrlToServer(dsResource, transactionId);
                Tracer.DServices.Trace("{0}: record launch of {1}: {2}", logPrefix, resource.RID, response.Status);
            }
        }
    }
}
