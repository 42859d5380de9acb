/*
 * Fetches a launch file from an injected service, either for a resource or for a launch URL. The
 * resource overload validates the resource and passes its RadeLaunchUrl to the string overload.
 * That overload rejects null and empty strings, then builds a Uri for the private overload, which
 * calls the service. Failed responses and authentication exceptions become exceptions from
 * CommsErrorConverter, built with the parent provider.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.Model;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient
{
    public class RadProvider : IRADProvider
    {
        private readonly IRadeService _radeWebService;
        private readonly string _logPrefix;
        private readonly IProvider _parentProvider;
        /// <summary>
        /// The provider's FriendlyName is passed to the service on each fetch, and the provider is
        /// also handed to error conversion.
        /// </summary>
        public RadProvider(IRadeService radeWebService, string logPrefix, IProvider provider)
        {
            _radeWebService = radeWebService;
            _logPrefix = logPrefix;
            _parentProvider = provider;
        }

        public string GetRadFile(IResource resource, bool allowCredUi)
        {
            using (Tracer.DServices.Block("{0} GetRadFile from resource {1}", _logPrefix, resource != null ? resource.RID : "<null>"))
            {
                ValidateResourceForLaunch(resource);
                // This cast holds because ValidateResourceForLaunch has already thrown for values
                // that are not IDeliveryServicesResource or that have a null RadeLaunchUrl.
                return GetRadFile(((IDeliveryServicesResource)resource).RadeLaunchUrl, allowCredUi);
            }
        }

        public string GetRadFile(string launchUrl, bool allowCredUi)
        {
            using (Tracer.DServices.Block("{0} GetRadFile from string url {1}", _logPrefix, launchUrl))
            {
                ValidateUrlForLaunch(launchUrl);

                // Only null and empty strings were rejected above, so any other string that is not
                // an absolute URI makes the Uri constructor throw here.
                return GetRadFile(new Uri(launchUrl), allowCredUi);
            }
        }

        private string GetRadFile(Uri launchUrl, bool allowCredUi)
        {
            try
            {
                // Both the client name and the device id are set to the local machine name.
                var receiverLaunchParameters = new ReceiverLaunchParametersDto.ReceiverLaunchParametersDto
                {
                    ClientName = Environment.MachineName,
                    DeviceId = Environment.MachineName
                };
                IRadFileResponse rev = _radeWebService.GetRadeFile(allowCredUi, _parentProvider.FriendlyName, launchUrl, receiverLaunchParameters);

                // Any status other than Success is thrown as a converted exception, so a failed
                // response is never returned as a value.
                if (rev.Status == ResponseStatus.Success)
                {
                    return rev.RadFile;
                }
                else
                    throw CommsErrorConverter.Convert(rev, _parentProvider);
            }
            catch (Dazzle.Model.Authentication.DSAuthException e)
            {
                // Only DSAuthException is converted here; other exceptions propagate unchanged.
                throw CommsErrorConverter.Convert(e, _parentProvider);
            }
        }

        private static void ValidateUrlForLaunch(string launchUrl)
        {
            if (launchUrl == null)
            {
                Tracer.DServices.Error("Null launchUrl");
                throw new ArgumentNullException("launchUrl");
            }
            if (launchUrl == "")
            {
                Tracer.DServices.Error("Invalid launchUrl: {0}", launchUrl);
                throw new ArgumentException("launchUrl must be a valid absolute Uri");
            }
        }

        private static void ValidateResourceForLaunch(IResource resource)
        {
            if (resource == null)
            {
                Tracer.DServices.Error("Null resource");
                throw new ArgumentNullException("resource");
            }

            // rde is null when the cast fails, but the check below throws before rde is
            // dereferenced.
            var rde = resource as IDeliveryServicesResource;
            if (!(resource is IDeliveryServicesResource))
            {
                Tracer.DServices.Error("resource is not a DeliveryServices resource");
                throw new ArgumentException("resource must implement IDeliveryServicesResource");
            }
            if (rde.RadeLaunchUrl == null)
            {
                Tracer.DServices.Error("resource has no RadeLaunchUrl");
                throw new ArgumentException("resource must have a RadeLaunchUrl");
            }
        }
    }
}
