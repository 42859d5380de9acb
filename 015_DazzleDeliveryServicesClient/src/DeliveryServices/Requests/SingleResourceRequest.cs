namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;

  /// <summary>
  /// A request for one resource from the resource service
  /// </summary>
  public class SingleResourceRequest : DSWebRequest
  {
    #region Constructors (1) 

    /// <summary>
    /// Initializes a new instance of the <c>SingleResourceRequest</c> class.
    /// </summary>
    /// <param name="resourceUri">The URI to use in making the request</param>
    /// <remarks>
    /// The supplied URI typically contains a reference to the ID of the 
    /// resource that is being requested (e.g. 
    /// https://servername/resources/v1/userid/resourceId)
    /// </remarks>
    public SingleResourceRequest(Uri resourceUri)
      : base(resourceUri)
    {
    }

    #endregion Constructors 
    public override string ToString()
    {
      return "Get single resource (" + Uri?.ToString() + ")";
    }
  }
}
