namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The file-sync (ShareFile) single sign-on data of a store: the app's URL, its SSO data and SSO address.
    /// </summary>
    public struct ShareFileData
    {
        public string m_Url;
        public string m_ssoData;
        public string m_ssoAddressUrl;
    }

    /// <summary>
    /// The endpoint-management (CEM) server of the primary store and its auth domain.
    /// </summary>
    public struct CemData
    {
        public string CemFqdn;
        public string AuthDomain;
    }
}
