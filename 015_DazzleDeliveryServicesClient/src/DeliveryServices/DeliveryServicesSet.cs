/*
 * Gives callers one typed set of delivery-service calls over a single authenticating web service:
 * resources, images and icons, launch files, subscriptions, sessions, ping, tokens, cookies,
 * endpoint discovery, device management and leasing. Most methods follow the same path. They build
 * a request object, sometimes call AddAssignedInformation on it, send it through
 * webService.SendAndReceive with the current provider's StoreBaseUri, and wrap the returned
 * DSWebResponse in a typed response. Many then pass that response to CommsErrorConverter.Convert
 * and throw any exception it returns, while the two leasing endpoint lookups only log it. The
 * settable Provider is the only mutable state, and it feeds StoreBaseUri into most sends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Obrotro.DeliveryServices.Mvc.Contract;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class DeliveryServicesSet : IRadeService, IIcaService, ISubscriptionService, IPingable, ISessionService, IStoreService, IIWSDiscoveryAndDeviceManagement,ITokenService
    {
        /// <summary>
        /// Shared transport for every request in this class; the one-argument constructor also
        /// hands this same instance to the LeasingServiceClient it builds.
        /// </summary>
        private readonly IAuthenticatingDeliveryWebService webService;
        private readonly ILeasingServiceClient leasingServiceClient;
        /// <summary>
        /// May stay null, in which case StoreBaseUri is null and null is what the sends receive as
        /// the store base URI.
        /// </summary>
        private Provider optionalProvider;

        /// <summary>
        /// Builds its own LeasingServiceClient over the same web service, so leasing calls go
        /// through the same transport as the other calls.
        /// </summary>
        public DeliveryServicesSet(IAuthenticatingDeliveryWebService webService)
        {
            this.webService = webService;

            leasingServiceClient = new LeasingServiceClient(this.webService);
        }

        /// <summary>
        /// Lets the caller supply the leasing client rather than having one built over webService.
        /// </summary>
        public DeliveryServicesSet(IAuthenticatingDeliveryWebService webService, ILeasingServiceClient leasingServiceClient)
        {
            this.webService = webService;
            this.leasingServiceClient = leasingServiceClient;
        }

        public Provider Provider
        {
            get { return optionalProvider; }
            set { optionalProvider = value; }
        }

        /// <summary>
        /// Read on every call rather than cached, so a Provider change takes effect on the next
        /// request.
        /// </summary>
        private string StoreBaseUri
        {
            get { return optionalProvider?.StoreBaseUri; }
        }

        /// <summary>
        /// Exposes the underlying transport so callers can send requests that this class does not
        /// wrap.
        /// </summary>
        public IAuthenticatingDeliveryWebService GetAuthenticatingDeliveryWebService()
        {
            return this.webService;
        }

        /// <summary>
        /// Checks if the current session is logged on to the AuthService
        /// </summary>
        /// <param name="authTokenServiceUrl">The URL for the Auth Service's Token Service</param>
        /// <returns>True if logged on, False - otherwise</returns>
        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            return this.webService.IsLoggedOnToAuthService(authTokenServiceUrl);
        }

        /// <summary>
        /// Resource enumeration also carries an app-protection header set to "True", except on
        /// Windows Server, where the header is omitted.
        /// </summary>
        public ResourceEnumerationResponse EnumerateResources(bool allowCredUi, string displayName,
            Uri baseServiceUri)
        {
            ResourceEnumerationRequest request = new ResourceEnumerationRequest(baseServiceUri);
            request.AddAssignedInformation();

            if(!ConfigUtils.IsWindowsServer())
            request.Headers.Add(Config.AppProtectionHeader, Boolean.TrueString);

            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);
            return new ResourceEnumerationResponse(response);
        }

        public SingleResourceResponse GetResource(bool allowCredUi, string displayName, Uri resourceUri)
        {
            SingleResourceRequest request = new SingleResourceRequest(resourceUri);
            request.AddAssignedInformation();
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);
            return new SingleResourceResponse(response);
        }

        public ImageResponse GetImage(bool allowCredUi, string displayName, Uri imageUri, int pixelDimensions,
            IEnumerable<RawImageFormat> acceptableFormats)
        {
            ImageRequest request = new ImageRequest(imageUri, pixelDimensions, acceptableFormats);
            request.AddAssignedInformation();
            var response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);
            return new ImageResponse(response);
        }

        public IconResponse GetIcon(bool allowCredUi, string displayName, Uri iconUri)
        {
            IconRequest request = new IconRequest(iconUri);
            request.AddAssignedInformation();
            var response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);
            return new IconResponse(response);
        }

        /// <summary>
        /// Unlike the resource calls, it does not add assigned information; the transaction id
        /// travels inside the launch request.
        /// </summary>
        public IIcaFileResponse GetIcaFile(bool allowCredUi, string displayName, string transactionId, Uri launchUri, ReceiverLaunchParametersDto.ReceiverLaunchParametersDto launchParameters)
        {
            LaunchFileRequest request = new LaunchFileRequest(launchUri, launchParameters, transactionId);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);
            return new IcaFileResponse(response);
        }

        /// <summary>
        /// Shares the LaunchFileRequest type with GetIcaFile but passes an empty transaction id and
        /// wraps the reply as a RadFileResponse instead.
        /// </summary>
        public IRadFileResponse GetRadeFile(bool allowCredUi, string displayName, Uri launchUri,
            ReceiverLaunchParametersDto.ReceiverLaunchParametersDto launchParameters)
        {
            LaunchFileRequest request = new LaunchFileRequest(launchUri, launchParameters, string.Empty);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);
            return new RadFileResponse(response);
        }

        /// <summary>
        /// Add, delete and update differ only in the SubscriptionUpdateTypeDto handed to
        /// UpdateSubscription.
        /// </summary>
        public ISubscriptionResponse AddSubscription(bool allowCredUi, string displayName, Uri subscriptionUri, ISubscriptionData subscriptionData)
        {
            return this.UpdateSubscription(allowCredUi, displayName, subscriptionUri, subscriptionData, SubscriptionUpdateTypeDto.Add);
        }

        public ISubscriptionResponse DeleteSubscription(bool allowCredUi, string displayName, Uri subscriptionUri, ISubscriptionData subscriptionData)
        {
            return this.UpdateSubscription(allowCredUi, displayName, subscriptionUri, subscriptionData, SubscriptionUpdateTypeDto.Remove);
        }

        public ISubscriptionResponse UpdateSubscriptionData(bool allowCredUi, string displayName, Uri subscriptionUri, ISubscriptionData subscriptionData)
        {
            return this.UpdateSubscription(allowCredUi, displayName, subscriptionUri, subscriptionData, SubscriptionUpdateTypeDto.UpdateData);
        }

        /// <summary>
        /// Any conversion done by DeliveryServicesV1Handler runs before assigned information is
        /// added, so that information is attached to the request in its final form before sending.
        /// </summary>
        private ISubscriptionResponse UpdateSubscription(bool allowCredUi, string displayName, Uri subscriptionUri, ISubscriptionData subscriptionData, SubscriptionUpdateTypeDto updateType)
        {
            SubscriptionUpdateRequest request = new SubscriptionUpdateRequest(subscriptionUri, updateType, subscriptionData);
            DeliveryServicesV1Handler.ConvertSubscriptionRequestIfNecessary(request);
            request.AddAssignedInformation();
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);
            return new SubscriptionResponse(response);
        }

        /// <summary>
        /// No assigned information and no error conversion here; failures surface only through the
        /// returned SessionEnumerationResponse.
        /// </summary>
        public SessionEnumerationResponse EnumerateSessions(bool allowCredUi, string displayName, Uri sessionUri, Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters.SessionParametersDto sessionParameters)
        {
            SessionEnumerationRequest request = new SessionEnumerationRequest(sessionUri, sessionParameters);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);
            return new SessionEnumerationResponse(response);
        }

        /// <summary>
        /// Sends with translation only: no credential UI flag, display name or store base URI is
        /// passed, unlike every other call here.
        /// </summary>
        public IPingResponse Ping(Uri uri)
        {
            var request = new PingRequest(uri);
            DSWebResponse response = webService.SendAndReceiveWithTranslationOnly(request);
            return new PingResponse(response);
        }

        /// <summary>
        /// Passes the current Provider to the error converter, as do the two Ajax sends and
        /// GetStoreCookies; the other converting calls pass null.
        /// </summary>
        public ITokenValidationResponse GetUserInfo(bool allowCredUi, string displayName, Uri tokenValidationServiceUrl)
        {
            var request = new TokenValidationRequest(tokenValidationServiceUrl);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri, false);
            TokenValidationResponse tokenValidationResponse = new TokenValidationResponse(response);
            // A non-null result from Convert is thrown; a null result means the response is
            // returned to the caller as is.
            if(CommsErrorConverter.Convert(tokenValidationResponse, this.Provider) is { } exception)
            {
                throw exception;
            }
            return tokenValidationResponse;
        }

        public GetNGSCookieResponse GetNgsCookieFromEndPoints(bool allowCredUi, string displayName, Uri ngsCookieEndPoint)
        {
            var request = new GetNGSCookiesRequest(ngsCookieEndPoint);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);

            GetNGSCookieResponse getStoreCookiesResponse = new GetNGSCookieResponse(response);
            if (CommsErrorConverter.Convert(getStoreCookiesResponse, null) is { } exception)
            {
                throw exception;
            }
            return getStoreCookiesResponse;
        }

        /// <summary>
        /// Sends with an empty display name; saveAsFile is handed to AjaxResponse along with the
        /// raw reply.
        /// </summary>
        public async Task<AjaxResponse> SendAndReceiveAsync(bool allowCredUi, Uri requestUri, Dictionary<string,string> headers, string data, string method, string saveAsFile)
        {
            AjaxRequest request = new AjaxRequest(requestUri, data, headers, method);
            DSWebResponse response = await webService.SendAndReceiveAsync(request, allowCredUi, string.Empty, this.StoreBaseUri);
            AjaxResponse ajaxResponse = new AjaxResponse(response, saveAsFile);
            if (CommsErrorConverter.Convert(ajaxResponse, this.Provider) is { } exception)
            {
                throw exception;
            }
            return ajaxResponse;
        }

        /// <summary>
        /// Same flow as SendAndReceiveAsync, but the transport's token-bearing async send is used.
        /// </summary>
        public async Task<AjaxResponse> SendAndReceiveAsyncWithToken(bool allowCredUi, Uri requestUri, Dictionary<string, string> headers, string data, string method, string saveAsFile)
        {
            AjaxRequest request = new AjaxRequest(requestUri, data, headers, method);
            DSWebResponse response = await webService.SendAndReceiveAsyncWithToken(request, allowCredUi, string.Empty, this.StoreBaseUri);
            AjaxResponse ajaxResponse = new AjaxResponse(response, saveAsFile);
            if (CommsErrorConverter.Convert(ajaxResponse, this.Provider) is {} exception)
            {
                throw exception;
            }
            return ajaxResponse;
        }

        public DiscoveryDocumentResponse GetDiscoveryDocument(bool allowCredUi, string displayName, Uri docUri)
        {
            var request = new DiscoveryDocumentRequest(docUri);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri, false);
            DiscoveryDocumentResponse discoveryDocumentResponse = new DiscoveryDocumentResponse(response);
            if (CommsErrorConverter.Convert(discoveryDocumentResponse, null) is { } exception)
            {
                throw exception;
            }
            return discoveryDocumentResponse;
        }

        /// <summary>
        /// When the request has no ReferenceUri, it is filled from the provider's StoreBaseUri, so
        /// a provider with a base URI is needed then, since new Uri throws on a null string.
        /// secondaryToken is passed by ref, so the transport can change the caller's value.
        /// </summary>
        public DSWebResponse SendReceiveWithToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken)
        {
            if (string.IsNullOrEmpty(request.ReferenceUri?.ToString()))
            {
                request.ReferenceUri = new Uri(this.Provider?.StoreBaseUri);
            }
            return webService.SendAndReceiveWithToken(request, allowCredUi, ref secondaryToken);
        }

        /// <summary>
        /// Follows the standard send, wrap and convert path, with no provider passed to the
        /// converter.
        /// </summary>
        public ObrotroAnalyticsTokenResponse GetAnalyticsServiceTokenInfo(bool allowCredUi, string displayName, Uri CASEndpoint)
        {
            var request = new ObrotroAnalyticsTokenRequest(CASEndpoint);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri, false);
            ObrotroAnalyticsTokenResponse obrotroAnalyticsTokenResponse = new ObrotroAnalyticsTokenResponse(response);
            if (CommsErrorConverter.Convert(obrotroAnalyticsTokenResponse, null) is { } exception)
            {
                throw exception;
            }
            return obrotroAnalyticsTokenResponse;
        }

        public PushEventsEndpointsServiceResponse GetPushEventsEndpoints(bool allowCredUi, string displayName, Uri PushEventsEndpointService)
        {
            var request = new PushEventsEndpointsServiceRequest(PushEventsEndpointService);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri, false);

            PushEventsEndpointsServiceResponse pushEventsEndpointsServiceResponse = new PushEventsEndpointsServiceResponse(response);
            if (CommsErrorConverter.Convert(pushEventsEndpointsServiceResponse, null) is { } exception)
            {
                throw exception;
            }
            return pushEventsEndpointsServiceResponse;
        }

        public DeviceManagementEndpointsServiceResponse GetDeviceManagementEndpoints(bool allowCredUi, string displayName, Uri DeviceManagementEndpointsService)
        {
            var request = new DeviceManagementEndpointsServiceRequest(DeviceManagementEndpointsService);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri, false);

            DeviceManagementEndpointsServiceResponse deviceManagementEndpointsServiceResponse = new DeviceManagementEndpointsServiceResponse(response);
            if (CommsErrorConverter.Convert(deviceManagementEndpointsServiceResponse, null) is { } exception)
            {
                throw exception;
            }
            return deviceManagementEndpointsServiceResponse;
        }

        /// <summary>
        /// Same send, wrap and convert path as the other endpoint lookups above, here for the
        /// generic endpoint list.
        /// </summary>
        public EndpointEnumerationResponse GetEndpoints(bool allowCredUi, string displayName, Uri EndpointUri)
        {
            var request = new EndpointEnumerationRequest(EndpointUri);
            var response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri, false);

            var endpointEnumerationResponse = new EndpointEnumerationResponse(response);
            if (CommsErrorConverter.Convert(endpointEnumerationResponse, null) is { } exception)
            {
                throw exception;
            }
            return endpointEnumerationResponse;
        }

        /// <summary>
        /// Makes a request to initiate the NGS Cookie flow
        /// </summary>
        /// <param name="getStoreUri">this will contain the NGS cookie url and target parameter for standalone store url</param>
        public GetCookiesResponse GetStoreCookies(bool allowCredUi, string displayName, Uri getStoreUri)
        {
            var request = new GetCookiesRequest(getStoreUri);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri,false);

            GetCookiesResponse getStoreCookiesResponse = new GetCookiesResponse(response);
            if (CommsErrorConverter.Convert(getStoreCookiesResponse, this.Provider) is { } exception)
            {
                throw exception;
            }
            return getStoreCookiesResponse;
        }

        /// <summary>
        /// Always a POST, never allows credential UI and uses a fixed display name. The store base
        /// URI comes from the resource's own provider, not from this instance's Provider, and is
        /// null if that provider is not a Provider.
        /// </summary>
        public RecordLaunchResponse SendRecordLaunchUrlToServer(IWriteableDeliveryServicesResource resource, string transactionId)
        {
            var request = new RecordLaunchRequest(resource.RecordLaunchUrl) { Method = HttpMethod.POST };
            request.Headers.Add("Obrotro-TransactionId", transactionId);

            string storeBaseUri = (resource.Provider as Provider)?.StoreBaseUri;
            DSWebResponse response = webService.SendAndReceive(request, false, "RecordLaunch Url", storeBaseUri,false);
            return new RecordLaunchResponse(response);
        }

        /// <summary>
        /// Errors are converted only when the status is neither Success nor NoContent, so an empty
        /// success reply is returned without a converter call.
        /// </summary>
        public IDeviceManagementResponse IWSManageDevice(bool allowCredUi, Uri DeviceManagementUrl, string customerId, string instanceId, string userId, string requestBody)
        {
            var deviceManagementRequest = new DeviceManagementRequest(DeviceManagementUrl, customerId, instanceId, userId, requestBody);
            DSWebResponse response = webService.SendAndReceive(deviceManagementRequest, allowCredUi, "IWSDeviceRegistration", StoreBaseUri,false);

            DeviceManagementResponse deviceManagementResponse = new DeviceManagementResponse(response);

            if(deviceManagementResponse.Status != ResponseStatus.Success && deviceManagementResponse.Status != ResponseStatus.NoContent)
            {
                if (CommsErrorConverter.Convert(deviceManagementResponse, null) is { } exception)
                {
                    throw exception;
                }
            }
            return deviceManagementResponse;
        }

        /// <summary>
        /// Uses the same status filter as IWSManageDevice; id defaults to null and is passed on
        /// unchanged.
        /// </summary>
        public IApplicationDeregistrationResponse IWSDeregisterApplication(bool allowCredUi, Uri ApplicationDeregistrationUrl, string customerId, string instanceId, string userId, string applicationIdentifier, string id = null)
        {
            var applicationDeregistrationRequest = new ApplicationDeregistrationRequest(ApplicationDeregistrationUrl, customerId, instanceId, userId, applicationIdentifier, id);
            DSWebResponse response = webService.SendAndReceive(applicationDeregistrationRequest, allowCredUi, "IWSApplicationDeregistration", StoreBaseUri,false);

            ApplicationDeregistrationResponse applicationDeregistrationResponse = new ApplicationDeregistrationResponse(response);

            if(applicationDeregistrationResponse.Status != ResponseStatus.Success && applicationDeregistrationResponse.Status != ResponseStatus.NoContent)
            {
                if (CommsErrorConverter.Convert(applicationDeregistrationResponse, null) is { } exception)
                {
                    throw exception;
                }
            }
            return applicationDeregistrationResponse;
        }

        /// <summary>
        /// Delegates to the leasing client, adding this instance's StoreBaseUri as the store base
        /// URI.
        /// </summary>
        public CallHomeResponse GetCallHomeResponse(bool allowCredUi, string displayName, Uri CallHomeEndPoint, string jsonPayload, string customerId, string instanceId, string userId, bool isSilentLogin = false)
        {
            return leasingServiceClient.GetCallHomeResponse(allowCredUi, displayName, CallHomeEndPoint, jsonPayload, customerId, instanceId, userId, StoreBaseUri, isSilentLogin);
        }

        public LeasePropertiesResponse GetLeasePropertiesResponse(bool allowCredUi, string displayName, Uri leasePropertiesUrl, string customerId, string instanceId, string userId)
        {
            return leasingServiceClient.GetLeasePropertiesResponse(allowCredUi, displayName, leasePropertiesUrl, customerId, instanceId, userId, StoreBaseUri);
        }

        /// <summary>
        /// A converted error is only logged to the connection-leasing trace, not thrown, so callers
        /// always get the response back and must inspect it themselves.
        /// </summary>
        public LeasingEndpointsServiceResponse GetLeasingServiceEndpoints(bool allowCredUi, string displayName, Uri leasingEndpointsService)
        {
            var request = new LeasingEndpointsServiceRequest(leasingEndpointsService);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri, false);

            var leasingEndpointsServiceResponse = new LeasingEndpointsServiceResponse(response);
            if (CommsErrorConverter.Convert(leasingEndpointsServiceResponse, null) is { } exception)
            {
                Tracer.ConnectionLeasing.Error(exception, $"Failed to find endpoints for {leasingEndpointsService}");
            }
            return leasingEndpointsServiceResponse;
        }

        /// <summary>
        /// Handles errors the same way as GetLeasingServiceEndpoints: they are logged, and the
        /// response is returned either way.
        /// </summary>
        public LeasingSyncEndpointsServiceResponse GetLeasingSyncServiceEndpoints(bool allowCredUi, string displayName, Uri leasingSyncEndpointsService)
        {
            var request = new LeasingSyncEndpointsServiceRequest(leasingSyncEndpointsService);
            DSWebResponse response = webService.SendAndReceive(request, allowCredUi, displayName, this.StoreBaseUri, false);

            var leasingSyncEndpointsServiceResponse = new LeasingSyncEndpointsServiceResponse(response);
            if (CommsErrorConverter.Convert(leasingSyncEndpointsServiceResponse, null) is { } exception)
            {
                Tracer.ConnectionLeasing.Error(exception, $"Failed to find endpoints for {leasingSyncEndpointsService}");
            }
            return leasingSyncEndpointsServiceResponse;
        }
    }
}
