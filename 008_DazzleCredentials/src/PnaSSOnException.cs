using System;
using System.Net;

namespace Dazzle.Credentials
{
  /// <summary>
  /// Signals an exception in doing PnaSSOn.
  /// </summary>
  public class PnaSSOnException : Exception
  {
    /// <summary>
    /// May be null; the constructor stores whatever it is given.
    /// </summary>
    private WebHeaderCollection _headers;

    /// <summary>
    /// Gets the service's response headers from the request whose credentials were invalid
    /// </summary>
    public WebHeaderCollection ErrorHeaders
    {
      get
      {
        return _headers;
      }
    }

    /// <summary>
    /// True if we had no credentials prior to encountering the error.
    /// </summary>
    public bool WasNoCredentials { get; private set; }

    /// <summary>
    /// Creates an instance
    /// </summary>
    /// <param name="headers">Request headers from the request whose error we are handling</param>
    /// <param name="wasNoCredentials">True if there were no credentials before trying to update them</param>
    public PnaSSOnException(WebHeaderCollection headers, bool wasNoCredentials)
    {
      _headers = headers;
      WasNoCredentials = wasNoCredentials;
    }
  }
}
