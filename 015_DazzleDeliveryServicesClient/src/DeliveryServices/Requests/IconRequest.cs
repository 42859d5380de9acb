namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;

  using Dazzle.BaseClassLibrary;

  /// <summary>
  /// A request for an icon for an object to be displayed on a
  /// web store page
  /// </summary>
  public class IconRequest : DSWebRequest
  {
    #region Constructors (1) 

    /// <summary>
    /// Initializes a new instance of the <see cref="IconRequest"/> class.
    /// </summary>
    /// <param name="iconUri">
    /// The icon URI.
    /// </param>
    public IconRequest(Uri iconUri)
      : base(iconUri)
    {
      // Appends a clientName query carrying the machine name, so the icon URI varies from machine
      // to machine.
      Uri = UriEx.AddPath(iconUri, "?clientName=" + Environment.MachineName);
    }

    #endregion Constructors 

    #region Methods (1) 
    public override string ToString()
    {
      return "Get icon (" + Uri?.ToString() + ")";
    }

    #endregion Methods 
  }
}
