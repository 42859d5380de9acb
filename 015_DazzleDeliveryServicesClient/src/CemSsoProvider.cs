using System;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;


namespace Dazzle.DeliveryServicesClient
{
  /// <summary>
  /// Links single sign-on to the device management server by asking its Workspace Mode endpoint for
  /// a secondary token and copying the result into the caller's message.
  /// </summary>
  public class CemSsoProvider
  {
    private readonly CemData _cemSsoData;
    private readonly IProviderConfig _config;
    private readonly ITokenService _dservices;
    
    public CemSsoProvider(CemData cemData, IProviderConfig config, ITokenService dservices)
    {
      _cemSsoData = cemData;
      _config = config;
      _dservices = dservices;
    }

    /// <summary>
    /// Returns null for a null or empty url, so callers must allow for a null response;
    /// secondaryToken is filled by the token service.
    /// </summary>
    private DSWebResponse GetDsAuthToken(string url, ref string secondaryToken)
    {
      if (!string.IsNullOrEmpty(url))
      {
        var autRequest = new DSWebRequest(new Uri(url));
        autRequest.Method = HttpMethod.GET;

        // The auth domain goes in as a raw "name:value" header string, not as a separate key and
        // value.
        autRequest.Headers.Add($"X-Obrotro-Athena-Auth-Domain:{_cemSsoData.AuthDomain}");
        return _dservices.SendReceiveWithToken(autRequest, true, ref secondaryToken);
      }
      return null;
    }

    /// <summary>
    /// Success is decided by the secondary token alone, not by the response; without a token,
    /// ErrCode is SHAREFILEUNKNOWNFAIL when a response came back and ERROR when none did.
    /// </summary>
    public void SendCemInformation(ref STFMessage sfmsg, ref string secondaryToken)
    {
      DSWebResponse cemSSOResponse;
      //form Workspace endpoint to fetch Mode value
      cemSSOResponse = GetDsAuthToken($@"https://{_cemSsoData.CemFqdn}:8443/Obrotro/Workspace/v1/Mode", ref secondaryToken);
      //cemSSOResponse and secondaryToken are mutually exclusive in meaning
      //but there is a chance when they are inconsistent with each other
      //So checking secondaryToken which is expected to be SPE token and optional parmeter for now as first param
      if (!string.IsNullOrEmpty(secondaryToken))
      {
        sfmsg.ErrMsg = "Success";
        sfmsg.ErrCode = WfmExitCode.SUCCESS;
        sfmsg.SecondaryToken = secondaryToken;
        sfmsg.ShareFileData = null;
        // Any null along this chain gives an empty user name rather than an exception.
        sfmsg.UserName = _dservices?.GetUserInfo(false, _config.FriendlyName, new Uri(_config.TokenValidationUrl))?.UserName ?? String.Empty;
      }
      else
      {
        sfmsg.ErrMsg = (cemSSOResponse?.AmException != null)? cemSSOResponse.AmException.Message : "DSAuth Token is not available at this time";
        sfmsg.ErrCode = (cemSSOResponse != null)? WfmExitCode.SHAREFILEUNKNOWNFAIL : WfmExitCode.ERROR;
      }
    }
  }
}
