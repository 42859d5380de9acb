/*
 * POST that sends launch parameters serialized to XML. It adds a transaction ID header, and an
 * app-protection header only when the machine is not a Windows Server.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using System;

    using Dazzle.BaseClassLibrary.Net;
    using Dazzle.BaseClassLibrary.Xml.Serialization;
    using Dazzle.DeliveryServicesClient.LaunchUtils;

    using ReceiverLaunchParametersDto;

    public class LaunchFileRequest : DSWebRequest
    {
        #region Constructors (1) 

        public LaunchFileRequest(Uri launchUri, global::ReceiverLaunchParametersDto.ReceiverLaunchParametersDto launchParameters, String transactionId="")
            : base(launchUri)
        {
            Method = HttpMethod.POST;
            ContentType = ContentType.LaunchParams;
            if (!ConfigUtils.IsWindowsServer())
            {
                Headers.Add(Config.AppProtectionHeader, bool.TrueString);
            }

            // The header is added even when transactionId is left at its empty default.
            Headers.Add(HttpConstant.transactionId, transactionId);
            // Serializes with ContentEncoding, which the base defaults set to UTF-8 without a
            // byte-order mark.
            Content = XmlSerializerEx.Serialize(launchParameters, ContentEncoding);
        }

        #endregion Constructors 
        #region Methods (1) 

        public override string ToString()
        {
            return "Launch (" + Uri?.ToString() + ")";
        }
        #endregion Methods 
    }
}
