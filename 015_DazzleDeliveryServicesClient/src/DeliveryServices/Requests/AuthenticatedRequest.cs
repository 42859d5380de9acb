namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System.Collections.Generic;
  using System.Linq;

  using Dazzle.BaseClassLibrary;
  using Dazzle.BaseClassLibrary.Collections.Generic;

  /// <summary>
  /// Wraps an existing request under an auth URL and adds the auth headers, each given as a full
  /// "Name: value" line.
  /// </summary>
  public class AuthenticatedRequest : UriTranslatedRequest
  {
    #region Fields (2) 

    /// <summary>
    /// Flag to indicate whether an authentication token was passed
    /// in. <c>_haveAuthHeaders</c> is <c>true</c> if this value was 
    /// available, otherwise it is <c>false</c>.
    /// </summary>
    private readonly bool _haveAuthHeaders;
    private readonly string _originalRequestText;

    #endregion Fields 

    #region Constructors (1) 

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthenticatedRequest"/> class.
    /// </summary>
    /// <param name="dwsRequest">
    /// The DWS request.
    /// </param>
    /// <param name="authHeaders">
    /// Tokens obtained from the authentication provider(s)
    /// </param>
    /// <param name="authUrl">
    /// The authentication url.
    /// </param>
    public AuthenticatedRequest(DSWebRequest dwsRequest, IEnumerable<string> authHeaders, string authUrl)
      : base(dwsRequest, authUrl)
    {
      // The wrapped request's text is captured first so ToString can describe the original request
      // rather than the translated one.
      _originalRequestText = dwsRequest.ToString();

      // _haveAuthHeaders is true when any entry exists, even if every entry is empty and so no
      // header is actually added.
      if (authHeaders != null && authHeaders.Any())
      {
        _haveAuthHeaders = true;
        AddAllHeaders(authHeaders);
      }
    }

    #endregion Constructors 

    #region Methods (2) 

    // Private Methods (2) 

    private void AddAllHeaders(IEnumerable<string> authHeaders)
    {
      // Empty or null entries are skipped because WebHeaderCollection.Add(string) throws on them.
      foreach (var authHeader in authHeaders.ExceptWhere(string.IsNullOrEmpty))
      {
        Headers.Add(authHeader);
      }
    }

    public override string ToString()
    {
      return _haveAuthHeaders ? "Authenticated " + _originalRequestText : "Non authenticated " + _originalRequestText;
    }

    #endregion Methods 
  }
}
