namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// represents the response to a request to get information about a token - user (or otherwise)
    /// requesting access to resorces. 
    /// </summary>
    public interface ITokenValidationResponse : IProcessedResponse
    {
        /// <summary>
        /// the display name of the token owner.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// the email address of the token owner, if the token supports it.
        /// </summary>
        string EmailAddress { get; }

        /// <summary>
        /// the login or account name of the token owner, if the token supports it.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// the user-oid of the token owner, if the token supports it.
        /// </summary>
        string UserOid { get; }

        /// <summary>
        /// the unique id of the user who owns the passed-in token. 
        /// the client should use this information to persist any state it proposes to, 
        /// rather than using the information that it originally had (which may be incomplete).
        /// </summary>
        string UserGuid { get; }

        /// <summary>
        /// user's UserPrincipalName (UPN) as defined in https://en.wikipedia.org/wiki/User_principal_name
        /// </summary>
        string UserUPN { get; }

        /// <summary>
        /// user's SecurityIdentifier (SSID). 
        /// </summary>
        string UserSID { get; }

        /// <summary>
        /// Workstation Device Id in case when the user logs into a SSO enabled device (such as iPad or Android tablet) and then uses Storefront to launch a Desktop or Application
        /// STA and GW should be able to extract this information and use it for dynamic provisioning of a DDC Machine Catalog and its VDA Machines
        /// </summary>
        string DeviceId { get; }
    }
}
