/*
 * Three single sign-on helpers fetch tokens through the delivery-services set and copy the outcome
 * into the message sent back to the requester. The SaaS helper asks for an NGS cookie. The
 * file-sync helper posts stored SSO data to get a secondary token and adds the signed-in user. The
 * ZTNA helper asks the access service's login address for a secondary token. In the message paths
 * a missing token is reported through the message's error code and text.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Obrotro.Workspace.Client.SDK;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The SaaS (browser) sign-in context: the NGS cookie from the store's cookie endpoint.
    /// </summary>
    public class SaasContextProvider
    {
        private readonly DeliveryServicesSet services;
        private readonly string logPrefix;

        /// <summary>
        /// Must be set to an absolute address before SendSaasContextInformation, or the Uri
        /// constructor throws there.
        /// </summary>
        public string NgsPolicyUrl { get; set; }
        public string AuthDomain { get; set; }
        public string StoreId { get; set; }
        public string ssoUrl { get; set; }
        public string contentUrl { get; set; }

        public SaasContextProvider(DeliveryServicesSet services, string logPrefix)
        {
            this.services = services;
            this.logPrefix = logPrefix;
        }

        public void GetNgsCookie(bool allowCredUI, ref string ngsCookie)
        {
            // Uses ssoUrl, not NgsPolicyUrl. Exceptions from the request or from a bad address
            // reach the caller here, unlike in SendSaasContextInformation.
            ngsCookie = services.GetNgsCookieFromEndPoints(allowCredUI, logPrefix, new Uri(ssoUrl)).ngsCookie;
        }

        public void SendSaasContextInformation(ref CBMessage cbmsg, bool allowCredUI)
        {
            try
            {
                cbmsg.NgsCookie = services.GetNgsCookieFromEndPoints(allowCredUI, logPrefix, new Uri(NgsPolicyUrl)).ngsCookie;
                // A null or empty cookie counts as failure even when the request itself returned.
                cbmsg.ErrCode = string.IsNullOrEmpty(cbmsg.NgsCookie) ? WfmExitCode.ERROR : WfmExitCode.SUCCESS;
                cbmsg.ErrMsg = cbmsg.ErrCode == WfmExitCode.SUCCESS ? "Success" : "No NGS cookie";
            }
            catch (Exception ex)
            {
                // Any exception, including one from a malformed NgsPolicyUrl, becomes ERROR with
                // the exception's message instead of leaving the method.
                Tracer.DServices.Error(ex, "SaaS context request failed");
                cbmsg.ErrCode = WfmExitCode.ERROR;
                cbmsg.ErrMsg = ex.Message;
            }
        }
    }

    /// <summary>
    /// File-sync (ShareFile) single sign-on: the app's SSO data is posted to its SSO address and the
    /// store's secondary token, the data and the signed-in user go back to the pipe client.
    /// </summary>
    public class ShareFileSSOProvider
    {
        private readonly ShareFileData data;
        private readonly IProviderConfig config;
        private readonly UserInfo userInfo;
        private readonly DeliveryServicesSet services;
        private readonly string logPrefix;
        private readonly Provider provider;

        public ShareFileSSOProvider(ShareFileData data, IProviderConfig config, UserInfo userInfo, DeliveryServicesSet services, string logPrefix, Provider provider)
        {
            this.data = data;
            this.config = config;
            this.userInfo = userInfo;
            this.services = services;
            this.logPrefix = logPrefix;
            this.provider = provider;
        }

        public void SendShareFileInformation(ref STFMessage sfmsg)
        {
            // Filled through ref by SendReceiveWithToken; if it is still empty afterwards, no
            // token was obtained.
            string token = string.Empty;
            var request = new DSWebRequest(new Uri(data.m_ssoAddressUrl)) { Method = HttpMethod.POST, Content = data.m_ssoData };
            DSWebResponse response = services.SendReceiveWithToken(request, false, ref token);
            if (string.IsNullOrEmpty(token))
            {
                // No response at all gives plain ERROR, while a response without a token gives the
                // file-sync unknown failure. The response's own error text is preferred to the
                // generic message.
                sfmsg.ErrCode = response == null ? WfmExitCode.ERROR : WfmExitCode.SHAREFILEUNKNOWNFAIL;
                sfmsg.ErrMsg = response?.AmException?.Message ?? "SSO token is not available at this time";
                return;
            }
            sfmsg.ErrCode = WfmExitCode.SUCCESS;
            sfmsg.ErrMsg = "Success";
            sfmsg.SecondaryToken = token;
            sfmsg.ShareFileData = data.m_ssoData;
            sfmsg.Address = data.m_Url;
            // The user details are added only on success, after the token fields.
            SendLoggedInUserInformation(ref sfmsg);
        }

        public void SendLoggedInUserInformation(ref STFMessage sfmsg)
        {
            // A UserInfo given at construction wins; otherwise the provider supplies one. A
            // missing user or field becomes an empty string in the message.
            UserInfo user = userInfo ?? provider.GetUserInfo(false);
            sfmsg.UserName = user?.UserUPN ?? string.Empty;
            sfmsg.DisplayName = user?.DisplayName ?? string.Empty;
        }
    }

    /// <summary>
    /// Zero-trust network access single sign-on: the access service's login page with the auth
    /// domain header, answered with a secondary token.
    /// </summary>
    public class ZTNASSOProvider : ISSOProvider
    {
        private readonly IProviderConfig config;
        private readonly DeliveryServicesSet services;

        public string AuthDomain { get; set; }
        public string Fqdn { get; set; }

        public ZTNASSOProvider(IProviderConfig config, DeliveryServicesSet services)
        {
            this.config = config;
            this.services = services;
        }

        public void FillSSOInformation(ref SsoIPCMessage sfMsg, ref string secondaryToken)
        {
            // Fqdn fills the service's address pattern and AuthDomain fills the header pattern, so
            // both must be set before this call.
            var request = new DSWebRequest(new Uri(string.Format(Constants.ZTNAServiceSSOUrlPattern, Fqdn)));
            request.Headers.Add(string.Format(Constants.AuthDomainHeaderPattern, AuthDomain));
            DSWebResponse response = services.SendReceiveWithToken(request, true, ref secondaryToken);
            // The token also comes back to the caller through the ref argument. An empty token
            // gives ERROR, with the response's error text when there is one.
            if (string.IsNullOrEmpty(secondaryToken))
            {
                sfMsg.ErrorCode = WfmExitCode.ERROR;
                sfMsg.ErrorMessage = response?.AmException?.Message ?? "SSO token is not available at this time";
                return;
            }
            sfMsg.ErrorCode = WfmExitCode.SUCCESS;
            sfMsg.SecondaryToken = secondaryToken;
        }
    }
}
