/*
 * POST to a record-launch URL with no body set. It adds a header that says Yes when the scheme is
 * https in any letter case, and No otherwise.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using System;

    public class RecordLaunchRequest : DSWebRequest
    {
        #region Constructors (1) 

        public RecordLaunchRequest(Uri RecordLaunchUrl) : base(RecordLaunchUrl)
        {
            Method = HttpMethod.POST;

            var isUsingHttps =
                RecordLaunchUrl.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
            Headers.Set("X-Obrotro-IsUsingHTTPS", isUsingHttps ? "Yes" : "No");
        }

        #endregion Constructors 

        #region Methods (1) 

        public override string ToString()
        {
            return "Record launch url(" + Uri?.ToString() + ")";
        }

        #endregion Methods 
    }
}
