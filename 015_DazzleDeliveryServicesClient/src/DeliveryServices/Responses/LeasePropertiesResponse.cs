/*
 * Deserialises the JSON body of a successful lease properties call into a
 * LeasePropertiesResponseModel and logs a failed call with its status and request URI.
 */
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Net;


namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class LeasePropertiesResponse : AbstractProcessedResponse
    {
        public LeasePropertiesResponseModel Properties { get; private set; }

        public LeasePropertiesResponse(DSWebResponse response)
            : base(response)
        {

        }

        protected override void ProcessFailureResponse()
        {
            Tracer.ConnectionLeasing.Error("LeaseProperties failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            // A 204 carries no body, so Properties stays null; any other success code needs a
            // UTF-8 JSON body.
            if (Response.Status != HttpStatusCode.NoContent)
            {
                Properties = JsonConvert.DeserializeObject<LeasePropertiesResponseModel>(Encoding.UTF8.GetString(Response.Content));
            }
            Tracer.ConnectionLeasing.Error("LeaseProperties API Response Succeded Status: {0}", Response.Status);

        }
    }
}
