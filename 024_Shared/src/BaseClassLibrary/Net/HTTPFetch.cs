/*
 * Sends HTTP requests described in JSON and returns the answer as a dictionary. Fetch parses the
 * request, sets the method, user agent, headers and optional UTF-8 body, then reads the response.
 * Error statuses are kept as real answers. Any failure inside the try becomes status 0 with an
 * empty body. SendSimpleRequest is a blocking GET that returns text or null. Both methods put the
 * shared static Version into the user agent, so Version should be set before the first request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Dazzle.Logger;
using Newtonsoft.Json.Linq;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// Sends HTTP requests for the web pages and stores. A request is JSON:
    /// {"id", "url", "method", "headers": {name: value}, "body": text}; the answer has "id",
    /// "statusCode" (0 when no answer came), "headers" and "body" (base64).
    /// </summary>
    public static class HTTPFetch
    {
        /// <summary>
        /// The client version, sent in the user agent.
        /// </summary>
        public static string Version { get; set; } = string.Empty;

        public static async Task<Dictionary<string, object>> Fetch(string requestJson)
        {
            // Parsing happens outside the try, so malformed JSON throws to the caller instead of
            // giving status 0.
            JObject request = JObject.Parse(requestJson);
            var result = new Dictionary<string, object> { { "id", (string)request["id"] } };
            try
            {
                // A missing or invalid url throws here. The outer catch turns that into status 0.
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create((string)request["url"]);
                http.Method = (string)request["method"] ?? "GET";
                // Set before the headers are applied, so a User-Agent header in the request
                // overrides it.
                http.UserAgent = "Dazzle/" + Version;
                // A missing or non-object "headers" value adds no headers.
                foreach (JProperty header in (request["headers"] as JObject)?.Properties() ?? new JProperty[0])
                {
                    // Headers that HttpWebRequest restricts, such as Content-Length or Host, throw
                    // in SetHeader. That throw ends the whole fetch with status 0.
                    SetHeader(http, header.Name, (string)header.Value);
                }
                string body = (string)request["body"];
                // The request stream is opened only when there is a body, so a GET without a body
                // never opens it.
                if (!string.IsNullOrEmpty(body))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    using (Stream stream = await http.GetRequestStreamAsync())
                    {
                        await stream.WriteAsync(bytes, 0, bytes.Length);
                    }
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)await http.GetResponseAsync();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                using (response)
                using (var content = new MemoryStream())
                {
                    await response.GetResponseStream().CopyToAsync(content);
                    var headers = new Dictionary<string, string>();
                    foreach (string name in response.Headers.AllKeys)
                    {
                        // A header with several values comes out of the indexer as one
                        // comma-separated string.
                        headers[name] = response.Headers[name];
                    }
                    result["statusCode"] = (int)response.StatusCode;
                    result["headers"] = headers;
                    // Base64 lets binary bodies pass through the string-based result unchanged.
                    result["body"] = Convert.ToBase64String(content.ToArray());
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Error("HTTPFetch failed: {0}", ex.Message);
                // A failed result has no "headers" key, so callers must not assume that key
                // exists.
                result["statusCode"] = 0;
                result["body"] = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// GETs the URL and returns the body as text, or null when the request fails.
        /// </summary>
        public static string SendSimpleRequest(string url)
        {
            try
            {
                // Error statuses throw WebException here, so a 404 returns null exactly like a
                // network failure.
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
                http.UserAgent = "Dazzle/" + Version;
                using (WebResponse response = http.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Error("SendSimpleRequest failed: {0}", ex.Message);
                return null;
            }
        }

        private static void SetHeader(HttpWebRequest http, string name, string value)
        {
            // The match ignores case, so "Content-Type" and "content-type" both set ContentType.
            switch (name.ToLowerInvariant())
            {
                case "accept": http.Accept = value; break;
                case "content-type": http.ContentType = value; break;
                case "user-agent": http.UserAgent = value; break;
                case "referer": http.Referer = value; break;
                default: http.Headers[name] = value; break;
            }
        }
    }
}
