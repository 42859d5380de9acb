/*
 * Maps the HTTP status of an application deregistration call to a ResponseStatus, doing all the
 * work in the constructor because both overrides are empty. 201 is success and 204 is NoContent. A
 * 400 body is parsed into a BadRequestResponse, and a 401 keeps the first WWW-Authenticate value
 * as the failure reason. 404 and every other code become GeneralError.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class ApplicationDeregistrationResponse : AbstractProcessedResponse, IApplicationDeregistrationResponse
    {
        /// <summary>
        /// Set on a 401 from the first WWW-Authenticate value, or on a 404 to a fixed message; null
        /// for every other code.
        /// </summary>
        public string AuthenticationFailureReason { get; set; }

        /// <summary>
        /// Filled only for a 400 reply.
        /// </summary>
        public BadRequestResponse badReqResponse { get; set; }

        public ApplicationDeregistrationResponse(DSWebResponse response) : base(response)
        {
            ProcessApplicationDeregistrationResponse();
        }

        protected override void ProcessSuccessResponse()
        {
         }

        protected override void ProcessFailureResponse()
        {
         }

        private void ProcessApplicationDeregistrationResponse()
        {
            switch (Response.Status)
            {
                // Only 201 counts as success; a 200 falls through to the default branch and
                // becomes GeneralError.
                case HttpStatusCode.Created:
                    {
                        Status = ResponseStatus.Success; 
                        break;
                    }
                case HttpStatusCode.NoContent:
                    {
                        Status = ResponseStatus.NoContent; 
                        break;
                    }
                case HttpStatusCode.BadRequest:
                    {
                        // The 400 body is expected to be JSON with "detail", "parameters" (each
                        // with a "property") and "type". Absent fields or a body that is not JSON
                        // leave the matching members empty.
                        string badResponseContent = Response.Content != null ? Encoding.UTF8.GetString(Response.Content) : string.Empty;
                        JObject json;
                        try
                        {
                            json = JObject.Parse(badResponseContent);
                        }
                        catch (JsonReaderException)
                        {
                            json = new JObject();
                        }
                        badReqResponse = new BadRequestResponse();
                        badReqResponse.detail = (string)json["detail"];
                        badReqResponse.parameters = new List<string>();
                        // A missing parameters array is treated as empty, and each entry adds its
                        // property value, which is null when the entry has none; e.g.
                        // [{"property":"name"}] gives one item, "name".
                        foreach(JToken parameter in json["parameters"] ?? new JArray()) {
                            badReqResponse.parameters.Add((string)parameter["property"]);
                        }
                        badReqResponse.type = json["type"]?.ToString();
                        Status = ResponseStatus.BadRequest;
                        break;
                    }
                case HttpStatusCode.Unauthorized:
                    {
                        // FirstOrDefault gives null when the reply carries no WWW-Authenticate
                        // header.
                        AuthenticationFailureReason = Response.GetHeaders(HttpResponseHeader.WwwAuthenticate).FirstOrDefault();
                        Status = ResponseStatus.CredentialsError;
                        break;
                    }
                case HttpStatusCode.NotFound:
                    {
                        AuthenticationFailureReason = "Invalid End point URI";
                        Status = ResponseStatus.GeneralError;
                        break;
                    }
                default:
                    Status = ResponseStatus.GeneralError;
                    break;
            }
        }

    }
}
