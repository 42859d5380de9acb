/*
 * Reads the endpoint list returned by a successful enumeration request. XmlParser turns the body
 * into an EndpointsDto. Every non-null endpoint is copied into Endpoints, and when its Id matches
 * a known name its Url is stored in the matching URL property. IsCloudAccount records whether the
 * response headers mention x-storefront-instanceid. If parsing throws, Endpoints becomes empty and
 * Status becomes GeneralError, so the caller sees a failed status rather than the exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Dazzle.Logger;
    using Obrotro.DeliveryServices.Mvc.Contract;

    public class EndpointEnumerationResponse : AbstractProcessedResponse
    {
        public IEnumerable<EndpointDto> Endpoints { get; private set; }
        public string resourcesUrl { get; private set; }
        public string resourceswithautoprovisionUrl { get; private set; }
        public string sessionsUrl { get; private set; }
        public string tokenValidationUrl { get; private set; }
        public string tokenServiceUrl { get; private set; }
        public string webStoreUrl { get; private set; }
        public string getCookiesUrl { get; private set; }
        public string analyticsServiceStoreUrl { get; private set; }
        public string ngsPolicyUrl { get; private set; }
        public string ngsPolicyUrlSecure { get; private set; }
        public string secureBrowserPolicyUrl { get; private set; }
        public string ngsPublicCertUrl { get; private set; }
        /// <summary>
        /// True when the header text contains x-storefront-instanceid in any letter case; stays
        /// false if that check throws.
        /// </summary>
        public bool IsCloudAccount { get;private set; }
        public string callHomeURL { get;private set; }

        public EndpointEnumerationResponse(DSWebResponse response)
            : base(response)
        { }

        protected override void ProcessSuccessResponse()
        {
            try
            {
                var content = Response.Content;
                var headers = Response.Headers;
                IsCloudAccount = false;
                try
                {
                    // Lowering the rendered text of all headers makes the match case-insensitive;
                    // it searches names and values alike.
                    IsCloudAccount = headers.ToString().ToLower().Contains("x-storefront-instanceid");
                }
                catch (Exception e)
                {
                    Tracer.DServices.Error(e, "Failed to get x-storefront-instanceid header {0}", Response.RequestUri);
                }
                var endpointsDto = Obrotro.DeliveryServices.ResourcesHelpers.XmlParser<EndpointsDto>.Parse(new MemoryStream(content));
                var endpoints = new List<EndpointDto>();
                // The list is published before it is filled, but the catch below swaps it for an
                // empty sequence, so a parse error never leaves a partial list in Endpoints.
                Endpoints = endpoints;
                Tracer.DServices.Trace("Endpoints:");
                
                foreach (var e in endpointsDto.Endpoints)
                {
                    if (e != null)
                    {
                        endpoints.Add(e);
                        Tracer.DServices.Trace(e.Id + " = " + e.Url);

                        // Ids are compared exactly. An endpoint with an unknown Id is still kept
                        // in Endpoints but sets no property, and a repeated Id lets the later Url
                        // win.
                        if (e.Id == "ListResources")
                        {
                            resourcesUrl = e.Url;
                        }
                        else if (e.Id == "ListResourcesWithAutoProvision")
                        {
                            resourceswithautoprovisionUrl = e.Url;
                        }
                        else if (e.Id == "ListSessions")
                        {
                            sessionsUrl = e.Url;
                        }
                        else if (e.Id == "TokenValidationService")
                        {
                            tokenValidationUrl = e.Url;
                        }
                        else if (e.Id == "TokenService")
                        {
                            tokenServiceUrl = e.Url;
                        }
                        else if (e.Id == "WebUI")
                        {
                            webStoreUrl = e.Url;
                        }
                        else if (e.Id == "WebUIAuthentication")
                        {
                            getCookiesUrl = e.Url;
                        }
                        else if (e.Id == "CasTicket")
                        {
                            analyticsServiceStoreUrl = e.Url;
                        }
                        else if (e.Id == "WebSaaSPolicy")
                        {
                            ngsPolicyUrl = e.Url;
                        }
                        else if (e.Id == "WebSaaSPolicySecure")
                        {
                            ngsPolicyUrlSecure = e.Url;
                        }
                        else if (e.Id == "WebSaaSPolicySecureCert")
                        {
                            ngsPublicCertUrl = e.Url;
                        }
                        else if (e.Id == Config.WebSecurePolicy)
                        {
                            secureBrowserPolicyUrl = e.Url;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error(ex, "Failed to parse endpoints from service at {0}", Response.RequestUri);
                // URL properties assigned before the error keep their values; only Endpoints and
                // Status are reset.
                SetFailureStatus();
                Status = ResponseStatus.GeneralError;
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Endpoint enumeration request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        private void SetFailureStatus()
        {
            Endpoints = Enumerable.Empty<EndpointDto>();
        }

        }
}
