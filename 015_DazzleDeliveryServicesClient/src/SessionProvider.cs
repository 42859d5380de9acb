/*
 * Fetches the user's sessions from the store for one provider and traces how many came back, under
 * the caller's prefix.
 */
using System;
using System.Collections.Generic;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Lists the user's sessions on the store; a background reconnect never prompts for credentials.
    /// </summary>
    public class SessionProvider : ISessionProvider
    {
        private readonly DeliveryServicesSet services;
        private readonly string logPrefix;
        private readonly Provider provider;

        public SessionProvider(DeliveryServicesSet services, string logPrefix, Provider provider)
        {
            this.services = services;
            this.logPrefix = logPrefix;
            this.provider = provider;
        }

        public ResponseStatus EnumerateSessions(bool allowCredUi, Uri baseServiceUri, out IList<SessionDto> sessions, bool backgroundReconnect = false)
        {
            // Credential prompts are allowed only when the caller allows them and this is not a
            // background reconnect. A fresh default parameters object is sent.
            SessionEnumerationResponse response = services.EnumerateSessions(allowCredUi && !backgroundReconnect, provider.FriendlyName, baseServiceUri, new SessionParametersDto());
            // After a failure the response keeps its empty list, so the caller gets zero sessions
            // and the returned status tells why.
            sessions = response.Sessions;
            Tracer.DServices.Trace("{0}: {1} sessions, status {2}", logPrefix, sessions.Count, response.Status);
            return response.Status;
        }
    }
}
