namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;

  /// <summary>
  /// A request to enumerate the resources exposed by the delivery services service
  /// </summary>
  public class ResourceEnumerationRequest : DSWebRequest
  {
    #region Constructors (1) 

    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceEnumerationRequest"/> class.
    /// </summary>
    /// <param name="resourcesUri">A <c>Uri</c> to the resource service</param>
    public ResourceEnumerationRequest(Uri resourcesUri)
      : base(resourcesUri)
    {
    }

    #endregion Constructors 
    public override string ToString()
    {
      return "Enumerate resources (" + Uri?.ToString() + ")";
    }
  }
}
