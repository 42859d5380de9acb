// Stand-in for the AuthManager client library, the client side of the native sign-in service that
// sends the store requests. Here it sends each request itself with HttpWebRequest: no sign-in service,
// no credential prompt, no trampoline URLs. A reply with any HTTP status is handed back as a response
// (401, 400, 404 reach the caller's parsers); a request that gets no reply throws AuthManagerException
// (ServerUnreachable, or SecureChannelFailure for a TLS failure). The secondary token of a reply is its
// "X-Obrotro-SecondaryToken" header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    [Flags]
    public enum AuthenticationFlags
    {
        None = 0,
        UseCredentialCache = 1,
        UseSignInUI = 2,
        NoUserInterface = 4,
        AllowCredentialUserInterface = 8,
        AuthenticateServer = 16,
        SendPreAuth = 32
    }

    public enum AuthenticationResult
    {
        NotSignedIn,
        SecureChannelFailure,
        UserCancelled,
        AccountDomainChanged,
        SessionTokenInvalidated,
        AmAuthFail,
        TrampolineUrlGenerated,
        ServerUnreachable,
        FAC_QUARANTINE_DEVICE,
        GeneralError
    }

    public enum WindowStatus
    {
        HIDDEN,
        SHOWN
    }

    public class UIStatusEventArgs : EventArgs
    {
        public WindowStatus Status { get; set; }
        public IntPtr WindowHandle { get; set; }
    }

    public class AuthManagerException : Exception
    {
        public AuthenticationResult Result { get; }

        public AuthManagerException(AuthenticationResult result, string message, Exception inner = null) : base(message, inner)
        {
            Result = result;
        }
    }

    /// <summary>The connection to the sign-in service failed.</summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message)
        {
        }
    }

    public interface IAuthManagerConnection : IDisposable
    {
        event EventHandler<UIStatusEventArgs> StatusChanged;
        IAMHttpRequest CreateAMHttpRequest();
        bool IsLoggedOnToAuthService(string authTokenServiceUrl);
        AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags flags, string referenceUrl, ref string trampolineUrl);
        void CancelAllCalls();
        void ClearAllCredentials();
        void LogOff();
        void SetClientWindow(IntPtr window);
    }

    public interface IAMHttpRequest : IDisposable
    {
        Uri Uri { get; set; }
        Uri ReferenceUri { get; set; }
        string UserAgentSuffix { get; set; }
        AuthenticationFlags AuthenticationFlags { get; set; }
        IList<string> Headers { get; }
        string Method { get; set; }
        DecompressionMethods AutomaticDecompression { get; set; }
        TimeSpan Timeout { get; set; }
        byte[] Body { get; set; }
        void AddHeader(HttpRequestHeader header, string value);
        void AddHeader(string header, string value);
        IAMHttpResponse GetResponse();
    }

    public interface IAMHttpResponse
    {
        HttpStatusCode StatusCode { get; }
        IList<string> Headers { get; }
        string GetSecondaryToken { get; }
        IList<string> GetHeaderValues(HttpResponseHeader header);
        Stream GetResponseBodyStream();
    }

    public static class AuthManager
    {
        public static IAuthManagerConnection CreateConnection()
        {
            return new Connection();
        }

        /// <summary>Stores whose requests got a successful reply: the "signed-in" state of this process.</summary>
        private static readonly HashSet<string> SignedInHosts = new HashSet<string>();

        private class Connection : IAuthManagerConnection
        {
            public event EventHandler<UIStatusEventArgs> StatusChanged;

            public IAMHttpRequest CreateAMHttpRequest() => new Request();

            public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
            {
                lock (SignedInHosts)
                    return Uri.TryCreate(authTokenServiceUrl, UriKind.Absolute, out Uri u) && SignedInHosts.Contains(u.Authority);
            }

            public AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags flags, string referenceUrl, ref string trampolineUrl)
            {
                return AuthenticationResult.NotSignedIn;
            }

            public void CancelAllCalls()
            {
            }

            public void ClearAllCredentials()
            {
                lock (SignedInHosts)
                    SignedInHosts.Clear();
            }

            public void LogOff() => ClearAllCredentials();

            public void SetClientWindow(IntPtr window)
            {
                StatusChanged?.Invoke(this, new UIStatusEventArgs { Status = WindowStatus.HIDDEN, WindowHandle = window });
            }

            public void Dispose()
            {
            }
        }

        private class Request : IAMHttpRequest
        {
            public Uri Uri { get; set; }
            public Uri ReferenceUri { get; set; }
            public string UserAgentSuffix { get; set; }
            public AuthenticationFlags AuthenticationFlags { get; set; }
            public IList<string> Headers { get; } = new List<string>();
            public string Method { get; set; } = "GET";
            public DecompressionMethods AutomaticDecompression { get; set; }
            public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);
            public byte[] Body { get; set; }

            public void AddHeader(HttpRequestHeader header, string value) => AddHeader(new WebHeaderCollection { { header, value } }.AllKeys[0], value);

            public void AddHeader(string header, string value) => Headers.Add(header + ":" + value);

            public IAMHttpResponse GetResponse()
            {
                var req = (HttpWebRequest)WebRequest.Create(Uri);
                req.Method = Method;
                req.AllowAutoRedirect = false;
                req.AutomaticDecompression = AutomaticDecompression;
                req.Timeout = (int)Timeout.TotalMilliseconds;
                req.UserAgent = "AuthManager " + UserAgentSuffix;
                foreach (string h in Headers)
                {
                    int colon = h.IndexOf(':');
                    string name = colon < 0 ? h : h.Substring(0, colon).Trim();
                    string value = colon < 0 ? "" : h.Substring(colon + 1).Trim();
                    switch (name.ToLowerInvariant())
                    {
                        case "accept": req.Accept = value; break;
                        case "content-type": req.ContentType = value; break;
                        case "if-modified-since": req.IfModifiedSince = DateTime.Parse(value); break;
                        default: req.Headers[name] = value; break;
                    }
                }
                try
                {
                    // An empty POST or PUT still sends its (zero) length, as servers ask for it.
                    if (Body != null && (Body.Length > 0 || Method == "POST" || Method == "PUT"))
                        using (Stream s = req.GetRequestStream())
                            s.Write(Body, 0, Body.Length);
                    return Remember(new Response((HttpWebResponse)req.GetResponse()));
                }
                catch (WebException e) when (e.Response is HttpWebResponse r)
                {
                    return new Response(r);
                }
                catch (WebException e)
                {
                    throw new AuthManagerException(e.Status == WebExceptionStatus.TrustFailure || e.Status == WebExceptionStatus.SecureChannelFailure
                        ? AuthenticationResult.SecureChannelFailure : AuthenticationResult.ServerUnreachable, e.Message, e);
                }
            }

            private Response Remember(Response response)
            {
                lock (SignedInHosts)
                    SignedInHosts.Add(Uri.Authority);
                return response;
            }

            public void Dispose()
            {
            }
        }

        private class Response : IAMHttpResponse
        {
            private readonly WebHeaderCollection headers;
            private readonly byte[] body;

            public Response(HttpWebResponse r)
            {
                using (r)
                using (var ms = new MemoryStream())
                {
                    r.GetResponseStream().CopyTo(ms);
                    body = ms.ToArray();
                    StatusCode = r.StatusCode;
                    headers = r.Headers;
                }
            }

            public HttpStatusCode StatusCode { get; }

            public IList<string> Headers => headers.AllKeys.SelectMany(k => headers.GetValues(k).Select(v => k + ":" + v)).ToList();

            public string GetSecondaryToken => headers["X-Obrotro-SecondaryToken"] ?? "";

            public IList<string> GetHeaderValues(HttpResponseHeader header) => headers[header] == null ? new string[0] : new[] { headers[header] };

            public Stream GetResponseBodyStream() => new MemoryStream(body);
        }
    }
}
