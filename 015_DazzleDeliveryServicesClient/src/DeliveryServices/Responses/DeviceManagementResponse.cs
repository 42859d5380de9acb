/*
 * Maps the HTTP status of a device management registration call to a ResponseStatus, doing the
 * work in the constructor while both overrides stay empty. On a 201 the JSON body is read into
 * SuccessResponse and its id is kept in Id. A 400 body becomes a BadRequestResponse, and a 401
 * keeps the first WWW-Authenticate value. BadRequestResponse, defined here, is also filled by the
 * deregistration response.
 */
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class DeviceManagementResponse : AbstractProcessedResponse, IDeviceManagementResponse
    {
        /// <summary>
        /// Set only on a 201, from the id field of the JSON body.
        /// </summary>
        public string Id { get; set; }

        public string AuthenticationFailureReason { get; set; }

        public BadRequestResponse badReqResponse { get; set; }

        public DeviceManagementResponse(DSWebResponse response) : base(response)
        {
            ProcessDeviceManagementResponse();
        }

        protected override void ProcessSuccessResponse()
        {
        }

        protected override void ProcessFailureResponse()
        {
        }

        private void ProcessDeviceManagementResponse()
        {
            switch (Response.Status)
            {
                case HttpStatusCode.Created:
                    {
                        // Newtonsoft matches JSON keys to properties without regard to case, so
                        // {"id":"abc"} and {"Id":"abc"} both give Id = "abc".
                        SuccessResponse response = JsonConvert.DeserializeObject<SuccessResponse>(Encoding.UTF8.GetString(Response.Content));
                        Id = response.id;
                        Status = ResponseStatus.Success; 
                        break;
                    }
                case HttpStatusCode.NoContent:
                    {
                        Status = ResponseStatus.NoContent; 
                        break;
                    }
                // As in deregistration, absent fields or a body that is not JSON leave the
                // matching members empty.
                case HttpStatusCode.BadRequest:
                    {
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
                        foreach(JToken parameter in json["parameters"] ?? new JArray()) {
                            badReqResponse.parameters.Add((string)parameter["property"]);
                        }
                        badReqResponse.type = json["type"]?.ToString();
                        Status = ResponseStatus.BadRequest;
                        break;
                    }
                case HttpStatusCode.Unauthorized:
                    {
                        AuthenticationFailureReason = Response.GetHeaders(HttpResponseHeader.WwwAuthenticate).FirstOrDefault();
                        Status = ResponseStatus.CredentialsError;
                        break;
                    }
                case HttpStatusCode.NotFound:
                    {
                        // A 404 is reported as a general error with a fixed reason, not as a
                        // credentials error.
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

    /// <summary>
    /// Plain holder for the fields read from a 400 JSON body; the lower-case names are the JSON
    /// keys.
    /// </summary>
    public class BadRequestResponse
    {
        public string detail { get; set; }
        public string type { get; set; }
        /// <summary>
        /// One entry per item of the body's parameters array, holding that item's property value.
        /// </summary>
        public List<string> parameters { get; set; }
    }
}
