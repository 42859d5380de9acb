namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;
  using System.Collections.Generic;

  public class AjaxRequest : DSWebRequest
  {
    #region Constructors (1) 

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="docUri">
    /// URL of the Web Service
    /// </param>
    /// <param name="data">
    /// Data to put on the body of the request
    /// </param>
    /// <param name="packedHeaders">
    /// Dictionary of the headers
    /// </param>
    /// <param name="method">
    /// Method of the call (POST, GET, etc)
    /// </param>
    public AjaxRequest(Uri docUri, string data, IDictionary<string, string> packedHeaders, string method)
      : base(docUri)
    {
      HttpMethod headerMethod;
      // The TryParse result is ignored; an unknown method string leaves headerMethod at the enum's
      // default value. A null method throws on ToUpper.
      Enum.TryParse(method.ToUpper(), out headerMethod);
      Method = headerMethod;

      // packedHeaders must contain "Accept", or the indexer throws KeyNotFoundException before any
      // header is added.
      Accept = (AcceptHeaderValue)ContentType.ConvertAndCreateContentTypeIfAbsent(packedHeaders["Accept"]);
      Content = data;

      // Every packed header, including Accept, is copied into Headers as well, so Accept appears
      // both as the property and in the collection.
      AddHeaders(packedHeaders);
    }

    #endregion Constructors 

    #region Methods (3) 

    // Private Methods (1) 

    private void AddHeaders(IDictionary<string, string> packedHeaders)
    {
      foreach (var key in packedHeaders.Keys)
      {
        Headers.Add(key, packedHeaders[key]);
      }
    }

    #endregion Methods 
    public override string ToString()
    {
      return "Ajax Request (" + Uri?.ToString() + ")";
    }

  }
}
