/*
 * Turns the session service's reply into a list of sessions. The base class chooses the handler:
 * success deserialises the XML body, and failure only traces the status and the address.
 */
using System.Collections.Generic;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Dazzle.Logger;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// The user's sessions, read from the list the session service returns; empty on failure.
    /// </summary>
    public class SessionEnumerationResponse : AbstractProcessedResponse
    {
        /// <summary>
        /// Starts as an empty list, so callers get zero sessions after a failure or an empty body.
        /// </summary>
        public IList<SessionDto> Sessions { get; private set; } = new List<SessionDto>();

        public SessionEnumerationResponse(DSWebResponse response) : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            // An empty body keeps the empty list instead of trying to deserialise nothing.
            if (Response.Content != null && Response.Content.Length > 0)
            {
                Sessions = XmlSerializerEx.Deserialize<List<SessionDto>>(Response.Content);
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Session enumeration failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
