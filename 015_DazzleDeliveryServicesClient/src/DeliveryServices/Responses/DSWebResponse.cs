/*
 * Carries the outcome of one HTTP request to the delivery service: status, body bytes, content
 * type, headers, the request URI, and flags describing why it failed. Instances come only from the
 * static factories, since the constructor is private. Success stores what was received, while each
 * Failure overload maps a different kind of error (auth manager result, WebException, general
 * exception, bare status or message) onto an HTTP status and flags. AbstractProcessedResponse
 * later reads Status and the flags to choose a ResponseStatus, and the header helpers and ToString
 * format the data for callers and logs.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.BaseClassLibrary.Collections.Generic;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class DSWebResponse
    {
        public HttpStatusCode Status { get; set; }
        public byte[] Content { get; private set; }
        public string Token { get; private set; }
        public ContentType ContentType { get; private set; }
        public WebException WebException { get; private set; }
        public Exception Exception { get; private set; }
        public Uri RequestUri { get; private set; }
        public WebHeaderCollection Headers { get; private set; }
        public bool WasCancelled { get; private set; }
        public bool IsCertificateError { get; private set; }
        public bool AuthDomainChangedError { get; private set; }
        public AuthManagerException AmException { get; set; }
        public string errorMsg { get; set; }        

        /// <summary>
        /// Derived from Status, so any 401 counts, including the 401 that Cancelled produces.
        /// </summary>
        public bool IsCredentialsError
        {
            get { return (Status == HttpStatusCode.Unauthorized); }
        }

        public bool IsNoContent
        {
            get { return Status == HttpStatusCode.NoContent; }
        }

        /// <summary>
        /// Defaults that every factory keeps unless its initializer overrides them:
        /// ContentType.None, an empty body and an empty header collection. Because of these,
        /// Cancelled and the AuthManagerException failure still have non-null Content and Headers.
        /// </summary>
        private DSWebResponse()
        {
            ContentType = ContentType.None;
            Content = new byte[0];
            Headers = new WebHeaderCollection();
        }

        public static DSWebResponse Success(
            HttpStatusCode status, byte[] content, string contentType, Uri requestUri, WebHeaderCollection headers, string token = "")
        {
            // Converts the MIME string with ContentType.Convert and delegates to the typed
            // overload.
            return Success(status, content, ContentType.Convert(contentType), requestUri, headers, token);
        }

        public static DSWebResponse Success(
            HttpStatusCode status, byte[] content, ContentType contentType, Uri requestUri, WebHeaderCollection headers, string token = "")
        {
            return new DSWebResponse
            {
                Status = status,
                RequestUri = requestUri,
                ContentType = contentType,
                Content = content,
                Headers = headers,
                Token = token
            };
        }

        public static DSWebResponse Failure(AuthManagerException exception, Uri uri)
        {
            // NotSignedIn becomes 401 so that IsCredentialsError holds, and every other auth
            // result becomes 503; the flags below tell the certificate, cancellation and
            // domain-change cases apart.
            return new DSWebResponse
            {
                Status = exception.Result == AuthenticationResult.NotSignedIn ? HttpStatusCode.Unauthorized : HttpStatusCode.ServiceUnavailable,
                IsCertificateError = (exception.Result == AuthenticationResult.SecureChannelFailure),
                RequestUri = uri,
                AmException = exception,
                WasCancelled = (exception.Result == AuthenticationResult.UserCancelled),
                AuthDomainChangedError = (exception.Result == AuthenticationResult.AccountDomainChanged)
            };
        }

        public static DSWebResponse Failure(WebException exception, Uri uri)
        {
            // Uses the server's real status when the exception carries an HttpWebResponse, so a
            // 404 stays NotFound; a failure with no response, such as a connection failure,
            // becomes 503.
            return new DSWebResponse
            {
                Status = (HttpStatusCode)(HasResponse(exception) ? GetResponse(exception).StatusCode : HttpStatusCode.ServiceUnavailable),
                WebException = exception,
                IsCertificateError = (exception != null && exception.Status == WebExceptionStatus.TrustFailure),
                RequestUri = uri,
                Headers = (HasResponse(exception) ? GetResponse(exception).Headers : new WebHeaderCollection())
            };
        }

        public static DSWebResponse Failure(Exception exception, Uri uri, string statuscode = "")
        {
            HttpStatusCode status = HttpStatusCode.ServiceUnavailable;
            // statuscode is parsed as an enum name or number, so "NotFound" and "404" both give
            // NotFound; the empty default fails to parse.
            if (!Enum.TryParse(statuscode, out status))
            {
                // TryParse leaves status as zero when it fails, so the 503 fallback has to be
                // assigned again.
                status = HttpStatusCode.ServiceUnavailable;
            }
            // AuthDomainChangedError is set only when the exception is a CommsError whose
            // CredentialsProblem is InvalidClient.
            return new DSWebResponse
            {
                Status = status,
                Exception = exception,
                RequestUri = uri,
                Headers = new WebHeaderCollection(),
                AuthDomainChangedError = IsCommsError(exception, CredentialsFailure.InvalidClient)             
            };
        }

        private static bool IsCommsError(Exception exception, CredentialsFailure credFailure)
        {
            var commsEx = exception as CommsError;
            return (commsEx != null && commsEx.CredentialsProblem == credFailure) ? true : false;
        }

        public static DSWebResponse Failure(WebExceptionStatus status, AuthenticationResult authResult, Uri uri)
        {
            // Always 503 with no WebException; only the SessionTokenInvalidated auth result marks
            // it as a certificate error.
            return new DSWebResponse
            {
                Status = HttpStatusCode.ServiceUnavailable,
                WebException = null,
                IsCertificateError = (authResult == AuthenticationResult.SessionTokenInvalidated),
                RequestUri = uri,
                Headers = new WebHeaderCollection()
            };
        }

        public static DSWebResponse Failure(string errorMsg, Uri uri)
        {
            // Always 503 with no failure flags set, so the base class classifies it as
            // GeneralError.
            return new DSWebResponse
            {
                Status = HttpStatusCode.ServiceUnavailable,
                WebException = null,
                IsCertificateError = false,
                RequestUri = uri,
                Headers = new WebHeaderCollection()
            };
        }

        public static DSWebResponse Cancelled(Uri uri)
        {
            return new DSWebResponse
            {
                Status = HttpStatusCode.Unauthorized,
                RequestUri = uri,
                WasCancelled = true
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DSWebResponse);
        }

        public bool Equals(DSWebResponse other)
        {
            if (other == null)
            {
                return false;
            }

            // Default identity equality.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // object.Equals compares the byte array and the header collection by reference, so two
            // responses holding identical bytes read separately are not equal. Token,
            // WasCancelled, AuthDomainChangedError and the exceptions other than WebException are
            // not compared.
            return Equals(other.Status, Status)
                   && Equals(other.Content, Content)
                   && Equals(other.ContentType, ContentType)
                   && Equals(other.WebException, WebException)
                   && Equals(other.RequestUri, RequestUri)
                   && Equals(other.IsCertificateError, IsCertificateError)
                   && Equals(other.Headers, Headers);
        }

        public override int GetHashCode()
        {
            // Hashes a subset of the fields that Equals compares, so equal responses always hash
            // alike. Each step multiplies by 397 and XORs in the next field's hash, null fields
            // contribute 0, and overflow wraps in the default unchecked context.
            return
                (((((Status.GetHashCode() * 397
                    ^ (Content != null ? Content.GetHashCode() : 0)) * 397
                    ^ (ContentType != null ? ContentType.GetHashCode() : 0)) * 397
                    ^ (WebException != null ? WebException.GetHashCode() : 0)) * 397
                    ^ (RequestUri != null ? RequestUri.GetHashCode() : 0)) * 397
                    ^ (Headers != null ? Headers.GetHashCode() : 0));
        }

        public override string ToString()
        {
            // Produces the status, URI, content type, body length and headers, then appends the
            // WebException message unless the status is 401.
            return Status + " " + RequestUri + " " + ContentType
                + " (" + (Content != null ? Content.Length : 0) + " bytes)"
                + ConvertHeadersToString()
                + (Status != HttpStatusCode.Unauthorized && WebException != null ? " " + WebException.Message : "");           
        }

        private string ConvertHeadersToString()
        {
            if (Headers != null && Headers.Count != 0)
            {
                // Each header's combined value is split on commas so every value gets its own
                // "Name: value" entry; for example, Accept with "a,b" yields "Accept: a" and
                // "Accept: b".
                var headersNameValues = Headers.AllKeys
                    .Select(header => new { header, values = Headers[header] })
                    .SelectMany(a => a.values.Split(','), (a, splitValue) => a.header + ": " + splitValue);
                return " Headers=" + headersNameValues.StringJoin(", ");
            }
            return "";
        }

        private static bool HasResponse(WebException exception)
        {
            // True only when the exception carries an HTTP response, which GetResponse then casts
            // without further checks.
            return (exception != null && (exception.Response is HttpWebResponse));
        }

        private static HttpWebResponse GetResponse(WebException exception)
        {
            return (HttpWebResponse)exception.Response;
        }

        public IEnumerable<string> GetHeaders(HttpResponseHeader header)
        {
            string headerString = header.ToHttpString();
            // GetValues returns null for an absent header, which is turned into an empty sequence
            // so callers never receive null.
            IEnumerable<string> values = Headers.GetValues(headerString);
            return (values ?? Enumerable.Empty<string>());
        }

        public IEnumerable<string> GetAllHeaders()
        {
            return WebRequestUtils.WebHeaderCollectionToStringArray(Headers);
        }
    }
}
