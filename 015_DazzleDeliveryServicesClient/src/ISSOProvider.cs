/*
 * Contract for an SSO source that exposes an auth domain and FQDN and fills an SSO message and a
 * secondary token passed by reference.
 */
using System;

namespace Dazzle.DeliveryServicesClient
{
    using Dazzle.BaseClassLibrary;
    using Dazzle.Logger;
    public interface ISSOProvider
    {
        string AuthDomain { get; set; }
        String Fqdn { get; set; }
        void FillSSOInformation(ref Obrotro.Workspace.Client.SDK.SsoIPCMessage sfMsg, ref String secondaryToken);
    }
}
