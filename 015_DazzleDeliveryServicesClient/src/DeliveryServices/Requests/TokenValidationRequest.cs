/*
 * Token validation request that keeps all base defaults, a GET with no body and no added headers;
 * only its ToString text differs.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;

  public class TokenValidationRequest : DSWebRequest
  {

    #region Constructors (1) 

    public TokenValidationRequest(Uri docUri)
      : base(docUri)
    {
    }

    #endregion Constructors 

    #region Methods (1) 

    public override string ToString()
    {
      return "Get token validation (" + Uri?.ToString() + ")";
    }

    #endregion Methods 
  }
}
