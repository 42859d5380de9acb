/*
 * Base request type that holds the HTTP settings for delivery-service calls. Its constructors
 * either apply defaults or copy another request, and subclasses then set the method, Accept,
 * content and headers in their own constructors. Equals and GetHashCode compare the settings field
 * by field and the headers by position. AddAssignedInformation appends the client name and address
 * to the query just before sending.
 */
using System;
using System.Net;
using System.Text;

using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Net;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  public class DSWebRequest
  {
    #region Properties (15) 

    /// <summary>
    /// Only this class and its subclasses can replace the address, as AddAssignedInformation and
    /// the subclass constructors do.
    /// </summary>
    public Uri Uri { get; protected set; }

    public AcceptHeaderValue Accept { get; set; }
    public bool AllowAutoRedirect { get; set; }
    public DecompressionMethods AutomaticDecompression { get; set; }
    public string Content { get; set; }
    public Encoding ContentEncoding { get; set; }
    public ContentType ContentType { get; set; }
    public HttpMethod Method { get; set; }
    public TimeSpan Timeout { get; set; }
    public WebHeaderCollection Headers { get; set; }
    public Uri ReferenceUri { get; set; }

    #endregion Properties 

    #region Constructors (3) 

    /// <summary>
    /// Leaves Uri null, so the caller must assign it; ImageRequest does this after the defaults are
    /// set.
    /// </summary>
    public DSWebRequest()
    {
      SetDefaults();
    }

    /// <summary>    
    /// Constructs an instance of the <c>DSWebRequest</c> with the URI
    /// given.
    /// </summary>
    public DSWebRequest(Uri requestUri)
    {
      Uri = requestUri;
      SetDefaults();
    }

    /// <summary>
    /// Copy ctor
    /// </summary>
    /// <param name="copy"></param>
    public DSWebRequest(DSWebRequest copy)
    {
      Uri = copy.Uri;

      Accept = new AcceptHeaderValue(copy.Accept);
      AllowAutoRedirect = copy.AllowAutoRedirect;
      AutomaticDecompression = copy.AutomaticDecompression;
      Content = copy.Content;
      ContentEncoding = copy.ContentEncoding;
      ContentType = copy.ContentType;
      Method = copy.Method;
      Timeout = copy.Timeout;
      // A new collection filled from the source's entries lets headers be added to the copy
      // without changing the source's collection.
      Headers = new WebHeaderCollection();
      Headers.Add(copy.Headers);
      ReferenceUri = copy.ReferenceUri;
    }

    #endregion Constructors 

    #region Properties (1) 

    /// <summary>
    /// Only POST counts as having a body: a GET, DELETE or other method with Content set still
    /// reports false.
    /// </summary>
    public bool HasContent
    {
      get
      {
        return (Method == HttpMethod.POST);
      }
    }

    #endregion Properties 

    #region Methods (12) 

    // Public Methods (12) 

    private void SetDefaults()
    {
      Accept = AcceptHeaderValue.Anything;
      // Redirects are not followed unless a caller turns them on.
      AllowAutoRedirect = false;
      AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
      Content = "";
      // UTF-8 without a byte-order mark, so bodies serialized with this encoding do not start with
      // a BOM.
      ContentEncoding = new UTF8Encoding(false);
      ContentType = ContentType.None;
      Headers = new WebHeaderCollection();
      Method = HttpMethod.GET;
      // 100 seconds, the same as the default timeout of the .NET HttpWebRequest.
      Timeout = TimeSpan.FromSeconds(100);
      ReferenceUri = null;
    }

    

    public override bool Equals(object obj)
    {
      return Equals(obj as DSWebRequest);
    }

    /// <summary>
    /// Compares every settings property and the headers but not ReferenceUri, so two requests that
    /// differ only in ReferenceUri are equal.
    /// </summary>
    public bool Equals(DSWebRequest other)
    {
      if (other == null) { return false; }

      if (ReferenceEquals(this, other)) { return true; }

      if (object.Equals(other.Uri, Uri) && object.Equals(other.Accept, Accept))
      {
        if (other.AllowAutoRedirect.Equals(AllowAutoRedirect) && object.Equals(other.AutomaticDecompression, AutomaticDecompression) && object.Equals(other.Content, Content) && object.Equals(other.ContentEncoding, ContentEncoding) && object.Equals(other.ContentType, ContentType) && object.Equals(other.Method, Method) && other.Timeout == Timeout)
        {
          return HeadersEqual(other.Headers, Headers);
        }
      }

      return false;
    }

    /// <summary>
    /// Update the request with (Client ID, Client Address)
    /// This should be called when the request is about to send..
    /// </summary>
    public void AddAssignedInformation()
    {
      // If no client IP is found, the URI is left unchanged.
      var ClientIP = HostIPAddr.GetClientIPAddress(Uri);
      Tracer.DServices.Trace("Add Assigned Information -- {0} - {1} - {2}", System.Environment.MachineName, ClientIP, this.Uri.ToString());
      if (!string.IsNullOrEmpty(ClientIP))
      {
        if (String.IsNullOrEmpty(Uri.Query))
        {
          Uri = new Uri(Uri.AbsoluteUri
                        + "?clientName=" + Environment.MachineName
                        + "&clientAddress=" + ClientIP);
        }
        else
        {
          Uri = new Uri(Uri.AbsoluteUri
                        + "&clientName=" + Environment.MachineName
                        + "&clientAddress=" + ClientIP);
        }
        Tracer.DServices.Trace("New AbsoluteUri -- {0}", Uri.AbsoluteUri);
      }
    }

    /// <summary>
    /// Compares only the value at each index, so the same headers added in a different order
    /// compare unequal.
    /// </summary>
    private static bool HeadersEqual(WebHeaderCollection left, WebHeaderCollection right)
    {
      if (ReferenceEquals(left, right)) { return true; }

      if (left == null || right == null) { return false; }

      if (left.Count != right.Count) { return false; }

      for (var i = 0; i < left.Count; i++)
      {
        if (left[i] != right[i]) { return false; }
      }

      return true;
    }

    /// <summary>
    /// Mixes each field Equals uses with multiply-by-397 then XOR, inside unchecked so overflow
    /// wraps instead of throwing. With Uri hashing to 5 and Accept null, the second step gives
    /// 5*397 ^ 0 = 1985.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hashCode = (Uri != null ? Uri.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (Accept != null ? Accept.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ AllowAutoRedirect.GetHashCode();
        hashCode = (hashCode * 397) ^ AutomaticDecompression.GetHashCode();
        hashCode = (hashCode * 397) ^ (Content != null ? Content.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (ContentEncoding != null ? ContentEncoding.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (ContentType != null ? ContentType.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ Method.GetHashCode();
        // Timeout adds its whole milliseconds, truncated to int; the 100-second default adds
        // 100000.
        hashCode = (hashCode * 397) ^ (int) Timeout.TotalMilliseconds;
        // This hashes the header count and values by position, matching HeadersEqual.
        if (Headers != null)
        {
          hashCode = (hashCode * 397) ^ Headers.Count;
          for (var i = 0; i < Headers.Count; i++)
          {
            hashCode = (hashCode * 397) ^ (Headers[i] != null ? Headers[i].GetHashCode() : 0);
          }
        }
        return hashCode;
      }
    }

    #endregion Methods 

    /// <summary>
    /// The text describes the request; AuthenticatedRequest stores it and prefixes it with
    /// Authenticated or Non authenticated.
    /// </summary>
    public override string ToString()
    {
      return "Delivery Services request (" + Uri?.ToString() + ")";
    }
  }
}
