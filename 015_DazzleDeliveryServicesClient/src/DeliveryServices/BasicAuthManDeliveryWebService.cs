/*
 * Sends delivery-service requests through an AuthManager connection and reads the IAMHttpResponse
 * back into a DSWebResponse. Each send creates a connection and an IAMHttpRequest, both disposed
 * afterwards, and copies the DSWebRequest onto that request. Settings are applied in a fixed
 * order: URIs, user-agent suffix, parameters, headers, body and accumulated flags, before
 * GetAndParseHttpResponse or its token variant performs the call. The order matters because
 * ApplyParameters assigns authentication flags outright, while ApplyAnyAuthmanAuthenticationFlags
 * only ORs in flags gathered through UseAuthenticationFlags. AuthManagerException becomes a
 * failure response, and the async methods run SendAndReceive on the thread pool.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Obrotro.DeliveryServices.ResourcesHelpers;
using Dazzle.BaseClassLibrary.IO;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class BasicAuthManDeliveryWebService: IBasicDeliveryWebServiceWithToken
    {
        /// <summary>
        /// Flags gathered by UseAuthenticationFlags, shared by every request this instance sends
        /// and ORed into each of them.
        /// </summary>
        private AuthenticationFlags AuthenticationFlags;

        public DSWebResponse SendAndReceive(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false)
        {
            try
            {
                // Both the connection and the request are disposed when the method leaves these
                // blocks, early returns from the response parser included.
                using (var connection = AuthManager.CreateConnection())
                {
                    using (IAMHttpRequest amRequest = connection.CreateAMHttpRequest())
                    {
                        // The URI is copied by reparsing its string form. ReferenceUri is set only
                        // when the source request has one.
                        amRequest.Uri = new Uri(dwsRequest.Uri.ToString());
                        if (dwsRequest.ReferenceUri != null)
                        {
                            amRequest.ReferenceUri = new Uri(dwsRequest.ReferenceUri.ToString());
                        }

                        amRequest.UserAgentSuffix = Utils.DefaultUserAgent;
                        // ApplyParameters sets the base flags before headers and body are applied,
                        // and the accumulated flags are ORed in last so that neither this step nor
                        // the .svg override erases them.
                        ApplyParameters(dwsRequest, amRequest, allowCredUi);
                        ApplyHeaders(dwsRequest, amRequest);
                        WriteAnyContentToRequestStream(dwsRequest, amRequest);

                        // set this flag for .svg requests
                        string strAmExceptionsDevUri = dwsRequest.Uri.ToString();
                        // The match is case-sensitive. A matching URI loses UseSignInUI because
                        // its flags are reset to UseCredentialCache alone, though the accumulated
                        // flags are still added afterwards.
                        if (strAmExceptionsDevUri.EndsWith(".svg"))
                        {
                            Tracer.DServices.Trace("amRequest url {0} include .svg, and its AuthenticationFlags is {1}. Setting AuthFlag to {2}."
                                , strAmExceptionsDevUri
                                , amRequest.AuthenticationFlags
                                , AuthenticationFlags.UseCredentialCache);
                            amRequest.AuthenticationFlags = AuthenticationFlags.UseCredentialCache;
                        }

                        ApplyAnyAuthmanAuthenticationFlags(amRequest);

                        DSWebResponse dswResponse = GetAndParseHttpResponse(amRequest);
                        // Non-OK responses are traced here, while OK responses return without a
                        // trace.
                        TraceIfUnsuccessful(dswResponse);

                        return dswResponse;
                    }
                }
            }
            catch (AuthManagerException amException)
            {
                var failureResponse = DSWebResponse.Failure(amException, dwsRequest.Uri);
                Trace(failureResponse);
                return failureResponse;
            }
        }

        /// <summary>
        /// Runs the synchronous send on a thread-pool thread, with isSilentLogin left at false.
        /// </summary>
        public async Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest dwsRequest, bool allowCredUi)
        {
            return await Task.Run(() =>
            {
                return SendAndReceive(dwsRequest, allowCredUi); ;
            });
        }

        /// <summary>
        /// Follows the same thread-pool path as SendAndReceiveAsync, calling SendAndReceive.
        /// </summary>
        public async Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest dwsRequest, bool allowCredUi)
        {
            return await Task.Run(() =>
            {
                return SendAndReceive(dwsRequest, allowCredUi); ;
            });
        }

        /// <summary>
        /// Follows the same steps as SendAndReceive except the .svg override, then reads the
        /// response with the token-aware parser. A null request returns a placeholder-URI failure
        /// without touching tokenVal.
        /// </summary>
        public DSWebResponse SendAndReceiveWithToken(DSWebRequest dwsRequest, bool allowCredUi, ref string tokenVal)
        {
            if (dwsRequest == null)
            {
                var failureResponse = DSWebResponse.Failure("null Request", new Uri("https://null"));
                Trace(failureResponse);
                return failureResponse;
            }

            try
            {
                using (var connection = AuthManager.CreateConnection())
                {
                    using (IAMHttpRequest amRequest = connection.CreateAMHttpRequest())
                    {
                        amRequest.Uri = new Uri(dwsRequest.Uri.ToString());
                        if (dwsRequest.ReferenceUri != null)
                        {
                            amRequest.ReferenceUri = new Uri(dwsRequest.ReferenceUri.ToString());
                        }

                        amRequest.UserAgentSuffix = Utils.DefaultUserAgent;
                        ApplyParameters(dwsRequest, amRequest, allowCredUi);
                        ApplyHeaders(dwsRequest, amRequest);
                        WriteAnyContentToRequestStream(dwsRequest, amRequest);

                        ApplyAnyAuthmanAuthenticationFlags(amRequest);

                        DSWebResponse dswResponse = GetAndParseHttpResponseWithToken(amRequest, ref tokenVal);
                        TraceIfUnsuccessful(dswResponse);

                        return dswResponse;
                    }
                }
            }
            catch (AuthManagerException amException)
            {
                var failureResponse = DSWebResponse.Failure(amException, dwsRequest.Uri);
                Trace(failureResponse);
                return failureResponse;
            }
        }

        /// <summary>
        /// The whole exchange runs inside a trace block named "Do HTTP Request". A failing
        /// GetResponse returns a Failure at once and leaves tokenVal with the caller's value.
        /// </summary>
        private static DSWebResponse GetAndParseHttpResponseWithToken(IAMHttpRequest amRequest, ref string tokenVal)
        {
            // if add additional step as a trace block; otherwise just traced as an exception. 
            using (Tracer.DServices.Block(TraceKind.ProcessStep, "Do HTTP Request"))
            {
                IAMHttpResponse amResponse;
                try
                {
                    amResponse = amRequest.GetResponse();
                }
                catch (AuthManagerException amException)
                {
                    Tracer.DServices.Error("AuthManager Exception in GetResponse(): {0}", amException.Message);
                    return DSWebResponse.Failure(amException, amRequest.Uri);
                }

                // log bad status codes returned from web service
                if (amResponse.StatusCode != HttpStatusCode.OK)
                {
                    Tracer.DServices.Error("HTTP Response Code = {0}", amResponse.StatusCode);
                }

                /* token val should only be acquired
                 * if we actually received a response (i.e not a timeout
                 * from exchange)*/
                string secondaryToken = string.Empty;
                // An exception while reading the token is logged and ignored, leaving
                // secondaryToken empty and tokenVal unchanged; the body is still read.
                if (amResponse.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        secondaryToken = amResponse.GetSecondaryToken;
                        tokenVal = secondaryToken;
                    }
                    catch (Exception ex)
                    {
                        Tracer.DServices.Error("AuthManager Exception in GetSecondaryToken() {0})", ex.Message);

                    }
                }

               
                try
                {
                    WebHeaderCollection headers = new WebHeaderCollection();
                    byte[] content = ReadResponseStream(amResponse);
                    string contentType = string.Empty;

                    // Each header arrives as one string and is parsed by
                    // WebHeaderCollection.Add(string), which expects "name:value" form, such as
                    // "Content-Type:text/html".
                    foreach (string header in amResponse.Headers)
                    {
                        headers.Add(header);
                    }

                    // The content type is the first Content-Type value, or an empty string when
                    // the header is absent.
                    var values = amResponse.GetHeaderValues(HttpResponseHeader.ContentType);
                    if (values != null && values.Count > 0)
                    {
                        contentType = values[0];
                    }
                   
                    // The token travels in the response as well, and it is empty for a non-OK
                    // status or when reading it failed.
                    return DSWebResponse.Success(amResponse.StatusCode, content, contentType, amRequest.Uri, headers, secondaryToken);
                }
                catch (AuthManagerException amException)
                {
                    Tracer.DServices.Error("AuthManager Exception in ReadResponseStream()/Headers: {0}", amException.Message);
                    return DSWebResponse.Failure(amException, amRequest.Uri);
                }
            }
        }

        /// <summary>
        /// ORs the given flags into the instance's set, so repeated calls only add flags, and
        /// returns the combined value.
        /// </summary>
        public AuthenticationFlags UseAuthenticationFlags(AuthenticationFlags authenticationFlags)
        {
            AuthenticationFlags |= authenticationFlags;
            return AuthenticationFlags;
        }

        private void ApplyAnyAuthmanAuthenticationFlags(IAMHttpRequest amRequest)
        {
            amRequest.AuthenticationFlags |= AuthenticationFlags;
        }

        /// <summary>
        /// Rebuilds the header list as "name:value" strings, using the bare name for null values,
        /// and appends Accept.
        /// </summary>
        private static void ApplyHeaders(DSWebRequest dwsRequest, IAMHttpRequest amRequest)
        {
            amRequest.Headers.Clear();
            for (int i = 0; i < dwsRequest.Headers.Count; i++)
            {
                String key = dwsRequest.Headers.GetKey(i);
                String val = dwsRequest.Headers.Get(i);
                if (val != null)
                    key += ":" + val;
                amRequest.Headers.Add(key);
            }
            amRequest.Headers.Add("Accept:" + dwsRequest.Accept.ToString());

            // Except where ConfigUtils reports Windows Server, this adds
            // Config.AppProtectionHeader with the value "True".
            if (!ConfigUtils.IsWindowsServer())
            {
                amRequest.AddHeader(Config.AppProtectionHeader, bool.TrueString);
            }
        }

        /// <summary>
        /// Assigns the flags outright, replacing any set earlier. The timeout keeps whole
        /// milliseconds only, so 1500.9 ms becomes 1500 ms.
        /// </summary>
        private static void ApplyParameters(DSWebRequest dwsRequest
                                            , IAMHttpRequest amRequest
                                            , bool allowCredUi)
        {
            // allowCredUi will be True at startup with user input and False for FederatedSilentLogin
            if (allowCredUi)
            {
                amRequest.AuthenticationFlags = AuthenticationFlags.UseCredentialCache | AuthenticationFlags.UseSignInUI;
            }
            else
            {
                amRequest.AuthenticationFlags = AuthenticationFlags.UseCredentialCache;
            }

            amRequest.AddHeader(HttpRequestHeader.Accept, dwsRequest.Accept.ToString());
            amRequest.Method = dwsRequest.Method.ToString();
            amRequest.AutomaticDecompression = dwsRequest.AutomaticDecompression;
            amRequest.Timeout = new TimeSpan(0, 0, 0, 0, (int)dwsRequest.Timeout.TotalMilliseconds);
        }

        /// <summary>
        /// Wraps a framework HttpWebRequest for the URI and applies Utils.UpdateUserAgent. Being
        /// virtual, a subclass can supply another IHttpWebRequest.
        /// </summary>
        protected virtual IHttpWebRequest NewHttpWebRequest(Uri requestUri)
        {
            LiveHttpWebRequest httpRequest = LiveHttpWebRequest.Wrap(WebRequest.Create(requestUri) as HttpWebRequest);
            Utils.UpdateUserAgent(httpRequest);
            return httpRequest;
        }

        /// <summary>
        /// Encodes Content with the request's ContentEncoding and uses an empty body when Content
        /// is null. A Content-Type header is added only for a non-empty body: the explicit type is
        /// preferred, with text/plain as the fallback when the request carries no Content-Type
        /// header of its own.
        /// </summary>
        private static void WriteAnyContentToRequestStream(DSWebRequest dwsRequest
                                                           , IAMHttpRequest amRequest)
        {
            amRequest.Body = dwsRequest.ContentEncoding.GetBytes(dwsRequest.Content ?? "");
            if (amRequest.Body.Length > 0)
            {
                if (dwsRequest.HasContent && ContentType.None != dwsRequest.ContentType)
                {
                    amRequest.AddHeader(HttpRequestHeader.ContentType, dwsRequest.ContentType.ToString());
                }
                else if (dwsRequest.Headers["Content-Type"] == null)
                {
                    amRequest.AddHeader(HttpRequestHeader.ContentType, ContentType.TextPlain.ToString());
                }
            }
        }

        /// <summary>
        /// Mirrors the token variant without the token step. Non-OK codes are logged, yet they
        /// still come back as Success responses carrying that status, so callers must check Status.
        /// </summary>
        private static DSWebResponse GetAndParseHttpResponse(IAMHttpRequest amRequest)
        {
            // if add additional step as a trace block; otherwise just traced as an exception. 
            using (Tracer.DServices.Block(TraceKind.ProcessStep, "Do HTTP Request"))
            {
                IAMHttpResponse amResponse;
                try
                {
                    amResponse = amRequest.GetResponse();
                }
                catch (AuthManagerException amException)
                {
                    Tracer.DServices.Error("AuthManager Exception in GetResponse(): {0}", amException.Message);
                    return DSWebResponse.Failure(amException, amRequest.Uri);
                }

                // log bad status codes returned from web service
                if (amResponse.StatusCode != HttpStatusCode.OK)
                {
                    Tracer.DServices.Error("HTTP Response Code = {0}", amResponse.StatusCode);
                }

                try
                {
                    WebHeaderCollection headers = new WebHeaderCollection();
                    byte[] content = ReadResponseStream(amResponse);
                    string contentType = string.Empty;

                    foreach (string header in amResponse.Headers)
                    {
                        headers.Add(header);
                    }

                    var values = amResponse.GetHeaderValues(HttpResponseHeader.ContentType);
                    if (values != null && values.Count > 0)
                    {
                        contentType = values[0];
                    }
                    return DSWebResponse.Success(amResponse.StatusCode, content, contentType, amRequest.Uri, headers, string.Empty);
                }
                catch (AuthManagerException amException)
                {
                    Tracer.DServices.Error("AuthManager Exception in ReadResponseStream()/Headers: {0}", amException.Message);
                    return DSWebResponse.Failure(amException, amRequest.Uri);
                }
            }
        }

        /// <summary>
        /// Reads the whole response body into memory, and the reader is disposed on return.
        /// </summary>
        private static byte[] ReadResponseStream(IAMHttpResponse amResponse)
        {
            using (ByteStreamReader reader = new ByteStreamReader(amResponse.GetResponseBodyStream()))
            {
                return reader.ReadToEnd();
            }
        }
        /// <summary>
        /// Checks three cases in order: Unauthorized status, then an attached AmException, then a
        /// completion message. Only the first match is logged.
        /// </summary>
        private static void Trace(DSWebResponse dswResponse)
        {
            if (dswResponse.Status == HttpStatusCode.Unauthorized)
            {
                Tracer.DServices.Trace("Delivery Services request requires authentication: {0}",
                                                      dswResponse.ToString());
                return;
            }

            if (dswResponse.AmException != null)
            {
                Tracer.DServices.Trace("Delivery Services request returned AuthMgr Exception: {0}",
                                                      dswResponse.AmException.Message);
                return;
            }

            Tracer.DServices.Trace("Delivery Services request completed: {0}",
                                                                    dswResponse.ToString());
        }

        /// <summary>
        /// Traces only when the status is not OK, leaving successful responses silent.
        /// </summary>
        private static void TraceIfUnsuccessful(DSWebResponse dswResponse)
        {
            if (dswResponse.Status != HttpStatusCode.OK)
            {
                Trace(dswResponse);
            }
        }
    }
}
