/*
 * Request to enumerate endpoints that keeps every base default: a GET that accepts anything, has
 * no body and does not follow redirects.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;
  using Dazzle.BaseClassLibrary.Xml.Serialization;

  public class EndpointEnumerationRequest : DSWebRequest
  {

    #region Constructors (1) 

    public EndpointEnumerationRequest(Uri EndpointUri) : base(EndpointUri)
    {
      
    }

    #endregion Constructors 

    #region Methods (1) 

    public override string ToString()
    {
      return "Enumerate endpoints (" + Uri?.ToString() + ")";
    }

    #endregion Methods 
  }
}
