/*
 * Carries the store reference URI and request id that RefreshTokenFlowTriggered hands to
 * RefreshFlowTriggeredEvent handlers.
 */
using System;

namespace AuthmanLite
{
    public class RefreshFlowTriggeredEventArgs : EventArgs
    {
        public string ReferenceUri { get; set; }
        public string Id { get; set; }

        public RefreshFlowTriggeredEventArgs(string referenceUri, string id)
        {
            ReferenceUri = referenceUri;
            Id = id;
        }
    }
}
