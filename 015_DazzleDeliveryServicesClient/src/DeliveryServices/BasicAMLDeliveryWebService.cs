/*
 * Sends delivery-service requests through an AuthmanLite controller and turns the controller's
 * reply back into a DSWebResponse. Each send first calls ConstructAMLRequest, which flattens the
 * DSWebRequest into three parts: a JSON request descriptor, a body string and a JSON header map.
 * The send then passes those parts to one of the controller's SendReceive variants. A reply with
 * an empty error code goes to ParseResponseFromURL, which decodes a JSON envelope of headers,
 * base64 body and status code. A reply with an error code goes to ReturnErrorAsException.
 * Exceptions raised during a send are caught, traced and returned as failure responses. The
 * synchronous senders refuse to run on the thread stored in mainThreadContext.
 */
using Dazzle.BaseClassLibrary.Net;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using System;
using Dazzle.Model;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Newtonsoft.Json;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using AuthmanLite;
using System.Threading.Tasks;
using System.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class BasicAMLDeliveryWebService : IBasicDeliveryWebServiceWithToken
    {
        private readonly IAuthmanLiteController authmanLiteController;
        private AuthenticationFlags AuthenticationFlags;
        /// <summary>
        /// Resolved on every access: the injected controller when one was given, otherwise whatever
        /// AuthmanLiteController.GetInstance() returns at that moment.
        /// </summary>
        private IAuthmanLiteController Aml => authmanLiteController ?? AuthmanLiteController.GetInstance();

        /// <summary>
        /// Passing null, the default, leaves the choice of controller to the Aml property at send
        /// time.
        /// </summary>
        public BasicAMLDeliveryWebService(IAuthmanLiteController authmanLiteController = null)
        {
            this.authmanLiteController = authmanLiteController;
        }

        private string ConstructAMLRequest(DSWebRequest dwsRequest, bool allowCredUi, ref string body, ref string requestHeaders, bool includeSecondaryToken, bool isSilentLogin = false)
        {
            string amlRequest = string.Empty;
            // While the controller reports a silent login in progress, the caller's arguments are
            // overridden: the credential UI is suppressed and silent login is requested.
            if (Aml != null && Aml.IsSilentLoginInProgress)
            {
                allowCredUi = false;
                isSilentLogin = true;
            }
            try
            {
                string authType = "DSAuth";

                // Copies the request headers into a dictionary keyed by name. A later Add with a
                // name already present throws ArgumentException, and the catch blocks below
                // swallow it, so a header the request already carries keeps its own value.
                var headers = dwsRequest.Headers.AllKeys.ToDictionary(k => k, k => dwsRequest.Headers[k]);
                body = dwsRequest.Content;

                try
                {
                    // An explicit content type on a request with content wins. Otherwise a
                    // non-empty body with no Content-Type header gets ContentType.TextPlain. An
                    // empty body with no explicit type adds nothing.
                    if (dwsRequest.HasContent && ContentType.None != dwsRequest.ContentType)
                    {
                        headers.Add("Content-Type", dwsRequest.ContentType.ToString());
                    }
                    else if (body.Length > 0 && dwsRequest.Headers["Content-Type"] == null)
                    {
                        headers.Add("Content-Type", ContentType.TextPlain.ToString());
                    }
                }
                catch (ArgumentException)
                {
                    // Empty Catch block to Ignore the Argumenet Exception of duplicate entries
                    // For Silent Login Getting Multiple Content-Type entries
                }

                try
                {
                    // The key is the enum name of HttpRequestHeader.Accept, so it collides with an
                    // existing "Accept" entry and is then skipped.
                    headers.Add(HttpRequestHeader.Accept.ToString(), dwsRequest.Accept.ToString());
                }
                catch (ArgumentException)
                {
                    // Empty Catch block to Ignore the Argumenet Exception of duplicate entries
                    // For Silent Login Getting Multiple Accept entries
                }

                // Returned through the ref parameter as a flat JSON object, for example
                // {"Content-Type":"...","Accept":"..."}.
                requestHeaders = JsonConvert.SerializeObject(headers);

                // Optional keys appear only when their flag is set, and every value, the booleans
                // included, is written as a JSON string. For example, allowCredUi true with no
                // token and no silent login gives authType, method, url, referenceUri and
                // "allowCredUi":"true".
                amlRequest = "{" +
                "\"authType\":\"" + authType + "\"," +
                string.Format("\"method\":\"{0}\",", dwsRequest.Method) +
                "\"url\":\"" + dwsRequest.Uri.AbsoluteUri + "\"," +
                "\"referenceUri\":\"" + dwsRequest.ReferenceUri.AbsoluteUri + "\"," +
                (includeSecondaryToken ? "\"returnSecondaryToken\":\"true\"," : "") +
                (isSilentLogin ? "\"allowSilentLogin\":\"true\"," : "") +
                "\"allowCredUi\":\"" + allowCredUi.ToString().ToLower() + "\"" +
                "}";
            }
            catch (Exception) { throw; }
            return amlRequest;
        }

        public DSWebResponse SendAndReceive(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false)
        {
            // Runs before the try block, so a UI-thread call reaches the caller as an exception
            // rather than as a failure response.
            CheckForUiThreadCall();
            try
            {
                var body = string.Empty;
                var requestHeaders = string.Empty;
                // Responses here are tagged with the reference URI, whereas the async senders tag
                // them with the request URI.
                var url = dwsRequest.ReferenceUri.AbsoluteUri;
                
                var amlRequest = ConstructAMLRequest(dwsRequest, allowCredUi, ref body, ref requestHeaders, false, isSilentLogin);
                var response = Aml.SendReceive(amlRequest, body, requestHeaders);
                
                // An empty ErrorCode means the controller's Response text is the JSON envelope
                // that ParseResponseFromURL expects.
                if (string.IsNullOrEmpty(response.ErrorCode))
                {
                    return ParseResponseFromURL(response.Response, String.Empty, url);
                }
                else
                {
                    return ReturnErrorAsException(response, url);
                }
            }
            catch (Exception amException)
            {
                // Any exception, including one thrown while building the request, becomes a
                // Failure carrying the request URI and an empty status code.
                var failureResponse = DSWebResponse.Failure(amException, dwsRequest.Uri, "");
                Trace(failureResponse);
                return failureResponse;
            }
        }

        // Used for detecting when an attempt to call a send receive from the UI thread has been made.
        public static System.Threading.Thread mainThreadContext { get; set; }

        /// <summary>
        /// Compares thread identity only. While mainThreadContext is unset the check never throws,
        /// because the current thread is never null.
        /// </summary>
        public static void CheckForUiThreadCall()
        {
            if (System.Threading.Thread.CurrentThread == mainThreadContext)
            {
                throw new Exception("SendAndReceive should not be called from UI thread.");
            }
        }

        /// <summary>
        /// No UI-thread check and no silent-login argument here, though ConstructAMLRequest can
        /// still switch silent login on from the controller's state.
        /// </summary>
        public async Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest dwsRequest, bool allowCredUi)
        {
            try
            {
                var body = string.Empty;
                var requestHeaders = string.Empty;
                var url = dwsRequest.Uri.AbsoluteUri;

                var amlRequest = ConstructAMLRequest(dwsRequest, allowCredUi, ref body, ref requestHeaders, false);
                var response = await Aml.SendReceiveAsync(amlRequest, body, requestHeaders);

                if (string.IsNullOrEmpty(response.ErrorCode))
                {
                    return ParseResponseFromURL(response.Response, String.Empty, url);
                }
                else
                {
                    return ReturnErrorAsException(response, url);
                }
            }
            catch (Exception amException)
            {
                var failureResponse = DSWebResponse.Failure(amException, dwsRequest.Uri, "");
                Trace(failureResponse);
                return failureResponse;
            }
        }

        /// <summary>
        /// Asks for a secondary token in the descriptor and attaches the controller's returned
        /// Token to the successful response.
        /// </summary>
        public async Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest dwsRequest, bool allowCredUi)
        {
            try
            {
                var body = string.Empty;
                var requestHeaders = string.Empty;
                var url = dwsRequest.Uri.AbsoluteUri;

                var amlRequest = ConstructAMLRequest(dwsRequest, allowCredUi, ref body, ref requestHeaders, true);
                var response = await Aml.SendReceiveAsyncWithToken(amlRequest, body, requestHeaders);

                if (string.IsNullOrEmpty(response.ErrorCode))
                {
                    return ParseResponseFromURL(response.Response, response.Token, url);
                }
                else
                {
                    return ReturnErrorAsException(response, url);
                }
            }
            catch (Exception amException)
            {
                var failureResponse = DSWebResponse.Failure(amException, dwsRequest.Uri, "");
                Trace(failureResponse);
                return failureResponse;
            }
        }

        /// <summary>
        /// A null request yields a failure with a placeholder URI before the thread check. tokenVal
        /// is assigned right after the controller returns and before the error check, so it is set
        /// even when the reply carries an error. The success response itself carries an empty
        /// token.
        /// </summary>
        public DSWebResponse SendAndReceiveWithToken(DSWebRequest dwsRequest, bool allowCredUi, ref string tokenVal)
        {
            if (dwsRequest == null)
            {
                var failureResponse = DSWebResponse.Failure("null request", new Uri("https://null"));
                Trace(failureResponse);
                return failureResponse;
            }

            CheckForUiThreadCall();
            try
            {
                var body = string.Empty;
                var requestHeaders = string.Empty;
                var url = dwsRequest.ReferenceUri.AbsoluteUri;
               
                var amlRequest = ConstructAMLRequest(dwsRequest, allowCredUi, ref body, ref requestHeaders, true);
                var response = Aml.SendReceive(amlRequest, body, requestHeaders);
                tokenVal = response.Token;

                if (string.IsNullOrEmpty(response.ErrorCode))
                {
                    return ParseResponseFromURL(response.Response, String.Empty, url);
                }
                else
                {
                    return ReturnErrorAsException(response, url);
                }
            }
            catch (Exception amException)
            {
                var failureResponse = DSWebResponse.Failure(amException, dwsRequest.Uri, "");
                Trace(failureResponse);
                return failureResponse;
            }
        }

        /// <summary>
        /// Expects a JSON object with a headers object, a base64 body and a statusCode. Enum.Parse
        /// accepts the status either as a name or a number, ignoring case, so "200" and "ok" both
        /// give HttpStatusCode.OK. A missing key, invalid base64 or a malformed status is caught
        /// and returned as a Failure for requestUrl.
        /// </summary>
        private static DSWebResponse ParseResponseFromURL(string response, string token, string requestUrl)
        {
            try
            {
                WebHeaderCollection headers = new WebHeaderCollection();
                JObject result = JObject.Parse(response);
                string jsonHeaders = result["headers"].ToString();
                byte[] content = Convert.FromBase64String(result["body"].ToString());
                HttpStatusCode status = (HttpStatusCode)Enum.Parse(typeof(HttpStatusCode), result["statusCode"].ToString(), true);

                  
                //Sanitize header JSON to remove newline characters as Newtonsoft is no longer lenient about it, which causes issue while parsing
                var sanitizedJsonHeaders = JObject.Parse(jsonHeaders.Replace("\r\n", ""));
                // Each header value must convert to a string because the object becomes a
                // string-to-string dictionary. contentType below is null when no Content-Type
                // header was returned.
                Dictionary<string, string> headersData = sanitizedJsonHeaders.ToObject<Dictionary<string, string>>();

                foreach (string key in headersData.Keys)
                {
                    headers.Add(key, headersData[key]);
                }

                string contentType = headers[HttpResponseHeader.ContentType];

                return DSWebResponse.Success(status, content, contentType, new Uri(requestUrl), headers, token);
            }
            catch (Exception amException)
            {
                Tracer.DServices.Error("AuthmanLite Exception in ReadResponseStream()/Headers: {0})", amException.StackTrace);
                return DSWebResponse.Failure(amException, new Uri(requestUrl), "");
            }
        }

        /// <summary>
        /// Derives the failure's status code. Without response text it is the raw ErrorCode.
        /// Otherwise it is the three characters after the first case-insensitive match of
        /// "statusCode": followed by exactly one space, so ..."statusCode": 401,... yields "401".
        /// With no match it stays empty.
        /// </summary>
        private DSWebResponse ReturnErrorAsException(IAMLResponse response, string url)
        {
            Tracer.DServices.Trace("Got Error from AML Error Code:{0}, ErrorMsg{1}", response.ErrorCode, response.ErrorMsg);
            var IsCancelledOperation = false;
            var statusCode = string.Empty;
            if(string.IsNullOrEmpty(response.Response))
            {
                statusCode = response.ErrorCode;
            }
            else
            {
                var statuscodeString = "\"statusCode\": ";
                var statuscodeIndex = response.Response.IndexOf(statuscodeString, StringComparison.OrdinalIgnoreCase);
                if(statuscodeIndex >= 0)
                {
                    statusCode = response.Response.Substring(statuscodeIndex + statuscodeString.Length, 3);
                }
            }
           
            // The converter reports cancellation through the ref flag. A cancelled operation
            // becomes a Cancelled response, and the converted exception and status code are
            // dropped.
            var ex = CommsErrorConverter.ConvertAMLResponseToException(this, response, url, ref IsCancelledOperation);
            if (!IsCancelledOperation)
            {
                return DSWebResponse.Failure(ex, new Uri(url), statusCode);
            }
            else
            {
                return DSWebResponse.Cancelled(new Uri(url));
            }
        }

        /// <summary>
        /// ORs the given flags into the instance's accumulated set, so flags are only ever added,
        /// and returns the combined value.
        /// </summary>
        public AuthenticationFlags UseAuthenticationFlags(AuthenticationFlags authenticationFlags)
        {
            AuthenticationFlags |= authenticationFlags;
            return AuthenticationFlags;
        }

        /// <summary>
        /// Adds the accumulated flags rather than replacing the request's own, so it has to run
        /// after any step that assigns the request's flags outright.
        /// </summary>
        private void ApplyAnyAuthmanAuthenticationFlags(IAMHttpRequest amRequest)
        {
            amRequest.AuthenticationFlags |= AuthenticationFlags;
        }

        /// <summary>
        /// Rebuilds the request's header list as "name:value" strings, using the bare name when a
        /// value is null, and appends Accept last.
        /// </summary>
        private static void ApplyHeaders(DSWebRequest dwsRequest, IAMHttpRequest amRequest)
        {
            amRequest.Headers.Clear();
            for (int i = 0; i < dwsRequest.Headers.Count; i++)
            {
                string key = dwsRequest.Headers.GetKey(i);
                string val = dwsRequest.Headers.Get(i);
                if (val != null)
                    key += ":" + val;
                amRequest.Headers.Add(key);
            }
            amRequest.Headers.Add("Accept:" + dwsRequest.Accept.ToString());
        }

        /// <summary>
        /// Assigns the flags outright, discarding any set earlier. The timeout is rebuilt from
        /// whole milliseconds with truncation, so 30000.7 ms becomes 30000 ms.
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
        /// Checks three cases in order: Unauthorized status, then an attached AmException, then a
        /// plain completion message. Only the first case that matches is logged.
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
        /// Only non-OK statuses are traced, so a 200 response stays silent.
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
