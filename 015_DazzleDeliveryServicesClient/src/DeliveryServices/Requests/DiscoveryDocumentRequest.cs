/*
 * GET request for a discovery document that differs from the base defaults only by asking for the
 * discovery content type in Accept.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;

  public class DiscoveryDocumentRequest : DSWebRequest
  {
    #region Constructors (1) 

    public DiscoveryDocumentRequest(Uri docUri)
      : base(docUri)
    {
      Accept = (AcceptHeaderValue)ContentType.Discovery;
    }

    #endregion Constructors 

    #region Methods (1) 

    public override string ToString()
    {
      return "Get dicovery document (" + Uri?.ToString() + ")";
    }

    #endregion Methods 
  }
}
