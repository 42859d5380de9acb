/*
 * Asks for an image at a given pixel size. It builds the address from the base URI plus the size
 * and a client-name query, and lists the acceptable content types from the given image formats.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Dazzle.BaseClassLibrary;

  public class ImageRequest : DSWebRequest
  {
    #region Constructors (1) 

    /// <summary>
    /// Uses the parameterless base constructor, so the defaults are in place before Uri and Accept
    /// are set here.
    /// </summary>
    public ImageRequest(Uri baseUri, int pixelDimensions, IEnumerable<RawImageFormat> imageFormats)
    {
      Uri = UriEx.AddPath(UriEx.AddPath(baseUri, pixelDimensions.ToString()), "?clientName=" + Environment.MachineName);

      var contentTypes = imageFormats.Select(i => RawImageFormatMapping.ToContentType(i));
      Accept = new AcceptHeaderValue(contentTypes);
    }
    public override string ToString()
    {
      return "Get image (" + Uri?.ToString() + ")";
    }

    #endregion Constructors 
  }
}
